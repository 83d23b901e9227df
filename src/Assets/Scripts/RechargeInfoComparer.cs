// Order of the offers of one currency in the recharge shop: cheapest first.
using System.Collections.Generic;

public class RechargeInfoComparer : IComparer<RechargeInfo>
{
    public int Compare(RechargeInfo a, RechargeInfo b)
    {
        int result = a.price.CompareTo(b.price);
        return 0 != result ? result : a.iD.CompareTo(b.iD);
    }
}
