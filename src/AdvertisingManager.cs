/*
 * Runs rewarded video adverts from two networks, Unity Ads first and Chartboost second, and falls
 * back to a three-second full-screen "ADVERT" countdown when neither has a video ready. Every
 * finished advert, real or fake, adds to m_NumUnclaimedRewards; callers read this with
 * GetNumUnclaimedRewards and clear it with ResetUnclaimedRewards. Update must run every frame. It
 * blocks input while a fake advert or a Unity advert is showing, counts the fake advert down, and
 * resets the daily count when the game day changes. RenderOnGUI draws the fake advert. The seen
 * counts and the game day round-trip through Serialize and DeSerialize under short JSON keys.
 */
using Jet;
using Debug = Jet.Debug;
using UnityEngine;
using Advertisements = UnityEngine.Advertisements;
using Newtonsoft.Json.Linq;
using ChartboostSDK;

public class AdvertisingManager : Singleton<AdvertisingManager>
{
	/// <summary>
	/// Registers three debug menu entries and starts caching a Chartboost video for the main menu
	/// location, so one may be ready by the first request. It also subscribes to the completion and
	/// close callbacks, which is the only way a Chartboost advert grants a reward.
	/// </summary>
	private AdvertisingManager()
	{
		DebugMenu.Instance().AddDebugMenuItem("ADVERTISING","Show Default Advert", AttemptToShowAdvert);
		DebugMenu.Instance().AddDebugMenuItem("ADVERTISING","Show Unity Advert", DBGShowRewardedUnityAd);
		DebugMenu.Instance().AddDebugMenuItem("ADVERTISING","Show ChartBoost Advert", DBGShowRewardedChartBoostAd);

        Chartboost.cacheRewardedVideo(CBLocation.MainMenu);
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
        Chartboost.didCloseRewardedVideo += CBdidCloseRewardedVideo;
    }
   
	/// <summary>
	/// While true, the fake advert is drawn and input is swallowed; Update clears it once
	/// m_FakeAdvertTimeLeft reaches zero.
	/// </summary>
	private bool m_ShowingFakeAdvert = false;
	private float m_FakeAdvertTimeLeft = 0.0f;

	private int m_NumAdvertsSeenAllTime = 0;
	private int m_NumAdvertsSeenToday = 0;
	/// <summary>
	/// Starts at -1 so the first Update sees a different day and zeroes the daily count, unless
	/// DeSerialize has restored the saved day.
	/// </summary>
	private int m_AdvertGameDay = -1;

	/// <summary>
	/// Incremented by the fake advert timeout, the Chartboost completion callback and a finished
	/// Unity advert; only ResetUnclaimedRewards lowers it.
	/// </summary>
	private int m_NumUnclaimedRewards = 0;

	private Texture2D m_FakeAdvertBackground;

	/// <summary>
	/// Set when a Unity advert is shown and cleared in its result callback; Chartboost adverts have
	/// no such flag, so Update does not block input for them.
	/// </summary>
	private bool m_UnityAdsInUse = false;

	/// <summary>
	/// Starts from network availability, then refuses in four cases: the daily cap is reached, the
	/// player's XP level is below the minimum, or the cost is outside the configured premium range.
	/// For example, if the minimum cost is 5 and the maximum is 50, costs of 4 and 51 both return
	/// false, and 5 and 50 pass.
	/// </summary>
	public bool CanAdvertBeUsedToSpeedUp(int premiumCost)
	{
		bool rewardedAdvertsAvailable = AreRewardedAdvertsAvailable();

        int numAdvertsSeenToday = AdvertisingManager.Instance().GetNumAdvertsSeenToday();
        if(rewardedAdvertsAvailable && numAdvertsSeenToday >= SettingsDatabase.Instance().GetIntSetting("MAX_INCENTIVISED_ADVERT_PER_DAY"))
            rewardedAdvertsAvailable = false;
        if(rewardedAdvertsAvailable && Economy.Instance().XpLevelTruncated < SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MIN_XP_LEVEL"))
			rewardedAdvertsAvailable = false;
		if(rewardedAdvertsAvailable && premiumCost < SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MIN_PREMIUM_COST"))
			rewardedAdvertsAvailable = false;
		if(rewardedAdvertsAvailable && premiumCost > SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MAX_PREMIUM_COST"))
			rewardedAdvertsAvailable = false;

		return rewardedAdvertsAvailable;
	}

	public bool AreRewardedAdvertsAvailable()
	{
		return AreUnityAdsAvailable() || AreChartboostAdsAvailable();  
	}

	/// <summary>
	/// Tries Unity Ads, then Chartboost, then the fake advert. The seen counters go up in all three
	/// cases, at the request rather than when the advert completes.
	/// </summary>
	public void AttemptToShowAdvert()
	{ 
        if(ShowRewardedUnityAd() == false)
        {
            if(ShowRewardedChartBoostAd() == false)
            {
                m_ShowingFakeAdvert = true;
                m_FakeAdvertTimeLeft = 3.0f;
            }
        }

        m_NumAdvertsSeenAllTime ++;
        m_NumAdvertsSeenToday ++;
	}

	public bool IsShowingAdvert()
	{
		return m_ShowingFakeAdvert;
	}

	public int GetNumUnclaimedRewards()
	{
		return m_NumUnclaimedRewards;
	}
	
	public void ResetUnclaimedRewards()
	{
		m_NumUnclaimedRewards = 0;
	}

	public int GetNumAdvertsSeenToday()
	{
		return m_NumAdvertsSeenToday;
	}

	public int GetNumAdvertsSeenAllTime()
	{
		return m_NumAdvertsSeenAllTime;
	}

	public void RenderOnGUI()
	{
		if(m_ShowingFakeAdvert == true)
		{
			// The 16x16 black texture is built once, on first use, and then stretched over the
			// whole screen.
			if(m_FakeAdvertBackground == null)
			{
				m_FakeAdvertBackground = new Texture2D(16, 16);
				for(int i = 0; i < m_FakeAdvertBackground.width; i++)
				{
					for(int j = 0; j < m_FakeAdvertBackground.height; j++)
					{
						m_FakeAdvertBackground.SetPixel(i, j, Color.black);
					}
				}
				m_FakeAdvertBackground.Apply();
			}

			GUI.DrawTexture(new Rect(0,0,Screen.width, Screen.height), m_FakeAdvertBackground);

			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.skin.label.fontSize = (int)(Screen.height * 0.1f);
			// The countdown is rounded up, so 2.4 seconds left shows as 3 and the label never
			// shows 0 while the advert is up.
			GUI.Label(new Rect(0,0,Screen.width,Screen.height), "ADVERT\n"+ (Mathf.Ceil(m_FakeAdvertTimeLeft)).ToString());
		}
	}

	public void Update()
	{
		// Swallows input and clears any pending menu event every frame while an advert is up, so
		// taps on the overlay do not reach the camera or the menus beneath.
		if(m_ShowingFakeAdvert == true || m_UnityAdsInUse)
		{
			if(InputManager.Instance() != null)
			{
				// Event consumed
				InputManager.Instance().ConsumeInput();
			}
			
			if(CameraController.GetInstance() != null)
			{
				// No touch if just overlay
				CameraController.GetInstance().SetMenusHasTouch();
			}
			
			if(MenuRoot.Instance() != null)
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)Jet.Menus.MenuEvent.MENU_NULL_EVENT;
			}

		}



		if(m_ShowingFakeAdvert == true)
		{
			m_FakeAdvertTimeLeft -= Time.deltaTime;
			if(m_FakeAdvertTimeLeft <= 0.0f)
			{
				m_ShowingFakeAdvert = false;
				// The reward is granted only when the full three seconds have run out.
				m_NumUnclaimedRewards ++;
			}
		}

		// Polled every frame: a change of game day reseeds the stored day and zeroes the daily
		// count that CanAdvertBeUsedToSpeedUp checks.
		if(m_AdvertGameDay != PlayerProfile.Instance().GetGameDay())
		{
			m_AdvertGameDay = PlayerProfile.Instance().GetGameDay();
			m_NumAdvertsSeenToday = 0;
		}
	}

	public void Serialize ( ref JObject data )
    {
        if (data == null)
            return;

        data["AT"] = m_NumAdvertsSeenAllTime;
        data["TD"] = m_NumAdvertsSeenToday;
        data["GD"] = m_AdvertGameDay;
	}
	
    /// <summary>
    /// Reads the three keys written by Serialize with no presence checks, so data is expected to be
    /// an object that Serialize produced.
    /// </summary>
    public virtual void DeSerialize ( JToken data )
    {
        if (data == null)
            return;

		m_NumAdvertsSeenAllTime = (int)data["AT"];
        m_NumAdvertsSeenToday = (int)data["TD"];
        m_AdvertGameDay = (int)data["GD"];
	}


	#region UnityAds

	public bool AreUnityAdsAvailable()
	{
		return Advertisements.Advertisement.IsReady("rewardedVideo");
	}

	public bool AreChartboostAdsAvailable()
	{
        return Chartboost.hasRewardedVideo(CBLocation.MainMenu);
	}

    public void DBGShowRewardedUnityAd()
    {
        ShowRewardedUnityAd();
    }
    

    /// <summary>
    /// Returns false without side effects when no "rewardedVideo" placement is ready, which lets
    /// AttemptToShowAdvert fall through to Chartboost.
    /// </summary>
    public bool ShowRewardedUnityAd()
	{
        if (Advertisements.Advertisement.IsReady("rewardedVideo"))
		{
			Advertisements.ShowOptions options = new Advertisements.ShowOptions();
			options.resultCallback = HandleRewardedUnityAdsShowResult;
			
			Advertisements.Advertisement.Show("rewardedVideo", options);
			m_UnityAdsInUse = true;
			return true;
		}
        
        return false;

	}

    public void DBGShowRewardedChartBoostAd()
    {
        ShowRewardedChartBoostAd();
    }
   

	public bool ShowRewardedChartBoostAd()
	{
		UnityEngine.Debug.Log("ShowRewardedChartBoostAd");
		UnityEngine.Debug.Log("Chartboost.hasRewardedVideo(CBLocation.MainMenu)  : " + Chartboost.hasRewardedVideo(CBLocation.MainMenu));
		
		// If nothing is cached, it asks Chartboost to cache a video for the next attempt and
		// reports failure. The reward arrives later through didCompleteRewardedVideo.
		if (Chartboost.hasRewardedVideo(CBLocation.MainMenu))
		{
			Chartboost.showRewardedVideo(CBLocation.MainMenu);

            AnalyticsEvent ev = new AnalyticsEvent("adRequest");
            ev.SetParameter("adProvider", "CHARTBOOST");
            ev.SetParameter("adProviderVersion", "?");
            ev.SetParameter("adSdkVersion", "6.4.4");
            ev.SetParameter("adType", "RewardedVideo");
            // Index 1 matches Chartboost's place after Unity Ads, which uses index 0, in the
            // fallback order of AttemptToShowAdvert.
            ev.SetParameter("adWaterfallIndex", 1);
            ev.SetParameter("adRequestTimeMs", 0); 
            ev.SetParameter("adStatus", "Show");
            Singleton<Analytics>.Instance().RecordEvent(ev);

            return true;
        }
        Chartboost.cacheRewardedVideo(CBLocation.MainMenu);
        return false;     
	}

    private void didCompleteRewardedVideo(CBLocation location, int reward)
    {
        //Analytics rewardedAd delivered
        AnalyticsEvent ev;
        ev = new AnalyticsEvent("adShow");

        ev.SetParameter("adProvider", "CHARTBOOST");
        ev.SetParameter("adProviderVersion", "?");
        ev.SetParameter("adSdkVersion", "6.4.4");
        ev.SetParameter("adType", "RewardedVideo");
        ev.SetParameter("adStatus", "Show");
        ev.SetParameter("adPoint", "Rewarded");
        Singleton<Analytics>.Instance().RecordEvent(ev);

        UnityEngine.Debug.Log("Chartboost didCompleteRewardedVideo");
        m_NumUnclaimedRewards++;        
    }

    private void CBdidCloseRewardedVideo(CBLocation location)
    {
        AnalyticsEvent ev = new AnalyticsEvent("adClosed");
        ev.SetParameter("adProvider", "CHARTBOOST");
        ev.SetParameter("adProviderVersion", "?");
        ev.SetParameter("adSdkVersion", "6.4.4");
        ev.SetParameter("adType", "RewardedVideo");
        ev.SetParameter("adClicked", false );
        ev.SetParameter("adEcpm", 0 ); 
        ev.SetParameter("adLeftApplication", false); 
        ev.SetParameter("adStatus", "CBdidCloseRewardedVideo"); 
        Singleton<Analytics>.Instance().RecordEvent(ev);

    }

	/// <summary>
	/// Clears m_UnityAdsInUse first so Update stops blocking input whatever the outcome. Only
	/// Finished grants a reward and records an "adShow" event; Skipped records "adClosed"; Failed
	/// only logs.
	/// </summary>
	private void HandleRewardedUnityAdsShowResult(Advertisements.ShowResult result)
	{
		m_UnityAdsInUse = false;

        AnalyticsEvent ev = new AnalyticsEvent("adRequest");
        ev.SetParameter("adProvider", "UNITY ADS");
        ev.SetParameter("adProviderVersion", "?");
        ev.SetParameter("adSdkVersion", "5.3.4f1"); 
        ev.SetParameter("adType", "rewardedVideoZone"); 
        ev.SetParameter("adWaterfallIndex", 0); 
        ev.SetParameter("adRequestTimeMs", 0); 

        switch (result)
        {
            case Advertisements.ShowResult.Finished:
                AnalyticsEvent showEvent;
                UnityEngine.Debug.Log("The ad was successfully shown.");
                m_NumUnclaimedRewards++;
                ev.SetParameter("adStatus", "Finished");

                //Analytics rewardedAd delivered
                showEvent = new AnalyticsEvent("adShow");
                showEvent.SetParameter("adProvider", "UNITY ADS");
                showEvent.SetParameter("adProviderVersion", "?");
                showEvent.SetParameter("adSdkVersion", "5.3.4f1");
                showEvent.SetParameter("adType", "rewardedVideoZone");
                showEvent.SetParameter("adStatus", "Show");
                showEvent.SetParameter("adPoint", "Rewarded");
                Singleton<Analytics>.Instance().RecordEvent(showEvent);

                break;
            case Advertisements.ShowResult.Skipped:
                UnityEngine.Debug.Log("The ad was skipped before reaching the end.");
                ev.SetParameter("adStatus", "Skipped");

                AnalyticsEvent closedEvent = new AnalyticsEvent("adClosed");
                closedEvent.SetParameter("adProvider", "UNITY ADS");
                closedEvent.SetParameter("adProviderVersion", "?");
                closedEvent.SetParameter("adSdkVersion", "5.3.4f1");
                closedEvent.SetParameter("adType", "rewardedVideoZone");
                closedEvent.SetParameter("adClicked", false);
                closedEvent.SetParameter("adEcpm",  0);
                closedEvent.SetParameter("adLeftApplication", false);
                closedEvent.SetParameter("adStatus", "ShowResult.Skipped");
                Singleton<Analytics>.Instance().RecordEvent(closedEvent);
                break;
            case Advertisements.ShowResult.Failed:
                UnityEngine.Debug.LogError("The ad failed to be shown.");
                ev.SetParameter("adStatus", "Failed");
                break;            
        }

        // The "adRequest" event is sent once for every outcome, carrying the status that the
        // switch chose.
        Singleton<Analytics>.Instance().RecordEvent(ev);
	}

    #endregion

}
