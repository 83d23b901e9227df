/*
 * Shows a panel of free cards the player may pick during battle, sends the pick to the server, and
 * hands the chosen card to the deck. On Start it builds one Item per id in the battle's
 * freeCardIdToChoosed, slides each into place and starts the countdown bar. A touch that ends on a
 * card marks it, stops listening for touches and sends a C_SELECT_CARD request. autoSelect sends
 * the first offered id without any touch. Later, removeAndAddSelectedCardToDeck fades the panel
 * out, destroys it, and moves the matching Item into the deck with the serial number from the
 * reply.
 */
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

	/// <summary>
	/// Needs no panel instance; does nothing when the offered list is null or empty.
	/// </summary>
	public static void autoSelect(){
		List<int> freeCards = Director.Instance.Center.battle.freeCardIdToChoosed;
		if (null != freeCards && freeCards.Count > 0) {
			Card card = new Card(-1,freeCards[0]);
			sendRequest(card);
		}
	}

	/// <summary>
	/// Message layout is the command code, the token length and token, the table id length and id,
	/// then the card id.
	/// </summary>
	static void sendRequest(Card item){
		Actor actor=Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor;
		ByteArray data=new ByteArray();
		data.writeInt(ReadSteamHandler.SERVER_CODE.C_SELECT_CARD);
		data.writeInt(actor.token.Length);
		data.writeString(actor.token);
		data.writeInt(actor.tableID.Length);
		data.writeString(actor.tableID);
		data.writeInt(item.iD);
		Director.Instance.sendDataToServer(data);
	}

	/// <summary>
	/// Clearing selectedCard here lets a later tap on the same card select it again.
	/// </summary>
	void sendRequest(){
		sendRequest (selectedCard.cardItem);
		selectedCard = null;
	}

	/// <summary>
	/// Matches by card id, so only the first Item with that id moves to the deck.
	/// </summary>
	public void removeAndAddSelectedCardToDeck(DeckLayer deck,Card item){
		CallFunc func = new CallFunc (delegate() {
			DestroyImmediate(gameObject);
		});
		// Places the panel just below the deck in sibling order, so the deck draws over it while
		// it fades.
		gameObject.transform.SetSiblingIndex(deck.gameObject.transform.GetSiblingIndex()-1);

		Fade fade = new Fade (0.8f, 0);
		gameObject.transform.FindChild ("contentBackground").gameObject.runAction (new Sequence (fade, func));
		foreach (Item freeItem in list) {
			if(freeItem.cardItem.iD == item.iD){
				freeItem.node.GetComponent<CardSprite>().unSelected();
				freeItem.cardItem.serialNo = item.serialNo;
				deck.addItemFromChoosePanel(freeItem);
				break;
			}
		}
		this.removeTouchListener ();
	}

	void showFreeCards(){
		GameObject contentBackground = gameObject.transform.FindChild ("contentBackground").gameObject;
		//根据数量确定间距
		List<int> freeCards = Director.Instance.Center.battle.freeCardIdToChoosed;
		float allWidth = 116.25f*4;
		// Space is half the gap between card centres. With 2 cards, space = round(465/4) = 116, so
		// the cards land at x = -116.5 and 115.5.
		float space = Mathf.Round (allWidth / (freeCards.Count * 2));

		for (int i = 0; i < freeCards.Count; i++) {
			Card card = new Card(-1,freeCards[i]);
			Item item = new Item(card,true);
			item.setParent(contentBackground.transform);
			item.localRotation = new Vector3(45,60,60);
			// Each card starts at the right edge, tilted, then eases to its slot while turning
			// flat.
			item.localPosition = new Vector3(allWidth,0,0);
			Move move = new Move (1, new Vector3(-allWidth/2+space+i*2*space,30,0),true);
			Rotate rotate = new Rotate (1, new Vector3 (0, 0, 0),false);
			item.node.runAction(new EaseExponentialOut(new Spawn(move,rotate)));
			list.Add(item);
		}
		//初始化时间进度条
		Actor actor = Director.Instance.Center.actor;
		// The countdown length is the actor's remaining time minus its time interval.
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

	/// <summary>
	/// Only the first touch counts. After the first new selection the panel stops taking touches,
	/// so one card is sent per panel.
	/// </summary>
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
