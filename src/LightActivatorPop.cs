/*
 * Sits beside a LightActivator as one of a popper's pop lights. It signals pop-up or pop-down
 * events and switches its collider, but only while its own activator is off.
 */
using Discord;
using UnityEngine;

public class LightActivatorPop : ExtendedMonoBehaviour
{
	private LightActivator m_Activator = null;
	private Collider m_Collider = null;

	private GameEvent m_LightPopUp = new GameEvent();
	private GameEvent m_LightPopDown = new GameEvent();

	private void OnEnable()
	{
		if (BootLoader.Booted)
		{
			m_Activator = GetComponent<LightActivator>();
			m_Collider = GetComponent<Collider>();
		}
	}

	public bool IsOn()
	{
		return m_Activator != null && m_Activator.isActiveAndEnabled && m_Activator.IsOn == true;
	}

	/// <summary>
	/// Skipped when this light is on.
	/// </summary>
	public void TriggerPopUp()
	{
		if (IsOn() == false)
		{
			m_LightPopUp.Signal();
			if (m_Collider != null)
			{
				m_Collider.enabled = true;
			}
		}
	}

	public void TriggerPopDown()
	{
		if (IsOn() == false)
		{
			m_LightPopDown.Signal();
			if (m_Collider != null)
			{
				m_Collider.enabled = false;
			}
		}
	}
}
