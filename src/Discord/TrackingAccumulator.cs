/*
 * Collects tracking values per unique id and sends them in batches. Callers get a record from
 * GetAccumulation, which marks it dirty, and write fields into it. About every ten seconds, and
 * again when disabled, every dirty record is sent through Tracking as a position-plus-variables
 * event and marked clean.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Discord
{
    public class TrackingAccumulator : DiscordSystem<TrackingAccumulator>
    {
        public class Accumulation
        {
            public string m_EventName = null;
            public Vector3 m_Position = VectorUtils.zero3;
            public string m_String1 = null;
            public string m_String2 = null;
            public string m_String3 = null;
            public int m_Int1 = 0;
            public int m_Int2 = 0;
            public int m_Int3 = 0;
            /// <summary>
            /// Set by every GetAccumulation call and cleared only after the record has been passed
            /// to Tracking.
            /// </summary>
            public bool m_Dirty = false;

            public Accumulation(string name)
            {
                m_EventName = name;
            }
        }


        public float m_Frequency = 10;
        Dictionary<string, Accumulation> m_Accumulations = new Dictionary<string, Accumulation>();


        /// <summary>
        /// Records are keyed by uniqueId. The event name is stored only when the record is first
        /// created, so a later call with a different name keeps the first name.
        /// </summary>
        public Accumulation GetAccumulation(string uniqueId, string eventName)
        {
            Accumulation accumulation;
            if (!m_Accumulations.TryGetValue(uniqueId, out accumulation))
            {
                accumulation = new Accumulation(eventName);
                m_Accumulations[uniqueId] = accumulation;
            }
            // Dirty is set even if the caller then changes nothing, so the record is sent again on
            // the next flush.
            accumulation.m_Dirty = true;
            return accumulation;
        }

        void Start()
        {
            // Created with the critical systems, so it starts while boot is still under way.
            if (BootLoader.BootStarted)
                StartCoroutine(TrackingAccumulator_OccasionalUpdate());
        }

        private void FlushDirtyAccumulators()
        {
            // Without Tracking, nothing is sent and dirty flags stay set for a later flush.
            if (Tracking.Exists)
            {
                foreach (var nameToAccumulation in m_Accumulations)
                {
                    var accumulation = nameToAccumulation.Value;
                    if (accumulation.m_Dirty)
                    {


                        NetRequest netRequest = Tracking.Instance.StartTrackingEvent(accumulation.m_EventName);
                        Tracking.Instance.AddTrackingPosition(ref netRequest, accumulation.m_Position);
                        // The int and string overloads both write the var1 to var3 fields. Zero
                        // ints and null strings are left out.
                        Tracking.Instance.AddTrackingVars(
                            ref netRequest,
                            accumulation.m_Int1,
                            accumulation.m_Int2,
                            accumulation.m_Int3
                            );
                        Tracking.Instance.AddTrackingVars(
                            ref netRequest,
                            accumulation.m_String1,
                            accumulation.m_String2,
                            accumulation.m_String3
                            );
                        // Tracking sends the request when connected and queues it while
                        // connecting. Otherwise it does nothing with it. Either way the record is
                        // marked clean.
                        Tracking.Instance.SendRequest(ref netRequest);
                        accumulation.m_Dirty = false;
                    }
                }
            }
        }

        private IEnumerator TrackingAccumulator_OccasionalUpdate()
        {
            float frequency = 10f;

            while (true)
            {
                // Waits 9.9 to 10.1 seconds, so flushes do not land on a fixed beat.
                yield return YieldUtils.Seconds(frequency + UnityEngine.Random.Range(-0.1f, 0.1f));
                FlushDirtyAccumulators();
            }
        }

        /// <summary>
        /// Sends whatever is still dirty when the component is disabled.
        /// </summary>
        void OnDisable()
        {
            FlushDirtyAccumulators();
        }
    }

}
