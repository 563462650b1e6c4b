/*
 * Drives the camp game through its real menus and clock to check crafting, buying queue slots,
 * building upgrades, damage and repair. Each [Fact] hands the name of a private body method to
 * Sandbox.Run, and the body does the work through the static helpers at the bottom.
 * StartGameAtLevel boots a game and returns the kitchen. OpenCrafting and DragRecipeToQueue queue
 * a recipe, and WaitForWorker holds until a villager reaches the task, so clock jumps are measured
 * from that arrival. The offline test chains two runs over one save folder and passes numbers
 * between them in a text file.
 */
using System.IO;
using System.Linq;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;
using Xunit;

/// <summary>Crafting, upgrading, damage and repair.</summary>
public class CraftingJobsTests
{
	[Fact]
	public void CraftingBreadAtTheKitchen()
	{
		// The Fact holds no assertions itself; Sandbox.Run gets this class and the body's name,
		// and every test below follows the same pattern.
		Sandbox.Run(typeof(CraftingJobsTests), nameof(CraftingBreadAtTheKitchenBody));
	}

	void CraftingBreadAtTheKitchenBody()
	{
		CraftingBuilding kitchen = StartGameAtLevel(150);
		Economy economy = Economy.Instance();
		// Three wheat is exactly what the recipe needs, so wheat falling to 0 below shows the
		// whole cost was taken when the task was queued, before any work was done.
		economy.ModifyResourceAmount("Wheat", 3, false);
		int water = economy.GetResourceAmount("Water");

		OpenCrafting(kitchen);
		DragRecipeToQueue(0); // Bread: Wheat 3, Water 1, 2 minutes, makes 2
		Assert.Single(kitchen.GetCraftingTasks());
		Assert.Equal(0, economy.GetResourceAmount("Wheat"));
		Assert.Equal(water - 1, economy.GetResourceAmount("Water"));

		// Timing counts from the worker's arrival: 100 s is short of the recipe's 120 s, and 25 s
		// more makes 125 s, which is past it.
		WaitForWorker(kitchen.GetCraftingTasks()[0]);
		Play.FastForward(100);
		Assert.False(kitchen.IsCraftingCompleted(), "the task ended before its time");
		Play.FastForward(25);
		Assert.True(kitchen.IsCraftingCompleted());

		// XP and the ItemCrafted stat are read before collecting, so the asserts check the gain
		// from this one collection: two loaves add 2 to the stat, plus the XP the economy gives
		// for two Bread.
		int xp = economy.Xp;
		float crafted = StatsManager.Instance().GetStat("ItemCrafted");
		Play.Button((int)MenuLayerHUDCrafting.MenuAction.eQueue0); // the finished queue slot
		Assert.Equal(2, economy.GetResourceAmount("Bread"));
		Assert.Empty(kitchen.GetCraftingTasks());
		Assert.Equal(crafted + 2, StatsManager.Instance().GetStat("ItemCrafted"));
		Assert.Equal(economy.GetXPForResource("Bread", 2), economy.Xp - xp);
	}

	[Fact]
	public void ALockedRecipeCannotBeDroppedOnTheQueue()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(ALockedRecipeCannotBeDroppedOnTheQueueBody));
	}

	void ALockedRecipeCannotBeDroppedOnTheQueueBody()
	{
		CraftingBuilding kitchen = StartGameAtLevel(150);
		// Ingredients are added so the refusal rests on the lock; the carrot count staying at 2
		// shows nothing was spent.
		Economy.Instance().ModifyResourceAmount("Carrot", 2, false);
		Economy.Instance().ModifyResourceAmount("Fish", 1, false);

		OpenCrafting(kitchen);
		Assert.Equal("Stew", MenuLayerHUDCrafting.GetRecipes()[1].m_Id); // shown at level 3, unlocked at 4
		DragRecipeToQueue(1);
		Assert.Empty(kitchen.GetCraftingTasks());
		Assert.Equal(2, Economy.Instance().GetResourceAmount("Carrot"));
	}

	[Fact]
	public void CraftingSlotsAreBoughtWithPremiumUpToFour()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(CraftingSlotsAreBoughtWithPremiumUpToFourBody));
	}

	void CraftingSlotsAreBoughtWithPremiumUpToFourBody()
	{
		CraftingBuilding kitchen = StartGameAtLevel(150);
		Economy.Instance().Premium = 100;
		OpenCrafting(kitchen);
		// The kitchen starts with two open slots. Buying the third costs 20 premium (100 to 80),
		// and the fourth costs 40 more (80 to 40).
		Assert.Equal(2, kitchen.CraftingSlotsUnlocked);

		Play.Button((int)MenuLayerHUDCrafting.MenuAction.eQueue2); // the first locked slot
		Assert.True(MenuRoot.Instance().IsPopupShown());
		Play.Button(10001); // yes
		Play.Frames(10);
		Assert.Equal(3, kitchen.CraftingSlotsUnlocked);
		Assert.Equal(80, Economy.Instance().Premium);

		Play.Button((int)MenuLayerHUDCrafting.MenuAction.eQueue3);
		Play.Button(10001);
		Play.Frames(10);
		Assert.Equal(4, kitchen.CraftingSlotsUnlocked);
		Assert.Equal(40, Economy.Instance().Premium);

		Assert.Null(Play.View("MenuLayerHUDCrafting", "Queue4")); // a fifth slot is not shown
	}

	[Fact]
	public void AFinishedToolGoesIntoAFullStore()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(AFinishedToolGoesIntoAFullStoreBody));
	}

	void AFinishedToolGoesIntoAFullStoreBody()
	{
		StartGameAtLevel(150);
		CraftingBuilding workshop = LoadWorkshop();
		OpenCrafting(workshop);
		Assert.Equal("FishingRod", MenuLayerHUDCrafting.GetRecipes()[1].m_Id);
		DragRecipeToQueue(1);
		Assert.Single(workshop.GetCraftingTasks());
		WaitForWorker(workshop.GetCraftingTasks()[0]);
		Play.FastForward(130);
		Assert.True(workshop.IsCraftingCompleted());

		Economy economy = Economy.Instance();
		// Wood is added until used equals capacity, so the store ends exactly full whatever it
		// held before. The rod is still collected, which shows a full store does not refuse a
		// finished tool.
		economy.ModifyResourceAmount("Wood", economy.GetStoreCapacity() - economy.GetStoreUsed(), false);
		Assert.True(economy.IsStoreFull());
		Play.Button((int)MenuLayerHUDCrafting.MenuAction.eExit); // leave the menu
		Play.Frames(10);
		// The harvest item over the building is tapped rather than the queue slot, since the
		// crafting menu has been left.
		TapHarvestItem(workshop);
		Assert.Equal(1, economy.GetResourceAmount("FishingRod"));
		Assert.Empty(workshop.GetCraftingTasks());
	}

	[Fact]
	public void OfflineCraftingTimeCountsOnceAfterALoad()
	{
		// Each run gets its own folder under the temp path, so saves from other runs are never
		// picked up. The folder is created before the first run sets it as the data path.
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		// The two runs share only the folder: CraftAndQuit saves and records numbers into it, and
		// ComeBack loads from it.
		Sandbox.Run(typeof(CraftingJobsTests), nameof(CraftAndQuit), folder);
		Sandbox.Run(typeof(CraftingJobsTests), nameof(ComeBack), folder);
	}

	void CraftAndQuit(string folder)
	{
		Application.SetPersistentDataPath(folder);
		// false keeps the folder just set as the data path instead of making a new save folder, so
		// the save lands where ComeBack will look.
		CraftingBuilding kitchen = StartGameAtLevel(150, false);
		// Nine wheat pays for three Bread tasks at three wheat each. The third slot bought below
		// lets all three be queued.
		Economy.Instance().ModifyResourceAmount("Wheat", 9, false);
		Economy.Instance().Premium = 100;
		OpenCrafting(kitchen);
		Play.Button((int)MenuLayerHUDCrafting.MenuAction.eQueue2); // a third slot
		Play.Button(10001);
		Play.Frames(10);
		DragRecipeToQueue(0);
		WaitForWorker(kitchen.GetCraftingTasks()[0]);
		Play.FastForward(115);
		DragRecipeToQueue(0);
		WaitForWorker(kitchen.GetCraftingTasks()[1]);
		Play.FastForward(40); // the first task is done 35 s past its time, not yet collected
		DragRecipeToQueue(0);
		WaitForWorker(kitchen.GetCraftingTasks()[2]);
		// A finished, uncollected task reports its overrun as a negative time remaining. Requiring
		// less than -30 makes the overrun big enough that, if it leaked into the running tasks,
		// ComeBack's equal-gain check would show it.
		Assert.True(kitchen.GetCraftingTasks()[0].GetTimeRemaining() < -30);
		// The game is saved before the elapsed values are written, so the numbers in the file
		// match the save.
		GameWorld.GetInstance().ForceSaveNow();
		// Only tasks 1 and 2, the running ones, are recorded, space-separated, for ComeBack to
		// compare against.
		File.WriteAllText(Path.Combine(folder, "elapsed.txt"), kitchen.GetCraftingTasks()[1].m_TimeElapsed + " " + kitchen.GetCraftingTasks()[2].m_TimeElapsed);
		PlayerProfile.Instance().FastForwardTime(40); // the game is closed for 40 s
		// The profile is saved after its clock moves, so the next boot reads the later time.
		PlayerProfile.Instance().Save();
	}

	void ComeBack(string folder)
	{
		// The file is read before the data path is set. It holds two numbers: the elapsed seconds
		// of tasks 1 and 2 at save.
		string[] elapsedAtSave = File.ReadAllText(Path.Combine(folder, "elapsed.txt")).Split(' ');
		Application.SetPersistentDataPath(folder);
		GameConfig.TUTORIAL_ENABLED = false;
		// No new save folder is made here, so the boot uses the save in the folder, and the
		// kitchen found below carries the saved tasks.
		Sandbox.Boot();
		Play.Frames(5);
		var tasks = Play.Find<CraftingBuilding>("Kitchen").GetCraftingTasks();
		// Task 0 had finished before the save, so it must still be waiting for collection rather
		// than restarting or vanishing.
		Assert.True(tasks[0].IsWaitingToBeHarvested());
		// The two running tasks both ran while the game was closed: 40 s away plus the few real
		// seconds the restart takes, the finished one's overrun lending them nothing.
		int gained = tasks[1].m_TimeElapsed - int.Parse(elapsedAtSave[0]);
		// The upper bound of 70 allows up to 30 s of real restart time. Task 2 must gain exactly
		// the same, so both running tasks advance together.
		Assert.InRange(gained, 40, 70);
		Assert.Equal(gained, tasks[2].m_TimeElapsed - int.Parse(elapsedAtSave[1]));
	}

	[Fact]
	public void UpgradingTheStore()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(UpgradingTheStoreBody));
	}

	void UpgradingTheStoreBody()
	{
		StartGameAtLevel(50); // the store's level 2 comes at XP level 2
		Store store = Store.GetInstance();
		Economy economy = Economy.Instance();
		EconomyLevelData next = EconomyDatabase.Instance().GetEntry("Store", 2);
		// Coins, wood and stone are noted first so the costs can be checked as differences: coins
		// come from the database entry, while 20 wood and 10 stone are written into the test.
		int coins = economy.Coins, wood = economy.GetResourceAmount("Wood"), stone = economy.GetResourceAmount("Stone");

		OpenUpgradeFromBuildMenu(0, "Store");
		SVGResource view = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDUpgrade").GetSVGResource();
		// The page's texts must match the level-2 database entry. The price is shown as is, the
		// bonus as '+' and a whole number, and the health gain as the new HP minus the current
		// maximum, truncated to int.
		Assert.Equal(next.m_BuildCostCoins.ToString(), view.FindText("Price").GetText());
		Assert.Equal("+" + (int)next.m_UpgradeBonusAmount, view.FindText("Benefit_Count").GetText());
		Assert.Equal("+" + (int)(next.m_HP - store.GetMaxHP()), view.FindText("Health_Increase").GetText());
		Assert.True(view.Find("Upgrade_Null").IsVisible());
		// The current and the next level's render are shown (the store's levels share one).
		Assert.NotEmpty(view.FindImage("Current_Image").GetTexturePath());
		Assert.Equal(view.FindImage("Current_Image").GetTexturePath(), view.FindImage("Future_Image").GetTexturePath());

		// Pressing upgrade takes the costs at once, before any builder arrives.
		Play.Button((int)MenuLayerHUDUpgrade.MenuAction.eUpgrade);
		Assert.Equal(Building.BuildState.eBuildState_Upgrading, store.GetBuildState());
		Assert.Equal(coins - next.m_BuildCostCoins, economy.Coins);
		Assert.Equal(wood - 20, economy.GetResourceAmount("Wood"));
		Assert.Equal(stone - 10, economy.GetResourceAmount("Stone"));

		int total = store.GetUpgradeTimeLeft();
		for (int i = 0; i < 3000 && store.GetUpgradeTimeLeft() == total; i++)
		{
			Play.FastForward(1); // the builders walk over; the timer starts when one arrives
		}
		Play.Tap(store); // the player watches it
		// After the loop, a little under total seconds remain. Jumping total - 20 leaves about 20,
		// so the store is still upgrading; 30 more goes about 10 past the end. With total 300,
		// that is 280 s, then 30 s.
		Play.FastForward(total - 20);
		Assert.Equal(Building.BuildState.eBuildState_Upgrading, store.GetBuildState());
		Play.FastForward(30);
		Assert.Equal(Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest, store.GetBuildState());

		// Context button ids start at 301 and follow the order of GetContextButtons, so the index
		// of the 'UpgradeCompleteContextLabel' entry picks its button.
		Play.Button(301 + store.GetContextButtons().FindIndex(b => b.m_ID == "UpgradeCompleteContextLabel")); // "Upgraded!"
		Assert.Equal(Building.BuildState.eBuildState_Idle, store.GetBuildState());
		Assert.Equal(2, store.GetLevel());
		// After the upgrade the store is at full health for the new level. Its capacity becomes
		// the base storage setting plus the level's storage space.
		Assert.Equal(next.m_HP, store.GetMaxHP());
		Assert.Equal(next.m_HP, store.GetHP());
		Assert.Equal(SettingsDatabase.Instance().GetIntSetting("STORAGE_BASE_AMOUNT") + next.m_StorageSpace, economy.GetStoreCapacity());
	}

	[Fact]
	public void AnUpgradeWithAMissingPrerequisiteIsShownAndRefused()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(AnUpgradeWithAMissingPrerequisiteIsShownAndRefusedBody));
	}

	void AnUpgradeWithAMissingPrerequisiteIsShownAndRefusedBody()
	{
		CraftingBuilding kitchen = StartGameAtLevel(500); // level 5; the kitchen's level 2 also needs a level 2 campfire
		Play.Button((int)MenuLayerHUDBuildMenu.MenuAction.eOpen);
		Play.Button((int)MenuLayerHUDBuildMenu.MenuAction.eTabBG2); // production tab
		Play.Frames(30);
		MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDBuildMenu");
		SVGEntity row = BuildMenuRow("Kitchen");
		TechTree.PreReqFailure reason = new TechTree.PreReqFailure();
		// The prerequisite check is asked directly for the level-2 entry. The reason it fills by
		// reference must be a missing building, and its explanation must be the text the row
		// shows.
		Assert.False(TechTree.Instance().HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry("Kitchen", 2), ref reason));
		Assert.Equal(TechTree.PreReqFailure.Reason.eBuildingMissing, reason.GetReason());
		Assert.Equal(reason.GetExplanation(), row.Find<SVGText>("UnlockLevel_Text").GetText());
		// The button is hidden, yet it is tapped below anyway, to show the tap opens no upgrade
		// page and leaves the kitchen idle at level 1.
		Assert.False(row.Find<SVGEntity>("UpgradeButton_NULL").IsVisible());

		Play.TapView(layer, row.Find<SVGEntity>("UpgradeButton_NULL"));
		Play.Frames(30);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(Building.BuildState.eBuildState_Idle, kitchen.GetBuildState());
		Assert.Equal(1, kitchen.GetLevel());
	}

	[Fact]
	public void AnUpgradeIngredientShowsWhereItComesFrom()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(AnUpgradeIngredientShowsWhereItComesFromBody));
	}

	void AnUpgradeIngredientShowsWhereItComesFromBody()
	{
		StartGameAtLevel(300); // the workshop's level 2 (Wood, Plank, Stone) comes at XP level 4
		LoadWorkshop();
		OpenUpgradeFromBuildMenu(1, "Workshop");
		SVGResource view = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDUpgrade").GetSVGResource();
		string planks = DictionaryManager.GetPhraseFromDefultDictionary("Plank");
		// The planks' slot is looked up rather than assumed: the slot among 0 to 3 whose title
		// equals the localised Plank name is added to eIngredient0. First throws if no slot shows
		// planks.
		Play.Button((int)MenuLayerHUDUpgrade.MenuAction.eIngredient0 + new[] { 0, 1, 2, 3 }.First(i => view.FindText("Item" + i + "_Title").GetText() == planks));
		Play.Frames(5);
		Assert.True(MenuRoot.Instance().IsPopupShown());
		SVGResource popup = MenuRoot.Instance().GetMenuLayer("MenuLayerGenericPopup").GetSVGResource();
		// The expected message is the ResourceSourceCraft phrase with the plank name and the
		// workshop name filled in, so the popup names the building that crafts planks.
		string expected = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceCraft"),
			planks, DictionaryManager.GetPhraseFromDefultDictionary("Workshop"));
		Assert.Equal(expected, popup.FindText("Var:Message").GetText());
	}

	[Fact]
	public void DamageStopsProductionAndARepairRestoresIt()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(DamageStopsProductionAndARepairRestoresItBody));
	}

	void DamageStopsProductionAndARepairRestoresItBody()
	{
		CraftingBuilding kitchen = StartGameAtLevel(150);
		Play.FastForward(86400); // a day passes: daily damage ("dlydmg") takes 5% of the health
		Assert.InRange(kitchen.GetHP(), 94f, 95.01f);

		Economy.Instance().ModifyResourceAmount("Wheat", 3, false);
		OpenCrafting(kitchen);
		DragRecipeToQueue(0);
		CraftingTask task = kitchen.GetCraftingTasks()[0];
		WaitForWorker(task);
		// The storm comes after the worker has arrived. A frozen m_TimeElapsed then shows a
		// running task halted by the destruction, not one still waiting for a worker.
		Building.DamageAllBuildings(90f); // what a storm does ("dmgall")
		Play.Frames(2);
		Assert.True(kitchen.IsDestroyed());
		int elapsed = task.m_TimeElapsed;
		Play.FastForward(60);
		Assert.Equal(elapsed, task.m_TimeElapsed); // production has stopped

		// The expected repair time scales the level-1 repair seconds by the share of health
		// missing, truncated to int. For example, 600 s at 10 of 100 HP gives 600 × 0.9 = 540.
		int repairSeconds = (int)(EconomyDatabase.Instance().GetEntry("Kitchen", 1).m_RepairTimeSeconds * (1f - kitchen.GetHP() / kitchen.GetMaxHP()));
		OpenRepair(kitchen);
		Assert.Equal(repairSeconds, kitchen.GetSecondsRequiredForFullRepair());
		// Free villagers are counted first so the repairer's leaving and return can be checked:
		// one fewer during the repair, the same count after it.
		int free = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
		Play.Button(902);
		Assert.True(kitchen.IsBeingRepaired());
		// Once the repair starts, the menu goes back to crafting, the page the repair was opened
		// from.
		Assert.Equal("Crafting", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(free - 1, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());

		int total = kitchen.GetRepairTimeLeft();
		for (int i = 0; i < 3000 && kitchen.GetRepairTimeLeft() == total; i++)
		{
			Play.FastForward(1); // the repairer walks over; the repair starts when they arrive
		}
		// After the timer starts, a full total more is played, which runs a few seconds past the
		// repair's end.
		Play.FastForward(total);
		Assert.False(kitchen.IsBeingRepaired());
		Assert.Equal(kitchen.GetMaxHP(), kitchen.GetHP());
		Assert.False(kitchen.IsDestroyed());
		Assert.Equal(free, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
		elapsed = task.m_TimeElapsed;
		Play.FastForward(30);
		// The window of 30 to 35 allows a few seconds of slack in where the fast-forward lands.
		Assert.InRange(task.m_TimeElapsed, elapsed + 30, elapsed + 35); // production runs again
	}

	[Fact]
	public void ARepairDoesNotStartWithoutAFreeVillager()
	{
		Sandbox.Run(typeof(CraftingJobsTests), nameof(ARepairDoesNotStartWithoutAFreeVillagerBody));
	}

	void ARepairDoesNotStartWithoutAFreeVillagerBody()
	{
		// This test boots directly rather than through StartGameAtLevel, so no XP is set and no
		// level-up screen needs closing.
		GameConfig.TUTORIAL_ENABLED = false;
		Sandbox.NewSaveFolder();
		Sandbox.Boot();
		CraftingBuilding kitchen = Play.Find<CraftingBuilding>("Kitchen");
		Building.DamageAllBuildings(50f);
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		// Every free villager is sent to harvest the forest, so none is left for the repair.
		people.AllocatePeople(people.GetAvailablePeopleCount(), Play.Find<Building>("Forest"), PeopleManager.Person.BuildingAllocationReason.eHarvesting);

		OpenCrafting(kitchen);
		OpenRepair(kitchen);
		SVGResource view = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDRepair").GetSVGResource();
		// The repair page already says no people are available before anything is pressed.
		Assert.Equal(DictionaryManager.Instance().GetDictionary().GetPhrase("NoPeopleAvailable"), view.FindText("Label").GetText());

		Play.Button(902);
		Assert.False(kitchen.IsBeingRepaired());
		Assert.Equal("Repair", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button(901); // back to where the player came from
		Assert.Equal("Crafting", MenuRoot.Instance().GetCurrentMenuName());
		// Health is still 50, so nothing was repaired.
		Assert.Equal(50f, kitchen.GetHP());
	}

	/// <summary>Opens the build menu on a tab and taps the upgrade button of a building's row (it must be shown).</summary>
	static void OpenUpgradeFromBuildMenu(int tab, string building)
	{
		Play.Button((int)MenuLayerHUDBuildMenu.MenuAction.eOpen);
		// Only tab 1 switches tabs. Any other value stays on the tab the menu opens on, which the
		// store test uses with 0.
		if (tab == 1)
		{
			Play.Button((int)MenuLayerHUDBuildMenu.MenuAction.eTabBG2);
		}
		Play.Frames(30);
		MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDBuildMenu");
		SVGEntity button = BuildMenuRow(building).Find<SVGEntity>("UpgradeButton_NULL");
		Assert.True(button.IsVisible(), "no upgrade button");
		Play.TapView(layer, button);
		Play.Frames(30);
		// The method ends with the Upgrade page current, so callers can read MenuLayerHUDUpgrade
		// at once.
		Assert.Equal("Upgrade", MenuRoot.Instance().GetCurrentMenuName());
	}

	/// <summary>A level 1 workshop, placed as a loaded save places it (the default world has none).</summary>
	static CraftingBuilding LoadWorkshop()
	{
		// Newtonsoft accepts the single-quoted JSON. The fields give the type, a grid position,
		// level 1 and a confirmed placement. The cast below throws if the loaded building is not a
		// CraftingBuilding.
		Building workshop = GameWorld.GetInstance().LoadBuildingFromJSON(
			Newtonsoft.Json.Linq.JObject.Parse("{ 'DatabaseID': 'Workshop', 'XPos': 4, 'ZPos': 10, 'level': 1, 'PlacementConfirmed': true }"));
		Play.Frames(5);
		return (CraftingBuilding)workshop;
	}

	/// <summary>The build menu row that shows the building.</summary>
	static SVGEntity BuildMenuRow(string building)
	{
		SVGResource view = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDBuildMenu").GetSVGResource();
		string name = DictionaryManager.Instance().GetDictionary().GetPhrase(building);
		// Rows are named Row0, Row1 and so on. The scan stops at the first missing number and
		// matches each row's ItemName against the localised building name.
		for (int i = 0; view.Find("Row" + i) != null; i++)
		{
			if (view.Find("Row" + i).Find<SVGText>("ItemName").GetText() == name)
			{
				return view.Find("Row" + i);
			}
		}
		Assert.Fail("no row for " + building);
		// Assert.Fail throws, so this return is never reached, but C# still needs one on every
		// path.
		return null;
	}

	/// <summary>Taps the selected building's "Repair" context button and lets the repair page come up.</summary>
	static void OpenRepair(Building building)
	{
		// The numbering is the same as for the upgrade-complete button: 301 plus the 'Repair'
		// entry's index among the context buttons. Both callers open the crafting menu first,
		// which leaves the kitchen selected.
		Play.Button(301 + building.GetContextButtons().FindIndex(b => b.m_ID == "Repair"));
		Play.Frames(10);
		Assert.Equal("Repair", MenuRoot.Instance().GetCurrentMenuName());
	}

	/// <summary>Boots a new game (tutorial off) at the XP given, the level-up screen closed; returns the kitchen.</summary>
	static CraftingBuilding StartGameAtLevel(int xp, bool newFolder = true)
	{
		GameConfig.TUTORIAL_ENABLED = false;
		if (newFolder)
		{
			Sandbox.NewSaveFolder();
		}
		Sandbox.Boot();
		// Setting Xp right after boot raises a level-up screen. The assert requires that screen,
		// and the next button closes it before the kitchen is returned.
		Economy.Instance().Xp = xp;
		Play.Frames(10);
		Assert.Equal("LevelUp", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button(701);
		Play.Frames(10);
		return Play.Find<CraftingBuilding>("Kitchen");
	}

	/// <summary>Taps the building and lets the crafting menu and its recipe cards slide in.</summary>
	static void OpenCrafting(CraftingBuilding building)
	{
		Play.Tap(building);
		Play.Frames(30);
		Assert.Equal("Crafting", MenuRoot.Instance().GetCurrentMenuName());
	}

	/// <summary>
	/// Drags the recipe card in the given row out of the list (leftwards, which the menu takes as a
	/// drag rather than a scroll) and drops it on the queue.
	/// </summary>
	static void DragRecipeToQueue(int row)
	{
		MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDCrafting");
		SVGResource view = layer.GetSVGResource();
		// Positions are taken from the views on screen, so the drag follows the layout. It starts
		// on the card's icon, passes a point 60 left and 30 off, and always drops on the Queue0
		// view; new tasks are added after the existing ones.
		Vector3 card = Play.ScreenPos(layer, view.Find("Recipe" + row).Find<SVGEntity>("RecipeIcon"));
		Play.Drag(card, card + new Vector3(-60, 30, 0), Play.ScreenPos(layer, view.Find("Queue0")));
		Play.Frames(5);
	}

	/// <summary>
	/// Steps one frame at a time, up to 3000 frames, until the task's m_AWorkerHasArrived flag is
	/// set, and fails with a message if it never is. A task already reached returns at once.
	/// </summary>
	static void WaitForWorker(CraftingTask task)
	{
		for (int i = 0; i < 3000 && !task.m_AWorkerHasArrived; i++)
		{
			Play.Frames(1);
		}
		Assert.True(task.m_AWorkerHasArrived, "no worker reached the building");
	}

	/// <summary>Taps the item the HUD shows over a building with something to collect.</summary>
	static void TapHarvestItem(Building building)
	{
		MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDProgressIndicators");
		// The harvest items are read from the layer's non-public m_HarvestItems field by
		// reflection. The item for the building is matched by reference, and Find gives null when
		// there is none, which NotNull then reports.
		var items = (System.Collections.Generic.List<MenuLayerHUDProgressIndicators.HarvestItem>)typeof(MenuLayerHUDProgressIndicators)
			.GetField("m_HarvestItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layer);
		MenuLayerHUDProgressIndicators.HarvestItem item = items.Find(i => i.m_Building == building);
		Assert.NotNull(item);
		Play.TapView(layer, item.m_Button);
	}
}
