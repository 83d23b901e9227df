// Temporary skeletons of the game's missing types (to be moved beside their callers).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Thing : System.Runtime.Serialization.ISerializable
{
    public Thing() { }
    protected Thing(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { throw new NotImplementedException(); }
    public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { throw new NotImplementedException(); }
    public virtual string iconName() { throw new NotImplementedException(); }
    public virtual bool checkLastUpdateTimeStamp(string footprint) { throw new NotImplementedException(); }
    public virtual void updateCahce() { throw new NotImplementedException(); }
    public virtual void updateInfosFromServer(Dictionary<string, object> info) { throw new NotImplementedException(); }
    public virtual bool updateData(Thing newThing) { throw new NotImplementedException(); }
    public virtual Thing copy() { throw new NotImplementedException(); }
}
public class Card { }
public class RechargeInfo { }
public class Battle { }
public class Book : Thing { }
public class BlackMarket : Thing { }
public class SqliteAccess { public delegate void findField(string name, object value, bool readTheEnd); }
public class ChapterStoryInfo { }
public class App : MonoBehaviour { }
public class EventInfo { }
public interface TableDelegate { }
namespace PELVABEX
{
    public class ScrollRect : MonoBehaviour { }
    public interface ScrollGridDelegate { }
    public class InAppPurchaser { }
}
