using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Place, build, move, sell and remove buildings; speed up and exchange with
/// premium; select a building and use its context buttons. Plus the economy, tech tree and plot
/// marker rules they rest on.
/// </summary>
public class BuildingJobsTests
{
	// Build menu tab buttons and context buttons (view actions).
	const int OpenBuildMenu = (int)MenuLayerHUDBuildMenu.MenuAction.eOpen;
	const int CampTab = (int)MenuLayerHUDBuildMenu.MenuAction.eTabBG1;
	const int ProductionTab = (int)MenuLayerHUDBuildMenu.MenuAction.eTabBG2;
	const int ContextSlot0 = 301;
	const int PopupExit = 10000;
	const int PopupConfirm = 10001;

	[Fact]
	public void PlaceABuildingFromTheBuildMenuSpendsItsCostBuildsAndIsCollectedForXp()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(PlaceBody));
	}

	void PlaceBody()
	{
		NewGame(50);
		Economy eco = Economy.Instance();
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		int coins = eco.Coins, wood = eco.GetResourceAmount("Wood"), stone = eco.GetResourceAmount("Stone"), free = people.GetAvailablePeopleCount();
		float purchased = StatsManager.Instance().GetStat("BuildingPurchased");

		// An entry with no under-construction art: the build shows the finished model in place
		// of the dark placement silhouette.
		((Newtonsoft.Json.Linq.JObject)ObjectDatabase.Instance().GetBuildingData("Workshop")).Remove("UnderConstructionAsset");
		OpenMenuTab(ProductionTab);
		Vector3 target = new Vector3(3, 0, -5);
		Building workshop = DragFromMenu(0, target, false);
		Play.Frames(2);
		Transform silhouette = null;
		foreach (Transform child in workshop.transform)
		{
			silhouette = child.name.Contains("Workshop_L1") ? child : silhouette;
		}
		Assert.NotNull(silhouette);
		Input.SetMouseButton(0, false);
		EngineHost.Step(5);

		// Workshop level 1: 80 coins, 15 wood, 5 stone, 2 people, 2 minutes.
		Assert.NotNull(workshop);
		Assert.Equal("Workshop", workshop.GetDatabaseID());
		Assert.True(FlatDistance(workshop.transform.position, target) < 1.0f, "placed at " + workshop.transform.position);
		Assert.Equal(Building.BuildState.eBuildState_Building, workshop.GetBuildState());
		Assert.Equal(coins - 80, eco.Coins);
		Assert.Equal(wood - 15, eco.GetResourceAmount("Wood"));
		Assert.Equal(stone - 5, eco.GetResourceAmount("Stone"));
		Assert.Equal(free - 2, people.GetAvailablePeopleCount());
		Assert.Equal(purchased + 1, StatsManager.Instance().GetStat("BuildingPurchased"));
		Assert.True(silhouette == null, "the placement silhouette is still shown");

		WaitForWorkers();
		Play.FastForward(120);
		Assert.Equal(Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, workshop.GetBuildState());

		int xp = eco.Xp;
		Play.Tap(workshop);
		Play.Frames(5);
		// XP column 40 = 40% of the level-2 span (150 - 50).
		Assert.Equal(Building.BuildState.eBuildState_Idle, workshop.GetBuildState());
		Assert.Equal(xp + 40, eco.Xp);
		Assert.Equal(free, people.GetAvailablePeopleCount());
	}

	[Fact]
	public void PlacementIsRefusedOnGroundThatIsNotFlatOutOfBoundsOrOccupied()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(RefusedPlacesBody));
	}

	void RefusedPlacesBody()
	{
		NewGame(0);
		GameWorld world = GameWorld.GetInstance();
		Vector2 size = new Vector2(2, 2);
		// Half of the footprint past the ground's east edge (x = 60), all of it on the shore,
		// over the campfire, and on free ground.
		Assert.Equal(GameWorld.CanPlaceBuildingResult.eGroundNotFlat, world.CanPlaceBuilding(new Vector3(60, 0, 0), size));
		Assert.Equal(GameWorld.CanPlaceBuildingResult.eOutOfBounds, world.CanPlaceBuilding(new Vector3(0, 0, -53), size));
		Assert.Equal(GameWorld.CanPlaceBuildingResult.eOccupiedSpace, world.CanPlaceBuilding(new Vector3(1, 0, 1), size));
		Assert.Equal(GameWorld.CanPlaceBuildingResult.eCanPlace, world.CanPlaceBuilding(new Vector3(3, 0, -5), size));
	}

	[Fact]
	public void ABuildingDroppedOnAnotherIsRefusedAndTheOtherPlotMarkerShowsTheCollision()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(DropOnAnotherBody));
	}

	void DropOnAnotherBody()
	{
		NewGame(50);
		Economy eco = Economy.Instance();
		int coins = eco.Coins, wood = eco.GetResourceAmount("Wood");
		Building store = Play.Find<Building>("Store");
		PlotMarker storeMarker = store.GetComponentInChildren<PlotMarker>();

		OpenMenuTab(0);
		Building hut = DragFromMenu(0, store.transform.position, false);
		Assert.Equal("Hut", hut.GetDatabaseID());
		Play.Frames(2);
		Assert.False(hut.GetCurrentLocationValid());
		Assert.Equal(Color.red, storeMarker.GetColor());
		Assert.True(storeMarker.GetComponentInChildren<Renderer>().enabled, "the store's plot marker is hidden");

		Input.SetMouseButton(0, false);
		Play.Frames(3);
		// The drop is refused; the next touch elsewhere cancels the placement.
		Assert.True(hut.IsPlacedInInvalidLocation());
		Play.TapWorld(new Vector3(-3, 0, -4));
		Assert.True(hut == null, "the refused hut is still in the world");
		Assert.Equal(coins, eco.Coins);
		Assert.Equal(wood, eco.GetResourceAmount("Wood"));
	}

	[Fact]
	public void ABuildingLockedByXpLevelCannotBeDraggedOutOfTheBuildMenu()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(LockedBody));
	}

	void LockedBody()
	{
		NewGame(0);
		int count = GameWorld.GetInstance().GetAllBuildings().Count;
		OpenMenuTab(ProductionTab);
		// At XP level 1 the workshop (unlocks at level 2) is shown, locked.
		Assert.Equal("Workshop", MenuLayerHUDBuildMenu.GetCurrentCategoryData()[0].ToString());
		Building spawned = DragFromMenu(0, new Vector3(3, 0, -5));
		Assert.Null(spawned);
		Assert.Equal(count, GameWorld.GetInstance().GetAllBuildings().Count);
	}

	[Fact]
	public void ATabWithNoCategoryInTheDataShowsTheFirstCategory()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(FewerCategoriesBody));
	}

	void FewerCategoriesBody()
	{
		// Build menu data with one category, fewer than the menu's tabs.
		((Newtonsoft.Json.Linq.JArray)Jet.Singleton<ObjectDatabase>.Instance().BuildMenuData()["Categories"]).RemoveAt(1);
		NewGame(0);
		OpenMenuTab(0);
		string camp = MenuLayerHUDBuildMenu.GetCurrentCategoryData().ToString();
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetOut(log);
		try
		{
			Play.Button(ProductionTab);
			Play.Seconds(0.5f);
		}
		finally
		{
			System.Console.SetOut(console);
		}
		Assert.DoesNotContain("[Exception]", log.ToString());
		Assert.Equal(camp, MenuLayerHUDBuildMenu.GetCurrentCategoryData().ToString());
	}

	[Fact]
	public void ShortOfResourcesTheExchangePopupConvertsPremiumOrSendsToTheStore()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(ExchangeBody));
	}

	void ExchangeBody()
	{
		NewGame(50);
		Economy eco = Economy.Instance();
		eco.SetResourceAmount("Wood", 0);
		eco.SetResourceAmount("Stone", 0);
		int premium = eco.Premium, coins = eco.Coins;

		OpenMenuTab(ProductionTab);
		Building workshop = DragFromMenu(0, new Vector3(3, 0, -5));
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "no exchange popup");
		Assert.Equal(Building.BuildState.eBuildState_NotPlaced, workshop.GetBuildState());

		// The offer is the time of every missing unit at SECOND_TO_PREMIUM (0.01): 15 wood and
		// 5 stone.
		int offer = eco.ConvertTimeToPremium(Mathf.CeilToInt(15 * eco.GetTimeEstimateToCraftResource("Wood")))
			+ eco.ConvertTimeToPremium(Mathf.CeilToInt(5 * eco.GetTimeEstimateToCraftResource("Stone")));
		Play.Button(PopupConfirm);
		Assert.Equal(premium - offer, eco.Premium);
		Assert.Equal(coins - 80, eco.Coins);
		Assert.Equal(Building.BuildState.eBuildState_Building, workshop.GetBuildState());

		// Again with no premium: the popup sends the player to the store and the hut is dropped.
		eco.Premium = 0;
		coins = eco.Coins;
		OpenMenuTab(CampTab);
		Building hut = DragFromMenu(0, new Vector3(-3, 0, -4));
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "no exchange popup");
		Play.Button(PopupConfirm);
		Play.Frames(5);
		Assert.Equal("IAP", MenuRoot.Instance().GetCurrentMenuName());
		Assert.True(hut == null, "the unpaid hut is still in the world");
		Assert.Equal(coins, eco.Coins);
		Assert.False(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "the exchange popup came back over the store");
		Play.Button(1101); // the store's exit
		Play.Seconds(1);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
	}

	[Fact]
	public void CancellingTheExchangePopupDropsTheBuildingAndSpendsNothing()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(CancelExchangeBody));
	}

	void CancelExchangeBody()
	{
		NewGame(50);
		Economy eco = Economy.Instance();
		eco.SetResourceAmount("Wood", 0);
		int premium = eco.Premium, coins = eco.Coins;

		OpenMenuTab(CampTab);
		Building hut = DragFromMenu(0, new Vector3(-3, 0, -4));
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "no exchange popup");
		Play.Button(PopupExit);
		Play.Frames(5);
		Assert.False(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "the exchange popup came back");
		Assert.True(hut == null, "the cancelled hut is still in the world");
		Assert.Equal(premium, eco.Premium);
		Assert.Equal(coins, eco.Coins);
	}

	[Fact]
	public void SpeedingUpARunningTimerSpendsPremiumOrSendsToTheStore()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(SpeedUpBody));
	}

	void SpeedUpBody()
	{
		NewGame(50);
		Economy eco = Economy.Instance();
		Building tree = Play.Find<Building>("BTree_1x1"); // removable from XP level 2
		SelectAndPress(tree, ContextSlot0); // Remove: two minutes
		Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());

		// Not enough premium: the confirm button opens the store, the popup waits behind it and the
		// timer keeps running; bought premium then pays for the speed-up.
		eco.Premium = 0;
		SelectAndPress(tree, ContextSlot0); // SpeedUp
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSpeedUpPopup"), "no speed-up popup");
		Play.Button(PopupConfirm);
		Play.Frames(5);
		Assert.Equal("IAP", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());
		UnityEngine.Purchasing.StandInStore.PayNextPurchases = true;
		Play.Button(1110);
		Play.Button(1101); // leave the store
		Play.Frames(10);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSpeedUpPopup"));
		int premium = eco.Premium;
		int cost = eco.ConvertTimeToPremium(tree.GetRemovalTimeLeft());
		Play.Button(PopupConfirm);
		Assert.Equal(premium - cost, eco.Premium);
		Assert.Equal(Building.BuildState.eBuildState_RemoveCompleteWaitingForHarvest, tree.GetBuildState());
	}

	[Fact]
	public void ABuildingIsMovedByLongPressDragAndDrop()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(MoveBody));
	}

	void MoveBody()
	{
		NewGame(0);
		Building well = Play.Find<Building>("Well");
		List<object> moved = new List<object>();
		EventManager.Instance().RegisterForEvent(o => moved.Add(o), "bmove");

		LongPressDrag(well, new Vector3(-3, 0, -4));
		Assert.True(FlatDistance(well.transform.position, new Vector3(-3, 0, -4)) < 1.5f, "moved to " + well.transform.position);
		Assert.False(well.IsBeingDragged());
		Assert.Contains(well, moved);

		// A drop on another building puts it back where it was picked up.
		Vector3 from = well.transform.position;
		moved.Clear();
		LongPressDrag(well, Play.Find<Building>("Store").transform.position);
		Assert.Equal(from, well.transform.position);
		Assert.Empty(moved);
	}

	[Fact]
	public void ADecorationIsSoldForPartOfItsCost()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(SellBody));
	}

	void SellBody()
	{
		NewGame(50);
		Economy eco = Economy.Instance();
		OpenMenuTab(0);
		Assert.Equal("Flowerbed", MenuLayerHUDBuildMenu.GetCurrentCategoryData()[1].ToString());
		Building flowerbed = DragFromMenu(1, new Vector3(-3, 0, -4));
		WaitForWorkers();
		Play.FastForward(30);
		Play.Tap(flowerbed); // collect
		Play.Frames(5);
		Assert.Equal(Building.BuildState.eBuildState_Idle, flowerbed.GetBuildState());

		int coins = eco.Coins;
		SelectAndPress(flowerbed, ContextSlot0); // SellDecor
		Assert.True(flowerbed != null, "sold before the player confirmed");
		Play.Button(PopupConfirm);
		Play.Frames(3);
		// 40 coins x SELL_BUILDING_REFUND_PERCENTAGE 0.5.
		Assert.Equal(coins + 20, eco.Coins);
		Assert.True(flowerbed == null, "the sold flowerbed is still in the world");
	}

	[Fact]
	public void AnObstacleIsRemovedWithADegradingToolForAReward()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(RemoveBody));
	}

	void RemoveBody()
	{
		NewGame(0);
		Economy eco = Economy.Instance();
		StatsManager stats = StatsManager.Instance();
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		Building tree = Play.Find<Building>("DeadTree");
		Vector3 spot = tree.transform.position;
		int axes = eco.GetResourceAmount("Axe"), free = people.GetAvailablePeopleCount(), coins = eco.Coins;

		SelectAndPress(tree, ContextSlot0); // Remove
		Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());
		Assert.Equal(axes - 1, eco.GetResourceAmount("Axe"));
		Assert.Equal(1, eco.GetResourceAmount("BluntAxe"));
		Assert.Equal(free - 1, people.GetAvailablePeopleCount());

		WaitForWorkers();
		Play.FastForward(60);
		Assert.Equal(Building.BuildState.eBuildState_RemoveCompleteWaitingForHarvest, tree.GetBuildState());
		Play.Tap(tree);
		Play.Frames(5);
		Assert.True(tree == null, "the removed tree is still in the world");
		Assert.Equal(free, people.GetAvailablePeopleCount());
		Assert.Equal(1f, stats.GetStat("ObstacleRemoved"));
		Assert.Equal(1f, stats.GetStat("SpaceCleared"));
		// The first removal always pays its reward (10 coins) through the reward popup.
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerScavengePopup"), "no reward popup");
		Play.Button(PopupExit);
		Assert.Equal(coins + 10, eco.Coins);

		// Below ObstaclesMinCount an obstacle grows back on the cleared spot after the cooldown,
		// and it does not count as a building the player completed.
		float completed = stats.GetStat("BuildingUpgradeComplete");
		Play.FastForward(300);
		Play.Frames(5);
		Building regrown = null;
		foreach (Building b in GameWorld.GetInstance().GetAllBuildings())
		{
			if (b is Obstacle && FlatDistance(b.transform.position, spot) < 0.1f)
			{
				regrown = b;
			}
		}
		Assert.NotNull(regrown);
		Assert.Equal(5, Obstacle.ObstacleCount);
		Assert.Equal(completed, stats.GetStat("BuildingUpgradeComplete"));
	}

	[Fact]
	public void RemovalNeedsTheXpLevelAndTheToolAndAToolThatDoesNotDegradeIsKept()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(RemovalRulesBody));
	}

	void RemovalRulesBody()
	{
		NewGame(0);
		Economy eco = Economy.Instance();
		// CTree_1x1 is removable from XP level 3.
		Building bigTree = Play.Find<Building>("CTree_1x1");
		SelectAndPress(bigTree, ContextSlot0);
		Assert.Equal(Building.BuildState.eBuildState_Idle, bigTree.GetBuildState());
		Assert.Equal(2, eco.GetResourceAmount("Axe"));

		// GrassTuft needs a spade, which does not degrade.
		Building tuft = Play.Find<Building>("GrassTuft");
		eco.SetResourceAmount("Spade", 0);
		SelectAndPress(tuft, ContextSlot0);
		Assert.Equal(Building.BuildState.eBuildState_Idle, tuft.GetBuildState());
		eco.SetResourceAmount("Spade", 1);
		SelectAndPress(tuft, ContextSlot0);
		Assert.Equal(Building.BuildState.eBuildState_Removing, tuft.GetBuildState());
		Assert.Equal(1, eco.GetResourceAmount("Spade"));

		// Removable from level 1 with no tool named: none is needed.
		EconomyLevelData noTool = EconomyDatabase.Instance().GetEntry("ATree_1x1", 1);
		noTool.m_RemovalTool = noTool.m_RemovalToolReplacement = string.Empty;
		Building tree = Play.Find<Building>("ATree_1x1");
		SelectAndPress(tree, ContextSlot0);
		Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());
		Assert.Equal(2, eco.GetResourceAmount("Axe"));
	}

	[Fact]
	public void TappingABuildingSelectsItAndItsContextButtonsAct()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(SelectBody));
	}

	void SelectBody()
	{
		NewGame(0);
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		int free = people.GetAvailablePeopleCount();
		MenuLayerHUDContext context = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDContext") as MenuLayerHUDContext;
		Building tree = Play.Find<Building>("DeadTree");

		Play.Tap(tree);
		Play.Seconds(1);
		Assert.Equal(tree, GameWorld.GetInstance().GetSelectedBuilding());
		Assert.Equal("Remove", ContextLabel(context, 0));
		Assert.False(context.GetSVGResource().Find("Option1").IsVisible());
		Play.TapView(context, context.GetSVGResource().Find("Option0"));
		Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());
		DeltaDNA.GameEvent pressed = DeltaDNA.DDNA.Instance.RecordedEvents[DeltaDNA.DDNA.Instance.RecordedEvents.Count - 1];
		Assert.Equal("uiInteraction", pressed.Name);
		Assert.Equal("DeadTree", pressed.parameters.GetParam("UILocation"));
		Assert.Equal("Remove", pressed.parameters.GetParam("UIName"));

		Play.Tap(tree);
		Play.Seconds(1);
		Assert.Equal("SpeedUp", ContextLabel(context, 0));
		Assert.Equal("CancelRemove", ContextLabel(context, 1));
		Play.TapView(context, context.GetSVGResource().Find("Option1"));
		Assert.Equal(Building.BuildState.eBuildState_Idle, tree.GetBuildState());
		Assert.Equal(free, people.GetAvailablePeopleCount());

		// A tap on open ground clears the selection.
		Play.TapWorld(new Vector3(-3, 0, -4));
		Play.Frames(3);
		Assert.Null(GameWorld.GetInstance().GetSelectedBuilding());
	}

	[Fact]
	public void EconomySpendsABundleItCanPayAndRefusesOneItCannot()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(EconomyBody));
	}

	void EconomyBody()
	{
		NewGame(0);
		Economy eco = Economy.Instance();
		int paid = 0, refused = 0;
		int coins = eco.Coins, wood = eco.GetResourceAmount("Wood");

		ResourceBundle bundle = new ResourceBundle("Wood", 5);
		bundle.m_Coins = 30;
		eco.SpendResources(bundle, () => paid++, () => refused++);
		Assert.Equal(1, paid);
		Assert.Equal(coins - 30, eco.Coins);
		Assert.Equal(wood - 5, eco.GetResourceAmount("Wood"));

		// More coins than owned: nothing is taken; the player is offered the exchange.
		bundle.m_Coins = eco.Coins + 1;
		eco.SpendResources(bundle, () => paid++, () => refused++);
		Play.Frames(2);
		Assert.Equal(1, paid);
		Assert.Equal(coins - 30, eco.Coins);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "no exchange popup");
		Play.Button(PopupExit);
		Assert.Equal(1, refused);

		// More people than are free: refused at once.
		ResourceBundle crew = new ResourceBundle();
		crew.m_People = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount() + 1;
		crew.m_Coins = 1;
		eco.SpendResources(crew, () => paid++, () => refused++);
		Assert.Equal(2, refused);
		Assert.Equal(1, paid);
		Assert.Equal(coins - 30, eco.Coins);
	}

	[Fact]
	public void TechTreeUnlocksBuildingsAndBuildCapsByXpLevel()
	{
		Sandbox.Run(typeof(BuildingJobsTests), nameof(TechTreeBody));
	}

	void TechTreeBody()
	{
		NewGame(0);
		TechTree tech = TechTree.Instance();
		EconomyLevelData workshop = EconomyDatabase.Instance().GetEntry("Workshop", 1);
		EconomyLevelData field = EconomyDatabase.Instance().GetEntry("Field", 1);

		// Level 1: the workshop unlocks at level 2; one field stands and level 1 allows one.
		TechTree.PreReqFailure reason = new TechTree.PreReqFailure();
		Assert.False(tech.IsBuildingAvailbleForPurchase(workshop, ref reason));
		Assert.Equal(TechTree.PreReqFailure.Reason.eNotEnoughXp, reason.GetReason());
		Assert.Equal(TechTree.UpgradePotential.Availability.eCannotBuildYet, tech.GetUpgradePotential("Workshop").GetAvailability());
		reason = new TechTree.PreReqFailure();
		Assert.False(tech.IsBuildingAvailbleForPurchase(field, ref reason));
		Assert.Equal(TechTree.PreReqFailure.Reason.eXPLevelCapped, reason.GetReason());

		Economy.Instance().Xp = 50; // level 2 allows two fields
		reason = new TechTree.PreReqFailure();
		Assert.True(tech.IsBuildingAvailbleForPurchase(workshop, ref reason));
		Assert.Equal(TechTree.UpgradePotential.Availability.eAvailableToBuild, tech.GetUpgradePotential("Workshop").GetAvailability());
		Assert.True(tech.IsBuildingAvailbleForPurchase(field, ref reason));
	}

	// ---- helpers ----

	/// <summary>A new game without the tutorial; with xp &gt; 0 the player has levelled up and closed the level-up page.</summary>
	static void NewGame(int xp)
	{
		Sandbox.NewGame();
		if (xp > 0)
		{
			Economy.Instance().Xp = xp;
			Play.Frames(5);
			Play.Button(701);
			Play.Seconds(1);
		}
	}

	static Vector3 ScreenOf(Vector3 world)
	{
		return CameraController.GetInstance().GetCamera().WorldToScreenPoint(world);
	}

	static float FlatDistance(Vector3 a, Vector3 b)
	{
		return new Vector2(a.x - b.x, a.z - b.z).magnitude;
	}

	static void OpenMenuTab(int tabAction)
	{
		Play.Seconds(0.5f); // a closing menu ignores the open button until it has shut
		Play.Button(OpenBuildMenu);
		Play.Seconds(1);
		if (tabAction != 0)
		{
			Play.Button(tabAction);
			Play.Seconds(0.5f);
		}
	}

	/// <summary>
	/// Presses the build menu item in the given row, drags it sideways out of the menu and straight
	/// onto the world point, and lets go (unless release is false). Gives the building it spawned.
	/// </summary>
	static Building DragFromMenu(int row, Vector3 world, bool release = true)
	{
		List<Building> before = new List<Building>(GameWorld.GetInstance().GetAllBuildings());
		Vector3 item = new Vector3(120, 668 - 80 * row, 0);
		Input.SetMousePosition(item);
		Input.SetMouseButton(0, true);
		EngineHost.Step(2);
		Input.SetMousePosition(item + new Vector3(40, -40, 0));
		EngineHost.Step(2);
		Input.SetMousePosition(ScreenOf(world));
		EngineHost.Step(1);
		if (release)
		{
			Input.SetMouseButton(0, false);
			EngineHost.Step(5);
		}
		foreach (Building b in GameWorld.GetInstance().GetAllBuildings())
		{
			if (!before.Contains(b))
			{
				return b;
			}
		}
		return null;
	}

	/// <summary>Holds a finger on the building until it lifts, drags it to the world point and drops it.</summary>
	static void LongPressDrag(Building building, Vector3 world)
	{
		Vector3 from = ScreenOf(building.transform.position);
		Input.SetMousePosition(from);
		Input.SetMouseButton(0, true);
		Play.Seconds(1.3f);
		Vector3 to = ScreenOf(world);
		for (int i = 1; i <= 5; i++)
		{
			Input.SetMousePosition(Vector3.Lerp(from, to, i / 5f));
			EngineHost.Step(2);
		}
		Input.SetMouseButton(0, false);
		EngineHost.Step(5);
	}

	/// <summary>Taps the building to select it, waits for its context menu and presses a context button.</summary>
	static void SelectAndPress(Building building, int action)
	{
		Play.Tap(building);
		Play.Seconds(1);
		Assert.Equal(building, GameWorld.GetInstance().GetSelectedBuilding());
		Play.Button(action);
		Play.Frames(3);
	}

	/// <summary>Lets the allocated workers walk to their site, so the timer runs.</summary>
	static void WaitForWorkers()
	{
		Play.Seconds(20);
	}

	static string ContextLabel(MenuLayerHUDContext context, int slot)
	{
		if (!context.GetSVGResource().Find("Option" + slot).IsVisible())
		{
			return null;
		}
		return ((Jet.SVG.SVGText)context.GetSVGResource().Find("Option" + slot + "Label")).GetTextTag();
	}
}
