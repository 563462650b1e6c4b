/*
 * Camera-controls lesson. A swipe hint plays until the camera has moved 30 units in total, then a
 * rotate hint plays until the total rotation reaches 100, and the quest claims itself when the
 * last animation ends. Rotation is counted on every Process call from Init onward, in any phase,
 * so turning during the swipe step also counts.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;

class QuestTypeTutorialControls : QuestTypeTutorial
{
	private enum Phase
	{
		eShowSwpie,
		eWaitForSwipe,
		eShowRotation,
		eWaitForRotation,
		eDone,
	};

	private Vector3 m_PreviousPosition = Vector3.zero;
	private Phase m_Phase = Phase.eShowSwpie;

	private float m_PreviousRotation = 0.0f;
	private bool m_HasMetRotationRequirement = false;

	/// <summary>
	/// Remaining rotation before the requirement is met. It is reduced by each call's absolute
	/// change in camera rotation.
	/// </summary>
	private float m_TargetRotation = 100.0f;
	private float m_TargetSwipe = 30.0f;

	private MenuLayerTutorial m_TutorialLayer = null;
	private float m_StateTimer = 0;

	public QuestTypeTutorialControls() : base()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		m_PreviousRotation = CameraController.GetInstance().GetCurrentRotaion();
	}

	public override void Process()
	{
		base.Process();

		if (m_TutorialLayer == null)
		{
			m_TutorialLayer = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerTutorial") as MenuLayerTutorial;
		}

		float currentRot = CameraController.GetInstance().GetCurrentRotaion();
		// Absolute changes add up whichever way the camera turns. Turning +40 and then -70 removes
		// 110 and meets the target.
		m_TargetRotation -= Mathf.Abs( currentRot - m_PreviousRotation );
		m_PreviousRotation = currentRot;

		if( m_TargetRotation <= 0 )
		{
			m_HasMetRotationRequirement = true;
		}

		switch (m_Phase)
		{
			case Phase.eShowSwpie:
			{
				// Sets the starting point, so only movement after the swipe hint appears counts
				// toward m_TargetSwipe.
				m_PreviousPosition = CameraController.GetInstance().GetCamera().transform.position;

				m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Swipe_In", 0, 1.0f, false, 0.0f);
				m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Swipe_Idle", -1, 1.0f, false, 0.0f);

				m_Phase = Phase.eWaitForSwipe;
				break;
			}

			case Phase.eWaitForSwipe:
			{
				Vector3 currentPos = CameraController.GetInstance().GetCamera().transform.position;
				// Distance is summed between successive calls. Moves of 10, 15 and 8 units pass
				// the 30-unit target on the third call.
				float distance = (currentPos - m_PreviousPosition).magnitude;
				m_PreviousPosition = currentPos;

				m_TargetSwipe -= Mathf.Abs(distance);
				if (m_TargetSwipe <= 0)
				{
					m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Swipe_Out", 0, 1.0f, false, 0.0f);

					m_Phase = Phase.eShowRotation;
				}

				break;
			}

			case Phase.eShowRotation:
			{
				m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Rotate_In", 0, 1.0f, false, 0.0f);
				m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Rotate_Idle", -1, 1.0f, false, 0.0f);

				m_Phase = Phase.eWaitForRotation;
				break;
			}

			case Phase.eWaitForRotation:
			{
				// Besides the rotation total, the looping Rotate_Idle must already be the current
				// sequence, which happens after Rotate_In, before the hint is dismissed.
				if (m_HasMetRotationRequirement && m_TutorialLayer.GetSubAnimationPlayer().GetCurrentSequence().GetName() == "Rotate_Idle")
				{
					m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Rotate_Out", 0, 1.0f, false, 0.0f);

					m_Phase = Phase.eDone;
					m_StateTimer = 3.0f;
				}

				break;
			}

			case Phase.eDone:
			{
				{
					// The quest is claimed once the animation player reports finished, after
					// Rotate_Out.
					if(m_TutorialLayer.GetSubAnimationPlayer().Finished())
					{
						m_State = QuestState.Claimed;
					}
				}
			}
			break;
		}
	}
}
