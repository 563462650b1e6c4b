using UnityEngine;

/// <summary>
/// A villager allocated to a building walks to it and works there until released. Fishermen take
/// the boat instead of walking, and everyone waits at the camp fire while a gathering is called.
/// When the allocation ends the villager carries its load to the store, or idles.
/// </summary>
public class CharacterStateAtBuilding : CharacterStateBase
{
    private Building m_Building;
    private Vector3 m_BuildingPosition;
    private bool m_GatheringAtFire;
    private bool m_HeadingForBoat;

    public CharacterStateAtBuilding() : base()
    {
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

        PeopleManager.Person person = character.GetPerson();
        if (person != null && person.GetAllocatedBuilding() != null)
        {
            GoToBuilding(person.GetAllocatedBuilding());
        }
    }

    public override void Process()
    {
        PeopleManager.Person person = m_Character.GetPerson();
        Building building = person.GetAllocatedBuilding();
        if (building == null)
        {
            if (person.IsCaryingResource())
            {
                m_StateMachine.ChangeState(typeof(CharacterStateReturnResourceToStore), false);
            }
            else
            {
                m_StateMachine.ChangeState(typeof(CharacterStateIdle), false);
            }
            return;
        }

        CampFire campFire = CampFire.GetInstance();
        if (campFire != null && campFire != building && campFire.IsGatherAtFireEnabled())
        {
            if (!m_GatheringAtFire && !m_Character.IsOnboardBoat())
            {
                m_GatheringAtFire = true;
                m_Character.MoveToLocation(OnGround(campFire.GetLocationForAIToVisit()));
            }
            return;
        }

        // Back to work after a gathering, on a new allocation, or once a moved building is put
        // down somewhere else.
        if (m_GatheringAtFire ||
            building != m_Building ||
            (!building.IsBeingDragged() && (building.transform.position - m_BuildingPosition).sqrMagnitude > 0.0001f))
        {
            GoToBuilding(building);
        }

        FishingSpot spot = building as FishingSpot;
        if (spot != null && FishingBoat.GetInstance() != null)
        {
            ProcessBoat(spot, FishingBoat.GetInstance());
        }
    }

    /// <summary>
    /// Standing at the building shows the building's work animation for this person.
    /// </summary>
    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        PeopleManager.Person person = m_Character.GetPerson();
        if (person != null && !m_GatheringAtFire && person.IsAtAllocatedBuilding())
        {
            return person.GetAllocatedBuilding().GetAIInteractionAnimation(person);
        }
        return base.GetIdleAnimation();
    }

    /// <summary>
    /// Puts a point on the terrain surface; a point with no terrain under it keeps its height.
    /// </summary>
    public static Vector3 OnGround(Vector3 position)
    {
        float height = GameWorld.GetInstance().GetTerrainHeight(position.x, position.z);
        if (height >= 0f)
        {
            position.y = height;
        }
        return position;
    }

    private void GoToBuilding(Building building)
    {
        m_Building = building;
        m_BuildingPosition = building.transform.position;
        m_GatheringAtFire = false;
        m_HeadingForBoat = false;

        // Fishermen are routed through the boat by ProcessBoat.
        if (building is FishingSpot && FishingBoat.GetInstance() != null)
        {
            return;
        }
        m_Character.MoveToLocation(OnGround(building.GetLocationForAIToVisit()));
    }

    /// <summary>
    /// Signs up for the boat, walks to this character's boarding point while the boat is on shore
    /// and boards it there. A boat already out at this spot (as after loading a save) is boarded at
    /// once.
    /// </summary>
    private void ProcessBoat(FishingSpot spot, FishingBoat boat)
    {
        if (m_Character.IsOnboardBoat())
        {
            return;
        }

        m_Character.JoinBoat(boat);
        FishingBoat.BoatState state = boat.GetState();
        if (state == FishingBoat.BoatState.eOnShore)
        {
            if (!m_HeadingForBoat)
            {
                m_HeadingForBoat = true;
                m_Character.MoveToLocation(boat.GetBeachBoardLocation(m_Character));
            }
            else if (!m_Character.IsTravelling())
            {
                m_Character.BoardBoat();
            }
        }
        else if (state != FishingBoat.BoatState.eReturningToShore && FishingSpot.GetActiveFishingSpot() == spot)
        {
            m_Character.BoardBoat();
        }
    }
}
