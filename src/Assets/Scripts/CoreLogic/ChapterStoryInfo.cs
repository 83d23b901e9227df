// One picture of a chapter's story (table ChapterStory): a spine or a picture of UI/PVE/Events, and its text.
using System.Collections.Generic;

public class ChapterStoryInfo
{
	public string resource;
	public string description;
	private bool spine;

	public bool isSpine()
	{
		return spine;
	}

	/// <summary>
	/// Returns one entry per matching row, or an empty list. The list is complete on return only if
	/// databaseSearch runs the callback before returning.
	/// </summary>
	public static List<ChapterStoryInfo> getStoryInfosByChapterId(int chapterId)
	{
		List<ChapterStoryInfo> list = new List<ChapterStoryInfo>();
		string sql = string.Format("select * from ChapterStory where chapterID = '{0}'", chapterId);
		Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
			ChapterStoryInfo info = new ChapterStoryInfo();
			info.resource = result["resource"].ToString();
			info.description = result["description"].ToString();
			info.spine = result["isSpine"].toBool();
			list.Add(info);
		});
		return list;
	}
}
