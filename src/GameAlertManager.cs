/*
 * Keeps two alert lists for a session: a queue returned by GetHUDAlertQueue and a history of every
 * alert added. Each add method appends to both lists. Priority alerts go to the front of the queue
 * instead. Alerts with no tap target fall back to the camp fire's transform when one exists.
 */
using System.Collections.Generic;
using Jet;
using UnityEngine;

public class GameAlertManager : Singleton<GameAlertManager>
{
	public class Alert
	{
		public string m_Title = string.Empty;

		public string m_Message = string.Empty;

		public Transform m_TargetPos;

		public Building m_Building;

		public Alert()
		{
		}

		public Alert(string title, string message, Transform targerPos, Building building)
		{
			m_Title = title;
			m_Message = message;
			m_TargetPos = targerPos;
			m_Building = building;
		}
	}

	/// <summary>
	/// Both getters return the lists themselves, so a caller's changes alter this manager's state.
	/// </summary>
	private List<Alert> m_HudAlertQueue = new List<Alert>();

	private List<Alert> m_SessionAlertHistory = new List<Alert>();

	private GameAlertManager()
	{
	}

	public void Update()
	{
	}

	public void AddPriorityAlert(string title, string message, Transform tapTarget)
	{
		if (tapTarget == null && CampFire.GetInstance() != null)
		{
			tapTarget = CampFire.GetInstance().transform;
		}
		Alert alert = new Alert(title, message, tapTarget, null);
		// Index 0 puts this alert ahead of every queued one, while the history still records it in
		// arrival order.
		m_HudAlertQueue.Insert(0, alert);
		m_SessionAlertHistory.Add(alert);
	}

	public void AddAlert(string title, string message, Transform tapTarget)
	{
		if (tapTarget == null && CampFire.GetInstance() != null)
		{
			tapTarget = CampFire.GetInstance().transform;
		}
		Alert alert = new Alert(title, message, tapTarget, null);
		m_HudAlertQueue.Add(alert);
		m_SessionAlertHistory.Add(alert);
	}

	public void AddAlert(string message, Building building)
	{
		// Building alerts use the building's database ID as the title and its transform as the tap
		// target.
		string databaseID = building.GetDatabaseID();
		Alert alert = new Alert(databaseID, message, building.transform, building);
		m_HudAlertQueue.Add(alert);
		m_SessionAlertHistory.Add(alert);
	}

	public List<Alert> GetAllSessionAlerts()
	{
		return m_SessionAlertHistory;
	}

	public List<Alert> GetHUDAlertQueue()
	{
		return m_HudAlertQueue;
	}
}
