/*
 * Owns the live set of buildings and the managers for people, obstacles, AI and scavenging, and
 * drives loading, saving, per-frame updates and placement checks for the game world. Loading is a
 * state machine that advances one stage per Update and parses the save JSON once; each stage then
 * hands its section to the matching manager, with buildings restored over several frames. Saving
 * builds a JSON snapshot at once and writes it to disk a few frames later, unless a forced save
 * writes it immediately. Update runs the world only once loading reports fully loaded. Derived
 * building lists are rebuilt by PollWorldState whenever they are marked dirty. Terrain queries
 * cast vertical rays from y = 40 against TerrainTier and FogOfWar colliders.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using STORE_ACCESS;

/// <summary>
/// Singleton MonoBehaviour: Awake stores the instance, and Update and LateUpdate drive the managers
/// it owns.
/// </summary>
public class GameWorld : MonoBehaviour
{
    /// <summary>
    /// Results of the placement check, listed in the order the checks run; eUnknown is returned
    /// only when a null building is passed.
    /// </summary>
    public enum CanPlaceBuildingResult
    {
        eCanPlace = 0,
        eGroundNotFlat,
        eOutOfBounds,
        eOccupiedSpace,

        eUnknown
    };

    /// <summary>
    /// Assigned in Awake, so GetInstance returns null before any GameWorld has woken, and the last
    /// instance to wake replaces any earlier one.
    /// </summary>
    static private GameWorld s_Instance;

    /// <summary>
    /// Rebuilt on every PollWorldState pass as the first building reporting IsBeingDragged, or null
    /// if none is.
    /// </summary>
    private Building m_DraggingBuilding;
    private Building m_SelectedBuilding;

    /// <summary>
    /// Every spawned building, placed or not; SpawnBuilding adds to it and RemoveBuilding takes
    /// from it.
    /// </summary>
    private List<Building> m_AllBuildings = new List<Building>();
    /// <summary>
    /// When true, the next PollWorldState call rebuilds the derived lists. Update, SpawnBuilding,
    /// RemoveBuilding and UnloadWorld set it.
    /// </summary>
    private bool m_WorldStatePollDirty = true;
    /// <summary>
    /// This list and the two below are derived from m_AllBuildings on each rebuild and are cleared
    /// and refilled in place.
    /// </summary>
    private List<Building> m_InProgressBuildings = new List<Building>();
    private List<Building> m_HarvestableBuildings = new List<Building>();
	private List<Building> m_DamageableBuildings = new List<Building>();

    private PeopleManager m_PeopleManager = new PeopleManager();
    private ObstacleManager m_ObstacleManager = new ObstacleManager();
    private AIManager m_AIManager = new AIManager();
    private ScavengeManager m_ScavengeManager = new ScavengeManager();

    /// <summary>
    /// Set by LoadDefaultWorld and read in the post-process load stage, where it triggers
    /// ResetAllProgress and is then cleared.
    /// </summary>
    private bool m_IsPerformingReset = false;

    /// <summary>
    /// Load stages in the order ProcessLoading steps through them; every stage but building
    /// streaming moves to the next one after a single call.
    /// </summary>
    private enum LoadState
    {
        eNone,

        eWaitForLoadScreen,
        eUnloading,
        eLoadData,

        eLoadEconomy,
        eLoadingPeopleManager,
        eLoadingObstacleManager,
        eStreamingInBuildings,
        eLoadingWeatherManager,
        eLoadingStats,
        eLoadScavengables,
        eLoadQuests,

        ePostProcessLoad,

        eFullyLoaded,
    };

    /// <summary>
    /// eNone means idle with nothing loaded; ProcessLoading returns true only in eFullyLoaded.
    /// </summary>
    private LoadState m_LoadState = LoadState.eNone;
    private string m_ToLoadPath = string.Empty;
    /// <summary>
    /// Chooses between Resources.Load and reading a checksummed file in the eLoadData stage.
    /// </summary>
    private bool m_LoadFromResources  = false;
    /// <summary>
    /// Parsed save document that each load stage reads its own section from.
    /// </summary>
    private JObject m_LoadingJSON = null;
    /// <summary>
    /// Index of the next entry in the saved building array, so streaming can resume on the next
    /// frame.
    /// </summary>
    private int m_NumJsonBuildingsLoaded = 0;





    /// <summary>
    /// Minimum number of seconds between auto-saves; SaveWorld resets m_SaveLimitTimer to this
    /// value.
    /// </summary>
    private float m_MaxSaveFreq = 10f;
    private bool m_AutoSave = true;
    /// <summary>
    /// Set by RequestAutoSave; Update acts on it once the limit timer has run out and no snapshot
    /// is waiting to be written.
    /// </summary>
    private bool m_SaveRequested = false;
    /// <summary>
    /// Counts down by Time.deltaTime only while fully loaded.
    /// </summary>
    private float m_SaveLimitTimer = 0;

    public  bool    AutoSave { get { return m_AutoSave; } set { m_AutoSave = value;} }

    private GameWorldGrid m_DebugGrid;

    public static GameWorld GetInstance()
    {
        return s_Instance;
    }

    /// <summary>
    /// Reflects the last PollWorldState rebuild, so it can lag until the next poll.
    /// </summary>
    public Building GetDraggingBuilding()
    {
        return m_DraggingBuilding;
    }

    public bool IsFullyLoaded()
    {
        return m_LoadState == LoadState.eFullyLoaded;
    }

    string m_SaveFilePath = string.Empty;
    //this will save to memory then commit to file interval as required
    public void SaveWorld(string fileName = "",  bool writeToDiskNow = false)
    {
        // A snapshot taken partway through a load would capture a half-restored world, so saving
        // is refused until every load stage has run.
        if (m_LoadState != LoadState.eFullyLoaded)
        {
            Jet.Debug.LogError("Load is incomplete and we are trying to save already!");
            return;
        }

        // Takes the snapshot now; a second call before the write replaces both the pending data
        // and the target path.
        m_JSaveData = GenerateSaveGame();
        m_SaveFilePath = fileName;
        // Update counts this down once per frame and writes when it reaches zero. From an
        // auto-save it drops to 1 in the same Update, to 0 on the next, and the write happens on
        // the one after.
        m_CommitSaveDelayFrames = 2;

        if (writeToDiskNow)
        {
            CommitSaveDataToDisk();
        }

        // Restarts the auto-save interval whether or not the write happened now.
        m_SaveLimitTimer = m_MaxSaveFreq;
    }


    /// <summary>
    /// Writes the pending snapshot through MD5TextFile and clears it. GenerateSaveGame returns null
    /// on failure, so only a forced save reaches the null branch.
    /// </summary>
    void CommitSaveDataToDisk()
    {
        if ( m_JSaveData == null)
        {
            Jet.Debug.LogError("SAVE GAME ABORTED BAD DATA!");
            return;
        }

        // Compact form with no indentation, keeping the file small.
        string json = m_JSaveData.ToString( Formatting.None);
        MD5TextFile saveTxtFile = new MD5TextFile();

        // Times only the MD5TextFile GenerateData call and logs the result in milliseconds.
        double t0 = PlatformUtils.GetDebugTime();
        saveTxtFile.GenerateData(json);
        double t1 = PlatformUtils.GetDebugTime();

        Jet.Debug.Log("GenerateSaveGame took " + (t1 - t0) * 1000.0 + " ms");

        saveTxtFile.WriteData(m_SaveFilePath);

        // Clearing the snapshot stops Update from writing it again and lets the next auto-save
        // start.
        m_JSaveData = null;
        m_CommitSaveDelayFrames = 0;
    }

    /// <summary>
    /// Only raises a flag; the actual save waits in Update for the limit timer. The request is
    /// dropped when auto-save is off or the world is still loading.
    /// </summary>
    public void RequestAutoSave()
    {
        if (m_AutoSave && IsFullyLoaded() )
        {
            m_SaveRequested = true;
        }
    }

    /// <summary>
    /// Writes the world to the default path straight away and saves the player profile. The profile
    /// is saved even if SaveWorld refused because loading had not finished.
    /// </summary>
    public void ForceSaveNow()
    {
        SaveWorld(GameDefaultSavePath(), true);
        if ( PlayerProfile.Instance() != null)
        {
            PlayerProfile.Instance().Save();
        }
    }

    /// <summary>
    /// Serializes each subsystem into its own JObject and then adds the placed buildings. Any
    /// exception discards the whole snapshot and returns null, so a part-written save is never
    /// committed.
    /// </summary>
    private JObject GenerateSaveGame()
    {
        JObject data = new JObject();

        try
        {

            JObject managedSaveData = new JObject();
            m_PeopleManager.Serialize(ref managedSaveData);

            JObject obstacleManager = new JObject();
            m_ObstacleManager.Serialize(ref obstacleManager);
            JObject economy = new JObject();
            Jet.Singleton<Economy>.Instance().Serialize(ref economy);
            JObject weather = new JObject();
            Jet.Singleton<WeatherManager>.Instance().Serialize(ref weather);
            JObject advert = new JObject();
            Jet.Singleton<AdvertisingManager>.Instance().Serialize(ref advert);
            JObject rewardsMan = new JObject();
            Jet.Singleton<DailyRewardsManager>.Instance().Serialize(ref rewardsMan);
            JObject stats = new JObject();
            Jet.Singleton<StatsManager>.Instance().Serialize(ref stats);
            JObject scavengeManager = new JObject();
            m_ScavengeManager.Serialize(ref scavengeManager);
            JObject quests = new JObject();
            QuestManager.Instance().Serialize(ref quests);
            JObject achivements = new JObject();
            AchievementsDatabase.Instance().Serialize(ref achivements);


            // Keys pass through SaveGameFormat.GetOptimisedID; the loader reads them back with
            // SaveGameFormat.GetProperty using the same names, so a name must match on both sides.
            data[SaveGameFormat.GetOptimisedID("Advertising")] = advert;
            data[SaveGameFormat.GetOptimisedID("DailyRewards")] = rewardsMan;
            data[SaveGameFormat.GetOptimisedID("PeopleManager")] = managedSaveData;
            data[SaveGameFormat.GetOptimisedID("Obstacles")] = obstacleManager;
            data[SaveGameFormat.GetOptimisedID("Economy")] = economy;
            data[SaveGameFormat.GetOptimisedID("Weather")] = weather;
            data[SaveGameFormat.GetOptimisedID("Scavenge")] = scavengeManager;
            data[SaveGameFormat.GetOptimisedID("Stats")] = stats;
            data[SaveGameFormat.GetOptimisedID("CampQuests")] = quests;
            data[SaveGameFormat.GetOptimisedID("Achievements")] = achivements;

            // Buildings are saved as an array in m_AllBuildings order, and the loader restores
            // them in that same order.
            JArray buildingArray = new JArray();

            if (m_AllBuildings != null)
            {
                foreach (Building b in m_AllBuildings)
                {
                    // Unplaced buildings, such as one still being positioned, are left out of the
                    // save.
                    if (b != null && b.HasBeenPlaced())
                    {
                        JObject bSaveData = b.Serialize();
                        buildingArray.Add(bSaveData);
                    }
                }

                data[SaveGameFormat.GetOptimisedID("Buildings")] = buildingArray;
            }
        }
        catch (System.Exception e)
        {
            // Returning null leaves m_JSaveData empty, so Update has nothing to commit for this
            // request.
            Debug.LogError("SAVE FAILED : " + e.ToString());
            return null;
        }

        return data;
    }

    //================================================================================================
    //================================================================================================
    //================================================================================================

    public void LoadWorld(string fileName = "")
    {
        // Only queues the load. ProcessLoading waits for the load screen before unloading
        // anything, and this path leaves the economy as it is.
        m_LoadState = LoadState.eWaitForLoadScreen;
        m_ToLoadPath = fileName;
    }

    /// <summary>
    /// Save file in Unity's per-user persistent data folder.
    /// </summary>
    public static string GameDefaultSavePath()
    {
        return Application.persistentDataPath + "/" + GameConfig.GAME_WORLD_DEFAULT_FILE_NAME;
    }

    /// <summary>
    /// Loads the default layout from Resources as a fresh start. ResetAllProgress runs once it has
    /// finished loading.
    /// </summary>
    public void LoadDefaultWorld()
    {
        // Read at the post-process stage, which clears progress left over from the layout and then
        // clears this flag.
        m_IsPerformingReset  = true;
        LoadWorldFromResources("Levels/defaultWorld");

        // Turn off updates so that we don't do stuff like
        // award quest XP
        QuestManager.Instance().SetUpdatesEnabled(false);
    }

    /// <summary>
    /// Resets the economy before queueing the load, so values from the previous world do not carry
    /// into this one.
    /// </summary>
    public void LoadWorldFromResources(string path)
    {
        Jet.Singleton<Economy>.Instance().ResetEconomy();
        m_LoadFromResources = true;
        m_LoadState = LoadState.eWaitForLoadScreen;
        m_ToLoadPath = path;
    }

    /// <summary>
    /// Reads the checksummed save from the persistent data path; if it is missing or invalid, the
    /// eLoadData stage falls back to LoadDefaultWorld.
    /// </summary>
    public void LoadPlayersDefaultSaveGame()
    {
        m_LoadState = LoadState.eWaitForLoadScreen;
        m_ToLoadPath = GameDefaultSavePath();
    }

    /// <summary>
    /// True in every state but eFullyLoaded, including eNone before any load has been requested.
    /// </summary>
    public bool ShouldShowLoading()
    {
        if(m_LoadState == LoadState.eFullyLoaded)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Runs one stage per call and returns true only when fully loaded, which lets Update skip
    /// world simulation during the load. Later stages depend on earlier ones: economy before
    /// buildings, buildings before scavenging, and weather and quests after them.
    /// </summary>
    bool ProcessLoading()
    {
        switch(m_LoadState)
        {
            case LoadState.eNone:
            {
                return false;
            }
            case LoadState.eWaitForLoadScreen:
            {
                // The old world is not torn down until the load screen fully covers the view.
                if (MenuLayerLoadScreen.GetInstance() != null && MenuLayerLoadScreen.GetInstance().IsFullyVisible())
                {
                    m_LoadState = LoadState.eUnloading;
                }

                return false;
            }
            case LoadState.eUnloading:
            {
                UnloadWorld();
                m_LoadState = LoadState.eLoadData;

                return false;
            }
            case LoadState.eLoadData:
            {
                // Data parsed by an earlier load must not stand in for a missing or bad file.
                m_LoadingJSON = null;
                MD5TextFile saveFile = new MD5TextFile();
                
                // The resource path reads the text through LoadDataFromBuffer and parses it
                // without a checksum test.
                if(m_LoadFromResources)
                {
                    TextAsset resourceObj = (TextAsset)Resources.Load(m_ToLoadPath);

                    if (resourceObj != null)
                    {
                        saveFile.LoadDataFromBuffer(resourceObj.text);
                        m_LoadingJSON = JObject.Parse(saveFile.GetData());
                        // Cleared only on success, so a missing resource leaves the next load also
                        // set to read from Resources.
                        m_LoadFromResources = false;
                    }
                }
                else
                {
                    saveFile.LoadData(m_ToLoadPath);

                    // A save file whose checksum does not match is treated the same as a missing
                    // one.
                    if (saveFile.IsDataLoaded() && saveFile.IsCheckSumValid())
                    {
                        m_LoadingJSON = JObject.Parse(saveFile.GetData());
                    }
                }


                // Building streaming starts again from the first entry for every load.
                m_NumJsonBuildingsLoaded = 0;
                if(m_LoadingJSON != null)
                {
                    m_LoadState = LoadState.eLoadEconomy;
                }
                else
                {
                    // If the default resource also fails to load, this branch runs again on every
                    // pass.
                    Debug.LogWarning("Could not load save game ( it probably doesn't exist yet ) Loading default layout");
                    m_LoadState = LoadState.eNone;
                    // LoadDefaultWorld sets the state back to eWaitForLoadScreen, so the whole
                    // sequence runs again, starting with another unload.
                    LoadDefaultWorld();
                }
                return false;
            }
            case LoadState.eLoadEconomy:
            {
                // Loaded first, before buildings and the scavenge, fog and achievement stages that
                // run later.
                JToken economy = SaveGameFormat.GetProperty(m_LoadingJSON, "Economy");

                if(economy != null)
                {
                    Jet.Singleton<Economy>.Instance().DeSerialize(economy);
                }

                m_LoadState = LoadState.eLoadingPeopleManager;
                return false;
            }
            case LoadState.eLoadingPeopleManager:
            {
                JToken managedSaveData = SaveGameFormat.GetProperty(m_LoadingJSON, "PeopleManager");
                // The token is passed even when absent; the stats, advertising and rewards stages
                // below do the same.
                m_PeopleManager.DeSerialize(managedSaveData);

                m_LoadState = LoadState.eLoadingObstacleManager;
                return false;
            }
            case LoadState.eLoadingObstacleManager:
            {
                JToken obstacles = SaveGameFormat.GetProperty(m_LoadingJSON, "Obstacles");

                if(obstacles != null)
                {
                    m_ObstacleManager.DeSerialize(obstacles);
                }
                m_LoadState = LoadState.eStreamingInBuildings;
                return false;
            }
            case LoadState.eStreamingInBuildings:
            {
                // Restores up to GameConfig.BUILDINGS_TO_LOAD_PER_FRAME buildings per call. With 5
                // per frame and 12 saved buildings, the calls load 5, 5 and 2, and the state
                // advances on the third.
                JArray bArray = SaveGameFormat.GetProperty(m_LoadingJSON, "Buildings") as JArray;

                for (int b = 0; b < GameConfig.BUILDINGS_TO_LOAD_PER_FRAME; ++b)
                {
                    if (m_NumJsonBuildingsLoaded < bArray.Count)
                    {
                        JToken buildingData = bArray[m_NumJsonBuildingsLoaded];
                        // An entry with an unknown database ID spawns nothing, but the counter
                        // below still moves past it.
                        LoadBuildingFromJSON(buildingData);
                        ++m_NumJsonBuildingsLoaded;
                    }
                    else
                    {
                        break;
                    }
                }

                // An empty array moves on during the first call.
                if (m_NumJsonBuildingsLoaded >= bArray.Count)
                {
                    m_LoadState = LoadState.eLoadingWeatherManager;
                }
                return false;
            }
            case LoadState.eLoadingWeatherManager:
            {
                JToken weatherData = SaveGameFormat.GetProperty(m_LoadingJSON, "Weather");

                if(weatherData != null)
                {
                    Jet.Singleton<WeatherManager>.Instance().DeSerialize(weatherData);
                }

                // Weather updating is switched on only after its saved state has been applied.
                Jet.Singleton<WeatherManager>.Instance().SetUpdatesEnabled(true);

                // Seasonal decals are generated after the weather has been restored.
                DecalManager.s_DecalManager.GenerateSeasonalDecals();

                m_LoadState = LoadState.eLoadingStats;
                return false;
            }
            case LoadState.eLoadingStats:
            {
                JToken stats = SaveGameFormat.GetProperty(m_LoadingJSON, "Stats");
                Jet.Singleton<StatsManager>.Instance().DeSerialize(stats);
                JToken advertData = SaveGameFormat.GetProperty(m_LoadingJSON, "Advertising");
                Jet.Singleton<AdvertisingManager>.Instance().DeSerialize(advertData);
                JToken rewardsData = SaveGameFormat.GetProperty(m_LoadingJSON, "DailyRewards");
                Jet.Singleton<DailyRewardsManager>.Instance().DeSerialize(rewardsData);

                m_LoadState = LoadState.eLoadScavengables;
                return false;
            }
            case LoadState.eLoadScavengables:
            {
                JToken data = SaveGameFormat.GetProperty(m_LoadingJSON, "Scavenge");

                // Normally spawn data comes from the save, is rebuilt from the buildings when too
                // few spawns exist, and extra buildings are then trimmed. With the layout cheat
                // on, buildings are created from the saved spawn data instead.
                if (GameCheats.LAYOUT_SCAVEGABLES == false)
                {
                    if (data != null)
                    {
                        m_ScavengeManager.DeSerialize(data);
                    }

                    if (m_ScavengeManager.HasEnoughSpawns() == false)
                    {
                        m_ScavengeManager.GenerateSpawnDataFromBuildings();
                    }

                    m_ScavengeManager.RemoveExcessBuildings();
                }
                else
                {
                    if(data != null)
                    {
                        m_ScavengeManager.DeSerialize(data);
                        m_ScavengeManager.GenerateBuildingsFromSpawnData();
                    }
                }

                m_LoadState = LoadState.eLoadQuests;
                return false;
            }
            case LoadState.eLoadQuests:
            {
                JToken achievements = SaveGameFormat.GetProperty(m_LoadingJSON, "Achievements");
                if(achievements != null)
                {
                    AchievementsDatabase.Instance().DeSerialize(achievements);
                }
                JToken quests = SaveGameFormat.GetProperty(m_LoadingJSON, "CampQuests");

                if(quests != null)
                {
                    QuestManager.Instance().DeSerialize(quests);
                }

                // Re-enables the quest updates that LoadDefaultWorld switched off, once quests and
                // achievements have been restored.
                QuestManager.Instance().SetUpdatesEnabled(true);

                m_LoadState = LoadState.ePostProcessLoad;
                return false;
            }
            case LoadState.ePostProcessLoad:
            {
                // For a default-world reset, progress carried by the layout is wiped here, after
                // every stage has run.
                if(m_IsPerformingReset)
                {
                    ResetAllProgress();
                    m_IsPerformingReset = false;
                }

                AudioManager.Instance().PlayDelayedSX("SFX_Cockerel",UnityEngine.Random.Range(0.5f,5f),1.0f);
                AudioManager.Instance().PlayMusic("MUSIC_Intro", 0.9f, false);

                // Achievement sign-in and notification registration happen only from XP level 2
                // upwards.
                if (Jet.Singleton<Economy>.Instance().XpLevelTruncated >= 2)
                {
                    AchievementManager.Instance().Authenticate();
                    PlayerProfile.Instance().GameNotifications.RegisterNotifications();
                }
                // Frees assets and memory left over from the previous world before play resumes.
                Resources.UnloadUnusedAssets();
                GC.Collect();

                m_LoadState = LoadState.eFullyLoaded;

                return false;
            }
            case LoadState.eFullyLoaded:
            default:
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Resets weather, economy, people, quests, the tutorial and stats, and repairs every building;
    /// placed buildings are not removed.
    /// </summary>
    public void ResetAllProgress()
    {
        Jet.Singleton<WeatherManager>.Instance().Reset();
        Jet.Singleton<Economy>.Instance().ResetEconomy();
        m_PeopleManager.Reset();
        QuestManager.Instance().Reset();
        QuestManager.Instance().ResetTutorial();
        Jet.Singleton<StatsManager>.Instance().Reset();
        Building.RepairAllBuildings();
    }

    public bool IsPerformingReset()
    {
        return m_IsPerformingReset;
    }

    /// <summary>
    /// Clears selection, unloads subsystems and removes every building. It does not reset the
    /// economy; LoadWorldFromResources and ResetAllProgress do that.
    /// </summary>
    public void UnloadWorld()
    {
        m_DraggingBuilding = null;
        m_SelectedBuilding = null;
        Jet.Singleton<WeatherManager>.Instance().Unload();
        QuestManager.Instance().Unload();
        Jet.Singleton<StatsManager>.Instance().Reset();

        m_AIManager.DespawnAllCharacters();
        m_PeopleManager.Unload();
        // RemoveBuilding takes each building out of m_AllBuildings, which is why always removing
        // index 0 shrinks the list until it is empty.
        while(m_AllBuildings.Count > 0)
        {
            RemoveBuilding(m_AllBuildings[0]);
        }

        // Forces the derived lists to be rebuilt, now that they hold destroyed buildings.
        m_WorldStatePollDirty = true;
        m_ObstacleManager.Reset();

        GC.Collect();
    }

    //================================================================================================
    //================================================================================================
    //================================================================================================

    void Awake()
    {
        // Registers the singleton and builds the debug grid under this transform.
        s_Instance = this;
        m_DebugGrid = new GameWorldGrid(transform);
    }

    // Use this for initialization
    void Start ()
    {
    }

    /// <summary>
    /// Frames left before the pending snapshot is written; set to 2 by SaveWorld.
    /// </summary>
    private int m_CommitSaveDelayFrames = 0;
    /// <summary>
    /// Snapshot waiting to be written; non-null means a save is in progress and blocks new
    /// auto-saves.
    /// </summary>
    JObject m_JSaveData = null;

    /// <summary>
    /// Marks world state dirty, steps loading, and does nothing further until the world is fully
    /// loaded. After that it handles the auto-save request, the delayed disk write, manager updates
    /// and the world-state poll.
    /// </summary>
    void Update()
    {
        // Marks the derived lists stale every frame, so the first PollWorldState call in a frame
        // rebuilds them.
        m_WorldStatePollDirty = true;

        if (ProcessLoading() == false)
            return;

        PlayerProfile.Instance().ProcessRateApp();

        m_SaveLimitTimer -= Time.deltaTime;
        // Needs a pending request, an expired 10-second limit and no earlier snapshot still
        // waiting to be written.
        if ((m_SaveRequested && m_SaveLimitTimer <= 0) && m_JSaveData == null)
        {
            SaveWorld(GameDefaultSavePath());

            if (PlayerProfile.Instance() != null)
            {
                PlayerProfile.Instance().Save();
            }
            m_SaveRequested = false;
        }


        //save data to disk, *in two calls 1) generating save data  2) committing save data*
        if (m_JSaveData != null)
        {
            // Spreads snapshot generation and the disk write across different frames.
            if (m_CommitSaveDelayFrames > 0)
            {
                m_CommitSaveDelayFrames--;
            }
            else
            {
                CommitSaveDataToDisk();
            }
        }

        // Manager updates run only after loading has finished.
        m_AIManager.Update();
        m_ObstacleManager.Update();
        m_ScavengeManager.Update();

        PollDebugKeys();
        PollWorldState();
    }

    /// <summary>
    /// Runs every frame, including during loading, unlike the Update work.
    /// </summary>
    void LateUpdate()
    {
        m_AIManager.LateUpdate();
    }

    /// <summary>
    /// Rebuilds the in-progress, harvestable and damageable lists, the dragged building and the
    /// total population cap. When the LOD manager asks for it, it also hides building render assets
    /// that are well off screen. It returns at once when nothing is marked dirty.
    /// </summary>
    void PollWorldState()
    {
        if(m_WorldStatePollDirty == false)
            return;

        Camera cam = CameraController.GetInstance().GetCamera();

        bool screenCullingActive = Jet.Singleton<LODManager>.Instance().DoGameObjectScreenCulling();

        float cullingMargin = 1.0f;

        if (screenCullingActive)
        {
            // Solve for some distance away to calculate the margin size
            Vector3 centreWorldPos = GetTerrainPosUnderTouch(new Vector2(Screen.width,Screen.height) * 0.5f);

            Vector2 centreOnScreen = cam.WorldToViewportPoint(centreWorldPos);
            Vector2 offsetOnScreen = cam.WorldToViewportPoint(centreWorldPos + new Vector3(0,0,12));

            // If those 12 units span 0.2 of the viewport, a building at viewport x 1.15 stays
            // visible and one at 1.25 is hidden.
            cullingMargin = (centreOnScreen - offsetOnScreen).magnitude;
        }

        int totalMaxPop = 0;

        m_InProgressBuildings.Clear();
        m_HarvestableBuildings.Clear();
        m_DamageableBuildings.Clear();

        // Cleared first, so the dragged building becomes null when none is being dragged this
        // pass.
        m_DraggingBuilding = null;

        int numberOfBuildings = m_AllBuildings.Count;
        for(int b = 0; b < numberOfBuildings; ++b)
        {
            Building build = m_AllBuildings[b];

            if (m_DraggingBuilding == null && build.IsBeingDragged())
            {
                m_DraggingBuilding = build;
            }

            if (build.HasInProgressAction())
            {
                m_InProgressBuildings.Add(build);
            }

            if (build.HasHarvestAction())
            {
                m_HarvestableBuildings.Add(build);
            }

            if (build.IsInvicible() == false)
            {
                m_DamageableBuildings.Add(build);
            }

            // Population cap is summed over every building in the list, and PeopleManager receives
            // the total after the loop.
            totalMaxPop += build.GetPopCap();

            if (screenCullingActive)
            {
                Vector2 pointOnScreen = cam.WorldToViewportPoint(build.transform.position);
                bool isOnScreen = true;

                // Viewport space runs from 0 to 1 on screen; the test accepts anything within the
                // margin on any side.
                if (pointOnScreen.x < -cullingMargin)
                {
                    isOnScreen = false;
                }
                else if (pointOnScreen.x > 1.0f + cullingMargin)
                {
                    isOnScreen = false;
                }
                else if (pointOnScreen.y < -cullingMargin)
                {
                    isOnScreen = false;
                }
                else if (pointOnScreen.y > 1.0f + cullingMargin)
                {
                    isOnScreen = false;
                }

                build.ShowRanderAsset(isOnScreen);
            }
        }

        m_WorldStatePollDirty = false;
        m_PeopleManager.SetPopCap(totalMaxPop);
    }

    /// <summary>
    /// These getters return the internal lists themselves, refreshed only if dirty; a rebuild
    /// clears and refills the same instances.
    /// </summary>
    public List<Building> GetInProgressBuildings()
    {
        PollWorldState();
        return m_InProgressBuildings;
    }

    public List<Building> GetHarvestableBuildings()
    {
        PollWorldState();
        return m_HarvestableBuildings;
    }

	public List<Building> GetDamageableBuildings()
	{
		PollWorldState();
		return m_DamageableBuildings;
	}




	public List<Building> GetAllBuildings()
    {
        PollWorldState();
        return m_AllBuildings;
    }

    public void PollDebugKeys()
    {
    }

    //returns the world pos (or -99999,-99999,-99999 if no valid terrain was hit)
    public Vector3 GetTerrainPosUnderTouch( Vector2 touchPos)
    {
        // Casts from the camera through the screen point and keeps the nearest TerrainTier hit. If
        // no tier is hit, it intersects the y = 0 plane instead.
        Ray ray = CameraController.GetInstance().ScreenPointToRay(touchPos);

        //to allow for depth we need to do a raycast instead of a plane intersect
        RaycastHit[] hits = Physics.RaycastAll(ray);
        bool hitFound = false;
        Vector3 foundPos = new Vector3();
		float hitDist = 0.0f;

        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject hitObject = hits[i].collider.gameObject;

				if(hitObject.GetComponent<TerrainTier>() != null)
				{
					float newDist = hits[i].distance;
					// The first tier hit is always taken, and later ones only if they are closer,
					// because RaycastAll does not return hits sorted by distance.
					if(newDist < hitDist || !hitFound)
					{
						hitFound = true;
						hitDist = newDist;
						foundPos = hits[i].point;
					}
				}
			}
        }


        if(hitFound)
        {
            return foundPos;
        }

        //if no terrain was found fall back to the sea plane
        Plane seaPlane = new Plane(new Vector3( 0, 1, 0), new Vector3( 0, 0, 0));
        float rayDist = 0.0f;
        // The hit result is not checked; a ray parallel to the plane gets a distance of 0, so the
        // ray origin is returned.
        seaPlane.Raycast( ray, out rayDist);


        return ray.origin + ray.direction * rayDist;
    }

    public Building GetBuildingAtWorldPos(Vector3 pos)
    {
        Debug.Log("TODO : Implement GetBuildingAtWorldPos to allow plot tapping ");

        return null;
    }

    /*
    *   Simple function for finding a building by its database id 
    *   ( useful for updating buildings in response to events 
    *     that tell us which building has changed 
    *     ( CRUDE WITH BAD LINEAR SEARCH IMPLEMENTATION )
    */
    public Building FindBuildingByID(string id)
    {
        // Linear scan that returns the first building whose database ID matches, or null.
        for (int bIdx = 0; bIdx < m_AllBuildings.Count; bIdx++)
        {
            Building b = m_AllBuildings[bIdx];
            if (b.GetDatabaseID() == id)
            {
                return b;
            }
        }
        return null;
    }

    public bool IsUnderFog( Vector3 worldPos)
    {
        return IsUnderFog(worldPos.x, worldPos.z);
    }

    /// <summary>
    /// Casts straight down from y = 40 and reports fog if any FogOfWar collider on that column is
    /// still locked for the player's level.
    /// </summary>
    public bool IsUnderFog(float xPos, float zPos)
    {
        {
            //is this position under the fog?
            Ray newRay = new Ray(new Vector3(xPos, 40, zPos), new Vector3(0, -1, 0));

            RaycastHit[] hits = Physics.RaycastAll(newRay);

            for(int i = 0; i < hits.Length; ++i)
            {
                if (hits[i].collider.gameObject != null)
                {
                    GameObject fog = hits[i].collider.gameObject;
                    FogOfWar fogArea = fog.GetComponent<FogOfWar>();

                    if (fogArea != null)
                    {
                        // At XP level 3, a fog area with an unlock level of 5 hides the position;
                        // at level 5 it no longer does.
                        if (Jet.Singleton<Economy>.Instance().XpLevelTruncated < fogArea.m_UnlockXPLevel)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;

    }

    public float GetTerrainHeight(float xPos, float zPos)
    {
        Vector3 normal;
        return GetTerrainHeight(xPos, zPos, out normal);
    }

    /// <summary>
    /// Returns the highest TerrainTier hit on a downward ray from y = 40, together with that hit's
    /// normal. With no tier hit it returns -1 and Vector3.up.
    /// </summary>
    public float GetTerrainHeight(float xPos, float zPos, out Vector3 normal)
    {
        normal = Vector3.up;
        Ray ray = new Ray(new Vector3(xPos, 40, zPos), new Vector3(0, -1, 0));

        // Starting at -1 means tier hits at or below y = -1 are never chosen.
        float maxY = -1;

        RaycastHit[] hits = Physics.RaycastAll(ray);

        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject foundObj = hits[i].collider.gameObject;

                if(foundObj.GetComponent<TerrainTier>() != null)
                {
                    float tierYPos = hits[i].point.y;

                    if (tierYPos > maxY)
                    {
                        maxY = tierYPos;
                        normal = hits[i].normal;
                    }
                }
            }
        }

        return maxY;
    }

    /// <summary>
    /// Reads the shore and sea-blocking flags of the first collider hit below y = 40. If that
    /// collider is not a TerrainTier, both flags stay false.
    /// </summary>
    public void SeaGenerationRayCast(float xPos, float zPos, out bool isShore, out bool blockSea)
    {
        Ray ray = new Ray(new Vector3(xPos, 40, zPos), new Vector3(0, -1, 0));

        isShore = false;
        blockSea = false;
        RaycastHit newHit;
        if (Physics.Raycast(ray, out newHit))
        {
            if(newHit.collider.gameObject != null)
            {
                GameObject foundObj = newHit.collider.gameObject;

                TerrainTier tier = foundObj.GetComponent<TerrainTier>();
                if (tier != null)
                {
                    isShore = tier.m_IsShore;
                    blockSea = tier.m_BlocksSea;
                }
            }
        }
    }

    //will ray cast and only return true if the terrain type will allow a building to be built there
    public bool CanTerrainLocationBeBuiltOn(float xPos, float zPos)
    {
        Ray ray = new Ray(new Vector3(xPos, 40, zPos), new Vector3(0, -1, 0));

        // Starting at 0 means only tier hits above y = 0 can decide the result.
        float maxY = 0;
        RaycastHit[] hits = Physics.RaycastAll(ray);
        TerrainTier highestTier = null;

        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject foundObj = hits[i].collider.gameObject;
                TerrainTier tier = foundObj.GetComponent<TerrainTier>();

                if (tier != null)
                {
                    float tierYPos = hits[i].point.y;

                    if (tierYPos > maxY)
                    {
                        highestTier = foundObj.GetComponent<TerrainTier>();
                        maxY = tierYPos;
                    }
                }
            }
        }

        return (highestTier != null) && highestTier.m_CanBuildOn;
    }

    /// <summary>
    /// Notifies TechTree only for buildings that were placed, then detaches and destroys the
    /// building.
    /// </summary>
    public void RemoveBuilding(Building b)
    {
        if(b.GetBuildState() != Building.BuildState.eBuildState_NotPlaced)
        {
            TechTree.Instance().OnRemoveBuilding(b.GetDatabaseID());
        }

        // Unplaced buildings may be removed too, and removal still runs if the building is not in
        // the list.
        if(m_AllBuildings.Contains(b))
        {
            m_AllBuildings.Remove(b);
        }

        b.OnRemove();

        m_WorldStatePollDirty = true;
        Destroy(b.gameObject);
    }

    /// <summary>
    /// Spawns the saved building at its saved x and z, then applies the rest of the saved state. It
    /// returns null if the database ID is unknown.
    /// </summary>
    public Building LoadBuildingFromJSON(JToken data)
    {

        Vector3 pos = new Vector3((float)SaveGameFormat.GetProperty(data, "XPos"), 0, (float)SaveGameFormat.GetProperty(data, "ZPos"));
        // SpawnBuilding snaps the position to the grid and samples the height again, so this
        // height is replaced.
        pos.y = GetTerrainHeight(pos.x, pos.z);


        Building b = SpawnBuilding(SaveGameFormat.GetProperty(data, "DatabaseID").ToString(), pos);

        if (b != null)
        {
            // Deserializing after SpawnBuilding lets saved values replace the level 1 it assigns.
            b.DeSerialize(data);
        }

        return b;
    }

    /// <summary>
    /// Looks up the building's data, snaps the position to its grid, sets the height from the
    /// terrain and instantiates the prefab named by BuildingType. The result is returned only if
    /// the prefab holds a Building component.
    /// </summary>
    public Building SpawnBuilding(string databaseID, Vector3 position)
    {
        JToken bData = Jet.Singleton<ObjectDatabase>.Instance().GetBuildingData(databaseID);

        if (bData == null)
            return null;

        string prefabName = bData["BuildingType"].ToString();

        Vector2 gridSize = new Vector2((float)bData["SizeX"], (float)bData["SizeZ"]);
        // Snapping uses the footprint size from the database, and the height is then sampled at
        // the snapped point.
        position = Building.SnapToGrid( position, gridSize);
        position.y = GetTerrainHeight(position.x, position.z);

        GameObject newBuilding = SpawnObject(prefabName, position);

        if (newBuilding != null)
        {
            Building b = newBuilding.GetComponent<Building>();

            if (b != null)
            {
                b.SetDatabaseObject(bData, databaseID);
                b.SetLevel(1);
                m_AllBuildings.Add(b);
                m_WorldStatePollDirty = true;
                return b;
            }
            else
            {
                // A prefab without a Building component is destroyed so it never stays in the
                // scene untracked.
                Jet.Debug.LogError(" Buildings must contain a building component ");
                Destroy(newBuilding);
            }

        }

        return null;
    }

    /// <summary>
    /// Checks a building at its current position with its own footprint, passing itself as the
    /// building to skip so it never collides with itself.
    /// </summary>
    public CanPlaceBuildingResult CanPlaceBuilding( Building building)
    {
        if(building == null)
        {
            return CanPlaceBuildingResult.eUnknown;
        }

        Vector3 position = building.transform.position;
        Vector2 gridSize = building.GetGridSize();
        bool ignoreTerrainChecks = building.CanBePlacedAnywhere();

        return CanPlaceBuilding(position, gridSize, building, ignoreTerrainChecks);

    }

    /// <summary>
    /// Loads a GameObject prefab by name, instantiates it as a child of this world and places it at
    /// the given position. It returns null for an empty name or a missing prefab.
    /// </summary>
    private GameObject SpawnObject( string behaviourPrefab, Vector3 position)
    {
        if( behaviourPrefab == null || behaviourPrefab == string.Empty)
        {
            return null;
        }

        GameObject foundPrefab = (GameObject)PlatformUtils.LoadResource(behaviourPrefab, typeof(GameObject) );

        if(foundPrefab != null)
        {
            GameObject newInstance = GameObject.Instantiate(foundPrefab);
            newInstance.transform.parent = transform;
            newInstance.transform.position = position;

            if (newInstance != null)
            {
                return newInstance;
            }
        }

        return null;
    }

    /// <summary>
    /// Snaps the position, then checks ground flatness, buildable terrain at the corners, and
    /// overlap with other buildings, in that order. The first failing check decides the result.
    /// </summary>
    public CanPlaceBuildingResult CanPlaceBuilding(Vector3 position, Vector2 gridSize, Building ignore = null, bool ignoreTerrainChecks = false)
    {
        position = Building.SnapToGrid(position, gridSize);

        // Corners sit half the footprint from the centre: a grid of (4, 2) samples at x ± 2 and z
        // ± 1.
        Vector2 halfGridSize = gridSize * 0.5f;

        if (ignoreTerrainChecks == false)
        {
            //height check on both edges ( assuming buildings are squares to speed it up a little)
            float centerHeight = GetTerrainHeight(position.x, position.z);

            //top right
            float height = GetTerrainHeight(position.x + halfGridSize.x, position.z + halfGridSize.y);
            // Each corner must be within 0.1 of the centre height: a centre of 2.0 and a corner of
            // 2.15 differ by 0.15 and fail.
            if (Mathf.Abs(centerHeight - height) > 0.1f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //bottom right
            height = GetTerrainHeight(position.x + halfGridSize.x, position.z - halfGridSize.y);
            if (Mathf.Abs(centerHeight - height) > 0.1f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //top left
            height = GetTerrainHeight(position.x - halfGridSize.x, position.z + halfGridSize.y);
            if (Mathf.Abs(centerHeight - height) > 0.1f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //bottom left
            height = GetTerrainHeight(position.x - halfGridSize.x, position.z - halfGridSize.y);
            if (Mathf.Abs(centerHeight - height) > 0.1f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //terrain at all corners
            //top right
            if (!CanTerrainLocationBeBuiltOn(position.x + halfGridSize.x, position.z + halfGridSize.y))
            {
                // Any corner whose highest tier does not allow building marks the spot out of
                // bounds, even if the ground is flat.
                return CanPlaceBuildingResult.eOutOfBounds;
            }

            //bottom right
            if (!CanTerrainLocationBeBuiltOn(position.x + halfGridSize.x, position.z - halfGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

            //top left
            if (!CanTerrainLocationBeBuiltOn(position.x - halfGridSize.x, position.z + halfGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

            //bottom left
            if (!CanTerrainLocationBeBuiltOn(position.x - halfGridSize.x, position.z - halfGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }
        }

        //check the buildings can't be built on top of each other
        if(GameCheats.CAN_BUILD_ANYWHERE == false)
        {
            // Overlap is checked in list order and stops at the first building hit; terrain checks
            // can be skipped while this still runs, unless the cheat is on.
            for (int b = 0, bCount = m_AllBuildings.Count; b < bCount; ++b)
            {
                if (m_AllBuildings[b] == ignore)
                    continue;

                if (m_AllBuildings[b].CheckForGridCollision(position, gridSize, false))
                {
                    // The colliding building's plot marker is flagged as a side effect of the
                    // query; nothing in this method clears it.
                    m_AllBuildings[b].SetPlotMarkerCollidedWithObject(true);
                    return CanPlaceBuildingResult.eOccupiedSpace;
                }
            }
        
        }
        return CanPlaceBuildingResult.eCanPlace;
    }

    public Building GetSelectedBuilding()
    {
        return m_SelectedBuilding;
    }


    /// <summary>
    /// Taps are ignored for null buildings and while quests hold the game in non-interactive mode.
    /// </summary>
    public void OnCameraTapBuilding(Building b)
    {
        if(b != null)
        {
            if(QuestManager.Instance().IsNonInteractiveMode())
                return;

            SelectBuilding(b);
        }
    }

    /// <summary>
    /// Only buildings that allow selection are taken. The previous one is deselected first, and
    /// then the SelectBuilding event fires.
    /// </summary>
    public void SelectBuilding(Building b, bool triggerMenu = true)
    {
        if (b.CanBeSelected())
        {
            if (m_SelectedBuilding != null)
            {
                // This also runs when b is already selected, so it is deselected and then selected
                // again.
                m_SelectedBuilding.SetSelected(false , true );
            }

            m_SelectedBuilding = b;
            m_SelectedBuilding.SetSelected(true, triggerMenu);
            EventManager.Instance().TriggerEvent("SelectBuilding", b);
        }
    }

    /// <summary>
    /// Fires ClearSelection even when nothing is selected.
    /// </summary>
    public void CancelCurrentSelection()
    {
        // The event is raised before the building is deselected.
        EventManager.Instance().TriggerEvent("ClearSelection", null);

        if (m_SelectedBuilding != null)
        {
            m_SelectedBuilding.SetSelected(false, true);
        }

        m_SelectedBuilding = null;
    }

    public PeopleManager GetPeopleManager()
    {
        return m_PeopleManager;
    }

    public ObstacleManager GetObstacleManager()
    {
        return m_ObstacleManager;
    }

    public AIManager GetAIManager()
    {
        return m_AIManager;
    }


    /// <summary>
    /// Only logs that it ran.
    /// </summary>
    public void GenericPopupCallback(MenuLayerGenericPopup.PopupData data)
    {
        Jet.Debug.Log("GenericPopupCallback invoked");
    }
}
