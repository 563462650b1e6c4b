using UnityEngine;

/// <summary>
/// One behaviour of a villager, run by its CharacterStateMachine. OnEnter gets the character, Process
/// runs once a frame while the state is current, OnExit runs when the machine leaves it.
/// </summary>
public class CharacterStateBase
{
    protected CharacterStateMachine m_StateMachine;
    protected AICharacter m_Character;

    public CharacterStateBase()
    {
    }

    public void SetStateMachine(CharacterStateMachine stateMachine)
    {
        m_StateMachine = stateMachine;
    }

    public virtual void OnEnter(AICharacter character)
    {
        m_Character = character;
    }

    public virtual void OnExit()
    {
    }

    /// <summary>
    /// Work comes first in every state that calls this: a person allocated to a building goes
    /// there, and a person carrying a load takes it to the store.
    /// </summary>
    public virtual void Process()
    {
        PeopleManager.Person person = m_Character.GetPerson();
        if (person == null)
        {
            return;
        }

        if (person.GetAllocatedBuilding() != null)
        {
            m_StateMachine.ChangeState(typeof(CharacterStateAtBuilding), false);
        }
        else if (person.IsCaryingResource())
        {
            m_StateMachine.ChangeState(typeof(CharacterStateReturnResourceToStore), false);
        }
    }

    /// <summary>
    /// The animation shown while the character stands still in this state.
    /// </summary>
    public virtual AnimationMappings.AnimationID GetIdleAnimation()
    {
        return AnimationMappings.AnimationID.Idle;
    }
}
