// An event of the dungeon as the book shows it: its chapter, name and picture (UI/PVE/Events/<icon>).
using System;

[Serializable]
public class EventInfo
{
	public int chapterID;
	public string eventName;
	public string icon;
}
