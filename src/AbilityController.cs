using Discord;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of the buttons of a specific player and triggers any abilities attached to that player avatar
/// when the ability button is pressed.
/// </summary>
public class AbilityController : PlayerSpecificMonoBehaviour {

    private Avatar m_Avatar;

    // boolean to check if the ability needs a down input or charges up with the held duration
    private bool m_NeedsDownEdge;

    // list of all abilities registered to this controller
    private List<AbilityBase> m_RegisteredAbilities = new List<AbilityBase>();


	/// <summary>
	/// Feeds each registered ability its trigger state every unpaused frame.
	/// </summary>
	void Update () {
        if (!PauseManager.IsGamePaused)
        {
            if(m_Avatar == null)
            {
                m_Avatar = Player.PlayerRoot.GetComponent<Avatar>();
            }
            for (int i = 0; i < m_RegisteredAbilities.Count; i++)
            {
                AbilityBase ability = m_RegisteredAbilities[i];
                InputButton button = ability.TriggerButton;
                bool isTriggered = button != null && button.IsHeld;
                // After a pause, held buttons count as untriggered until a fresh press, so an
                // ability doesn't fire from a button held through the pause.
                if (m_NeedsDownEdge)
                {
                    isTriggered = button != null && button.WasJustPressed;
                    if (isTriggered)
                    {
                        m_NeedsDownEdge = false;
                    }
                }

                //stop all abilities if the avatar is exitting
                if (m_Avatar != null && m_Avatar.State.Check(AvatarStateFlag.Exiting))
                {
                    isTriggered = false;
                }
                ability.UpdateAbility(isTriggered);
            }
        }
        else
        {
            // Set while paused; cleared by the first fresh press seen after resuming.
            m_NeedsDownEdge = true;
        }
	}

    /// <summary>
    /// Registers a newly-created Ability Base and links it to this controller.
    /// </summary>
    /// <param name="newAbility"></param>
    public void AddAbility(AbilityBase newAbility)
    {
        m_RegisteredAbilities.Add(newAbility);
    }

    public void RemoveAbility(AbilityBase oldAbility)
    {
        m_RegisteredAbilities.Remove(oldAbility);
    }
}
