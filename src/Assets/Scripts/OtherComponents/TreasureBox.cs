/*
 * Shows a queue of timed boxes one at a time, each with a number, a countdown bar and status
 * effects. push enqueues a TreasureBoxInfo, and next starts it only once the current box has
 * ended, which isOpened tracks: begin sets it false, and the ending methods (exploding, open,
 * destory, burned, flyAway) set it true and then reach next, most of them after an animation. next
 * first strips effects through reset, then hides the object when the queue is empty or starts the
 * next item. Effect methods add or remove named child objects and use the name lookup to avoid
 * duplicates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using PELVABEX;

public class TreasureBox : MonoBehaviour
{
	public Sprite theFirstFrame;

	/// <summary>
	/// Countdown length in seconds, -1 until begin runs; FixedUpdate divides leftTime by it to get
	/// the bar fill.
	/// </summary>
	private float duration = -1;
	/// <summary>
	/// Seconds left on the countdown, clamped at zero by FixedUpdate.
	/// </summary>
	private float leftTime;
	/// <summary>
	/// Sent with the click event so listeners know which box was clicked.
	/// </summary>
	public int explorerIndex;
	private string pokerNumber;
	/// <summary>
	/// True means no box is in progress; it starts true so the first push begins at once, and every
	/// ending method checks then sets it so only the first ending for a box takes effect.
	/// </summary>
	private bool isOpened = true;
	private Queue<TreasureBoxInfo> queue = new Queue<TreasureBoxInfo>();
	private GameObject panel;

	/// <summary>
	/// Last applied status name; staticStatusChanged skips a call that yields the same name.
	/// </summary>
	private string staticStatuName;

	/// <summary>
	/// Null items are ignored; while a box is running the item just waits in the queue because next
	/// returns early.
	/// </summary>
	public void push(TreasureBoxInfo nextItem)
	{
		if (nextItem == null)
		{
			return;
		}
		queue.Enqueue(nextItem);
		next();
	}

	private void next()
	{
		if (!isOpened)
		{
			return;
		}

		// reset runs before the empty check so effects are removed even when the object is about
		// to be hidden.
		reset();
		if (queue.Count <= 0)
		{
			// Deactivating the object triggers OnDisable, which stops the burning sound loop.
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		TreasureBoxInfo item = queue.Dequeue();
		gameObject.name = item.serialNo;
		begin(item.pokerNumber, item.duration, item.confused);
	}

	private void reset()
	{
		stopWaterfilmEffect();
		notBurning();
		recoverFromDizzy();
		removeGlue();
		if (null != transform.FindChild("tx_bianbian"))
		{
			Destroy(transform.FindChild("tx_bianbian").gameObject);
		}

		staticStatusChanged(null, null);
	}

	/// <summary>
	/// millisecond is in milliseconds: 3000 gives a 3 s countdown; -1 makes the box explode at
	/// once, leaving duration at -0.001.
	/// </summary>
	private void begin(string number, float millisecond = 3000, bool confused = false)
	{
		isOpened = false;
		this.duration = millisecond / 1000;
		this.leftTime = this.duration;
		this.pokerNumber = number;
		// The "mark" image under "BoxTimer" is the bar whose fillAmount FixedUpdate drains.
		GameObject panelContainer = gameObject.transform.FindChild("BoxTimer").gameObject;
		panelContainer.SetActive(true);
		panel = panelContainer.transform.FindChild("mark").gameObject;

		Transform box = transform.FindChild("boxSprite");
		// Each new item gets theFirstFrame at native size as its box image.
		box.GetComponent<Image>().sprite = theFirstFrame;
		box.GetComponent<Image>().SetNativeSize();
		updatePoker();
		// The check uses the raw argument, and isOpened is already false here, so exploding passes
		// its guard.
		if (millisecond == -1)
		{
			exploding();
		}
		if (confused)
		{
			dizzy();
		}
	}

	/// <summary>
	/// Adds a looping dizzy animation above the box, at half its height, and starts an endless
	/// shake; an existing one is left alone.
	/// </summary>
	private void dizzy()
	{
		if (null != transform.FindChild("tx_xuanyun"))
		{
			return;
		}

		SpriteAnimation efffect = SpriteAnimation.create("tx_xuanyun", "Animations/Dizzy/");
		efffect.setParent(transform);
		efffect.loop = true;
		efffect.play();
		efffect.localPosition = new Vector3(0, viewSize.y * 0.5f, 0);

		// The endless shake is named "shake", and recoverFromDizzy stops it by that name.
		shake(null, true);
	}

	/// <summary>
	/// Stops the shake and switches a dizzy animation to another clip that plays once and then
	/// removes itself; a child without a SpriteAnimation is destroyed directly.
	/// </summary>
	private void recoverFromDizzy()
	{
		gameObject.stopAction("shake");
		Transform dizzy = transform.FindChild("tx_xuanyun");
		if (null != dizzy)
		{
			SpriteAnimation an = dizzy.GetComponent<SpriteAnimation>();
			if (null != an)
			{
				an.loop = false;
				an.finishedToRemoved = true;
				an.resetCircle("jx_xingbao", "Animations/Dizzy/");
			}
			else
			{
				Destroy((dizzy.gameObject));
			}
		}
	}

	public void glueEffect()
	{
		if (null != transform.FindChild("qlj_dijiao"))
		{
			return;
		}
		SpriteAnimation glueEffect = SpriteAnimation.create("qlj_dijiao", "Animations/Seccotine/");
		glueEffect.setParent(transform);
		// When the glue animation finishes, any dizzy state is cleared.
		glueEffect.play(() =>
		{
			recoverFromDizzy();
		});

		// The position is applied in the init-finished callback rather than right after create.
		glueEffect.addInitFinishedCallback(() =>
		{
			glueEffect.localPosition = new Vector3(0, -48, 0);
		});
	}

	public void removeGlue()
	{
		if (null != transform.FindChild("qlj_dijiao"))
		{
			Destroy(transform.FindChild("qlj_dijiao").gameObject);
		}
	}

	/// <summary>
	/// Stops the burning loop whenever the box is deactivated, for example when next finds the
	/// queue empty.
	/// </summary>
	void OnDisable()
	{
		SoundManager.instance.stopSound(AppConfig.SOUND_BURNING);
	}

	/// <summary>
	/// Shows only a number with the timer hidden; isOpened and the queue are left as they are.
	/// </summary>
	public void createNormalBox(string poker)
	{
		GameObject panelContainer = gameObject.transform.FindChild("BoxTimer").gameObject;
		panelContainer.SetActive(false);

		this.pokerNumber = poker;
		updatePoker();
	}

	/// <summary>
	/// RectTransform size divided by the director's scaler: sizeDelta (200,160) with scaler 2 gives
	/// (100,80), so half-height offsets are 40.
	/// </summary>
	public Vector2 viewSize
	{
		get
		{
			return gameObject.GetComponent<RectTransform>().sizeDelta / Director.Instance.scaler;
		}
	}

	/// <summary>
	/// DestroyImmediate removes the fire now, so a burning call in the same frame, such as after
	/// reset, does not find the old child and skip.
	/// </summary>
	public void notBurning()
	{
		Transform fire = gameObject.transform.FindChild("hb_geidirens");
		if (null != fire)
		{
			SoundManager.instance.stopSound(AppConfig.SOUND_BURNING);
			DestroyImmediate(fire.gameObject);
		}
	}

	public void burning()
	{
		Transform fire = gameObject.transform.FindChild("hb_geidirens");
		if (null != fire)
		{
			return;
		}
		// The sound loops until notBurning or OnDisable stops it.
		SoundManager.instance.playSound(AppConfig.SOUND_BURNING, true);
		SpriteAnimation burning = SpriteAnimation.create("hb_geidirens", path());
		burning.setParent(gameObject.transform);
		burning.loop = true;
		// The first clip plays, then resetCircle moves the looping animation on to a second clip.
		burning.play(() =>
		{
			burning.resetCircle("hb_geidirenz", path());
		});
		burning.addInitFinishedCallback(() =>
		{
			burning.localPosition = Vector3.zero;
		});
	}

	/// <summary>
	/// Hides the timer and number, plays the explosion on the box sprite, then moves to the next
	/// item; it does nothing once the box has ended.
	/// </summary>
	public void exploding(string file = "tx_baozha")
	{
		if (isOpened)
		{
			return;
		}
		SoundManager.instance.playSound(AppConfig.SOUND_EXPLODE, false);

		isOpened = true;
		gameObject.transform.FindChild("BoxTimer").gameObject.SetActive(false);
		gameObject.transform.FindChild("NumberSprite").gameObject.SetActive(false);
		GameObject box = gameObject.transform.FindChild("boxSprite").gameObject;
		SpriteAnimation explosion = SpriteAnimation.create(file, path(), box);
		explosion.play(() =>
		{
			next();
		});
	}

	/// <summary>
	/// Looping smoke placed below the centre by half the box height; one at a time.
	/// </summary>
	public void blind()
	{
		Transform blindSprite = gameObject.transform.FindChild("ywd_xiaoyan");
		if (null != blindSprite)
		{
			return;
		}
		SpriteAnimation blind = SpriteAnimation.create("ywd_xiaoyan", path());
		blind.setParent(gameObject.transform);
		blind.localPosition = new Vector3(0, -1 * viewSize.y * 0.5f, 0);
		blind.loop = true;
		blind.play();
	}

	public void unblind()
	{
		Transform blindSprite = gameObject.transform.FindChild("ywd_xiaoyan");
		if (null != blindSprite)
		{
			Destroy(blindSprite.gameObject);
		}
	}

	/// <summary>
	/// Returns the bubble's world position before removing it, or Vector3.zero when there is none.
	/// </summary>
	public Vector3 stopWaterfilmEffect()
	{
		Vector3 position = Vector3.zero;
		Transform waterfilm = transform.FindChild("tx_qipao");
		if (waterfilm == null)
		{
			return position;
		}
		position = waterfilm.position;
		// The bubble's endless scale action is stopped before the object is destroyed.
		waterfilm.gameObject.stopAllAction();
		GameObject.Destroy(waterfilm.gameObject);
		return position;
	}

	public void waterFilmEffect()
	{
		Transform existing = transform.FindChild("tx_qipao");
		if (null != existing)
		{
			return;
		}

		// Its own Canvas with override sorting puts the bubble on the UI layer at order 3, above
		// the status sprite's order 1.
		GameObject waterfilm = new GameObject("tx_qipao");
		RawImage image = waterfilm.AddComponent<RawImage>();
		image.texture = Resources.Load("Animations/Nail/tx_qipao", typeof(Texture2D)) as Texture2D;
		image.SetNativeSize();
		waterfilm.transform.SetParent(transform);
		waterfilm.transform.localPosition = Vector3.zero;
		// It starts invisible at zero size, fades in while growing to 0.7 over 0.2 s, then repeats
		// a wobble of three 0.3 s scale steps.
		waterfilm.transform.localScale = Vector3.zero;
		waterfilm.setAlpha(0);
		Canvas canva = waterfilm.AddComponent<Canvas>();
		canva.overrideSorting = true;
		canva.sortingLayerName = AppConfig.SORT_LAYER_UI;
		canva.sortingOrder = 3;

		Fade fade = new Fade(0.2f, 1);
		Scale scale1 = new Scale(0.2f, new Vector3(0.7f, 0.7f, 1.0f));
		Scale scale2 = new Scale(0.3f, new Vector3(0.7f, 0.6f, 1.0f));
		Scale scale3 = new Scale(0.3f, new Vector3(0.6f, 0.8f, 1.0f));
		Scale scale4 = new Scale(0.3f, new Vector3(0.7f, 0.7f, 1.0f));
		Repeat repeatScale = new Repeat(-1, new Sequence(scale2, scale3, scale4));
		waterfilm.runAction(new Sequence(new Spawn(fade, scale1), repeatScale));
	}

	/// <summary>
	/// Clicks count only while a box is in progress, and the event carries explorerIndex.
	/// </summary>
	public void OnPointerClick()
	{
		if (isOpened)
		{
			return;
		}
		Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.CLICK_TREASURE_BOX, explorerIndex));
	}

	private string path()
	{
		return "Animations/TreasureBox/";
	}

	/// <summary>
	/// The timer is hidden even when the box has already ended and exploding returns at its guard.
	/// </summary>
	public void playOpenEffectForLottery()
	{
		GameObject panelContainer = gameObject.transform.FindChild("BoxTimer").gameObject;
		panelContainer.SetActive(false);
		exploding();
	}

	/// <summary>
	/// finished receives the box's world position when the open clip ends, before the splash; next
	/// runs only after the splash finishes.
	/// </summary>
	public void open(IDelegate.callback_position finished = null)
	{
		if (isOpened)
		{
			return;
		}
		isOpened = true;
		GameObject panelContainer = gameObject.transform.FindChild("BoxTimer").gameObject;
		panelContainer.SetActive(false);
		GameObject box = gameObject.transform.FindChild("boxSprite").gameObject;
		SpriteAnimation openbox = SpriteAnimation.create("ty_xiangzi", path(), box);
		openbox.play(() =>
		{
			splashEffect();
			if (finished != null)
			{
				finished(gameObject.transform.position);
			}
		});
	}

	private void splashEffect()
	{
		SpriteAnimation splash = SpriteAnimation.create("ty_baokai", path());
		splash.setParent(gameObject.transform);
		// The splash sits above the centre by half the box height and removes itself when done.
		splash.localPosition = new Vector3(0, viewSize.y * 0.5f, 0);
		splash.finishedToRemoved = true;
		splash.play(() =>
		{
			next();
		});
	}

	/// <summary>
	/// Ends the current box without any animation and moves straight to the next item.
	/// </summary>
	public void destory()
	{
		if (isOpened)
		{
			return;
		}
		isOpened = true;
		next();
	}

	/// <summary>
	/// Removes the fire and static status, hides the timer and plays the charred clip on the box
	/// sprite before next; the number stays visible, unlike exploding.
	/// </summary>
	public void burned()
	{
		if (isOpened)
		{
			return;
		}
		isOpened = true;
		notBurning();
		gameObject.removeChildByName("staticStatus");
		GameObject panelContainer = gameObject.transform.FindChild("BoxTimer").gameObject;
		panelContainer.SetActive(false);
		GameObject box = gameObject.transform.FindChild("boxSprite").gameObject;
		SpriteAnimation burnedEffect = SpriteAnimation.create("hb_mutan", path(), box, 1f / 12f);
		burnedEffect.play(() =>
		{
			next();
		});
	}

	/// <summary>
	/// If a shake is already running, the callback fires at once and no second shake starts;
	/// otherwise a cycle of four 0.02 s rotations repeats 3 times, or with -1 when repeatForever,
	/// before the callback.
	/// </summary>
	public void shake(IDelegate.callback_0 callback = null, bool repeatForever = false)
	{
		if (gameObject.containsAction("shake"))
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		Rotate rotate1 = new Rotate(0.02f, new Vector3(0, 0, 3), true);
		Rotate rotate2 = new Rotate(0.02f, new Vector3(0, 0, 0), true);
		Rotate rotate3 = new Rotate(0.02f, new Vector3(0, 0, -3), true);
		Sequence seq = new Sequence(rotate1, rotate2, rotate3, rotate2);
		CallFunc call = new CallFunc(() =>
		{
			if (callback != null)
			{
				callback();
			}
		});
		// The "shake" name lets containsAction and stopAction find this action.
		int tiems = repeatForever ? -1 : 3;
		gameObject.runAction(new Sequence(new Repeat(tiems, seq), call), "shake");
	}

	/// <summary>
	/// Slides the box 300 units left over 0.3 s while rotating, then moves to the next item.
	/// </summary>
	public void flyAway()
	{
		if (isOpened)
		{
			return;
		}
		isOpened = true;
		Move move = new Move(0.3f, this.gameObject.transform.localPosition + new Vector3(-300, 0, 0), true);
		Rotate rotate = new Rotate(0.05f, new Vector3(0, 0, 360), false);
		CallFunc call = new CallFunc(() =>
		{
			next();
		});
		gameObject.runAction(new Sequence(new Spawn(move, rotate), call));
	}

	/// <summary>
	/// Both move targets come from the position at the moment of the call, and the callback runs
	/// after both 0.08 s steps.
	/// </summary>
	public void breathing(IDelegate.callback_0 callback)
	{
		Move move1 = new Move(0.08f, this.gameObject.transform.localPosition + new Vector3(0, 20, 0), true);
		Scale scale1 = new Scale(0.08f, new Vector3(1.2f, 1.2f, 1));
		Spawn spawn1 = new Spawn(move1, scale1);

		Move move2 = new Move(0.08f, this.gameObject.transform.localPosition + new Vector3(0, -20, 0), true);
		Scale scale2 = new Scale(0.08f, new Vector3(0.9f, 0.9f, 1f));
		Spawn spawn2 = new Spawn(move2, scale2);
		CallFunc call = new CallFunc(() =>
		{
			if (callback != null)
			{
				callback();
			}
		});
		gameObject.runAction(new Sequence(spawn1, spawn2, call));
	}

	public void staticStatusChanged(string preffix, string suffix)
	{
		// Concatenation treats null as empty, so (null,null) gives "", which differs from the
		// initial null and clears the status on the first reset.
		string name = preffix + suffix;
		if (name == staticStatuName)
		{
			return;
		}
		// The name is stored before the sprite is loaded, so a repeated call with the same name is
		// skipped even if this load fails.
		staticStatuName = name;
		if (string.IsNullOrEmpty(name))
		{
			gameObject.removeChildByName("staticStatus");
			gameObject.removeChildByName("tx_chaoshi");
		}
		else if (preffix == "tx_chaoshi")
		{
			// Humidity replaces the static sprite with a looping animation; removing the old
			// "tx_chaoshi" first keeps only one.
			gameObject.removeChildByName("staticStatus");
			gameObject.removeChildByName("tx_chaoshi");
			humidity();
		}
		else
		{
			gameObject.removeChildByName("tx_chaoshi");
			// The folder is path() plus preffix, and the file is the full name: preffix "a" with
			// suffix "1" loads a1.png from Animations/TreasureBox/a.
			Sprite sprite = Tools.loadSprite(path() + preffix, staticStatuName + ".png");
			if (null == sprite)
			{
				// When the sprite is missing, the previous static sprite stays in place.
				return;
			}
			Transform statusNode = this.gameObject.transform.FindChild("staticStatus");
			if (null == statusNode)
			{
				// The status node is built once at y -25 with sorting order 1, then reused.
				statusNode = new GameObject("staticStatus").transform;
				statusNode.SetParent(transform);
				statusNode.localPosition = new Vector3(0, -25, 0);
				SpriteRenderer statusRender = statusNode.gameObject.AddComponent<SpriteRenderer>();
				statusRender.sortingLayerName = AppConfig.SORT_LAYER_UI;
				statusRender.sortingOrder = 1;
			}
			statusNode.gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
		}
	}

	void humidity()
	{
		SpriteAnimation humidity = SpriteAnimation.create("tx_chaoshi", path());
		humidity.setParent(transform);
		humidity.localPosition = Vector3.zero;
		humidity.loop = true;
		humidity.play();
	}

	/// <summary>
	/// With duration 3, the bar reads 0.5 after 1.5 s; at zero the updates stop, and nothing here
	/// ends the box.
	/// </summary>
	public void FixedUpdate()
	{
		if (isOpened || leftTime <= 0)
		{
			return;
		}
		leftTime = Mathf.Max(0, leftTime - Time.fixedDeltaTime);
		float per = leftTime / duration;
		panel.GetComponent<Image>().fillAmount = per;
	}

	/// <summary>
	/// Takes seconds, not milliseconds, and resets both values, so the bar refills to full.
	/// </summary>
	public void updateLeftTime(float seconds)
	{
		if (isOpened)
		{
			return;
		}
		this.duration = seconds;
		leftTime = seconds;
	}

	/// <summary>
	/// Null keeps the current number; the node is reactivated because exploding hides it.
	/// </summary>
	public void updatePoker(string poker = null)
	{
		this.pokerNumber = poker != null ? poker : this.pokerNumber;
		Transform pokerNode = gameObject.transform.FindChild("NumberSprite");
		pokerNode.gameObject.SetActive(true);
		pokerNode.GetComponent<NumberSprite>().updateNumber(pokerNumber);
	}
}
