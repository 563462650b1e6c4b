/*
 * Scripts a tutorial storm. After a delay it builds a special weather event, focuses the camera on
 * the camp fire and has the player enable gathering at the fire. It then damages buildings and
 * returns the weather to calm. m_Delay is one countdown shared by the phases: it is reloaded with
 * a constant on some transitions and reduced by Time.deltaTime in the phases that wait. Each
 * Process call advances at most one phase, and eDone claims the quest.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using System.Collections.Generic;

public class QuestTypeTutorialWeatherEvents : QuestType
{
	private enum Phase
	{
		eWait,
		eStartWeather,
		eFocusOnFire,
		eHighlightGatherAtFire,
		eGatherAtFire,
		eDamageBuildings,
		eDone
	}

	/// <summary>
	/// In seconds: 10 before the storm starts, 3 after it starts and again before the damage, and 3
	/// more once the letterbox is in place.
	/// </summary>
	private const float m_QuestDelay = 10.0f;
	private const float m_WeatherDelay = 3.0f;
	private const float m_LetterboxDelay = 3.0f;

	private Phase m_Phase = Phase.eWait;

	private MenuLayerHUDContext m_ContextMenu = null;
	private SVGEntity m_GatherContextButton = null;
	private float m_Delay = QuestTypeTutorialWeatherEvents.m_QuestDelay;

	public QuestTypeTutorialWeatherEvents() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		if (m_ContextMenu == null)
		{
			m_ContextMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDContext") as MenuLayerHUDContext;
		}

		// past the early shit - touching the menus now produces scene rotation
		if (m_Phase > Phase.eStartWeather && m_Phase != Phase.eDone)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
		switch(m_Phase)
		{
		case Phase.eWait:
			// The countdown pauses while the LevelUp menu is current. The storm also waits until
			// no building is selected.
			if (MenuRoot.Instance().GetCurrentMenuName() != "LevelUp")
			{
				m_Delay -= Time.deltaTime;
				if (m_Delay <= 0 && GameWorld.GetInstance().GetSelectedBuilding() == null)
				{
					WeatherDatabase.WeatherEvent weatherEvent		= new WeatherDatabase.WeatherEvent();
					weatherEvent.m_ID								= "TutorialStorm";
					weatherEvent.m_IsSpecialEvent					= true;
					weatherEvent.m_WellBeing						= -40.0f;
					weatherEvent.m_HUDAlert							= "Alert_WeatherStorm";
					weatherEvent.m_VFX								= "Prefabs/Effects/Weather/HeavyRain";
					weatherEvent.m_2DVFX							= "2DVFX/WaterOnScreen";
					weatherEvent.m_Audio							= "AMB_Storm1";
					weatherEvent.m_RainImpactRate					= 5.0f;
					weatherEvent.m_VFXCameraOffset					= 7.0f;
					weatherEvent.m_CloudShadow						= "WorldEffects/CloudMapStorm";
					weatherEvent.m_CloudShadowSpeed					= 0.002f;
					weatherEvent.m_Lightning						= true;
					weatherEvent.m_Fog								= false;
					weatherEvent.m_FogSpeed							= 0.0f;
					weatherEvent.m_LightShafts						= false;
					weatherEvent.m_WindPower						= 3;
					weatherEvent.m_SeaPower							= 3;
					// 216000 seconds is 60 hours. Minimum and maximum are equal, so the duration
					// has no spread, and eDone later replaces this weather with Calm.
					weatherEvent.m_MinTimeSeconds					= 216000.0f;
					weatherEvent.m_MaxTimeSeconds					= 216000.0f;
					weatherEvent.m_DamagePerSecond					= 0.0f;
					weatherEvent.m_EnabledInSpring					= true;
					weatherEvent.m_EnabledInSummer					= true;
					weatherEvent.m_EnabledInAutumn					= true;
					weatherEvent.m_EnabledInWinter					= true;
					weatherEvent.m_SkyLightIntensity                = 0.7f;

					Singleton<WeatherManager>.Instance().SetWeather(weatherEvent);

					m_Delay = QuestTypeTutorialWeatherEvents.m_WeatherDelay;
					m_Phase = Phase.eStartWeather;
				}
			}
			break;
		case Phase.eStartWeather:
			m_Delay -= Time.deltaTime;
			if (m_Delay <= 0 &&
				MenuLayerMessage.GetMessageQueueCount() < 1 &&
				MenuRoot.Instance().GetCurrentMenuName() == "HUD")
			{
				CameraController.GetInstance().SetFocusOnLocation(true, CampFire.GetInstance().transform.position);
				MenuLayerMessage.QueueMessage(
					MenuLayerMessage.GetPhrase("TutorialWeatherEvents1"),
					MenuLayerMessage.Location.eTutorialRight);

				m_Phase = Phase.eFocusOnFire;
			}
			break;
		case Phase.eFocusOnFire:
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
			// wait until letterbox is closed
			if (MenuLayer2DSpotlight.GetInstance().SetLetterBox(true))
			{
				MenuLayerMessage.QueueMessage(
					MenuLayerMessage.GetPhrase("TutorialWeatherEvents2"),
					MenuLayerMessage.Location.eTutorialRight);
				m_Delay = QuestTypeTutorialWeatherEvents.m_LetterboxDelay;
				m_Phase = Phase.eHighlightGatherAtFire;
			}
			break;
		case Phase.eHighlightGatherAtFire:
			m_Delay -= Time.deltaTime;
			if (m_Delay <= 0 && MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				CameraController.GetInstance().SetFocusOnLocation(false);
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);

				// The selection and the button lookup are retried each call until the context menu
				// is fully open and holds a GatherAtFire button. By then the delay is already at
				// or below zero, so it no longer holds the phase back.
				GameWorld.GetInstance().SelectBuilding(CampFire.GetInstance(), false);
				m_GatherContextButton = m_ContextMenu.FindContextButton("GatherAtFire");
				
				if (m_GatherContextButton != null && m_ContextMenu.IsFullyOpen())
				{
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_GatherContextButton);

					m_Phase = Phase.eGatherAtFire;
				}
			}
			break;
		case Phase.eGatherAtFire:
			// Re-aimed each call so the spotlight keeps tracking the button's current world
			// position.
			MenuLayer2DSpotlight.GetInstance().SetDesiredPosition(m_GatherContextButton.GetWorldPosition());
			if (CampFire.GetInstance().IsGatherAtFireEnabled())
			{
				GameWorld.GetInstance().CancelCurrentSelection();
				MenuLayer2DSpotlight.GetInstance().HideSpot(false);

				// damage all buildings
				m_Delay = QuestTypeTutorialWeatherEvents.m_WeatherDelay;
				m_Phase = Phase.eDamageBuildings;
			}
			break;
		case Phase.eDamageBuildings:
			m_Delay -= Time.deltaTime;
			if (m_Delay <= 0)
			{
				List<Building> damageables = GameWorld.GetInstance().GetDamageableBuildings();
				for (int i = 0; i < damageables.Count; i++)
				{
					Building building = damageables[i];
					// Only buildings above half health are hit, and each is brought down to
					// exactly half. Example: max HP 200 and HP 160 give a target of 100, so 60
					// damage is applied.
					if (building.GetHealthPercent() > 0.5f)
					{
						float targetHP	= building.GetMaxHP() * 0.5f;
						float hpToApply = building.GetHP() - targetHP;
						building.ApplyDamage(hpToApply);
					}
				}

				MenuLayerMessage.QueueMessage(
					MenuLayerMessage.GetPhrase("TutorialWeatherEvents3"),
					MenuLayerMessage.Location.eTutorialRight);

				m_Phase = Phase.eDone;
			}
			break;
		case Phase.eDone:
			// Ends the tutorial storm by switching to the Calm weather ID.
			Singleton<WeatherManager>.Instance().SetWeather("Calm");
			m_State = QuestState.Claimed;
			break;
		}
	}
}
