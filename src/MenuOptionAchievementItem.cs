/*
 * Fills one achievement row in a list from the achievements database entry at the row's index.
 * SetMenuData looks up the row's text, progress, claim and star nodes once, under the child named
 * by the element's name attribute. Refresh then writes the title, description, reward, progress
 * and claimed stars for that index.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuOptionAchievementItem : MenuOption
{
    private const int m_MaxStars = 3;

    private SVGText m_Title;
    private SVGText m_Count;
    private SVGText m_Description;
    private SVGText m_Reward;
    private SVGEntity m_ProgressBar;
    private SVGEntity m_ClaimButton;
    private SVGPanel m_CountFill;
    private SVGEntity m_CountBackground;
    /// <summary>
    /// Slot i holds the node named Star(i+1), so Star1 to Star3 fill slots 0 to 2.
    /// </summary>
    public SVGEntity[] m_Stars = new SVGEntity[m_MaxStars];

    public override void SetMenuData( MenuLayer layer, SVGResource svg, System.Xml.XmlElement element )
    {
        base.SetMenuData( layer, svg, element );

        string name = element.GetAttribute( "name" );
        SVGEntity root = m_SVGEntity.Find( m_SVGEntity, name, typeof( SVGEntity ) );

        m_Title = root.Find(root, "AchievementTitle", typeof(SVGText)) as SVGText;
        m_Description = root.Find(root, "AchievementDescription", typeof(SVGText)) as SVGText;
        m_Count = root.Find(root, "VAR:Progress", typeof(SVGText)) as SVGText;
        m_Reward = root.Find(root, "VAR:Reward", typeof(SVGText)) as SVGText;
        m_ProgressBar = root.Find(root, "Progress_Null", typeof(SVGEntity));
        m_ClaimButton = root.Find(root, "Claim_Null", typeof(SVGEntity));
        m_CountFill = root.Find(root, "ProgressFill", typeof(SVGPanel)) as SVGPanel;
        m_CountBackground = root.Find<SVGEntity>("ProgressBG");

        for( int i = 0; i < m_MaxStars; i++ )
        {
            int index = i + 1;
            m_Stars[i] = root.Find(root, "Star" + index, typeof(SVGEntity));
        }
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        System.Collections.ObjectModel.ReadOnlyCollection<AchievementData> data = AchievementsDatabase.Instance().GetAchievements();

        // An index past the end of the list leaves the row showing whatever it held before.
        if (data.Count > index)
        {
            AchievementData achievement = data[index];

            m_Title.SetTextTag(achievement.GetTitleTag());
            m_Description.SetTextTag(achievement.GetDescriptionTag());
            m_Reward.SetText(achievement.GetNextReward().ToString());
            m_Count.SetText(string.Format("{0} / {1}", achievement.GetCount(), achievement.GetTarget()));
            m_Count.SetVisible(true);

            // update star count
            int starsClaimed = 0;
            // Each star is shown only if its claimed flag is set; for example, flags true, true,
            // false show two stars and give starsClaimed 2. The flags array needs at least three
            // entries.
            for (int i = 0; i < m_MaxStars; i++)
            {
                m_Stars[i].SetVisible(achievement.m_Claimed[i]);

                if (achievement.m_Claimed[i])
                {
                    starsClaimed++;
                }
            }

            float completion = achievement.GetCompletionRatio();
            m_CountFill.SetHorizontalFillCrop(completion);
            m_CountFill.SetVisible(true);
            m_CountBackground.SetVisible(true);

            // The claim button takes the place of the progress bar while a star is waiting to be
            // claimed.
            bool waitingToClaim = achievement.IsWaitingToClaimStar();
            m_ProgressBar.SetVisible(!waitingToClaim);
            m_ClaimButton.SetVisible(waitingToClaim);
 
            // With all three stars claimed, the progress bar node stays visible, but its fill,
            // background and count are hidden and no claim button is shown.
            if (starsClaimed >= m_MaxStars)
            {
                m_ProgressBar.SetVisible(true);
                m_ClaimButton.SetVisible(false);
                m_CountFill.SetVisible(false);
                m_CountBackground.SetVisible(false);
                m_Count.SetVisible(false);
            }
        }
    }
}
