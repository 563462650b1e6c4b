/*
 * A reward popup that shows either one scavenge reward or a resource bundle, and grants it when
 * dismissed. The static SetData overloads pick one of the two modes and clear the other, and must
 * run before EnterPage. EnterPage hides all three slots and then fills them in order: bundle
 * resources first, then coins, then premium. It then shifts the slot row left by 185 for each
 * shown slot after the first. On the exit event Process grants either the whole bundle, or one
 * unit of the reward plus XP.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet.SVG;
using Jet.Menus;


public class MenuLayerScavengePopup : MenuLayerMessageBox
{
    private enum MenuAction
    {
        eExit = 10000
    }

    /// <summary>
    /// Static so SetData can be called before the popup is opened; the values stay after closing
    /// until the next SetData.
    /// </summary>
    private static ScavengeRewardData m_Reward = null;
    private static EconomyLevelData m_BuildingData = null;
    private static ResourceBundle m_BundleReward = null;

    /// <summary>
    /// Parallel lists where index i is slot i; Instance adds three entries to each, which caps a
    /// bundle at three shown items.
    /// </summary>
    private List<SVGText> m_ResourceAmountText = new List<SVGText>();
    private List<SVGText> m_ResourceNameText = new List<SVGText>();
    private List<SVGImage> m_ResourceIcon = new List<SVGImage>();
    private List<SVGEntity> m_Slot = new List<SVGEntity>();
    private SVGEntity m_SlotsAlignNull;
    
    private SVGParticleSystem m_ParticleSystem;

    public override bool Instance()
    {
        bool bReturnValue = base.Instance();

        // The order of these Add calls fixes which SVG elements form slots 0, 1 and 2.
        m_ResourceIcon.Add(GetSVGResource().FindImage("VAR:Icon"));
        m_ResourceNameText.Add(GetSVGResource().FindText("VAR:Name"));
        m_ResourceIcon.Add(GetSVGResource().FindImage("VAR:Icon02"));
        m_ResourceNameText.Add(GetSVGResource().FindText("VAR:Name02"));
        m_ResourceIcon.Add(GetSVGResource().FindImage("VAR:Icon03"));
        m_ResourceNameText.Add(GetSVGResource().FindText("VAR:Name03"));

        m_ResourceAmountText.Add(GetSVGResource().FindText("VAR:Amount"));
        m_ResourceAmountText.Add(GetSVGResource().FindText("VAR:Amount02"));
        m_ResourceAmountText.Add(GetSVGResource().FindText("VAR:Amount03"));

        m_Slot.Add(GetSVGResource().Find("Slot01_NULL"));
        m_Slot.Add(GetSVGResource().Find("Slot02_NULL"));
        m_Slot.Add(GetSVGResource().Find("Slot03_NULL"));

        m_SlotsAlignNull = GetSVGResource().Find("SlotsAlignNull");

        // The particle system is parented under the VFX node, and EnterPage reloads and triggers
        // it each time the popup opens.
        m_ParticleSystem = new SVGParticleSystem();
        GetSVGResource().Find("VFX_SparkleExplosion_NULL").AddChild(m_ParticleSystem);
        return (bReturnValue);
    }

    public override void EnterPage()
    {
        base.EnterPage();

        Jet.Debug.Assert(m_Reward != null || m_BundleReward != null, "No reward has been set. Did you call " +
            "SetData?");
        m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
        m_ParticleSystem.Trigger();

        // Every slot and its parts are hidden first, so entries from an earlier opening never
        // carry over.
        for(int i = 0; i < m_ResourceIcon.Count; i++)
        {
            m_ResourceIcon[i].SetVisible(false);
            m_ResourceNameText[i].SetVisible(false);
            m_ResourceAmountText[i].SetVisible(false);
            m_Slot[i].SetVisible(false);
        }

        if(m_Reward != null)
        {
            // A single reward shows only icon and name, with no amount text, and keeps the row
            // centred at x = 0.
            Jet.Singleton<Economy>.Instance().SetResourceIcon(m_ResourceIcon[0], m_Reward.m_Reward);
            m_ResourceNameText[0].SetTextTag(m_Reward.m_Reward);
            m_SlotsAlignNull.SetPositionX(0f);
            m_Slot[0].SetVisible(true);
            m_ResourceIcon[0].SetVisible(true);
            m_ResourceNameText[0].SetVisible(true);
        }
        else if(m_BundleReward != null)
        {
            int currentIconCount = 0;
            if(m_BundleReward.m_Resources.Count > 0)
            {
                // Slots follow the dictionary's enumeration order. Amount text shows only for
                // counts above 1, so a count of 1 shows just the name. Resources, coins and
                // premium together must not exceed the three slots.
                foreach(KeyValuePair<string, int> keyValuePair in m_BundleReward.m_Resources)
                {
                    Jet.Singleton<Economy>.Instance().SetResourceIcon(m_ResourceIcon[currentIconCount],
                        keyValuePair.Key);
                    m_ResourceNameText[currentIconCount].SetTextTag(keyValuePair.Key);
                    if(keyValuePair.Value > 1)
                    {
                        m_ResourceAmountText[currentIconCount].SetVisible(true);
                        m_ResourceAmountText[currentIconCount].SetText(keyValuePair.Value.ToString());
                    }
                    m_ResourceIcon[currentIconCount].SetVisible(true);
                    m_ResourceNameText[currentIconCount].SetVisible(true);
                    m_Slot[currentIconCount].SetVisible(true);
                    currentIconCount++;
                }
            }
            if(m_BundleReward.m_Coins > 0)
            {
                // Coins and premium put their amount in the name text rather than the amount text.
                m_ResourceIcon[currentIconCount].SetTexture("SVG/PNG/ResourceIcon_Coins.png", false, Vector2.zero);
                m_ResourceNameText[currentIconCount].SetText(m_BundleReward.m_Coins.ToString());
                m_ResourceIcon[currentIconCount].SetVisible(true);
                m_ResourceNameText[currentIconCount].SetVisible(true);
                m_Slot[currentIconCount].SetVisible(true);
                currentIconCount++;
            }
            if(m_BundleReward.m_Premium > 0)
            {
                m_ResourceIcon[currentIconCount].SetTexture("SVG/PNG/ResourceIcon_Premium.png", false, Vector2.zero);
                m_ResourceNameText[currentIconCount].SetText(m_BundleReward.m_Premium.ToString());
                m_ResourceIcon[currentIconCount].SetVisible(true);
                m_ResourceNameText[currentIconCount].SetVisible(true);
                m_Slot[currentIconCount].SetVisible(true);
                currentIconCount++;
            }
            // Shifting 185 per extra slot recentres the row: 0 or 1 slot gives 0, 2 slots give
            // -185, and 3 give -370.
            if(currentIconCount <= 1)
            {
                m_SlotsAlignNull.SetPositionX(0f);
            }
            else if(currentIconCount == 2)
            {
                m_SlotsAlignNull.SetPositionX(-185f);
            }
            else
            {
                m_SlotsAlignNull.SetPositionX(-370f);
            }
        }
    }

    override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if(base.ExitPage(action) == false)
            return (false);

        return (true);
    }

    override public void Process()
    {
        base.Process();

        // NOTE: without this, our input will get processed many times based on the layers in position in the stack
        if(HasFocus() == false)
            return;

        CameraController.GetInstance().SetMenusHasTouch();

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if(menuEvent > 0)
        {
            MenuAction action = (MenuAction)menuEvent;
            switch(action)
            {
                case MenuAction.eExit:
                    // Rewards are granted only when this event is handled.
                    if(m_BundleReward != null)
                    {
                        Jet.Singleton<Economy>.Instance().AwardResources(m_BundleReward, false);
                    }
                    if(m_Reward != null)
                    {
                        // A single reward always grants one unit.
                        Jet.Singleton<Economy>.Instance().ModifyResourceAmount(m_Reward.m_Reward, 1, false);
                        if(m_BuildingData != null)
                        {
                            // XP comes from the building's removal time in seconds, converted by
                            // Economy; without building data a flat 1 XP is awarded.
                            int xpAmount = Jet.Singleton<Economy>.Instance().ConvertTimeToXP(m_BuildingData.
                                m_RemovalTimeSecs);
                            Jet.Singleton<Economy>.Instance().AwardXP(xpAmount);
                        }
                        else
                        {
                            Jet.Singleton<Economy>.Instance().AwardXP(1);
                        }
                    }
                    // The static reward data is not cleared here and stays until the next SetData.
                    MenuRoot.Instance().RemovePopup("MenuLayerScavengePopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Clears the bundle so EnterPage and Process take the single-reward path.
    /// </summary>
    public static void SetData(ScavengeRewardData reward, EconomyLevelData buildingLevelData)
    {
        m_Reward = reward;
        m_BuildingData = buildingLevelData;
        m_BundleReward = null;
    }
    /// <summary>
    /// Clears the single reward and building data so only the bundle is shown and granted.
    /// </summary>
    public static void SetData(ResourceBundle bundleReward)
    {
        m_Reward = null;
        m_BuildingData = null;
        m_BundleReward = bundleReward;
    }
}
