// Order of the enemy explorers on the battle field: by position, mirrored.
using System.Collections.Generic;

public class EmbattleEnemyComparer : IComparer<Explorer>
{
	public int Compare(Explorer a, Explorer b)
	{
		return b.position.CompareTo(a.position);
	}
}
