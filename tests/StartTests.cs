/*
 * Boots a game into one temp folder, waiting for its first autosave, then boots again in a fresh
 * load context from that folder and checks the saved tutorial progress was loaded. FirstStart
 * leaves the tutorial setting as configured, and SecondStart relies on the folder FirstStart
 * created.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void NewGameBootsToHudAutosavesAndASecondStartLoadsTheSave()
	{
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", System.Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(StartTests), nameof(FirstStart), folder);
		Sandbox.Run(typeof(StartTests), nameof(SecondStart), folder);
	}

	void FirstStart(string folder)
	{
		Directory.CreateDirectory(folder);
		Application.SetPersistentDataPath(folder);
		Sandbox.Boot();
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
		Assert.NotNull(Store.GetInstance());
		// Autosave polling runs for up to 3000 frames, the same bound Boot uses.
		for (int i = 0; i < 3000 && !File.Exists(GameWorld.GameDefaultSavePath()); i++)
		{
			EngineHost.Step();
		}
		Assert.True(File.Exists(GameWorld.GameDefaultSavePath()), "no autosave");
	}

	void SecondStart(string folder)
	{
		Application.SetPersistentDataPath(folder);
		Sandbox.Boot();
		Assert.NotNull(Store.GetInstance());
		Assert.True(QuestManager.Instance().IsTutorialQuestComplete("TutorialIntro"), "the saved tutorial progress was not loaded");
	}
}
