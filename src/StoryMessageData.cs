/*
 * Holds the story messages for one level and building focus, read from a CSV row.
 */
using System.Collections.Generic;

public class StoryMessageData
{ 
	public int m_Level = -1;

	public string m_BuildingFocus = string.Empty;

	public List<string> m_Messages = new List<string>();

	public StoryMessageData(CSVDatabase.CSVRow entry)
	{
		this.m_Level = entry.GetInteger("Level", 0);
		this.m_BuildingFocus = entry.GetString("BuildingFocus");
		int messageNumber = 1;
		// Reads MSG1, MSG2 and so on until the first empty column, so columns after a gap are
		// never read.
		for (;;)
		{
			string message = entry.GetString("MSG" + messageNumber);
			if (string.IsNullOrEmpty(message))
			{
				break;
			}
			this.m_Messages.Add(message);
			messageNumber++;
		}
	}
}
