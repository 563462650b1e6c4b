/*
 * Runs one placeable structure in the town grid. It reads per-level settings from a JSON database
 * object, with fallback to lower levels, and from economy entries looked up by database ID and
 * level. It handles dragging with grid snapping, placement checks, coloured plot markers and
 * auto-sell overlaps. A timed state machine drives building, upgrading, removal and repair on game
 * time, and pauses while assigned people have not arrived or everyone is gathering at the fire. It
 * swaps render assets by season, construction and damage, and keeps a cached JSON save record.
 * SetDatabaseObject must run before level, economy or asset calls, because each of them reads the
 * stored database object and ID. Update then runs placement, animals, repair, build state and
 * assets, in that order, every frame.
 */
using System.Collections.Generic;
using Jet;
using Debug = Jet.Debug;
using Jet.SVG;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Subclasses extend this through the virtual hooks ExtractDBProperties, AddContextButtons,
/// ShowWhenSelected, the protected Serialize(ref JObject), AddBuildCompleteAlert and the
/// overridable query methods. The base class keeps all timing, placement and save logic.
/// </summary>
public class Building : MonoBehaviour
{
    /// <summary>
    /// Creates this building's plot marker from the shared prefab, then subscribes to seven
    /// broadcast events by key. OnDestroy removes each of them with the same handler and key. Any
    /// subscription added here needs a matching removal there, or the event manager will call into
    /// a destroyed object.
    /// </summary>
    public virtual void Start()
    {
        GameObject plotMarkerAsset = LoadPlotMarkerAsset();
        if (plotMarkerAsset != null)
        {
            // The marker is parented to the building so it follows every move. The same offset is
            // applied as its local position and stored on the marker itself, so SetState calls can
            // position it relative to the building.
            GameObject plotMarkerObj = GameObject.Instantiate(plotMarkerAsset) as GameObject;
            plotMarkerObj.transform.parent = transform;
            plotMarkerObj.transform.localPosition = GetPlotMarkerLocalOffset();
            m_PlotMarker = plotMarkerObj.GetComponent<PlotMarker>();
            // Both flags start false so the first SetPlotMarkerCollidedWithObject or
            // UpdatePlotMarkers call sees a real change and updates the marker.
            m_PlotMarkerCollided = false;
            m_PlotMarkerVisible = false;
            m_PlotMarker.SetOffset(GetPlotMarkerLocalOffset());
        }

        EventManager.Instance().RegisterForEvent(OnDisableAllRenderEvent, "loddisall");
        EventManager.Instance().RegisterForEvent(OnRefreshAssetsEvent, "refall");
        EventManager.Instance().RegisterForEvent(OnBuildingMovedEvent, "bmove");
        EventManager.Instance().RegisterForEvent(OnDailyDamageEvent, "dlydmg");
        EventManager.Instance().RegisterForEvent(OnDamageAllBuildingsEvent, "dmgall");
        EventManager.Instance().RegisterForEvent(OnRepairAllBuildings, "repall");
        EventManager.Instance().RegisterForEvent(OnQueueLocalNotifications, "queLN");
    }

    /// <summary>
    /// The prefab is loaded once into a static shared by every building. If the load returns null,
    /// the field stays null and the load is tried again on the next call. Subclasses may override
    /// this to use a different marker prefab.
    /// </summary>
    public virtual GameObject LoadPlotMarkerAsset()
    {
        if (s_PlotMarkerAsset == null)
        {
            s_PlotMarkerAsset = Resources.Load("Prefabs/3DUI/PlotMarker") as GameObject;
        }
        return s_PlotMarkerAsset;
    }

    public virtual Vector3 GetEntryPointPosition() { return transform.position; }

    /// <summary>
    /// Unity calls this when the object is destroyed. Animals spawned for this building are
    /// despawned first, so none is left pointing at a building that no longer exists.
    /// </summary>
    public virtual void OnDestroy()
    {
        DespawnAllAnimals();

        //Remove event object events
        EventManager.Instance().DeRegisterForEvent(OnDisableAllRenderEvent, "loddisall");
        EventManager.Instance().DeRegisterForEvent(OnRefreshAssetsEvent, "refall");
        EventManager.Instance().DeRegisterForEvent(OnBuildingMovedEvent, "bmove");
        EventManager.Instance().DeRegisterForEvent(OnDailyDamageEvent, "dlydmg");
        EventManager.Instance().DeRegisterForEvent(OnDamageAllBuildingsEvent, "dmgall");
        EventManager.Instance().DeRegisterForEvent(OnRepairAllBuildings, "repall");
        EventManager.Instance().DeRegisterForEvent(OnQueueLocalNotifications, "queLN");
    }

    /// <summary>
    /// Only clears child animals. Event subscriptions are left for OnDestroy to remove.
    /// </summary>
    public virtual void OnRemove() {
        DespawnAllAnimals();
    }

    /// <summary>
    /// Snaps a world position so the footprint's edges fall on whole units. An odd footprint side
    /// is centred on half units, and an even side on whole units. Example: gridSize (3,2) and pos
    /// (4.7, y, 1.2) give x = floor(4.7)+0.5 = 4.5 and z = floor(1.2) = 1.0. Y is never changed. A
    /// zero-length grid size returns the position unchanged. Sizes are truncated to int, so 2.5
    /// counts as even. Floor rounds negatives downward: -0.3 becomes -1, or -0.5 on an odd side.
    /// </summary>
    public static Vector3 SnapToGrid(Vector3 pos, Vector2 gridSize)
    {
        if (gridSize.magnitude <= 0f)
        {
            return pos;
        }

        if (((int)gridSize.x % 2) != 0)
        {
            pos.x = Mathf.Floor(pos.x) + 0.5f;
        }
        else
        {
            pos.x = Mathf.Floor(pos.x);
        }

        if (((int)gridSize.y % 2) != 0)
        {
            pos.z = Mathf.Floor(pos.z) + 0.5f;
        }
        else
        {
            pos.z = Mathf.Floor(pos.z);
        }
        return pos;
    }

    /// <summary>
    /// Measures the distance on the ground plane only, because Y is zeroed. The arrival radius is
    /// 60% of the footprint diagonal, with 2.5 as a minimum. A 4×4 footprint gives 5.66 × 0.6 ≈
    /// 3.39. A 2×2 gives 1.70, so the 2.5 floor applies. The test is strict: a character at exactly
    /// the radius has not arrived.
    /// </summary>
    public bool IsCharacterAtBuilding(AICharacter character)
    {
        Vector2 gridSize = GetGridSize();
        float arrivalRadius = Mathf.Max(gridSize.magnitude * 0.6f, 2.5f);
        Vector3 offset = (transform.position - character.transform.position);
        offset.y = 0f;

        float distance = offset.magnitude;
        if (distance < arrivalRadius)
        {
             return true;
        }

        return false;
    }

    public Vector2 GetGridSize() { return m_GridSize; }
    public float GetHeight() { return m_Height; }
    /// <summary>
    /// The bar sits at a quarter of the building height. With the default height of 2.5 that is
    /// 0.625.
    /// </summary>
    public float GetProgressBarHeight() { return m_Height * 0.25f; }

    /// <summary>
    /// Tests whether a footprint of gridSize centred at position overlaps this building on the XZ
    /// plane. Each axis compares the centre distance with the sum of the two half sizes. Two 2×2
    /// footprints whose centres are 2 apart on X give dist 2 against a sum of 2. That is not a
    /// collision, because the test is strict, so buildings may share an edge.
    /// </summary>
    public bool CheckForGridCollision(Vector3 position, Vector2 gridSize, bool ignoreAutoSell = false)
    {
        // Auto-sell buildings do not block placement unless the caller asks to ignore that rule.
        // UpdatePlotMarkers and OnBuildingMovedEvent pass ignoreAutoSell, or the default, to find
        // buildings that will be sold when something is placed over them.
        if (m_AutoSell && !ignoreAutoSell)
        {
            return false;
        }

        Vector3 dist = transform.position - position;
        dist.y = 0f;
        dist.x = Mathf.Abs(dist.x);
        dist.z = Mathf.Abs(dist.z);
        Vector2 sizeSum = (gridSize * 0.5f) + GetGridSize() * 0.5f;
        if (dist.x < sizeSum.x && dist.z < sizeSum.y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A building with no economy entry for its level has a population cap of 0.
    /// </summary>
    public int GetPopCap()
    {
        if (GetEconomyData() == null)
        {
            return 0;
        }
        return GetEconomyData().m_PopCap;
    }

    /// <summary>
    /// Returns the economy entry's display name when it has one, and otherwise the raw database ID.
    /// SellBuilding passes the result through the phrase dictionary.
    /// </summary>
    public string GetNameTag()
    {
        EconomyLevelData elevData = GetEconomyData();
        if (elevData != null && !string.IsNullOrEmpty(elevData.m_Name))
        {
            return elevData.m_Name;
        }
        return m_DatabaseID;
    }

    /// <summary>
    /// Caches the economy entry for the current level. A new lookup happens only when m_Level
    /// differs from the level last fetched, and -1 is the reset value that forces one. A null
    /// result is cached too, until the level changes or a reset sets the sentinel again. Each
    /// lookup also refreshes m_UseAxeToRemove: it is true when the removal tool name contains "axe"
    /// in any letter case, and false when there is no entry.
    /// </summary>
    public EconomyLevelData GetEconomyData()
    {
        if (m_LastFetchedEconomyData != m_Level)
        {
            m_LastFetchedEconomyData = m_Level;
            m_EconomyLevelData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level);
            if (m_EconomyLevelData != null)
            {
                m_UseAxeToRemove = m_EconomyLevelData.m_RemovalTool.ToLower().Contains("axe");
            }
            else
            {
                m_UseAxeToRemove = false;
            }
        }
        return m_EconomyLevelData;
    }

    /// <summary>
    /// Same caching scheme as GetEconomyData, keyed on m_BuildTargetLevel. Build and upgrade timers
    /// read their required time here first and use the current-level entry as a fallback.
    /// </summary>
    public EconomyLevelData GetEconomyDataBuildTargetLevel()
    {
        if (m_LastFetchedTargetEconomyData != m_BuildTargetLevel)
        {
            m_LastFetchedTargetEconomyData = m_BuildTargetLevel;
            m_EconomyLevelDataBuildTargetLevel = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_BuildTargetLevel);
        }
        return m_EconomyLevelDataBuildTargetLevel;
    }

    public JToken GetDatabaseObjectProperty(string name)
    {
        return GetDatabaseObjectProperty(name, m_Level);
    }

    public string GetDatabaseObjectString(string name)
    {
        JToken token = GetDatabaseObjectProperty(name, m_Level);
        if (token != null)
        {
            return token.ToString();
        }
        return string.Empty;
    }

    /// <summary>
    /// Looks up a property starting at the given level and walking down, then at the object's top
    /// level. Example: level 3 with "Height" defined only under Level1 checks Level3, then Level2,
    /// then Level1, and returns Level1's value. Levels below 1 are treated as 1. The result is null
    /// when no database object is set or no matching value is found anywhere.
    /// </summary>
    public JToken GetDatabaseObjectProperty(string name, int level)
    {
        if (level < 1)
        {
            level = 1;
        }
        if (m_DatabaseObject == null)
        {
            return null;
        }
        while (level > 0)
        {
            JToken levelObject = m_DatabaseObject["Level" + level];
            if (levelObject != null && levelObject[name] != null)
            {
                return levelObject[name];
            }
            --level;
        }
        return m_DatabaseObject[name];
    }

    /// <summary>
    /// While the building is being dragged, the save records the position it had before the move,
    /// so a save taken mid-drag restores it where it stood.
    /// </summary>
    public Vector3 GetSavePos ()
    {
        if (IsBeingDragged())
        {
            return m_PreMovePosition;
        }
        return transform.position;
    }

    public string GetDatabaseID() { return m_DatabaseID; }
    public string GetGroupID() { return m_GroupID; }

    /// <summary>
    /// Binds the building to its database entry and re-reads every property for the current level.
    /// SetLevel calls this again so level-specific values refresh. Both economy caches are reset
    /// because the database object may have changed. A missing property mostly resets its field to
    /// a default. SizeX/SizeZ and Height instead keep whatever value the field already held. The
    /// method ends with the ExtractDBProperties hook and marks the save data dirty.
    /// </summary>
    public void SetDatabaseObject(JToken dbo, string databaseID)
    {
        // The setting is stored as a percentage. Dividing by 100 gives a fraction, so 50 becomes
        // 0.5. ShouldShowRepairOption compares HP against max HP times this fraction.
        m_MaxHealthToOfferRepairPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBarHiddenPercent") / 100f;

        m_DatabaseID = databaseID;
        m_DatabaseObject = dbo;

        m_LastFetchedEconomyData = -1;
        m_LastFetchedTargetEconomyData = -1;
        m_EconomyLevelData = null;
        m_EconomyLevelDataBuildTargetLevel = null;

        // BuildingType is required here: a missing value would leave the string null before
        // Substring runs.
        m_BuildingType = (string)GetDatabaseObjectProperty("BuildingType");
        // Keeps only the text after the last slash, so "a/b/Farm" becomes "Farm". With no slash,
        // LastIndexOf returns -1 and the whole string is kept.
        m_BuildingType = m_BuildingType.Substring(m_BuildingType.LastIndexOf("/") + 1);

        JToken autoSell = GetDatabaseObjectProperty("AutoSell");
        if (autoSell != null)
        {
            m_AutoSell = (bool)autoSell;
        }
        else
        {
            m_AutoSell = false;
        }

        JToken birds = GetDatabaseObjectProperty("Birds");
        if (birds != null)
        {
            m_Birds = (int)birds;
        }
        else
        {
            m_Birds = 0;
        }

        JToken group = GetDatabaseObjectProperty("Group");
        if (group != null)
        {
            m_GroupID = (string)group;
        }
        else
        {
            // Without a Group property the building forms a group of its own, keyed by its
            // database ID.
            m_GroupID = m_DatabaseID;
        }

        JToken sizeX = GetDatabaseObjectProperty("SizeX");
        JToken sizeZ = GetDatabaseObjectProperty("SizeZ");
        // Both sizes must be present. Otherwise the previous grid size is kept, which is zero for
        // a fresh building, and zero disables snapping in SnapToGrid.
        if (sizeX != null && sizeZ != null)
        {
            m_GridSize = new Vector2((float)sizeX, (float)sizeZ);
        }

        m_ChildAnimalID = string.Empty;
        m_DesiredChildAnimalCount = 0;
        JToken childAnimal = GetDatabaseObjectProperty("ChildAnimal");
        JToken childAnimalCount = GetDatabaseObjectProperty("ChildAnimalCount");
        // A child animal is used only when both the ID and the count are given. Either one missing
        // leaves the desired count at 0, so ProcessAnimals despawns any existing animals.
        if (childAnimal != null && childAnimalCount != null)
        {
            m_ChildAnimalID = childAnimal.ToString();
            m_DesiredChildAnimalCount = (int)childAnimalCount;
        }

        // Movability, selectability and build-anywhere are reset to their defaults before each
        // read. A higher level that drops the property therefore reverts to the default instead of
        // keeping an older level's value.
        m_CanBeMoved = true;
        JToken canBeMoved = GetDatabaseObjectProperty("CanBeMoved");
        if (canBeMoved != null)
        {
            m_CanBeMoved = (bool)canBeMoved;
        }

        m_CanBeSelected = true;
        JToken canBeSelected = GetDatabaseObjectProperty("CanBeSelected");
        if (canBeSelected != null)
        {
            m_CanBeSelected = (bool)canBeSelected;
        }

        m_CanBuildAnywhere = false;
        JToken canBuildAnywhere = GetDatabaseObjectProperty("BuildAnywhere");
        if (canBuildAnywhere != null)
        {
            m_CanBuildAnywhere = (bool)canBuildAnywhere;
        }

        JToken height = GetDatabaseObjectProperty("Height");
        if (height != null)
        {
            m_Height = (float)height;
        }

        JToken idleAudio = GetDatabaseObjectProperty("IdleAudio");
        if (idleAudio != null)
        {
            string audioName = (string)idleAudio;
            // The audio object is rebuilt only when the clip name changes, so a refresh from
            // SetLevel with the same clip keeps the playing source. The old source object is
            // destroyed before loading. If the prefab or clip fails to load, no source is created,
            // and because m_IdleAudio already holds the new name it is not retried until the name
            // changes again.
            if (audioName != m_IdleAudio)
            {
                m_IdleAudio = audioName;
                if (m_AudioSourceGO != null)
                {
                    GameObject.Destroy(m_AudioSourceGO);
                    m_AudioSourceGO = null;
                    m_AudioSource = null;
                }

                GameObject baseAudioSourceGo = PlatformUtils.LoadResource("Prefabs/Audio/3DAudio", typeof(GameObject)) as GameObject;
                AudioClip audioClip = PlatformUtils.LoadResource("Audio/" + m_IdleAudio, typeof(AudioClip)) as AudioClip;
                // The source sits at the building's origin so positional audio comes from the
                // building. Update enables or disables it to match the sound-effects mute setting.
                if (baseAudioSourceGo != null && audioClip != null)
                {
                    m_AudioSourceGO = GameObject.Instantiate(baseAudioSourceGo) as GameObject;
                    m_AudioSourceGO.transform.parent = transform;
                    m_AudioSourceGO.transform.localPosition = Vector3.zero;
                    m_AudioSource = m_AudioSourceGO.GetComponent<AudioSource>();
                    m_AudioSource.clip = audioClip;
                }
            }
        }
        // Subclasses read their own properties here, after all base fields are set.
        ExtractDBProperties();
        SaveDataDirty();
    }

    protected virtual void ExtractDBProperties()
    {
    }

    /// <summary>
    /// Decides whether a Remove button may be offered. The action may still be blocked;
    /// RemovalConditionsMet checks that. With the removal cheat on, this is always true. Without an
    /// economy entry it is false. It is also true when a removal tool is named, even while busy, or
    /// when RemovableAt is above zero and no build, upgrade, removal or repair is running.
    /// </summary>
    public bool IsRemoveable()
    {
        if (GameCheats.CAN_REMOVE_ANYTHING)
        {
            return true;
        }
 
        EconomyLevelData elevData = GetEconomyData();

        if (elevData == null)
        {
            return false;
        }

        bool isNotOtherwiseBusy = !HasInProgressAction() && m_BuildState != BuildState.eBuildState_RemoveCompleteWaitingForHarvest;

        // Example: tool "" with RemovableAt 0 gives false. Tool "" with RemovableAt 5 gives true
        // when not busy. Any named tool gives true. The player's XP level is not compared here.
        if (elevData.m_RemovalTool.Length > 0 || (elevData.m_RemovableAt > 0 && isNotOtherwiseBusy))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// All three conditions must hold: nothing in progress and no finished removal waiting for
    /// harvest, the XP level requirement met, and at least one of the named tool held. Example:
    /// RemovableAt 4 with XP level 3 fails on level, whatever the tool.
    /// </summary>
    public bool RemovalConditionsMet()
    {
        if (GameCheats.CAN_REMOVE_ANYTHING)
        {
            return true;
        }
        EconomyLevelData elevData = GetEconomyData();
        if (elevData == null)
        {
            return false;
        }

        bool isNotOtherwiseBusy = !HasInProgressAction() && m_BuildState != BuildState.eBuildState_RemoveCompleteWaitingForHarvest;
        // A negative RemovableAt means no level requirement; an empty tool name means no tool is
        // needed.
        bool meetsLevelReqs = elevData.m_RemovableAt < 0 || elevData.m_RemovableAt <= Economy.Instance().XpLevel;
        bool hasRequiredItem = elevData.m_RemovalTool.Length == 0 || Economy.Instance().GetResourceAmount(elevData.m_RemovalTool) > 0;

        if (!isNotOtherwiseBusy || !meetsLevelReqs || !hasRequiredItem)
        {
            return false;
        }
        return true;
    }

    public int GetLevel()
    {
        return m_Level;
    }

    /// <summary>
    /// Changing level clears both economy caches, flags assets for rebuilding and reads the new
    /// level's HP. HP is reset to full. DeSerialize therefore restores saved HP only after calling
    /// this. Calling it with the current level does nothing at all: no HP reset and no database
    /// refresh.
    /// </summary>
    public virtual void SetLevel(int level)
    {
        if (level != m_Level)
        {
            m_LastFetchedEconomyData = -1;
            m_LastFetchedTargetEconomyData = -1;
            m_EconomyLevelData = null;
            m_EconomyLevelDataBuildTargetLevel = null;
            m_Level = level;
            // The render asset may differ per level, so it is rebuilt by ProcessAssetsState on the
            // next Update.
            m_AssetsInvalid = true;
            EconomyLevelData elevData = GetEconomyData();
            if (elevData != null)
            {
                m_MaxHP = elevData.m_HP;
            }
            else
            {
                m_MaxHP = 0f;
            }
            // Fraction of health below which Update marks the building destroyed. A setting of 10
            // means below 10% health.
            m_DamageBrokenBuildingThreshPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBrokenBuildingThreshPercent") / 100f;
            // A level with no HP, or no economy entry, makes the building immune to damage.
            // GetHealthPercent then reports 1.
            m_IsInvicible = m_MaxHP <= 0f;
            m_HP = m_MaxHP;

            SetDatabaseObject(m_DatabaseObject, m_DatabaseID);//Refresh database DB info based on level
            SaveDataDirty();
        }
    }

    /// <summary>
    /// Marks the context menu as shown. ProcessAssetsState clears the flag on the next Update, so
    /// it stays true until then. Subclasses add buttons through AddContextButtons.
    /// </summary>
    public List<ContextButton> GetContextButtons()
    {
        m_IsShowingContextMenu = true;
        List<ContextButton> buttons = new List<ContextButton>();
        AddContextButtons(ref buttons);
        return buttons;
    }

    /// <summary>
    /// Each button ID added here must match a string that OnContextButton, or a subclass override,
    /// checks. Otherwise pressing it does nothing.
    /// </summary>
    protected virtual void AddContextButtons(ref List<ContextButton> buttons)
    {
        // Remove is hidden while a removal is running or finished, because those states offer
        // Cancel or Complete instead.
        if (IsRemoveable() && m_BuildState != BuildState.eBuildState_Removing && m_BuildState != BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
        {
            //Still needs to be removed
            string removalTool = ContextButton.Icon.Axe;
            // The axe icon is the default. A named removal tool uses that resource's icon instead.
            if (!string.IsNullOrEmpty(GetEconomyData().m_RemovalTool))
            {
                removalTool = Economy.Instance().GetResourceIconPath(GetEconomyData().m_RemovalTool);
            }
            if (GameCheats.CAN_REMOVE_ANYTHING || QuestManager.Instance().GetElementVisibility(UIElement.eContext_Remove))
            {
                // The button is added even when RemovalConditionsMet fails, so that pressing it
                // reaches the feedback branch in OnContextButton that tells the player what is
                // missing.
                buttons.Add(new ContextButton("Remove", removalTool, true, !RemovalConditionsMet(), false));
            }
        }

        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
        {
            buttons.Add(new ContextButton("CompleteUpgrade", "IconBuildingComplete", true, false, false));
        }
        if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
        {
            buttons.Add(new ContextButton("CompleteRemoval", "IconBuildingComplete", true, false, false));
        }
        // Any timed action, repair included, can be sped up.
        if (HasInProgressAction())
        {
            buttons.Add(new ContextButton("SpeedUp", ContextButton.Icon.SpeedUp, m_IsBeingRepaired, false, false));
        }

        // Upgrade completion, cancel-remove and repair are offered only when the building is not
        // in its initial build.
        if (IsNotBeingBuilt())
        {
            if (HasUpgradeAction())
            {
                buttons.Add(new ContextButton("UpgradeCompleteContextLabel", "IconBuildingComplete", true, false, false));
            }
            if (m_BuildState == BuildState.eBuildState_Removing)
            {
                buttons.Add(new ContextButton("CancelRemove", ContextButton.Icon.Cross, true, false, false));
            }
            //Can only repair if not upgrading/building etc
            if (ShouldShowRepairOption())
            {
                buttons.Add(new ContextButton("Repair", "HUDIcon_DamagedBuilding.png", true, false, false));
            }
        }
    }

    /// <summary>
    /// Handles a pressed context button by its ID. The checks are separate ifs rather than
    /// else-ifs, so each ID is tested on its own against the current state. An auto-save is
    /// requested before any handling.
    /// </summary>
    public virtual void OnContextButton(ContextButton button)
    {
        GameWorld.GetInstance().RequestAutoSave();

        if (button.m_ID == "Repair")
        {
            AttemptRepair();
            SaveDataDirty();
        }

        // Contains rather than equality, so any ID that includes "SpeedUp" also matches.
        if (button.m_ID.Contains("SpeedUp"))
        {
            SpeedUpCurrentTask();
            SaveDataDirty();
        }

        if (button.m_ID == "CompleteUpgrade" || button.m_ID == "CompleteRemoval")
        {
            Harvest();
            SaveDataDirty();
        }

        // Cancelling returns the building to idle and releases its builders. The elapsed removal
        // time is not cleared here; pressing Remove again resets it before counting.
        if (button.m_ID == "CancelRemove")
        {
            if (m_BuildState == BuildState.eBuildState_Removing)
            {
                m_BuildState = BuildState.eBuildState_Idle;
                for (int i = 0; i < m_Builders.Count; i++)
                {
                    m_Builders[i].DeAllocate();
                }
                m_Builders.Clear();
                SaveDataDirty();
            }
        }

        // Remove is accepted only while IsRemoveable still holds, so a stale button press is
        // ignored.
        if (IsRemoveable())
        {
            if (button.m_ID == "Remove")
            {
                SaveDataDirty();
                // The cheat removes the building at once, skipping the timer, people and tool.
                if (GameCheats.CAN_REMOVE_ANYTHING)
                {
                    GameWorld.GetInstance().RemoveBuilding(this);
                }
                else
                {
                    if (RemovalConditionsMet())
                    {
                        // Removal needs at least one free person. Without one, only an error text
                        // is shown and the state does not change.
                        if (GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount() > 0)
                        {
                            EconomyLevelData elevData = GetEconomyData();
                            // When a replacement is defined, one removal tool is spent and one
                            // replacement is granted, for example a tool swapped for its used
                            // form. Without a replacement the tool is only required to be held,
                            // and is not consumed.
                            if (!string.IsNullOrEmpty(elevData.m_RemovalToolReplacement))
                            {
                                Economy.Instance().SpendResources(new ResourceBundle(elevData.m_RemovalTool, 1), null, null);
                                Economy.Instance().ModifyResourceAmount(elevData.m_RemovalToolReplacement, 1, false);
                                MenuLayerHUDProgressIndicators.ShowFloatAwayIcon(this, elevData.m_RemovalTool, -1);
                            }
                            SaveDataDirty();
                            m_BuildState = BuildState.eBuildState_Removing;
                            // -1 makes the first ProcessBuildState tick stamp the current game
                            // time, so time before this press is not counted. m_ABuilderHasArrived
                            // set false keeps the timer paused until the allocated person reaches
                            // the building.
                            m_LastRemoveUpdateTime = -1;
                            m_RemoveTimeElaped = 0;
                            // Exactly one person is allocated for removal. Any earlier builder
                            // list is replaced.
                            m_Builders = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(1, this, PeopleManager.Person.BuildingAllocationReason.eRemoveBuilding);
                            m_ABuilderHasArrived = false;
                        }
                        else
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "NotEnoughPeople", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                        }
                    }
                    else
                    {
                        //Show feedback for unavailable remove
                        EconomyLevelData elevData = GetEconomyData();
                        // Feedback reports the level requirement first. The missing tool is
                        // mentioned only when the level is already met.
                        if (elevData != null)
                        {
                            bool meetsLevelReqs = elevData.m_RemovableAt < 0 || elevData.m_RemovableAt <= Economy.Instance().XpLevel;
                            if (!meetsLevelReqs)
                            {
                                string template = DictionaryManager.Instance().GetDictionary().GetPhrase("CanRemoveAt");
                                // The phrase template receives the required level as its first
                                // argument.
                                MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, string.Format(template, elevData.m_RemovableAt), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);

                            }
                            else
                            {
                                bool hasRequiredItem = elevData.m_RemovalTool.Length == 0 || Economy.Instance().GetResourceAmount(elevData.m_RemovalTool) > 0;
                                if (!hasRequiredItem)
                                {
                                    string template = DictionaryManager.Instance().GetDictionary().GetPhrase("NeedRemoveTool");
                                    string toolName = DictionaryManager.Instance().GetDictionary().GetPhrase(elevData.m_RemovalTool);
                                    MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, string.Format(template, toolName), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Finishes an upgrade waiting for harvest, the same way as CompleteUpgrade.
        if (button.m_ID == "UpgradeCompleteContextLabel")
        {
            Harvest();
        }
    }

    public bool IsShowingContextMenu() { return m_IsShowingContextMenu; }
    public bool IsNotBeingBuilt() { return m_BuildState != BuildState.eBuildState_Building; }
    public bool IsInBuildOrUpgradeState() { return m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_Building || m_BuildState == BuildState.eBuildState_Upgrading; }

    public virtual bool UseOffsetCameraWhenSelected() { return true; }

    /// <summary>
    /// Returns a random point within ±10% of the footprint around the centre. A 4×6 footprint gives
    /// offsets up to ±0.4 on X and ±0.6 on Z. Y stays at the building's height.
    /// </summary>
    public virtual Vector3 GetAnimalAIPos()
    {
        Vector3 pos = transform.position;

        Vector2 footprintSize = GetGridSize();
        float xOffset = footprintSize.x * 0.1f;
        float zOffset = GetGridSize().y * 0.1f;

        pos.x += Random.Range(-xOffset, xOffset);
        pos.z += Random.Range(-zOffset, zOffset);

        return pos;
    }

    /// <summary>
    /// Picks where a visiting character should go. When the render asset has AIVisitMarker
    /// children, their world positions are handed out one per call from a shuffled pool. When the
    /// pool is empty it is refilled and shuffled again, so each marker is used once per cycle.
    /// OnBuildingMoved and RefreshAssets clear the pool because marker positions change.
    /// </summary>
    public virtual Vector3 GetLocationForAIToVisit()
    {
        //Try to get an ai visit marker
        if (m_RenderAsset != null)
        {
            AIVisitMarker[] markers = GetComponentsInChildren<AIVisitMarker>();
            if (markers.Length > 0)
            {
                // Refill only when empty. This keeps the remaining order between calls so markers
                // are not repeated early.
                if (m_AIVisitMarkersFree.Count <= 0)
                {
                    //Copy the markers over
                    for (int i = 0; i < markers.Length; ++i)
                    {
                        m_AIVisitMarkersFree.Add(markers[i].transform.position);
                    }

                    //Shuffle
                    for (int i = 0; i < m_AIVisitMarkersFree.Count; ++i)
                    {
                        Vector3 temp = m_AIVisitMarkersFree[i];
                        int randomIndex = Random.Range(0, m_AIVisitMarkersFree.Count);
                        m_AIVisitMarkersFree[i] = m_AIVisitMarkersFree[randomIndex];
                        m_AIVisitMarkersFree[randomIndex] = temp;
                    }
                }
                // The stored position's height is replaced by the terrain height at that spot so
                // the visitor stands on the ground.
                Vector3 visitPos = m_AIVisitMarkersFree[0];
                visitPos.y = GameWorld.GetInstance().GetTerrainHeight(visitPos.x, visitPos.z);
                m_AIVisitMarkersFree.RemoveAt(0);
                return visitPos;
            }
        }

        //Get a point outside the footprint of the building
        Vector3 pos = transform.position;
        // Without markers, a point on the footprint's edge is used: half the size on each axis.
        Vector2 footprintSize = GetGridSize() * 0.5f;
        float xOffset = footprintSize.x;
        float zOffset = footprintSize.y;

        // Integer Random.Range excludes the upper bound, so sides are 1 to 4: +X, -X, -Z and +Z.
        // Example: a 4×2 footprint at the origin, side 1, gives x = 2 and z anywhere in [-1, 1].
        int side = Random.Range(1, 5);
        if (side == 1)
        {
            pos.x += xOffset;
            pos.z += Random.Range(-zOffset, zOffset);
        }
        else if (side == 2)
        {
            pos.x -= xOffset;
            pos.z += Random.Range(-zOffset, zOffset);
        }
        else if (side == 3)
        {
            pos.x -= Random.Range(-xOffset, xOffset);
            pos.z -= zOffset;
        }
        else
        {
            pos.x += Random.Range(-xOffset, xOffset);
            pos.z += zOffset;
        }

        return pos;
    }

    /// <summary>
    /// The repair option appears when the building is destroyed, or its HP is below max HP times
    /// the offer fraction. It must also have HP at all and not already be under repair. Example:
    /// max 100 with fraction 0.5 shows the option once HP drops under 50.
    /// </summary>
    public bool ShouldShowRepairOption() { return (IsDestroyed() || m_HP < m_MaxHP * m_MaxHealthToOfferRepairPercent) && m_MaxHP > 0f /* does it have hit points? */ && !m_IsBeingRepaired; }

    /// <summary>
    /// Per-frame driver. Placement input runs first so the position is final before animals, repair
    /// and build timers run. The asset refresh comes after the build state so a state change this
    /// frame gets its asset this frame. The destroyed flag is recomputed after the asset step, so a
    /// damage-driven asset swap happens on the next frame.
    /// </summary>
    public virtual void Update()
    {
        // Only feeds the selected-building bob in ProcessAssetsState.
        m_AnimationTimer += Time.deltaTime;

        if (m_AudioSource != null)
        {
            m_AudioSource.enabled = !AudioManager.Instance().IsSFXMuted();
        }

        UpdatePlotMarkers();

        // Placement handling runs only while dragging. Once placed, the location is treated as
        // valid.
        if (!m_PlacementConfirmed || m_BeingMoved)
        {
            UpdatePlacementMode();
        }
        else
        {
            m_CurrentLocationValid = true;
        }

        ProcessAnimals();

        ProcessRepair();

        // The build step reads the same game-time clock as repair, so both pause under the same
        // gathering rules.
        ProcessBuildState();//eBuildState eBuildState_Upgrading eBuildState_Building

        //Assets state. This will allow asset changing independent of build/idle state etc
        ProcessAssetsState();

        //Update destroyed
        m_IsDestroyed = GetHealthPercent() < m_DamageBrokenBuildingThreshPercent;

        // An under-construction asset being replaced shrinks by 10% per frame until its scale
        // magnitude falls below 0.01, then it is destroyed. From unit scale, magnitude 1.73, that
        // takes 49 frames: 1.73 × 0.9^49 < 0.01.
        if (m_UnderConstructionAssetToRemove != null)
        {
            //As the 'real' asset is scaled in
            //Scale out the old asset
            Vector3 scale = m_UnderConstructionAssetToRemove.transform.localScale;
            // The rate is per frame, not per second, so the fade length depends on frame rate.
            scale *= 0.9f;
            if (scale.magnitude < 0.01f)
            {
                Object.Destroy(m_UnderConstructionAssetToRemove);
                m_UnderConstructionAssetToRemove = null;
            }
            else
            {
                m_UnderConstructionAssetToRemove.transform.localScale = scale;
            }
        }

        // The new asset grows from 0 to full scale at 6 per second, about a sixth of a second. The
        // pop effect waits until this finishes.
        if (m_ScaleInModifier < 1f)
        {
            // RefreshAssets sets this to 0 when construction ends. The default of 1 means no
            // scale-in is running.
            m_ScaleInModifier += Time.deltaTime * 6f;

            Vector3 scale = m_AssetDefaultScale;
            m_RenderAsset.transform.localScale = scale * m_ScaleInModifier;
        }
        //Scale pop timer
        else if (m_ScalePopModifier > 0f)
        {
            // The pop decays at 2 per second. From 0.15 that lasts 0.075 seconds, and it never
            // drops below 0.
            m_ScalePopModifier -= Time.deltaTime * 2f;
            if (m_ScalePopModifier < 0f)
            {
                m_ScalePopModifier = 0f;
            }

            if (m_RenderAsset != null)
            {
                Vector3 scale = m_AssetDefaultScale;
                // Only height is stretched, so a pop of 0.15 starts the asset at 115% of its
                // default Y scale.
                scale.y = (scale.y) * (1f + m_ScalePopModifier);
                m_RenderAsset.transform.localScale = scale;
            }
        }
    }

    /// <summary>
    /// Starts the short vertical stretch applied in Update.
    /// </summary>
    public void TriggerScalePop()
    {
        m_ScalePopModifier = 0.15f;
    }

    /// <summary>
    /// Moves the number of child animals toward the desired count by at most one spawn or one
    /// despawn per frame. While the building is being dragged, all animals are removed. After
    /// placement they are spawned again, one per frame.
    /// </summary>
    protected void ProcessAnimals()
    {
        if (!m_PlacementConfirmed || m_BeingMoved)
        {
            DespawnAllAnimals();
        }
        else
        {
            //See if we need to spawn or despawn any visiting animals
            if (m_DesiredChildAnimalCount != m_ChildAnimals.Count)
            {
                // Despawning takes the oldest animal first, from the front of the list.
                if (m_ChildAnimals.Count < m_DesiredChildAnimalCount)
                {
                    //Spawn new animal
                    AICharacter spawnedAnimal = GameWorld.GetInstance().GetAIManager().SpawnAnimal(m_ChildAnimalID, this);
                    m_ChildAnimals.Add(spawnedAnimal);
                }
                else if (m_ChildAnimals.Count > m_DesiredChildAnimalCount)
                {
                    //Despawn animal
                    GameWorld.GetInstance().GetAIManager().DespawnCharacter(m_ChildAnimals[0]);
                    m_ChildAnimals.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Despawns every child animal and empties the list.
    /// </summary>
    private void DespawnAllAnimals()
    {
        while (m_ChildAnimals.Count > 0)
        {
            GameWorld.GetInstance().GetAIManager().DespawnCharacter(m_ChildAnimals[0]);
            m_ChildAnimals.RemoveAt(0);
        }
    }

    /// <summary>
    /// Decides whether the render asset must be rebuilt this frame. The triggers are a season
    /// change, the end of the placement silhouette once placed, a destroyed status that no longer
    /// matches the asset in use, or any earlier request that set m_AssetsInvalid.
    /// </summary>
    protected void ProcessAssetsState()
    {
        if (m_AssetsSeason != WeatherManager.Instance().GetCurrentSeason())
        {
            m_AssetsInvalid = true;
        }

        if (CanBeSelected() && m_IsSelected)
        {
            // A selected building bobs its whole transform on Y by ±2.5% at 5 radians per second,
            // about a 1.26 s period. SetSelected(false) restores the default scale.
            transform.localScale = new Vector3(1.0f, 1.0f + 0.025f * Mathf.Sin(m_AnimationTimer * 5f), 1f);
        }

        //Update placement/silhouette
        if (m_PlacementConfirmed && m_UsingSilhouetteAsset)
        {
            // Once placement is confirmed the silhouette tint must go, so the asset is rebuilt
            // with normal colours.
            m_AssetsInvalid = true;
        }

        // The damaged tint is swapped in or out whenever destroyed status changes. Invincible
        // buildings skip this because they never count as destroyed.
        if (!m_IsInvicible && IsDestroyed() != m_UsingDamagedAsset)
        {
            m_AssetsInvalid = true;
        }

        // Clears the flag set by GetContextButtons. It stays true only from a GetContextButtons
        // call until the next Update.
        m_IsShowingContextMenu = false;

        if (m_AssetsInvalid)
        {
            RefreshAssets();
        }
    }

    public virtual float GetContextMenuYOffset()
    {
        if (HasInProgressAction())
        {
            return 0f;
        }
        return 150f;
    }

    /// <summary>
    /// Repair counts as in progress alongside build, upgrade and removal, which blocks removal and
    /// shows the SpeedUp button.
    /// </summary>
    public virtual bool HasInProgressAction()
    {
        return m_BuildState == BuildState.eBuildState_Building || m_BuildState == BuildState.eBuildState_Upgrading || m_BuildState == BuildState.eBuildState_Removing || m_IsBeingRepaired;
    }

    public virtual bool HasFinishedAction()
    {
        return (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || 
                m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest ||
                m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest);
    }

    /// <summary>
    /// Advances the build, upgrade or removal timer on the integer game-time clock. isGathering
    /// pauses the timer. The timestamp still advances during a pause, so paused time is dropped
    /// rather than counted later. Example: last update 100, now 130 while paused leaves elapsed
    /// unchanged and sets last update to 130.
    /// </summary>
    private void ProcessBuildState()
    {
        bool isGathering = false;
        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest ||
            m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest ||
            m_BuildState == BuildState.eBuildState_Building ||
            m_BuildState == BuildState.eBuildState_Upgrading ||
            m_BuildState == BuildState.eBuildState_Removing)
        {
            // Gathering at the fire pauses every timed state and forgets that a builder had
            // arrived. When the gathering ends, a builder must reach the site again before time
            // counts.
            if (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
            {
                isGathering = true;
                m_ABuilderHasArrived = false;
            }
            else if (!m_ABuilderHasArrived)
            {
                //check if a builder is waiting at the site.
                for (int i = 0; i < m_Builders.Count; i++)
                {
                    if (m_Builders[i].IsAtAllocatedBuilding())
                    {
                        m_ABuilderHasArrived = true;
                        break;
                    }
                }

                // Until at least one allocated builder is at the building, time does not count.
                // Once one arrives the flag stays set, so builders may leave without pausing the
                // work.
                if (!m_ABuilderHasArrived)
                {
                    isGathering = true;
                }
            }
        }
        switch (m_BuildState)
        {
            case BuildState.eBuildState_NotPlaced:
            {
                break;
            }
            case BuildState.eBuildState_Building:
            {
                EconomyLevelData elevDataCur = GetEconomyData();
                EconomyLevelData elevDataBuild = GetEconomyDataBuildTargetLevel();

                // A negative timestamp means the timer has not started, so counting begins from
                // now rather than from time 0.
                if (m_LastBuildUpdateTime < 0)
                {
                    m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
                }

                int timeDiff = PlayerProfile.Instance().GetGameTime() - m_LastBuildUpdateTime;
                if (timeDiff > 0)
                {
                    if (!isGathering)
                    {
                        m_BuildStateTimeElapsed += timeDiff;
                    }
                    m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
                }

                // The required time comes from the target level's entry, or the current level's
                // when the target has none. It is 0 when neither exists.
                int buildTimeReq = 0;
                if (elevDataBuild != null)
                {
                    buildTimeReq = elevDataBuild.m_BuildTimeSeconds;
                }
                else if (elevDataCur != null)
                {
                    buildTimeReq = elevDataCur.m_BuildTimeSeconds;
                }

                if (GameCheats.BYPASS_BUILD_TIMES)
                {
                    buildTimeReq = 0;
                }

                // When elapsed time reaches the requirement, the building waits for the player to
                // harvest. A saved SpeedUp jump or a long absence reaches this in one tick.
                if (m_BuildStateTimeElapsed >= buildTimeReq)
                {
                    //Just the 'right' model
                    m_BuildState = BuildState.eBuildState_BuildCompleteWaitingForHarvest;
                    SaveDataDirty();

                    AddBuildCompleteAlert();

                    //As zero build time can bypass harvest, trigger harvest immediately
                    if (buildTimeReq <= 0)
                    {
                        // With no build time there is nothing to wait for, so the building
                        // completes in the same frame.
                        Harvest();
                    }
                }
                break;
            }
            case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
            {
                break;
            }
            case BuildState.eBuildState_Idle:
            {
                break;
            }
            // Upgrade timing mirrors building, but raises a different alert on completion.
            case BuildState.eBuildState_Upgrading:
            {
                EconomyLevelData elevDataCur = GetEconomyData();
                EconomyLevelData elevDataUpgrade = GetEconomyDataBuildTargetLevel();

                if (m_LastBuildUpdateTime < 0)
                {
                    m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
                }

                int timeDiff = PlayerProfile.Instance().GetGameTime() - m_LastBuildUpdateTime;
                if (timeDiff > 0)
                {
                    if (!isGathering)
                    {
                        m_BuildStateTimeElapsed += timeDiff;
                    }
                    m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
                }

                int upgradeReq = 0;
                if (elevDataUpgrade != null)
                {
                    upgradeReq = elevDataUpgrade.m_BuildTimeSeconds;
                }
                else if (elevDataCur != null)
                {
                    upgradeReq = elevDataCur.m_BuildTimeSeconds;
                }

                if (GameCheats.BYPASS_BUILD_TIMES)
                {
                    upgradeReq = 0;
                }

                // Example: an upgrade needing 600 with 590 elapsed completes on the first tick
                // where at least 10 more un-paused units pass.
                if (m_BuildStateTimeElapsed >= upgradeReq)
                {
                    m_BuildState = BuildState.eBuildState_UpgradeCompleteWaitingForHarvest;
                    SaveDataDirty();

                    GameAlertManager.Instance().AddAlert("Alert_UpgradeComplete", this);

                    //As zero build time can bypass harvest, trigger harvest immediately
                    if (upgradeReq <= 0)
                    {
                        Harvest();
                    }
                }
                break;
            }
            case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
            {
                break;
            }
            // Removal has its own elapsed counter and timestamp, reset when Remove is pressed and
            // saved separately.
            case BuildState.eBuildState_Removing:
            {
                EconomyLevelData elevDataCur = GetEconomyData();

                if (m_LastRemoveUpdateTime < 0)
                {
                    m_LastRemoveUpdateTime = PlayerProfile.Instance().GetGameTime();
                }

                int timeDiff = PlayerProfile.Instance().GetGameTime() - m_LastRemoveUpdateTime;
                if (timeDiff > 0)
                {
                    if (!isGathering)
                    {
                        m_RemoveTimeElaped += timeDiff;
                    }
                    m_LastRemoveUpdateTime = PlayerProfile.Instance().GetGameTime();
                }

                // The removal cheat finishes removal on the next tick regardless of time.
                if (m_RemoveTimeElaped >= elevDataCur.m_RemovalTimeSecs || GameCheats.CAN_REMOVE_ANYTHING)
                {
                    m_BuildState = BuildState.eBuildState_RemoveCompleteWaitingForHarvest;
                    SaveDataDirty();
                }
                break;
            }
            case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Jumps a removal straight to waiting for harvest. Elapsed time is set to the full removal
    /// time so progress reads as finished. The building is deselected if selected so its menu
    /// closes.
    /// </summary>
    public void SpeedUpRemoveBuilding()
    {
        EconomyLevelData elevDataCur = GetEconomyData();
        if (elevDataCur != null)
        {
            m_RemoveTimeElaped = elevDataCur.m_RemovalTimeSecs;
        }
        m_BuildState = BuildState.eBuildState_RemoveCompleteWaitingForHarvest;

        //If we're currently selected, unselect
        if (GameWorld.GetInstance().GetSelectedBuilding() == this)
        {
            GameWorld.GetInstance().CancelCurrentSelection();
        }

        SaveDataDirty();
    }

    /// <summary>
    /// Subclasses may raise a different alert when the first build finishes.
    /// </summary>
    protected virtual void AddBuildCompleteAlert()
    {
        GameAlertManager.Instance().AddAlert("Alert_BuildComplete", this);
    }

    public virtual bool ShowPlotMarkerWhenSelected() {return false;}

    /// <summary>
    /// Shows or hides this building's footprint marker. While dragged, the marker is green-confirm
    /// or red by location validity. When selected, and the subclass asks for it, the marker uses
    /// the confirm colour. Otherwise, while some other building is dragged, the marker shows
    /// whether that building's footprint overlaps this one.
    /// </summary>
    private void UpdatePlotMarkers()
    {
        if (IsBeingDragged())
        {
            Color plotMarkerCol = Color.white;
            if (GetCurrentLocationValid())
            {
                plotMarkerCol = GameConfig.COLOR_CONFIRM;
            }
            else
            {
                plotMarkerCol = Color.red;
            }
            m_PlotMarker.SetState(transform.position, GetGridSize(), plotMarkerCol);
            m_PlotMarker.SetVisible(true);
            m_PlotMarkerVisible = true;
        }
        else if (m_IsSelected && ShowPlotMarkerWhenSelected())
        {
            // The selected marker always uses the confirm colour, because a placed building's
            // location is valid.
            m_PlotMarker.SetState(transform.position, GetGridSize(), GameConfig.COLOR_CONFIRM);
            m_PlotMarker.SetVisible(true);
            m_PlotMarkerVisible = true;
        }
        else
        {
            Building dragging = GameWorld.GetInstance().GetDraggingBuilding();
            if (dragging != null)
            {
                if (!dragging.GetCurrentLocationValid() || m_AutoSell)  //Current location isn't valid so it is intersecting this or an auto-sell building
                {
                    // Passing true skips the auto-sell shortcut in CheckForGridCollision, so an
                    // auto-sell building still reports the overlap and turns orange.
                    bool overlapping = dragging.CheckForGridCollision(transform.position, GetGridSize(), true);
                    if (overlapping)
                    {
                        SetPlotMarkerCollidedWithObject(true);
                    }
                    else
                    {
                        SetPlotMarkerCollidedWithObject(false);
                    }
                }
                else
                {
                    SetPlotMarkerCollidedWithObject(false);
                }
            }
            else if (m_PlotMarkerVisible)
            {
                // With nothing dragged, any visible marker is hidden.
                m_PlotMarker.SetVisible(false);
                SetPlotMarkerCollidedWithObject(false);
            }
        }
    }

    /// <summary>
    /// Records whether a dragged building overlaps this one and updates the marker to match. The
    /// update runs when the flag differs from the stored value. A building that is itself being
    /// dragged keeps the validity colour from UpdatePlotMarkers. Otherwise an overlapping auto-sell
    /// building turns orange, any other turns red, and a cleared overlap hides the marker.
    /// </summary>
    public void SetPlotMarkerCollidedWithObject(bool collided)
    {
        if (m_PlotMarkerCollided != collided ||
            (!m_PlotMarkerVisible && m_PlotMarkerVisible))
        {
            m_PlotMarkerCollided = collided;
            //If we're being dragged/selected and not colliding we want to keep showing this colour
            if (!IsBeingDragged())
            {
                if (collided)
                {
                    if (m_AutoSell)
                    {
                        m_PlotMarker.SetState(transform.position, GetGridSize(), new Color(1f, 0.4f, 0f));//Orange
                    }
                    else
                    {
                        m_PlotMarker.SetState(transform.position, GetGridSize(), Color.red);
                    }
                    m_PlotMarker.SetVisible(true);
                    m_PlotMarkerVisible = true;
                }
                else
                {
                    m_PlotMarkerVisible = false;
                    m_PlotMarker.SetVisible(false);
                }
            }
        }
    }

    public bool GetCurrentLocationValid()
    {
        return m_CurrentLocationValid;
    }

    /// <summary>
    /// True both for a new building that has never been placed and for a placed one being moved.
    /// </summary>
    public bool IsBeingDragged()
    {
        return !m_PlacementConfirmed || m_BeingMoved;
    }

    public bool HasBeenPlaced()
    {
        return m_PlacementConfirmed;
    }

    public bool CanBeMoved()
    {
        if (GameCheats.CAN_MOVE_ANYTHING)
        {
            return true;
        }
        return m_CanBeMoved;
    }

    public bool CanBePlacedAnywhere()
    {
        return m_CanBuildAnywhere || GameCheats.CAN_BUILD_ANYWHERE;
    }

    /// <summary>
    /// A destroyed building produces nothing. Neither does any building while everyone is gathering
    /// at the fire.
    /// </summary>
    public virtual bool IsProductionEnabled()
    {
        return !IsDestroyed() && (CampFire.GetInstance() == null || !CampFire.GetInstance().IsGatherAtFireEnabled());
    }

    public virtual bool CanBeSelected()
    {
        if (GameCheats.CAN_SELECT_ANYTHING)
        {
            return true;
        }
        return m_CanBeSelected;
    }

    /// <summary>
    /// Handles dragging input each frame until the building is placed or the move ends. While a
    /// spend request from ConfirmPlacement is pending, it does nothing, so release cannot trigger a
    /// second purchase. When no touch is held, the current spot decides the outcome. While
    /// touching, the building follows the finger snapped to the grid.
    /// </summary>
    public void UpdatePlacementMode()
    {
        if (m_AwaitingPlacementConfirmation)
        {
            return;
        }

        TouchData[] touches = CameraController.GetInstance().GetTouchData();
        int numTouches = CameraController.GetInstance().GetNumTouches();

        // Placement validity is checked every frame, not only on release, so UpdatePlotMarkers can
        // colour the marker live.
        GameWorld.CanPlaceBuildingResult canPlace = GameWorld.GetInstance().CanPlaceBuilding(this);

        bool canPlaceBool = canPlace == GameWorld.CanPlaceBuildingResult.eCanPlace;
        m_CurrentLocationValid = canPlaceBool;

        // No touches means the finger has lifted, so the building is either placed or rejected
        // here.
        if (numTouches <= 0)
        {
            if (canPlaceBool)
            {
                // A new building at a valid spot starts the purchase. A moved building simply ends
                // its move.
                if (!m_PlacementConfirmed)
                {
                    ConfirmPlacement();
                    AnalyticsEvent eventObject = new AnalyticsEvent("uiInteraction");
                    eventObject.SetParameter("UIAction", "DragRelease");
                    eventObject.SetParameter("UILocation", GetDatabaseID());
                    eventObject.SetParameter("UIType", "ConfirmBuildingPlacementSuccess");
                    eventObject.SetParameter("UIName", "PlaceBuilding");
                    Analytics.Instance().RecordEvent(eventObject);
                }
                else if (m_BeingMoved)
                {
                    // Clearing m_BeingMoved first means OnBuildingMoved's save records the new
                    // position, not the pre-move one.
                    m_BeingMoved = false;
                    OnBuildingMoved();
                    AnalyticsEvent eventObject = new AnalyticsEvent("uiInteraction");
                    eventObject.SetParameter("UIAction", "DragRelease");
                    eventObject.SetParameter("UILocation", GetDatabaseID());
                    eventObject.SetParameter("UIType", "MoveBuildingSuccess");
                    eventObject.SetParameter("UIName", "MoveBuilding");
                    Analytics.Instance().RecordEvent(eventObject);
                }
            }
            else
            {
                // A failed drop is recorded to analytics, split by whether it was a new placement
                // or a move.
                if (!m_PlacementConfirmed)
                {
                    AnalyticsEvent eventObject = new AnalyticsEvent("uiInteraction");
                    eventObject.SetParameter("UIAction", "DragRelease");
                    eventObject.SetParameter("UILocation", GetDatabaseID());
                    eventObject.SetParameter("UIType", "ConfirmBuildingPlacementFailure");
                    eventObject.SetParameter("UIName", "PlaceBuildingFail");
                    Analytics.Instance().RecordEvent(eventObject);
                }
                else
                {
                    AnalyticsEvent eventObject = new AnalyticsEvent("uiInteraction");
                    eventObject.SetParameter("UIAction", "DragRelease");
                    eventObject.SetParameter("UILocation", GetDatabaseID());
                    eventObject.SetParameter("UIType", "MoveBuildingFailure");
                    eventObject.SetParameter("UIName", "MoveBuildingFail");
                    Analytics.Instance().RecordEvent(eventObject);
                }

                // The reason text appears only on the frame the first touch is released, so it is
                // not repeated every frame the building sits on a bad spot.
                if (touches [0].releaseThisFrame)
                {
                    switch (canPlace)
                    {
                    case GameWorld.CanPlaceBuildingResult.eCanPlace:
                        {
                            break;
                        }
                    case GameWorld.CanPlaceBuildingResult.eGroundNotFlat:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingNotFlat", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }
                    case GameWorld.CanPlaceBuildingResult.eOutOfBounds:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOutOfBounds", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }

                    case GameWorld.CanPlaceBuildingResult.eOccupiedSpace:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOccupiedSpace", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }

                    case GameWorld.CanPlaceBuildingResult.eUnknown:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingUnknown", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }
                    }
                }

                // A moved building snaps back to its old spot. A new building stays where it was
                // dropped, flagged invalid, so the player can pick it up again.
                bool cancel = false;
                if (m_PlacementConfirmed)
                {
                    cancel = true;
                }
                else
                {
                    m_PlacedInInvalidLocation = true;
                }
                if (cancel)
                {
                    CancelPlacement();
                }
            }
        }
        else
        {
            // For a new building left on an invalid spot, the next touch decides what happens.
            // Touching the building resumes the drag. Touching anywhere else cancels the purchase,
            // which removes the never-placed building.
            if (m_PlacedInInvalidLocation)
            {
                //If the first touch has become picked this may mean the input has swapped around to placing the building
                // Don't cancel placement so player can pinch to zoom out
                Building pickedBuilding = CameraController.GetInstance().RayCastPick((Vector2)touches[0].position);
                if (pickedBuilding == this)
                {
                    m_PlacedInInvalidLocation = false;
                }
                else
                {
                    switch (canPlace)
                    {
                    case GameWorld.CanPlaceBuildingResult.eCanPlace:
                        {
                            break;
                        }
                    case GameWorld.CanPlaceBuildingResult.eGroundNotFlat:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingNotFlat", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }

                    case GameWorld.CanPlaceBuildingResult.eOutOfBounds:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOutOfBounds", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }
                    case GameWorld.CanPlaceBuildingResult.eOccupiedSpace:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOccupiedSpace", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }

                    case GameWorld.CanPlaceBuildingResult.eUnknown:
                        {
                            MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingUnknown", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
                            break;
                        }
                    }
                    CancelPlacement();
                }
            }

            // Invalid buildings do not follow the finger until the player touches them again.
            if (!m_PlacedInInvalidLocation)
            {
                // The camera's drag offset keeps the building from sitting under the finger. The
                // terrain point under the shifted touch becomes the new position.
                Vector3 pos = GameWorld.GetInstance().GetTerrainPosUnderTouch((Vector2)touches [0].position + (Vector2)CameraController.GetInstance().GetBuildingScreenSpaceDragOffset());

                // Snapping aligns the footprint to grid units; see SnapToGrid.
                pos = SnapToGrid(pos, m_GridSize);
                transform.position = pos;
            }
        }
    }

    public bool IsPlacedInInvalidLocation() { return m_PlacedInInvalidLocation; }

    /// <summary>
    /// Called after a move or placement lands. The put-down sound plays only for player-placed
    /// buildings. The broadcast event lets auto-sell buildings under the new footprint sell
    /// themselves. Visit markers are cleared because their world positions changed.
    /// </summary>
    public virtual void OnBuildingMoved()
    {
        if (m_WasPlacedByPlayer)
        {
            AudioManager.Instance().PlaySFX("SFX_Putdown", 1f, false);
        }
        EventManager.Instance().TriggerEvent("bmove", (object)this);
        m_AIVisitMarkersFree.Clear();
        SaveDataDirty();
    }

    /// <summary>
    /// Starts buying a newly placed building. The waiting flag blocks further placement input until
    /// the economy calls back. Tech tree prerequisites are checked first. A resource shortage is
    /// not rejected here; SpendResources decides it and then calls OnBuildConfirmed or
    /// OnBuildCanceled. Any other prerequisite failure shows its explanation and cancels at once.
    /// </summary>
    public void ConfirmPlacement()
    {
        m_AwaitingPlacementConfirmation = true;
        EconomyLevelData elevData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level);
        m_PlacementFailureReason = new TechTree.PreReqFailure();
        // The failure reason is kept in a field so OnBuildCanceled can decide later whether to
        // show it.
        if (!TechTree.Instance().IsBuildingAvailbleForPurchase(elevData, ref m_PlacementFailureReason) && m_PlacementFailureReason.GetReason() != TechTree.PreReqFailure.Reason.eNotEnoughResource)
        {
            MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, m_PlacementFailureReason.GetExplanation(), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
            CancelPlacement();
            return;
        }

        // An empty bundle makes the build free under the cheat.
        ResourceBundle cost = new ResourceBundle();
        if (!GameCheats.BUILD_MENU_IS_FREE)
        {
            cost.PopulateFromEconomy(elevData, true);
        }
        Economy.Instance().SpendResources(cost, OnBuildConfirmed, OnBuildCanceled);
        OnBuildingMoved();
        TriggerScalePop();
        SaveDataDirty();
    }

    /// <summary>
    /// Purchase succeeded: the building is now placed and starts its level-1 build. Builders are
    /// allocated by the level-1 entry's people cost, and the timer waits until one arrives. Under
    /// the free-build cheat no builders are allocated.
    /// </summary>
    public void OnBuildConfirmed()
    {
        m_AwaitingPlacementConfirmation = false;
        m_PlacementConfirmed = true;
        OnBuildingMoved();

        StartBuild();

        if (!GameCheats.BUILD_MENU_IS_FREE)
        {
            EconomyLevelData elevData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, 1);
            m_Builders.AddRange(GameWorld.GetInstance().GetPeopleManager().AllocatePeople(elevData.m_BuildCostPeople, this, PeopleManager.Person.BuildingAllocationReason.eBuildOrUpgrade));
            m_ABuilderHasArrived = false;
        }
        SaveDataDirty();
    }

    /// <summary>
    /// Purchase refused. The stored prerequisite explanation is shown unless the reason was a
    /// resource shortage. CancelPlacement then removes the unplaced building.
    /// </summary>
    public void OnBuildCanceled()
    {
        if (m_PlacementFailureReason.GetReason() != TechTree.PreReqFailure.Reason.eNotEnoughResource)
        {
            MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, m_PlacementFailureReason.GetExplanation(), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
        }
        CancelPlacement();
        SaveDataDirty();
    }

    /// <summary>
    /// Puts the building into its first build. The elapsed time is set to 0 and the timestamp to
    /// now, so the timer starts fresh. The tech tree is told a building of this ID now exists.
    /// SetLevel(1) refreshes HP and database values only if the level was not already 1.
    /// </summary>
    public void StartBuild ()
    {
        m_AwaitingPlacementConfirmation = false;
        m_BuildState = BuildState.eBuildState_Building;
        StatsManager.Instance().AddToStat("BuildingPurchased", 1f, null);
        m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
        m_BuildStateTimeElapsed = 0;
        TechTree.Instance().OnCreateBuilding(m_DatabaseID);
        // The target level is set after SetLevel so the build timer and assets read the level-1
        // entry.
        SetLevel(1);
        m_BuildTargetLevel = 1;
        m_AssetsInvalid = true;
        SaveDataDirty();
    }

    /// <summary>
    /// Starts an upgrade toward the given level. The next-level entry must exist, or nothing
    /// happens. Its people cost decides how many are allocated, whatever level is passed. Builders
    /// are added to any already assigned, and the timer waits for one to arrive.
    /// </summary>
    public void StartUpgrade (int level)
    {
        EconomyLevelData elevData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level + 1);
        if (elevData != null)
        {
            SaveDataDirty();
            m_BuildState = BuildState.eBuildState_Upgrading;
            m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
            m_BuildStateTimeElapsed = 0;
            m_BuildTargetLevel = level;
            m_AssetsInvalid = true;

            m_ABuilderHasArrived = false;
            m_Builders.AddRange(GameWorld.GetInstance().GetPeopleManager().AllocatePeople(elevData.m_BuildCostPeople, this, PeopleManager.Person.BuildingAllocationReason.eBuildOrUpgrade));
        }
    }

    public void CancelPlacement()
    {
        // A building that stays clears the waiting flag first, so a late callback cannot leave it
        // stuck without input. A building that was never placed is removed from the world and
        // keeps the flag, so its Update this frame cannot drop it again; a moved building snaps
        // back to where it was picked up.
        m_AwaitingPlacementConfirmation = !m_PlacementConfirmed;
        if (!m_PlacementConfirmed)
        {
            GameWorld.GetInstance().RemoveBuilding(this);
        }
        else if (m_BeingMoved)
        {
            m_BeingMoved = false;
            transform.position = m_PreMovePosition;
        }
        SaveDataDirty();
    }

    /// <summary>
    /// Rebuilds the visible model from the database. During build and upgrade states it uses the
    /// target level's under-construction asset when one exists. Otherwise it uses the season's
    /// prefab, falling back to AssetPrefab. A seasonal material replaces materials whose names
    /// start with Mat_Build. Tints mark an unplaced silhouette or a destroyed building. Shadow
    /// children get a shared material, and nav-mesh obstacles carve. Leaving construction hands the
    /// old model to Update to shrink while the new one scales in.
    /// </summary>
    public void RefreshAssets()
    {
        // The new model may carry different visit markers, so the pool is rebuilt on next use.
        m_AIVisitMarkersFree.Clear();
        SaveDataDirty();

        m_UsingSilhouetteAsset = false;
        //if we're  building we want to use the level we're currently building. 
        //otherwise we want to render the final built form
        string assetPrefabPath = string.Empty;
        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest ||
            m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest || 
            m_BuildState == BuildState.eBuildState_Building ||
            m_BuildState == BuildState.eBuildState_Upgrading)
        {
            // Construction assets are looked up at the target level, because that is the form
            // being built.
            assetPrefabPath = (string)GetDatabaseObjectProperty("UnderConstructionAsset", m_BuildTargetLevel) ?? string.Empty;
            if (assetPrefabPath != null && assetPrefabPath.Length > 0)
            {
                m_UsingUnderConstructionAsset = true;
                //If asset is already being scaled out, then destroy it now
                if (m_UnderConstructionAssetToRemove)
                {
                    Object.Destroy(m_UnderConstructionAssetToRemove);
                    m_UnderConstructionAssetToRemove = null;
                }
            }
        }
        else
        {
            // When construction ends, the construction model is not destroyed. Update shrinks it,
            // and the new model starts at scale 0.
            if (m_UsingUnderConstructionAsset)
            {
                //Scale everything currently using the under construction asset down to zero
                m_UnderConstructionAssetToRemove = m_RenderAsset;
                m_ScaleInModifier = 0f;
            }
            m_UsingUnderConstructionAsset = false;
        }
        if (m_RenderAsset != null)
        {
            // The model handed to the shrink step must survive, so it is only dropped from
            // m_RenderAsset, not destroyed.
            if (m_RenderAsset != m_UnderConstructionAssetToRemove)
            {
                Object.Destroy(m_RenderAsset);
            }
            m_RenderAsset = null;
            m_RenderAssetEnabled = false;
        }
        // An empty path here means no construction asset applies, so the seasonal or default
        // prefab is chosen.
        if (assetPrefabPath.Length <= 0)
        {
            switch (WeatherManager.Instance().GetCurrentSeason())
            {
                case WeatherManager.Season.eSummer:
                {
                    assetPrefabPath = GetDatabaseObjectString("AssetPrefabSummer");
                    break;
                }
                case WeatherManager.Season.eWinter:
                {
                    assetPrefabPath = GetDatabaseObjectString("AssetPrefabWinter");
                    break;
                }
                case WeatherManager.Season.eSpring:
                {
                    assetPrefabPath = GetDatabaseObjectString("AssetPrefabSpring");
                    break;
                }
                case WeatherManager.Season.eAutumn:
                {
                    assetPrefabPath = GetDatabaseObjectString("AssetPrefabAutumn");
                    break;
                }
            }

            //Use default summer if no other season prefab is defined
            if (assetPrefabPath.Length <= 0)
            {
                assetPrefabPath = GetDatabaseObjectProperty("AssetPrefab").ToString();
            }

            // The season is stored only on this path. ProcessAssetsState compares it each frame to
            // detect a season change.
            m_AssetsSeason = WeatherManager.Instance().GetCurrentSeason();
        }

        // Materials follow the same season lookup with a plain Material fallback, independent of
        // the prefab choice.
        string materialPath = string.Empty;

        switch (WeatherManager.Instance().GetCurrentSeason())
        {
            case WeatherManager.Season.eSummer:
            {
                materialPath = GetDatabaseObjectString("MaterialSummer");
                break;
            }
            case WeatherManager.Season.eWinter:
            {
                materialPath = GetDatabaseObjectString("MaterialWinter");
                break;
            }
            case WeatherManager.Season.eSpring:
            {
                materialPath = GetDatabaseObjectString("MaterialSpring");
                break;
            }
            case WeatherManager.Season.eAutumn:
            {
                materialPath = GetDatabaseObjectString("MaterialAutumn");
                break;
            }
        }

        //Use default summer if no other season material is defined
        if (materialPath.Length <= 0)
        {
            materialPath = GetDatabaseObjectString("Material");
        }

        Material mat = null;
        if (materialPath.Length > 0)
        {
            mat = Resources.Load(materialPath) as Material;
        }

        // Recorded so ProcessAssetsState can tell when destroyed status no longer matches the tint
        // applied here.
        m_UsingDamagedAsset = IsDestroyed();
        GameObject prefab = (GameObject)PlatformUtils.LoadResource(assetPrefabPath, typeof(GameObject));

        if (prefab != null)
        {
            m_RenderAsset = GameObject.Instantiate(prefab, new Vector3(), Quaternion.identity) as GameObject;
            m_RenderAssetEnabled = true;
            m_AssetDefaultScale = m_RenderAsset.transform.localScale;
        }
        if (m_RenderAsset != null)
        {
            m_RenderAsset.transform.parent = transform;
            m_RenderAsset.transform.localPosition = new Vector3();

            // A new instance starts unrotated, so the saved Y rotation is applied again.
            SetAssetRotation(m_AssetRotationY);

            Renderer[] renderers = m_RenderAsset.GetComponentsInChildren<Renderer>();

            // An unplaced building is drawn as a dark silhouette. ProcessAssetsState rebuilds it
            // once placement is confirmed.
            if (m_PlacementConfirmed == false)
            {
                m_UsingSilhouetteAsset = true;
                for (int i = 0; i < renderers.Length; ++i)
                {
                    // Renderer.material gives each renderer its own material copy, so the tint
                    // affects this building only.
                    renderers[i].material.SetColor("_Color", new Color(0.2f, 0.1f, 0.1f));
                }
            }
            else if (m_UsingDamagedAsset)
            {
                for (int i = 0; i < renderers.Length; ++i)
                {
                    renderers[i].material.SetColor("_Color", new Color(0.3f, 0.2f, 0.2f));
                }
            }
            if (mat != null)
            {
                for (int i = 0; i < renderers.Length; ++i)
                {
                    // Unity names material copies with an instance suffix, so StartsWith still
                    // matches the base name. Only these build materials take the seasonal
                    // material.
                    if (renderers[i].material.name.StartsWith("Mat_Build"))
                    {
                        renderers[i].material = mat;
                    }
                }
            }

            // Any child whose name contains "Shadow" uses the shared shadow material, loaded once
            // for all buildings.
            for (int i = 0; i < renderers.Length; ++i)
            {
                if (renderers[i].gameObject.name.Contains("Shadow"))
                {
                    if (s_ShadowMat == null)
                    {
                        s_ShadowMat = Resources.Load("BuildingMaterials/Mat_ShadowPlane") as Material;
                    }
                    renderers[i].material = s_ShadowMat;
                }
            }
            
            // Carving cuts the footprint out of the navigation mesh so characters walk around the
            // building.
            NavMeshObstacle[] navMeshObstacles = m_RenderAsset.GetComponentsInChildren<NavMeshObstacle>();
            for (int i = 0; i < navMeshObstacles.Length; ++i)
            {
                navMeshObstacles[i].carving = true;
            }
        }

        m_AssetsInvalid = false;
    }

    /// <summary>
    /// Assigns a layer to an object and all its descendants, depth first. A null object or child is
    /// skipped.
    /// </summary>
    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    public virtual bool HasHarvestAction()
    {
        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
        {
            return true;
        }
        if (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
        {
            return true;
        }
        if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
        {
            return true;
        }
        return false;
    }
    public virtual string GetHarvestAction() {
        return string.Empty;
    }

    public bool HasUpgradeAction()
    {
        return m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest;
    }

    /// <summary>
    /// Opens the economy's speed-up flow for the running task. It passes the completion callback,
    /// the function giving time left and a label. Repair takes priority over any build state.
    /// Returns false when nothing is in progress.
    /// </summary>
    public virtual bool SpeedUpCurrentTask()
    {
        SaveDataDirty();
        if (HasInProgressAction())
        {
            if (m_IsBeingRepaired)
            {
                Economy.Instance().SpeedUpTask(CompleteRepair, GetRepairTimeLeft, "SpeedUpRepair");
                return true;
            }
            else
            {
                switch (m_BuildState)
                {
                case BuildState.eBuildState_Building:
                    {
                        Economy.Instance().SpeedUpTask(ConfirmSpeedUpBuild, GetBuildTimeLeft, "SpeedUpBuilding");
                        return true;
                    }
                case BuildState.eBuildState_Upgrading:
                    {
                        Economy.Instance().SpeedUpTask(ConfirmSpeedUpBuild, GetUpgradeTimeLeft, "SpeedUpUpgrade");
                        return true;
                    }
                case BuildState.eBuildState_Removing:
                    {
                        Economy.Instance().SpeedUpTask(SpeedUpRemoveBuilding, GetRemovalTimeLeft, "SpeedUpRemoval");
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Plays the placement effect before removal so it spawns at the building's position.
    /// </summary>
    public virtual void RemoveBuilding()
    {
        TriggerPlacementVFX();
        GameWorld.GetInstance().RemoveBuilding(this);
    }

    /// <summary>
    /// An auto-sell building sells itself when another building lands with a footprint overlapping
    /// it. The event passes the moved building. Its own moves and non-building payloads are
    /// ignored.
    /// </summary>
    void OnBuildingMovedEvent(object o = null)
    {
        if (o != null)
        {
            Building movedBuilding = o as Building;
            if (movedBuilding != null &&
                movedBuilding != this &&
                m_AutoSell &&
                movedBuilding.CheckForGridCollision(transform.position, GetGridSize()))
            {
                SellBuilding();
            }
        }
    }

    /// <summary>
    /// Refunds part of the level's coin cost and removes the building. The setting is used directly
    /// as a multiplier, and the result is rounded up: cost 25 at 0.5 gives 12.5, refunded as 13
    /// coins.
    /// </summary>
    public virtual void SellBuilding()
    {
        float refundMult = SettingsDatabase.Instance().GetFloatSetting("SELL_BUILDING_REFUND_PERCENTAGE");
        int elevCost = GetEconomyData().m_BuildCostCoins;
        int coins = Mathf.CeilToInt(elevCost * refundMult);
        // A refund of 0 shows no message, but the building is still removed.
        if (coins > 0f)
        {
            Economy.Instance().Coins += coins;
            string template = DictionaryManager.Instance().GetDictionary().GetPhrase("BuildingAutoSellFloatAway");
            string building = DictionaryManager.Instance().GetDictionary().GetPhrase(GetNameTag());
            string formatted = string.Format(template, coins, building);
            MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, formatted, MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
        }
        RemoveBuilding();
    }

    /// <summary>
    /// Adds 364 days of seconds (31,449,600) to elapsed time, which exceeds any normal requirement.
    /// The state change happens on the next ProcessBuildState tick, not here. A non-zero
    /// requirement then leads to the waiting-for-harvest state and its alert.
    /// </summary>
    public void ConfirmSpeedUpBuild()
    {
        m_BuildStateTimeElapsed += 86400 * 364;

        //If we're currently selected, unselect
        if (GameWorld.GetInstance().GetSelectedBuilding() == this)
        {
            GameWorld.GetInstance().CancelCurrentSelection();
        }
    }

    public void CompleteUpgrade()
    {
        CompleteBuild();
    }

    /// <summary>
    /// Finishes a build or upgrade. For player-placed buildings it plays the effect, raises the
    /// first-build event or upgrade stat, logs well-being and awards XP, all while the building
    /// still reports its previous level. It then goes idle, takes the target level, informs the
    /// tech tree, releases all builders and restores full HP.
    /// </summary>
    public void CompleteBuild()
    {
        // Buildings not placed by the player skip effects, stats and XP but still change level.
        if (m_WasPlacedByPlayer)
        {
            TriggerPlacementVFX();
            if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
            {
                EventManager.Instance().TriggerEvent("bldcmplt", m_DatabaseID);
            }

            if (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_Upgrading)
            {
                StatsManager.Instance().AddToStat("UpgradeComplete", 1f, this);
            }

            StatsManager.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eBuildingUpgradeComplete);

            Economy.Instance().AwardXpForBuilding(this);
        }
        m_BuildState = BuildState.eBuildState_Idle;
        m_AssetsInvalid = true;
        // SetLevel also takes the new level's maximum HP.
        SetLevel(m_BuildTargetLevel);
        TechTree.Instance().OnBuildingSetLevel(m_DatabaseID, m_Level);

        for (int i = 0; i < m_Builders.Count; i++)
        {
            m_Builders[i].DeAllocate();
        }
        m_Builders.Clear();

        // CompleteRepair sets HP to the new level's maximum and releases any repair people. Its
        // repair stat counts only when repair people were assigned.
        CompleteRepair();

        SaveDataDirty();
    }

    /// <summary>
    /// Fills a harvest bubble for finished build, upgrade or removal states. For other states only
    /// the background is refreshed.
    /// </summary>
    public virtual void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
    {
        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
        {
            item.m_Icon.SetTexture("SVG/PNG/IconBuildingComplete.png", false);
            if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
            {
                item.m_Label.SetTextTag("BuildCompleteContextLabel");
            }
            else
            {
                item.m_Label.SetTextTag("UpgradeCompleteContextLabel");
            }
            item.m_Number.SetText(string.Empty);
        }
        else if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
        {
            item.m_Icon.SetTexture("IconBuildingComplete.png", false);
            item.m_Label.SetTextTag("RemovalCompleteContextLabel");
            item.m_Number.SetText(string.Empty);
        }
        item.RefreshBG();
    }

    /// <summary>
    /// Fills a progress bar for build, upgrade, removal or repair. The fill is 1 minus time left
    /// over total, clamped to 0..1: total 600 with 150 elapsed gives 450 left and a fill of 0.25.
    /// Returns false when no timed action is running, so the caller can hide the bar.
    /// </summary>
    public virtual bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
    {
        if (m_BuildState == BuildState.eBuildState_Building || m_BuildState == BuildState.eBuildState_Upgrading)
        {
            EconomyLevelData elevDataCur = GetEconomyData();
            EconomyLevelData elevDataBuild = GetEconomyDataBuildTargetLevel();

            int timeElapsed = m_BuildStateTimeElapsed;
            int timeTotal = 0;
            if (elevDataBuild != null)
            {
                timeTotal = elevDataBuild.m_BuildTimeSeconds;
            }
            else if (elevDataCur != null)
            {
                timeTotal = elevDataCur.m_BuildTimeSeconds;
            }
            int timeLeft = timeTotal - timeElapsed;
            if (timeLeft < 0)
            {
                timeLeft = 0;
            }

            // Time left is clamped at 0 for builds before the fraction is taken, so the bar tops
            // out at full.
            float scale = 1f - (float)timeLeft / (float)timeTotal;
            scale = Mathf.Clamp(scale, 0f, 1f);

            bar.m_BarAnimationScaleNull.SetScale(new Vector4(scale, 1f, 1f, 1f));

            bar.m_Icon.SetTexture("SVG/PNG/HUDIcon_DamagedBuilding.png", false);
            bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            return true;
        }
        else if (m_BuildState == BuildState.eBuildState_Removing)
        {
            EconomyLevelData elevDataCur = GetEconomyData();

            int timeElapsed = m_RemoveTimeElaped;
            int timeTotal = elevDataCur.m_RemovalTimeSecs;
            int timeLeft = timeTotal - timeElapsed;

            // Removal time left is not clamped here, but Clamp01 still limits the fill to full.
            float scale = 1f - (float)timeLeft / (float)timeTotal;
            scale = Mathf.Clamp01(scale);

            bar.m_BarAnimationScaleNull.SetScale(new Vector4(scale, 1f, 1f, 1f));

            Economy.Instance().SetHUDResourceIcon(bar.m_Icon, elevDataCur.m_RemovalTool);
            bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            return true;
        }
        else if (m_IsBeingRepaired)
	    {
            int timeElapsed = m_RepairTimeElapsed;
            int timeTotal = m_RepairTime;
            int timeLeft = timeTotal - timeElapsed;

            float scale = 1f - (float)timeLeft / (float)timeTotal;
            scale = Mathf.Clamp01(scale);

            bar.m_BarAnimationScaleNull.SetScale(new Vector4(scale, 1f, 1f, 1f));

            bar.m_Icon.SetTexture("SVG/PNG/HUDIcon_DamagedBuilding.png", false);
            bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Collects a finished action. A finished build or upgrade pops the model and completes. A
    /// finished removal removes the building. Returns whether anything was collected.
    /// </summary>
    public virtual bool Harvest()
    {
        SaveDataDirty();

        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
        {
            TriggerScalePop();

            CompleteBuild();

            return true;
        }
        else if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
        {
            RemoveBuilding();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing for invincible buildings. A repair already running offers a speed-up; otherwise
    /// the repair menu opens.
    /// </summary>
    public void AttemptRepair()
    {
        SaveDataDirty();
        if (IsInvicible())
        {
            return;
        }

        if (m_IsBeingRepaired)
        {
            //Present speed up
            Economy.Instance().SpeedUpTask(CompleteRepair, GetRepairTimeLeft, "SpeedUpRepair");
        }
        else
        {
            //Instantiate repair screen
            MenuLayerHUDRepair.ShowMenu(this);
        }
    }

    /// <summary>
    /// Stores the current position so CancelPlacement can snap back and GetSavePos can save the old
    /// spot mid-drag.
    /// </summary>
    public void StartMoveDrag()
    {
        m_BeingMoved = true;
        m_PreMovePosition = transform.position;
        AudioManager.Instance().PlaySFX("SFX_Pickup", 1f, false);
    }

    /// <summary>
    /// Every state change funnels through here so the cached save record is rebuilt and an
    /// auto-save is requested.
    /// </summary>
    private void SaveDataDirty()
    {
        GameWorld.GetInstance().RequestAutoSave();
        m_SaveDataDirty = true;
    }

    /// <summary>
    /// Returns the save record. The base fields are rebuilt only when the data is dirty, or on
    /// first call, and are otherwise reused. The subclass Serialize hook runs on every call against
    /// that same cached object, so it must overwrite its keys rather than add to a list.
    /// </summary>
    public JObject Serialize()
    {
        if (m_JSONObject == null || m_SaveDataDirty)
        {
            m_SaveDataDirty = false;

            m_JSONObject = new JObject();

            // Keys are passed through SaveGameFormat.GetOptimisedID. DeSerialize reads them back
            // with the plain names through SaveGameFormat.GetProperty.
            m_JSONObject[SaveGameFormat.GetOptimisedID("DatabaseID")] = GetDatabaseID();

            // Only X and Z are saved, so height comes from placement on load.
            Vector3 savePos = GetSavePos();
            m_JSONObject[SaveGameFormat.GetOptimisedID("XPos")] = savePos.x;
            m_JSONObject[SaveGameFormat.GetOptimisedID("ZPos")] = savePos.z;
            m_JSONObject[SaveGameFormat.GetOptimisedID("level")] = m_Level;
            m_JSONObject[SaveGameFormat.GetOptimisedID("PlacementConfirmed")] = m_PlacementConfirmed;
            m_JSONObject[SaveGameFormat.GetOptimisedID("BuildState")] = GetBuildStateID(m_BuildState);
            m_JSONObject[SaveGameFormat.GetOptimisedID("BuildTargetLevel")] = m_BuildTargetLevel;
            m_JSONObject[SaveGameFormat.GetOptimisedID("AssetRotationY")] = m_AssetRotationY;
            m_JSONObject[SaveGameFormat.GetOptimisedID("hp")] = m_HP;

            // People are saved by ID. DeSerialize re-allocates them to this building by the same
            // IDs.
            JArray buildersList = new JArray();
            for (int j = 0; j < m_Builders.Count; j++)
            {
                buildersList.Add(m_Builders[j].Id);
            }
            m_JSONObject[SaveGameFormat.GetOptimisedID("Builders")] = buildersList;
            m_JSONObject[SaveGameFormat.GetOptimisedID("LastRemoveUpdateTime")] = m_LastRemoveUpdateTime;
            m_JSONObject[SaveGameFormat.GetOptimisedID("RemoveTimeElaped")] = m_RemoveTimeElaped;

            JArray repairPeopleList = new JArray();
            for (int i = 0; i < m_RepairPeople.Count; i++)
            {
                repairPeopleList.Add(m_RepairPeople[i].Id);
            }

            m_JSONObject[SaveGameFormat.GetOptimisedID("RepairPeople")] = repairPeopleList;
            m_JSONObject[SaveGameFormat.GetOptimisedID("IsBeingRepaired")] = m_IsBeingRepaired;
            m_JSONObject[SaveGameFormat.GetOptimisedID("RepairTime")] = m_RepairTime;
            m_JSONObject[SaveGameFormat.GetOptimisedID("RepairStartHP")] = m_RepairStartHP;
            m_JSONObject[SaveGameFormat.GetOptimisedID("LastRepairUpdateTime")] = m_LastRepairUpdateTime;
            m_JSONObject[SaveGameFormat.GetOptimisedID("RepairTimeElapsed")] = m_RepairTimeElapsed;
            m_JSONObject[SaveGameFormat.GetOptimisedID("LastBuildUpdateTime")] = m_LastBuildUpdateTime;
            m_JSONObject[SaveGameFormat.GetOptimisedID("BuildStateTimeElapsed")] = m_BuildStateTimeElapsed;
        }

        Serialize(ref m_JSONObject);

        return m_JSONObject;
    }

    protected virtual void Serialize(ref JObject data)
    {
    }

    /// <summary>
    /// Restores state saved by Serialize. SetDatabaseObject must already have run, because SetLevel
    /// re-reads database properties. Level is applied before HP, since SetLevel resets HP to full.
    /// An unrecognised build state string yields eBuildState_Count, which ProcessBuildState has no
    /// case for. Position and database ID are not read here.
    /// </summary>
    public virtual void DeSerialize(JToken data)
    {
        JToken placementCon = SaveGameFormat.GetProperty(data, "PlacementConfirmed");
        if (placementCon != null)
        {
            m_PlacementConfirmed = (bool)placementCon;
        }

        // A save without a level loads as level 1.
        JToken level = SaveGameFormat.GetProperty(data, "level");
        if (level != null)
        {
            SetLevel((int)level);
        }
        else
        {
            SetLevel(1);
        }

        // Missing HP means full health at the loaded level.
        JToken hp = SaveGameFormat.GetProperty(data, "hp");
        if (hp != null)
        {
            m_HP = (float)hp;
        }
        else
        {
            m_HP = m_MaxHP;
        }

        JToken buildState = SaveGameFormat.GetProperty(data, "BuildState");
        if (buildState != null)
        {
            m_BuildState = GetBuildStateFromID(buildState.ToString());
        }
        else
        {
            m_BuildState = BuildState.eBuildState_Idle;
        }

        JToken buildTargetLevel = SaveGameFormat.GetProperty(data, "BuildTargetLevel");
        if (buildTargetLevel != null)
        {
            m_BuildTargetLevel = (int)buildTargetLevel;
        }

        JToken assetRotationY = SaveGameFormat.GetProperty(data, "AssetRotationY");
        if (assetRotationY != null)
        {
            SetAssetRotation((float)assetRotationY);
        }

        // Saved builders are added to any already in the list and re-allocated for build or
        // upgrade work, even during a removal.
        if (SaveGameFormat.GetProperty(data, "Builders") != null)
        {
            JArray builders = SaveGameFormat.GetProperty(data, "Builders") as JArray;
            for (int i = 0; i < builders.Count; i++)
            {
                PeopleManager.Person pers = GameWorld.GetInstance().GetPeopleManager().GetPersonById((int)builders[i]);
                pers.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eBuildOrUpgrade);
                m_Builders.Add(pers);
            }
        }
        
        if (SaveGameFormat.GetProperty(data, "LastRemoveUpdateTime") != null)
        {
            m_LastRemoveUpdateTime = (int)SaveGameFormat.GetProperty(data, "LastRemoveUpdateTime");
        }
        if (SaveGameFormat.GetProperty(data, "RemoveTimeElaped") != null)
        {
            m_RemoveTimeElaped = (int)SaveGameFormat.GetProperty(data, "RemoveTimeElaped");
        }

        if (SaveGameFormat.GetProperty(data, "RepairPeople") != null)
        {
            // Unlike builders, the repair list is emptied before reloading.
            m_RepairPeople.Clear();
            JArray repairPeople = SaveGameFormat.GetProperty(data, "RepairPeople") as JArray;
            for (int i = 0; i < repairPeople.Count; i++)
            {
                PeopleManager.Person pers = GameWorld.GetInstance().GetPeopleManager().GetPersonById((int)repairPeople[i]);
                pers.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eRepair);
                m_RepairPeople.Add(pers);
            }
        }
        if (SaveGameFormat.GetProperty(data, "IsBeingRepaired") != null)
        {
            m_IsBeingRepaired = (bool)SaveGameFormat.GetProperty(data, "IsBeingRepaired");
        }
        if (SaveGameFormat.GetProperty(data, "LastRepairUpdateTime") != null)
        {
            m_LastRepairUpdateTime = (int)SaveGameFormat.GetProperty(data, "LastRepairUpdateTime");
        }
        if (SaveGameFormat.GetProperty(data, "RepairTimeElapsed") != null)
        {
            m_RepairTimeElapsed = (int)SaveGameFormat.GetProperty(data, "RepairTimeElapsed");
        }
        if (SaveGameFormat.GetProperty(data, "LastBuildUpdateTime") != null)
        {
            m_LastBuildUpdateTime = (int)SaveGameFormat.GetProperty(data, "LastBuildUpdateTime");
        }
        if (SaveGameFormat.GetProperty(data, "BuildStateTimeElapsed") != null)
        {
            m_BuildStateTimeElapsed = (int)SaveGameFormat.GetProperty(data, "BuildStateTimeElapsed");
        }
        if (SaveGameFormat.GetProperty(data, "RepairTime") != null)
        {
            m_RepairTime = (int)SaveGameFormat.GetProperty(data, "RepairTime");
        }
        if (SaveGameFormat.GetProperty(data, "RepairStartHP") != null)
        {
            m_RepairStartHP = (float)SaveGameFormat.GetProperty(data, "RepairStartHP");
        }

        // Registers the building and its level with the tech tree, as StartBuild and CompleteBuild
        // do for new buildings.
        TechTree.Instance().OnCreateBuilding(m_DatabaseID);
        TechTree.Instance().OnBuildingSetLevel(m_DatabaseID, m_Level);
        SaveDataDirty();
    }

    /// <summary>
    /// Only building and upgrading have a status label. Every other state returns an empty string.
    /// </summary>
    public string GetStatusText()
    {
        switch (m_BuildState)
        {
            case BuildState.eBuildState_NotPlaced:
                {
                    break;
                }
            case BuildState.eBuildState_Building:
                {
                    return "Building";
                }
            case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
                {
                    break;
                }
            case BuildState.eBuildState_Idle:
                {
                    break;
                }
            case BuildState.eBuildState_Upgrading:
                {
                    return "Upgrading";
                }
            case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
                {
                    break;
                }
            case BuildState.eBuildState_Removing:
                {
                    break;
                }
            case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
                {
                    break;
                }
        }
        return string.Empty;
    }

    /// <summary>
    /// These strings are written into save files and matched again by GetBuildStateFromID. Renaming
    /// one makes older saves load that state as eBuildState_Count.
    /// </summary>
    public static string GetBuildStateID(BuildState bs)
    {
        switch (bs)
        {
            case BuildState.eBuildState_NotPlaced:
                {
                    return "NP";
                }
            case BuildState.eBuildState_Building:
                {
                    return "BUILDING";
                }
            case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
                {
                    return "BUILDHARVEST";
                }
            case BuildState.eBuildState_Idle:
                {
                    return "IDLE";
                }
            case BuildState.eBuildState_Upgrading:
                {
                    return "UPG";
                }
            case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
                {
                    return "UPGHARVEST";
                }
            case BuildState.eBuildState_Removing:
                {
                    return "REMOVING";
                }
            case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
                {
                    return "REMOVEHARVEST";
                }
            // eBuildState_Count and any out-of-range value log an error and return an empty ID.
            case BuildState.eBuildState_Count:
            default:
                {
                    Debug.LogError("INVALID BUILD STATE : DOES THE ENUM MATCH THE LOOKUP FUNCTION?");
                    return string.Empty;
                }
        }
    }

    /// <summary>
    /// Reverse lookup by trying every state from 0 up to, but not including, Count. An ID with no
    /// match returns eBuildState_Count.
    /// </summary>
    public BuildState GetBuildStateFromID(string id)
    {
        for (int i = 0; i < (int)BuildState.eBuildState_Count; ++i)
        {
            string stateID = GetBuildStateID((BuildState)i);
            if (stateID == id)
            {
                return (BuildState)i;
            }
        }
        return BuildState.eBuildState_Count;
    }

    public BuildState GetBuildState() { return m_BuildState; }

    /// <summary>
    /// The angle is stored even without a model, so RefreshAssets can apply it to the next
    /// instance.
    /// </summary>
    public void SetAssetRotation(float y)
    {
        m_AssetRotationY = y;
        if (m_RenderAsset != null)
        {
            m_RenderAsset.transform.localRotation = Quaternion.Euler(0f, m_AssetRotationY, 0f);
        }
    }

    public float GetAssetRotation() { return m_AssetRotationY; }

    /// <summary>
    /// Selecting a building waiting on a finished build or upgrade harvests it at once. Finished
    /// removals still need the button. Selection can also release birds. Deselecting restores the
    /// transform scale changed by the selection bob.
    /// </summary>
    public void SetSelected(bool selected, bool triggerMenu = true)
    {
        m_IsSelected = selected;
        if (m_IsSelected)
        {
            if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
            {
                Harvest();
            }

            if (triggerMenu)
            {
                ShowWhenSelected();
            }

            EventManager.Instance().TriggerEvent("bsel", m_DatabaseID);
            // The roll is 0 to 99 plus a bias shared by all buildings, and more than 90 is needed.
            // With no bias the chance is 9%. Each miss adds 10, so after nine misses the bias is
            // 90 and any roll above 0 succeeds. A success resets the bias.
            if (m_Birds > 0)
            {
                int rollForBirds = Random.Range(0, 100) + s_BirdsRandomBias;
                if (rollForBirds > 90)
                {
                    s_BirdsRandomBias = 0;
                    for (int i = 0; i < m_Birds; ++i)
                    {
                        // Birds spawn within one unit of the building's centre on X and Z.
                        Vector3 pos = transform.position + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f));
                        GameWorld.GetInstance().GetAIManager().SpawnBird(pos);
                    }
                }
                else
                {
                    s_BirdsRandomBias += 10;
                }
            }
        }
        else
        {
            transform.localScale = m_DefaultScale;
        }
    }

    protected virtual void ShowWhenSelected()
    {
    }

    /// <summary>
    /// Only this building's builders use a tool animation, and only during removal: axe when the
    /// removal tool name contains "axe", hammer otherwise. Everyone else uses the plain interact
    /// animation.
    /// </summary>
    public virtual AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
        if (m_BuildState == BuildState.eBuildState_Removing && m_Builders.Contains(person))
        {
            if (m_UseAxeToRemove)
            {
                return AnimationMappings.AnimationID.Interact_WithAxe;
            }
            else
            {
                return AnimationMappings.AnimationID.Interact_WithHammer;
            }
        }
        return AnimationMappings.AnimationID.Interact;
    }

    /// <summary>
    /// Counts assigned builders only. Repair people are tracked separately.
    /// </summary>
    public virtual int WorkersAllocated {get {return m_Builders.Count;}}

    public float GetHP() { return m_HP; }
    public float GetMaxHP() { return m_MaxHP; }
    public bool IsInvicible() { return m_IsInvicible; }

    /// <summary>
    /// Current HP over max HP, clamped to 0..1. Invincible buildings report full health, which
    /// keeps them from counting as destroyed.
    /// </summary>
    public float GetHealthPercent()
    {
        if (m_IsInvicible)
        {
            return 1f;
        }
        return Mathf.Clamp(m_HP / m_MaxHP, 0f, 1f);
    }

    /// <summary>
    /// Damage applies only to idle, non-invincible buildings. Builds, upgrades, removals and
    /// waiting states are spared. HP is clamped at 0.
    /// </summary>
    public void ApplyDamage(float hp)
    {
        if (!m_IsInvicible && m_BuildState == BuildState.eBuildState_Idle)
        {
            m_HP -= hp;
            if (m_HP < 0f)
            {
                m_HP = 0f;
            }
            SaveDataDirty();
        }
    }

    public bool IsBeingRepaired()
    {
        return m_IsBeingRepaired;
    }

    /// <summary>
    /// Advances a running repair. Time is paused while everyone gathers at the fire or until a
    /// repair person first reaches the building, and paused time is dropped. HP rises linearly from
    /// the starting HP to max: start 40, max 100, 150 of 300 elapsed gives 70. When no time is left
    /// the repair completes and raises an alert.
    /// </summary>
    void ProcessRepair()
    {
        if (m_IsBeingRepaired)
        {
            // Unlike ProcessBuildState, gathering here does not reset the arrival flag.
            bool isGathering = CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled();
            if (!m_SomeoneArrivedToRepair)
            {
                //See there are any people allocated that are at the site
                for (int i = 0; i < m_RepairPeople.Count; i++)
                {
                    if (m_RepairPeople [i].IsAtAllocatedBuilding())
                    {
                        m_SomeoneArrivedToRepair = true;
                        break;
                    }
                }

                if (!m_SomeoneArrivedToRepair)
                {
                    isGathering = true;
                }
            }
            // A negative timestamp means the clock has not started, so counting begins now.
            if (m_LastRepairUpdateTime < 0)
            {
                m_LastRepairUpdateTime = PlayerProfile.Instance().GetGameTime();
            }

            int timeDiff = PlayerProfile.Instance().GetGameTime() - m_LastRepairUpdateTime;
            if (timeDiff > 0)
            {
                if (!isGathering)
                {
                    m_RepairTimeElapsed += timeDiff;
                }
                m_LastRepairUpdateTime = PlayerProfile.Instance().GetGameTime();
            }

            int repairTime = m_RepairTime;
            int timeLeft = repairTime - m_RepairTimeElapsed;
            float scale = 1f - (float)timeLeft / (float)repairTime;
            scale = Mathf.Clamp01(scale);
            if (timeLeft <= 0)
            {
                CompleteRepair();
                GameAlertManager.Instance().AddAlert("Alert_RepairComplete", this);
            }
            else
            {
                m_HP = Mathf.Lerp(m_RepairStartHP, m_MaxHP, scale);
            }
        }
    }

    /// <summary>
    /// Not clamped, so the value can go below 0 once elapsed time passes the total.
    /// </summary>
    public int GetRepairTimeLeft()
    {
        if (m_IsBeingRepaired)
        {
            return m_RepairTime - m_RepairTimeElapsed;
        }
        return 0;
    }

    /// <summary>
    /// Uses the same target-then-current fallback as the build timer. The result is not clamped and
    /// can be negative after a speed-up until the next tick changes state.
    /// </summary>
    public int GetBuildTimeLeft()
    {
        if (m_BuildState == BuildState.eBuildState_Building)
        {
            EconomyLevelData elevDataCur = GetEconomyData();
            EconomyLevelData elevDataBuild = GetEconomyDataBuildTargetLevel();
            int timeElapsed = m_BuildStateTimeElapsed;
            int timeTotal = 0;
            if (elevDataBuild != null)
            {
                timeTotal = elevDataBuild.m_BuildTimeSeconds;
            }
            else if (elevDataCur != null)
            {
                timeTotal = elevDataCur.m_BuildTimeSeconds;
            }
            // Example: total 600 with 650 elapsed returns -50.
            return timeTotal - timeElapsed;
        }
        return 0;
    }

    public int GetUpgradeTimeLeft()
    {
        if (m_BuildState == BuildState.eBuildState_Upgrading)
        {
            EconomyLevelData elevDataCur = GetEconomyData();
            EconomyLevelData elevDataBuild = GetEconomyDataBuildTargetLevel();
            int timeElapsed = m_BuildStateTimeElapsed;
            int timeTotal = 0;
            if (elevDataBuild != null)
            {
                timeTotal = elevDataBuild.m_BuildTimeSeconds;
            }
            else if (elevDataCur != null)
            {
                timeTotal = elevDataCur.m_BuildTimeSeconds;
            }
            return timeTotal - timeElapsed;
        }
        return 0;
    }

    /// <summary>
    /// Removal time comes from the current level's entry.
    /// </summary>
    public int GetRemovalTimeLeft()
    {
        if (m_BuildState == BuildState.eBuildState_Removing)
        {
            EconomyLevelData elevDataCur = GetEconomyData();
            int timeElapsed = m_RemoveTimeElaped;
            int timeTotal = elevDataCur.m_RemovalTimeSecs;
            return timeTotal - timeElapsed;
        }
        return 0;
    }

    /// <summary>
    /// Sets HP to full and ends any repair. People are released and the stat counted only when
    /// repair people were assigned, so the call from CompleteBuild or a repair-all on an idle
    /// building adds no stat.
    /// </summary>
    public void CompleteRepair()
    {
        SaveDataDirty();
        m_HP = m_MaxHP;
        m_IsBeingRepaired = false;
        if (m_RepairPeople != null && m_RepairPeople.Count > 0)
        {
            StatsManager.Instance().AddToStat("RepairComplete", 1f, null);
            GameWorld.GetInstance().GetPeopleManager().DeAllocatePeople(m_RepairPeople);
            m_RepairPeople.Clear();
        }
    }

    /// <summary>
    /// Does nothing if a repair is already running. The duration comes from current damage, with HP
    /// recorded as the starting point for the interpolation in ProcessRepair. One person is
    /// allocated, and the timer waits until they arrive.
    /// </summary>
    public void StartRepair()
    {
        if (!m_IsBeingRepaired)
        {
            StatsManager.Instance().AddToStat("StartRepair", 1f, null);
            m_RepairPeople = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(GetNumPeopleRequiredForRepair(), this, PeopleManager.Person.BuildingAllocationReason.eRepair);
            m_LastRepairUpdateTime = PlayerProfile.Instance().GetGameTime();
            m_RepairTimeElapsed = 0;
            m_RepairStartHP = GetHP();
            // The duration is fixed at the start, so damage taken during the repair does not
            // lengthen it.
            m_RepairTime = GetSecondsRequiredForFullRepair();
            m_IsBeingRepaired = true;
            m_SomeoneArrivedToRepair = false;
            SaveDataDirty();
        }
    }
    
    public int GetNumPeopleRequiredForRepair()
    {
        return 1;
    }

    /// <summary>
    /// Scales the level's full repair time by missing health and truncates to whole units. Repair
    /// time 600 at 25% health gives 0.75 × 600 = 450. Full HP gives 0.
    /// </summary>
    public int GetSecondsRequiredForFullRepair()
    {
        if (m_HP >= m_MaxHP)
        {
            return 0;
        }
        float repairTimeSecs = GetEconomyData().m_RepairTimeSeconds;
        float scale = 1f - GetHealthPercent();
        return (int)(repairTimeSecs * scale);
    }

    public bool IsDestroyed() { return m_IsDestroyed; }

    /// <summary>
    /// Hides every renderer of the current model without marking assets invalid. They stay hidden
    /// until RefreshAssets builds a new instance.
    /// </summary>
    public void OnDisableAllRenderEvent(object o)
    {
        if (m_RenderAsset != null)
        {
            Renderer[] renderers = m_RenderAsset.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// The rebuild happens in the next Update's ProcessAssetsState.
    /// </summary>
    public void OnRefreshAssetsEvent(object o)
    {
        m_AssetsInvalid = true;
    }

    /// <summary>
    /// Daily damage takes a percentage of current HP, not of max, so each day's loss shrinks. At
    /// 5%, 100 HP drops to 95, then 90.25. This damage alone never reaches 0. It is skipped
    /// entirely while the sunshine weather effect is active.
    /// </summary>
    public void OnDailyDamageEvent(object o)
    {
        if (!WeatherManager.Instance().IsIAPSunshine())
        {
            float dailyDamageFactor = SettingsDatabase.Instance().GetFloatSetting("DailyDamagePercent") / 100f;
            float dmg = m_HP * dailyDamageFactor;
            ApplyDamage(dmg);
        }
    }
    
    /// <summary>
    /// Queues a device notification for when the running build or upgrade should finish. The time
    /// is now plus the time left, read as seconds. Each notification carries a key built from the
    /// building's database ID.
    /// </summary>
    public virtual void OnQueueLocalNotifications(object o)
    {
        if (m_BuildState == BuildState.eBuildState_Building)
        {
            int timeLeft = GetBuildTimeLeft();
            System.DateTime dateTime = System.DateTime.Now + new System.TimeSpan(0, 0, timeLeft);
            string message = string.Format( DictionaryManager.GetPhraseFromDefultDictionary("LNBuild"), DictionaryManager.GetPhraseFromDefultDictionary(m_DatabaseID));
            PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eBuild, dateTime, message, "LNBuild_" + m_DatabaseID);
        }
        else if (m_BuildState == BuildState.eBuildState_Upgrading)
        {
            int timeLeft = GetUpgradeTimeLeft();
            System.DateTime dateTime = System.DateTime.Now + new System.TimeSpan(0, 0, timeLeft);
            string message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("LNUpgrade"), DictionaryManager.GetPhraseFromDefultDictionary(m_DatabaseID));
            PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eUpgrade, dateTime, message, "LNUpgrade" + m_DatabaseID);
        }
    }
     
    /// <summary>
    /// The payload is the damage amount as a float. A null payload applies 0 damage.
    /// </summary>
    public void OnDamageAllBuildingsEvent(object o)
    {
        float hp = 0;
        if (o != null)
        {
            hp = (float)o;
        }
        ApplyDamage(hp);
    }

    public void OnRepairAllBuildings(object o)
    {
        CompleteRepair();
    }

    /// <summary>
    /// Broadcasts the daily damage event, so every building subscribed in Start damages itself.
    /// </summary>
    public static void ApplyDailyDamage()
    {
        EventManager.Instance().TriggerEvent("dlydmg", null);
    }

    /// <summary>
    /// The amount travels as the event payload to OnDamageAllBuildingsEvent.
    /// </summary>
    public static void DamageAllBuildings(float hp)
    {
        EventManager.Instance().TriggerEvent("dmgall", hp);
    }

    /// <summary>
    /// Every subscribed building runs CompleteRepair, which ends repairs and restores full HP.
    /// </summary>
    public static void RepairAllBuildings()
    {
        EventManager.Instance().TriggerEvent("repall", null);
    }

    /// <summary>
    /// Passing true activates the model and false deactivates it. Nothing happens when the
    /// requested state matches the stored one.
    /// </summary>
    public void ShowRanderAsset(bool hide)
    {
        if (hide != m_RenderAssetEnabled)
        {
            m_RenderAssetEnabled = hide;
            if (m_RenderAsset != null)
            {
                m_RenderAsset.gameObject.SetActive(hide);
            }
        }
    }

    public virtual Vector3 GetPlotMarkerLocalOffset() {return Vector3.zero;}

    /// <summary>
    /// Spawns the placement dust, or the snow variant in winter, at the building. The effect is
    /// scaled by footprint width relative to 4 units, so a width of 6 gives scale 1.5.
    /// </summary>
    public void TriggerPlacementVFX()
    {
        GameObject vfxPrefab = null;
        if (WeatherManager.Instance().GetCurrentSeason() == WeatherManager.Season.eWinter)
        {
            vfxPrefab = Resources.Load(m_PlacementVFXWinter) as GameObject;
        }
        else
        {
            vfxPrefab = Resources.Load(m_PlacementVFX) as GameObject;
        }
        if (vfxPrefab != null)
        {
            GameObject vfxInstantiated = GameObject.Instantiate(vfxPrefab) as GameObject;
            vfxInstantiated.transform.position = transform.position;
            // The effect prefab is sized for a 4-unit footprint.
            float baseFootprint = 4f;
            float footprintProRata = GetGridSize().x;
            float scaleModifier = footprintProRata / baseFootprint;
            vfxInstantiated.transform.localScale = new Vector3(scaleModifier, scaleModifier, scaleModifier);
        }
    }

    /// <summary>
    /// Compares the character's person against the builder list. Repair people do not count.
    /// </summary>
    public bool IsBuilder(AICharacter ch)
    {
        return m_Builders.Contains(ch.GetPerson());
    }

    /// <summary>
    /// StartBuild does not reset this flag, so it controls sounds, effects, stats and XP for the
    /// rest of the building's life.
    /// </summary>
    public void SetPlacedByPlayer(bool wasPlacedByPlayer)
    {
        m_WasPlacedByPlayer = wasPlacedByPlayer;
    }

    /// <summary>
    /// The enum order matters: GetBuildStateFromID walks values from 0 up to eBuildState_Count.
    /// eBuildState_Count only marks the end and is never a real state.
    /// </summary>
    public enum BuildState
    {
        eBuildState_NotPlaced,
        eBuildState_Building,
        eBuildState_BuildCompleteWaitingForHarvest,
        eBuildState_Idle,
        eBuildState_Upgrading,
        eBuildState_UpgradeCompleteWaitingForHarvest,
        eBuildState_Removing,
        eBuildState_RemoveCompleteWaitingForHarvest,
        eBuildState_Count
    }
    private float m_AnimationTimer;

    /// <summary>
    /// New buildings start unplaced. StartBuild or DeSerialize moves them into a real state.
    /// </summary>
    protected BuildState m_BuildState = BuildState.eBuildState_NotPlaced;
    /// <summary>
    /// -1 means the build or upgrade timer has not stamped a start time yet.
    /// </summary>
    private int m_LastBuildUpdateTime = -1;
    /// <summary>
    /// Reset to 0 by StartBuild and StartUpgrade. The initial -1 is only seen before either runs.
    /// </summary>
    private int m_BuildStateTimeElapsed = -1;
    /// <summary>
    /// The level a build or upgrade is heading toward. CompleteBuild applies it with SetLevel.
    /// </summary>
    private int m_BuildTargetLevel = 1;

    protected JToken m_DatabaseObject;
    protected string m_DatabaseID = string.Empty;
    protected string m_BuildingType = string.Empty;
    protected string m_GroupID = string.Empty;

    protected Vector2 m_GridSize = Vector2.zero;
    /// <summary>
    /// Starts at -1 so the first SetLevel call, with any real level, always differs and runs fully.
    /// </summary>
    protected int m_Level = -1;

    private float m_MaxHP;
    private float m_HP;
    private bool m_IsInvicible;
    private bool m_IsDestroyed;

    private bool m_IsBeingRepaired;
    private int m_RepairTime;
    private float m_RepairStartHP;

    private int m_RepairTimeElapsed;
    /// <summary>
    /// Used until SetLevel reads the configured threshold.
    /// </summary>
    private float m_DamageBrokenBuildingThreshPercent = 0.1f;

    protected List<PeopleManager.Person> m_RepairPeople = new List<PeopleManager.Person>();

    /// <summary>
    /// True until StartRepair clears it, so a repair loaded from a save counts time without waiting
    /// for an arrival.
    /// </summary>
    private bool m_SomeoneArrivedToRepair = true;
    private int m_LastRepairUpdateTime = -1;

    private EconomyLevelData m_EconomyLevelData;
    /// <summary>
    /// -1 is the cache sentinel that forces GetEconomyData to look up again.
    /// </summary>
    private int m_LastFetchedEconomyData = -1;

    private EconomyLevelData m_EconomyLevelDataBuildTargetLevel;
    private int m_LastFetchedTargetEconomyData = -1;
    protected GameObject m_AudioSourceGO;
    protected AudioSource m_AudioSource;
    protected GameObject m_RenderAsset;

    private bool m_RenderAssetEnabled;

    private bool m_UsingSilhouetteAsset;
    private bool m_UsingDamagedAsset;

    protected string m_IdleAudio = string.Empty;

    /// <summary>
    /// Starts true so the first Update builds the model.
    /// </summary>
    private bool m_AssetsInvalid = true;
    private bool m_BeingMoved;
    private bool m_PlacedInInvalidLocation;
    private bool m_PlacementConfirmed;

    /// <summary>
    /// Set while a purchase is being resolved, to block further placement input.
    /// </summary>
    private bool m_AwaitingPlacementConfirmation;
    private Vector3 m_PreMovePosition = new Vector3();

    private TechTree.PreReqFailure m_PlacementFailureReason;
    private bool m_AutoSell;
    private bool m_CurrentLocationValid;

    /// <summary>
    /// Buildings face 180 degrees on Y until a saved or set rotation replaces it.
    /// </summary>
    private float m_AssetRotationY = 180f;
    private bool m_CanBeMoved = true;
    private bool m_CanBeSelected = true;
    private float m_Height = 2.5f;

    private int m_Birds = 0;
    /// <summary>
    /// Shared across all buildings, so misses anywhere raise everyone's chance of birds.
    /// </summary>
    static int s_BirdsRandomBias = 0;

    protected List<PeopleManager.Person> m_Builders = new List<PeopleManager.Person>();
    /// <summary>
    /// True by default, so builds with no allocated builders are not paused waiting for an arrival.
    /// </summary>
    private bool m_ABuilderHasArrived = true;

    /// <summary>
    /// An unknown season never matches the current one, so the first asset check refreshes.
    /// </summary>
    private WeatherManager.Season m_AssetsSeason = WeatherManager.Season.eUnknown;

    static GameObject s_PlotMarkerAsset;
    PlotMarker m_PlotMarker;
    bool m_IsSelected;
    private bool m_CanBuildAnywhere;
    private int m_LastRemoveUpdateTime = -1;
    private int m_RemoveTimeElaped = 0;
    protected bool m_IsShowingContextMenu;
    private bool m_PlotMarkerCollided;
    private bool m_PlotMarkerVisible;
    private string m_ChildAnimalID = string.Empty;
    private int m_DesiredChildAnimalCount = 0;
    private List<AICharacter> m_ChildAnimals = new List<AICharacter>();

    /// <summary>
    /// Shuffled world positions of visit markers not yet handed out this cycle.
    /// </summary>
    private List<Vector3> m_AIVisitMarkersFree = new List<Vector3>();

    /// <summary>
    /// 1 offers repair whenever HP is below full, until SetDatabaseObject reads the configured
    /// percentage.
    /// </summary>
    private float m_MaxHealthToOfferRepairPercent = 1f;
    /// <summary>
    /// Overwritten on every economy lookup. The default applies only before the first one.
    /// </summary>
    private bool m_UseAxeToRemove = true;

    /// <summary>
    /// The last save record built. Serialize reuses it while m_SaveDataDirty is false.
    /// </summary>
    JObject m_JSONObject;

    private bool m_SaveDataDirty = true;

    /// <summary>
    /// The model's scale at instantiation. The scale-in and pop effects scale from this.
    /// </summary>
    private Vector3 m_AssetDefaultScale = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// The remaining pop stretch. 0 means no pop is running.
    /// </summary>
    private float m_ScalePopModifier;
    /// <summary>
    /// The transform scale restored on deselection, undoing the selection bob.
    /// </summary>
    private Vector3 m_DefaultScale = new Vector3(1f, 1f, 1f);

    static Material s_ShadowMat;
    protected string m_PlacementVFX = "Prefabs/Effects/Upgrade_Dust";
    protected string m_PlacementVFXWinter = "Prefabs/Effects/Upgrade_Snow";
    private bool m_UsingUnderConstructionAsset;
    /// <summary>
    /// The previous construction model while it shrinks away in Update. It is null when none is
    /// fading.
    /// </summary>
    private GameObject m_UnderConstructionAssetToRemove;
    private bool m_WasPlacedByPlayer = true;
    /// <summary>
    /// Scale-in progress for a new model. 1 means finished, and RefreshAssets sets it to 0 when
    /// construction ends.
    /// </summary>
    private float m_ScaleInModifier = 1f;
}
