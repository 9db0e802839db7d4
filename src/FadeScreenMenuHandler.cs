/*
 * Menu handler whose private CloseMenuEvent closes this menu through the menu manager.
 */
using UnityEngine;
using Discord;

public class FadeScreenMenuHandler : MenuHandler 
{
	public FadeScreenMenuHandler()
	{
	}

	private void CloseMenuEvent()
	{
		MenuManager.CloseMenu (this);
	}
}
