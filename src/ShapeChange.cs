/*
 * Switches a ball between five shape objects, at most one of them active and handed to
 * BallController as m_AttractorMan along with its eye height. While shape changing is enabled,
 * holding Fire1 to Fire4 selects shapes 1 to 4, and releasing returns to shape 0, with Catchup
 * carrying the pose from the old shape to the new one. A fully pulled right trigger releases the
 * ball by disabling every shape, and letting go restores currentShape. The left trigger swaps the
 * current shape's Scaler density for TriggerDensity until it is released. Setting Stunner releases
 * the ball and restores it after three seconds.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class ShapeChange : MonoBehaviour
{
    // script for activating different shapes
    public bool EnableShapeChanging = false;        // turns off the shape-changing buttons
    /// <summary>
    /// Set by the first shape button pressed, so further presses are ignored until a release
    /// returns to shape 0.
    /// </summary>
    bool ButtonSwitch = false;

    [SerializeField]
    public bool m_hackswitch = false;

    /// <summary>
    /// Edge latches for the triggers: each action fires once on a full pull, and its inverse fires
    /// once when the axis reads exactly 0.
    /// </summary>
    bool TrigSwitch = false;
    bool DensitySwitch = false;

    /// <summary>
    /// Stays true until StunnerTime ends; on every frame it is true, Update releases the ball and
    /// starts another StunnerTime coroutine.
    /// </summary>
    public bool Stunner = false;
   

    public GameObject m_Shape00;
    public GameObject m_Shape01;
    public GameObject m_Shape02;
    public GameObject m_Shape03;
    public GameObject m_Shape04;
    /// <summary>
    /// Used only by activateShape(int); the numbered methods work on the five separate fields.
    /// </summary>
    public GameObject[] m_Shapes;

    public BallController m_BallContoller;

    /// <summary>
    /// Kept through Release so Attract can bring back the same shape; a value outside 0 to 4 makes
    /// Attract, ChangeDensity and ResetDensity do nothing.
    /// </summary>
    public int currentShape = 1;
    float OldDensity = 1.0f;
    int DensityShape = 0;
    public float TriggerDensity = 0.5f;

    /// <summary>
    /// Starts on shape 0; all five shape fields, a BallController on this object and a
    /// ControllerBehaviour on m_Shape00 must be present for Awake to complete.
    /// </summary>
    void Awake()
    {
        m_Shape00.SetActive(true);
        m_BallContoller = GetComponent<BallController>();
        m_BallContoller.EyeHeight = m_Shape00.GetComponent<ControllerBehaviour>().m_EyeHeight;

        m_Shape01.SetActive(false);
        m_Shape02.SetActive(false);
        m_Shape03.SetActive(false);
        m_Shape04.SetActive(false);
    }

    void Update()
    {
        if (EnableShapeChanging)
        {
            // Presses are checked from Fire1 to Fire4 and the first one sets the latch, so when
            // two go down in the same frame only the lower-numbered shape is chosen.
            if (ButtonSwitch == false && Input.GetButtonDown("Fire1"))
            {
                ButtonSwitch = true;
                activateShape1();
                // The attractor list is rebuilt after every switch, once the new shape is already
                // active.
                BubbleManager.InitialiseSortedAttractorList();
            }
            if (ButtonSwitch == false && Input.GetButtonDown("Fire2"))
            {
                ButtonSwitch = true;
                activateShape2();
                BubbleManager.InitialiseSortedAttractorList();
            }
            if (ButtonSwitch == false && Input.GetButtonDown("Fire3"))
            {
                ButtonSwitch = true;
                activateShape3();
                BubbleManager.InitialiseSortedAttractorList();
            }
            if (ButtonSwitch == false && Input.GetButtonDown("Fire4"))
            {
                ButtonSwitch = true;
                activateShape4();
                BubbleManager.InitialiseSortedAttractorList();
            }
            // Releasing any of the four buttons, not only the one that chose the shape, returns to
            // shape 0.
            if (ButtonSwitch == true && Input.GetButtonUp("Fire1"))
            {
                activateShape0();
                ButtonSwitch = false;
                BubbleManager.InitialiseSortedAttractorList();
            }
            if (ButtonSwitch == true && Input.GetButtonUp("Fire2"))
            {
                activateShape0();
                ButtonSwitch = false;
                BubbleManager.InitialiseSortedAttractorList();
            }
            if (ButtonSwitch == true && Input.GetButtonUp("Fire3"))
            {
                activateShape0();
                ButtonSwitch = false;
                BubbleManager.InitialiseSortedAttractorList();
            }
            if (ButtonSwitch == true && Input.GetButtonUp("Fire4"))
            {
                activateShape0();
                ButtonSwitch = false;
                BubbleManager.InitialiseSortedAttractorList();
            }
        }

        // The comparisons are exact, so a partly pulled trigger neither releases nor restores;
        // only full travel and full rest count.
        if (TrigSwitch == false && Input.GetAxis("RT") == 1)
        {
            Release();
            TrigSwitch = true;
        }
        if (TrigSwitch == true && Input.GetAxis("RT") == 0)
        {
            Attract();
            TrigSwitch = false;
        }

        if (DensitySwitch == false && Input.GetAxis("LT") == 1)
        {
            ChangeDensity();
            DensitySwitch = true;
        }
        if (DensitySwitch == true && Input.GetAxis("LT") == 0)
        {
            ResetDensity();
            DensitySwitch = false;
        }

        if(Stunner)
        {
            Release();
            StartCoroutine(StunnerTime(3.0f));
        }
    }

    /// <summary>
    /// Unlike the numbered methods, this neither sets currentShape nor calls Catchup; an index
    /// outside m_Shapes deactivates every entry.
    /// </summary>
    public void activateShape(int ShapeIndex)
    {
        for (int i = 0; i < m_Shapes.Length; ++i)
        {
            if(i == ShapeIndex)
            {
                m_Shapes[ShapeIndex].SetActive(true);
                m_BallContoller.m_AttractorMan = m_Shapes[ShapeIndex];
                m_BallContoller.EyeHeight = m_Shapes[ShapeIndex].GetComponent<ControllerBehaviour>().m_EyeHeight;
            }
            else
            {
                m_Shapes[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Order matters: m_AttractorMan becomes shape 0 while currentShape still names the previous
    /// shape, so Catchup puts shape 0 at that shape's position and rotation, and only then is
    /// currentShape set to 0.
    /// </summary>
    public void activateShape0()
    {
        m_Shape00.SetActive(true);
        m_BallContoller.m_AttractorMan = m_Shape00;
        m_BallContoller.EyeHeight = m_Shape00.GetComponent<ControllerBehaviour>().m_EyeHeight;
        Catchup();
        currentShape = 0;

        m_Shape01.SetActive(false);
        m_Shape02.SetActive(false);
        m_Shape03.SetActive(false);
        m_Shape04.SetActive(false);
    }

    public void activateShape1()
    {
        // currentShape is set before Catchup, and m_AttractorMan is no longer shape 0, so Catchup
        // starts shape 1 from shape 0's pose. Example: pressing Fire2 from shape 0 starts shape 2
        // where shape 0 was, and releasing puts shape 0 where shape 2 ended.
        currentShape = 1;
        m_Shape01.SetActive(true);
        m_BallContoller.m_AttractorMan = m_Shape01;
        m_BallContoller.EyeHeight = m_Shape01.GetComponent<ControllerBehaviour>().m_EyeHeight;
        Catchup();

        m_Shape00.SetActive(false);
        m_Shape02.SetActive(false);
        m_Shape03.SetActive(false);
        m_Shape04.SetActive(false);
    }
    public void activateShape2()
    {
        currentShape = 2;
        m_Shape02.SetActive(true);
        m_BallContoller.m_AttractorMan = m_Shape02;
        m_BallContoller.EyeHeight = m_Shape02.GetComponent<ControllerBehaviour>().m_EyeHeight;
        Catchup();

        m_Shape00.SetActive(false);
        m_Shape01.SetActive(false);
        m_Shape03.SetActive(false);
        m_Shape04.SetActive(false);
    }
    public void activateShape3()
    {
        currentShape = 3;
        m_Shape03.SetActive(true);
        m_BallContoller.m_AttractorMan = m_Shape03;
        m_BallContoller.EyeHeight = m_Shape03.GetComponent<ControllerBehaviour>().m_EyeHeight;
        Catchup();

        m_Shape00.SetActive(false);
        m_Shape01.SetActive(false);
        m_Shape02.SetActive(false);
        m_Shape04.SetActive(false);
    }
    public void activateShape4()
    {
        currentShape = 4;
        m_Shape04.SetActive(true);
        m_BallContoller.m_AttractorMan = m_Shape04;
        m_BallContoller.EyeHeight = m_Shape04.GetComponent<ControllerBehaviour>().m_EyeHeight;
        Catchup();

        m_Shape00.SetActive(false);
        m_Shape01.SetActive(false);
        m_Shape02.SetActive(false);
        m_Shape03.SetActive(false);
    }

    /// <summary>
    /// Catchup chooses the source pose from m_AttractorMan and currentShape: shape 0 copies from
    /// shape currentShape, and any other shape copies from shape 0. With shape 0 active and
    /// currentShape 0, no branch matches and nothing moves.
    /// </summary>
    public void Catchup()
    {
        if (m_BallContoller.m_AttractorMan == m_Shape00 && currentShape == 1)
        {
            m_Shape00.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape01.transform.position, m_Shape01.transform.rotation);
        }
        if (m_BallContoller.m_AttractorMan == m_Shape00 && currentShape == 2)
        {
            m_Shape00.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape02.transform.position, m_Shape02.transform.rotation);
        }
        if (m_BallContoller.m_AttractorMan == m_Shape00 && currentShape == 3)
        {
            m_Shape00.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape03.transform.position, m_Shape03.transform.rotation);
        }
        if (m_BallContoller.m_AttractorMan == m_Shape00 && currentShape == 4)
        {
            m_Shape00.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape04.transform.position, m_Shape04.transform.rotation);
        }

        if (m_BallContoller.m_AttractorMan == m_Shape01)
        {
            m_Shape01.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape00.transform.position, m_Shape00.transform.rotation);
        }
        if (m_BallContoller.m_AttractorMan == m_Shape02)
        {
            m_Shape02.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape00.transform.position, m_Shape00.transform.rotation);
        }
        if (m_BallContoller.m_AttractorMan == m_Shape03)
        {
            m_Shape03.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape00.transform.position, m_Shape00.transform.rotation);
        }
        if (m_BallContoller.m_AttractorMan == m_Shape04)
        {
            m_Shape04.GetComponent<ControllerBehaviour>().InitialisePosition(m_Shape00.transform.position, m_Shape00.transform.rotation);
        }
    }

    /// <summary>
    /// Zeroes the eye height but leaves currentShape as it is, which Attract reads back.
    /// </summary>
    public void Release()
    {
         m_Shape00.SetActive(false);
         m_Shape01.SetActive(false);
         m_Shape02.SetActive(false);
         m_Shape03.SetActive(false);
         m_Shape04.SetActive(false);
         m_BallContoller.EyeHeight = 0.0f;
    }

    /// <summary>
    /// Goes through the numbered methods, so Catchup runs again and shapes 1 to 4 start from shape
    /// 0's current transform.
    /// </summary>
    public void Attract()
    {
        if (currentShape == 0)
        {
            activateShape0();
        }
        if (currentShape == 1)
        {
            activateShape1();
        }
        if (currentShape == 2)
        {
            activateShape2();
        }
        if (currentShape == 3)
        {
            activateShape3();
        }
        if (currentShape == 4)
        {
            activateShape4();
        }
    }

    /// <summary>
    /// Records DensityShape and the old value before overwriting, so ResetDensity restores the
    /// shape that was changed; the current shape needs a Scaler.
    /// </summary>
    public void ChangeDensity()
    {
        DensityShape = currentShape;
        if (currentShape == 0)
        {
            OldDensity = m_Shape00.GetComponent<Scaler>().m_DesiredBubbleDensity;
            m_Shape00.GetComponent<Scaler>().m_DesiredBubbleDensity = TriggerDensity;
        }
        if (currentShape == 1)
        {
            OldDensity = m_Shape01.GetComponent<Scaler>().m_DesiredBubbleDensity;
            m_Shape01.GetComponent<Scaler>().m_DesiredBubbleDensity = TriggerDensity;
        }
        if (currentShape == 2)
        {
            OldDensity = m_Shape02.GetComponent<Scaler>().m_DesiredBubbleDensity;
            m_Shape02.GetComponent<Scaler>().m_DesiredBubbleDensity = TriggerDensity;
        }
        if (currentShape == 3)
        {
            OldDensity = m_Shape03.GetComponent<Scaler>().m_DesiredBubbleDensity;
            m_Shape03.GetComponent<Scaler>().m_DesiredBubbleDensity = TriggerDensity;
        }
        if (currentShape == 4)
        {
            OldDensity = m_Shape04.GetComponent<Scaler>().m_DesiredBubbleDensity;
            m_Shape04.GetComponent<Scaler>().m_DesiredBubbleDensity = TriggerDensity;
        }
    }

    /// <summary>
    /// The old density is written back to the shape that ChangeDensity altered, even if the shape
    /// changed while the trigger was held.
    /// </summary>
    public void ResetDensity()
    {
        if (DensityShape == 0)
        {
            m_Shape00.GetComponent<Scaler>().m_DesiredBubbleDensity = OldDensity;
        }
        if (DensityShape == 1)
        {
            m_Shape01.GetComponent<Scaler>().m_DesiredBubbleDensity = OldDensity;
        }
        if (DensityShape == 2)
        {
            m_Shape02.GetComponent<Scaler>().m_DesiredBubbleDensity = OldDensity;
        }
        if (DensityShape == 3)
        {
            m_Shape03.GetComponent<Scaler>().m_DesiredBubbleDensity = OldDensity;
        }
        if (DensityShape == 4)
        {
            m_Shape04.GetComponent<Scaler>().m_DesiredBubbleDensity = OldDensity;
        }
    }

    /// <summary>
    /// Stunner is cleared only after the wait, which keeps Update releasing the ball throughout
    /// those seconds.
    /// </summary>
    IEnumerator StunnerTime(float waitTime)
    {
        yield return YieldUtils.Seconds(waitTime);
        Attract();
        Stunner = false;
    }
}
