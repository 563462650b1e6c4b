/*
 * Shows a level-up panel. Rewards stored through the static SetRewards are laid out in up to three
 * reward slots when the page is entered, while analytics, celebration, sound and particle effects
 * start at the same time. Instance must run first, because it looks up the SVG elements and
 * attaches the particle system that EnterPage and Process use. While the page has focus, Process
 * keeps the level text and camera updated and handles close or share menu events. A successful
 * ExitPage clears the stored rewards and the showing flag, so SetRewards is needed again before
 * each showing.
 */
using UnityEngine;
using Jet;
using Debug = Jet.Debug;
using Jet.SVG;
using System.Collections.Generic;

public class MenuLayerHUDLevelUp : MenuLayerHUDBase
{
    /// <summary>
    /// Process compares these values with the current menu event number: 701 closes the page and
    /// 702 shares.
    /// </summary>
    enum MenuAction
    {
        eClose = 701,
        eShare = 702
    }

    /// <summary>
    /// The four reward lists run in parallel: index i in each list refers to the same slot, and
    /// Instance fills slots 1 to 3 in order.
    /// </summary>
    List<SVGImage>          m_RewardImages = new List<SVGImage>();
    List<SVGEntity>         m_RewardObjects = new List<SVGEntity>();
    List<SVGText>           m_RewardAmounts = new List<SVGText>();
    List<SVGText>           m_RewardTitles = new List<SVGText>();
    SVGParticleSystem       m_ParticleSystem = null;
    SVGText                 m_LevelText = null;
    SVGEntity               m_FBShare = null;
    SVGEntity               m_RewardsNull = null;

    /// <summary>
    /// Static, so the rewards can be set before the page is entered; ExitPage sets it back to null.
    /// </summary>
    static ResourceBundle   m_Rewards = null;
    static bool             m_IsShowing = false;
    
    public override bool Instance()
    {
        bool result = base.Instance();
        m_LevelText = GetSVGResource().FindText("LevelDisplay");
        m_RewardsNull = GetSVGResource().Find("Rewards_NULL");
        m_RewardImages.Add(GetSVGResource().FindImage("Rewards_Icon1"));
        m_RewardImages.Add(GetSVGResource().FindImage("Rewards_Icon2"));
        m_RewardImages.Add(GetSVGResource().FindImage("Rewards_Icon3"));
        m_RewardObjects.Add(GetSVGResource().Find("Reward1_NULL"));
        m_RewardObjects.Add(GetSVGResource().Find("Reward2_NULL"));
        m_RewardObjects.Add(GetSVGResource().Find("Reward3_NULL"));
        m_RewardAmounts.Add(GetSVGResource().FindText("VAR:Rewards1"));
        m_RewardAmounts.Add(GetSVGResource().FindText("VAR:Rewards2"));
        m_RewardAmounts.Add(GetSVGResource().FindText("VAR:Rewards3"));
        m_RewardTitles.Add(GetSVGResource().FindText("Reward1_Title"));
        m_RewardTitles.Add(GetSVGResource().FindText("Reward2_Title"));
        m_RewardTitles.Add(GetSVGResource().FindText("Reward3_Title"));
        m_FBShare = GetSVGResource().Find("FB_Share");
        m_ParticleSystem = new SVGParticleSystem();
        // The particle system sits under the sparkle null element, so it draws at that element's
        // position. EnterPage loads and triggers its effect.
        GetSVGResource().Find("VFX_SparkleExplosion_NULL").AddChild(m_ParticleSystem);
        return result;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        AnalyticsEvent analyticsEvent = new AnalyticsEvent("levelUp");
        analyticsEvent.SetParameter("levelUpName", "LEVEL " + Jet.Singleton<Economy>.Instance().XpLevelTruncated);
        Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);

        AICharacter.SetGlobalCelebration(true);

        if (CampFireVFX.s_CampFireVFX != null)
        {
            CampFireVFX.s_CampFireVFX.TriggerBoostVFX();
        }

        m_IsShowing = true;
        // Requires SetRewards since the last ExitPage, because m_Rewards is read directly below.
        Jet.Debug.Assert(m_Rewards != null, "LevelUp: Rewards are null! Did you call SetRewards?");
        Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eLevelUp);

        // Collects one text line per positive reward, for example "Coins x 50\n". Resources that
        // get no slot are still included.
        string rewardString = "";

        if (m_Rewards.m_Coins > 0)
        {
            rewardString += "Coins x " + m_Rewards.m_Coins + "\n";
        }

        if (m_Rewards.m_Premium > 0)
        {
            rewardString += "Premium x " + m_Rewards.m_Premium + "\n";
        }

        // Hides every slot first, so slots filled on an earlier showing with more rewards do not
        // stay visible.
        for (int i = 0; i < m_RewardObjects.Count; ++i)
        {
            m_RewardObjects[i].SetVisible(false);
        }

        // Counts the filled slots. Coins come first, then premium, then resources in dictionary
        // order, and only positive amounts count. Example: 50 coins, 0 premium, wood 3 and stone 2
        // fill slots with coins, wood and stone.
        int index = 0;

        if (m_Rewards.m_Coins > 0 && index < m_RewardObjects.Count)
        {
            m_RewardObjects[index].SetVisible(true);
            m_RewardImages[index].SetTexture("HUD_Icon_Currency.png");
            m_RewardAmounts[index].SetText(m_Rewards.m_Coins.ToString());
            m_RewardTitles[index].SetText("Coins");
            ++index;
        }

        if (m_Rewards.m_Premium > 0 && index < m_RewardObjects.Count)
        {
            m_RewardObjects[index].SetVisible(true);
            m_RewardImages[index].SetTexture("HUD_Icon_PremiumCurrency.png");
            m_RewardAmounts[index].SetText(m_Rewards.m_Premium.ToString());
            m_RewardTitles[index].SetText("Premium");
            ++index;
        }

        foreach (KeyValuePair<string, int> kvp in m_Rewards.m_Resources)
        {
            if (kvp.Value > 0)
            {
                // Positive resources beyond the slot count get no slot on screen, but they are
                // still added to rewardString.
                if (index < m_RewardObjects.Count)
                {
                    m_RewardObjects[index].SetVisible(true);
                    Singleton<Economy>.Instance().SetResourceIcon(m_RewardImages[index], kvp.Key);
                    m_RewardAmounts[index].SetText(kvp.Value.ToString());
                    m_RewardTitles[index].SetTextTag(kvp.Key);
                    ++index;
                }

                rewardString += string.Format("{0} x {1}\n", kvp.Key, kvp.Value);
            }
        }

        // Position the rewards
        if (index == 1)
        {
            m_RewardsNull.SetPositionX(0);
        }
        else if (index == 2)
        {
            // The row is shifted left so that the filled slots stay centred: one slot uses 0, two
            // use -130.
            m_RewardsNull.SetPositionX(-130);
        }
        else
        {
            // Covers both three filled slots and zero filled slots.
            m_RewardsNull.SetPositionX(-265);
        }

        m_FBShare.SetVisible(GameConfig.FB_ENABLED);
        m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
        AudioManager.Instance().PlaySFX("SFX_LevelUpFanfare");
        GetSubAnimationPlayer(0).PlaySequence("In");
        m_ParticleSystem.Trigger();
        MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        // Runs only after the base exit succeeds, so a refused exit leaves the rewards and the
        // showing flag in place.
        m_Rewards = null;
        m_IsShowing = false;
        AICharacter.SetGlobalCelebration(false);
        EventManager.Instance().TriggerEvent("lvlClose");
        MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);

        return true;
    }

    public override void Process()
    {
        base.Process();

        // Returning early leaves the menu event for whichever layer has focus.
        if (!HasFocus())
        {
            return;
        }

        if ((CameraController.GetInstance() != null) && CampFire.GetInstance() != null)
        {
            CameraController.GetInstance().ScrollTowardsWorldPoint(CampFire.GetInstance().transform.position, false);
            CameraController.GetInstance().SetMenusHasTouch();
        }

        string levelString = DictionaryManager.Instance().GetDictionary().GetPhrase("LevelDisplay");

        // Fills the localized phrase's placeholder with XpLevel cast to int. The analytics event
        // uses XpLevelTruncated instead.
        m_LevelText.SetText(string.Format(levelString, ((int)Jet.Singleton<Economy>.Instance().XpLevel).ToString()));

        switch (MenuRoot.Instance().GetMenuVars().MenuEvent)
        {
            case (int)MenuAction.eClose:
                GameWorld.GetInstance().RequestAutoSave();
                MenuRoot.Instance().StartMenu("HUD");
                // Resetting the event to 0 stops the next Process call from handling it again.
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;
            case (int)MenuAction.eShare:
                FacebookManager.Instance().Share();
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;
        }
    }

    public static void SetRewards(ResourceBundle rewards)
    {
        m_Rewards = rewards;
    }

    /// <summary>
    /// True from EnterPage until a successful ExitPage.
    /// </summary>
    public static bool IsShowing()
    {
        return m_IsShowing;
    }
}
