/*
 * Captures a Unity Transform's pose into private fields marked for Unity serialization and exposes
 * them through read-only properties. The three classes differ only in how much they capture: world
 * and local position, rotation and scale; world and local position and rotation; or world position
 * and rotation alone. Each snapshot is filled only by calling Apply; until then every property
 * returns its type's default value. Vector3 and Quaternion are structs, so later changes to the
 * source Transform do not reach a snapshot until Apply runs again.
 */
using System;
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Full snapshot holding world and local position, rotation and scale. Unlike the other two
    /// classes, it does not declare ITransformHandler.
    /// </summary>
    [Serializable]
    public class TransformMirror
    {
        // Position and orientation
        [SerializeField]
        private Vector3 m_WorldPosition;
        [SerializeField]
        private Quaternion m_WorldRotation;
        // Scale
        [SerializeField]
        private Vector3 m_WorldScale;
        // LocalPos, local rot, local scale
        [SerializeField]
        private Vector3 m_LocalPosition;
        [SerializeField]
        private Quaternion m_LocalRotation;
        [SerializeField]
        private Vector3 m_LocalScale;

        /// <summary>
        /// Property names match Transform's own, so code that reads these values can be pointed at
        /// a snapshot instead of a live Transform.
        /// </summary>
        public Vector3 position { get { return m_WorldPosition; } }
        public Vector3 lossyScale { get { return m_WorldScale; } }
        public Quaternion rotation { get { return m_WorldRotation; } }
        public Vector3 localPosition { get { return m_LocalPosition; } }
        public Vector3 localScale { get { return m_LocalScale; } }
        public Quaternion localRotation { get { return m_LocalRotation; } }

        public void Apply(Transform src)
        {
            m_WorldPosition = src.position;
            m_WorldRotation = src.rotation;
            // lossyScale is Unity's approximate world scale and can be inexact under skewed or
            // rotated parent scaling.
            m_WorldScale = src.lossyScale;

            m_LocalPosition = src.localPosition;
            m_LocalRotation = src.localRotation;
            m_LocalScale    = src.localScale;
        }
    }

    /// <summary>
    /// Same capture as TransformMirror without either scale, for callers that only need pose.
    /// </summary>
    [Serializable]
    public class TransformMirrorPosRot : ITransformHandler
    {
        // Position and orientation
        [SerializeField]
        private Vector3 m_WorldPosition;
        [SerializeField]
        private Quaternion m_WorldRotation;
        // LocalPos, local rot
        [SerializeField]
        private Vector3 m_LocalPosition;
        [SerializeField]
        private Quaternion m_LocalRotation;

        public Vector3 position { get { return m_WorldPosition; } }
        public Quaternion rotation { get { return m_WorldRotation; } }
        public Vector3 localPosition { get { return m_LocalPosition; } }
        public Quaternion localRotation { get { return m_LocalRotation; } }

        public void Apply(Transform src)
        {
            m_WorldPosition = src.position;
            m_WorldRotation = src.rotation;

            m_LocalPosition = src.localPosition;
            m_LocalRotation = src.localRotation;
        }
    }

    /// <summary>
    /// Keeps only world-space pose, so the result does not depend on the parent hierarchy.
    /// </summary>
    [Serializable]
    public class TransformMirrorWorldPosRot : ITransformHandler
    {
        // Position and orientation
        [SerializeField]
        private Vector3 m_WorldPosition;
        [SerializeField]
        private Quaternion m_WorldRotation;

        public Vector3 position { get { return m_WorldPosition; } }
        public Quaternion rotation { get { return m_WorldRotation; } }

        public void Apply(Transform src)
        {
            m_WorldPosition = src.position;
            m_WorldRotation = src.rotation;
        }
    }
}
