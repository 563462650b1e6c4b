// Stand-in for the Jet framework's MenuLayerMessageBox: the base of popup layers.
namespace Jet.Menus
{
	/// <summary>
	/// A popup, opened by class name with MenuRoot.QueuePopup / ShowPopup and closed with
	/// RemovePopup. While it is the top popup it has the focus and takes the touch from the world
	/// (InputManager.ConsumeInput).
	/// </summary>
	public class MenuLayerMessageBox : MenuLayer
	{
		public MenuLayerMessageBox()
		{
		}

		public override void Process()
		{
			base.Process();
			if (HasFocus())
			{
				InputManager.Instance().ConsumeInput();
			}
		}
	}
}
