// Order of the achievements: rewards to claim first, then the unfinished, then the claimed; each by the server's order.
using System.Collections.Generic;

public class AchievementComparer : IComparer<AchievementInfo>
{
    public int Compare(AchievementInfo a, AchievementInfo b)
    {
        int result = rank(a).CompareTo(rank(b));
        if (0 == result) result = a.orderId.CompareTo(b.orderId);
        if (0 == result) result = a.iD.CompareTo(b.iD);
        return 0 != result ? result : a.subId.CompareTo(b.subId);
    }

    static int rank(AchievementInfo info)
    {
        return info.isCompleted ? 0 : (info.isFinish ? 2 : 1);
    }
}
