/*
 * Each frame, measures how far the avatar's eye is from the segment between two objects and sets
 * the global "TremoloMix" sound parameter from that distance.
 */
using UnityEngine;
using Discord;

public class LineRtpc : MonoBehaviour
{
    public GameObject m_first,m_second;
    Avatar m_avatar;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        m_avatar = Avatar.Instance;
        if(m_avatar && m_first && m_second)
        {
            float dist = DistancetoLine(m_first.transform.position, m_second.transform.position, m_avatar.EyePosition);
            // Maps distance 3 to 1 and 5 to 0 without clamping, so 4 gives 0.5 and 6 gives -0.5.
            float f = Remap(dist, 3, 5, 1, 0);
            SoundEngine.SetGlobalRTPC("TremoloMix", f, 0f);
        }
	}
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    public static float DistancetoLine(Vector3 point1, Vector3 point2, Vector3 SourcePoint)
    {
        Vector3 proj = ProjectPointLine(SourcePoint, point1, point2);
        return Vector3.Magnitude(proj - SourcePoint);
    }

    public static Vector3 ProjectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
        Vector3 lhs = point - lineStart;
        Vector3 lineDir = lineEnd - lineStart;
        float magnitude = lineDir.magnitude;
        Vector3 rhs = lineDir;
        // For nearly coincident endpoints the direction stays unnormalized and the clamp below
        // pins the result near lineStart.
        if (magnitude > 1E-06f)
        {
            rhs = rhs / magnitude;
        }
        // Clamping to the segment length makes points beyond either end measure to that endpoint.
        float projectedLength = Mathf.Clamp(Vector3.Dot(rhs, lhs), 0f, magnitude);
        return (lineStart + (rhs * projectedLength));
    }
}
