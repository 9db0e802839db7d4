/*
 * Holds the player's three totem slots and their anchor objects, and each frame enables
 * EyeParent's MassModifier only while CurrentTotem is set; disabling it resets the drag to zero.
 */
using UnityEngine;

public class TotemManager : MonoBehaviour 
{
	public GameObject CurrentTotem;
	public GameObject Totem2;
	public GameObject Totem3;
	
	public GameObject TossParent;
	public GameObject EyeParent;
	
	public GameObject Totem2Position;
	public GameObject Totem3Position;
		
	// Use this for initialization
	void Start () 
	{
		EyeParent.GetComponent<MassModifier>().enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(CurrentTotem != null)
		{
			EyeParent.GetComponent<MassModifier>().enabled = true;
		}			
		else
		{
			EyeParent.GetComponent<MassModifier>().enabled = false;
		}	
	}
}
