using System.Collections.Generic;
using UnityEngine;

public class ChooseFreeCard : MonoBehaviour,ITouch
{
	Item selectedCard;
	List<Item> list;

	// Use this for initialization
	void Start ()
	{
		list = new List<Item>();
		showFreeCards ();
	}

	public static void autoSelect(){
		List<int> arr = Director.Instance.Center.battle.freeCardIdToChoosed;
		if (null != arr && arr.Count > 0) {
			Card card = new Card(-1,arr[0]);
			sendRequest(card);
		}
	}

	static void sendRequest(Card item){
		Actor actor=Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor;
		ByteArray obj=new ByteArray();
		obj.writeInt(ReadSteamHandler.SERVER_CODE.C_SELECT_CARD);
		obj.writeInt(actor.token.Length);
		obj.writeString(actor.token);
		obj.writeInt(actor.tableID.Length);
		obj.writeString(actor.tableID);
		obj.writeInt(item.iD);
		Director.Instance.sendDataToServer(obj);
	}

	void sendRequest(){
		sendRequest (selectedCard.cardItem);
		selectedCard = null;
	}

	public void removeAndAddSelectedCardToDeck(DeckLayer deck,Card item){
		CallFunc func = new CallFunc (delegate() {
			DestroyImmediate(gameObject);
		});
		gameObject.transform.SetSiblingIndex(deck.gameObject.transform.GetSiblingIndex()-1);

		Fade fade = new Fade (0.8f, 0);
		gameObject.transform.FindChild ("contentBackground").gameObject.runAction (new Sequence (fade, func));
		foreach (Item obj in list) {
			if(obj.cardItem.iD == item.iD){
				obj.node.GetComponent<CardSprite>().unSelected();
				obj.cardItem.serialNo = item.serialNo;
				deck.addItemFromChoosePanel(obj);
				break;
			}
		}
		this.removeTouchListener ();
	}

	void showFreeCards(){
		GameObject obj = gameObject.transform.FindChild ("contentBackground").gameObject;
		//根据数量确定间距
		List<int> freeCards = Director.Instance.Center.battle.freeCardIdToChoosed;
		float allWidth = 116.25f*4;
		float space = Mathf.Round (allWidth / (freeCards.Count * 2));

		for (int i = 0; i < freeCards.Count; i++) {
			Card card = new Card(-1,freeCards[i]);
			Item item = new Item(card,true);
			item.setParent(obj.transform);
			item.localRotation = new Vector3(45,60,60);
			item.localPosition = new Vector3(allWidth,0,0);
			Move move1 = new Move (1, new Vector3(-allWidth/2+space+i*2*space,30,0),true);
			Rotate rotate1 = new Rotate (1, new Vector3 (0, 0, 0),false);
			item.node.runAction(new EaseExponentialOut(new Spawn(move1,rotate1)));
			list.Add(item);
		}
		//初始化时间进度条
		Actor actor = Director.Instance.Center.actor;
		float time= actor.leftTime-actor.timeInterval;
		gameObject.transform.FindChild ("TimeProgress").gameObject.GetComponent<TimeProgress> ().reset (time);
	}

	Item cardAtPoint(Vector2 point){
		foreach (Item item in list) {
			if(item.node.containsPoint(point)){
				return item;
			}
		}
		return null;
	}

	public float priority {
		get {
			return -1;
		}
	}

	public bool swallowsTouches {
		get {
			return true;
		}
	}

	public bool touchedBegin(MTouch[] touches){
		return true;
	}

	public void touchedMoved(MTouch[] touches){
	}

	public void touchedEnd(MTouch[] touches){
		Item item = cardAtPoint (touches[0].position);
		if (item == null) {
			return;
		}
		if (item == selectedCard)
			return;
		if (selectedCard != null) {
			selectedCard.node.GetComponent<CardSprite>().unSelected();
		}
		selectedCard = item;
		selectedCard.node.GetComponent<CardSprite>().selected();
		this.removeTouchListener ();
		sendRequest ();
	}

	public void touchedCancel(MTouch[] touches){
	}
}
