/*
 * Counts live obstacles and handles their removal. On removal it registers a respawn point,
 * records stats and sometimes queues a reward popup for coins or premium.
 */
using UnityEngine;

public class Obstacle : Building
{
	public static int ObstacleCount { private set; get; }

	private static GameObject	s_PlotMarkerAssetFG;
	
	/// <summary>
	/// Makes sure each instance adds to ObstacleCount only once and takes away only what it added.
	/// </summary>
	private bool m_ObstacleCounted;

	public override bool ShowPlotMarkerWhenSelected()
	{
		return true;
	}

	public override bool UseOffsetCameraWhenSelected()
	{
		return false;
	}

	public override void Start()
	{
		base.Start ();

		if (!m_ObstacleCounted)
		{
			m_ObstacleCounted = true;
			++ObstacleCount;
		}
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();

		if (m_ObstacleCounted)
		{
			m_ObstacleCounted = false;
			--ObstacleCount;
		}
	}

	public override void OnRemove()
	{
		base.OnRemove ();

		if (GetBuildState() != Building.BuildState.eBuildState_NotPlaced)
		{
			GameWorld.GetInstance().GetObstacleManager().AddObstacleSpawnPoint(this);
			Vector2 gridSize = GetGridSize();
			// Cells freed, rounded down. A 2x3 grid gives 6.
			int spaceCleared = Mathf.FloorToInt(gridSize.x * gridSize.y);

			if (!GameCheats.CAN_REMOVE_ANYTHING && GetBuildState() == Building.BuildState.eBuildState_RemoveCompleteWaitingForHarvest && GetEconomyData () != null) 
			{
				if (GetEconomyData ().m_RemovalRewardCoins > 0 || GetEconomyData ().m_RemovalRewardPremium > 0) 
				{
					// With the setting at 30, values 71..100 win, which is 30 of the 101 possible
					// results. The first removal always wins because the ObstacleRemoved stat is
					// increased only further down.
					int randomChance = Random.Range(0,101);

					if(randomChance > 100-SettingsDatabase.Instance().GetIntSetting("OBSTACLE_REWARD_CHANCE_PERCENTAGE") || Jet.Singleton<StatsManager>.Instance().GetStat("ObstacleRemoved") == 0)
					{
						ResourceBundle rewards = new ResourceBundle ();
						rewards.m_Coins = GetEconomyData ().m_RemovalRewardCoins;
						rewards.m_Premium = GetEconomyData ().m_RemovalRewardPremium;
						MenuLayerScavengePopup.SetData (rewards);
						MenuRoot.Instance().QueuePopup("MenuLayerScavengePopup");
					}
				}
			}
			Jet.Singleton<StatsManager>.Instance().AddToStat("ObstacleRemoved", 1, this);
			Jet.Singleton<StatsManager>.Instance().AddToStat("SpaceCleared", spaceCleared, null);
		}
	}

	protected override void AddBuildCompleteAlert()
	{
		// Do not notify the player of obstacle removal completion.
	}
}
