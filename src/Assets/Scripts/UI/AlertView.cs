/*
 * Builds modal alert dialogs from prefabs and reports button presses through a single callback. A
 * caller uses create, which loads the prefab for the chosen TYPE and stores the callback and type
 * on that prefab's AlertView. Start then plays the open sound and wires every button. The
 * type-specific setters resetResourcesIcon, rechargeInfoUpdate and alertDidGetPack return early
 * unless the stored type matches, so they only have an effect after create has set that type.
 * Layout changes on the MOOD dialog run as eased one-second moves.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class AlertView : MonoBehaviour
{
	/// <summary>
	/// Receives the pressed button's number and the dialog itself. The number comes from the
	/// button's "btn-N" name, or is 2 for a tap outside the recharge background.
	/// </summary>
	public delegate void alertViewCallback(int index, AlertView view);

	public enum TYPE {
		SURE,//确定
		SURE_CANCLE,//确定，取消
		MOOD,//心情提示
		RESOURCES,//资源回收提示
		GAS,//体验值回收提示
		RECHARGE,//充值提示
	}

	private alertViewCallback callback;
	private TYPE type;

	/// <summary>
	/// Shorthand that keeps the default node name "alertView".
	/// </summary>
	public static AlertView create(TYPE type, Transform parent, alertViewCallback callback)
	{
		return AlertView.create(type, parent, "alertView", callback);
	}

	public static AlertView create(TYPE type, Transform parent, string nodeName = "alertView", alertViewCallback callback = null)
	{
		// SURE, and any type not matched below, uses the plain confirm prefab.
		string prefabName = "AlertViewSure";
		if(type == TYPE.SURE_CANCLE){
			prefabName = "AlertViewSureCancel";
		}else if(type == TYPE.GAS){
			prefabName = "AlertViewGas";
		}else if(type == TYPE.MOOD){
			prefabName = "AlertViewMood";
		}else if(type == TYPE.RESOURCES){
			prefabName = "AlertViewResources";
		}else if(type == TYPE.RECHARGE){
			prefabName = "AlertViewRecharge";
		}
		GameObject alertNode = Tools.createPrefab("NewUI/" + prefabName, nodeName, parent);
		AlertView alert = alertNode.GetComponent<AlertView>();
		// Listeners read callback at click time, so setting it here after instantiation is enough.
		alert.callback = callback;
		alert.type = type;
		return alert;
	}

	void Start ()
	{
		SoundManager.instance.playSound(AppConfig.SOUND_SHOW_ALERTVIEW, false);
		this.initListeners();
	}

	/// <summary>
	/// Runs whenever the dialog is disabled, which includes being destroyed, so the close sound
	/// plays on every close path.
	/// </summary>
	void OnDisable()
	{
		SoundManager.instance.playSound(AppConfig.SOUND_CLOSE_ALERTVIEW, false);
	}

	public void resetContent(string content)
	{
		transform.FindChild("content").GetComponent<Text>().text = content;
	}

	public void resetResourcesIcon(string iconPath)
	{
		// Only the resources prefab has a resourcesIcon child.
		if (TYPE.RESOURCES != this.type) {
			return;
		}

		var icon = transform.FindChild("resourcesIcon").GetComponent<RawImage>();
		if (null != icon) {
			icon.texture = Resources.Load(iconPath, typeof (Texture2D)) as Texture2D;
			// Resizes the image to the loaded texture's pixel size.
			icon.SetNativeSize();
		}
	}

	public void rechargeInfoUpdate(RechargeInfo info)
	{
		if (TYPE.RECHARGE != this.type) {
			return;
		}

		//奖励更新
		transform.FindChild("value").GetComponent<Text>().text = Localization.value("获得") + info.name;

		//按钮更新
		var btnsPanel = transform.FindChild("buttonsPanel");
		// The first button carries the price. Its IconAndNumber child shows either a currency icon
		// with an amount or plain text.
		var btn = btnsPanel.FindChild("btn-1").GetComponent<Button>();
		var icon = btn.transform.GetComponentInChildren<IconAndNumber>();
		// For APPLE_MONEY the currency icon is hidden and the price is shown as text after a yuan
		// sign, so price 6 becomes "￥6".
		if ("APPLE_MONEY" == info.currencyType) {
			//商品价格是人民币的话、隐藏货币类型ICON、仅显示人民币金额
			icon.hideIconAndShowText("￥" + info.price);
		}
		else {
			icon.updateIcon(Goods.iconByType(info.currencyType), 1f);
			icon.updateText(info.price.ToString(), false);
		}

		//内容更新
		transform.FindChild("content").GetComponent<Text>().text = string.Format("{1}{0}？", info.name, Localization.value("购买"));

		//遮罩事件
		transform.GetComponent<Mark>().onClicked = (offset)=>{
			// With no callback the tap is ignored and the dialog stays open.
			if (null != callback) {
				GameObject bg = transform.FindChild("background").gameObject;
				// Only taps outside the background panel count as a dismissal, and they are
				// reported as index 2.
				if (!bg.containsPoint(offset)) {
					//关闭界面
					callback.Invoke(2, this);
				}
			}
		};
	}

	public void resetButtonsEnable(bool enable)
	{
		var btnsPanel = transform.FindChild("buttonsPanel");
		// Only direct children of buttonsPanel are touched, and children without a Button are
		// skipped.
		foreach (Transform child in btnsPanel) {
			var btn = child.GetComponent<Button>();
			if (null != btn) {
				btn.interactable = enable;
			}
		}
	}

	private void initListeners()
	{
		var btnsPanel = transform.FindChild("buttonsPanel");
		for (int i=0; i<btnsPanel.childCount; ++i) {
			
			// Each iteration declares its own child and btn, so every listener reads the name of
			// the button it belongs to.
			var child = btnsPanel.GetChild(i);
			var btn = child.GetComponent<Button>();
			if (null == btn) {
				continue;
			}

			btn.onClick.AddListener(()=>{
				SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK, false);
				// Trimming the characters b, t, n and - from both ends turns "btn-1" into "1",
				// giving index 1.
				int index = Mathf.FloorToInt(btn.name.Trim("btn-".ToCharArray()).toInt());
				// A supplied callback takes over all handling, including closing. Without one,
				// only button 1 closes the dialog and the other buttons do nothing.
				if (null != this.callback) {
					this.callback(index, this);
				}
				else if (1 == index) {
					Destroy(this.gameObject);
				}
			});

		}

		//closedBtn
		if (null != this.transform.FindChild("closedBtn")) {
			// The optional close button destroys the dialog directly and does not notify the
			// callback.
			this.transform.FindChild("closedBtn").GetComponent<Button>().onClick.AddListener(()=>{
				Destroy(this.gameObject);
			});
		}
	}

	public void alertDidGetPack(PackInfo info)
	{
		// A null pack is ignored.
		if (null == info) {
			return;
		}

		if (this.type == TYPE.MOOD)	//心情回收提示界面
		{
			this.updateMoodLayoutByPack(info);
		}
	}

	/// <summary>
	/// Slides the icon backdrop, both buttons and the reset backdrop to the pack layout.
	/// resetMoodLayout moves the same four nodes to their default targets.
	/// </summary>
	private void updateMoodLayoutByPack(PackInfo info)
	{
		GameObject node;

		node = transform.FindChild("iconBack").gameObject;
		nodeMove(node, new Vector3(-7, 131, 0));

		node = transform.FindChild("buttonsPanel").FindChild("btn-1").gameObject;
		nodeMove(node, new Vector3(200, -191, 0));

		node = transform.FindChild("buttonsPanel").FindChild("btn-2").gameObject;
		nodeMove(node, new Vector3(0, -36, 0));

		node = transform.FindChild("resetBack").gameObject;
		nodeMove(node, new Vector3(0, -194, 0));
	}

	private void nodeMove(GameObject node, Vector3 toOffset)
	{
		float animationDuration = 1.0f;
		// Each move lasts one second and is wrapped in an exponential ease-out, so it starts fast
		// and settles slowly.
		Move move = new Move(animationDuration, toOffset, true);
		node.runAction(new EaseExponentialOut(move));
	}

	/// <summary>
	/// These are the default layout targets, for example y 1 for the icon backdrop instead of 131.
	/// </summary>
	private void resetMoodLayout()
	{
		GameObject node;

		node = transform.FindChild("iconBack").gameObject;
		nodeMove(node, new Vector3(-7, 1, 0));

		node = transform.FindChild("buttonsPanel").FindChild("btn-1").gameObject;
		nodeMove(node, new Vector3(202, -410, 0));

		node = transform.FindChild("buttonsPanel").FindChild("btn-2").gameObject;
		nodeMove(node, new Vector3(0, -193, 0));

		node = transform.FindChild("resetBack").gameObject;
		nodeMove(node, new Vector3(0, -409, 0));
	}
}
