using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;

/// <summary>
/// Runs a test body in fresh copies of the game, the stand-ins and the tests (a collectible load
/// context), so every test starts a new game with no static state left from another test, and gives
/// it an empty save folder. Boot runs frames from the start until the world is fully loaded.
/// </summary>
public static class Sandbox
{
	public static void Run(Type type, string method, params object[] args)
	{
		string dir = Path.GetDirectoryName(typeof(Sandbox).Assembly.Location);
		AssemblyLoadContext context = new IsolatedContext(dir);
		try
		{
			Type isolated = context.LoadFromAssemblyPath(typeof(Sandbox).Assembly.Location).GetType(type.FullName);
			isolated.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(Activator.CreateInstance(isolated), args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		finally
		{
			context.Unload();
		}
	}

	public static string NewSaveFolder()
	{
		string path = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		Application.SetPersistentDataPath(path);
		return path;
	}

	/// <summary>A new game from an empty save folder, with the tutorial off.</summary>
	public static void NewGame()
	{
		NewSaveFolder();
		GameConfig.TUTORIAL_ENABLED = false;
		Boot();
	}

	public static void Boot(int maxFrames = 3000)
	{
		new GameObject("Game").AddComponent<Game>();
		for (int i = 0; i < maxFrames && !IsUp(); i++)
		{
			EngineHost.Step();
		}
		Xunit.Assert.True(IsUp(), "the world did not load");
		// With the tutorial off, the camp fire its first lesson has the player build is put in place.
		if (!GameConfig.TUTORIAL_ENABLED && CampFire.GetInstance() == null)
		{
			GameWorld.GetInstance().LoadBuildingFromJSON(Newtonsoft.Json.Linq.JObject.Parse("{\"DatabaseID\":\"CampFire\",\"XPos\":0.5,\"ZPos\":0.5,\"level\":1,\"PlacementConfirmed\":true}"));
			EngineHost.Step(2);
		}
	}

	private static bool IsUp()
	{
		return GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded() && MenuLayerLoadScreen.GetInstance().IsFullyHidden();
	}

	private class IsolatedContext : AssemblyLoadContext
	{
		private readonly string m_Dir;

		public IsolatedContext(string dir) : base(true)
		{
			m_Dir = dir;
		}

		protected override Assembly Load(AssemblyName name)
		{
			if (name.Name == "Game" || name.Name == "Stubs" || name.Name == "Tests")
			{
				return LoadFromAssemblyPath(Path.Combine(m_Dir, name.Name + ".dll"));
			}
			return null;
		}
	}
}
