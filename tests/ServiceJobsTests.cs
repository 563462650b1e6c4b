/*
 * Each [Fact] hands one or more body methods to Sandbox.Run, which runs them in a fresh copy of
 * the game, so no static state carries over from another test. Bodies drive the game through
 * numbered buttons, HUD widgets, taps and frame or second waits, and then read back the economy,
 * menus, profile and the save file. Tests that check persistence pass a single temp folder to two
 * or three bodies in turn, so a later body sees only what an earlier one wrote to disk. The
 * helpers at the end start the game, raise XP, start a harvest, read store slots and the saved
 * Economy block, and override settings.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using DeltaDNA;
using Jet.SVG;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The store and purchases, rewarded adverts, settings and language, inbox and
/// sign-in, the rate-app prompt, saving and loading.
/// </summary>
public class ServiceJobsTests
{
	// ---- Store ----

	[Fact]
	public void StoreListsTheProductsAndOnlyAPaidPurchaseAwardsPremiumSunshineAndSaves()
	{
		// nameof keeps the name in step with the reflection lookup in Sandbox.Run, which rethrows
		// an exception from the body as itself.
		Sandbox.Run(typeof(ServiceJobsTests), nameof(StoreBody));
	}

	void StoreBody()
	{
		Start();
		// The balance is taken after boot so the checks below compare against it rather than a
		// fixed starting amount.
		int premium = Economy.Instance().Premium;

		Play.Button(102);
		Play.Frames(10);
		Assert.Equal("IAP", MenuRoot.Instance().GetCurrentMenuName());
		// The rows of Data/IAP.txt (read through CSVRow) in file order, priced by the store.
		string[] quantities = { "50", "300", "20" };
		for (int i = 0; i < quantities.Length; i++)
		{
			Assert.True(Play.View("MenuLayerIAP", "IAP" + i).IsVisible());
			Assert.Equal(quantities[i], SlotText(i, "IAP_Qty"));
			Assert.Equal(StandInStore.PriceString, SlotText(i, "IAP_Price"));
		}
		// A fourth slot stays hidden because only three products are listed.
		Assert.False(Play.View("MenuLayerIAP", "IAP3").IsVisible());
		Assert.False(SlotEntity(0, "IAP_Badge").IsVisible());
		Assert.Equal("Best value", SlotText(1, "IAP_BadgeText"));
		Assert.False(SlotEntity(1, "IAP_Sunshine").IsVisible());
		Assert.Equal("72hrs", SlotText(2, "IAP_SunshineTime"));

		// Unpaid: the stand-in store declines, nothing is awarded.
		Play.Button(1112);
		Assert.Equal(premium, Economy.Instance().Premium);
		Assert.False(WeatherManager.Instance().IsIAPSunshine());

		StandInStore.PayNextPurchases = true;
		Play.Button(1112);
		Assert.Equal(premium + 20, Economy.Instance().Premium);
		Assert.True(WeatherManager.Instance().IsIAPSunshine());
		// The file is read at once, so the purchase itself must already have written the economy
		// to disk.
		Assert.Equal(premium + 20, (int)SavedEconomy()["Premium"]);
		Assert.Equal("transaction", DDNA.Instance.RecordedEvents[DDNA.Instance.RecordedEvents.Count - 1].Name);

		Play.Button(1101);
		Play.Frames(10);
		Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
	}

	// ---- Rewarded adverts ----

	[Fact]
	public void PopupsOfferNoAdvertWhileNoProviderIsReadyAndTheFallbackAdvertOnlyCountsAReward()
	{
		Sandbox.Run(typeof(ServiceJobsTests), nameof(AdvertsBody));
	}

	void AdvertsBody()
	{
		Start();
		ReachXp(150); // level 3: the advert XP level
		AdvertisingManager adverts = AdvertisingManager.Instance();
		HarvestableBuilding well = Play.Find<HarvestableBuilding>("Well");
		Harvest(well);
		// The well must be harvesting for the speed-up popup, and its cost, to exist.
		Assert.True(well.IsHarvesting());
		Play.Tap(well);
		Play.Frames(10);
		Play.Button(301); // SpeedUp

		// Level, cost band and daily count allow it, but no provider is ready: no advert.
		MenuLayerSpeedUpPopup speedUp = (MenuLayerSpeedUpPopup)MenuRoot.Instance().GetMenuLayer("MenuLayerSpeedUpPopup");
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSpeedUpPopup"));
		Assert.InRange(speedUp.GetCost(), 2, 20);
		Assert.False(Play.View("MenuLayerSpeedUpPopup", "AdvertButton").IsVisible());
		// Pressing 10002 here starts no advert and counts none toward today's total.
		Play.Button(10002);
		Assert.False(adverts.IsShowingAdvert());
		Assert.Equal(0, adverts.GetNumAdvertsSeenToday());

		// The code's own fallback (the debug entry): a 3 s placeholder that swallows input, then
		// one unclaimed reward, which a popup without the advert option leaves alone.
		Jet.DebugMenu.Instance().GetEntry("ADVERTISING", "Show Default Advert").Invoke();
		Assert.True(adverts.IsShowingAdvert());
		// The press while the placeholder shows is swallowed, so the popup underneath stays open.
		Play.Button(10000);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSpeedUpPopup"));
		// 3.5 s covers the 3 s placeholder with half a second to spare.
		Play.Seconds(3.5f);
		Assert.False(adverts.IsShowingAdvert());
		Assert.Equal(1, adverts.GetNumUnclaimedRewards());
		Assert.Equal(1, adverts.GetNumAdvertsSeenToday());
		// The reward is counted but unclaimed, so the well is still harvesting and no speed-up has
		// been applied.
		Assert.True(well.IsHarvesting());
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSpeedUpPopup"));
		Play.Button(10000);

		// The exchange popup asks AdvertisingManager the same way.
		Economy.Instance().ModifyResourceAmount("Water", -Economy.Instance().GetResourceAmount("Water"), false);
		Harvest(Play.Find<HarvestableBuilding>("Field"));
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"));
		Assert.False(Play.View("MenuLayerExchangePopup", "AdvertButton").IsVisible());
		Play.Button(10002);
		Assert.False(adverts.IsShowingAdvert());
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"));
	}

	// ---- Settings and language ----

	[Fact]
	public void SettingsToggleAndChooseALanguageAndARestartKeepsThem()
	{
		// The folder is not created here; Start creates it in each body, and both bodies share it
		// so the second reads what the first saved.
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(ServiceJobsTests), nameof(SettingsBody), folder);
		Sandbox.Run(typeof(ServiceJobsTests), nameof(SettingsAfterRestartBody), folder);
	}

	void SettingsBody(string folder)
	{
		Start(folder);
		Play.HudWidget("Settings_Button");
		Assert.Equal("Settings", MenuRoot.Instance().GetCurrentMenuName());

		Play.Button(1305);
		Assert.True(AudioManager.Instance().IsMusicMuted());
		Assert.True(Play.View("MenuLayerHUDSettings", "Music_Off").IsVisible());
		Play.Button(1304);
		Assert.True(AudioManager.Instance().IsSFXMuted());

		// The loop checks that each button inverts whatever its category was, so it does not
		// depend on the defaults.
		var categories = new Dictionary<int, GameNotifications.Category>
		{
			{ 1310, GameNotifications.Category.eBuild }, { 1311, GameNotifications.Category.eUpgrade },
			{ 1312, GameNotifications.Category.eCraft }, { 1313, GameNotifications.Category.eHarvest },
			{ 1399, GameNotifications.Category.eReminder },
		};
		GameNotifications notifications = PlayerProfile.Instance().GameNotifications;
		foreach (var button in categories)
		{
			bool before = notifications.IsCategoryEnabled(button.Value);
			Play.Button(button.Key);
			Assert.Equal(!before, notifications.IsCategoryEnabled(button.Value));
		}
		// Idle_Text reads "Off" here and later turns into "Desligado" once the language changes.
		Assert.Equal("Off", Play.Text("MenuLayerHUDSettings", "Idle_Text"));

		// Analytics off: a toggle that records an event records nothing.
		int events = DDNA.Instance.RecordedEvents.Count;
		// While analytics is off, the music toggle records nothing. After analytics is turned back
		// on, one more toggle records exactly one event. Music has now been toggled three times
		// (mute, unmute, mute), so it ends muted.
		Play.Button(1308);
		Assert.True(Play.View("MenuLayerHUDSettings", "AnalyticsOff").IsVisible());
		Play.Button(1305);
		Assert.Equal(events, DDNA.Instance.RecordedEvents.Count);
		Play.Button(1308);
		Play.Button(1305);
		Assert.Equal(events + 1, DDNA.Instance.RecordedEvents.Count);
		Assert.True(AudioManager.Instance().IsMusicMuted());

		// While Credits is open the world camera is disabled, and returning to the settings
		// enables it again.
		Play.Button(1306);
		Assert.Equal("Credits", MenuRoot.Instance().GetCurrentMenuName());
		Assert.False(CameraController.GetInstance().GetCamera().enabled);
		Play.Button(1600);
		Play.Frames(10);
		Assert.Equal("Settings", MenuRoot.Instance().GetCurrentMenuName());
		Assert.True(CameraController.GetInstance().GetCamera().enabled);

		// The OpenURL line is checked in console output, and the finally block restores the
		// console even if the press throws.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			Play.Button(1307);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("OpenURL: " + SettingsDatabase.Instance().GetStringSetting("EXTERNAL_TERMS_AND_CONDITIONS"), log.ToString());

		Play.Button(1316);
		Assert.Equal("LanguageSelect", MenuRoot.Instance().GetCurrentMenuName());
		Play.Frames(10);
		// 1815 is 1810 + 5. As in LanguagesBody, that gives (Language)5, ePortuguese, and the
		// "portuguese" dictionary.
		Play.Button(1815);
		Assert.Equal(PlayerProfile.Language.ePortuguese, PlayerProfile.Instance().GetLanguage());
		Assert.Equal("portuguese", DictionaryManager.Instance().GetDictionary().GetLanguage());
		Assert.Equal("Desligado", Play.Text("MenuLayerHUDSettings", "Idle_Text"));
		Play.Button(1801);
		Play.Frames(10);
		Assert.Equal("Settings", MenuRoot.Instance().GetCurrentMenuName());
		// The 11 s wait below exceeds the 10 s autosave gap, so the save lands before the context
		// is unloaded.
		Assert.Equal("Language_Portuguese.png", ((SVGImage)Play.View("MenuLayerHUDSettings", "Flag")).GetTexturePath());

		Play.Button(1301);
		Play.Seconds(11); // leaving the settings asks for an autosave (world and profile)
	}

	void SettingsAfterRestartBody(string folder)
	{
		Start(folder);
		Assert.True(AudioManager.Instance().IsMusicMuted());
		Assert.True(AudioManager.Instance().IsSFXMuted());
		Assert.False(PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eReminder));
		// Analytics was toggled off and then on again, so the saved value is on.
		Assert.True(PlayerProfile.Instance().GetAnalyticsEnabled());
		Assert.Equal(PlayerProfile.Language.ePortuguese, PlayerProfile.Instance().GetLanguage());
		// The saved language is applied at boot, so its dictionary supplies the Portuguese phrase.
		Assert.Equal("Gemas", DictionaryManager.Instance().GetDictionary().GetPhrase("Premium"));
	}

	[Fact]
	public void EachLanguageButtonSelectsItsOwnDictionaryAndFlag()
	{
		Sandbox.Run(typeof(ServiceJobsTests), nameof(LanguagesBody));
	}

	void LanguagesBody()
	{
		Start();
		Play.HudWidget("Settings_Button");
		Play.Button(1316);
		Play.Frames(10);
		// "portuguese" appears twice because buttons 1815 and 1816 share one dictionary but show
		// different flags, Portuguese and Brazilian.
		string[] dictionaries = { "english", "french", "italian", "german", "spanish", "portuguese", "portuguese", "turkish", "russian", "arabic" };
		string[] flags = { "English", "French", "Italian", "German", "Spanish", "Portuguese", "Brazilian", "Turkish", "Russian", "Arabic" };
		for (int i = 0; i < dictionaries.Length; i++)
		{
			Play.Button(1810 + i);
			// The cast expects the enum order to match the button order, 1810 + i.
			Assert.Equal((PlayerProfile.Language)i, PlayerProfile.Instance().GetLanguage());
			Assert.Equal(dictionaries[i], DictionaryManager.Instance().GetDictionary().GetLanguage());
			Assert.Equal("Language_" + flags[i] + ".png", PlayerProfile.Instance().GetLanguageFlag());
		}
	}

	// ---- Inbox and sign-in ----

	[Fact]
	public void InboxShowsSignedOutAndTheMailSignInIsOfferedOnlyWhenEnabledAndGrantsNothing()
	{
		Sandbox.Run(typeof(ServiceJobsTests), nameof(InboxBody));
	}

	void InboxBody()
	{
		Start();
		int premium = Economy.Instance().Premium;
		Play.HudWidget("Inbox_Button");
		Assert.Equal("Inbox", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button(1210); // log in: the social stand-in never signs in
		Assert.True(Play.View("MenuLayerHUDInbox", "FBNotLoggedIn").IsVisible());
		Assert.True(Play.View("MenuLayerHUDInbox", "FBNoMessages").IsVisible());
		Assert.True(Play.View("MenuLayerHUDInbox", "FB_Login").IsVisible());
		// A signed-out inbox shows the gift button at half opacity.
		Assert.Equal(0.5f, Play.View("MenuLayerHUDInbox", "FB_Gift").GetOpacity());
		Play.Button(1201);
		Play.Frames(10);

		// The shipped settings keep the mail sign-in off, with the store in GBP.
		Assert.Equal("GBP", IAPManager.Instance().GetCurrencyLocale());
		Play.HudWidget("Settings_Button");
		Assert.False(Play.View("MenuLayerHUDSettings", "C4Mail").IsVisible());
		Play.Button(1301);
		Play.Frames(10);

		// The override is made before the settings page is reopened, so the page reads the new
		// value when it builds the C4Mail option.
		Setting("C4_LOGON_ENABLED", "true");
		Play.HudWidget("Settings_Button");
		Assert.True(Play.View("MenuLayerHUDSettings", "C4Mail").IsVisible());
		Play.Button(1314);
		// 2 s gives the web view time to appear.
		Play.Seconds(2);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<UniWebView>());
		Assert.StartsWith("https://", UnityEngine.Object.FindObjectOfType<UniWebView>().url); // the login page is not sent in clear
		// Opening the sign-in grants no premium currency.
		Assert.Equal(premium, Economy.Instance().Premium);
		Assert.True(PlayerProfile.Instance().IsC4LoginAvailable());

		// A tap outside the page's border closes it.
		Play.TapScreen(new Vector3(2, 2, 0));
		Assert.Null(UnityEngine.Object.FindObjectOfType<UniWebView>());
	}

	// ---- Rate app ----

	[Fact]
	public void RateAppIsAskedOnceFromItsLevelAndTheAnswerIsRemembered()
	{
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(ServiceJobsTests), nameof(RateAppBody), folder);
		Sandbox.Run(typeof(ServiceJobsTests), nameof(RateAppAfterRestartBody), folder);
	}

	void RateAppBody(string folder)
	{
		Start(folder);
		ReachXp(300); // level 4: below RATE_APP_MIN_XP_LEVEL
		// Below the minimum level the prompt stays idle, with no popup to dismiss.
		Assert.Equal(PlayerProfile.RateAppState.eIdle, PlayerProfile.Instance().GetRateAppState());

		ReachXp(500); // level 5
		// 2 s gives the prompt time to appear after the level-up page closes.
		Play.Seconds(2);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
		Assert.Equal("Enjoying the Camp?", Play.Text("MenuLayerGenericPopup", "Var:Title"));
		Play.Button(10002); // remind me later
		Play.Seconds(3);
		Assert.False(MenuRoot.Instance().IsPopupShown());
		// "Remind me later" keeps the state idle, which is why level 6 asks again.
		Assert.Equal(PlayerProfile.RateAppState.eIdle, PlayerProfile.Instance().GetRateAppState());

		ReachXp(800); // level 6 asks again
		Play.Seconds(2);
		Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
		Play.Button(10001); // don't ask me again
		// After "don't ask me again", reaching 1200 XP brings no prompt.
		ReachXp(1200);
		Play.Seconds(3);
		Assert.False(MenuRoot.Instance().IsPopupShown());
		Assert.Equal(PlayerProfile.RateAppState.eDisabled, PlayerProfile.Instance().GetRateAppState());
		// The 11 s wait lets the autosave write eDisabled before the context unloads.
		Play.Seconds(11);
	}

	void RateAppAfterRestartBody(string folder)
	{
		Start(folder);
		Assert.Equal(PlayerProfile.RateAppState.eDisabled, PlayerProfile.Instance().GetRateAppState());
	}

	// ---- Saving ----

	[Fact]
	public void TheWorldAutosavesAtMostEvery10SecondsARestartLoadsWorldAndProfileAndAChangedFileLoadsTheDefault()
	{
		string folder = Path.Combine(Path.GetTempPath(), "camp-tests", Guid.NewGuid().ToString("N"));
		Sandbox.Run(typeof(ServiceJobsTests), nameof(SavingBody), folder);
		Sandbox.Run(typeof(ServiceJobsTests), nameof(SavingAfterRestartBody), folder);
		string path = Path.Combine(folder, "GameWorldSave9.dat");
		// Replace changes the file only if the saved text contains exactly "Coins":888. The third
		// body then expects the default coins, which shows the changed file was rejected, while
		// the profile's game time still loads.
		File.WriteAllText(path, File.ReadAllText(path).Replace("\"Coins\":888", "\"Coins\":999"));
		Sandbox.Run(typeof(ServiceJobsTests), nameof(SavingAfterTamperBody), folder);
	}

	void SavingBody(string folder)
	{
		Start(folder);
		// Leaving the settings asks for an autosave (world and profile).
		Economy.Instance().Coins = 777;
		Play.HudWidget("Settings_Button");
		Play.Button(1301);
		// The loop polls for up to 600 frames, because the first save may land some frames after
		// the request.
		for (int i = 0; i < 600 && !(File.Exists(GameWorld.GameDefaultSavePath()) && (int)SavedEconomy()["Coins"] == 777); i++)
		{
			Play.Frames(1);
		}
		Assert.Equal(777, (int)SavedEconomy()["Coins"]);

		// A second request within 10 s waits for the rest of the 10 s.
		Economy.Instance().Coins = 778;
		Play.HudWidget("Settings_Button");
		Play.Button(1301);
		// After 4 s the second request is still waiting. After 6.5 s more, 10.5 s in total, it has
		// been written.
		Play.Seconds(4);
		Assert.Equal(777, (int)SavedEconomy()["Coins"]);
		Play.Seconds(6.5f);
		Assert.Equal(778, (int)SavedEconomy()["Coins"]);

		Economy.Instance().Coins = 888;
		// The game clock moves 7200 s ahead, and ForceSaveNow writes at once without waiting out
		// the autosave gap.
		Play.FastForward(7200);
		GameWorld.GetInstance().ForceSaveNow();
		Assert.Equal(888, (int)SavedEconomy()["Coins"]);
	}

	void SavingAfterRestartBody(string folder)
	{
		Start(folder);
		Assert.Equal(888, Economy.Instance().Coins);
		// A game time at least 7200 s ahead of the system clock shows the fast-forward was saved
		// in the profile.
		Assert.True(PlayerProfile.Instance().GetGameTime() - PlatformUtils.GetSystemTime() >= 7200);
	}

	void SavingAfterTamperBody(string folder)
	{
		Start(folder);
		Assert.Equal(SettingsDatabase.Instance().GetIntSetting("STARTING_COINS"), Economy.Instance().Coins);
		Assert.True(PlayerProfile.Instance().GetGameTime() - PlatformUtils.GetSystemTime() >= 7200);
	}

	// ---- Helpers ----

	static void Start(string folder = null)
	{
		// With no folder, NewGame makes a fresh one. A given folder is created only if missing, so
		// a later body reuses its saves. The tutorial is off either way.
		if (folder == null)
		{
			Sandbox.NewGame();
			return;
		}
		Directory.CreateDirectory(folder);
		Application.SetPersistentDataPath(folder);
		GameConfig.TUTORIAL_ENABLED = false;
		Sandbox.Boot();
	}

	/// <summary>XP up to the amount the way the game awards it; the level-up page is closed.</summary>
	static void ReachXp(int xp)
	{
		// Only the difference is awarded, so Xp lands exactly on the target. The LevelUp assert
		// needs the target to cross at least one level.
		Economy.Instance().AwardXP(xp - Economy.Instance().Xp);
		Play.Frames(10);
		Assert.Equal("LevelUp", MenuRoot.Instance().GetCurrentMenuName());
		Play.Button(701);
		Play.Frames(20);
	}

	/// <summary>
	/// Tap the building, open its (first) harvest action, pick one person, start. The lone action
	/// opens by itself on a fresh selection.
	/// </summary>
	static void Harvest(HarvestableBuilding building)
	{
		Play.Tap(building);
		Play.Frames(10);
		if (MenuRoot.Instance().GetCurrentMenuName() != "Harvest")
		{
			Play.Button(301);
			Play.Frames(10);
		}
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eOne);
		Play.Button((int)MenuLayerHUDHarvest.MenuAction.eHarvest);
	}



	static SVGEntity SlotEntity(int slot, string element)
	{
		SVGEntity root = Play.View("MenuLayerIAP", "IAP" + slot);
		// The element is searched for under the slot's root, so names repeated in other slots do
		// not clash.
		return root.Find(root, element, typeof(SVGEntity));
	}

	static string SlotText(int slot, string element)
	{
		return ((SVGText)SlotEntity(slot, element)).GetText();
	}

	static JToken SavedEconomy()
	{
		string text = File.ReadAllText(GameWorld.GameDefaultSavePath());
		// The save's first line is skipped and the rest parsed as JSON. With no newline, IndexOf
		// gives -1 and the whole text is parsed.
		JObject json = JObject.Parse(text.Substring(text.IndexOf('\n') + 1));
		return SaveGameFormat.GetProperty(json, "Economy");
	}

	/// <summary>A settings value as if Settings.txt shipped it.</summary>
	static void Setting(string key, string value)
	{
		// The private dictionary is written directly. If the field were renamed, GetField would
		// return null and the next line would throw.
		FieldInfo field = typeof(SettingsDatabase).GetField("m_Settings", BindingFlags.NonPublic | BindingFlags.Instance);
		((Dictionary<string, string>)field.GetValue(SettingsDatabase.Instance()))[key] = value;
	}
}
