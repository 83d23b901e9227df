/*
 * Team-building screen: a one-column grid lists owned explorers first and unobtained ones after,
 * and a team layer shows a Spine figure per member. Adding goes through the actor's team; on
 * success the explorer moves from the grid list to the team layer, on refusal the size icons
 * shake. Clicking a figure asks the team to remove it and puts the explorer back at the head of
 * the list. teamSize sums member sizes and drives up to five size icons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;

using UnityEngine;
using UnityEngine.UI;
using PELVABEX;


public class TeamView : MonoBehaviour, ScrollGridDelegate {
	/// <summary>
	/// Owned explorers outside the team; grid indices 0..list.Count-1.
	/// </summary>
	private List<Explorer> list;
	/// <summary>
	/// Unobtained explorers, shown after list in the grid.
	/// </summary>
	private List<Explorer> listNotGet;
	private List<SpineSprite> teamMembers;
	private int teamSize;
	public ScrollGridView scrollView;
	public GameObject teamLayer;
	
	void Start () {
		teamSize = 0;
		list = knapsack.copyAllExplorers;
		listNotGet = knapsack.explorersNotHas;
		teamMembers = new List<SpineSprite>();
		scrollView.sDelegate = this;
		scrollView.enableSelected = false;
        // The coroutine reloads the grid, waits a frame, then builds member figures.
        StartCoroutine(initData());
		//遍历探险者列表
		var explorerCount = list.Count + actor.team.teamMembers.Count;
		transform.FindChild("infoValue").GetComponent<Text>().text = string.Format("{0}/{1}", explorerCount, 15);
		//卡牌按钮
		var cardButton = transform.FindChild("Button");
		cardButton.GetComponentInChildren<Text>().text = actor.team.totalCards.ToString();
		cardButton.GetComponent<Button>().onClick.AddListener(()=>{
			showCardsInTeam();
		});
	}
	
	
	public virtual IEnumerator initData () {
		scrollView.reload(false);
		yield return null;
		//遍历团队
		var members = Director.Instance.Center.actor.team.copyTeamMembers;
        foreach (var role in members) {
            addTeamSpine(role);
		}
        yield return null;
	}
	
	private TeamKnapsack knapsack {
		get {
			return Director.Instance.Center.teamKnapsack;
		}
	}
	
	private Actor actor {
		get {
			return Director.Instance.Center.actor;
		}
	}
	
	//调整团队布局组件的大小
	private void resizeTeamLayer() {
		var columns = teamMembers.Count;
		// A single member uses three columns so its cell is not stretched across the whole layer;
		// e.g. width 600 gives cells of 200 for one member and 300 for two.
		if(columns == 1) columns = 3;
		var cellWidth = teamLayer.GetComponent<RectTransform>().sizeDelta.x / columns;
		var layout = teamLayer.GetComponent<GridLayoutGroup>();
		layout.cellSize = new Vector2(cellWidth, layout.cellSize.y);
	}
	
	//调整体格图标效果
	private void refreshSizeIcons() {
		var icons = transform.FindChild("teamSizeIcons");
		// Icons are named icon-1..icon-5; icon i shows while i <= teamSize, e.g. teamSize 3 shows
		// the first three, and missing icons are skipped.
		for(var i=1;i <= 5;i++) {
			var sizeIcon = icons.FindChild("icon-" + i);
			if(null == sizeIcon) continue;
			sizeIcon.gameObject.SetActive(i <= teamSize);
		}
	}
	
	private void shakeSizeIcons() {
		var icons = transform.FindChild("teamSizeIcons");
		foreach(Transform child in icons) {
			// Each icon rocks to +5°, 0, −5°, 0 in 0.02 s steps, repeated three times.
			var r1 = new Rotate(0.02f, new Vector3(0, 0, 5), false);
			var r2 = new Rotate(0.02f, new Vector3(0, 0, 0), false);
			var r3 = new Rotate(0.02f, new Vector3(0, 0, -5), false);
			var seq = new Sequence(new PELVABEX.Action[]{r1, r2, r3, r2});
			child.gameObject.runAction(new Repeat(3, seq));
		}
	}
	
	//刷新团队卡牌数量
	private void updateCardsNumberInTeam() {
		var button = transform.FindChild("Button");
		button.GetComponentInChildren<Text>().text = actor.team.totalCards.ToString();
	}
	
	//显示团队卡牌
	private void showCardsInTeam() {
		// Only one cards panel is opened at a time.
		if(null != transform.FindChild("cardsInTeam")) return;
		Tools.createPrefab("NewUI/CardsInTeam", "cardsInTeam", transform);
	}
	
	//从团队中移除目标精灵
	private void removeTeamSpine(SpineSprite target) {
		if(null == target.role) return;
		// The explorer returns to the front of both the list and the grid, keeping their indices
		// aligned.
		list.Insert(0, target.role);
		scrollView.insertCellAtIndex(0);
		teamMembers.Remove(target);
		// Clamped so teamSize never drops below zero.
		teamSize = Mathf.Max(0, teamSize - target.role.size);
		refreshSizeIcons();
		// Destroys the parent node, which holds both the figure and its shadow.
		Destroy(target.transform.parent.gameObject);
		updateCardsNumberInTeam();
	}
	
	public void removeTeamSpine(Explorer role) {
		foreach(var spine in teamMembers) {
			// Matches by the same instance or by classId; only the first match is removed.
			if(role == spine.role || spine.role.classId == role.classId) {
				removeTeamSpine(spine);
				break;
			}
		}
	}
	
	private bool addTeamMember(Explorer role) {
		// The team decides whether the member fits; a refusal leaves everything unchanged.
		if(null != role && actor.team.requestAddMemeber(role)) {
			addTeamSpine(role);
			updateCardsNumberInTeam();
			return true;
		}
		return false;
	}
	
	//创建团队精灵
	public void addTeamSpine(Explorer role) {
		// A wrapper node named by classId holds the figure and shadow and is laid out by
		// teamLayer's GridLayoutGroup.
		var nodeName = "role" + role.classId;
		var node = new GameObject(nodeName);
		node.AddComponent<RectTransform>();
        //创建精灵
        var spineSprite = SpineSprite.create(role.spineName, 0.4f, node.transform);
		spineSprite.nodeName = nodeName;
        spineSprite.role = role;
        spineSprite.playAnimation("daiji", true);
		spineSprite.pivot = new Vector2(0.5f, 0);
		var layout = teamLayer.GetComponent<GridLayoutGroup>();
		// With a bottom-centre pivot, moving down half a cell height puts the figure's base on the
		// cell's bottom edge, where the shadow is also placed.
		spineSprite.localPosition -= new Vector3(0, layout.cellSize.y * 0.5f, 0);
		
		//添加一个按钮
		var btn = spineSprite.gameObject.AddComponent<Button>();
		btn.onClick.AddListener(() => {
			// The figure is removed only when the team accepts the removal.
			if(actor.team.requstRemoveMember(spineSprite.role)) {
				removeTeamSpine(spineSprite);
			}
		});
		
		//添加体格
		createSpineShadow(node.transform, role.size, layout.cellSize);
		
        teamMembers.Add(spineSprite);
		resizeTeamLayer();
		teamSize += role.size;
		refreshSizeIcons();
		// Parenting happens last, and scale is reset to one afterwards.
		node.transform.SetParent(teamLayer.transform);
		node.transform.localScale = Vector3.one;
	}
	
	//添加角色体格
	private void createSpineShadow(Transform targetNode, int size, Vector2 cellSize) {
		// The shadow sprite is chosen by size, e.g. size 2 loads zd_role_di2.png from the battle
		// atlas.
		var imageName = "zd_role_di" + size;
		var shadow = new GameObject("shadow");
		shadow.transform.SetParent(targetNode);
		shadow.transform.localScale = Vector3.one;
		shadow.transform.localPosition = new Vector3(0, -1 * cellSize.y * 0.5f);
		var shadowImage = shadow.AddComponent<Image>();
		shadowImage.sprite = Tools.loadSprite("UI/Battle/ui_battle", imageName + ".png");
		shadowImage.SetNativeSize();
	}
	
	//添加探险者信息面板
	private void createExplorerInfoPanel(Transform targetNode, Vector3 offset, Vector2 spineSize, Explorer role) {
		var panel = Tools.createPrefab("NewUI/ExplorerTopInfoPanel", "ExplorerTopInfoPanel", targetNode);
		// Panel sits above the figure: offset plus figure height plus half the panel height, e.g.
		// 200 and 60 give offset.y + 230.
		offset += new Vector3(0, spineSize.y, 0);
		offset += new Vector3(0, panel.GetComponent<RectTransform>().sizeDelta.y * 0.5f, 0);
		panel.transform.localPosition = offset;
		panel.transform.FindChild("timeValue").GetComponent<Text>().text = role.unlocktime.ToString() + "'s";
		panel. transform.FindChild("powerValue").GetComponent<Text>().text = role.strength.ToString();
	}
	
	
	//尝试尽力被探险者加入到团队
	private void tryToAddExplorerToTeam(ScrollGridView view, int index) {
		// Indices outside the owned list, such as unobtained explorers, are ignored.
		if(index < 0 || index >= list.Count) return;
		if(addTeamMember(list[index])) {
			if(index >= 0 && index < list.Count) {
				list.RemoveAt(index);
			}
			// The grid cell is removed together with the list entry so later indices stay aligned.
			view.removeCellAtIndex(index);
		} else {
			shakeSizeIcons();
			Tools.showTips("体格已满!", transform);
		}
	}
	
	//以下为scroll代理函数
	public void scrollGridCellAtIndex(ScrollGridView view, ref ScrollGridCell cell, int index) {
		if(index < 0 || index >= list.Count + listNotGet.Count) return;
		var panel = cell as ExplorerPanel;
		if(null == panel) {
			cell = panel = ExplorerPanel.create();
		}
		// The click handler is set on every bind, so a reused panel calls back with the current
		// view.
		panel.onClicked((int explorerIndex) => {
			tryToAddExplorerToTeam(view, explorerIndex);
		});
		// Indices below list.Count map to owned explorers, the rest into listNotGet; e.g. list of
		// 3, index 4 gives listNotGet[1].
		if(index < list.Count) {
			panel.resetRole(list[index]);
		} else {
			panel.resetRole(listNotGet[index - list.Count]);
		}
	}
	
	public int numberOfCells(ScrollGridView view) {
		return list.Count + listNotGet.Count;
	}
	
	public void changeGridLayout(ScrollGridView view, ref Grid layout) {
		layout.cellSize = new Vector2(700, 204);
		layout.edge = new RectOffset(0, 0, 0, 0);
		layout.spacing = new Vector2(0, 10);
		layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		layout.constraintCount = 1;
	}
	
	public void scrollGridDidClickCell(ScrollGridView view, ScrollGridCell cell, int index) {
		// Clicks are ignored while an explorer detail panel is already open.
		if(index < 0 || index >= list.Count + listNotGet.Count || null != Director.Instance.getActiveSceneController().transform.FindChild("ExplorerPanelInTeam")) return;
		var item = index < list.Count ? list[index] : listNotGet[index - list.Count];
		if(!item.didGet) {
			Tools.showTips("尚未获得!", transform);
			return;
		}
		var parent = Director.Instance.getActiveSceneController().transform;
		// The captured index is passed to tryToAddExplorerToTeam when the panel's add action
		// fires.
		ExplorerPanelInTeam.create(item, parent).addTeamAddedListener(()=>{
			tryToAddExplorerToTeam(view, index);
		});
	}
	
	public void scrollGridDidScroll(ScrollGridView view, Vector2 offset) {
	}
	
	public void scrollGridBeginDrag(ScrollGridView view) {
	}
	
	public void scrollGridEndDrag(ScrollGridView view) {
	}
	
	/// <summary>
	/// context[0] holds members to remove and context[1] members to add; only team figures change
	/// here.
	/// </summary>
	public void updateTeam(ArrayList context) {
		var removeItems = context[0] as List<Explorer>;
        foreach (var role in removeItems)
		{
			removeTeamSpine(role);
		}
		var addItems = context[1] as List<Explorer>;
        foreach (var role in addItems)
		{
			addTeamSpine(role);
		}
	}
	
	private Explorer findExplorerByClassId(int classId) {
		if(null != list && list.Count > 0) {
			foreach(var role in list) {
				if(role.classId == classId) return role;
			}
		}
		return null;
	}
	
	/// <summary>
	/// context[0] holds removals and context[2] additions, matched by classId; context[1] is not
	/// read here. Additions already present are skipped, then the grid and count label are
	/// refreshed.
	/// </summary>
	public void updateInfo(ArrayList context) {
		var removeItems = context[0] as List<Explorer>;
		foreach(var role in removeItems) {
			var existing = findExplorerByClassId(role.classId);
			if(null != existing) {
				list.Remove(existing);
			}
		}
		
		var newAdds = context[2] as List<Explorer>;
		foreach(var role in newAdds) {
			var existing = findExplorerByClassId(role.classId);
			if(null != existing) continue;
			list.Add(role);
		}
		
		scrollView.reload(false);
		var explorerCount = list.Count + actor.team.teamMembers.Count;
		transform.FindChild("infoValue").GetComponent<Text>().text = string.Format("{0}/{1}", explorerCount, 15);
	}
}
