// Project type: the inactive copies of one prefab, ready for reuse.
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Each copy made here carries an ObjectPoolMarker pointing back to this pool, so Push needs
    /// only the object. Copies destroyed while pooled (with their scene or parent) are skipped.
    /// </summary>
    public class GameObjectPool
    {
        private GameObject m_Prefab;
        private List<GameObject> m_Free = new List<GameObject>();

        public GameObjectPool(GameObject prefab)
        {
            m_Prefab = prefab;
        }

        /// <summary>
        /// Returns an inactive copy at the given pose; IPoolObject components hear Popped(prefab)
        /// before the caller activates it.
        /// </summary>
        public GameObject PopDisabled(Vector3 position, Quaternion rotation)
        {
            GameObject obj = null;
            while (obj == null && m_Free.Count > 0)
            {
                obj = m_Free[m_Free.Count - 1];
                m_Free.RemoveAt(m_Free.Count - 1);
            }

            if (obj == null)
            {
                obj = InstantiateExtensions.InstantiateDisabled(null, m_Prefab, position, rotation);
                obj.AddComponent<ObjectPoolMarker>().m_ObjectPool = this;
            }
            else
            {
                obj.transform.position = position;
                obj.transform.rotation = rotation;
            }

            MonoBehaviour[] behaviours = obj.GetComponents<MonoBehaviour>();
            for (int i = 0; i < behaviours.Length; ++i)
            {
                IPoolObject poolObject = behaviours[i] as IPoolObject;
                if (poolObject != null)
                {
                    poolObject.Popped(m_Prefab);
                }
            }
            return obj;
        }

        public GameObject Pop(Vector3 position, Quaternion rotation)
        {
            GameObject obj = PopDisabled(position, rotation);
            obj.SetActive(true);
            return obj;
        }

        /// <summary>
        /// Deactivates the object and keeps it for the next pop; pushing it twice keeps it once.
        /// </summary>
        public void Push(GameObject obj)
        {
            obj.SetActive(false);
            if (!m_Free.Contains(obj))
            {
                m_Free.Add(obj);
            }
        }
    }
}
