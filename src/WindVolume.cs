/*
 * A box-shaped wind region that registers with BubbleManager while enabled. It caches its world
 * transform, scaled box size, wind direction and wind magnitude for bubble physics. Turning wind
 * on or off goes through SetWindActive, which records the request and starts HandleState. That
 * coroutine may wait for a quarter-beat from MusicSync before applying the state, so changes land
 * on the beat. With audio on, Start creates two Wwise RTPCs, which UpdateRtpc drives and
 * coroutines on the MusicSync singleton fade out. On each enable, m_Wind may be replaced by an
 * override from a parent WindParams.
 */
using System;
using System.Collections;
using Discord;
using UnityEngine;

public class WindVolume : MonoBehaviour
{
    public bool m_ApplyBuoyancy;

    /// <summary>
    /// These cached fields are recomputed by UpdateCachedData rather than saved with the object.
    /// </summary>
    [NonSerialized]
    public Matrix4x4 m_CachedTransform;

    [NonSerialized]
    public Vector3 m_CachedLossyScale;

    [NonSerialized]
    public Vector3 m_CachedWindNormalised;

    [NonSerialized]
    public float m_CachedWindMagnitude;

    public Vector3 m_Wind;

    public float m_DropoffDistance = 1.0f;

    private WwiseRtpc _windRtpc = null;
    private WwiseRtpc _masterLpFilterRtpc = null;
    private bool m_bInitialised = false;
    private SoundObject m_SoundObject = null;
    public bool m_HasAudio = false;
    
    /// <summary>
    /// These fades run on the MusicSync singleton, so they keep going after this component is
    /// disabled.
    /// </summary>
    private Coroutine m_updateSelfCompleteCoRoutine = null;
    private Coroutine m_windFadeCoRoutine = null;

    public bool m_BlowAvatar = true;

    /// <summary>
    /// The requested state, the applied state, and whether HandleState is currently in flight.
    /// </summary>
    bool m_ExpectedWindActive = false;
    bool m_WindActive = false;
    bool m_Running = false;

    Vector3 m_BoxSize = default(Vector3);

    GameEvent m_BlowWindStart = new GameEvent();
    GameEvent m_BlowWindStop = new GameEvent();

    WindParams m_Params;

    public void SetWindActive(bool active)
    {
        // Repeated requests for the same state are ignored.
        if (m_ExpectedWindActive == active)
            return;

        m_ExpectedWindActive = active;
        // If HandleState is already running, it re-reads the request after its wait, so the latest
        // request wins without a second coroutine.
        if (m_ExpectedWindActive != m_WindActive && !m_Running)
        {
            StartCoroutine(HandleState());
        }
    }

    void UpdateCachedData()
    {
        m_CachedTransform = MathUtils.LocalToWorldNormalised(transform);
        // Collider box size scaled by world scale; for example, size (2,1,1) at scale (3,1,1)
        // gives (6,1,1).
        m_CachedLossyScale = Vector3.Scale(m_BoxSize, transform.lossyScale);
        m_CachedWindMagnitude = m_Wind.magnitude;
        // The threshold avoids dividing by a near-zero length, so near-zero wind gets a zero
        // direction.
        if (m_CachedWindMagnitude > 0.0001f) m_CachedWindNormalised = m_Wind / m_CachedWindMagnitude;
        else m_CachedWindNormalised = VectorUtils.zero3;
    }

    public IEnumerator HandleState()
    {
        m_Running = true;

        UpdateCachedData();

        // Null when no beat wait is needed, in which case the state is applied in the same frame.
        WaitForBeatQuantisation waitfor = MusicSync.GetWaitForIfNeeded(BeatQuantisation.Quarter);
        if (waitfor != null)
            yield return waitfor;

        // Checked again after the wait, because the request may have changed meanwhile.
        if (m_ExpectedWindActive != m_WindActive)
        {
            m_WindActive = m_ExpectedWindActive;

            //Play wind audio
            if(m_HasAudio)
            {
                if(m_WindActive)
                {
                    m_BlowWindStart.Signal();
                    // Stops the fades a previous stop started, so they do not pull the RTPCs down.
                    if (m_windFadeCoRoutine != null)
                        Singleton<MusicSync>.Instance.StopCoroutine(m_windFadeCoRoutine);
                    // Both coroutine handles are stopped, since the stop branch starts one fade in
                    // each.
                    if (m_updateSelfCompleteCoRoutine != null)
                        Singleton<MusicSync>.Instance.StopCoroutine(m_updateSelfCompleteCoRoutine);
                }
                else
                {
                    m_BlowWindStop.Signal();
                    
                    // Both RTPCs fade to zero without being destroyed, since removeOnComplete is
                    // false.
                    m_windFadeCoRoutine = Singleton<MusicSync>.Instance.StartCoroutine(UpdateRtpcSelfComplete(_windRtpc, 0.0f, false));
                    m_updateSelfCompleteCoRoutine = Singleton<MusicSync>.Instance.StartCoroutine(UpdateRtpcSelfComplete(_masterLpFilterRtpc, 0.0f, false));
                }
            }
        }

        m_Running = false;
    }
    
    void OnEnable()
    {
        if (BootLoader.Booted)
        {
            BubbleManager.AddWind(this);

            // m_bInitialised is set in Start, so the first OnEnable, which runs before Start,
            // skips this block while the RTPCs do not yet exist.
            if(m_HasAudio && m_bInitialised)
            {
                if (m_updateSelfCompleteCoRoutine != null)
                {
                    Singleton<MusicSync>.Instance.StopCoroutine(m_updateSelfCompleteCoRoutine);
                }

                // Registered again because the fade started in OnDisable destroys this RTPC when
                // it completes.
                WwiseRtpc.RegisterGlobalRtpc(_masterLpFilterRtpc);
            }

            if(m_WindActive && m_HasAudio)
            {
                m_BlowWindStart.Signal();
            }

            // The parent lookup runs only until a WindParams is found, and then stays cached.
            if (m_Params == null)
                m_Params = GetComponentInParent<WindParams>();
                                
            if(m_Params != null)
                m_Wind = m_Params.m_WindOverride;
        }
    }

    void OnDisable()
    {
        if (BootLoader.Booted)
        {
            if (m_Running)
            {
                // Stops HandleState in the middle of its beat wait. The wind is then forced off
                // and m_Running cleared, so a later SetWindActive can start a fresh coroutine.
                StopAllCoroutines();

                m_ExpectedWindActive = false;
                if (m_ExpectedWindActive != m_WindActive)
                {
                    m_WindActive = m_ExpectedWindActive;
                }

                m_Running = false;
            }

            BubbleManager.RemoveWind(this);
        }

        if(m_HasAudio && m_bInitialised)
        {
            m_BlowWindStop.Signal();

            if (Singleton<MusicSync>.Exists)
            {
                if (_masterLpFilterRtpc.FinalValue != 1.0f) //This can be the case when setting time scale
                {
                    if (m_updateSelfCompleteCoRoutine != null)
                    {
                        Singleton<MusicSync>.Instance.StopCoroutine(m_updateSelfCompleteCoRoutine);
                    }

                    // removeOnComplete is true here, so the master filter RTPC is destroyed once
                    // it reaches zero, and OnEnable registers it again.
                    m_updateSelfCompleteCoRoutine = Singleton<MusicSync>.Instance.StartCoroutine(UpdateRtpcSelfComplete(_masterLpFilterRtpc, 0f, true));
                }
            }
        }
    }

    public void UpdateRtpc(float value)
    {
        if(m_HasAudio)
        {
            // The 0.001 tolerance skips updates when the RTPC already holds the value.
            float diff = _masterLpFilterRtpc.FinalGameValue - value;
            if (Mathf.Abs(diff) > 0.001f)
                _masterLpFilterRtpc.Update(value);
            
            diff = _windRtpc.FinalGameValue - value;
            if (Mathf.Abs(diff) > 0.001f)
                _windRtpc.Update(value);
        }
    }

    /// <summary>
    /// Steps the RTPC one frame at a time until its Update reports it has stopped changing, and
    /// optionally destroys it afterwards.
    /// </summary>
    static IEnumerator UpdateRtpcSelfComplete(WwiseRtpc rtpc, float value, bool removeOnComplete)
    {
        bool updating = true;
        while(updating)
        {
            updating = rtpc.Update(value);
            yield return null;
        }
        
        if(removeOnComplete)
        {
            WwiseRtpc.DestroyGlobalRtpc(rtpc);
        }
    }

    void Start()
    {
        if (BootLoader.Booted)
        {
            m_bInitialised = true;

            BoxCollider bc = GetComponent<BoxCollider>();
            m_BoxSize = bc.size;

            UpdateCachedData();

            if (m_HasAudio)
            {
                m_SoundObject = GetComponent<SoundObject>();
                if (m_SoundObject != null)
                {
                    // With a SoundObject the wind RTPC is tied to that object; otherwise it is
                    // created as a global RTPC.
                    _windRtpc = new WwiseRtpc("WindVolume", "WindVolume", 0f, 100f, 0f, 1f, true, m_SoundObject, 0.3f, 0.15f, 0.5f);
                }
                else
                {
                    _windRtpc = WwiseRtpc.CreateGlobalRtpc("WindVolume", "WindVolume", 0f, 100f, 0f, 1f, true, 0.3f, 0.15f, 0.5f, true);
                }
                
                _masterLpFilterRtpc = WwiseRtpc.CreateGlobalRtpc("WindVolume MlpFilter", "MasterLpFilter", 0f, 100f, 0f, 1f, true, 0.3f, 0.5f, 0.5f, true);
            }
        }
    }

    public void PrePhysicsUpdate()
    {
        // Refreshes the cache each call, so a volume that moves or scales stays current.
        UpdateCachedData();
    }

    public void OnDestroy()
    {
        if(m_HasAudio)
        {
            // Both RTPCs are destroyed when the object is destroyed.
            WwiseRtpc.DestroyGlobalRtpc(_windRtpc);
            WwiseRtpc.DestroyGlobalRtpc(_masterLpFilterRtpc);
        }
    }
}
