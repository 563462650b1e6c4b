/*
 * Holds a character in place until tutorials are disabled or the "TutorialBuildMenu" tutorial
 * quest is complete, then switches it to idle.
 */
using UnityEngine;

internal class CharacterStateTutorial : CharacterStateBase
{
	public CharacterStateTutorial (  ) : base (  )
    {
	}
	
	public override void Process ( )
    {
        base.Process();

        if (GameConfig.TUTORIAL_ENABLED == false || QuestManager.Instance().IsTutorialQuestComplete("TutorialBuildMenu") == true)
        {
            m_StateMachine.ChangeState(typeof(CharacterStateIdle), true);
        }


	}
}
