/*
 * A pickup that parents itself under the TotemManager's EyeParent when the player touches it,
 * records itself in one of the manager's slots and passes m_MassMultiplier to the eye's
 * MassModifier. Below 100 bubbles only one totem is held, and picking up another tosses the old
 * one. At 100 bubbles or more a second slot opens, and at 200 a third.
 */
using UnityEngine;
using Discord;

public class Totem : MonoBehaviour
{
	public GameObject m_EyeTrigger;
	public TotemManager m_TotemManager;

	public GameObject m_Eye;
	public MassModifier m_MassModifier;
	public GameObject m_CollectibleObject;
	public GameObject m_RigidbodyObject;
	public GameObject AttractorMan;
	private Scaler m_Scaler;
	/// <summary>
	/// Copied into the eye's MassModifier on pickup, so the last totem taken sets the drag scale.
	/// </summary>
	public float m_MassMultiplier = 1f;
	public float m_rewardTime = 5f;
    public float m_rewardSpawnDelay = .2f;
	
	// Use this for initialization
	void Start () 
	{
		m_EyeTrigger = GameObject.FindWithTag ("Player");
		m_TotemManager = m_EyeTrigger.GetComponent<TotemManager>();
		m_RigidbodyObject.SetActive(false);
		m_Eye = GameObject.FindWithTag("Eye");
		m_MassModifier = m_Eye.GetComponent<MassModifier>();
		m_Scaler = AttractorMan.GetComponent<Scaler>();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	void OnTriggerEnter(Collider other) 
	{
		if (other.CompareTag ("Player") && m_Scaler.m_BubbleCount < 100) 
		{
			// The held totem is tossed: its collider is disabled, it moves under TossParent and
			// its collectible form is swapped for its rigidbody form.
			if (m_TotemManager.CurrentTotem != null)
			{
				m_TotemManager.CurrentTotem.GetComponent<CapsuleCollider>().enabled = false;
				m_TotemManager.CurrentTotem.transform.parent = m_TotemManager.TossParent.transform;
				m_TotemManager.CurrentTotem.GetComponent<Totem>().m_CollectibleObject.SetActive(false);
				m_TotemManager.CurrentTotem.GetComponent<Totem>().m_RigidbodyObject.SetActive(true);
			}
			transform.parent = m_TotemManager.EyeParent.transform;
			m_TotemManager.CurrentTotem = gameObject;
			gameObject.transform.position = m_TotemManager.EyeParent.transform.position;			
			m_MassModifier.m_Multiplier = m_MassMultiplier;
		}
		else if(other.CompareTag ("Player") && m_Scaler.m_BubbleCount >= 100)
		{
			// Slots fill in order: the first only when all three are empty, the second once the
			// first is held, the third only with 200 or more bubbles. Example: at 150 bubbles with
			// two slots full, touching another totem does nothing.
			if(m_TotemManager.CurrentTotem == null && m_TotemManager.Totem2 == null && m_TotemManager.Totem3 == null)
			{
				transform.parent = m_TotemManager.EyeParent.transform;
				m_TotemManager.CurrentTotem = gameObject;
				gameObject.transform.position = m_TotemManager.EyeParent.transform.position;
				m_MassModifier.m_Multiplier = m_MassMultiplier;
			}
			else if(m_TotemManager.CurrentTotem != null && m_TotemManager.Totem2 == null)
			{
				transform.parent = m_TotemManager.EyeParent.transform;
				gameObject.transform.position = m_TotemManager.Totem2Position.transform.position;
				m_TotemManager.Totem2 = gameObject;
				m_MassModifier.m_Multiplier = m_MassMultiplier;
			}
			else if(m_Scaler.m_BubbleCount >= 200 && m_TotemManager.Totem3 == null)
			{
				transform.parent = m_TotemManager.EyeParent.transform;
				gameObject.transform.position = m_TotemManager.Totem3Position.transform.position;
				m_TotemManager.Totem3 = gameObject;	
				m_MassModifier.m_Multiplier = m_MassMultiplier;
			}
		}
	}
}
