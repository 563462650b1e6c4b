/*
 * Tracks a streak of daily rewards that runs from day 1 to day 7, and the crate it may unlock; the
 * state is saved and loaded as JSON. Update does nothing until DeSerialize has run. Once the game
 * world is fully loaded, Update compares the profile's game day with the last day it handled, then
 * advances, restarts or starts the streak. Whenever a world exists, it shows the daily rewards
 * popup while a reward is pending, the HUD is current and no loading screen or other popup is in
 * the way. OnClaimDailyReward marks one crate type as available, and ClaimCrate turns that crate
 * into a resource bundle shown in a scavenge popup.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet;

public class DailyRewardsManager : Singleton<DailyRewardsManager>
{
    /// <summary>
    /// At -1 no day has been handled yet. The first day that qualifies sets it to 0 without
    /// offering a reward, and after that it cycles from 1 to 7.
    /// </summary>
    private int m_RewardDay = -1;
    /// <summary>
    /// Starts far below any real day, so the first update without saved data sees a positive gap.
    /// </summary>
    private int m_GameDayOfLastUpdate = -100;

    private bool m_TodaysRewardAvailable;
    /// <summary>
    /// Each claim count selects the next crate definition for its size, so successive claims can
    /// give different crates.
    /// </summary>
    private int m_SmallCratesClaimed;
    private int m_LargeCratesClaimed;

    private bool m_SmallCrateAvailable;
    private bool m_LargeCrateAvailable;

    private bool m_Deserialised = false;
    /// <summary>
    /// Once a crate has been granted this session, a day rollover no longer clears the crate flags.
    /// </summary>
    private bool m_CratesSpawnedThisSession = false;

    #region UnityCalls

    private DailyRewardsManager()
    {

    }

    public void Update()
    {
        // Waiting keeps the default streak values from being processed before the saved day and
        // streak arrive.
        if (!m_Deserialised)
        {
            return;
        }

        if (GameWorld.GetInstance() != null)
        {
            if (GameWorld.GetInstance().IsFullyLoaded())
            {
                int day = PlayerProfile.Instance().GetGameDay();
                // For example, if the last handled day is 12 and today is 13, the gap is 1 and the
                // streak advances. If today is 15, the gap is 3 and the streak restarts at 1.
                int newDays = day - m_GameDayOfLastUpdate;

                if (newDays > 0)
                {
                    // Players below the required level get no reward, but the last handled day
                    // still moves forward, so those days are not counted as missed later.
                    if (Economy.Instance().XpLevelTruncated >= SettingsDatabase.Instance().GetIntSetting("DAILY_REWARD_MIN_XP_LEVEL"))
                    {
                        m_TodaysRewardAvailable = true;

                        if (!m_CratesSpawnedThisSession)
                        {
                            m_SmallCrateAvailable = false;
                            m_LargeCrateAvailable = false;
                        }

                        if (m_RewardDay < 0)
                        {
                            // The very first qualifying day only starts the streak. The next day
                            // then becomes day 1.
                            m_RewardDay = 0;
                            m_TodaysRewardAvailable = false;
                        }
                        else if (newDays > 1)
                        {
                            // A day was missed, just go back to day 1
                            m_RewardDay = 1;
                        }
                        else
                        {
                            m_RewardDay++;
                            // Wraps after the last day, so day 7 is followed by day 1.
                            if (m_RewardDay > 7)
                            {
                                m_RewardDay = 1;
                            }
                        }
                    }

                    m_GameDayOfLastUpdate = day;
                }
                else if(newDays < 0)
                {
                    // Day has gone backwards! player changed clock info?
                    m_GameDayOfLastUpdate = day;
                }
            }

            // we need to make sure to not go straight into the popup
            if (m_TodaysRewardAvailable &&
                !WeatherManager.Instance().HasSeasonChangePopupPending() &&
                !GameWorld.GetInstance().ShouldShowLoading() &&
                MenuLayerLoadScreen.GetInstance().IsFullyHidden() &&
                !MenuRoot.Instance().IsPopupShown(null) && MenuRoot.Instance().GetCurrentMenuName() == "HUD")
            {
                // The pending flag stays set after the popup is shown and is cleared only by
                // OnDailyRewardSeen, so the popup can be offered again on later frames until that
                // call.
                MenuRoot.Instance().ShowPopup("MenuLayerDailyRewardsPopup");
            }
        }
    }

    #endregion

    #region PublicMethods

    public void OnDailyRewardSeen()
    {
        // Only stops the popup from being offered. The streak day is left as it is.
        m_TodaysRewardAvailable = false;
    }

    public void OnClaimDailyReward(DailyRewardDatabase.DailyRewardData data)
    {
        // first, see if there is a crate to unlock
        m_SmallCrateAvailable = false;
        // Clearing both flags first means at most one crate type is available afterwards, and a
        // reward without a crate leaves neither.
        m_LargeCrateAvailable = false;

        if (data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eSmallCrate)
        {
            m_SmallCrateAvailable = true;

            m_CratesSpawnedThisSession = true;
        }
        else if (data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eLargeCrate)
        {
            m_LargeCrateAvailable = true;

            m_CratesSpawnedThisSession = true;
        }
    }

    public void ClaimCrate()
    {
        DailyRewardDatabase.DailyRewardData crateData = null;

        // Large takes precedence if both flags are set, for example after loading saved data. The
        // claim count advances even if the database returns no crate.
        if (m_LargeCrateAvailable)
        {
            crateData = DailyRewardDatabase.Instance().GetLargeCrate(m_LargeCratesClaimed);
            m_LargeCratesClaimed++;
        }
        else if (m_SmallCrateAvailable)
        {
            crateData = DailyRewardDatabase.Instance().GetSmallCrate(m_SmallCratesClaimed);
            m_SmallCratesClaimed++;
        }

        if (crateData != null)
        {
            ResourceBundle reward = new ResourceBundle();
            reward.m_Coins = crateData.m_Coins;
            reward.m_Premium = crateData.m_Premium;
            // Only the first item of the crate definition is added to the bundle.
            reward.SetResource(crateData.m_Item1, crateData.m_Item1Amount);

            MenuLayerScavengePopup.SetData(reward);
            MenuRoot.Instance().QueuePopup("MenuLayerScavengePopup");
        }

        // then reset crate spawn bool
        m_SmallCrateAvailable = false;
        // Both flags are cleared whether or not crate data was found, so each granted crate can be
        // claimed once.
        m_LargeCrateAvailable = false;
    }

    #endregion

    #region Accessors

    public int GetRewardDay()
    {
        return m_RewardDay;
    }

    public bool IsSmallCrateAvailable()
    {
        return m_SmallCrateAvailable;
    }

    public bool IsLargeCrateAvailable()
    {
        return m_LargeCrateAvailable;
    }
    #endregion

    #region Serialization
    public void Serialize(ref JObject data)
    {
        if (data != null)
        {
            // These keys must match the ones read in DeSerialize.
            data["RewardDay"] = m_RewardDay;
            data["LastUpdate"] = m_GameDayOfLastUpdate;
            data["TAvail"] = m_TodaysRewardAvailable;
            data["SmCrClaimed"] = m_SmallCratesClaimed;
            data["LgCrClaimed"] = m_LargeCratesClaimed;
            data["SmCrAvail"] = m_SmallCrateAvailable;
            data["LgCrAvail"] = m_LargeCrateAvailable;
        }
    }

    /// <summary>
    /// Missing keys keep their current values. m_Deserialised is set even when data is null, so
    /// Update starts working in either case.
    /// </summary>
    public virtual void DeSerialize(JToken data)
    {
        if (data != null)
        {
            if (data["RewardDay"] != null)
            {
                m_RewardDay = (int)data["RewardDay"];
            }

            if (data["LastUpdate"] != null)
            {
                m_GameDayOfLastUpdate = (int)data["LastUpdate"];
            }

            if (data["TAvail"] != null)
            {
                m_TodaysRewardAvailable = (bool)data["TAvail"];
            }

            if (data["SmCrClaimed"] != null)
            {
                m_SmallCratesClaimed = (int)data["SmCrClaimed"];
            }

            if (data["LgCrClaimed"] != null)
            {
                m_LargeCratesClaimed = (int)data["LgCrClaimed"];
            }

            if (data["SmCrAvail"] != null)
            {
                m_SmallCrateAvailable = (bool)data["SmCrAvail"];
            }

            if (data["LgCrAvail"] != null)
            {
                m_LargeCrateAvailable = (bool)data["LgCrAvail"];
            }
        }

        m_Deserialised = true;
    }
    #endregion
}
