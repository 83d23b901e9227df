/*
 * Caches the warehouse as numbered pages of goods, built from server replies that hold keys
 * "store1", "store2" and so on. readInfoFromServer adds unseen pages and merges known ones through
 * PageWareHouse.updateData, and saves only if something changed. The two move methods only send
 * requests, passing the item as order context, and leave local pages untouched. Goods inside a
 * page are matched by storeId, and each page reports its changes through WAREHOUSE_UPDATE events.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

[Serializable]
public class Warehouse : Thing
{
	public enum UPDATE
	{
		KNAPSACKID_TO_STOREID,
		STOREID_TO_KNAPSACKID,
	}

	List<PageWareHouse> pages;
	
	public Warehouse () : base()
	{
		// recover may fill pages first, and a null result falls back to an empty list.
		recover<Warehouse> (this);
		pages = pages == null ? new List<PageWareHouse> () : pages;		
	}

	protected Warehouse (SerializationInfo info, StreamingContext context) : base(info, context)
	{
		if(info != null)
		{
			pages = info.GetValue ("pages", typeof(List <PageWareHouse>)) as List<PageWareHouse>;
		}
	}

	/// <summary>
	/// An unknown page index gives a new empty list, not null.
	/// </summary>
	public List<Goods> itemsAtPageIndex (int index)
	{
		PageWareHouse page = pageInfoAtIndex (index);
		return null == page ? new List<Goods> () : page.items;
	}

	public PageWareHouse pageInfoAtIndex (int index)
	{
		foreach (PageWareHouse page in pages) {
			if (page.pageIndex == index)
				return page;
		}
		return null;
	}

	Knapsack knapsack {
		get {
			return Director.Instance.Center.knapsack;
		}
	}
		
	/// <summary>
	/// Only the first page holding the item's storeId is changed, and save runs only when a page
	/// reports a match.
	/// </summary>
	public void removeThing (Goods item)
	{
		foreach (PageWareHouse page in pages) {
			if(page.removeItem(item))
			{
				save();
				break;
			}
		}
	}

	/// <summary>
	/// An unknown page index is ignored. No save happens here.
	/// </summary>
	public void addThingToPage (Goods item, int page)
	{
		PageWareHouse pageInfo = pageInfoAtIndex (page);
		if (null == pageInfo)
			return;
		pageInfo.addItem (item);		
	}
		
	public void moveItemFromKnapsackToWarehouse (Goods item, int pageIndex)
	{		
		HttpRequestOrder orderToSend = HttpRequestOrder.create (HttpRequestOrder.REQUEST.WAREHOUSE_ADD_ITEM
		                                     				, item.knapsackId, item.total, "store" + pageIndex);
		orderToSend.setOrderContext (item, pageIndex);
		orderToSend.send ();
	}
	
	/// <summary>
	/// A request is sent only if some page holds the item's storeId, and at most one request goes
	/// out because of the break.
	/// </summary>
	public void moveItemFromWarehouseToKnapsack (Goods item, string type)
	{		
		foreach(PageWareHouse page in pages)
		{
			Goods inWareHouse = page.itemByStoreId(item.storeId);
			if(null != inWareHouse)
			{				
				HttpRequestOrder orderToSend = HttpRequestOrder.create (HttpRequestOrder.REQUEST.WAREHOUSE_REMOVE_ITEM
				                                     				, item.storeId, item.total, type);
				orderToSend.setOrderContext (item, type);
				orderToSend.send ();
				break;
			}
		}		
	}
	
	public override void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData (info, context);
		info.AddValue ("pages", pages);
	}

	public override bool checkLastUpdateTimeStamp (string newTimeStamp)
	{
		if (!base.checkLastUpdateTimeStamp (newTimeStamp))
			return false;
		HttpRequestOrder.create (HttpRequestOrder.REQUEST.WAREHOUSE_GET_INFO).send ();
		return true;
	}
	
	public override void updateCahce ()
	{
		HttpRequestOrder.create (HttpRequestOrder.REQUEST.FOOTPRINT_STORE, "STORE").send ();
	}
	
	/// <summary>
	/// Reads consecutive keys starting at "store1" and stops at the first missing one, so a gap
	/// ends the scan. Pages absent from the reply are kept. New pages raise their own event through
	/// setIsNew.
	/// </summary>
	public void readInfoFromServer (Dictionary<string, object> info)
	{		
		bool newUpdate = false;
		int pageNo = 1;
		while (true) {
			string key = "store" + pageNo;
			if(!info.ContainsKey(key))
				break;
			var pageItems = info [key] as List<object>;
			PageWareHouse page = PageWareHouse.createFromInfo(pageNo, key, pageItems);		
			PageWareHouse oldPage = pageInfoAtIndex(page.pageIndex);
			if (null == oldPage) {
				newUpdate = true;
				pages.Add (page);
				page.setIsNew();
			} else {
				// updateData comes first so that every page is merged even after newUpdate is
				// already true.
				newUpdate = oldPage.updateData (page) || newUpdate;
			}
			pageNo++;
		}

		if (newUpdate) {
			save();
		}		
	}
}

/// <summary>
/// isDirty is not serialized and is reset to false after deserialization.
/// </summary>
[Serializable]
public class PageWareHouse : Thing
{	
	public string type;
	public int pageIndex;
	public bool isDirty;
	public List<Goods> items;
	public PageWareHouse (int index,string type)
	{
		this.type = type;
		this.pageIndex = index;		
		isDirty = false;
		items = new List<Goods>();
	}

	protected PageWareHouse (SerializationInfo info, StreamingContext context) : base(info, context)
	{
		if(info != null)
		{
			type = info.GetString ("type");
			pageIndex = info.GetInt32 ("pageIndex");
			items = info.GetValue ("items", typeof(List <Goods>)) as List<Goods>;
		}
		isDirty = false;
	}
	
	public static PageWareHouse createFromInfo(int index, string type, List<object> info)
	{
		PageWareHouse page = new PageWareHouse(index, type);
		foreach(Dictionary<string, object> dic in info)
		{
			Goods goods = Goods.create(dic["item_classid"].toInt(), dic["item_type"] as string);
			goods.updateInfosFromServer(dic);
			page.items.Add(goods);
		}
		return page;
	}

	public Goods itemByStoreId(int storeId)
	{
		foreach(Goods goods in items)
		{
			if(goods.storeId == storeId)
				return goods;
		}
		return null;
	}

	/// <summary>
	/// Subtracts the given quantity, with a floor of 0, and drops the entry at 0. For example, a
	/// total of 5 minus 3 leaves 2, while 5 minus 7 removes it. Returns true whenever the storeId
	/// is found, even after a partial removal.
	/// </summary>
	public bool removeItem(Goods item)
	{
		Goods inPageItem = itemByStoreId(item.storeId);
		if (null != inPageItem) {
			inPageItem.total = Math.Max(0, inPageItem.total - item.total);
			if(inPageItem.total <= 0 )
			{
				items.Remove(inPageItem);
			}
			return true;//刷新完了之后 再保存
		}
		return false;
	}

	/// <summary>
	/// An unseen storeId raises the KNAPSACKID_TO_STOREID event before clearInfoInKnapsackUsed
	/// runs, so the event gets the knapsack id as it was. A known storeId just adds to the total.
	/// </summary>
	public void addItem(Goods item)
	{		
		Goods itemInPage = itemByStoreId (item.storeId);
		if (null == itemInPage) {
			sendEvent(Event.EVENT.WAREHOUSE_UPDATE_ITEM, Warehouse.UPDATE.KNAPSACKID_TO_STOREID, item.knapsackId, pageIndex, item);
			item.clearInfoInKnapsackUsed();
			items.Add (item);			
		} else {
			itemInPage.total += item.total;
		}				
	}

	public void setIsNew()
	{
		sendEvent (Event.EVENT.WAREHOUSE_UPDATE, pageIndex, new List<Goods> (), items, new List<Goods> ());
	}

	/// <summary>
	/// Matches by storeId. Added items are newInfo's own objects. Updated items are kept in the
	/// event only if their updateData returned true, and the event lists are in the order deleted,
	/// added, updated.
	/// </summary>
	public override bool updateData (Thing newThing)
	{
		PageWareHouse newInfo = newThing as PageWareHouse;		
		if (null == newInfo)
			return false;
		var needDeleteItems = items.FindAll ((goods) => {
			return null == newInfo.itemByStoreId(goods.storeId);
		});
		
		var needAddItems = newInfo.items.FindAll ((goods) => {
			return null == this.itemByStoreId(goods.storeId);
		});
		
		var needUpdateItem = items.FindAll ((goods) => {
			return null != newInfo.itemByStoreId(goods.storeId);
		});
		
		foreach (Goods item in needDeleteItems) {
			items.Remove(item);
		}
		items.AddRange(needAddItems);
					
		for(int i = 0 ; i < needUpdateItem.Count ; i ++)
		{
			Goods oldItem = needUpdateItem[i];
			if(!oldItem.updateData(newInfo.itemByStoreId(oldItem.storeId)))
			{
				needUpdateItem.RemoveAt(i);
				i--;
			}
		}
		
		bool didUpdate = false;
		if (needDeleteItems.Count > 0 || needAddItems.Count > 0 || needUpdateItem.Count > 0) {
			didUpdate = true;
			sendEvent(Event.EVENT.WAREHOUSE_UPDATE, pageIndex, needDeleteItems, needAddItems, needUpdateItem);
		}
		return didUpdate;
	}

	public override void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData (info, context);
		info.AddValue ("type", type);
		info.AddValue ("pageIndex", pageIndex);
		info.AddValue ("items", items);
	}
}
