/*
 * Base scene component that fits the canvas to the screen and routes input to registered ITouch
 * listeners. Each frame Update reads real touches on Android, iPhone and WP8 players and the mouse
 * elsewhere. A begin event is offered to listeners in TouchComparer order, and those that accept
 * it are kept in next to receive the move, end and cancel events of that gesture. SceneContext
 * captures a scene name, controller type and extra data for recoverScene overrides, and the class
 * also offers loading overlays, reward tips and delayed calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Timers;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using ThreadPriority = UnityEngine.ThreadPriority;
using Timer = System.Timers.Timer;



public sealed class SceneContext
{
    public string sceneName;
    public System.Type sceneComponent;
    /// <summary>
    /// Free-form data appended through push, in call order, for recoverScene to read back.
    /// </summary>
    public System.Collections.ArrayList userInfo;

    public SceneContext(string sceneName, System.Type sceneController)
    {
        this.sceneName = sceneName;
        this.sceneComponent = sceneController;
        this.userInfo = new System.Collections.ArrayList();
    }

    public void push(params object[] info)
    {
        userInfo.AddRange(info);
    }
}

public sealed class TouchSorter
{
    public ITouch target;
    /// <summary>
    /// Shared by all sorters, so indexes rise in creation order across all controllers, starting at
    /// 0.
    /// </summary>
    static int _index = -1;
    public int index;

    private int nextIndex()
    {
        _index++;
        if (_index > int.MaxValue)
        {
            _index = 0;
        }
        return _index;
    }

    public TouchSorter(ITouch target)
    {
        this.target = target;
        this.index = nextIndex();
    }
}

public class SceneController : MonoBehaviour
{
    public bool enableTouch
    {
        get { return this.isTouchEnabled; }
        set
        {
            this.isTouchEnabled = value;
            // Resetting the mouse state means a press in progress when the flag changes gets no
            // further drag or end call.
            this.m_status = MOUSE_STATUS.INIT;
        }
    }

    public EventDispatcher dispatcher
    {
        get { return Director.Instance.Dispatcher; }
    }

    private enum MOUSE_STATUS
    {
        INIT,
        FIRST_DOWN,
        DOWN,
        UP
    }


    private Vector3 beginMousePoint = new Vector3();
    private bool isTouchEnabled = true;

    /// <summary>
    /// Every registered listener, sorted just before each gesture begins.
    /// </summary>
    private List<TouchSorter> touchListeners = new List<TouchSorter>();
    /// <summary>
    /// Listeners that accepted the current gesture's begin event; only these get its later events.
    /// </summary>
    private List<TouchSorter> next = new List<TouchSorter>();
    
    private void OnDestroy()
    {
        OnDisable();
    }


    private void OnDisable()
    {
        // Also reached from OnDestroy, so eventHandle is detached from the shared dispatcher
        // whichever way the scene goes away.
        dispatcher.removeAllEventListeners(this.eventHandle);
    }

    public virtual void eventHandle(Event e)
    {
    }

    public Canvas findCanvas()
    {
        return gameObject.GetComponent<Canvas>();
    }


    public virtual void Update()
    {
        if (isTouchEnabled)
        {
            if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.WP8Player)
            {
                this.handleTouchEvent();
            }
            else
            {
                handleMouseEvent();
            }
        }
    }



    //分辨率适配
    public virtual void Start()
    {
        resolution();
    }

    public void resolution()
    {
        // Compares the reference aspect with the screen: a narrower screen matches width (0), any
        // other matches height (1). With a 16:9 reference, a 4:3 screen gives 1.33 < 1.78, so
        // width is matched.
        float fixedRatio = AppConfig.DEFAULT_RESOLUTION.x/AppConfig.DEFAULT_RESOLUTION.y;
        float currentRatio = (float) Screen.width/(float) Screen.height;
        float matchWidthOrHeight = 0.0f;
        if (currentRatio < fixedRatio)
        {
            matchWidthOrHeight = fixedRatio/currentRatio;
        }
        GameObject go = GameObject.Find("Canvas");
        CanvasScaler canvasScaler = go.transform.GetComponent<CanvasScaler>();
        canvasScaler.matchWidthOrHeight = matchWidthOrHeight == 0.0f ? 1 : 0;

        // Director.scaler receives the log-average factor used by CanvasScaler's screen-size mode,
        // for code outside the canvas.
        Director.Instance.scaler = calculateCanvasScaler(canvasScaler.matchWidthOrHeight);
        Debug.Log("scaler:"+Director.Instance.scaler);
    }


    private float calculateCanvasScaler(float matchWidthOrHeight)
    {
        // Blends the width and height ratios in log2 space: a screen twice the reference width at
        // equal height gives 2 with match 0 and 1 with match 1.
        float logWidth = Mathf.Log(Screen.width/AppConfig.DEFAULT_RESOLUTION.x, 2);
        float logHeight = Mathf.Log(Screen.height/AppConfig.DEFAULT_RESOLUTION.y, 2);
        float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight);
        float scaleFactor = Mathf.Pow(2, logWeightedAverage);
        return scaleFactor;
    }

    private TouchSorter findTheTouchSorter(ITouch listener)
    {
        foreach (var sorter in this.touchListeners)
        {
            if (sorter.target == listener)
                return sorter;
        }
        return null;
    }

    public void registerTouchListener(ITouch listener)
    {
        // Duplicate registrations are ignored, so a listener keeps its first index.
        if (findTheTouchSorter(listener) != null)
            return;

        TouchSorter sorter = new TouchSorter(listener);
        this.touchListeners.Add(sorter);
    }

    public void removeTouchListener(ITouch listener)
    {
        TouchSorter sorter = findTheTouchSorter(listener);
        if (sorter != null)
        {
            this.touchListeners.Remove(sorter);
        }
    }

    private void sortTouchListenersByPriority()
    {
        this.touchListeners.Sort(new TouchComparer());
    }

    private void handleTouchEvent()
    {
        // Only the first touch's phase drives the gesture, though listeners get every current
        // touch; stationary frames send nothing.
        if (Input.touchCount <= 0 || touchListeners.Count <= 0)
            return;
        Touch touch = Input.GetTouch(0);

        switch (touch.phase)
        {
            case TouchPhase.Began:
                this.next.Clear();
                this.sortTouchListenersByPriority();

                MTouch[] list = MTouch.transToMTouch(Input.touches, MTouch.EVENT.BEGIN);
                foreach (var item in touchListeners)
                {
                    // A listener returning true joins the gesture; one that also swallows touches
                    // hides it from every listener after it in sorted order.
                    if (item.target.touchedBegin(list))
                    {
                        this.next.Add(item);
                        if (item.target.swallowsTouches)
                            break;
                    }
                }
                break;

            case TouchPhase.Moved:
                MTouch[] moveList = MTouch.transToMTouch(Input.touches, MTouch.EVENT.MOVE);
                foreach (var item in next)
                {
                    item.target.touchedMoved(moveList);
                }

                break;

            case TouchPhase.Ended:

                MTouch[] endList = MTouch.transToMTouch(Input.touches, MTouch.EVENT.END);
                foreach (var item in next)
                {
                    item.target.touchedEnd(endList);
                }
                this.next.Clear();
                break;

            // Cancel notifies the gesture's listeners but leaves next as it is until the next
            // begin.
            case TouchPhase.Canceled:
                MTouch[] cancelList = MTouch.transToMTouch(Input.touches, MTouch.EVENT.CANCEL);
                foreach (var item in next)
                {
                    item.target.touchedCancel(cancelList);
                }
                break;
        }
    }

    private MOUSE_STATUS m_status = MOUSE_STATUS.INIT;

    private void handleMouseEvent()
    {
        // Down is checked before up, so a press and release in one frame goes straight to UP: no
        // begin is sent, only an end to the listeners still in next.
        if (Input.GetMouseButtonDown(0))
        {
            m_status = MOUSE_STATUS.FIRST_DOWN;
        }

        if (Input.GetMouseButtonUp(0))
        {
            m_status = MOUSE_STATUS.UP;
        }

        switch (m_status)
        {
            case MOUSE_STATUS.FIRST_DOWN:
                OnMouseDown();
                m_status = MOUSE_STATUS.DOWN;
                this.beginMousePoint = Input.mousePosition;
                break;

            case MOUSE_STATUS.DOWN:
                // Compared with the press point, not the last frame, so once the pointer has left
                // it a move is sent every frame even while it is still.
                if (Input.mousePosition == this.beginMousePoint) break;
                OnMouseDrag();
                break;

            case MOUSE_STATUS.UP:
                OnMouseUp();
                m_status = MOUSE_STATUS.INIT;
                break;

            default:
                break;
        }
    }

    private void OnMouseDown()
    {
        this.next.Clear();
        this.sortTouchListenersByPriority();

        MTouch[] list = {new MTouch(Input.mousePosition.toVector2(), MTouch.EVENT.BEGIN)};
        foreach (var item in touchListeners)
        {
            if (item.target.touchedBegin(list))
            {
                this.next.Add(item);
                if (item.target.swallowsTouches)
                    break;
            }
        }
    }

    private void OnMouseDrag()
    {
        MTouch[] mlist = {new MTouch(Input.mousePosition.toVector2(), MTouch.EVENT.MOVE)};
        foreach (var item in next)
        {
            item.target.touchedMoved(mlist);
        }
    }

    private void OnMouseUp()
    {
        MTouch[] mlist = {new MTouch(Input.mousePosition.toVector2(), MTouch.EVENT.END)};
        foreach (var item in next)
        {
            item.target.touchedEnd(mlist);
        }
        this.next.Clear();
    }

    /// <summary>
    /// Records the active scene name and the runtime subclass type; overrides can push extra state
    /// for their recoverScene to read.
    /// </summary>
    public virtual SceneContext saveSceneContext()
    {
        UnityEngine.SceneManagement.Scene scene = gameObject.scene;
        return new SceneContext(scene.name, this.GetType());
    }

    public virtual void recoverScene(SceneContext context)
    {
    }

    //公共方法

    public void showLoading()
    {
        Tools.createPrefab("LoadingView", "LoadingView", this.transform);
    }

    public void destoryLoading()
    {
        if (this.transform.FindChild("LoadingView"))
        {
            GameObject.Destroy(this.transform.FindChild("LoadingView").gameObject);
        }
    }

    public void showPackRewards(){
        var rewards = Director.Instance.Center.actor.packRewards;
        if (rewards.Count > 0)
        {
            foreach (var item in rewards.Keys)
            {
                IconAndNumber.showAsTips(Goods.iconByType(item.ToString()), rewards[item], Vector3.zero, transform);
            }
        }
        // Clears the rewards after showing one tip per entry, so each reward is shown once.
        Director.Instance.Center.actor.packRewards.Clear();
    }


    //延迟执行方法

    IEnumerator delayInvoke(float delay, IDelegate.callback_0 callback)
    {
        yield return new WaitForSeconds(delay);
        if (null != callback)
            callback();
    }

    public void invoke(float delay, IDelegate.callback_0 callback)
    {
        // Runs as a coroutine on this component, so the call is dropped if the GameObject is
        // deactivated or destroyed first.
        StartCoroutine(delayInvoke(delay, callback));
    }
}
