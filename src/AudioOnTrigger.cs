/*
 * Plays Wwise audio messages for an object when tagged colliders enter or leave its trigger
 * volume, or when other code pulls it explicitly. An AudioOnTrigger owns a list of AudioTrigger
 * entries. Start initialises each entry, fires LifeTime entries at once, and adds the component to
 * a static list if any entry is Explicit. Enter and exit come from either a
 * LightWeightTriggerCollector added at Start or OnTriggerCollector counts, and they fan out to
 * each entry's Enter or Exit, which run HandleEvent coroutines on the MusicSync singleton. While
 * inside, Update lets distance-driven RTPC entries push fresh values each frame.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Triggers event on the sound object when the avatar enters the scene.
/// Can be created without a sound object and it'll create one.
/// </summary>
public class AudioOnTrigger : MusicSyncMonoBehaviour
{

    /// <summary>
    /// Start must run before any entry is entered, because Initialise parses the entry's values and
    /// builds its RTPC.
    /// </summary>
    public System.Collections.Generic.List<AudioTrigger> m_Triggers = new List<AudioTrigger>();
    /// <summary>
    /// True from an enter (PullTrigger sets it) until EndTrigger, and gates the per-frame RTPC
    /// updates in Update.
    /// </summary>
    bool m_inside = false;
    /// <summary>
    /// Object whose own AudioOnTrigger is faded out through DestroyWithFade each time this one is
    /// entered.
    /// </summary>
    public GameObject m_KillOtherTrigger;

    /// <summary>
    /// Chooses the enter and exit source: an OnTriggerCollector when true, an added
    /// LightWeightTriggerCollector when false.
    /// </summary>
    public bool m_FullForm = false;
    OnTriggerCollector m_Collector = null;
    /// <summary>
    /// Collection count from the previous OnCollectionChanged call, so entering fires only when the
    /// count goes from zero to nonzero.
    /// </summary>
    int m_Collected = 0;
    LightWeightTriggerCollector m_lightWeightCollector = null;


    /// <summary>
    /// Collider tags the lightweight collector accepts; Start hands the collector this same array
    /// reference.
    /// </summary>
    public String[] m_Tags = { "Player" };


    /// <summary>
    /// Signalled on each PullTrigger and each EndTrigger respectively.
    /// </summary>
    GameEvent m_AudioTriggerEnter = new GameEvent();
    GameEvent m_AudioTriggerExit = new GameEvent();

    public SoundObject TriggerSoundObject
    {
        get
        {
            // The sound object is fetched or added on first access and then cached, so local-scope
            // entries can post to it without one being set up in advance.
            if (m_soundObject == null)
            {
                m_soundObject = CheckForOrAddComponent<SoundObject>(gameObject, true);
            }
            return m_soundObject;
        }
    }

    SoundObject m_soundObject = null;

    public static void AddTrigger(AudioOnTrigger audioOnTrigger)
    {
        // Duplicates are ignored, so a component appears in the static list at most once.
        if (!m_audioOnTriggers.Contains(audioOnTrigger))
        {
            m_audioOnTriggers.Add(audioOnTrigger);
        }
    }

    // Used in the OnDestroy() function.
    public static void RemoveTrigger(AudioOnTrigger audioOnTrigger)
    {
        if (m_audioOnTriggers.Contains(audioOnTrigger))
        {
            m_audioOnTriggers.Remove(audioOnTrigger);
        }

    }

    /// <summary>
    /// Gathers matching entries from every registered component, e.g.
    /// PullTriggers(AudioMessage.State) returns the State entries of all of them; each PullTrigger
    /// call also signals that component's enter event and marks it inside.
    /// </summary>
    public static List<AudioTrigger> PullTriggers(AudioMessage messageType, float withinDistance = -1f)
    {
        List<AudioTrigger> res = new List<AudioTrigger>();
        foreach (AudioOnTrigger trigger in m_audioOnTriggers)
        {
            res.AddRange(trigger.PullTrigger(messageType, withinDistance));
        }
        return res;
    }
    /// <summary>
    /// Shared by all instances and holds only components with at least one Explicit entry, added in
    /// Start and removed in OnDestroy.
    /// </summary>
    public static List<AudioOnTrigger> m_audioOnTriggers = new List<AudioOnTrigger>();

    public MusicPulseResponderMarkUp MusicPulseMarkUp
    {
        get
        {
            return m_musicPulseMarkUp;
        }
    }
    /// <summary>
    /// Looked up once in Start on this object or a parent; EventMarkUp entries append its m_name to
    /// their event names.
    /// </summary>
    MusicPulseResponderMarkUp m_musicPulseMarkUp;


    public void Start()
    {
        m_inside = false;

        if (m_FullForm)
        {
            m_Collector = GetComponent<OnTriggerCollector>();
            if (m_Collector == null)
            {
                m_Collector = gameObject.AddComponent<OnTriggerCollector>();
            }
        }
        else
        {
            // The collector shares m_Tags and calls back into EnterTrigger and EndTrigger.
            m_lightWeightCollector = gameObject.AddComponent<LightWeightTriggerCollector>();
            m_lightWeightCollector.m_Tags = this.m_Tags;
            m_lightWeightCollector.m_trigger = this;
        }

        m_musicPulseMarkUp = GetComponentInParent<MusicPulseResponderMarkUp>();

        bool bHasExplicitTrigger = false;
        for (int i = 0; i < m_Triggers.Count; i++)
        {
            // Initialise must precede the LifeTime Enter below, because Enter relies on the name,
            // parsed values and RTPC that Initialise sets up.
            m_Triggers[i].Initialise(this);

            if (m_Triggers[i].m_TriggerType == TriggerType.Explicit)
            {
                bHasExplicitTrigger = true;
            }
            else if (m_Triggers[i].m_TriggerType == TriggerType.LifeTime)
            {
                // LifeTime entries fire on start and are exited in OnDestroy, with no collider
                // involved.
                m_Triggers[i].Enter();
            }
        }

        if (bHasExplicitTrigger)
        {
            AudioOnTrigger.AddTrigger(this);
        }
    }



    public void OnDestroy()
    {
        // LifeTime entries are exited first, so their exit messages go out before Destroy tears
        // down their RTPCs.
        for (int i = 0; i < m_Triggers.Count; i++)
        {
            if (m_Triggers[i].m_TriggerType == TriggerType.LifeTime)
            {
                m_Triggers[i].Exit();
            }
            m_Triggers[i].Destroy(false);
        }

        // Once the list is cleared, later enter or exit calls on this component reach no entries.
        m_Triggers.Clear();

        AudioOnTrigger.RemoveTrigger(this);
    }

    /// <summary>
    /// Called by another trigger through m_KillOtherTrigger. RTPC entries fade toward their exit
    /// value instead of being removed at once, and the list is cleared without sending any exit
    /// messages.
    /// </summary>
    public void DestroyWithFade()
    {
        for (int i = 0; i < m_Triggers.Count; i++)
        {
            m_Triggers[i].Destroy(true);
        }

        m_Triggers.Clear();
    }

    void Update()
    {
        // Only distance RTPC entries do work in AudioTrigger.Update, and only while inside.
        if (!m_inside)
        {
            return;
        }

        for (int i = 0; i < m_Triggers.Count; i++)
        {
            m_Triggers[i].Update();
        }
    }

    /// <summary>
    /// Returns the entries whose message type matches otherMessageType, where All matches every
    /// entry. It also signals the enter event and sets m_inside, so Update starts driving RTPCs.
    /// </summary>
    public List<AudioTrigger> PullTrigger(AudioMessage otherMessageType = AudioMessage.All,
                                          float distance = -1f)
    {
        List<AudioTrigger> res = new List<AudioTrigger>();
        m_AudioTriggerEnter.Signal();


        m_inside = true;
        for (int i = 0; i < m_Triggers.Count; i++)
        {
            AudioTrigger trig = m_Triggers[i];
            AudioMessage messageType = trig.m_MessageType;

            if (otherMessageType == AudioMessage.All
                || messageType == otherMessageType)
            {
                // This branch runs only when RtpcDistanceToAvatar is requested by name. An entry
                // is then returned only if a distance other than -1 is given and the object is
                // closer than that distance: with distance 5, an avatar 3 units away adds the
                // entry and one 6 units away does not.
                if (otherMessageType == AudioMessage.RtpcDistanceToAvatar)
                {
                    GameObject otherObject = gameObject;
                    if (otherObject == null)
                    {
                        otherObject = GetComponentInParent<GameObject>();
                        if (otherObject == null)
                        {
                            otherObject = GetComponentInChildren<GameObject>();
                        }
                    }
                    float newDistance = (otherObject.transform.position -
                                         Avatar.Instance.GroundPosition).magnitude;
                    if (distance != -1f && newDistance < distance)
                    {
                        res.Add(trig);
                    }
                }
                else
                {
                    res.Add(trig);
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Counts come from OnTriggerCollector. For the counts 0, 1, 2, 0, EnterTrigger fires at 1, the
    /// 2 is ignored, and EndTrigger fires at 0.
    /// </summary>
    void OnCollectionChanged()
    {
        if (m_Collector == null)
        {
            return;
        }

        int count = m_Collector.Collection.Count;
        if (count == 0)
        {
            EndTrigger();
        }
        else if (m_Collected == 0)
        {
            EnterTrigger();
        }

        m_Collected = count;
    }

    public void EndTrigger()
    {
        // Every entry is exited whatever its message type; a reference-counted entry sends its
        // exit only when the shared count reaches zero.
        m_AudioTriggerExit.Signal();

        m_inside = false;
        // Reset music system relative control values.
        for (int i = 0; i < m_Triggers.Count; i++)
        {
            m_Triggers[i].Exit();
        }
    }

    /// <summary>
    /// when enter trigger.
    /// </summary>
    public void EnterTrigger()
    {
        // With default arguments PullTrigger returns every entry, since the distance test applies
        // only when RtpcDistanceToAvatar itself is requested.
        List<AudioTrigger> triggers = PullTrigger();
        foreach (AudioTrigger trigger in triggers)
        {
            trigger.Enter();
        }
        // After entering, the other object's AudioOnTrigger fades out its RTPCs and drops its
        // entries.
        if (m_KillOtherTrigger != null)
        {
            AudioOnTrigger killTrigger = m_KillOtherTrigger.GetComponent<AudioOnTrigger>();
            if (killTrigger != null)
            {
                killTrigger.DestroyWithFade();
            }
        }

    }
}


/// <summary>
/// One audio message tied to an enter/exit pair. m_Enter and m_Exit hold event, trigger or state
/// names, or numeric strings for the RTPC types.
/// </summary>
[Serializable]
public class AudioTrigger
{
    public AudioMessage m_MessageType;
    public AudioMessageScope m_Scope;
    public BeatQuantisation m_Quantisation = BeatQuantisation.None;
    public TriggerType m_TriggerType;
    public String m_Name;
    public String m_Enter;
    public String m_Exit;
    public bool m_ResolveEnterToChord;
    public bool m_ResolveExitToChord;
    float m_fEnter;
    float m_fExit;
    WwiseRtpc m_WwiseRtpc;
    public bool m_FlipRtpc;
    /// <summary>
    /// Per-instance key built from GetHashCode in Initialise and passed to the MusicSync
    /// quantisation lookup.
    /// </summary>
    string m_uniqueName = String.Empty;
    /// <summary>
    /// When quantised and MusicSync reports the request is not new, the message is dropped instead
    /// of being sent after a wait.
    /// </summary>
    public bool m_DiscardNewest = true;

    /// <summary>
    /// Static counts keyed by m_Name and shared by all AudioTrigger instances, so reference-counted
    /// entries with the same name on different objects enter once and exit once together.
    /// </summary>
    static Dictionary<string, int> m_ReferenceCounter = new Dictionary<string, int>();

    public GameObject m_OtherObject;

    public bool m_ArbitraryQuantisation = false;
    public bool m_referenceCount = false;

    // We store here the current transition coroutine (if any).
    Coroutine _rtpCoroutine;

    /// Reference to the guy using this.
    AudioOnTrigger m_audioOnTrigger;
    /// <summary>
    /// Last distance sent to the RTPC; the far-off start value makes sure the first update is
    /// always sent.
    /// </summary>
    float m_CachedValue = -10000.0f;
    /// <summary>
    /// Set while HandleEvent runs. Enter and Exit start no new coroutine in that time, so a call
    /// that arrives during a quantisation wait sends nothing.
    /// </summary>
    bool _coRoutineRunning = false;

    public void Initialise(AudioOnTrigger audioOnTrigger)
    {
        // Unnamed entries get a name built from their enter and exit strings: enter "a" and exit
        // "b" give "Enter:_a-Exit:_b".
        if (m_Name == String.Empty)
        {
            m_Name = "Enter:_" + m_Enter + "-Exit:_" + m_Exit;
        }

        if (!m_ReferenceCounter.ContainsKey(m_Name))
        {
            m_ReferenceCounter.Add(m_Name, 0);
        }

        m_uniqueName = this.GetHashCode().ToString(); ;
        m_audioOnTrigger = audioOnTrigger;
        if (m_MessageType == AudioMessage.RtpcEnterExit)
        {
            // Invariant culture makes "0.5" parse as 0.5 under any locale; a non-numeric string
            // throws FormatException.
            m_fEnter = float.Parse(m_Enter, CultureInfo.InvariantCulture);
            m_fExit = float.Parse(m_Exit, CultureInfo.InvariantCulture);

            // A global RTPC that uses the enter and exit values again as its range, then
            // registered globally.
            m_WwiseRtpc = WwiseRtpc.CreateGlobalRtpc(
                m_Name, m_Name, m_fEnter, m_fExit, m_fEnter, m_fExit, m_FlipRtpc,
                0.3f, 0.1f, 0.1f);
            WwiseRtpc.RegisterGlobalRtpc(m_WwiseRtpc);
        }
        else if (m_MessageType == AudioMessage.RtpcToObject)
        {
            m_fEnter = float.Parse(m_Enter, CultureInfo.InvariantCulture);
            m_fExit = float.Parse(m_Exit, CultureInfo.InvariantCulture);

            if (m_Scope == AudioMessageScope.Global)
            {
                m_WwiseRtpc = WwiseRtpc.CreateGlobalRtpc(
                    m_Name, m_Name, m_fEnter, m_fExit, 0f, 1f, m_FlipRtpc,
                    0.3f, 0.1f, 0.1f);
                WwiseRtpc.RegisterGlobalRtpc(m_WwiseRtpc);
            }
            else if (m_Scope == AudioMessageScope.Local)
            {
                // Local scope binds an RTPC that is not registered globally to this object's sound
                // object, which is created if needed.
                SoundObject mySoundObject = audioOnTrigger.TriggerSoundObject;

                m_WwiseRtpc = new WwiseRtpc(
                    m_Name, m_Name, m_fEnter, m_fExit, 0f, 1f, m_FlipRtpc,
                    mySoundObject, 0.3f, 0.1f, 0.1f);
            }
        }
        else if (m_MessageType == AudioMessage.RtpcDistanceToAvatar)
        {
            m_fEnter = float.Parse(m_Enter, CultureInfo.InvariantCulture);
            m_fExit = float.Parse(m_Exit, CultureInfo.InvariantCulture);
            if (m_Scope == AudioMessageScope.Global)
            {
                m_WwiseRtpc = WwiseRtpc.CreateGlobalRtpc(
                    m_Name, m_Name, m_fEnter, m_fExit, 0f, 1f,
                    m_FlipRtpc, 0.3f, 0.1f, 0.1f);
                WwiseRtpc.RegisterGlobalRtpc(m_WwiseRtpc);
            }
            else if (m_Scope == AudioMessageScope.Local)
            {
                SoundObject mySoundObject = audioOnTrigger.TriggerSoundObject;

                m_WwiseRtpc = new WwiseRtpc(
                    m_Name, m_Name, m_fEnter, m_fExit, 0f, 1f, m_FlipRtpc,
                    mySoundObject, 0.3f, 0.1f, 0.1f);
            }
        }
        else if (m_MessageType == AudioMessage.EventMarkUp &&
                 audioOnTrigger.MusicPulseMarkUp != null)
        {
            // Appending the markup name makes the posted event specific to the enclosing
            // MusicPulseResponderMarkUp; empty names stay empty, so HandleEvent still skips them.
            if (m_Enter != String.Empty)
            {
                m_Enter += audioOnTrigger.MusicPulseMarkUp.m_name;
            }
            if (m_Exit != String.Empty)
            {
                m_Exit += audioOnTrigger.MusicPulseMarkUp.m_name;
            }
        }
    }

    public void Update()
    {
        // Called only while the owner is inside; RtpcToObject measures the avatar's distance from
        // m_OtherObject.
        if (m_MessageType == AudioMessage.RtpcToObject)
        {
            // Calculate rtpc for local sound.
            // Calculate distance from object.

            UpdateDistanceRtpc(m_OtherObject, m_WwiseRtpc);
        }
        else if (m_MessageType == AudioMessage.RtpcDistanceToAvatar)
        {
            // Calculate distance of the bones avatar.

            GameObject otherObject = m_audioOnTrigger.gameObject;
            if (otherObject == null)
            {
                otherObject = m_audioOnTrigger.GetComponentInParent<GameObject>();
                if (otherObject == null)
                {
                    otherObject = m_audioOnTrigger.GetComponentInChildren<GameObject>();
                }
            }
            UpdateDistanceRtpc(otherObject, m_WwiseRtpc);
        }
    }

    public void Destroy(bool destroyWithFade)
    {
        // Only the RTPC types own an RTPC to tear down; the owner check skips entries that were
        // never initialised.
        if (
            m_MessageType == AudioMessage.RtpcEnterExit
            || m_MessageType == AudioMessage.RtpcToObject
            || m_MessageType == AudioMessage.RtpcDistanceToAvatar
           )
        {
            if (m_audioOnTrigger)
            {
                // Destroy global rtpc if needed.
                DestroyRtpc(m_WwiseRtpc, m_fExit, destroyWithFade);
            }
        }
    }

    /// <summary>
    /// Runs on the MusicSync singleton. With quantisation, MusicSync returns how long to wait and
    /// whether this request is new; after any wait, the enter or exit side of the message is sent.
    /// </summary>
    public IEnumerator HandleEvent(bool enter)
    {
        _coRoutineRunning = true;
        if (m_Quantisation != BeatQuantisation.None)
        {

            bool newTrigger = false;

            float fWaitfor = MusicSync.GetWaitForIfNeededFloat(m_Quantisation,
                                                               m_ArbitraryQuantisation,
                                                               m_uniqueName,
                                                               ref newTrigger);

            if (!newTrigger && m_DiscardNewest)
            {
                // The flag must also be cleared on this early exit, or Enter and Exit could never
                // start another coroutine.
                _coRoutineRunning = false;
                yield break;
            }

            if (fWaitfor > 0)
            {
                yield return new WaitForSeconds(fWaitfor);
            }
        }

        String eventName = enter ? m_Enter : m_Exit;
        float eventValue = enter ? m_fEnter : m_fExit;

        switch (m_MessageType)
        {
            case AudioMessage.Trigger:
                if (eventName != String.Empty)
                {
                    String triggerToPost = eventName;
                    if (enter ? m_ResolveEnterToChord : m_ResolveExitToChord)
                    {
                        triggerToPost = Singleton<MusicSync>.Instance.ResolveTriggerToChord(eventName);
                    }
                    Singleton<MusicSync>.Instance.PostTrigger(triggerToPost);
                }
                break;

            case AudioMessage.Event:
            case AudioMessage.EventMarkUp:
                if (eventName != String.Empty)
                {
                    if (m_Scope == AudioMessageScope.Global)
                    {
                        SoundEngine.PlayEvent2D(eventName);
                    }
                    else if (m_Scope == AudioMessageScope.Local)
                    {
                        m_audioOnTrigger.TriggerSoundObject.Handle.PostEvent(eventName);
                    }
                }
                break;

            // Only RtpcEnterExit is driven here; the two distance types are fed each frame by
            // Update instead.
            case AudioMessage.RtpcEnterExit:
                BeginRtpc(m_WwiseRtpc, eventValue);
                break;

            case AudioMessage.State:
                Singleton<MusicSync>.Instance.SetState(
                    m_Name,
                    eventName);
                break;

            case AudioMessage.RtpcToObject:
                break;

            case AudioMessage.RtpcDistanceToAvatar:
                break;

            default:
                break;
        }
        _coRoutineRunning = false;
    }



    public void Enter()
    {
        bool startTrigger = true;

        // Example with two entries sharing a name: the count goes from 0 to 1, which starts the
        // message, then from 1 to 2, which does not. The count rises even when the coroutine
        // cannot start.
        if (m_referenceCount)
        {
            m_ReferenceCounter[m_Name]++;
            startTrigger = (m_ReferenceCounter[m_Name] == 1);
        }

        // Coroutines run on MusicSync, so nothing is sent while it is missing or disabled.
        if (startTrigger && !_coRoutineRunning && Singleton<MusicSync>.Exists && Singleton<MusicSync>.Instance.isActiveAndEnabled)
        {
            Singleton<MusicSync>.Instance.StartCoroutine(HandleEvent(true));
        }
    }

    public void Exit()
    {
        bool stopTrigger = true;

        if (m_referenceCount)
        {
            // The count is clamped at 0 so extra exits cannot drive it negative; going from 2 to 1
            // sends nothing, and from 1 to 0 sends the exit.
            m_ReferenceCounter[m_Name]--;
            if (m_ReferenceCounter[m_Name] < 0)
            {
                m_ReferenceCounter[m_Name] = 0;
            }
            stopTrigger = (m_ReferenceCounter[m_Name] <= 0);
        }

        if (stopTrigger && !_coRoutineRunning && Singleton<MusicSync>.Exists && Singleton<MusicSync>.Instance.isActiveAndEnabled)
        {
            Singleton<MusicSync>.Instance.StartCoroutine(HandleEvent(false));
        }
    }

    public void DestroyRtpc(WwiseRtpc rtpc, float value, bool destroyWithFade)
    {
        // With fade, any running RTPC coroutine is stopped first so that two coroutines never
        // drive the same RTPC, and RunRtpc then moves it to value with its last flag set. Without
        // fade, or without an active MusicSync, the RTPC is removed at once.
        if (Singleton<MusicSync>.Exists && Singleton<MusicSync>.Instance.isActiveAndEnabled && destroyWithFade)
        {
            if (_rtpCoroutine != null)
            {
                Singleton<MusicSync>.Instance.StopCoroutine(_rtpCoroutine);
            }
            _rtpCoroutine = Singleton<MusicSync>.Instance.StartCoroutine(WwiseRtpc.RunRtpc(rtpc, value, true));
        }
        else
            WwiseRtpc.DestroyGlobalRtpc(rtpc);
    }

    public void BeginRtpc(WwiseRtpc rtpc, float value)
    {
        if (Singleton<MusicSync>.Instance
            && Singleton<MusicSync>.Instance.isActiveAndEnabled)
        {
            if (_rtpCoroutine != null)
            {
                Singleton<MusicSync>.Instance.StopCoroutine(_rtpCoroutine);
            }
            _rtpCoroutine = Singleton<MusicSync>.Instance.StartCoroutine(WwiseRtpc.RunRtpc(rtpc, value, false));
        }
    }

    public void UpdateDistanceRtpc(GameObject otherObject, WwiseRtpc rtpc)
    {
        if (Avatar.Instance)
        {
            Vector3 distVec = Avatar.Instance.GroundPosition -
                              otherObject.transform.position;
            float dist = distVec.magnitude;

            // Small changes are ignored: with 5.0 cached, a distance of 5.0005 gives a delta of
            // 0.0005 and nothing is sent.
            float delta = m_CachedValue - dist;

            if (Mathf.Abs(delta) > 0.001f)
            {
                m_CachedValue = dist;

                rtpc.Update(dist);
            }
        }
    }
}

/// <summary>
/// Minimal collider relay added by AudioOnTrigger.Start, which forwards the enter and exit of
/// colliders matching m_Tags to m_trigger.
/// </summary>
public class LightWeightTriggerCollector : MonoBehaviour
{

    public AudioOnTrigger m_trigger = null;


    public String[] m_Tags = { "Player" };

    public void OnTriggerEnter(Collider other)
    {

        // No count is kept, so two tagged colliders entering give two EnterTrigger calls, and the
        // first one to leave ends the trigger.
        if (ObjectUtils.CompareTags(other.gameObject, m_Tags, true))
        {
            m_trigger.EnterTrigger();
        }

    }

    public void OnTriggerExit(Collider other)
    {
        if (ObjectUtils.CompareTags(other.gameObject, m_Tags, true))
        {
            m_trigger.EndTrigger();
        }
    }

}
