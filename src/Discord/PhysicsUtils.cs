// Project type: physics queries into shared result buffers, returned with a count of valid entries.
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// The returned arrays are shared and overwritten by the next query of the same kind; only the
    /// first count entries are valid. Main thread only.
    /// </summary>
    public static class PhysicsUtils
    {
        private const int k_BufferSize = 256;
        private static Collider[] s_Colliders = new Collider[k_BufferSize];
        private static RaycastHit[] s_Hits = new RaycastHit[k_BufferSize];

        public static Collider[] OverlapSphereNonAlloc(Vector3 position, float radius, out int count)
        {
            return OverlapSphereNonAlloc(position, radius, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, out count);
        }

        public static Collider[] OverlapSphereNonAlloc(Vector3 position, float radius, int layerMask, out int count)
        {
            return OverlapSphereNonAlloc(position, radius, layerMask, QueryTriggerInteraction.UseGlobal, out count);
        }

        public static Collider[] OverlapSphereNonAlloc(Vector3 position, float radius, int layerMask, QueryTriggerInteraction triggers, out int count)
        {
            count = Physics.OverlapSphereNonAlloc(position, radius, s_Colliders, layerMask, triggers);
            return s_Colliders;
        }

        public static RaycastHit[] RaycastAllNonAlloc(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers, out int count)
        {
            count = Physics.RaycastNonAlloc(ray, s_Hits, maxDistance, layerMask, triggers);
            return s_Hits;
        }

        public static bool RaycastNonAlloc(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            return Physics.Raycast(origin, direction, out hit, maxDistance, layerMask, triggers);
        }

        /// <summary>
        /// The nearest of all the sphere's hits along the cast.
        /// </summary>
        public static bool SpherecastClosestNonAlloc(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers, out RaycastHit hit)
        {
            int count = Physics.SphereCastNonAlloc(origin, radius, direction, s_Hits, maxDistance, layerMask, triggers);
            hit = default(RaycastHit);
            for (int i = 0; i < count; ++i)
            {
                if (i == 0 || s_Hits[i].distance < hit.distance)
                {
                    hit = s_Hits[i];
                }
            }
            return count > 0;
        }

        /// <summary>
        /// Component-wise product.
        /// </summary>
        public static Vector3 MultiplyVectors(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }
}
