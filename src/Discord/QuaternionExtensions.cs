// Project type: the axes of a rotation, as extension methods on Quaternion.
using UnityEngine;

namespace Discord
{
    public static class QuaternionExtensions
    {
        public static Vector3 Forward(this Quaternion q)
        {
            return q * VectorUtils.forward3;
        }

        public static Vector3 Right(this Quaternion q)
        {
            return q * VectorUtils.right3;
        }

        public static Vector3 Up(this Quaternion q)
        {
            return q * VectorUtils.up3;
        }

        public static Vector3 Down(this Quaternion q)
        {
            return q * VectorUtils.down3;
        }
    }
}
