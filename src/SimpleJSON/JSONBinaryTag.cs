/*
 * Numbered tags 1 through 7 naming JSON node kinds; zero stays unassigned.
 */
using UnityEngine;
using System;
using SimpleJSON;


namespace SimpleJSON
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }
}
