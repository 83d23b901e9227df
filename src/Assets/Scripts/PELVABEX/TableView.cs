/*
 * Shows a vertical list whose rows can differ in height, placing cell objects only for rows near
 * the view. reload asks tDelegate for the row count and each height, sizes the scroll content to
 * the total, and precomputes each row's centre. refreshLayout then requests cells from the top
 * visible row down through one viewport height. Cells scrolled above the top are deactivated and
 * queued, and dequeueCell hands them back for reuse. Awake creates the lists and must run before
 * reload.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PELVABEX{
	public class TableView : MonoBehaviour
	{
		List<TableCellInfo> cells;
		List<TableCellInfo> visibleCells;
		Queue<TableCell> reusedCells;

		public TableDelegate tDelegate;
		void Awake(){
			this.cells = new List<TableCellInfo>();
			this.visibleCells = new List<TableCellInfo> ();
			this.reusedCells = new Queue<TableCell> ();
		}

		public GameObject contentLayer{ get { return scroll.content.gameObject; } }
		public ScrollRect scroll {get{return gameObject.GetComponent<ScrollRect>();}}
		
		/// <summary>
		/// With no delegate nothing changes; with zero rows the lists are emptied but the content
		/// size stays as it was.
		/// </summary>
		public void reload(){
			if (null == this.tDelegate) {
				return;
			}
			// Visible cells are recycled before the lists are cleared, so their objects go to the
			// reuse queue instead of being dropped.
			this.visibleCells.ForEach (reusedRemovedCell);
			this.visibleCells.Clear ();
			this.cells.Clear ();

			int total = this.tDelegate.numberOfCells (this);
			if (total > 0) {
				float height = calculateSize (total);
				resetContentSize (height);

				refreshLayout ();				
			}
		}

		private float calculateSize(int total){
			float height = 0f;
			for (int i = 0; i < total; i++) {
				TableCellInfo info = new TableCellInfo(i, this.tDelegate.heightOfCellAtRow(this, i));
				this.cells.Add (info);
				height += info.height;
			}

			return height;
		}

		private void resetContentSize(float height){
			// The content width follows the viewport width, so the table only scrolls vertically.
			scroll.contentSize = new Vector2 (scroll.viewPointSize.x, height);

			initCellsOffset ();
		}
		/// <summary>
		/// Content y is treated as zero at its centre: for a height of 150 with rows of 100 and 50,
		/// row 0 is centred at 25 and row 1 at -50.
		/// </summary>
		private void initCellsOffset(){
			Vector3 origin = new Vector3 (0f, scroll.contentSize.y * 0.5f, 0f);
			for (int i = 0; i < cells.Count; i++) {
				cells[i].position = origin - new Vector3(0, cells[i].height * 0.5f, 0f);
				origin -= new Vector3 (0, cells[i].height, 0f);
			}
		}
		private int findTopCellIndexByOffset(float offsetY){
			foreach (var cell in cells) {
				if(cell.containsOffsety(offsetY)){
					return cell.index;
				}
			}
			return -1;
		}
		private void refreshLayout(){
			// This converts the scroll offset to a content y: height 1000 with offset -200 gives
			// 300, which lies in row 2 when rows are 100 tall.
			float topOffsetY = scroll.contentSize.y * 0.5f - Mathf.Abs(scroll.offset.y) ; 
			int topCellIndex = findTopCellIndexByOffset (topOffsetY);

			if (topCellIndex == -1)
				return;

			List<TableCellInfo> removeList = visibleCells.FindAll (info => {
				return info.index < topCellIndex;
			});
			foreach (var remove in removeList) {
				reusedRemovedCell(remove);
				visibleCells.Remove(remove);
			}

			float newTopOffsetY = topOffsetY;

			for(int i = topCellIndex; i < cells.Count; i++){
				// The loop stops once the running offset has fallen a full viewport height below
				// the top.
				if(newTopOffsetY < topOffsetY - scroll.viewPointSize.y)
					break;
				if(cellIsVisible(cells[i])){
					newTopOffsetY -= cells[i].height;
					continue;
				}
				TableCell cell = this.tDelegate.tableCellAtRow(this, i);
				// When the delegate returns no cell, the row is skipped without moving the running
				// offset down.
				if(null == cell)
					continue;
				if(cell.transform.parent != contentLayer.transform)
					cell.transform.SetParent(contentLayer.transform);
				cell.gameObject.SetActive(true);
				cells[i].resetCell(cell);
				visibleCells.Add (cells[i]);
				newTopOffsetY -= cells[i].height;
			}
		}

		private bool cellIsVisible(TableCellInfo info){
			foreach (var cell in visibleCells) {
				if(info.index == cell.index)
					return true;
			}
			return false;
		}

		public TableCell dequeueCell(){
			if (reusedCells.Count > 0) {
				return this.reusedCells.Dequeue();
			}
			return null;
		}
		/// <summary>
		/// Clearing info.cell lets the row take a new cell the next time it becomes visible.
		/// </summary>
		private void reusedRemovedCell(TableCellInfo info){
			if (null != info.cell) {
				info.cell.gameObject.SetActive(false);
				reusedCells.Enqueue (info.cell);
			}
			info.cell = null;
		}
	}
	internal sealed class TableCellInfo{
		public int index;
		public float height;
		public Vector3 position;

		public TableCell cell;
		public TableCellInfo(int index, float height){
			this.index = index;
			this.height = height;
			this.cell = null;
		}
		/// <summary>
		/// The range is open below, so a y exactly on a row boundary belongs to the lower row.
		/// </summary>
		public bool containsOffsety(float y){
			return y > position.y - height * 0.5f 
					&& y <= position.y + height * 0.5f;
		}

		public void resetCell(TableCell cell){
			this.cell = cell;
			cell.transform.localPosition = position;
		}
	}
}
