/*
 * Tracks one timed crafting job: its recipe, its assigned workers, and integer durations that
 * decide when the product is ready to harvest. The two-argument constructor starts a fresh job
 * from the recipe's TimeInSeconds and stamps the current game time. Serialize writes five scalar
 * keys plus an array of worker IDs. DeSerialize reads the same keys back and also reallocates each
 * stored worker to the building it is given.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CraftingTask
{

    public CraftingData m_CraftingData;

    /// <summary>
    /// Saved and restored as "Claimed"; nothing else in this class changes it.
    /// </summary>
    public int m_AlreadyClaimed = 0;

    public int m_TimeToComplete = 0;
    public int m_TimeElapsed = 0;
    public int m_TimeLastUpdated = 0;

    /// <summary>
    /// Starts as an empty list so that an instance built with the parameterless constructor can
    /// have workers appended by DeSerialize.
    /// </summary>
    public List<PeopleManager.Person> m_Workers = new List<PeopleManager.Person>();

    public bool m_AWorkerHasArrived = true;

    public CraftingTask()
    {

    }

    public CraftingTask(CraftingData data, List<PeopleManager.Person> assignedWorkers)
    {
        m_CraftingData = data;
        // Keeps the caller's list object itself, so later changes the caller makes to that list
        // show up here.
        m_Workers = assignedWorkers;
        m_TimeToComplete = data.TimeInSeconds;

        m_TimeLastUpdated = PlayerProfile.Instance().GetGameTime();
        m_TimeElapsed = 0;

    }

   
    

    public bool IsWaitingToBeHarvested()
    {
        if (GameCheats.SKIP_CRAFTING_TIME)
        {
            // Under the cheat, elapsed time is pushed one past the duration, which changes stored
            // state; a later Serialize saves this forced value.
            m_TimeElapsed = m_TimeToComplete+1;
        }

        // For example, a duration of 60 with 60 elapsed counts as ready.
        return m_TimeElapsed >= m_TimeToComplete;
    }
    public int GetTimeRemaining()
    {
        if (GameCheats.SKIP_CRAFTING_TIME)
        {
            m_TimeElapsed = m_TimeToComplete+1;

        }
        // Goes negative once elapsed passes the duration; with the cheat active it returns -1.
        return m_TimeToComplete - m_TimeElapsed;
    }

    public virtual void Serialize(ref JObject data)
    {
        data["Duration"] = m_TimeToComplete;
        data["Elapsed"] = m_TimeElapsed;
        data["Updated"] = m_TimeLastUpdated;
        data["Claimed"] = m_AlreadyClaimed;
        // Only the recipe id is saved; DeSerialize resolves it back through CraftingDatabase.
        data["Recipe"] = m_CraftingData.m_Id;


        JArray workerIDs = new JArray();

        for(int i = 0 ; i < m_Workers.Count ; i++)
        {
            workerIDs.Add(m_Workers[i].Id);
        }

        data["Workers"] = workerIDs;
    }

    public virtual void DeSerialize(JToken data, Building building)
    {
        // Every key is optional, and a missing key leaves the field's current value untouched.
        if (data["Duration"] != null)
        {
            m_TimeToComplete = (int)data["Duration"];
        }

        if (data["Elapsed"] != null)
        {
            m_TimeElapsed = (int)data["Elapsed"];
        }

        if (data["Updated"] != null)
        {
            m_TimeLastUpdated = (int)data["Updated"];
        }

        if (data["Claimed"] != null)
        {
            m_AlreadyClaimed = (int)data["Claimed"];
        }


        if (data["Recipe"] != null)
        {
            m_CraftingData= CraftingDatabase.Instance().GetRecipeById(data["Recipe"].ToString());
        }

        if(data["Workers"] != null)
        {
            JArray workerIDs = data["Workers"] as JArray;

            // Each saved ID is looked up as a person, allocated to the building for crafting, and
            // appended to m_Workers.
            for(int i = 0 ; i < workerIDs.Count; i++)
            {
                int id = (int)(workerIDs[i]);
                PeopleManager.Person person = GameWorld.GetInstance().GetPeopleManager().GetPersonById(id);
                person.AllocateToBuilding(building, PeopleManager.Person.BuildingAllocationReason.eCrafting);

                m_Workers.Add(person);

            }
        }

    }


}
