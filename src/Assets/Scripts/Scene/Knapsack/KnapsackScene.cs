/*
 * Drives the knapsack screen, where a grid of owned items sits beside a team layout and items are
 * dragged between them. Start runs a coroutine that builds the grid cells and hooks callbacks,
 * waits a few frames, then shows the team and money and refreshes cached data. Both drag handlers
 * share selectedThing: a grid drag adds an explorer or equips an item, and a team drag takes it
 * back. Each change sends a server request and updates local state at once. Failed requests arrive
 * as HTTP_REQUEST_ERROR events and are rolled back in handleHttpError.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PELVABEX;
using MiniJSON;

public class KnapsackScene : SceneController
{
	TeamLayer teamEditor;
	protected ScrollGrid gridEditor;
	protected TabBar knapsackTabBar;
	/// <summary>
	/// Item being dragged, set on WILL by either drag handler and cleared on CANCEL or DID.
	/// </summary>
	protected Goods selectedThing = null;
	protected bool enableDragItems = false;
	public KnapsackScene():base()
	{

	}

	public override void Start()
	{
		base.Start();
		this.StartCoroutine(init());
	}

	public virtual void initSpecialView()
	{
		GameObject cell = Resources.Load(knapsackCell.cellResouce(knapsackCell.TYPE.KNAPSACK)) as GameObject;
		// One cell per visible slot, row times col.
		for (int i = 0; i < gridEditor.row * gridEditor.col; ++i)
		{
			gridEditor.addCell(cell);
		}
		gridEditor.callback = onHandleGridAction;
		knapsackTabBar.addListener(onHandleKnapsackTabBarChanged);
		addNavigationHandler();
	}
	public virtual IEnumerator initData()
	{
		// Each yield return null defers the rest of setup by one frame.
		yield return null;
		yield return null;
		knapsackTabBar.reset(3, 0);
		teamEditor.callback = onHandleTeamEditorAction;
		registerTouchListener(teamEditor);
		teamEditor.resetTeamShow(actor().team);
		updateMoney();
		Director.Instance.Center.teamKnapsack.updateCahce();
	}


	public virtual void updateCache()
	{
		Director.Instance.Center.actor.updateCahce();
		Director.Instance.Center.knapsack.updateCahce();
	}
	
	IEnumerator init()
	{
		initSpecialView();
		yield return null;
		// Yielding the nested coroutine waits for initData to finish before the caches are
		// refreshed.
		yield return initData();
		updateCache();
	}

	protected Knapsack knapsack()
	{
		return Director.Instance.Center.knapsack;
	}

	protected Actor actor()
	{
		return Director.Instance.Center.actor;
	}

	public virtual void OnEnable()
	{
		dispatcher.addEventListeners(eventHandle,new Event.EVENT[]{Event.EVENT.TEAM_UPDATE,Event.EVENT.HTTP_REQUEST_ERROR,Event.EVENT.LOGIN,Event.EVENT.KNAPSACK_UPDATE,Event.EVENT.TEAM_KNAPSACK_UPDATE});
	}

	public override void eventHandle(Event e)
	{
		switch (e.name) {

		case Event.EVENT.LOGIN:
			Director.Instance.Center.actor.updateCahce();
			Director.Instance.Center.knapsack.updateCahce();
				break;
		case Event.EVENT.TEAM_UPDATE:
			// userInfo holds three explorer lists, applied in order: removals, additions, then
			// updates.
			List<Explorer> removes = e.userInfo[0] as List<Explorer>;
			foreach (Explorer explorer in removes) {
				teamEditor.removeSpineByExplorer(explorer);
			};

			List<Explorer> adds = e.userInfo[1] as List<Explorer>;
			foreach (Explorer explorer in adds) {
				teamEditor.addSpineByExplorer(explorer);
			};

			List<Explorer> updates = e.userInfo[2] as List<Explorer>;
			foreach (Explorer explorer in updates) {
				teamEditor.updateSpineByExplorer(explorer);
			};
			break;
		case Event.EVENT.HTTP_REQUEST_ERROR:
			HttpRequestOrder.ERROR errorCode = (HttpRequestOrder.ERROR)e.userInfo[0];
			// The error code is taken off the front, so handleHttpError sees the request's own
			// context from index 0; this edits the event's list in place.
			e.userInfo.RemoveAt(0);
			handleHttpError(errorCode, e.userInfo);
			break;
		case Event.EVENT.KNAPSACK_UPDATE:
		case Event.EVENT.TEAM_KNAPSACK_UPDATE:
			onHandleKnapsackTabBarChanged(knapsackTabBar.getSelectedIndex());
			break;
		default:
			break;

		}
	}
	
	private void handleHttpError(HttpRequestOrder.ERROR errorCode, ArrayList userInfo)
	{
		switch (errorCode) {
		// Rolls back a refused equip: expects the thing at 0 and the explorer at 1, unequips and
		// redraws the explorer, and returns the item to the grid if the equipment tab is shown.
		case HttpRequestOrder.ERROR.TEAM_EQUIP_MEMBER:
			(userInfo[1] as Explorer).unloadEquipment();
			teamEditor.updateSpineByExplorer(userInfo[1] as Explorer);
			if(knapsackTabBar.getSelectedIndex() == 1)
			{
				gridEditor.addThing(userInfo[0] as Thing);
			}

			break;
		case HttpRequestOrder.ERROR.TEAM_ADD_MEMBER:
			// Takes back the explorer the team layout shows for the failed add.
			teamEditor.removeSpineByExplorer(userInfo[0] as Explorer);
			break;
		case HttpRequestOrder.ERROR.TEAM_REMOVE_MEMBER:

			break;

		default:
			break;
		}
	}
	
	#region 所有界面共用方法
	private GameObject childByName(string name)
	{
		Transform child = gameObject.transform.FindChild(name);
		if(null != child)
		{
			return child.gameObject;
		}
		return null;
	}
	
	private void updateMoney()
	{
		Actor actor = Director.Instance.Center.actor;
		childByName("DemonAir").GetComponent<IconAndNumber>().updateText(actor.money(Actor.MONEY.GAS));
		childByName("DemonMoney").GetComponent<IconAndNumber>().updateText(actor.money(Actor.MONEY.COIN));
		childByName("pelvabexMoney").GetComponent<IconAndNumber>().updateText(actor.money(Actor.MONEY.PELVABEX));
	}
	
	private void addNavigationHandler()
	{
		NavigationBar.onChangedSelectedButton changedSelectedButtonHandler =  delegate(int buttonIndex) {
			
			if(buttonIndex == 0)
				onBackToMainScene();
			
		};
		
		childByName("NavigationBar").GetComponent<NavigationBar>().changedListener += changedSelectedButtonHandler;
	}
	
	//删除选中的物品
	public void onClickDeleteButton()
	{
		List<Thing> things = gridEditor.getMultiSelectedThings();
		// Selection is cleared before the grid is changed.
		gridEditor.clearSelectedState();
		foreach (Thing thing in things)
		{
			Goods item = thing as Goods;
			// Each selected stack is deleted on the server by knapsack ID and count, and removed
			// locally at once without waiting for the reply.
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.KNAPSACK_REMOVE_ITEMS, item.knapsackId, item.total).send();
			knapsack().removeGoodsFromShop(item);
			gridEditor.removeThing(item);
		}
	}

	public void onBackToMainScene()
	{
		Director.Instance.popScene ();
	}

	#endregion
	
	#region 背包

	public virtual void onHandleKnapsackTabBarChanged(int index)
	{
		// Tab 0 lists explorers not in the team, 1 equipment, and 2 to 4 every other item; any
		// other index leaves the grid unchanged.
		gridEditor.enableDragItem = true;
		switch (index) {
		case 0:
			gridEditor.clearThings();
			foreach (Explorer explorer in Director.Instance.Center.teamKnapsack.allExplorers) {
				if (!actor().team.containsExplorer(explorer.classId)) {
					gridEditor.addThing(explorer);
				}
			}
			break;

		case 1:
			gridEditor.clearThings();
			foreach (Goods item in knapsack().allItems) {
				if (item is Equipment) {
					splitGoods(item, gridEditor.addThing);
				}
			}
			break;
		case 2:
		case 3:
		case 4:
			gridEditor.clearThings();
			foreach (Goods item in knapsack().allItems) {
				if (!(item is Equipment) && !(item is Explorer)) {
					splitGoods(item, gridEditor.addThing);
				}
			}
			break;
		default:
			break;
		}

	}

	protected void splitGoods(Goods item,IDelegate.callback_goods callback)
	{
		splitGoods(-1,item, callback);
	}

	protected void splitGoods(int newTotal,Goods source,IDelegate.callback_goods callback)
	{
		if(null == callback)
			return;

		int newCount = newTotal == -1 ? source.total : newTotal;
		
		// A capacity of zero or less means no stack limit, so the whole count forms one stack;
		// Mathf.Max keeps it at least 1 so the division below never divides by zero.
		int capacity = source.capacity > 0 ? source.capacity : Mathf.Max(1, newCount);
		// Rounds the stack count up: total 25 with capacity 10 gives 2 + 1 = 3.
		int aliquot = newCount / capacity + ((newCount % capacity) > 0 ? 1 : 0);
		
		for (int i = 0; i < aliquot; ++i) {
			
			Goods created = Goods.create(source.classId,source.type);
			
			Extension.shallowCopy(created, source);
			
			// Every stack but the last is full: 25 with capacity 10 yields 10, 10 and 5. A count
			// of 0 yields no stacks and no callbacks.
			created.total = Mathf.Min(capacity,newCount);
			
			callback(created);
			
			newCount -= capacity;
		}


	}

	public void onHandleTeamEditorAction(IDelegate.ACTION action, ArrayList context)
	{
		switch (action) {
			case IDelegate.ACTION.WILL:
				// Switches the tab to match the dragged item, explorers on 0 and equipment on 1,
				// then shows the item in the grid while it is dragged.
				selectedThing = context[0] as Goods;
				if(selectedThing is Explorer)
				{
					if(knapsackTabBar.getSelectedIndex () != 0)
					{
						knapsackTabBar.onSelectedButton(0);
					}
				}
				else if(selectedThing is Equipment)
				{
					if(knapsackTabBar.getSelectedIndex () != 1)
					{
						knapsackTabBar.onSelectedButton(1);
					}
					
				}
				
				gridEditor.addThing(selectedThing);
			break;
			case IDelegate.ACTION.CANCEL:
				gridEditor.removeThing(selectedThing);
				selectedThing = null;
			break;
			case IDelegate.ACTION.MOVED:
			break;
			case IDelegate.ACTION.DID:
				if(selectedThing is Explorer)
				{
					actor().team.requstRemoveMember(selectedThing as Explorer);
				}
				else if(selectedThing is Equipment)
				{
					// context[1] is a 1-based team slot, so slot 1 maps to teamMembers[0].
					Explorer explorer = actor().team.teamMembers[(int)context[1] - 1];
					HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.TEAM_REMOVE_EQUIPMENT_FROM_EXPLORER, teamEditor.teamNo, explorer.position);
					// The unequipped item and the explorer travel with the order as its context.
					order.setOrderContext(explorer.unloadEquipment(), explorer);
					order.send();
				}
				selectedThing = null;
			break;
	}
}
	
	public virtual void onHandleGridAction(IDelegate.ACTION action, ArrayList context)
	{
		switch (action) {
		case IDelegate.ACTION.WILL:
			selectedThing = context[0] as Goods;
			if(selectedThing is Explorer)
			{
				teamEditor.willAddExplorer(selectedThing as Explorer);
			}
			break;
		case IDelegate.ACTION.CANCEL:
			if(selectedThing is Explorer)
			{
				teamEditor.cancelAddExplorer(selectedThing as Explorer);
			}
			else if(selectedThing is Equipment)
			{
				teamEditor.cancelAddEquipment();
			}
			selectedThing = null;
			
			break;
		case IDelegate.ACTION.MOVED:
			
			if(selectedThing is Explorer)
			{
				teamEditor.moveWillAddedExplorer(selectedThing as Explorer, context);
			}
			else if(selectedThing is Equipment)
			{
				teamEditor.willAddEquipment(selectedThing as Equipment, context);
			}
			
			break;
		case IDelegate.ACTION.DID:
			// An explorer the team layout accepts is requested as a member and leaves the grid.
			if(selectedThing is Explorer && teamEditor.didAddExplorer(selectedThing as Explorer))
			{
				actor().team.requestAddMemeber(selectedThing as Explorer);
				gridEditor.removeThing(selectedThing);
			}
			else if(selectedThing is Equipment)
			{
				// didAddEquipment returns a 1-based team slot, or -1 when the drop missed; on -1
				// nothing is sent and cancelSelected is not called.
				int position = teamEditor.didAddEquipment(selectedThing as Equipment);
				if(-1 != position)
				{
					Explorer explorer = actor().team.teamMembers[position - 1];
					HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.TEAM_ADD_EQUIPMENT_TO_EXPLORER, teamEditor.teamNo, explorer.position, selectedThing.knapsackId);
					order.setOrderContext(selectedThing, explorer);
					order.send();
					// The equipment is loaded locally before any reply; handleHttpError's
					// TEAM_EQUIP_MEMBER case expects the same thing-then-explorer context.
					explorer.loadEquipment(selectedThing as Equipment);
					gridEditor.removeThing(selectedThing);
				}
			}
			else
			{
				gridEditor.cancelSelected();
			}
			selectedThing = null;
			break;
		case IDelegate.ACTION.CLICK:
			if(!gridEditor.isInMultiSelectedState)
				showGoodsInfoPanel(context[0] as Goods);
			break;
		default:
			break;
		}

	}

	protected void hideGoodsInfoPanel(Vector3 point)
	{
		// Click handler on the overlay: clicks inside the panel are ignored, and anything else
		// hides the overlay and unsubscribes this handler, pairing with the += in
		// showGoodsInfoPanel.
		GameObject mark = transform.FindChild ("GoodsInfoMark").gameObject;
		if (null != mark.transform.FindChild ("panel")) {
			GameObject panel = mark.transform.FindChild ("panel").gameObject;
			if (panel.containsPoint (point)) {
				return;
			}
		}
		mark.SetActive (false);
		mark.GetComponent<Mark>().onClicked -= hideGoodsInfoPanel;
	}

	protected void showGoodsInfoPanel(Goods item,bool fromMarket = false)
	{
		GameObject mark = transform.FindChild ("GoodsInfoMark").gameObject;
		mark.SetActive(true);

		Mark markComponent = mark.GetComponent<Mark> ();

		registerTouchListener (markComponent);

		markComponent.onClicked += hideGoodsInfoPanel;

		GameObject infoPanel = null;
		if(null != mark.transform.FindChild("panel"))
		{
			infoPanel = mark.transform.FindChild("panel").gameObject;
			
			// A panel for the same item type is reused. A panel of another type is destroyed at
			// once, because plain Destroy waits until the frame ends and the new panel takes the
			// same name.
			if(infoPanel.GetComponent<GoodsInfoTip>().type != item.type)
			{
				GameObject.DestroyImmediate(infoPanel);
				infoPanel = null;
			}
			else
			{
				infoPanel.GetComponent<GoodsInfoTip>().resetInfo(item,fromMarket);
				return;
			}
		}

		// create may return null, in which case the overlay shows with no panel.
		infoPanel = GoodsInfoTip.create (item,"panel",fromMarket);
		if (null != infoPanel) {
			infoPanel.transform.SetParent(mark.transform);
			infoPanel.transform.localScale = Vector3.one;
			infoPanel.transform.localPosition = Vector3.zero;
		}
	}
	#endregion
}
