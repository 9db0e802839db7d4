/*
 * Marks a point and radius for cameras to frame. While its object is enabled after boot, it is
 * registered in CameraFocusFollowModule's global list. A positive m_Duration deactivates the
 * GameObject after that many seconds, and OnDisable then drops the global registration.
 * Separately, a player's claim registers it with that player's follow module, and release
 * unregisters it and forgets the module.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    // Camera Focus is a component applied to a GameObject in order to specify a point
    // that the camera should rest on and interact with as it works out how it should
    // move around.
    [AddComponentMenu("Discord/Camera/Camera Focus")]
    public class CameraFocus : PlayerSpecificMonoBehaviour
    {
        /// <summary>
        /// Set only between claim and release, so release knows which module to unregister from.
        /// </summary>
        private CameraFocusFollowModule m_followModule = null;

        public float m_radius;
        public float m_radiusOfInfluence;

        public Vector3 m_normal = VectorUtils.up3;
        public Vector3 m_forward = VectorUtils.zero3;

        public bool m_primary = false;
        public bool m_ignored = false;

        public bool m_trackForward = false;

        public bool m_trackTransform = false;
        public bool m_faceTrackedTransform = false;

        public bool m_chaseStyle = false;

        public bool m_hasHorizon = true;

        public Quaternion m_transRotation = Quaternion.identity;
        public Vector3 m_transPosition = VectorUtils.zero3;

        public float m_PredictAhead = 1.0f;
        public float m_Duration = 0.0f;
        public float m_Influence = 1.0f;

        public StringIndexedSet m_StateFlags = new StringIndexedSet();

        public float m_DirTrackingRate = 1.0f;
        public float m_PosTrackingRate = 1.0f;
        public float m_DistanceTrackingRate = 1.0f;

        public Vector2 m_FrameOffset = VectorUtils.zero2;

        /// <summary>
        /// Half-angles in degrees either side of the view within which IsOnScreen counts a point.
        /// </summary>
        [System.Serializable]
        public class FocusRange
        {
            public float m_horizontalRange = 45.0f;
            public float m_verticalRange = 30.0f;
        }

        public FocusRange Range = new FocusRange();

        public void AddStateFlag(string value)
        {
            m_StateFlags.Add(value);
        }

        public void RemoveStateFlag(string value)
        {
            m_StateFlags.Remove(value);
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// The bounds use m_radius, not m_radiusOfInfluence.
        /// </summary>
        public DSphere GetBounds()
        {
            return new DSphere(GetPosition(), m_radius);
        }

        protected override void OnReleasedByPlayer(int playerID)
        {
            // The null check makes a release without a prior claim do nothing.
            if (m_followModule != null)
            {
                m_followModule.ReleaseFocus(this);
                m_followModule = null;
            }
        }

        protected override void OnClaimedByPlayer(PlayerSession player)
        {
            m_followModule = player.FocusFollow;
            m_followModule.RegisterFocus(this);
        }

        void OnEnable()
        {
            // Focuses enabled before boot are not registered globally, while OnDisable releases
            // them regardless.
            if (BootLoader.Booted)
            {
                CameraFocusFollowModule.RegisterGlobalFocus(this);

                // A duration of zero or less leaves the focus active indefinitely.
                if (m_Duration > 0)
                {
                    StartCoroutine(WaitAndDisable(m_Duration));
                }
            }
        }

        System.Collections.IEnumerator WaitAndDisable(float waitTime)
        {
            yield return YieldUtils.Seconds(waitTime);

            // Deactivating triggers OnDisable, which removes the global registration.
            gameObject.SetActive(false);
        }

        void OnDisable()
        {
            CameraFocusFollowModule.ReleaseGlobalFocus(this);
        }
    }
}
