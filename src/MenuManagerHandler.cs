/*
 * Relays MenuManager callbacks for cancel, selection change, switch selection and confirmation to
 * four GameEvent fields by calling Signal. Subscriptions follow the component's enabled state and
 * are skipped if no MenuManager exists at that moment.
 */
using UnityEngine;

using Discord;

public class MenuManagerHandler : MonoBehaviour
{
    /// <summary>
    /// Created here and private; nothing in this class exposes them.
    /// </summary>
    GameEvent m_Cancel = new GameEvent();
    GameEvent m_SelectionChanged = new GameEvent();
    GameEvent m_Confirmation = new GameEvent();
    GameEvent m_SwitchSelection = new GameEvent();

	void OnEnable ()
    {
        // If the manager is absent at enable time, this component gets no menu callbacks until it
        // is re-enabled.
        if (MenuManager.Exists)
        {
            MenuManager.AddCallOnMenuCancel(OnMenuCancel);
            MenuManager.AddCallOnMenuSelectionChanged(OnMenuSelectionChange);
            MenuManager.AddCallOnMenuSwitchSelection(OnMenuSwitchSelection);
            MenuManager.AddCallOnMenuConfirmation(OnMenuConfirmation);
        }
        
	}
    /// <summary>
    /// Removes the same four methods added in OnEnable, so a disabled handler stops signalling;
    /// keep the two lists matched.
    /// </summary>
    void OnDisable()
    {
        if (MenuManager.Exists)
        {
            MenuManager.RemoveCallOnMenuCancel(OnMenuCancel);
            MenuManager.RemoveCallOnMenuSelectionChanged(OnMenuSelectionChange);
            MenuManager.RemoveCallOnMenuSwitchSelection(OnMenuSwitchSelection);
            MenuManager.RemoveCallOnMenuConfirmation(OnMenuConfirmation);
        }
    }
    void OnMenuCancel() { m_Cancel.Signal(); }
    void OnMenuSelectionChange() { m_SelectionChanged.Signal(); }
    void OnMenuSwitchSelection() { m_SwitchSelection.Signal(); }
    void OnMenuConfirmation() { m_Confirmation.Signal(); }
}
