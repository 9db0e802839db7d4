/*
 * Handles Fire1 for a stun-and-recover toggle. Pressing it runs Release, which zeroes the
 * BubbleAttractor force on thirteen body parts, drops m_Eye's BallController eye height and lowers
 * this object's CameraFollow heights. Letting go runs Attract, which restores the force to aForce
 * and puts back the heights saved by Release. The saved values are only correct when each Release
 * is followed by one Attract, so Release must not run twice in a row.
 */
using UnityEngine;

public class BallRelease : MonoBehaviour
{

    public GameObject m_Head;
    public GameObject m_Chest;
    public GameObject m_Body;
    public GameObject m_LeftHip;
    public GameObject m_LeftThigh;
    public GameObject m_LeftFoot;
    public GameObject m_RigthHip;
    public GameObject m_RightThigh;
    public GameObject m_RightFoot;
    public GameObject m_RightArm;
    public GameObject m_RightHand;
    public GameObject m_LeftArm;
    public GameObject m_LeftHand;
    /// <summary>
    /// Set on press and cleared on release, so an Attract only follows a press that this component
    /// saw.
    /// </summary>
    bool ButtonSwitch;
    public GameObject m_Eye;
    /// <summary>
    /// These three hold the values saved by Release and are read back by Attract; they are zero
    /// until the first Release.
    /// </summary>
    float OrigEyeHeight;
    float OrigCamTarget;
    float OrigCamHeight;
    /// <summary>
    /// The lowered eye and camera values applied while released.
    /// </summary>
    float StunnedEyeHeight = 0.2f;
    float StunnedCamTarget = 2;
    float StunnedCamHeight = 5;

    /// <summary>
    /// Attract writes this value to every part, whatever force each part had before Release.
    /// </summary>
    public float aForce = 40.0f;
    public bool KeepParented = true;

    void Awake()
    {
        // Replaces the inspector value with the first active object tagged Eye, which must carry a
        // BallController.
        m_Eye = GameObject.FindWithTag("Eye");
    }

    void Update()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            ButtonSwitch = true;
            Release();
        }

        // Without the flag, a button release that had no matching press would run Attract and set
        // the heights to the unsaved zeros.
        if (ButtonSwitch == true && Input.GetButtonUp("Fire1"))
        {
            Attract();
            ButtonSwitch = false;
        }
    }

    /// <summary>
    /// Also callable from outside; a second call before Attract would overwrite the saved originals
    /// with the stunned values.
    /// </summary>
    public void Release()
    {

        //Setting the bubble force to 0
        m_Chest.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_Body.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_LeftHip.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_LeftThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_LeftFoot.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_RigthHip.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_RightThigh.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_RightFoot.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_Head.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_RightArm.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_LeftArm.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;
        m_LeftHand.GetComponent<BubbleAttractor>().m_ForceConstant = 0f;

        // The original is saved before it is overwritten; swapping these two steps would lose it.
        OrigEyeHeight = m_Eye.GetComponent<BallController>().EyeHeight;
        m_Eye.GetComponent<BallController>().EyeHeight = StunnedEyeHeight;

        // This GameObject must carry a CameraFollow, which is looked up again on every access.
        OrigCamTarget = GetComponent<CameraFollow>().m_DesiredTargetHeight;
        OrigCamHeight = GetComponent<CameraFollow>().m_DesiredHeight;

        GetComponent<CameraFollow>().m_DesiredTargetHeight = StunnedCamTarget;
        GetComponent<CameraFollow>().m_DesiredHeight = StunnedCamHeight;


        if (!KeepParented)
        {
            m_Head.SetActive(false);
            m_Chest.SetActive(false);
            m_LeftHip.SetActive(false);
            m_LeftThigh.SetActive(false);
            m_LeftFoot.SetActive(false);
            m_RigthHip.SetActive(false);
            m_RightThigh.SetActive(false);
            m_RightFoot.SetActive(false);
            m_Body.SetActive(false);
            m_RightArm.SetActive(false);
            m_RightHand.SetActive(false);
            m_LeftArm.SetActive(false);
            m_LeftHand.SetActive(false);
        }

    }

    /// <summary>
    /// Restores the force first, then the eye and camera values that Release saved.
    /// </summary>
    public void Attract()
    {


        m_Chest.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_Body.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_LeftHip.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_LeftThigh.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_LeftFoot.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_RigthHip.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_RightThigh.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_RightFoot.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_Head.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_RightArm.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_LeftArm.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;
        m_LeftHand.GetComponent<BubbleAttractor>().m_ForceConstant = aForce;

        // Uses the values saved at the last Release, so they are only correct after a Release.
        m_Eye.GetComponent<BallController>().EyeHeight = OrigEyeHeight;

        GetComponent<CameraFollow>().m_DesiredTargetHeight = OrigCamTarget;
        GetComponent<CameraFollow>().m_DesiredHeight = OrigCamHeight;

        // Reactivates the parts only when Release deactivated them, which it does under the same
        // KeepParented setting.
        if (!KeepParented)
        {
            m_Head.SetActive(true);
            m_Chest.SetActive(true);
            m_LeftHip.SetActive(true);
            m_LeftThigh.SetActive(true);
            m_LeftFoot.SetActive(true);
            m_RigthHip.SetActive(true);
            m_RightThigh.SetActive(true);
            m_RightFoot.SetActive(true);
            m_Body.SetActive(true);
            m_RightArm.SetActive(true);
            m_RightHand.SetActive(true);
            m_LeftArm.SetActive(true);
            m_LeftHand.SetActive(true);
        }
    }
}
