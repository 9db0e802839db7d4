// Project type: a bounding sphere that grows to enclose what is added to it.
using System;
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// The successor of CameraSphere; growing reuses CameraSphere.Add.
    /// </summary>
    [Serializable]
    public struct DSphere
    {
        public Vector3 position;
        public float radius;

        public DSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }

        /// <summary>
        /// Grows to the smallest sphere enclosing both.
        /// </summary>
        public void Add(DSphere sphere)
        {
            CameraSphere grown = new CameraSphere(position, radius);
            grown.Add(new CameraSphere(sphere.position, sphere.radius));
            position = grown.position;
            radius = grown.radius;
        }

        public void Add(Vector3 pos, float rad)
        {
            Add(new DSphere(pos, rad));
        }
    }
}
