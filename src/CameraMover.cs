using UnityEngine;

public class CameraMover : MonoBehaviour
{
    private float OrigCamTarget;
    private float OrigCamHeight;
    private float OrigCamDist;
    public GameObject m_AttractorMan;
    public float NewCamTarget = 2.0f;
    public float NewCamHeight = 10.0f;
    public float NewCamDist = 10.0f;

    /// <summary>
    /// Any collider entering overwrites the saved values, so a second entry before exit saves the
    /// already changed values as originals.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        OrigCamTarget = m_AttractorMan.GetComponent<CameraFollow>().m_DesiredTargetHeight;
        OrigCamHeight = m_AttractorMan.GetComponent<CameraFollow>().m_DesiredHeight;
        OrigCamDist = m_AttractorMan.GetComponent<CameraFollow>().m_DesiredDistance;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredTargetHeight = NewCamTarget;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredHeight = NewCamHeight;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredDistance = NewCamDist;
    }

    /// <summary>
    /// Restores whatever was saved on the last entry; an exit with no entry first writes zeros.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredTargetHeight = OrigCamTarget;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredHeight = OrigCamHeight;
        m_AttractorMan.GetComponent<CameraFollow>().m_DesiredDistance = OrigCamDist;
    }
}
