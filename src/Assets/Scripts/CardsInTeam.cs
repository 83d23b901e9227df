/*
 * Popup that lists every card of the actor's team in a four-column grid, acting as its own
 * ScrollGridView delegate. Start takes the list and wires the grid before reloading it, and the
 * delegate methods read that list for the count and cell contents. Clicking a card shows a tip
 * with its name and description; clicking outside the background closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;
using System.Collections.Generic;

public class CardsInTeam : MonoBehaviour,ScrollGridDelegate {
	
	List<Card> list;
	
	// Use this for initialization
	void Start () {
		
		list = Director.Instance.Center.actor.team.allCards;
		
		GetComponent<Mark> ().onClicked = delegate(Vector3 offset) {
			
			// Any click outside the background child destroys the whole popup.
			if (!transform.FindChild ("background").gameObject.containsPoint (offset))
				Destroy (gameObject);
		};

		ScrollGridView view = transform.FindChild ("ScrollGridView").GetComponent<ScrollGridView> ();

		view.sDelegate = this;
		
		view.enableSelected = false;
		
		view.reload (false);
	}
	
	#region scroll view delegate method
	public void scrollGridCellAtIndex (ScrollGridView view, ref ScrollGridCell cell, int index)
	{
		// Out-of-range indexes leave the cell untouched; otherwise a CardCellInTeam is reused or
		// created and handed back through ref.
		if (index < 0 || index >= list.Count)
			return;
		
		CardCellInTeam cardCell = cell as CardCellInTeam;
		
		if (null == cardCell)
			cell = cardCell = CardCellInTeam.create ();
		
		cardCell.item = list [index];
	}
	
	public int numberOfCells (ScrollGridView view)
	{
		return list.Count;
	}
	
	public void changeGridLayout (ScrollGridView view, ref Grid layout)
	{
		layout.cellSize = new Vector2 (121, 165);
		
		layout.edge = new RectOffset (10, 0, 5, 0);
		
		layout.spacing = new Vector2 (30, 20);
		
		layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		
		layout.constraintCount = 4;
	}
	
	public void scrollGridDidClickCell (ScrollGridView view, ScrollGridCell cell, int index)
	{
		if (index < 0 || index >= list.Count)
			return;
		
		string desc = list [index].name + "\n" + list [index].description;
		
		// The tip is placed at the cell's position converted into this transform's local space.
		Vector3 offset = transform.InverseTransformPoint (cell.transform.position);
		
		Transform tips = Tools.showTips (desc, transform, new Vector2 (210, 100), offset, true);
		
		if (null != tips)
			tips.GetComponentInChildren<Text> ().fontSize = 30;
	}
	
	public void scrollGridDidScroll (ScrollGridView view, Vector2 offset)
	{
		
	}
	
	public void scrollGridBeginDrag (ScrollGridView view)
	{
		
	}
	
	
	public void scrollGridEndDrag (ScrollGridView view)
	{
		
	}
	#endregion
}
