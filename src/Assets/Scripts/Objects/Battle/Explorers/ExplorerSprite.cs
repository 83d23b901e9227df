/*
 * Drives one battle character's on-screen sprite. resetRole builds a Spine sprite from an Explorer
 * and must run before the effect methods, since they read spineSprite or its viewSize. Status
 * effects such as rain, dizziness, freezing, sunstroke, water film, roll-up and pollution are
 * added as child nodes and removed by their paired recover or stop method. Most pairs look up
 * their node by the name given when it was created, so calling an add method twice keeps one node;
 * freezing is tracked by the isFrozen flag instead. Timed hides use Invoke with method names, so
 * equip and waterFilmEffect depend on unloadEquipment and stopWaterfilmEffect keeping their names.
 */
using PELVABEX;
using UnityEngine;
using UnityEngine.UI;
using IDelegate;

public class ExplorerSprite : MonoBehaviour
{
    public static Vector2 SIZE = new Vector2(167.0f,150.0f);

    /// <summary>
    /// Slot of the role, copied from role.position in resetRole and sent as the payload of the
    /// click event.
    /// </summary>
    [HideInInspector]
    public int explorerIndex;

    private bool isFrozen = false;//标记当前角色是否被冻结

	/// <summary>
	/// Null until resetRole runs. viewSize, scaler and position fall back to defaults while it is
	/// null, but the effect methods read it directly.
	/// </summary>
	private SpineSprite spineSprite;

    /// <summary>
    /// 调整战斗人物在屏幕的位置
    /// </summary>
    /// <param name="role">战斗人物</param>
    public void resetRole(Explorer role)
    {
        explorerIndex = role.position;
		// Vertical offset passed to SpineSprite.create: 0.4 by default, and 0.35 for the spine
		// named chaoyoubing.
		float SpineOffsetValue = 0.4f;
		if(role.spineName == "chaoyoubing")
		{
			SpineOffsetValue = 0.35f;
		}
		spineSprite = SpineSprite.create(role.spineName, SpineOffsetValue, gameObject.transform);
		spineSprite.nodeName = "role" + explorerIndex.ToString();
		spineSprite.role = role;
		spineSprite.playAnimation("daiji", true);
		// Lowers the sprite by half its view height, for example 75 units for a height of 150.
		spineSprite.localPosition -= new Vector3(0,spineSprite.viewSize.y * 0.5f,0);

		// The holder takes the sprite's size, so layout and the shadow below are sized from the
		// spine.
		gameObject.GetComponent<RectTransform>().sizeDelta = spineSprite.viewSize;
		spineSprite.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f,0.0f);

		// This must come after the spine exists, because resetShadow places a new shadow using
		// viewSize, which is zero without the spine.
		resetShadow(role.size);
    }
	public bool flipX
	{
		get {return spineSprite.flipX;}
		set {spineSprite.flipX = value;} 
	}

	/// <summary>
	/// 获取精灵头顶位置
	/// </summary>
	public Vector3	position
	{
		get {
			// Before resetRole has run, this returns the holder's own position.
			return null == spineSprite ? transform.position : spineSprite.position;
		}
	}

	/// <summary>
	/// 获取状态条
	/// </summary>
	/// <returns>角色状态条.</returns>
	public StatusBar status
	{
		get
		{
			// The bar is looked up on every access. When no statusBar child exists, a new one is
			// added through StatusBar.addStatusBarTo.
			Transform node = gameObject.transform.FindChild("statusBar");
			if(null == node)
			{
				return StatusBar.addStatusBarTo(gameObject).GetComponent<StatusBar>();
			}
			else
			{
				return node.gameObject.GetComponent<StatusBar>();
			}
		}
	}

    /// <summary>
    /// 获取image大小
    /// </summary>
    /// <returns>The image.</returns>
    public Vector2 viewSize
    {
        get { return null != spineSprite ? spineSprite.viewSize : Vector2.zero; }
    }

    /// <summary>
    /// 获取缩略值
    /// </summary>
    public float scaler
    {
        get { return null != spineSprite ? spineSprite.scale : 1.0f; }
    }

    /// <summary>
    /// 触发发起此角色行动的攻击
    /// </summary>
    /// <param name="eventName"></param>
    public void playAnimationByEvent(string eventName)
    {
        // Any non-empty event name plays the same attack clip, and when that clip ends the daiji
        // loop resumes.
        if (null == eventName || string.Empty == eventName || null == spineSprite)
        {
            return ;
        }
		spineSprite.playAnimation("attack", delegate(string animationName) {
			spineSprite.playAnimation("daiji", true);
			return true;
		});
    }

    /// <summary>
    /// 对方有带来雨效果，角色身上会出现雨珠
    /// </summary>
    /// <param name="rainning">If set to <c>true</c> rainning.</param>
    public void rained(bool rainning = true)
    {
        // Passing false removes the rain node if it is present. Passing true adds it only when it
        // is absent, so repeated calls keep a single effect.
        if (!rainning)
        {
            Transform rain = gameObject.transform.FindChild("xy_bowen");
            if (null != rain)
            {
                GameObject.Destroy(rain.gameObject);
            }
            return;
        }
        if (null != gameObject.transform.FindChild("xy_bowen"))
        {
            return;
        }
        // Each frame plays for 1/24 s, the rate that every effect in this class uses.
        SpriteAnimation anima = SpriteAnimation.create("xy_bowen", "Animations/Rain/", 1 / 24.0f);
        anima.setParent(gameObject.transform);
        anima.localPosition = Vector3.zero;
        anima.loop = true;
        anima.play();
    }
        
    /// <summary>
    /// 角色说话
    /// </summary>
    public void showDialog(string tips)
    {
        // Each call makes a separate floating label, so overlapping calls stack instead of
        // replacing each other.
        GameObject dialogNode = new GameObject("dialog");
        dialogNode.transform.SetParent(gameObject.transform);
		dialogNode.transform.localPosition = Vector3.zero;
		dialogNode.transform.localScale = Vector3.one;

        Text tLabel = dialogNode.AddComponent<Text>();
        tLabel.text = tips;
        tLabel.font = (Font)Resources.GetBuiltinResource(typeof(Font),"Arial.ttf");
        tLabel.alignment = TextAnchor.MiddleCenter;
        tLabel.fontSize = 20;
        tLabel.color = Color.black;

		// The label moves toward an offset of 50 units over 1.2 seconds. The CallFunc in the same
		// Sequence then destroys it, so it only disappears after the move.
		Move action = new Move(1.2f,Vector3.zero + new Vector3(0.0f,50.0f,0.0f),true);
        CallFunc invok = new CallFunc(() =>
		{
			GameObject.DestroyImmediate(dialogNode);
		});
		dialogNode.runAction(new Sequence(action,invok));
    }

    /// <summary>
    /// 装备处理
    /// </summary>
    public void equip(string tips, float timeInterval = 1.0f)
    {
        // Cancelling first restarts the timer. Two calls 0.5 s apart with the default 1.0 interval
        // hide the text at 1.5 s, not at 1.0 s.
        CancelInvoke("unloadEquipment");

        GameObject dialogNode = gameObject.transform.FindChild("Text").gameObject;
        dialogNode.SetActive(true);
        // Moves the existing Text child to sibling index 2, which changes its draw order among its
        // siblings.
        dialogNode.transform.SetSiblingIndex(2);

        Text tLabel = dialogNode.GetComponent<Text>();
        tLabel.text = tips;

        Invoke("unloadEquipment", timeInterval);
    }

    public void unloadEquipment()
    {
        GameObject dialogNode = gameObject.transform.FindChild("Text").gameObject;
        dialogNode.SetActive(false);
    }
        
    //重启影子
    private void resetShadow(int size)
    {
        // The sprite name is built from the role size; for example, size 2 loads zd_role_di2.png
        // from the battle atlas.
        string shadowName = "zd_role_di" + size;

        // An existing shadow only has its sprite swapped, so resetting a role keeps one shadow
        // node.
        if (null != transform.FindChild("shadow"))
        {
            Image shadow_Image = transform.FindChild ("shadow").gameObject.GetComponent<Image> ();
            shadow_Image.sprite = Tools.loadSprite("UI/Battle/ui_battle",shadowName+".png");
            shadow_Image.SetNativeSize ();
            return;
        }

        GameObject shadow = new GameObject("shadow");
        shadow.transform.SetParent(transform);
        shadow.transform.localScale = Vector3.one;
        // A new shadow sits half the view height below the holder's centre.
        shadow.transform.localPosition = new Vector3(0.0f, -1 * viewSize.y * 0.5f, 0.0f);

        Image tImage = shadow.AddComponent<Image>();
        tImage.sprite = Tools.loadSprite("UI/Battle/ui_battle",shadowName+".png");
        tImage.SetNativeSize();
    }
        
    public void dizzy()
    {
        // Dizziness is not stacked: the effect is only created when no tx_xuanyun child exists.
        if (null != gameObject.transform.FindChild("tx_xuanyun"))
        {
			return ;
        }
		SpriteAnimation dizzyEffect = SpriteAnimation.create("tx_xuanyun", "Animations/Dizzy/", 1 / 24.0f);
        dizzyEffect.setParent(gameObject.transform);
        dizzyEffect.loop = true;
        dizzyEffect.play();
		// Placement waits until init has finished. It then puts the effect one view height above
		// the spine's position, converted into this transform's local space.
		dizzyEffect.addInitFinishedCallback (delegate() {
			Vector3 currentPosition = transform.InverseTransformPoint(spineSprite.position);
			dizzyEffect.localPosition = ( currentPosition + new Vector3 (0,viewSize.y,0));
		});       
    }

    public void recoverFromDizzy(bool showSmile)
    {
        Transform dizzy = transform.FindChild("tx_xuanyun");
        if (null != dizzy)
        {
            SpriteAnimation dizzyEffect = dizzy.GetComponent<SpriteAnimation>();
            if (null != dizzyEffect)
            {
                // Instead of being removed at once, the effect stops looping, switches to the
                // jx_xingbao clip and removes itself once that clip finishes.
                dizzyEffect.loop = false;
                dizzyEffect.finishedToRemoved = true;
                dizzyEffect.resetCircle("jx_xingbao", "Animations/Dizzy/");
                if (showSmile)
                {
                    // The optional smile plays at the same spot. It then fades to zero over 1
                    // second and is destroyed by the CallFunc in the sequence.
                    SpriteAnimation smileEffect = SpriteAnimation.create("jx_biaoqing", "Animations/Dizzy/", 1 / 24.0f);
                    smileEffect.setParent(gameObject.transform);
                    smileEffect.localPosition = dizzyEffect.localPosition;

                    smileEffect.play(delegate(){
                        Fade fadeout = new Fade(1.0f,0.0f);
                        CallFunc invoke = new CallFunc(()=>
                            {
                                GameObject.Destroy(smileEffect.gameObject);
                            });
                        smileEffect.gameObject.runAction(new Sequence(fadeout,invoke));
                    });
                }
            }
            else
            {
                // A node without a SpriteAnimation has no clip to play out, so it is destroyed at
                // once.
                GameObject.Destroy(dizzy.gameObject);
            }
        }
    }

    //冰冻
    public void frozen()
    {
        // This is guarded by isFrozen, not by a child lookup, so unFrozen must run before another
        // freeze can show.
        if (isFrozen)
        {
            return ;
        }
        isFrozen = true;

		SpriteAnimation frozenEffect = SpriteAnimation.create("bx_bingkuai", "Animations/Frozen/", 1 / 24.0f);
        frozenEffect.setParent(gameObject.transform);
        frozenEffect.play();
        // The scale depends on role size, which must be 1 to 3 for this index: size 1 gives 0.6,
        // size 2 gives 0.8 and size 3 gives 1.0.
        int[] scales = {60,80,100};
        float scale = scales[spineSprite.role.size - 1] / 100.0f;
		frozenEffect.localScaleWithScale(scale);
		// The ice block is placed half a view height above the spine's position.
		frozenEffect.addInitFinishedCallback(delegate() {
			Vector3 currentPosition = transform.InverseTransformPoint(spineSprite.position);
			frozenEffect.localPosition = ( currentPosition + new Vector3 (0,viewSize.y * 0.5f,0));
		});
    }

    public void unFrozen()
    {
        if (!isFrozen)
        {
            return ;
        }

        // The flag is cleared even when no ice node is found, so a later call to frozen still
        // works.
        isFrozen = false;
		Transform bingkuaiNode = gameObject.transform.FindChild ("bx_bingkuai");
		if (null != bingkuaiNode) {
			SpriteAnimation frozenEffect = bingkuaiNode.GetComponent<SpriteAnimation>();
			if (null != frozenEffect) {
				// The ice plays backwards. When frame 4 is reached, a self-removing melt effect
				// starts, and the ice itself is removed once the reverse play finishes.
				frozenEffect.reversePlaying (delegate(int frameIndex) {
					if (frameIndex == 4) {
						SpriteAnimation rongbingEffect = SpriteAnimation.create ("tx_ronbing", "Animations/Frozen/", 1 / 24.0f);
						rongbingEffect.setParent (gameObject.transform);
						rongbingEffect.finishedToRemoved = true;
						rongbingEffect.play ();
					}
				});
				frozenEffect.finishedToRemoved = true;
			} else {
				GameObject.Destroy(bingkuaiNode.gameObject);
			}
		}
    }

    //晒伤
    public void sunstroke()
    {
        // Only one zs_liuhang node exists at a time, and recoverFromSunstroke removes it by the
        // same name.
        if (null != transform.FindChild("zs_liuhang"))
        {
			return ;
        }
		SpriteAnimation sunstrokeEffect = SpriteAnimation.create("zs_liuhang", "Animations/Sunstroke/", 1 / 24.0f);
        sunstrokeEffect.setParent(gameObject.transform);
        sunstrokeEffect.loop = true;
        sunstrokeEffect.play();
		sunstrokeEffect.addInitFinishedCallback (delegate() {
			Vector3 currentPosition = transform.InverseTransformPoint(spineSprite.position);
			sunstrokeEffect.localPosition = ( currentPosition + new Vector3 (0,viewSize.y,0));
		});     
    }

    public void recoverFromSunstroke()
    {
        if (null != transform.FindChild("zs_liuhang"))
        {
            GameObject.Destroy(transform.FindChild("zs_liuhang").gameObject);
        }
    }
		

    /// <summary>
    /// Called directly, or by name through Invoke from waterFilmEffect. When a film exists, a
    /// self-removing burst plays at the film's world position.
    /// </summary>
    public void stopWaterfilmEffect()
    {
        Transform waterFilm = transform.FindChild("tx_qipao");
        if (null == waterFilm)
        {
            return ;
        }
        SpriteAnimation effect = SpriteAnimation.create("dz_paobao", "Animations/Nail/", 1 / 24.0f);
        effect.setParent(transform);
        effect.position = waterFilm.position;
        effect.finishedToRemoved = true;
        effect.play();

        // Running actions on the film, including its endless wobble, are stopped before the node
        // is destroyed.
        waterFilm.gameObject.stopAllAction();
        GameObject.Destroy(waterFilm.gameObject);
    }

    /// <summary>
    /// A duration of 0 or less leaves the film in place until stopWaterfilmEffect is called.
    /// </summary>
    public void waterFilmEffect(float duration = 0)
    {
        Transform waterFilm = transform.FindChild("tx_qipao");
        if (null != waterFilm)
        {
            // For an existing film, a positive duration reschedules its end from now; zero leaves
            // any pending end as it was.
            if (duration > 0.0f)
            {
                CancelInvoke("stopWaterfilmEffect");
                Invoke("stopWaterfilmEffect", duration);
            }
        }
        else
        {
            GameObject effectObj = new GameObject("tx_qipao");

            Texture2D tx_qipao = Resources.Load("Animations/Nail/tx_qipao",typeof(Texture2D)) as Texture2D;
            RawImage tImage = effectObj.AddComponent<RawImage>();
			tImage.texture = tx_qipao;
			tImage.gameObject.GetComponent<RawImage>().SetNativeSize();
            effectObj.transform.SetParent(transform);
            // Puts the film's top edge at the view height: with a view height of 150 and a
            // 60-pixel texture, its centre sits at y 120.
            effectObj.transform.localPosition = new Vector3(0,viewSize.y - tx_qipao.height * 0.5f,0);
            // Starting at zero scale and zero alpha lets the 0.2 s Spawn grow and fade the film in
            // together.
            effectObj.transform.localScale = Vector3.zero;
            effectObj.setAlpha(0.0f);

            Fade fadein = new Fade (0.2f,1.0f);
            Scale scaleAction = new Scale (0.2f, Vector3.one);

            Scale scaleToForward = new Scale(0.3f,new Vector3(1.0f,0.9f,1.0f));
            Scale scaleToMiddle = new Scale(0.3f,new Vector3(0.9f,1.1f,1.0f));
            Scale scaleToend = new Scale(0.3f,new Vector3(1.0f,1.0f,1.0f));

            // After the intro, the film wobbles in cycles of three 0.3 s scales, each cycle
            // lasting 0.9 s, until stopWaterfilmEffect stops its actions.
            Repeat rep = new Repeat(-1,new Sequence(scaleToForward,scaleToMiddle,scaleToend));
            effectObj.runAction(new Sequence(new Spawn(fadein,scaleAction),rep));
            if (duration > 0)
            {
                Invoke("stopWaterfilmEffect", duration);
            }
        }
    }

    public void recoverFromRolledUp()
    {
        // Only acts when the roll-up effect exists. The actions started by beRolledUp are stopped,
        // then the sprite moves 70 units down and rotates back to zero, undoing the lift and the
        // sway.
        if (null != transform.FindChild("ljf_qishifeng"))
        {
			spineSprite.gameObject.stopAllAction ();
            Move moveup = new Move (0.1f,spineSprite.localPosition - new Vector3(0, 70.0f, 0.0f),true);
			Rotate rotateToNormal = new Rotate (0.08f,Vector3.zero, true);
			spineSprite.gameObject.runAction (new Spawn(moveup, rotateToNormal));//moveToNormal
            GameObject.Destroy(transform.FindChild("ljf_qishifeng").gameObject);
        }
    }

    public void beRolledUp()
    {
        if (null != transform.FindChild("ljf_qishifeng"))
        {
            return ;
        }
        // After the first pass of ljf_qishifeng, the effect switches to the looping
        // ljf_xunhuanfeng clip and gains a looping ljf_yezi child.
        SpriteAnimation rollupEffect = SpriteAnimation.create("ljf_qishifeng", "Animations/Rollup/", 1 / 24.0f);
        rollupEffect.setParent(gameObject.transform);
        rollupEffect.loop = true;
        rollupEffect.play (delegate() {
            rollupEffect.resetCircle("ljf_xunhuanfeng", "Animations/Rollup/");
            SpriteAnimation yeziEffect = SpriteAnimation.create("ljf_yezi", "Animations/Rollup/", 1 / 24.0f);
            yeziEffect.setParent(rollupEffect.transform);
            yeziEffect.loop = true;
            yeziEffect.play();
        });
		rollupEffect.addInitFinishedCallback (delegate() {
			Vector3 currentPosition = transform.InverseTransformPoint(spineSprite.position);
			rollupEffect.localPosition = ( currentPosition + new Vector3 (0,viewSize.y * 0.5f,0));
		});
		// The spine rises 70 units over 0.17 s. It then sways between +4 and -4 degrees in 0.6 s
		// cycles until recoverFromRolledUp stops its actions.
		Move moveup = new Move (0.17f,spineSprite.localPosition + new Vector3(0, 70.0f, 0.0f),true);
        Rotate rotateToleft = new Rotate(0.15f, new Vector3(0.0f, 0.0f, 4.0f), true);
        Rotate rotateToMiddel = new Rotate(0.15f, new Vector3(0.0f, 0.0f, 0.0f), true);
        Rotate rotateToRight = new Rotate(0.15f, new Vector3(0.0f, 0.0f, -4.0f), true);

        Repeat rep = new Repeat(-1, new Sequence(rotateToleft, rotateToMiddel, rotateToRight, rotateToMiddel));
		spineSprite.gameObject.runAction (new Sequence (moveup, rep));
    }

    public void recoverFromPollute()
    {
        if (null != transform.FindChild("tx_wurang"))
        {
            GameObject.Destroy(transform.FindChild("tx_wurang").gameObject);
        }
    }

    public void polluted()
    {
        // Only one tx_wurang node exists per character, and recoverFromPollute removes it.
        if (null != transform.FindChild("tx_wurang"))
        {
            return ;
        }
		SpriteAnimation effect = SpriteAnimation.create("tx_wurang", "Animations/CurseWeather/", 1 / 24.0f);
        effect.setParent(gameObject.transform);
        effect.loop = true;
        effect.play();
		// Mirrors the effect to match the spine's facing at the time of the call.
		effect.flipX = spineSprite.flipX;
		effect.addInitFinishedCallback (delegate() {
			// Places the effect half its own height above the spine's local position, then
			// converts that point to world space.
			Vector3 currentPosition = spineSprite.transform.localPosition + new Vector3 ( 0,effect.size.y * 0.5f,0);
			effect.position = transform.TransformPoint(currentPosition);
		});
    }
		
    public void OnPointerClick(){
		// The event carries explorerIndex, so listeners can tell which character was clicked.
		Event e = new Event (Event.EVENT.CLICK_EXPLORER);
		e.userInfo.Add (this.explorerIndex);
		Director.Instance.Dispatcher.sendEvent (e);
	}
}
