/*
 * Works as a one-way trigger switch. When a collider enters whose tag is in the list parsed from
 * m_Tags, HandleTrigger waits for a half-beat boundary if MusicSync asks for one. It then enables
 * m_ObjectsToEnable, disables m_ObjectsToDisable, signals the popped event and calls onSwitch.
 * m_Triggering blocks a second coroutine while the first is waiting. m_Triggered latches once set,
 * and only Start and OnValidate put it back to false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; 
using Discord;

public class ObjectEnableSwitch : MusicSyncMonoBehaviour 
{
    public List<GameObject>			m_ObjectsToDisable;
    public List<GameObject>			m_ObjectsToEnable;

    public VoidDelegate 			onSwitch;

    [HideInInspector]
    public string 					m_PrevTriggerTags=string.Empty;
    public string					m_Tags="Player,Bubble";

    [HideInInspector]
    public List<string>				m_TestTags;

    private bool 					m_Triggered;
    private bool					m_Triggering;

    GameEvent                       m_Popped            = new GameEvent();

    void Start () 
    {
        SetState(false);
        BuildTestTags();
    }

    /// <summary>
    /// Rebuilds the cached tag list only when m_Tags has changed since the last build or the cache
    /// is missing or empty. This makes the call cheap on every trigger entry.
    /// </summary>
    void BuildTestTags()
    {
        if ( (m_PrevTriggerTags != m_Tags) || m_TestTags == null || m_TestTags.Count == 0 )
        {
            m_PrevTriggerTags = m_Tags;
            m_TestTags = new List<string>();

            StringSet tagsList = new StringSet(m_Tags);

            foreach (string keyword in tagsList)
            {
                m_TestTags.Add( keyword );
            }
        }
    }

    /// <summary>
    /// Drives both lists in opposite directions from one flag. For example, true activates every
    /// object to enable and deactivates every object to disable.
    /// </summary>
    void SetState(bool triggered)
    {
        m_Triggered = triggered;

        int count = m_ObjectsToEnable.Count;
        for (int i=0; i<count; i++)
        {
            // Unity's bool conversion skips both null and destroyed entries.
            if (m_ObjectsToEnable[i])
            {
                m_ObjectsToEnable[i].SetActive(triggered);
            }
        }

        count = m_ObjectsToDisable.Count;
        for (int i=0; i<count; i++)
        {
            if (m_ObjectsToDisable[i])
            {
                m_ObjectsToDisable[i].SetActive(!triggered);
            }
        }
    }

    void OnTriggerEnter(Collider other) 
    {
        if (!m_Triggering)
        {
            BuildTestTags();

            int count = m_TestTags.Count;
            bool carryOn = false;

            // Stops at the first tag that matches. An empty tag list never matches, so nothing
            // triggers.
            for (int i=0; !carryOn && i<count; i++)
            {
                carryOn |= other.CompareTag( m_TestTags[i] );
            }

            // An already-triggered switch ignores later entries, so the switch fires at most once.
            if (carryOn && !m_Triggered)
            {
                StartCoroutine(HandleTrigger());
            }
        }
    }

    void SignalPopped()
    {
        m_Popped.Signal();
    }

    IEnumerator HandleTrigger() 
    {
        // Set before the possible wait so that entries arriving during it are ignored.
        m_Triggering = true;

        WaitForBeatQuantisation waitfor = MusicSync.GetWaitForIfNeeded(BeatQuantisation.Half);
        if (waitfor != null)
        {
            yield return waitfor;
        }

        SetState(true);

        SignalPopped();

        if (onSwitch != null)
        {
            onSwitch();
        }

        m_Triggering = false;
    }

    /// <summary>
    /// Runs on inspector edits in the editor. It resets the objects to the untriggered state and
    /// refreshes the tag cache.
    /// </summary>
    void OnValidate()
    {
        SetState(false);
        BuildTestTags();
    }
}
