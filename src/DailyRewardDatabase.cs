using System.Collections.Generic;
using Jet;

/// <summary>
/// Daily login rewards from Resources/Data/DailyRewards.txt. Columns: Type ("Day", "SmallCrate" or
/// "LargeCrate"), Crate (on a Day row: "SmallCrate" or "LargeCrate" when that day unlocks a crate
/// in the world, else empty), Coins, Premium, Item1, Item1Amount. The Day rows are days 1 to 7 in
/// order; the crate rows are the contents of successive crates, used in turn.
/// </summary>
public class DailyRewardDatabase : Singleton<DailyRewardDatabase>
{
	public const string DAILY_REWARDS_PATH = "Data/DailyRewards";

	public enum DailyRewardDataType
	{
		eNone,
		eDayData,
		eSmallCrate,
		eLargeCrate
	}

	public class DailyRewardData
	{
		public DailyRewardDataType m_Crate = DailyRewardDataType.eNone;

		public int m_Coins;

		public int m_Premium;

		public string m_Item1 = string.Empty;

		public int m_Item1Amount;

		public DailyRewardData(CSVDatabase.CSVRow row, DailyRewardDataType type)
		{
			m_Crate = type;
			m_Coins = row.GetInteger("Coins", 0);
			m_Premium = row.GetInteger("Premium", 0);
			m_Item1 = row.GetString("Item1");
			m_Item1Amount = row.GetInteger("Item1Amount", 0);
		}
	}

	private List<DailyRewardData> m_Days = new List<DailyRewardData>();

	private List<DailyRewardData> m_SmallCrates = new List<DailyRewardData>();

	private List<DailyRewardData> m_LargeCrates = new List<DailyRewardData>();

	private DailyRewardDatabase()
	{
		CSVDatabase csv = new CSVDatabase(DAILY_REWARDS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			string type = row.GetString("Type");
			if (type == "Day")
			{
				m_Days.Add(new DailyRewardData(row, ParseCrate(row.GetString("Crate"))));
			}
			else if (type == "SmallCrate")
			{
				m_SmallCrates.Add(new DailyRewardData(row, DailyRewardDataType.eSmallCrate));
			}
			else if (type == "LargeCrate")
			{
				m_LargeCrates.Add(new DailyRewardData(row, DailyRewardDataType.eLargeCrate));
			}
		}
	}

	private static DailyRewardDataType ParseCrate(string crate)
	{
		if (crate == "SmallCrate")
		{
			return DailyRewardDataType.eSmallCrate;
		}
		if (crate == "LargeCrate")
		{
			return DailyRewardDataType.eLargeCrate;
		}
		return DailyRewardDataType.eDayData;
	}

	private static DailyRewardData GetCycled(List<DailyRewardData> list, int index)
	{
		if (list.Count == 0)
		{
			return null;
		}
		index %= list.Count;
		if (index < 0)
		{
			index += list.Count;
		}
		return list[index];
	}

	/// <summary>
	/// The reward of a streak day, 1 to 7 (later days cycle through the list again).
	/// </summary>
	public DailyRewardData GetDataForDay(int day)
	{
		return GetCycled(m_Days, day - 1);
	}

	/// <summary>
	/// The contents of the small crate after claimedCount small crates have been claimed; the
	/// list repeats from its start once used up.
	/// </summary>
	public DailyRewardData GetSmallCrate(int claimedCount)
	{
		return GetCycled(m_SmallCrates, claimedCount);
	}

	public DailyRewardData GetLargeCrate(int claimedCount)
	{
		return GetCycled(m_LargeCrates, claimedCount);
	}
}
