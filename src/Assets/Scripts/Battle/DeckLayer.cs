/*
 * Manages one seat's row of card slots in battle. It keeps a fixed-size list of Item slots, places
 * incoming cards, closes gaps after removals, and plays status effects as child sprite animations:
 * ice on single slots, a freeze over the whole deck, and fire. On the actor's own deck, slot 0 is
 * kept for free cards, so the general empty-slot search, the gap closing and per-slot ice all skip
 * it. A touch selects a card, which can then be slid down to delete, dragged out, or raised; play
 * and cancel decisions go out as events through the Director's dispatcher. reset must run before
 * any method that touches the slots, because the slot list is only created there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DeckLayer : MonoBehaviour, ITouch
{
	/// <summary>
	/// Compared with the actor's seat to choose the layout and scale, and to decide whether slot 0
	/// is the free-card slot.
	/// </summary>
	public int seatID;
	// Data storage
	private List<Item> cardList;
	/// <summary>
	/// Slot held by the current touch. It is set in touchedBegin and cleared when the card is
	/// cancelled, tapped again while raised, or the deck is cleared.
	/// </summary>
	private Item selectedItem;
	private Transform cardPanel;
	/// <summary>
	/// Whole-deck freeze flag. While it is true, touchedBegin rejects every touch.
	/// </summary>
	private bool isFrozen;
	/// <summary>
	/// Set when all empty slots are iced. While it is true, moveForward leaves gaps open, and
	/// placing a card into a slot melts that slot's ice.
	/// </summary>
	public bool frosted;
		
	/// <summary>
	/// touchedBegin rejects touches while this is true.
	/// </summary>
	private bool isHeist = false;

	public static float CARD_WIDTH = 121f;
	
	/// <summary>
	/// Also used as the drop threshold in touchedEnd and as the rise height in
	/// addCardInFrostedStatus.
	/// </summary>
	public static float CARD_HEIGHT = 165f;
	
	/// <summary>
	/// Scale for cards and ice on decks other than the actor's.
	/// </summary>
	public const float enemyCardScale = 0.59f;
	
	/// <summary>
	/// Point where the selecting touch started. It is the baseline for the slip-to-delete angle and
	/// the glide distance.
	/// </summary>
	private Vector2 touchBegan;
	
	private void Awake ()
	{
		isFrozen = false;
		selectedItem = null;
		// Parent of all card nodes. Slot offsets are in its local space and are converted with
		// TransformPoint before moving.
		cardPanel = transform.FindChild ("CardPanel");
	}

	void initDeckWithCapacity (int capacity)
	{
		// Every slot is created here with a fixed index and offset. After that, slots are only
		// emptied and refilled; the list does not change size.
		cardList = new List<Item> (capacity);
		for (int index = 0; index < capacity; ++index)
			cardList.Add (new Item (seatID, index, offsetAtIndex (index)));
	}

	public void reset (int seatId, int capacity)
	{
		// The seat must be set first, because offsetAtIndex, called while building the slots,
		// depends on isActorDeck.
		resetSeatID (seatId);
		initDeckWithCapacity (capacity);
	}
	
	Item findTheEmptyItem ()
	{
		// Returns the first empty slot in index order, or null. Slot 0 is skipped on the actor's
		// deck.
		for (int i = isActorDeck () ? 1 : 0; i < cardList.Count; ++i) {
			if (cardList [i].isEmpty) {
				return cardList [i];
			}
		}
		
		return null;
	}
	
	bool deckIsFull {
		get {
			if (isActorDeck ()) {
				// On the actor's deck, the deck is full only when every ordinary slot and the free
				// slot 0 are all filled. With slot 0 empty it is not full, yet a non-free card
				// still finds no ordinary slot.
				return null == findTheEmptyItem () && !cardList [0].isEmpty ? true : false;	
			} else {	
				return null == findTheEmptyItem () ? true : false;	
			}
		}
	}
	
	void moveForward ()
	{
		// While frosted, cards stay in place and gaps are left open.
		if (frosted) {
			return;
		}
		/* make sure free card is the last to increase the probability 
			of which the free card is used before playing other cards */
		for (int i = isActorDeck () ? 1 : 0; i < cardList.Count - 1; ++i) {
			if (!cardList [i].isEmpty) {
				continue;
			}
			// For each empty slot i, the next filled slot j is moved into i. For example, [A, _,
			// _, B] becomes [A, B, _, _]. When nothing filled follows, the loop ends.
			int j = i + 1;
			for (; j < cardList.Count; ++j) {
				if (!cardList [j].isEmpty) {
					break;
				}
			}
			if (j >= cardList.Count) {
				break;
			}
			cardList [i].copyFrom (cardList [j]);
			cardList [j].reset ();
		}
	}
	
	/* make fromIndex empty and at the end of the deck stay free cards */
	void moveBackward (int fromIndex)
	{
		// One pass from the right moves each filled slot into an empty right neighbour. For
		// example, [A, B, C, _] with fromIndex 1 becomes [A, _, B, C], freeing slot 1 for
		// insertCardItem.
		int startIndex = isActorDeck () ? 1 : 0;
		startIndex = Mathf.Max (fromIndex, startIndex);
		for (int i = cardList.Count - 1; i >= startIndex; --i) {
			if (!cardList [i].isEmpty && i < cardList.Count - 1 && cardList [i + 1].isEmpty) {
				cardList [i + 1].copyFrom (cardList [i]);
				cardList [i].reset ();
			}
		}
	}
	
	Vector3 offsetAtIndex (int index)
	{
		if (isActorDeck ()) {
			// Actor deck: slot 0 sits at x -270, and slot k (k ≥ 1) at x = -121 + 132·(k-1); slot
			// 3 gives x 143, y -6.3. Other decks use x = -149 + 74·index; index 2 gives x -1.
			return 0 == index ? new Vector3 (-270, 0, 0) : new Vector3 (-121, -6.3f, 0) + new Vector3 ((CARD_WIDTH + 11) * (index - 1), 0, 0);
		} else {
			float cardWidth = 71f;
			return new Vector3 (-149, 31.2f, 0) + new Vector3 ((cardWidth + 3) * index, 0, 0);	
		}
	}
	
	public bool isActorDeck ()
	{
		// The result depends on the Director's current actor, so it can change if seatID is
		// reassigned.
		return seatID == Director.Instance.Center.actor.seatID;
	}
	
	void resetSeatID (int seatID)
	{
		this.seatID = seatID; 
		if (isActorDeck()) {
			// Only the actor's deck moves onto the UI sorting layer, at order 3.
			Canvas canvas = gameObject.GetComponent<Canvas> ();
			if (null != canvas) {
				canvas.sortingLayerName = AppConfig.SORT_LAYER_UI;
				canvas.sortingOrder = 3;
			}
		}
	}
	
	
	public void clear ()
	{
		// Removes slot ice and the deck freeze. Cards stay; clearAllCards removes them.
		unfrozenAllSlots ();
		unfrozen ();
	}
	
	/// <summary>
	/// Matches by serialNo and skips empty slots. Returns the first match, or null for a null card
	/// or no match.
	/// </summary>
	public Item findTheItemByCard (Card card)
	{
		if (card == null) {
			return null;
		}
		foreach (Item slot in cardList) {
			if (slot.isEmpty) {
				continue;
			}
			if (slot.cardItem.serialNo == card.serialNo) {
				return slot;
			}
		}
		return null;
	}
	
	public List<Item> clearAllCards ()
	{
		// Copies are taken before each slot is reset, empty slots included, so the result has one
		// entry per slot, in slot order.
		List<Item> cards = new List<Item> ();
		// The selected card's state is reset first, so nothing is left raised or dragged.
		if (selectedItem != null) {
			selectedItem.resetState (Item.STATE.NONE);
			selectedItem = null;
		}
		
		foreach (Item card in cardList) {
			cards.Add (card.copy ());
			if (card.isDragOut || card.isMoveUp) {
				/* reset play area if there is a card existed */
				Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CANCEL_PLAY_CARD));
			}
			card.reset ();
		}
		return cards;
	}
	
	
	public void unfrozenAllSlots ()
	{
		// unfrozenCardSlot ignores slots that are not frozen, so calling it for every slot only
		// melts the iced ones.
		frosted = false;
		cardList.ForEach (delegate(Item obj) {
			unfrozenCardSlot (obj.index);
		});
	}
	
	public void frozeAllEmptySlots ()
	{
		// Only slots that are empty now get ice. Cards added later melt their own slot while
		// frosted is true.
		frosted = true;
		cardList.ForEach (delegate(Item obj) {
			if (obj.isEmpty) {
				frozeCardSlot (obj.index);
			}
		});
	}
	
	public void frozeCardSlot (int index)
	{
		if (index < 0 || index >= cardList.Count) {
			return;
		}
		// The actor's free-card slot 0 is not iced.
		if (index == 0 && isActorDeck()) {
			return;
		}
		Item targetSlot = cardList [index];
		// This guard prevents a second ice effect on the same slot.
		if (targetSlot.state == Item.STATE.FROZEN) {
			return;
		}
		targetSlot.state = Item.STATE.FROZEN;
		
		float scale = isActorDeck () ? 1f : enemyCardScale;
		SpriteAnimation effect = SpriteAnimation.create ("kcjb_bing", "Animations/Deck/", 0.041666668f);
		// The index suffix is what unfrozenCardSlot appends when it looks this slot's effect up by
		// name.
		effect.gameObject.name += index.ToString ();
		effect.setParent (transform);
		effect.localScale = new Vector3 (scale, scale, 1);
		effect.play ();
		effect.addInitFinishedCallback (delegate {
			// Placement waits for the animation's init callback, then uses the slot's offset.
			effect.localPosition = targetSlot.offset;
		});
	}
	
	public void unfrozenCardSlot (int index)
	{
		if (index < 0 || index >= cardList.Count) {
			return;
		}
		
		Item targetSlot = cardList [index];
		if (targetSlot.state != Item.STATE.FROZEN)
			return;
		// State returns to NONE even if no effect child is found. A found effect plays backward
		// and removes itself when done.
		targetSlot.state = Item.STATE.NONE;
		
		Transform effectTform = transform.FindChild ("kcjb_bing" + index.ToString ());		
		if (null != effectTform) {
			SpriteAnimation effect = effectTform.GetComponent<SpriteAnimation> ();
			effect.reversePlaying (null);
			effect.finishedToRemoved = true;
		}
	}

	public bool isInCoolDownState {
		get {
			Transform cdMark = gameObject.transform.FindChild ("mark");	
			// Cooldown is read from whether the "mark" child is active. resetCardCDTime turns it
			// on, and its TimeProgress turns it off.
			return null != cdMark && cdMark.gameObject.activeSelf;
		}
	}
	
	bool meetTheSlipToDeleteCondition (Item target, Vector2 touchPoint)
	{
		// Once a slot is marked slipToDelete, the gesture keeps applying to it.
		if (target.slipToDelete) {
			return true;	
		}
		if (target.isMoveUp || target.isDragOut) {
			return false;
		}
		// Otherwise the move since touchBegan must not rise in y, and must stay within 15° of
		// vertical. With dx 10 and dy -50, the ratio is 0.2 < tan 15° ≈ 0.268, so it counts; with
		// dx 20 and dy -50, the ratio is 0.4, so it does not. No movement at all makes 0/0, which
		// is NaN, and the result is false.
		Vector2 OffsetFromStartToEnd = touchPoint - touchBegan;
		if (OffsetFromStartToEnd.y > 0
			|| Mathf.Abs (OffsetFromStartToEnd.y) < Mathf.Abs (OffsetFromStartToEnd.x)) {
			return false;
		}
		float rate = Mathf.Abs (OffsetFromStartToEnd.x / OffsetFromStartToEnd.y);
		return rate >= 0 && rate < Mathf.Tan (15 * Mathf.PI / 180);
	}
	
	
	#region effect
	public void heist (Item item)
	{
		// Takes another Item's card and node into the first empty ordinary slot. The source Item
		// itself is not modified.
		if (item == null || null == item.cardItem) {
			return;
		}
		if (deckIsFull) {
			return;
		}
		Item targetSlot = findTheEmptyItem ();
		if (null == targetSlot) {
			return;
		}
		targetSlot.cardItem = item.cardItem;
		targetSlot.node = item.node;
		// A taken card becomes ordinary, so it never targets slot 0.
		targetSlot.cardItem.isFreeCard = false;
		targetSlot.node.GetComponent<CardSprite> ().stopHeistEffect ();		
		if (cardPanel != targetSlot.node.transform.parent) {
			targetSlot.setParent (cardPanel);
		}
        
		// The slot offset is converted from cardPanel space to a world point, the same form every
		// card move here uses.
		moveStraightToPosition (targetSlot, cardPanel.TransformPoint (targetSlot.offset));
	}
	
	public void frozen (float duration)
	{
		if (isFrozen) {
			// Freezing again restarts the timer. For example, frozen(3) followed 1 s later by
			// frozen(5) unfreezes 6 s after the first call. A non-positive duration keeps the
			// existing timer.
			if (duration > 0) {
				CancelInvoke ("unfrozen");
				Invoke ("unfrozen", duration);
			}
			return;
		}
		isFrozen = true;
		// The selected card is cancelled first, so no card stays raised or dragged under the
		// freeze.
		if (selectedItem != null) {
			Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CANCEL_PLAY_CARD));
			cancelToPlay (selectedItem.cardItem);
		}
		SpriteAnimation frostbiteEffect = SpriteAnimation.create ("tx_kakuangjiebing", "Animations/Deck/", 0.041666668f);
		frostbiteEffect.setParent (transform);
		frostbiteEffect.localPosition = Vector3.zero;
		if (!isActorDeck ()) {
			frostbiteEffect.localScale = new Vector3 (0.58f, 0.43f, 1);
		}
		frostbiteEffect.play ();
		
		// With duration ≤ 0, the deck stays frozen until unfrozen or clear is called.
		if (duration > 0) {
			Invoke ("unfrozen", duration);
		}
		
	}
	
	public void unfrozen ()
	{
		if (!isFrozen)
			return;
		isFrozen = false;
		// If the effect has a SpriteAnimation, it plays backward and removes itself; otherwise it
		// is destroyed at once.
		if (transform.FindChild ("tx_kakuangjiebing")) {
			SpriteAnimation frostbiteAni = transform.FindChild ("tx_kakuangjiebing").gameObject.GetComponent<SpriteAnimation> ();
			if (null != frostbiteAni) {
				frostbiteAni.finishedToRemoved = true;
				frostbiteAni.reversePlaying (null);
			} else {
				DestroyImmediate (transform.FindChild ("tx_kakuangjiebing").gameObject);
			}
		}
	}
	
	
	public void burning (float duration = 0)
	{
		// The fire child's presence is the burning state. A repeat call only restarts the timer,
		// and only when the duration is positive.
		if (null != transform.FindChild ("hskc_qishihuo")) {
			if (duration > 0) {
				CancelInvoke ("theFireWentOut");
				Invoke ("theFireWentOut", duration);
			}
			return;
		}
		
		SpriteAnimation fireEffect = SpriteAnimation.create ("hskc_qishihuo", "Animations/Deck/", 0.041666668f);
		fireEffect.setParent (transform);
		fireEffect.localPosition = Vector3.zero;
		fireEffect.loop = true;
		if (!isActorDeck ()) {
			fireEffect.localScale = new Vector3 (0.58f, 0.43f, 1);
			// On other decks, the effect is squashed and turned 180°.
			fireEffect.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 180));
		}
		
		// After the intro clip, the loop clip takes over.
		fireEffect.play (delegate() {
			fireEffect.resetCircle ("hskc_xunhuanhuo", "Animations/Deck/");
		});
		if (duration > 0) {
			Invoke ("theFireWentOut", duration);
		}
	}
	
	
	
	public void theFireWentOut ()
	{
		if (null != transform.FindChild ("hskc_qishihuo")) {
			Transform fireEffectTform = transform.FindChild ("hskc_qishihuo");
			SpriteAnimation fireEffect = fireEffectTform.gameObject.GetComponent<SpriteAnimation> ();
			if (null != fireEffect) {
				// Looping stops and the closing clip is swapped in. The effect is flagged to
				// remove itself when that clip finishes.
				fireEffect.loop = false;
				fireEffect.finishedToRemoved = true;
				fireEffect.resetCircle ("hskc_zuihouhuo", "Animations/Deck/");				
			}
		}
	}
	#endregion // effect

	/* public functions */
	public void addItem (Item item)
	{
		// Free cards on the actor's deck go to slot 0. All other cards go to the first empty
		// ordinary slot. The existing node is reused and moved without delay.
		if (item == null || null == item.cardItem) {
			return;
		}
		if (deckIsFull) {
			return;
		}
		Item nextEmptyItem = null;
		/* choose panel item */
		if (item.cardItem.isFreeCard && isActorDeck ()) {
			nextEmptyItem = cardList [0];
		} else {
			nextEmptyItem = findTheEmptyItem ();
		}
		if (null == nextEmptyItem) {
			return;
		}
		nextEmptyItem.cardItem = item.cardItem;
		nextEmptyItem.node = item.node;
		nextEmptyItem.node.GetComponent<CardSprite> ().stopHeistEffect ();		
		if (cardPanel != nextEmptyItem.node.transform.parent)
			nextEmptyItem.setParent (cardPanel);
		
		moveStraightToPosition (nextEmptyItem, cardPanel.TransformPoint (nextEmptyItem.offset), 0);
	}
	
	public Item remove (Card cardItem, bool NotDestroy = true)
	{
		// With NotDestroy true (the default), the card is returned as a copy and the slot is
		// emptied. With false, the slot is destroyed and null is returned. Either way the row is
		// then compacted. A null or unmatched card returns null.
		Item result = null;
		if (cardItem != null) {
			Item target = null;
			foreach (Item item in cardList) {
				if (item.isEmpty) {
					continue;
				}
				if (item.cardItem.serialNo == cardItem.serialNo) {
					target = item;
					break;
				}
			}
			if (target != null) {
				if (target.isDragOut || target.isMoveUp) {
					/* unregister play card layer */
					Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CANCEL_PLAY_CARD));
				}
				if (!NotDestroy) {
					target.destory ();
				} else {
					result = target.copy ();
					target.reset ();
				}
				moveForward ();
			}
		}
		return result;
	}
	
	/* animtations */
	void moveStraightToPosition (Item item, Vector3 position, float delay = 0)
	{
		PELVABEX.Action action = null;
		// Cards on other decks shrink to enemyCardScale during the same 0.2 s move. The actor's
		// cards snap to scale 1. A positive delay is prepended as a Sequence.
		if (!isActorDeck ()) {
			float scale = enemyCardScale;
			Vector3 cardScale = new Vector3 (scale, scale, 1);
			if (delay > 0) {
				action = new Sequence (new Delay (delay), new Spawn (new Move (0.2f, position), new Scale (0.2f, cardScale)));
			} else {
				action = new Spawn (new Move (0.2f, position), new Scale (0.2f, cardScale));
			}
		} else {
			if (delay > 0) {
				action = new Sequence (new Delay (delay), new Move (0.2f, position));
			} else {
				action = new Move (0.2f, position);
			}
			item.node.transform.localScale = Vector3.one;
		}
		if (action != null)
			item.node.runAction (action);
	}
	
	void moveUpAndDownToPosition (Item item, Vector3 up, Vector3 down)
	{
		// The card starts tilted, rises for 1 s with ease-out while rotating back to zero, then
		// drops to its slot in 0.2 s. On other decks it also shrinks during the drop.
		item.localRotation = new Vector3 (45, 60, 60);
		Rotate rotate = new Rotate (1.0f, new Vector3 (0, 0, 0));
		Move moveUp = new Move (1.0f, up);
		Move moveDown = new Move (0.2f, down);

		if (isActorDeck ()) {
			item.node.runAction (new Sequence (
				new EaseExponentialOut (new Spawn (moveUp, rotate)), moveDown));
		} else {
			float scale = enemyCardScale;
			Vector3 cardScale = new Vector3 (scale, scale, 1);

			item.node.runAction (new Sequence (
				new EaseExponentialOut (new Spawn (moveUp, rotate)),
			                                   new Spawn (moveDown, new Scale (0.2f, cardScale))));
		}
		
	}
	
		

	public void addItemFromChoosePanel (Item item)
	{
		if (null == item || null == item.cardItem) {
			return;
		}
		// Marking the card free before inserting sends it to slot 0 on the actor's deck.
		item.cardItem.isFreeCard = true;
		insertCardItem (item);
	}
	
	public void insertCardItem (Item item)
	{
		if (item == null || null == item.cardItem) {
			return;
		}
		
		Item targetSlot = null;
		// The target is chosen in this order: slot 0 for a free card on the actor's deck;
		// otherwise the item's own index when it is 1 or higher and in range, shifting later cards
		// right to make room; otherwise the first empty slot. Index 0 falls through to the
		// empty-slot search.
		if (item.cardItem.isFreeCard && isActorDeck ()) {
			targetSlot = cardList [0];
		}
		if (null == targetSlot) {
			if (item.index > 0 && item.index < cardList.Count) {
				targetSlot = cardList [item.index];
				moveBackward (item.index);
			} else {
				targetSlot = findTheEmptyItem ();
				if (null == targetSlot) {
					return;
				}
			}
		}
		
		// Melts any ice on the destination slot.
		if (frosted) {
			unfrozenCardSlot (targetSlot.index);
		}
		// An existing node is reactivated and reparented. Without one, a new node is created
		// directly at the slot offset.
		if (null != item.node) {
			targetSlot.cardItem = item.cardItem;
			targetSlot.node = item.node;
			targetSlot.node.SetActive (true);
			if (targetSlot.node.transform.parent != cardPanel) {
				targetSlot.setParent (cardPanel);
			}
		} else {
			targetSlot.createCardNode (item.cardItem, isActorDeck ());
			targetSlot.setParent (cardPanel);
			targetSlot.localPosition = targetSlot.offset;	
		}
		
		moveStraightToPosition (targetSlot, cardPanel.TransformPoint (targetSlot.offset));
	}
	
	public bool cancelToPlay (Card item)
	{
		// Only the currently selected card is cancelled: a raised card is lowered, and a dragged
		// card returns to its offset. Returns whether a cancel happened. item must be non-null
		// when a card is selected.
		if (selectedItem != null && selectedItem.cardItem != null && item.serialNo == selectedItem.cardItem.serialNo) {
			if (selectedItem.isMoveUp) {
				selectedItem.moveDown ();
			} else {
				selectedItem.dragback (selectedItem.offset);
			}
			selectedItem = null;
			return true;
		}
		return false;
	}
	
	public void addCard (Card item)
	{
		addCard (item, Vector3.zero);
	}
	
	private void animateAddFreeCard (Item target)
	{ 
		if (null == target.node) {
			return;
		}
		// The card starts at the deck's left edge, half the RectTransform width left of centre,
		// tilted. It then eases over 1 s to slot 0's position while rotating upright.
		float deltaX = gameObject.GetComponent<RectTransform> ().sizeDelta.x * 0.5f * -1;
		target.localPosition = new Vector3 (deltaX, 0);
		target.localRotation = new Vector3 (45, 60, 60);
		
		Rotate rotate = new Rotate (1.0f, new Vector3 (0, 0, 0));
		Move moveTo = new Move (1.0f, cardPanel.TransformPoint (new Vector3 (-270, 0, 0)));
		
		target.node.runAction (new EaseExponentialOut (new Spawn (moveTo, rotate)));
	}
	
	public void addCardInFrostedStatus (Card item, Vector3 startOffset)
	{
		// The card is only shown, not kept. It rises from startOffset to 82.5 above the slot
		// offset (half of CARD_HEIGHT), squashes, restores its scale, lifts 30 more while fading
		// out in 0.05 s, and then destory is called on the slot.
		Item nextEmptyItem = findTheEmptyItem ();
		if (nextEmptyItem == null) {
			return;
		}
		
		bool isActor = isActorDeck ();
		nextEmptyItem.createCardNode (item, isActor);
		nextEmptyItem.setParent (cardPanel);
		nextEmptyItem.position = startOffset;
		
		Vector3 up = nextEmptyItem.offset + new Vector3 (0, CARD_HEIGHT * 0.5f, 0);
		Move moveUp = new Move (1f, up, true);
		float scale  = isActor ? 1f : enemyCardScale;
		Scale scaleUp = new Scale (0.15f, new Vector3 (1.3f * scale, 0.8f * scale, 1));
		Scale scaleDown = new Scale (0.1f, new Vector3 (scale, scale, 1));
		Move moveDown = new Move (0.05f, up + new Vector3 (0, 30, 0));
		Fade fade = new Fade (0.05f, 0);
		CallFunc destory = new CallFunc (delegate {
			nextEmptyItem.destory ();
		});
		nextEmptyItem.node.runAction (new Sequence (moveUp, scaleUp, scaleDown, new Spawn (moveDown, fade), destory));
	}
	
	// add card or add card from CenterPanel
	public void addCard (Card item, Vector3 startOffset)
	{
		// startOffset is a world position. A free card on the actor's deck flies into slot 0. A
		// free card on another deck loses its free flag and is placed at once at reduced scale.
		// Any other card arcs up through a point 50 right and 120 above its start, in panel space,
		// then drops into its slot.
		bool isActor = isActorDeck ();
		Item nextEmptyItem = null;
		
		//card comes from choose panel(free)
		if (isActor && item.isFreeCard) {
			nextEmptyItem = cardList [0];
		} else {
			//card comes from center house
			nextEmptyItem = findTheEmptyItem ();
		}
		if (nextEmptyItem == null) {
			return;
		}
		nextEmptyItem.createCardNode (item, isActor);
		nextEmptyItem.setParent (cardPanel);
		nextEmptyItem.position = startOffset; 
		if (frosted) {
			unfrozenCardSlot (nextEmptyItem.index);
		}
	
		//card comes from choose panel(free)
		if (item.isFreeCard) {
			if (isActor) {
				animateAddFreeCard (nextEmptyItem);
			} else {
				item.isFreeCard = false;
				float scale = enemyCardScale;
				nextEmptyItem.localScale = new Vector3 (scale, scale, 1);
				nextEmptyItem.localPosition = nextEmptyItem.offset;
			}
		} else {
			startOffset = cardPanel.InverseTransformPoint (startOffset);
			Vector3 up = startOffset + new Vector3 (50, 120, 0);
			moveUpAndDownToPosition (nextEmptyItem, cardPanel.TransformPoint (up), cardPanel.TransformPoint (nextEmptyItem.offset));
		}
	}
	
	
	
	public void resetCardCDTime (float cdTime)
	{
		Transform cdMark = gameObject.transform.FindChild ("mark");
		
		if (null != cdMark) {
			// While the mark is active, touchedBegin refuses touches. The TimeProgress hides the
			// mark after cdTime.
			cdMark.gameObject.SetActive (true);
			cdMark.gameObject.GetComponent<TimeProgress> ().reset (cdTime, delegate {
				cdMark.gameObject.SetActive (false);
			} );
			cdMark.SetSiblingIndex (21);
		}
	}
	
	Item itemAtPoint (Vector2 point)
	{
		// The deck's bounds are checked first, then the first slot whose node contains the point.
		if (!gameObject.containsPoint (point)) {
			return null;
		}
		foreach (Item item in cardList) {
			if (item.node.containsPoint (point)) {
				return item;
			}
		}
		return null;
	}
	
	#region ITouch implementation
	public float priority {
		get {
			return 1.0f;
		}
	}

	public bool swallowsTouches {
		get {
			return true;
		}
	}

	public bool touchedBegin (MTouch[] touches)
	{
		// No selection can start while heisted, frozen or cooling down.
		if (isHeist || isFrozen || isInCoolDownState) {
			return false;
		}
		
		Vector2 touchPoint = touches [0].position;

		Item target = itemAtPoint (touchPoint);
		if (null == target) {
			// A touch outside the cards while one is raised does not lower it here. It asks
			// listeners to check the play context at that point instead.
			if (selectedItem != null && selectedItem.isMoveUp) {
				/* check context whether cancel the move-up-state card */
				Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CHECK_PLAY_CARD_CONTEXT, touchPoint));
			}
			return false;
		}
		/* remember where the touch began to check if it is a slip to delete gesture */
		touchBegan = touchPoint;
		// Tapping the raised card again lowers it and deselects it. Tapping another card lowers
		// the first one and selects the new one.
		if (selectedItem != null && selectedItem.isMoveUp) {
			selectedItem.moveDown ();
			Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CANCEL_PLAY_CARD));
			if (target == selectedItem) {
				selectedItem = null;
				return false;
			}
		}
		
		selectedItem = target;
		
		return true;
	}
	
	
	/* a feesture to try slipping to delete */
	public void touchedMoved (MTouch[] touches)
	{
		Vector2 touchPoint = touches [0].position;
		// Once the slip condition holds, the card glides by the vertical distance moved.
		// Otherwise, the first move shrinks the card to half size and announces C_PLAY_CARD, and
		// the card then follows the finger.
		if (null != selectedItem && meetTheSlipToDeleteCondition (selectedItem, touchPoint)) {
			selectedItem.glideDown (touchPoint.y - touchBegan.y);
			return;
		}			
		if (null != selectedItem) {
			if (!selectedItem.isDragOut) {
				if (null != selectedItem.node) {
					selectedItem.node.transform.localScale = new Vector3 (0.5f, 0.5f, 1);
				}
				Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.C_PLAY_CARD, selectedItem.cardItem));
			}
			selectedItem.dragout (touchPoint);
		}
	}
	
	public void touchedEnd (MTouch[] touches)
	{
		if (null == selectedItem) {
			return;
		}
		
		/* Stop touchedMoved gesture function */
		if (selectedItem.slipToDelete) {
			selectedItem.trySlippingToDelete ();
			return;
		}
		
		Vector2 touchPoint = touches [0].position;
		
		if (selectedItem.isDragOut) {
			// A card dropped below CARD_HEIGHT divided by the scaler returns to its slot; with a
			// scaler of 1.5 the threshold is 110. Above that line, a play-context check is
			// requested.
			if (touchPoint.y < CARD_HEIGHT / Director.Instance.scaler) {
				selectedItem.dragback (offsetAtIndex (selectedItem.index));
				/* reset play area if there is a card existed */
				Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CANCEL_PLAY_CARD));
			} else {
				Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.CHECK_PLAY_CARD_CONTEXT, touchPoint));
			}
		} else if (!selectedItem.isMoveUp) {
			// A tap with no drag raises the card and announces it for play.
			selectedItem.moveUp ();
			
			/* notify CardPlayView */
			Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.C_PLAY_CARD, selectedItem.cardItem));
		}
	}
	
	public void touchedCancel (MTouch[] touches)
	{
	}
	#endregion
}
