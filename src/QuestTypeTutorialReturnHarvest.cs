/*
 * Teaches returning a harvest through three events. "hvstcmp" focuses the camera on a person
 * carrying resources and queues two messages, "hvstret" counts returns, and "hvstcol" jumps to the
 * camp-fire step. Process only acts from eHighlightCampFire: it drops the letterbox and camera
 * focus and requests an autosave. It then waits out a timer, or the Quests menu, while the
 * spotlight is in position, and finally reveals the harvest entry point and claims. The phase is
 * saved, but on load anything short of eDone restarts at eWaitForHarvest.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialReturnHarvest : QuestType
{
	enum Phase
	{
		eWaitForHarvest,
		eWaitForReturn,
		eWaitForCollect,
		eHighlightCampFire,
		eDone
	};

	Phase m_Phase = Phase.eWaitForHarvest;

	PeopleManager.Person m_TargetPerson = null;
	/// <summary>
	/// Incremented on every "hvstret" event, whatever the phase.
	/// </summary>
	int m_PeopleReturned = 0;	//how many people have returned

	/// <summary>
	/// Seconds counted down in eDone, only on frames where the spotlight is in position.
	/// </summary>
	float m_StateTimer = 1.25f;

	public QuestTypeTutorialReturnHarvest()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnComplete, "hvstcmp");
		EventManager.Instance().RegisterForEvent(OnReturned, "hvstret");
		EventManager.Instance().RegisterForEvent(OnCollected, "hvstcol");
	}

	public override void Process()
	{
		base.Process();

		switch(m_Phase)
		{
		case Phase.eWaitForHarvest:
			break;
		case Phase.eWaitForReturn:
			break;
		case Phase.eWaitForCollect:
			break;
		case Phase.eHighlightCampFire:
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
			CameraController.GetInstance().SetFocusOnCharacter(null);
			m_Phase = Phase.eDone;

			GameWorld.GetInstance().RequestAutoSave();

			break;
		case Phase.eDone:
			if(MenuLayer2DSpotlight.GetInstance().IsInPosition())
			{
				m_StateTimer -= Time.deltaTime;
				if(m_StateTimer <= 0.0f || MenuRoot.Instance().GetCurrentMenuName() == "Quests")
				{		
					QuestManager.Instance().SetElementVisibility(UIElement.eAction_HarvestEntryPoint, true);
					CameraController.GetInstance().SetFocusOnLocation(false);
					MenuLayer2DSpotlight.GetInstance().HideSpot(false);
					m_State = QuestState.Claimed;
				}
			}
			break;
		}
	}

	void OnComplete(object data)
	{
		if(m_Phase == Phase.eWaitForHarvest)
		{
			//Find the character whose turned up with grass
			System.Collections.Generic.List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
			// If several people carry resources, the last one in list order is chosen.
			for(int i = 0; i < people.Count; i++)
			{
				if(people[i].GetCaryingResourceAmount() > 0)
				{
					m_TargetPerson = people[i];
				}
			}
			Jet.Debug.Assert(m_TargetPerson != null, "Could not find a person carrying resources!");

			MenuLayer2DSpotlight.GetInstance().SetLetterBox(true);
			
			CameraController.GetInstance().SetFocusOnCharacter(m_TargetPerson.GetAICharacter());
			MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialReturnHarvest"), MenuLayerMessage.Location.eTutorialLeft, 4.0f);
			MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("Story1_6"), MenuLayerMessage.Location.eNarrator, 5.0f);
			m_Phase = Phase.eWaitForReturn;
		}
	}

	void OnReturned(object data)
	{
		m_PeopleReturned += 1;
		// The fifth return is the first to pass; counts 1 to 4 leave the phase unchanged. Enough
		// returns can also move straight from eWaitForHarvest.
		if(m_Phase <= Phase.eWaitForReturn && m_PeopleReturned > 4)
		{
			MenuLayer2DSpotlight.GetInstance().SetLetterBox (false);
			m_Phase = Phase.eWaitForCollect;
		}
	}

	void OnCollected(object data)
	{
		// Any earlier phase jumps straight to eHighlightCampFire, skipping any phases not yet
		// reached.
		if(m_Phase <= Phase.eWaitForCollect)
		{
			m_Phase = Phase.eHighlightCampFire;
		}
	}

	public override void Serialize(ref JObject data)
	{
		base.Serialize(ref data); 
		data["Phase"] = (int)m_Phase;
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);
		JToken token = data["Phase"];
		if(token != null)
		{
			m_Phase = (Phase)(int)token;
			// Only a saved eDone survives loading; eDone then runs its timer and claims.
			if(m_Phase < Phase.eDone)
			{
				//Don't try to resume
				m_Phase = Phase.eWaitForHarvest;
			}
		}
	}
}
