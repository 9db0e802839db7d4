using UnityEngine;
namespace Discord
{
    [AddComponentMenu("")]
    public class CameraManager : ExtendedMonoBehaviour
    {
        public UnityEngine.Camera[]
         m_GameCameras;
        [HideInInspector]
        public int[] m_GameCameraCullingMask;
        public UnityEngine.Camera
         m_MainCamera;
        [HideInInspector]
        public int m_Frame = 0;

        // internal stuff
        bool m_Valid;
        private CameraFocusFollowModule m_focusFollow;

        private CameraBlendNode
         m_BlendRoot = new CameraBlendNode();
        private BlockingSet m_RenderingDisabled = new BlockingSet();

        private CameraStateData
         m_State = new CameraStateData();
        UnityEngine.Camera m_ReferenceCamera;

        /// <summary>
        /// These defaults apply only while the override is active and until OverrideClipPlanes
        /// supplies new values.
        /// </summary>
        private float m_NearClipOverride = 0.3f;
        private float m_FarClipOverride = 10000f;

        private System.Collections.Generic.List<CameraMonoBehaviour> m_CameraStack = new System.Collections.Generic.List<CameraMonoBehaviour>();

        /// <summary>
        /// Used to override the clip planes to sane values when
        /// we mess with them in order to change the depth of field
        /// </summary>
        bool m_OverrideClipPlanes = false;

        /// <summary>
        /// Manages the initial pointers for initialisation
        /// Should never really be called outside of unity init
        /// It's only really to get around the deadlock in script reload
        /// </summary>
        protected void ValidateReferences()
        {
            if (!m_Valid)
            {
                bool valid = true;

                m_GameCameras = this.GetComponentsInFirstChildren<UnityEngine.Camera>();

                // if there were any, go through and store the culling mask
                if (m_GameCameras.Length > 0)
                {
                    m_GameCameraCullingMask = new int[m_GameCameras.Length];
                    int numCams = m_GameCameras.Length;
                    for (int i = 0; i < numCams; i++)
                    {
                        m_GameCameraCullingMask[i] = m_GameCameras[i].cullingMask;
                    }
                }
                else
                {
                    m_GameCameraCullingMask = null;
                }

                m_Valid = valid;
            }
        }

        /// <summary>
        /// Focus follow module attached to this camera manager.
        /// </summary>
        public CameraFocusFollowModule FocusFollow
        {
            get
            {
                return m_focusFollow;
            }
            set
            {
                m_focusFollow = value;
            }
        }

        /// <summary>
        /// Returns true if the camera manager is controlled by the player (as opposed to an npc)
        /// </summary>
        public bool IsOwnedByPlayer
        {
            get
            {
                // Ownership is inferred solely from having a focus follow module assigned.
                return m_focusFollow != null;
            }
        }

        /// <summary>
        /// Camera state. Don't interact with this directly, instead, use public
        /// methods below, which use the state internally.
        /// </summary>
        public CameraStateData CameraState
        {
            get
            {
                return m_State;
            }
        }

        /// <summary>
        /// Current frame count for the camera manager
        /// </summary>
        public int CurrentFrame
        {
            get
            {
                return m_Frame;
            }
        }

        /// <summary>
        /// Reference camera used for projecting rays and what not.
        /// Returns the main camera when none has been set
        /// </summary>
        public UnityEngine.Camera
         ReferenceCamera
        {
            get
            {
                return m_ReferenceCamera == null ? UnityEngine.Camera.main : m_ReferenceCamera;
            }
            set
            {
                m_ReferenceCamera = value;
            }
        }

        // whether the camera should be updated at the end of the frame
        private static bool s_UpdateCamera = true;

        /// <summary>
        /// Sets the view rectangle(s) for the camera(s) rendering
        /// </summary>
        /// <param name="rect">New viewport rectangle for all camera components</param>
        public void SetViewRect(Rect rect)
        {
            foreach (UnityEngine.Camera cam in m_GameCameras)
            {
                cam.rect = rect;
            }
        }

        /// <summary>
        /// Adds a request for a CameraMonoBehaviour to control the camera
        /// </summary>
        /// <param name="camera">Camera behaviour to control the camera</param>
        /// <param name="blendTime">Blend time before the camera reaches its full effect</param>
        public void PushCamera(CameraMonoBehaviour camera, float blendTime)
        {
            m_CameraStack.Add(camera);
            SwitchCameraInternal(camera, blendTime);
        }

        /// <summary>
        /// Removes a camera behaviour from the camera stack
        /// </summary>
        /// <param name="camera">Camera to be pushed off the stack</param>
        /// <param name="blendTime">Blend time to the state beneath</param>
        public void PopCamera(CameraMonoBehaviour camera, float blendTime)
        {
            System.Collections.Generic.List<CameraMonoBehaviour>
             temp = new System.Collections.Generic.List<CameraMonoBehaviour>();
            int sz = m_CameraStack.Count;
            bool topFound = false;
            for (int i = 0; i < sz; ++i)
            {
                if (m_CameraStack[i] != camera)
                {
                    temp.Add(m_CameraStack[i]);
                }
                else
                {
                    // A removal triggers a blend only when the popped camera was on top, and only
                    // if something remains underneath. Popping the last camera leaves the current
                    // blend in place.
                    topFound = (i == (sz - 1));
                }
            }

            // update camera stack
            m_CameraStack = temp;
            if (topFound && m_CameraStack.Count > 0)
            {
                var newCamera = m_CameraStack[m_CameraStack.Count - 1];
                SwitchCameraInternal(newCamera, blendTime);
            }
        }

        /// <summary>
        /// Clears the camera stack and switches immediately to that camera
        /// </summary>
        /// <param name="camera">Camera to switch to</param>
        /// <param name="blendTime">Blend time</param>
        public void SwitchCamera(CameraMonoBehaviour camera, float blendTime)
        {
            if (camera != null)
            {
                m_CameraStack.Clear();
                PushCamera(camera, blendTime);
            }
        }

        /// <summary>
        /// Disables rendering for manual or custom rendering effects
        /// Note that the ObjectBlocker class can be used to automatically determine if a
        /// CameraManager's rendering should be disabled
        /// </summary>
        /// <param name="blocker">The thing that's blocking our rendering</param>
        public void DisableRendering(Object blocker)
        {
            // Only the first blocker saves the masks and mutes them; every blocker is recorded,
            // so rendering returns only once each has called EnableRendering.
            if (!m_RenderingDisabled.IsSet)
            {
                // mute actual rendering only
                int camCount = m_GameCameras.Length;
                for (int i = 0; i < camCount; i++)
                {
                    UnityEngine.Camera cam = m_GameCameras[i];
                    // The masks are captured at disable time, so changes made while rendering is
                    // enabled are kept on restore.
                    m_GameCameraCullingMask[i] = cam.cullingMask;
                    cam.cullingMask = 0;
                }
            }
            m_RenderingDisabled.Block(blocker);
        }

        /// <summary>
        /// Enables normal rendering, after it's been disabled
        /// </summary>
        /// <param name="blocker">the blocker we used to disable rendering</param>
        public void EnableRendering(Object blocker)
        {
            m_RenderingDisabled.Unblock(blocker);
            if (!m_RenderingDisabled.IsSet)
            {
                int camCount = m_GameCameras.Length;
                for (int i = 0; i < camCount; i++)
                {
                    UnityEngine.Camera cam = m_GameCameras[i];
                    // This relies on the mask array matching the camera array. It is built only in
                    // ValidateReferences, and it is null when no cameras were found.
                    cam.cullingMask = m_GameCameraCullingMask[i];
                }
            }
        }

        /// <summary>
        /// Performs validation and instance acquisition manually
        /// Not necessary for shipping game code aside from edge cases where
        /// 2 persist script references may need to look up a 3d (but not derived)
        /// reference, and where it's NOT known if that component is going to 
        /// awake first
        /// That is, this addresses the deadlock on camera manager component
        /// references, or isn't a bad thing to call manually in cases as normal
        /// reference validation occurs in Start() or on references calls
        /// </summary>
        public void ForceGatherAndValidate()
        {
            // validation
            m_Valid = false;
            ValidateReferences();

            // occlusion stuff
            foreach (UnityEngine.Camera cam in m_GameCameras)
            {
                CheckForOrAddComponent<CameraPreCullSignal>(cam.gameObject, true);
            }
        }

        private void Start()
        {
            ValidateReferences();
        }

        /// <summary>
        /// Update camera after all scripts have executed
        /// </summary>
        public void LateUpdate()
        {
            if (s_UpdateCamera)
            {
                ValidateReferences();

                // manager needs a manual tick, regardless
                // of how it's time fidelity is described
                float timestep = Mathf.Min(0.033f, Time.unscaledDeltaTime);
                m_BlendRoot.Update(timestep, m_Frame);
                m_Frame++;
                var blendResult = m_BlendRoot.Result;

                // The blend result is copied into the manager's state, so callers of CameraState
                // see a stable snapshot.
                m_State.Copy(blendResult);

                // grab the near and far clip planes
                float near = m_State.m_NearDist;
                float far = m_State.m_FarDist;

                if (m_OverrideClipPlanes)
                {
                    near = m_NearClipOverride;
                    far = m_FarClipOverride;
                }

                // The reference camera is cleared and then reassigned to the first enabled game
                // camera. Any camera set earlier is replaced each frame.
                ReferenceCamera = null;
                int camCount = m_GameCameras.Length;
                for (int i = 0; i < camCount; i++)
                {
                    m_GameCameras[i].transform.position = m_State.Position;
                    m_GameCameras[i].transform.rotation = m_State.m_Rotation;
                    m_GameCameras[i].fieldOfView = m_State.m_FieldOfView;
                    m_GameCameras[i].nearClipPlane = near;
                    m_GameCameras[i].farClipPlane = far;

                    // there should only be 1 rendering camera at a time
                    // if it's not set properly, we can grab it
                    if (m_ReferenceCamera == null && m_GameCameras[i].enabled)
                    {
                        ReferenceCamera = m_GameCameras[i];
                    }
                }
            }
        }

        public void OverrideClipPlanes(float near, float far)
        {
            m_NearClipOverride = near;
            m_FarClipOverride = far;
            m_OverrideClipPlanes = true;
        }

        public void StopOverrideClipPlanes()
        {
            m_OverrideClipPlanes = false;
        }

        /// <summary>
        /// Activates the given camera behaviour and starts a blend from the current
        /// camera state to the state of that behaviour.
        /// </summary>
        /// <param name="newCamera">Camera component with a public CameraState to blend</param>
        /// <param name="blendTime">Amount of time for the blend curve to execute</param>
        private void SwitchCameraInternal(CameraMonoBehaviour newCamera, float blendTime)
        {
            if (newCamera.Manager == null)
            {
                newCamera.Manager = this;
            }
            // Activation runs only for behaviours that do not need a full update. The state is
            // then stamped with the current frame before blending from it.
            if (!newCamera.NeedsFullUpdate)
            {
                newCamera.OnCameraActivation();
            }
            newCamera.State.ActivationFrame = m_Frame;
            newCamera.State.SetCamera(newCamera);

            // switch over to the new camera state
            m_BlendRoot = new CameraBlendNode(m_BlendRoot, newCamera.State, blendTime);
        }

        public void SetReferenceCamera(UnityEngine.Camera cam)
        {
            m_ReferenceCamera = cam;
        }
    }
}
