// Project type: one GameObjectPool per prefab, so spawned objects are reused instead of destroyed.
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    public static class ObjectPoolManager
    {
        private static Dictionary<GameObject, GameObjectPool> s_Pools = new Dictionary<GameObject, GameObjectPool>();

        private static GameObjectPool GetPool(GameObject prefab)
        {
            GameObjectPool pool;
            if (!s_Pools.TryGetValue(prefab, out pool))
            {
                pool = new GameObjectPool(prefab);
                s_Pools[prefab] = pool;
            }
            return pool;
        }

        /// <summary>
        /// A copy of the prefab, active, at the given pose.
        /// </summary>
        public static GameObject Pop(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return GetPool(prefab).Pop(position, rotation);
        }

        /// <summary>
        /// A copy of the prefab, left inactive for the caller to set up and activate.
        /// </summary>
        public static GameObject PopDisabled(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return GetPool(prefab).PopDisabled(position, rotation);
        }

        /// <summary>
        /// Returns a popped object to its pool. An object that no pool made has nowhere to go and
        /// is destroyed.
        /// </summary>
        public static void Push(GameObject obj)
        {
            ObjectPoolMarker marker = obj.GetComponent<ObjectPoolMarker>();
            if (marker != null && marker.m_ObjectPool != null)
            {
                marker.ReturnToPool();
            }
            else
            {
                Object.Destroy(obj);
            }
        }
    }
}
