/*
 * Works out how a held object should be lifted: a world direction along its preferred or longest
 * mesh extent, and a world point on that extent's line at the lower of its two end heights. It
 * caches the object's Rigidbody and MeshFilter on first use, and reports whether a stored
 * near-hold time exceeds 0.5.
 */
using System;
using UnityEngine;
using System.Linq;

[Serializable]
public class HolderItem
{
    /// <summary>
    /// CalcMajorAxis never picks Unknown; as a preferred axis, Unknown falls through to choosing
    /// the longest extent.
    /// </summary>
    public enum Axis
    {
        xAxis,
        yAxis,
        zAxis,
        Unknown
    }

    public ObjectHolderItem m_Object;
    public float m_NearHoldTime;
    public Vector3 m_MajorAxis = Vector3.up;
    public Vector3 m_LiftPoint = Vector3.zero;
    public Rigidbody m_RigidBody;
    public MeshFilter m_MeshFilter;
    public float m_OriginalDrag;
    public float m_OriginalAngDrag;

    /// <summary>
    /// Looks up the Rigidbody on the held object on first use and returns the cached one after
    /// that.
    /// </summary>
    public Rigidbody rigidbody
    {
        get
        {
            if (m_RigidBody == null) {
                m_RigidBody = m_Object.GetComponent<Rigidbody>();
            }
            return m_RigidBody;
        }
    }

    public bool IsHeldClose()
    {
        return m_NearHoldTime > 0.5f;
    }

    public void CalcMajorAxis()
    {
        if (m_Object != null) {
            m_MajorAxis = Vector3.up;
            m_LiftPoint = m_Object.transform.position;
            if (m_MeshFilter == null) {
                m_MeshFilter = m_Object.GetComponentInChildren<MeshFilter>();
            }
            Mesh mesh = m_MeshFilter.mesh;
            Bounds bounds = mesh.bounds;
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float x = max.x - min.x;
            float y = max.y - min.y;
            float z = max.z - min.z;
            float xCenter = (max.x + min.x) * 0.5f;
            float yCenter = (max.y + min.y) * 0.5f;
            float zCenter = (max.z + min.z) * 0.5f;
            
            
            // Without a preferred axis the longest extent wins. Comparisons are strict, so ties
            // keep x over y and y over z. Example: extents 2, 1 and 0.4 pick the x axis and the
            // object's right vector.
            float largestAxis = x;
            Axis axis = Axis.xAxis;
            m_MajorAxis = m_Object.transform.right;
            if (m_Object.m_PreferredAxis == Axis.xAxis) {
                axis = Axis.xAxis;
                largestAxis = x;
                m_MajorAxis = m_Object.transform.right;

            } else if (m_Object.m_PreferredAxis == Axis.yAxis) {
                axis = Axis.yAxis;
                largestAxis = y;
                m_MajorAxis = m_Object.transform.up;

            } else if (m_Object.m_PreferredAxis == Axis.zAxis) {
                axis = Axis.zAxis;
                largestAxis = z;
                m_MajorAxis = m_Object.transform.forward;

            } else {
                if (y > largestAxis) {
                    axis = Axis.yAxis;
                    largestAxis = y;
                    m_MajorAxis = m_Object.transform.up;
                }
                if (z > largestAxis) {
                    axis = Axis.zAxis;
                    largestAxis = z;
                    m_MajorAxis = m_Object.transform.forward;
                }
            }
            // The two points are the ends of the chosen extent on a line through the bounds
            // centre, in mesh space.
            Vector3 axisPoint1 = Vector3.zero;
            Vector3 axisPoint2 = Vector3.zero;
            switch (axis) {
            case Axis.xAxis:
                axisPoint1 = new Vector3(min.x, yCenter, zCenter);
                axisPoint2 = new Vector3(max.x, yCenter, zCenter);
                break;
            case Axis.yAxis:
                axisPoint1 = new Vector3(xCenter, min.y, zCenter);
                axisPoint2 = new Vector3(xCenter, max.y, zCenter);
                break;
            case Axis.zAxis:
                axisPoint1 = new Vector3(xCenter, yCenter, min.z);
                axisPoint2 = new Vector3(xCenter, yCenter, max.z);
                break;
            }
            
            // Both ends are mapped to world space with the held object's transform.
            Vector3 pos1 = m_Object.transform.TransformPoint(axisPoint1);
            Vector3 pos2 = m_Object.transform.TransformPoint(axisPoint2);
            m_LiftPoint = (pos1 + pos2) * 0.5f;
            // The lift point sits midway between the ends horizontally but at the lower end's
            // height, so a tilted object is lifted at the level of its lower end.
            m_LiftPoint.y = Mathf.Min(pos1.y, pos2.y);
        }
    }
}
