/*
 * Wraps a Unity Touch, a raw mouse point or a UI PointerEventData behind one position and an event
 * kind, so touch listeners receive the same MTouch array on every platform.
 */
using UnityEngine;
using PELVABEX;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;



public class MTouch{
	private TYPE type;
	private Touch touch;
	public Vector2 position{
		get{
			// Touch-built instances read the stored Touch; the mouse and event constructors fill
			// pointerPosition instead.
			return type == TYPE.TOUCH ? touch.position : pointerPosition;
		}
	}
	private Vector2 pointerPosition;
	public EVENT touchEvent = EVENT.NONE;
	public bool shouldStopDrag = false;
	
	public MTouch(Touch touch,EVENT touchEvent){
		
		type = TYPE.TOUCH;
		this.touch = touch;
		this.touchEvent = touchEvent;
	}
	
	public MTouch(Vector2 point,EVENT touchEvent){
		type = TYPE.MOUSE;
		pointerPosition = point;
		this.touchEvent = touchEvent;
	}
	
	public MTouch(PointerEventData eventData,EVENT touchEvent){
		type = TYPE.EVENT;
		pointerPosition = new Vector2(eventData.position.x,eventData.position.y);
		this.touchEvent = touchEvent;
	}

	/// <summary>
	/// Every touch gets the same event kind, and an empty array yields an empty result.
	/// </summary>
	public static MTouch[] transToMTouch(Touch[] list,EVENT touchEvent){
		List<MTouch> mtList = new List<MTouch>();
		foreach (var item in list) {
			mtList.Add(new MTouch(item,touchEvent));
		}
		return mtList.ToArray ();
	}
	
	public enum EVENT{NONE,BEGIN,MOVE,END,CANCEL}

	private enum TYPE{TOUCH,MOUSE,EVENT}
}
