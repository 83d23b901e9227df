/*
 * Controls the teahouse screen where explorers are recruited, with one scroll page per role,
 * recruit and refresh buttons with prices, and three currency labels. Start wires up the UI, fills
 * the pages from the teahouse's role list and asks it to update its cache. Later changes arrive as
 * dispatcher events and are applied to pages and labels. A page change shows the role at the new
 * page index, so page order has to match the teahouse's role order. Button clicks compare the
 * price with the actor's money before sending a request.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;
using System.Collections.Generic;

public class TeahouseScene : SceneController {

	private PELVABEX.ScrollRect pageView;
	private IconAndNumber refreshScript;
	private IconAndNumber recruitScript;
	private GameObject refreshBtn;
	private GameObject recruitBtn;

	public override void Start () {
		base.Start ();

		refreshBtn = transform.FindChild ("RefreshButton").gameObject;
		refreshScript = refreshBtn.transform.FindChild ("IconAndNumber").gameObject.GetComponent<IconAndNumber> ();
		recruitBtn = transform.FindChild ("RecruitButton").gameObject;
		recruitScript = recruitBtn.transform.FindChild ("IconAndNumber").gameObject.GetComponent<IconAndNumber> ();
		updateRefreshInfo (teahouse().refreshCurrencyType, teahouse().refreshPrice);
		updateMoney ();

		pageView = transform.FindChild ("PageView").gameObject.GetComponent<PELVABEX.ScrollRect> ();
		pageView.addPageViewChangedListener (this.onPageViewChanged);

		List<Explorer> roles = teahouse().allRoles;
		for (int i = 0; i < roles.Count; i++) {
			pageView.insertPageContent (createNewPage(roles[i]), -1);
		}
		Director.Instance.Center.teahouse.updateCahce ();
	}

	private void onPageViewChanged(int pageIndex, int prePageIndex) {
		Explorer role = teahouse().roleByIndex(pageIndex);
		updateRoleInfo (role);
	}

	protected Teahouse teahouse() {
		return Director.Instance.Center.teahouse;
	}

	protected Actor actor() {
		return Director.Instance.Center.actor;
	}

	private void OnEnable() {
		dispatcher.addEventListeners (eventHandle, Event.EVENT.LOGIN, Event.EVENT.TEAHOUSE_UPDATE, Event.EVENT.TEAHOUSE_UPDATE_INFO, Event.EVENT.ACTOR_UPDATE_MONEY);
	}

	public override void eventHandle (Event e) {
		switch (e.name) {
		case Event.EVENT.LOGIN:
			Director.Instance.Center.actor.updateCahce ();
			Director.Instance.Center.teahouse.updateCahce ();
			updateMoney();
			break;
		
		case Event.EVENT.TEAHOUSE_UPDATE:
			// userInfo[0] holds the roles to remove and userInfo[1] the roles to add. Pages are
			// found by the "role" + tavernid name given in createNewPage, and new pages are
			// appended at the end.
			List<Explorer> removedRoles = e.userInfo [0] as List<Explorer>;
			foreach(Explorer item in removedRoles) {
			 	pageView.removePageByName("role" + item.tavernid.ToString());
			}
			List<Explorer> addedRoles = e.userInfo [1] as List<Explorer>;
			for (int i = 0; i < addedRoles.Count; i++) {
				pageView.insertPageContent (createNewPage(addedRoles[i]), -1);
			}
			break;

		case Event.EVENT.TEAHOUSE_UPDATE_INFO:
			// Here userInfo[0] is the price and userInfo[1] the currency type name, the reverse of
			// updateRefreshInfo's parameter order.
			updateRefreshInfo (e.userInfo[1] as string, (e.userInfo[0]).toFloat ());
			break;

		case Event.EVENT.ACTOR_UPDATE_MONEY:
			updateMoney((Actor.MONEY)e.userInfo[0]);
			break;
		default:
			break;
		}
	}

	private void updateRoleInfo(Explorer role) {
		if (null == role) {
			return;
		}
		recruitBtn.GetComponent<Button> ().interactable = !role.isSold;
		recruitScript.updateIcon (Goods.iconByType(role.currencyType), 0.8f);
		recruitScript.updateText (role.price);

		GameObject infoPanel = transform.FindChild ("infoPanel").gameObject;
		infoPanel.transform.FindChild ("name").GetComponent<Text> ().text = role.roleName;
		infoPanel.transform.FindChild ("size").GetComponent<Text> ().text = role.size.ToString ();
		infoPanel.transform.FindChild ("power").GetComponent<Text> ().text = role.strength.ToString ();
		infoPanel.transform.FindChild ("time").GetComponent<Text> ().text = role.unlocktime.ToString ();
	}

	private void updateRefreshInfo(string currencyType, float price) {
		refreshScript.updateIcon (Goods.iconByType (currencyType), 0.5f);
		refreshScript.updateText ((int)price);
	}

	/// <summary>
	/// NONE refreshes all three labels. Any other key updates only its own label and must be one of
	/// the three keys in names, or the lookup throws.
	/// </summary>
	protected void updateMoney(Actor.MONEY key = Actor.MONEY.NONE) {
		Actor act = actor ();

		Dictionary<Actor.MONEY, string> names = new Dictionary<Actor.MONEY, string> (){
			{Actor.MONEY.COIN, "demonMoney"},
			{Actor.MONEY.GAS, "gasMoney"},
			{Actor.MONEY.PELVABEX, "pelvabexMoney"},
		};

		Transform tranCurrency = transform.FindChild ("Currency");
		if (key != Actor.MONEY.NONE) {
			tranCurrency.FindChild (names[key]).gameObject.GetComponent<IconAndNumber> ().updateText (act.money (key));
		} else {
			foreach (Actor.MONEY item in names.Keys) {
				tranCurrency.FindChild (names[item]).gameObject.GetComponent<IconAndNumber> ().updateText (act.money (item));
			}
		}
		return;
	}

	private GameObject createNewPage(Explorer role) {
		GameObject node = new GameObject ("role" + role.tavernid.ToString());
		RectTransform rectTran = node.AddComponent <RectTransform>();
		rectTran.sizeDelta = pageView.viewPointSize;

		SpineSprite spine = SpineSprite.create (role.spineName, 1.0f, node.transform);
		spine.nodeName = "spine";
		spine.playAnimation ("daiji", true);
		spine.pivot = new Vector2 (0.5f, 0);
		// With pivot (0.5, 0), the sprite's bottom middle sits at minus half the page height,
		// which is the page's lower edge for a RectTransform with the default centred pivot.
		spine.localPosition = new Vector3 (0, -1 * rectTran.sizeDelta.y * 0.5f, 0);
		// Refreshes the info panel for whichever page is current, which is not necessarily the
		// page just built.
		updateRoleInfo (teahouse().roleByIndex(pageView.currentPage));
		return node;
	}

	public void onClick(Button sender) {
		switch (sender.name) {
		case "RecruitButton":
			// The page index serves as the role index for both the lookup and the recruit request.
			int index = pageView.currentPage;
			Explorer role = teahouse().roleByIndex(index);
			// Recruiting is silently ignored when the role is missing, already sold, or costs more
			// than the actor holds in its currency.
			if (null == role) {
				return;
			}

			if (role.isSold) {
				return;
			}

			if (role.price > actor().money(role.currencyType)) {
				return;
			}
			teahouse().sendRequestRecruitExplorer(index);
			break;

		case "RefreshButton":
			Teahouse house = this.teahouse ();
			// Refreshing likewise does nothing unless the actor can pay the teahouse's current
			// refresh price in its currency.
			if (house.refreshPrice > actor().money(house.refreshCurrencyType)) {
				return;
			}

			house.requestRefresh();
			break;
		case "BackButton":
			Director.Instance.popScene ();
			break;
		}
	}
}
