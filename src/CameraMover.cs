using UnityEngine;

public class CameraMover : MonoBehaviour
{
    private float OrigCamTarget;
    private float OrigCamHeight;
    private float OrigCamDist;
    private bool m_Saved;
    public GameObject m_AttractorMan;
    public float NewCamTarget = 2.0f;
    public float NewCamHeight = 10.0f;
    public float NewCamDist = 10.0f;

    /// <summary>
    /// Only an entry with nothing saved stores the original values, so a second entry before exit
    /// keeps them.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!m_Saved)
        {
            m_Saved = true;
            OrigCamTarget = m_AttractorMan.GetComponent<CameraFollow>().m_DesiredTargetHeight;
            OrigCamHeight = m_AttractorMan.GetComponent<CameraFollow>().m_DesiredHeight;
            OrigCamDist = m_AttractorMan.GetComponent<CameraFollow>().m_DesiredDistance;
        }
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredTargetHeight = NewCamTarget;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredHeight = NewCamHeight;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredDistance = NewCamDist;
    }

    /// <summary>
    /// Restores the values saved on entry; an exit with no entry first writes zeros.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        m_Saved = false;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredTargetHeight = OrigCamTarget;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredHeight = OrigCamHeight;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredDistance = OrigCamDist;
    }
}
