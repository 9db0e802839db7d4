/*
 * Describes the motion of a moving reference frame and reports the velocity and acceleration that
 * a world point carried by it would have. Per-instance flags and two static console-toggled flags
 * decide whether the rotational and acceleration parts are included.
 */
using UnityEngine;
using Discord;

public class MovingFrameInfo
{
    public Vector3 m_Position = new Vector3();
    public Vector3 m_Velocity = new Vector3();
    public Vector3 m_Acceleration = new Vector3();
    public Vector3 m_AngularVelocity = new Vector3();
    /// <summary>
    /// Both flags default to true, so a frame built by either constructor reports no rotational
    /// velocity and zero acceleration until they are cleared.
    /// </summary>
    public bool m_RemoveRotation = true;
    public bool m_RemoveCentripetal = true;

    /// <summary>
    /// While set, these force the removal in every instance, whatever its own flags say.
    /// </summary>
    private static bool s_RemoveAllCentripetal = false;
    private static bool s_RemoveAllRotations = false;

    public MovingFrameInfo()
    {
        Clear();
    }

    public MovingFrameInfo(Vector3 pos, Vector3 vel, Vector3 acc, Vector3 angVel)
    {
        m_Position = pos;
        m_Velocity = vel;
        m_Acceleration = acc;
        m_AngularVelocity = angVel;
    }

    public void Clear()
    {
        m_Position = VectorUtils.zero3;
        m_Velocity = VectorUtils.zero3;
        m_Acceleration = VectorUtils.zero3;
        m_AngularVelocity = VectorUtils.zero3;
    }

    [CommandLine("ToggleRemoveAllCentripetal",
@"Toggle the removal of all centripetal forces")]
    static void ToggleRemoveAllCentripetal()
    {
        s_RemoveAllCentripetal = !s_RemoveAllCentripetal;

        if (s_RemoveAllCentripetal)
        {
            Console.Log("All centripetal forces are now disabled");
        }
        else
        {
            Console.Log("All centripetal forces are now enabled");
        }
    }

    [CommandLine("ToggleRemoveAllRotations",
@"Toggle the removal of all rotational velocities")]
    static void ToggleRemoveAllRotations()
    {
        s_RemoveAllRotations = !s_RemoveAllRotations;

        if (s_RemoveAllRotations)
        {
            Console.Log("All rotational forces are now disabled");
        }
        else
        {
            Console.Log("All rotational forces are now enabled");
        }
    }

    /// <summary>
    /// Velocity is the frame velocity plus angular velocity crossed with the offset from
    /// m_Position; e.g. angular velocity (0,1,0) and offset (1,0,0) add (0,0,-1).
    /// </summary>
    public virtual void GetPointInformation(Vector3 pos, ref Vector3 vel, ref Vector3 acc)
    {
        Vector3 relative = pos - m_Position;

        Vector3 angularVelocity = Vector3.Cross(m_AngularVelocity, relative);
        if (m_RemoveRotation || s_RemoveAllRotations)
        {
            angularVelocity = VectorUtils.zero3;
        }

        vel = m_Velocity + angularVelocity;

        // Removal zeroes the whole acceleration, including m_Acceleration, not only the cross
        // term.
        if (m_RemoveCentripetal || s_RemoveAllCentripetal)
        {
            acc = VectorUtils.zero3;
        }
        else
        {
            acc = m_Acceleration;
            acc += Vector3.Cross(vel, m_AngularVelocity);
        }
    }
}
