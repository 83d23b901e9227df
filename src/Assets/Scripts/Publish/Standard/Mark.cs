/*
 * Makes a GameObject tappable through the active scene's touch listeners, registering in Start and
 * removing itself in OnDisable. A touch begins only while the object is active and holds the first
 * touch point. Any move cancels the tap. On release it calls onClicked with the position and
 * dispatches a MARK event.
 */
using UnityEngine;

public class Mark : MonoBehaviour, ITouch
{
    /// <summary>
    /// When true, touchedEnd skips both the callback and the event; Start resets it to false.
    /// </summary>
    public bool ignoreCallbackAgain;
    public IDelegate.callback_position onClicked;

    bool isMoved = false;

    void Start()
    {
        ignoreCallbackAgain = false;
        Director.Instance.getActiveSceneController().registerTouchListener(this);
    }

    void OnDisable()
    {
        SceneController scene = Director.Instance.getActiveSceneController();
        if(null != scene)
        {
            scene.removeTouchListener(this);
        }
    }

    //////////////////////////////////////////////////////////
    ///implement interface of ITouch below

    public float priority
    {
        get{ return -1; }
    }

    public bool swallowsTouches
    {
        get{ return true; }
    }
	
    public bool touchedBegin(MTouch[] touches)
    {
        isMoved = false;

        if(false == gameObject.activeSelf)
        {
            return false;
        }

        return gameObject.containsPoint(touches[0].position);
    }

    public void touchedMoved(MTouch[] touches)
    {
        isMoved = true;
    }

    public void touchedEnd(MTouch[] touches)
    {
        if(true == ignoreCallbackAgain)
        {
            return;
        }
        if(isMoved)
        {
            return;
        }
        if(null != onClicked)
        {
            onClicked(touches[0].position);
        }

        Event e = new Event(Event.EVENT.MARK, touches[0].position);
        Director.Instance.Dispatcher.sendEvent(e);
    }

    public void touchedCancel(MTouch[] touches)
    {
    }
   
}
