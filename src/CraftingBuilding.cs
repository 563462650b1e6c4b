/*
 * A building that runs timed crafting tasks in parallel, up to a capped number of slots, each with
 * workers taken from the people manager. StartCrafting adds a task while a slot is free. Update
 * advances each task by the game time since its last stamp unless production is off, a campfire
 * gather is requested, or none of its workers has reached the building, and it raises one alert
 * once a task is done. Completion and speed-ups go to Economy through HarvestCraftingTask, and
 * FinishCrafting releases a task's workers and removes it. Extra slots are bought with premium
 * currency, and tasks and bought slots are saved to JSON and restored with offline time credited.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using Jet.SVG;
using UnityEngine;

/// <summary>
/// Tasks stay in the list after they finish until FinishCrafting removes them, so the queries below
/// tell running tasks (time remaining above 0) apart from finished ones.
/// </summary>
public class CraftingBuilding : Building
{
	/// <summary>
	/// Slots bought with premium currency, added on top of the economy data's base count and saved
	/// as CSlots.
	/// </summary>
	protected int m_CraftingSlotsPurchased = 0;

    protected List<CraftingTask> m_CraftingTasks = new List<CraftingTask>();

    /// <summary>
    /// Latches after the completion alert is raised so it fires once, and StartCrafting and
    /// DeSerialize reset it.
    /// </summary>
    private bool m_CraftCompleteAlert = false;

    protected override void AddContextButtons(ref List<ContextButton> buttons)
    {
        base.AddContextButtons(ref buttons);

        if (IsNotBeingBuilt() == true)
        {
        }
    }

    public override void OnContextButton(ContextButton button)
    {
        base.OnContextButton(button);
    }

    protected override void ShowWhenSelected()
    {
        base.ShowWhenSelected();
        if (IsNotBeingBuilt() == true)
        {
            MenuRoot.Instance().StartMenu("Crafting",true);
        }
    }

	#region Manage queue

	public int CraftingSlotsUnlocked
	{
		get
		{
			// The total is capped at the maximum: for example, 2 bought plus 3 base with a maximum
			// of 4 gives 4.
			return System.Math.Min(m_CraftingSlotsPurchased + GetEconomyData().m_CraftingSlots, GameConfig.MAX_CRAFTING_SLOTS);
		}
	}

	public int CraftingSlotsFree
	{
		get
		{
			// Finished tasks that haven't been collected still hold a slot.
			return CraftingSlotsUnlocked - m_CraftingTasks.Count;
		}
	}

	public bool CanPurchaseACraftingSlot()
	{
		return (CraftingSlotsUnlocked < GameConfig.MAX_CRAFTING_SLOTS);
	}

	public int CraftingSlotsPurcahsed
	{
		get
		{
			return m_CraftingSlotsPurchased;
		}
	}

	public int GetPremiumCostOfNextCraftingSlot()
	{
		// The cost key uses the number of the slot about to be unlocked: with 3 unlocked it reads
		// CRAFTING_SLOT_PREMIUM_COST_4.
		return SettingsDatabase.Instance().GetIntSetting ("CRAFTING_SLOT_PREMIUM_COST_" + (CraftingSlotsUnlocked+1));
	}

	public void PurchaseCraftingSlot()
	{
		if (CanPurchaseACraftingSlot())
		{
			int cost = GetPremiumCostOfNextCraftingSlot();
			MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
			data.m_Title = "PurchaseCraftSlotTitle";
			data.m_Message = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("PurchaseCraftSlotBlurb"), cost);
			// Both labels lead to OnPurchaseCraftingSlot. The label only shows whether the player
			// could afford the slot when the popup was built.
			data.AddOption(Jet.Singleton<Economy>.Instance().Premium >= cost ? "Yes" : "GoToStore", OnPurchaseCraftingSlot);
			data.AddOption("No", null);
			MenuLayerGenericPopup.QueuePopup(data);
		}
	}

	private void OnPurchaseCraftingSlot(MenuLayerGenericPopup.PopupData data = null)
	{
		// Cost and balance are read again at click time, and if the player can no longer pay, the
		// store menu opens instead.
		int cost = GetPremiumCostOfNextCraftingSlot();
		if (Jet.Singleton<Economy>.Instance().Premium >= cost)
		{
			Jet.Singleton<Economy>.Instance().Premium -= cost;
			m_CraftingSlotsPurchased++;
			GameWorld.GetInstance().RequestAutoSave();
		}
		else
		{
			MenuRoot.Instance().StartMenu("IAP", false);
		}
	}

    public System.Collections.ObjectModel.ReadOnlyCollection<CraftingTask> GetCraftingTasks()
    {
        return m_CraftingTasks.AsReadOnly();
    }

    public bool HasRoomInQueue()
	{
		return CraftingSlotsFree > 0;
    }

    public void StartCrafting(CraftingData data, int numPeople)
    {
        if (HasRoomInQueue())
        {
            // Workers are allocated before the task exists, and the task holds them until
            // FinishCrafting releases them.
            List<PeopleManager.Person> persons = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(numPeople, this, PeopleManager.Person.BuildingAllocationReason.eCrafting);
 
            CraftingTask task = new CraftingTask(data, persons);
            // The task's clock stays stopped in Update until one of these workers reaches the
            // building.
            task.m_AWorkerHasArrived = false;

            m_CraftingTasks.Add(task);
            // Cleared so that the next Update raises the completion alert again if any task is
            // finished.
            m_CraftCompleteAlert = false;
        }
        else
        {
            Jet.Debug.LogError("Attempted to assign a CraftingTask to a building with no queue slots");
        }
    }
	#endregion
	
    public override bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
    {
        if (base.SetProgressBar(bar))
        {
            return true;
        }

        // The bar shows the running task that will finish soonest, and only when no finished task
        // is waiting to be collected.
        if (IsCrafting() && !IsCraftingCompleted())
        {
            CraftingTask craftingTask = GetNextTaskToComplete();
            int timeElapsed = craftingTask.m_TimeElapsed;
            int timeToComplete = craftingTask.m_TimeToComplete;
            int timeToDisplay = craftingTask.GetTimeRemaining();

            // Progress is clamped to the range 0 to 1: for example, 30 of 120 seconds elapsed
            // gives a bar scale of 0.25.
            float progress = Mathf.Clamp01((float)timeElapsed / (float)timeToComplete);

            bar.m_BarAnimationScaleNull.SetScale(new Vector4(progress, 1.0f, 1.0f, 1.0f));

            Jet.Singleton<Economy>.Instance().SetResourceIcon(bar.m_Icon, craftingTask.m_CraftingData.m_ProductId);

            bar.m_TimeVal.SetNumber(timeToDisplay, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);  
            
            return true;
        }

        return false;
    }

    public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
    {
        base.SetHarvestItem(item);

        if (IsCraftingCompleted())
        {
            CraftingTask completeTask = GetFirstCompleteTask();
            int amount = completeTask.m_CraftingData.m_RewardAmount;
            // Only the amount still to claim is shown: a reward of 10 with 4 already claimed shows
            // 6.
            int amountToShow = amount - completeTask.m_AlreadyClaimed;

            Jet.Singleton<Economy>.Instance().SetResourceIcon(item.m_Icon, completeTask.m_CraftingData.m_ProductId);
            item.m_Number.SetText(amountToShow.ToString());
            // Tools never get the store-full label.
            if (Jet.Singleton<Economy>.Instance().IsStoreFull() && !SettingsDatabase.Instance().IsItemATool(completeTask.m_CraftingData.m_ProductId))
            {
                item.m_Label.SetTextTag("StoreFull");
            }
            else
            {
                item.m_Label.SetTextTag("CraftingCompleteContextLabel");
            }
            
            item.RefreshBG();
        }
    }

    public override bool Harvest()
    {
        bool isSelling = !base.Harvest();

        // When base.Harvest returns false and a task is finished, the finished work goes to
        // Economy. The method reports success either way.
        if (isSelling && IsCraftingCompleted())
        {
            CompleteCrafting();
        }

        return true;
    }

    public CraftingTask GetNextTaskToComplete()
    {
        int gameTime = PlayerProfile.Instance().GetGameTime();

        int timeLeftOnCurrentBestCandidate = int.MaxValue;
        int indexInTimeList = -1;
        for (int indexInCraftingList = 0; indexInCraftingList < m_CraftingTasks.Count; indexInCraftingList++)
        {
            // Picks the smallest positive remaining time and skips finished tasks. Ties keep the
            // earlier task because the comparison is strict, and the method returns null when
            // nothing is running.
            if ((m_CraftingTasks[indexInCraftingList].GetTimeRemaining() > 0) && (m_CraftingTasks[indexInCraftingList].GetTimeRemaining() < timeLeftOnCurrentBestCandidate))
            {
                timeLeftOnCurrentBestCandidate = m_CraftingTasks[indexInCraftingList].GetTimeRemaining();
                indexInTimeList = indexInCraftingList;
            }
        }

        if (indexInTimeList < 0)
        {
            return null;
        }

        return m_CraftingTasks[indexInTimeList];
    }

    public CraftingTask GetFirstCompleteTask()
    {
        int gameTime = PlayerProfile.Instance().GetGameTime();

        for (int indexInCraftingList = 0; indexInCraftingList < m_CraftingTasks.Count; indexInCraftingList++)
        {
			// Returns the first finished task in list order.
			if (m_CraftingTasks [indexInCraftingList].GetTimeRemaining () <= 0)
			{
				return m_CraftingTasks [indexInCraftingList];
			}
        }
        return null;
    }

    public void FinishCrafting(CraftingTask task)
    {
        // de-allocate people
        for (int index = 0; index < task.m_Workers.Count; index++)
        {
            // Workers are released before the task leaves the list, and removing the task also
            // frees its slot.
            task.m_Workers[index].DeAllocate();
        }
        
        m_CraftingTasks.Remove(task);
    }

    #region HarvestableBuilding overridden methods
    public override bool HasInProgressAction()
    {
        // A finished task waiting to be collected hides the in-progress state, even while other
        // tasks still run.
        return (base.HasInProgressAction() || IsCrafting()) && !IsCraftingCompleted();
    }

    public override bool HasHarvestAction()
    {
        return base.HasHarvestAction() || IsCraftingCompleted();
    }

    public override string GetHarvestAction()
    {
        if (IsCrafting())
        {
            // Returns the task at index 0 whenever any task is running, whichever task that is.
            return m_CraftingTasks[0].m_CraftingData.m_Id;
        }

        return string.Empty;
    }

    public bool IsCrafting()
    {
        bool crafting = false;
        for (int tasksIndex = 0; tasksIndex < m_CraftingTasks.Count; tasksIndex++)
        {
            // True if any task still has time left. A list with both running and finished tasks
            // makes IsCrafting and IsCraftingCompleted both true.
            if (m_CraftingTasks[tasksIndex].GetTimeRemaining() > 0)
            {
                crafting = true;
            }
        }

        return crafting;
    }

    public bool IsCraftingCompleted()
    {
        bool completed = false;
        for (int tasksIndex = 0; tasksIndex < m_CraftingTasks.Count; tasksIndex++)
        {
            if (m_CraftingTasks[tasksIndex].GetTimeRemaining() <= 0)
            {
                completed = true;
            }
        }
        return completed;
    }

    public override bool SpeedUpCurrentTask()
    {
        if (!base.SpeedUpCurrentTask() && IsCrafting())
        {
            // Economy receives the completion callback and a getter for the remaining time of the
            // task that will finish soonest.
            Jet.Singleton<Economy>.Instance().SpeedUpTask(CompleteShortestTask, GetCraftingTimeLeft, "SpeedUpHarvesting");
            return true;
        }
        return false;
    }

    public void CompleteShortestTask()
    {
        CraftingTask task = GetNextTaskToComplete();
        // Forces the soonest-finishing task to done before the finished work goes to Economy.
        task.m_TimeElapsed = task.m_TimeToComplete;
        CompleteCrafting();
    }

    public void CompleteCrafting()
    {
        Jet.Singleton<Economy>.Instance().HarvestCraftingTask(this);
    }

    public int GetCraftingTimeLeft()
    {
        if (IsCrafting())
        {

            CraftingTask firstTask = GetNextTaskToComplete();
            // build results
            int timeElapsed = firstTask.m_TimeElapsed;
            int timeToComplete = firstTask.m_TimeToComplete;
            // This is the remaining time of the soonest-finishing task, and the method returns 0
            // when no task is running.
            return firstTask.GetTimeRemaining();
        }
        return 0;
    }

    public override void OnQueueLocalNotifications(object o)
    {
        base.OnQueueLocalNotifications(o);

        if (IsCrafting())
        {
            for (int i = 0; i < m_CraftingTasks.Count; i++)
            {
                CraftingTask task = m_CraftingTasks[i];
                if (task.GetTimeRemaining() > 0)
                {
                    // Each running task gets one notification, set for the device clock plus its
                    // remaining seconds, with an id built from the product id.
                    System.DateTime when = System.DateTime.Now + new System.TimeSpan(0, 0, task.GetTimeRemaining());
                    string message = System.String.Format(DictionaryManager.GetPhraseFromDefultDictionary("LNCraft"),
                                                           DictionaryManager.GetPhraseFromDefultDictionary(task.m_CraftingData.m_ProductId));
                    PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eCraft, when, message, "LNCraft_" + task.m_CraftingData.m_ProductId);
                }
            }
        }
    }

    #endregion

    public override void Update()
    {
        base.Update();

        int gameTime = PlayerProfile.Instance().GetGameTime();
        for (int i = 0; i < m_CraftingTasks.Count; i++)
        {
            CraftingTask task = m_CraftingTasks[i];
            // Every task is stamped with the current game time even when paused, so paused time is
            // dropped rather than credited later. For example, a last stamp of 490 and a game time
            // of 500 add 10 only if nothing pauses the task.
            int timeGameTimeElapsed = gameTime - task.m_TimeLastUpdated;
            task.m_TimeLastUpdated = gameTime;

            bool dontUpdate = !IsProductionEnabled();

            if (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
            {
                dontUpdate = true;
                // A gather sends the workers away, so once it ends the clock waits again until a
                // worker is back at the building.
                task.m_AWorkerHasArrived = false;
            }
            else if (!task.m_AWorkerHasArrived)
            {
                // if we haven't found a worker at the building, see if anyone has gotten there since
                for (int indexWorker = 0; indexWorker < task.m_Workers.Count; indexWorker++)
                {
                    if (task.m_Workers[indexWorker].IsAtAllocatedBuilding())
                    {
                        task.m_AWorkerHasArrived = true;
                        break;
                    }
                }

                if (!task.m_AWorkerHasArrived)
                {
                    dontUpdate = true;
                }
            }

            task.m_TimeElapsed += dontUpdate ? 0 : timeGameTimeElapsed;
        }

        // The alert is raised for the first finished task. The flag stays set until a new task
        // starts or the building is loaded.
        if (!m_CraftCompleteAlert && IsCraftingCompleted())
        {
            m_CraftCompleteAlert = true;
            Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_CraftingComplete", this);
        }
    }

    // Serialize the building into json
    protected override void Serialize(ref JObject data)
    {
        base.Serialize(ref data);

		//SLOTS
		data["CSlots"] = m_CraftingSlotsPurchased;
		//TASKS
		JArray tasks = new JArray();
        for (int i = 0; i < m_CraftingTasks.Count; i++)
        {
            JObject taskData = new JObject();
            m_CraftingTasks[i].Serialize(ref taskData);
            tasks.Add(taskData);
        }
        // Each task writes its own fields through CraftingTask.Serialize.
        data["CTasks"] = tasks;
    }

    // Deserialize building from json
    public override void DeSerialize(JToken data)
    {
        base.DeSerialize(data);

        m_CraftCompleteAlert = false;

		//SLOTS
		if (data["CSlots"] != null)
		{
			// If CSlots is absent, the bought-slot count is left unchanged.
			m_CraftingSlotsPurchased = (int)data["CSlots"];
		}
		//TASKS
		if (data["CTasks"] != null)
        {
            JArray taskData = data["CTasks"] as JArray;
            
            for (int taskDataIndex = 0; taskDataIndex < taskData.Count; taskDataIndex++)
            {
                CraftingTask task = new CraftingTask();
                // Loaded tasks are added to whatever the list already holds.
                task.DeSerialize(taskData[taskDataIndex], this);
                m_CraftingTasks.Add(task);
            }
        }

        // handle people's idle time
        if (m_CraftingTasks.Count > 0)
        {
            CraftingTask task = m_CraftingTasks[0];
            // Offline time is measured from the first task's last update and given to every task,
            // as Update runs them in parallel; e.g. 100s idle with tasks needing 30s and 200s
            // finishes the first and gives 100s to the second.
            int timeOfIdleLeft = PlayerProfile.Instance().GetGameTime() - task.m_TimeLastUpdated;

            for (int taskId = 0; taskId < m_CraftingTasks.Count; taskId++)
            {
                task = m_CraftingTasks[taskId];

                // bank the idle time; Update counts only the time after this
                task.m_TimeLastUpdated = PlayerProfile.Instance().GetGameTime();
                // With non-negative idle time, both branches add the smaller of the remaining time
                // and the idle time, so elapsed is capped at m_TimeToComplete. A task already past
                // that gets a negative remainder, which brings elapsed back to exactly
                // m_TimeToComplete. Unlike Update, this credit ignores whether workers had arrived
                // or a gather was requested.
                int timeLeft = task.m_TimeToComplete - task.m_TimeElapsed;
                if (timeLeft <= timeOfIdleLeft)
                {
                    task.m_TimeElapsed += timeLeft;
                }
                else
                {
                    timeLeft = timeOfIdleLeft;
                    // handle the time the crew was left alone
                    task.m_TimeElapsed += timeLeft;
                }
            }
        }
    }
}
