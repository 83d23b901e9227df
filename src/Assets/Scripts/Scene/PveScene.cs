/*
 * Runs the dungeon-exploration screen. Tapping a room card on the scrolling map asks the PVE
 * module for a request, and the results come back as dispatcher events that eventHandle turns into
 * map, resource-bar, shop, knapsack and result-panel updates. Most popups are found, de-duplicated
 * and destroyed by their child name under this transform or roomView (for example "result",
 * "ShopView", "alertViewMood"), so those names are the state the handlers share. A room opens as a
 * large detail card animated out of its small map card and closes by animating back.
 * showRoomDetail and closeRoomDetail toggle the panel, map scrolling and the buttons as a matched
 * pair.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PELVABEX;
using ScrollRect = PELVABEX.ScrollRect;
using System.Collections;
using System.Collections.Generic;

public class PveScene: SceneController{
	public GameObject roomView;
	public GameObject scrollView;
	public Button backBtn;
	public Button knapsackBtn;
	public Transform pveResourceBar;
	public ResourcesBar topResources;
	public Transform soliloquyNode;

	/// <summary>
	/// Cached in Start from scrollView. Room clicks, card flips, path redraws and graying all go
	/// through it.
	/// </summary>
	private RoomPanel roomPanel;
	/// <summary>
	/// The shared large-card panel under roomView. Its activeSelf is the "a room detail is open"
	/// flag that showRoomDetail, closeRoomDetail, handleHttpError and showSpecialResourcesWayOfGain
	/// all check.
	/// </summary>
	private GameObject roomDetailPanel;

	/// <summary>
	/// Caches the two panels before anything uses them and hooks didSelectedRoom as the map's click
	/// handler. The sanity monologue check then repeats every 30 seconds after a 2 second start.
	/// </summary>
	public override void Start(){
		base.Start ();
		roomPanel = scrollView.GetComponent<RoomPanel> ();
		roomDetailPanel = roomView.transform.FindChild ("RoomDetailPanel").gameObject;

		//迷宫卡牌点击
		roomPanel.callback += didSelectedRoom;
		// Enters the dungeon right away. The PVE_ENTER_DUNGEON handler calls enterDungeon again
		// only if its first payload value is true, and otherwise shows a retry tip and pops the
		// scene.
		Director.Instance.Center.pve.enterDungeon ();

		//心绪
		InvokeRepeating ("repeatToCheckSanity", 2f, 30f);
		// The story view disables the back and knapsack buttons until it is dismissed, and the
		// pack-reward popup is shown in the same startup pass.
		showStoryView ();
		showPackRewards ();
	}

	/// <summary>
	/// Subscribes eventHandle to every event name the switch below handles. An event missing from
	/// this list never reaches its case.
	/// </summary>
	public virtual void OnEnable(){
		dispatcher.addEventListeners (eventHandle,
		                             	  Event.EVENT.LOGIN,
		                              Event.EVENT.PVE_SELECTION_CHOOSED,
		                              Event.EVENT.PVE_SELECTION_RESULT,
		                              Event.EVENT.PVE_INIT,
		                              Event.EVENT.PVE_UPDATE,
		                              Event.EVENT.PVE_UPATE_ROOM,
		                              Event.EVENT.PVE_UPDATE_RESOURCES,
		                              Event.EVENT.ACTOR_UPDATE_MONEY,
		                              Event.EVENT.OPEN_BATTLE_SCENE,
		                              Event.EVENT.KNAPSACK_UPDATE,
		                             	  Event.EVENT.PVE_ENTER_DUNGEON,
		                              Event.EVENT.HTTP_REQUEST_ERROR,
		                              Event.EVENT.PVE_LEAVE_DUNGEON,
		                              Event.EVENT.PVE_SHOP_UPDATE,
		                              Event.EVENT.PVE_REQUEST_RECOVER_SANITY,
		                              Event.EVENT.PACK_GET,
		                              Event.EVENT.PACK_BUY);
	}

	//网络事件回调
	public override void eventHandle(Event e){
		// Each event carries its payload in e.userInfo as a positional list, so every case reads
		// fixed indexes whose meaning is noted at that case.
		switch (e.name) {
		//玩家状态
		case Event.EVENT.LOGIN:
			// After a login the cached dungeon data is refreshed.
			Director.Instance.Center.pve.updateCahce ();
			break;
		case Event.EVENT.PVE_ENTER_DUNGEON:
			// Payload [success]. On failure the player is sent back out of this scene.
			bool isSuccessed = e.userInfo [0].toBool ();
			if (isSuccessed) {
				Director.Instance.Center.pve.enterDungeon ();
			} else {
				Tools.showTips ("稍后重试!", transform);
				Director.Instance.popScene ();
			}
			break;
			//选择奖励
		case Event.EVENT.PVE_SELECTION_CHOOSED:
			// Payload [SelectionInfo]. The room is looked up by the name the selection carries,
			// and an unknown room only logs and stops.
			SelectionInfo info = e.userInfo [0] as SelectionInfo;
			Room room = pve ().roomByName (info.room);
			if (room == null) {
				Debug.Log (string.Format ("error-can not find the room({0})", info.room));
				break;
			}
			//商人
			if (room.type == Room.EVENT.MERCHANT) {
				// Merchant rooms never resolve a selection here. They open the shop instead.
				showShopView (room, info);
				break;
			}

			//如果不是无效的
			if (!info.isInvaild) {
				//如果已经选择
				if (room.didChooseSelection) {
					// When the room has already made its choice, the payload is rebuilt as just
					// [info] and control jumps to the result case. With a count of 1 that case
					// shows the result panel but skips the reward update, which needs at least 3
					// values.
					e.userInfo.Clear ();
					e.userInfo.Add (info);
					goto case Event.EVENT.PVE_SELECTION_RESULT;
				}
				//判断是否满足选择条件
				if (!pve ().isSelectionCanChoosed (info)) {
					// Unaffordable special resources only flash a hint on how to get them.
					// Ordinary resources open an alert: button 1 resets the dungeon, and any other
					// button re-enables the card's selections so the player can pick again.
					if (info.isSpecialResource) {
						showSpecialResourcesWayOfGain (info.wayOfGain);
						break;
					}
					AlertView alert = AlertView.create (AlertView.TYPE.RESOURCES,transform,"alertViewResources",(int index,AlertView view) => {
						if (index == 1){
							resetDungeon();
						}else {
							RoomPoker poker = roomDetailPanel.transform.FindChild("RoomPoker").gameObject.GetComponent<RoomPoker>();
							poker.resetSelectionsEnable(true);
						}
						Destroy(view.gameObject);
					});
					alert.resetResourcesIcon("UI/Icon/Material/" + info.icon);
					break;
				}
				// Only a valid, affordable, not-yet-chosen selection reaches the server request.
				// An invalid one just puts the card back and lights the map around the room.
				pve ().chooseSelection (info);
			} else {
				//无效的选择，直接返回
				backToDungeon (room, true);
			}
			break;
			//略过选择动画效果
		case Event.EVENT.PVE_SELECTION_RESULT:
			// Payload [SelectionInfo, rewardIndex, Goods]. The last two are optional.
			SelectionInfo selectionInfo = e.userInfo[0] as SelectionInfo;
			showSelectionResultPanel (selectionInfo);
			showBarrage (selectionInfo);
			//如果有奖励，更新
			if (e.userInfo.Count < 3){
				break;
			}
			// rewardIndex -1 routes the goods to the open knapsack view. Any other value is the
			// 1-based resource-bar slot, so 2 updates "value-2" with a floating delta.
			int rewardIndex = e.userInfo[1].toInt();
			Goods reward = e.userInfo[2] as Goods;
			if (null == reward){
				break;
			}
			if (-1 == rewardIndex){
				updateKnapsackView (reward);
			} else{
				updateResources (reward,rewardIndex,false);
			}

			break;

		//迷宫数据初始化
		case Event.EVENT.PVE_INIT:
			// A fresh dungeon layout rebuilds the whole map. It also removes the loading overlay
			// that resetDungeon showed and any leftover exit panel from the previous run.
			RoomPanel panel = scrollView.GetComponent<RoomPanel>();
			panel.resetDungeon (pve().rooms,pve().size);
			removeInnerLoading ();
			//离开按钮关闭
			if (null != roomView && null != roomView.transform.FindChild("exitTheDungeon")){
				// The exit panel is created by initExitDungeonPanel. Its reset button leads here
				// through resetDungeon and newDungeon.
				Destroy(roomView.transform.FindChild("exitTheDungeon").gameObject);
			}
			break;
			//迷宫更新事件
		case Event.EVENT.PVE_UPDATE:
			//直接发送的初始化的PVE_UPDATE请求，ui没有创建，所以需要的做

			RoomPanel panel2 = scrollView.GetComponent<RoomPanel>();
			// An update can arrive before the map was ever built, so an empty panel is first
			// filled from the cached rooms.
			if (panel2.isEmpty()){
				panel2.resetDungeon(pve().rooms,pve().size);
			}
			
			// Payload [changed rooms, vertical path names, horizontal path names]. The two path
			// lists go to the same refresh call with true for vertical and false for horizontal.
			List<Room> updatedRooms = e.userInfo[0] as List<Room>;
			panel2.updateRooms (updatedRooms);

			//路径更新
			List<string> verticalPaths = e.userInfo[1] as List<string>;
			panel2.refreshPath (verticalPaths,true);

			List<string> horizontalPaths = e.userInfo[2] as List<string>;
			panel2.refreshPath (horizontalPaths,false);

			PVE pveModule = pve();
			updateSanity (pveModule.sanity);
			// Resource slots are numbered from 1, so resouces[0] fills "value-1". init=true shows
			// and iconises the slot without the floating delta.
			for (int i = 0; i < pveModule.resouces.Count;i++){
				updateResources (pveModule.resouces[i],i+1,true);
			}
			break;
			//玩家移动更新
		case Event.EVENT.PVE_UPATE_ROOM:
			//判断是否放下来了
			bool succeeded = e.userInfo[0].toBool();
			//房间点击还原
			roomPanel.ignoreClicked = false;
			// Payload [succeeded, direct, Room]. ignoreClicked is cleared before the success check
			// so that a failed move still lets the map take clicks again.
			if (!succeeded){
				//房间点击
				break;
			}
			RoomPanel panel4 = scrollView.GetComponent<RoomPanel>();
			bool direct = e.userInfo[1].toBool();
			Room targetRoom = e.userInfo[2] as Room;
			// The direct path sends the open detail card back onto its small card, then shows the
			// card back for an unfinished room or grays a finished one and tests for the exit. The
			// other path flips the small card first and then opens the detail.
			if (direct){
				showAndMoveRoomDetailToSmallPoker(targetRoom , delegate() {
					if (!targetRoom.isFinish){
						//不是第一次翻开
						panel4.showRoomBack(targetRoom);
					}else{
						panel4.grayRoom (targetRoom,true);
						//检测是否走出迷宫了
						checkIfWalkingOutTheDungeon(targetRoom);
					}
				});
				SoundManager.instance.playMusic("background-scene",true);
			} else{
				panel4.flipRoomPoker (targetRoom,delegate() {
					animateShowingRoomDetail (targetRoom);
				});
			}
			break;
		case Event.EVENT.PVE_UPDATE_RESOURCES:
			// Payload is either [false, sanity, gas], which animates the mood face and drains gas
			// down to the value, or [true, Goods, slot index], which updates one resource slot
			// with a floating delta.
			bool directly = e.userInfo[0].toBool();
			if (!directly)
			{
				updateSanity(e.userInfo[1].toInt());
				topResources.reduceGasToValue(e.userInfo[2].toInt());
			} else{
				Goods target = e.userInfo[1] as Goods;
				int resourceIndex = e.userInfo[2].toInt();
				updateResources(target,resourceIndex,false);
			}
			break;
		case Event.EVENT.PVE_SHOP_UPDATE:
			//物品
			if (roomView.transform.FindChild("ShopView")){
				// Payload [order, flag, Goods]. It is applied only while a shop is open. "BUY"
				// updates the shop's stock amount and "SELL" updates the selected knapsack item.
				ShopView shopView = roomView.transform.FindChild("ShopView").GetComponent<ShopView>();
				string order = e.userInfo[0] as string;
				if ("BUY" == order){
					shopView.updateShopGoodsAmount (e.userInfo[2] as Goods,e.userInfo[1].toBool());
				}else if ("SELL" == order){
					shopView.updateKnapsackSelectedItem (e.userInfo[2] as Goods,e.userInfo[1].toBool());
				}
			}
			break;
		case Event.EVENT.ACTOR_UPDATE_MONEY:
			// Every payload entry is a money type, and each one refreshes its own top-bar counter.
			foreach(Actor.MONEY money in e.userInfo){
				topResources.updateResources (money);
			}
			break;
		//打开战斗界面
		case Event.EVENT.OPEN_BATTLE_SCENE:
			// The battle scene is loaded with false as the third argument, the same form as every
			// scene change here.
			Director.Instance.loadScene("BattleScene",typeof(BattleSceneController),false);
			break;

		//背包更新
		case Event.EVENT.KNAPSACK_UPDATE:
			// Knapsack changes go to whichever consumer is open: the shop under roomView, the
			// knapsack view under this transform, or both.
			if (roomView.transform.FindChild("ShopView")){
				ShopView shopView = roomView.transform.FindChild("ShopView").GetComponent<ShopView>();
				if(null != shopView){
					shopView.updateInfo(e.userInfo);
				}
			}
			//在战斗界面打开背包
			if (null != transform.FindChild("KnapsackView")){
				KnapsackView knapsackView = transform.FindChild("KnapsackView").GetComponent<KnapsackView>();
				if (null != knapsackView){
					knapsackView.updateInfo(e.userInfo);
				}
			}
			break;
		case Event.EVENT.HTTP_REQUEST_ERROR:
			// Payload [error code, context...]. The code is stripped off the front so
			// handleHttpError receives only the remaining context.
			HttpRequestOrder.ERROR errorCode = (HttpRequestOrder.ERROR)e.userInfo[0];
			e.userInfo.RemoveAt(0);
			handleHttpError(errorCode,e.userInfo);
			break;
			//离开迷宫
		case Event.EVENT.PVE_LEAVE_DUNGEON:
			Transform alertView = transform.FindChild("alertView");
			// A payload with at most one value means the leave request did not complete, so the
			// confirm alert from the back button has its buttons re-enabled and stays open.
			if (e.userInfo.Count <= 1){
				//丢弃按钮启用
				if (null != alertView){
					alertView.GetComponent<AlertView>().resetButtonsEnable(true);
				}
				break;
			}
			//销毁
			if (null != alertView){
				Destroy(alertView.gameObject);
			}

			// Payload [leave flag, SelectionResult]. With the flag set, the exit panel's button 1
			// updates chapter info and achievements and pops the scene, and button 0 starts a new
			// dungeon. Without it, a plain result panel pops the scene when closed.
			bool isLeaveDungeon = e.userInfo[0].toBool();
			SelectionResult result = e.userInfo[1] as SelectionResult;
			if (isLeaveDungeon){
				initExitDungeonPanel(result,delegate(int index) {
					if (index == 1){
						actor.sendRequestUpdateChapterInfo (pve ().selectedChapter);
						Director.Instance.Center.achievement.updateCahce ();
						Director.Instance.popScene();
					}else{
						resetDungeon();
					}
				});
			}else{
				initTheSelectionResultPanel(result,delegate() {
					actor.sendRequestUpdateChapterInfo (pve ().selectedChapter);
					Director.Instance.Center.achievement.updateCahce ();
					Director.Instance.popScene();
				});
			}
			break;
		case Event.EVENT.PVE_REQUEST_RECOVER_SANITY:
			// Payload [success]. A successful recovery closes the zero-sanity alert and redraws
			// the mood from the refreshed module value.
			if (e.userInfo[0].toBool()){
				//心情重置成功,警告窗口关闭
				if(null != transform.FindChild("alertViewMood")){
					Destroy(transform.FindChild("alertViewMood").gameObject);
				}
				updateSanity (pve().sanity);
			}
			break;
			//购买礼包
		case Event.EVENT.PACK_GET:
			// Pack offers are attached only to the zero-sanity alert that checkGasAndSanity opened
			// together with requestBundle. Without that alert the offer is dropped.
			if (null != transform.FindChild("alertViewMood")){
				Transform alert = transform.FindChild("alertViewMood");
				alert.GetComponent<AlertView>().alertDidGetPack(e.userInfo[0] as PackInfo);

				// The pack panel is parented inside the alert at y = -369, so destroying the alert
				// also removes it.
				PackPanel packPanel = PackPanel.create(e.userInfo[0] as PackInfo,alert);
				packPanel.transform.localPosition = new Vector3(0,-369);

				packPanel.listenToBuyAction(delegate() {
					Actor actor = Director.Instance.Center.actor;
					// The buy button must be re-enabled by hand when money is short. If the bundle
					// request is sent, the button is re-enabled only by a failed PACK_BUY.
					int owned = actor.money(actor.transMoneyType(packPanel.info.currencyType));
					if (owned < packPanel.info.price){
						Tools.showTips("钱不够!",transform);
						packPanel.setBuyEnable (true);
						return;
					}
					Director.Instance.Center.recharge.buyBundle (packPanel.info.bundleId,pve().selectedChapter);
				});
			}
			break;
		case Event.EVENT.PACK_BUY:
			// Payload [success]. A failed buy re-enables the pack's buy button, and a successful
			// one closes the whole mood alert with the pack inside it.
			if (null != transform.FindChild("alertViewMood")){
				Transform alert = transform.FindChild("alertViewMood");
				Transform packPanel = alert.FindChild("PackPanel");
				bool isSuccess = e.userInfo[0].toBool();
				Tools.showTips(isSuccess ? "购买成功" : "购买失败",transform);
				if (!isSuccess){
					if (null != packPanel){
						packPanel.GetComponent<PackPanel>().setBuyEnable(true);
					}
					break;
				}
				//成功了
				if (null != alert){
					Destroy(alert.gameObject);
				}
			}
			break;
		default:
			break;
		}
	}

	//检查次数和体力
	private bool checkGasAndSanity(Room room){
		
		// Returns true when the room must not be explored. Gas is checked first, so with both gas
		// and sanity at zero only the recharge panel appears, and it is created at most once by
		// name.
		if (actor.money (Actor.MONEY.GAS) <= 0){
			if (null == transform.FindChild ("RechargePanel")){
				RechargePanel panel = RechargePanel.create (transform, 0, 0, Actor.MONEY.GAS);
				panel.resetTitle ("妖气不够了", UnityEngine.Color.white);
			}
			return true;
		}
		// Zero sanity also requests a bundle, which arrives later as PACK_GET and is shown inside
		// this "alertViewMood" alert.
		if (pve().sanity <= 0){
			//获取礼包奖励
			Director.Instance.Center.recharge.requestBundle ();
			AlertView.create (AlertView.TYPE.MOOD,transform,"alertViewMood",delegate(int index,AlertView view) {
				if (index == 1){
					resetDungeon();
					Destroy(view.gameObject);
				}else if (index == 2){
					// Button 2 needs at least 1000 coin before it asks the server to recover
					// sanity. The alert then stays open until PVE_REQUEST_RECOVER_SANITY reports
					// success.
					if (actor.money (Actor.MONEY.COIN) < 1000){

						Tools.showTips("妖币不足!",transform);
					}else {
						pve().requestRecoverSanity();
					}
				}
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Closes any open detail card and result panel first so no stale UI remains over the new map,
	/// then shows loading. PVE_INIT later rebuilds the map and removes that overlay.
	/// </summary>
	private void resetDungeon(){
		//关闭小房卡
		closeRoomDetail ();
		//迷宫重置
		Transform result = roomView.transform.FindChild("result");
		if (null != result){
			Destroy(result.gameObject);
		}
		//动画
		showInnerLoading ();
		pve ().newDungeon ();
	}

	private void removeInnerLoading(){
		if (null != transform.FindChild ("innerLoading")) {
			Destroy (transform.FindChild ("innerLoading").gameObject);
		}
	}

	/// <summary>
	/// Keyed by the "innerLoading" name, so repeated resets never stack overlays and
	/// removeInnerLoading can find it.
	/// </summary>
	private void showInnerLoading(){
		if (null != transform.FindChild ("innerLoading")) {
			return;
		}
		Tools.createPrefab ("NewUI/InnerLoading", "innerLoading", transform);
	}

	//翻开或者进入小房卡
	private bool didSelectedRoom(RoomPoker poker,Room room){
		// Returns true only when an explore request was actually sent. Locked cards and finished
		// ordinary cards shake and return false.
		if (Room.STATUS.LOCK == room.status) {
			poker.shake ();
			return false;
		} 
		//可以点击，就需要看是否资源足够，或者是不活跃房卡
		else if (Room.STATUS.SELECTABLE == room.status) {
			//检查次数是否足够
			if (checkGasAndSanity (room)) {
				return false;
			} else {
				// Exploring a selectable room is the only branch that talks to the server. The
				// card flips later, when PVE_UPATE_ROOM arrives.
				pve ().sendRquesetToExploreDungeonRoom (room);
				return true;
			}
		} else if (Room.EVENT.MERCHANT == room.type || (Room.EVENT.FUNCTION == room.type && room.functionEnable)) {
			// Merchant rooms and enabled function rooms reopen their detail without flipping,
			// since their content is already showing on the map.
			animateShowingRoomDetail (room);
			return false;

		} else if (!room.isFinish) {
			//翻转动画的回调
			poker.flipPoker (null);
			// An unfinished room that was already revealed flips its small card and reopens the
			// large detail locally.
			animateShowingRoomDetail (room);
			return false;
		} else {
			poker.shake ();
			return false;
		}
	}

	//这个不该处理的时机处理了
	private void handleHttpError(HttpRequestOrder.ERROR errorCode,ArrayList context){
		// Only a failed selection request is handled. It re-enables the choices on the open detail
		// card so the player can retry.
		switch (errorCode) {
		case HttpRequestOrder.ERROR.PVE_SELECTION_CHOOSE:
			//重置按钮
			//选择奖励界面
			if (roomDetailPanel.activeSelf){
				RoomPoker poker = roomDetailPanel.transform.FindChild("RoomPoker").gameObject.GetComponent<RoomPoker>();
				poker.resetSelectionsEnable(true);
			}
			break;
		}
	}

	//心绪检查循环
	private void repeatToCheckSanity(){
		// Runs with the default argument, so the current module sanity is used.
		showSolioquy ();
	}

	//根据心情更新面板
	private void updateSanity(int sanity){
		//根据体力显示额心情图片
		int sanityOneLevel = 25;
		//通过心情选择出等级
		int level = (sanity / sanityOneLevel) + ((sanity % sanityOneLevel) > 0 ? 1 : 0);
		//心情对应的图片
		level = Mathf.Max (1, 4 - level + 1);
		// Sanity maps to four faces in steps of 25, with any partial step rounding up. For 60:
		// 60/25 = 2, remainder 10 gives 3, then 4-3+1 = 2, so "pve_expression_02.png". For 100: 4
		// gives face 1. For 0: 0 gives 5, which is clamped to face 4.
		level = Mathf.Min (level,4);
		string spriteName = string.Format ("pve_expression_0{0}.png",level);
		pveResourceBar.FindChild ("Mood").GetComponent<Image> ().sprite = Tools.loadSprite("UI/PVE/ui_pve",spriteName);
		//检测是否有内心独白，显示
		showSolioquy (sanity);
	}

	//根据心情检测内心独白
	public void showSolioquy(int sanity = -1){
		// A monologue already on screen is never replaced. The next periodic check or sanity
		// change tries again.
		if (soliloquyNode.gameObject.activeSelf){
			return;
		}
		// -1 means "read the current sanity from the module". An empty tip for that sanity shows
		// nothing.
		sanity = sanity == -1 ? pve ().sanity : sanity;
		string content = pve().randomGetAMoodTips (sanity);
		if (string.Empty != content){
			soliloquyNode.gameObject.SetActive (true);
			soliloquyNode.GetComponentInChildren<Text> ().text = content;
			// The bubble is hidden by hideSolioquy through invoke with a delay of 2.
			invoke (2,delegate() {
				hideSolioquy ();
			});
		}
	}

	//剧情面板
	private void showStoryView(bool fromBtn = false){
		// The story view is a single instance. While it exists the back and knapsack buttons stay
		// disabled, and its close callback turns them back on.
		if (null != transform.FindChild("StoryView")) {
			return;
		}
		StoryView view = StoryView.create (transform, delegate() {
			backBtn.interactable = true;
			knapsackBtn.interactable = true;
		}, fromBtn);
		if (null != view) {
			backBtn.interactable = false;
			knapsackBtn.interactable = false;
		}
	}

	//隐藏内心独白
	private void hideSolioquy(){
		if (!soliloquyNode.gameObject.activeSelf){
			return;
		}
		soliloquyNode.gameObject.SetActive (false);
	}
		
	//更新资源值/value-3
	private void updateResources(Goods info,int index,bool init){
		// Slots are named "value-1", "value-2", and so on. An index with no matching child is
		// ignored.
		string slotName = string.Format ("value-{0}", index);
		if (!pveResourceBar.FindChild (slotName)) {
			return;
		}
		IconAndNumber slot = pveResourceBar.FindChild(slotName).GetComponent<IconAndNumber>();
		if(null != slot){

			// init only shows the slot and sets its icon, scaled 0.7. The floating delta below
			// runs only for live changes.
			if (init){
				slot.gameObject.SetActive(true);
				slot.updateIcon(info.iconName(),0.7f);
			}
			if (!init)
			{
				// The delta is the new total minus the number currently shown without its 'x'. For
				// a slot showing "x5" and a new total of 8, a copy shows "3", swells and drifts
				// right and down, then rises and fades before it is destroyed.
				int modify = info.total - slot.text.Trim (new char[]{ 'x' }).toInt ();
				GameObject copyItem = slot.copyToNode (transform);
				IconAndNumber copy = copyItem.GetComponent<IconAndNumber> ();
				copy.align = TextAnchor.MiddleLeft;
				copy.updateText (modify.ToString ());

				Scale scale = new Scale (0.5f, new Vector3 (1.3f, 1.3f, 1));
				Move move = new Move (0.5f, copyItem.transform.localPosition + new Vector3 (60, -20, 0),true);
				Move move2 = new Move (0.5f, copyItem.transform.localPosition + new Vector3 (60, 50, 0),true);
				Fade fade = new Fade (0.5f, 0.1f);
				CallFunc call = new CallFunc (delegate() {
					Destroy(copyItem);
				});
				copyItem.runAction (new Sequence(new EaseExponentialOut(new Spawn (scale, move)),new EaseExponentialIn(new Spawn(move2,fade)), call));
			}

			// The real slot is set to the new total only after its old text has been read for the
			// delta.
			slot.updateText (string.Format ("x{0}", info.total));
		}
	}

	//显示大房卡弹幕
	private void showBarrage(SelectionInfo info){
		//没有弹幕
		if (null == info || null == info.result || null == info.result.barrageList || info.result.barrageList.Count <= 0) {
			return;
		}
		// Tips come only from explorers in the player's team, and each tip list that is not empty
		// is appended to the shared barrage panel.
		Team team = Director.Instance.Center.actor.team;
		foreach (Barrage barrage in info.result.barrageList) {
			//是否是现在拥有的探险家
			if (!team.containsExplorer (barrage.explorerId)) {
				continue;
			}
			List<string> tips = barrage.randomTip ();
			if (tips.Count <= 0) {
				continue;
			}
			BarragePanel panel = transform.FindChild ("BarragePanel").GetComponent<BarragePanel> ();
			panel.addTips (tips);
		}
	}

	//商品
	private void showShopView(Room room,SelectionInfo info){
		// Only one shop may exist. It closes on the close button or on a tap outside its
		// "background" child.
		if (roomView.transform.FindChild ("ShopView"))
			return;
		GameObject shopView = Tools.createPrefab ("NewUI/ShopView", "ShopView", roomView.transform);
		shopView.GetComponent<ShopView> ().reloadItems (room);
		shopView.GetComponent<ShopView> ().resetShopTitle (room.eventName);

		shopView.GetComponent<Mark> ().onClicked = delegate(Vector3 offset) {
			if (!shopView.transform.FindChild ("background").gameObject.containsPoint (offset)) {
				Destroy (shopView);
			}
		};

		shopView.transform.FindChild ("closed").GetComponent<Button> ().onClick.AddListener (delegate() {
			Destroy (shopView);
		});

	}


	//显示奖励,传入fight的时候，不处理
	private void updateResourcesFromSelectionResult(SelectionInfo info){
		// alreadyUpdateResources ensures a result's money is applied once, even though several
		// paths call this method for the same SelectionInfo.
		if (null == info || null == info.result || info.result.alreadyUpdateResources) {
			return;
		}
		info.result.alreadyUpdateResources = true;
		foreach (string key in info.result.rewardsMoney.Keys) {
			int value = info.result.rewardsMoney [key];
			if (value == 0)
				continue;
			switch (key) {
			case "GAS":
				topResources.updateGas (value, true);
				break;
			case "COIN":
				topResources.updateCoin (value, true);
				break;
			case "MONEY":
				topResources.updatePelvabex (value, true);
				break;
			// Sanity takes no value from the reward. The face is redrawn from the module's own
			// sanity.
			case "SANITY":
				updateSanity (pve ().sanity);
				break;
			}
		}
	}

	//迷宫出口,检测是否走出迷宫
	private void checkIfWalkingOutTheDungeon(Room room){
		// Only exit-type rooms can end the run, and an unfinished room can do so only when it is a
		// merchant or function room.
		if (Room.TYPE.EXIT != room.roomType) {
			return;
		}
		//未完成的普通房间不能离开
		if (!room.isFinish && (Room.EVENT.MERCHANT != room.type && Room.EVENT.FUNCTION != room.type)) {
			return;
		}
		// The leave request goes out at once while the pass banner plays. The server reply later
		// arrives as PVE_LEAVE_DUNGEON.
		pve ().requestLeaveDungeon(true);
		GameObject passPanel = Tools.createPrefab ("NewUI/RoomPassedPanel","pass", transform);
		//动画
		Move pass1 = new Move(0.2f,new Vector3(223,0,0),true);
		Move pass2 = new Move(0.01f,new Vector3(242,0,0),true);
		Delay pass3 = new Delay(1f);
		Move pass4 = new Move(0.1f,new Vector3(484,0,0),true);
		CallFunc pass = new CallFunc(delegate() {
			// -1 means no new chapter was found, so the banner is removed. Otherwise the discovery
			// node plays the same slide at its own height before the panel is destroyed.
			int chapterId = pve ().discoverNewChapter();
			if (chapterId == -1){
				Destroy(passPanel);
				return;
			}
			Transform discoverNode = passPanel.transform.FindChild("discoverTipsNode");
			discoverNode.gameObject.SetActive(true);
			Move discover1 = new Move(0.2f,new Vector3(223,discoverNode.localPosition.y,0),true);
			Move discover2 = new Move(0.01f,new Vector3(242,discoverNode.localPosition.y,0),true);
			Delay discover3 = new Delay(1f);
			Move discover4 = new Move(0.1f,new Vector3(484,discoverNode.localPosition.y,0),true);
			CallFunc discover = new CallFunc(delegate() {
				Destroy(passPanel);
				return;
			});
			Action initAction = new Sequence(discover1,discover2,discover3,discover4,discover);
			discoverNode.gameObject.runAction(initAction);
		});
		Transform node = passPanel.transform.FindChild("passTipsNode");
		Action action = new Sequence(pass1,pass2,pass3,pass4,pass);
		node.gameObject.runAction(action);

	}
		
	//直接进入战斗界面
	private void battle(Room targetRoom){
		// Shows loading before the battle request is sent.
		showLoading ();
		pve ().requestPVEBattle (targetRoom);
	}

	//必定存在的关闭按钮
	private void showSelectionResultPanel(SelectionInfo info){
		// The result's room may be missing. In that case the rewards are applied and any open card
		// is closed without any animation.
		Room targetRoom = pve().roomByName(info.room);
		//可能结果的房卡是空值
		if (targetRoom == null){
			updateResourcesFromSelectionResult(info);
			closeRoomDetail();
			return;
		}
		//战斗奖励需要进入战斗
		if (info.needBattle && info.directlyIntoBattle){
			// Battles that skip the result panel go straight to the battle request.
			battle(targetRoom);
			return;
		}
		//没有结果，只有几个推荐按钮（办事处以及剧情点那种有推荐按钮的)
		if (info.skipToShowResult){
			// Results that only offer navigation buttons put the card back and light the map with
			// no result panel.
			backToDungeon(targetRoom,true);
			return;
		}

		//已经打开了结果面板
		if (roomView.transform.FindChild ("result")) {
			// A result panel that already exists blocks a second one. It is destroyed when its
			// button completes the chain below.
			return;
		}

		// Runs in this order: card returns to the map, then the new-explorer popup if any, then
		// the result panel. Its button then starts a battle or applies rewards, lights the map and
		// tests for the exit before removing the panel.
		backToDungeon (targetRoom, false, delegate() {
			showDidGetNewExplorer(info.result.explorerAsPrize,delegate() {
				initTheSelectionResultPanel(info.result,delegate() {
					//需要战斗，进入战斗界面
					if (info.needBattle)
					{
						battle(targetRoom);
					} else {
						//刷新资源获得
						updateResourcesFromSelectionResult (info);
						//关闭房卡，露出地图
						pve().illuminateDungeon (targetRoom);
						//检查是否离开迷宫
						checkIfWalkingOutTheDungeon(targetRoom);
					}
					Destroy(roomView.transform.FindChild("result").gameObject);
				});
			});
		});



	}

	/// <summary>
	/// Sentinel position meaning "no source point". Reward cells given it fade in where they are
	/// instead of flying from a point.
	/// </summary>
	static Vector3 InvaildVector = new Vector3 (-9210f, -9210f);
	//获取资源动画
	void animateShowRewardsMoney(Transform rewardPanel,Vector3 centerPoint,SelectionResult result,IDelegate.callback_0 callback){
		//没有战利品
		if (result.rewardIsEmpty ()) {
			// With no rewards the panel is hidden and the callback runs immediately.
			if (null != callback) {
				callback ();
			}
			rewardPanel.gameObject.SetActive (false);
			return;
		}
		rewardPanel.gameObject.SetActive (true);
		float delay = 0f;

		// Each non-zero reward gets a cell whose start is staggered by 0.1. Three rewards start at
		// 0, 0.1 and 0.2, and the callback is invoked with the final 0.3.
		foreach (string key in result.rewardsMoney.Keys) {
			int value = result.rewardsMoney [key];
			if (value == 0)
				continue;
			MaterialsCell item = MaterialsCell.create (rewardPanel);
			item.resetIcon (Goods.iconByType (key), 1f);
			item.resetTextAllowNegative (value, false);
			if (InvaildVector == centerPoint) {
				item.delayToShow (delay);
			} else {
				item.flyToShow (delay, centerPoint);
			}
			delay += 0.1f;
		}

		if (null != callback) {
			invoke (delay, callback);
		}

	}

	//显示特殊战利品
	void delayToShowSpecialRewards(GameObject resultPanel,SelectionResult result){
		// Only the first special resource is displayed. Its icon is loaded as a texture, and it
		// appears after a 0.3 delay by jumping from alpha 0 to 1.
		if (result.specialResources.Count > 0) {
			Goods first = result.specialResources[0];
			Transform specialNode = resultPanel.transform.FindChild("specialResource");
			var texture = specialNode.FindChild("icon").GetComponent<RawImage>();
			texture.texture = UnityEngine.Resources.Load(first.iconName(), typeof(Texture2D)) as Texture2D;
			texture.SetNativeSize();
			specialNode.gameObject.SetActive(true);
			specialNode.gameObject.setAlpha(0);
			Delay delay = new Delay(0.3f);
			CallFunc call = new CallFunc(delegate() {
				specialNode.gameObject.setAlpha(1);
			});
			specialNode.gameObject.runAction(new Sequence(delay,call));
		}
	}

	//退出迷宫的结果面板/这个可以不和其他的ui在一起了
	void initExitDungeonPanel(SelectionResult result,UnityEngine.Events.UnityAction<int> callback){
		// The box scales up from 0.1 while rising from y 36 to 232 and fading in, then drops to 90
		// squashed. It then opens and plays two looping sprite animations before the rewards fly
		// out of it.
		GameObject resultPanel = Tools.createPrefab ("NewUI/ExitTheDungeon", "exitTheDungeon", roomView.transform);
		Transform description = resultPanel.transform.FindChild ("description");
		description.GetComponent<Text> ().text = result.description;
		description.gameObject.SetActive (true);

		//先做大图标动画呗，在弹出其他面板
		Transform theBox = resultPanel.transform.FindChild ("theBox");
		theBox.localScale = new Vector3 (0.1f, 0.1f, 1f);
		theBox.gameObject.setAlpha (0f);
		theBox.localPosition = new Vector3(0,36);
		Move move = new Move (0.2f, new Vector3 (0,232),true);

		Scale scale = new Scale (0.2f, Vector3.one);
		Fade fade = new Fade(0.2f,1);
		Move move2 = new Move (0.1f, new Vector3(0,90),true);
		Scale scale2 = new Scale (0.1f, new Vector3 (0.8f, 1f, 1f));

		CallFunc openBox = new CallFunc (delegate() {
			theBox.GetComponent<Image>().sprite = Tools.loadSprite("UI/PVE/ui_pve","export_box_open.png");

			SpriteAnimation spriteA = SpriteAnimation.create("export_b","Animations/PVE/",0.041666668f);
			spriteA.setParent(theBox);
			spriteA.loop = true;
			spriteA.play();
			spriteA.addInitFinishedCallback(delegate() {
				spriteA.localPosition = new Vector3(0,78);
			});
			SpriteAnimation spriteB = SpriteAnimation.create("export_a","Animations/PVE/",0.041666668f);
			spriteB.setParent(theBox);
			spriteB.loop = true;
			spriteB.play();
			spriteB.addInitFinishedCallback(delegate() {
				spriteB.localPosition = new Vector3(0,78);
			});

			Transform rewardsNode = resultPanel.transform.FindChild("rewardsPanel");
			animateShowRewardsMoney (rewardsNode, theBox.position, result, delegate() {
				delayToShowSpecialRewards (resultPanel, result);
				Transform resetBtn = resultPanel.transform.FindChild ("reset");
				resetBtn.gameObject.SetActive (true);
				// The reset button reports 0 to the callback. The PVE_LEAVE_DUNGEON handler treats
				// any index except 1 as "start a new dungeon".
				resetBtn.GetComponent<Button> ().onClick.AddListener (delegate() {
					if (null != callback) {
						callback (0);
					}
					SoundManager.instance.playSound (AppConfig.SOUND_BUTTON_CLICK);
				});
				Transform exitBtn = resultPanel.transform.FindChild ("exit");
				exitBtn.gameObject.SetActive (true);
				//离开按钮
				exitBtn.GetComponent<Button> ().onClick.AddListener (delegate() {
					// The exit button reports 1, which the PVE_LEAVE_DUNGEON handler uses to
					// update progress and pop the scene.
					if (null != callback) {
						callback (1);
					}
					SoundManager.instance.playSound (AppConfig.SOUND_BUTTON_CLICK);
				});
			});
		});
		theBox.gameObject.runAction(new Sequence (new Spawn (move, scale,fade), new Spawn (move2, scale2), openBox));

	}

	void showDidGetNewExplorer(Explorer role,IDelegate.callback_0 callback){
		// With no new explorer the chain continues at once. Otherwise the callback waits until the
		// popup's button is pressed.
		if (null == role) {
			callback ();
			return;
		}
		GameObject panel = Tools.createPrefab ("NewUI/GetAExplorer", "GetAExplorer", roomView.transform);
		if (null != panel) {
			panel.transform.FindChild ("Text").GetComponent<Text> ().text = string.Format ("{0}{1}", role.roleName,PELVABEX.Localization.value("表示愿意一起冒险"));
			// The ring grows from 0 to 1.1 while fading in, settles to 1, then reveals the text,
			// shadow, idle spine figure and button.
			Transform circleNode = panel.transform.FindChild ("background-2");
			circleNode.gameObject.setAlpha (0);
			circleNode.localScale = Vector3.zero;
			Scale scale1 = new Scale (0.2f, new Vector3 (1.1f, 1.1f, 1));
			Scale scale2 = new Scale (0.05f, Vector3.one);
			Fade fade = new Fade (0.2f, 1);

			CallFunc call = new CallFunc (delegate() {
				panel.transform.FindChild ("background-1").gameObject.SetActive (true);
				panel.transform.FindChild ("Text").gameObject.SetActive (true);
				panel.transform.FindChild ("shadow").gameObject.SetActive (true);

				SpineSprite sprite = SpineSprite.create (role.spineName, 1f, panel.transform);
				sprite.nodeName = "role";
				sprite.role = role;
				sprite.playAnimation ("daiji",true);
				sprite.localPosition = new Vector3(0,-74);
				sprite.gameObject.GetComponent<RectTransform> ().sizeDelta = sprite.viewSize;
				sprite.gameObject.GetComponent<RectTransform> ().pivot = new Vector2(0.5f,0);


				Transform btn = panel.transform.FindChild ("Button");
				btn.gameObject.SetActive (true);
				btn.GetComponent<Button> ().onClick.AddListener (delegate() {
					Destroy (panel);
					callback ();
				});
				SpriteAnimation spriteA = SpriteAnimation.create("tx_pve_liuguang","Animations/PVE/",0.041666668f);
				spriteA.setParent(panel.transform);
				spriteA.loop = true;
				spriteA.play();
			});
			circleNode.gameObject.runAction(new Sequence (new Spawn (scale1, fade), scale2, call));
		}
	}

	//选择结果，这个操作必须弹出详情页
	void initTheSelectionResultPanel(SelectionResult result,UnityEngine.Events.UnityAction callback){
		// Always creates a panel named "result", which showSelectionResultPanel uses as its
		// duplicate guard and later destroys by that name.
		GameObject resultPanel = Tools.createPrefab ("NewUI/SelectionResultPanel","result",roomView.transform);
		Transform description = resultPanel.transform.FindChild ("background");
		// A null description shows as empty text. The box pops from 0.2 to full scale before the
		// rewards animate in without a fly-from point.
		description.GetComponentInChildren<Text> ().text = (result.description == null ? "" : result.description);
		description.localScale = new Vector3 (0.2f, 0.2f, 1);
		description.gameObject.SetActive (true);
		Scale scale = new Scale (0.3f, Vector3.one);
		CallFunc call = new CallFunc (delegate() {

			Transform panel = resultPanel.transform.FindChild("rewardsPanel");
			animateShowRewardsMoney(panel,InvaildVector,result,delegate() {

				//显示特殊战利品
				if (result.specialResources.Count > 0){
					Goods first = result.specialResources[0];
					Transform specialNode = resultPanel.transform.FindChild("specialResource");
					var texture = specialNode.FindChild("icon").GetComponent<RawImage>();
					texture.texture = UnityEngine.Resources.Load(first.iconName(), typeof(Texture2D)) as Texture2D;
					texture.SetNativeSize();
					specialNode.gameObject.SetActive(true);
				}
				Transform btn = resultPanel.transform.FindChild ("Button");
				btn.gameObject.SetActive (true);
				btn.GetComponent<Button> ().onClick.AddListener (delegate() {
					//回调
					if (null != callback) {
						callback ();
					}
					SoundManager.instance.playSound (AppConfig.SOUND_BUTTON_CLICK);
				});
			});
		});
		description.gameObject.runAction (new Sequence(scale,call));
	}

	//dungeon放牌还原
	void backToDungeon(Room room,bool illuminateRequest,IDelegate.callback_0 callback = null){
		// The caller's callback runs first, then the optional map lighting, then the small card is
		// restored. Merchant and enabled function rooms show their content, unfinished rooms show
		// the card back, and finished rooms are grayed.
		showAndMoveRoomDetailToSmallPoker (room, delegate() {
			if (null != callback){
				callback();
			}
			//关闭房卡，露出地图
			if (illuminateRequest) {
				pve ().illuminateDungeon (room);
			}
			//还原房间
			if (Room.EVENT.MERCHANT == room.type || (Room.EVENT.FUNCTION == room.type && room.functionEnable)) {
				//是一个举牌型的房间
				roomPanel.showRoomContent (room);
			} else if (!room.isFinish) {
				roomPanel.showRoomBack (room);
			} else {
				//灰化房间
				roomPanel.GetComponent<RoomPanel> ().grayRoom (room, true);
			}
		});
	}

	//房卡详情显示，从小房间区域动画
	void showAndMoveRoomDetailToSmallPoker(Room item,IDelegate.callback_0 finished){
		// Opens the detail if needed and then plays the opening animation in reverse, so both
		// methods must keep the same edge-on rotation and 0.5 scale.
		showRoomDetail (item);
		//根据位置找到小房卡的位置
		RoomPoker smallPoker = roomPanel.roomPokerAt(item.x,item.y);
		// Without a small card at the room's coordinates, finished runs immediately with no
		// animation.
		if (null != smallPoker) {
			GameObject detailPoker = roomDetailPanel.transform.FindChild ("RoomPoker").gameObject;

			//停止动画
			detailPoker.stopAllAction();

			// Any running open animation is stopped first so the two do not fight. The info panel
			// hides before the card flies back.
			detailPoker.GetComponent<RoomPoker> ().animateHideDetailInfoPanel (delegate() {
				//动画
				Move move = new Move (0.3f, smallPoker.transform.position);
				// Within 0.3 the card moves to the small card's world position, turns nearly
				// edge-on about y and halves in size. finished runs before the detail panel is
				// closed.
				Rotate rotate = new Rotate (0.3f, new Vector3 (2.6f, 80.16f, 14.9f),true);
				Scale scale = new Scale (0.3f, new Vector3 (0.5f, 0.5f, 1f));
				CallFunc call = new CallFunc (delegate() {
					if (null != finished){
						finished();
					}
					closeRoomDetail ();
				});
				detailPoker.runAction (new Sequence (new EaseExponentialIn (new Spawn (move, rotate, scale)), call));
			});
		} else if (null != finished) {
			finished ();
		}
	
	}

	//房间翻开动画
	void animateShowingRoomDetail(Room item){
		// The large card starts exactly over the small card, half size and turned edge-on, so it
		// looks like the small card lifting off the map.
		showRoomDetail (item);
		RoomPoker poker = roomPanel.roomPokerAt (item.x, item.y);
		if (null != poker) {

			//放在小卡位置
			GameObject detailPoker = roomDetailPanel.transform.FindChild ("RoomPoker").gameObject;
			detailPoker.transform.position = poker.transform.position;
			//大小放置为小牌
			detailPoker.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
			//旋转
			detailPoker.transform.localRotation = Quaternion.Euler (2.6f, 80.16f, 14.9f);
			// Over 1.2 it moves to local (0, -79), unrotates and grows to full size, then reveals
			// its info panel.
			Move move = new Move (1.2f,new Vector3(0,-79),true);
			Rotate rotate = new Rotate (1.2f, Vector3.zero,true);
			Scale scale = new Scale (1.2f, Vector3.one);
			CallFunc call = new CallFunc (delegate() {
				detailPoker.GetComponent<RoomPoker>().animateShowDetailInfoPanel();
			});
			detailPoker.runAction (new Sequence (new EaseExponentialOut (new Spawn (move, rotate, scale)), call));
		}
	}

	//告诉玩家如何获得资源
	void showSpecialResourcesWayOfGain(string tips){
		// The hint appears only while a room card is open and the text is not empty. A running
		// fade is cancelled so repeated taps restart it.
		if (!roomDetailPanel.activeSelf || null == tips || string.Empty == tips)
			return;
		Transform tipsNode = roomDetailPanel.transform.FindChild ("specialTips");
		tipsNode.gameObject.setAlpha (0);
		tipsNode.gameObject.SetActive (true);
		tipsNode.GetComponentInChildren<Text> ().text = tips;
		//停止动画
		tipsNode.gameObject.stopAllAction();
		// Fades in over 0.1, holds for 1, fades out over 0.1, then deactivates.
		Fade show = new Fade(0.1f,1);
		Delay delay = new Delay(1f);
		Fade hide = new Fade(0.1f,0);
		CallFunc call = new CallFunc(delegate() {
			tipsNode.gameObject.SetActive(false);
		});
		tipsNode.gameObject.runAction(new Sequence(show,delay,hide,call));
	}

	//显示房间详情
	void showRoomDetail(Room item){

		// Refuses when a detail is already open, when the room is null, or when it is not yet
		// initialised, so a second tap cannot reset the card mid-animation.
		if (roomDetailPanel.activeSelf || null == item || item.notAlreadyInit) {
			return;
		}
		SoundManager.instance.playSound (AppConfig.SOUND_SHOW_ROOM_POKER);

		// Scrolling and the back, knapsack and story buttons stay locked until closeRoomDetail
		// reverses every one of these steps.
		roomPanel.setScrollEnable (false);

		roomDetailPanel.SetActive (true);
		backBtn.interactable = false;
		knapsackBtn.interactable = false;
		roomView.transform.FindChild ("StoryBtn").GetComponent<Button> ().interactable = false;
		RoomPoker poker = roomDetailPanel.transform.FindChild("RoomPoker").gameObject.GetComponent<RoomPoker>();
		poker.resetDetailRoom(item);
		Mark mark = roomDetailPanel.GetComponent<Mark> ();
		// A tap outside the large card closes it. ignoreCallbackAgain makes further taps be
		// ignored until closeRoomDetail clears the flag.
		mark.onClicked = delegate(Vector3 offset) {
			//如果点击不在扑克上面，那么直接退出，进行是否获取资源的判断
			if (!poker.gameObject.containsPoint(offset)) {
				mark.ignoreCallbackAgain = true;
				//关闭房卡，获得资源
				bool direct = false;//如果是需要翻开的房间，需要动画形式
				// Function rooms, merchant rooms and finished rooms go back with map lighting
				// requested. Other rooms go back without it.
				if (Room.EVENT.FUNCTION == item.type || Room.EVENT.MERCHANT == item.type || item.isFinish) {
					direct = true;
				}
				backToDungeon (item, direct);
				//检查是否离开迷宫
				checkIfWalkingOutTheDungeon(item);

			}
		};

		// The touch listener is removed again in closeRoomDetail.
		registerTouchListener (mark);
	}

	//关闭房间详情，从大房卡到小房卡
	void closeRoomDetail(){
		// Safe to call repeatedly, since it does nothing when no detail is open.
		if (!roomDetailPanel.activeSelf) {
			return;
		}
		SoundManager.instance.playSound (AppConfig.SOUND_CLOSE_ALERTVIEW);
		roomPanel.setScrollEnable (true);
		//重置大卡位置
		roomDetailPanel.SetActive (false);
		backBtn.interactable = true;
		knapsackBtn.interactable = true;
		roomView.transform.FindChild ("StoryBtn").GetComponent<Button> ().interactable = true;
		Mark mark = roomDetailPanel.GetComponent<Mark> ();
		mark.ignoreCallbackAgain = false;
		removeTouchListener(mark);
	}

	//PVE模块
	PVE pve(){
		// All dungeon state lives in the shared module and is read fresh on every call, not cached
		// here.
		return Director.Instance.Center.pve;
	}

	Actor actor{
		get{
			return Director.Instance.Center.actor;
		}
	}

	//通用警告窗口，先关闭其他的，在打开新窗口
	private void showAlertView(string content,AlertView.TYPE type = AlertView.TYPE.SURE,AlertView.alertViewCallback callback = null){
		//销毁现有窗口
		if (null != transform.FindChild("alertView")){
			Destroy(transform.FindChild("alertView").gameObject);
		}
		// Only one generic alert, named "alertView", exists at a time. The PVE_LEAVE_DUNGEON
		// handler looks it up by that name.
		AlertView alertView = AlertView.create(type,transform,"alertView",callback);
		alertView.resetContent(content);
	}
	//按钮处理
	public void onClick(Button sender){
		SoundManager.instance.playSound (AppConfig.SOUND_BUTTON_CLICK);
		// Buttons are told apart by their GameObject names.
		if ("BackBtn" == sender.name) {
			// Confirming disables the alert's buttons and asks to leave. The PVE_LEAVE_DUNGEON
			// reply either re-enables them or destroys the alert.
			showAlertView(PELVABEX.Localization.value("返回将重置迷宫,确定返回?"),AlertView.TYPE.SURE_CANCLE,delegate(int index,AlertView view) {
				if (index == 1)
				{
					//显示已经将要返回
					view.resetButtonsEnable(false);
					//发送请求，重置迷宫
					pve().requestLeaveDungeon(false);
				} else {
					Debug.Log("成功点了取消");
					Destroy(view.gameObject);
				}
			});

		} else if ("knapsackBtn" == sender.name) {
			showKnapsackView (sender.gameObject);
		} else if ("StoryBtn" == sender.name) {
			showStoryView (true);
		}
	}

	//背包面板显示动画
	void knapsackAnimation(GameObject knapsack){
		// Nudges the knapsack button 10 units right and back, each step taking 0.1, both when the
		// view opens and when it closes.
		Move move = new Move (0.1f, knapsack.transform.localPosition + new Vector3 (10, 0f),true);
		Move move2 = new Move (0.1f, knapsack.transform.localPosition,true);
		knapsack.runAction (new Sequence (move,move2));
	}
	//背包游走
	void updateKnapsackView(Goods item){
		// Only an open knapsack view receives new goods. Otherwise they are dropped here.
		if (null == item || null == transform.FindChild ("KnapsackView")) {
			return;
		}
		KnapsackView view = transform.FindChild ("KnapsackView").GetComponent<KnapsackView> ();
		view.updateGoods (item);
	}
	//背包面板
	public void showKnapsackView(GameObject knapsack){
        //判断是否存在
        if (null != transform.FindChild("KnapsackView")){
			// A single knapsack view exists at a time. It closes on a tap outside its "background"
			// child.
			return;
		}
		knapsackAnimation (knapsack);
		GameObject view = Tools.createPrefab ("NewUI/KnapsackView", "KnapsackView", transform);
		view.GetComponent<Mark> ().onClicked = delegate(Vector3 offset) {
			if (null == view || null == view.transform.FindChild("background") || view.transform.FindChild ("background").gameObject.containsPoint (offset)) {
				return;
			}
			Destroy (view);
			knapsackAnimation(knapsack);
		};
	}

	//场景保存
	public override SceneContext saveSceneContext(){
		SceneContext context = base.saveSceneContext ();
		// Stores the map scroll position as userInfo[0], which recoverScene reads back.
		context.push(new object[]{ scrollView.GetComponent<ScrollRect> ().content.anchoredPosition });
		return context;
	}

	//恢复
	public override void recoverScene(SceneContext context){
		base.recoverScene (context);
		//tag判断
		if (gameObject.scene.name != context.sceneName) {
			return;
		}
		// The cached dungeon is refreshed only when the saved context belongs to this scene.
		Director.Instance.Center.pve.updateCahce ();
		//因为scroll reset的时候用的是map的左上角坐标，这里用了map的中心坐标
		Vector2 value = (Vector2)context.userInfo[0];
		ScrollRect rect = scrollView.GetComponent<ScrollRect> ();
		// Converts the saved position by the viewport pivot offset. For an 800 by 600 viewport
		// with pivot (0.5, 0.5), x gains 400 and y loses 300.
		value.x = value.x + rect.viewport.sizeDelta.x * rect.viewport.pivot.x;
		value.y = value.y - rect.viewport.sizeDelta.y * (1 - rect.viewport.pivot.y);
		scrollView.GetComponent<ScrollRect> ().content.anchoredPosition = value;
	}

}
