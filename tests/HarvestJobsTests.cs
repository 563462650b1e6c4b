/*
 * Plays harvest jobs through the real menus: crews are sent to the field, well, forest and fishing
 * spot, then carry the yield to the store, where a tap on the pile claims it. Bodies run under
 * Sandbox.Run and share a few helpers. ReachXp unlocks levels, Workers lists who is allocated to a
 * building, PendingCount and ClaimAtStore read and collect the store's pending piles, WaitUntil
 * polls a condition in half-second steps, and SavedAmount reads a count back from the save file.
 * Two tests check the menus that list stock and tools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Harvesting (field, water source), fishing, carrying to the store and claiming,
/// the storehouse and the tool shed.
/// </summary>
public class HarvestJobsTests
{
	[Fact]
	public void HarvestSpendsWaterSendsTheCrewAndATapClaimsTheYieldWithXp()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(HarvestBody));
	}

	void HarvestBody()
	{
		Sandbox.NewGame();
		ReachXp(50); // level 2: sowing the field unlocks
		Economy eco = Economy.Instance();
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		HarvestableBuilding field = Play.Find<HarvestableBuilding>("Field");
		// Water, free people and XP are read first so costs and rewards can be checked as
		// differences, once after the harvest starts and again after the claim.
		int water = eco.GetResourceAmount("Water");
		int free = people.GetAvailablePeopleCount();
		int xp = eco.Xp;

		Play.Tap(field); // its only action opens the harvest menu
		Assert.Equal("Harvest", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eTwo); // two people
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest); // harvest

		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
		Assert.Equal(water - 4, eco.GetResourceAmount("Water")); // WaterQ2
		Assert.Equal(free - 2, people.GetAvailablePeopleCount());
		Assert.Equal(210, field.GetHarvestTimeLeft()); // Mins2 = 3.5

		// The clock jumps only after a worker is at the field, with up to 60 s allowed for the
		// walk.
		WaitUntil(() => Workers(field).Exists(p => p.IsAtAllocatedBuilding()), 60);
		Play.FastForward(210);
		Assert.False(field.IsHarvesting());
		// The field stops harvesting right after the 210 s, but the carrots reach the store only
		// when the carriers walk back, hence a second wait.
		WaitUntil(() => PendingCount("Carrot") == 8, 60); // Q2, carried back by both

		ClaimAtStore("Carrot");
		Assert.Equal(8, eco.GetResourceAmount("Carrot"));
		Assert.False(Store.GetInstance().GetPendingResources().ContainsKey("Carrot"));
		Assert.True(eco.Xp > xp, "claiming gave no XP");
		// Claiming frees both workers, so the free count is back to its starting value.
		Assert.Equal(free, people.GetAvailablePeopleCount());
	}

	[Fact]
	public void FishingTakesTheCrewOutByBoatAndYieldsFish()
	{
		// The folder is not created here but inside FishingBody, just before the save is copied
		// into it.
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(HarvestJobsTests), nameof(FishingBody), folder);
		Sandbox.Run(typeof(HarvestJobsTests), nameof(FishingReloadBody), folder);
	}

	void FishingBody(string folder)
	{
		Sandbox.NewGame();
		ReachXp(150); // level 3: fishing unlocks
		Economy eco = Economy.Instance();
		// A fishing rod is added so the trip is not refused for lack of a tool; berries are the
		// consumable the trip spends.
		eco.ModifyResourceAmount("FishingRod", 1, false);
		FishingSpot spot = Play.Find<FishingSpot>("FishingSpot");
		FishingBoat boat = FishingBoat.GetInstance();
		int berries = eco.GetResourceAmount("Berries");

		// Pan the camera down to the shore, then tap the spot.
		for (int i = 0; i < 4; i++)
		{
			Play.Drag(new Vector3(512, 150, 0), new Vector3(512, 400, 0), new Vector3(512, 650, 0));
		}
		Play.Tap(spot);
		Assert.Equal("Harvest", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eTwo);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);

		Assert.Equal(berries - 2, eco.GetResourceAmount("Berries")); // the consumable
		Assert.Equal(165, spot.GetHarvestTimeLeft());
		// The boat must reach the spot (up to 30 s) and a worker must be there (up to 10 s more)
		// before the save, so the saved game has the boat out.
		WaitUntil(() => boat.GetState() == FishingBoat.BoatState.eAtFishingSpot, 30);
		WaitUntil(() => Workers(spot).Exists(p => p.IsAtAllocatedBuilding()), 10);
		// A copy of the game saved while the boat is out, for the reload below.
		GameWorld.GetInstance().ForceSaveNow();
		Directory.CreateDirectory(folder);
		// Every file directly in the live data folder is copied, so FishingReloadBody can load
		// this exact state from the folder.
		foreach (string file in Directory.GetFiles(Application.persistentDataPath))
		{
			File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
		}
		// Two waypoints joined to nothing just behind the boat: it takes them on its way home and
		// then goes on, not back and forth between them.
		Vector3 behind = new Vector3(boat.transform.position.x, 0, boat.transform.position.z - 0.5f);
		new GameObject("WaypointA", typeof(BoatWaypoint)).transform.position = behind;
		new GameObject("WaypointB", typeof(BoatWaypoint)).transform.position = behind + new Vector3(0, 0, -1);
		Play.FastForward(165);

		// The boat rows back; until it is on shore no new fishing trip is offered.
		Assert.Equal(FishingBoat.BoatState.eReturningToShore, boat.GetState());
		Assert.DoesNotContain(spot.GetContextButtons(), b => b.m_ID == "GoFishing");
		// Two people bring six fish. The pile appears after the boat lands, and by then the boat
		// must be on shore with GoFishing offered again.
		WaitUntil(() => PendingCount("Fish") == 6, 60); // Q2
		Assert.Equal(FishingBoat.BoatState.eOnShore, boat.GetState());
		Assert.Contains(spot.GetContextButtons(), b => b.m_ID == "GoFishing");
		for (int i = 0; i < 4; i++)
		{
			Play.Drag(new Vector3(512, 650, 0), new Vector3(512, 400, 0), new Vector3(512, 150, 0)); // back to the camp
		}
		ClaimAtStore("Fish");
		Assert.Equal(6, eco.GetResourceAmount("Fish"));
	}

	/// <summary>A game loaded while its boat is out puts the boat at the spot, where it waits before it drifts.</summary>
	void FishingReloadBody(string folder)
	{
		GameConfig.TUTORIAL_ENABLED = false;
		Application.SetPersistentDataPath(folder);
		// The data path points at the copied save before the Game object is created, so the game
		// that starts up loads the fishing state.
		new GameObject("Game").AddComponent<Game>();
		// Frames run until the loaded spot has the boat put out to it, then a few more.
		for (int i = 0; i < 3000 && (FishingBoat.GetInstance() == null || FishingBoat.GetInstance().GetState() != FishingBoat.BoatState.eAtFishingSpot); i++)
		{
			// Each EngineHost.Step advances one frame. The cap of 3000 stops the loop if the boat
			// never arrives, and the assert below then fails.
			EngineHost.Step();
		}
		FishingSpot spot = Play.Find<FishingSpot>("FishingSpot");
		FishingBoat boat = FishingBoat.GetInstance();
		Play.Frames(5);
		Assert.Equal(FishingBoat.BoatState.eAtFishingSpot, boat.GetState());
		Vector3 offset = boat.transform.position - spot.transform.position;
		// Only x and z are compared, so any height difference is ignored. A horizontal shift of
		// 0.01 or more after five frames means the boat left at once.
		Assert.True(new Vector2(offset.x, offset.z).magnitude < 0.01f, "the boat left the spot at once: " + offset);
	}

	[Fact]
	public void StorehouseListsTheStockAndRecyclingAnItemRemovesItAndSaves()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(StorehouseBody));
	}

	void StorehouseBody()
	{
		Sandbox.NewGame();
		Economy eco = Economy.Instance();
		Play.Tap(Store.GetInstance());
		Play.Seconds(2);
		Assert.Equal("StoreHouse", MenuRoot.Instance().GetCurrentMenuName());
		MenuLayerHUDStoreHouse menu = (MenuLayerHUDStoreHouse)MenuRoot.Instance().GetMenuLayer("MenuLayerHUDStoreHouse");
		// A new game stores exactly these four kinds, in this order, and uses 50 of its 100
		// spaces.
		Assert.Equal(new List<string> { "Berries", "Stone", "Water", "Wood" }, MenuLayerHUDStoreHouse.GetReourcesStored());
		Assert.Equal("50 / 100", menu.GetSVGResource().FindText("InventorySpace").GetText());
		Jet.SVG.SVGEntity stone = menu.GetResourceCard("Stone");
		// Stone starts at 10. Tapping its icon opens the recycle popout, and confirming removes
		// one, leaving 9 in both the economy and the card's text.
		Assert.Equal("10", stone.Find<Jet.SVG.SVGText>("Item0_Count").GetText());

		Play.TapView(menu, stone.Find<Jet.SVG.SVGImage>("Item0_Icon"));
		WaitUntil(menu.IsShowingRecyclePopout, 2);
		Play.Button((int)MenuLayerHUDStoreHouse.MenuAction.eRecycleConfirm);
		Assert.Equal(9, eco.GetResourceAmount("Stone"));
		Assert.Equal("9", menu.GetResourceCard("Stone").Find<Jet.SVG.SVGText>("Item0_Count").GetText());

		// The save file is polled for up to 15 s until it records 9 stone, showing that recycling
		// leads to a save.
		WaitUntil(() => SavedAmount("Stone") == 9, 15);
	}

	[Fact]
	public void ToolShedListsTheToolsWithTheirCounts()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(ToolShedBody));
	}

	void ToolShedBody()
	{
		Sandbox.NewGame();
		Play.Tap(Play.Find<ToolShed>("ToolShed"));
		Play.Seconds(2);
		Assert.Equal("ToolShed", MenuRoot.Instance().GetCurrentMenuName());
		MenuLayerHUDToolShed menu = (MenuLayerHUDToolShed)MenuRoot.Instance().GetMenuLayer("MenuLayerHUDToolShed");
		List<string> shown = new List<string>();
		foreach (MenuOptionToolShedRow row in menu.FindScrollPanel("Tools_Null").GetMenuOptions<MenuOptionToolShedRow>())
		{
			// Each row of the Tools_Null scroll panel is read as 'id count', so the list follows
			// the panel's row order.
			shown.Add(row.ResourceId + " " + row.m_Root.Find<Jet.SVG.SVGText>("VAR:Qty").GetText());
		}
		Assert.Equal(new List<string> { "Axe 2", "BluntAxe 0", "Spade 1", "Scythe 0" }, shown); // the first four rows
	}

	[Fact]
	public void AFullStoreTakesWhatFitsLeavesTheRestPendingAndSaysSo()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(FullStoreBody));
	}

	void FullStoreBody()
	{
		Sandbox.NewGame();
		Economy eco = Economy.Instance();
		eco.ModifyResourceAmount("Wood", 48, false); // 98 of 100 used
		int told = 0;
		// Counts each 'strful' event raised during the test; the final assert needs at least one.
		EventManager.Instance().RegisterForEvent(o => told++, "strful");
		HarvestableBuilding well = Play.Find<HarvestableBuilding>("Well");

		Play.Tap(well);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eThree); // three people, 4 water each
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		WaitUntil(() => Workers(well).Exists(p => p.IsAtAllocatedBuilding()), 60);
		// Once a worker has arrived, 96 s finish the three-person trip, and the 12 water (three
		// carriers at 4 each) then reach the store.
		Play.FastForward(96);
		WaitUntil(() => PendingCount("Water") == 12, 60);

		ClaimAtStore("Water");
		// The store had 98 of 100 used, so only 2 of the 12 fit. Water rises from the new game's
		// 15 to 17, and 10 stay pending.
		Assert.Equal(17, eco.GetResourceAmount("Water"));
		Assert.True(eco.IsStoreFull());
		Assert.Equal(10, PendingCount("Water"));
		Assert.True(told > 0, "the full store was not announced");
	}

	[Fact]
	public void SeventeenKindsOfGoodsWaitAtTheStoreAtOnce()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(ManyKindsBody));
	}

	void ManyKindsBody()
	{
		Sandbox.NewGame();
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		people.CreatePeople(2); // seventeen villagers
		Play.Seconds(2);
		string[] kinds = { "Wood", "Water", "Stone", "Berries", "Mushroom", "Carrot", "Wheat", "Pumpkin", "Fish",
			"Plank", "Bread", "Stew", "PumpkinPie", "Axe", "BluntAxe", "Spade", "Scythe" };
		for (int i = 0; i < kinds.Length; i++)
		{
			// Person i carries one unit of kind i, so the people list must hold at least
			// seventeen; each then walks to the store with its load.
			people.GetAllPeople()[i].SetCaryingResource(kinds[i], 1); // as a finished harvest hands it over
		}
		WaitUntil(() => Store.GetInstance().GetPendingResources().Count == kinds.Length, 120); // the seventeenth shares a spot
	}

	[Fact]
	public void AHarvestPaysTheResourceOfTheSeasonItWasStartedIn()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(SeasonBody));
	}

	void SeasonBody()
	{
		Sandbox.NewGame();
		ReachXp(50);
		HarvestableBuilding field = Play.Find<HarvestableBuilding>("Field");
		Play.Tap(field);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eOne);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest); // spring: carrots
		Play.FastForward(7 * 86400); // summer comes while the worker walks there (the harvest waits)
		Assert.Equal(WeatherManager.Season.eSummer, WeatherManager.Instance().GetCurrentSeason());
		// The field still counts as harvesting while it waits for its worker.
		Assert.True(field.IsHarvesting());

		WaitUntil(() => Workers(field).Exists(p => p.IsAtAllocatedBuilding()), 60);
		// 240 s is a one-person sowing. The pile must hold 4 carrots, the spring crop, even though
		// summer has come.
		Play.FastForward(240);
		WaitUntil(() => Store.GetInstance().GetPendingResources().Count > 0, 60);
		Assert.Equal(4, PendingCount("Carrot"));
	}

	[Fact]
	public void HarvestIsRefusedWithoutTheToolAndOffersAnExchangeWhenShortOfWater()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(RefusedBody));
	}

	void RefusedBody()
	{
		Sandbox.NewGame();
		ReachXp(50);
		Economy eco = Economy.Instance();
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		HarvestableBuilding field = Play.Find<HarvestableBuilding>("Field");
		int free = people.GetAvailablePeopleCount();

		// Without the spade the harvest is refused with a popup: no water is spent and the field
		// stays idle.
		eco.ModifyResourceAmount("Spade", -1, false);
		Play.Tap(field);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eOne);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"), "no popup about the missing spade");
		Assert.False(field.IsHarvesting());
		Assert.Equal(15, eco.GetResourceAmount("Water"));
		Play.Button(10001);
		Play.Seconds(1);

		eco.ModifyResourceAmount("Spade", 1, false);
		// Water drops from 15 to 1, too little for even one person, so the second try offers an
		// exchange instead.
		eco.ModifyResourceAmount("Water", -14, false);
		Play.TapWorld(new Vector3(0, 0, -15)); // bare ground: deselect
		Play.Seconds(1);
		Play.Tap(field);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eOne);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"), "no exchange offered for the missing water");
		Assert.False(field.IsHarvesting());
		Assert.Equal(1, eco.GetResourceAmount("Water"));
		// Neither refusal allocated anyone.
		Assert.Equal(free, people.GetAvailablePeopleCount());
	}

	[Fact]
	public void TheHarvestMenuOffersPeopleFreedWhileItIsOpen()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(FreedWhileOpenBody));
	}

	void FreedWhileOpenBody()
	{
		Sandbox.NewGame();
		ReachXp(50);
		PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
		foreach (string id in new[] { "Well", "Forest", "Rocks" }) // five each: nobody left
		{
			Play.Seconds(1);
			Play.Tap(Play.Find<HarvestableBuilding>(id));
			Play.Seconds(1);
			if (id == "Forest")
			{
				Play.Button(301); // chop wood
			}
			Play.Button((int)MenuLayerHUDHarvest.MenuAction.eFive);
			Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		}
		HarvestableBuilding well = Play.Find<HarvestableBuilding>("Well");
		WaitUntil(() => Workers(well).Exists(p => p.IsAtAllocatedBuilding()), 60);
		// Five people at the well finish in 72 s, and then 20 water (five carriers at 4 each) must
		// be pending.
		Play.FastForward(72);
		WaitUntil(() => PendingCount("Water") == 20, 60);
		// Nobody is free while the well's water waits unclaimed.
		Assert.Equal(0, people.GetAvailablePeopleCount());

		HarvestableBuilding field = Play.Find<HarvestableBuilding>("Field");
		Play.Tap(field);
		Play.Seconds(1);
		ClaimAtStore("Water"); // the water carriers are free again, the menu still open
		Assert.Equal("Harvest", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eThree);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		// Choosing three works only if the open menu counts the carriers freed by the claim; three
		// workers must end up on the field.
		Assert.True(field.IsHarvesting(), "the freed people could not be chosen");
		Assert.Equal(3, Workers(field).Count);
	}

	// A villager allocated to a harvest walks there and carries the
	// yield to the store.
	[Fact]
	public void AVillagerWalksToItsHarvestAndCarriesTheYieldToTheStore()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(VillagerBody));
	}

	void VillagerBody()
	{
		Sandbox.NewGame();
		HarvestableBuilding well = Play.Find<HarvestableBuilding>("Well");
		int returned = 0;
		// Counts each 'hvstret' event; exactly one must fire for the single carrier.
		EventManager.Instance().RegisterForEvent(o => returned++, "hvstret");
		Play.Tap(well);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eOne);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
		// The only worker allocated to the well is taken right after the harvest starts, while it
		// is still on its way.
		PeopleManager.Person person = Workers(well)[0];
		AICharacter character = person.m_AICharacter;
		Assert.False(person.IsAtAllocatedBuilding());

		WaitUntil(person.IsAtAllocatedBuilding, 60);
		Play.FastForward(120);
		// Once the 120 s harvest ends, the person is no longer allocated to the well and carries
		// the 4 water toward the store.
		Assert.Null(person.GetAllocatedBuilding());
		Assert.Equal("Water", person.GetCaryingResourceID());
		Assert.Equal(4, person.GetCaryingResourceAmount());

		// The pending pile, the event count and the carrier standing at the store are all checked
		// once the water arrives.
		WaitUntil(() => PendingCount("Water") == 4, 60);
		Assert.Equal(1, returned);
		Assert.True(Store.GetInstance().IsCharacterAtBuilding(character), "the carrier is not at the store");
	}

	// A harvest action's time per crew size (and season bonus).
	[Fact]
	public void AHarvestActionsTimeFollowsTheCrewSizeAndTheSeason()
	{
		Sandbox.Run(typeof(HarvestJobsTests), nameof(TimeBody));
	}

	void TimeBody()
	{
		Sandbox.NewGame();
		HarvestAction sow = HarvestDatabase.Instance().GetAction("SowField");
		float[] expected = { 240, 210, 180, 150, 120 }; // Mins1-5
		// Each extra person takes 30 s off sowing, from 240 s for one person to 120 s for five.
		for (int crew = 1; crew <= 5; crew++)
		{
			Assert.Equal(expected[crew - 1], sow.GetSecondsToComplete(crew));
		}
		Play.FastForward(7 * 86400); // summer
		// Assert.Equal's third argument compares the values rounded to 3 decimal places.
		Assert.Equal(96f, HarvestDatabase.Instance().GetAction("GatherBerries").GetSecondsToComplete(1), 3); // 20% summer bonus
		Assert.Equal(120f, HarvestDatabase.Instance().GetAction("FetchWater").GetSecondsToComplete(1), 3); // its bonus is spring's
	}

	// ---------------------------------------------------------------------------------------

	static void ReachXp(int xp)
	{
		Economy.Instance().AwardXP(xp);
		// One second lets the level-up screen appear before it is closed, and another lets it go.
		Play.Seconds(1);
		Play.Button(701); // close the level-up screen
		Play.Seconds(1);
	}

	/// <summary>
	/// Lists every person whose allocated building is this one, in the people manager's order; the
	/// list is empty when nobody is allocated.
	/// </summary>
	static List<PeopleManager.Person> Workers(Building building)
	{
		return GameWorld.GetInstance().GetPeopleManager().GetAllPeople().FindAll(p => p.GetAllocatedBuilding() == building);
	}

	/// <summary>
	/// Returns the count in the store's pending pile for the resource, or 0 when no pile exists, so
	/// waits can poll before anything arrives.
	/// </summary>
	static int PendingCount(string resource)
	{
		Store.PendingResources pending;
		return Store.GetInstance().GetPendingResources().TryGetValue(resource, out pending) ? pending.GetCount() : 0;
	}

	/// <summary>Taps the resource shown over the store, then lets the XP fly to the HUD.</summary>
	static void ClaimAtStore(string resource)
	{
		// The tap lands 2 units above the pile's position. The dictionary indexer throws if there
		// is no pile for the resource.
		Play.TapWorld(Store.GetInstance().GetPendingResources()[resource].m_Position + new Vector3(0, 2, 0));
		Play.Seconds(4);
	}

	/// <summary>
	/// Checks the condition, then plays half a second, until the condition holds or the time runs
	/// out; 60 s allows at most 120 steps. The condition is checked once more for the assert, so it
	/// must still hold after the last step.
	/// </summary>
	static void WaitUntil(Func<bool> condition, float seconds)
	{
		for (float t = 0; t < seconds && !condition(); t += 0.5f)
		{
			Play.Seconds(0.5f);
		}
		Assert.True(condition(), "timed out");
	}

	/// <summary>
	/// Reads a resource's count straight from the save file; -1 means there is no save file or no
	/// entry for the resource. The first line is skipped and the rest parsed as JSON (with no
	/// newline, IndexOf gives -1 and the whole text is parsed). The Economy block is found by its
	/// optimised id, and the ResourceIDs and ResourceCount arrays are matched by position.
	/// </summary>
	static int SavedAmount(string resource)
	{
		string path = GameWorld.GameDefaultSavePath();
		if (!File.Exists(path))
		{
			return -1;
		}
		string text = File.ReadAllText(path);
		JObject save = JObject.Parse(text.Substring(text.IndexOf('\n') + 1));
		JToken economy = save[SaveGameFormat.GetOptimisedID("Economy")];
		JArray ids = (JArray)SaveGameFormat.GetProperty(economy, "ResourceIDs");
		JArray counts = (JArray)SaveGameFormat.GetProperty(economy, "ResourceCount");
		for (int i = 0; i < ids.Count; i++)
		{
			if ((string)ids[i] == resource)
			{
				return (int)counts[i];
			}
		}
		return -1;
	}
}
