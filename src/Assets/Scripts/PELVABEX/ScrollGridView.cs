/*
 * Recycling grid view. A delegate supplies the cell count, the layout and the cell contents, and
 * only the indices that the Grid layout reports as visible at the current offset get active cell
 * objects. CellInfo pairs a data index and position with the cell currently showing it. On each
 * scroll, refreshContents sends cells that left the view to a reuse queue and asks the delegate to
 * fill newly visible indices, passing a recycled cell by ref. Insertions and removals mark shifted
 * entries dirty so the delegate refills them, but only when the total count has changed. Taps
 * select a cell and drags are reported to the delegate. Awake must run before reload, which
 * subscribes to scroll events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PELVABEX{
	/// <summary>
	/// Record for one visible slot: its data index, its position in the content, and the cell
	/// attached to it, which is null until one is assigned. isDirty means the index now shows
	/// different data and the delegate must refill the cell on the next refresh.
	/// </summary>
	public sealed class CellInfo
    {
        public bool isDirty;
        public int index;
        public Vector3 position;
        public ScrollGridCell cell;
        public CellInfo(int index, Vector3 position)
        {
            this.index = index;
            this.position = position;
            this.cell = null;
            this.isDirty = false;
        }
    }
    public class ScrollGridView : MonoBehaviour, ITouch
    {
        /// <summary>
        /// Inactive cells waiting to be handed back to the delegate, taken out first-in first-out.
        /// </summary>
        private Queue<ScrollGridCell> reusedCells;
        private Grid gridInfo;
        /// <summary>
        /// Holds only entries that received a non-empty cell from the delegate.
        /// </summary>
        private List<CellInfo> visibleCells; //屏幕内的格子

        public ScrollGridDelegate sDelegate;
        private CellInfo selectedCell;
        /// <summary>
        /// Holds at most one entry, because pushSelectedCell clears it before adding.
        /// </summary>
        private List<CellInfo> multiSelectedCells;
        /// <summary>
        /// When false, a tap still marks the cell and reports the click, but the cell is unmarked
        /// right after and nothing is recorded.
        /// </summary>
        public Boolean enableSelected = true;//允许选定
        /// <summary>
        /// Set by the first move of a gesture, so that scrollGridBeginDrag fires once and
        /// touchedEnd knows to report scrollGridEndDrag.
        /// </summary>
        private Boolean isMoved = false;//没有移动过
        void Awake () {
		    this.reusedCells = new Queue<ScrollGridCell>();
		    this.visibleCells = new List<CellInfo>();
		    this.multiSelectedCells = new List<CellInfo>();
		    this.initGridLayout();
	    }
        public ScrollRect scroll
	    {
		    get
            {   
                return this.gameObject.GetComponent<ScrollRect>();
            }   
	    }
        public enum SCROLL_POSITION
        {
            NONE,
            TOP,    //置顶
            BUTTOM,
            MIDDLE
        }
        /// <summary>
        /// Finds only visible cells, so an off-screen index gives null.
        /// </summary>
        public ScrollGridCell cellAtIndex(int index)
        {   
            CellInfo cellInfo = this.cellInfoAtIndex(index); 
            return (null == cellInfo)? null:cellInfo.cell;
        }
        public CellInfo cellInfoAtIndex(int index)
        {
            foreach (CellInfo current  in this.visibleCells)
            {
                if (current.index == index)
                {
                    return current;
                }
            }
            return null;
        }
        /// <summary>
        /// Does nothing unless the index is visible. Later entries are dirtied because their data
        /// moved up one place. For example, removing 3 while 2 to 5 are shown dirties 4 and 5,
        /// recycles the cell at 3, and lets refreshContents refill the rest once the delegate's
        /// count has dropped.
        /// </summary>
        public void removeCellAtIndex(int index)
	    {
            CellInfo cellInfo = null;
            for (int i = 0; i < visibleCells.Count; i++)
            {
                if (index == visibleCells[i].index)
                {
                    cellInfo = visibleCells[i];
                    break;
                }
            }
		    if (cellInfo != null)
		    {
			    this.multiSelectedCellsRemove(cellInfo);
			    for (int i = 0; i < visibleCells.Count; i++)
                {
					visibleCells[i].isDirty = (visibleCells[i].index > index);
				}
			    this.reusedCell(cellInfo);
			    this.refreshCells();
		    }
	    }
        
        public Vector2 cellSize
	    {
		    get
		    {
			    return this.gridInfo.cellSize;
		    }
	    }

        /// <summary>
        /// Entries at or after index are dirtied. For example, inserting at 4 while 2 to 5 are
        /// shown dirties 4 and 5. Positions for any new index come from the Grid on the next
        /// refresh.
        /// </summary>
        public void insertCellAtIndex(int index)
        {
            for (int i = 0; i < this.visibleCells.Count; i++)
            {
				this.visibleCells[i].isDirty = (this.visibleCells[i].index >= index);
			}
            this.refreshCells();
        }
         /// <summary>
         /// Re-reads the layout, then lays cells out again only if numberOfCells differs from the
         /// stored total. A content change with the same count needs reloadVisibleCells or
         /// reloadCellAtIndex instead.
         /// </summary>
         public void refreshCells()
        {
            if (this.sDelegate == null)
            {
                return;
            }
            this.sDelegate.changeGridLayout(this, ref this.gridInfo);
            if (this.updateContentSize())
            {
                this.refreshContents(scroll.offset);
            }
        }
        /// <summary>
        /// Defaults to one column of 210-unit square cells with no edges or spacing. The delegate
        /// may change any of this through changeGridLayout.
        /// </summary>
        private void initGridLayout()
        {
            this.gridInfo = new Grid();
            this.gridInfo.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            this.gridInfo.constraintCount = 1;
            this.gridInfo.cellSize = new Vector2(210, 210);
            this.gridInfo.edge = new RectOffset(0, 0, 0, 0);
            this.gridInfo.spacing = Vector2.zero;
        }
        /// <summary>
        /// With cleanup set to true, all cell objects are destroyed; with false, they are only
        /// recycled. The content size is rebuilt from the Grid, the scroll position goes back to
        /// the origin, and then onScroll is subscribed, after cleanup has removed the earlier
        /// subscription.
        /// </summary>
        public void reload(bool cleanup = false)
        {
            if (this.sDelegate == null)
            {
                return;
            }
            this.cleanup(cleanup);
            this.sDelegate.changeGridLayout(this, ref this.gridInfo);
            this.gridInfo.total = this.sDelegate.numberOfCells(this);
            this.scroll.contentSize = this.gridInfo.resetContentSize(this.scroll.viewPointSize);
            this.scroll.content.anchoredPosition = Vector2.zero;
            this.refreshContents(scroll.offset);
            this.scroll.onScrollContent.AddListener(new UnityAction<Vector2>(this.onScroll));
        }
        /// <summary>
        /// Returns whether the total changed, and resizes the content only in that case.
        /// </summary>
        private bool updateContentSize()
        {
            int total = this.sDelegate.numberOfCells(this);
            if (gridInfo.total == total)
	        {
		        return false;
	        }
	        else
	        {
		        gridInfo.total = total;
		        scroll.contentSize = gridInfo.resetContentSize(this.scroll.viewPointSize);
		        return true;
	        }
        }
        /// <summary>
        /// Returns null when the queue is empty, and the delegate must then supply a new cell.
        /// </summary>
        private ScrollGridCell dequeueCell()
        {
            if (this.reusedCells.Count > 0)
            {
                return this.reusedCells.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Matches by data index, not by reference, because refreshContents compares fresh CellInfo
        /// objects from the Grid with stored ones.
        /// </summary>
        private CellInfo findCellAtList(List<CellInfo> list, CellInfo targetCell)
        {
            foreach (CellInfo current  in list)
            {
                if (targetCell.index == current.index)
                {
                    return current;
                }
            }
            return null;
        }
        /// <summary>
        /// Entries without a cell are ignored and stay in visibleCells. Otherwise the cell is
        /// hidden, its reused hook runs, it is queued, and the entry is dropped from visibleCells
        /// and detached.
        /// </summary>
        private void reusedCell(CellInfo item)
	    {
		    if (null == item.cell)
		    {
			    return;
		    }
		    item.cell.gameObject.SetActive(false);
		    item.cell.transform.SetSiblingIndex(-1);
		    item.cell.reused();
		    this.reusedCells.Enqueue(item.cell);
		    this.visibleCells.Remove(item);
		    item.cell = null;	
	    }
	    /// <summary>
	    /// The list must not be visibleCells itself, because reusedCell removes from visibleCells
	    /// during the loop. cleanup passes a copy for this reason.
	    /// </summary>
	    private void reusedCellsFromList(List<CellInfo> list)
	    { 
            foreach (CellInfo current  in list)
            {
                this.reusedCell(current);
            }
	    }

        private void onScroll(Vector2 offset)
        {
            refreshContents(offset);
            if (sDelegate != null)
            {
                sDelegate.scrollGridDidScroll(this, offset);
            }
        }
        /// <summary>
        /// Compares by index the Grid's visible set for this offset with visibleCells. Entries that
        /// left the view are recycled. Surviving entries keep their old CellInfo, are moved to the
        /// new position, and are refilled if dirty. New indices go through resetOrCreateCell.
        /// </summary>
        private void refreshContents(Vector2 offset)
        {
            ScrollRect scrollRect = this.scroll;
            List<CellInfo> newVisibleCells = gridInfo.findVisibleCells(offset, scrollRect.viewPointSize, scrollRect.content.pivot);
            List<CellInfo> hiddenCells = visibleCells.FindAll(oldCell => null == findCellAtList(newVisibleCells, oldCell));
		    reusedCellsFromList(hiddenCells);
            foreach (CellInfo item in newVisibleCells)
            {
                CellInfo cellInfo = this.findCellAtList(this.visibleCells, item);
                if (cellInfo != null && null !=cellInfo.cell && null !=cellInfo.cell.gameObject)
                {
                    cellInfo.cell.transform.localPosition = item.position;
                    if (cellInfo.isDirty)
                    {
                        cellInfo.isDirty = false;
                        this.sDelegate.scrollGridCellAtIndex(this, ref cellInfo.cell, item.index);
                        // reset runs only for a non-empty result, but unlike resetOrCreateCell an
                        // empty result stays attached.
                        if (null != cellInfo.cell && !cellInfo.cell.isEmpty())
                        {
                            cellInfo.cell.reset();
                        }
                    }
                }
                else
                {
                    this.resetOrCreateCell(item);
                }
            }
        }
		public int indexOfCellAtOffset(Vector2 offset)
		{
		    return gridInfo.theIndexOfOffset(offset, scroll.viewPointSize, scroll.content.pivot);
		}
        /// <summary>
        /// Indices outside 0 to total - 1 are ignored. NONE scrolls only when the cell is not
        /// visible, while TOP always brings its row to the top. The offset is y = row * (cellSize.y
        /// + spacing.y) + edge.top, capped at contentSize - viewSize. For example, row 7 with
        /// 210-unit cells and no spacing gives 1470, reduced if the content cannot scroll that far.
        /// </summary>
        public void scrollToCellAtIndex(int index, SCROLL_POSITION scrollPosition)
        {
            if (index < 0 || index >= gridInfo.total)
            {
                return;
            }
            switch (scrollPosition)
            {
                case SCROLL_POSITION.NONE:
                case SCROLL_POSITION.TOP:
                    {
                        if (SCROLL_POSITION.NONE == scrollPosition && null != this.cellAtIndex(index))
                        {
                            return;
                        }
                        int row;
                        int col;
                        gridInfo.transIndexToRowAndCol(index, out row, out col);
                        Vector2 offset = new Vector2(0, (gridInfo.cellSize.y + gridInfo.spacing.y) * row +
                            gridInfo.edge.top);
                        Vector3 max = (scroll.contentSize - scroll.viewSize).toVector3();
                        offset.x = Mathf.Min(offset.x, max.x);
                        offset.y = Mathf.Min(offset.y, max.y);
                        scroll.scrollToOffset(offset);
                    }
                    break;
                case SCROLL_POSITION.BUTTOM:
                    break;
                case SCROLL_POSITION.MIDDLE:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Refills every visible cell through the delegate whatever its dirty flag, for data that
        /// changed without the count changing.
        /// </summary>
        public void reloadVisibleCells()
        {
            visibleCells.ForEach(cellInfo => reloadCell(cellInfo));
        }
        public void reloadCellAtIndex(int index)
        {
            foreach (CellInfo cellInfo in visibleCells)
	        {
		        if (cellInfo.index == index)
		        {
                    this.reloadCell(cellInfo);
			        break;
		        }
	        }
        }
        /// <summary>
        /// Unlike the dirty path in refreshContents, reset runs on any non-null result, even an
        /// empty one.
        /// </summary>
        private void reloadCell(CellInfo item)
        {
            if (item == null)
            {
                return;
            }
            this.sDelegate.scrollGridCellAtIndex(this, ref item.cell, item.index);
            if (null != item.cell)
            {
                item.cell.reset();
            }
        }

        /// <summary>
        /// Hands the delegate a recycled cell or null. A null or empty result leaves that index
        /// without a cell, and because the entry is not added to visibleCells it is tried again on
        /// every refresh.
        /// </summary>
        private void resetOrCreateCell(CellInfo item)
        {
            ScrollGridCell cell = this.dequeueCell();
            this.sDelegate.scrollGridCellAtIndex(this, ref cell, item.index);
            if (null == cell || cell.isEmpty())
            {
                if (null != cell)
                {
                    this.reusedCells.Enqueue(cell);
                }
                return;
            } 
            item.cell = cell; 
            cell.index = item.index; 
            this.addCellToContent(cell, item.position); 
            this.visibleCells.Add(item);
        }
        
        /// <summary>
        /// Re-parents only when needed, sizes the cell to the grid cell, places it, and calls reset
        /// so the cell refreshes its own display.
        /// </summary>
        private void addCellToContent(ScrollGridCell cell, Vector3 position)
        {
            if (null != cell && null != cell.gameObject) 
            { 
                cell.gameObject.SetActive(true); 
                if (cell.transform.parent != this.scroll.content)
                {
                    cell.transform.SetParent(this.scroll.content);
                }
                cell.resetContentSize(this.gridInfo.cellSize);
                cell.transform.localScale = Vector3.one; 
                cell.transform.localPosition = position; 
                cell.reset(); 
            } 
        }
        /// <summary>
        /// With removeAll false, visible cells are recycled into the queue. With true, they are
        /// destroyed together with every queued cell.
        /// </summary>
        private void cleanup(bool removeAll)
        {
            this.scroll.onScrollContent.RemoveListener(new UnityAction<Vector2>(this.onScroll));
            
            if (null != this.visibleCells && this.visibleCells.Count > 0)
            {
                if (!removeAll)
                {
                    this.reusedCellsFromList(new List<CellInfo>(this.visibleCells));
                }
		        else
                {
                    foreach (CellInfo current  in this.visibleCells)
                    {
                        UnityEngine.Object.Destroy(current.cell.gameObject);
                    }
                }
                this.visibleCells.Clear();
            }
            if (removeAll && null != this.reusedCells && this.reusedCells.Count > 0)
            {
                foreach (ScrollGridCell cell in this.reusedCells)
                {
                    UnityEngine.Object.Destroy(cell.gameObject);
                }
                this.reusedCells.Clear();
            }
        }
        private bool multiSelectedCellsContains(CellInfo cell)
        {
            foreach (CellInfo current  in this.multiSelectedCells)
            {
                if (cell.index == current.index)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing when selection is off, since nothing is recorded in that mode.
        /// </summary>
        private void multiSelectedCellsRemove(CellInfo cell)
	    {
		    if (!this.enableSelected)
		    {
			    return;
		    }
		    CellInfo cellInfo = null;
		    foreach (CellInfo current  in this.multiSelectedCells)
		    {
			    if (cell.index == current.index)
			    {
				    cellInfo = current;
				    break;
			    }
		    }
		    if (cellInfo != null)
		    {
			    this.multiSelectedCells.Remove(cellInfo);
		    }
	    }
        /// <summary>
        /// A repeat tap on the recorded index does nothing. Otherwise the cell is marked and the
        /// delegate is told. If the delegate leaves item.cell null, the method stops there. With
        /// selection on, the previously recorded entry is unmarked and replaced; with it off, the
        /// mark is removed at once.
        /// </summary>
        private void pushSelectedCell(CellInfo item)
	    {
            if (null == item || null == item.cell)
	        {
		        return;
	        }	
	        if (this.enableSelected && this.multiSelectedCellsContains(item))
	        {
		        return;
	        }
	        item.cell.selected();
	        if (null != this.sDelegate){
		        this.sDelegate.scrollGridDidClickCell(this, item.cell, item.index);
		        if (null == item.cell)
		        {
			        return;
		        }  
	        }
	        if (this.enableSelected)
	        {
		        if (this.multiSelectedCells.Count > 0)
		        {
			        if (null != this.multiSelectedCells[0].cell)
			        {
				        this.multiSelectedCells[0].cell.unSelected();
			        }
                    multiSelectedCells.Clear();
		        }
		        this.multiSelectedCells.Add(item);
	        }
	        else
	        {
                item.cell.unSelected();
	        }
	    }
        /// <summary>
        /// Acts like a tap on a visible index, including the click report to the delegate.
        /// Off-screen indices are ignored.
        /// </summary>
        public void setSelectionCellAt(int index)
        {
            if (this.visibleCells.Count <= 0)
            {
                return;
            }

            foreach (CellInfo c in visibleCells)
            {
                if (c.index == index)
                {
                    this.pushSelectedCell(c);
                    break;
                }
            }
        }
        public void clearAllSelectedStatus()
        {
            foreach (CellInfo c in multiSelectedCells)
            {
                if (null != c.cell)
                {
                    c.cell.unSelected();
                }
            }
            multiSelectedCells.Clear();
            selectedCell = null;
        }

        /// <summary>
        /// Hit-tests in visibleCells order and returns the first entry whose cell contains the
        /// point.
        /// </summary>
        private CellInfo cellAtPoint(Vector2 point)
        {
            foreach (CellInfo visibleCell  in visibleCells)
            {
                if (visibleCell.cell.gameObject.containsPoint(point))
                {
                    return visibleCell;
                }
            }
            return null;
        }
         /// <summary>
         /// Constant -2; swallowsTouches below reports true.
         /// </summary>
         public float priority
	    {
		    get
		    {
			    return -2.0f;
		    }
	    }	    
        public bool swallowsTouches
	    {
		    get
		    {
			    return true;
		    }
	    }
        /// <summary>
        /// Only the first touch is read. The gesture is claimed only when it starts on a visible
        /// cell, and the move flag is reset for the new gesture.
        /// </summary>
        public bool touchedBegin(MTouch[] touches) {
            if (!this.gameObject.containsPoint(touches[0].position))
	        {
		        return false;
	        }
	        this.isMoved = false;
	        this.selectedCell = this.cellAtPoint(touches[0].position);
	        return (null != this.selectedCell);
        }
        /// <summary>
        /// Any move cancels the pending tap by clearing selectedCell.
        /// </summary>
        public void touchedMoved(MTouch[] touches) {
            this.selectedCell = null;
	        if (!this.isMoved)
	        {
		        this.isMoved = true;
		        if (this.sDelegate != null)
		        {
			        this.sDelegate.scrollGridBeginDrag(this);
		        }
	        }
        }
        public void touchedEnd(MTouch[] touches) {
            // EndDrag is reported only after movement. After a drag, pushSelectedCell receives
            // null and returns, so only a stationary tap selects.
            if (this.isMoved && this.sDelegate != null)
            {
                this.sDelegate.scrollGridEndDrag(this);
            }		
            this.pushSelectedCell(this.selectedCell);
            this.isMoved = false;
        }
        public void touchedCancel(MTouch[] touches) {
        }


    }
}
