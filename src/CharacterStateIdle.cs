using UnityEngine;

/// <summary>
/// A villager with nothing to do walks over to the camp fire and waits there until it is given work
/// or a load to carry.
/// </summary>
public class CharacterStateIdle : CharacterStateBase
{
    public CharacterStateIdle() : base()
    {
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

        CampFire campFire = CampFire.GetInstance();
        if (campFire != null)
        {
            m_Character.MoveToLocation(CharacterStateAtBuilding.OnGround(campFire.GetLocationForAIToVisit()));
        }
    }
}
