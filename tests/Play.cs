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
		Vector3 screen = CameraController.GetInstance().GetCamera().WorldToScreenPoint(worldPosition);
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

	public static T Find<T>(string databaseId) where T : Building
	{
		foreach (Building b in GameWorld.GetInstance().GetAllBuildings())
		{
			if (b.GetDatabaseID() == databaseId)
			{
				return (T)b;
			}
		}
		return null;
	}
}
