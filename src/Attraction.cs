/*
 * Switches thirteen body-part objects between an attracted and a released state by writing the
 * force constant on each part's BubbleAttractor. Release writes zero to all of them and Attract
 * writes AttractionForce. When KeepParented is false, Release also deactivates every part and
 * Attract reactivates them. Each field must be assigned and must carry a BubbleAttractor, or the
 * chained GetComponent call yields null and the write throws.
 */
using UnityEngine;
using Discord;

public class Attraction : MonoBehaviour
{

    /// <summary>
    /// Each of these thirteen references is written by both Release and Attract, so none may be
    /// left empty.
    /// </summary>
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
    public GameObject m_AttractorMan;

    /// <summary>
    /// Read only when Attract runs, so a new value takes effect at the next Attract, not
    /// immediately.
    /// </summary>
    public float AttractionForce = 40.0f;
    /// <summary>
    /// When true, the parts stay active and only their pull strength changes.
    /// </summary>
    public bool KeepParented = true;

    void Awake()
    {
        // Replaces any value set in the inspector with the first active object tagged Player, or
        // null if there is none.
        m_AttractorMan = GameObject.FindWithTag("Player");
    }

    /// <summary>
    /// Zeroing the force leaves each part where it is, since it no longer pulls; this is the
    /// counterpart of Attract.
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

        // The parts are deactivated only after their forces are zeroed, so they are already inert
        // when they are switched off.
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
    /// Restores the pull on every part using the current AttractionForce, whatever value each part
    /// had before Release.
    /// </summary>
    public void Attract()
    {
        m_Chest.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_Body.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_LeftHip.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_LeftThigh.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_LeftFoot.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_RigthHip.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_RightThigh.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_RightFoot.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_Head.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_RightArm.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_RightHand.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_LeftArm.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;
        m_LeftHand.GetComponent<BubbleAttractor>().m_ForceConstant = AttractionForce;

        // Reactivated after the force is set, so each part already has its full pull when it is
        // switched back on.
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
