/*
 * Each frame sets this object's Rigidbody drag from the bubble count of the Scaler on
 * m_AttractorMan, picking a band factor and multiplying it by m_Multiplier. Fewer bubbles give
 * more drag, and above 500 bubbles the drag is zero. The Scaler is looked up once in Start, so
 * m_AttractorMan must carry one before the first Update. Disabling the component resets drag to 0,
 * so whatever toggles its enabled flag also switches the drag on and off.
 */
using UnityEngine;

public class MassModifier : MonoBehaviour
{
	public GameObject m_AttractorMan;
	/// <summary>
	/// Scales every band factor; at 0 the drag is 0 whichever band applies.
	/// </summary>
	public float m_Multiplier;
	private Scaler m_Scaler;
	
	// Use this for initialization
	void Start () 
	{
		m_Scaler = m_AttractorMan.GetComponent<Scaler>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Bands run from high drag at low counts down to zero. Negative counts match nothing.
		if(m_Scaler.m_BubbleCount >= 0 && m_Scaler.m_BubbleCount <= 5)
		{
			// Bands from 0 to 50 are five counts wide and the factor falls by one per band, from
			// 20 to 11. Example: count 12 lands in 11–15, so with m_Multiplier 2 the drag is 36.
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 20;
		}
		else if(m_Scaler.m_BubbleCount >= 6 && m_Scaler.m_BubbleCount <= 10)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 19;
		}
		else if(m_Scaler.m_BubbleCount >= 11 && m_Scaler.m_BubbleCount <= 15)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 18;
		}
		else if(m_Scaler.m_BubbleCount >= 16 && m_Scaler.m_BubbleCount <= 20)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 17;
		}
		else if(m_Scaler.m_BubbleCount >= 21 && m_Scaler.m_BubbleCount <= 25)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 16;
		}
		else if(m_Scaler.m_BubbleCount >= 26 && m_Scaler.m_BubbleCount <= 30)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 15;
		}
		else if(m_Scaler.m_BubbleCount >= 31 && m_Scaler.m_BubbleCount <= 35)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 14;
		}
		else if(m_Scaler.m_BubbleCount >= 36 && m_Scaler.m_BubbleCount <= 40)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 13;
		}
		else if(m_Scaler.m_BubbleCount >= 41 && m_Scaler.m_BubbleCount <= 45)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 12;
		}
		else if(m_Scaler.m_BubbleCount >= 46  && m_Scaler.m_BubbleCount <= 50)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 11;
		}
		else if(m_Scaler.m_BubbleCount >= 51 && m_Scaler.m_BubbleCount <= 60)
		{
			// From 51 the bands widen to ten counts. Example: count 73 falls in 71–80, so a
			// multiplier of 1.5 gives drag 12.
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 10;
		}
		else if(m_Scaler.m_BubbleCount >= 61 && m_Scaler.m_BubbleCount <= 70)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 9;
		}
		else if(m_Scaler.m_BubbleCount >= 71 && m_Scaler.m_BubbleCount <= 80)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 8;
		}
		else if(m_Scaler.m_BubbleCount >= 81 && m_Scaler.m_BubbleCount <= 90)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 7;
		}
		else if(m_Scaler.m_BubbleCount >= 91 && m_Scaler.m_BubbleCount <= 100)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 6;
		}
		else if(m_Scaler.m_BubbleCount >= 101 && m_Scaler.m_BubbleCount <= 125)
		{
			// Bands widen again to 25 counts here, then to 50 counts from 151 on.
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 5;
		}
		else if(m_Scaler.m_BubbleCount >= 126 && m_Scaler.m_BubbleCount <= 150)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 4;
		}
		else if(m_Scaler.m_BubbleCount >= 151 && m_Scaler.m_BubbleCount <= 200)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 3;
		}
		else if(m_Scaler.m_BubbleCount >= 201 && m_Scaler.m_BubbleCount <= 250)
		{
			// From here the factors fall by half a step per band.
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 2.5f;
		}
		else if(m_Scaler.m_BubbleCount >= 251 && m_Scaler.m_BubbleCount <= 300)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 2;
		}
		else if(m_Scaler.m_BubbleCount >= 301 && m_Scaler.m_BubbleCount <= 350)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 1.5f;
		}
		else if(m_Scaler.m_BubbleCount >= 351 && m_Scaler.m_BubbleCount <= 400)
		{
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 1f;
		}
		else if(m_Scaler.m_BubbleCount >= 401 && m_Scaler.m_BubbleCount <= 500)
		{
			// The last bounded band is a hundred counts wide, from 401 to 500.
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * .5f;
		}
		else if(m_Scaler.m_BubbleCount > 500)
		{
			// Any count above 500 removes drag entirely.
			gameObject.GetComponent<Rigidbody>().drag = m_Multiplier * 0f;
		}
	}
	/// <summary>
	/// Runs whenever the component or its object is disabled, leaving the body with no drag rather
	/// than the last band's value.
	/// </summary>
	void OnDisable()
	{
		gameObject.GetComponent<Rigidbody>().drag = 0;
	}
}
