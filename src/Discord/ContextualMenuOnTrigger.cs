// Contextual-menu trigger handed to IContextMenuCallback.OnInputActivate; nothing in the game creates one.
namespace Discord
{
	public class ContextualMenuOnTrigger : ExtendedMonoBehaviour
	{
	}
}
