/*
 * Respawns scavengable buildings at recorded spots to keep their number at a minimum that depends
 * on the player's XP level. GenerateSpawnDataFromBuildings captures spots from the world,
 * DeSerialize loads them, and GenerateBuildingsFromSpawnData turns them back into buildings.
 * Update runs its check at most once every 30 game seconds, refreshing the settings and spawning
 * at most one building per check. RemoveExcessBuildings trims fogged and surplus scavengables
 * toward the same minimum.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class ScavengeManager {

	/// <summary>
	/// A spawn spot: a world position plus the database ID of the building to create there.
	/// </summary>
	class ScavengeSpot {
		public Vector3 m_Location = new Vector3 ();
		public string m_BuildingId = string.Empty;
	}

	const int m_UpdateFrequencySec = 30;
	int m_NextUpdateTime;

	int MIN_SCAVENGABLE_COUNT = 5;
	int SPAWN_TIME = 10;
	/// <summary>
	/// Game time before which no spawn can happen; it starts at 300 seconds.
	/// </summary>
	int m_NextSpawnTime = 5 * 60;

	Vector2 m_PlotSize = new Vector2(1,1);

	List<ScavengeSpot> m_SpawnLocations = new List<ScavengeSpot>();

	public ScavengeManager () {
		
	}

	/// <summary>
	/// Uses the late-game minimum once the truncated XP level reaches the configured threshold, and
	/// the early-game minimum otherwise.
	/// </summary>
	public void PopulateSettings() {
		int limit = SettingsDatabase.Instance ().GetIntSetting ("SCAVENGABLES_EARLY_GAME_XP_LEVEL");
		int xpLevel = Economy.Instance ().XpLevelTruncated;
		if (xpLevel >= limit) {
			MIN_SCAVENGABLE_COUNT = SettingsDatabase.Instance ().GetIntSetting ("SCAVENGABLES_MIN_COUNT_LATE_GAME");
		} else {
			MIN_SCAVENGABLE_COUNT = SettingsDatabase.Instance ().GetIntSetting ("SCAVENGABLES_MIN_COUNT_EARLY_GAME");
		}

		SPAWN_TIME = SettingsDatabase.Instance ().GetIntSetting ("SCAVENGABLES_RESPAWN_TIME_SEC");
	}

	public virtual void Serialize( ref JObject saveData)
	{
		// With the layout cheat on, nothing is written, so the save has no spawn keys.
		if( GameCheats.LAYOUT_SCAVEGABLES == true ) {
			return;
		}

		JArray jSpawns = new JArray();

		for (int i = 0; i < m_SpawnLocations.Count; ++i)
		{
			JObject spawnData = new JObject();
			spawnData ["x"] = m_SpawnLocations [i].m_Location.x;
			spawnData ["y"] = m_SpawnLocations [i].m_Location.y;
			spawnData ["z"] = m_SpawnLocations [i].m_Location.z;
			spawnData ["id"] = m_SpawnLocations [i].m_BuildingId;

			jSpawns.Add( spawnData );
		}

		saveData[ SaveGameFormat.GetOptimisedID("Spawns") ] = jSpawns;
		saveData[ SaveGameFormat.GetOptimisedID("NextSpawn") ] = m_NextSpawnTime;
	}

	/// <summary>
	/// Spots are added to the end of the current list, and each entry needs x, y, z and id. Reads
	/// accept either the short key or the full key.
	/// </summary>
	public virtual void DeSerialize( JToken saveData)
	{
		if( SaveGameFormat.GetProperty( saveData, "Spawns" ) != null )
		{
			JArray jSpawns = SaveGameFormat.GetProperty( saveData, "Spawns" ) as JArray;
			if( jSpawns != null ) {
				for (int i = 0; i < jSpawns.Count; ++i)
				{
					float x = (float)jSpawns [i] ["x"];
					float y = (float)jSpawns [i] ["y"];
					float z = (float)jSpawns [i] ["z"];

					ScavengeSpot spawn = new ScavengeSpot();
					spawn.m_BuildingId = jSpawns[i]["id"].ToString();
					spawn.m_Location = new Vector3 (x, y, z);
					m_SpawnLocations.Add (spawn);
				}
			}
		}

		JToken jNextSpawn = SaveGameFormat.GetProperty( saveData, "NextSpawn" );
		if (jNextSpawn != null) {
			m_NextSpawnTime = (int) jNextSpawn;
		}

		PopulateSettings ();
	}

	public void Update() {
		int gameTime = PlayerProfile.Instance().GetGameTime();
		// m_NextUpdateTime starts at 0, so the first call always runs.
		if (m_NextUpdateTime > gameTime)
		{
			return;
		}

		m_NextUpdateTime = gameTime + m_UpdateFrequencySec;
		PopulateSettings ();

		if (ScavengableBuilding.ScavengableCount < MIN_SCAVENGABLE_COUNT && GameCheats.LAYOUT_SCAVEGABLES == false) {
			// The search starts from a random spot and visits each spot at most once, wrapping at
			// the end; with 3 spots and start 1, the order is 1, 2, 0. The first spot that is
			// placeable and clear of fog gets a fully built building, and the next spawn is then
			// delayed by SPAWN_TIME.
			if (m_NextSpawnTime <= gameTime && m_SpawnLocations.Count >= 1) {
			
				int spawnIndex = UnityEngine.Random.Range (0, m_SpawnLocations.Count);
				int iterationCount = 0;

				bool attemptingToFindLocation = true;
				while (attemptingToFindLocation && iterationCount < m_SpawnLocations.Count) {
				
					ScavengeSpot spawn = m_SpawnLocations [spawnIndex];
					GameWorld.CanPlaceBuildingResult canPlace = GameWorld.GetInstance().CanPlaceBuilding( spawn.m_Location, m_PlotSize, null, false);

					if ( canPlace == GameWorld.CanPlaceBuildingResult.eCanPlace  &&
						GameWorld.GetInstance().IsUnderFog( spawn.m_Location) == false ) {

						Building scavengableBuilding = GameWorld.GetInstance().SpawnBuilding (spawn.m_BuildingId, spawn.m_Location);

						if (scavengableBuilding != null) {
							scavengableBuilding.SetPlacedByPlayer (false);
							scavengableBuilding.ConfirmPlacement ();
							scavengableBuilding.CompleteBuild ();
							m_NextSpawnTime = gameTime + SPAWN_TIME;
							attemptingToFindLocation = false;
						}
					}

					++spawnIndex;
					++iterationCount;
					if (spawnIndex >= m_SpawnLocations.Count) {
						spawnIndex = 0;
					}
				}
			}
		} else {
			// While the count is at the minimum or the cheat is on, the spawn time keeps moving
			// forward. The first spawn after the count drops therefore waits until SPAWN_TIME past
			// the last check that found enough buildings.
			m_NextSpawnTime = gameTime + SPAWN_TIME;
		}
	}

	public void GenerateSpawnDataFromBuildings() {

		List<Building> scavengableBuidlings = new List<Building> ();
		List<Building> removeQueue = new List<Building> ();
		List<Building> allBuildings = GameWorld.GetInstance ().GetAllBuildings ();
		for (int i = 0; i < allBuildings.Count; ++i) {
			if (allBuildings[i] is ScavengableBuilding) {
				scavengableBuidlings.Add (allBuildings [i]);
			}
		}

		// Replaces all spots with one spot per scavengable building currently in the world.
		m_SpawnLocations.Clear ();

		for (int i = 0; i < scavengableBuidlings.Count; ++i) {
			ScavengeSpot spawn = new ScavengeSpot();
			spawn.m_BuildingId = scavengableBuidlings[i].GetDatabaseID();
			spawn.m_Location = scavengableBuidlings[i].transform.position;
			m_SpawnLocations.Add (spawn);
		}
	}

	/// <summary>
	/// Buildings are created only where placement is allowed, and the spots are cleared afterwards.
	/// Update then has nothing to spawn from until spots are captured or loaded again.
	/// </summary>
	public void GenerateBuildingsFromSpawnData() {

		for (int i = 0; i < m_SpawnLocations.Count; ++i) {
			ScavengeSpot spawn = m_SpawnLocations[i];
			GameWorld.CanPlaceBuildingResult canPlace = GameWorld.GetInstance().CanPlaceBuilding(spawn.m_Location, m_PlotSize, null, false);
			if (canPlace == GameWorld.CanPlaceBuildingResult.eCanPlace) {
				GameWorld.GetInstance ().SpawnBuilding (spawn.m_BuildingId, spawn.m_Location);
			}
		}

		m_SpawnLocations.Clear ();
	}

	/// <summary>
	/// Buildings with an in-progress or harvest action are never removed; they go into removeQueue,
	/// which still counts toward the total. Fogged idle buildings are removed first. Idle ones are
	/// then removed at random until the total reaches MIN_SCAVENGABLE_COUNT or none are left to
	/// pick. For example, a minimum of 5 with 7 idle, unfogged buildings removes 2 at random.
	/// </summary>
	public void RemoveExcessBuildings() {
		
		List<Building> scavengableBuidlings = new List<Building> ();
		List<Building> removeQueue = new List<Building>();
		List<Building> allBuildings = GameWorld.GetInstance ().GetAllBuildings ();

		for (int i = 0; i < allBuildings.Count; ++i) {
			if (allBuildings[i] is ScavengableBuilding) {
				scavengableBuidlings.Add (allBuildings [i]);
			}
		}

		// Remove the scavengables that are under Fog
		for (int i = scavengableBuidlings.Count - 1; i >= 0; --i) {
			if( GameWorld.GetInstance().IsUnderFog( scavengableBuidlings[i].transform.position ) ) {
				
				if( scavengableBuidlings[i].HasInProgressAction() || scavengableBuidlings[i].HasHarvestAction() ) {
					removeQueue.Add (scavengableBuidlings [i]);
					scavengableBuidlings.RemoveAt( i );
				} else {
					GameWorld.GetInstance().RemoveBuilding( scavengableBuidlings[i] );
					scavengableBuidlings.RemoveAt( i );
				}

			}
		}

		// Remove the scavengables that are too many
		while(removeQueue.Count + scavengableBuidlings.Count > MIN_SCAVENGABLE_COUNT && scavengableBuidlings.Count > 0 ) {

			int removeIndex = UnityEngine.Random.Range (0, scavengableBuidlings.Count);

			if (scavengableBuidlings [removeIndex].HasInProgressAction () || scavengableBuidlings [removeIndex].HasHarvestAction ()) {
				removeQueue.Add (scavengableBuidlings [removeIndex]);
				scavengableBuidlings.RemoveAt (removeIndex);
			} else {
				GameWorld.GetInstance ().RemoveBuilding (scavengableBuidlings [removeIndex]);
				scavengableBuidlings.RemoveAt (removeIndex);
			}
		}
	}

	public bool HasEnoughSpawns() {
		// Compares the spot count with the minimum set by the last PopulateSettings call.
		return m_SpawnLocations.Count >= MIN_SCAVENGABLE_COUNT;
	}
}
