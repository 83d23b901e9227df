// The black market's store: its goods by page, and the requests to buy and sell there.
using System;
using System.Collections.Generic;

public class BlackMarket : Thing {
	private List<Goods> items = new List<Goods>();

	public List<Goods> allItems {
		get { return items; }
	}

	public int totalItems {
		get { return items.Count; }
	}

	/// <summary>
	/// Fetches the goods again only when the base accepts the new footprint; the result tells
	/// whether a refresh was sent.
	/// </summary>
	public override bool checkLastUpdateTimeStamp(string newFootprint) {
		if (!base.checkLastUpdateTimeStamp(newFootprint)) {
			return false;
		}
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.BLACKMARKET_GET_INFO).send();
		return true;
	}

	public override void updateCahce() {
		// Requests the market's footprint, not its goods.
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.FOOTPRINT_BLACKMARKET, "BLACKMARKET").send();
	}

	/// <summary>
	/// Linear search; null when no goods has that marketId.
	/// </summary>
	private Goods itemByMarketId(List<Goods> list, int marketId) {
		return list.Find((item) => item.marketId == marketId);
	}

	//items:[{marketid, item_classid, item_type, item_count, price, currency_type}]
	public void readInfoFromServer(Dictionary<string, object> info) {
		List<Goods> serverItems = new List<Goods>();
		foreach (Dictionary<string, object> dic in info["items"] as List<object>) {
			Goods goods = Goods.create(dic["item_classid"].toInt(), dic["item_type"].ToString());
			goods.marketId = dic["marketid"].toInt();
			goods.countPerPack = dic["item_count"].toInt();
			goods.total = goods.countPerPack;
			goods.price = dic["price"].toInt();
			goods.currencyType = dic["currency_type"].ToString();
			serverItems.Add(goods);
		}
		// Diff by marketId: removed are held but not sent, added are sent but not held, changed
		// are in both with another price. E.g. held {1,2}, sent {2 at a new price, 3}: removed
		// {1}, added {3}, changed {2}.
		List<Goods> removed = items.FindAll((item) => null == itemByMarketId(serverItems, item.marketId));
		List<Goods> added = serverItems.FindAll((item) => null == itemByMarketId(items, item.marketId));
		// The predicate writes the new price into the held item while testing it; only price is
		// taken over, so a kept item's other fields stay as first read.
		List<Goods> changed = items.FindAll((item) => {
			Goods newInfo = itemByMarketId(serverItems, item.marketId);
			if (null == newInfo || newInfo.price == item.price) {
				return false;
			}
			item.price = newInfo.price;
			return true;
		});
		foreach (Goods goods in removed) {
			items.Remove(goods);
		}
		items.AddRange(added);
		// One event carries all three lists, and only when at least one is non-empty.
		if (removed.Count > 0 || added.Count > 0 || changed.Count > 0) {
			sendEvent(Event.EVENT.BLACKMARKET_UPDATE, removed, added, changed);
		}
	}

	public void sendRequestSellItem(Goods goods) {
		// Sells the goods' whole total from its knapsack slot; the goods rides along as the
		// order's context.
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.BLACKMARKET_SELL_ITEM, goods.knapsackId, goods.total);
		order.setOrderContext(goods);
		order.send();
	}

	public void sendRequestBuyItem(Goods goods, int tabIndex) {
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.BLACKMARKET_BUY_ITEM, goods.marketId);
		order.setOrderContext(goods, tabIndex);
		order.send();
	}

	//买到了: 从黑市拿走, 扣钱, 背包刷新
	public void theResultOfBuyingItem(Goods goods) {
		items.Remove(goods);
		// The goods' currency decides which balance is charged; the purchase is reported as a
		// one-item removed list, then the knapsack is refreshed.
		Actor.MONEY type = actor().transMoneyType(goods.currencyType);
		actor().updateMoneyByDelta(type, -goods.price);
		sendEvent(Event.EVENT.BLACKMARKET_UPDATE, new List<Goods> { goods }, new List<Goods>(), new List<Goods>());
		sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, type);
		Director.Instance.Center.knapsack.updateCahce();
	}

	//卖掉了: 收钱, 背包刷新
	public void theResultOfSellingItem(int price, string currencyType) {
		Actor.MONEY type = actor().transMoneyType(currencyType);
		actor().updateMoneyByDelta(type, price);
		sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, type);
		Director.Instance.Center.knapsack.updateCahce();
	}
}
