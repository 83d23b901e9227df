// An amount of one of the actor's currencies (GAS, COIN, MONEY, SANITY), e.g. a battle reward.
public class Currency : Thing
{
	public string type;
	public int total;

	public Currency(string type, int total)
	{
		this.type = type;
		this.total = total;
	}

	public override string iconName()
	{
		return Goods.iconByType(type);
	}
}
