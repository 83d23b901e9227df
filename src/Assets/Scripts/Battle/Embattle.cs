/*
 * Places the explorer figures for both sides, places a treasure box beside an explorer, and turns
 * taps on them into card plays. embattleExplorers sorts each side, creates one prefab per explorer
 * and records it by the explorer's position. createTreasureBox reuses a box for that position when
 * it has one. While cardTryToPlay is set, a tap on an explorer or a box sends DID_PLAY_CARD and
 * clears the card. A miss sends CANCEL_PLAY_CARD.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Embattle : MonoBehaviour,ITouch
{
	/// <summary>
	/// 六个探险者的节点
	/// </summary>
	private Dictionary<int,GameObject> explorerSpines;
	/// <summary>
	/// key:explorer position,value:treasure box
	/// </summary>
	private Dictionary<int,TreasureBox> treasureBoxes;
	/// <summary>
	/// 随时准备点击出牌的卡牌
	/// </summary>
	public Card cardTryToPlay;
	/// <summary>
	/// 之前选中的点击的目标
	/// </summary>
	private GameObject selectedTarget;

	void Awake ()
	{
		explorerSpines = new Dictionary<int, GameObject> ();
		treasureBoxes = new Dictionary<int, TreasureBox>();
	}

	/// <summary>
	/// 根据explorer获得role对应的node
	/// </summary>
	/// <returns>null:not found</returns>
	public GameObject explorerSpineAtIndex(int index){
		// Keys are Explorer.position values, as stored by embattleExplorers.
		if (explorerSpines.ContainsKey (index)) {
			return explorerSpines [index];
		}
		return null;
	}

	/// <summary>
	/// 根据宝箱id获取node
	/// </summary>
	/// <returns>The box by identifier.</returns>
	/// <param name="boxSerialNo">Box serial no.</param>
	public GameObject treasureBoxById(string boxSerialNo){
		// Looks only at direct children with that name.
		Transform node = transform.FindChild (boxSerialNo);
		return null == node ? null : node.gameObject;
	}

	public GameObject createTreasureBox(Explorer role){
		GameObject spine = null;
		if (null == (spine = explorerSpineAtIndex (role.position))) {
			return null;
		}
		//多次担冒险者获得宝箱，宝箱index不变，先替换数据再显示
		TreasureBoxInfo boxInfo = role.currentBox;
		string cardPoint = null == boxInfo ? null : boxInfo.pokerNumber;
		// A box needs box info with a non-empty pokerNumber. Otherwise nothing is created and null
		// is returned.
		if (null == boxInfo || null == cardPoint || string.Empty == cardPoint) {
			Debug.Log("not found the treasure box for role:"+role.position.ToString());
			return null;
		}
		TreasureBox box = null;
		if (treasureBoxes.ContainsKey (role.position)) {
			box = treasureBoxes [role.position];
		} else {
			box = Tools.createPrefab("TreasureBox", boxInfo.serialNo, gameObject.transform).GetComponent<TreasureBox> ();
			box.explorerIndex = role.position;
			treasureBoxes [role.position] = box;
		}
		// Blinding is applied before push, so the new data goes into a box that is already
		// blinded.
		if(role.isBlinded){
			box.blind();
		}
		box.push (boxInfo);
		ExplorerSprite spine_UI = spine.GetComponent<ExplorerSprite> ();
		int isLeft = spine_UI.flipX ? 1 : -1;
		Vector3 boxPosition = spine.transform.localPosition + new Vector3(0,box.viewSize.y*0.5f,0);
		// Raised by half the box height, then moved sideways by a quarter of the explorer's width
		// plus half the box's. With explorer width 200 and box width 80 the box moves 90 units: +x
		// when the figure is flipped, -x when not.
		boxPosition += new Vector3(isLeft*(spine_UI.viewSize.x*0.25f+box.viewSize.x*0.5f),0,0);
		box.transform.localPosition = boxPosition;
		return box.gameObject;
	}

	/// <summary>
	/// 我方在左，敌方在右
	/// </summary>
	public void embattleExplorers(List<Explorer> list,bool isActor){
		if (isActor) {
			// Sorting first fixes which offset slot each explorer gets.
			list.Sort(new EmbattleOwnerComparer());
		} else {
			list.Sort(new EmbattleEnemyComparer());
		}
		List<Vector3> pos = offsetsByTotalNumber (list.Count, isActor);
		for (int i = 0; i < list.Count; i++) {
			GameObject node = createExplorerSpine(list[i],isActor);
			// pos is indexed per explorer, so this depends on offsetsByTotalNumber giving one
			// offset per explorer.
			node.transform.localPosition = pos[i];
			explorerSpines[list[i].position] = node;
		}
	}

	GameObject createExplorerSpine(Explorer role,bool isActor){
		GameObject node = Tools.createPrefab ("Explorer", role.nodeName, gameObject.transform);
		ExplorerSprite script_UI = node.GetComponent<ExplorerSprite> ();
		script_UI.resetRole (role);
		// Enemy figures are mirrored. createTreasureBox reads this flag to choose which side the
		// box goes on.
		script_UI.flipX = !isActor;
		role.node = node;
		return node;
	}

	/// <summary>
	/// Only totals 1 to 5 give offsets. Any other total gives an empty list. For 3 and 5 the layout
	/// is multiplied by -1 or 1 to mirror it per side, while 2 and 4 are symmetric and used as they
	/// are.
	/// </summary>
	List<Vector3> offsetsByTotalNumber(int total,bool isActor){
		int isLeft = isActor ? -1 : 1;
		//保存偏移坐标的列表
		List<Vector3> list = new List<Vector3>();
		//各个象限范围
		Rect winSize=gameObject.transform.GetComponent<RectTransform>().rect;
		switch (total) {
			case 1:
			list.Add(Vector3.zero);
			break;
			case 2:
			//Y轴为上
			int X1 = (int)(winSize.width*0.25f);
			int Y1 = (int)(winSize.height*0.25f);
			list.Add(new Vector3(X1,-Y1,0));
			list.Add(new Vector3(-X1,-Y1,0));
			break;
			case 3:
			int Y2 = (int)(winSize.height*0.25f);
			int X2 = (int)(winSize.width*0.25f);
			// The single front slot sits 1.7 quarter-heights from the centre.
			list.Add(new Vector3(0,Y2*1.7f,0)*isLeft);
			list.Add(new Vector3(X2,-Y2,0)*isLeft);
			list.Add(new Vector3(-X2,-Y2,0)*isLeft);
			break;
			case 4:
			int Y3 = (int)(winSize.height*0.25f);
			int X3 = (int)(winSize.width*0.25f);
			list.Add(new Vector3(-X3,Y3,0));
			list.Add(new Vector3(X3,Y3,0));
			list.Add(new Vector3(-X3,-Y3,0));
			list.Add(new Vector3(X3,-Y3,0));
			break;
			case 5:
			int Y4 = (int)(winSize.height*0.25f);
			// The three-across row uses a third of the width as its spacing. The two-slot row uses
			// a quarter.
			int tmpX = (int)(winSize.width/3);
			int X4 = (int)(winSize.width*0.25f);
			list.Add(new Vector3(0,Y4,0)*isLeft);
			list.Add(new Vector3(tmpX,Y4,0)*isLeft);
			list.Add(new Vector3(-tmpX,Y4,0)*isLeft);
			list.Add(new Vector3(X4,-Y4,0)*isLeft);
			list.Add(new Vector3(-X4,-Y4,0)*isLeft);
			break;
			default:
			break;
		}
		return list;
	}

	/// <summary>
	/// 等待出牌上下文中检查是否可以继续出牌
	/// </summary>
	/// <returns><c>true</c>, if prepare play card context was checked, <c>false</c> otherwise.</returns>
	/// <param name="touchPoint">Touch point.</param>
	public bool checkThePlayCardContext(Vector2 touchPoint){
		if (null == cardTryToPlay) {
			return false;
		}
		GameObject node = this.objectAtPoint (touchPoint);
		// With fromCheckContext true, a tap without a card never opens the target's own click
		// handler.
		return this.handleTheClick (node,true);
	}

	void sendDidPlayCardEvent(int explorerIndex){
		// The index packs camp and position as tens and units. For example, 23 gives camp 2 and
		// position 3.
		int camp = explorerIndex / 10;
		int position = explorerIndex % 10;
		Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.DID_PLAY_CARD,cardTryToPlay,camp,position));
		//出牌成功后，将出牌临时保存的牌置空以进行下次出牌
		cardTryToPlay = null;
	}

	/// <summary>
	/// Returns true only when a pending card was played on an explorer or a box. A tap on any other
	/// child returns false.
	/// </summary>
	bool handleTheClick(GameObject target,bool fromCheckContext = false){
		bool can = false;
		if (null == target) {
			return can;
		}
		ExplorerSprite uiSpine = target.GetComponent<ExplorerSprite> ();
		if (null != uiSpine) {
			//点击选中的对象是探险者
			if (null != cardTryToPlay) {
				can = true;
				this.sendDidPlayCardEvent (uiSpine.explorerIndex);
			} else if (!fromCheckContext) {
				uiSpine.OnPointerClick ();
			}
			return can;
		}
		TreasureBox treasureBox = target.GetComponent<TreasureBox> ();
		if (null != treasureBox) {
			//点击的对象是宝箱
			if (null != cardTryToPlay) {
				can = true;
				this.sendDidPlayCardEvent (treasureBox.explorerIndex);
			} else if(!fromCheckContext){
				treasureBox.OnPointerClick ();
			}
		}
		return can;
	}

	void cancelToPlayCard(){
		if (null != cardTryToPlay) {
			Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.CANCEL_PLAY_CARD,cardTryToPlay));
			cardTryToPlay = null;
		}
	}

	public float priority {
		get {
			return 0;
		}
	}

	public bool swallowsTouches {
		get {
			return true;
		}
	}

	/// <summary>
	/// Returns the first child that contains the point, in child order, so overlapping children go
	/// to the earlier one.
	/// </summary>
	GameObject objectAtPoint(Vector2 point){
		foreach (Transform child in transform) {
			if(child.gameObject.containsPoint(point)){
				return child.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The touch is claimed only when it starts on a child of this layer, and that child is
	/// remembered for touchedEnd.
	/// </summary>
	public bool touchedBegin(MTouch[] touches){
		if (!gameObject.containsPoint (touches [0].position)) {
			return false;
		}
		selectedTarget = this.objectAtPoint (touches [0].position);
		return null != selectedTarget;
	}

	public void touchedMoved(MTouch[] touches){
	}

	public void touchedEnd(MTouch[] touches){
		GameObject target = this.objectAtPoint (touches [0].position);
		//取消点击
		if (null == target || selectedTarget != target) {
			this.cancelToPlayCard();
			return;
		}
		if (!handleTheClick (selectedTarget)) {
			this.cancelToPlayCard();
		}
		selectedTarget = null;
	}

	public void touchedCancel(MTouch[] touches){
	}
}
