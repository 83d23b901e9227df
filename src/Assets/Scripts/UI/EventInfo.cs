// An event of the dungeon as the book shows it: its chapter, name and picture (UI/PVE/Events/<icon>).
using System;
using System.Collections.Generic;

[Serializable]
public class EventInfo
{
	public int chapterID;
	public string eventName;
	public string icon;

	public EventInfo(int eventId)
	{
		string sql = "select chapterID,eventName,resourceID from Event where eventID = " + eventId;
		Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
			chapterID = result["chapterID"].toInt();
			eventName = result["eventName"].ToString();
			icon = result["resourceID"].ToString();
		});
	}
}
