// The book (gallery): the explorers, cards and events the player has come across, kept in Book.sav and on the server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class Book : Thing {
	public enum KEY {
		EXPLORER,
		CARD,
		EVENT,
	}

	private Dictionary<KEY, ArrayList> items;
	public bool isDirty;            //还没保存到服务器

	public Book() {
		recover<Book>(this);
	}

	protected Book(SerializationInfo info, StreamingContext context) : base(info, context) {
		if (null != info) {
			items = info.GetValue("items", typeof(Dictionary<KEY, ArrayList>)) as Dictionary<KEY, ArrayList>;
			isDirty = info.GetBoolean("isDirty");
		}
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData(info, context);
		info.AddValue("items", items);
		info.AddValue("isDirty", isDirty);
	}

	public void checkAndInitData() {
		if (null == items) {
			items = new Dictionary<KEY, ArrayList>();
		}
		foreach (KEY key in Enum.GetValues(typeof(KEY))) {
			if (!items.ContainsKey(key)) {
				items[key] = new ArrayList();
			}
		}
	}

	public ArrayList this[KEY key] {
		get { throw new NotImplementedException(); }
	}

	public int totalByKey(KEY key) {
		throw new NotImplementedException();
	}

	public bool didGetAExplorer(int classId, bool saveNow) {
		throw new NotImplementedException();
	}

	public void didGetACard(int cardId, bool saveNow) {
		throw new NotImplementedException();
	}

	public void didGetAEvent(int eventId, bool saveNow) {
		throw new NotImplementedException();
	}

	public void requestSaveToServer() {
		if (!isDirty) {
			return;
		}
		throw new NotImplementedException();
	}

	public override bool checkLastUpdateTimeStamp(string newFootprint) {
		throw new NotImplementedException();
	}

	public override void updateCahce() {
		throw new NotImplementedException();
	}

	public override void updateInfosFromServer(Dictionary<string, object> info) {
		throw new NotImplementedException();
	}
}
