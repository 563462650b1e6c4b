/*
 * Fills one slot of the build menu for a building ID and sets its state: buildable, upgradeable,
 * locked for upgrade, or locked. SetMenuData caches the slot's nodes, and Refresh(int) takes the
 * ID from the current category list and passes it to Refresh(string). Refresh(string) loads the
 * thumbnail and calls UpdateLayout, which fills the count, name, cost and time. UpdateLayout then
 * chooses a state method from the tech tree's upgrade availability. Each state method shows and
 * hides the same group of nodes and sets m_IsLocked, which only SetCanBeBuilt sets to false.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet.Menus;
using Jet.SVG;

public class MenuOptionBuildMenuItem : MenuOption
{
    public SVGEntity m_Root;
    public SVGImage m_Image;
    public SVGText m_Label;
    public SVGText m_Count;
    public SVGText m_Description;
    public SVGText m_UpgradeAtText;
    public SVGText m_UnlockAtText;
    private SVGEntity m_SlotOpacityNull;
    public SVGEntity m_CoinsDisplay;
    public SVGEntity m_TimeDisplay;
    public SVGText m_Coins;
    public SVGText m_Time;
    public SVGEntity m_UpgradeButton;
    public SVGImage m_UpgradeButtonBG;
    public SVGText m_UpgradeText;
    public SVGEntity m_PadlockIcon;
    /// <summary>
    /// Set true by every state method except SetCanBeBuilt, including the upgrade-available state.
    /// </summary>
    public bool m_IsLocked = false;
    /// <summary>
    /// The building ID last passed to Refresh(string), kept even when the slot is hidden for an
    /// empty or unknown ID.
    /// </summary>
    public string m_CurrentObjectID = string.Empty;


    public override void SetMenuData(MenuLayer layer, SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);

        string name = element.GetAttribute("name");
        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

        m_Root = root;
        m_Image = m_SVGEntity.Find(root, "ItemImage", typeof(SVGImage)) as SVGImage;
        m_Label = m_SVGEntity.Find(root, "ItemName", typeof(SVGText)) as SVGText;
        m_Count = m_SVGEntity.Find(root, "ItemCount", typeof(SVGText)) as SVGText;
        m_Description = m_SVGEntity.Find(root, "VAR:ItemLocked", typeof(SVGText)) as SVGText;
        m_UpgradeAtText = m_SVGEntity.Find<SVGText>("UpgradeLevel_Text");
        m_UnlockAtText = m_SVGEntity.Find<SVGText>("UnlockLevel_Text");
        m_SlotOpacityNull = m_SVGEntity.Find<SVGEntity>("SlotOpacity_NULL");
        m_CoinsDisplay = m_SVGEntity.Find<SVGEntity>("Coins_NULL");
        m_Coins = m_SVGEntity.Find(root, "ItemCoins", typeof(SVGText)) as SVGText;
        m_TimeDisplay = m_SVGEntity.Find<SVGEntity>("Time_NULL");
        m_Time = m_SVGEntity.Find(root, "ItemTime", typeof(SVGText)) as SVGText;
        m_UpgradeButton = m_SVGEntity.Find<SVGEntity>("UpgradeButton_NULL");
        m_UpgradeButtonBG = m_SVGEntity.Find<SVGImage>("Lozenge_Button");
        m_UpgradeText = m_SVGEntity.Find<SVGText>("Upgrade");
        m_PadlockIcon = m_SVGEntity.Find<SVGEntity>("PadlockIcon");
    }

    public override void Refresh( int index )
    {
        base.Refresh(index);

        JArray categoryData = MenuLayerHUDBuildMenu.GetCurrentCategoryData();

        // The category entry's string form is used as the building ID; a missing category list or
        // an index past its end leaves the slot unchanged.
        if (categoryData != null && categoryData.Count>index)
        {
            Refresh(categoryData[index].ToString());
        }
    }

    public void Refresh(string databaseID)
    {
        // The entry at this index in the model we bound to
        // Show/hide view
        m_CurrentObjectID = databaseID;

        // An empty ID, or one with no building data, hides the whole slot; only SetCanBeBuilt
        // shows Root again, in a later UpdateLayout.
        if( databaseID.Length>0)
        {
            JToken objectData=Jet.Singleton<ObjectDatabase>.Instance().GetBuildingData(databaseID);

            if (objectData != null)
            {
                Texture2D thumbnail = PlatformUtils.LoadResource(Jet.EngineConfig.ASSET_MANAGER_ROOT + "SVG/PNG/BuildingRenders/" + databaseID) as Texture2D;

                // When no render exists under BuildingRenders for this ID, a fixed placeholder
                // render path is used instead.
                if (thumbnail != null)
                {
                    m_Image.SetTexture(thumbnail, "Custom/SpriteShader");
                }
                else
                {
                    m_Image.SetTextureFromPath("SVG/PNG/BuildingRenders/TestCube_3x3");
                }
                
                UpdateLayout(databaseID);
            }
            else
            {
                m_Root.SetVisible(false);
            }
        }
        else
        {
            m_Root.SetVisible(false);
        }
    }

    private void UpdateLayout(string databaseID)
    {
        m_Label.Touch();
        m_UpgradeText.Touch();

        // Resets the slot to the buildable baseline first, so the state methods below only change
        // what differs; for example, SetLocked leaves the image at full opacity and the padlock
        // hidden.
        SetCanBeBuilt();

        // Costs and limits come from the economy entry at the building's peak level, while the
        // upgrade states later read the entry at level + 1.
        int level = TechTree.Instance().GetBuildingPeakLevel(databaseID);
        EconomyLevelData myLevelData = EconomyDatabase.Instance().GetEntry(databaseID, level);
        
        int currentBuildCount = TechTree.Instance().GetBuildingCount(databaseID);
        int campfireBuildMax = TechTree.Instance().GetCampFireBuildLimit(myLevelData);

        SetCount(currentBuildCount, campfireBuildMax);

        // The count text keeps its place but is visible only for the Path1 piece; every other
        // building hides it with zero opacity.
        float showPathPiece = databaseID == "Path1" ? 1.0f : 0.0f;
        m_Count.SetOpacity(showPathPiece);

        m_Label.SetTextTag(databaseID);

        
        if (myLevelData!=null)
        {
            // The coin cost comes from the tier for the current build count, while the build time
            // and description come from the level entry itself.
            EconomyLevelData display = myLevelData.GetTierData(currentBuildCount);

            m_Coins.SetText(display.m_BuildCostCoins.ToString());
            m_Time.SetNumber(myLevelData.GetBuildTime(), Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            SetDescription(myLevelData.GetLocalisedDescription());
        }
        else
        {
            m_Coins.SetText("0");
            m_Time.SetText("0");
            m_Description.SetText(string.Empty);
        }

        TechTree.UpgradePotential upgradePotential = TechTree.Instance().GetUpgradePotential(databaseID);

        switch (upgradePotential.GetAvailability())
        {
            // States that end in SetCanBeBuilt re-apply the baseline already set above, so the
            // slot's state nodes look as they did before the switch.
            case(TechTree.UpgradePotential.Availability.eAvailableToBuild):
            {
                SetCanBeBuilt();
                break;
            }
            case (TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade):
            {
               SetUpgradeAvailable(EconomyDatabase.Instance().GetEntry(databaseID, level + 1));
               break;
            }
            case (TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked):
            {
               SetUpgradeLevelLocked(EconomyDatabase.Instance().GetEntry(databaseID, level + 1));
               break;
            }
            case (TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked):
            {
               SetUpgradeBuildingLocked(upgradePotential.GetDisplayString());
               break;
            }
            // These three states share SetLocked, which shows the tech tree's display string, or
            // the description if that string is empty.
            case (TechTree.UpgradePotential.Availability.eCannotBuildYet):
            case (TechTree.UpgradePotential.Availability.eFullyUpgraded):
            case (TechTree.UpgradePotential.Availability.eInProgress):
            {
                SetLocked(upgradePotential.GetDisplayString());
                break;
            }
            default:
            {
                SetCanBeBuilt();
                break;
            }
        }
    }

    private void SetCount(int have, int max)
    {
        // For example, 3 built out of a limit of 5 reads "3 / 5".
        m_Count.SetText(string.Format("{0} / {1}", have, max));
    }

    private void SetLocked(string reason)
    {
        m_Description.SetVisible(false);
        m_UnlockAtText.SetVisible(true);
        m_UpgradeAtText.SetVisible(false);
        m_CoinsDisplay.SetVisible(false);
        m_TimeDisplay.SetVisible(false);
        m_UpgradeButton.SetVisible(false);
        
        if (reason.Length > 0)
        {
            m_UnlockAtText.SetText(reason);
        }
        else
        {
            m_Description.SetVisible(true);
            m_UnlockAtText.SetVisible(false);
        }
        
        // Dims the slot through its opacity node; unlike the upgrade-locked states, this leaves
        // the image and padlock as SetCanBeBuilt set them.
        m_SlotOpacityNull.SetOpacity(0.5f);
        m_IsLocked = true;
    }

    private void SetCanBeBuilt()
    {
        m_Root.SetVisible(true);
        m_Root.SetColour(Color.white);
        m_Description.SetVisible(true);
        m_UnlockAtText.SetVisible(false);
        m_UpgradeAtText.SetVisible(false);
        m_CoinsDisplay.SetVisible(true);
        m_TimeDisplay.SetVisible(true);
        m_UpgradeButton.SetVisible(false);
        
        m_SlotOpacityNull.SetOpacity(1.0f);
        m_Image.SetOpacity(1.0f);
        m_PadlockIcon.SetVisible(false);
        m_IsLocked = false;
    }

    /// <summary>
    /// Shows the UpgradeAtLevel phrase with the next level's prerequisite level in its placeholder,
    /// so a prerequisite of 7 fills {0} with 7. It also dims the image and shows the padlock.
    /// </summary>
    private void SetUpgradeLevelLocked(EconomyLevelData nextLevel)
    {
        m_IsLocked = true;
        m_Description.SetVisible(false);
        m_UnlockAtText.SetVisible(true);
        m_UpgradeAtText.SetVisible(false);
        m_CoinsDisplay.SetVisible(false);
        m_TimeDisplay.SetVisible(false);
        m_UpgradeButton.SetVisible(false);
        m_PadlockIcon.SetVisible(true);
        m_Image.SetOpacity(0.5f);

        string lockedReason = DictionaryManager.GetPhraseFromDefultDictionary("UpgradeAtLevel");
        m_UnlockAtText.SetVisible(true);
        m_UnlockAtText.SetText(string.Format(lockedReason, nextLevel.m_PreReqLevel));
    }

    /// <summary>
    /// Same layout as the level-locked state, but the unlock text is the display string the tech
    /// tree gives for this building.
    /// </summary>
    private void SetUpgradeBuildingLocked(string description)
    {
        m_IsLocked = true;
        m_Description.SetVisible(false);
        m_UnlockAtText.SetVisible(true);
        m_UpgradeAtText.SetVisible(false);
        m_CoinsDisplay.SetVisible(false);
        m_TimeDisplay.SetVisible(false);
        m_UpgradeButton.SetVisible(false);
        m_PadlockIcon.SetVisible(true);
        m_Image.SetOpacity(0.5f);

        m_UnlockAtText.SetVisible(true);
        m_UnlockAtText.SetText(description);
    }

    private void SetUpgradeInProgress(string description)
    {
        m_IsLocked = true;
        m_Description.SetVisible(false);
        m_CoinsDisplay.SetVisible(false);
        m_TimeDisplay.SetVisible(false);
        m_Image.SetOpacity(0.5f);
        m_UpgradeAtText.SetVisible(false);
        m_UpgradeButton.SetVisible(false);
        m_UnlockAtText.SetText(description);
        m_UnlockAtText.SetVisible(true);
    }

    /// <summary>
    /// Replaces the current level's cost, time and description with the next level's and shows the
    /// upgrade button; the other baseline nodes set by SetCanBeBuilt stay visible.
    /// </summary>
    private void SetUpgradeAvailable(EconomyLevelData nextLevel)
    {
        m_IsLocked = true;

        m_Coins.SetText(nextLevel.m_BuildCostCoins.ToString());
        m_Time.SetNumber(nextLevel.GetBuildTime(), Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
        SetDescription(nextLevel.GetLocalisedDescription());

        m_UpgradeButton.SetVisible(true);
        m_UpgradeButtonBG.SetTexture("Lozenge_Button.png");
    }

    private void SetDescription(string description)
    {
        m_Description.SetVisible(true);
        m_Description.SetText(description);
    }

    const float SELECTED_SCALE = 0.6f;
    const float DESELECTED_SCALE = 0.5f;

    public void SetSelected(bool selected)
    {
    }
}
