// Stand-in for the device's local notification service: queued notifications are kept in a list, nothing is shown.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Local notifications (build, upgrade, craft and harvest done; reminders), each category
/// switched on or off in the settings menu and saved with the player profile. The device service
/// is a stand-in: RegisterNotifications records the permission, and QueueLocalNotification keeps
/// the notification in a list (one per id; a newer one with the same id replaces it).
/// </summary>
public class GameNotifications
{
	public enum Category
	{
		eBuild,
		eUpgrade,
		eCraft,
		eHarvest,
		eReminder
	}

	public class LocalNotification
	{
		public Category m_Category;

		public DateTime m_FireDate;

		public string m_Message = string.Empty;

		public string m_Id = string.Empty;
	}

	private const string SAVE_KEY = "Notifications";

	private Dictionary<Category, bool> m_Enabled = new Dictionary<Category, bool>();

	private List<LocalNotification> m_Queued = new List<LocalNotification>();

	private bool m_Registered = false;

	public GameNotifications()
	{
		foreach (Category category in Enum.GetValues(typeof(Category)))
		{
			m_Enabled[category] = true;
		}
	}

	/// <summary>
	/// Asks the device for permission to show notifications; the stand-in grants it.
	/// </summary>
	public void RegisterNotifications()
	{
		m_Registered = true;
	}

	/// <summary>
	/// Queues a notification for the date, unless its category is switched off.
	/// </summary>
	public void QueueLocalNotification(Category category, DateTime fireDate, string message, string id)
	{
		if (!IsCategoryEnabled(category))
		{
			return;
		}

		m_Queued.RemoveAll(n => n.m_Id == id);

		LocalNotification notification = new LocalNotification();
		notification.m_Category = category;
		notification.m_FireDate = fireDate;
		notification.m_Message = message ?? string.Empty;
		notification.m_Id = id ?? string.Empty;
		m_Queued.Add(notification);
	}

	/// <summary>
	/// What the stand-in device service holds.
	/// </summary>
	public List<LocalNotification> GetQueuedNotifications()
	{
		return m_Queued;
	}

	public bool IsCategoryEnabled(Category category)
	{
		bool enabled;
		return !m_Enabled.TryGetValue(category, out enabled) || enabled;
	}

	/// <summary>
	/// Switching a category off also drops its queued notifications.
	/// </summary>
	public void SetCategoryEnabled(Category category, bool enabled)
	{
		m_Enabled[category] = enabled;
		if (!enabled)
		{
			m_Queued.RemoveAll(n => n.m_Category == category);
		}
	}

	public void Serialize(ref JObject saveData)
	{
		JObject enabled = new JObject();
		foreach (KeyValuePair<Category, bool> entry in m_Enabled)
		{
			enabled[entry.Key.ToString()] = entry.Value;
		}
		saveData[SAVE_KEY] = enabled;
	}

	/// <summary>
	/// Categories missing from the save stay switched on.
	/// </summary>
	public void DeSerialize(JToken saveData)
	{
		JObject enabled = saveData != null ? saveData[SAVE_KEY] as JObject : null;
		if (enabled == null)
		{
			return;
		}
		foreach (Category category in Enum.GetValues(typeof(Category)))
		{
			JToken value = enabled[category.ToString()];
			if (value != null)
			{
				m_Enabled[category] = (bool)value;
			}
		}
	}
}
