/*
 * Holds two inspector-set colour gradients, a default one and a small-transform one.
 */
using UnityEngine;

public class BubbleEffectsParams : MonoBehaviour
{
    public Gradient m_DefaultTransformCols = new Gradient();
    public Gradient m_SmallTransformCols = new Gradient();
}
