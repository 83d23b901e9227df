// The book (gallery): the explorers, cards and events the player has come across, kept in Book.sav and on the server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// Keeps, per KEY, the ids the player has discovered and builds the book's lists from them.
/// checkAndInitData must run first: it fills items from the database and the discovered events, and
/// marks which explorers and cards are shown. Each didGet method adds a new id, saves at once
/// unless saveLater is set, and sends BOOK_UPDATE. requestSaveToServer sends the ids to the server,
/// and updateInfosFromServer merges the server's ids back in.
/// </summary>
[Serializable]
public class Book : Thing {
	public enum KEY {
		EXPLORER,
		CARD,
		EVENT,
	}

	private Dictionary<KEY, List<int>> ids;        //发现过的id
	/// <summary>
	/// Not serialized, so checkAndInitData rebuilds it after every load.
	/// </summary>
	private Dictionary<KEY, ArrayList> items;       //图鉴的内容: 全部探险家, 全部卡牌, 发现过的事件
	public bool isDirty;            //还没保存到服务器

	/// <summary>
	/// Loads Book.sav, if present, into this object; items is still null afterwards.
	/// </summary>
	public Book() {
		recover<Book>(this);
	}

	protected Book(SerializationInfo info, StreamingContext context) : base(info, context) {
		if (null != info) {
			ids = info.GetValue("ids", typeof(Dictionary<KEY, List<int>>)) as Dictionary<KEY, List<int>>;
			isDirty = info.GetBoolean("isDirty");
		}
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData(info, context);
		info.AddValue("ids", ids);
		info.AddValue("isDirty", isDirty);
	}

	/// <summary>
	/// Calling it again keeps the discovered ids, adds an empty list for any KEY the saved data
	/// lacked, and rebuilds items from scratch.
	/// </summary>
	public void checkAndInitData() {
		if (null == ids) {
			ids = new Dictionary<KEY, List<int>>();
		}
		items = new Dictionary<KEY, ArrayList>();
		foreach (KEY key in Enum.GetValues(typeof(KEY))) {
			if (!ids.ContainsKey(key)) {
				ids[key] = new List<int>();
			}
			items[key] = new ArrayList();
		}

		// Every explorer in the monster table gets an entry, discovered or not.
		Director.Instance.Center.databaseSearch("select ID from monster", delegate(Dictionary<string, object> result) {
			items[KEY.EXPLORER].Add(new Explorer(result["ID"].toInt()));
		});
		Director.Instance.Center.databaseSearch("select CardID from Card", delegate(Dictionary<string, object> result) {
			items[KEY.CARD].Add(new Card(0, result["CardID"].toInt()));
		});
		foreach (int eventId in ids[KEY.EVENT]) {
			items[KEY.EVENT].Add(new EventInfo(eventId));
		}
		showDiscoveries();
	}

	void showDiscoveries() {
		foreach (Explorer explorer in items[KEY.EXPLORER]) {
			explorer.showInBook = ids[KEY.EXPLORER].Contains(explorer.classId);
		}
		foreach (Card card in items[KEY.CARD]) {
			card.showInBook = ids[KEY.CARD].Contains(card.iD);
		}
	}

	//新的列表, 内容是图鉴里的对象; 玩家的探险家里有的, 用那一个(数值是服务器给的)
	public ArrayList this[KEY key] {
		get {
			ArrayList list = new ArrayList(items[key]);
			TeamKnapsack team = Director.Instance.Center.teamKnapsack;
			for (int i = 0; KEY.EXPLORER == key && i < list.Count; i++) {
				Explorer explorer = list[i] as Explorer;
				// The player's own explorer of that class, if there is one, replaces the book's
				// one in the returned list and takes its showInBook.
				Explorer own = team.findRoleByClassId(explorer.classId) ?? team.findExplorerNotGetByClassId(explorer.classId);
				if (null != own) {
					own.showInBook = explorer.showInBook;
					list[i] = own;
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Counts items, not discoveries: all database rows for explorers and cards, but only the
	/// discovered ones for events.
	/// </summary>
	public int totalByKey(KEY key) {
		return items[key].Count;
	}

	//saveLater: 调用者之后自己save(); 第一次发现返回true
	public bool didGetAExplorer(int classId, bool saveLater) {
		if (!discover(KEY.EXPLORER, classId)) {
			return false;
		}
		showDiscoveries();
		didChange(saveLater);
		return true;
	}

	public void didGetACard(int cardId, bool saveLater) {
		if (!discover(KEY.CARD, cardId)) {
			return;
		}
		showDiscoveries();
		didChange(saveLater);
	}

	public void didGetAEvent(int eventId, bool saveLater) {
		if (!discover(KEY.EVENT, eventId)) {
			return;
		}
		// Appended here instead of rebuilt; events have no showInBook, so showDiscoveries is
		// skipped.
		items[KEY.EVENT].Add(new EventInfo(eventId));
		didChange(saveLater);
	}

	bool discover(KEY key, int id) {
		// E.g. discover(CARD, 101) returns true once; a second call, or an id of 0, returns false.
		if (id <= 0 || ids[key].Contains(id)) {
			return false;
		}
		ids[key].Add(id);
		return true;
	}

	void didChange(bool saveLater) {
		isDirty = true;
		if (!saveLater) {
			save();
		}
		sendEvent(Event.EVENT.BOOK_UPDATE);
	}

	//保存的格式: 探险家_卡牌_事件, 每一段是逗号分开的id, 如 "1001,1002_101_101"
	public void requestSaveToServer() {
		if (!isDirty) {
			return;
		}
		// Cleared before save() so the local file records the book as sent.
		isDirty = false;
		save();

		List<string> parts = new List<string>();
		// Segments follow the enum order, and an empty list gives an empty segment, e.g. "1001__"
		// with no cards or events.
		foreach (KEY key in Enum.GetValues(typeof(KEY))) {
			parts.Add(string.Join(",", ids[key]));
		}
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.BOOK_SAVE, string.Join("_", parts)).send();
	}

	public override bool checkLastUpdateTimeStamp(string newFootprint) {
		if (!base.checkLastUpdateTimeStamp(newFootprint)) {
			return false;
		}
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.BOOK_GET_INFO).send();
		return true;
	}

	public override void updateCahce() {
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.FOOTPRINT_BOOK, "BOOK").send();
	}

	//服务器上的跟本地的合起来; 本地有服务器没有的, 等下次保存
	public override void updateInfosFromServer(Dictionary<string, object> info) {
		string[] parts = (info["save"] as string ?? "").Split('_');
		bool changed = false;
		foreach (KEY key in Enum.GetValues(typeof(KEY))) {
			// Missing parts count as empty, and RemoveEmptyEntries drops the empty string that a
			// segment like "" gives.
			string[] fromServer = (int)key < parts.Length ? parts[(int)key].Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries) : new string[0];
			foreach (string id in fromServer) {
				if (discover(key, id.toInt())) {
					changed = true;
					if (KEY.EVENT == key) {
						items[KEY.EVENT].Add(new EventInfo(id.toInt()));
					}
				}
			}
			// Only counts are compared: 3 local explorers against "1001,1002" from the server
			// gives 3 > 2. The book then turns dirty, so the next server save sends the local ids.
			isDirty = isDirty || ids[key].Count > fromServer.Length;
		}

		if (changed) {
			showDiscoveries();
			save();
			sendEvent(Event.EVENT.BOOK_UPDATE);
		}
	}
}
