/*
 * Tracks the settlement's population as a list of Person records and decides, when asked, whether
 * that population grows or shrinks. Each Person links to an AI character and may be allocated to a
 * building or be carrying a resource; either one counts as busy. Allocation picks the nearest free
 * person to a building's entry point, and a count of free people is kept behind a dirty flag that
 * allocation changes and resource pickups set. ProcessPopulationAdjustment reads well-being,
 * settings, session stats and the game day, then may add one person or remove one idle person,
 * tracking per-day and per-season limits that are saved with the people list.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Debug = Jet.Debug;

public class PeopleManager
{
    /// <summary>
    /// One settler. It holds an id, an optional building allocation with its reason, a linked AI
    /// character and a carried resource amount; only the id and the carried resource are saved.
    /// </summary>
    public class Person
    {
        /// <summary>
        /// Why a person was sent to a building; eNone is the value after DeAllocate.
        /// </summary>
        public enum BuildingAllocationReason
        {
            eNone,
            eCrafting,
            eHarvesting,
            eRepair,
            eRemoveBuilding,
            eBuildOrUpgrade,
            eScavenge,
        };

        /// <summary>
        /// Set by DespawnIdlePerson just before the person is removed from the manager's list, so
        /// code still holding this object can see it is gone.
        /// </summary>
        public bool m_IsDead;
        /// <summary>
        /// Stays -1 when built with the parameterless constructor until DeSerialize or the Id
        /// setter assigns it.
        /// </summary>
        private int m_Id;
        private Building m_AllocatedBuilding;
        private BuildingAllocationReason m_AllocationReason;
        public AICharacter m_AICharacter;
        /// <summary>
        /// A person counts as carrying only when this is above zero and the id below is not empty;
        /// see IsCaryingResource.
        /// </summary>
        private int m_CaryingResourceAmount;
        private string m_CaryingResourceID = string.Empty;

        public Person()
        {
            m_Id = -1;
        }

        public Person(int id)
        {
            m_Id = id;
        }

        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public BuildingAllocationReason GetBuildingAllocationReason()
        {
            return m_AllocationReason;
        }

        /// <summary>
        /// Returns the allocated building's database id, or "idle" when there is no building, even
        /// if the person is carrying a resource.
        /// </summary>
        public string GetStatusText()
        {
            if (m_AllocatedBuilding != null)
            {
                return m_AllocatedBuilding.GetDatabaseID();
            }
            return "idle";
        }

        /// <summary>
        /// No check is made for an earlier allocation; the new building and reason replace it.
        /// </summary>
        public void AllocateToBuilding(Building building, BuildingAllocationReason reason)
        {
            m_AllocatedBuilding = building;
            m_AllocationReason = reason;
        }

        public void DeAllocate()
        {
            m_AllocationReason = BuildingAllocationReason.eNone;
            m_AllocatedBuilding = null;
        }

        public Building GetAllocatedBuilding()
        {
            return m_AllocatedBuilding;
        }

        /// <summary>
        /// Busy means either allocated to a building or carrying a resource, so a person with no
        /// building but a load is still skipped by allocation and left out of the available count.
        /// </summary>
        public bool IsAllocated()
        {
            return m_AllocatedBuilding != null || IsCaryingResource();
        }

        /// <summary>
        /// False when there is no building or no AI character yet, so a person with no spawned
        /// character is never treated as arrived.
        /// </summary>
        public bool IsAtAllocatedBuilding()
        {
            if (m_AllocatedBuilding == null)
            {
                return false;
            }
            if(m_AICharacter == null)
            {
                return false;
            }
            return m_AllocatedBuilding.IsCharacterAtBuilding(m_AICharacter);
        }

        /// <summary>
        /// Tells the manager to recount available people, since carrying changes IsAllocated; this
        /// goes through the GameWorld instance, which must already exist, including during
        /// DeSerialize.
        /// </summary>
        public void SetCaryingResource(string id, int amount)
        {
            m_CaryingResourceID = id;
            m_CaryingResourceAmount = amount;
            GameWorld.GetInstance().GetPeopleManager().DirtyPeopleAllocation();
        }

        /// <summary>
        /// Dirties the manager's count for the same reason as SetCaryingResource.
        /// </summary>
        public void ClearCaryingResource()
        {
            m_CaryingResourceID = string.Empty;
            m_CaryingResourceAmount = 0;
            GameWorld.GetInstance().GetPeopleManager().DirtyPeopleAllocation();
        }

        public string GetCaryingResourceID()
        {
            return m_CaryingResourceID;
        }

        public int GetCaryingResourceAmount()
        {
            return m_CaryingResourceAmount;
        }

        public bool IsCaryingResource()
        {
            return m_CaryingResourceAmount > 0 && m_CaryingResourceID != string.Empty;
        }

        /// <summary>
        /// The ID is always written; resource fields appear only while IsCaryingResource is true,
        /// so a zero amount or empty id leaves them out.
        /// </summary>
        public virtual void Serialize(ref JObject data)
        {
            data["ID"] = m_Id;
            if (IsCaryingResource())
            {
                data[SaveGameFormat.GetOptimisedID("ResourceID")] = m_CaryingResourceID;
                data[SaveGameFormat.GetOptimisedID("ResourceCount")] = m_CaryingResourceAmount;
            }
        }

        /// <summary>
        /// The resource is restored only when both fields are present, and through
        /// SetCaryingResource, which also dirties the manager's available count.
        /// </summary>
        public virtual void DeSerialize(JToken data)
        {
            m_Id = (int)data["ID"];
           
            JToken id = SaveGameFormat.GetProperty(data, "ResourceID");
            JToken count = SaveGameFormat.GetProperty(data, "ResourceCount");
            if (count != null && id != null)
            {
                SetCaryingResource(id.ToString(), (int)count);
            }

        }

        /// <summary>
        /// Every person returns the same fixed type.
        /// </summary>
        public string GetCharacterType()
        {
            return "CharacterA";
        }

        public bool IsDead()
        {
            return m_IsDead;
        }

        public AICharacter GetAICharacter()
        {
            return m_AICharacter;
        }
    };

    /// <summary>
    /// The two season counters are reset whenever ProcessPopulationAdjustment sees a season other
    /// than m_CurrentPoplationSeason.
    /// </summary>
    private int m_NumPopulationIncreasesThisSeason = 0;
    private int m_NumPopulationDecreasesThisSeason = 0;
    /// <summary>
    /// Next id handed out by CreatePeople; it is saved so ids keep counting up after a load.
    /// </summary>
    private int m_AutoIncrementIndex = 0;
    /// <summary>
    /// Game day of the last increase or decrease; -1 means none yet, so the once-per-day checks
    /// pass on any day.
    /// </summary>
    private int m_GameDayOfLastPopulationIncrease = -1;
    private int m_GameDayOfLastPopulationDecrease = -1;
    /// <summary>
    /// -1 cannot match a real season value, so the first ProcessPopulationAdjustment call resets
    /// the season counters.
    /// </summary>
    private int m_CurrentPoplationSeason = -1;
    private List<Person> m_AllPeople = new List<Person>();
    

    /// <summary>
    /// Starts true so the first GetAvailablePeopleCount call counts the list.
    /// </summary>
    private bool m_PeopleCountDirty = true;
    private int m_PeopleAvailable = 0;
    /// <summary>
    /// Not saved; it is 0 until SetPopCap is called, and while it is 0 no population increase can
    /// pass the space check.
    /// </summary>
    private int m_PopCap = 0;

    public PeopleManager()
    {
    }

    /// <summary>
    /// Linear scan over people that are not busy. Someone without an AI character is given a
    /// distance of 100000000, so they are picked only when no placed person is nearer; on equal
    /// distance the earlier list entry wins. Returns null when everyone is busy.
    /// </summary>
    public Person GetNearestNonAllocatedPerson(Vector3 pos)
    {
        Person nearest = null;
        float distance = 0.0f;
        for (int i = 0; i < m_AllPeople.Count; ++i)
        {
            if (m_AllPeople[i].IsAllocated())
            {
                continue;
            }
            float d = 100000000;
            if (m_AllPeople[i].m_AICharacter != null)
            {
                d = (m_AllPeople[i].m_AICharacter.transform.position - pos).magnitude;
            }
            if (nearest == null || d < distance)
            {
                nearest = m_AllPeople[i];
                distance = d;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Each pass marks its pick as allocated, so the next nearest search skips them. If 3 are asked
    /// for but only 2 are free, the third pass logs a warning and the returned list holds 2, so
    /// callers should use the list's length, not the number asked for.
    /// </summary>
    public List<Person> AllocatePeople(int number, Building building, Person.BuildingAllocationReason reason)
    {
        List<Person> allocated = new List<Person>();
        for (int i = 0; i < number; i++)
        {
            Person target = GetNearestNonAllocatedPerson(building.GetEntryPointPosition());
            if (target != null)
            {
                target.AllocateToBuilding(building, reason);
                allocated.Add(target);
            }
            else
            {
                Debug.LogWarning("Could not allocate enough people");
            }
        }
        m_PeopleCountDirty = true;
        return allocated;
    }
    
    /// <summary>
    /// People are looked up by id, so the instance in the current list is deallocated even if the
    /// passed object is a different instance with the same id; unknown ids are logged and skipped.
    /// </summary>
    public void DeAllocatePeople(List<Person> people)
    {
        for (int i = 0; i < people.Count; ++i)
        {
            Person p = GetPersonById(people[i].Id);
            if (p == null)
            {
                Debug.LogError("Could not deallocate person {0} as they do not exist!");
                continue;
            }
            p.DeAllocate();            
        }
        m_PeopleCountDirty = true;
    }

    /// <summary>
    /// Linear search returning the first match, or null.
    /// </summary>
    public Person GetPersonById(int id)
    {
        for (int i = 0; i < m_AllPeople.Count; ++i)
        {
            if (m_AllPeople[i].Id == id)
            {
                return m_AllPeople[i];
            }
        }
        return null;
    }
    public int GetPopulationCount()
    {
        return m_AllPeople.Count;
    }

    /// <summary>
    /// When the dirty flag is set, recounts people who are neither allocated to a building nor
    /// carrying; otherwise returns the last count.
    /// </summary>
    public int GetAvailablePeopleCount()
    {
        if (m_PeopleCountDirty)
        {
            m_PeopleAvailable = 0;            
            for (int i = 0; i < m_AllPeople.Count; ++i)
            {
                if (!m_AllPeople[i].IsAllocated())
                {
                    m_PeopleAvailable++;
                }
            }
        }
        return m_PeopleAvailable;
    }

    /// <summary>
    /// Share of people who are free, e.g. 3 free of 5 gives 0.6; with no people this float division
    /// is 0/0 and yields NaN.
    /// </summary>
    public float GetAvailablePeopleRatio()
    {
        return (float)GetAvailablePeopleCount() / (float)GetPopulationCount();
    }

    /// <summary>
    /// The complement of the available ratio: 2 busy of 5 gives 0.4, and an empty population gives
    /// NaN as well.
    /// </summary>
    public float GetAllocatedPeopleRatio()
    {
        return (float)(GetPopulationCount() - GetAvailablePeopleCount()) / (float)GetPopulationCount();
    }

    /// <summary>
    /// Ids come from the auto-increment index, so each new person gets the next number; a count of
    /// zero or less adds nobody.
    /// </summary>
    public void CreatePeople(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            m_AllPeople.Add(new Person(m_AutoIncrementIndex++));
        }
    }

    public void SetPopCap(int pop)
    {
        m_PopCap = pop; 
    }

    public int GetPopCap()
    {
        return m_PopCap;
    }

    /// <summary>
    /// Writes every person plus the id counter and the day and season tracking, with keys passed
    /// through SaveGameFormat.GetOptimisedID; the pop cap and building allocations are not written.
    /// </summary>
    public virtual void Serialize(ref JObject data)
    {
        JArray people = new JArray();
        for (int i = 0; i < m_AllPeople.Count; ++i )
        {
            JObject person = new JObject();
            m_AllPeople[i].Serialize(ref person);
            people.Add(person);
        }
        data[SaveGameFormat.GetOptimisedID("People")] = people;
        data[SaveGameFormat.GetOptimisedID("PeopleIndex")] = m_AutoIncrementIndex;
        data[SaveGameFormat.GetOptimisedID("GameDayOfLastPopulationIncrease")] = m_GameDayOfLastPopulationIncrease;
        data[SaveGameFormat.GetOptimisedID("GameDayOfLastPopulationDecrease")] = m_GameDayOfLastPopulationDecrease;
        data[SaveGameFormat.GetOptimisedID("CurrentPoplationSeason")] = m_CurrentPoplationSeason;
        data[SaveGameFormat.GetOptimisedID("NumPopulationIncreasesThisSeason")] = m_NumPopulationIncreasesThisSeason;
        data[SaveGameFormat.GetOptimisedID("NumPopulationDecreasesThisSeason")] = m_NumPopulationDecreasesThisSeason;
    }

    /// <summary>
    /// The day and season trackers are reset first, so a save missing those keys starts as if
    /// nothing had happened. Loaded people are appended to the current list, which is not cleared
    /// here. The id counter and trackers are only read when a people array exists.
    /// </summary>
    public virtual void DeSerialize(JToken data)
    {
        m_GameDayOfLastPopulationIncrease = -1;
        m_GameDayOfLastPopulationDecrease = -1;
        m_CurrentPoplationSeason = -1;
        m_NumPopulationIncreasesThisSeason = 0;
        m_NumPopulationDecreasesThisSeason = 0;

        if (data != null)
        {

            JArray people = SaveGameFormat.GetProperty(data, "People") as JArray;
            if (people != null)
            {
                for (int i = 0; i < people.Count; ++i)
                {
                    Person p = new Person();
                    p.DeSerialize(people[i]);
                    m_AllPeople.Add(p);
                }
                if(SaveGameFormat.GetProperty(data, "PeopleIndex") != null)
                {
                    m_AutoIncrementIndex = (int)SaveGameFormat.GetProperty(data, "PeopleIndex");
                }
                if (SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationIncrease") != null)
                {
                    m_GameDayOfLastPopulationIncrease = (int)SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationIncrease");
                }
                if (SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationDecrease") != null)
                {
                    m_GameDayOfLastPopulationDecrease = (int)SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationDecrease");
                }
                if (SaveGameFormat.GetProperty(data, "CurrentPoplationSeason") != null)
                {
                    m_CurrentPoplationSeason = (int)SaveGameFormat.GetProperty(data, "CurrentPoplationSeason");
                }
                if (SaveGameFormat.GetProperty(data, "NumPopulationIncreasesThisSeason") != null)
                {
                    m_NumPopulationIncreasesThisSeason = (int)SaveGameFormat.GetProperty(data, "NumPopulationIncreasesThisSeason");
                }
                if(SaveGameFormat.GetProperty(data, "NumPopulationDecreasesThisSeason") != null)
                {
                    m_NumPopulationDecreasesThisSeason = (int)SaveGameFormat.GetProperty(data, "NumPopulationDecreasesThisSeason");
                }
            }
        }
        // Tops the population up to the configured minimum; e.g. a minimum of 5 with 3 loaded
        // creates 2, numbered from the restored id counter.
        if (m_AllPeople.Count < GameConfig.MIN_NUM_OF_PEOPLE)
        {
            int adding = GameConfig.MIN_NUM_OF_PEOPLE - m_AllPeople.Count;
            Debug.LogWarning("Population too low! Adding " + adding);
            CreatePeople(adding);
        }

    }

    /// <summary>
    /// Unload clears only the list, so new people continue numbering from the current
    /// auto-increment index and the season and day trackers keep their values.
    /// </summary>
    public void Reset()
    {
        Unload();
        CreatePeople(GameConfig.MIN_NUM_OF_PEOPLE);
    }

    /// <summary>
    /// Returns the live list, not a copy; changes made through it bypass the dirty flag.
    /// </summary>
    public List<Person> GetAllPeople()
    {
        return m_AllPeople;
    }

    public void Unload()
    {
        m_AllPeople.Clear();
    }
    /// <summary>
    /// Evaluates growth, then decline, in the same call, so both can happen at once. The decline
    /// checks run after a possible increase, so they see the new head count. The optional debug
    /// string is built last and shows counters after any trigger; when processDebugString is false
    /// the method returns null.
    /// </summary>
    public string ProcessPopulationAdjustment(bool processDebugString)
    {
        // A new season clears both per-season counters before the limits below are checked.
        if(m_CurrentPoplationSeason != (int)Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
        {
            m_CurrentPoplationSeason = (int)Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
            m_NumPopulationIncreasesThisSeason = 0;
            m_NumPopulationDecreasesThisSeason = 0;
}
        // Well-being is read once and used for both the increase and decrease checks.
        float wellBeing = StatsManager.Instance().GetWellBeing();
        
        float popIncreaseWellBeingMin = SettingsDatabase.Instance().GetFloatSetting("POPULATION_INCREASE_MIN_WELLBEING");
        float maxIncreasesPerSeason = SettingsDatabase.Instance().GetFloatSetting("MAX_INCREASES_PER_SEASON");
        float popIncreaseMinFreePeople = SettingsDatabase.Instance().GetIntSetting("POPULATION_INCREASE_MIN_FREE_PEOPLE");

        // Growth needs every one of these: well-being at or above the minimum, room under the pop
        // cap, no increase already today, fewer increases than the season limit, and in this
        // session a finished craft, collected water, a started repair and a finished quest, plus
        // enough free people.
        bool increaseValidWellBeing = wellBeing >= popIncreaseWellBeingMin;
        bool increaseValidPopulationSpace = GetPopulationCount() < GetPopCap();
        bool increaseValidNoPopThisDay = m_GameDayOfLastPopulationIncrease != PlayerProfile.Instance().GetGameDay();
        bool increaseValidMaxSeasonIncreaseCount = maxIncreasesPerSeason > m_NumPopulationIncreasesThisSeason;
        bool increaseValidFinshedCraftThisSession = StatsManager.Instance().GetThisSesssionStat("CraftComplete") > 0.0f;
        bool increaseValidFinishedWaterFetchThisSession = StatsManager.Instance().GetThisSesssionResourceCollectedStat(GameConfig.RESOURCE_ID_WATER) > 0.0f;
        bool increaseValidStartedRepairThisSession = StatsManager.Instance().GetThisSesssionStat("StartRepair") > 0.0f;
        bool increaseValidQuestCompleteThisSession = StatsManager.Instance().GetThisSesssionStat("QuestComplete") > 0.0f;
        bool increaseValidFreeFolk = GetAvailablePeopleCount() >= popIncreaseMinFreePeople;
        if (increaseValidWellBeing &&
            increaseValidPopulationSpace &&
            increaseValidNoPopThisDay &&
            increaseValidMaxSeasonIncreaseCount &&
            increaseValidFinshedCraftThisSession &&
            increaseValidFinishedWaterFetchThisSession &&
            increaseValidStartedRepairThisSession &&
            increaseValidQuestCompleteThisSession &&
            increaseValidFreeFolk
            )
        {
            TriggerPopulationIncrease();
        }


        int popDecreaseMinPeople = SettingsDatabase.Instance().GetIntSetting("POPULATION_DECREASE_MIN_PEOPLE");
        int minDaysWithoutQuests = SettingsDatabase.Instance().GetIntSetting("MIN_DAYS_WITHOUT_QUESTS");
        int maxDecreasesPerSeason = SettingsDatabase.Instance().GetIntSetting("MAX_DECREASES_PER_SEASON");
        float popDecreaseWellBeingMax = SettingsDatabase.Instance().GetIntSetting("POPULATION_DECREASE_MAX_WELLBEING");
        int daysSinceQuest = QuestManager.Instance().GetDaysSinceLastQuestCompleted();

        
        // Decline needs all of these: well-being below the maximum, more people than the minimum,
        // no decrease already today, at least one free person, room under the season limit, and
        // more days since a quest than the setting allows.
        bool decreaseValidWellBeing = wellBeing < popDecreaseWellBeingMax;
        bool decreaseValidPopulationCount = GetPopulationCount() > popDecreaseMinPeople;
        bool decreaseValidNoDeathsThisDay = m_GameDayOfLastPopulationDecrease != PlayerProfile.Instance().GetGameDay();
        bool decreaseValidIdleFolk = GetAvailablePeopleCount() > 0;
        bool decreaseValidMaxSeasonDecreaseCount = maxDecreasesPerSeason > m_NumPopulationDecreasesThisSeason;
        bool decreaseValidBeenValidTooLong = daysSinceQuest > minDaysWithoutQuests;

        if (decreaseValidWellBeing &&
            decreaseValidPopulationCount && 
            decreaseValidNoDeathsThisDay &&
            decreaseValidIdleFolk &&
            decreaseValidMaxSeasonDecreaseCount &&
            decreaseValidBeenValidTooLong)
        {
            TriggerPopulationDecrease();
        }

        if (processDebugString)
        {
            string debugString = "Population UP:";
            debugString += "\n Wellbeing " + wellBeing + " >= " + popIncreaseWellBeingMin + " : " + increaseValidWellBeing;
            debugString += "\n Population Space:" + increaseValidPopulationSpace;
            debugString += "\n No increases today:" + increaseValidNoPopThisDay;
            debugString += "\n" + m_NumPopulationIncreasesThisSeason + " < " + maxIncreasesPerSeason + 
                " pop increases this season:" + increaseValidMaxSeasonIncreaseCount;
            debugString += "\n Finished a craft this session:" + increaseValidFinshedCraftThisSession;
            debugString += "\n Finished a water fetch this session:" + increaseValidFinishedWaterFetchThisSession;
            debugString += "\n Started a repair this session:" + increaseValidStartedRepairThisSession;
            debugString += "\n completed a quest this session:" + increaseValidQuestCompleteThisSession;
            debugString += "\n" + GetAvailablePeopleCount() + " >= " + popIncreaseMinFreePeople + " free people:" + increaseValidFreeFolk;

            debugString += "\nPopulation DOWN:";
            debugString += "\n Wellbeing " + wellBeing + " < " + popDecreaseWellBeingMax + " : " + decreaseValidWellBeing;
            debugString += "\n Population >:" + popDecreaseMinPeople + ":" + decreaseValidPopulationCount;
            debugString += "\n No deaths today:" + decreaseValidNoDeathsThisDay;
            debugString += "\n Someone idle:" + decreaseValidIdleFolk;
            debugString += "\n" + m_NumPopulationDecreasesThisSeason + " < " + maxDecreasesPerSeason +
                " pop decreases this season:" + decreaseValidMaxSeasonDecreaseCount;
            debugString += "\n" + daysSinceQuest + " Days since a quest >:" + minDaysWithoutQuests + ":" + decreaseValidBeenValidTooLong;

            return debugString;
        }
        return null;
    }

    /// <summary>
    /// Applies an increase without rechecking any condition, so callers decide when it is allowed;
    /// it records the day, counts it against the season, adds one person, queues a popup with a
    /// single OK option and no dismiss button, and reports a well-being event.
    /// </summary>
    public void TriggerPopulationIncrease()
    {     
        m_GameDayOfLastPopulationIncrease  = PlayerProfile.Instance().GetGameDay();
        m_NumPopulationIncreasesThisSeason++;

        CreatePeople(1);

        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
        popupData.m_Title = "PopulationIncreasePopupTitle";
        popupData.m_Message = "PopulationIncreasePopupBody";
        popupData.AddOption("OK", null);
        popupData.m_HasDimissButton = false;
        MenuLayerGenericPopup.QueuePopup(popupData);

        StatsManager.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.ePopulationIncrease);
    }

    /// <summary>
    /// The day, season count, popup and well-being event happen only when someone was actually
    /// removed; with nobody idle this does nothing.
    /// </summary>
    public void TriggerPopulationDecrease()
    {
        if ( DespawnIdlePerson() )
        {
            m_GameDayOfLastPopulationDecrease  = PlayerProfile.Instance().GetGameDay();
            m_NumPopulationDecreasesThisSeason++;

            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.m_Title = "PopulationDecreasePopupTitle";
            popupData.m_Message = "PopulationDecreasePopupBody";
            popupData.AddOption("OK", null);
            popupData.m_HasDimissButton = false;
            MenuLayerGenericPopup.QueuePopup(popupData);

            StatsManager.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.ePopulationDecrease);
        }
    }

    /// <summary>
    /// Removes the first person in list order with no allocated building. Unlike IsAllocated, this
    /// ignores carried resources, so a person carrying a load but not allocated to a building can
    /// be removed. Returns false when every person has a building.
    /// </summary>
    public bool DespawnIdlePerson()
    {
        for (int i = 0; i < m_AllPeople.Count; ++i)
        {
            if (m_AllPeople[i].GetAllocatedBuilding() == null)
            {
                m_AllPeople[i].m_IsDead  = true;
                m_AllPeople.RemoveAt(i);
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Adds a person and sends the increase well-being event, but leaves the day and season
    /// counters untouched, so it does not use up the natural growth limits.
    /// </summary>
    public void DBGSpawnPerson()
    {
        CreatePeople(1);
        StatsManager.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.ePopulationIncrease);
    }

    /// <summary>
    /// Removes an idle person with no popup, no well-being event and no counter change.
    /// </summary>
    public void DBGKillIdlePerson()
    {
        DespawnIdlePerson();
    }

    /// <summary>
    /// Returns the first person in list order, other than lastUsedPerson, whose AI character lies
    /// in the middle 60 percent of the camera viewport, strictly between 0.2 and 0.8 on both axes.
    /// A point at (0.5, 0.5) qualifies; one at (0.1, 0.5) does not. People without an AI character
    /// are skipped, and null is returned if nobody fits.
    /// </summary>
    public Person GetMessageBubblePerson(Person lastUsedPerson)
    {


        if (m_AllPeople.Count <= 0)
        {
            return null;
        }

        for (int i = 0; i < m_AllPeople.Count; ++i)
        {
            if (m_AllPeople[i] != lastUsedPerson && m_AllPeople[i].m_AICharacter != null)
            {
                Vector3 pos = m_AllPeople[i].m_AICharacter.transform.position;
                Vector3 screenPos = CameraController.GetInstance().GetCamera().WorldToViewportPoint(pos);

                if (screenPos.x > 0.2f &&
                    screenPos.x < 0.8f &&
                    screenPos.y > 0.2f &&
                    screenPos.y < 0.8f
                    )
                {
                    return m_AllPeople[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Called by Person when its carried resource changes, so the next GetAvailablePeopleCount
    /// recounts.
    /// </summary>
    public void DirtyPeopleAllocation()
    {
        m_PeopleCountDirty = true;
    }
}
