/*
 * Menu handler that connects its input map each time it is enabled and registers OnAcceptPress for
 * Accept presses.
 */
using Discord;

public class LevelExitPromptHandler : MenuHandler
{
	private InputMap m_InputMap;
    
	public LevelExitPromptHandler()
	{
	}

	private void OnEnable()
	{
		this.ConnectReference(ref m_InputMap);
		m_InputMap.ListenForPressed("Accept", OnAcceptPress);
	}

	private void OnAcceptPress(string button)
	{
		if (button == "Accept")
		{
		}
	}
}
