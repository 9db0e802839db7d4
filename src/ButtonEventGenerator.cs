using UnityEngine;
using UnityEngine.UI;

using Discord;

/// <summary>
/// This component will allow you to generate GameEvents for your in game buttons.
/// This is especially useful if you are trying to maintain the functionality of the original 
/// 3D game when building your 2D UI.
/// </summary>
public class ButtonEventGenerator : MonoBehaviour
{
    private GameEvent m_OnClick = new GameEvent();
    private GameEvent m_OnToggle = new GameEvent();
    private GameEvent m_OnToggleOn = new GameEvent();
    private GameEvent m_OnToggleOff = new GameEvent();

    public void SignalOnToggle(Toggle tog)
    {
        //Only send the signal if we aren't covering the screen partially with an 
        //overlay screen - this stops users pressing buttons through the overlay
        //menu system
        if (!Singleton<ScreenOverlayManager>.Instance.IsScreenPartiallyCovered)
        {
            // The general toggle event always fires first, before the on or off event.
            m_OnToggle.Signal();

            // A null toggle still raises m_OnToggle, but neither the on nor the off event.
            if (tog != null)
            {
                // isOn is read when this is called, so it gives whichever state the toggle holds
                // at that moment.
                if (tog.isOn)
                    m_OnToggleOn.Signal();
                else
                    m_OnToggleOff.Signal();
            }
        }
    }

    public void SignalOnClick()
    {
        //Only send the signal if we aren't covering the screen partially with an 
        //overlay screen - this stops users pressing buttons through the overlay
        //menu system
        if (!Singleton<ScreenOverlayManager>.Instance.IsScreenPartiallyCovered)
        {
            m_OnClick.Signal();
        }
    }
}
