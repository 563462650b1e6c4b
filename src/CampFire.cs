/// <summary>
/// A campfire building that keeps a static handle to the most recently started instance. It lets
/// players request a gather at the fire during special-event weather. It also shows a fire effect
/// that is hidden while the building is being built or upgraded. Start registers the instance and
/// spawns the effect at m_CampFirePos, which ExtractDBProperties fills from the database and
/// reapplies if the effect already exists. Update works out each frame from the current weather
/// whether gathering is allowed, and syncs the effect's visibility. CraftingBuilding reads
/// IsGatherAtFireEnabled through GetInstance and pauses its crafting while a gather is requested.
/// </summary>
public class CampFire : Building
{
    public const string GATHER_AT_FIRE_TITLE = "GatherAtFire";
    private UnityEngine.GameObject m_CampFireVFX;
    private UnityEngine.Vector3 m_CampFirePos = new UnityEngine.Vector3();
    /// <summary>
    /// Mirrors the effect's active state, so Update calls SetActive only when the build state flips
    /// and not on every frame.
    /// </summary>
    private bool m_CampFireEnabled = true;
    /// <summary>
    /// A gather can be requested only while this is true, and Update sets it from the current
    /// weather each frame.
    /// </summary>
    private bool m_GatherAtFireAllowed = false;
    private bool m_GatherAtFireDesired = false;

    /// <summary>
    /// Start sets this and OnDestroy clears it, so it is null when no campfire exists and callers
    /// must check it.
    /// </summary>
    private static CampFire s_Instance = null;

    static CampFire()
    {
    }

    public static CampFire GetInstance()
    {
        return s_Instance;
    }

    protected override void ShowWhenSelected()
    {
        base.ShowWhenSelected();

        //Show quests by default, but not if we're on the camp status screen.
        if (IsNotBeingBuilt() == true &&
            MenuRoot.Instance().GetCurrentMenuName() != "CampStatus" &&
            QuestManager.Instance().GetElementVisibility(UIElement.eHUD_QuestBoard) == true)
        {
            // The quest board opens only once the fire is built, and only while the quest board
            // HUD element is visible.
            MenuRoot.Instance().StartMenu("Quests", false);
        }
    }

    protected override void AddContextButtons(ref System.Collections.Generic.List<ContextButton> buttons)
    {
        base.AddContextButtons(ref buttons);

        if (IsNotBeingBuilt() == true)
        {
            // The player gets a single toggle: Gather while no gather is requested, Return to Work
            // once it is, and neither outside special-event weather.
            if (m_GatherAtFireAllowed == true)
            {
                if (m_GatherAtFireDesired == false)
                {
                    buttons.Add(new ContextButton(GATHER_AT_FIRE_TITLE, "HUDIcon_GatherAtFire.png"));
                }
                else
                {
                    buttons.Add(new ContextButton("ReturnToWork", "HUDIcon_ReturnToWork.png"));
                }
            }

            if (QuestManager.Instance().GetElementVisibility(UIElement.eContext_CampFireInfo))
            {
                // The info and quest buttons link to whichever of the two screens isn't open, and
                // on the Upgrade screen both are offered.
                string menu = MenuRoot.Instance().GetCurrentMenuName();

                //Add the info button for the camp menu
                if (menu == "Quests" || menu == "Upgrade")
                    buttons.Add(new ContextButton("CampStatus", ContextButton.Icon.Info));

                //Add the quest button for the info and camp upgrade menu
                if (menu == "CampStatus" || menu == "Upgrade")
                    buttons.Add(new ContextButton("QuestBoard", ContextButton.Icon.Quests));
            }
        }
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();

        // When there is no current weather, both gather flags keep their last values.
        if (Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather() != null)
        {
            if (Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_IsSpecialEvent == true)
            {
                m_GatherAtFireAllowed = true;
            }
            else
            {
                // Leaving special-event weather also cancels an active request, which lets
                // crafting tasks resume.
                m_GatherAtFireAllowed = false;
                m_GatherAtFireDesired = false;
            }
        }

        if (m_CampFireVFX != null)
        {
            if (IsInBuildOrUpgradeState() == true && m_CampFireEnabled == true)
            {
                m_CampFireVFX.SetActive(false);
                m_CampFireEnabled = false;
            }
            else if (IsInBuildOrUpgradeState() == false && m_CampFireEnabled == false)
            {
                m_CampFireVFX.SetActive(true);
                m_CampFireEnabled = true;
            }
        }
    }

    public override void OnContextButton(ContextButton button)
    {
        base.OnContextButton(button);

        if (button.m_ID == GATHER_AT_FIRE_TITLE)
        {
            m_GatherAtFireDesired = true;
        }
        else if (button.m_ID.Contains("ReturnToWork"))
        {
            // This is matched by substring, so any button id containing ReturnToWork clears the
            // request.
            m_GatherAtFireDesired = false;
        }
        else if (button.m_ID == "CampStatus")
        {
            MenuLayerHUDCampStatus.OpenMenu(MenuLayerHUDCampStatus.Tab.eCamp);
        }
        else if (button.m_ID == "QuestBoard")
        {
            MenuRoot.Instance().StartMenu("Quests", false);
        }
    }

    // Accessors
	public bool IsGatherAtFireEnabled()
    {
        return m_GatherAtFireDesired;
    }

    public void SetGatherAtFire(bool shouldGather)
    {
        m_GatherAtFireDesired = shouldGather;
    }

    public override void OnDestroy()
    {
        //unset the instance
        if (s_Instance == this)
            s_Instance = null;

        base.OnDestroy();
    }

    public override void Start()
    {
        // A later campfire replaces the stored instance. The earlier one stays in the scene, but
        // GetInstance no longer returns it, and its OnDestroy leaves the newer handle alone.
        if (s_Instance != null)
        {
            UnityEngine.Debug.LogWarning("There are multiple camp fires, the most recent one will be used");
        }

        //set the instance
        s_Instance = this;

        base.Start();

		UnityEngine.GameObject prefabVFX = UnityEngine.Resources.Load("Prefabs/Effects/CampFire/CampFireVFX") as UnityEngine.GameObject;
        // If the prefab fails to load, no effect is made and Update skips all of its visibility
        // handling.
        if (prefabVFX != null)
        {
            m_CampFireVFX = UnityEngine.Object.Instantiate(prefabVFX);
            m_CampFireVFX.transform.parent = transform;
            m_CampFireVFX.transform.localPosition = m_CampFirePos;
        }
    }

    protected override void ExtractDBProperties()
    {
        base.ExtractDBProperties();

        float fireX = 0.0f;
        float fireZ = 0.0f;
        Newtonsoft.Json.Linq.JToken jsonX = GetDatabaseObjectProperty("FirePosX");
        if (jsonX != null)
        {
            fireX = (float)jsonX;
        }
        Newtonsoft.Json.Linq.JToken jsonZ = GetDatabaseObjectProperty("FirePosZ");
        if (jsonZ != null)
        {
            fireZ = (float)jsonZ;
        }
        // A missing property leaves its axis at 0, and the height is always 0 relative to the
        // building.
        m_CampFirePos = new UnityEngine.Vector3(fireX, 0, fireZ);

        // This moves an effect that Start has already spawned; if Start runs later, it applies
        // this position itself.
        if (m_CampFireVFX != null)
        {
            m_CampFireVFX.transform.localPosition = m_CampFirePos;
        }
    }

    public override bool Harvest()
    {
        bool isSelling = !base.Harvest();



        // The method always reports success, whatever base.Harvest returned.
        return true;
    }

    public override void OnBuildingMoved()
    {
        base.OnBuildingMoved();

        //Trigger the campfire move event
        EventManager.Instance().TriggerEvent("cfmove", null);
    }
}
