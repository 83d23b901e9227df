// The base of the game's stores and models: each store is kept on disk as <persistentDataPath>/<type name>.sav.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class Thing : ISerializable {
	protected string footprint;     //服务器上数据的足迹(时间戳)

	public Thing() {
	}

	protected Thing(SerializationInfo info, StreamingContext context) {
		if (null != info) {
			footprint = info.GetString("footprint");
		}
	}

	public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("footprint", footprint);
	}

	#region Local cache
	private static string savePath(Thing target, string name) {
		// With no name, the type's name is used, e.g. a Book saves to Book.sav; recover's name
		// argument reads another file.
		return Path.Combine(Application.persistentDataPath, (name ?? target.GetType().Name) + ".sav");
	}

	public void save() {
		// File.Create replaces any earlier save.
		using (FileStream stream = File.Create(savePath(this, null))) {
			new BinaryFormatter().Serialize(stream, this);
		}
	}

	//读取保存的对象, 拷贝到self
	public static void recover<T>(T self, string name = null) where T : Thing {
		string path = savePath(self, name);
		if (!File.Exists(path)) {
			return;
		}
		try {
			using (FileStream stream = File.OpenRead(path)) {
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new VersionDeserializationBinder();
				self.shallowCopy(formatter.Deserialize(stream));
			}
		} catch (Exception) {
			File.Delete(path);
		}
	}
	#endregion

	#region Server
	//跟保存的足迹比较, 一样返回false; 不一样则记下新的足迹, 返回true
	public virtual bool checkLastUpdateTimeStamp(string newFootprint) {
		// A new object has a null footprint, so a null newFootprint counts as unchanged.
		if (footprint == newFootprint) {
			return false;
		}
		footprint = newFootprint;
		return true;
	}

	public virtual void updateCahce() {
	}

	public virtual void updateInfosFromServer(Dictionary<string, object> info) {
	}

	/// <summary>
	/// Subclasses that do not override it report no change.
	/// </summary>
	public virtual bool updateData(Thing newThing) {
		return false;
	}
	#endregion

	public virtual Thing copy() {
		// Shallow: lists and other referenced objects are shared with the copy.
		return MemberwiseClone() as Thing;
	}

	public virtual string iconName() {
		return null;
	}

	public Actor actor() {
		return Director.Instance.Center.actor;
	}

	public void sendEvent(Event.EVENT sEvent, params object[] list) {
		sendEvent(sEvent, new ArrayList(list));
	}

	/// <summary>
	/// The list becomes the event's context; the params form wraps its arguments in a new
	/// ArrayList.
	/// </summary>
	public void sendEvent(Event.EVENT sEvent, ArrayList context) {
		Director.Instance.Dispatcher.sendEvent(new Event(sEvent, context));
	}
}
