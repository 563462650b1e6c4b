// Stand-in for the Jet framework's menu values: MenuVars (the shared MenuEvent), MenuEvent, MenuActions and eMenuAction.
namespace Jet.Menus
{
	/// <summary>
	/// MenuEvent is the action number of the button tapped this frame (0 = none). A layer that
	/// handles it writes 0; MenuRoot clears it at the end of each frame.
	/// </summary>
	public class MenuVars
	{
		public int MenuEvent = (int)Jet.Menus.MenuEvent.MENU_NULL_EVENT;
	}

	public enum MenuEvent
	{
		MENU_NULL_EVENT = 0,
	}

	/// <summary>Framework-wide action numbers for buttons that are not a layer's own.</summary>
	public enum MenuActions
	{
		MENU_ACTION_EXIT = 1,
		MENU_ACTION_ACCEPT = 2,
	}

	/// <summary>Why a layer is asked to exit.</summary>
	public enum eMenuAction
	{
		eAction_Select,
	}
}
