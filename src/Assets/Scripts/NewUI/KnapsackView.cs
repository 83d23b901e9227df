/*
 * Lists the knapsack's goods in a five-column grid that this view feeds as its delegate. The list
 * is read once at Start and later changed incrementally, matched by classId. Clicking a cell shows
 * an info panel above it for two seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PELVABEX;
using System.Collections.Generic;
using System;

public class KnapsackView : MonoBehaviour,ScrollGridDelegate
{
	private List<Goods> list;
	public ScrollGridView scrollView;
	/// <summary>
	/// Set to -1 when no panel is open. Holds the classId of the goods being shown, so repeated
	/// clicks on the same goods are ignored.
	/// </summary>
	int showedGoodsId = -1;
	Transform infoPanel;

	// Use this for initialization
	void Start () 
	{
		this.infoPanel = this.transform.FindChild ("infoPanel");
		// The list is read only here. Later changes must arrive through updateGoods or updateInfo.
		this.list = this.knapsack.copyAllItems;
		this.scrollView.sDelegate = this;
		scrollView.reload (false);

		this.knapsack.updateCahce ();
	}

	private Knapsack knapsack
	{
		get{
			return Director.Instance.Center.knapsack;
		}
	}

	#region ScrollGridDelegate
	/// <summary>
	/// Reuses the cell when it is a MaterialsCell and creates one otherwise. An index out of range
	/// leaves the cell untouched.
	/// </summary>
	public void scrollGridCellAtIndex(ScrollGridView view, ref ScrollGridCell cell, int index)
	{
		if (index < 0 || index >= this.list.Count) {
			return;
		}

		MaterialsCell materialCell = cell as MaterialsCell;
		if (null == materialCell) {
			cell = materialCell = MaterialsCell.create ();
		}

		materialCell.item = this.list [index];
	}

	public int numberOfCells(ScrollGridView view)
	{
		return this.list.Count;
	}

	public void changeGridLayout(ScrollGridView view, ref Grid layout)
	{
		layout.cellSize = new Vector2 (92, 84);
		layout.edge = new RectOffset (10, 10, 10, 10);
		layout.spacing = new Vector2 (20, 30);

		layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
		layout.constraintCount = 5;

	}

	public void scrollGridDidClickCell (ScrollGridView view, ScrollGridCell cell, int index)
	{
		this.showGoodsInfoPanel (list [index],cell.transform.position);
	}
	
	public void scrollGridDidScroll(ScrollGridView view, Vector2 offset)
	{
	}

	public void scrollGridBeginDrag(ScrollGridView view)
	{
	}

	public void scrollGridEndDrag(ScrollGridView view)
	{
	}
	#endregion


	private void showGoodsInfoPanel(Goods info, Vector3 offset)
	{
		// Clicking different goods cancels the pending hide, so the two-second timer restarts.
		if (null == info || info.classId == this.showedGoodsId) {
			return;
		}

		this.showedGoodsId = info.classId;
		this.CancelInvoke ("hideGoodsInfoPanel");
		this.infoPanel.gameObject.SetActive (true);
		this.infoPanel.FindChild ("name").GetComponent<Text> ().text = info.name;
		this.infoPanel.FindChild ("description").GetComponent<Text> ().text = info.desc;

		// Converts the panel's size to world units. With a height of 200 and 100 pixels per unit,
		// the panel sits 2 units above the cell.
		Vector2 size = this.infoPanel.GetComponent<RectTransform> ().sizeDelta;
		float pixelPerUnity = this.infoPanel.GetComponent<Image>().canvas.referencePixelsPerUnit;
		Vector2 worldSize = size / pixelPerUnity;
		this.infoPanel.position  = offset + new Vector3(0, worldSize.y, 0);

		this.Invoke ("hideGoodsInfoPanel", 2);
	}

	private void hideGoodsInfoPanel()
	{
		this.showedGoodsId = -1;
		this.infoPanel.gameObject.SetActive (false);
		this.scrollView.clearAllSelectedStatus ();
	}

	// 响应物品增量更新功能
	private Goods findGoodsByClassId(int classId)
	{
		foreach (Goods item in this.list) {
			if(item.classId == classId){
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Goods not already listed are ignored rather than added. A total of zero or less removes the
	/// row, using the position found before removal.
	/// </summary>
	public void updateGoods(Goods item)
	{
		Goods existing = this.findGoodsByClassId (item.classId);
		if (null == existing) {
			return;
		}

		int pos = this.list.IndexOf (existing);
		if (item.total <= 0) {
			this.list.Remove (existing);
			this.scrollView.removeCellAtIndex (pos);
		} else {
			existing.total = item.total;
			this.scrollView.reloadCellAtIndex (pos);
		}
	}

	/// <summary>
	/// context[0] holds goods to delete, context[1] goods to update and context[2] goods to add.
	/// Adds skip classIds already present, and the grid fully reloads at the end.
	/// </summary>
	public void updateInfo(ArrayList context)
	{
		// 先从数组中删除
		List<Goods> deleteList = context [0] as List<Goods>;
		foreach (Goods item in deleteList) {
			Goods existing = this.findGoodsByClassId (item.classId);
			if(null != existing){
				this.list.Remove (existing);
			}
		}

		//更新数 量
		List<Goods> updateList = context [1] as List<Goods>;
		foreach (Goods item in updateList) {
			Goods existing = this.findGoodsByClassId (item.classId);
			if (null == existing) {
				continue;
			}

			existing.updateData (item);
		}

		//增加
		List<Goods> addList = context [2] as List<Goods>;
		foreach (Goods item in addList) {
			Goods existObj = this.findGoodsByClassId (item.classId);
			if (null != existObj) {
				continue;
			}

			this.list.Add (item);
		}

		// 重新加载
		scrollView.reload(false);
	}
}
