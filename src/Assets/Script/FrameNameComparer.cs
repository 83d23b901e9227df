// Order of the frames of an animation: by name, numbers compared by value (frame2 before frame10).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class FrameNameComparer : IComparer<Sprite>
{
	public int Compare(Sprite a, Sprite b)
	{
		return string.CompareOrdinal(key(a.name), key(b.name));
	}

	static string key(string name)
	{
		return Regex.Replace(name, @"\d+", m => m.Value.PadLeft(10, '0'));
	}
}
