// Order of the team members: by their working position.
using System.Collections.Generic;

public class TeamComparer : IComparer<Explorer>
{
	public int Compare(Explorer a, Explorer b)
	{
		return a.position.CompareTo(b.position);
	}
}
