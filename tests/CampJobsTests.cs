/*
 * Plays whole game sessions and checks what the managers, menus and world objects report
 * afterwards. Each [Fact] hands the name of a private body method to Sandbox.Run. Each body starts
 * with Sandbox.NewGame and moves the game on through Play, either with real frames and seconds or
 * with FastForward jumps of game time. The static helpers at the end follow the same pattern:
 * ReachXp, NewDay, PassGameTime and StartBuild each move the game on and then let frames run, so
 * that the managers react before any assertion reads their state.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Daily rewards, scavenging, alerts and notifications, camp status and population, weather and
/// seasons.
/// </summary>
public class CampJobsTests
{
	/// <summary>
	/// Seconds in one game day (24 × 60 × 60). Every day or season jump in these tests is built
	/// from it.
	/// </summary>
	const int DAY = 86400;
	/// <summary>
	/// The menu action that accepts a popup, cast to int because Play.Button takes a number.
	/// </summary>
	const int ACCEPT = (int)Jet.Menus.MenuActions.MENU_ACTION_ACCEPT;

	[Fact]
	public void DailyRewardIsClaimedFromThePopupAndItsCrateOpenedInTheWorld()
	{
		// The body runs by name inside Sandbox.Run, so it stays a private instance method and is
		// not an xUnit test itself.
		Sandbox.Run(typeof(CampJobsTests), nameof(DailyRewardBody));
	}

	void DailyRewardBody()
	{
		Sandbox.NewGame();
		Economy eco = Economy.Instance();
		// XP 60 is past the daily-reward minimum level. The streak test checks that a new game
		// starts below that level.
		ReachXp(60);
		NewDay();
		Assert.False(DailyPopupShown(), "the first day at the level only starts the streak");

		// Coins are read after the streak-starting day, so later sums are relative to this value.
		// Day 1 pays 25, and day 2 pays 50 more (75 in total). Day 3 pays no coins, and its crate
		// adds 30 (105).
		int coins = eco.Coins;
		NewDay();
		Assert.True(DailyPopupShown());
		Assert.Equal(1, DailyRewardsManager.Instance().GetRewardDay());
		Play.Button(ACCEPT);
		// One second of play lets the popup close and the coins land before they are checked.
		Play.Seconds(1);
		Assert.False(DailyPopupShown());
		Assert.Equal(coins + 25, eco.Coins);

		NewDay();
		Play.Button(ACCEPT);
		Play.Seconds(1);
		Assert.Equal(coins + 75, eco.Coins);

		// Day 3 unlocks a small crate in the world instead of paying.
		NewDay();
		Assert.Equal(3, DailyRewardsManager.Instance().GetRewardDay());
		Play.Button(ACCEPT);
		Play.Seconds(1);
		Assert.Equal(coins + 75, eco.Coins);
		// The crate counts as present when its Renderer is enabled. Once it is opened, it stays in
		// the scene with the renderer off.
		RewardCrate crate = Object.FindObjectOfType<RewardCrate>();
		Assert.True(crate.GetComponent<Renderer>().enabled, "no crate in the world");

		int wood = eco.GetResourceAmount("Wood");
		// The scavenge popup's button pays the crate's 30 coins and 10 Wood at once, with no
		// frames waited.
		Play.Tap(crate);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerScavengePopup"));
		Play.Button(10000);
		Assert.Equal(coins + 105, eco.Coins);
		Assert.Equal(wood + 10, eco.GetResourceAmount("Wood"));
		Assert.False(crate.GetComponent<Renderer>().enabled);
		Assert.False(DailyRewardsManager.Instance().IsSmallCrateAvailable());
	}

	[Fact]
	public void DailyStreakWaitsForTheMinimumLevelAndRestartsAfterAMissedDay()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(DailyStreakBody));
	}

	void DailyStreakBody()
	{
		Sandbox.NewGame();
		// A new game is below DAILY_REWARD_MIN_XP_LEVEL, so a passing day shows no popup and
		// GetRewardDay reports -1.
		Assert.True(Economy.Instance().XpLevelTruncated < SettingsDatabase.Instance().GetIntSetting("DAILY_REWARD_MIN_XP_LEVEL"));
		NewDay();
		Assert.False(DailyPopupShown());
		Assert.Equal(-1, DailyRewardsManager.Instance().GetRewardDay());

		ReachXp(60);
		// Once the level is reached, the first day only starts the streak and the second shows day
		// 1. After that is accepted, the third day shows day 2.
		NewDay();
		NewDay();
		Play.Button(ACCEPT);
		Play.Seconds(1);
		NewDay();
		Assert.Equal(2, DailyRewardsManager.Instance().GetRewardDay());
		Play.Button(ACCEPT);
		Play.Seconds(1);

		// A day with no visit: the streak starts again at day 1.
		Play.FastForward(2 * DAY);
		Play.Seconds(1);
		Assert.True(DailyPopupShown());
		Assert.Equal(1, DailyRewardsManager.Instance().GetRewardDay());
	}

	[Fact]
	public void ScavengingARuinCarriesItsRewardHomeAndRemovesTheRuin()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(ScavengeBody));
	}

	void ScavengeBody()
	{
		Sandbox.NewGame();
		ScavengableBuilding ruin = Play.Find<ScavengableBuilding>("Ruin_Small");
		// The camera centres on the ruin, and two seconds pass before the ruin is tapped.
		CameraController.GetInstance().SetFocusOnLocation(true, ruin.transform.position, true);
		Play.Seconds(2);
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		int free = people.GetAvailablePeopleCount();
		Play.Tap(ruin);
		PressContextButton(ruin, "Scavenge");
		Assert.True(ruin.IsScavenging());
		// Scavenging takes one villager out of the available pool.
		Assert.Equal(free - 1, people.GetAvailablePeopleCount());
		string reward = ruin.ScavengeReward;
		// Level 1 prizes of the small ruin (the fishing rod comes from level 2).
		Assert.Contains(reward, new[] { "Stone", "Plank", "Spade" });

		// Twenty seconds of play, then the ruin's level-1 removal time, then one more second.
		// After that, Unity's overloaded == reports the destroyed ruin as null.
		Play.Seconds(20);
		Play.FastForward(EconomyDatabase.Instance().GetEntry("Ruin_Small", 1).m_RemovalTimeSecs);
		Play.Seconds(1);
		Assert.True(ruin == null, "the ruin was not removed");
		Assert.Equal(1f, StatsManager.Instance().GetStat("ScavengeHarvest"));

		// The reward is carried home after the ruin is gone. The loop polls once a second, for at
		// most 60 seconds, until the reward shows in the store's pending resources.
		for (int i = 0; i < 60 && !Store.GetInstance().GetPendingResources().ContainsKey(reward); i++)
		{
			Play.Seconds(1);
		}
		Assert.True(Store.GetInstance().GetPendingResources().ContainsKey(reward), "the reward was not carried to the store");
	}

	[Fact]
	public void RuinsRespawnAfterTheirTimeOnlyWhereTheFogAllows()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(RespawnBody));
	}

	void RespawnBody()
	{
		Sandbox.NewGame();
		// The default world's third ruin lies under the fog: it is cleared at load.
		Assert.Equal(2, Ruins().Count);
		// This point in the default world is under the fog. Once the fog lifts, a ruin must appear
		// there.
		Vector3 fogged = new Vector3(10, 0, 44);
		Assert.True(GameWorld.GetInstance().IsUnderFog(fogged));

		ScavengableBuilding ruin = Play.Find<ScavengableBuilding>("Ruin_Small");
		Vector3 spot = ruin.transform.position;
		CameraController.GetInstance().SetFocusOnLocation(true, spot, true);
		Play.Seconds(2);
		Play.Tap(ruin);
		PressContextButton(ruin, "Scavenge");
		Play.Seconds(20);
		Play.FastForward(EconomyDatabase.Instance().GetEntry("Ruin_Small", 1).m_RemovalTimeSecs);
		Play.Seconds(1);
		Assert.Single(Ruins());

		int respawn = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_RESPAWN_TIME_SEC");
		// Thirty seconds is short of the respawn time, so the count stays at one. After the full
		// respawn time, a Ruin_Small stands within one unit of the removed one.
		PassGameTime(30);
		Assert.Single(Ruins());
		PassGameTime(respawn);
		List<ScavengableBuilding> ruins = Ruins();
		Assert.Equal(2, ruins.Count);
		Assert.Contains(ruins, r => r.GetDatabaseID() == "Ruin_Small" && (r.transform.position - spot).magnitude < 1f);

		// Once the fog lifts, the later game's larger count fills the spot that was under it.
		ReachXp(ExperienceDatabase.Instance().GetXpThreshold(5));
		Assert.False(GameWorld.GetInstance().IsUnderFog(fogged));
		PassGameTime(respawn + 60);
		ruins = Ruins();
		Assert.Equal(SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_MIN_COUNT_LATE_GAME"), ruins.Count);
		Assert.Contains(ruins, r => (r.transform.position - fogged).magnitude < 1f);
	}

	[Fact]
	public void AFinishedBuildRaisesAnAlertWhoseTapSelectsTheBuilding()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(AlertBody));
	}

	void AlertBody()
	{
		Sandbox.NewGame();
		ReachXp(60);
		Building workshop = StartBuild("Workshop", new Vector3(-4, 0, -8));
		Play.Seconds(20);
		// Twenty seconds plus the Workshop's level-1 build time finish the build, and it then
		// waits for harvest.
		Play.FastForward(EconomyDatabase.Instance().GetEntry("Workshop", 1).m_BuildTimeSeconds);
		Play.Seconds(1);
		Assert.Equal(Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, workshop.GetBuildState());
		Assert.Contains(GameAlertManager.Instance().GetAllSessionAlerts(), a => a.m_Building == workshop && a.m_Message == "Alert_BuildComplete");
		// The alert is kept in the session list but not left in the HUD queue, because the HUD's
		// Alert_Message text already shows it, checked by its text tag.
		Assert.Empty(GameAlertManager.Instance().GetHUDAlertQueue());
		Jet.SVG.SVGEntity hud = MenuRoot.Instance().GetMenuLayer("MenuLayerHUD").GetSVGResource().Find("Alert_Message");
		Assert.Equal("Alert_BuildComplete", ((Jet.SVG.SVGText)hud).GetTextTag());

		// Selection is cleared first so the assertion proves that the HUD tap selected the
		// workshop. The same tap leaves the workshop Idle.
		GameWorld.GetInstance().CancelCurrentSelection();
		Play.Frames(3);
		Play.TapScreen(Play.ViewElementScreenPos("MenuLayerHUD", "HUD_notificationBG"));
		Assert.Same(workshop, GameWorld.GetInstance().GetSelectedBuilding());
		Assert.Equal(Building.BuildState.eBuildState_Idle, workshop.GetBuildState());
	}

	[Fact]
	public void GoingToTheBackgroundQueuesTheNotificationsOfRunningTimersByCategoryWhenEnabled()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(NotificationsBody));
	}

	void NotificationsBody()
	{
		Sandbox.NewGame();
		ReachXp(60);
		StartBuild("Workshop", new Vector3(-4, 0, -8));
		HarvestableBuilding rocks = Play.Find<HarvestableBuilding>("Rocks");
		Play.Tap(rocks);
		Play.Seconds(1);
		// Choosing one and then harvest starts the rocks' timer, so two timers run at once: the
		// build and the harvest.
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eOne);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		Assert.True(rocks.IsHarvesting());

		GameNotifications notifications = PlayerProfile.Instance().GameNotifications;
		// Pausing queues one local notification per running timer, each with its category and
		// message.
		Play.AppPause(true);
		List<GameNotifications.LocalNotification> queued = notifications.GetQueuedNotifications();
		Assert.Equal(2, queued.Count);
		Assert.Contains(queued, n => n.m_Category == GameNotifications.Category.eBuild && n.m_Message == "Your Workshop is built!");
		Assert.Contains(queued, n => n.m_Category == GameNotifications.Category.eHarvest && n.m_Message == "Your Stone harvest is ready!");
		// Unpausing before the settings change lets the next pause queue afresh.
		Play.AppPause(false);

		// Switched off in the settings: nothing is queued.
		Play.HudWidget("Settings_Button");
		Play.Button(1310);
		Play.Button(1301);
		Play.AppPause(true);
		Assert.Empty(notifications.GetQueuedNotifications());
	}

	[Fact]
	public void CampStatusShowsThePeopleAndTheCampAndFollowsAVillager()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(CampStatusBody));
	}

	void CampStatusBody()
	{
		Sandbox.NewGame();
		Play.Button(103);
		Play.Seconds(1);
		MenuLayerHUDCampStatus status = (MenuLayerHUDCampStatus)MenuRoot.Instance().GetMenuLayer("MenuLayerHUDCampStatus");
		Assert.Equal("CampStatus", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(MenuLayerHUDCampStatus.Tab.ePeople, status.GetCurrentTab());
		List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
		Jet.Menus.MenuScrollPanel rows = status.FindScrollPanel("People_Scroll_NULL");
		// A new game's Status0 text reads Idle on the People tab.
		Assert.Equal("Idle", status.GetSVGResource().FindText("Status0").GetText());

		Play.Button(1614);
		Play.Seconds(2);
		AICharacter followed = status.GetCurrentFollowCharacter();
		// Rows map to people through the panel's virtual index, so row 4 is looked up with
		// GetVirtualIndex. After two seconds, the camera holds the followed villager between 20%
		// and 35% of the screen width.
		Assert.Same(people[rows.GetVirtualIndex(4)].m_AICharacter, followed);
		Camera camera = CameraController.GetInstance().GetCamera();
		Vector3 onScreen = camera.WorldToScreenPoint(followed.transform.position);
		Assert.InRange(onScreen.x, camera.pixelWidth * 0.2f, camera.pixelWidth * 0.35f);

		Play.Button(1603);
		Assert.Equal(MenuLayerHUDCampStatus.Tab.eCamp, status.GetCurrentTab());
		float wellBeing = StatsManager.Instance().GetWellBeing();
		// Well-being is shown rounded to a whole percent, so 63.6 becomes "64%". The fire image is
		// the one CampFireDatabase gives for that well-being.
		Assert.Equal(Mathf.RoundToInt(wellBeing) + "%", status.GetSVGResource().FindText("VAR_Wellbeing").GetText());
		Assert.Equal(CampFireDatabase.Instance().GetLevelData(wellBeing).m_UIImage, status.GetSVGResource().FindImage("Fire_WellbeingImage").GetTexturePath());
		Assert.Equal("Seasons passed", status.GetSVGResource().FindText("Key0").GetText());

		Play.Button(1601);
		Play.Seconds(1);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());

		// From the campfire: its quest board offers the camp status.
		CampFire fire = CampFire.GetInstance();
		Play.Tap(fire);
		Assert.Equal("Quests", MenuRoot.Instance().GetCurrentMenuName());
		PressContextButton(fire, "CampStatus");
		Play.Seconds(1);
		Assert.Equal("CampStatus", MenuRoot.Instance().GetCurrentMenuName());
		// When opened from the campfire's quest board, the screen comes up on the Camp tab.
		Assert.Equal(MenuLayerHUDCampStatus.Tab.eCamp, status.GetCurrentTab());
	}

	[Fact]
	public void WellBeingSetsTheCampFiresLookAndGrowsOrShrinksThePopulation()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(WellBeingBody));
	}

	void WellBeingBody()
	{
		Sandbox.NewGame();
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		// A new game's fire shows its big flames.
		Assert.Equal("Prefabs/Effects/CampFire/BigFlames", FireLook());

		// A hut makes room; a craft, a water fetch, a repair and a quest done this session.
		ReachXp(60);
		Building hut = StartBuild("Hut", new Vector3(-4, 0, -8));
		Play.Seconds(20);
		Play.FastForward(EconomyDatabase.Instance().GetEntry("Hut", 1).m_BuildTimeSeconds);
		Play.Seconds(1);
		Play.Tap(hut);
		StatsManager stats = StatsManager.Instance();
		// Four kinds of event are recorded straight into StatsManager, lifting well-being to
		// POPULATION_INCREASE_MIN_WELLBEING or above.
		stats.OnWellBeingEvent(StatsManager.WellBeingEventId.eCraftComplete);
		stats.AddToResourceCollectedStat("Water", 4, null);
		stats.AddToStat("StartRepair", 1, null);
		stats.AddToStat("QuestComplete", 1, null);
		Assert.True(stats.GetWellBeing() >= SettingsDatabase.Instance().GetFloatSetting("POPULATION_INCREASE_MIN_WELLBEING"));
		// PassGameTime(70) runs three 30-second steps, 90 seconds in all. That is enough to reach
		// 16 people and show the popup. After the popup closes, a further 90 seconds adds nobody.
		PassGameTime(70);
		Assert.Equal(16, people.GetPopulationCount());
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
		Play.Button(10001);
		PassGameTime(70);
		Assert.Equal(16, people.GetPopulationCount());

		// A battered camp: the fire burns low, and with no quest for days a villager leaves.
		Building.DamageAllBuildings(80);
		// Damaging every building by 80 pulls well-being under 25 and turns the fire to embers.
		Play.Seconds(1);
		Assert.True(stats.GetWellBeing() < 25f);
		Assert.Equal("Prefabs/Effects/CampFire/Embers", FireLook());
		// The loop runs MIN_DAYS_WITHOUT_QUESTS + 1 days and checks before each one that nobody
		// has left. With a setting of 3, that is four days, and only after the last one does the
		// count drop from 16 to 15.
		for (int day = 0; day <= SettingsDatabase.Instance().GetIntSetting("MIN_DAYS_WITHOUT_QUESTS"); day++)
		{
			Assert.Equal(16, people.GetPopulationCount());
			NewDay();
		}
		Assert.Equal(15, people.GetPopulationCount());
	}

	[Fact]
	public void SeasonsFollowEachOtherEveryWeekWithThePopup()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(SeasonsBody));
	}

	void SeasonsBody()
	{
		Sandbox.NewGame();
		WeatherManager weather = WeatherManager.Instance();
		Jet.Menus.MenuLayer popup = MenuRoot.Instance().GetMenuLayer("MenuLayerSeasonChangedPopup");
		string[] intros = { "NewSeasonSummerIntro", "NewSeasonAutumnIntro", "NewSeasonWinterIntro", "NewSeasonSpringIntro" };
		for (int i = 0; i < 4; i++)
		{
			// Each pass stops one day short of the season's end to prove the change count is still
			// i, then NewDay crosses over. At i = 3, (3 + 1) % 4 wraps back to season 0.
			Play.FastForward(WeatherManager.DAYS_PER_SEASON * DAY - DAY);
			Play.Seconds(1);
			Assert.Equal(i, weather.GetNumSeasonChanges());
			NewDay();
			Assert.Equal((WeatherManager.Season)((i + 1) % 4), weather.GetCurrentSeason());
			Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSeasonChangedPopup"));
			// The intro tag names the season just reached, so the list begins with the second
			// season and ends with spring.
			Assert.Equal(intros[i], popup.GetSVGResource().FindText("Var:Message").GetTextTag());
			Play.Button(10000);
			Assert.False(MenuRoot.Instance().IsPopupShown("MenuLayerSeasonChangedPopup"));
		}
		Assert.Equal(4f, StatsManager.Instance().GetStat("SeasonComplete"));
	}

	[Fact]
	public void AWeatherEventDamagesTheCampLowersWellBeingRaisesTheSeaAndEnds()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(WeatherBody));
	}

	void WeatherBody()
	{
		Sandbox.NewGame();
		WeatherManager weather = WeatherManager.Instance();
		Building store = Store.GetInstance();
		float calmSea = WaterPlane.GetInstance().m_DesiredWaveHeight;
		Assert.False(weather.IsWeatherEventActive());
		// The waves' phase follows the time that passes.
		FieldInfo wave = typeof(WaterPlane).GetField("m_Wave", BindingFlags.NonPublic | BindingFlags.Instance);
		float phase = (float)wave.GetValue(WaterPlane.GetInstance());
		Play.Seconds(10);
		Assert.InRange((float)wave.GetValue(WaterPlane.GetInstance()) - phase, 9.5f, 10.5f);

		// Spring's only event is rain.
		Play.FastForward(Mathf.CeilToInt(weather.GetTimeUntilNextWeatherEvent()) - 1);
		Play.Frames(3);
		float calmWellBeing = StatsManager.Instance().GetWellBeing();
		Play.FastForward(2);
		Play.Seconds(3);
		WeatherDatabase.WeatherEvent rain = weather.GetCurrentWeather();
		Assert.Equal("Rain", rain.m_ID);
		Assert.Contains(GameAlertManager.Instance().GetAllSessionAlerts(), a => a.m_Message == "Alert_WeatherRain");
		Assert.True(WaterPlane.GetInstance().m_DesiredWaveHeight > calmSea);
		// Rain adds its m_WellBeing to the calm value. The last argument to Assert.Equal is the
		// number of decimal places compared.
		Assert.Equal(calmWellBeing + rain.m_WellBeing, StatsManager.Instance().GetWellBeing(), 1);

		float hp = store.GetHP();
		Play.FastForward(100);
		Play.Frames(3);
		// Damage is linear in time: at 0.5 per second, 100 seconds take off 50 HP.
		Assert.Equal(hp - rain.m_DamagePerSecond * 100, store.GetHP(), 3);

		// The jump again stops one second short of the end, so the rain's well-being can be read
		// before the event ends.
		Play.FastForward(Mathf.CeilToInt(weather.GetTimeLeftOfCurrentWeatherEvent()) - 1);
		Play.Frames(3);
		float rainWellBeing = StatsManager.Instance().GetWellBeing();
		Play.FastForward(2);
		Play.Frames(3);
		Assert.False(weather.IsWeatherEventActive());
		Assert.Equal(1f, StatsManager.Instance().GetStat("WeatherEventComplete"));
		float weathered = SettingsDatabase.Instance().GetFloatSetting("WB_EVENT_WeatherEventComplete");
		// When the event ends, its m_WellBeing is taken back and the WB_EVENT_WeatherEventComplete
		// bonus is added in its place.
		Assert.Equal(rainWellBeing - rain.m_WellBeing + weathered, StatsManager.Instance().GetWellBeing(), 1);
		Play.Seconds(10);
		// Ten seconds after the event, the sea is back at its calm height.
		Assert.Equal(calmSea, WaterPlane.GetInstance().m_DesiredWaveHeight, 3);
	}

	[Fact]
	public void TheAutumnStormOffersToGatherAtTheFire()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(StormBody));
	}

	void StormBody()
	{
		Sandbox.NewGame();
		WeatherManager weather = WeatherManager.Instance();
		// Two seasons of days reach autumn, and the button closes the season popup.
		Play.FastForward(2 * WeatherManager.DAYS_PER_SEASON * DAY);
		Play.Seconds(1);
		Play.Button(10000);
		Assert.Equal(WeatherManager.Season.eAutumn, weather.GetCurrentSeason());
		for (int i = 0; i < 40 && !weather.GetCurrentWeather().m_IsSpecialEvent; i++)
		{
			// Each pass jumps past the rest of the current event, the gap to the next one, and one
			// second, so a new event has started. At most 40 events are tried while waiting for a
			// special one.
			Play.FastForward(Mathf.CeilToInt(weather.GetTimeLeftOfCurrentWeatherEvent() + weather.GetTimeUntilNextWeatherEvent()) + 1);
			Play.Frames(3);
		}
		Assert.Equal("Storm1", weather.GetCurrentWeather().m_ID);

		CampFire fire = CampFire.GetInstance();
		GameWorld.GetInstance().SelectBuilding(fire, false);
		// Three frames after the selection, the fire's context buttons can be read and pressed.
		Play.Frames(3);
		PressContextButton(fire, CampFire.GATHER_AT_FIRE_TITLE);
		Assert.True(fire.IsGatherAtFireEnabled());
		Assert.Contains(fire.GetContextButtons(), b => b.m_ID == "ReturnToWork");

		// The storm passes: everyone goes back to work.
		Play.FastForward(Mathf.CeilToInt(weather.GetTimeLeftOfCurrentWeatherEvent()) + 1);
		Play.Frames(3);
		Assert.False(fire.IsGatherAtFireEnabled());
		Assert.DoesNotContain(fire.GetContextButtons(), b => b.m_ID == CampFire.GATHER_AT_FIRE_TITLE);
	}

	[Fact]
	public void BoughtSunshineEndsTheWeatherAndStopsItsDamageForItsTime()
	{
		Sandbox.Run(typeof(CampJobsTests), nameof(SunshineBody));
	}

	void SunshineBody()
	{
		Sandbox.NewGame();
		WeatherManager weather = WeatherManager.Instance();
		Building store = Store.GetInstance();
		// Rounding the wait up lands just inside the first event, so it is active before the
		// purchase.
		Play.FastForward(Mathf.CeilToInt(weather.GetTimeUntilNextWeatherEvent()));
		Play.Frames(3);
		Assert.True(weather.IsWeatherEventActive());

		// Purchases are set to pay, so the buttons pressed next complete a purchase that turns on
		// sunshine and ends the event.
		UnityEngine.Purchasing.StandInStore.PayNextPurchases = true;
		Play.Button(102);
		Play.Seconds(1);
		Play.Button(1112);
		Play.Seconds(1);
		Assert.True(weather.IsIAPSunshine());
		Assert.False(weather.IsWeatherEventActive());
		Play.Button(1101);

		float hp = store.GetHP();
		int sunshine = IAPDatabase.Instance().GetProductData("SunshinePack").m_SunshineSecs;
		// Up to 600 seconds before the sunshine runs out, no event starts and the store keeps its
		// HP. Another 600 seconds plus a day ends the sunshine, and weather damages the store
		// again.
		Play.FastForward(sunshine - 600);
		Play.Frames(3);
		Assert.False(weather.IsWeatherEventActive());
		Assert.Equal(hp, store.GetHP());

		Play.FastForward(600 + DAY);
		Play.Frames(3);
		Assert.False(weather.IsIAPSunshine());
		Assert.True(store.GetHP() < hp);
	}

	// ---- helpers ----

	/// <summary>The player's XP reaches this amount; the level-up screens are closed.</summary>
	static void ReachXp(int xp)
	{
		// Xp is set directly, and five frames let any level-up screen open. The loop closes up to
		// ten LevelUp screens, one per second, and the bound keeps it finite.
		Economy.Instance().Xp = xp;
		Play.Frames(5);
		for (int i = 0; i < 10 && MenuRoot.Instance().GetCurrentMenuName() == "LevelUp"; i++)
		{
			Play.Button(701);
			Play.Seconds(1);
		}
	}

	static void NewDay()
	{
		// The day is jumped in game time, then one real second lets day-change popups and managers
		// update.
		Play.FastForward(DAY);
		Play.Seconds(1);
	}

	/// <summary>Game time passes a little at a time, as it does while the game runs.</summary>
	static void PassGameTime(int seconds)
	{
		// Time passes in 30-second steps, so the total is rounded up to whole steps: 30 gives one
		// step, and 70 gives three (90 seconds).
		for (int passed = 0; passed < seconds; passed += 30)
		{
			Play.FastForward(30);
			Play.Frames(3);
		}
	}

	static bool DailyPopupShown()
	{
		return MenuRoot.Instance().IsPopupShown("MenuLayerDailyRewardsPopup");
	}

	/// <summary>A building dropped from the build menu (the placement the player confirms).</summary>
	static Building StartBuild(string id, Vector3 position)
	{
		Building building = GameWorld.GetInstance().SpawnBuilding(id, position);
		// The building is placed and confirmed directly, and three frames later it must be in its
		// Building state.
		building.ConfirmPlacement();
		Play.Frames(3);
		Assert.Equal(Building.BuildState.eBuildState_Building, building.GetBuildState());
		return building;
	}

	/// <summary>Taps the selected building's context button with this id.</summary>
	static void PressContextButton(Building building, string id)
	{
		// A one-second wait comes first. Button ids run from 301 in list order, so index 2 presses
		// 303. A missing id gives FindIndex -1 and fails the assert.
		Play.Seconds(1);
		List<ContextButton> buttons = building.GetContextButtons();
		int slot = buttons.FindIndex(b => b.m_ID == id);
		Assert.True(slot >= 0, "no context button " + id);
		Play.Button(301 + slot);
	}

	static List<ScavengableBuilding> Ruins()
	{
		List<ScavengableBuilding> ruins = new List<ScavengableBuilding>();
		foreach (Building b in GameWorld.GetInstance().GetAllBuildings())
		{
			// b != null uses Unity's overloaded ==, so buildings already destroyed are skipped.
			if (b is ScavengableBuilding && b != null)
			{
				ruins.Add((ScavengableBuilding)b);
			}
		}
		return ruins;
	}

	/// <summary>The particle effect the campfire shows now (its newest one).</summary>
	static string FireLook()
	{
		string look = null;
		// Each matching child overwrites look, so the last one in child order wins. Boost and
		// ActionComplete effects are ignored, and Unity's "(Clone)" suffix is stripped to leave
		// the prefab path. With no matching child, the result is null.
		foreach (Transform child in CampFireVFX.s_CampFireVFX.transform)
		{
			if (child.name.StartsWith("Prefabs/Effects/CampFire/") && !child.name.Contains("Boost") && !child.name.Contains("ActionComplete"))
			{
				look = child.name.Replace("(Clone)", "");
			}
		}
		return look;
	}
}
