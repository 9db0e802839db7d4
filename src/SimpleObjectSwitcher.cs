/*
 * Shows one of m_Shapes at a time: Start shows the inspector's ShapeIndex, and each Fire4 press
 * moves to the next shape, wrapping to 0 after the last.
 */
using UnityEngine;

public class SimpleObjectSwitcher : MonoBehaviour 
{
	public GameObject[] m_Shapes;
	public int ShapeIndex;
	
	// Use this for initialization
	void Start () 
	{
		activateShape();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetButtonDown ("Fire4")) 
		{
			ShapeIndex++;
			if(ShapeIndex >= m_Shapes.Length)
			{
				ShapeIndex = 0;
			}
			
			activateShape();
		}
	}
	
	public void activateShape()
	{
		// An index outside the array matches no slot, so every shape is hidden.
		for(int i = 0; i < m_Shapes.Length; i++)
		{
			if(i == ShapeIndex)
			{
				m_Shapes[ShapeIndex].SetActive(true);
			}
			else
			{
				m_Shapes[i].SetActive(false);
			}					
		}
	}
}
