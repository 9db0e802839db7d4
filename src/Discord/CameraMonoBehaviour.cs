/*
 * Base camera component that keeps a CameraStateData snapshot (reference point, offset, rotation,
 * field of view, clip planes), which subclasses fill through the ApplyState overloads and which
 * the CameraManager found among the parents reads and switches between. It also corrects the
 * camera for collisions: BuildSpaceSegments sweeps a sphere from pivot to camera and back to split
 * that line into free intervals, and CorrectForCollisions picks the interval that holds or lies
 * nearest the smoothed contact distance, then moves the camera along the pivot direction. The
 * static hit and collider buffers are shared by every instance, and the NonAlloc physics queries
 * drop any results beyond their capacity.
 */
using UnityEngine;
using System.Collections.Generic;
using RaycastExtensions;

namespace Discord
{
    public class CameraMonoBehaviour : PlayerSpecificMonoBehaviour
    {
        /// <summary>
        /// Serialized so the state survives in the scene, but hidden from the inspector.
        /// </summary>
        [SerializeField, HideInInspector]
        CameraStateData m_State = new CameraStateData();

        /// <summary>
        /// Filled lazily by the Manager getter.
        /// </summary>
        private CameraManager m_Manager = null;
        /// <summary>
        /// Seconds the pivot-to-camera line has been split by obstacles; CorrectForCollisions adds
        /// each frame's deltaTime while occluded and resets it to zero otherwise.
        /// </summary>
        private float m_occludedTime = 0.0f;

        [HideInInspector]
        protected SmoothFloat m_contactDistance = new SmoothFloat();

        public CameraStateData State { get { return m_State; } }

        /// <summary>
        /// Shortcut accessor for camera manager's focusfollow module
        /// </summary>
        /// <value>The focus follow.</value>
        public CameraFocusFollowModule FocusFollow { get { return Manager.FocusFollow; } }

        /// <summary>
        /// Can cameras assume that a new enter of their mode, or fullupdate hasn't occured recently?
        /// This is a hint to possibly switch off smoothing/spring filtering etc. It is not guaranteed that it will be true, but should
        /// only be false if the camera has been the primary active camera consecutively..
        /// This hint can be used to prevent avoidable spring deformations on consecutive hard cuts.
        /// </summary>
        /// <value><c>true</c> if needs spring update; otherwise, <c>false</c>.</value>
        public bool NeedsFullUpdate { get { return (m_State.ActivationFrame >= (Manager.CurrentFrame - 1)); } }

        /// <summary>
        /// Write-only; passes the rate straight to the smoothed contact distance.
        /// </summary>
        public float ContactTrackingRate { set { m_contactDistance.SetTrackingRate(value); } }

        #region Cached variables for collision detection
        /// <summary>
        /// One 300-entry buffer shared by all cameras; each sphere cast overwrites it, so earlier
        /// results must be copied out before the next cast.
        /// </summary>
        public static RaycastHit[] HitCache
        {
            get
            {
                if (m_Hits == null)
                {
                    m_Hits = new RaycastHit[300];
                }
                return m_Hits;
            }
        }
        private static RaycastHit[] m_Hits;
        /// <summary>
        /// One 50-entry buffer shared by all cameras for overlap queries at the pivot.
        /// </summary>
        public static Collider[] ColliderCache
        {
            get
            {
                if (m_Colliders == null)
                {
                    m_Colliders = new Collider[50];
                }
                return m_Colliders;
            }
        }
        private static Collider[] m_Colliders;
        #endregion

        /// <summary>
        /// Looks up a CameraManager among the parents whenever the cache is null, which in Unity
        /// includes a destroyed manager; the setter can inject one directly.
        /// </summary>
        public CameraManager Manager
        {
            get
            {
                if (m_Manager == null)
                {
                    m_Manager = GetComponentInParent<CameraManager>();
                }
                return m_Manager;
            }
            set
            {
                m_Manager = value;
            }
        }

        #region Vitals
        /// <summary>
        /// So the camera can update its own position if music doesn't happen to be calling SetState functions.
        /// This makes it possible for cameras to run on their own without relying on being told to during the input module phase.
        /// This function will be called only during the LateUpdate() phase of a camera that is currently the primary one.
        /// </summary>
        public virtual void UpdateState()
        {
        }

        /// <summary>
        /// Apply a new camera clipping range.
        /// </summary>
        /// <param name="near">Near.</param>
        /// <param name="far">Far.</param>
        public void ApplyClippingPlanes(float near, float far)
        {
            m_State.m_NearDist = near;
            m_State.m_FarDist = far;
        }
        /// <summary>
        /// The given position becomes the reference point with a zero offset, so State.Position
        /// equals position; the up vector comes from the rotation.
        /// </summary>
        public void ApplyState(Vector3 position, Quaternion rotation, float fov)
        {
            m_State.m_ReferencePoint = position;
            m_State.m_SpaceUpVector = rotation.Up();
            m_State.m_ReferenceOffset = VectorUtils.zero3;
            m_State.m_Rotation = rotation;
            m_State.m_FieldOfView = fov;
        }
        /// <summary>
        /// Apply the transform and fov to just reference point,up,fov state.
        /// </summary>
        /// <param name="referencePoint"></param>
        /// <param name="upVector"></param>
        /// <param name="fov"></param>
        public void ApplyState(Vector3 referencePoint, Vector3 upVector, float fov)
        {
            m_State.m_ReferencePoint = referencePoint;
            m_State.m_SpaceUpVector = upVector;
            // Offset is derived so that Position (reference point plus offset) reproduces the
            // transform: transform at (0,2,-5) and reference (0,1,0) give offset (0,1,-5).
            // Rotation is taken from the transform, not from upVector.
            m_State.m_ReferenceOffset = transform.position - referencePoint;
            m_State.m_Rotation = transform.rotation;
            m_State.m_FieldOfView = fov;
        }
        /// <summary>
        /// Keeps the current field of view.
        /// </summary>
        public void ApplyState(Vector3 referencePoint, Vector3 upVector)
        {
            ApplyState(referencePoint, upVector, m_State.m_FieldOfView);
        }
        /// <summary>
        /// Takes the up vector from the transform's rotation and keeps the current field of view.
        /// </summary>
        public void ApplyState(Vector3 referencePoint)
        {
            ApplyState(referencePoint, transform.rotation.Up(), m_State.m_FieldOfView);
        }
        /// <summary>
        /// Uses the transform position as the reference point, so the stored offset becomes zero.
        /// </summary>
        public void SetState()
        {
            ApplyState(transform.position, transform.rotation.Up(), m_State.m_FieldOfView);
        }
        /// <summary>
        /// Copies every copied field of the manager's current state, including its activation
        /// frame.
        /// </summary>
        public void MatchCurrentCameraState()
        {
            m_State.Copy(Manager.CameraState);
        }
        /// <summary>
        /// Asks the manager to blend to this camera over blendTime.
        /// </summary>
        public void SwitchCamera(float blendTime)
        {
            Manager.SwitchCamera(this, blendTime);
        }
        public void SwitchCamera(CameraMonoBehaviour newCamera, float blendTime)
        {
            Manager.SwitchCamera(newCamera, blendTime);
        }
        public virtual void SetTransform(Transform transform)
        {
        }
        public virtual void OnCameraActivation() { }

        /// <summary>
        /// Hook called through CameraStateData.EnterBlendTree; ExitBlendTree below is its
        /// counterpart.
        /// </summary>
        public virtual void EnterBlendTree()
        {
        }
        public virtual void ExitBlendTree()
        {
        }
        #endregion

        /// <summary>
        /// Layer index of "CameraCollision", looked up on the first BuildSpaceSegments call; -1
        /// means not yet resolved, and NameToLayer also returns -1 for an unknown name, so a
        /// missing layer is looked up again on every call.
        /// </summary>
        static int m_GooLayerID = -1;
        /// <summary>
        /// A free interval along the pivot-to-camera line, measured as distances from the pivot,
        /// with the normals of the surfaces bounding each end (zero where no surface bounds it).
        /// </summary>
        private class CamSpaceSegment
        {
            public float m_minDistance;
            public float m_maxDistance;
            public Vector3 m_MinNormal;
            public Vector3 m_MaxNormal;
        }
        /// <summary>
        /// Fills target with the free intervals between pivot and camera and returns their count,
        /// which is at least 1 with segment 0 always starting at distance 0. pivotPos is passed by
        /// ref because it may be raised out of a box on the camera-collision layer.
        /// </summary>
        int BuildSpaceSegments(ref Vector3 pivotPos, Vector3 cameraPos, Quaternion rotation, ref List<CamSpaceSegment> target, LayerMask testMask, float radius = 0.7f)
        {
            if (m_GooLayerID == -1)
            {
                m_GooLayerID = LayerMask.NameToLayer("CameraCollision");
            }

            LayerMask cullLayerMask = testMask;
            // target is a reused pooled list, so old segments are dropped first.
            target.Clear();
            Collider[] colliders = ColliderCache;
            // Colliders already touching the pivot sphere; the pivot starts inside these.
            int overlapCount = Physics.OverlapSphereNonAlloc(pivotPos, radius, colliders, cullLayerMask.value, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < overlapCount; i++)
            {
                // Only the first matching box is handled. Its top is center.y + extents.y, and the
                // pivot is lifted 1.1 radii above it: center 2, extent 1 and radius 0.7 put the
                // pivot at y 3.77. The overlap is then redone from the new point.
                if (colliders[i].gameObject.layer == m_GooLayerID
                        && colliders[i] is BoxCollider)
                {
                    BoxCollider collider = (BoxCollider)colliders[i];
                    float goo_upper = collider.bounds.center.y + collider.bounds.extents.y;
                    pivotPos.y = goo_upper + radius * 1.1f;
                    overlapCount = Physics.OverlapSphereNonAlloc(pivotPos, radius, colliders, cullLayerMask.value, QueryTriggerInteraction.Ignore);
                    break;
                }
            }
            // Direction and length are measured from the possibly lifted pivot.
            Vector3 deltaVec = (cameraPos - pivotPos);
            float camMagnitude = deltaVec.magnitude;
            Vector3 camNormal = deltaVec.normalized;
            RaycastHit[] raycastHits = HitCache;
            // The forward sweep finds where the line enters obstacles.
            int hitCount = Physics.SphereCastNonAlloc(pivotPos, radius, camNormal, HitCache, camMagnitude, cullLayerMask.value, QueryTriggerInteraction.Ignore);
            if (hitCount > 0 || overlapCount > 0)
            {
                HitSortOnDistanceLowest comp = TempObjects.Get<HitSortOnDistanceLowest>();
                List<ExtendedHitInfo> outHits = TempObjects.Get<List<ExtendedHitInfo>>();
                outHits.Clear();
                for (int i = 0; i < hitCount; i++)
                {
                    bool shouldSkip = false;
                    float hitDistance = HitCache[i].distance;
                    // Unity reports colliders that overlap the sphere at the start of a cast with
                    // distance 0; those already counted by the overlap query are skipped so they
                    // are not entered twice.
                    if (hitDistance == 0.0f)
                    {
                        for (int j = 0; j < overlapCount; j++)
                        {
                            if (raycastHits[i].collider == colliders[j])
                            {
                                shouldSkip = true;
                                break;
                            }
                        }
                    }
                    if (!shouldSkip)
                    {
                        // Hits are copied into pooled ExtendedHitInfo objects because the reverse
                        // cast below overwrites the shared buffer.
                        ExtendedHitInfo info = TempObjects.Get<ExtendedHitInfo>();
                        info.m_Distance = hitDistance;
                        info.m_Normal = HitCache[i].normal;
                        info.m_Point = HitCache[i].point;
                        info.m_Hit = HitCache[i];
                        outHits.Add(info);
                    }
                }
                // Sorted with the distance comparer so the sweep below can walk entries in order
                // of distance.
                outHits.Sort(comp);

                //raycast in the opposite direction
                hitCount = Physics.SphereCastNonAlloc(cameraPos, radius, -camNormal, HitCache, camMagnitude, cullLayerMask.value, QueryTriggerInteraction.Ignore);
                // The reverse sweep finds where the line leaves obstacles. Its distances are
                // converted to distances from the pivot: with a length of 10, a hit 3 from the
                // camera lies 7 from the pivot.
                if (hitCount > 0)
                {
                    List<ExtendedHitInfo> secondaryOutHits = TempObjects.Get<List<ExtendedHitInfo>>();
                    secondaryOutHits.Clear();
                    for (int i = 0; i < hitCount; i++)
                    {
                        ExtendedHitInfo info = TempObjects.Get<ExtendedHitInfo>();
                        info.m_Distance = camMagnitude - HitCache[i].distance;
                        info.m_Normal = HitCache[i].normal;
                        info.m_Point = HitCache[i].point;
                        info.m_Hit = HitCache[i];
                        secondaryOutHits.Add(info);
                    }
                    secondaryOutHits.Sort(comp);

                    //compute the segments
                    int secondaryCounter = 0;
                    // Merges the two ordered lists. Each forward hit enters an obstacle
                    // (interiorCount + 1) and each reverse hit leaves one (- 1), starting from
                    // overlapCount because the pivot begins inside those colliders. An exhausted
                    // list yields camMagnitude as a sentinel. With a length of 10, an entry at 3
                    // and an exit at 5, the sweep records [0,3] and then [5,10].
                    int primaryCounter = 0;
                    int interiorCount = overlapCount;
                    float curCamPosition = 0.0f;
                    Vector3 curNormal = VectorUtils.zero3;
                    float curTarget0 = 0.0f;
                    float curTarget1 = 0.0f;
                    Vector3 curTargetNormal0 = VectorUtils.zero3;
                    Vector3 curTargetNormal1 = VectorUtils.zero3;
                    while (curCamPosition < camMagnitude)
                    {
                        if (primaryCounter < outHits.Count)
                        {
                            curTarget0 = outHits[primaryCounter].m_Distance;
                            curTargetNormal0 = outHits[primaryCounter].m_Normal;
                        }
                        else
                        {
                            curTarget0 = camMagnitude;
                            curTargetNormal0 = -camNormal;
                        }

                        if (secondaryCounter < secondaryOutHits.Count)
                        {
                            curTarget1 = secondaryOutHits[secondaryCounter].m_Distance;
                            curTargetNormal1 = secondaryOutHits[secondaryCounter].m_Normal;
                        }
                        else
                        {
                            curTarget1 = camMagnitude;
                            curTargetNormal1 = camNormal;
                        }

                        // Outside every obstacle, so the span from the current position to the
                        // next entry is free space.
                        if (interiorCount == 0)
                        {
                            //add a breakdown
                            CamSpaceSegment segment = TempObjects.Get<CamSpaceSegment>();
                            segment.m_minDistance = curCamPosition;
                            segment.m_MinNormal = curNormal;
                            segment.m_maxDistance = curTarget0;
                            segment.m_MaxNormal = curTargetNormal0;
                            target.Add(segment);
                        }

                        //advance to the next position.
                        if (curTarget0 < curTarget1)
                        {
                            interiorCount += 1;
                            curCamPosition = curTarget0;
                            curNormal = curTargetNormal0;
                            primaryCounter += 1;
                        }
                        else
                        {
                            // Ties go to this branch, so an exit is consumed before an entry at
                            // the same distance.
                            interiorCount -= 1;
                            curCamPosition = curTarget1;
                            curNormal = curTargetNormal1;
                            secondaryCounter += 1;
                        }
                    }
                    // Returns the pooled hit entries and list to TempObjects.
                    for (int i = 0, count = secondaryOutHits.Count; i < count; i++)
                    {
                        TempObjects.Release(secondaryOutHits[i]);
                    }
                    secondaryOutHits.Clear();
                    TempObjects.Release(secondaryOutHits);
                }
                else if (overlapCount == 0)
                {
                    // The reverse cast hit nothing and the pivot overlaps nothing. outHits has at
                    // least one entry here, because no hit was skipped and the outer branch
                    // required hitCount > 0. The free span runs from the pivot to the first entry.
                    CamSpaceSegment segment = TempObjects.Get<CamSpaceSegment>();
                    segment.m_minDistance = 0.0f;
                    segment.m_maxDistance = outHits[0].m_Distance;
                    segment.m_MaxNormal = VectorUtils.zero3;
                    segment.m_MinNormal = VectorUtils.zero3;
                    target.Add(segment);
                }

                TempObjects.Release(comp);
                for (int i = 0, count = outHits.Count; i < count; i++)
                {
                    TempObjects.Release(outHits[i]);
                }
                outHits.Clear();
                TempObjects.Release(outHits);
            }
            else
            {
                // Nothing was hit and nothing overlaps the pivot, so the whole line is free.
                CamSpaceSegment segment = TempObjects.Get<CamSpaceSegment>();
                segment.m_minDistance = 0.0f;
                segment.m_maxDistance = camMagnitude;
                segment.m_MaxNormal = VectorUtils.zero3;
                segment.m_MinNormal = VectorUtils.zero3;
                target.Add(segment);
            }

            //Loop back the ending as a "closed area" segment.
            if (target.Count == 0 ||
                target[0].m_minDistance > 0.0f)
            {
                // When the pivot is enclosed or the first free span starts away from it, a
                // zero-length [0,0] segment is put first, so callers can rely on segment 0
                // existing and starting at the pivot.
                CamSpaceSegment segment = TempObjects.Get<CamSpaceSegment>();
                segment.m_minDistance = 0.0f;
                segment.m_maxDistance = 0.0f;
                segment.m_MaxNormal = VectorUtils.zero3;
                segment.m_MinNormal = VectorUtils.zero3;
                target.Insert(0, segment);
            }

            // The count includes that leading segment.
            return target.Count;
        }

        /// <summary>
        /// pivotPos is a local copy here, so a lift done by BuildSpaceSegments affects the
        /// direction and final position computed below but not the caller's value. It returns false
        /// when the camera collapses onto the pivot.
        /// </summary>
        protected bool CorrectForCollisions(Vector3 pivotPos, ref Vector3 cameraPos, ref Quaternion rotation,
                                            LayerMask testMask, float radius = 0.5f)
        {
            // Pooled list; its segments and the list itself are released at the end.
            List<CamSpaceSegment> spaceSegments = TempObjects.Get<List<CamSpaceSegment>>();
            int segmentCount = BuildSpaceSegments(ref pivotPos, cameraPos, rotation, ref spaceSegments, testMask, radius);
            // More than one segment means obstacles split the line.
            bool occlusion = (segmentCount > 1);

            // The target is the current smoothed contact distance, not the raw pivot-to-camera
            // distance.
            float desiredDist = m_contactDistance.Value;
            float solutionDistance = desiredDist;
            bool isDistJump = false;
            bool isOcclusionContact = false;
            Vector3 camDirection = (cameraPos - pivotPos).normalized;

            float startOffset = (pivotPos - cameraPos).magnitude;
            bool solveCollision = true;
            if (segmentCount > 0)
            {
                int bestSegment = -1;
                int lastInteriorSegment = 0;
                float shortestSegmentDist = float.MaxValue;
                int closestSegment = -1;
                // For each segment this measures how far the desired distance lies outside it (0
                // if inside). It remembers the last segment lying wholly before the desired point,
                // and keeps the first segment on ties because the comparison is strict.
                for (int i = 0; i < segmentCount && bestSegment < 0; i++)
                {
                    float curSegmentDist = 0.0f;
                    if (desiredDist >= spaceSegments[i].m_minDistance &&
                        desiredDist <= spaceSegments[i].m_maxDistance)
                    {
                        curSegmentDist = 0;
                    }
                    else if (desiredDist < spaceSegments[i].m_minDistance)
                    {
                        curSegmentDist = (spaceSegments[i].m_minDistance - desiredDist);
                    }
                    else if (desiredDist > spaceSegments[i].m_maxDistance)
                    {
                        curSegmentDist = (desiredDist - spaceSegments[i].m_maxDistance);
                        lastInteriorSegment = i;
                    }
                    if (curSegmentDist < shortestSegmentDist)
                    {
                        closestSegment = i;
                        shortestSegmentDist = curSegmentDist;
                    }
                }
                // Within 0.5 of a segment, that segment is used. Otherwise it falls back to the
                // last segment before the desired point and forces a snap. With segments [0,3] and
                // [5,10], desired 4.8 picks [5,10] (gap 0.2), while desired 4 ties at gap 1 and
                // falls back to [0,3] as a contact.
                if (shortestSegmentDist < 0.5f)
                {
                    bestSegment = closestSegment;
                }
                else
                {
                    bestSegment = lastInteriorSegment;
                    isOcclusionContact = true;
                }

                // The camera goes to the far end of the chosen free span, pulled in by a tiny
                // epsilon so it stays inside.
                solutionDistance = spaceSegments[bestSegment].m_maxDistance - 0.0001f;
            }
            else
            {
                solutionDistance = 0.0f;
                solveCollision = false;
            }

            // SetNow is used when the solution is closer than the current value by more than
            // 0.005, or on an occlusion contact; otherwise the new value is assigned, and Update
            // then advances it by deltaTime.
            if (!isDistJump && (solutionDistance < m_contactDistance.Value - (0.005f) || isOcclusionContact))
            {
                m_contactDistance.SetNow(solutionDistance);
            }
            else
            {
                m_contactDistance.Value = solutionDistance;
            }

            m_contactDistance.Update(Time.deltaTime);
            float castDist = m_contactDistance.Value;

            // A near-zero distance puts the camera on the pivot and reports no collision solution.
            if (castDist > 0.0001f)
            {
                cameraPos = pivotPos + (camDirection * m_contactDistance.Value);
            }
            else
            {
                cameraPos = pivotPos;
                solveCollision = false;
            }

            // The occlusion time counts seconds of continuous splitting.
            if (occlusion)
            {
                m_occludedTime += Time.deltaTime;
            }
            else
            {
                m_occludedTime = 0.0f;
            }

            // Each pooled segment is released before the list.
            for (int i = 0, count = spaceSegments.Count; i < count; i++)
            {
                TempObjects.Release(spaceSegments[i]);
            }
            spaceSegments.Clear();
            TempObjects.Release(spaceSegments);
            return solveCollision;
        }

    }
}
