/*
 * A harvestable fishing spot that adds itself to a static list while it exists. Only one spot at a
 * time can run a harvest, and only while the fishing boat is on shore. The boat's position is used
 * as the entry point, and loading a spot with a harvest in progress teleports the boat. Each frame
 * the spot shows its render asset and a fish effect that is loaded on first use; both depend on
 * m_SpotEnabled, and the effect is hidden while harvesting.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class FishingSpot : HarvestableBuilding
{
    private GameObject m_FishVFX;

    /// <summary>
    /// When false, the spot is hidden, shows no effect, and can be selected only through the
    /// select-anything cheat.
    /// </summary>
    private bool m_SpotEnabled = true;

    // Use this for initialization
    public override void Start()
    {   
        base.Start();

        if (!s_FishingSpots.Contains(this))
        {
            s_FishingSpots.Add(this);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (s_FishingSpots.Contains(this))
        {
            s_FishingSpots.Remove(this);
        }
    }

    private static int s_VisitSpotIndex = 0;

    public override Vector3 GetLocationForAIToVisit()
    {
        // Because the index is increased before the switch, the first call returns case 1. After
        // case 4 the index reaches 5, resets to -1, and the recursive call lands on case 0. Calls
        // therefore cycle 1, 2, 3, 4, 0, 1, and since the index is static, all spots share the
        // cycle.
        s_VisitSpotIndex++;

        switch (s_VisitSpotIndex)
        {
            case 0:
                return new Vector3(36.91f, 0.4f, -33.66f);
            case 1:
                return new Vector3(36.38f, 0.4f, -34.09f);
            case 2:
                return new Vector3(35.96f, 0.4f, -34.43f);
            case 3:
                return new Vector3(35.484f, 0.4f, -34.813f);
            case 4:
                return new Vector3(34.603f, 0.4f, -34.595f);
        }

        s_VisitSpotIndex = -1;
        return GetLocationForAIToVisit();
    }

    private static List<FishingSpot> s_FishingSpots = new List<FishingSpot>();

    public override Vector3 GetEntryPointPosition()
    {
        // Workers head to the boat rather than to the spot itself.
        if (FishingBoat.GetInstance() != null)
        {
            return FishingBoat.GetInstance().transform.position;
        }

        return base.GetEntryPointPosition();
    }

    protected override bool IsHarvestingAllowed()
    {
        // Only one spot can harvest at a time, and only while the boat is on shore to take the crew out.
        FishingSpot spot = GetActiveFishingSpot();
        // Any spot with a harvest running, including this one, blocks a new harvest.
        if (spot != null)
        {
            return false;
        }

        if (FishingBoat.GetInstance() == null)
        {
            return false;
        }

        if (FishingBoat.GetInstance().GetState() != FishingBoat.BoatState.eOnShore)
        {
            return false;
        }

        return true;
    }

    public override void DeSerialize(JToken data)
    {
        base.DeSerialize(data);

        SetSpotEnabled(true);

        Vector3 pos = transform.position;
        // The spot is set to ground height on load.
        pos.y = 0.0f;
        transform.position = pos;

        if (HasInProgressAction())
        {
            // Moves the boat to match a harvest that was already under way when the game was
            // saved.
            FishingBoat.GetInstance().TeleportToNextSpot();
        }
    }

    // Update is called once per frame
    override public void Update()
    {
        ShowRanderAsset(m_SpotEnabled);

        bool shouldShowFXForHarvest = m_SpotEnabled && !IsHarvesting();
        // The effect is loaded once and then reused. If loading fails, it is tried again on every
        // frame in which the effect should show.
        if (shouldShowFXForHarvest && (m_FishVFX == null))
        {
			GameObject prefabVFX = Resources.Load("Prefabs/Effects/FX_FishingSpot") as GameObject;
            if (prefabVFX != null)
            {
                m_FishVFX = Instantiate(prefabVFX);
                m_FishVFX.transform.parent = transform;
                m_FishVFX.transform.localPosition = new Vector3();
            }
        }

        if (m_FishVFX != null)
        {
            // The effect is switched on and off rather than destroyed, so the loaded effect is
            // kept across harvests.
            m_FishVFX.SetActive(shouldShowFXForHarvest);
        }

        base.Update();
    }

    public override bool CanBeSelected()
    {
        if (!m_SpotEnabled)
        {
            return GameCheats.CAN_SELECT_ANYTHING;
        }

        return base.CanBeSelected();
    }

    public bool IsSpotEnabled()
    {
        return m_SpotEnabled;
    }

    public void SetSpotEnabled(bool enabled)
    {
        m_SpotEnabled = enabled;
    }

    public static FishingSpot GetActiveFishingSpot()
    {
        for (int i = 0; i < s_FishingSpots.Count; i++)
        {
            if (s_FishingSpots[i].HasInProgressAction())
            {
                return s_FishingSpots[i];
            }
        }

        return null;
    }

    public static List<FishingSpot> GetAllFishingSpots()
    {
        // Returns the live static list itself, not a copy.
        return s_FishingSpots;
    }
}
