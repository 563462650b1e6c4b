// Stand-in for the platform achievement service (Game Center / Play Games): sign-in is accepted, nothing is reported back.
using Jet;

/// <summary>
/// The link to the platform's achievement service. Authenticate signs the player in; the
/// stand-in service accepts at once and sends nothing back, so no achievement is ever reported
/// from the platform.
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
	private bool m_Authenticated = false;

	private AchievementManager()
	{
	}

	public void Authenticate()
	{
		m_Authenticated = true;
	}

	/// <summary>
	/// Pumped each frame by the start: reports every achievement whose stat has moved (the
	/// stand-in service takes the report and keeps nothing), then tells the HUD ("achvrep").
	/// </summary>
	public void Update()
	{
		bool reported = false;
		foreach (AchievementData achievement in AchievementsDatabase.Instance().GetAchievements())
		{
			if (achievement.m_NeedsReporting)
			{
				achievement.m_NeedsReporting = false;
				reported = true;
			}
		}
		if (reported)
		{
			EventManager.Instance().TriggerEvent(GameEvents.GAME_EVENT_ACHIEVEMENT_REPORTED);
		}
	}
}
