/*
 * Lets the player send one free person to scavenge this building for a random reward. When the
 * timed scavenge ends, the person is released and carries the reward away, and the building is
 * removed from the world. A click on the Scavenge context button picks the reward, allocates the
 * worker and starts the timer. Update then adds elapsed game time each frame, except while
 * production is off, while a campfire gathering is on, or until a worker reaches the building. A
 * non-empty reward string marks a scavenge as started, and elapsed versus duration splits it into
 * in progress or complete; that split drives the buttons, progress bar, harvest item and speed-up.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.SVG;

using Newtonsoft.Json.Linq;

public class ScavengableBuilding : Building
{
    /// <summary>
    /// Counts instances that have started and not yet been destroyed; the m_Counted guard counts
    /// each instance at most once.
    /// </summary>
    static public int ScavengableCount { get; private set; }

    public override bool UseOffsetCameraWhenSelected()
    {
        return false;
    }

    private bool m_Counted = false;

    /// <summary>
    /// Reward entry chosen when the scavenge starts, or looked up again by prize id on load; its
    /// reward is handed to the worker on completion.
    /// </summary>
    private ScavengeRewardData m_ScavengeData = null;

    /// <summary>
    /// These times are in the integer units of PlayerProfile game time; the duration comes from the
    /// building's economy removal time.
    /// </summary>
    protected int m_ScavengeTimeToComplete = 0;
    protected int m_ScavengeTimeElapsed = 0;
    protected int m_ScavengeTimeLastUpdated = 0;
    /// <summary>
    /// Non-empty once a scavenge has started, and the flag IsScavenging and IsScavengingComplete
    /// test; it is not cleared here because completion removes the building.
    /// </summary>
    protected string m_ScavengeReward = string.Empty;
    protected int m_ScavengeClaimed = 0;
    /// <summary>
    /// Raises the completion alert once per scavenge; reset whenever the building is not
    /// scavenging.
    /// </summary>
    private bool m_AlertShown = false;

    /// <summary>
    /// Starts true, so a scavenge loaded from a save resumes without waiting. It is set false when
    /// a scavenge starts or a campfire gathering pauses it, and Update sets it true again once any
    /// scavenger stands at this building.
    /// </summary>
    private bool m_AScavengeWorkerHasArrived = true;

    private List<PeopleManager.Person> m_Scavengers = new List<PeopleManager.Person>();

    #region Accessors

    public ScavengeRewardData ScavengeRewardData { get { return m_ScavengeData; } }
    public int ScavengeClaimed { get { return m_ScavengeClaimed; } set { m_ScavengeClaimed = value; } }
    public string ScavengeReward { get { return m_ScavengeReward; } }

    #endregion

    public override void Start()
    {
        base.Start();

        if (m_Counted == false)
        {
            m_Counted = true;
            ++ScavengableCount;
        }
    }

    public override float GetContextMenuYOffset()
    {
        // Uses a smaller menu offset while an action is in progress and a larger one otherwise.
        if( HasInProgressAction() )
            return 50;

        return 220;
    }
    public override void OnDestroy()
    {
        base.OnDestroy();

        if (m_Counted == true)
        {
            m_Counted = false;
            --ScavengableCount;
        }
    }

    public override void Update()
    {
        base.Update();

        // Paused time is dropped, not deferred: the last-updated stamp still advances below, so a
        // pause from time 100 to 105 adds nothing to elapsed.
        bool scavengePaused = IsProductionEnabled() == false;

        // A campfire gathering pauses progress and also makes the scavenge wait for a worker to
        // arrive again once the gathering ends.
        if( ( CampFire.GetInstance() != null ) && ( CampFire.GetInstance().IsGatherAtFireEnabled() == true ) )
        {
            scavengePaused = true;
            m_AScavengeWorkerHasArrived = false;
        }
        else
        {
            // Wait for a worker to arrive before progressing the scavenge

            if( m_AScavengeWorkerHasArrived == false )
            {
                // Any one scavenger at its allocated building is enough to resume; with no
                // scavengers listed, the scavenge stays paused.
                for( int i = 0; i < m_Scavengers.Count; ++i )
                {
                    if( m_Scavengers[ i ].IsAtAllocatedBuilding() == true )
                    {
                        m_AScavengeWorkerHasArrived = true;
                        break;
                    }
                }

                if( m_AScavengeWorkerHasArrived == false )
                    scavengePaused = true;
            }
        }

        if (IsScavenging() == true)
        {
            int currentTime = PlayerProfile.Instance().GetGameTime();
            // The delta is measured in game time, so progress follows the profile clock rather
            // than frame rate.
            int deltaTimer = (currentTime - m_ScavengeTimeLastUpdated);
            m_ScavengeTimeLastUpdated = currentTime;

            m_ScavengeTimeElapsed += scavengePaused ? 0 : deltaTimer;

            if (GameCheats.SKIP_HARVEST_TIME == true)
            {
                // The cheat pushes elapsed past the duration, so this frame completes the
                // scavenge.
                m_ScavengeTimeElapsed = m_ScavengeTimeToComplete + 1;
            }

            // Elapsed can reach the duration inside this branch because IsScavenging was checked
            // before the delta was added.
            if (m_ScavengeTimeElapsed >= m_ScavengeTimeToComplete && m_AlertShown == false)
            {
                m_AlertShown = true;
                Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_ScavengeComplete", this);
            }

            // Completes the scavenge in the frame its time runs out, as a finished harvest is: the
            // scavenger carries the reward to the store and the ruin is removed.
            Harvest();
        }
        else
        {
            m_AlertShown = false;
        }
    }

    protected override void AddContextButtons(ref List<ContextButton> buttons)
    {
        base.AddContextButtons(ref buttons);

        // The button appears only while no scavenge has started; once one starts, completion
        // removes the building, so the button does not come back.
        if (IsNotBeingBuilt() == true && string.IsNullOrEmpty( m_ScavengeReward ) == true )
        {
            buttons.Add(new ContextButton("Scavenge", ContextButton.Icon.Scavenge, true, false, false));
        }
    }

    public override void OnContextButton(ContextButton button)
    {
        base.OnContextButton(button);

        if (button.m_ID == "Scavenge")
        {
            if (GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount() > 0)
            {
                // The reward is picked at random for this building's database id at the player's
                // truncated XP level.
                m_ScavengeData =  ScavengeDatabase.Instance().GetRandomRewardForLevel( m_DatabaseID, Jet.Singleton<Economy>.Instance().XpLevelTruncated );

                // Exactly one person is requested; CompleteScavenging later hands the reward to
                // the first entry of this list.
                m_Scavengers = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(1, this, PeopleManager.Person.BuildingAllocationReason.eScavenge);

                // The timer stamp starts at the current game time, so the first Update delta
                // covers only time since the click.
                m_ScavengeTimeLastUpdated = PlayerProfile.Instance().GetGameTime();
                m_ScavengeTimeToComplete = GetEconomyData().m_RemovalTimeSecs;
                m_ScavengeTimeElapsed = 0;
                m_ScavengeClaimed = 0;
                m_AScavengeWorkerHasArrived = false;
                // Assigned last because a non-empty reward is what makes IsScavenging true; if the
                // chosen entry's reward string is empty, the scavenge never counts as started.
                m_ScavengeReward = m_ScavengeData.m_Reward;
                
            }
            else
            {
                MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "NotEnoughPeople", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
            }
        }
 
    }

    public override bool Harvest()
    {
        // Base harvesting takes priority; only when it reports nothing is a finished scavenge
        // completed. The result is true on every path.
        if( base.Harvest() == false )
        {
            if (IsScavengingComplete())
            {
                CompleteScavenging();
                return true;
            }
        }
        return true;
    }

    public override bool HasInProgressAction()
    {
        return base.HasInProgressAction() || IsScavenging();
    }
    public override bool HasHarvestAction()
    {
        return base.HasHarvestAction() || IsScavengingComplete();
    }
    public bool IsScavenging()
    {
        // In progress means a reward is set and elapsed is below the duration;
        // IsScavengingComplete covers the rest, and both are false before a scavenge starts.
        return string.IsNullOrEmpty(m_ScavengeReward) == false && m_ScavengeTimeElapsed < m_ScavengeTimeToComplete;
    }
    public bool IsScavengingComplete()
    {
        return string.IsNullOrEmpty(m_ScavengeReward) == false && m_ScavengeTimeElapsed >= m_ScavengeTimeToComplete;
    }

    public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
    {
        base.SetHarvestItem(item);

        if (IsScavengingComplete())
        {
            // A scavenge yields a single claim, so remaining is 1 minus claimed; with nothing
            // claimed, the item shows 1.
            int claim = 1;
            int remaining = claim - m_ScavengeClaimed;

            item.m_Icon.SetTexture(ContextButton.Icon.Scavenge, false, Vector2.zero);
            item.m_Number.SetText(remaining.ToString());
            // The label warns when the store is full and otherwise shows the completion text.
            if( Jet.Singleton<Economy>.Instance().IsStoreFull() )
                item.m_Label.SetTextTag("StoreFull");
            else
                item.m_Label.SetTextTag("ScavegingCompleteContextLabel");

            item.RefreshBG();
        }
    }

    public override bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
    {
        // The base progress bar wins; the scavenge bar is drawn only when base has nothing to
        // show.
        if( base.SetProgressBar( bar ) == true )
            return true;
        else if (IsScavenging())
        {
            int timeElapsed = m_ScavengeTimeElapsed;
            int timeToComplete = m_ScavengeTimeToComplete;
            int timeLeft = m_ScavengeTimeToComplete - m_ScavengeTimeElapsed;

            // For example, 30 elapsed of 120 gives a bar scale of 0.25 and shows 90 as the time
            // left.
            float progress = Mathf.Clamp01((float)timeElapsed / (float)timeToComplete);
            bar.m_BarAnimationScaleNull.SetScale(new Vector4(progress, 1.0f, 1.0f, 1.0f));
            bar.m_Icon.SetTexture(ContextButton.Icon.Scavenge, false, Vector2.zero);
            bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2); 

            return true;
        }

        return false;
    }

    public override bool SpeedUpCurrentTask()
    {
        if( base.SpeedUpCurrentTask() == false && IsScavenging())
        {
            // Economy receives CompleteScavenging as the action to run and GetScavengingTimeLeft
            // as the source of remaining time, both bound to this instance.
            Jet.Singleton<Economy>.Instance().SpeedUpTask( CompleteScavenging, GetScavengingTimeLeft, "SpeedUpScavenging" );
            return true;
        }

        return false;
    }

    public void CompleteScavenging()
    {
        // Workers are released first, then the first one is given one unit of the reward to carry;
        // the list is cleared only afterwards, so index 0 still resolves.
        GameWorld.GetInstance().GetPeopleManager().DeAllocatePeople(m_Scavengers);
        m_Scavengers[0].SetCaryingResource(m_ScavengeData.m_Reward, 1);
        m_Scavengers.Clear();

        Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eScavengeHarvest);

        // The timer stamp is cleared before the building is removed and an autosave is requested.
        m_ScavengeTimeLastUpdated = 0;
        GameWorld.GetInstance().RemoveBuilding(this);
        GameWorld.GetInstance().RequestAutoSave();
    }

    public int GetScavengingTimeLeft()
    {
        // Returns zero when idle or already complete; while scavenging, the duration exceeds
        // elapsed, so the result is positive.
        if ( IsScavenging() == true )
        {
            return m_ScavengeTimeToComplete - m_ScavengeTimeElapsed;
        }
        return 0;
    }

    #region Serialization

    protected override void Serialize(ref JObject data)
    {
        base.Serialize(ref data);

        // Scavenge state is written only while workers are assigned; the alert and arrival flags
        // are not saved.
        if (m_Scavengers.Count > 0)
        {
            JObject scavengeData = new JObject();

            // The reward entry is stored by its prize id and looked up again by that id on load.
            scavengeData["SAction"] = m_ScavengeData.m_PrizeId;
            scavengeData["SClaimed"] = m_ScavengeClaimed;
            scavengeData["SDuration"] = m_ScavengeTimeToComplete;
            scavengeData["SElapsed"] = m_ScavengeTimeElapsed;
            scavengeData["SUpdated"] = m_ScavengeTimeLastUpdated;
            scavengeData["SReward"] = m_ScavengeReward;
            JArray workers = new JArray();
            for (int i = 0; i < m_Scavengers.Count; ++i)
            {
                workers.Add(m_Scavengers[i].Id);
            }
            scavengeData["SWorkers"] = workers;

            data["SData"] = scavengeData;
        }
    }
    public override void DeSerialize(JToken data)
    {
        base.DeSerialize(data);

        JToken scavengeData = data["SData"];
        // Nothing is restored during a world reset, and each key is optional, so missing entries
        // keep their current values.
        if (scavengeData != null && GameWorld.GetInstance().IsPerformingReset() == false)
        {
            JToken action = scavengeData["SAction"];
            if (action != null)
            {
                m_ScavengeData = ScavengeDatabase.Instance().GetRewardData( scavengeData["SAction"].ToString() );
            }
            JToken reward = scavengeData["SReward"];
            if (reward != null)
            {
                m_ScavengeReward = reward.ToString();
            }

            JToken duration = scavengeData["SDuration"];
            if (duration != null)
            {
                m_ScavengeTimeToComplete = (int)duration;
            }
            JToken elapsed = scavengeData["SElapsed"];
            if (elapsed != null)
            {
                m_ScavengeTimeElapsed = (int)elapsed;
            }
            JToken updated = scavengeData["SUpdated"];
            if (updated != null)
            {
                m_ScavengeTimeLastUpdated = (int)updated;
            }
            JToken workers = scavengeData["SWorkers"];
            if (workers != null)
            {
                JArray workerIDs = workers as JArray;
                for (int i = 0; i < workerIDs.Count; ++i)
                {
                    // Loaded workers are appended and allocated to this building again, with
                    // harvesting as the allocation reason.
                    PeopleManager.Person person = GameWorld.GetInstance().GetPeopleManager().GetPersonById((int)workerIDs[i]);
                    person.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eHarvesting);
                    m_Scavengers.Add(person);
                }
            }
            JToken claimed = scavengeData["SClaimed"];
            if (claimed != null)
            {
                m_ScavengeClaimed = (int)claimed;
            }
        }
    }

    #endregion

    /// <summary>
    /// Left empty, so no build-complete alert is added for this building.
    /// </summary>
    protected override void AddBuildCompleteAlert()
    {
    }
    public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
        // Workers play the scavenge interaction while scavenging; otherwise the base choice
        // applies.
        if (IsScavenging())
            return AnimationMappings.AnimationID.Interact_Scavenge;

        return base.GetAIInteractionAnimation(person);
    }
}
