/*
 * Represents one card slot of a battle hand: a Card and the Unity GameObject that draws it, plus
 * the seat, slot index and home offset. A slot starts empty (seat, index and offset constructor)
 * or is built around a card. Its face is shown or the card back is used, depending on a flag or on
 * whether the seat is the central actor's. One state field drives touch handling (drag out, raise,
 * slide to discard), and each bool setter writes NONE when given false. glideDown calls must come
 * before trySlippingToDelete, which either snaps the card back or dispatches a discard event.
 */
using UnityEngine;
using PELVABEX;

public class Item {

	/// <summary>
	/// Only one interaction state holds at a time, and setting isMoveUp or isDragOut to false
	/// writes NONE whatever the state was.
	/// </summary>
	public enum STATE {
		NONE,
		DRAG_OUT,
		MOVE_UP,
		SLIP_TO_DELETE,
		FROZEN,
	}

	public Card cardItem;
	public GameObject node;

	public int seatID;
	public int index;
	public Vector3 offset;

	/// <summary>
	/// Null when no timer is pending; startSelfDestructTimer relies on this to refuse a second
	/// timer.
	/// </summary>
	private Timer destructTimer = null;
	/// <summary>
	/// moveUp adds this height and moveDown subtracts it; both check state first, so the shift is
	/// never applied twice in a row.
	/// </summary>
	private float distance = 20f;
	/// <summary>
	/// Captured only when a glide starts from NONE, so later glide steps are measured from the same
	/// start and trySlippingToDelete can restore it.
	/// </summary>
	private Vector3 originalOffset = Vector3.zero;
	public STATE state = STATE.NONE;
	/// <summary>
	/// The last clamped glide offset; glideDown sets it back to zero at the start of each call.
	/// </summary>
	private float glideDistance = 0f;

	/// <summary>
	/// isEmpty stays true for this slot until both a card and a node are set.
	/// </summary>
	public Item(int seatId, int index, Vector3 offset)
	{
		this.seatID = seatId;
		cardItem = null;
		this.node = null;
		this.index = index;
		this.offset = offset;
	}

	/// <summary>
	/// Index -1 marks a card that is not in a slot yet; cardItem is only read when showContent is
	/// true.
	/// </summary>
	public Item(Card cardItem, bool showContent = true)
	{
		this.cardItem = cardItem;
		index = -1;
		this.node = Tools.createPrefab("Card");
		if (showContent) {
			this.node.GetComponent<CardSprite> ().showCardContent (this.cardItem.icon, this.cardItem.name, cardItem.typeIcon ());
		} else {
			this.node.GetComponent<CardSprite> ().showCardBack ();
		}
	}

	public bool isEmpty {
		get {
			// A card without a node, or a node without a card, still counts as empty.
			return cardItem == null || null == node;
		}
	}

	/// <summary>
	/// Shares the target's card and node references, cancels actions running on the node and snaps
	/// it to this slot's offset; the target's node must not be null.
	/// </summary>
	public void copyFrom(Item target)
	{
		this.cardItem = target.cardItem;
		this.node = target.node;
		this.node.stopAllAction ();
		this.node.transform.localPosition = offset;
	}

	/// <summary>
	/// Shallow copy: the new Item shares card and node but starts in NONE state with no timer.
	/// </summary>
	public Item copy()
	{
		return new Item (seatID, index, offset) {
			cardItem = cardItem,
			node = node,
		};
	}

	/// <summary>
	/// Drops the references only; call destory to remove the GameObject as well.
	/// </summary>
	public void reset()
	{
		this.cardItem = null;
		this.node = null;
		resetState ();
	}

	/// <summary>
	/// A null card leaves the slot as it is; otherwise a new Card prefab is created for this slot.
	/// </summary>
	public void createCardNode(Card item, bool showContent)
	{
		if (item == null) {
			return;
		}
		this.cardItem = item;
		this.node = Tools.createPrefab("Card");
		if (showContent) {
			this.node.GetComponent<CardSprite> ().showCardContent (this.cardItem.icon, this.cardItem.name, cardItem.typeIcon ());
		} else {
			this.node.GetComponent<CardSprite> ().showCardBack ();
		}
	}

	public void resetState(STATE newState = STATE.NONE)
	{
		state = newState;
	}

	public bool isMoveUp {
		get {
			return STATE.MOVE_UP == state;
		}
		set {
			state = value ? STATE.MOVE_UP : STATE.NONE;
		}
	}

	public bool isDragOut {
		get {
			return STATE.DRAG_OUT == state;
		}
		set {
			state = value ? STATE.DRAG_OUT : STATE.NONE;
		}
	}

	/// <summary>
	/// Only the central actor's seat sees the card's face, and every other seat gets the back; with
	/// a null card or node, only the state is cleared.
	/// </summary>
	public void resetCard(Card cardItem)
	{
		this.cardItem = cardItem;
		resetState();
		if (null != node && this.cardItem != null) {
			if (seatID == Director.Instance.Center.actor.seatID) {
				this.node.GetComponent<CardSprite> ().showCardContent (this.cardItem.icon, this.cardItem.name, cardItem.typeIcon ());
			} else {
				this.node.GetComponent<CardSprite> ().showCardBack ();
			}
		}
	}

	public void clear()
	{
		this.cardItem = null;
		if (null != node) {
			this.node.GetComponent<CardSprite> ().showCardBack ();
		}
	}

	/// <summary>
	/// Creates a face-down node if none exists, so empty slots can be parented too; scale is set
	/// back to one after reparenting.
	/// </summary>
	public void setParent(Transform parent)
	{
		if (null == this.node) {
			this.node = Tools.createPrefab("Card");
			this.node.GetComponent<CardSprite> ().showCardBack ();
		}
		this.node.transform.SetParent (parent);
		this.node.transform.localScale = Vector3.one;
	}

	public Vector3 localPosition {
		set {
			if (null != this.node) {
				this.node.transform.localPosition = value;
			}
		}
	}

	public Vector3 position {
		get {
			return null != this.node ? node.transform.position : Vector3.zero;
		}
		set {
			if (null != this.node) {
				this.node.transform.position = value;
			}
		}
	}

	public Vector3 localRotation {
		set {
			if (null != node) {
				node.transform.localRotation = Quaternion.Euler (value);
			}
		}
	}

	public Vector3 localScale {
		set {
			if (null != node) {
				node.transform.localScale = value;
			}
		}
	}

	/// <summary>
	/// Destroys the node first, then reset clears the card and state.
	/// </summary>
	public void destory()
	{
		if (null != this.node) {
			GameObject.Destroy (node);
			this.node = null;
		}
		reset ();
	}

	public void hiden()
	{
		if (null != this.node) {
			node.SetActive (false);
		}
	}

	/// <summary>
	/// A face-down card is turned to its face when shown, which needs cardItem to be non-null.
	/// </summary>
	public void show()
	{
		if (null != node) {
			node.SetActive (true);
			CardSprite spr = node.GetComponent<CardSprite> ();
			if (null != spr && spr.isCardBack ()) {
				spr.showCardContent (cardItem.icon, cardItem.name, cardItem.typeIcon ());
			}
		}
	}

	/// <summary>
	/// A call while a timer is pending is ignored and the first interval stays. On expiry the timer
	/// clears itself, runs the callback while the node still exists, then destroys the item.
	/// cardItem is required to name the timer.
	/// </summary>
	public void startSelfDestructTimer(IDelegate.callback_0 callback, float timeInterval = 21f)
	{
		if (destructTimer != null) {
			return;
		}
		destructTimer = new Timer (cardItem.iD.ToString() + "Destruct-Timer", timeInterval, false, delegate {
			destructTimer = null;
			if (null != callback) {
				callback();
			}
			destory();
		});
		destructTimer.start (0, false);
	}

	public void stopSelfDestructTimer()
	{
		if (null != destructTimer) {
			destructTimer.stop ();
		}
		destructTimer = null;
	}

	/// <summary>
	/// On the first drag call the node becomes the last sibling so it draws above the other cards;
	/// offset is a screen point converted to world space.
	/// </summary>
	public void dragout(Vector2 offset)
	{
		if (null == node) {
			return;
		}
		if (!this.isDragOut) {
			node.transform.SetSiblingIndex (node.transform.parent.childCount - 1);
		}
		isDragOut = true;

		this.node.transform.position = this.node.screenToWorldPosition (new Vector3(offset.x, offset.y, 0f));
	}

	/// <summary>
	/// Does nothing unless a drag is in progress; here offset is a local position, not a screen
	/// point.
	/// </summary>
	public void dragback(Vector2 offset)
	{
		if (!isDragOut) {
			return;
		}

		isDragOut = false;
		if (null != node) {
			node.transform.localScale = Vector3.one;
			node.transform.localPosition = new Vector3(offset.x, offset.y, 0f);
		}
	}

	public void moveUp()
	{
		if (isMoveUp) {
			return;
		}
		isMoveUp = true;
		if (null != node) {
			node.transform.localPosition += new Vector3(0, distance, 0f);
		}
	}

	public void moveDown()
	{
		if (!isMoveUp) {
			return;
		}
		isMoveUp = false;
		if (null != node) {
			node.transform.localPosition -= new Vector3 (0, distance, 0f);
		}
	}

	public bool slipToDelete {
		get {
			return STATE.SLIP_TO_DELETE == state;
		}
	}

	/// <summary>
	/// Slides the card vertically by delta from where the glide began, and only from NONE or
	/// SLIP_TO_DELETE; any other state logs and returns. Positive deltas clamp to zero: delta 15
	/// leaves the card at its start, delta -40 puts it 40 units lower.
	/// </summary>
	public void glideDown(float delta)
	{
		glideDistance = 0f;
		if (STATE.NONE != state && state != STATE.SLIP_TO_DELETE) {
			Debug.Log ("glid state:" + state.ToString ());
			return;
		}
		if (STATE.NONE == state) {
			originalOffset = node.transform.localPosition;
		}
		state = STATE.SLIP_TO_DELETE;
		glideDistance = delta;
		// True exactly when delta is positive.
		if (originalOffset.y < originalOffset.y + delta) {
			glideDistance = 0f;
		}
		node.transform.localPosition = originalOffset + new Vector3 (0f, glideDistance, 0f);
	}

	/// <summary>
	/// Ends a glide in NONE state. A glide within half of CARD_HEIGHT snaps back; a longer one
	/// sends C_DISCARD_CARD with this card. If CARD_HEIGHT were 100, a glide of -50 snaps back and
	/// -51 discards.
	/// </summary>
	public void trySlippingToDelete()
	{
		if (!slipToDelete) {
			return;
		}
		resetState ();
		if (Mathf.Abs (glideDistance) <= DeckLayer.CARD_HEIGHT / 2f) {
			node.transform.localPosition = originalOffset;
		} else {
			Director.Instance.Dispatcher.sendEvent (new Event(Event.EVENT.C_DISCARD_CARD, this.cardItem));
		}
	}


}
