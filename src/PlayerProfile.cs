/*
 * Keeps the player's persistent settings in one lazily created instance: user name, language,
 * audio mutes, analytics flag, a time offset, rate-app progress and a C4Mail login flag, plus
 * Facebook and notification data held in other objects. Serialize and DeSerialize write and read
 * these through the SaveGame base, calling the base last; keys missing on load leave the current
 * values. Language choice maps the device language once, then pushes a dictionary name and touches
 * the menus. The rate-app prompt is a small state machine: RequestRateApp queues it,
 * ProcessRateApp shows it after one steady second on the HUD, and the popup's options settle the
 * final state.
 */
using System;
using UnityEngine;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PlayerProfile : SaveGame
{
	/// <summary>
	/// The save stores members by name (see Serialize), so renaming a member drops saved choices of
	/// it; eNotSet marks a language not chosen yet.
	/// </summary>
	public enum Language
	{
		eEnglish = 0,
		eFrench = 1,
		eItalian = 2,
		eGerman = 3,
		eSpanish = 4,		
		ePortuguese = 5, 
		eBrazilianPortuguese = 6,
		eTurkish = 7,
		eRussian = 8,
		eArabic = 9,
		eNotSet = 10
	};

	/// <summary>
	/// eIdle waits for a request and eQueued waits for a suitable screen. eComplete and eDisabled
	/// end the cycle, since RequestRateApp only acts on eIdle.
	/// </summary>
	public enum RateAppState
	{
		eIdle,
		eQueued,
		eComplete,
		eDisabled
	};

	private string m_UserName = string.Empty;
	private RateAppState m_RateAppState;
		
	private GameNotifications m_GameNotifications = new GameNotifications();	
	private static PlayerProfile s_Instance = null;

	/// <summary>
	/// Seconds of continuous visible HUD left before the queued popup appears; reset to 1 whenever
	/// the conditions fail.
	/// </summary>
	private float m_RateAppTimer = 1.0f;

	/// <summary>
	/// Seconds added to system time by FastForwardTime; it is saved, so skipped time persists
	/// across sessions.
	/// </summary>
	private int m_TimeOffset = 0;

	private bool m_C4MailLoggedIn = false;

	private PlayerProfile.Language m_UserLanguage = PlayerProfile.Language.eNotSet;

    private bool m_AnalyticsEnabled = true;
	
	/// <summary>
	/// Private, so Instance is the only way to create the profile; the profile registers two debug
	/// menu items when it is created.
	/// </summary>
	private PlayerProfile()
	{		
		/// Remove this to clear all saves - don't care about old versions since no gameplay
		SaveGame.SetVersionString(string.Empty);

        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("SOCIAL/RATEAPP", "ASK NOW", ShowRateAppPopup);
		Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("SOCIAL/RATEAPP", "RESET RESPONSE", ResetRateApp);
	}
		
	public static PlayerProfile Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new PlayerProfile();
		}
		
		return s_Instance;
	}

	/// <summary>
	/// Grants the reward only once: the flag is set after paying, so later calls do nothing until
	/// ResetC4MailLogin clears it. The flag is saved, so the reward is not repeated after a reload.
	/// </summary>
	public void SetLoggedIntoC4Mail()
	{
		if(!m_C4MailLoggedIn)
		{
			int reward = SettingsDatabase.Instance().GetIntSetting("C4_LOGIN_PREMIUM_REWARD");

			MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
			data.m_Title = "C4Mail";
			data.m_Message = string.Format(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("C4ThanksMsg"),reward);
			data.AddOption("OK",null);
			MenuLayerGenericPopup.QueuePopup(data);
			
			Jet.Singleton<Economy>.Instance().Premium += reward;
			
			m_C4MailLoggedIn = true;
		}
	}

	public void ResetC4MailLogin()
	{
		m_C4MailLoggedIn = false;
	}
	
	/// <summary>
	/// True only when the setting is on, the reward has not been claimed, and the store currency,
	/// lowered before comparing, is gbp.
	/// </summary>
	public bool IsC4LoginAvailable()
	{
		bool c4LoginEnabled = SettingsDatabase.Instance().GetBoolSetting("C4_LOGON_ENABLED");
		bool currencyIsGBP = IAPManager.Instance().GetCurrencyLocale().ToLower() == "gbp";
		return (c4LoginEnabled && !m_C4MailLoggedIn && currencyIsGBP);
	}
	
	public int GetGameTime()
	{
		return PlatformUtils.GetSystemTime() + m_TimeOffset;
	}
	
	public DateTime GetGameDateTime()
	{
		return PlatformUtils.GetTime() + new TimeSpan(0,0,m_TimeOffset);
	}

	/// <summary>
	/// Shifts game time by the epoch start's hour before dividing into days, so days roll over that
	/// many hours earlier. With hour 6, a game time of 151200 s becomes 172800 s, which is day 2
	/// instead of 1.
	/// </summary>
	public int GetGameDay()
	{
		TimeSpan epocStart = TimeSpan.FromHours(PlatformUtils.GetEpochStart().Hour);
		TimeSpan gameTime = TimeSpan.FromSeconds(GetGameTime() + (int)epocStart.TotalSeconds);
		return (int)gameTime.TotalDays;
	}

	public void FastForwardTime( int seconds )
	{
		m_TimeOffset += seconds;
	}

	public string UserName
	{
		get
		{
			return m_UserName;
		}
		set
		{
			m_UserName = value;
		}
	}
	
	public GameNotifications  GameNotifications
	{
		get
		{
			return m_GameNotifications;
		}
	}

	/// <summary>
	/// The device language is consulted only while nothing is set, so a loaded or chosen language
	/// wins, and eBrazilianPortuguese is never picked here. Both branches apply the language.
	/// </summary>
	public void AutoDetectLanguage()
	{
		if (m_UserLanguage == PlayerProfile.Language.eNotSet)
		{
			switch(Application.systemLanguage)
			{
			case SystemLanguage.English: 
				m_UserLanguage = PlayerProfile.Language.eEnglish;
				break;
			case SystemLanguage.French:
				m_UserLanguage = PlayerProfile.Language.eFrench;
				break;
			case SystemLanguage.Italian: 
				m_UserLanguage = PlayerProfile.Language.eItalian;
				break;
			case SystemLanguage.German:
				m_UserLanguage = PlayerProfile.Language.eGerman;
				break;
			case SystemLanguage.Spanish: 
				m_UserLanguage = PlayerProfile.Language.eSpanish;
				break;
			case SystemLanguage.Portuguese: 
				m_UserLanguage = PlayerProfile.Language.ePortuguese;
				break;
			case SystemLanguage.Turkish: 
				m_UserLanguage = PlayerProfile.Language.eTurkish;
				break;
			case SystemLanguage.Russian: 
				m_UserLanguage = PlayerProfile.Language.eRussian;
				break;
			case SystemLanguage.Arabic: 
				m_UserLanguage = PlayerProfile.Language.eArabic;
				break;
			default:
				m_UserLanguage = PlayerProfile.Language.eNotSet; //not surprisingly not set causes a default language of English
				break;
			}

			Jet.Debug.Log("Language determined from device: " + Application.systemLanguage);
			Jet.Debug.Log("Language mapped to: " + m_UserLanguage);

			SetLangauge(m_UserLanguage);
		}
		else
		{
			Jet.Debug.Log("Language determined from Player Profile: " + m_UserLanguage);
			
			SetLangauge(m_UserLanguage);
		}
	}

	/// <summary>
	/// Stores the choice, then tells the dictionary which phrase set to use. Both Portuguese
	/// members share one set and differ only in their flag, and any unlisted value, including
	/// eNotSet, loads English. Menus are touched after every switch.
	/// </summary>
	public void SetLangauge(PlayerProfile.Language language)
	{
		m_UserLanguage = language;
		switch(m_UserLanguage)
		{
			case PlayerProfile.Language.eFrench: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("french");
				break;
			case PlayerProfile.Language.eItalian: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("italian");
				break;
			case PlayerProfile.Language.eGerman: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("german");
				break;
			case PlayerProfile.Language.eSpanish: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("spanish");
				break;
			case PlayerProfile.Language.ePortuguese: 
			case PlayerProfile.Language.eBrazilianPortuguese:
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("portuguese");
				break;
			case PlayerProfile.Language.eTurkish: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("turkish");
				break;
			case PlayerProfile.Language.eRussian: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("russian");
				break;
			case PlayerProfile.Language.eArabic: 
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("arabic");
				break;
			case PlayerProfile.Language.eEnglish:
			default:
				Jet.SVG.DictionaryManager.Instance().GetDictionary().SetLanguage("english");
				break;
		}

		MenuRoot.Instance().TouchAllSVG();
	}

	public PlayerProfile.Language GetLanguage()
	{
		return m_UserLanguage;
	}

	public string GetLanguageFlag()
	{
		switch(GetLanguage())
		{			
			case PlayerProfile.Language.eFrench: 
				return "Language_French.png";
			case PlayerProfile.Language.eItalian: 
				return "Language_Italian.png";
			case PlayerProfile.Language.eGerman:
				return "Language_German.png";
			case PlayerProfile.Language.eSpanish: 
				return "Language_Spanish.png";
			case PlayerProfile.Language.ePortuguese: 
				return "Language_Portuguese.png";	
			case PlayerProfile.Language.eBrazilianPortuguese: 
				return "Language_Brazilian.png";	
			case PlayerProfile.Language.eTurkish:
				return "Language_Turkish.png";	
			case PlayerProfile.Language.eRussian:
				return "Language_Russian.png";	
			case PlayerProfile.Language.eArabic: 
				return "Language_Arabic.png";	
			case PlayerProfile.Language.eEnglish:
			default:
				return "Language_English.png";
		}

	}
			
	#region Serialisation
	protected override void Reset ()
	{
		base.Reset ();
	}
	
	/// <summary>
	/// The language is written as its member name, such as "eFrench", and the rate-app state as its
	/// int value.
	/// </summary>
	protected override void Serialize(JObject saveData)
	{
		saveData["UserName"] = UserName;
		saveData["TimeOffset"] = m_TimeOffset;
		
		JObject fbData = new JObject();
		
		FacebookManager.Instance().Serialize(ref fbData);
		saveData[SaveGameFormat.GetOptimisedID("FbData")] = fbData;
		saveData["MuteMusic"] = AudioManager.Instance().IsMusicMuted();
		saveData["MuteSFX"] = AudioManager.Instance().IsSFXMuted();		
		saveData["RateAppState"] = (int)m_RateAppState;
		saveData["Analytics"] = m_AnalyticsEnabled;
		saveData["C4Mail"] = m_C4MailLoggedIn;
		saveData["usrLang"] = m_UserLanguage.ToString();

		GameNotifications.Serialize(ref saveData);
		
		
		base.Serialize(saveData);
	}
	
	/// <summary>
	/// Every field but UserName is read only when its key exists, so a save without that key keeps
	/// the current value.
	/// </summary>
	protected override void DeSerialize(JObject saveData)
	{
		UserName = (string)saveData["UserName"];

		if(saveData["C4Mail"] != null)
		{
			m_C4MailLoggedIn = (bool)saveData["C4Mail"];
		}

		if (saveData["Analytics"] != null)
		{
			m_AnalyticsEnabled = (bool)saveData["Analytics"];
		}

		if (saveData["RateAppState"] != null)
		{
			// The stored int is cast straight back to the enum, so the order of RateAppState
			// members must not change.
			m_RateAppState = (RateAppState)((int)saveData["RateAppState"]);
		}

		if (saveData["TimeOffset"] != null )
		{
			m_TimeOffset = (int)saveData["TimeOffset"];
		}
			
		JToken fbData = saveData[SaveGameFormat.GetOptimisedID("FbData")];
		
		if(fbData != null )
		{
			FacebookManager.Instance().DeSerialize(fbData);
		}
		
		if(saveData["MuteMusic"] != null)
		{
			AudioManager.Instance().MuteMusic((bool)saveData["MuteMusic"]);
		}
		
		if(saveData["MuteSFX"] != null)
		{
			AudioManager.Instance().MuteSFX((bool)saveData["MuteSFX"]);
		}

		// Enum.IsDefined with a string matches member names exactly, so "eFrench" loads but "2" or
		// "efrench" leaves the language unchanged, and Enum.Parse is never reached with bad text.
		JToken languageToken = saveData["usrLang"];
		if ((languageToken != null) && 
            Enum.IsDefined(typeof(PlayerProfile.Language),languageToken.ToString()))
		{
			m_UserLanguage = (PlayerProfile.Language)Enum.Parse(typeof(PlayerProfile.Language),languageToken.ToString());
		}

		GameNotifications.DeSerialize(saveData);			
		base.DeSerialize(saveData);
	}
	
	/// <summary>
	/// The version string becomes part of the file name, so a different version string reads and
	/// writes a different file.
	/// </summary>
	protected override string GetSavePath ()
	{			
		return string.Format("{0}/YearZero{1}.dat", Application.persistentDataPath, SaveGame.m_VersionString);
	}
	#endregion	
	
	//Handling of asking a player to rate your application //////////////////////////////////////////////////////////////////////////////////////////////
	public void ShowRateAppPopup()
	{
		MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
		data.m_Title = "RateAppTitle";
		data.m_Message = "RateAppDesc";
		data.AddOption("DontAskMeAgain",RateAppNever);
		data.AddOption("RemindMeLater",RateAppRemindLater);
		data.AddOption("RateAppYes",RateAppConfirm);
		MenuLayerGenericPopup.QueuePopup(data);
	}

	/// <summary>
	/// Opens the store URL from settings for the current vendor; vendors not listed open nothing,
	/// yet the state still becomes eComplete. The object parameter lets the method serve as a popup
	/// option callback.
	/// </summary>
	public void RateAppConfirm(object o = null)
	{		
		MobilePlatform.Vendor actualVendor = MobilePlatform.GetCurrentVendor();
		
		switch(actualVendor)
		{
			case MobilePlatform.Vendor.eUnknown:
			case MobilePlatform.Vendor.eUnityEditor:
				Application.OpenURL(SettingsDatabase.Instance().GetStringSetting("RATE_APP_URL_OTHER"));
				break;
			case MobilePlatform.Vendor.eApple:
				Application.OpenURL(SettingsDatabase.Instance().GetStringSetting("RATE_APP_URL_APPLE"));
				break;
			case MobilePlatform.Vendor.eGoogle:
				Application.OpenURL(SettingsDatabase.Instance().GetStringSetting("RATE_APP_URL_GOOGLE"));
				break;
			case MobilePlatform.Vendor.eAmazon:
				Application.OpenURL(SettingsDatabase.Instance().GetStringSetting("RATE_APP_URL_AMAZON"));
				break;
		}
		m_RateAppState = RateAppState.eComplete;
	}
	
	/// <summary>
	/// Returns the state to eIdle, so a later RequestRateApp can queue the prompt again.
	/// </summary>
	public void RateAppRemindLater(object o = null)
	{
		m_RateAppState = RateAppState.eIdle;
	}
	
	/// <summary>
	/// eDisabled ends the cycle for RequestRateApp; only ResetRateApp, from the debug menu, returns
	/// the state to eIdle.
	/// </summary>
	public void RateAppNever(object o = null)
	{
		m_RateAppState = RateAppState.eDisabled;
	}
	
	public void ResetRateApp()
	{
		m_RateAppState = RateAppState.eIdle;
	}
	
	public RateAppState GetRateAppState()
	{
		return m_RateAppState;
	}
	
	/// <summary>
	/// Call once per frame. While the state is eQueued and a GameWorld exists, the timer counts
	/// down by frame time only when every visibility test passes; any failure restores the full
	/// second, so the popup needs one unbroken second on the HUD. The state remains eQueued after
	/// the popup is shown, and only the popup's options change it.
	/// </summary>
	public void ProcessRateApp()
	{
		if(m_RateAppState == RateAppState.eQueued && GameWorld.GetInstance() != null)
		{
			//Try and trigger is we have a queued request, however we should only
			//do this when the main gam screen is shown
			//(cant have a popup if not visible)
            bool visible = GameWorld.GetInstance().IsFullyLoaded() &&
                    !Jet.Singleton<WeatherManager>.Instance().HasSeasonChangePopupPending() &&
                    !GameWorld.GetInstance().ShouldShowLoading() &&    
                    MenuLayerLoadScreen.GetInstance().IsFullyHidden() &&
                    !MenuRoot.Instance().IsPopupShown() &&
                    MenuLayer2DSpotlight.GetInstance().GetLetterboxInterpRatio() == 0 &&
                    MenuRoot.Instance().GetCurrentMenuName() == "HUD";	
						
			if(visible)
			{
				m_RateAppTimer -= Time.deltaTime;
				if(m_RateAppTimer < 0)
				{
					//Show now!
					ShowRateAppPopup();
				}
			}
			else
			{
				m_RateAppTimer = 1.0f;	
			}
		}
		else
		{
			m_RateAppTimer = 1.0f;
		}
	}
	
	/// <summary>
	/// Only moves eIdle to eQueued, so requests made while the state is queued, complete or
	/// disabled are ignored.
	/// </summary>
	public void RequestRateApp()
	{
		if(m_RateAppState == RateAppState.eIdle)
		{
			m_RateAppState = RateAppState.eQueued;
		}
	}

    public void SetAnalyticsEnabled(bool enabled)
    {
        m_AnalyticsEnabled = enabled;
    }

    public bool GetAnalyticsEnabled()
    {
        return m_AnalyticsEnabled;
    }
}
