/*
 * Fills a quest card from a QuestType: quantity, title, blurb, icon, timer, up to two rewards, and
 * the claim and dismiss buttons. SetMenuData must run first to look up every element under the
 * card root. SetQuest binds a quest and redraws the card. UpdateTimer can be called again each
 * frame to refresh the countdown. TrySetReward and HideUnusedRewards share m_ResourceIndex as a
 * cursor that packs positive rewards into the slots in order.
 */
using UnityEngine;
using Jet.SVG;
using Jet;

public class QuestCard
{

    public QuestType m_Quest;
    public SVGEntity m_Root;
    public SVGText m_Timer;
    public SVGText m_Qty;

    SVGText m_QuestTitle;
    SVGText m_QuestBlurb;
   
    SVGImage m_Icon;

    SVGText m_IconName;
    SVGEntity m_IconNamePlate;
    SVGEntity m_ClaimButton;
    SVGEntity m_DismissButton;

    SVGText m_ClaimLabel;
    
    SVGEntity m_Tick;
    const int m_RewardCount = 2;

    /// <summary>
    /// The next free reward slot; HideUnusedRewards resets it to 0 after each fill.
    /// </summary>
    int m_ResourceIndex = 0;



    SVGImage[] m_RewardIcon = new SVGImage[m_RewardCount];
    SVGText[] m_RewardQty = new SVGText[m_RewardCount];
    SVGEntity[] m_RewardFrame = new SVGEntity[m_RewardCount];

    public void SetMenuData(SVGEntity root)
    {
        m_Root = root;
        
        m_Qty = root.Find(root,"VAR:Qty",typeof(SVGText)) as SVGText;

        m_Timer = root.Find(root, "VAR:Timer", typeof(SVGText)) as SVGText;

        m_QuestTitle = root.Find(root, "VAR:QuestTitle", typeof(SVGText)) as SVGText;

        m_QuestBlurb = root.Find(root, "VAR:QuestBlurb", typeof(SVGText)) as SVGText;

        m_ClaimButton = root.Find(root, "Claim_Null", typeof(SVGEntity)) as SVGEntity;

        m_DismissButton = root.Find(root, "Discard_Null", typeof(SVGEntity)) as SVGEntity;

        m_Icon = root.Find(root, "VAR:ResourceIcon", typeof(SVGImage)) as SVGImage;

        m_IconName = root.Find<SVGText>("ResourceName");
        m_IconNamePlate = root.Find<SVGEntity>("HUD_MedMeterFrame_001");

        

        m_ClaimLabel = root.Find(root, "TaskButton_Text", typeof(SVGText)) as SVGText;

        m_Tick = root.Find(root, "Icon_Tick", typeof(SVGEntity)) as SVGEntity;

        m_ClaimLabel.SetTextTag("CollectOrderQuest");

        for (int i = 0; i < m_RewardCount; i++)
        {
            // Reward element names are numbered from 1, so slot 0 maps to "ResourceIcon01" and
            // "VAR:Reward1".
            int id = i + 1;
            m_RewardIcon[i] = root.Find(root, "ResourceIcon0" + id, typeof(SVGImage)) as SVGImage;
            m_RewardQty[i] = root.Find(root, "VAR:Reward" + id, typeof(SVGText)) as SVGText;

            
        }

        // The frames are looked up by explicit names rather than by the numbered pattern.
        m_RewardFrame[0] = root.Find<SVGEntity>("HUD_MedMeterFrame_Copy");
        m_RewardFrame[1] = root.Find<SVGEntity>("HUD_MedMeterFrame");

    }


   

    public void SetQuest(QuestType quest)
    {
        
        m_Quest = quest;

        // The quest is processed before its state is read, so IsComplete and the timer below
        // reflect current progress.
        m_Quest.Process();

        bool isGather = quest is QuestTypeGather;
        bool isWait = quest is QuestTypeWait;

      
        

        m_Root.SetVisible(true);

        int qty = quest.Data.CalculateQuantityNeeded(quest.CreatedAtLevel);

        // The quantity is shown only for gather quests with a positive amount, though the text is
        // set in every case.
        m_Qty.SetVisible(qty > 0 ? isGather : false);

        m_Qty.SetText(qty.ToString());

        m_ClaimLabel.SetVisible(false);

        m_Tick.SetVisible(true);

        UpdateTimer();
      
       

        //Get the icon
        m_Icon.SetVisible(true);

        // With no icon path the quest supplies its own texture. Otherwise the texture is loaded
        // under ASSET_MANAGER_ROOT, and a fixed render path is used if loading fails.
        if (string.IsNullOrEmpty(quest.GetIconPath()))
        {
            m_Icon.SetTexture(quest.GetIconTexure(), "Custom/SpriteShader", false, Vector2.zero);
        }
        else
        {
            Texture2D tex = PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + quest.GetIconPath(), typeof(Texture2D)) as Texture2D;
            if (tex != null)
            {
                m_Icon.SetTexture(tex, "Custom/SpriteShader", false, Vector2.zero);
            }
            else
            {
                m_Icon.SetTextureFromPath("SVG/PNG/BuildingRenders/TestCube_3x3");
            }
        }

        m_IconName.SetTextTag(quest.Data.GetResourceNameTag());
        m_IconNamePlate.SetVisible(true);

        int playerlevel = quest.CreatedAtLevel;

        // There are three candidate rewards but only two slots. Positive ones claim slots in the
        // order premium, coins, XP. For example, premium 0, coins 50 and XP 20 fill slot 0 with
        // coins and slot 1 with XP; if all three are positive, XP is not shown.
        TrySetReward(quest.Data.CalculateRewardPremium(playerlevel), "ResourceIcon_Premium.png");
        TrySetReward(quest.Data.CalculateRewardCoins(playerlevel), "ResourceIcon_Coins.png");
        TrySetReward(quest.Data.CalculateRewardXp(playerlevel), "ResourceIcon_XP.png");

        // Hides the slots left over and resets the cursor, so the next SetQuest starts filling
        // again from slot 0.
        HideUnusedRewards();

        if (quest.IsComplete())
        {
            m_QuestBlurb.SetTextTag(isGather ? "GatherCompleteBlurb" : "QuestCompleteBlurb");
        }
        else
        {
            m_QuestBlurb.SetText(quest.Data.GetBlurbForQuantity(qty));
        }

        m_QuestTitle.SetTextTag(quest.Data.m_TitleTag);

        // Wait quests never show the claim button, even when complete.
        m_ClaimButton.SetVisible(quest.IsComplete() && !isWait);

        // Dismissing is offered only from player XP level 3 upward.
        m_DismissButton.SetVisible(Singleton<Economy>.Instance().XpLevelTruncated >= 3);



        // Wait quests also hide the dismiss button, the name plate and all reward icons and
        // amounts, overriding the settings above.
        if (quest is QuestTypeWait)
        {
            m_DismissButton.SetVisible(false);
            m_IconNamePlate.SetVisible(false);
            for(int i = 0 ; i < m_RewardIcon.Length ; i++)
            {
                m_RewardIcon[i].SetVisible(false);
                m_RewardQty[i].SetVisible(false);
            }

        }

    }

    public void UpdateTimer()
    {
        if (m_Quest != null)
        {
            // The timer shows only for timed quests that are not yet complete. It counts down
            // ExpiresAt minus the current game time.
            m_Timer.SetVisible(m_Quest.Data.m_TimerInSecs > 0 && !m_Quest.IsComplete());
            m_Timer.SetNumber(m_Quest.ExpiresAt - PlayerProfile.Instance().GetGameTime(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2); 
        }
    }

    public void TrySetReward(int qty, string iconPath)
    {
        // A quantity of zero or less, or a full set of slots, leaves the cursor unchanged.
        if(qty >0 && m_ResourceIndex < m_RewardCount)
        {
            m_RewardIcon[m_ResourceIndex].SetTexture(iconPath, false, Vector2.zero);
            m_RewardQty[m_ResourceIndex].SetText(qty.ToString());
            m_RewardIcon[m_ResourceIndex].SetVisible(true);
            m_RewardQty[m_ResourceIndex].SetVisible(true);
            m_RewardFrame[m_ResourceIndex].SetVisible(true);
            m_ResourceIndex++;
        }
    }
    public void HideUnusedRewards()
    {
        while(m_ResourceIndex < m_RewardCount)
        {
            m_RewardIcon[m_ResourceIndex].SetVisible(false);
            m_RewardQty[m_ResourceIndex].SetVisible(false);
            m_RewardFrame[m_ResourceIndex].SetVisible(false);
            m_ResourceIndex++;
        }
        m_ResourceIndex = 0;
    }
}
