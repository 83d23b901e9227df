// A card: its id and texts from the Card table, and the serial number of this copy in a battle hand.
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Holds one card. resetCardId stores the id and, for a positive id, fills the texts and targeting
/// from its Card row. A negative serial number is replaced by one from a shared counter that counts
/// down.
/// </summary>
[Serializable]
public class Card
{
	public enum ACTION {
		FIXED,      //探险者锁定的卡牌 fix_cards
	}

	private static int lastLocalSerialNo = 0;

	public int iD;
	public int serialNo;
	public ACTION action;
	public string name;
	public string icon;
	public string description;
	public string typeIconName;
	public int targetType;      //1: 对方
	public int targetNumber;    //<=0: 不需要选目标
	public bool isFreeCard;
	public bool showInBook;

	//serialNo < 0: 看不到的牌, 取一个本地的序号
	public Card(int serialNo, int cardId) {
		// E.g. new Card(-1, 7) at a fresh start gets serialNo -1, and the next such card gets -2.
		this.serialNo = serialNo < 0 ? nextCardSerialNo() : serialNo;
		resetCardId(cardId);
	}

	public Card(ACTION action, int cardId) {
		this.action = action;
		resetCardId(cardId);
	}

	//本地序号为负数, 不会跟服务器的序号相同
	public static int nextCardSerialNo() {
		return Interlocked.Decrement(ref lastLocalSerialNo);
	}

	public void reInitCardSerialNo() {
		serialNo = nextCardSerialNo();
	}

	public string typeIcon() {
		return typeIconName;
	}

	public void resetCardId(int cardId) {
		iD = cardId;
		// An id of 0 or less leaves the earlier texts in place.
		if (cardId <= 0) {
			return;
		}
		string sql = "select * from Card where CardID = " + cardId;
		Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
			name = result["name"].ToString();
			icon = result["icon"].ToString();
			description = result["description"].ToString();
			typeIconName = result["typeIcon"].ToString();
			targetType = result["targetType"].toInt();
			targetNumber = result["targetNumber"].toInt();
		});
	}

	public Card copy() {
		// Shallow copy: the copy keeps the same serialNo until reInitCardSerialNo is called.
		return MemberwiseClone() as Card;
	}
}
