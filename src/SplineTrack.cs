/*
 * Describes a track through its child SplinePoint objects, taken in hierarchy order and evaluated
 * with cubic Hermite interpolation. GatherPoints caches the points, each segment's straight-line
 * length and each point's cumulative distance, and rebuilds only when m_Dirty is set, which every
 * edit does. Distances along the track are therefore chord-based, while GetPos returns positions
 * on the curve. GetNearestPoint projects onto the chords and then evaluates the curve. The editing
 * methods add, insert, delete and rename points.
 */
using UnityEngine;
using Discord;

/// <summary>
/// Draws a translucent green sphere at the point while Selected is set; the property is write-only.
/// </summary>
public class SplinePoint : MonoBehaviour
{
    private bool m_Selected = false;

    public bool Selected {set{m_Selected = value;}}

    void OnDrawGizmos ()
    {
        if (m_Selected)
        {
            Gizmos.color = new Color(0.2f,1.0f,0.3f,0.5f);
            Gizmos.DrawSphere(transform.position,1.0f);
        }

    }
}

public class SplineTrack : ExtendedMonoBehaviour
{
    private SplinePoint[] m_Points = null;
    /// <summary>
    /// m_Lengths[i] is the chord from point i to i+1, and the last entry is 0. m_Pos[i] is point
    /// i's distance from the start. For example, points at x = 0, 3 and 7 give lengths 3, 4, 0,
    /// positions 0, 3, 7 and a total of 7.
    /// </summary>
    private float[] m_Lengths = null;
    private float[] m_Pos = null;
    private float m_TotalLength = 0.0f;

    private bool m_Dirty = true;

    [HideInInspector]
    public int m_SelectedPoint = -1;

    /// <summary>
    /// Fewer than two points leaves m_Points null, so a single point makes the track invalid and
    /// Count 0.
    /// </summary>
    public bool IsValid {get{GatherPoints(); return m_Points!=null && m_Points.Length > 1;}}

    public float Length {get{GatherPoints(); return m_TotalLength;}}
    public int Count {get{GatherPoints(); return m_Points!=null?m_Points.Length:0;}}

    public bool SetSelectedPoint(int index)
    {
        if (index != m_SelectedPoint)
        {
            m_SelectedPoint = index;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only valid tracks can be indexed, because m_Points is null with fewer than two points.
    /// </summary>
    public SplinePoint GetPoint(int index)
    {
        GatherPoints();
        return m_Points[index];
    }

    void Start()
    { 
        m_Dirty = true;
    }

    public void MarkAsDirty()
    {
        m_Dirty = true;
    }

    /// <summary>
    /// Appends one unit along the last point's forward axis, which GatherPoints sets to the track
    /// tangent. With zero or one points, Count is 0, so the new point goes at the track's origin.
    /// </summary>
    public void AddPoint()
    {
        GatherPoints();

        if (Count > 0)
        {
            Vector3 p = m_Points[Count-1].transform.position + m_Points[Count-1].transform.forward;
            AddPoint(p);
        }
        else
        {
            AddPoint(transform.position);
        }
    }

    /// <summary>
    /// Clamps the index and inserts a point at the chord midpoint between index and index+1. It
    /// then reorders the hierarchy, because GatherPoints reads points in child order.
    /// </summary>
    public void AddPointAfter(int index)
    {
        if (Count > 0)
        {
            index = Mathf.Clamp(index, 0, Count-1);

            if (index == Count - 1) // it's the last point
            {
                AddPoint();
            }
            else
            {
                Vector3 i0 = m_Points[index].transform.position;
                Vector3 i1 = m_Points[index+1].transform.position;

                Vector3 p = (i0 + i1) * 0.5f;

                SplinePoint[] newPoints = new SplinePoint[Count+1];

                // move everything up one place
                int count = Count;

                // For example, with four points and index 1 the array becomes p0, p1, empty, p2,
                // p3, and slot 2 is filled below.
                for (int i=0; i<count; i++)
                {
                    if (i <= index)
                    {
                        newPoints[i] = m_Points[i];
                    }
                    else
                    {
                        newPoints[i+1] = m_Points[i];
                    }
                }

                // AddPoint appends the point as the last child and re-gathers, so the Count read
                // below includes it.
                SplinePoint newPoint = AddPoint(p);
                
                newPoints[index+1] = newPoint;

                transform.DetachChildren();

                count = Count;

                for (int i=0; i<count; i++)
                {
                    newPoints[i].transform.SetParent(transform, true);
                }

                MarkAsDirty();

                GatherPoints();

                // update naming (to reflect the new indices)
                for (int i=0; i<count; i++)
                {
                    // Names follow the new sibling order, for example "Point_2".
                    string name = "Point_" + m_Points[i].transform.GetSiblingIndex();
                    m_Points[i].gameObject.name = name;
                }
            }
        }
        else
        {
            AddPoint();
        }
    }


    /// <summary>
    /// Creates a child named "Point", places it in world space and re-gathers at once, so Count
    /// reflects it on return.
    /// </summary>
    public SplinePoint AddPoint(Vector3 pos)
    {
        GameObject o = new GameObject();
        o.name = "Point";
        o.transform.SetParent(this.transform);
        
        SplinePoint point = o.AddComponent<SplinePoint>();
        point.transform.position = pos;

        m_Dirty = true;
        GatherPoints();

        return point;
    }


    /// <summary>
    /// Ignores indices outside 0..Count-1. It marks the track dirty so the next read re-gathers.
    /// </summary>
    public void DelPoint(int index)
    {
        if (index >= 0 && index < Count)
        {
            GameObject o = m_Points[index].gameObject;
            CorrectDestroy(o);
            m_Dirty = true;
        }
    }

    /// <summary>
    /// Recomputes the cached arrays and point rotations only when dirty.
    /// </summary>
    private void GatherPoints()
    {
        if (m_Dirty)
        {
            // Cleared before the rotation pass, because GetPos calls GatherPoints again; otherwise
            // each call would rebuild once more.
            m_Dirty = false;

            m_Points = GetComponentsInChildren<SplinePoint>();

            if (m_Points.Length > 1)
            {
                m_Lengths = new float[m_Points.Length];
                m_Pos = new float[m_Points.Length];

                int count = m_Points.Length;

                m_TotalLength = 0.0f;
                for (int i=0; i<count-1; i++)
                {
                    m_Pos[i] = m_TotalLength;

                    m_Lengths[i] = Vector3.Distance(m_Points[i+1].transform.position, m_Points[i].transform.position);
                    m_TotalLength += m_Lengths[i];
                }

                m_Pos[count-1] = m_TotalLength;
                m_Lengths[count-1] = 0.0f;

                // now work out the rotations of the points
                int curPoint = 0; 
                float curSegRatio = 0.0f;

                Vector3 up = new Vector3(1,1,1);
                up = up.normalized;

                for (int i=0; i<count; i++)
                {
                    Vector3 a = GetPos(m_Pos[i]-0.1f, ref curPoint, ref curSegRatio);
                    Vector3 b = GetPos(m_Pos[i]+0.1f, ref curPoint, ref curSegRatio);

                    m_Points[i].transform.rotation = Quaternion.LookRotation((b-a).normalized, up);
                }
            }
            else
            {
                m_Points = null;
                m_Lengths = null;
                m_Pos = null;
            }
        }
    }

    /// <summary>
    /// Forces a rebuild when nothing is cached, even if the track is not marked dirty.
    /// </summary>
    private void ValidatePoints()
    {
        if (m_Points == null || m_Points.Length == 0)
        {
            m_Dirty = true;
            GatherPoints();
        }
    }

    /// <summary>
    /// Picks the chord nearest to test, keeping the first on ties. It converts the projection ratio
    /// to a track distance (Mathf.Lerp clamps the ratio to 0..1) and returns the curve position
    /// there. The result is false, with zeroed outputs, for fewer than two points.
    /// </summary>
    public bool GetNearestPoint(Vector3 test, out Vector3 res, out float lengthPos, out int segment)
    {
        ValidatePoints();

        res = VectorUtils.zero3;
        lengthPos = 0.0f;
        segment = 0;

        int numSegments = m_Points != null ? m_Points.Length-1 : 0;

        if (numSegments > 0)
        {
            int intersectSeg = -1;
            float intersectBestDist = float.MaxValue;
            float intersectBestRatio = 0.0f;
            
            for (int i=0; i<numSegments; ++i)
            {
                Vector3 p = m_Points[i].transform.position;
                Vector3 n =  m_Points[i+1].transform.position;

                Vector3 pos;
                float ratio = MathUtils.NearpointOnLine(p, n, test, out pos);
                
                // Only the ordering between segments matters, so the plain distance is used.
                float dist = Vector3.Distance(pos, test);
                if (dist < intersectBestDist)
                {
                    intersectBestRatio = ratio;
                    intersectSeg = i;
                    intersectBestDist = dist;
                }
            }

            if (intersectSeg >= 0)
            {
                segment = intersectSeg;
                lengthPos = Mathf.Lerp(m_Pos[intersectSeg], m_Pos[intersectSeg+1], intersectBestRatio);
                res = GetPos(lengthPos, ref intersectSeg, ref intersectBestRatio);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The startPoint hint is clamped to 0..count-2 and then walked forward or back to the segment
    /// containing lengthPos. Distances at or beyond the ends return the end points without updating
    /// segRatio. For example, positions 0, 3, 7 with lengthPos 5 give segment 1, a ratio of (5-3)/4
    /// = 0.5, and control points 0, 1, 2, 2.
    /// </summary>
    public Vector3 GetPos(float lengthPos, ref int startPoint, ref float segRatio)
    {
        GatherPoints();

        int count = m_Points.Length;
        if (startPoint >= count - 1)
        {
            startPoint = count - 2;
        }
        else if (startPoint < 0)
        {
            startPoint = 0;
        }

        if (lengthPos >= m_TotalLength)
        {
            return m_Points[count - 1].transform.position;
        }

        if (lengthPos <= 0.0f)
        {
            return m_Points[0].transform.position;
        }

        // Because lengthPos is now below the total, this walk stops at count-2 at most.
        while (m_Pos[startPoint+1] < lengthPos)
        {
            startPoint++;
        }

        while (m_Pos[startPoint] > lengthPos)
        {
            startPoint--;
        }

        // Neighbour indices are clamped at both ends, so the first and last segments reuse their
        // end point as the missing control point.
        int p0 = (startPoint-1 < 0) ? 0 : startPoint-1;
        int p1 = (startPoint);
        int p2 = (startPoint+1 >= count) ? count - 1 : startPoint+1;
        int p3 = (startPoint+2 >= count) ? count - 1 : startPoint+2;

        float segRatioLocal = (lengthPos - m_Pos[startPoint]) / m_Lengths[startPoint];
        segRatio = segRatioLocal;

        return VectorUtils.CubicHermite(m_Points[p0].transform.position, m_Points[p1].transform.position, 
                                             m_Points[p2].transform.position, m_Points[p3].transform.position, 
                                             segRatioLocal);
    }


    /// <summary>
    /// Samples the curve every 0.75 units, capping the last step at the total length.
    /// </summary>
    private void DrawLineGizmo()
    {
        float minStep = 0.75f;
        float dist = 0.0f;

        int curPoint = 0; 
        float curSegRatio = 0.0f;
        Vector3 p = GetPos(dist, ref curPoint, ref curSegRatio);
        Vector3 n;

        while (dist < m_TotalLength)
        {
            dist = Mathf.Min(dist + minStep, m_TotalLength);
            n = GetPos(dist, ref curPoint, ref curSegRatio);
            Gizmos.DrawLine(p,n);
            p = n;
        }

        n = GetPos(m_TotalLength, ref curPoint, ref curSegRatio);
        Gizmos.DrawLine(p,n);
    }
    
    void OnDrawGizmos ()
    {
        GatherPoints();

        if (IsValid)
        {
            // Tracks 2000 units or longer are not drawn.
            int maxDrawLength = 2000;

            if( m_TotalLength < maxDrawLength )
            {
                Gizmos.color = Color.green;
                DrawLineGizmo();
            }
        }
    }

}
