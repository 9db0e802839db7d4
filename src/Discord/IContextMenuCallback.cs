// A component a ContextualMenuOnTrigger calls when the player activates it.
namespace Discord
{
	public interface IContextMenuCallback
	{
		void OnInputActivate(ContextualMenuOnTrigger context);
	}
}
