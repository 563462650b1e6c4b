// Stand-in for the Jet framework's MenuLayerGlobalNav: the shared "no action" number layers compare MenuEvent with.

/// <summary>In the global namespace: MenuLayerIAP, MenuLayerLanguageSelect and MenuLayerHUDUpgrade use it without importing Jet.Menus.</summary>
public class MenuLayerGlobalNav
{
	public enum MenuAction
	{
		eAction_None = 0,
	}
}
