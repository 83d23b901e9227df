// Order of our explorers on the battle field: by position.
using System.Collections.Generic;

public class EmbattleOwnerComparer : IComparer<Explorer>
{
	public int Compare(Explorer a, Explorer b)
	{
		return a.position.CompareTo(b.position);
	}
}
