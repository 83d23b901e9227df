/*
 * Draws explorer data in three Unity UI components: a grid cell, a detail popup and a
 * burst-of-icons animation. ExplorerPanel fills a scroll grid cell from an Explorer's name, unlock
 * time, strength, team size and cards. If the role's didGet flag is false, every image in the cell
 * gets a grey material and the button is disabled. ExplorerPanelInTeam builds a popup for one
 * explorer with a looping spine figure, a shadow and card panels, and it destroys itself when
 * closed, when the player taps outside its background, or when the explorer is added. IconsEffect
 * spawns a number of icons that scatter, flip and fly to a target, and it calls back once per
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using PELVABEX;

using UnityEngine.Events;

/// <summary>
/// Grid cell whose state is only the role field. create or resetRole stores the role, reset redraws
/// every child from it, and reused clears it so that isEmpty reports true.
/// </summary>
public class ExplorerPanel: ScrollGridCell
{
	private Explorer role;
	/// <summary>
	/// Set through onClicked and read only when the button is clicked, so it can be set before or
	/// after reset. Receives this cell's index.
	/// </summary>
	IDelegate.callback_index callback;

	/// <summary>
	/// Instantiates the ExplorerPanel prefab and stores the role without drawing it. A null role
	/// gives a cell that reset hides.
	/// </summary>
	public static ExplorerPanel create(Explorer role = null)
	{
		GameObject node = Tools.createPrefab ("NewUI/ExplorerPanel", "ExplorerPanel", null);
		ExplorerPanel panel = node.GetComponent<ExplorerPanel> ();
		panel.resetRole (role);
		return panel;
	}

	public Explorer getRole()
	{
		return this.role;
	}

	/// <summary>
	/// Only stores the role. Nothing changes on screen until reset runs.
	/// </summary>
	public void resetRole(Explorer role)
	{
		this.role = role;
	}

	public override void reused()
	{
		this.role = null;
	}

	public override bool isEmpty()
	{
		return null == this.role;
	}

	public void onClicked(IDelegate.callback_index finished)
	{
		this.callback = finished;
	}

	/// <summary>
	/// A null role hides the content and returns. Otherwise all seven children are switched back on
	/// first, because an earlier hidden call may have turned them off.
	/// </summary>
	public override void reset()
	{
		if (null == role) {
			this.hidden ();
			return;
		} 

		foreach (string child in new string[] { "title", "timeValue", "powerValue", "teamSizeIcons", "cardsPanel", "explorer", "Button" }) {
			this.transform.FindChild (child).gameObject.SetActive (true);
		}

		// Owned roles get a null material, which means default rendering. Unowned roles get the
		// grey shader, and that same material is applied to every image below.
		Material grayMaterial = role.didGet?null:Resources.Load ("UI/Shader/GreyShader", typeof(Material)) as Material;

		this.transform.GetComponent<Image> ().material = grayMaterial;
		this.transform.FindChild ("title").GetComponent<Text> ().text = role.roleName;
		// For example, an unlocktime of 30 displays as "30's".
		this.transform.FindChild ("timeValue").GetComponent<Text> ().text = role.unlocktime.ToString() + "'s";
		this.transform.FindChild ("powerValue").GetComponent<Text> ().text = role.strength.ToString ();

		//team size
		Transform sizeRoot = this.transform.FindChild ("teamSizeIcons");
		// Old icons are removed first so that repeated resets don't stack duplicates. A size of 3
		// then yields icon-0 to icon-2.
		GameObjectExtension.removeAllChild (sizeRoot.gameObject);

		for (int i= 0; i < role.size; i++) {
			GameObject icon = new GameObject ("icon-" + i.ToString ());
			var image = icon.AddComponent<Image> ();
			image.sprite = Tools.loadSprite ("UI/Common/ui_common", "ty_role_tige.png");
			icon.transform.SetParent (sizeRoot);
			icon.transform.localScale = Vector3.one;
			image.material = grayMaterial;
		}
			
		Sprite iconSprite = Resources.Load (role.iconName (), typeof(Sprite)) as Sprite;
		Image img = this.transform.FindChild ("explorer").FindChild ("icon").GetComponent<Image> ();
		img.sprite = iconSprite;
		img.material = grayMaterial;

		Transform cardsPanel = this.transform.FindChild ("cardsPanel");
		GameObjectExtension.removeAllChild (cardsPanel.gameObject);

		//绑定卡牌
		GameObject prefab = Resources.Load ("Prefabs/NewUI/CardSlot", typeof(GameObject)) as GameObject;
		// If the CardSlot prefab fails to load, the panel stays empty because it was already
		// cleared.
		if (null != prefab) {
			role.cards.ForEach(delegate(Card item) {
				GameObject card = GameObject.Instantiate (prefab);
				Image image = card.transform.FindChild("icon").GetComponent<Image>();
				image.sprite = Tools.loadSprite("UI/Card/ui_cards", item.icon + ".png");
				card.transform.SetParent (cardsPanel);
				card.transform.localScale = Vector3.one;
				image.material = grayMaterial;
			});
		}

		Button btn = this.transform.FindChild ("Button").GetComponent<Button> ();
		btn.GetComponent<Image> ().material = grayMaterial; 

		// Listeners are cleared before one is added, so repeated resets of an owned role leave a
		// single handler.
		btn.interactable = role.didGet;
		if(role.didGet)
		{
			btn.onClick.RemoveAllListeners ();
			btn.onClick.AddListener (delegate{
				if(null != callback){
					callback(this.index);
				}
			});
		}
	}

	/// <summary>
	/// Adds a click handler that shows a tip with the card's name at the button's local position
	/// and sets the tip's text to size 28 when a tip node comes back.
	/// </summary>
	private void showCardInfoTip(Button btn, Card item)
	{
		btn.onClick.AddListener (delegate {
			Vector3 offset = btn.transform.localPosition;
			Transform node = Tools.showTips(item.name, this.transform,offset, true);
			if(null != node)
			{
				node.GetComponentInChildren<Text>().fontSize = 28;
			}
		});
	}

	/// <summary>
	/// Switches off the same seven children that reset switches back on.
	/// </summary>
	private void hidden()
	{
		this.transform.FindChild ("title").gameObject.SetActive (false);
		this.transform.FindChild ("timeValue").gameObject.SetActive (false);
		this.transform.FindChild ("powerValue").gameObject.SetActive (false);
		Transform sizeRoot = this.transform.FindChild ("teamSizeIcons");
		sizeRoot.gameObject.SetActive (false);
		this.transform.FindChild ("cardsPanel").gameObject.SetActive (false);
		this.transform.FindChild ("explorer").gameObject.SetActive (false);
		this.transform.FindChild ("Button").gameObject.SetActive (false);
	}

	/// <summary>
	/// Four 0.02-second rotate steps at z values 2, 0, -2 and 0, repeated three times, about 0.24
	/// seconds in total.
	/// </summary>
	public void shake()
	{
		var left = new Rotate(0.02f,new Vector3(0,0,2), false);
		var mid = new Rotate(0.02f,new Vector3(0,0,0), false);
		var right = new Rotate(0.02f,new Vector3(0,0,-2), false);
		var seq = new Sequence (new PELVABEX.Action[]{ left, mid, right, mid });
		gameObject.runAction (new Repeat(3, seq));
	}
}

/// <summary>
/// Popup showing one explorer in detail. The role must be set through create, because Start and
/// addTeamAddedListener both read it.
/// </summary>
public class ExplorerPanelInTeam : MonoBehaviour
{
	private Explorer role;

	/// <summary>
	/// Assigns the role before Start runs, so the reset called from Start already sees it.
	/// </summary>
	public static ExplorerPanelInTeam create(Explorer role, Transform parent)
	{
		GameObject node = Tools.createPrefab ("NewUI/ExplorerPanelInTeam", "ExplorerPanelInTeam", null);
		ExplorerPanelInTeam panel = node.GetComponent<ExplorerPanelInTeam> ();
		panel.role = role;
		panel.transform.SetParent (parent);
		panel.transform.localScale = Vector3.one;
		panel.transform.localPosition = Vector3.zero;
		return panel;
	}

	// Use this for initialization
	void Start () 
	{
		// The close button destroys the whole popup.
		this.transform.FindChild ("closed").GetComponent<Button> ().onClick.AddListener(delegate{
			GameObject.Destroy(this.gameObject);
		});


		// A tap whose point falls outside the background node dismisses the popup, and a tap
		// inside keeps it open.
		this.transform.GetComponent<Mark>().onClicked = delegate(Vector3 offset) {
			GameObject background = this.transform.FindChild("background").gameObject;
			if(!GameObjectExtension.containsPoint(background, offset)){
				GameObject.Destroy(this.gameObject);
			}
		};

		reset ();
	}

	/// <summary>
	/// Does nothing if the role is null. For an unowned role the button is disabled and gets no
	/// handler. Otherwise a click runs the callback and then destroys the popup.
	/// </summary>
	public void addTeamAddedListener(IDelegate.callback_0 call)
	{
		if (null == this.role) {
			return;
		}

		Button btn = this.transform.FindChild ("addToTeam").GetComponent<Button> ();
		btn.interactable = role.didGet;
		if(role.didGet)
		{
			btn.onClick.AddListener (delegate {
				if(null != call){
					call();
				}
				GameObject.Destroy(gameObject);
			});
		}
	}

	/// <summary>
	/// Builds all popup content once. A null role leaves the prefab as loaded.
	/// </summary>
	private void reset()
	{
		if (null == role) {
			return;
		}

		this.transform.FindChild ("name").GetComponent<Text>().text = role.roleName;
		this.transform.FindChild ("description").GetComponent<Text>().text = role.desc;

		// Spine at 0.6 scale plays "daiji" in a loop. The bottom-centre pivot puts its feet at the
		// set position.
		SpineSprite node = SpineSprite.create (role.spineName, 0.6f, transform);
		node.nodeName = "role";
		node.playAnimation ("daiji", true);
		node.localPosition = new Vector3 (-152, 107.23f, 0);
		node.gameObject.GetComponent<RectTransform> ().pivot = new Vector2 (.5f, .0f);

		// The floor sprite is chosen by team size, for example size 2 gives zd_role_di2.png.
		String floor = "zd_role_di" + role.size;

		GameObject shadownode = new GameObject( "shadow");
		shadownode.transform.SetParent (node.transform);
		// The shadow is a child of the 0.6-scaled spine, so dividing by 0.6 cancels that scale. A
		// viewSize.y of 120 places it 100 local units down.
		shadownode.transform.localScale = Vector3.one / 0.6f;
		shadownode.transform.localPosition = new Vector3 (0, -1 * node.viewSize.y * 0.5f / 0.6f, 0);
		Image shadowImage = shadownode.AddComponent<Image> ();
		shadowImage.sprite = Tools.loadSprite ("UI/Battle/ui_battle", floor + ".png");
		shadowImage.SetNativeSize ();


		//right info panel
		Transform rightPanel = this.transform.FindChild ("rightInfoPanel");
		Transform sizeRoot = rightPanel.FindChild ("teamSizeIcons");
		GameObjectExtension.removeAllChild (sizeRoot.gameObject);

		// Unlike the grid cell, these icons get no grey material.
		for (int i= 0; i < role.size; i++) {
			GameObject icon = new GameObject ("icon-" + i.ToString ());
			var image = icon.AddComponent<Image> ();
			image.sprite = Tools.loadSprite ("UI/Common/ui_common", "ty_role_tige.png");
			icon.transform.SetParent (sizeRoot);
			icon.transform.localScale = Vector3.one;
		}

		rightPanel.FindChild ("timeValue").GetComponent<Text> ().text = role.unlocktime.ToString() + "'s";
		rightPanel.FindChild ("powerValue").GetComponent<Text> ().text = role.strength.ToString ();

		//绑定卡牌
		Transform cardsPanel = this.transform.FindChild ("cardsPanel").FindChild("cards");
		// Cleared before refilling so that no stale cards remain.
		GameObjectExtension.removeAllChild (cardsPanel.gameObject);

		//绑定卡牌
		GameObject prefab = Resources.Load ("Prefabs/NewUI/CardPanelInTeam", typeof(GameObject)) as GameObject;
		if (null != prefab) {
			role.cards.ForEach(delegate(Card item) {

				GameObject card = GameObject.Instantiate (prefab);
				if(null != card)
				{
					card.transform.SetParent (cardsPanel);
					card.transform.localScale = Vector3.one;

					this.initCardPanelInfo(card.transform, item);
				}
			});
		}
	}

	/// <summary>
	/// Fills one card panel. Each panel is a new instance, so the 70% font shrink (for example 30
	/// to 21) applies only once.
	/// </summary>
	private void initCardPanelInfo(Transform panel, Card item)
	{
		if (null == panel || null == item) {
			return;
		}

		panel.FindChild ("name").GetComponent<Text> ().text = item.name;
		Text text = panel.FindChild ("description").GetComponent<Text> ();
		text.text = item.description;
		text.fontSize = (int)(text.fontSize * 0.7f);

		Image icon = panel.FindChild ("iconBack").FindChild("icon").GetComponent<Image> ();
		icon.sprite = Tools.loadSprite ("UI/Card/ui_cards", item.icon + ".png");
		icon.SetNativeSize ();
	}
}

/// <summary>
/// burstInit must be called before Start. Otherwise total stays 0 and burstPlay returns without
/// drawing anything.
/// </summary>
public class IconsEffect: MonoBehaviour
{
	private int total;
	private string iconPath;
	private Vector3 burstPoint;
	private Vector3 toOffset;
	private IDelegate.callback_0 callback;

	public void burstInit(int total, string iconPath, Vector3 burstPoint, Vector3 toOffset, IDelegate.callback_0 callback)
	{
		this.total = total;
		this.iconPath = iconPath;
		this.burstPoint = burstPoint;
		this.toOffset = toOffset;
		this.callback = callback;
	}

	// Use this for initialization
	void Start () {
		burstPlay();
	}

	/// <summary>
	/// Returns without any effect when total is not positive or the icon path is null or empty.
	/// </summary>
	private void burstPlay()
	{
		if (total <= 0 || null == iconPath || string.Empty == iconPath) {
			return;
		}

		// A local shared by every icon's finished closure. Each finish decrements it, and the last
		// one destroys this component while leaving the game object in place.
		int count = total;
		for (int i = 0; i < total; i++) {

			GameObject iconNode = new GameObject("icon");
			RawImage image = iconNode.AddComponent<RawImage>();
			image.texture = Resources.Load (iconPath, typeof(Texture2D)) as Texture2D;
			image.SetNativeSize ();

			iconNode.transform.SetParent (this.transform);
			iconNode.transform.localScale = Vector3.one;
			iconNode.transform.position = burstPoint;
			// Starts transparent so the fade in appear can bring the icon in.
			iconNode.setAlpha (0);

			// A random value of 3, for example, gives a 0.3-second delay, which staggers the
			// icons.
			Delay delay = new Delay (Tools.random(1, 8) / 10f);
			Fade fade = new Fade (1.4f, 1);

			//move
			int x = Tools.random (-100, 100);
			int y = Tools.random (-100, 100);
			// Scatter target lies up to 100 units off the start point on each axis.
			Move scatter = new Move (1.4f, iconNode.transform.localPosition + new Vector3 (x, y, 0), true);
			// Fade and eased scatter run together over 1.4 seconds.
			Spawn appear = new Spawn (new PELVABEX.Action[]{fade, new EaseExponentialOut (scatter)});

			//rotate
			Rotate flip = new Rotate (0.2f, new Vector3 (0, 180, 0), true);

			Move flyToTarget = new Move (0.5f, toOffset, false);

			// Runs the callback once per icon, so a total of 5 produces 5 calls.
			CallFunc finished = new CallFunc (delegate() {
				if(null != callback){
					callback();
				}
				Destroy(iconNode);
				count --;
				if(count <=0){
					Destroy(this);
				}
			});

			// Per-icon timeline: random delay, then a 1.4-second appear, a 0.2-second flip, a
			// 0.5-second eased flight and finally the cleanup.
			var seq = new Sequence (new PELVABEX.Action[]{ delay, appear, flip, new EaseExponentialIn(flyToTarget),finished });
			iconNode.runAction (seq);
		}
	}
}
