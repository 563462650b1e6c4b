/*
 * Claims the quest when a configured event fires or a matching id is selected, based on
 * ';'-separated "type:id" requirements in the quest data. Init registers the handlers, and Release
 * deregisters the same ones.
 */
using UnityEngine;
using Jet;
using Debug = Jet.Debug;
using System;

public class QuestTypeWaitFor : QuestType
{
	private string m_SelectedId;
	private string m_EventId;

	public QuestTypeWaitFor() : base()
	{

	}

	public override void Release()
	{
		if(m_EventId != null)
		{
			EventManager.Instance().DeRegisterForEvent(OnEvent, m_EventId);
		}
		if(m_SelectedId != null)
		{
			EventManager.Instance().DeRegisterForEvent(OnSelected, "bsel");
		}
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		string[] splitItems = m_Data.m_Data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

		for(int i = 0; i < splitItems.Length; i++)
		{
			ParseRequirement(splitItems[i]);
		}

		if(m_EventId != null)
		{
			EventManager.Instance().RegisterForEvent(OnEvent, m_EventId);
		}
		if(m_SelectedId != null)
		{
			EventManager.Instance().RegisterForEvent(OnSelected, "bsel");
		}
	}

	/// <summary>
	/// Accepts only "selected" and "event". A repeated type keeps the last id, and a part with no
	/// ':' throws on split[1].
	/// </summary>
	private void ParseRequirement(string reqString)
	{
		string[] split = reqString.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
		string reqType = split[0];
		string reqID = split[1];

		switch(reqType)
		{
		case "selected":
			m_SelectedId = reqID;
			break;
		case "event":
			m_EventId = reqID;
			break;
		default:
			Jet.Debug.LogError("Quest: WaitFor: Incorrect data");
			break;
		}
	}

	private void OnEvent(object data)
	{
		SetClaimed();
	}

	/// <summary>
	/// Claims only when the "bsel" payload, cast to a string, equals the configured id. Null
	/// payloads are ignored.
	/// </summary>
	private void OnSelected(object data)
	{
		if(data != null)
		{
			string id = (string)data;
			if(id == m_SelectedId)
			{
				SetClaimed();
			}
		}
	}

	private void SetClaimed()
	{
		if(m_State !=  QuestType.QuestState.Claimed)
		{
			m_State = QuestType.QuestState.Claimed;
		}
	}
}
