/*
 * Blends camera states as a tree of nodes. An interior node holds a start node and an end node and
 * produces an interpolated CameraStateData, while a leaf wraps one state. Update advances each
 * subtree and the blend age and marks the result dirty; the Result getter then recomputes it
 * lazily. Once the age reaches the blend time, the node adopts the end state and drops both
 * children, collapsing that part of the tree.
 */
using UnityEngine;
namespace Discord
{
    public class CameraBlendNode
    {
        public float m_BlendTime = 0f;
        public float m_Age = 0f;

        public CameraBlendNode m_Start;
        public CameraBlendNode m_End;

        public bool m_QuatBlend = false;

        /// <summary>
        /// For a leaf this is the wrapped state object itself; for a running blend it is a separate
        /// object that UpdateResult overwrites.
        /// </summary>
        private CameraStateData m_Result;

        /// <summary>
        /// Update sets this while a blend runs and UpdateResult clears it, so the interpolation
        /// runs at most once per Update however often Result is read.
        /// </summary>
        private bool m_ResultDirty = false;

        public CameraStateData Result
        {
            get
            {
                UpdateResult();
                return m_Result;
            }
        }

        public CameraBlendNode()
        {
            m_Result = new CameraStateData();
        }
        public CameraBlendNode(CameraStateData referenceState)
        {
            m_Age = 0f;
            m_Result = referenceState;
            m_BlendTime = 0f;
        }
        /// <summary>
        /// With a blend time of zero or less, no children are made and the end state object is used
        /// directly, so m_End stays null and m_QuatBlend is false.
        /// </summary>
        public CameraBlendNode(CameraStateData start, CameraStateData end, float blendTime)
        {
            m_Age = 0f;
            m_BlendTime = blendTime;
            if (m_BlendTime > 0f)
            {
                m_Result = new CameraStateData();
                m_Start = new CameraBlendNode(start);
                m_End = new CameraBlendNode(end);

                m_Start.EnterBlendTree();
                m_End.EnterBlendTree();
            }
            else
            {
                m_Result = end;
            }
            m_QuatBlend = m_End != null && DoesBlendNeedQuaterionMethod();
        }
        /// <summary>
        /// The existing node becomes the start side, so a new blend can begin from the middle of
        /// one still running.
        /// </summary>
        public CameraBlendNode(CameraBlendNode start, CameraStateData end, float blendTime)
        {
            m_Age = 0f;
            m_BlendTime = blendTime;
            if (m_BlendTime > 0f)
            {
                m_Result = new CameraStateData();
                m_Start = start;
                m_End = new CameraBlendNode(end);
                m_QuatBlend = DoesBlendNeedQuaterionMethod();

                m_Start.EnterBlendTree();
                m_End.EnterBlendTree();
            }
            else
            {
                m_Result = end;
                m_QuatBlend = false;
            }
        }

        public void EnterBlendTree()
        {
            m_Result.EnterBlendTree();
        }
        public void ExitBlendTree()
        {
            m_Result.ExitBlendTree();
        }

        /// <summary>
        /// Returns true when the x components of the start and end right vectors differ by more
        /// than 0.001, selecting quaternion slerp; otherwise UpdateResult uses the
        /// azimuth/elevation path. Reading Result here makes both children compute their current
        /// result.
        /// </summary>
        bool DoesBlendNeedQuaterionMethod()
        {
            var start = m_Start.Result;
            var end = m_End.Result;

            var dir0 = start.m_Rotation.Right();
            var dir1 = end.m_Rotation.Right();

            float dif = Mathf.Abs(dir0.x - dir1.x);
            if (dif > 0.001f)
            {
                return true;
            }
            return false;
        }

        private void SetActivationWeight(float value) { }

        private void UpdateResult()
        {
            if (m_ResultDirty)
            {
                // regenerate ourselves
                m_ResultDirty = false;
                if (m_End != null)
                {
                    // m_BlendTime is above zero whenever m_End is set, so the division is defined.
                    // The normalised age is eased twice: 0.25 becomes 0.15625 after the first
                    // SmoothStep and about 0.066 after the second, while 0.5 stays 0.5.
                    float t = Mathf.SmoothStep(0f, 1f, m_Age / m_BlendTime);
                    t = Mathf.SmoothStep(0f, 1f, t);

                    var start = m_Start.Result;
                    var end = m_End.Result;

                    m_Result.m_ReferenceOffset = Vector3.Lerp(start.m_ReferenceOffset, end.m_ReferenceOffset, t);
                    m_Result.m_ReferencePoint = Vector3.Lerp(start.m_ReferencePoint, end.m_ReferencePoint, t);
                    m_Result.m_SpaceUpVector = Vector3.Slerp(start.m_SpaceUpVector, end.m_SpaceUpVector, t);
                    m_Result.m_FieldOfView = Mathf.Lerp(start.m_FieldOfView, end.m_FieldOfView, t);
                    m_Result.m_NearDist = Mathf.Lerp(start.m_NearDist, end.m_NearDist, t);
                    m_Result.m_FarDist = Mathf.Lerp(start.m_FarDist, end.m_FarDist, t);

                    // rotation blend
                    if (m_QuatBlend)
                    {
                        m_Result.m_Rotation = Quaternion.Slerp(start.m_Rotation, end.m_Rotation, t);
                    }
                    else
                    {
                        // Builds a frame from the blended up vector and the start rotation's right
                        // vector, then expresses both forward directions in it as azimuth and
                        // elevation. Interpolating those angles turns the view about the blended
                        // up axis instead of through Quaternion.Slerp.
                        Vector3 up = Vector3.Slerp(start.m_SpaceUpVector, end.m_SpaceUpVector, t).normalized;
                        Vector3 refRight = (start.m_Rotation * VectorUtils.right3).normalized;
                        Vector3 viewRight = Vector3.Cross(refRight, up).normalized;
                        Quaternion revRot = Quaternion.LookRotation(viewRight, up);
                        Quaternion invRevRot = Quaternion.Inverse(revRot);

                        // interpolate azimuth and elevation
                        Vector3 startDir = invRevRot * (start.m_Rotation * VectorUtils.forward3);
                        Vector3 endDir = invRevRot * (end.m_Rotation * VectorUtils.forward3);
                        float startAz = 0f;
                        float startEl = 0f;
                        float endAz = 0f;
                        float endEl = 0f;
                        MathUtils.CalcAnglesFromDir(startDir, ref startAz, ref startEl);
                        MathUtils.CalcAnglesFromDir(endDir, ref endAz, ref endEl);

                        var azDif = MathUtils.CalcMinAngleDif(startAz, endAz);
                        var elDif = MathUtils.CalcMinAngleDif(startEl, endEl);

                        var interpAz = Mathf.Lerp(startAz, startAz + azDif, t);
                        var interpEl = Mathf.Lerp(startEl, startEl + elDif, t);

                        var interpDir = revRot * MathUtils.CalcDirFromAngles(interpAz, interpEl);

                        m_Result.m_Rotation = Quaternion.LookRotation(interpDir, up);
                    }
                }
            }
        }

        private void SetAsReference(CameraStateData stateData)
        {
            m_Result = stateData;
        }
        private void SetAsCopy(CameraStateData stateData)
        {
            m_Result = new CameraStateData(stateData);
        }

        /// <summary>
        /// Stamps the frame on this node's result and updates both subtrees first so their states
        /// are current, then advances the age. On reaching the blend time, the node takes the end
        /// child's result object, calls ExitBlendTree on both children and nulls them, becoming a
        /// leaf.
        /// </summary>
        public void Update(float timestep, int frame)
        {
            m_Result.ActivationFrame = frame;
            if (m_End != null)
            {
                m_Start.Update(timestep, frame);
                m_End.Update(timestep, frame);

                // update the result immediately, so that the blend values are immediate (they may be checked next frame)
                if (m_Result != null)
                {
                    m_Result.UpdateCameraState();
                }

                m_Age += timestep;
                if (m_Age >= m_BlendTime)
                {
                    m_Age = m_BlendTime;
                    // With a blend time of 0.5 and steps of 0.033, this is reached on the
                    // sixteenth Update (16 × 0.033 = 0.528), and the age is clamped to 0.5.
                    m_Result = m_End.Result;

                    m_Start.ExitBlendTree();
                    m_End.ExitBlendTree();

                    m_Start = null;
                    m_End = null;
                }
                else
                {
                    m_ResultDirty = true;
                }
            }
            else if (m_Result != null)
            {
                m_Result.UpdateCameraState();
            }
        }
    }
}
