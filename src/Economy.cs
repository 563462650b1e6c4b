using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Economy : Jet.Singleton<Economy>
{
  private Economy()
  {
    // RefreshXpLevel runs before ResetEconomy. With 0 XP and the level starting at 1, the level is
    // worked out before any save data exists.
    RefreshXpLevel();
    // By default don't wait for a save file to be loaded, just reset
    // the economy now.
    ResetEconomy();
  }

  public void ResetEconomy()
  {
    // Start with no resources
    m_Resources.Clear();
    
    // Make sure there is a zero entry for every resource in our dictionary
    for (int resouceIndex = 0; resouceIndex < m_AllResourceIDs.Count; resouceIndex++)
    {
      m_Resources.Add(m_AllResourceIDs[resouceIndex], 0); 
    }
    
    ResourceBundle resourceBundle = SettingsDatabase.Instance().GetStartingBundle();
    this.Xp      = 0;
    this.Coins   = resourceBundle.m_Coins;
    this.Premium = resourceBundle.m_Premium;
    // Give starting resources to our dictionary.
    foreach (KeyValuePair<string, int> resource in resourceBundle.m_Resources)
    {
      m_Resources[resource.Key] = resource.Value;
    }
    // The store count is cleared and marked clean even though starting resources were just added.
    // GetStoreUsed reports 0 until something marks the count dirty again.
    m_StoreCount = 0;
    m_StoreCountDirty = false;
    // The store capacity may be different from the previous savegame,
    // since it is dependent on the techtree buildings (and its level) that
    // has been researched.
    RefreshStoreCapacity(); 
  }

  public virtual void Serialize(ref JObject saveData)
  {
    saveData[ "Premium"     ] = this.Premium; 
    saveData[ "Coins"       ] = this.Coins;
    // The saved capacity is restored as-is on load. It only changes again when
    // RefreshStoreCapacity is called.
    saveData[ "StoreCap"    ] = m_StoreCapacity;
    saveData[ "XP"          ] = this.Xp;

    // Add Resource Array
    JArray resourceAmounts = new JArray();
    JArray resourceKeys = new JArray();
    foreach (KeyValuePair<string, int> entry in m_Resources)
    {
      // the 'Value' is the amount
      resourceAmounts.Add(entry.Value);
      // the 'Key' is the unique string id
      resourceKeys.Add(entry.Key);
    }
    // The resource keys and amounts are written as two arrays filled by the same loop, so their
    // order and length always match. DeSerialize relies on that pairing.
    saveData[SaveGameFormat.GetOptimisedID("ResourceIDs")  ] = resourceKeys;
    saveData[SaveGameFormat.GetOptimisedID("ResourceCount")] = resourceAmounts;
  }


  public virtual void DeSerialize(JToken saveData)
  {
    if (saveData[ "Coins" ] != null)
    {
      this.Coins   = (int) saveData[ "Coins" ];
    }
    if (saveData[ "Premium" ] != null)
    {
      this.Premium = (int) saveData[ "Premium" ];
    }

    if (saveData["StoreCap"] != null)
    {
      m_StoreCapacity = (int)saveData["StoreCap"];
    }

    if (saveData[ "XP" ] != null)
    {
      this.Xp      = (int) saveData[ "XP" ];
    }
    else
    {
      // Older saves without an XP value load as 0 XP rather than keeping the current XP.
      this.Xp = 0;
    }

    // SaveGame v6.2.1+ : Arrays of resources
    JArray resource_IDs = SaveGameFormat.GetProperty(saveData, "ResourceIDs") as JArray;
    JArray resource_Count = SaveGameFormat.GetProperty(saveData, "ResourceCount") as JArray;
    // The two arrays are read as parallel lists written by Serialize: entry i of the ID list pairs
    // with entry i of the count list. A save holding only one of them leaves the current resource
    // amounts untouched.
    if (resource_Count != null && resource_IDs != null)
    {
      // The loop runs over the ID list, so a count list shorter than the ID list throws on
      // indexing. IDs missing from the save keep whatever value they had before loading.
      for (int i = 0; i < resource_IDs.Count; i++)
      {
        // Loaded amounts go straight into the dictionary without passing through
        // SetResourceAmount, so the store-count dirty flag is not set and no autosave is requested
        // here.
        m_Resources[resource_IDs[i].ToString()] = (int)resource_Count[i];
      }
    }
  }


  // These values are the absolute currency levels when looking at the 
  // database modified by awards and costs
  public int Premium
  {
    get { return m_Premium; }
    set
    {
      // Negative values are clamped to 0, so a subtraction larger than the balance silently leaves
      // 0.
      if (value < 0) value = 0; // Not allowing <0 at the moment
      m_Premium = value;
    }
  }

  public int Coins
  {
    get { return m_Coins; }
    set
    {
      if (value < 0) value = 0; // Not allowing <0 at the moment
      m_Coins = value;
    }
  }
  public int Xp
  {
    get { return m_Xp; }
    set
    {
      // Lowering XP sets the level to the one the new XP reaches, so that RefreshXpLevel sees no
      // level-up.
      if (value < m_Xp)
      {
        // If we are deleting something, reset the XPlevel and let it
        // recalc without firing of messages.
        m_XpLevel = 1;
        while (value >= GetXpForLevel((int)m_XpLevel + 1))
        {
          ++m_XpLevel;
        }
      }

      if (value < 0) value = 0; // Not allowing <0 at the moment
      m_Xp = value;
      RefreshXpLevel();
    }
  }

  public float XpLevel
  {
    get { return m_XpLevel; }
  }

  public int XpLevelTruncated
  {
    get { return Mathf.FloorToInt(XpLevel); }
  }

  public int XpToNextLevel
  {
    get { return m_XpToNextLevel; }
  }

  public int XpForNextLevel
  {
    // The level is truncated to an int, so this is the XP threshold for the whole level after the
    // current one.
    get { return ExperienceDatabase.Instance().GetXpThreshold(((int)m_XpLevel) + 1); }
  }

  public int XpForPreviousLevel
  {
    get {
      int level = (int) m_XpLevel;
      // Level 0 or below has no threshold to look up, so 0 is returned.
      if (level <= 0)
      {
        return 0;
      }
      
      return ExperienceDatabase.Instance().GetXpThreshold(level); 
    }
  }

  void RefreshXpLevel()
  {
    // The level is floored first so the loop starts from the last whole level. The fractional part
    // from the previous call is then rebuilt from scratch instead of being added on again.
    m_XpLevel = Mathf.FloorToInt(m_XpLevel);
    int originalLevel = (int)m_XpLevel;

    bool levelCalculated = false;
    // The level goes up one step at a time until the XP no longer reaches the next threshold. A
    // large XP gain can therefore cross several levels within one call; each level's reward is
    // granted below, and the level-up menu shows the final one.
    while (!levelCalculated)
    {
      int reqForNextLevel = GetXpForLevel((int)m_XpLevel + 1);
      if (m_Xp >= reqForNextLevel)
      {
        ++m_XpLevel;
      }
      else
      {
        int reqForLevel = GetXpForLevel((int)m_XpLevel);
        // Example: with thresholds of 100 for level 3 and 250 for level 4, and 160 XP, the
        // fraction is (160 - 100) / 150 = 0.4. The level becomes 3.4 and XpToNextLevel becomes 90.
        // If two thresholds are equal, this division is by zero.
        int startLevelOffset = reqForNextLevel - reqForLevel;
        var fractionToNextMajorLevel = (m_Xp - reqForLevel) / (float)startLevelOffset;
        m_XpLevel += fractionToNextMajorLevel;
        m_XpToNextLevel = reqForNextLevel - m_Xp;

        // Trigger level up sequence if we passed a new level since last time?
        int newMajorLevel = Mathf.FloorToInt(m_XpLevel);
        // originalLevel is taken after flooring, so a fraction gained inside the same level never
        // counts as a level-up.
        if (newMajorLevel > originalLevel)
        {
          // Before the world is fully loaded, for example while the constructor or DeSerialize
          // sets Xp, the level is raised silently. No reward is given and no level-up menu is
          // shown.
          if (GameWorld.GetInstance().IsFullyLoaded())
          {
            // Time to level up!
            ResourceBundle reward = ExperienceDatabase.Instance().GetReward(newMajorLevel);
            // awardXp is false, so the level-up reward's resources cannot feed XP back into this
            // calculation while it is still running.
            for (int level = originalLevel + 1; level < newMajorLevel; ++level)
            {
              AwardResources(ExperienceDatabase.Instance().GetReward(level), false /*awardXp*/);
            }
            AwardResources(reward, false /*awardXp*/);
            MenuLayerHUDLevelUp.SetRewards(reward);
            MenuRoot.Instance().StartMenu("LevelUp", false /* force */);
            QuestManager.Instance().RefreshQuests();
            if (XpLevelTruncated >= SettingsDatabase.Instance().GetIntSetting("RATE_APP_MIN_XP_LEVEL"))
            {
              // Time to check if we should ask to rate the app.
              PlayerProfile.Instance().RequestRateApp();
            }            
          }
        }

        levelCalculated = true;
      }
    }
  }

  public int GetXpForLevel(int level)
  {
    return ExperienceDatabase.Instance().GetXpThreshold(level);
  }

  public void AwardXpForClaiming(string resourceClaimed, int amount)
  {
    // Give xp per usable item for the associated task
    float resourceXP = GetXPForResource(resourceClaimed, amount);
    // GetXPForResource already scales by amount.
    int xpToAward = Mathf.FloorToInt(resourceXP);
    Xp += xpToAward;
    GameWorld.GetInstance().RequestAutoSave();

    Jet.Debug.LogWarning("TODO: Show XP animation");
  }

  public void AwardXpForClaiming(string resourceClaimed, int amount, Vector3 worldPos)
  {
    // Give xp per usable item for the associated task
    int resourceXP = GetXPForResource(resourceClaimed, amount);
    // This overload only plays the XP feedback. AwardXP(int, Vector3) never adds to Xp, so no XP
    // is granted through this path.
    AwardXP(resourceXP, worldPos);
  }


  public void AwardXpForBuilding(Building building)
  {
    float xp = 0;

    EconomyLevelData data = building.GetEconomyDataBuildTargetLevel();
    if (data != null)
    {
      xp = data.m_XP;

      // calculate the percentage of XP that this upgrade
      // would give based on the XP needed to go from prev. level to next. level.
      float xpForCurrent = Jet.Singleton<Economy>.Instance().GetXpForLevel(data.m_PreReqLevel);
      float xpForNext = Jet.Singleton<Economy>.Instance().GetXpForLevel(data.m_PreReqLevel + 1);
      float xpRange = xpForNext - xpForCurrent;
      // m_XP is treated as a percentage of the XP span of the prerequisite level. Example: 20 with
      // thresholds of 100 and 300 gives 20 / 100 * 200 = 40 XP.
      xp = (xp / 100) * xpRange;
    }

    // Round up the amount of XP given generally.
    xp = Mathf.Ceil(xp);
    Xp += (int)xp;

    if (xp > 0)
    {
      // Provide direct feedback of XP gained
      MenuLayerHUDProgressIndicators.ShowFloatAwayText(building, ((int)xp).ToString(), MenuLayerHUDProgressIndicators.FloatAwayStyle.eXP);
    }

    GameWorld.GetInstance().RequestAutoSave();
  }

  public void AwardXP(int amount, Vector3 worldPosition)
  {
    if (amount > 0)
    {
      // This overload only shows feedback and never changes Xp. Callers that want XP granted must
      // use AwardXP(int) as well.
      MenuLayerHUDProgressIndicators.ShowFloatAwayText(worldPosition, amount.ToString(), MenuLayerHUDProgressIndicators.FloatAwayStyle.eXP);
      MenuLayerHUDProgressIndicators.TriggerXPFlyToHUD(worldPosition, amount);
    }
  }

  public void AwardXP(int amount)
  {
    GameWorld.GetInstance().RequestAutoSave();
    Xp += amount;
  }

  public int GetResourceAmount(string resourceId)
  {
    if (m_Resources.ContainsKey(resourceId))
    {
      // Reading an amount marks the cached store count stale, so the next GetStoreUsed call sums
      // everything again.
      m_StoreCountDirty = true; //< Resources changing monkeys with store amounts, so we can just flag this as dirty.
      return m_Resources[resourceId];
    }
    else
    {
      return 0;
    }
  }

  public void SetResourceAmount(string resourceId, int value)
  {
    m_StoreCountDirty = true;
    m_Resources[resourceId] = value;
    GameWorld.GetInstance().RequestAutoSave();
  }

  public Dictionary<string, int> GetAllResources() { return m_Resources; }

  public int GetWater()
  {
    return GetResourceAmount(GameConfig.RESOURCE_ID_WATER);
  }

  public void ModifyResourceAmount(string resourceId, int amount, bool awardXp)
  {
    m_StoreCountDirty = true;
    int currentAmountOfResource = GetResourceAmount(resourceId);
    // Amounts are clamped so a resource never drops below 0. Spending more than is held quietly
    // ends at 0.
    currentAmountOfResource = Mathf.Max(currentAmountOfResource + amount, 0);
    SetResourceAmount(resourceId, currentAmountOfResource);
    if (amount > 0)
    {
      if (awardXp)
      {
        AwardXpForClaiming(resourceId, amount);
      }
    }
    GameWorld.GetInstance().RequestAutoSave();
  }

  public void ModifyResourceAmount(string resourceId, int amount, bool awardXp, Vector3 fromWorldPos)
  {
    // XP is suppressed on the inner call, so XP is not awarded twice. Only the position-based
    // overload below runs.
    ModifyResourceAmount(resourceId, amount, false);
    if (amount > 0)
    {
      if (awardXp)
      {
        AwardXpForClaiming(resourceId, amount, fromWorldPos);
      }
    }
  }

  public void GiveQuestRewards(QuestType quest)
  {
    Coins += quest.Data.CalculateRewardCoins(quest.CreatedAtLevel);
    Premium += quest.Data.CalculateRewardPremium(quest.CreatedAtLevel);

    // Give all the XP to the Campfire and generally where the quest container is. 
    // NOT per individual item, since they are combined.
    if (CampFire.GetInstance() != null)
    {
      // Quest XP goes through the position overload when a campfire exists. That overload only
      // shows the fly-to-HUD feedback and never adds to Xp.
      AwardXP(quest.Data.CalculateRewardXp(quest.CreatedAtLevel), CampFire.GetInstance().transform.position);
    }
    else
    {
      AwardXP(quest.Data.CalculateRewardXp(quest.CreatedAtLevel));
    }

    if (CampFireVFX.s_CampFireVFX)
    {
      CampFireVFX.s_CampFireVFX.TriggerSmallBoostVFX();
    }
  }

  public void CollectResourceFromPerson(PeopleManager.Person person)
  {
    int amount = person.GetCaryingResourceAmount();
    if (amount > 0)
    {
      // A store that is already over capacity gives a negative space value, which takes the "store
      // full" branch.
      int spaceLeftInStore = GetStoreCapacity()- GetStoreUsed();
      if (spaceLeftInStore > 0)
      {
        int lostResource = 0;
        if (amount > spaceLeftInStore)
        {
          // Anything that does not fit stays with the person instead of being lost. For example,
          // carrying 15 with 10 free space stores 10 and leaves 5 being carried.
          lostResource = amount - spaceLeftInStore;
          amount -= lostResource;
        }
        // Pick up the resource
        string claimedResource = person.GetCaryingResourceID();
        ModifyResourceAmount(claimedResource, amount,true, person.m_AICharacter.transform.position);

        // Trigger one resource packet per 10 resources being claimed
        int amountOfResourcePackets = Mathf.CeilToInt(amount / 10.0f);
        for (int index = 0; index < amountOfResourcePackets; index++)
        {
          MenuLayerHUDProgressIndicators.TriggerResourceFlyToStore(person.m_AICharacter.transform.position, claimedResource);
        }
        
        // The person's amount is read again here. It still holds the original carried amount,
        // because ModifyResourceAmount does not change it.
        if (amount >= person.GetCaryingResourceAmount())
        {
          person.ClearCaryingResource();
        }
        else 
        {
          person.SetCaryingResource(claimedResource, person.GetCaryingResourceAmount() - amount);
        }
        EventManager.Instance().TriggerEvent("hvstcol", null);
      }
      else
      {
        // Trigger a float away text message after we have completed the 
        // previous float away text messages.
        MenuLayerHUDProgressIndicators.ShowFloatAwayText(
                Store.GetInstance(),
                Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("StoreFull"),
                MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
        Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eStoreFullMessageSeen);
        EventManager.Instance().TriggerEvent("strful", null);
      }
    }
  }

  public void HarvestCraftingTask(CraftingBuilding building)
  {
    CraftingTask finishedTask = building.GetFirstCompleteTask();
    HarvestCraftingTask(building, finishedTask);
  }

  public void HarvestCraftingTask(CraftingBuilding building, CraftingTask finishedTask)
  {
    if (finishedTask.IsWaitingToBeHarvested())
    {
      // Find out how full our store is.
      int spaceLeftInStore = GetStoreCapacity() - GetStoreUsed();
      
      // Figure out how many items we are harvesting and how many
      // times we are harvesting them.
      int amountLeftToHarvest = finishedTask.m_CraftingData.m_RewardAmount - finishedTask.m_AlreadyClaimed;
      int amountToHarvest = amountLeftToHarvest;
      bool isToolType = SettingsDatabase.Instance().IsItemATool(finishedTask.m_CraftingData.m_ProductId);
      // Tools ignore store capacity, because GetStoreUsed leaves them out of the used space. They
      // are always fully harvested.
      if (spaceLeftInStore > 0 || isToolType)
      {
        // Only the items that fit are claimed. The rest remain in the task until a later harvest,
        // when m_AlreadyClaimed reaches m_RewardAmount.
        if (amountToHarvest > spaceLeftInStore && !isToolType)
        {
          int amountLost = amountToHarvest - spaceLeftInStore;
          amountToHarvest -= amountLost;
        }

        // What kind of item are we getting?
        MenuLayerHUDProgressIndicators.ShowFloatAwayIcon(building, finishedTask.m_CraftingData.m_ProductId, amountToHarvest);

        // Mark our progress on this item, so we know how close to mark it as complete.
        finishedTask.m_AlreadyClaimed += amountToHarvest;
        // If everything has been claimed, mark and reset the task as done and ready for production.
        if (finishedTask.m_AlreadyClaimed >= finishedTask.m_CraftingData.m_RewardAmount)
        {
          building.FinishCrafting(finishedTask);
        }

        // Update the stats for items crafted
        Jet.Singleton<StatsManager>.Instance().AddToStat("ItemCrafted", amountToHarvest, building);
        Jet.Singleton<StatsManager>.Instance().AddToCraftedStat(finishedTask.m_CraftingData.m_ProductId, amountToHarvest, null);
        Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eCraftComplete);

        ModifyResourceAmount(
          finishedTask.m_CraftingData.m_ProductId,
          amountToHarvest,
          building != null);
      }
      else
      {
        Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eStoreFullMessageSeen);
        // Trigger a float away text message after we have completed the 
        // previous float away text messages.
        MenuLayerHUDProgressIndicators.ShowFloatAwayText(
                building,
                Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("StoreFull"),
                MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
      }
    }
  }

  public int GetStoreUsed()
  {
    // Don't count tools towards "used space" as they can not be stored.
    if (m_StoreCountDirty)
    {
      int storeResourcesCount = 0;
      foreach (KeyValuePair<string, int> resourceAmount in m_Resources)
      {
        storeResourcesCount += resourceAmount.Value;
      }
      int toolsCount = 0;
      ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();
      for (int index = 0; index < tools.Count; index++)
      {
        toolsCount += GetResourceAmount(tools[index]);
      }

      // Tools are subtracted again after being summed with everything else. Store-used therefore
      // counts only storable items.
      m_StoreCount = storeResourcesCount - toolsCount;
      m_StoreCountDirty = false;
    }
    return m_StoreCount;
  }

  public int GetStoreCapacity()
  {
    if (GameCheats.IGNORE_STORE_LIMIT)
    {
      // The cheat flag makes the store effectively unlimited. spaceLeftInStore can then be a very
      // large value, and it no longer overflows only because GetStoreUsed is subtracted from it.
      return int.MaxValue;
    }
    return m_StoreCapacity;
  }

  public bool IsStoreFull()
  {
    return GetStoreUsed() >= GetStoreCapacity();
  }

  public void RefreshStoreCapacity()
  {
    int additionalSpace = 0;

    // Find the base capacity of our store buildings
    int nbrOfStores = TechTree.Instance().GetBuildingCount("Store");
    if (nbrOfStores > 0)
    {
      int level = TechTree.Instance().GetBuildingPeakLevel("Store");
      EconomyLevelData data = EconomyDatabase.Instance().GetEntry("Store", level);
      // Level 0 or a missing entry adds no extra space, leaving only the base amount from
      // settings.
      if (level > 0 && data != null)
      {
        additionalSpace = data.m_StorageSpace;
      }
    }

    m_StoreCapacity = additionalSpace + SettingsDatabase.Instance().GetIntSetting("STORAGE_BASE_AMOUNT");
  }

  public bool HasResources(ResourceBundle cost)
  {
    if (cost.m_Coins > Coins) return false;
    if (cost.m_Premium > Premium) return false;

    // People count as part of the cost, but they are never taken away in SpendResources.
    if (cost.m_People > GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount())
    {
      return false;
    }

    // For each item in the cost bundle, check the current amount and ensure we have enough available
    foreach (KeyValuePair<string, int> resource in cost.m_Resources)
    {
      // Blank resource IDs in a cost bundle are skipped, so they are never treated as
      // unaffordable.
      if (!string.IsNullOrEmpty(resource.Key))
      {
        if (cost.m_Resources[resource.Key] > GetResourceAmount(resource.Key))
        {
          return false;
        }
      }
    }

    return true;
  }

  // Failure callback is optional for backwards compatibility
  public void SpendResources(ResourceBundle cost, ResourceBundle.SpendResourcesDelegate successCallback, ResourceBundle.SpendResourcesDelegate failureCallback = null)
  {
    // Spending only happens after the full affordability check, so nothing is taken away if any
    // part of the cost is missing.
    if (HasResources(cost))
    {
      Coins -= cost.m_Coins;
      Premium -= cost.m_Premium;

      // For each item in the cost bundle, reduce the current count.
      foreach (KeyValuePair<string, int> resource in cost.m_Resources)
      {
        ModifyResourceAmount(resource.Key, -resource.Value, false);
      }

      if (successCallback != null)
      {
        successCallback();
      }
    }
    else
    {
      ResourceBundle pplResourceBundle = new ResourceBundle();
      pplResourceBundle.m_People = cost.m_People;
      // The bundle used here contains only the people cost. Shortages of coins or resources go to
      // the premium exchange popup, and only a shortage of people ends in failure.
      if (HasResources(pplResourceBundle))
      {
        // Not enough resources, but enough people to convert
        PayWithPremium(cost, successCallback, failureCallback);
      }
      else
      {
        // No people available, notify the player.
        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();

        popupData.m_Title = "ResourceExchange_Title";
        popupData.m_Message = "NoPeopleAvailable";
        popupData.AddOption("OK", null);

        MenuLayerGenericPopup.QueuePopup(popupData);

        if (failureCallback != null)
        {
          failureCallback();
        }
      }
    }
  }

  // This can be used for quests
  public void AwardResources(ResourceBundle reward, bool awardXp)
  {
    Coins += reward.m_Coins;
    Premium += reward.m_Premium;
    // For each item in the reward bundle, award it to the player
    foreach (KeyValuePair<string, int> resource in reward.m_Resources)
    {
      ModifyResourceAmount(resource.Key, resource.Value, awardXp);
    }
  }

  public void SpeedUpTask(MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate callback,
    MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate timeLeftUpdate,
    string messageLocTag)
  {
    MenuLayerSpeedUpPopup speedUpPopup = MenuRoot.Instance().GetMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
    if (speedUpPopup != null)
    {
      speedUpPopup.SetData(callback, timeLeftUpdate, messageLocTag);
      MenuRoot.Instance().QueuePopup("MenuLayerSpeedUpPopup");
    }
  }

  public void PayWithPremium(ResourceBundle cost, 
    ResourceBundle.SpendResourcesDelegate successCallback,
    ResourceBundle.SpendResourcesDelegate failureCallback)
  {

    MenuLayerExchangePopup exchangePopup = MenuRoot.Instance().GetMenuLayer("MenuLayerExchangePopup") as MenuLayerExchangePopup;
    if (exchangePopup != null)
    {
      exchangePopup.SetData(cost, successCallback, failureCallback);
      MenuRoot.Instance().ShowPopup("MenuLayerExchangePopup");
    }
  }

  public void AwardPurchase(IAPProductData purchase)
  {
    if (purchase.m_SunshineSecs > 0)
    {
      Jet.Singleton<WeatherManager>.Instance().SetSunshine(purchase.m_SunshineSecs);
    }
    // The purchase is written to the field directly, bypassing the Premium setter and its
    // clamping. The save is forced immediately rather than waiting for the autosave request.
    m_Premium += purchase.m_PremiumReward;

    GameWorld.GetInstance().ForceSaveNow();
  }

  // Use this function to find out how long something is estimated to take to craft
  public float GetTimeEstimateToCraftResource(string resourceID)
  {
    // Values cached by CalculateResourceStatistics are returned first. Without that cache, a
    // recipe that uses its own product as an ingredient would recurse forever.
    if (m_ResourceTimeCosts.ContainsKey(resourceID))
    {
      return m_ResourceTimeCosts[resourceID];
    }

    CraftingData craftingData = CraftingDatabase.Instance().GetRecipeByProduct(resourceID);
    if (craftingData != null)
    {
      // Recursively go through ingredients if we have ingredients needed and they have amounts.
      // (Most base tasks don't need anything)
      float seconds = 0;
      // Only string.Empty counts as "no ingredient". A null ingredient field would recurse with a
      // null ID.
      if (craftingData.m_ResourceA != string.Empty)
      {
        // Each ingredient's time is multiplied by how much of it the recipe needs. Example: 2
        // units of a 30 second ingredient add 60 seconds. The recipe's own crafting time is not
        // added.
        seconds += craftingData.m_QtyA * GetTimeEstimateToCraftResource(craftingData.m_ResourceA);
      }
      if (craftingData.m_ResourceB != string.Empty)
      {
        seconds += craftingData.m_QtyB * GetTimeEstimateToCraftResource(craftingData.m_ResourceB);
      }
      if (craftingData.m_ResourceC != string.Empty)
      {
        seconds += craftingData.m_QtyC * GetTimeEstimateToCraftResource(craftingData.m_ResourceC);
      }
      if (craftingData.m_ResourceD != string.Empty)
      {
        seconds += craftingData.m_QtyD * GetTimeEstimateToCraftResource(craftingData.m_ResourceD);
      }
      return seconds;
    }
    else
    {
      // This resource CANNOT be crafted nor harvested! (like Sunlight) - Check debug info window for these resources to be 
      // able to price and add them to the recipe list, with crafting times that make sense.
      return SettingsDatabase.Instance().GetFloatSetting("SECONDS_ASSUMED_NON_CRAFTABLE_RESOURCE");
    }
  }
    
  // This function estimates how much a missing resource needs to be purchased for
  // in terms of premium stars.
  public int GetPremiumCostForResource(string resourceID, int amount)
  {
    if (amount <= 0)
    {
      // No cost!
      return 0;
    }

    // The price is for the time of every unit asked for.
    float timeForTask = GetTimeEstimateToCraftResource(resourceID) * amount;
    return ConvertTimeToPremium(Mathf.CeilToInt(timeForTask));
  }

  // Get the rough amount of premium stars that a number of seconds could aportion
  public int ConvertTimeToPremium(int seconds)
  {
    // Use the public getter for this so that designers can fiddle with it and run without rebuilding.
    float secondToPremiumRation = SettingsDatabase.Instance().GetFloatSetting("SECOND_TO_PREMIUM");
    // At least 1 is always returned. Example: 40 seconds at a ratio of 0.01 gives ceil(0.4) = 1.
    return Mathf.Max(1, Mathf.CeilToInt(seconds * secondToPremiumRation));
  }

  // This function estimates how much a resource is worth when it gets claimed.
  public int GetXPForResource(string resourceID, int amount)
  {
    // This is only for outputs, no inputs or recursive things here. (only "leafs" of the 
    // builtin process tree.)
    int levelIntro = GetResourceIntroducedAtLevel(resourceID);
    // A resource with no known level gets -1 here, and the thresholds for levels -1 and 0 are used
    // as the span.
    float xpForCurrent = Jet.Singleton<Economy>.Instance().GetXpForLevel(levelIntro);
    float xpForNext = Jet.Singleton<Economy>.Instance().GetXpForLevel(levelIntro + 1);
    float xpRange = xpForNext - xpForCurrent;
    // The mapping is a percentage of the XP span of the resource's introduction level, per unit.
    // Example: a value of 5 for 2 units over a span of 200 gives 10 / 100 * 200 = 20.
    float percentage = ResourceXPDatabase.Instance().GetMapping(resourceID) * amount;
    percentage = (percentage / 100) * xpRange;
		return (int)Mathf.Ceil(percentage);
  }

  // Get the XP equivilant granted for a certain amount of seconds.
  public int ConvertTimeToXP(int seconds)
  {
    // Use the public getter for this so that designers can fiddle with it and run without rebuilding.
    float secondToXpRatio = SettingsDatabase.Instance().GetFloatSetting("SECOND_TO_XP");
    return Mathf.Max(1, Mathf.CeilToInt(seconds * secondToXpRatio));
  }

  // This causes all resources to be identified and calculated anew, it should only be called in 
  // CERTAIN sitituations. Say when designers added something to the data
  public void CalculateResourceStatistics()
  {
    int idealNumberOfPeopleForCalc = SettingsDatabase.Instance().GetIntSetting("NUM_PEOPLE_ASSUMED_FOR_CALCULATIONS");

    m_AllResourceIDs.Clear();
    m_ResourceTimeCosts.Clear();
    m_ResourceIntroducedAtLevel.Clear();

    // the debug menu needs to be aware of all resources
    // so we harvest all the identifiers here

    //get all base resources in the Harvests.txt
    Dictionary<string, HarvestAction> harvests = HarvestDatabase.Instance().GetAllActions();
    foreach (KeyValuePair<string, HarvestAction> harvestAction in harvests)
    {
      foreach (string resourceID in harvestAction.Value.SeasonalResources)
      {
        // Only the first harvest action that yields a resource sets its time cost. The cost is
        // seconds per unit, using the assumed number of people.
        if (!m_ResourceTimeCosts.ContainsKey(resourceID) && resourceID.Length > 0)
        {
          if (!m_AllResourceIDs.Contains(resourceID))
          {
            m_AllResourceIDs.Add(resourceID);
          }
          // We only need to figure this out once (Long recursion)
          HarvestAction action = harvestAction.Value;
          float amountPerAction = action.GetAmountOnComplete(idealNumberOfPeopleForCalc);
          float secondsPerAction = action.GetSecondsToComplete(idealNumberOfPeopleForCalc);
          // A zero amount per action gives an infinite or NaN time cost for that resource.
          float secondsPerResource = secondsPerAction / amountPerAction;
          m_ResourceTimeCosts[resourceID] = secondsPerResource;
        }
        // Add building reward of XP by time to table
        string harvestAtBuilding = EconomyDatabase.Instance().FindBuildingWithCraftData(harvestAction.Value.ActionId);
        // This assumes the building lookup returns an empty string, not null, when no building is
        // found.
        if (harvestAtBuilding.Length > 0)
        {
          TagResourceSource(resourceID, null, harvestAtBuilding, null);
        }
        if (!m_ResourceIntroducedAtLevel.ContainsKey(resourceID) && resourceID.Length > 0)
        {
          m_ResourceIntroducedAtLevel[resourceID] = harvestAction.Value.UnlocksAtXpLevel;
        }
      }
    }

    //get all products from crafting buildings recipes
    Dictionary<string, CraftingData> recipes = CraftingDatabase.Instance().GetAllRecipes();
    foreach (KeyValuePair<string, CraftingData> recipe in recipes)
    {
      TagResourceSource(recipe.Value.m_ProductId, recipe.Value.m_BuildingId, null, null);

      if (!m_ResourceTimeCosts.ContainsKey(recipe.Value.m_ProductId) && recipe.Value.m_ProductId.Length > 0)
      {
        if(!m_AllResourceIDs.Contains(recipe.Value.m_ProductId))
        {
          m_AllResourceIDs.Add(recipe.Value.m_ProductId);
        }
      }
      if (!m_ResourceTimeCosts.ContainsKey(recipe.Value.m_ResourceA) && recipe.Value.m_ResourceA.Length > 0)
      {
        if (!m_AllResourceIDs.Contains(recipe.Value.m_ResourceA))
        {
          m_AllResourceIDs.Add(recipe.Value.m_ResourceA);
        }
      }
      if (!m_ResourceTimeCosts.ContainsKey(recipe.Value.m_ResourceB) && recipe.Value.m_ResourceB.Length > 0)
      {
        if (!m_AllResourceIDs.Contains(recipe.Value.m_ResourceB))
        {
          m_AllResourceIDs.Add(recipe.Value.m_ResourceB);
        }
      }
      if (!m_ResourceTimeCosts.ContainsKey(recipe.Value.m_ResourceC) && recipe.Value.m_ResourceC.Length > 0)
      {
        if (!m_AllResourceIDs.Contains(recipe.Value.m_ResourceC))
        {
          m_AllResourceIDs.Add(recipe.Value.m_ResourceC);
        }
      }
      if (!m_ResourceTimeCosts.ContainsKey(recipe.Value.m_ResourceD) && recipe.Value.m_ResourceD.Length > 0)
      {
        if (!m_AllResourceIDs.Contains(recipe.Value.m_ResourceD))
        {
          m_AllResourceIDs.Add(recipe.Value.m_ResourceD);
        }
      }
    }

    //get all used tool from the harvest list

    foreach (KeyValuePair<string, HarvestAction> harvestActionKVP in harvests)
    {
      // Only the tool for the season current at the time of calculation is listed. Tools used in
      // other seasons are not added by this loop.
      if (!m_AllResourceIDs.Contains(harvestActionKVP.Value.GetToolId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())) 
        && harvestActionKVP.Value.GetToolId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason()).Length > 0)
      {
        if (!m_AllResourceIDs.Contains(harvestActionKVP.Value.GetToolId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())))
        {
          m_AllResourceIDs.Add(harvestActionKVP.Value.GetToolId(Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason()));
        }
      }

      //all consumable resource from the harvest list
      if (!m_AllResourceIDs.Contains(harvestActionKVP.Value.ConsumableId) && harvestActionKVP.Value.ConsumableId.Length > 0)
      {
        if (!m_AllResourceIDs.Contains(harvestActionKVP.Value.ConsumableId))
        {
          m_AllResourceIDs.Add(harvestActionKVP.Value.ConsumableId);
        }
      }
    } 
    //get all resources rewarded by leveling up.
    List<ResourceBundle> levelUpRewards = ExperienceDatabase.Instance().GetRewards();
    for (int i = 0; i < levelUpRewards.Count; ++i)
    {
      foreach (KeyValuePair<string, int> resource in levelUpRewards[i].m_Resources)
      {
        TagResourceSource(resource.Key, null, null, null, i + 1);

        if (!m_AllResourceIDs.Contains(resource.Key))
        {
          m_AllResourceIDs.Add(resource.Key);
        }
      }
    }

    // get all resources given from scavenging
    Dictionary<string, ScavengeRewardData> allScavengeStuff = ScavengeDatabase.Instance().GetAllRewards();
    foreach (KeyValuePair<string, ScavengeRewardData> entry in allScavengeStuff)
    {
      if (!m_AllResourceIDs.Contains(entry.Value.m_Reward))
      {
        m_AllResourceIDs.Add(entry.Value.m_Reward);
      }

      TagResourceSource(entry.Value.m_Reward, null, null, entry.Value.m_BuildingId);

      if (!m_ResourceIntroducedAtLevel.ContainsKey(entry.Value.m_Reward))
      {
        // Add is safe here because the ContainsKey check comes right before it. Only the first
        // scavenge entry sets the level.
        m_ResourceIntroducedAtLevel.Add(entry.Value.m_Reward, entry.Value.m_MinXp);
      }
    }
       

    // Time costs and introduction levels are filled in last, after every ID has been gathered.
    // This way recipe recursion can use the harvest costs already cached above.
    for (int i = 0; i < m_AllResourceIDs.Count; ++i)
    {
      string resource = m_AllResourceIDs[i];
      if (!m_ResourceTimeCosts.ContainsKey(resource))
      {
        m_ResourceTimeCosts[resource] = GetTimeEstimateToCraftResource(resource);
      }
      if (!m_ResourceIntroducedAtLevel.ContainsKey(resource))
      {
        m_ResourceIntroducedAtLevel[resource] = GetResourceIntroducedAtLevel(resource);
      }        
    }
  }
    
  public int GetResourceIntroducedAtLevel(string resourceId)
  {
    if (m_ResourceIntroducedAtLevel.ContainsKey(resourceId))
    {
      return m_ResourceIntroducedAtLevel[resourceId];
    }

    int level = int.MaxValue;

    ResourceBundle targetStartingResources = SettingsDatabase.Instance().GetStartingBundle();
    // Resources in the starting bundle always count as available from level 1, even if a recipe
    // unlocks them later.
    if (targetStartingResources.m_Resources.ContainsKey(resourceId))
    {
      return 1;
    }

    ReadOnlyCollection<CraftingData> recipes = CraftingDatabase.Instance().GetProductRecipes(resourceId);
    for (int i = 0; i < recipes.Count; i++)
    {
      if (recipes[i].m_UnlocksAtXpLevel < level)
      {
        level = recipes[i].m_UnlocksAtXpLevel;
      }
      // A prerequisite building's level is compared against XP levels in the same minimum, so
      // either one can lower the result.
      if (!string.IsNullOrEmpty(recipes[i].m_PreReqBuilding) && recipes[i].m_PreReqBuildingLevel < level)
      {
        level = recipes[i].m_PreReqBuildingLevel;
      }
    }

    List<ResourceBundle> levelUpRewards = ExperienceDatabase.Instance().GetRewards();
    for (int i = 0; i < levelUpRewards.Count; ++i)
    {
      int displayLevel = (i + 1);
      // Level-up rewards are checked in level order, so the first reward at a level below the
      // current minimum wins. Levels are numbered from 1 through the list index + 1.
      if (displayLevel >= level)
      {
        break;
      }

      if (levelUpRewards[i].m_Resources.ContainsKey(resourceId))
      {
        level = displayLevel;
      }
    }

    if (level == int.MaxValue)
    {
      // -1 means no known source for the resource.
      level = -1;
    }

    return level;
  }

  public int GetResourceShowAtLevel(string resourceId)
  {
    int level = int.MaxValue;
    ReadOnlyCollection<CraftingData> recipes = CraftingDatabase.Instance().GetProductRecipes(resourceId);
    for (int i = 0; i < recipes.Count; ++i)
    {
      if (recipes[i].m_ShowAtXpLevel < level)
      {
        level = recipes[i].m_ShowAtXpLevel;
      }
    }

    ReadOnlyCollection<HarvestAction> actions = HarvestDatabase.Instance().GetActionsByResource(resourceId);
    for (int i = 0; i < actions.Count; ++i)
    {
      if (actions[i].ShowAtXpLevel < level)
      {
        level = actions[i].ShowAtXpLevel;
      }
    }

    Dictionary<string, ScavengeRewardData> rewards = ScavengeDatabase.Instance().GetAllRewards();
    foreach (KeyValuePair<string, ScavengeRewardData> entry in rewards)
    {
      if (entry.Value.m_Reward == resourceId && entry.Value.m_MinXp < level)
      {
        level = entry.Value.m_MinXp;
      }
    }

    // With no source at all, the resource is shown from level 1.
    return level != int.MaxValue ? level : 1;
  }

  public int GetToolIntroducedAtShedLevel(string toolId)
  {
    ReadOnlyCollection<CraftingData> recipes = CraftingDatabase.Instance().GetProductRecipes(toolId);
    for (int i = 0; i < recipes.Count; ++i)
    {
      if (!string.IsNullOrEmpty(recipes[i].m_PreReqBuilding))
      {
        // This returns the first recipe that has a prerequisite building, not the lowest level
        // among them. -1 means no such recipe.
        return recipes[i].m_PreReqBuildingLevel;
      }
    }

    return -1;
  }

  public string GetResourceIconPath(string resourceID)
  {
    string resourceIcon = ResourceIconsDatabase.Instance().GetMapping(resourceID);
    if (resourceIcon != null && resourceIcon.Length > 0)
    {
      return "SVG/PNG/" + resourceIcon;
    }

    // If no icon has been designated for this resource id, return the deault path 
    // and let the debug system figure out what to do with it.
    return "SVG/PNG/ResourceIcon_" + resourceID;
  }

  public Texture2D GetResourceIcon(string resourceID)
  {
    string path = GetResourceIconPath(resourceID);
    Texture2D icon = PlatformUtils.LoadResource(Jet.EngineConfig.ASSET_MANAGER_ROOT + path, typeof(Texture2D)) as Texture2D;

    if (icon != null)
    {
      return icon;
    }

    // Failed - Missing resource texture, try to load the "missing texture" texture instead!
    icon = PlatformUtils.LoadResource(Jet.EngineConfig.ASSET_MANAGER_ROOT + "SVG/PNG/ResourceIcon_Missing", typeof(Texture2D)) as Texture2D;

    if (icon != null)
    {
      return icon;
    }

    // Last resort - Missing resource texture, return a plain cyan texture instead!
    if (m_MissingResourceIcon == null)
    {
      m_MissingResourceIcon = new Texture2D(16,16);
      for (int x = 0; x < m_MissingResourceIcon.width; x++)
      {
        for (int y = 0; y < m_MissingResourceIcon.height; y++)
        {
          m_MissingResourceIcon.SetPixel(x,y, Color.cyan);
        }
      }
      m_MissingResourceIcon.Apply();
    }
    return m_MissingResourceIcon;
  }

  public void SetResourceIcon(Jet.SVG.SVGImage image, string resourceID)
  {
    image.SetTexture(GetResourceIcon(resourceID), "Custom/SpriteShader", false, Vector2.zero);
  }

  // This method returns the special formatted hud-icons on PNG format, for lists where this is the only thing needed.
  public void SetHUDResourceIcon(Jet.SVG.SVGImage image, string resourceID)
  {
    string path = GetHUDResouceIconPath(resourceID);
    if (path.Length > 0)
    {
      image.SetTexture(path, false, Vector2.zero);
    }
    else
    {
      image.SetTexture("SVG/PNG/HUDResourceIcons/HUDResourceIcon_Missing.png", false, Vector2.zero);
    }
  }

  public string GetHUDResouceIconPath(string resourceID)
  {
    // Check to see if we already figured this out?
    if (m_ValidHUDIconPaths.ContainsKey(resourceID))
    {
      return m_ValidHUDIconPaths[resourceID];
    }

    string mapping = ResourceIconsDatabase.Instance().GetMapping(resourceID);
    if (mapping == null || mapping.Length <= 0)
    {
      // No mapping, fall back to the default icon name for this resource.
      mapping = "ResourceIcon_" + resourceID + ".png";
    }

    // Add HUD prefix and try again for a hudexclusive version (should be flat, no thrills)
    string hudMapping = "SVG/PNG/HUDResourceIcons/HUD" + mapping;
    // Pin the path to the end of the string and chop off whatever we find there
    int end = hudMapping.LastIndexOf(".png");
    // "<= 0" also triggers the uppercase search when ".png" is found at index 0, not only when it
    // is missing.
    if (end <= 0)
    {
      end = hudMapping.LastIndexOf(".PNG");
    }
    if (end < 0)
    {
      end = hudMapping.Length;
    }
    // Pin the path or the "/" to the beginning of the string 
    // and chop off whatever we find there
    int start = 0;
    if (hudMapping.Contains("/"))
    {
      start = hudMapping.LastIndexOf("/") + 1;
    }
    // Produce an id on a vague format that the texture page loader know
    // how to load, plus filter out the complete name, part of that name or
    // a package ''path'' (if any of those exists) in the string the search
    // will return.
    string pageStuff = hudMapping.Substring(start, end-start);

    TexturePageLoader.TextureMapping hudResourceSprite = 
      MenuRoot.Instance().GetTexturePages().GetTextureMapping(pageStuff);
    if (hudResourceSprite != null)
    {
      // Only successful lookups are cached. Missing icons are searched for again on every call.
      m_ValidHUDIconPaths[resourceID] = hudMapping;
      return hudMapping;
    }
    else
    {
      // Failed - Missing resource texture, try to load the "missing texture" texture instead!
      return "SVG/PNG/HUDResourceIcons/HUDResourceIcon_Missing.png";
    }
  }

  public void TopUpResources(HarvestAction action, int peopleAllocated)
  {
    TopUpResource(action.ConsumableId, action.ConsumableAmount);
    TopUpResource(GameConfig.RESOURCE_ID_WATER, action.GetWaterRequired(peopleAllocated));
  }

  public void TopUpResources(CraftingData recipe)
  {
    TopUpResource(recipe.m_ResourceA, recipe.m_QtyA);
    TopUpResource(recipe.m_ResourceB, recipe.m_QtyB);
    TopUpResource(recipe.m_ResourceC, recipe.m_QtyC);
    TopUpResource(recipe.m_ResourceD, recipe.m_QtyD);
  }

  public void TopUpResource(string id, int target)
  {
    // This only fills the resource up to the target and never lowers it. An empty ingredient ID
    // still runs the lookup and gets topped up by its quantity.
    int needed = target - GetResourceAmount(id);
    if (needed > 0)
    {
      ModifyResourceAmount(id, needed, false);
    }
  }
    
  // Debugging: Holds Resource data about "sources", to caculate how much XP a resource of type x should give when harvesting/crafing/leveulup.
  private Dictionary<string, ResourceSource> m_ResourceResourceSources = new Dictionary<string, ResourceSource>();

  private void TagResourceSource(string resource, string craftAt, string harvestAt, string scavenge, int levelUpReward = -1)
  {
    ResourceSource resSource = null;
    if (m_ResourceResourceSources.ContainsKey(resource))
    {
      resSource = m_ResourceResourceSources[resource];
    }
    else
    {
      resSource = new ResourceSource();
      m_ResourceResourceSources[resource] = resSource;
    }
    if (craftAt != null)
    {
      resSource.m_CraftAtBuilding = craftAt;
    }
    if (harvestAt != null)
    {
      resSource.m_HarvestFromBuilding = harvestAt;
    }
    if (scavenge != null)
    {
      resSource.m_ScavengeFromBuilding = scavenge;
    }
    // Level-up reward levels start at 1. The default of -1 means "not a level-up reward", and each
    // level is recorded only once.
    if (levelUpReward > 0 && !resSource.m_LevelUpRewardAt.Contains(levelUpReward))
    {
      resSource.m_LevelUpRewardAt.Add(levelUpReward);
    }
  }

  public ResourceSource GetResourceSource(string resourceID)
  {
    if (m_ResourceResourceSources.ContainsKey(resourceID))
    {
      return m_ResourceResourceSources[resourceID];
    }
    return null;
  }

  public class ResourceSource
  {
    public string m_CraftAtBuilding;
    public string m_HarvestFromBuilding;
    public string m_ScavengeFromBuilding;
    public List<int> m_LevelUpRewardAt = new List<int>();
  }

  int m_Premium;
  int m_Coins;
  int m_StoreCapacity = 10;
  int m_StoreCount;
  bool m_StoreCountDirty = false;
  Dictionary<string, int> m_Resources = new Dictionary<string, int>();
  Dictionary<string, float> m_ResourceTimeCosts = new Dictionary<string, float>();
  List<string> m_AllResourceIDs = new List<string>();
  Dictionary<string, int> m_ResourceIntroducedAtLevel = new Dictionary<string, int>();

  Texture2D m_MissingResourceIcon = null;

  int m_Xp;
  float m_XpLevel = 1;
  int m_XpToNextLevel;

  // A list of all resources that have had their HUD-icon paths checked and verified.
  // The purpose of this dictionary is to cache the result of expensive calulations.
  Dictionary<string, string> m_ValidHUDIconPaths = new Dictionary<string, string>(); 

  #region DEBUG
  public void CreateDebugEntries()
  {
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "Reset Economy & Inventory", ResetEconomy);

    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "Clear Inventory", DebugClearInventory);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "Give all tools", DebugGiveTools);

    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY/CURRENCY", "Coins + 100", DebugGiveCoins);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY/CURRENCY", "Coins - 100", DebugRemoveCoins);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY/CURRENCY", "Premium + 100", DebugGivePremium);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY/CURRENCY", "Premium - 100", DebugRemovePremium);

    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "XP_Level + 1", DebugGiveXpLevel);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "XP_Level - 1", DebugRemoveXpLevel);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "XP + 50", DebugGiveXp);
    Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ECONOMY", "XP - 50", DebugRemoveXp);

    List<string> sortedResources = new List<string>(m_AllResourceIDs);
    sortedResources.Sort();
    foreach (string resource in sortedResources)
    {
      string menuItem = resource + " + 2";
      // The first letter groups the menu entries. An empty resource ID would throw here.
      string path = "ECONOMY/INVENTORY/" + char.ToUpperInvariant(resource[0]);
      Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem(path, menuItem, DebugGiveResource, resource);
    }
  }



  void DebugGiveXpLevel()
  {
    int amountToNextLevel = GetXpForLevel((int)m_XpLevel + 1);
    int amountLeftToNextLevel = amountToNextLevel - m_Xp;
    Xp += amountLeftToNextLevel;
  }


  void DebugRemoveXpLevel()
  {
    // This drops XP to the threshold of the level below the current one, which is two whole levels
    // down for a fractional level.
    int amountToThisLevel = GetXpForLevel((int)m_XpLevel - 1);
    int amountLeftToThisLevel = m_Xp - amountToThisLevel;
    Xp -= amountLeftToThisLevel;
  }

  void DebugGiveXp()
  {
    Xp += 50;
  }

  void DebugRemoveXp()
  {
    Xp -= 50;
  }

  void DebugClearInventory()
  {
    // Unlike ResetEconomy, this leaves the cached store count alone, keeps currencies and XP, and
    // does not request a save.
    m_Resources.Clear();
    int resourceIndex;
    for (resourceIndex = 0; resourceIndex < m_AllResourceIDs.Count; ++resourceIndex)
    {
      m_Resources.Add(m_AllResourceIDs[resourceIndex], 0);
    }
  }

  void DebugGiveTools()
  {
    ReadOnlyCollection<string> toolTypes = SettingsDatabase.Instance().GetToolsList();
    for (int index = 0; index < toolTypes.Count; index++) 
    {
      string resourceID = toolTypes[index];
      SetResourceAmount(resourceID, 1);
    }
  }

  void DebugGiveResource(object resourceId)
  {
    ModifyResourceAmount(resourceId as string, 2, false);
  }

  void DebugGiveCoins()
  {
    Coins += 100;
  }

  void DebugRemoveCoins()
  {
    Coins -= 100;
  }

  void DebugGivePremium()
  {
    Premium += 100;
  }

  void DebugRemovePremium()
  {
    Premium -= 100;
  }
  #endregion
}
