// Order of the touch listeners: the lower priority value first, then the later registered (the overlay opened last, on top).
using System.Collections.Generic;

public class TouchComparer : IComparer<TouchSorter>
{
    public int Compare(TouchSorter a, TouchSorter b)
    {
        int result = a.target.priority.CompareTo(b.target.priority);
        return 0 != result ? result : b.index.CompareTo(a.index);
    }
}
