/*
 * Once scenes have loaded, adds and configures a combiner on this object and combines. It chooses
 * ClusteringMeshCombiner or MeshCombiner from m_UseClustering, copies its own settings over, then
 * sends MeshCombined. It registers with SceneLoader in OnPostLoad and OnEnable only when
 * BootLoader.Booted, and unregisters in OnDisable. BuildThis does the same work at once and then
 * finishes the given job.
 */
using UnityEngine;

namespace Discord
{
    public class MeshAutoCombiner : PostLoadMonoBehaviour
    {
        public bool m_UseClustering;
        public bool m_CreateColliders = true;
        public MeshCombiner.CombineFate m_OriginalObjectFate = MeshCombiner.CombineFate.Deactivate;
        /// <summary>
        /// Passed to the clustering combiner as its base cluster radius; MeshCombiner does not use
        /// it.
        /// </summary>
        public float m_IdealClusterRadius = 15f;

        public override void OnPostLoad()
        {
            if (BootLoader.Booted)
            {
                SceneLoader.CallOnSceneLoaded(this.OnAllScenesLoaded);
            }
        }

        private void OnDisable()
        {
            SceneLoader.RemoveCallOnSceneLoaded(this.OnAllScenesLoaded);
        }

        public void BuildThis(IJobInterface job)
        {
            this.OnAllScenesLoaded();
            job.Finish();
        }

        private void OnAllScenesLoaded()
        {
            // Unity's overloaded equality reports a destroyed component as null, so a callback
            // that arrives after destruction returns here.
            if (this == null)
            {
                return;
            }

            if (m_UseClustering)
            {
                ClusteringMeshCombiner combiner = ExtendedMonoBehaviour.CheckForOrAddComponent<ClusteringMeshCombiner>(gameObject, true);
                if (combiner != null)
                {
                    combiner.m_CreateColliders = m_CreateColliders;
                    // The cast keeps each value's meaning because both enums declare the same four
                    // members in the same order.
                    combiner.m_OriginalObjectFate = (ClusteringMeshCombiner.CombineFate)m_OriginalObjectFate;
                    combiner.m_MaxClusterRadius = m_IdealClusterRadius;
                    combiner.SetCombined(true);
                }
            }
            else
            {
                MeshCombiner combiner = ExtendedMonoBehaviour.CheckForOrAddComponent<MeshCombiner>(gameObject, true);
                if (combiner != null)
                {
                    combiner.m_CreateColliders = m_CreateColliders;
                    combiner.m_OriginalObjectFate = m_OriginalObjectFate;
                    combiner.SetCombined(true);
                }
            }

            // Sent even when no combiner was found. DontRequireReceiver avoids an error when
            // nothing handles the message.
            this.SendMessage("MeshCombined", SendMessageOptions.DontRequireReceiver);

        }

        void OnEnable()
        {
            if (BootLoader.Booted)
            {
                SceneLoader.CallOnSceneLoaded(this.OnAllScenesLoaded);
            }
        }
    }
}
