/*
 * Each Fire4 press shows m_SteppedObject, hides the head, pulls the camera out and steps through
 * m_Shapes, one shape every m_TimeInterval seconds. After the last shape, EndSequence shows shape
 * 0 again, restores the head, hides the stepped object and puts the camera back.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class SteppedObjectEnable : MonoBehaviour 
{
	public GameObject m_SteppedObject;
	public GameObject m_Head;
	public GameObject m_AttractorMan;
	public CameraFollow m_CameraFollow;
	public GameObject m_Eye;
	public GameObject[] m_Shapes;
	public float m_TimeInterval = 2;
	public int ShapeIndex;
	private bool m_Stop = false;

	// Use this for initialization
	void Start () 
	{
		activateShape();
		m_SteppedObject.SetActive(false);
		m_CameraFollow = m_AttractorMan.GetComponent<CameraFollow>();
		m_Eye = GameObject.FindWithTag("Eye");
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Input.GetButtonDown("Fire4"))
		{
			m_SteppedObject.SetActive(true);
			m_Head.SetActive(false);
			m_CameraFollow.m_DesiredTargetHeight = 25f;
			m_CameraFollow.m_DesiredDistance = 40f;
			// Cancels any stepping already under way, so repeated presses do not run two timers at
			// once.
			StopAllCoroutines();
			activateShape();
		}
	}
	
	public void activateShape()
	{
		for(int i = 0; i < m_Shapes.Length; i++)
		{
			if(ShapeIndex >=m_Shapes.Length)
			{
				// Set before EndSequence so that the timer started by its own call to
				// activateShape exits without waiting, which stops the sequence from looping.
				m_Stop = true;
				EndSequence();
			}
			else if(i == ShapeIndex)
			{
				m_Shapes[ShapeIndex].SetActive(true);				
				StartCoroutine(WaitandStep(m_TimeInterval));
			}
			else
			{
				m_Shapes[i].SetActive(false);
			}					
		}
	}
	
	IEnumerator WaitandStep(float waitTime)
	{
		if(m_Stop == false)
		{
			yield return YieldUtils.Seconds (waitTime);
			// Example: three shapes and an interval of 2 show shapes at 0, 2 and 4 seconds; at 6
			// the index reaches 3 and the sequence ends.
			ShapeIndex++;
			activateShape();
		}
	}
	
	public void EndSequence()
	{
		ShapeIndex = 0;
		activateShape();
		m_Head.SetActive(true);
		m_SteppedObject.SetActive(false);
		m_CameraFollow.m_DesiredTargetHeight = 13.5f;
		m_CameraFollow.m_DesiredDistance = 22f;
		m_Stop = false;
	}
}
