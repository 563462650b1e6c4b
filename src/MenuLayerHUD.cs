/*
 * Drives the game's main HUD layer, which is built on an SVG resource. Instance caches named
 * nodes, hides the day pips and registers notification events and debug items. Each focused
 * Process refreshes the coin, premium, XP and people text only when a value changes. It also
 * recomputes a world point behind the XP widget and applies quest-driven visibility. While the HUD
 * is the current visible menu, it also runs the compass gestures, the notification dropdown, the
 * alert popout and pending menu events. The dropdown and alert code share the open flags, so their
 * call order within a frame matters.
 */
using UnityEngine;


using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.Globalization;



using Jet;

using Jet.SVG;

using Jet.Menus;

using Stores;


public class MenuLayerHUD : MenuLayerHUDBase
{

	#region constants

	/// <summary>
	/// Each value is cast to int and used as a sub-animation player index, starting at 0, so
	/// reordering these members changes which player each call drives.
	/// </summary>
	private enum AnimationPlayer
	{
		eNotificationWidget,
		eNotificationWidgetSelect_Messages,
		eNotificationWidgetSelect_Achievements,
		eNotificationWidgetSelect_Settings,
		eAlertPopout
	}

    /// <summary>
    /// Process casts the MenuEvent integer to this enum. Any other non-zero value matches no case
    /// and stays in MenuEvent.
    /// </summary>
    private enum MenuAction
    {
        eNotificationButton = 101,
		eIAP = 102,
		ePeople = 103
    }

	#endregion

	#region variables

    private SVGEntity m_NotificationsWidgetMain;
    private SVGEntity m_InboxOption;
	private SVGEntity m_AchievementsOption;
	private SVGEntity m_SettingsOption;

	/// <summary>
	/// Set while a held touch rests on an option of the open dropdown. When the touch is released,
	/// the first set flag picks the menu to start.
	/// </summary>
	private bool m_InboxFocused;
	private bool m_AchievementsFocused;
	private bool m_SettingsFocused;
	
    /// <summary>
    /// UpdateAlerts also reads this flag: while the dropdown is open, the alert timer pauses, alert
    /// taps are ignored and no new alert is shown.
    /// </summary>
    private bool m_NotificationWidgetOpen;

	/// <summary>
	/// Created in Instance and added under the resource root. UpdateSelectionDonut moves it to the
	/// touch point every frame.
	/// </summary>
	private SVGDonut m_SelectionTimerDonut;

	private SVGEntity m_Wallet;

	private SVGPanel m_XPProgress;
	private SVGText m_XPText;
	private SVGText m_XPLevelText;
    private SVGText m_CoinText;
    private SVGText m_PremiumText;
	private SVGText m_PeopleText;

	//weather variables

	private SVGText m_CurrentWeatherText;
    private SVGText m_WeatherTimerText;
	private SVGEntity m_WeatherNull;


	// edit mode text
	private SVGText m_EditModeText;


	//compass variables
	public static bool s_ShowCompassAndWeather = false;
	
	private SVGEntity m_Compass;
	private SVGImage m_CompassImage;
	/// <summary>
	/// True while the single touch that started on the compass stays on it. The last block of
	/// UpdateCompass keeps claiming the touch while this is set, even if the compass is turned off.
	/// </summary>
	private bool m_TouchingCompass;
	/// <summary>
	/// Seconds left in the double-tap window. A new press sets it to 0.25, a counted release sets
	/// it to 0.5, and every UpdateCompass call counts it down.
	/// </summary>
	private float m_CompassDoubleTapTimer;
	/// <summary>
	/// Release count inside the window. It returns to 0 once the timer drops below zero.
	/// </summary>
	private float m_CompassTaps;

	// day counter
	private int m_LastUpdateSeasonDays = -1;
	private List<SVGEntity> m_DayPips = new List<SVGEntity>();
	private List<SVGEntity> m_DayPipSlots = new List<SVGEntity>();
	/// <summary>
	/// While false, Instance hides all seven pips and slots, and UpdateHudNumbers skips the pip
	/// refresh.
	/// </summary>
	private bool m_EnableDayPips = false;

	// alert system
	private bool m_AlertsOpen;
	/// <summary>
	/// Seconds the current alert stays up. It is set to 4 when the alert appears and only counts
	/// down after the in animation has finished with the dropdown closed.
	/// </summary>
	private float m_AlertTimer;

	private SVGText m_AlertTitle;
	private SVGText m_AlertBody;



	/// <summary>
	/// Group nodes whose visibility ApplyUIMask sets from QuestManager every focused frame.
	/// </summary>
	private SVGEntity m_XP_Null;
	private SVGEntity m_Premium_Null;
	private SVGEntity m_Coins_Null;
	private SVGEntity m_Season_Null;

	private SVGEntity m_People_Null;
	private SVGEntity m_Settings_Null;
	private SVGEntity m_Achievments_Null;
	private SVGEntity m_Inbox_Null;
	private SVGEntity m_Notifications_Null;
	private SVGEntity m_Alert_Null;

	private SVGEntity m_HUD_notificationBG;


	/// <summary>
	/// Pairs a badge root with its count text. UpdateNotificationCounters writes the number and
	/// shows the root only when the count is above zero.
	/// </summary>
	private class NotificationCounter
	{
		public SVGEntity m_Root;
		public SVGText m_Count;
	}

	private NotificationCounter m_TotalNotifications = new NotificationCounter();
	private NotificationCounter m_InboxNotifications = new NotificationCounter();
	private NotificationCounter m_AchivementNotifications = new NotificationCounter();
	private GameAlertManager.Alert m_CurrentAlert = null;

	/// <summary>
	/// Starts true so that the first UpdateNotificationWidget call computes the counts.
	/// </summary>
	private bool m_NotificationCounterDirty = true;

	private int m_AchievementNotices;
	private int m_InboxNotices;
	private int m_TotalNotices;

	/// <summary>
	/// Format string with two placeholders: XP earned into the level and XP the level needs. It
	/// stays empty until EnterPage loads it.
	/// </summary>
	private string m_XPTemplate = string.Empty;

	/// <summary>
	/// The -1 start values differ from any non-negative reading, so the first UpdateHudNumbers call
	/// always writes each text.
	/// </summary>
	private int m_xpValue = -1;
	private int m_CoinsValue = -1;
	private int m_PremiumValue = -1;
	private int m_PeopleValue = -1;
	private int m_PeopleTotalValue = -1;

	/// <summary>
	/// World-space point 20 units in front of the camera, behind the XP widget. Process refreshes
	/// it on every focused frame.
	/// </summary>
	public static Vector3 s_XPCollectWorldPos;

	#endregion

	#region main functionality

    /// <summary>
    /// The resource must contain every name looked up here. Of these nodes, only m_XP_Null is
    /// null-checked later; the rest are used directly.
    /// </summary>
    public override bool Instance()
    {
        bool result = base.Instance();

		m_SelectionTimerDonut = new SVGDonut();
		GetSVGResource().GetHierarchy().GetRoot().AddChild(m_SelectionTimerDonut);

		m_Wallet = GetSVGResource().Find("Wallet_Null");


        m_XPProgress		= GetSVGResource().Find("XPProgress") as SVGPanel;
		m_XPText			= GetSVGResource().FindText("VAR:XP");
		m_XPText.SetTextBoxType (SVGTextBoxType.SVGTextBox_Fit);

        m_XPLevelText 		= GetSVGResource().FindText("VAR:LevelNumber");
        m_CoinText 			= GetSVGResource().FindText("VAR:Coins");
        m_PremiumText 		= GetSVGResource().FindText("VAR:Premium");
		m_PeopleText 		= GetSVGResource().FindText("VAR:People");
		// WEATHER
		m_CurrentWeatherText	= GetSVGResource().FindText("HUDCurrentWeather");
        m_WeatherTimerText 		= GetSVGResource().FindText("HUDTimeUntilNextEvent");

		m_AlertTitle = GetSVGResource().FindText("Alert_Title");
		m_AlertBody =  GetSVGResource().FindText("Alert_Message");

		m_NotificationsWidgetMain	= GetSVGResource().Find("Notifications_Button");
		m_InboxOption               = GetSVGResource().Find("Inbox_Button");
		m_AchievementsOption		= GetSVGResource().Find("Achievements_Button");
		m_SettingsOption			= GetSVGResource().Find("Settings_Button");
		
		// COMPASS/WEATHER
		m_Compass = GetSVGResource().Find("Compass_Null");
		m_CompassImage = GetSVGResource().FindImage("compass");

		// EDIT MODE
		m_EditModeText = GetSVGResource().FindText("EditMode");

		m_WeatherNull = GetSVGResource().Find ("WeatherNull");

		m_XP_Null = GetSVGResource().Find("XP_Null");
		m_Premium_Null = GetSVGResource().Find("Premium_Null");
		m_Coins_Null = GetSVGResource().Find("Coins_Null");
		m_Season_Null = GetSVGResource().Find("SeasonPips_NULL");

		m_People_Null = GetSVGResource().Find("People_Null");
		m_Settings_Null = GetSVGResource().Find("Settings_NULL");
		m_Achievments_Null = GetSVGResource().Find("Achievements_NULL");
		m_Inbox_Null = GetSVGResource().Find("Inbox_NULL");
		m_Notifications_Null = GetSVGResource().Find("Alerts_NULL");
		m_Alert_Null = GetSVGResource().Find ("Notifications_NULL");

		m_HUD_notificationBG = GetSVGResource().Find("HUD_notificationBG");

		// Builds the names PipSlot01 to PipSlot07 and Pip01 to Pip07, so list index 0 holds suffix
		// 01. The fixed "0" prefix only works for single-digit i.
		for (int i = 1; i <= 7; i++) {
			m_DayPipSlots.Add(GetSVGResource ().Find ("PipSlot0" + i));
			m_DayPips.Add(GetSVGResource().Find("Pip0" + i));

		}
		// Both lists have the same length, so one index hides each pip together with its slot.
		if (!m_EnableDayPips) {
			for (int i = 0; i < m_DayPipSlots.Count; i++) {	
				m_DayPips [i].SetVisible (false);
				m_DayPipSlots [i].SetVisible (false);
			}
		}


		m_TotalNotifications.m_Root	= GetSVGResource().Find("NotificationsCounter_NULL");
		m_TotalNotifications.m_Count = GetSVGResource().FindText("NotificationsCount");

		m_InboxNotifications.m_Root	= GetSVGResource().Find("InboxCounter_NULL");
		m_InboxNotifications.m_Count = GetSVGResource().FindText("InboxCount");

		m_AchivementNotifications.m_Root	= GetSVGResource().Find("AchievementsCounter_NULL");
		m_AchivementNotifications.m_Count = GetSVGResource().FindText("AchievementsCount");
		

		// All five event names route to OnNotificaionUpdate, which refreshes the counters now or
		// marks them dirty.
		EventManager.Instance().RegisterForEvent(OnNotificaionUpdate, "fbreciv");
		EventManager.Instance().RegisterForEvent(OnNotificaionUpdate, "fbremv");

		EventManager.Instance().RegisterForEvent(OnNotificaionUpdate, "achvrep");
		EventManager.Instance().RegisterForEvent(OnNotificaionUpdate, "achvload");
		EventManager.Instance().RegisterForEvent(OnNotificaionUpdate, "achClaim");

		// Debug menu
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("HUD", "Show alert", DBGShowAlert);
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("HUD", "Show alert right", DBGShowAlertRight);

        
        return result;
    }

	/// <summary>
	/// On an iPad aspect, scales the four alignment groups to 0.8. Each entry then reloads the XP
	/// template and starts with the dropdown closed and no option focused.
	/// </summary>
	public override void EnterPage()
	{
		base.EnterPage();

        if(MenuRoot.Instance().IsIPadAspect())
        {
            (GetSVGResource().Find("Left:AlignTop") as GeNode).SetScale(0.8f);
            (GetSVGResource().Find("Left:Align") as GeNode).SetScale(0.8f);
            (GetSVGResource().Find("Right:AlignBottom") as GeNode).SetScale(0.8f);
            (GetSVGResource().Find("Right:AlignTop") as GeNode).SetScale(0.8f);
        }

		m_XPTemplate = DictionaryManager.Instance().GetDictionary().GetPhrase("XPThisLevel");

		m_NotificationWidgetOpen = false;

		// The release branch that starts Inbox, Achievements or Settings closes the dropdown but
		// leaves the focus flag set. Clearing the flags here drops that leftover state.
		m_InboxFocused = false;
		m_AchievementsFocused = false;
		m_SettingsFocused = false;
	}


	/// <summary>
	/// Blocks leaving the page until the base class allows it and the dropdown's open or close
	/// animation has finished.
	/// </summary>
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action))
		{
			return false;
		}

		if(!GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).Finished())
		{
			return false;
		}

		return true;
	}

	public override bool Animate()
	{
        return base.Animate();
	}

	private void UpdateDebugItems()
	{
		m_Compass.SetVisible(s_ShowCompassAndWeather);
		m_WeatherNull.SetVisible(s_ShowCompassAndWeather);
		m_EditModeText.SetVisible(Game.IsEditModeActive());
	}

	/// <summary>
	/// Each value is compared with its cached copy, and its text is rewritten only on change. N0
	/// with the invariant culture groups thousands, so 12345 shows as "12,345".
	/// </summary>
	private void UpdateHudNumbers()
	{
		if(m_CoinsValue != Singleton<Economy>.Instance().Coins)
        {
            m_CoinText.SetText(Singleton<Economy>.Instance().Coins.ToString("N0", CultureInfo.InvariantCulture));
            m_CoinsValue = Singleton<Economy>.Instance().Coins;
        }

        if(m_PremiumValue != Singleton<Economy>.Instance().Premium)
        {
			m_PremiumValue = Singleton<Economy>.Instance().Premium;
            m_PremiumText.SetText(Singleton<Economy>.Instance().Premium.ToString("N0", 	CultureInfo.InvariantCulture));
        }

		if(m_xpValue != Singleton<Economy>.Instance().Xp)
		{
			// Example: Xp 150, previous level at 100, next level at 300 gives "50" of "200" in the
			// template.
			int xpIntoLevel = Singleton<Economy>.Instance().Xp - Singleton<Economy>.Instance().XpForPreviousLevel;
			int xpForLevel = Singleton<Economy>.Instance().XpForNextLevel - Singleton<Economy>.Instance().XpForPreviousLevel;

			m_XPText.SetText(string.Format(m_XPTemplate, xpIntoLevel.ToString("N0", CultureInfo.InvariantCulture) , xpForLevel.ToString("N0", CultureInfo.InvariantCulture)) );
			m_XPLevelText.SetText(Singleton<Economy>.Instance().XpLevelTruncated.ToString());
			
			// The bar fill is the fractional part of XpLevel, so 7.25 fills 0.25 of the bar.
			float amount = Singleton<Economy>.Instance().XpLevel - Mathf.FloorToInt(Singleton<Economy>.Instance().XpLevel);
			m_XPProgress.SetHorizontalFillCrop(amount);
			m_xpValue = Singleton<Economy>.Instance().Xp;
		}

		int availablePeople = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
		int totalPeople = GameWorld.GetInstance().GetPeopleManager().GetPopulationCount();

		// Redraws when the available count or the total population changes.
		if(m_PeopleValue != availablePeople || m_PeopleTotalValue != totalPeople)
		{
			m_PeopleValue = availablePeople;
			m_PeopleTotalValue = totalPeople;
			m_PeopleText.SetText(string.Format("{0} / {1}", availablePeople, totalPeople));
		}

		// The compass is not cached; it is rotated every call, with the bearing converted from
		// degrees to radians.
		float bearing = CameraController.GetInstance().GetViewBearing();
		m_Compass.SetRotation(bearing * Mathf.Deg2Rad);

		if(m_EnableDayPips && WeatherManager.IsInstanced())
		{
			int dayToDisplay = WeatherManager.Instance().GetDaysElapedInCurrentSeason();
			if(m_LastUpdateSeasonDays != dayToDisplay)
			{
				// Pip i shows once the elapsed day count reaches i, and its slot shows otherwise.
				// A count of 2 shows pips 0 to 2 and slots 3 to 6.
				for (int i = 0; i < m_DayPips.Count; i++) {	
					m_DayPips [i].SetVisible (dayToDisplay >= i);

					m_DayPipSlots [i].SetVisible (dayToDisplay < i);

				}
			}
		}

	}

	/// <summary>
	/// Only a single touch counts. A press that starts on the compass rotates the camera toward
	/// north while held. A release within the window counts as a tap, and two taps reset the camera
	/// bearing.
	/// </summary>
	private void UpdateCompass()
	{
		if(s_ShowCompassAndWeather)
		{
			TouchData[] touchData = CameraController.GetInstance().GetTouchData();
			int numTouches = CameraController.GetInstance().GetNumTouches();

			if(numTouches == 1)
			{

				if(m_Compass.HitTest(GetSVGPos()))
				{
					// A touch that slides onto the compass without a new press is ignored, because
					// m_TouchingCompass is still false.
					if(touchData[0].touchThisFrame || m_TouchingCompass)
					{
						if(touchData[0].touchThisFrame)
						{
							m_CompassDoubleTapTimer = 0.25f;
						}

						m_TouchingCompass = true;
						CameraController.GetInstance().SetMenusHasTouch();
						CameraController.GetInstance().RotateTowardsNorth(Time.deltaTime, 0.5f);
					}
				}
				else
				{
					m_TouchingCompass = false;
				}
			}
			else
			{
				// Runs on release, or when a second finger lands. Example: press, release within
				// 0.25 s gives taps 1 and a 0.5 s window. A second quick press and release gives
				// taps 2 and resets the camera bearing.
				if(m_TouchingCompass && m_CompassDoubleTapTimer > 0.0f)
				{
					m_CompassTaps += 1;
					m_CompassDoubleTapTimer = 0.5f;

					if(m_CompassTaps >= 2)
					{
						CameraController.GetInstance().ResetCameraBearing();
					}
				}
				m_TouchingCompass = false;
			}
			
			m_CompassDoubleTapTimer -= Time.deltaTime;
			
			if(m_CompassDoubleTapTimer < 0.0f)
			{
				m_CompassTaps = 0.0f;
			}
		
		}

		if(m_TouchingCompass)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
	}

	/// <summary>
	/// Does nothing while the compass and weather are hidden or no weather is set. With no weather,
	/// the texts keep their last values.
	/// </summary>
	private void UpdateWeather()
	{
		if(s_ShowCompassAndWeather)
		{
			if(WeatherManager.Instance().GetCurrentWeather() != null)
			{
				m_CurrentWeatherText.SetText(WeatherManager.Instance().GetCurrentWeather().m_ID);

                if(WeatherManager.Instance().IsWeatherEventActive())
                {
                    m_WeatherTimerText.SetFillColour(Color.red);
                    // During an active event, the red timer counts down the time the event has
                    // left.
                    m_WeatherTimerText.SetNumber(Mathf.CeilToInt(WeatherManager.Instance().GetTimeLeftOfCurrentWeatherEvent()), SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS);
                }
                else
                {
                    int timeUntilWeatherEvent = Mathf.CeilToInt(WeatherManager.Instance().GetTimeUntilNextWeatherEvent());
                    m_WeatherTimerText.SetNumber(timeUntilWeatherEvent, SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS);

                    // The value is rounded up before the test, so 59.2 seconds shows 60 in green,
                    // while 59.0 shows 59 in the 255,103,0 colour.
                    if(timeUntilWeatherEvent < (1 * 60))
                    {
                        m_WeatherTimerText.SetFillColour(MathUtils.ColorFromRGBA(255,103,0));
                    }
                    else
                    {
                        m_WeatherTimerText.SetFillColour(Color.green);
                    }
                }
			}
		}
	}

	/// <summary>
	/// Below the 0.1 threshold, the donut first drops to zero fill and then hides on the next call.
	/// </summary>
	private void UpdateSelectionDonut()
	{
		float minimumTimeToDisplay = 0.1f; // Allows for a little blip to get indentified as a drag and rather than a drag holding
		
		float selectionRatio = CameraController.GetInstance().GetDragSelectionRatio();
		
		if(selectionRatio > minimumTimeToDisplay)
		{
			// Maps the ratio from 0.1 to 1 onto 0 to 1. For example, 0.55 becomes 0.45 / 0.9 =
			// 0.5.
			selectionRatio = selectionRatio - minimumTimeToDisplay;
			selectionRatio /= (1.0f - minimumTimeToDisplay);
			
			m_SelectionTimerDonut.SetVisible(true );
			m_SelectionTimerDonut.SetPosition(GetSVGPos());
			m_SelectionTimerDonut.SetFillPercent(selectionRatio);
		}
		else
		{	
			if(m_SelectionTimerDonut.GetFillPercent() > 0.0f)
			{
				m_SelectionTimerDonut.SetFillPercent(0.0f);
			}
			else
			{
				m_SelectionTimerDonut.SetVisible(false);
			}
		}
	}

    /// <summary>
    /// Runs the notification dropdown. A new press on the main button opens it. While it is open,
    /// holding over an option focuses it, and releasing starts that option's menu. A new press that
    /// focuses nothing new closes it. The same call also refreshes dirty counters and decides when
    /// the badges show.
    /// </summary>
    private void UpdateNotificationWidget()
    {
        TouchData[] touchData   = CameraController.GetInstance().GetTouchData();
        int numTouches          = CameraController.GetInstance().GetNumTouches();

		bool isButtonAction = false;

		if(m_NotificationWidgetOpen)
		{
			// At 3 units per second, the group fades from 1 to 0 in about a third of a second
			// while the dropdown is open. It fades back in while an alert is showing.
			float opacity = m_Notifications_Null.GetOpacity();
			if(opacity > 0.0f)
			{
				opacity -= Time.deltaTime * 3;
				m_Notifications_Null.SetOpacity(opacity);
			}
		}
		else if (m_AlertsOpen)
		{
			float opacity = m_Notifications_Null.GetOpacity();
			if(opacity < 1.0f)
			{
				opacity += Time.deltaTime * 3;
				m_Notifications_Null.SetOpacity(opacity);
			}
		}


        if(numTouches == 1)
        {
            // on notification menu closed
            if(!m_NotificationWidgetOpen)
            {
                // Opening needs a new press on the main button while the group is visible. The
                // sequence queue is cleared before the open sequence is queued.
                if(touchData[0].touchThisFrame && m_Notifications_Null.IsVisible() && m_NotificationsWidgetMain.HitTest(GetSVGPos()))
                {
                    CameraController.GetInstance().SetMenusHasTouch();

                    m_NotificationWidgetOpen = true;

                    GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).ClearSequenceQueue();
                    if(GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).GetQueueLength() == 0 || GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).GetCurrentSequence().GetName() != "Notifications_Open")
                    {
                        GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Open", 0, 1.0f, false, 0);
                    }
                }
            }
            // on notification menu oppen
            else
            {
                bool doButton = touchData[0].touchThisFrame;
                // While the touch is still on the main button and the dropdown animation is still
                // playing, the options are not hit-tested. This stops the opening press from
                // focusing an option.
                if((!m_NotificationsWidgetMain.HitTest(GetSVGPos())||GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).Finished()))
                {
                    // Entering an option plays its select sequence and the touch-down sound, and
                    // cancels the close that this same new press would otherwise trigger. Leaving
                    // the option plays its deselect sequence.
                    if(m_InboxOption.HitTest(GetSVGPos()))
                    {
                        if(!m_InboxFocused)
                        {
                            m_InboxFocused = true;

                            doButton = false;
                            GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Messages).PlaySequence("NotOption1_Select", 0, 1.0f, false, 0);
                            AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
                        }
                    }
                    else if(m_InboxFocused)
                    {
                        m_InboxFocused = false;
                        GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Messages).PlaySequence("NotOption1_DeSelect", 0, 1.0f, false, 0);
                    }
                    
                    if(m_AchievementsOption.HitTest(GetSVGPos()))
                    {
                        if(!m_AchievementsFocused)
                        {
                            m_AchievementsFocused = true;
                            
                            doButton = false;
                            GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Achievements).PlaySequence("NotOption2_Select", 0, 1.0f, false, 0);
                            AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
                        }
                    }
                    else if(m_AchievementsFocused)
                    {
                        m_AchievementsFocused = false;
                        GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Achievements).PlaySequence("NotOption2_DeSelect", 0, 1.0f, false, 0);
                    }
                   
                    if(m_SettingsOption.HitTest(GetSVGPos()))
                    {
                        if(!m_SettingsFocused)
                        {
                            m_SettingsFocused = true;

                            doButton = false;
                            GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Settings).PlaySequence("NotOption3_Select", 0, 1.0f, false, 0);
                            AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
                        }
                    }
                    else if(m_SettingsFocused)
                    {
                        m_SettingsFocused = false;
                        GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Settings).PlaySequence("NotOption3_DeSelect", 0, 1.0f, false, 0);
                    }                    
                }

                // A new press that did not newly focus an option closes the dropdown, including a
                // press on the main button once its animation has finished.
                if(doButton)
                {                
                    GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close", 0, 1.0f, false, 0);
                    m_NotificationWidgetOpen = false;
					isButtonAction = true;
                }
            }
        }
        // process idle states
        else if(numTouches < 1 && m_NotificationWidgetOpen)
        {
            if(m_InboxFocused)
            {
                GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close", 0, 1.0f, false, 0);
                m_NotificationWidgetOpen = false;
				isButtonAction = true;

                MenuRoot.Instance().StartMenu("Inbox");
                AudioManager.Instance().PlaySFX("SFX_ButtonPress");
            }
            else if(m_AchievementsFocused)
            {
                GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close", 0, 1.0f, false, 0);
                m_NotificationWidgetOpen = false;
				isButtonAction = true;

                MenuRoot.Instance().StartMenu("Achievements");
                AudioManager.Instance().PlaySFX("SFX_ButtonPress");
            }
            else if(m_SettingsFocused)
            {
                GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close", 0, 1.0f, false, 0);
                m_NotificationWidgetOpen = false;
				isButtonAction = true;

                MenuRoot.Instance().StartMenu("Settings");
                AudioManager.Instance().PlaySFX("SFX_ButtonPress");
            }
        }

		// Claiming the touch every frame the dropdown is open keeps those touches from reaching
		// the camera.
		if(m_NotificationWidgetOpen)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		//Least amount of logic to see if we need to update the counter;
		if(m_NotificationCounterDirty)
		{
			UpdateNotificationCounters();
		}

		// True while the dropdown is open, on the frame a button closes it, or while the close
		// sequence is still playing. Outside those times the inbox and achievement badges stay
		// hidden, even when UpdateNotificationCounters just showed them.
		bool shouldFlushText = m_NotificationWidgetOpen || 
							   isButtonAction||
							   (GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).GetCurrentSequence().GetName()=="Notifications_Close" && !GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).Finished()	);

		m_Alert_Null.SetShouldFlushText(shouldFlushText);

		m_InboxNotifications.m_Root.SetVisible(shouldFlushText && m_InboxNotices>0);
		m_AchivementNotifications.m_Root.SetVisible(shouldFlushText && m_AchievementNotices>0);
	}

    /// <summary>
    /// Shows one queued alert at a time. While an alert is open, the timer runs and taps on its
    /// background focus the alert's target. When the timer expires, the out sequence plays. When no
    /// alert is open and the popout player is idle, the next queued alert is taken.
    /// </summary>
    private void UpdateAlerts()
    {
        // updating notifications
        if(m_AlertsOpen)
        { 
            if(GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).Finished() && !m_NotificationWidgetOpen) 
            {
                m_AlertTimer -= Time.deltaTime;
                if(m_AlertTimer < 0.0f)
                {
                    m_CurrentAlert = null;
                    m_AlertsOpen = false; 

					// When QuestManager hides the eHUD_Alert element, the right-side in and out
					// sequences are used instead.
					GetSubAnimationPlayer ((int)AnimationPlayer.eAlertPopout).PlaySequence(!QuestManager.Instance().GetElementVisibility (UIElement.eHUD_Alert)? "NotificationAlert_Out_Right" : "NotificationAlert_Out");
                }
            }
            // m_CurrentAlert is cleared when the timer expires, so taps during the out animation
            // do nothing.
            if(m_CurrentAlert != null && !m_NotificationWidgetOpen)
            {
                TouchData[] touchData   = CameraController.GetInstance().GetTouchData();
                int numTouches          = CameraController.GetInstance().GetNumTouches();
                if(numTouches == 1)
                {
                    if(touchData[0].touchThisFrame)
                    {
                        Vector2 pos = GetSVGPos();
                        
                        // The tap must hit the alert background but not the dropdown button, which
                        // shares the screen area with it.
                        if(m_HUD_notificationBG.HitTest(pos) && !m_NotificationsWidgetMain.HitTest(GetSVGPos()))
                        {
                            // With a building, the alert selects that building. Without one, it
                            // cancels the current selection and makes the camera track the alert's
                            // target position.
                            if (m_CurrentAlert.m_Building != null)
							{
								GameWorld.GetInstance ().SelectBuilding (m_CurrentAlert.m_Building, true);
							}
							else
							{
								GameWorld.GetInstance ().CancelCurrentSelection ();
								CameraController.GetInstance().CameraTrackTransform(m_CurrentAlert.m_TargetPos);
							}

                            CameraController.GetInstance().SetMenusHasTouch();
                        }
                    }
                }
            }
        }     
        // process for each alert that is queuing up
        else
        { 
            List<GameAlertManager.Alert> currentAlerts = Singleton<GameAlertManager>.Instance().GetHUDAlertQueue();

            // check to see if we should show an alert            
			if(currentAlerts.Count > 0 && !m_NotificationWidgetOpen && GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).Finished())
            {
                m_AlertsOpen = true;
                GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence(!QuestManager.Instance().GetElementVisibility (UIElement.eHUD_Alert) ? "NotificationAlert_In_Right" : "NotificationAlert_In");
                m_CurrentAlert = currentAlerts[0];
                SetAlertText(m_CurrentAlert);
                // The alert is removed from the list that GetHUDAlertQueue returned, and the
                // 4-second timer is set only after the text is filled.
                currentAlerts.RemoveAt(0);
                m_AlertTimer = 4.0f;
            }
        }
    }

	/// <summary>
	/// Clears the dirty flag first, then recounts from scratch. For example, 2 achievements waiting
	/// for a star and 3 messages give badges of 2, 3 and a total of 5.
	/// </summary>
	public void UpdateNotificationCounters()
	{
		m_NotificationCounterDirty = false;
		m_AchievementNotices = 0;
		
		ReadOnlyCollection<AchievementData> achievements = AchievementsDatabase.Instance().GetAchievements();
		for (int i = 0; i < achievements.Count; i++)
		{
			if (achievements[i].IsWaitingToClaimStar())
			{
				m_AchievementNotices++;
			}
		}
		
		m_InboxNotices = FacebookManager.Instance().GetMessagesForCurrentUser().Count;
		m_TotalNotices = m_InboxNotices + m_AchievementNotices;
		
		m_TotalNotifications.m_Count.SetText(m_TotalNotices.ToString());
		m_InboxNotifications.m_Count.SetText(m_InboxNotices.ToString());
		m_AchivementNotifications.m_Count.SetText(m_AchievementNotices.ToString());


		m_TotalNotifications.m_Root.SetVisible(m_TotalNotices>0);
		m_InboxNotifications.m_Root.SetVisible(m_InboxNotices>0);
		m_AchivementNotifications.m_Root.SetVisible(m_AchievementNotices>0);

	}

    /// <summary>
    /// Each field is checked on its own. Keys with a dictionary phrase are set as text tags, and
    /// any other string is shown as given.
    /// </summary>
    private void SetAlertText(GameAlertManager.Alert alert)
    {
        if(DictionaryManager.Instance().GetDictionary().GetPhrase(alert.m_Title) != null)
        {
            m_AlertTitle.SetTextTag(alert.m_Title);
        }
        else
        {
            m_AlertTitle.SetText(alert.m_Title);
        }

        if(DictionaryManager.Instance().GetDictionary().GetPhrase(alert.m_Message) != null)
        {
            m_AlertBody.SetTextTag(alert.m_Message);
        }
        else
        {
            m_AlertBody.SetText(alert.m_Message);
        }
    }

	/// <summary>
	/// Process returns early without focus, so the mask is applied only on focused frames, but on
	/// every such frame whatever the current menu name.
	/// </summary>
	private void ApplyUIMask()
	{
		m_XP_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_XP));
		m_Premium_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Premium));
		m_Coins_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Coins));
		m_Notifications_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Notifications));
		m_Settings_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Settings));
		m_Inbox_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Inbox));
		m_Season_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_SeasonPips));
		m_People_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_People));
		m_Achievments_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Achievements));
		m_Alert_Null.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Alert));

	}
	#endregion

	#region process

	/// <summary>
	/// While the HUD is the current menu, the refresh is deferred to the next
	/// UpdateNotificationWidget. Otherwise it runs here, because that method only runs while the
	/// HUD is current.
	/// </summary>
	private void OnNotificaionUpdate(object data)
	{
		if(MenuRoot.Instance().GetCurrentMenuName() == "HUD")
		{
			m_NotificationCounterDirty = true;
		}
		else
		{
			UpdateNotificationCounters();
		}
	}


	/// <summary>
	/// The display refresh runs on every focused frame. Touch handling, alerts and menu events also
	/// need the HUD to be the current visible menu. The visibility mask comes last.
	/// </summary>
	public override void Process()
	{
		base.Process();

        if(!HasFocus())
        {
            return;
        }

        UpdateDebugItems();
		UpdateHudNumbers();
		UpdateWeather();
		UpdateSelectionDonut();


		if(m_XP_Null != null)
		{
			Vector2 position = m_XP_Null.GetWorldPosition();
        	// The converted position is scaled by the camera's pixel size, so it is a fraction of
        	// the screen. For example, 0.5, 0.5 on a 1920 by 1080 camera gives pixel 960, 540.
        	Vector3 screenSpacePos = SVGSpaceToScreenSpace(position);

			Camera cam = CameraController.GetInstance().GetCamera();
			screenSpacePos.x *= cam.pixelWidth;
			screenSpacePos.y *=  cam.pixelHeight;
			screenSpacePos.z = 20;
			s_XPCollectWorldPos = cam.ScreenToWorldPoint(screenSpacePos);


			Vector2 svgPos = WorldSpaceToSVGSpace(s_XPCollectWorldPos,cam);
		}
        
        
        if(MenuRoot.Instance().GetCurrentMenuName() == "HUD" && MenuRoot.Instance().IsVisible())
		{ 
            // UpdateAlerts runs after UpdateNotificationWidget, so it sees the dropdown state from
            // this frame.
            UpdateCompass();
            UpdateNotificationWidget();
			UpdateAlerts();

            // Each handled event resets MenuEvent to 0, so its action runs only once.
            // eNotificationButton only clears the event.
            int menuAction = MenuRoot.Instance().GetMenuVars().MenuEvent;
            if(menuAction == 0)
            {
            }
            else
            {
                MenuAction action = (MenuAction)(menuAction);
                switch(action)
                {
				case MenuAction.eNotificationButton:
					{
						MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					}break;
					
				case MenuAction.eIAP:
					{
						MenuRoot.Instance().StartMenu("IAP");
						MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					}break;
				case MenuAction.ePeople:
					{
						MenuLayerHUDCampStatus.OpenMenu(MenuLayerHUDCampStatus.Tab.ePeople);
						MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					}break;
                }
            }		    
        }

		ApplyUIMask();
	}

    #endregion

    /// <summary>
    /// Plays the in sequence and queues the out sequence directly. m_AlertsOpen, m_AlertTimer and
    /// m_CurrentAlert are left unchanged.
    /// </summary>
    public void DBGShowAlert()
    {
        GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence("NotificationAlert_In");
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).QueueSequence("NotificationAlert_Out", 0, 1.0f, false, 5.0f);
    }

    /// <summary>
    /// Same as DBGShowAlert, but with the right-side in and out sequences.
    /// </summary>
    public void DBGShowAlertRight()
    {
        GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence("NotificationAlert_In_Right");
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).QueueSequence("NotificationAlert_Out_Right", 0, 1.0f, false, 5.0f);
    }
	
}
