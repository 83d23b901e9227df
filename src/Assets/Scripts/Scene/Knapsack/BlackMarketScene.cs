/*
 * Black-market version of the warehouse scene. It lists the market's goods in pages of 2 columns
 * by 5 rows and keeps the grid in step with BLACKMARKET_UPDATE deltas. Selling uses a two-step
 * drag confirmation. Buying first checks money and bag space. Sales and purchases are sent as
 * requests through the BlackMarket held by Director.Instance.Center.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BlackMarketScene : WarehouseScene
{
	private const int COUNT_PER_PAGE = 10;
	
	public override void Start ()
	{
		base.Start ();
	}

	public override void updateCache ()
	{
		/* force to update knapsack & warehouse & (backmarket?) sold items */
		Director.Instance.Center.knapsack.updateCahce ();		
		blackmarket().updateCahce ();	
		updateMoney (Actor.MONEY.NONE);	
	}
	
	public override void OnEnable ()
	{
		base.OnEnable ();
		dispatcher.addEventListeners (eventHandle, new Event.EVENT[] {Event.EVENT.BLACKMARKET_UPDATE, });
	}

	public override void initSpecialView ()
	{
		base.initSpecialView ();
		/* 黑市横竖5行 */
		/* Black market consists 5 rows, 2 columns */
		pageGridView.resetCellType (knapsackCell.TYPE.BLACKMARKET);
		pageGridView.reset (2, 5, new Vector2 (4, 30), new Vector2 (0, 0));

		// Ceiling division with a minimum of one page: 23 items gives (23+9)/10 = 3 pages, and 0
		// items still gives 1.
		pageGridView.pages = Mathf.Max (1, (blackmarket ().totalItems + COUNT_PER_PAGE - 1) / COUNT_PER_PAGE);
	}
	
	
	private BlackMarket blackmarket ()
	{
		return Director.Instance.Center.blackmarket;
	}
	
	
	public override IEnumerator initData ()
	{
		// Yielding once delays filling the grid to a later frame.
		yield return null;
		knapsackTabBar.reset (3, 0);
		foreach (Goods goods in blackmarket ().allItems) {
			pageGridView.addThing (goods);
		}
	}
	
	public override void eventHandle (Event e)
	{
		switch (e.name) {
		case Event.EVENT.LOGIN:
			/* force to update knapsack & warehouse & (blackmarket?) */
			Director.Instance.Center.knapsack.updateCahce ();		
			blackmarket ().updateCahce ();	
			updateMoney (Actor.MONEY.NONE);	
			break;
		case Event.EVENT.BLACKMARKET_UPDATE:
			// The page count is recomputed first. userInfo carries three lists in order: removed,
			// added, changed.
			pageGridView.pages = Mathf.Max (1, (blackmarket ().totalItems + COUNT_PER_PAGE - 1) / COUNT_PER_PAGE);
			List<Goods> removedGoods = e.userInfo [0] as List<Goods>;
			foreach (Goods goods in removedGoods) {
				pageGridView.removeThing (goods);
			}

			List<Goods> addedGoods = e.userInfo [1] as List<Goods>;
			foreach (Goods goods in addedGoods) {
				pageGridView.addThing (goods);
			}

			List<Goods> changedGoods = e.userInfo [2] as List<Goods>;
			foreach (Goods goods in changedGoods) {
			}
			break;
		case Event.EVENT.KNAPSACK_UPDATE:
		case Event.EVENT.ACTOR_UPDATE_MONEY:
			base.eventHandle (e);
			break;
		default:
			break;
		}
	}
    
	public override void onHandleGridAction (IDelegate.ACTION action, ArrayList context)
	{
		switch (action) {
		case IDelegate.ACTION.WILL:
			// The quoted sale price is sellingRate × total for the selected goods.
			selectedThing = context [0] as Goods;
			showTip (String.Format ("你要以{0}出售{1}?", selectedThing.sellingRate * selectedThing.total, selectedThing.name), true);
			break;
		case IDelegate.ACTION.CANCEL:
			selectedThing = null;
			confirmTheAction = false;
			showTip ("", false);
			break;
		case IDelegate.ACTION.MOVED:
			{
				// Dragging outside the grid editor switches to the confirm prompt, and dragging
				// back inside reverts it. The tip is only rewritten when the state flips.
				Vector2 touchPoint = (Vector2)context [1];
				if (null != selectedThing) {
					if (!gridEditor.gameObject.containsPoint (touchPoint)) {
						if (!confirmTheAction) {
							showTip (String.Format ("确定以{0}出售{1}!", selectedThing.sellingRate * selectedThing.total, selectedThing.name), true);
						}
						confirmTheAction = true;
					} else {
						if (confirmTheAction) {
							showTip (String.Format ("你要以{0}出售{1}?", selectedThing.sellingRate * selectedThing.total, selectedThing.name), true);
						}
						confirmTheAction = false;
					}
				} 
			}
			break;
		case IDelegate.ACTION.DID:
			// The sale is sent only if the drag ended in the confirmed state; otherwise the
			// selection is cancelled.
			if (confirmTheAction && null != selectedThing) {
				blackmarket().sendRequestSellItem (selectedThing);
				gridEditor.removeThing (selectedThing);
				selectedThing = null;
				confirmTheAction = false;
			} else {
				gridEditor.cancelSelected ();
			}
			showTip ("", false);
			break;
		case IDelegate.ACTION.CLICK:
			if (!gridEditor.isInMultiSelectedState) {
				showGoodsInfoPanel (context [0] as Goods, false);
				pageGridView.cancelSelected ();
			}
			break;
		default:
			break;
		}
	}
	
	private bool enoughMoneyToBuyItem (Goods item)
	{
		// A null item counts as unaffordable. The price is compared with the actor's money in the
		// item's own currency.
		return null != item && item.price <= Director.Instance.Center.actor.money (item.currencyType);
	}

	public override bool checkCondition ()
	{
		if (!enoughMoneyToBuyItem (selectedThing)) {
			showTip ("你的钱不够啊，骚年", true); 
			return false;
		}
		
		// tabIndex is stored for confirmAction, so checkCondition must pass before confirmAction
		// runs. A value of -1 means the bag has no room.
		tabIndex = tabIndexByGoods (selectedThing);
		if (tabIndex == -1) {
			showTip ("你背包太满了，买个锤子", true); 
			return false;
		}
		return true;
	}
	
	public override void confirmAction ()
	{	
		blackmarket ().sendRequestBuyItem (selectedThing, tabIndex);
	}
}
