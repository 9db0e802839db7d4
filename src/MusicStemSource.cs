/*
 * Plays a music stem while enough keys are held, and shows the remaining music as a ring of floor
 * orbs with matching sky orbs. Keys added through AddKey make the source permanent, which either
 * starts playback or shows waiting particles; Activate then runs the PlayMusic coroutine. That
 * coroutine hooks beat and bar callbacks, waits for the first beat, starts the ObjectClaimer, and
 * swaps avatar transform locks until the remaining beat count reaches zero. OnBeat keeps that
 * count topped up while permanent and counts it down otherwise, and UpdateFillPoints reads it
 * every frame to grow or shrink orbs.
 */
using UnityEngine;
using Discord;
using System.Collections;
using System.Collections.Generic;

public class MusicStemSource : MusicSyncMonoBehaviour, IContextMenuCallback
{
    public GameObject m_BaseBallPrefab = null;
    public GameObject m_SkyBallPrefab = null;
    public bool m_AutoTriggerAndPlay = false;
    public bool m_AutoTransform = false;
    public float m_SkyStartHeight = 6f;
    public int m_BeatsPerBlob = 4;
    public int m_RequiredKeys = 1;
    public int m_MusicBeatsPerBubble = 1;
    public int m_MinumimBeatsToStart = 16;
    public int m_BubblesToMakePermanent = 100000;
    public int m_MaximumBeats = 100;

    /// <summary>
    /// Gives 1 from distance 0 to 10, then falls to 0 at distance 200.
    /// </summary>
    public AnimationCurve m_VolumeByPlayerDist = new AnimationCurve(new Keyframe[] {
        new Keyframe(0f, 1f), 
        new Keyframe(10f, 1f), 
        new Keyframe(200f, 0f)
    });
    // Transforms sent to the rave musician for this event
    public List<GameObject> m_UnlockTransforms = new List<GameObject>();
    // Transforms removed from the rave musician for this event
    public List<GameObject> m_LockTransforms = new List<GameObject>();
    // Does this immediately make better music?
    public bool m_AutoActivate = true;
    // Does this happen with transform animations?
    public bool m_PlayUnlockAnimation = true;

    public List<string> m_AddAccomplishments = new List<string>();

    /// <summary>
    /// Holds the currently plugged keys; its Count is compared with m_RequiredKeys.
    /// </summary>
    private BlockingSet m_Keys = new BlockingSet();
    /// <summary>
    /// OnMusicBar signals these when about one to four bars of beats remain.
    /// </summary>
    private GameEvent m_OneBarRemaining = new GameEvent();
    private GameEvent m_TwoBarsRemaining = new GameEvent();
    private GameEvent m_ThreeBarsRemaining = new GameEvent();
    private GameEvent m_FourBarsRemaining = new GameEvent();
    private GameEvent m_MusicStarted = new GameEvent();
    private GameEvent m_MusicEnded = new GameEvent();
    private GameFloatValue m_DistanceToPlayer = new GameFloatValue();
    private GameFloatValue m_Activated = new GameFloatValue();
    /// <summary>
    /// Smoothed activation level. It is set to 1 after the first beat and to 0 when playback ends,
    /// and Update advances it each frame.
    /// </summary>
    private SmoothFloat m_SmoothActivated = new SmoothFloat(3f, 0f);

    /// <summary>
    /// Beats of music left; PlayMusic runs until this reaches zero.
    /// </summary>
    private int m_RemainingBeats = 0;
    private int m_BarCount = 0;
    private int m_BeatCount = 0;
    /// <summary>
    /// Seconds since an orb was last visible. With no beats left, reaching 2 lets UpdateFillPoints
    /// clear the child objects.
    /// </summary>
    private float m_Grace = 0f;
    private bool m_Playing = false;
    private bool m_Permanent = false;

    /// <summary>
    /// Floor orbs sit on a circle of this radius at this height in local space; sky orbs stack
    /// straight up, c_SkyPosStep apart.
    /// </summary>
    const float c_FloorPointRadius = 3.8f;
    const float c_FloorPointHeight = 0.4f;
    const float c_SkyPosStep = 3.0f;
    private MusicStemFillPoint[] m_FillPoints = null;
    private ObjectClaimer m_ObjectClaimer = null;

    public bool IsPermanent { get { return m_Permanent; } }

    public bool IsPlaying { get { return m_Playing; } }

    public float Activation { get { return m_SmoothActivated.Value; } }
    
    /// <summary>
    /// Implement IContextMenuCallback
    /// </summary>
    /// <param name="context"></param>
    void IContextMenuCallback.OnInputActivate(ContextualMenuOnTrigger context)
    {
        Activate();
    }

    /// <summary>
    /// Set an enabled flag on any non-active feedback
    /// In theory, this can be shared with other component types, but currently
    /// assumes there's a single component.
    /// </summary>
    /// <param name="enabled"></param>
    private void SetWaitingForActivationFeedback(bool enabled)
    {
        // The includeInactive argument equals enabled, so turning feedback on can find an inactive
        // particle system, while turning it off only finds an active one.
        ParticleSystem feedbackParticles =
            GetComponentInChildren<ParticleSystem>(enabled);
        if (feedbackParticles != null) {
            feedbackParticles.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Try to make this stem start playing
    /// </summary>
    /// <returns>if the stem is activated</returns>
    public bool Activate()
    {
        // Only a permanent source that is not already playing starts. While the source stays
        // permanent, the first beat replaces the beat count set here.
        if (IsPermanent && !IsPlaying) {
            SetWaitingForActivationFeedback(false);
            m_RemainingBeats = m_MaximumBeats;
            StartCoroutine(PlayMusic());
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Allow this install to play
    /// </summary>
    public void PlayPermanent()
    {
        // The guard makes repeated calls do nothing, such as those from further AddKey calls past
        // the requirement.
        if (!m_Permanent) {
            m_Permanent = true;
            if (m_AutoActivate) {
                Activate();
            } else {
                SetWaitingForActivationFeedback(true);
            }
        }
    }

    /// <summary>
    /// Stop this source permanently.
    /// The currently playing music will finish, and there won't be
    /// anything to restart.
    /// </summary>
    public void StopPermanent()
    {
        if (m_Permanent) {
            m_Permanent = false;
            // Capping at 4 leaves at most one more bar. With 100000 beats left, playback ends
            // after four more beats, because OnBeat now counts down.
            m_RemainingBeats = Mathf.Min(m_RemainingBeats, 4);
            SetWaitingForActivationFeedback(false);
        }
    }

    /// <summary>
    /// Represent a key as an opaque object
    /// When there's more than one key required, or when it's time to stop,
    /// we instead use a finite amount of music.
    /// </summary>
    /// <param name="obj"></param>
    public void AddKey(Object obj)
    {
        m_Keys.Block(obj);
        // Reaching the required count makes the source permanent; PlayPermanent ignores later
        // calls while it is already permanent.
        if (m_Keys.Count >= m_RequiredKeys) {
            PlayPermanent();
        }
    }

    /// <summary>
    /// Remove a key; presumably as an unplug
    /// </summary>
    /// <param name="key"></param>
    public void RemoveKey(Object key)
    {
        m_Keys.Unblock(key);
        if (m_Keys.Count < m_RequiredKeys) {
            StopPermanent();
        }
    }
    
    // Use this for initialization
    void Start()
    {
        // Fill points and the claimer are only set up once the BootLoader has booted;
        // UpdateFillPoints checks the same flag.
        if (BootLoader.Booted) {
            m_ObjectClaimer = gameObject.GetComponent<ObjectClaimer>();
            GenerateFillPoints();
        }
    }

    private void Update()
    {
        Vector3 avatarPosition;
        float distance = 0f;
        // When no player is found, m_DistanceToPlayer keeps its previous value.
        if (PlayerSessionManager.GetNearestPlayerPosition(
                transform.position, out avatarPosition)) {
            distance = Vector3.Distance(avatarPosition, transform.position);
            m_DistanceToPlayer.Value = distance;
        }
        
        m_SmoothActivated.Update(Time.deltaTime);
        // Publishes the smoothed level times 100, so full activation reads as 100.
        m_Activated.Value = m_SmoothActivated.Value * 100f;
        UpdateFillPoints();
    }

    #region Fill Points

    //Used for visualization
    int BlobPointCount
    {
        get
        {
            // Integer division, capped at 24. With the defaults, 100 / 4 gives 25 blobs, so 24
            // points are used.
            return Mathf.Min(24, m_MaximumBeats / m_BeatsPerBlob);
        }
    }


    private void GenerateFillPoints()
    {
        // The array is only reallocated when it is too small; each entry is then replaced with a
        // new fill point.
        if (m_FillPoints == null || m_FillPoints.Length < BlobPointCount) {
            m_FillPoints = new MusicStemFillPoint[BlobPointCount];
        }

        for (int i = 0; i < BlobPointCount; ++i) {
            float t = (float)i / BlobPointCount;
            float angle = t * Mathf.PI * 2.0f;
            Vector3 floorLoc = new Vector3(
                Mathf.Cos(angle) * c_FloorPointRadius,
                c_FloorPointHeight,
                Mathf.Sin(angle) * c_FloorPointRadius);
            
            Vector3 skyLoc = new Vector3(
                0,
                m_SkyStartHeight + i * c_SkyPosStep,
                0);
            var fp = new MusicStemFillPoint();
            // Converted to world space here, so the stored floor and sky locations do not follow
            // the source if it moves later.
            fp.m_FloorLoc = transform.TransformPoint(floorLoc);
            fp.m_SkyLoc = transform.TransformPoint(skyLoc);

            m_FillPoints[i] = fp;
        }
    }

    private void UpdateFillPoints()
    {
        if (!BootLoader.Booted) {
            return;
        }
        
        // Rounds up: 5 beats left with 4 beats per blob gives (5 + 3) / 4 = 2 orbs.
        int visibleOrbs = (m_RemainingBeats + m_BeatsPerBlob - 1) / m_BeatsPerBlob;
        if (visibleOrbs > BlobPointCount) {
            visibleOrbs = BlobPointCount;
        }

        // Fraction of the current bar still to play; it shifts the wave phase as the bar
        // progresses.
        float barRemainingRatio =
            SyncController.TimeBeforeBar / SyncController.BarTimeLength;
        
        for (int i = 0; i < BlobPointCount; ++i) {
            float t = (float)i / BlobPointCount;
            float angle = t * Mathf.PI * 2.0f;
            // The wave runs two cycles around the ring. Its size scales with each orb's current
            // scale, so shrunken orbs barely move.
            float animationAngle = (t * 2 + barRemainingRatio) * Mathf.PI * 2.0f;
            
            float wave = Mathf.Sin(animationAngle) * m_FillPoints[i].m_CurrentScale;
            float radius = c_FloorPointRadius + wave * 0.25f;
            Vector3 floorLoc = new Vector3(
                Mathf.Cos(angle) * radius,
                c_FloorPointHeight + wave * 0.5f,
                Mathf.Sin(angle) * radius);
            floorLoc = transform.TransformPoint(floorLoc);

            if (i < visibleOrbs) {
                m_Grace = 0;
                // Eases the scale toward 1 at a rate of 3 per second of frame time. The sky and
                // floor balls are created the first time an orb is visible.
                m_FillPoints[i].m_CurrentScale += (1 - m_FillPoints[i].m_CurrentScale) * Time.deltaTime * 3;
                Vector3 scale = new Vector3(
                    m_FillPoints[i].m_CurrentScale,
                    m_FillPoints[i].m_CurrentScale,
                    m_FillPoints[i].m_CurrentScale);
                if (m_SkyBallPrefab != null) {
                    if (m_FillPoints[i].m_SkyBall == null) {
                        m_FillPoints[i].m_SkyBall = transform.Instantiate(
                            m_SkyBallPrefab,
                            m_FillPoints[i].m_SkyLoc);
                    }
                    m_FillPoints[i].m_SkyBall.transform.localScale = scale;
                }

                if (m_BaseBallPrefab != null) {
                    if (m_FillPoints[i].m_FloorBall == null) {
                        m_FillPoints[i].m_FloorBall = transform.Instantiate(
                            m_BaseBallPrefab,
                            m_FillPoints[i].m_FloorLoc);
                        m_FillPoints[i].m_FloorBody =
                            m_FillPoints[i].m_FloorBall.GetComponent
                                <Rigidbody>();
                    }
                    m_FillPoints[i].m_FloorBall.transform.localScale = scale;
                    // The floor ball is moved through its Rigidbody to the animated ring position.
                    m_FillPoints[i].m_FloorBody.MovePosition(floorLoc);
                }
            } else {
                m_FillPoints[i].m_CurrentScale += (0 - m_FillPoints[i].m_CurrentScale) * Time.deltaTime * 3;
                Vector3 scale = new Vector3(
                    m_FillPoints[i].m_CurrentScale,
                    m_FillPoints[i].m_CurrentScale,
                    m_FillPoints[i].m_CurrentScale);
                if (m_FillPoints[i].m_SkyBall != null) {
                    m_FillPoints[i].m_SkyBall.transform.localScale = scale;
                }

                if (m_FillPoints[i].m_FloorBall != null) {
                    m_FillPoints[i].m_FloorBall.transform.localScale = scale;
                    m_FillPoints[i].m_FloorBody.MovePosition(floorLoc);
                }
                // Once the scale drops below 0.01, both balls are destroyed and their references
                // cleared, so a later visible orb creates them again.
                if (m_FillPoints[i].m_CurrentScale < 0.01f) {
                    if (m_FillPoints[i].m_FloorBall != null) {
                        ExtendedMonoBehaviour.CorrectDestroy(m_FillPoints[i].m_FloorBall);
                        m_FillPoints[i].m_FloorBall = null;
                    }
                    if (m_FillPoints[i].m_SkyBall != null) {
                        ExtendedMonoBehaviour.CorrectDestroy(m_FillPoints[i].m_SkyBall);
                        m_FillPoints[i].m_SkyBall = null;
                    }
                }
            }
        }

        // When no beats remain and 2 seconds have passed with no orb visible, every child except
        // the one named Body is destroyed. The children are gathered into a list first and
        // destroyed afterwards.
        if (m_RemainingBeats == 0) {
            if (transform.childCount > 1) {
                if (m_Grace >= 2f) {
                    List<GameObject> destroyGameObjects = new List<GameObject>();
                    int childCount = transform.childCount;
                    for (int i = 0; i < childCount; ++i) {
                        Transform child = transform.GetChild(i);
                        if (!child.name.Equals("Body")) {
                            destroyGameObjects.Add(child.gameObject);
                        }
                    }
                    if (destroyGameObjects.Count > 0) {
                        childCount = destroyGameObjects.Count;
                        for (int i = 0; i < childCount; ++i) {
                            UnityEngine.Object.Destroy(destroyGameObjects[i]);
                        }
                    }
                }
            }
        }
        
        m_Grace += Time.deltaTime;
    }
    #endregion
    
    #region Music Clock Timing

    private void OnBeat()
    {
        // While permanent, each beat refills the count to m_BubblesToMakePermanent *
        // m_MusicBeatsPerBubble (100000 by default), so playback never runs out. Otherwise the
        // count drops by one and never goes below zero.
        if (m_Permanent) {
            m_RemainingBeats =
                m_BubblesToMakePermanent * m_MusicBeatsPerBubble;
        } else {
            m_RemainingBeats = Mathf.Max(0, m_RemainingBeats - 1);
        }
        // PlayMusic waits for this to leave zero before playback counts as started.
        m_BeatCount++;
    }
    
    private void OnMusicBar()
    {
        m_BarCount++;
        // From the fourth bar on, only the first matching threshold signals. For example, 7 beats
        // left signals two bars remaining, and more than 16 signals nothing.
        if (m_BarCount > 3) {
            if (m_RemainingBeats <= 4) {
                m_OneBarRemaining.Signal();
            } else if (m_RemainingBeats <= 8) {
                m_TwoBarsRemaining.Signal();
            } else if (m_RemainingBeats <= 12) {
                m_ThreeBarsRemaining.Signal();
            } else if (m_RemainingBeats <= 16) {
                m_FourBarsRemaining.Signal();
            }
        }
    }
    #endregion
    
    #region Transforms


    private void SetLockedTransforms(List<GameObject> transformObjects, bool locked)
    {
        if (transformObjects.Count > 0) {
            // Only acts on the object tagged Avatar that has a TransformManager; otherwise nothing
            // changes.
            GameObject avatar = GameObject.FindWithTag("Avatar");
            if (avatar != null) {
                TransformManager manager = avatar.GetComponent<TransformManager>();
                if (manager != null) {
                    int count = transformObjects.Count;
                    if (count > 0) {
                        for (int i = 0; i < count; ++i) {
                            manager.SetTransformLocked(transformObjects[i], locked);
                        }
                        // On unlock with auto transform, the radial menu animation is used when it
                        // is enabled and found; otherwise the avatar switches straight to the
                        // first listed form.
                        if (!locked && m_AutoTransform) {
                            RadialMenu menu =
                                m_PlayUnlockAnimation ?
                                MenuManager.Instance.GetComponentInChildren<RadialMenu>() : null;
                            if (menu != null) {
                                menu.TransformWithAnimation(transformObjects);
                            } else {
                                manager.TransformIntoForm(transformObjects[0]);
                            }
                        }
                    }
                }
            }
        }
    }

    private void AddAccomplishments()
    {
        PlayerSession nearestPlayer = PlayerSessionManager.GetNearestPlayer(transform.position);
        if (nearestPlayer) {
            int count = m_AddAccomplishments.Count;
            for (int i = 0; i < count; ++i) {
                // Each listed status goes to the nearest player with Limbo lifetime; with no
                // nearby player, none are added.
                nearestPlayer.Data.AddStatus(m_AddAccomplishments[i], PlayerData.StatusLifetime.Limbo);
            }
        }
    }
    #endregion

    #region IEnumerators

    private IEnumerator PlayMusic()
    {
        GenerateFillPoints();

        m_Playing = true;
        m_BarCount = 0;
        m_BeatCount = 0;
        AddAccomplishments();
        
        // The callbacks are registered before the wait below, because m_BeatCount only advances in
        // OnBeat.
        CallOnMusicBar(OnMusicBar);
        CallOnMusicBeat(OnBeat);
        
        // Make sure we wait for the first beat
        while (m_BeatCount == 0) {
            yield return null;
        }
        m_SmoothActivated.Value = 1f;

        if (m_ObjectClaimer != null) {
            // Claiming is permanent or not to match this source at the moment the first beat
            // arrives.
            m_ObjectClaimer.StartClaiming(IsPermanent);
        }
        
        while (m_RemainingBeats > 0) {
            // The unlock and lock lists apply while the music plays and are swapped back once the
            // remaining beats reach zero.
            SetLockedTransforms(m_UnlockTransforms, false);
            SetLockedTransforms(m_LockTransforms, true);
            
            m_MusicStarted.Signal();
            float totalTime = 0f;
            while (m_RemainingBeats > 0) {
                totalTime += Time.deltaTime;
                yield return null;
            }

            if (m_ObjectClaimer != null) {
                m_ObjectClaimer.Unclaim();
            }

            SetLockedTransforms(m_UnlockTransforms, true);
            SetLockedTransforms(m_LockTransforms, false);
            m_MusicEnded.Signal();
        }
        
        // Clearing m_Playing lets Activate start a new run. The callbacks are removed so OnBeat
        // and OnMusicBar stop changing the counters.
        m_Playing = false;
        StopMusicBeatCalls();
        StopMusicBarCalls();
        m_SmoothActivated.Value = 0f;
    }

    #endregion
}
