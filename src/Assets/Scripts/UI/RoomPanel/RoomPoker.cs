/*
 * Drives one room card's look: a small grid card switches between a locked back, a highlighted
 * selectable back and an explored front, while a large detail card also shows a description and
 * two choice buttons. Children are found by name, and the tx_pve_fanka highlight child also serves
 * as the marker of the selectable state. RoomPanel calls locked, selectable, didExplorerd,
 * showBack and flipPoker on small cards. resetDetailRoom must run before
 * animateShowDetailInfoPanel, because it picks the random button order the animation reads, and a
 * button click is sent out as a PVE_SELECTION_CHOOSED event through the Director's dispatcher.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class RoomPoker : MonoBehaviour {
	public Room item;
	/// <summary>
	/// Most styling methods return at once unless this is set; large cards are styled through
	/// showCommonContents and the detail methods.
	/// </summary>
	public bool isSmallPoker;
	public int x;
	public int y;

	/// <summary>
	/// Which entry of item.selections the selection-1 and selection-2 buttons show; resetDetailRoom
	/// sets them to 0 and 1 in random order.
	/// </summary>
	private int selection1Index;
	private int selection2Index;

	void Awake () {
		item = null;
		x = -1;
		y = -1;
	}

	public bool equalTo (int x, int y) {
		return this.x == x && this.y == y;
	}

	public bool isEmpty () {
		return null == item;
	}

	public void locked () {
		// Destroy takes effect only at frame end, so the effect is also detached; otherwise a
		// selectable call in the same frame would still find tx_pve_fanka and return without
		// highlighting.
		if (null != transform.FindChild ("tx_pve_fanka")) {
			Destroy (transform.FindChild ("tx_pve_fanka").gameObject);
			transform.FindChild ("tx_pve_fanka").SetParent (null);
		}

		initBackContents ("pve_card_back2", true);
	}

	/// <summary>
	/// Shows the given back sprite and hides every front part; needs item set, because an exit room
	/// also gets its flag at (16, -76) when showFlag is true, while other rooms' flags are left
	/// untouched.
	/// </summary>
	private void initBackContents (string back, bool showFlag) {
		if (!isSmallPoker) {
			return;
		}
		Image img = transform.FindChild ("background").GetComponent<Image> ();
		img.sprite = Tools.loadSprite ("UI/PVE/ui_pve", back + ".png");
		img.SetNativeSize ();
		transform.FindChild("iconFrontImage").gameObject.SetActive(false);
		transform.FindChild ("NumberSprite").gameObject.SetActive (false);
		transform.FindChild ("pokerIcon").gameObject.SetActive (false);
		transform.FindChild ("title").gameObject.SetActive (false);
		transform.FindChild ("icon").gameObject.SetActive (false);
		
		Image flag = transform.FindChild ("typeFlag").GetComponent<Image> ();
		if (item.roomType == Room.TYPE.EXIT) {
			flag.gameObject.SetActive (showFlag);
			if (showFlag) {
				flag.sprite = Tools.loadSprite ("UI/PVE/ui_pve", "pve_sjsj_final.png");
				flag.transform.localPosition = new Vector3 (16, -76, 0);
				flag.SetNativeSize ();
			}
		}
	}

	/// <summary>
	/// Highlights a small card that has no highlight yet, showing the front when showContent is
	/// true and the plain back otherwise; the tint string is parsed by toColor.
	/// </summary>
	public void selectable (string hexColor = "0B95BDFF", bool showContent = false) {
		if (!isSmallPoker || null != transform.FindChild ("tx_pve_fanka")) {
			return;
		}

		if (showContent) {
			didExplorerd (false);
		} else {
			initBackContents ("pve_card_back", true);
		}
		GameObject effect = Tools.createPrefab ("NewUI/SeletableAnimation", "tx_pve_fanka", transform);
		effect.GetComponent<Image> ().color = hexColor.toColor ();
		// Sibling index 0 draws the effect before the other children, so it sits behind the card
		// face.
		effect.transform.SetSiblingIndex (0);
	}

	/// <summary>
	/// Removes any highlight, then shows the front on the explored background with the exit flag
	/// hidden.
	/// </summary>
	public void didExplorerd (bool gray = false) {
		if (!isSmallPoker) {
			return;
		}

		if (null != transform.FindChild ("tx_pve_fanka")) {
			Destroy (transform.FindChild ("tx_pve_fanka").gameObject);
		}
		showCommonContents ();
		
		Image img = transform.FindChild ("background").gameObject.GetComponent<Image> ();
		img.sprite = Tools.loadSprite ("UI/PVE/ui_pve", "pve_card_small02.png");
		transform.FindChild ("iconFrontImage").gameObject.SetActive(true);
		transform.FindChild ("typeFlag").gameObject.SetActive(false);
	}

	private void showCommonContents () {
		GameObject numbers = transform.FindChild ("NumberSprite").gameObject;
		// Jokers show no number, and their icon is a standalone sprite under UI/PVE rather than
		// one from the ui_pve atlas.
		if (!item.IsJoker) {
			numbers.SetActive (true);
			numbers.GetComponent<NumberSprite> ().updateNumber (item.pokerNumber);
		} else {
			numbers.SetActive (false);
		}

		GameObject picon = transform.FindChild ("pokerIcon").gameObject;
		picon.SetActive (true);
		Image icon = picon.GetComponent<Image> ();
		if (item.IsJoker) {
			icon.sprite = Resources.Load("UI/PVE/" + item.pokerIcon, typeof(Sprite)) as Sprite;
		} else {
			icon.sprite = Tools.loadSprite ("UI/PVE/ui_pve", item.pokerIcon + ".png");
		}
		icon.SetNativeSize ();
		
		if (!isSmallPoker) {
			// Only the large card moves the icon, to y 233 for a joker and 361 otherwise.
			picon.transform.localPosition = item.IsJoker ? new Vector3 (-177, 233, 0) : new Vector3 (-177, 361, 0);
		}
		
		GameObject title = transform.FindChild ("title").gameObject;
		title.SetActive (true);
		title.GetComponent<Text>().text = item.eventName;
		this.autoResizeFont (title.GetComponent<Text> (), isSmallPoker ? 18 : 36, true);

		GameObject eventIcon = transform.FindChild("icon").gameObject;
		eventIcon.SetActive(true);
		RawImage iconImage = eventIcon.GetComponent<RawImage> ();
		iconImage.texture = Resources.Load ("UI/PVE/Events/" + item.resourceID, typeof(Texture2D)) as Texture2D;
		iconImage.SetNativeSize ();
		if(isSmallPoker) {
			eventIcon.transform.localScale = new Vector3( 0.373f , 0.373f , 1);			
		}
	}

	/// <summary>
	/// Contents and description are rebuilt only when target differs from the current room, but the
	/// button order is drawn anew on every call.
	/// </summary>
	public void resetDetailRoom (Room target) {
		if (null == target) {
			return;
		}

		if (null == item || !item.equal (target)) {
			item = target;
			showCommonContents();
			Text description = transform.FindChild ("description").GetComponentInChildren<Text> (true);
			description.text = item.description;
			this.autoResizeFont (description, 34, false);
		}
		
		Transform selection1 = transform.FindChild ("selection-1");
		Transform selection2 = transform.FindChild ("selection-2");

		// Random.Range with int arguments excludes its upper bound, so this is 0 or 1 and the
		// other button gets the other index; item.selections needs at least two entries.
		selection1Index = Random.Range (0, 2);
		selection2Index = 1 - selection1Index;
		resetSelection (selection1, item.selections [selection1Index], selection1Index);
		resetSelection (selection2, item.selections [selection2Index], selection2Index);
		
		// Once a choice has been made, only the chosen button stays clickable and un-greyed.
		if (item.didChooseSelection) {
			Material greyMaterial = Resources.Load("UI/Shader/GreyShader", typeof(Material)) as Material;
			
			selection1.GetComponent<Button> ().interactable = item.selections [selection1Index].isChoosed;
			selection2.GetComponent<Button> ().interactable = item.selections [selection2Index].isChoosed;
			selection1.GetComponent<Image> ().material = item.selections [selection1Index].isChoosed ? null : greyMaterial;
			selection2.GetComponent<Image> ().material = item.selections [selection2Index].isChoosed ? null : greyMaterial;
		} else {
			selection1.GetComponent<Button> ().interactable = true;
			selection2.GetComponent<Button> ().interactable = true;
			selection1.GetComponent<Image> ().material = null;
			selection2.GetComponent<Image> ().material = null;
		}
	}

	/// <summary>
	/// Buttons hide at once; an already inactive description calls back straight away, otherwise it
	/// shrinks to 0.8 over 0.15 s, then deactivates and calls back.
	/// </summary>
	public void animateHideDetailInfoPanel (IDelegate.callback_0 callback) {
		Transform selection1 = transform.FindChild ("selection-1");
		selection1.gameObject.SetActive (false);
		Transform selection2 = transform.FindChild ("selection-2");
		selection2.gameObject.SetActive (false);
		
		Transform descPanel = transform.FindChild ("description");
		if (!descPanel.gameObject.activeSelf) {
			if (null != callback) {
				callback ();
			}
			return;
		}

		Action hide = new Scale(0.15f, new Vector3(0.8f, 0.8f, 1));
		Action finished = new CallFunc (() => {
			descPanel.gameObject.SetActive(false);
			if (null != callback) {
				callback ();
			}
		});
		
		descPanel.gameObject.runAction (new Sequence (hide, finished));
	}

	/// <summary>
	/// Timeline: 0.5 s wait, pop in at scale 0.2, grow to 1.2 over 0.3 s, settle to 1 over 0.1 s,
	/// then reveal the buttons, about 0.9 s in all.
	/// </summary>
	public void animateShowDetailInfoPanel () {
		Transform descPanel = transform.FindChild ("description");
		descPanel.gameObject.SetActive (true);
		descPanel.gameObject.setAlpha (0);

		Action delay = new Delay (0.5f);
		Action appear = new CallFunc(()=>{
			descPanel.gameObject.setAlpha(1);
			descPanel.transform.localScale = new Vector3(0.2f , 0.2f , 1);
		});
		Action scaleUp = new Scale (0.3f, new Vector3 (1.2f, 1.2f, 1));
		Action scaleDown = new Scale (0.1f, Vector3.one);
		Action finished = new CallFunc (() => {
			float delayOpened = 0;
			// If either selection is hidden, the visible button is centred at x 0; otherwise the
			// two sit at -144.5 and 166.5.
			bool hiddenSelection = item.selections[0].hidden || item.selections[1].hidden;
			if( !item.selections[selection1Index].hidden){
				Transform selection1 = transform.FindChild ("selection-1");
				selection1.gameObject.SetActive (true);
				selection1.localScale = new Vector3(1.2f, 1.2f, 1);
				Action scale = new Scale (0.15f, Vector3.one);
				selection1.gameObject.runAction (scale);
				delayOpened = 0.15f;
				selection1.transform.localPosition = new Vector3(hiddenSelection ? 0 : -144.5f, -447, 0);
			}

			if( !item.selections[selection2Index].hidden){
				Transform selection2 = transform.FindChild ("selection-2");
				selection2.gameObject.SetActive (true);
				selection2.gameObject.setAlpha(0);
				selection2.transform.localPosition = new Vector3(hiddenSelection ? 0 : 166.5f, -447, 0);
				selection2.localScale = new Vector3(1.2f, 1.2f, 1);
				// When the first button was shown, the second stays transparent for 0.15 s so the
				// two pop in one after the other.
				if(delayOpened > 0)
				{
					Action wait = new Delay(delayOpened);
					Action run = new CallFunc(()=>{
						selection2.gameObject.setAlpha (1);
					});
					Action scale = new Scale (0.15f, Vector3.one);
					selection2.gameObject.runAction (new Sequence (wait, run, scale));
				}
				else
				{
					selection2.gameObject.setAlpha (1);
					Action scale = new Scale (0.15f, Vector3.one);
					selection2.gameObject.runAction (scale);
				}
			}
		});			

		descPanel.gameObject.runAction (new Sequence (delay, appear, scaleUp ,scaleDown, finished));
	}

	public void resetSelectionsEnable (bool enable) {
		if (null != transform.FindChild ("selection-1")) {
			transform.FindChild ("selection-1").GetComponent<Button> ().interactable = enable;
		}

		if (null != transform.FindChild ("selection-2")) {
			transform.FindChild ("selection-2").GetComponent<Button> ().interactable = enable;
		}
	}

	/// <summary>
	/// Read from the Director's center on every use, not cached.
	/// </summary>
	private Knapsack knapsack {
		get {
			return Director.Instance.Center.knapsack;
		}
	}

	/// <summary>
	/// Leaves the button inactive for animateShowDetailInfoPanel to reveal; a hidden selection
	/// stays inactive and gets no handler.
	/// </summary>
	private void resetSelection (Transform node, SelectionInfo info, int index) {
		node.gameObject.SetActive (false);
		if (info.hidden) {
			return;
		}
		// This count is captured by the click handler, so the check at click time uses the amount
		// held when the button was reset.
		int knapsackHas = knapsack.totalOfGoods (info.itemId);
		node.FindChild ("Text").GetComponent<Text> ().text = info.name;
		node.FindChild ("battleIcon").gameObject.SetActive(info.needBattle);
		
		// Clearing old listeners keeps repeated resets from stacking handlers on one button.
		node.GetComponent<Button> ().onClick.RemoveAllListeners ();
		node.GetComponent<Button> ().onClick.AddListener ( delegate() {
			SoundManager.instance.playSound (AppConfig.SOUND_BUTTON_CLICK, false);
			// Holding enough of a special resource disables both buttons at the first click; the
			// event carries the selection and its index in item.selections.
			if (info.isSpecialResource && knapsackHas >= info.total) {
				resetSelectionsEnable(false);
			}
			Director.Instance.Dispatcher.sendEvent (new Event (Event.EVENT.PVE_SELECTION_CHOOSED, info, index));
		});
		node.GetComponent<Image> ().material = null;

		IconAndNumber iconAndNumber = node.FindChild ("IconAndNumber").GetComponent<IconAndNumber> ();
		if (null != info.icon && string.Empty != info.icon) {
			iconAndNumber.gameObject.SetActive (true);
			iconAndNumber.updateIcon ("UI/Icon/Material/" + info.icon, 0.8f);
			if (info.isSpecialResource) {
				// E.g. holding 3 of 5 shows "3 / 5" and greys the button, since 3 < 5.
				iconAndNumber.updateText (string.Format ("{0} / {1}", knapsackHas, info.total), false);
				if (knapsackHas < info.total) {
					node.GetComponent<Image> ().material = Resources.Load ("UI/Shader/GreyShader", typeof(Material)) as Material;
				}
			} else {
				iconAndNumber.updateText ("x" + info.total.ToString (), false);
			}
			resetSelectionButtonText (node, 32, new Vector3(-3.8f, 23.5f));
		} else {
			iconAndNumber.gameObject.SetActive (false);
			resetSelectionButtonText (node, 32, Vector3.zero);
		}
	}

	private void resetSelectionButtonText (Transform node, int fontsize, Vector3 localOffset) {
		if (null == node.FindChild ("Text")) {
			return;
		}

		Text text = node.FindChild ("Text").GetComponent<Text> ();
		text.fontSize = fontsize;
		text.transform.localPosition = localOffset;
		autoResizeFont (text, fontsize);
	}

	/// <summary>
	/// Best fit is turned on only for English and only if not already on, shrinking from fontSize
	/// down to 21; with autoAlign the text is left-aligned when its set size is below the target,
	/// e.g. 16 against 18, and centred otherwise.
	/// </summary>
	private void autoResizeFont (Text textNode, int fontSize, bool autoAlign = true) {
		if(!textNode.resizeTextForBestFit) {
			if(AppConfig.LANGUAGE_EN == PlayerPrefs.GetString(AppConfig.LANGUAGE)) {
				textNode.resizeTextForBestFit = true;
				textNode.resizeTextMinSize = 21;
				textNode.resizeTextMaxSize = fontSize;
			}
		} 
		if(autoAlign) {
			textNode.alignment = textNode.fontSize < fontSize ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
		}
	}
	
	/// <summary>
	/// One cycle is four 0.05 s steps (tilt 5° left, back, 5° right, back); three cycles take 0.6
	/// s.
	/// </summary>
	public void shake () {
		SoundManager.instance.playSound (AppConfig.SOUND_CLICK_INVAILD_POKER, false);
		Action rotateLeft = new Rotate(0.05f , new Vector3(0 , 0 , 5) , false);
		Action roateNormal = new Rotate(0.05f , Vector3.zero , false);
		Action rotateRight = new Rotate(0.05f , new Vector3(0 , 0 , -5) , false);
		Action shakeOnce = new Sequence(rotateLeft , roateNormal , rotateRight , roateNormal);
		gameObject.runAction(new Repeat(3, shakeOnce));
	}
	
	public void showBack () {
		// Squashing the width to 0.1 over 0.1 s, swapping to the selectable back at the thinnest
		// point, then widening over 0.15 s makes the card appear to flip.
		Action scale0 = new Scale (0.1f, new Vector3 (0.1f, 1, 1));
		Action scale1 = new Scale (0.15f, Vector3.one);
		Action finished = new CallFunc (() => {
			selectable();
		});
		gameObject.runAction (new Sequence (scale0, finished, scale1));
	}
	
	/// <summary>
	/// The same flip, revealing the front; finished runs when the face is swapped, before the 0.15
	/// s widening.
	/// </summary>
	public void flipPoker (IDelegate.callback_0 finished = null) {
		if (!isSmallPoker) {
			return;
		}

		Action scale0 = new Scale (0.1f, new Vector3 (0.1f, 1, 1));
		Action scale1 = new Scale (0.15f, Vector3.one);
		Action showContent = new CallFunc (()=>{
			didExplorerd();
			if (null != finished) finished();
		});
		gameObject.runAction (new Sequence (scale0, showContent, scale1));

	}
}
