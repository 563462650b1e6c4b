/*
 * Scripted first-build lesson, advanced by Process once the world has loaded. It first sends
 * people to points on a circle around m_FocalPoint, and when the first person stops, it tops up
 * resources for a level-1 campfire. A nested BuildPhase machine then limits the build menu to
 * opening it and picking the CampFire item, and steps back when the player closes the menu or
 * deselects. Once a fire is placed and finished, people gather and celebrate for a timed spell
 * before the quest is claimed. Only m_Phase is saved.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialBuildMenu : QuestTypeTutorial
{
	private enum Phase
	{
		eFollowPeople,
		eTrackPerson,

		eBuildFire,
		eConfirmPlacement,
		eGatherAtFire,
		eDone,
	};

	private enum BuildPhase
	{
		eStartPhase,
		eOpenMenu,
		eSelectBuilding,
		ePlaceBuilding,
	};

	private Phase m_Phase = Phase.eFollowPeople;
	private BuildPhase m_BuildPhase = BuildPhase.eStartPhase;

	/// <summary>
	/// Filled in eFollowPeople with each person's AI character. Index 0 becomes the character whose
	/// arrival ends eTrackPerson.
	/// </summary>
	private List<AICharacter> m_AllAI = new List<AICharacter>();
	private AICharacter m_CharacterToFollow = null;

	private MenuLayerHUDBuildMenu m_BuildMenu = null;
	private MenuLayerTutorial m_TutorialLayer = null;

	/// <summary>
	/// Seconds left in the eDone celebration. It is reset to 3 in eGatherAtFire before being
	/// counted down.
	/// </summary>
	private float m_StateTimer = 3.0f;
		
	public QuestTypeTutorialBuildMenu() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		// Waits while the world is still loading or a scene load is in progress.
		if(GameWorld.GetInstance().IsFullyLoaded() == false || Game.Instance().IsLoadingScene())
		{
			return;
		}

		if (m_BuildMenu == null)
		{
			m_BuildMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDBuildMenu") as MenuLayerHUDBuildMenu;
		}

		if (m_TutorialLayer == null)
		{
			m_TutorialLayer = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerTutorial") as MenuLayerTutorial;
		}

		// Takes the first person as soon as the world is ready. The null check below pauses the
		// lesson until that person has an AI character.
		if (m_CharacterToFollow == null)
		{
			m_CharacterToFollow = GameWorld.GetInstance().GetPeopleManager().GetAllPeople()[0].GetAICharacter();
		}

		if (m_CharacterToFollow == null)
		{
			return;
		}

		switch (m_Phase)
		{
			case Phase.eFollowPeople:
			{
				// Only the CampFire item is allowed in the build menu until eConfirmPlacement
				// clears the item whitelist.
				m_BuildMenu.SetItemWhitelist(new List<string> { "CampFire" } );

				List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
				for (int i = 0; i < people.Count; ++i)
				{
					m_AllAI.Add(people[i].GetAICharacter());
				}

				// People are spread evenly on a circle of radius 5 around the focal point. With 4
				// people the angle is 90, so the targets sit at 0, 90, 180 and 270 degrees about
				// the up axis.
				float angle = 360.0f / people.Count;
				for (int i = 0; i < m_AllAI.Count; ++i)
				{
					if(i == 0)
					{
						m_CharacterToFollow = m_AllAI[i];
					}

					Quaternion rotation = Quaternion.AngleAxis(angle * i, Vector3.up);
					Vector3 targetLocation = m_FocalPoint + (rotation * Vector3.forward * 5.0f);
					m_AllAI[i].MoveToLocation(targetLocation);
				}

				m_Phase = Phase.eTrackPerson;
			}
			break;
			
			case Phase.eTrackPerson:
			{
				{
					if(m_CharacterToFollow.IsTravelling() == false)
					{
						m_Phase = Phase.eBuildFire;

						// Top up resources after tracking
						EconomyLevelData data = EconomyDatabase.Instance().GetEntry("CampFire", 1);
						// Each resource key and amount from the level-1 CampFire cost entry is
						// passed to TopUpResource, and an autosave is then requested.
						foreach (KeyValuePair<string, int> pair in data.m_ResourceCosts)
						{
							Economy.Instance().TopUpResource(pair.Key, pair.Value);
						}

						GameWorld.GetInstance().RequestAutoSave();
					}
				}
			}
			break;

			case Phase.eBuildFire:
			{
				// While the build menu is open, the camera aims 5 units along x from the focal
				// point; otherwise it aims at the focal point itself. This is set on every call
				// during eBuildFire.
				Vector3 offset = MenuLayerHUDBuildMenu.IsOpen() ? new Vector3(5, 0, 0) : Vector3.zero;
				CameraController.GetInstance().SetFocusOnLocation(true, m_FocalPoint + offset);

				switch (m_BuildPhase)
				{
					case BuildPhase.eStartPhase:
					{
						// Only the open action is allowed, and the build button plays its pulse
						// sequence (loop count -1) until the menu is opened.
						m_BuildMenu.ClearMenuActionWhitelist();
						m_BuildMenu.WhitelistMenuAction(MenuLayerHUDBuildMenu.MenuAction.eOpen);

						MenuLayer2DSpotlight.GetInstance().HideSpot(false);
						QuestManager.Instance().SetElementVisibility(UIElement.eBuild_OpenClose, true);
						QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Alert, true);
						QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Settings, true);
						QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);

						MenuLayerHUD layer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUD") as MenuLayerHUD;
						layer.UpdateNotificationCounters();

						m_BuildMenu.GetSubAnimationPlayer().PlaySequence("BuildButton_TutPulse", -1, 1.0f, false, 0.0f);

						m_BuildPhase = BuildPhase.eOpenMenu;
						break;
					}

					case BuildPhase.eOpenMenu:
					{
						if (MenuLayerHUDBuildMenu.IsOpen())
						{
							MenuLayer2DSpotlight.GetInstance().SetLayerBehindMenus();
							MenuLayer2DSpotlight.GetInstance().ShowSpot3D(m_FocalPoint, 10.0f);

							// Once the menu is open, only the first item slot's action is allowed,
							// and the spotlight covers a radius of 10 around the focal point. The
							// tutorial layer queues its intro and then its idle sequence.
							m_BuildMenu.ClearMenuActionWhitelist();
							m_BuildMenu.WhitelistMenuAction(MenuLayerHUDBuildMenu.MenuAction.eUpdateItem0);

							m_BuildMenu.GetSubAnimationPlayer().StopLooping();
							m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
							m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_In", 0, 1.0f, false, 0.0f);
							m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_Idle", -1, 1.0f, false, 0.0f);

							m_BuildPhase = BuildPhase.eSelectBuilding;
						}
						break;
					}

					case BuildPhase.eSelectBuilding:
					{
						if (m_BuildMenu.IsItemSelected())
						{
							m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
							m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_Out", 0, 1.0f, false, 0.0f);

							m_BuildPhase = BuildPhase.ePlaceBuilding;
						}
						else if (MenuLayerHUDBuildMenu.IsOpen() == false)
						{
							m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
							m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_Out", 0, 1.0f, false, 0.0f);

							// Closing the menu without choosing goes back to eStartPhase, which
							// applies the open-only whitelist and the pulse again.
							m_BuildPhase = BuildPhase.eStartPhase;
						}

						break;
					}

					case BuildPhase.ePlaceBuilding:
					{
						// If the selection is dropped before a fire exists, the lesson returns to
						// item selection. Once a fire exists and is no longer being dragged, the
						// placement counts even while it is still under construction.
						if (CampFire.GetInstance() == null && !m_BuildMenu.IsItemSelected())
						{
							m_BuildPhase = BuildPhase.eSelectBuilding;
						}
						else if(CampFire.GetInstance() != null && CampFire.GetInstance().IsBeingDragged() == false)
						{
							CameraController.GetInstance().SetFocusOnCharacter(null);

							m_Phase = Phase.eConfirmPlacement;

							GameWorld.GetInstance().RequestAutoSave();
						}

						break;
					}
				}
			}
			break;

			case Phase.eConfirmPlacement:
			{
				// Waits until the placed fire finishes building, then lifts the menu restrictions
				// and the camera focus and turns on gathering at the fire.
				if (CampFire.GetInstance() != null && CampFire.GetInstance().IsInBuildOrUpgradeState() == false )
				{
					m_BuildMenu.ClearItemWhitelist();
					m_BuildMenu.ClearMenuActionWhitelist();

					MenuLayer2DSpotlight.GetInstance().HideSpot(false);

					CameraController.GetInstance().SetFocusOnLocation(false);
					CampFire.GetInstance().SetGatherAtFire(true);

					m_Phase = Phase.eGatherAtFire;
				}
			}
			break;

			case Phase.eGatherAtFire:
			{
				// Celebration is switched on once and the phase moves on at once, so eDone starts
				// its countdown on the next call.
				AICharacter.SetGlobalCelebration(true);
				CameraController.GetInstance().SetFocusOnCharacter(null);

				m_Phase = Phase.eDone;
				m_StateTimer = 3.0f;
			}
			break;

			// The celebration lasts the three-second timer set above, then the lesson is claimed.
			case Phase.eDone:
			{
				// At 60 frames per second, the 3-second timer reaches zero after about 180 calls.
				// Until then the case breaks out early.
				m_StateTimer -= Time.deltaTime;
				if (m_StateTimer > 0.0f)
				{
					break;
				}
				CampFire.GetInstance().SetGatherAtFire(false);
				AICharacter.SetGlobalCelebration(false);

				{
					m_State = QuestState.Claimed;
				}
			}
			break;
		}
	}

	public override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);

		// Only the outer phase is stored. BuildPhase, the AI list and the timer take their field
		// defaults after a load.
		data["Phase"] = (int)m_Phase;
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);

		JToken subToken = data["Phase"];
		if (subToken != null)
		{
			m_Phase = (Phase) (int)subToken;

			// Check for old save
			if((int)m_Phase < (int)Phase.eConfirmPlacement)
			{
				// A saved eFollowPeople, eTrackPerson or eBuildFire restarts the whole lesson
				// here. eConfirmPlacement, eGatherAtFire and eDone resume as saved.
				m_Phase = Phase.eFollowPeople;
			}
		}
	}
}
