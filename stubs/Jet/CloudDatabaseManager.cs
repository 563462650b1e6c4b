// Stand-in for the Jet framework's CloudDatabaseManager: no remote database; it is always idle and the shipped data is used.
public class CloudDatabaseManager : Jet.Singleton<CloudDatabaseManager>
{
	public enum State
	{
		eIdle,
		eFetchConfig,
		eFetchingDatbases
	}

	private CloudDatabaseManager()
	{
	}

	public State GetCurrentState()
	{
		return State.eIdle;
	}
}
