using System;

/// <summary>
/// Holds a villager's current CharacterStateBase and switches between states by type.
/// </summary>
public class CharacterStateMachine
{
    private AICharacter m_Character;
    private CharacterStateBase m_CurrentState;

    public CharacterStateMachine(AICharacter character)
    {
        m_Character = character;
    }

    /// <summary>
    /// Leaves the current state and enters a new instance of stateType at once. When the current
    /// state is already of that type it is restarted only if allowReenter is set.
    /// </summary>
    public void ChangeState(Type stateType, bool allowReenter)
    {
        if (m_CurrentState != null && m_CurrentState.GetType() == stateType && !allowReenter)
        {
            return;
        }

        if (m_CurrentState != null)
        {
            m_CurrentState.OnExit();
        }

        CharacterStateBase state = (CharacterStateBase)Activator.CreateInstance(stateType);
        state.SetStateMachine(this);
        m_CurrentState = state;
        state.OnEnter(m_Character);
    }

    public void Process()
    {
        if (m_CurrentState != null)
        {
            m_CurrentState.Process();
        }
    }

    /// <summary>
    /// Leaves the current state without entering another, e.g. when the character is despawned.
    /// </summary>
    public void Exit()
    {
        if (m_CurrentState != null)
        {
            m_CurrentState.OnExit();
            m_CurrentState = null;
        }
    }

    public CharacterStateBase GetCurrentState()
    {
        return m_CurrentState;
    }
}
