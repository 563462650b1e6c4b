/*
 * Keeps a list of obstacle spawn points. While the obstacle count is below a configured minimum,
 * it respawns a random obstacle type at one of them on a game-time cooldown. Points come from
 * AddObstacleSpawnPoint or DeSerialize, and Serialize writes them along with the next spawn time.
 * Update switches between an idle state that waits for the cooldown and a search state that tests
 * one point per frame until a spawn succeeds or every point has been tried.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class ObstacleManager {

	private const int MAX_ATTEMTPS_PER_FRAME = 1;

	private int	m_SpawnIndex = 0;
	private int	m_SpawnAttempts = 0;
	private bool m_AttemptingToSpawn = false;
	private int	m_TimeOfNextSpawn = 0;

	private	List<Vector3> m_ObstacleSpawnLocations = new List<Vector3>();
	private string[]	m_Obstacles = { "DeadTree", "GrassTuft", "ATree_1x1", "BTree_1x1", "CTree_1x1"};
	/// <summary>
	/// Cached JSON form of the spawn list. Any change to the list must set this to null so that
	/// Serialize rebuilds it.
	/// </summary>
	private JArray		m_JSONObstacleSpawnLocations = null;

	public ObstacleManager () {
	}

	public virtual void Serialize( ref JObject saveData) 
	{	
		if( m_JSONObstacleSpawnLocations == null )
		{
			m_JSONObstacleSpawnLocations = new JArray();
			for (int i = 0; i < m_ObstacleSpawnLocations.Count; ++i)
			{
				JObject jSpawnLocation = new JObject();

				Vector3 position = m_ObstacleSpawnLocations[i];
				jSpawnLocation["x"] = position.x;
				jSpawnLocation["y"] = position.y;
				jSpawnLocation["z"] = position.z;

				m_JSONObstacleSpawnLocations.Add(jSpawnLocation);
			}
		}

		saveData["Spawns"] = m_JSONObstacleSpawnLocations;
		saveData["NextSpawn"] = m_TimeOfNextSpawn;
	}

	public virtual void DeSerialize( JToken saveData)
	{
		// Loaded points are added to the end of the current list instead of replacing it. Each
		// entry must be an object with x, y and z.
		JArray jSpawnLocations = saveData[ "Spawns" ] as JArray;

		if (jSpawnLocations != null)
		{

			for (int i = 0; i < jSpawnLocations.Count; ++i)
			{
				JObject jSpawnLocation = jSpawnLocations [i] as JObject;

				float x = (float)jSpawnLocation ["x"];
				float y = (float)jSpawnLocation ["y"];
				float z = (float)jSpawnLocation ["z"];

				Vector3 position = new Vector3 (x, y, z);
				m_ObstacleSpawnLocations.Add (position);
			}
		}

		// The list has changed, so the next Serialize rebuilds the cache from all of it.
		m_JSONObstacleSpawnLocations = null;

		JToken jNextSpawn = saveData[ "NextSpawn" ];
		if (jNextSpawn != null) {
			m_TimeOfNextSpawn = (int) jNextSpawn;
		}

	}

	public void Update() {

		if (m_AttemptingToSpawn) {
		
			Vector2 plotSize = new Vector2 (1, 1);

			// The search is spread over frames. With 4 points and a start index of 2, blocked
			// points 2, 3, 0 and 1 are tried on successive frames before the search gives up.
			for (int i = 0; i < MAX_ATTEMTPS_PER_FRAME; ++i) {
			
				Vector3 spawnPosition = m_ObstacleSpawnLocations[ m_SpawnIndex ];
				if( GameWorld.GetInstance().CanPlaceBuilding( spawnPosition, plotSize , null, false) == GameWorld.CanPlaceBuildingResult.eCanPlace ) {

					string databaseID = m_Obstacles[ UnityEngine.Random.Range(0, m_Obstacles.Length ) ];
					Building obstacle = GameWorld.GetInstance().SpawnBuilding( databaseID, spawnPosition );
				
					if( obstacle != null ) {
						obstacle.SetPlacedByPlayer(false);
						obstacle.ConfirmPlacement();
						m_AttemptingToSpawn = false;
						break;
					}
				
				} else {
				
					++m_SpawnIndex;
					if( m_SpawnIndex >= m_ObstacleSpawnLocations.Count )
					{
						m_SpawnIndex = 0;
					}

					m_SpawnAttempts--;

				}

			}

			if( m_SpawnAttempts <= 0 ) {
				m_AttemptingToSpawn = false;
			}
		
		} else {
			
			// The cooldown is rescheduled every time it expires, even when no search starts.
			int gameTime = PlayerProfile.Instance().GetGameTime();
			if( m_TimeOfNextSpawn <= gameTime ) {
				m_TimeOfNextSpawn = gameTime + SettingsDatabase.Instance().GetIntSetting( "ObstaclesSpawnCooldownSecs" );

				int minObstacleCount = SettingsDatabase.Instance().GetIntSetting( "ObstaclesMinCount" );
				if( Obstacle.ObstacleCount < minObstacleCount && m_ObstacleSpawnLocations.Count > 0 ) {
					m_AttemptingToSpawn = true;
					m_SpawnAttempts = m_ObstacleSpawnLocations.Count;
					m_SpawnIndex = UnityEngine.Random.Range(0, m_ObstacleSpawnLocations.Count);
				}
			}
		}
	}

	public void AddObstacleSpawnPoint( Obstacle obstacle ) {
	
		Vector3 position = obstacle.transform.position;
		Vector2 size = obstacle.GetGridSize();

		// Expands the obstacle footprint into one point per cell, centred on its position. Size
		// (3, 2) at x = 10, z = 5 gives x 9, 10, 11 by z 4.5, 5.5, which is six points at the
		// obstacle's height.
		float	XMin = position.x - (size.x-1)*0.5f;
		float	XMax = position.x + (size.x-1)*0.5f;
		
		float	ZMin = position.z - (size.y-1)*0.5f;
		float	ZMax = position.z + (size.y-1)*0.5f;

		float	Y = position.y;

		for( float x = XMin; x <= XMax; ++x )
		{
			for( float z = ZMin; z <= ZMax; ++z )
			{
				Vector3 spawnPosition = new Vector3( x, Y, z );
				m_ObstacleSpawnLocations.Add( spawnPosition );
			}
		}

		m_JSONObstacleSpawnLocations = null;
	}

	/// <summary>
	/// Clears only the points; the spawn timer keeps its value.
	/// </summary>
	public void Reset() {
		m_ObstacleSpawnLocations.Clear();
		m_JSONObstacleSpawnLocations = null;
	}
}
