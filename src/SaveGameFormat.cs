/*
 * Maps long save-data property names to short keys to make saved JSON smaller, and reads
 * properties stored under either name. InitCheck fills the table lazily on the first
 * GetOptimisedID call, which GetProperty also makes.
 */
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class SaveGameFormat {
	
	static bool m_Init = false;
	static bool m_fullDebugLog = false;

	static Dictionary<string, string> m_FormatMap = new Dictionary<string, string>();
	static List<string> m_MissingIDs = new List<string>();

	/// <summary>
	/// Names with no mapping are returned unchanged, so they are saved under their full name.
	/// </summary>
	public static string GetOptimisedID( string id ) {
		InitCheck();

		if( m_FormatMap.ContainsKey( id ) ) {
			return m_FormatMap[ id ];
		}

		return id;
	}

	/// <summary>
	/// The short key is tried first and the full name second, so data written under either name is
	/// found. Returns null if neither exists.
	/// </summary>
	public static JToken GetProperty( JObject source, string fullID ) {

		string optmisedID = GetOptimisedID( fullID );
		if( source[ optmisedID ] != null ) {
			return source[ optmisedID ];
		}

		return source[ fullID ];
	}

	public static JToken GetProperty( JToken source, string fullID ) {

		string optmisedID = GetOptimisedID( fullID );
		if( source[ optmisedID ] != null ) {
			return source[ optmisedID ];
		}

		return source[ fullID ];
	}

	/// <summary>
	/// The first mapping for a name wins, and a repeat only logs an error. Short keys are not
	/// checked for clashes, so two names given the same key would share one JSON property.
	/// </summary>
	public static void AddID( string fullID, string shortID )
	{
		if (m_FormatMap.ContainsKey(fullID) == false)
		{
			m_FormatMap[fullID] = shortID;
		}
		else
		{
			Debug.LogError("Duplicate ID " + fullID);
		}
	}

	private static void InitCheck()
	{
		if( m_Init == true ) {
			return;
		}

		// Set before the AddID calls so that the table is built only once.
		m_Init = true;

		// Saved data holds these short keys, so changing one means existing saves can no longer
		// find that property.
		AddID( "Economy", "a" );

		AddID( "PeopleManager", "b" );
		AddID( "People", "c" );
		AddID( "PeopleIndex", "d" );
		AddID( "GameDayOfLastPopulationIncrease", "e" );
		AddID( "GameDayOfLastPopulationDecrease", "f" );
		AddID( "CurrentPoplationSeason", "g" );
		AddID( "NumPopulationIncreasesThisSeason", "h" );
		AddID( "NumPopulationDecreasesThisSeason", "i" );

		AddID( "Obstacles", "j" );

		AddID( "Buildings", "k" );
		AddID( "XPos", "l" );
		AddID( "ZPos", "m" );
		AddID( "DatabaseID", "n" );
		AddID( "PlacementConfirmed", "o" );

		AddID( "level", "p" );
		AddID( "hp", "q" );
		AddID( "BuildState", "r" );
		AddID( "BuildTargetLevel", "s" );
		AddID( "AssetRotationY", "t" );
		AddID( "Builders", "u" );
		AddID( "LastRemoveUpdateTime", "v" );
		AddID( "RemoveTimeElaped", "w" );

		AddID( "RepairPeople", "x" );
		AddID( "IsBeingRepaired", "y" );
		AddID( "LastRepairUpdateTime", "z" );
		AddID( "RepairTimeElapsed", "A" );

		AddID( "LastBuildUpdateTime", "B" );
		AddID( "BuildStateTimeElapsed", "C" );

		AddID( "RepairTime", "D" );
		AddID( "RepairStartHP", "E" );

		AddID( "Weather", "F" );

		AddID( "Stats", "G" );

		AddID( "Scavenge", "H" );
		AddID( "Spawns", "I" );
		AddID( "Achievements", "J" );

		AddID( "aData", "K" );

		AddID( "CampQuests", "L" );
		AddID( "Active", "M" );
		AddID( "ID", "N" );
		AddID( "State", "O" );
		AddID( "Expire", "P" );
		AddID( "cLvl", "Q" );
		AddID( "Completed", "R" );

		AddID( "GameDayLastQuestCompleted", "S" );

		AddID( "NextSpawn", "T" );

		AddID( "ResourceIDs", "U" );
		AddID( "ResourceCounts", "V" );
		AddID( "ResourceID", "W" );
		AddID( "ResourceCount", "X" );
		AddID( "fbMsgs", "Y" );
		AddID( "fbData", "Z" );
		AddID( "msgId", "aa" );
		AddID( "from", "ab" );
		AddID( "fromID", "ac" );
		AddID( "msg", "ad" );
		AddID( "to", "ae" );
		AddID( "msgDetails", "af" );
		AddID( "msgData", "ag" );

		AddID( "Tutorial", "ah" );

		AddID( "Advertising", "ai" );
	}
}
