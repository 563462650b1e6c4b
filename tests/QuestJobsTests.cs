using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial, the quest board, level-up and achievements, each driven as a
/// player does in a running game; and the quest rules they rest on.
/// </summary>
public class QuestJobsTests
{
	// ---------------------------------------------------------------------------------------
	// Tutorial
	// ---------------------------------------------------------------------------------------

	[Fact]
	public void ANewGameRunsTheTutorialFromTheIntroToTheFirstQuestAndASaveResumesMidTutorial()
	{
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(QuestJobsTests), nameof(TutorialBody), folder);
		Sandbox.Run(typeof(QuestJobsTests), nameof(TutorialResumeBody), folder);
	}

	void TutorialBody(string folder)
	{
		Directory.CreateDirectory(folder);
		Application.SetPersistentDataPath(folder);
		QuestManager quests = QuestManager.Instance();
		// A device language the game does not map leaves the language unset: the intro asks first.
		Application.SetSystemLanguage(SystemLanguage.Dutch);
		new GameObject("Game").AddComponent<Game>();

		Until(() => MenuRoot.Instance().GetCurrentMenuName() == "LanguageSelect", 600, "the intro asks for a language");
		Assert.True(quests.ShouldShowLoading() && quests.IsNonInteractiveMode());
		Play.Button(1810);
		Play.Button(1801);
		Assert.Equal(PlayerProfile.Language.eEnglish, PlayerProfile.Instance().GetLanguage());

		// Intro: the story plays in letterbox with its narrator messages, world input blocked.
		Until(() => MenuLayerMessage.GetMessageQueueCount() == 4, 300, "the story messages");
		Assert.True(MenuLayer2DSpotlight.GetInstance().IsLetterboxVisible());
		Assert.False(quests.GetElementVisibility(UIElement.eBuild_OpenClose));
		Until(() => quests.IsTutorialQuestComplete("TutorialIntro"), 3000, "the intro ends");
		Assert.False(quests.IsNonInteractiveMode());

		// Controls: the swipe overlay until the camera has moved, then the rotate overlay.
		Until(() => Overlay() == "Swipe_Idle", 120, "the swipe overlay");
		Vector3 c = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		for (int i = 0; i < 4 && Overlay() == "Swipe_Idle"; i++)
		{
			float way = i % 2 == 0 ? 1 : -1;
			Play.Drag(c, c + new Vector3(150 * way, 0, 0), c + new Vector3(300 * way, 0, 0), c + new Vector3(450 * way, 0, 0));
			Play.Frames(10);
		}
		Until(() => Overlay() == "Rotate_Idle", 120, "the rotate overlay");
		Twist(60);
		Twist(-60);
		Until(() => quests.IsTutorialQuestComplete("TutorialControls"), 300, "the controls step ends");

		// Build menu: the build button appears; the open menu spotlights the site and offers only
		// the camp fire, which the player drags out and builds.
		Until(() => quests.GetElementVisibility(UIElement.eBuild_OpenClose), 600, "the build button is unlocked");
		Play.Frames(5);
		Assert.True(Play.View("MenuLayerHUDBuildMenu", "OpenCloseButton").IsVisible());
		Play.Button((int)MenuLayerHUDBuildMenu.MenuAction.eOpen);
		Play.Frames(30);
		Assert.True(Play.View("MenuLayer2DSpotlight", "Spotlight").IsVisible());
		Assert.Equal(new[] { "CampFire" }, MenuLayerHUDBuildMenu.GetCurrentCategoryData().Select(t => t.ToString()));
		Vector3 item = Play.ViewElementScreenPos("MenuLayerHUDBuildMenu", "ItemImage");
		Vector3 site = CameraController.GetInstance().GetCamera().WorldToScreenPoint(new Vector3(14.5f, 0, 4.5f));
		Play.Drag(item, item + new Vector3(50, 0, 0), item + new Vector3(100, 0, 0), site);
		Assert.True(CampFire.GetInstance() != null && !CampFire.GetInstance().IsBeingDragged(), "the camp fire is placed");
		FinishBuilding(CampFire.GetInstance());
		Until(() => quests.IsTutorialQuestComplete("TutorialBuildMenu"), 300, "the build menu step ends");

		// Harvest: the well's harvest menu spotlights the people; five are sent.
		Until(() => quests.IsTutorialHarvestQuestActive(), 60, "the harvest step starts");
		Assert.False(quests.GetElementVisibility(UIElement.eHUD_Achievements));
		Play.Tap(Play.Find<Building>("Well"));
		Play.Frames(30);
		Assert.Equal("Harvest", MenuRoot.Instance().GetCurrentMenuName());
		Assert.True(Play.View("MenuLayer2DSpotlight", "Spotlight").IsVisible());
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eFive);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		Until(() => quests.IsTutorialQuestComplete("TutorialHarvestWater"), 120, "the harvest step ends");
		Assert.True(quests.GetElementVisibility(UIElement.eHUD_Achievements) && quests.GetElementVisibility(UIElement.eHUD_Inbox));

		// Return: the harvest comes back to the store and the player collects it.
		HarvestableBuilding well = Play.Find<HarvestableBuilding>("Well");
		for (int i = 0; i < 100 && !quests.IsTutorialQuestComplete("TutorialReturnHarvest"); i++)
		{
			if (well.IsHarvesting())
			{
				Play.FastForward(60);
			}
			Play.Frames(30);
			DismissMessages();
			foreach (Store.PendingResources pending in Store.GetInstance().GetPendingResources().Values)
			{
				Play.TapWorld(pending.m_Position + new Vector3(0, 2, 0));
				break;
			}
		}
		Assert.True(quests.IsTutorialQuestComplete("TutorialReturnHarvest"), "the collected harvest ends the return step");

		// Complete a quest: the camp fire opens the board with the injected welcome quest.
		Until(() => quests.GetActiveQuests().Any(q => q.Data.m_Id == "QuestWelcome"), 120, "the welcome quest is on the board");
		Assert.False(quests.GetElementVisibility(UIElement.eHUD_XP));
		Play.Seconds(3);
		int coins = Economy.Instance().Coins;
		int xp = Economy.Instance().Xp;
		int level = Economy.Instance().XpLevelTruncated;
		Play.Tap(CampFire.GetInstance());
		Until(() => MenuRoot.Instance().GetCurrentMenuName() == "Quests", 60, "the board opens");
		Play.Frames(60);
		Assert.Equal("QuestWelcome", MenuLayerHUDQuestBoard.GetSortedQuests()[0].m_QuestData.Data.m_Id);
		Play.Button((int)MenuLayerHUDQuestBoard.MenuAction.eClaim0);
		for (int i = 0; i < 40 && !quests.IsTutorialQuestComplete("TutorialCompleteQuest"); i++)
		{
			Play.Frames(10);
			DismissMessages();
		}
		Assert.True(quests.IsTutorialQuestComplete("TutorialCompleteQuest"), "the claim ends the quest step");
		Play.Seconds(3);
		int levelUpCoins = Economy.Instance().XpLevelTruncated > level ? ExperienceDatabase.Instance().GetReward(Economy.Instance().XpLevelTruncated).m_Coins : 0;
		Assert.Equal(coins + 25 + levelUpCoins, Economy.Instance().Coins);
		Assert.Equal(xp + 20, Economy.Instance().Xp);
		Assert.True(quests.GetElementVisibility(UIElement.eHUD_XP));
		if (MenuRoot.Instance().GetCurrentMenuName() == "LevelUp")
		{
			Play.Button(701);
		}

		// The next steps start; the board fills. Each finished step was saved.
		Until(() => quests.IsTutorialHarvestQuestActive() && quests.GetActiveQuests().Count == GameConfig.MAX_ACTIVE_QUESTS, 60, "the next steps and the board");
		Play.Seconds(12);
		File.WriteAllLines(Path.Combine(folder, "board.txt"), quests.GetActiveQuests().Select(q => q.Data.m_Id + ":" + q.State));
	}

	void TutorialResumeBody(string folder)
	{
		Application.SetPersistentDataPath(folder);
		Application.SetSystemLanguage(SystemLanguage.Dutch);
		Sandbox.Boot();
		QuestManager quests = QuestManager.Instance();
		Assert.Equal(PlayerProfile.Language.eEnglish, PlayerProfile.Instance().GetLanguage()); // the choice was kept
		Assert.True(quests.IsTutorialQuestComplete("TutorialBuildMenu") && quests.IsTutorialQuestComplete("TutorialCompleteQuest"));
		Assert.False(quests.IsNonInteractiveMode());
		Assert.True(quests.IsTutorialHarvestQuestActive(), "the saved step (wood harvest) resumes");
		Assert.False(quests.IsTutorialQuestComplete("TutorialHarvestWood"));
		Assert.True(quests.GetElementVisibility(UIElement.eBuild_OpenClose) && quests.GetElementVisibility(UIElement.eHUD_XP));
		Assert.False(quests.GetElementVisibility(UIElement.eHUD_People));
		Assert.Equal(File.ReadAllLines(Path.Combine(folder, "board.txt")), quests.GetActiveQuests().Select(q => q.Data.m_Id + ":" + q.State));

		// The storm lesson: a storm comes and the camp fire's gather button is spotlit; once the
		// camp gathers there, every building is left at half health and the repair lesson follows.
		int button = -1;
		for (int i = 0; i < 80 && (button = ButtonSpotlit(CampFire.GetInstance(), "GatherAtFire")) < 0; i++)
		{
			Play.Frames(10);
			DismissMessages();
		}
		Assert.True(button >= 0, "the gather button is spotlit");
		Play.Button(301 + button);
		Until(() => quests.IsTutorialQuestComplete("TutorialWeatherEvents"), 300, "the storm lesson ends");
		Assert.All(GameWorld.GetInstance().GetDamageableBuildings(), b => Assert.Equal(0.5f, b.GetHealthPercent()));
		DismissMessages();
		Play.Tap(Store.GetInstance());
		for (int i = 0; i < 40 && (button = ButtonSpotlit(Store.GetInstance(), "Repair")) < 0; i++)
		{
			Play.Frames(10);
			DismissMessages();
		}
		Assert.True(button >= 0, "the repair button is spotlit");
		Play.Button(301 + button);
		Assert.Equal("Repair", MenuRoot.Instance().GetCurrentMenuName());
		Until(() => quests.IsTutorialQuestComplete("TutorialRepairBuilding"), 60, "the repair lesson ends");
		Play.Button(901); // leave the repair page
		Play.Seconds(1);

		// A later step: at level 3, once well-being falls below its band, the camp fire is
		// selected with its camp-status button spotlit; that button opens the camp status.
		Economy.Instance().Xp = Economy.Instance().GetXpForLevel(3);
		Play.Button(701);
		Assert.False(quests.GetElementVisibility(UIElement.eContext_CampFireInfo));
		for (int i = 0; i < 80 && (button = ButtonSpotlit(CampFire.GetInstance(), "CampStatus")) < 0; i++)
		{
			if (StatsManager.Instance().GetWellBeing() >= 50)
			{
				Play.FastForward(6 * 3600);
			}
			Play.Frames(10);
			DismissMessages();
		}
		Assert.True(button >= 0, "the camp-status button is spotlit");
		Assert.True(quests.GetElementVisibility(UIElement.eContext_CampFireInfo));
		Play.Button(301 + button);
		Assert.Equal("CampStatus", MenuRoot.Instance().GetCurrentMenuName());
		for (int i = 0; i < 20 && !quests.IsTutorialQuestComplete("TutorialWellBeing"); i++)
		{
			Play.Frames(10);
			DismissMessages();
		}
		Assert.True(quests.IsTutorialQuestComplete("TutorialWellBeing"), "the camp status ends the well-being step");
	}

	/// <summary>The selected building's context button of that id when the spotlight sits on it, else -1.</summary>
	static int ButtonSpotlit(Building building, string id)
	{
		if (GameWorld.GetInstance().GetSelectedBuilding() != building || !Play.View("MenuLayer2DSpotlight", "Spotlight").IsVisible() || !MenuLayer2DSpotlight.GetInstance().IsInPosition())
		{
			return -1;
		}
		int index = building.GetContextButtons().FindIndex(b => b.m_ID == id);
		if (index < 0)
		{
			return -1;
		}
		Vector2 min, max;
		Play.View("MenuLayerHUDContext", "Option" + index).GetBounds(out min, out max);
		Vector2 spot = Play.View("MenuLayer2DSpotlight", "Spotlight").GetPosition();
		return (spot - (min + max) * 0.5f).magnitude < 2.0f ? index : -1;
	}

	// ---------------------------------------------------------------------------------------
	// Quest board
	// ---------------------------------------------------------------------------------------

	[Fact]
	public void TheCampFireOpensTheBoardAClaimPaysTheQuestAndADiscardBecomesACooldownThatASaveKeeps()
	{
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(QuestJobsTests), nameof(QuestBoardBody), folder);
		Sandbox.Run(typeof(QuestJobsTests), nameof(QuestBoardReloadBody), folder);
	}

	void QuestBoardBody(string folder)
	{
		GameConfig.TUTORIAL_ENABLED = false;
		Directory.CreateDirectory(folder);
		Application.SetPersistentDataPath(folder);
		Sandbox.Boot();
		QuestManager quests = QuestManager.Instance();
		Economy economy = Economy.Instance();
		// The player is at level 3 (quests can be discarded from there) and has picked berries.
		economy.Xp = economy.GetXpForLevel(3);
		Play.Button(701);
		Assert.Equal(GameConfig.MAX_ACTIVE_QUESTS, quests.GetActiveQuests().Count);
		economy.TopUpResource("Berries", 12);
		Play.Seconds(4);
		QuestType berries = quests.GetActiveQuests().First(q => q.Data.m_Id == "GatherBerries");
		Assert.Equal(QuestType.QuestState.Complete, berries.State);
		int done = quests.GetActiveQuests().Count(q => q.IsComplete());
		Assert.Equal(done + "/" + GameConfig.MAX_ACTIVE_QUESTS, ((Jet.SVG.SVGText)Play.View("MenuLayerHUDProgressIndicators", "VAR:Tasks")).GetText());

		// Tapping the camp fire opens the board: every active quest, the completed ones first.
		Play.Tap(CampFire.GetInstance());
		Play.Frames(30);
		Assert.Equal("Quests", MenuRoot.Instance().GetCurrentMenuName());
		List<QuestType> cards = MenuLayerHUDQuestBoard.GetSortedQuests().Select(d => d.m_QuestData).ToList();
		Assert.Equal(quests.GetActiveQuests().OrderBy(q => q.Data.m_Id), cards.OrderBy(q => q.Data.m_Id));
		Assert.True(cards.Take(done).All(q => q.IsComplete()));

		// Claim: coins, premium and XP (10, 1, 12 at any level), the berries are spent.
		int coins = economy.Coins;
		int premium = economy.Premium;
		int xp = economy.Xp;
		Play.Button((int)MenuLayerHUDQuestBoard.MenuAction.eClaim0 + cards.IndexOf(berries));
		Play.Seconds(3);
		Assert.Equal(QuestType.QuestState.Claimed, berries.State);
		Assert.Equal(new[] { coins + 10, premium + 1, xp + 12, 0 }, new[] { economy.Coins, economy.Premium, economy.Xp, economy.GetResourceAmount("Berries") });
		Assert.Equal(1, (int)StatsManager.Instance().GetStat("QuestComplete"));
		Assert.DoesNotContain(berries, MenuLayerHUDQuestBoard.GetSortedQuests().Select(d => d.m_QuestData));

		// Discard (with the warning popup): the quest's place goes to the cooldown.
		cards = MenuLayerHUDQuestBoard.GetSortedQuests().Select(d => d.m_QuestData).ToList();
		QuestType stone = cards.First(q => q.Data.m_Id == "GatherStone");
		int index = quests.GetActiveQuests().IndexOf(stone);
		Play.Button((int)MenuLayerHUDQuestBoard.MenuAction.eDiscard0 + cards.IndexOf(stone));
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
		Play.Button(10001);
		Play.Frames(30);
		QuestType cooldown = quests.GetActiveQuests()[index];
		Assert.IsType<QuestTypeWait>(cooldown);
		Assert.InRange(cooldown.ExpiresAt - PlayerProfile.Instance().GetGameTime(), SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC") - 2, SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC"));
		Assert.Equal(1, (int)StatsManager.Instance().GetStat("QuestCanceled"));
		Assert.DoesNotContain(stone, MenuLayerHUDQuestBoard.GetSortedQuests().Select(d => d.m_QuestData));
		Assert.DoesNotContain(cooldown, MenuLayerHUDQuestBoard.GetSortedQuests().Select(d => d.m_QuestData));
		Play.Button((int)MenuLayerHUDQuestBoard.MenuAction.eExit);
		Play.Seconds(12);
		File.WriteAllLines(Path.Combine(folder, "board.txt"), quests.GetActiveQuests().Select(q => q.Data.m_Id + ":" + q.State + ":" + q.ExpiresAt + ":" + q.CreatedAtLevel));
	}

	void QuestBoardReloadBody(string folder)
	{
		GameConfig.TUTORIAL_ENABLED = false;
		Application.SetPersistentDataPath(folder);
		Sandbox.Boot();
		QuestManager quests = QuestManager.Instance();
		Assert.Equal(File.ReadAllLines(Path.Combine(folder, "board.txt")), quests.GetActiveQuests().Select(q => q.Data.m_Id + ":" + q.State + ":" + q.ExpiresAt + ":" + q.CreatedAtLevel));

		// When the cooldown runs out a new quest takes its place.
		Play.FastForward(SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC"));
		Assert.DoesNotContain(quests.GetActiveQuests(), q => q is QuestTypeWait);
		Assert.Equal(GameConfig.MAX_ACTIVE_QUESTS, quests.GetActiveQuests().Count);
	}

	[Fact]
	public void ADiscardOnTheScrolledBoardCancelsTheQuestOnThatCard()
	{
		Sandbox.Run(typeof(QuestJobsTests), nameof(ScrolledDiscardBody));
	}

	void ScrolledDiscardBody()
	{
		Sandbox.NewGame();
		QuestManager quests = QuestManager.Instance();
		Economy.Instance().Xp = Economy.Instance().GetXpForLevel(3);
		Play.Button(701);
		Play.Tap(CampFire.GetInstance());
		Play.Frames(30);
		// With the board open, the timed berries quest runs out into a cooldown and the cooldown
		// into a new berries quest: the board keeps the old card, so it holds one card more than rows.
		QuestType berries = quests.GetActiveQuests().First(q => q.Data.m_Id == "GatherBerries");
		Play.FastForward(berries.ExpiresAt - PlayerProfile.Instance().GetGameTime());
		Play.FastForward(SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC"));
		Play.Seconds(2);
		Assert.Equal("Quests", MenuRoot.Instance().GetCurrentMenuName());
		List<MenuOptionQuestCard.Data> cards = MenuLayerHUDQuestBoard.GetSortedQuests();
		Assert.Equal(GameConfig.MAX_ACTIVE_QUESTS + 1, cards.Count);

		// Scroll the list up by one card, then discard the card in the top slot (the second quest).
		Jet.Menus.MenuLayer board = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDQuestBoard");
		Play.Drag(Play.ScreenPos(board, new Vector2(600, 700)), Play.ScreenPos(board, new Vector2(600, 550)));
		QuestType top = cards[0].m_QuestData, second = cards[1].m_QuestData;
		Play.Button((int)MenuLayerHUDQuestBoard.MenuAction.eDiscard0);
		Play.Button(10001);
		Play.Frames(30);
		Assert.DoesNotContain(second, quests.GetActiveQuests());
		Assert.Contains(top, quests.GetActiveQuests());
	}

	[Fact]
	public void TheCampFireNotificationHiddenByAFinishedUpgradeTakesNoTap()
	{
		Sandbox.Run(typeof(QuestJobsTests), nameof(HiddenNotificationBody));
	}

	void HiddenNotificationBody()
	{
		Sandbox.NewGame();
		Play.Seconds(4);
		CampFire camp = CampFire.GetInstance();
		Jet.SVG.SVGEntity note = Play.View("MenuLayerHUDProgressIndicators", "CampFire_Notification_NULL");
		Assert.True(note.IsVisible());
		// The camp fire's finished upgrade waits to be collected: the notification gives way.
		camp.StartUpgrade(2);
		for (int i = 0; i < 50 && camp.GetBuildState() != Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest; i++)
		{
			Play.FastForward(60);
		}
		Play.Seconds(4);
		Assert.False(note.IsVisible());

		// A tap where it was (above the upgrade's own item) lands on empty ground.
		Play.TapScreen(Play.ScreenPos(MenuRoot.Instance().GetMenuLayer("MenuLayerHUDProgressIndicators"), note.GetPosition() + new Vector2(0, -40)));
		Play.Frames(27);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Null(GameWorld.GetInstance().GetSelectedBuilding());
		Assert.Equal(Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest, camp.GetBuildState());
	}

	// ---------------------------------------------------------------------------------------
	// Level-up
	// ---------------------------------------------------------------------------------------

	[Fact]
	public void XpPastTheThresholdRaisesTheLevelShowsAndPaysItsRewardsAndRefreshesTheBoard()
	{
		Sandbox.Run(typeof(QuestJobsTests), nameof(LevelUpBody));
	}

	void LevelUpBody()
	{
		GameConfig.TUTORIAL_ENABLED = false;
		Sandbox.NewSaveFolder();
		Sandbox.Boot();
		Economy economy = Economy.Instance();
		int threshold = economy.GetXpForLevel(2);
		Assert.Equal(1, economy.XpLevelTruncated);
		Assert.DoesNotContain(QuestManager.Instance().GetActiveQuests(), q => q.Data.m_MinLevel == 2);

		economy.AwardXP(threshold - 1);
		Play.Frames(5);
		Assert.Equal(1, economy.XpLevelTruncated);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());

		ResourceBundle reward = ExperienceDatabase.Instance().GetReward(2);
		int coins = economy.Coins;
		int premium = economy.Premium;
		int wood = economy.GetResourceAmount("Wood");
		economy.AwardXP(1);
		Play.Frames(10);
		Assert.Equal(2, economy.XpLevelTruncated);
		Assert.Equal("LevelUp", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(string.Format(MenuLayerMessage.GetPhrase("LevelDisplay"), 2), Play.Text("MenuLayerHUDLevelUp", "LevelDisplay"));
		Assert.Equal(new[] { reward.m_Coins.ToString(), reward.m_Premium.ToString(), reward.m_Resources["Wood"].ToString() },
			new[] { Play.Text("MenuLayerHUDLevelUp", "VAR:Rewards1"), Play.Text("MenuLayerHUDLevelUp", "VAR:Rewards2"), Play.Text("MenuLayerHUDLevelUp", "VAR:Rewards3") });

		Play.Button(701);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(new[] { coins + reward.m_Coins, premium + reward.m_Premium, wood + reward.m_Resources["Wood"] },
			new[] { economy.Coins, economy.Premium, economy.GetResourceAmount("Wood") });
		// The board took the quests of the new level.
		Assert.Equal(GameConfig.MAX_ACTIVE_QUESTS, QuestManager.Instance().GetActiveQuests().Count);
		Assert.Contains(QuestManager.Instance().GetActiveQuests(), q => q.Data.m_MinLevel == 2);
	}

	// ---------------------------------------------------------------------------------------
	// Achievements
	// ---------------------------------------------------------------------------------------

	[Fact]
	public void FetchedWaterReachesAnAchievementStarThatTheListClaimsForPremiumAndTheHudCountsWhatIsLeft()
	{
		Sandbox.Run(typeof(QuestJobsTests), nameof(AchievementsBody));
	}

	void AchievementsBody()
	{
		GameConfig.TUTORIAL_ENABLED = false;
		Sandbox.NewSaveFolder();
		Sandbox.Boot();
		StatsManager stats = StatsManager.Instance();
		List<AchievementData> all = AchievementsDatabase.Instance().GetAchievements().ToList();
		AchievementData water = all.First(a => a.m_StatID == "HarvestWater");
		AchievementData builder = all.First(a => a.m_StatID == "BuildingPurchased");
		// Earlier play: some water fetched, enough buildings bought for the builder's first star.
		stats.AddToStat("HarvestWater", water.m_Counts[0] - 20, null);
		stats.AddToStat("BuildingPurchased", builder.m_Counts[0], null);
		Assert.False(water.IsWaitingToClaimStar());

		// Five people fetch water (20): the stat the achievement counts reaches its first star.
		HarvestableBuilding well = Play.Find<HarvestableBuilding>("Well");
		Play.Tap(well);
		Play.Frames(30);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eFive);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		for (int i = 0; i < 100 && (well.IsHarvesting() || !water.IsWaitingToClaimStar()); i++)
		{
			Play.FastForward(60);
		}
		Assert.Equal(water.m_Counts[0], water.GetCount());
		Assert.True(water.IsWaitingToClaimStar());
		Assert.Equal(1.0f, water.GetCompletionRatio());

		// The list shows every achievement; the water one is below the fold: scroll, then claim.
		Play.HudWidget("Achievements_Button");
		Assert.Equal("Achievements", MenuRoot.Instance().GetCurrentMenuName());
		Play.Frames(20);
		Vector3 row = Play.ScreenPos(MenuRoot.Instance().GetMenuLayer("MenuLayerHUDAchievements"), new Vector2(700, 570));
		Play.Drag(row, row + new Vector3(0, 60, 0), row + new Vector3(0, 140, 0));
		int slot = all.IndexOf(water) - 1;
		Assert.True(slot >= 0 && slot < 5);
		int premium = Economy.Instance().Premium;
		Play.Button(1510 + slot);
		Assert.Equal(premium + water.m_Rewards[0], Economy.Instance().Premium);
		Assert.True(water.m_Claimed[0] && !water.IsWaitingToClaimStar());
		Assert.Equal(water.m_Counts[1], water.GetTarget());
		Assert.Equal(1, (int)stats.GetStat("AchivementClaimed"));
		// The HUD counter now shows the one star still waiting (the builder's).
		Assert.Equal("1", Play.Text("MenuLayerHUD", "AchievementsCount"));
	}

	// ---------------------------------------------------------------------------------------
	// Quest rules
	// ---------------------------------------------------------------------------------------

	[Fact]
	public void BoardRulesGatherNeedsTheStoreTimedQuestsRunOutIntoACooldownAndSingleUseQuestsDoNotReturn()
	{
		Sandbox.Run(typeof(QuestJobsTests), nameof(BoardRulesBody));
	}

	void BoardRulesBody()
	{
		GameConfig.TUTORIAL_ENABLED = false;
		Sandbox.NewSaveFolder();
		Sandbox.Boot();
		QuestManager quests = QuestManager.Instance();
		Economy economy = Economy.Instance();

		// A gather quest is not claimable without the resource, and spending it takes it back.
		QuestType wood = quests.GetActiveQuests().First(q => q.Data.m_Id == "GatherWood");
		int coins = economy.Coins;
		Assert.False(wood.Claim());
		Assert.Equal(coins, economy.Coins);
		int need = wood.Data.CalculateQuantityNeeded(wood.CreatedAtLevel);
		economy.ModifyResourceAmount("Wood", need - economy.GetResourceAmount("Wood"), false);
		Play.Frames(2);
		Assert.Equal(QuestType.QuestState.Complete, wood.State);
		economy.ModifyResourceAmount("Wood", -1, false);
		Play.Frames(2);
		Assert.Equal(QuestType.QuestState.Locked, wood.State);

		// A timed quest that runs out becomes a cooldown; nothing new comes until it ends, then the
		// board fills again, the repeatable quest too.
		QuestType berries = quests.GetActiveQuests().First(q => q.Data.m_Id == "GatherBerries");
		int index = quests.GetActiveQuests().IndexOf(berries);
		int count = quests.GetActiveQuests().Count;
		Play.FastForward(berries.ExpiresAt - PlayerProfile.Instance().GetGameTime());
		Assert.IsType<QuestTypeWait>(quests.GetActiveQuests()[index]);
		Assert.Equal(count, quests.GetActiveQuests().Count);

		// Selecting the store claims the single-use visit quest; it does not come back.
		Play.Tap(Store.GetInstance());
		Assert.DoesNotContain(quests.GetActiveQuests(), q => q.Data.m_Id == "VisitStore");
		Assert.Equal(count - 1, quests.GetActiveQuests().Count);

		Play.FastForward(SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC"));
		Assert.DoesNotContain(quests.GetActiveQuests(), q => q is QuestTypeWait || q.Data.m_Id == "VisitStore");
		Assert.Contains(quests.GetActiveQuests(), q => q.Data.m_Id == "GatherBerries" && q != berries);
	}

	// ---------------------------------------------------------------------------------------
	// Helpers
	// ---------------------------------------------------------------------------------------

	static void Until(Func<bool> condition, int maxFrames, string what)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			EngineHost.Step();
		}
		Assert.True(condition(), what);
	}



	/// <summary>The tutorial overlay animation playing now.</summary>
	static string Overlay()
	{
		MenuLayerTutorial layer = (MenuLayerTutorial)MenuRoot.Instance().GetMenuLayer("MenuLayerTutorial");
		return layer.GetSubAnimationPlayer().GetCurrentSequence() == null ? null : layer.GetSubAnimationPlayer().GetCurrentSequence().GetName();
	}

	/// <summary>A two-finger twist about the screen centre.</summary>
	static void Twist(float degrees)
	{
		Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);
		const int frames = 20;
		for (int i = 0; i <= frames + 1; i++)
		{
			float angle = Mathf.Min(i, frames) * degrees / frames * Mathf.Deg2Rad;
			Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 150;
			TouchPhase phase = i == 0 ? TouchPhase.Began : (i > frames ? TouchPhase.Ended : TouchPhase.Moved);
			Input.SetTouches(new Touch { fingerId = 0, position = centre - offset, phase = phase }, new Touch { fingerId = 1, position = centre + offset, phase = phase });
			EngineHost.Step();
		}
	}

	/// <summary>
	/// Touches the showing message (twice: the first touch finishes the typing). The finger slides
	/// off before it lifts, so the touch does not also land as a tap on a building behind the box.
	/// </summary>
	static void DismissMessages()
	{
		for (int i = 0; i < 20 && MenuLayerMessage.GetMessageQueueCount() > 0; i++)
		{
			Play.Frames(10);
			if (Play.View("MenuLayerMessage", "Root").IsVisible())
			{
				Vector3 box = Play.ViewElementScreenPos("MenuLayerMessage", "MsgBtm_Box");
				Input.SetMousePosition(box);
				Input.SetMouseButton(0, true);
				EngineHost.Step();
				Input.SetMousePosition(box + new Vector3(0, 120, 0));
				EngineHost.Step(2);
				Input.SetMouseButton(0, false);
				EngineHost.Step(3);
			}
		}
	}

	/// <summary>Game time passes until the building's work is done, then the player taps it.</summary>
	static void FinishBuilding(Building building)
	{
		for (int i = 0; i < 50 && building.GetBuildState() != Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest; i++)
		{
			Play.FastForward(600);
			Play.Frames(20);
		}
		Play.Tap(building);
		Play.Frames(10);
		Assert.Equal(Building.BuildState.eBuildState_Idle, building.GetBuildState());
	}
}
