/*
 * Gathers a list of CameraFocus components into what a follow camera tracks: primary and secondary
 * bounding spheres, influence-weighted positions, directions and radii, averaged forwards and
 * normals, frame offsets, state flags and tracking flags. UpdateFocusData rebuilds all of these at
 * most once per frame. Start runs it and places the pivot on the primary position; LateUpdate runs
 * it again before dragging the pivot after the primary position with a dead zone and feeding the
 * results into two SmoothPosition trackers. A static registry of global foci, separate from any
 * instance's list, supplies the nearest unclaimed secondary focus within a trigger distance.
 */
using UnityEngine;
namespace Discord
{
    [AddComponentMenu("Discord/Camera/Focus Follow Module")]
    public class CameraFocusFollowModule : ExtendedMonoBehaviour
    {
        public CameraFocusFollowModule()
        {
        }

        /// <summary>
        /// Returns the dead-zone pivot itself, not the value held by m_subjectPosition.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return m_currentPivot;
            }
        }

        public Vector3 Velocity
        {
            get
            {
                return m_subjectVelocity.Value;
            }
        }

        public Vector3 RawVelocity
        {
            get
            {
                return m_RawVelocity;
            }
        }

        public bool IsMoving
        {
            get
            {
                // A squared magnitude above 0.1 means a velocity above about 0.32 units per
                // second.
                return m_subjectVelocity.Value.sqrMagnitude > 0.1f;
            }
        }

        public float Radius
        {
            get
            {
                return m_primaryBounds.radius;
            }
        }

        public Vector3 PrimaryPosition
        {
            get
            {
                return m_primaryBounds.position;
            }
        }

        public Vector3 SecondaryPosition
        {
            get
            {
                return m_secondaryBounds.position;
            }
        }

        public float SecondaryRadius
        {
            get
            {
                return m_secondaryBounds.radius;
            }
        }

        public Vector3 CompletePosition
        {
            get
            {
                // When at least one primary focus is active, this equals the secondary sphere's
                // position, because m_SecondaryOffset was taken from these same spheres. With no
                // secondaries it equals the primary position.
                return m_primaryBounds.position + m_SecondaryOffset;
            }
        }

        /// <summary>
        /// Each weighted value is a sum of every focus's value times its share of the total
        /// influence on its side. The sums are not renormalised, so directions can be shorter than
        /// unit length, and they are zero when no focus on that side has positive influence.
        /// </summary>
        public Vector3 WeightedPrimaryPosition
        {
            get
            {
                return m_WeightedPrimaryPos;
            }
        }

        public Vector3 WeightedSecondaryPosition
        {
            get
            {
                return m_WeightedSecondaryPos;
            }
        }

        public Vector3 WeightedPrimaryForward
        {
            get
            {
                return m_WeightedPrimaryFwd;
            }
        }

        public Vector3 WeightedSecondaryForward
        {
            get
            {
                return m_WeightedSecondaryFwd;
            }
        }
        public Vector3 WeightedPrimaryNormal
        {
            get
            {
                return m_WeightedPrimaryNormal;
            }
        }
        public Vector3 WeightedSecondaryNormal
        {
            get
            {
                return m_WeightedSecondaryNormal;
            }
        }
        public float WeightedPrimaryRadius
        {
            get
            {
                return m_WeightedPrimaryRadius;
            }
        }
        public float WeightedSecondaryRadius
        {
            get
            {
                return m_WeightedSecondaryRadius;
            }
        }
        public bool TrackHorizon
        {
            get
            {
                return m_trackHorizon;
            }
        }

        public bool TrackForward
        {
            get
            {
                return m_trackForward;
            }
        }

        public bool TrackTransform
        {
            get
            {
                return m_trackTransform;
            }
        }

        public bool FaceTrackTransform
        {
            get
            {
                return m_faceTrackedTransform;
            }
        }

        public bool IsChaseStyle
        {
            get
            {
                return m_chaseStyle;
            }
        }

        public Vector3 PrimaryNormal
        {
            get
            {
                return m_avgPrimaryNormal;
            }
        }

        public Vector3 PrimaryForward
        {
            get
            {
                return m_avgPrimaryForward;
            }
        }

        public Vector3 SecondaryOffset
        {
            get
            {
                return m_SecondaryOffset;
            }
        }

        public Vector3 TrackedForward
        {
            get
            {
                return m_avgTrackedForward;
            }
        }

        public Quaternion TrackedTransformRot
        {
            get
            {
                return m_trackedTransformRot;
            }
        }

        public Vector3 TrackedTransformPos
        {
            get
            {
                return m_trackedTransformPos;
            }
        }

        public Vector3 SecondaryForward
        {
            get
            {
                return m_avgSecondaryForward;
            }
        }

        public Vector2 FocusFrameOffset
        {
            get
            {
                return m_FocusFrameOffset;
            }
        }

        public System.Collections.Generic.List<CameraFocus> FocusSet
        {
            get
            {
                return m_focusSet;
            }
        }

        /// <summary>
        /// Write-only; LateUpdate reads the tracking rates, dead zone and speed limit from it.
        /// </summary>
        public FocusFollowParams Params
        {
            set
            {
                m_Params = value;
            }
        }

        /// <summary>
        /// Checks the union of state flags gathered from active foci on the latest UpdateFocusData.
        /// </summary>
        public bool HasStateFlag(string test)
        {
            return m_StateFlags.Contains(test);
        }

        /// <summary>
        /// Runs at most once per Time.frameCount and returns early while the list is null. A first
        /// pass totals influence per side over active foci (non-null, not ignored, enabled) so the
        /// second pass can weight each focus by its share. For example, primaries with influence 1
        /// and 3 at (0,0,0) and (4,0,0) get weights 0.25 and 0.75, giving a weighted position of
        /// (3,0,0). Foci with zero influence still join the bounds and plain averages but not the
        /// weighted sums.
        /// </summary>
        public void UpdateFocusData()
        {
            if (FocusSet == null)
            {
                return;
            }
            if (m_FocusUpdateFrame == Time.frameCount)
            {
                return;
            }
            m_FocusUpdateFrame = Time.frameCount;
            var hasBounds = false;
            var hasPrimaryBounds = false;
            var hasNormal = false;
            var hasSecondaryBounds = false;
            m_trackHorizon = false;
            m_trackForward = false;
            m_trackTransform = false;
            m_faceTrackedTransform = false;
            m_chaseStyle = false;
            m_avgPrimaryForward = VectorUtils.zero3;
            m_avgSecondaryForward = VectorUtils.zero3;
            m_avgTrackedForward = VectorUtils.zero3;
            m_avgPrimaryNormal = VectorUtils.up3;
            m_FocusFrameOffset = VectorUtils.zero2;
            var count = 0f;
            var focusCount = FocusSet.Count;
            m_StateFlags.Clear();
            var hasNullSet = false;
            var totalPrimaryInfluence = 0f;
            var totalSecondaryInfluence = 0f;
            var weightedPrimaryRadius = 0f;
            var weightedSecondaryRadius = 0f;
            var weightedPrimaryAvgPos = VectorUtils.zero3;
            var weightedSecondaryAvgPos = VectorUtils.zero3;
            var weightedPrimaryNormal = VectorUtils.zero3;
            var weightedSecondaryNormal = VectorUtils.zero3;
            var weightedPrimaryFwd = VectorUtils.zero3;
            var weightedSecondaryFwd = VectorUtils.zero3;
            for (var f = 0; f < focusCount; f++)
            {
                var focus = FocusSet[f];
                if ((focus != null) && !focus.m_ignored && focus.enabled)
                {
                    if (focus.m_primary)
                    {
                        totalPrimaryInfluence += focus.m_Influence;
                    }
                    else
                    {
                        totalSecondaryInfluence += focus.m_Influence;
                    }
                }
            }
            for (var g = 0; g < focusCount; g++)
            {
                var thisFocus = FocusSet[g];
                if (thisFocus != null)
                {
                    if (!thisFocus.m_ignored && thisFocus.enabled)
                    {
                        for (int s = thisFocus.m_StateFlags.Count, h = 0; h < s; h++)
                        {
                            // AddUnique keeps each flag once even when several foci carry it.
                            m_StateFlags.AddUnique(thisFocus.m_StateFlags[h]);
                        }
                        count++;
                        // add in the frame offset properly
                        m_FocusFrameOffset += thisFocus.m_FrameOffset;
                        if (thisFocus.m_chaseStyle)
                        {
                            m_chaseStyle = true;
                        }
                        if (thisFocus.m_hasHorizon)
                        {
                            m_trackHorizon = true;
                        }
                        // m_totalBounds starts as the first active focus's bounds and grows
                        // through Add with every later active focus on either side.
                        if (hasBounds)
                        {
                            m_totalBounds.Add(thisFocus.GetBounds());
                        }
                        else
                        {
                            hasBounds = true;
                            m_totalBounds = thisFocus.GetBounds();
                        }
                        if (thisFocus.m_primary)
                        {
                            if (totalPrimaryInfluence > 0f && thisFocus.m_Influence > 0f)
                            {
                                var influence = thisFocus.m_Influence / totalPrimaryInfluence;
                                weightedPrimaryFwd += thisFocus.m_forward * influence;
                                weightedPrimaryNormal += thisFocus.m_normal * influence;
                                weightedPrimaryAvgPos += thisFocus.GetBounds().position * influence;
                                weightedPrimaryRadius += thisFocus.GetBounds().radius * influence;
                            }
                            // The normal starts at up, is replaced by the first primary's normal,
                            // is summed with the rest, and is normalised after the loop; with no
                            // primaries it stays up.
                            if (!hasNormal)
                            {
                                m_avgPrimaryNormal = thisFocus.m_normal;
                            }
                            else
                            {
                                m_avgPrimaryNormal += thisFocus.m_normal;
                            }

                            // and the normal
                            hasNormal = true;
                            if (hasPrimaryBounds)
                            {
                                m_primaryBounds.Add(thisFocus.GetBounds());
                            }
                            else
                            {
                                hasPrimaryBounds = true;
                                m_primaryBounds = thisFocus.GetBounds();
                            }
                            // Unlike the weighted forward, this sums transform.forward with equal
                            // weight and is normalised after the loop.
                            m_avgPrimaryForward += thisFocus.transform.forward;
                        }
                        else
                        {
                            if (totalSecondaryInfluence > 0f && thisFocus.m_Influence > 0f)
                            {
                                var influence = thisFocus.m_Influence / totalSecondaryInfluence;
                                weightedSecondaryFwd += thisFocus.m_forward * influence;
                                weightedSecondaryNormal += thisFocus.m_normal * influence;
                                weightedSecondaryAvgPos += thisFocus.GetBounds().position * influence;
                                weightedSecondaryRadius += thisFocus.GetBounds().radius * influence;
                            }
                            m_avgSecondaryForward += thisFocus.transform.forward;
                            if (hasSecondaryBounds)
                            {
                                m_secondaryBounds.Add(thisFocus.GetBounds());
                            }
                            else
                            {
                                m_secondaryBounds = thisFocus.GetBounds();
                                hasSecondaryBounds = true;
                            }
                        }
                        // Foci whose m_forward is near zero are left out of the tracked sum, which
                        // is not normalised.
                        if (thisFocus.m_trackForward && thisFocus.m_forward.magnitude > 0.001f)
                        {
                            m_trackForward = true;
                            m_avgTrackedForward += thisFocus.m_forward;
                        }

                        // check to see if we're tracking a transform
                        if (thisFocus.m_trackTransform)
                        {
                            if (thisFocus.m_faceTrackedTransform)
                            {
                                m_faceTrackedTransform = true;
                            }
                            m_trackTransform = true;
                            // When several active foci track a transform, the last one in list
                            // order sets the rotation and position.
                            m_trackedTransformRot = thisFocus.m_transRotation;
                            m_trackedTransformPos = thisFocus.m_transPosition;
                        }
                    }
                }
                else
                {
                    hasNullSet = true;
                }
            }
            // clear out the null references
            if (hasNullSet)
            {
                // Only null entries are dropped; ignored and disabled foci stay. m_focusSet is
                // replaced by the new list, so a list obtained earlier from FocusSet still holds
                // the nulls.
                var set = new System.Collections.Generic.List<CameraFocus>(focusCount);
                for (var i = 0; i < focusCount; i++)
                {
                    var p = FocusSet[i];
                    if (p != null)
                    {
                        set.Add(p);
                    }
                }
                m_focusSet = set;
            }

            // if there were no secondary bounds, just create some that mimic the primary ones
            if (!hasSecondaryBounds)
            {
                // With no secondaries, the secondary sphere copies the primary one, which makes
                // m_SecondaryOffset zero.
                m_secondaryBounds = m_primaryBounds;
            }
            focusCount = FocusSet.Count;
            m_avgPrimaryNormal = m_avgPrimaryNormal.normalized;
            // The offset is taken before the no-primary fallback below, so it uses the primary
            // sphere as it stands at this point.
            m_SecondaryOffset = m_secondaryBounds.position - m_primaryBounds.position;
            m_avgSecondaryForward = VectorUtils.SafeNormalize(m_avgSecondaryForward);
            m_WeightedPrimaryPos = weightedPrimaryAvgPos;
            m_WeightedPrimaryFwd = weightedPrimaryFwd;
            m_WeightedPrimaryNormal = weightedPrimaryNormal;
            m_WeightedPrimaryRadius = weightedPrimaryRadius;
            m_WeightedSecondaryPos = weightedSecondaryAvgPos;
            m_WeightedSecondaryNormal = weightedSecondaryNormal;
            m_WeightedSecondaryFwd = weightedSecondaryFwd;
            m_WeightedSecondaryRadius = weightedSecondaryRadius;

            // if there weren't any primary focus sets, then use the total bounds as the primary and treat it all as 1 set of bounds
            if (!hasNormal)
            {
                m_primaryBounds = m_totalBounds;
                m_avgPrimaryForward = m_avgSecondaryForward;
            }
            else
            {
                m_avgPrimaryForward = VectorUtils.SafeNormalize(m_avgPrimaryForward);
            }
            // Without a tracking focus, callers of TrackedForward read the primary forward
            // instead.
            if (!m_trackForward)
            {
                m_avgTrackedForward = m_avgPrimaryForward;
            }
        }

        /// <summary>
        /// Registers new CameraFocus with this CameraFocusFollowModule on demand
        /// </summary>
        /// <param name="focus">Focus to register</param>
        public void RegisterFocus(CameraFocus focus)
        {
            // List.Add accepts duplicates: a focus registered twice is counted twice in
            // UpdateFocusData, and each ReleaseFocus call removes one copy.
            m_focusSet.Add(focus);
        }

        /// <summary>
        /// Releases a registered CameraFocus on demand
        /// </summary>
        /// <param name="focus">Focus to release</param>
        public void ReleaseFocus(CameraFocus focus)
        {
            m_focusSet.Remove(focus);
        }

        /// <summary>
        /// Static CameraFocus registry for global camera focus
        /// focus effects independent of any CameraFocusFollowModules
        /// </summary>
        static System.Collections.Generic.List<CameraFocus> s_GlobalFocusList = new System.Collections.Generic.List<CameraFocus>();

        /// <summary>
        /// Registers a new CameraFocus in the GlobalFocusList
        /// </summary>
        /// <param name="focus">Focus to register</param>
        public static void RegisterGlobalFocus(CameraFocus focus)
        {
            s_GlobalFocusList.Add(focus);
        }

        /// <summary>
        /// Releases a registered CameraFocus from the GlobalFocusList
        /// </summary>
        /// <param name="focus">Focus to release</param>
        public static void ReleaseGlobalFocus(CameraFocus focus)
        {
            s_GlobalFocusList.Remove(focus);
        }

        /// <summary>
        /// Finds the nearest global focus not held by a player (and not ignored) whose sphere comes
        /// within triggerDistance of pos; returns false and an empty sphere when there is none.
        /// </summary>
        public static bool GetGlobalSecondaryFocus(Vector3 pos, float triggerDistance, out DSphere secondary)
        {
            // Distance is measured to the sphere surface and goes negative inside it. A focus 10
            // units away with radius 2 scores 8, so it is skipped for a trigger distance of 5. The
            // strict < keeps the earliest of equally near foci.
            secondary = default(DSphere);
            float best = float.MaxValue;
            for (int i = 0, count = s_GlobalFocusList.Count; i < count; ++i)
            {
                CameraFocus focus = s_GlobalFocusList[i];
                float distance = (focus.GetPosition() - pos).magnitude - focus.m_radius;
                if (!focus.m_ignored && !focus.IsClaimed && distance <= triggerDistance && distance < best)
                {
                    best = distance;
                    secondary = focus.GetBounds();
                }
            }
            return best < float.MaxValue;
        }

        /// <summary>
        /// Determines if movement is primarily along a certain plane
        /// </summary>
        /// <param name="planeNormal">Normal vector of the axis</param>
        public bool IsMovingAcrossPlane(Vector3 planeNormal)
        {
            // Removes the velocity component along planeNormal, then applies the same 0.1
            // squared-magnitude threshold as IsMoving.
            var vel = VectorUtils.ProjectOntoPlane(m_subjectVelocity.Value, planeNormal);
            return vel.sqrMagnitude > 0.1f;
        }

        /// <summary>
        /// Subject velocity projected along a certain plane normal
        /// </summary>
        /// <param name="planeNormal">Normal of the plane to project along</param>
        public Vector3 VelocityAcrossPlane(Vector3 planeNormal)
        {
            return VectorUtils.ProjectOntoPlane(m_subjectVelocity.Value, planeNormal);
        }

        /// <summary>
        /// Resets the pivot to the last focus centre
        /// </summary>
        public void ReCentre()
        {
            // The previous focus centre is the primary position from the latest LateUpdate, so
            // this snaps the pivot without touching the SmoothPosition trackers.
            m_currentPivot = m_prevFocusCentre;
        }

        //--------------------------------------------------------
        /// <summary>
        /// Init first stage
        /// </summary>
        public void Start()
        {
            // Focus data must be gathered before PrimaryPosition is read. Seeding both the pivot
            // and the previous centre with it means the first LateUpdate sees no offset and zero
            // raw velocity, provided the focus has not moved in between.
            UpdateFocusData();
            m_prevFocusCentre = PrimaryPosition;
            m_currentPivot = PrimaryPosition;
        }

        /// <summary>
        /// Readjust focus position once all the children have been positioned
        /// </summary>
        public void LateUpdate()
        {
            // update the focus positions first
            var dt = Time.deltaTime;
            // Returning on a zero step, such as paused time, keeps the velocity division below
            // from dividing by zero and leaves every tracker unchanged.
            if (dt <= 0)
            {
                return;
            }
            UpdateFocusData();
            var FocusPos = PrimaryPosition;
            m_subjectVelocity.SetTrackingRate(m_Params.m_velocityTrackingRate);

            // eval curve without min/max limits
            var trackingRate = m_Params.m_positionTrackingRate + m_Params.m_extraTrackingRateWithVel.Evaluate(Velocity.magnitude);
            m_subjectPosition.SetTrackingRate(trackingRate);

            var offset = FocusPos - m_currentPivot;

            var velocity = VectorUtils.zero3;
            // The pivot moves only by the part of the offset beyond m_deadZone, leaving the focus
            // on the zone's edge. A pivot at (0,0,0), focus at (5,0,0) and dead zone of 2 move the
            // pivot to (3,0,0) and add 3 to m_travelDistance.
            if (offset.magnitude > m_Params.m_deadZone)
            {
                offset = offset.normalized * (offset.magnitude - m_Params.m_deadZone);
                m_travelDistance += offset.magnitude;
                m_currentPivot += offset;
            }
            // Raw velocity comes from the focus centre's movement, not the pivot's, so it is
            // nonzero even while the focus stays inside the dead zone.
            velocity = (FocusPos - m_prevFocusCentre) / dt;
            VectorUtils.LimitLength(ref velocity, m_Params.m_speedLimit);
            m_prevFocusCentre = FocusPos;
            m_RawVelocity = velocity;
            m_subjectVelocity.Value = velocity;
            m_subjectPosition.Value = m_currentPivot;
            m_subjectVelocity.Update(dt);
            m_subjectPosition.Update(dt);
        }

        //--------------------------------------------------------
        /// <summary>
        /// Hard teleport all of the positions
        /// </summary>
        public void TeleportToFocus()
        {
            // Both trackers are set with SetNow, the position to the current pivot and the
            // velocity to zero.
            m_subjectPosition.SetNow(m_currentPivot);
            m_subjectVelocity.SetNow(VectorUtils.zero3);
        }

		/// <summary>
		/// Needs at least two entries in the focus list. Entry 0's forward, with its components
		/// reordered, is turned into a rotation through a matrix whose rows are this object's
		/// right, up and forward axes. Entry 1 supplies the target position and the angular ranges.
		/// </summary>
		public bool IsOnScreen(Vector3 subjectPosition)
		{
            var revMatrix = new Matrix4x4();
			revMatrix.SetRow(0, transform.right);
			revMatrix.SetRow(1, transform.up);
			revMatrix.SetRow(2, transform.forward);
			var newRot = new Quaternion();
			newRot = Quaternion.Euler(revMatrix.MultiplyVector(new Vector3(m_focusSet[0].transform.forward.y, -m_focusSet[0].transform.forward.z, m_focusSet[0].transform.forward.x)));
			var screenPos = m_focusSet[1].transform.position - subjectPosition;
			// Rotating screenPos by the rotation that takes it onto newRot * screenPos gives that
			// rotated vector, with the same length.
			screenPos = Quaternion.FromToRotation(screenPos, newRot * screenPos) * screenPos;
			var rightLimit = Mathf.Tan(m_focusSet[1].Range.m_horizontalRange * Mathf.Deg2Rad) * Vector3.Magnitude(screenPos);
    		var upLimit = Mathf.Tan(m_focusSet[1].Range.m_verticalRange * Mathf.Deg2Rad) * Vector3.Magnitude(screenPos);
			
			// The point counts as on screen when it lies in front (z > 0) and within ±tan(range)
			// times its full distance on x and y. A 30° horizontal range at distance 10 allows |x|
			// below about 5.77.
			return screenPos.x < rightLimit && screenPos.y < upLimit && screenPos.x > -rightLimit && screenPos.y > -upLimit && screenPos.z > 0;
		}

        //--------------------------------------------------------
        [HideInInspector]
        public float m_travelDistance = 0.0f;

        //--------------------------------------------------------
        [HideInInspector]
        public SmoothPosition m_subjectVelocity = new SmoothPosition(2f);

        /// <summary>
        /// LateUpdate resets the tracking rates of both trackers each frame before updating them.
        /// </summary>
        [HideInInspector]
        public SmoothPosition m_subjectPosition = new SmoothPosition(2f);

        //--------------------------------------------------------
        [SerializeField]
        Vector3 m_prevFocusCentre = VectorUtils.zero3;

        /// <summary>
        /// After each LateUpdate, the pivot is no farther than the dead zone from the primary
        /// position.
        /// </summary>
        [SerializeField]
        Vector3 m_currentPivot = VectorUtils.zero3;

        // bounds for all/primary/secondary focus sets
        [SerializeField]
        System.Collections.Generic.List<CameraFocus> m_focusSet = new System.Collections.Generic.List<CameraFocus>();
        /// <summary>
        /// Only meaningful after an UpdateFocusData in which at least one focus was active.
        /// </summary>
        DSphere m_totalBounds;

        /// <summary>
        /// Velocity from the latest LateUpdate, after LimitLength and before it is handed to
        /// m_subjectVelocity.
        /// </summary>
        Vector3 m_RawVelocity = VectorUtils.zero3;

        [HideInInspector]
        public Vector3 m_forcedFocusPoint = VectorUtils.zero3;

        Vector3 m_avgPrimaryNormal;
        Vector3 m_avgPrimaryForward;

        Vector3 m_avgSecondaryForward;

        [HideInInspector]
        public Vector3 m_avgTrackedForward;

        [HideInInspector]
        public Quaternion m_trackedTransformRot;

        [HideInInspector]
        public Vector3 m_trackedTransformPos;

        [HideInInspector]
        public bool m_usingForceFocus;

        private DSphere m_primaryBounds;
        private DSphere m_secondaryBounds;

        private bool m_trackForward;
        // true if we're tracking a transform and not a position or velocity
        private bool m_trackTransform;
        // true if the camera should face the tracked transform
        private bool m_faceTrackedTransform;
        bool m_chaseStyle;

        /// <summary>
        /// Starts true, but UpdateFocusData clears it and sets it again only when an active focus
        /// has a horizon.
        /// </summary>
        bool m_trackHorizon = true;
        Vector3 m_SecondaryOffset = VectorUtils.zero3;
        Vector2 m_FocusFrameOffset = VectorUtils.zero2;

        private FocusFollowParams m_Params = new FocusFollowParams();
        StringIndexedSet m_StateFlags = new StringIndexedSet();

        private float m_WeightedPrimaryRadius;
        private float m_WeightedSecondaryRadius;
        private Vector3 m_WeightedPrimaryPos = VectorUtils.zero3;
        private Vector3 m_WeightedPrimaryFwd = VectorUtils.zero3;
        private Vector3 m_WeightedPrimaryNormal = VectorUtils.zero3;
        private Vector3 m_WeightedSecondaryPos = VectorUtils.zero3;
        private Vector3 m_WeightedSecondaryFwd = VectorUtils.zero3;
        private Vector3 m_WeightedSecondaryNormal = VectorUtils.zero3;
        /// <summary>
        /// Time.frameCount is never -1, so the first call with a non-null list is not skipped by
        /// the frame check.
        /// </summary>
        private int m_FocusUpdateFrame = -1;
    }
}
