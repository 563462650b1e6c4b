/*
 * Shows one crafting recipe and decides whether it is locked. The recipe is locked when its tool
 * is already owned, when the player's XP level is too low, or when the producing building or a
 * prerequisite building is missing or under-levelled. SetMenuData must run before SetRecipe. The
 * lock text shows only one reason, with a building problem first, then XP level, then an owned
 * tool.
 */
using UnityEngine;
using Jet.SVG;
using Jet;

public class RecipeCard
{

    public SVGEntity m_Root;
    public SVGImage m_Image;
    public SVGText m_Title;
    public SVGText m_Time;
    public SVGText m_Qty;
    public SVGText m_LockReason;

    public bool m_IsLocked = false;
    

    public void SetMenuData(SVGEntity root)
    {
        m_Root = root;
        m_Image = root.Find(root, "RecipeIcon", typeof(SVGImage)) as SVGImage;
        m_Title = root.Find(root, "RecipeTitle", typeof(SVGText)) as SVGText;
        m_Qty = root.Find(root, "RecipeQty", typeof(SVGText)) as SVGText;
        m_Time = root.Find(root, "RecipeTime", typeof(SVGText)) as SVGText;

        m_LockReason = root.Find<SVGText>("Recipe_LevelLockText");


    }

    public void SetVisible(bool isVisible)
    {
        m_Root.SetVisible(isVisible);
    }

    public void SetRecipe(CraftingData recipe)
    {
        Singleton<Economy>.Instance().SetResourceIcon(m_Image, recipe.m_ProductId);
        m_Title.SetTextTag(recipe.m_ProductId);
        m_Qty.SetText("x"+recipe.m_RewardAmount);

       
        m_Qty.SetFillColour(Color.white);
        m_Time.SetNumber(recipe.TimeInSeconds, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

        // Set for products in the settings tools list that the player already holds at least one
        // of.
        bool instantTool = SettingsDatabase.Instance().GetToolsList().Contains(recipe.m_ProductId) && Singleton<Economy>.Instance().GetResourceAmount(recipe.m_ProductId)>0;
        bool lockLevel =  recipe.m_UnlocksAtXpLevel > Singleton<Economy>.Instance().XpLevelTruncated;


        bool buildingMissing = false;

        string missingBuildingText = string.Empty;

        if (!buildingMissing)
        {
            if(string.IsNullOrEmpty(recipe.m_BuildingId) == false)
            {
                // The producing building must exist and have reached m_BuildingLevel. For example,
                // one copy at peak level 2 against a requirement of 3 counts as missing.
                if(TechTree.Instance().GetBuildingCount(recipe.m_BuildingId) <1 || TechTree.Instance().GetBuildingPeakLevel(recipe.m_BuildingId) < recipe.m_BuildingLevel)
                {
                    buildingMissing = true;
                    string concat = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingYouNeedToBuildA");
                    string buildingName = DictionaryManager.Instance().GetDictionary().GetPhrase(recipe.m_BuildingId);
                    missingBuildingText = string.Format(concat, recipe.m_BuildingLevel, buildingName);

                }
            }
        }

        // The prerequisite is checked only if the producing building passed, so the message names
        // the first building found lacking.
        if(buildingMissing == false)
        {
            if(string.IsNullOrEmpty( recipe.m_PreReqBuilding) == false)
            {
                if (TechTree.Instance().GetBuildingCount(recipe.m_PreReqBuilding) < 1 || TechTree.Instance().GetBuildingPeakLevel(recipe.m_PreReqBuilding) < recipe.m_PreReqBuildingLevel)
                {
                    buildingMissing = true;
                    string concat = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingYouNeedToBuildA");
                    string buildingName = DictionaryManager.Instance().GetDictionary().GetPhrase(recipe.m_PreReqBuilding);
                    missingBuildingText = string.Format(concat, recipe.m_PreReqBuildingLevel, buildingName);

                }



            }
        }

        // True when any of the three conditions holds.
        m_IsLocked = instantTool || lockLevel ? true : buildingMissing;
        



     
        // Locked cards are dimmed and their icon is greyed.
        m_Root.SetOpacity( m_IsLocked ? 0.5f : 1.0f);
        m_Image.SetOpacity(m_IsLocked ? 0.75f : 1.0f);
        m_Image.SetColour(m_IsLocked ? Color.grey : Color.white);

        // Hidden by default, then shown with the highest-priority reason, so a card that is not
        // locked shows no text.
        m_LockReason.SetVisible(false);
        if (buildingMissing)
        {
            m_LockReason.SetVisible(true);
            m_LockReason.SetFillColour(GameConfig.COLOR_WARNING);
            m_LockReason.SetText(missingBuildingText);

        }
        else if(lockLevel)
        {
            
            m_LockReason.SetVisible(true);
            m_LockReason.SetFillColour(GameConfig.COLOR_WARNING);
            m_LockReason.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("cantPlaceBuildingNotEnoughXP"),recipe.m_UnlocksAtXpLevel));
        }
        else if(instantTool)
        {
            m_LockReason.SetVisible(true);
            m_LockReason.SetFillColour(GameConfig.COLOR_WARNING);
            m_LockReason.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("ToolOwned"), recipe.m_UnlocksAtXpLevel));
        }



    }

    public void SetPosition(Vector2 pos)
    {
        m_Root.SetPos(pos);
    }

}
