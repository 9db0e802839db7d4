using Discord;
using UnityEngine;

/// <summary>
/// Holding PickUp makes a nearby loose rigidbody stand in as the avatar body; releasing it restores
/// the eye as the body.
/// </summary>
public class PickupController : PlayerSpecificMonoBehaviour
{
	private InputMap	m_Input;
	private InputButton m_PickUpInput;
	private Avatar		m_Avatar;
	private bool		m_HasPickedSomethingUp = false;
	private LayerMask	m_LayerMask;
	private float		m_PickedUpBodyMass = 1.0f;

	private GameEvent m_FailedPickup = new GameEvent();
	private GameEvent m_StartedPickup = new GameEvent();
	private GameEvent m_EndedPickup = new GameEvent();
	
	
	void Start()
	{
		ConnectReference(ref m_Input);
		m_PickUpInput = m_Input.GetInput<InputButton>("PickUp");
		m_Avatar = GetComponent<Avatar>();
		// Pickup overlap tests skip the Player, Bubble and Trigger layers.
		m_LayerMask = (LayerMask)(~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Bubble")) | (1 << LayerMask.NameToLayer("Trigger"))));
	}

	private Rigidbody FindSomethingToPickUp()
	{
		BubbleAttractor[] attractors = GetComponentsInChildren<BubbleAttractor>();
		var pickablesFound = new System.Collections.Generic.List<Rigidbody>();
		for (int i = 0; i < attractors.Length; ++i)
		{
			var attractorTransform = attractors[i].transform;
			var shapeChecker = attractorTransform.GetComponent<BoxCollider>();
			if (shapeChecker)
			{
				// Only attractors with a BoxCollider search; kinematic bodies are never picked up.
				Collider[] hit = Physics.OverlapBox(attractorTransform.position, Vector3.Scale(shapeChecker.size, attractorTransform.lossyScale), attractorTransform.rotation, m_LayerMask.value, QueryTriggerInteraction.Ignore);
				for (int j = 0; j < hit.Length; ++j)
				{
					Rigidbody body = hit[j].transform.GetComponentInParent<Rigidbody>();
					if (body && !body.isKinematic)
					{
						pickablesFound.Add(body);
					}
				}
			}
		}

		if (pickablesFound.Count > 0)
		{
			// The body closest to the avatar's centre of mass wins.
			pickablesFound.Sort(new CollectionUtils.ComponentDistanceComparer<Rigidbody>(m_Avatar.CentreOfMass));
			return pickablesFound[0];
		}

		return null;
	}

	private void UpdatePickedUp(bool shouldPickUp)
	{
		if (m_Avatar.m_Eye == null)
		{
			return;
		}

		// Acts only on a change between held and released, so holding does not pick up again each
		// frame.
		if (m_HasPickedSomethingUp != shouldPickUp)
		{
			if (shouldPickUp)
			{
				Rigidbody pickUpBody = FindSomethingToPickUp();
				if (pickUpBody != null)
				{
					m_Avatar.Focus.m_primary = false;
					// Setting the primary avatar body replaces the CameraFocus
					m_Avatar.Body = pickUpBody;
					// The body's own mass is saved before it is set to 200 while carried, and put
					// back on release.
					m_PickedUpBodyMass = m_Avatar.Body.mass;
					m_Avatar.Body.mass = 200.0f;
					// but it's easier to create an alias Focus to point at the same thing
					m_Avatar.Focus = pickUpBody.gameObject.AddComponent<CameraFocus>();
					Player.AssignGameObject(pickUpBody.gameObject);
					// Hide the real Eye
					m_Avatar.m_Eye.SetActive(false);
					m_HasPickedSomethingUp = true;
					m_StartedPickup.Signal();
				}
				else
				{
					m_FailedPickup.Signal();
				}
			}
			else
			{
				// Kill the alias Focus
				m_Avatar.Focus.m_primary = false;
				// Snap back our real Eye to where we are
				m_Avatar.m_Eye.transform.position = m_Avatar.Body.worldCenterOfMass + VectorUtils.up3;
				m_Avatar.m_Eye.SetActive(true);

				// Get rid of the alias Focus, this will restore the real focus
				Object.Destroy(m_Avatar.Focus);
				// as we have killed the alias, make sure our Eye is connected.
				m_Avatar.ConnectChildFocus();

				// Restore the real Avatar body
				m_Avatar.Body.mass = m_PickedUpBodyMass;
				// The eye's rigidbody becomes the body again only after the carried body's mass is
				// restored.
				m_Avatar.Body = m_Avatar.m_Eye.GetComponent<Rigidbody>();
				m_Avatar.GroundPosition = m_Avatar.Body.worldCenterOfMass;
				m_EndedPickup.SignalIfTrue(m_HasPickedSomethingUp);
				m_HasPickedSomethingUp = false;
			}
		}
	}

	void Update()
	{
		if (!PauseManager.IsGamePaused)
		{
			UpdatePickedUp(m_PickUpInput.IsHeld);
		}
	}
}
