/*
 * Runs a timed harvest on a building, from the player picking an action in the context menu to
 * paying the result out to the workers. OnContextButton stores the chosen action id, and
 * StartHarvesting later turns it into the running m_HarvestAction with its duration and workers.
 * Each Update adds unpaused game time to the elapsed count, swaps the crop model by progress and
 * calls CompleteHarvest once the duration is reached. FinishHarvesting and CancelHarvesting both
 * clear the action, season and worker list and request an autosave. Serialize and DeSerialize
 * carry the running state across saves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Jet.SVG;
using Jet;
using System;

public class HarvestableBuilding : Building
{
	protected GameObject m_CropAsset;
	/// <summary>
	/// Database entry for the crop model currently shown; it is null whenever no model is spawned.
	/// </summary>
	protected CropAssetsDatabase.CropAssetData m_CropAssetData;
	protected HarvestAction m_HarvestAction;

	/// <summary>
	/// Duration and elapsed time of the running harvest, in the seconds returned by
	/// GetSecondsToComplete and compared with each other by IsHarvesting and IsHarvestingComplete.
	/// </summary>
	protected int m_HarvestTimeToComplete;
	protected int m_HarvestTimeElapsed;
	/// <summary>
	/// Game-time stamp of the last Update, used to work out how much time passed since then.
	/// </summary>
	protected int m_HarvestTimeLastUpdated;
	/// <summary>
	/// Amount already paid out from this harvest. FinishHarvesting and SetHarvestItem subtract it
	/// from the full amount.
	/// </summary>
	protected int m_HarvestClaimed;

	/// <summary>
	/// Growth stage of the spawned crop model; -1 means no model is shown and forces a reload on
	/// the next stage above 0.
	/// </summary>
	protected int m_CurrentCropAssetStage = -1;
	protected string m_DesiredHarvestAction = string.Empty;
	/// <summary>
	/// Season the harvest began in. It fixes the resource id and tool for the whole harvest, even
	/// if the season changes while it runs.
	/// </summary>
	protected WeatherManager.Season m_SeasonHarvestActionStarted = WeatherManager.Season.eUnknown;

	private string m_ContextClaimId = string.Empty;
	protected List<PeopleManager.Person> m_HarvestWorkers = new List<PeopleManager.Person>();

	/// <summary>
	/// Starts true so that Update does not pause a building that has no harvest. StartHarvesting
	/// sets it to false.
	/// </summary>
	protected bool m_AWorkerHasArrived = true;

	public override bool UseOffsetCameraWhenSelected()
	{
		return false;
	}
	
	protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);

		// A running harvest offers only Cancel. Otherwise there is one button for each action left
		// after filtering, but only when the building is idle and the quest UI allows it.
		if (IsNotBeingBuilt() && GetEconomyData() != null)
		{
			if (IsHarvesting())
			{
				buttons.Add(new ContextButton("CancelHarvest", ContextButton.Icon.Cross));
			}
			else if (IsHarvestingAllowed() && QuestManager.Instance().GetElementVisibility(UIElement.eContext_Harvest))
			{
				List<HarvestAction> actions = GetFilteredHarvestActions();
				for (var i = 0; i < actions.Count; ++i)
				{
					HarvestAction action = actions[i];
					string actionResourceId = action.GetResourceId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason());
					string icon = Jet.Singleton<Economy>.Instance().GetHUDResouceIconPath(actionResourceId);
					// The icon uses the resource for the current season, while the title asks for
					// the resource with an unknown season.
					ContextButton button = new ContextButton(action.ActionId, icon, false, false, true);
					button.m_Title = action.GetResourceId(WeatherManager.Season.eUnknown);
					buttons.Add(button);
				}
			}
		}
	}

	protected virtual bool IsHarvestingAllowed()
	{
		return m_BuildState == BuildState.eBuildState_Idle;
	}

	/// <summary>
	/// Drops actions the player's truncated XP level has not reached, actions not available this
	/// season and actions whose unlock level is tech soft-capped. It then counts the survivors by
	/// the resource they reward this season.
	/// </summary>
	protected virtual List<HarvestAction> GetFilteredHarvestActions()
	{
		List<HarvestAction> actions = GetEconomyData().m_HarvestActions;
		List < HarvestAction > filteredActions = new List<HarvestAction>();

		// Too many double rewards of the same resource: keep only one action per reward resource.
		Dictionary<string, int> rewardResourceCount = new Dictionary<string, int>();
		for (int i = 0; i < actions.Count; ++i)
		{
			HarvestAction action = actions[i];
			if (Jet.Singleton<Economy>.Instance().XpLevelTruncated < action.UnlocksAtXpLevel)
				continue;
			if (!action.IsAvailableInSeason(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason()))
				continue;
			if (TechTree.Instance().IsTechSoftCapped(action.UnlocksAtXpLevel))
				continue;
			
			filteredActions.Add(action);

			string rewardResource = action.GetResourceId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason());
			if (rewardResourceCount.ContainsKey(rewardResource))
			{
				++rewardResourceCount[rewardResource];
			} else
			{
				rewardResourceCount.Add(rewardResource, 1);
			}
		}

		foreach (KeyValuePair<string, int> rewardResource in rewardResourceCount)
		{
			if (rewardResource.Value > 1)
			{
				// Remove last duplicated item, assume the list is ordered correctly by GetAmountOnComplete
				List < HarvestAction > actionsWithToolReward = new List<HarvestAction>();
				for (int i = 0; i < filteredActions.Count; ++i)
				{
					if (filteredActions[i].GetResourceId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason()) == rewardResource.Key)
					{
						actionsWithToolReward.Add(filteredActions[i]);
					}
				}

				// Sorted by the amount they give with five workers, from smallest to largest.
				actionsWithToolReward = actionsWithToolReward.OrderBy(o => o.GetAmountOnComplete(5)).ToList<HarvestAction>();

				bool hasAToolItemInStore = false;
				// Walking from the largest amount down keeps the largest-amount action whose tool
				// the player owns and removes every other one. If no tool is owned, only the
				// smallest stays. Example: amounts 2, 4 and 6 with the tool owned only for 4
				// leaves just 4. With no tools owned it leaves just 2.
				for (int i = actionsWithToolReward.Count - 1; i >= 0; --i)
				{
					if (!hasAToolItemInStore && Jet.Singleton<Economy>.Instance().GetResourceAmount(actionsWithToolReward[i].GetToolId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())) > 0)
					{
						hasAToolItemInStore = true;
					}
					else if (i > 0 || (i == 0 && hasAToolItemInStore != false))
					{
						filteredActions.Remove(actionsWithToolReward[i]);
					}
				}
			}
		}

		return filteredActions;
	}

	public override void OnContextButton(ContextButton button)
	{
		base.OnContextButton(button);

		if (button.m_ID == "CancelHarvest")
		{
			CancelHarvesting();
			Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eProductionCancelled);
		}
		else
		{
			// Only stores the picked action and opens the Harvest menu; StartHarvesting later
			// reads m_DesiredHarvestAction and starts the harvest.
			List<HarvestAction> actions = GetEconomyData().m_HarvestActions;
			for (var i = 0; i < actions.Count; ++i)
			{
				HarvestAction action = actions[i];
				if (button.m_ID == action.ActionId)
				{
					m_DesiredHarvestAction = button.m_ID;
					MenuRoot.Instance().StartMenu("Harvest", false);
				}
			}
		}
	}

	public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
	{
		if (IsHarvesting())
		{
			// Field workers use the scythe animation when the action's tool in the starting season
			// is Scythe, and the spade animation otherwise.
			if (m_BuildingType == "Field")
			{
				if (m_HarvestAction.GetToolId(m_SeasonHarvestActionStarted) == "Scythe")
				{
					return AnimationMappings.AnimationID.Interact_WithScythe;
				}
				else
				{
					return AnimationMappings.AnimationID.Interact_WithSpade;
				}
			}
			else if (m_DatabaseID.Contains("Rocks"))
			{
				return AnimationMappings.AnimationID.Interact_Build2;
			}
			else
			{
				return AnimationMappings.AnimationID.Interact;
			}
		}

		return base.GetAIInteractionAnimation(person);
	}

	public override Vector3 GetLocationForAIToVisit()
	{
		if (m_BuildingType == "Field")
		{
			// Spreads field workers over a random point within plus or minus 30% of the grid size
			// on each axis. A 4x4 grid gives offsets in -1.2..1.2.
			Vector3 value = transform.position;

			float limitX;
			float limitZ;
			limitX = GetGridSize().x * 0.3f;
			limitZ = GetGridSize().y * 0.3f;

			value += new Vector3(UnityEngine.Random.Range(-limitX, limitX), 0f, UnityEngine.Random.Range(-limitZ, limitZ));
			return value;
		}

		return base.GetLocationForAIToVisit();
	}

	protected override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);

		// Harvest keys are written only while an action is set, so DeSerialize uses HAction being
		// present as the sign of a running harvest.
		if (m_HarvestAction != null)
		{
			data["HAction"] = m_HarvestAction.ActionId;
			data["HClaimed"] = m_HarvestClaimed;
			data["HDuration"] = m_HarvestTimeToComplete;
			data["HElapsed"] = m_HarvestTimeElapsed;
			data["HUpdated"] = m_HarvestTimeLastUpdated;

			var pids = new JArray ();
			for(int i=0; i<m_HarvestWorkers.Count; i++)
				pids.Add (m_HarvestWorkers[i].Id);
	
			data["HWorkers"] = pids;

			data["SHAS"] = (int)m_SeasonHarvestActionStarted;

		}
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);

		if (data["HAction"] != null)
		{
			m_HarvestAction = HarvestDatabase.Instance().GetAction(data["HAction"].ToString());
			// Older saves without SHAS fall back to the season at load time.
			m_SeasonHarvestActionStarted = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();

			if (data["SHAS"] != null)
			{
				m_SeasonHarvestActionStarted = (WeatherManager.Season)(int)data["SHAS"];
			}

			if (data["HDuration"] != null)
			{
				m_HarvestTimeToComplete = (int)data["HDuration"];
			}

			if (data["HElapsed"] != null)
			{
				m_HarvestTimeElapsed = (int)data["HElapsed"];
			}

			if (data["HUpdated"] != null)
			{
				m_HarvestTimeLastUpdated = (int)data["HUpdated"];
			}

			if (data["HWorkers"] != null)
			{
				JArray pids = (data["HWorkers"] as JArray);
				for(int i=0; i<pids.Count; i++)
				{
					PeopleManager.Person p = GameWorld.GetInstance ().GetPeopleManager().GetPersonById((int)pids[i]);
					// Each saved worker is allocated to this building again, so the load restores
					// the allocation as well as the list.
					p.AllocateToBuilding (this, PeopleManager.Person.BuildingAllocationReason.eHarvesting);
					m_HarvestWorkers.Add (p);
				}
			}

			if (data["HClaimed"] != null)
			{
				m_HarvestClaimed = (int)data["HClaimed"];
			}
		}
	}

	public override void OnQueueLocalNotifications(object o)
	{
		base.OnQueueLocalNotifications(o);

		if (IsHarvesting() && GetHarvestTimeLeft() > 0)
		{
			// Sets the notification for the moment the remaining harvest seconds run out. The tag
			// is suffixed with the resource id.
			DateTime time = DateTime.Now + new TimeSpan(0, 0, GetHarvestTimeLeft());
			string message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("LNHarvest"), DictionaryManager.GetPhraseFromDefultDictionary(m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted)));
			PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eHarvest, time, message, "LNHarvest" + m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
		}
	}

	public override void Update()
	{
		base.Update();

		// Time is paused while production is disabled, while the camp-fire gathering is on, or
		// until at least one worker has reached the building. Gathering also clears
		// m_AWorkerHasArrived, so after it ends the harvest waits again for a worker to arrive.
		bool pause = !IsProductionEnabled();
		if (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
		{
			pause = true;
			m_AWorkerHasArrived = false;
		}
		else if (!m_AWorkerHasArrived)
		{
			for (var i = 0; i < m_HarvestWorkers.Count; ++i)
			{
				if (m_HarvestWorkers[i].IsAtAllocatedBuilding())
				{
					m_AWorkerHasArrived = true;
					break;
				}
			}

			if (!m_AWorkerHasArrived)
			{
				pause = true;
			}
		}
	
		if (m_HarvestAction != null)
		{
			int nowGameTime = PlayerProfile.Instance().GetGameTime();
			// The stamp moves forward even while paused, so paused time is skipped and never
			// counted later. Example: 30 s paused and then 10 s running adds only 10.
			int deltaTime = nowGameTime - m_HarvestTimeLastUpdated;
			m_HarvestTimeLastUpdated = nowGameTime;

			m_HarvestTimeElapsed += (pause) ? 0 : deltaTime;

			if (GameCheats.SKIP_HARVEST_TIME)
			{
				m_HarvestTimeElapsed = m_HarvestTimeToComplete + 1;
			}

			// Runs before the completion check, so on the finishing frame the ratio is 1 and the
			// last-stage model is chosen.
			UpdateCropAsset();
		}
		else
		{
			DestroyCropAsset();
		}

		if (IsHarvestingComplete())
		{
			CompleteHarvest();
		}
	}

	public void UpdateCropAsset()
	{
		if (m_HarvestAction != null && m_RenderAsset != null)
		{
			// Elapsed/duration ratio mapped to stages: below 0.25 is stage 0, below 0.5 is 1,
			// below 0.75 is 2, the rest is 3. Example: 250 of 400 gives 0.625, which is stage 2.
			int timeLeft = GetHarvestTimeLeft();
			float timeRatio = GetHarvestTimeRatio();

			int stage = 0;

			if (timeRatio < 0.25f)
			{
				stage = 0;
			}
			else if (timeRatio < 0.5f)
			{
				stage = 1;	
			}
			else if (timeRatio < 0.75f)
			{
				stage = 2;
			}
			else
			{
				stage = 3;
			}

			// Stage 0 shows no crop. A new prefab is loaded only when the stage changes, so a
			// steady stage does not respawn every frame.
			if (stage == 0)
			{
				DestroyCropAsset();
			}
			else if (m_CurrentCropAssetStage != stage)
			{
				DestroyCropAsset();

				string actionResourceId = m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted);
				m_CropAssetData = CropAssetsDatabase.Instance().GetData(m_BuildingType, m_Level, actionResourceId);
			
				if (m_CropAssetData != null)
				{
					string asset = m_CropAssetData.m_CropAssetStage1;

					if (stage == 2)
					{
						asset = m_CropAssetData.m_CropAssetStage2;
					}
					else if (stage == 3)
					{
						asset = m_CropAssetData.m_CropAssetStage3;
					}

					// Models come from Resources under Prefabs/BuildingAssets and are parented to
					// the building at its position.
					GameObject cropPrefab = Resources.Load("Prefabs/BuildingAssets/" + asset) as GameObject;
					if (cropPrefab != null)
					{
						m_CropAsset = Instantiate(cropPrefab);
						m_CropAsset.transform.position = transform.position;
						m_CropAsset.transform.parent = transform;
					}
				}
			}

			m_CurrentCropAssetStage = stage;
		}
	}

	public void DestroyCropAsset()
	{
		if (m_CropAsset != null)
		{
			Destroy(m_CropAsset);
			m_CropAsset = null;
			m_CropAssetData = null;
			m_CurrentCropAssetStage = -1;
		}
	}

	private void CompleteHarvest()
	{
		if (HarvestAction != null)
		{
			// Sets elapsed to exactly the duration, for example after the skip cheat pushed it to
			// duration + 1.
			m_HarvestTimeElapsed = m_HarvestTimeToComplete;
		}

		FinishHarvesting();
	}

	public virtual void StartHarvesting(List<PeopleManager.Person> people)
	{
		m_HarvestAction = HarvestDatabase.Instance().GetAction(m_DesiredHarvestAction);
		m_SeasonHarvestActionStarted = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
		m_DesiredHarvestAction = string.Empty;
		m_HarvestClaimed = 0;
		m_HarvestTimeLastUpdated = PlayerProfile.Instance().GetGameTime();
		// Duration depends on how many workers were assigned, counted once at the start.
		m_HarvestTimeToComplete = (int)m_HarvestAction.GetSecondsToComplete(people.Count);
		m_HarvestTimeElapsed = 0;
		m_HarvestWorkers = people;
		m_AWorkerHasArrived = false;

		GameWorld.GetInstance().RequestAutoSave();
	}

	/// <summary>
	/// Pays out the unclaimed remainder and then resets the building to the no-harvest state. That
	/// reset is what stops Update from calling this again.
	/// </summary>
	public virtual void FinishHarvesting()
	{
		HarvestAction action = this.HarvestAction;
		// Pays out only what is still unclaimed, so a partial claim made earlier is not paid
		// twice. The resource is the one of the season the harvest started in, as shown.
		int amount = (int)action.GetAmountOnComplete(m_HarvestWorkers.Count) - HarvestClaimed;
		string actionResourceId = action.GetResourceId(m_SeasonHarvestActionStarted);

		HarvestClaimed += amount;

		Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eItemHarvest);
		Jet.Singleton<StatsManager>.Instance().AddToStat(action.StatGroup, amount, this);
		Jet.Singleton<StatsManager>.Instance().AddToResourceCollectedStat(actionResourceId, amount, this);

		// Splits the amount among the workers and gives the rest to the last one. Example: 10
		// among 3 gives 3, 3 and 4. For 2 among 3 the share is 1, so the third gets 0 and carries
		// nothing.
		int amountPerPerson = 1;
		if (amount > m_HarvestWorkers.Count)
		{
			amountPerPerson = amount / m_HarvestWorkers.Count;
		}

		int amountLeftToAllocate = amount;
		for (int i = 0; i < m_HarvestWorkers.Count; ++i)
		{
			// Every worker is released before being handed a load, whether or not they get one.
			m_HarvestWorkers[i].DeAllocate();

			if (i == m_HarvestWorkers.Count - 1 || amountLeftToAllocate < amountPerPerson)
			{
				amountPerPerson = amountLeftToAllocate;
			}

			if (amountPerPerson > 0)
			{
				m_HarvestWorkers[i].SetCaryingResource(actionResourceId, amountPerPerson);
				amountLeftToAllocate -= amountPerPerson;
			}
		}

		// Sends the hvstcmp event before clearing state, so the action and worker list are still
		// set while it runs.
		EventManager.Instance().TriggerEvent("hvstcmp", null);

		m_HarvestAction = null;
		m_HarvestWorkers.Clear();
		m_SeasonHarvestActionStarted = WeatherManager.Season.eUnknown;

		GameWorld.GetInstance().RequestAutoSave();
	}

	private void CancelHarvesting()
	{
		// Releases the workers without paying anything and without touching the claimed amount.
		for (int i = 0; i < m_HarvestWorkers.Count; ++i)
		{
			m_HarvestWorkers[i].DeAllocate();
		}

		m_HarvestAction = null;
		m_SeasonHarvestActionStarted = WeatherManager.Season.eUnknown;
		m_HarvestWorkers.Clear();

		GameWorld.GetInstance().RequestAutoSave();
	}

	public override bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
	{
		if (base.SetProgressBar(bar))
		{
			return true;
		}
		else if (IsHarvesting())
		{
			int timeElapsed = m_HarvestTimeElapsed;
			int timeToComplete = m_HarvestTimeToComplete;
			int timeLeft = m_HarvestTimeToComplete - m_HarvestTimeElapsed;

			// The bar shows the elapsed fraction clamped to 0..1, with the time left under it.
			float percentage = Mathf.Clamp01((float)timeElapsed / (float)timeToComplete);
			bar.m_BarAnimationScaleNull.SetScale(new Vector4(percentage,1,1,1));
		    Jet.Singleton<Economy>.Instance().SetHUDResourceIcon(bar.m_Icon, m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
			bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			return true;
		}

		return false;
	}

	public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
	{
		base.SetHarvestItem(item);

		// Shows only the amount not yet claimed, with a label that changes when the store is full.
		if(IsHarvestingComplete())
		{
			int amount = (int)m_HarvestAction.GetAmountOnComplete(m_HarvestWorkers.Count);
			int remainingAmount = amount - m_HarvestClaimed;
			Jet.Singleton<Economy>.Instance().SetHUDResourceIcon(item.m_Icon, m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
			item.m_Number.SetText(remainingAmount.ToString());

			if (Jet.Singleton<Economy>.Instance().IsStoreFull())
			{
				item.m_Label.SetTextTag ("StoreFull");
			}
			else
			{
				item.m_Label.SetTextTag ("HarvestCompleteContextLabel");	
			}
			item.RefreshBG ();
		}
	}

	public override bool SpeedUpCurrentTask()
	{
		if (!base.SpeedUpCurrentTask())
		{
			if (IsHarvesting())
			{
				// Hands CompleteHarvest and GetHarvestTimeLeft as delegates, so the economy reads
				// the remaining time and finishes the harvest itself. This method returns false on
				// every path.
				Jet.Singleton<Economy>.Instance().SpeedUpTask (CompleteHarvest,GetHarvestTimeLeft,"SpeedUpHarvesting");
			}
		}

		return false;
	}

	public override bool HasInProgressAction()
	{
		return base.HasInProgressAction() || IsHarvesting();
	}

	public override bool HasHarvestAction()
	{
		return base.HasHarvestAction();
	}

	public override string GetHarvestAction()
	{
		if (m_HarvestAction != null)
		{
			return m_HarvestAction.ActionId;
		}

		return string.Empty;
	}

	public bool IsHarvesting()
	{
		// With an action set, exactly one of IsHarvesting and IsHarvestingComplete is true. With
		// no action, both are false.
		return m_HarvestAction != null && m_HarvestTimeElapsed < m_HarvestTimeToComplete;
	}

	public bool IsHarvestingComplete()
	{
		return m_HarvestAction != null && m_HarvestTimeElapsed >= m_HarvestTimeToComplete;
	}

	public string GetDesiredHarvestAction()
	{
		return m_DesiredHarvestAction;
	}

	public int GetHarvestTimeLeft()
	{
		if (IsHarvesting())
		{
			int timeElapsed = m_HarvestTimeElapsed;
			int timeToComplete = m_HarvestTimeToComplete;

			return m_HarvestTimeToComplete - m_HarvestTimeElapsed;
		}

		return 0;
	}
	
	public float GetHarvestTimeRatio()
	{
		if (IsHarvesting())
		{
			int timeElapsed = m_HarvestTimeElapsed;
			int timeToComplete = m_HarvestTimeToComplete;
			int timeLeft = m_HarvestTimeToComplete - m_HarvestTimeElapsed;

			return Mathf.Clamp01((float)timeElapsed / (float)timeToComplete);
		}

		// Returns 1 whenever not harvesting, including once complete, which is why the crop shows
		// its last stage then.
		return 1.0f;
	}

	public int HarvestClaimed
	{
		get { return m_HarvestClaimed; }
		set { m_HarvestClaimed = value; }
	}

	public HarvestAction HarvestAction
	{
		get
		{
			return m_HarvestAction;
		}
	}

	public override int WorkersAllocated
	{
		get
		{
			// Adds harvest workers to those counted by the base building.
			return m_HarvestWorkers.Count + base.WorkersAllocated;
		}
	}

	protected override void ExtractDBProperties()
	{
		base.ExtractDBProperties();

		// Clearing the model also resets the stage to -1 when a model existed, so the next Update
		// loads the model again for the new level.
		DestroyCropAsset();
	}
}
