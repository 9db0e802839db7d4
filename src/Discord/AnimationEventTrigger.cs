/*
 * Exposes Animator clip events as named game events. ReGather scans every clip of the controller
 * for events that call OnAnimationEvent. It makes sure a GameEvent exists for each distinct
 * non-empty string parameter and removes entries whose name no longer appears. At runtime,
 * OnAnimationEvent signals the entry matching the name it receives. The sets and lists used while
 * scanning are borrowed from TempObjects and cleared before they are returned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Discord
{
    public class AnimationEventTrigger : MonoBehaviour, IGameEventGenerator
    {
        private Animator m_Animator = null;

        private GameEventDictionary m_GameEvents = new GameEventDictionary();

        public void ReGather()
        {
            HashSet<string> foundEvents = TempObjects.Get<HashSet<string>>();

            if (m_Animator == null)
                m_Animator = GetComponent<Animator>();

            if (m_Animator != null)
            {
                AnimationClip[] animationClips = m_Animator.runtimeAnimatorController.animationClips;
                for (int i = 0, icount = animationClips.Length; i < icount; ++i)
                {
                    AnimationEvent[] events = animationClips[i].events;
                    for (int j = 0, jcount = events.Length; j < jcount; ++j)
                    {
                        AnimationEvent evt = events[j];
                        // Only events that target OnAnimationEvent become game events. Their
                        // string parameter is the event name.
                        if (evt.functionName.Equals("OnAnimationEvent"))
                        {
                            string name = evt.stringParameter;
                            if (string.IsNullOrEmpty(name))
                                continue;

                            foundEvents.Add(name);
                            // An existing entry is kept rather than replaced, so the same
                            // GameEvent object survives a re-gather.
                            if (!m_GameEvents.Dictionary.Contains(name))
                            {
                                m_GameEvents.Dictionary[name] = new GameEvent();
                            }
                        }
                    }
                }
            }

            // Stale keys are collected first and removed afterwards, because the key collection is
            // being enumerated in the loop above.
            List<string> cleanupList = TempObjects.Get<List<string>>();
            foreach(var key in m_GameEvents.Dictionary.Data.Keys)
            {
                if (!foundEvents.Contains(key))
                {
                    cleanupList.Add(key);
                }
            }

            for (int i = 0, icount = cleanupList.Count; i < icount; ++i)
                m_GameEvents.Dictionary.Data.Remove(cleanupList[i]);

            cleanupList.Clear();
            TempObjects.Release(cleanupList);

            foundEvents.Clear();
            TempObjects.Release(foundEvents);
        }

        /// <summary>
        /// Called by the Animator when a clip event targeting this method fires.
        /// </summary>
        void OnAnimationEvent(string eventName)
        {
            m_GameEvents.Signal(eventName);
        }
    }
}
