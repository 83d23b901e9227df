/*
 * Queues game events and HTTP responses from any thread and delivers them in order when onTick is
 * called. Event carries an enum name plus an untyped ArrayList payload, and EventDispatcher keeps
 * one multicast delegate per name. sendEvent and sendHttpResponse append to lists guarded by a
 * shared mutex. onTick takes both lists under that mutex, then calls listeners and the response
 * handler outside it. Optional interceptors may swallow events that isLocalEvent marks as local
 * before listeners see them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class Event
{
    /// <summary>
    /// Keys for EventDispatcher.listeners; a listener registered for one value receives only events
    /// with exactly that name.
    /// </summary>
    public enum EVENT
    {
        DEFAULT,

        LOGIN,
        LOGIN_ERROR,
        REGISTER_ERROR,
        CHECK_VERSION,
        BIND,

        HTTP_REQUEST_ERROR,

        TEAM_UPDATE,

        KNAPSACK_UPDATE,

        TEAM_KNAPSACK_UPDATE,

        RECHARGE_UPDATE,
        RECHARGE_UPDATE_PURCHASER,
        RECHARGE_BUY_ITEM,

        WAREHOUSE_UPDATE,
        WAREHOUSE_UPDATE_ITEM,

        BLACKMARKET_UPDATE,

        TEAHOUSE_UPDATE,
        TEAHOUSE_UPDATE_INFO,

        ACHIEVEMENT_UPDATE,
        ACHIEVEMENT_OBTAIN_REWARDS,

        BOOK_UPDATE,

        SETTING_SHOW_NEWBIE,
        /* PVE */
        PVE_OPEN,
        PVE_ENTER_DUNGEON,
        PVE_CLICK_TOWN_TEAM_PANEL,
        PVE_INIT,
        PVE_UPDATE,
        PVE_UPATE_ROOM,

        PVE_SELECTION_CHOOSED,
        PVE_SELECTION_RESULT,

        PVE_UPDATE_RESOURCES,

        PVE_BUY_GOODS,
        PVE_SELL_GOODS,

        PVE_UPDATE_CHAPTER_INFO,

        PVE_TEAM_MEMBERS_UPDATE,

        PVE_UNLOCK_CHAPTER,
        PVE_UPDATE_UNLOCK_CHAPTER_INFO,

        PVE_LEAVE_DUNGEON,

        PVE_SHOP_UPDATE,

        PVE_REQUEST_RECOVER_SANITY,
        /*------*/

        ACTOR_UPDATE_MONEY,

        ACTOR_UPDATE_SEASON,

        /* battle */
        GET_GAME_INFO,

        OPEN_BATTLE_SCENE,
        GAME_START,

        //--回合结束
        ROUND_TIME_UP,

        //--打开探索界面
        CLICK_EXPLORER,

        //--打开宝箱
        CLICK_TREASURE_BOX,

        C_PLAY_CARD,
        S_PLAY_CARD,

        C_INVALID_PLAY_CARD,

        //--卡牌栏获得卡牌
        S_GET_A_CARD,
        C_DISCARD_CARD,
        S_DISCARD_CARD,

        //--出牌完成
        DID_PLAY_CARD,
        //--取消出牌
        CANCEL_PLAY_CARD,
        //--检查出牌上下文
        CHECK_PLAY_CARD_CONTEXT,

        //--获取宝箱
        GET_TREASURE_BOX,
        //--打开宝箱
        TREASURE_BOX_OPEN,
        //--全开宝箱
        TREASURE_BOX_ALL_OPEN,
        TREASURE_BOX_OPEN_FOR_ENEMY,

        //--标记
        MARK,

        //--执行词条(where_被执行词条的位置[可能重复 必填], 刷新界面，词条效果 必填)
        EFFECT,
        EFFECT_NEXT,
        //--服务器无法处理（表明服务器已经关闭/或者内部错误等导致无法处理出牌）
        GAME_NOT_AVAILABLE,
        GAME_OVER,
        GAME_OVER_REWARDS,

        NOTICE,
        /* battle */


        /* recharge */
        PACK_GET,
        PACK_BUY,

        /* network normal socket */
        SOCKET_KEEP_ALIVE

    }

    private EVENT eventName = EVENT.DEFAULT;
    /// <summary>
    /// Positional payload read by listeners; each constructor starts it empty and then appends the
    /// given values.
    /// </summary>
    public ArrayList userInfo;

    public Event (EVENT name)
    {
        this.eventName = name;
        this.userInfo = new ArrayList ();
    }

    public Event (EVENT name, int value)
    : this (name)
    {
        this.userInfo.Add (value);
    }

    /// <summary>
    /// Each array element becomes its own entry, so new Event(n, a, b) gives a two-entry payload.
    /// </summary>
    public Event (EVENT name, params object[] list)
    : this (name)
    {
        this.userInfo.AddRange (list);
    }

    public Event (EVENT name, Vector2 value)
    : this (name)
    {
        this.userInfo.Add (value);
    }

    /// <summary>
    /// Unlike the object overload, this spreads the collection's elements into the payload instead
    /// of storing the collection as one entry.
    /// </summary>
    public Event (EVENT name, ICollection value)
    : this (name)
    {
        this.userInfo.AddRange (value);
    }

    public Event (EVENT name, object value)
    : this (name)
    {
        this.userInfo.Add (value);
    }

    public EVENT name {
        get {
            return eventName;
        }
        set {
            eventName = value;
        }
    }

    /// <summary>
    /// True only for the five events listed here, and onTick offers only these to interceptHandle.
    /// The list is rebuilt on each call.
    /// </summary>
    public bool isLocalEvent ()
    {
        ArrayList list = new ArrayList ();
        list.Add (EVENT.CLICK_EXPLORER);
        list.Add (EVENT.CLICK_TREASURE_BOX);
        list.Add (EVENT.CANCEL_PLAY_CARD);
        list.Add (EVENT.CHECK_PLAY_CARD_CONTEXT);
        list.Add (EVENT.MARK);
        return list.Contains (eventName);
    }
}

public class EventDispatcher
{

    public delegate void eventHandle (Event e);

    public delegate void dispatchHttpResponse (HttpRequestOrder order);

    public delegate bool interceptTheEvent (Event e);

    /// <summary>
    /// One combined delegate per event name; the remove methods drop a key once its last handler is
    /// gone.
    /// </summary>
    private Dictionary<Event.EVENT, eventHandle> listeners;

    public dispatchHttpResponse responseHandle = null;

    public interceptTheEvent interceptHandle = null;

    private readonly List<Event> eventQueue;

    private readonly List<HttpRequestOrder> httpResponses;

    private Mutex lockEventQueue;

    private const string REQUEST_TYPE = "REQUEST_TYPE";

    public EventDispatcher ()
    {
        eventQueue = new List<Event> ();
        httpResponses = new List<HttpRequestOrder> ();
        lockEventQueue = new Mutex ();
        listeners = new Dictionary<Event.EVENT, eventHandle> ();
    }

    /// <summary>
    /// Removing the handle before combining keeps it at most once per event, so registering twice
    /// still calls it once per dispatch. Without an event argument the handle is filed under
    /// DEFAULT.
    /// </summary>
    public void addEventListener (eventHandle handle, Event.EVENT e = Event.EVENT.DEFAULT)
    {
        if (!listeners.ContainsKey (e)) {
            listeners [e] = null;
        } else {
            listeners [e] = (eventHandle)(Delegate.Remove (listeners [e], handle));
        }
        listeners [e] = (eventHandle)(Delegate.Combine (listeners [e], handle));
    }

    public void addEventListeners (eventHandle handle, params Event.EVENT[] events)
    {
        if (events.Length <= 0) {
            return;
        }
        foreach (Event.EVENT e in events) {
            addEventListener (handle, e);
        }
    }

    public void removeEventListeners (eventHandle handle, Event.EVENT[] events)
    {
        foreach (Event.EVENT e in events) {
            removeEventListener (handle, e);
        }
    }

    public void removeEventListener (eventHandle handle, Event.EVENT e = Event.EVENT.DEFAULT)
    {
        if (listeners.ContainsKey (e)) {
            if (listeners [e] != null) {
                listeners [e] = (eventHandle)(Delegate.Remove (listeners [e], handle));
                if (listeners [e] == null) {
                    listeners.Remove (e);
                }
            }
        }
    }

    /// <summary>
    /// Keys are gathered first and changed in a second pass because the dictionary cannot be
    /// modified while its keys are being enumerated.
    /// </summary>
    public void removeAllEventListeners (eventHandle handle)
    {
        ArrayList list = new ArrayList ();
        foreach (Event.EVENT key in listeners.Keys) {
            if (listeners [key].invocationList ().Contains (handle)) {
                list.Add (key);
            }
        }

        for (int i = 0; i < list.Count; i++) {
            Event.EVENT e = (Event.EVENT)list [i];
            listeners [e] = (eventHandle)(Delegate.Remove (listeners [e], handle));
            if (listeners [e] == null) {
                listeners.Remove (e);
            }
        }
        list.Clear ();
    }

    /// <summary>
    /// Calls the interceptors one by one and stops at the first that returns true, so later
    /// interceptors do not see that event. onTick checks interceptHandle for null before calling
    /// this.
    /// </summary>
    private bool checkInterceptHandleTheEvent (Event e)
    {
        foreach (interceptTheEvent handle in interceptHandle.invocationList()) {
            if (handle (e)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copies and clears both queues while holding the mutex, then dispatches from the copies so
    /// handlers run without the lock; anything sent during dispatch waits for the next call.
    /// </summary>
    public void onTick ()
    {
        List<Event> events = null;
        List<HttpRequestOrder> orders = null;

        lockEventQueue.WaitOne ();
        if (eventQueue.Count > 0) {
            events = new List<Event> (eventQueue);
            eventQueue.Clear ();
        }
        if (httpResponses.Count > 0) {
            orders = new List<HttpRequestOrder> (httpResponses);
            httpResponses.Clear ();
        }
        lockEventQueue.ReleaseMutex ();
        if (events != null) {
            // Once one local event in this batch is intercepted, every later local event in the
            // same batch is skipped without reaching interceptors or listeners; non-local events
            // are still delivered.
            bool intercepted = false;
            foreach (Event e in events) {
                if (interceptHandle != null && e.isLocalEvent ()) {
                    if (intercepted) {
                        continue;
                    }
                    if (checkInterceptHandleTheEvent (e)) {
                        intercepted = true;
                        continue;
                    }
                }
                // Events with no listener for their name are dropped.
                if (listeners.ContainsKey (e.name)) {
                    listeners [e.name] (e);
                }
            }
        }
        // Without a responseHandle the copied orders are discarded, since the queue was already
        // cleared.
        if (orders != null && responseHandle != null) {
            foreach (HttpRequestOrder order in orders) {
                responseHandle (order);
            }
        }
    }

    /// <summary>
    /// Only enqueues; listeners run on the next onTick, on whichever thread calls it.
    /// </summary>
    public void sendEvent (Event e)
    {
        lockEventQueue.WaitOne();
        eventQueue.Add (e);
        lockEventQueue.ReleaseMutex ();
    }

    public void sendHttpResponse (HttpRequestOrder order)
    {
        lockEventQueue.WaitOne();
        httpResponses.Add (order);
        lockEventQueue.ReleaseMutex ();
    }
}
