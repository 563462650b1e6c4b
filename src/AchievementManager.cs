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
}
