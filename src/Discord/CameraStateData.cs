/*
 * Serializable snapshot of a camera pose: world position is the reference point plus offset,
 * alongside up vector, rotation, field of view, clip distances and the frame of activation. A weak
 * reference to the owning camera lets the state forward UpdateState, EnterBlendTree and
 * ExitBlendTree without keeping that component alive. Copy and the copy constructor take every
 * pose field and the activation frame but not the camera reference.
 */
using UnityEngine;
using System;

namespace Discord
{
    [Serializable]
    public class CameraStateData
    {
        public Vector3 m_ReferencePoint = VectorUtils.zero3;
        public Vector3 m_ReferenceOffset = VectorUtils.zero3;
        public Vector3 m_SpaceUpVector = VectorUtils.up3;
        public Quaternion m_Rotation = Quaternion.identity;
        public float m_FieldOfView = 60.0f;
        public float m_NearDist = 0.3f;
        public float m_FarDist = 10000.0f;

        /// <summary>
        /// int.MinValue marks a state that was never activated. Being private without
        /// SerializeField, Unity does not serialize it.
        /// </summary>
        int m_ActivationFrame = int.MinValue;

        /// <summary>
        /// Weak so that holding this state does not keep the camera alive; it is set only through
        /// SetCamera.
        /// </summary>
        private System.WeakReference m_Camera = null;

        public CameraStateData() { }

        public CameraStateData(CameraStateData src)
        {
            m_ReferencePoint = src.m_ReferencePoint;
            m_ReferenceOffset = src.m_ReferenceOffset;
            m_SpaceUpVector = src.m_SpaceUpVector;
            m_Rotation = src.m_Rotation;
            m_FieldOfView = src.m_FieldOfView;
            m_ActivationFrame = src.ActivationFrame;
            m_NearDist = src.m_NearDist;
            m_FarDist = src.m_FarDist;
        }

        /// <summary>
        /// The up vector is derived from the rotation.
        /// </summary>
        public CameraStateData(Vector3 referencePos,
                               Vector3 offset, Quaternion rotation, float fov, float near = 0.3f, float far = 10000.0f)
        {
            m_ReferencePoint = referencePos;
            m_ReferenceOffset = offset;
            m_Rotation = rotation;
            m_FieldOfView = fov;
            m_SpaceUpVector = rotation.Up();
            m_ActivationFrame = int.MinValue;
            m_NearDist = near;
            m_FarDist = far;
        }

        /// <summary>
        /// Takes an explicit up vector instead of deriving it from the rotation.
        /// </summary>
        public CameraStateData(Vector3 referencePos,
                               Vector3 offset, Quaternion rotation, float fov, Vector3 up, float near = 0.3f, float far = 10000.0f)
        {
            m_ReferencePoint = referencePos;
            m_ReferenceOffset = offset;
            m_Rotation = rotation;
            m_FieldOfView = fov;
            m_SpaceUpVector = up;
            m_ActivationFrame = int.MinValue;
            m_NearDist = near;
            m_FarDist = far;
        }

        public int ActivationFrame
        {
            get { return m_ActivationFrame; }
            set { m_ActivationFrame = value; }
        }

        /// <summary>
        /// Reference (0,1,0) with offset (0,1,-5) gives position (0,2,-5).
        /// </summary>
        public Vector3 Position { get { return m_ReferencePoint + m_ReferenceOffset; } }

        /// <summary>
        /// The camera reference is not copied, so the target keeps forwarding to its own camera.
        /// </summary>
        public void Copy(CameraStateData src)
        {
            m_ReferencePoint = src.m_ReferencePoint;
            m_ReferenceOffset = src.m_ReferenceOffset;
            m_Rotation = src.m_Rotation;
            m_FieldOfView = src.m_FieldOfView;
            m_SpaceUpVector = src.m_SpaceUpVector;
            m_ActivationFrame = src.m_ActivationFrame;
            m_NearDist = src.m_NearDist;
            m_FarDist = src.m_FarDist;
        }

        public void SetCamera(CameraMonoBehaviour cam)
        {
            // trackResurrection false: the reference dies once the component is collected.
            m_Camera = new System.WeakReference(cam, false);
        }

        public void UpdateCameraState()
        {
            // IsAlive guards collection, and the Unity bool test also rejects a component that was
            // destroyed while its managed object survives; UpdateState, EnterBlendTree and
            // ExitBlendTree all use the same checks.
            if (m_Camera != null && m_Camera.IsAlive)
            {
                CameraMonoBehaviour behaviour = m_Camera.Target as CameraMonoBehaviour;
                if (behaviour)
                {
                    behaviour.UpdateState();
                }
            }
        }
        public void EnterBlendTree()
        {
            if (m_Camera != null && m_Camera.IsAlive)
            {
                CameraMonoBehaviour behaviour = m_Camera.Target as CameraMonoBehaviour;
                if (behaviour)
                {
                    behaviour.EnterBlendTree();
                }
            }
        }
        public void ExitBlendTree()
        {
            if (m_Camera != null && m_Camera.IsAlive)
            {
                CameraMonoBehaviour behaviour = m_Camera.Target as CameraMonoBehaviour;
                if (behaviour)
                {
                    behaviour.ExitBlendTree();
                }
            }
        }
    }
}
