/*
 * Lays out a dungeon's rooms as a square grid of RoomPoker cards inside a scroll view, draws
 * corridor bars between neighbouring cards, and turns taps on a card into the selection callback.
 * resetDungeon must run first for each dungeon: it sizes the scroll content, then creates or
 * reuses one card per room, stored in pokers under x * size + y, and every later lookup goes
 * through roomPokerAt with that same size. The code treats room coordinates as even, so grid cell
 * (gx, gy) is room (2gx, 2gy), and a path named by an odd coordinate joins the two rooms on either
 * side of it. The update and show methods only restyle cards already found by coordinate and skip
 * rooms that have none.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PELVABEX;

public class RoomPanel : MonoBehaviour, ITouch {
	/// <summary>
	/// Gets the tapped card and its room; the return value is stored in ignoreClicked, so returning
	/// true blocks every later tap until ignoreClicked is cleared.
	/// </summary>
	public delegate bool didSelectedRoom (RoomPoker poker, Room room);

	public RectOffset edge;

	/// <summary>
	/// Card size and corridor gap in content units; together with edge they fix both the content
	/// size and each card's position.
	/// </summary>
	private static Vector2 smallPokerSize = new Vector2 (190, 256);
	private static float pathSize = 37;

	public bool ignoreClicked = false;

	private int size;
	/// <summary>
	/// Keyed by x * size + y, e.g. with size 3 the room at (2, 4) has key 10.
	/// </summary>
	private Dictionary<int, RoomPoker> pokers;
	private PELVABEX.ScrollRect scrollView;

	private GameObject pathNode;

	private RoomPoker selectedRoom;
	public didSelectedRoom callback;

	/// <summary>
	/// When set, the next touchedEnd only clears it and fires no callback.
	/// </summary>
	private bool isInPressed = false;

	void Awake () {
		size = 0;
		edge = new RectOffset (38, 38, 38, 38);

		scrollView = gameObject.GetComponent<PELVABEX.ScrollRect>();
		pokers = new Dictionary<int, RoomPoker> ();

		// Every corridor bar is a child of pathNode named after its path string, which is how
		// refreshPath spots bars it already drew.
		pathNode = scrollView.content.FindChild ("pathNode").gameObject;
	}

	public void setScrollEnable (bool enable) {
		// Disabling also makes the scroll view ignore click events and stop scrolling on both
		// axes.
		scrollView.ignoreClickedEvent = !enable;
		scrollView.horizontal = enable;
		scrollView.vertical = enable;
	}

	public bool isEmpty () {
		return size <= 0;
	} 

	public void hideAllRooms () {
		foreach (RoomPoker poker in pokers.Values) {
			poker.gameObject.SetActive (false);
		}

		pathNode.SetActive (false);
	}

	/// <summary>
	/// Draws each corridor not yet drawn as a bar that grows from one card toward the other over
	/// 0.5 s; a path whose two cards are not both present is skipped and may be drawn on a later
	/// call.
	/// </summary>
	public void refreshPath (List<string> paths, bool isVertical) {
		foreach (string pathName in paths) {
			GameObject path = pathNode.childByName (pathName);
			if (null != path) {
				continue;
			}
			RoomPoker one;
			RoomPoker two;
			if (isVertical) {
				getConjointRoomsByVerticalPath (pathName, out one, out two);
			} else {
				getConjointRoomsByHorizonalPath (pathName, out one, out two);
			}
			if (null == one || null == two) {
				continue;
			}

			path = new GameObject (pathName);
			RawImage channel1 = path.AddComponent<RawImage> ();
			channel1.texture = Resources.Load ("UI/PVE/pve_channel_1", typeof(Texture2D)) as Texture2D;
			channel1.SetNativeSize ();
			GameObject channelNode = new GameObject ("channel2");
			channelNode.transform.SetParent (path.transform);
			channelNode.transform.localScale = Vector3.one;
			RawImage channel2 = channelNode.AddComponent<RawImage> ();
			channel2.texture = Resources.Load ("UI/PVE/pve_channel_2", typeof(Texture2D)) as Texture2D;
			channel2.SetNativeSize ();
			RectTransform rect = path.GetComponent<RectTransform> ();
			// A left-middle pivot makes the bar grow out from one end when it is scaled along x.
			rect.pivot = new Vector2 (0, 0.5f);
			path.transform.SetParent (pathNode.transform);
			path.transform.localScale = Vector3.one;

			float stretch = 4.8f;
			// The start point is moved back from the midpoint by half the final length so the
			// grown bar ends centred, e.g. a native width of 20 grows to 96 and shifts by 48;
			// vertical bars are turned -90° so their x axis points down, and their start moves up
			// instead.
			Vector3 center = one.transform.position + (two.transform.position - one.transform.position) * 0.5f;
			if (isVertical) {
				path.transform.localRotation = Quaternion.AngleAxis (-90, Vector3.forward);
				center = pathNode.transform.InverseTransformPoint (center) + new Vector3 (0, rect.sizeDelta.x * 0.5f * stretch, 0);
			} else {
				center = pathNode.transform.InverseTransformPoint (center) - new Vector3 (rect.sizeDelta.x * 0.5f * stretch, 0, 0);
			}
			center = pathNode.transform.TransformPoint (center);
			path.transform.position = center;

			Action grow = new Scale (0.5f, new Vector3 (stretch, 1, 1));
			path.runAction (grow);
		}
	}

	public void flipRoomPoker (Room item, IDelegate.callback_0 finished) {
		RoomPoker poker = roomPokerAt (item.x, item.y);
		if (null != poker) {
			poker.flipPoker (finished);
		}
	}

	/// <summary>
	/// Rooms in state NONE or without a card are left alone; explored merchants and enabled
	/// function rooms get the FFA500 highlight with their front shown, unfinished explored rooms
	/// get the plain selectable back, and finished ones show the explored front.
	/// </summary>
	public void updateRooms (List<Room> rooms) {
		foreach (Room item in rooms) {
			RoomPoker poker = roomPokerAt (item.x, item.y);
			if (null == poker || item.status == Room.STATUS.NONE) {
				continue;
			}

			if (item.status == Room.STATUS.SELECTABLE) {
				poker.selectable ();
			} else if (item.status == Room.STATUS.EXPLORERD) {
				if (item.type == Room.EVENT.MERCHANT || (item.type == Room.EVENT.FUNCTION && item.functionEnable)) {
					poker.selectable ("FFA500", true);
				} else if (!item.isFinish) {
					poker.selectable ();
				} else {
					poker.didExplorerd (true);
				}
			}
		}
	}

	public void showRoomContent (Room room) {
		if (null == room) {
			return;
		}

		RoomPoker poker = roomPokerAt (room.x, room.y);
		if (null != poker) {
			if (poker.item.type == Room.EVENT.MERCHANT || (poker.item.type == Room.EVENT.FUNCTION && poker.item.functionEnable)) {
				poker.selectable ("FFA500", true);
			}
		}
	}

	public void showRoomBack (Room room) {
		if (null == room) {
			return;
		}
		
		RoomPoker poker = roomPokerAt (room.x, room.y);
		if (null != poker) {
			poker.showBack ();
		}
	}

	public void grayRoom (Room room, bool gray) {
		if (null == room) {
			return;
		}

		RoomPoker poker = roomPokerAt (room.x, room.y);
		if (null != poker) {
			poker.didExplorerd (true);
		}
	}

	/// <summary>
	/// The two helpers compare against the old size, and removeRedundantRoomPokers also looks up
	/// keys with it, so both must run before size changes; createRoomPoker then relies on the
	/// content size set here.
	/// </summary>
	public void resetDungeon (List<Room> rooms, int newSize) {
		removeRedundantRoomPokers (newSize);
		updateConttentSize (newSize);
		size = newSize;

		foreach (Room item in rooms) {
			RoomPoker poker = roomPokerAt (item.x, item.y);
			if (null == poker) {
				poker = createRoomPoker (item);
				// Stored under the new size, since size was already updated above.
				pokers[item.x * size + item.y] = poker;
			}
			
			poker.item = item;
			poker.locked ();
			poker.gameObject.SetActive (true);
		}
		// Clears every corridor so refreshPath draws them afresh for this layout.
		pathNode.removeAllChild ();
		pathNode.transform.DetachChildren ();
		pathNode.SetActive (true);
	}

	// a poker's key and place follow the size: at another size every poker is laid anew
	private void removeRedundantRoomPokers (int newSize) {
		if (size == newSize) {
			return;
		}

		for (int j = 0; j < size; j++) {
			for (int i = 0; i < size; i++) {
				RoomPoker poker = roomPokerAt (i * 2, j * 2);
				if (null != poker) {
					DestroyImmediate(poker.gameObject);
				}
			}
		}
		pokers.Clear ();
	}

	private void updateConttentSize (int newSize) {
		if (size == newSize) {
			return;
		}

		// For n = 3 this gives 190*3 + 37*2 + 76 = 720 wide and 256*3 + 74 + 76 = 918 high; taking
		// the max with the viewport keeps a small dungeon filling the view.
		float width = smallPokerSize.x * newSize + pathSize * (newSize - 1) + edge.left + edge.right;
		float height = smallPokerSize.y * newSize + pathSize * (newSize - 1) + edge.top + edge.bottom;
		scrollView.contentSize = new Vector2 (Mathf.Max(width, scrollView.viewPointSize.x), Mathf.Max(height, scrollView.viewPointSize.y));

		pathNode.GetComponent<RectTransform>().sizeDelta = scrollView.contentSize;
		// pathNode is sized to the content and placed at its centre, so corridor positions line up
		// with the cards.
		pathNode.transform.localPosition = new Vector3 (scrollView.contentSize.x * 0.5f, -1.0f * scrollView.contentSize.y * 0.5f, 0);
	}

	private void getConjointRoomsByVerticalPath (string path, out RoomPoker one, out RoomPoker two) {
		int u;
		int v;
		PVE.split (path, out u, out v);
		// A vertical path at (u, v) joins the rooms above and below it: (u, v-1) and (u, v+1).
		one = roomPokerAt (u, v - 1);
		two = roomPokerAt (u, v + 1);
	}

	private void getConjointRoomsByHorizonalPath (string path, out RoomPoker one, out RoomPoker two) {
		int u;
		int v;
		PVE.split (path, out u, out v);
		one = roomPokerAt (u - 1, v);
		two = roomPokerAt (u + 1, v);
	}


	public RoomPoker roomPokerAt (int x, int y) {
		int key = x * size + y;
		if (pokers.ContainsKey (key)) {
			return pokers[key];
		} else {
			return null;
		}
	}

	private RoomPoker createRoomPoker (Room item) {
		GameObject prefab = Tools.createPrefab ("RoomPokerSmall", item.name, scrollView.content);
		prefab.transform.localScale = Vector3.one;
		Vector2 pivot = scrollView.content.pivot;
		Vector3 initialPoint = new Vector3 (-scrollView.contentSize.x * pivot.x, -1.0f*scrollView.contentSize.y , 0);

		int gx = item.x / 2;
		int gy = item.y / 2;

		// For gx = 1 the card centre is 3*95 + 37 + 38 = 360 units in from the content's left
		// side; y is measured up from one content height below the pivot, so gy = 0 is the lowest
		// row.
		float posX = initialPoint.x + (gx * 2 + 1) * 0.5f * smallPokerSize.x + gx * pathSize + edge.left;
		float posY = initialPoint.y + (gy * 2 + 1) * 0.5f * smallPokerSize.y + gy * pathSize + edge.top;

		prefab.transform.localPosition = new Vector3 (posX, posY, 0);

		return prefab.GetComponent<RoomPoker> ();
	}

	private RoomPoker roomAtPoint (Vector2 point) {
		foreach (RoomPoker poker in pokers.Values) {
			if (poker.gameObject.containsPoint (point)) {
				return poker;
			}
		}
		return null;
	}

	public float priority {
		get {
			return 0;
		}
	}

	public bool swallowsTouches {
		get {
			return true;
		}
	}

	public bool touchedBegin (MTouch[] touches) {
		 // A touch is claimed only when it starts inside the panel and on a card; that card is
		 // remembered for touchedEnd.
		 if (ignoreClicked || !gameObject.containsPoint (touches[0].position)) {
			Debug.Log (string.Format ("room panel: touch begin ignore:{0}", ignoreClicked));
		  	return false;
		 }
		 
		selectedRoom = roomAtPoint (touches [0].position);

		return null != selectedRoom;
	}

	public void touchedMoved (MTouch[] touches) {
		// Any movement drops the pending tap, so dragging the scroll view never selects a room.
		selectedRoom = null;
	}

	private void waitToSetPress () {
		isInPressed = true;
	}

	public void touchedEnd (MTouch[] touches) {
		if (ignoreClicked || isInPressed) {
			isInPressed = false;
			return;
		}

		RoomPoker poker = roomAtPoint (touches [0].position);
		// The callback fires only when the finger lifts on the same card it pressed.
		if (null != poker && poker == selectedRoom) {
			if (callback != null) {
				ignoreClicked = callback(selectedRoom, selectedRoom.item);
			}
		}
	}

	public void touchedCancel (MTouch[] touches) {}
}
