using UnityEngine;

/// <summary>
/// Drives a running game the way a player does: taps in the world through the engine stand-in's
/// input, menu buttons through the menu event a tap sets, and the passing of time.
/// </summary>
public static class Play
{
	public static void Frames(int frames)
	{
		EngineHost.Step(frames);
	}

	public static void Seconds(float seconds)
	{
		EngineHost.Step(Mathf.CeilToInt(seconds / EngineHost.StepSeconds));
	}

	/// <summary>A tap on a menu button: the framework sets the menu event to the button's action number.</summary>
	public static void Button(int action)
	{
		MenuRoot.Instance().GetMenuVars().MenuEvent = action;
		EngineHost.Step();
		EngineHost.Step(2);
	}

	/// <summary>A tap on the screen position of a world point.</summary>
	public static void TapWorld(Vector3 worldPosition)
	{
		TapScreen(CameraController.GetInstance().GetCamera().WorldToScreenPoint(worldPosition));
	}

	/// <summary>A tap at a screen position (pixels).</summary>
	public static void TapScreen(Vector3 screen)
	{
		Input.SetMousePosition(screen);
		Input.SetMouseButton(0, true);
		EngineHost.Step();
		Input.SetMouseButton(0, false);
		EngineHost.Step(3);
	}

	public static void Tap(Component target)
	{
		TapWorld(target.transform.position);
	}

	/// <summary>Game time passes (timers run on the game clock), then a few frames let the game see it.</summary>
	public static void FastForward(int seconds)
	{
		PlayerProfile.Instance().FastForwardTime(seconds);
		EngineHost.Step(3);
	}

	/// <summary>A named element of a menu layer's view, and what a text element shows.</summary>
	public static Jet.SVG.SVGEntity View(string layerClass, string element)
	{
		return MenuRoot.Instance().GetMenuLayer(layerClass).GetSVGResource().Find(element);
	}

	public static string Text(string layerClass, string element)
	{
		return MenuRoot.Instance().GetMenuLayer(layerClass).GetSVGResource().FindText(element).GetText();
	}

	public static T Find<T>(string databaseId) where T : Building
	{
		return (T)GameWorld.GetInstance().FindBuildingByID(databaseId);
	}

	/// <summary>The screen position (pixels) of the centre of a view element of a menu layer.</summary>
	public static Vector3 ViewElementScreenPos(string layerClass, string element)
	{
		Jet.Menus.MenuLayer layer = MenuRoot.Instance().GetMenuLayer(layerClass);
		return ScreenPos(layer, layer.GetSVGResource().Find(element));
	}

	public static Vector3 ScreenPos(Jet.Menus.MenuLayer layer, Jet.SVG.SVGEntity element)
	{
		Vector2 min, max;
		element.GetBounds(out min, out max);
		return ScreenPos(layer, (min + max) * 0.5f);
	}

	/// <summary>The screen position (pixels) of a point in a menu layer's view space.</summary>
	public static Vector3 ScreenPos(Jet.Menus.MenuLayer layer, Vector2 svgPos)
	{
		Vector3 fraction = layer.SVGSpaceToScreenSpace(svgPos);
		return new Vector3(fraction.x * Screen.width, fraction.y * Screen.height, 0);
	}

	/// <summary>
	/// Picks an option of the HUD's notification widget ("Inbox_Button", "Achievements_Button",
	/// "Settings_Button") as a player does: press the widget, slide onto the option once it has
	/// opened, release there.
	/// </summary>
	public static void HudWidget(string option)
	{
		Input.SetMousePosition(ViewElementScreenPos("MenuLayerHUD", "Notifications_Button"));
		Input.SetMouseButton(0, true);
		EngineHost.Step(15);
		Input.SetMousePosition(ViewElementScreenPos("MenuLayerHUD", option));
		EngineHost.Step(3);
		Input.SetMouseButton(0, false);
		EngineHost.Step(10);
	}

	/// <summary>
	/// A finger drag: press at the first screen point, move through the others (some frames at
	/// each), release at the last.
	/// </summary>
	public static void Drag(params Vector3[] screenPoints)
	{
		Input.SetMousePosition(screenPoints[0]);
		Input.SetMouseButton(0, true);
		EngineHost.Step(3);
		for (int i = 1; i < screenPoints.Length; i++)
		{
			Input.SetMousePosition(screenPoints[i]);
			EngineHost.Step(10);
		}
		Input.SetMouseButton(0, false);
		EngineHost.Step(3);
	}

	/// <summary>A tap on a given view element of a menu layer (at the centre of its rect).</summary>
	public static void TapView(Jet.Menus.MenuLayer layer, Jet.SVG.SVGEntity element)
	{
		TapScreen(ScreenPos(layer, element));
	}

	/// <summary>
	/// The player sends the app to the background (paused) or brings it back; then a frame runs.
	/// </summary>
	public static void AppPause(bool paused)
	{
		EngineHost.Pause(paused);
		EngineHost.Step();
	}
}
