/*
 * Drives a bubble body from buttons and triggers by changing the force of its BubbleAttractor
 * children, BallController's eye height, the Scaler density, a material's metallic value and the
 * camera follow settings. Fire1 to Fire4 each act while held and reset to fixed values on release;
 * each trigger extends one fist while fully pulled. The fists and the small body are hidden on the
 * first Update, after Start has collected the attractors.
 */
using UnityEngine;

public class ShapeMorpher : MonoBehaviour
{

    public BallController m_BallContoller;
    public BubbleAttractor[] m_Shapes;
    public GameObject leftFist;
    public GameObject rightFist;
    public GameObject smallBody;
    public GameObject attractorManHead;
    public GameObject m_localSpawner;
    public GameObject m_AttractorMan;
    public CameraFollow m_CameraFollow;
    bool m_leftPunch = false;
    bool m_rightPunch = false;
    bool m_smallCore = false;
    bool limbsOff = false;
    public float customEyeHeight = 25.0f;
    public float m_eyeHolder;
    public Material m_BubbleGum;
   
    void Start()
    {
        m_BallContoller = GetComponent<BallController>();
        // The default GetComponentsInChildren skips inactive objects, so only attractors active at
        // this point are collected, which can include the fists because they are hidden later in
        // Update.
        m_Shapes = GetComponentsInChildren<BubbleAttractor>();
        m_localSpawner.SetActive(false);
        m_CameraFollow = m_AttractorMan.GetComponent<CameraFollow>();
    }

    void Update()
    {
        if (limbsOff == false)
        {
            leftFist.SetActive(false);
            rightFist.SetActive(false);
            smallBody.SetActive(false);
            limbsOff = true;
        }

        if (Input.GetButtonDown("Fire1"))
        {
            becomeUnattractive();
            setUglyEye();
        }
        if (Input.GetButtonUp("Fire1"))
        {
            becomeAttractive();
            setSexyEye();
        }

        if (Input.GetButtonDown("Fire2"))
        {
            becomeVeryAttractive();
            // Release writes fixed values (force 40, density 1, metallic 0.226, camera 22, 20.9
            // and 13.5), not whatever was set before the press.
            m_AttractorMan.GetComponent<Scaler>().m_DesiredBubbleDensity = 5.0f;
            // The change shows on every renderer that uses this material.
            m_BubbleGum.SetFloat("_Metallic", 0.7f);
            m_CameraFollow.m_DesiredDistance = 30.0f;
            m_CameraFollow.m_DesiredHeight = 34.32f;
            m_CameraFollow.m_DesiredTargetHeight = 21.4f;

        }
        if (Input.GetButtonUp("Fire2"))
        {
            becomeAttractive();
            m_AttractorMan.GetComponent<Scaler>().m_DesiredBubbleDensity = 1.0f;
            m_BubbleGum.SetFloat("_Metallic", 0.226f);
            m_CameraFollow.m_DesiredDistance = 22.0f;
            m_CameraFollow.m_DesiredHeight = 20.9f;
            m_CameraFollow.m_DesiredTargetHeight = 13.5f;
        }

        if (Input.GetButtonDown("Fire3"))
        {
            m_smallCore = true;
            SmallCoreBody();
            m_CameraFollow.m_DesiredTargetHeight = 20.0f;
            setCustomEye();
        }
        if (Input.GetButtonUp("Fire3"))
        {
            m_smallCore = false;
            SmallCoreBody();
            m_CameraFollow.m_DesiredTargetHeight = 13.5f;
            setSexyEye();
        }

        if (Input.GetButtonDown("Fire4"))
        {
            m_localSpawner.SetActive(true);
           

        }
        if (Input.GetButtonUp("Fire4"))
        {
            m_localSpawner.SetActive(false);
        }

        //      extend fists - triggers

        if (Input.GetAxis("RT") == 1)
        {
            // Each trigger owns one flag and is polled every frame: a full pull sets it, a reading
            // of exactly 0 clears it, and values in between leave the fist as it was.
            m_rightPunch = true;
            extendFist();
        }
        if (Input.GetAxis("RT") == 0)
        {
            m_rightPunch = false;
            returnFist(); 
        }
        if (Input.GetAxis("LT") == 1)
        {
            m_leftPunch = true;
            extendFist();

        }
        if (Input.GetAxis("LT") == 0)
        {
            m_leftPunch = false;
            returnFist();
        }
    }

    public void becomeUnattractive()
    {
        for (int i = 0; i < m_Shapes.Length; ++i)
        {
            m_Shapes[i].m_ForceConstant = 0.0f;
        }
    }

    public void becomeAttractive()
    {
        for (int i = 0; i < m_Shapes.Length; ++i)
        {
            m_Shapes[i].m_ForceConstant = 40.0f;
        }
        // The loop above may also have set the fists' attractors, so they are forced back to 0
        // afterwards.
        rightFist.GetComponent<BubbleAttractor>().m_ForceConstant = 0.0f;
        leftFist.GetComponent<BubbleAttractor>().m_ForceConstant = 0.0f;
       
    }
    public void becomeVeryAttractive()
    {
        for (int i = 0; i < m_Shapes.Length; ++i)
        {
            m_Shapes[i].m_ForceConstant = 90.0f;
        }
        rightFist.GetComponent<BubbleAttractor>().m_ForceConstant = 0.0f;
        leftFist.GetComponent<BubbleAttractor>().m_ForceConstant = 0.0f;
    }

    /// <summary>
    /// m_eyeHolder keeps the previous eye height, but setSexyEye writes 8.8 instead of reading it
    /// back.
    /// </summary>
    public void setUglyEye()
    {
        m_eyeHolder = m_BallContoller.EyeHeight;
        m_BallContoller.EyeHeight = 0.0f;
    }

    public void setCustomEye()
    {
        m_eyeHolder = m_BallContoller.EyeHeight;
        m_BallContoller.EyeHeight = customEyeHeight;
    }

    public void setSexyEye()
    {
        m_BallContoller.EyeHeight = 8.8f;
    }

    public void extendFist()
    {
        if (m_rightPunch)
        {
            rightFist.SetActive(true);
        }
        if (m_leftPunch)
        {
            leftFist.SetActive(true);
        }
    }

    /// <summary>
    /// Hides only the sides whose flag is clear, so releasing one trigger leaves the other fist
    /// extended.
    /// </summary>
    public void returnFist()
    {
        if (!m_rightPunch)
        {
            rightFist.SetActive(false);
        }
        if (!m_leftPunch)
        {
            leftFist.SetActive(false);
        }


    }

    /// <summary>
    /// After each call exactly one of the small body and the head is active, chosen by m_smallCore.
    /// </summary>
    public void SmallCoreBody()
    {
        if (m_smallCore)
        {
            smallBody.SetActive(true);
            attractorManHead.SetActive(false);
        }
        else
        {
            smallBody.SetActive(false);
            attractorManHead.SetActive(true);

        }
    }
}
