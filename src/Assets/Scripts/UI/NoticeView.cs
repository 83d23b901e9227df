/*
 * Lists announcements in a single-column scroll grid, with one NoticeCell per NoticeInfo and a
 * close button that destroys the view. create copies the given list into the view. Start, which
 * runs after create returns, makes the view the grid's delegate and reloads the grid, so the cells
 * are built from that copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class NoticeCell : ScrollGridCell
{
	public UnityEngine.UI.ScrollRect scroll;
	public Text content;

	public NoticeInfo item;
	
	public static NoticeCell create()
	{
		GameObject go = Tools.createPrefab ("NewUI/NoticeCell", "NoticeCell", null);
		NoticeCell cell = go.GetComponent<NoticeCell> ();
		return cell;
	}

	public override bool isEmpty()
	{
		return null == item;
	}

	public override void reset()
	{
		if (null == item)
			return;

		// Title and date are found by child name, while the body uses the content field.
		transform.FindChild("title").GetComponent<Text>().text = item.title;
		transform.FindChild("date").GetComponent<Text>().text = item.date;
		content.text = item.content;
	}

	public override void reused ()
	{
		item = null;
	}
}

public class NoticeView : MonoBehaviour, ScrollGridDelegate
{
	public ScrollGridView scrollView;

	private List<NoticeInfo> infoList;

	void Start()
	{
		// Falls back to an empty list when create did not set one.
		infoList = infoList == null ? new List<NoticeInfo>() : infoList;
		scrollView.sDelegate = this;
		scrollView.enableSelected = false;
		scrollView.reload();
		transform.FindChild("closed").GetComponent<Button>().onClick.AddListener(() => 
		{
			Destroy(this.gameObject);
		});
	}

	public static NoticeView create(List<NoticeInfo> infos, Transform parent)
	{
		GameObject go = Tools.createPrefab ("NewUI/Notice", "NoticeView", parent);
		NoticeView view = go.GetComponent<NoticeView> ();
		// A copy, so later changes to the caller's list do not reach the grid.
		view.infoList = new List<NoticeInfo>(infos);
		return view;
	}

	public void scrollGridCellAtIndex(ScrollGridView view, ref ScrollGridCell cell, int index)
	{
		if (index < 0 || index >= infoList.Count)
			return;

		// A recycled NoticeCell is refilled; otherwise a new one is created and handed back
		// through the ref.
		NoticeCell newCell = cell as NoticeCell;
		if (null == newCell)
		{
			newCell = NoticeCell.create ();
			cell = newCell;
		}

		newCell.item = infoList [index];
	}

	public int numberOfCells(ScrollGridView view)
	{
		return infoList.Count;
	}

	public void changeGridLayout (ScrollGridView view, ref Grid layout)
	{
		layout.edge = new RectOffset(0, 0, 0, 0);
		layout.spacing = new Vector2(0, 8f);
		// One column of 576 x 668 cells, with 8 units between rows and no edge padding.
		layout.cellSize = new Vector2(576, 668);
		layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
		layout.constraintCount = 1;
	}

	public void scrollGridDidClickCell(ScrollGridView view, ScrollGridCell cell, int index)
	{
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
}
