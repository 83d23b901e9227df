// The host of a ScrollGridView: gives its layout, count and cells, and hears its clicks and scrolling.
using UnityEngine;

namespace PELVABEX{
	public interface ScrollGridDelegate
	{
		void changeGridLayout(ScrollGridView view, ref Grid layout);
		int numberOfCells(ScrollGridView view);
		void scrollGridCellAtIndex(ScrollGridView view, ref ScrollGridCell cell, int index);
		void scrollGridDidClickCell(ScrollGridView view, ScrollGridCell cell, int index);
		void scrollGridDidScroll(ScrollGridView view, Vector2 offset);
		void scrollGridBeginDrag(ScrollGridView view);
		void scrollGridEndDrag(ScrollGridView view);
	}
}
