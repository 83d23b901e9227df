/*
 * Runs a fixed-slot item grid inside a scroll view, where the content layer's children, captured
 * once in Start, are the slots and each may carry a knapsackCell. New items go into the first
 * empty slot. Removing an item shifts every later slot's content one place forward, so occupied
 * slots stay packed at the front. Touch input arrives through the ITouch methods in the order
 * begin, moved, then end or cancel: begin records an occupied cell as selectedItem, moved drags it
 * out, and end either reports a click and updates the marked selection or reports a drop outside
 * the grid. Vertical scrolling and the viewport mask are switched off while an item is held and
 * restored when the gesture finishes, and each stage is reported through callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PELVABEX{
	public class ScrollGrid : MonoBehaviour, ITouch
    {
        /// <summary>
        /// Only the y component is read, as the height of one row when the content is resized.
        /// </summary>
        private static Vector2 CELL_SIZE = new Vector2(100,100);
        [HideInInspector]
        public int row;     //行
        [HideInInspector]
        public int col;     //列
        /// <summary>
        /// Slot objects in sibling order, filled once in Start. This order decides which slot
        /// counts as the next empty one and which way contents shift on removal. Objects added
        /// later with addCell are not put into this list.
        /// </summary>
        private List<GameObject> cells;
        /// <summary>
        /// Receives WILL, MOVED, DID, CLICK and CANCEL from the touch handlers, and is checked for
        /// null before each call.
        /// </summary>
        public IDelegate.onHandleAction callback;
        /// <summary>
        /// The cell under the current touch. It is set in touchedBegin only when that cell holds an
        /// item, and is cleared by cancel, by clearSelectedState, or when removeThing empties it.
        /// </summary>
        private knapsackCell selectedItem;
        /// <summary>
        /// Cells shown as marked. The list is created by the first pushSelectedItem, so it stays
        /// null until then. In single-select mode it holds at most one cell.
        /// </summary>
        private List<knapsackCell> multiSelectedItems;
        private bool  enableMultiSelected = false;
        /// <summary>
        /// Passed to knapsackCell.selected whenever a cell is marked.
        /// </summary>
        private String multiSelectedImageName = null;
        /// <summary>
        /// When false, touchedMoved never drags the cell and touchedEnd skips the DID report.
        /// </summary>
        public bool enableDragItem = true;

	    // Use this for initialization
	    void Start ()
	    {
            scroll.ignoreClickedEvent = true;
            cells = new List<GameObject>();
		    GameObject content = contentLayer;
            for (int i = 0; i < content.transform.childCount; i++)
            {
			    cells.Add(content.transform.GetChild(i).gameObject);
            }
	    }
        public GameObject contentLayer
	    {
		    get
            {
                return scroll.content.gameObject;
            } 
	    }
        /// <summary>
        /// Looked up with GetComponent on every access, so this object must carry a ScrollRect or
        /// every use throws on null.
        /// </summary>
        public ScrollRect scroll
	    {
		    get
            {   
                return this.gameObject.GetComponent<ScrollRect>();
            }   
	    }
        

        /// <summary>
        /// Uses the first empty slot. When the grid is full the item is dropped without any signal.
        /// </summary>
        public void addThing(Thing thing)
        {
            knapsackCell cell = nextEmptyGrid();
            if (null != cell)
            {
                cell.refresh(thing);
            }
        }

        /// <summary>
        /// Scans every slot in order and collects each cell whose thing compares equal with ==.
        /// Slots without a knapsackCell are skipped.
        /// </summary>
        public List<knapsackCell>findCellsOfTheSameThing(Thing thing)
        {
            List<knapsackCell> matchingCells = new List<knapsackCell>();
            foreach (GameObject cell  in cells)
            {
                knapsackCell tempCell = cell.GetComponent<knapsackCell>();
                if(null != tempCell && tempCell.thing == thing)
                {
                    matchingCells.Add(tempCell);
                }
            }
            return matchingCells;
        }

        /// <summary>
        /// Only occupied cells whose thing is a Goods are compared, so other kinds of Thing never
        /// match.
        /// </summary>
        public List<knapsackCell>findCellsByStoreId(int storeid)
        {
            List<knapsackCell> matchingCells = new List<knapsackCell>();
            foreach (GameObject cell  in cells)
            {
                knapsackCell tempCell = cell.GetComponent<knapsackCell>();
                if(null != tempCell && !tempCell.isEmpty())
                {
                    Goods good =  tempCell.thing as Goods;
                    if (null != good && good.storeId == storeid)
                    {
                        matchingCells.Add(tempCell);
                    }
                }
            }
            return matchingCells;
        }

        /// <summary>
        /// Empties occupied cells in place without shifting anything, unlike removeThing.
        /// </summary>
        public void clearThings()
	    {
            foreach (GameObject cell  in cells)
            {
                knapsackCell tempCell = cell.gameObject.GetComponent<knapsackCell>();
                if (null == tempCell || tempCell.isEmpty())
                {
                    continue;
                }
                tempCell.clear();
            }
	    }
        /// <summary>
        /// Goes through touchedCancel with null touches. This drags back and unmarks selectedItem
        /// and fires CANCEL, but leaves multiSelectedItems untouched.
        /// </summary>
        public void cancelSelected()
        {
            this.touchedCancel(null);
        }
        /// <summary>
        /// Unmarks every marked cell and forgets the touch target without firing any callback.
        /// </summary>
        public void clearSelectedState()
        {
            if (null != multiSelectedItems)
            {
                foreach (knapsackCell cell in multiSelectedItems)
                {
                    cell.unSelected();
                }
                multiSelectedItems.Clear();
            }
            selectedItem = null;
        }
        /// <summary>
        /// Null or empty cells are ignored. Otherwise the gap is closed by shifting the later slots
        /// forward.
        /// </summary>
        public void removeThingInCell(knapsackCell cell)
        {
            if (null == cell || cell.isEmpty())
            {
                return;
            }
            cell.clear();
            moveForwardFrom(cell);
        }
        /// <summary>
        /// Tries the cell currently under the touch first, then the first slot in order that
        /// contains the item. Only that one cell is emptied, even if several contain the item.
        /// </summary>
        public void removeThing(Thing removedItem)
	    {
            if (null == removedItem)
            {
                return;
            }
            knapsackCell cell = selectedItem;
            if (null == cell || !cell.containsThing(removedItem))
            {
                foreach (GameObject item  in cells)
                {
                    knapsackCell temp = item.GetComponent<knapsackCell>();
                    if (null != temp && temp.containsThing(removedItem))
                    {
                        cell = temp;
                        break;
                    }
                }
            }
            else
            {
                // The touched cell is about to be emptied, so it stops being the touch target.
                selectedItem = null;
            }

            if (null != cell)
            {
                cell.clear();
                moveForwardFrom(cell);
            }
	    }
        /// <summary>
        /// Full means no slot carrying a knapsackCell reports itself empty.
        /// </summary>
        public bool isFull()
	    {
            return null == this.nextEmptyGrid();
	    }
        public knapsackCell nextEmptyGrid()
	    {
            foreach (GameObject item  in cells)
            {
                knapsackCell cell = item.GetComponent<knapsackCell>();
                if (null != cell && cell.isEmpty())
                {
                    return cell;
                }
            }
            return null;
        }
        private int indexOfCell(knapsackCell cell)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cell.gameObject == cells[i])
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Copies each later slot's thing and icon one slot toward the front, starting at the
        /// emptied slot, then clears the last slot. Example with four slots A, _, C, D after
        /// clearing index 1: slot 1 gets C, slot 2 gets D, the loop stops, and the final clear
        /// leaves A, C, D, _. Every slot must carry a knapsackCell, or GetComponent yields null and
        /// the copy throws.
        /// </summary>
        private void moveForwardFrom(knapsackCell cell)
        {
            int index = indexOfCell(cell);
            // A cell that is not in cells, such as one added after Start, causes no shift.
            if (-1 == index)
            {
                return ;
            }

            for (int i = index; i < cells.Count - 1; i++)
            {
                knapsackCell destCell = cells[i].GetComponent<knapsackCell>();
                knapsackCell sourceCell = cells[i+1].GetComponent<knapsackCell>();
                destCell.resetThing(sourceCell.thing,sourceCell.iconTexture());
            }
            knapsackCell lastCell = cells[cells.Count-1].GetComponent<knapsackCell>();
            lastCell.clear();
        }
        
        /// <summary>
        /// Only the vertical flag changes. setViewPointMarskEnable sets the same flag during every
        /// gesture, so after any touch ends or is cancelled it is true again.
        /// </summary>
        public void enableScroll(bool enable)
        {
            scroll.vertical = enable;
        }
        public bool isEnableScroll()
	    {
		    return scroll.vertical;
	    }

        /// <summary>
        /// Instantiates a copy under the content layer only while the child count is below row *
        /// col, so nothing is ever added when either is zero. The name uses the child count before
        /// parenting, so the first copy into an empty content is named cell0.
        /// </summary>
        public void addCell(GameObject cell)
        {
            if (null == cell)
            {
                return;
            }

            if (row * col <= contentLayer.transform.childCount)
            {
                return;
            }
            
            GameObject newCell = UnityEngine.Object.Instantiate(cell);
            newCell.name = "cell" + contentLayer.transform.childCount;
            newCell.transform.SetParent(contentLayer.transform);
            newCell.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// Loads from a Prefabs folder under Resources. A missing prefab makes the cast yield null,
        /// and addCell then returns early.
        /// </summary>
        public void addCell(String prefabName)
	    {
            GameObject prefab = Resources.Load("Prefabs/"+prefabName) as GameObject;
            this.addCell(prefab);
	    }
        
        
        /// <summary>
        /// Keeps the width and sets the height to whole rows times CELL_SIZE.y. For example, 7
        /// children with col 3 give 7 / 3 = 2 rows in integer division, which is 200 units.
        /// </summary>
        public void updateContentSize()
	    {
            GameObject content = contentLayer;
            RectTransform contentTrans = content.GetComponent<RectTransform>();
		    int row = content.transform.childCount / col;
            contentTrans.sizeDelta = new Vector2(contentTrans.sizeDelta.x, CELL_SIZE.y * row);
	    }
        /// <summary>
        /// Returns the first child in sibling order whose area contains the point.
        /// </summary>
        private GameObject childAtPoint(Vector2 point)
        {
            GameObject content = contentLayer;
            foreach (Transform child  in content.transform)
            {
                if (child.gameObject.containsPoint(point))
                {
                    return child.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Scrolling and the viewport mask are switched together, keyed on scroll.vertical, so the
        /// mask only changes when the vertical flag actually differs. The viewport must carry a UI
        /// Mask.
        /// </summary>
        private void setViewPointMarskEnable(bool enable)
        {
            if (scroll.vertical == enable)
            {
                return;
            }

            scroll.vertical = enable;
            scroll.viewport.GetComponent<UnityEngine.UI.Mask>().enabled = enable;
        }

        /// <summary>
        /// Returns an empty list, not null, when nothing has been marked yet.
        /// </summary>
        public List<Thing> getMultiSelectedThings()
        {
            List< Thing> items = new List< Thing>();
            if (null != multiSelectedItems)
            {
                foreach (knapsackCell item  in multiSelectedItems)
                {
                    items.Add(item.thing);
                }
            }
            return items;
        }

        /// <summary>
        /// Switches the mode and drops all current marks, so marks made in one mode never carry
        /// over into the other.
        /// </summary>
        public void resetMultiSelectedInfo(bool enable, String multiselectedImage)
        {
            enableMultiSelected = enable;
            multiSelectedImageName = multiselectedImage;
            if (null != multiSelectedItems)
            {
                foreach (knapsackCell item  in multiSelectedItems)
                {
                    item.unSelected();
                }
                multiSelectedItems.Clear();
            }
        }
        public bool isInMultiSelectedState
	    {
		    get
		    {
			    return enableMultiSelected;
		    }
	    }
        /// <summary>
        /// The cell is always marked first. In multi-select, pushing a cell that is already marked
        /// unmarks it again, so it works as a toggle. In single-select, a new cell replaces the one
        /// marked cell, and repeating the same cell keeps it.
        /// </summary>
        private void pushSelectedItem(knapsackCell cell)
	    {
            if (null == cell)
            {
                return;
            }
            cell.selected(multiSelectedImageName);
            if (null == multiSelectedItems)
            {
                // The first push creates the list holding this cell, in either mode.
                multiSelectedItems = new List<knapsackCell> { cell };
                return;
            }

            if (enableMultiSelected)
            {//多选状态
                if (multiSelectedItems.Contains(cell))
                {
                    cell.unSelected();
                    multiSelectedItems.Remove(cell);
                }
                else
                {
                    multiSelectedItems.Add(cell);
                }
            }
            else
            {//单选状态
                if (multiSelectedItems.Count > 0)
                {
                    if (multiSelectedItems.Contains(cell))
                    {
                        return;
                    }
                    multiSelectedItems[0].unSelected();
                    multiSelectedItems.RemoveAt(0);
                }
                multiSelectedItems.Add(cell);
            }
        }
        public float priority
	    {
		    get
		    {
			    return 0;
		    }
	    }
	    
        public bool swallowsTouches
	    {
		    get
		    {
			    return false;
		    }
	    }
        /// <summary>
        /// Only the first touch is read. The gesture is claimed only when it starts inside this
        /// object on an occupied slot, and scrolling and the mask are then switched off while the
        /// item is held.
        /// </summary>
        public bool touchedBegin(MTouch[] touches) {
            if (!this.gameObject.containsPoint(touches[0].position))
            {
                return false;
            }

            
            GameObject child = this.childAtPoint(touches[0].position);
            if (null != child)
            {
                this.selectedItem = child.GetComponent<knapsackCell>();
                if (null != this.selectedItem && !this.selectedItem.isEmpty())
                {
                    setViewPointMarskEnable(false);
                    return true;
                }
            }
            // Touches on empty slots or gaps clear the target, so later moves just restore
            // scrolling.
            this.selectedItem = null;
            return false;
        }

        public void touchedMoved(MTouch[] touches) {
            // With no target, or with dragging disabled, scrolling is restored and nothing is
            // reported.
            if (!this.enableDragItem || null == this.selectedItem)
            {
                this.setViewPointMarskEnable(true);
                return;
            }
            // WILL is sent on each move for as long as the cell reports it is not dragged out,
            // before dragout is called.
            if (!this.selectedItem.isDragOut)
            {
                if (null != this.callback)
                {
                    this.callback(IDelegate.ACTION.WILL, new ArrayList { this.selectedItem.thing});
                }
            }
            if (null != this.selectedItem)
            {
                 this.selectedItem.dragout(touches[0].position);
                 if (null != this.callback)
                 {
                     // MOVED carries the cell's original position and the current touch position.
                     this.callback(IDelegate.ACTION.MOVED, new ArrayList { this.selectedItem.originalPosition, touches[0].position});
                 }
            }
        }
        public void touchedEnd(MTouch[] touches) {
            // A release outside the grid reports a held item as dropped with DID, and selectedItem
            // is kept. Inside the grid, a dragged-out item or a missing target is handled as a
            // cancel. Otherwise, a release on the same cell where the touch began counts as a
            // click.
            if (!this.gameObject.containsPoint(touches[0].position))
	        {
                this.setViewPointMarskEnable(true);
		        
                if (this.enableDragItem && null != this.selectedItem)
                {
                    if (null != this.callback)
                    {
                        this.callback(IDelegate.ACTION.DID, null);
                    }
                }
	        }
	        else
	        {   
                if (null == this.selectedItem || this.selectedItem.isDragOut)
                {
                    this.touchedCancel(touches);
                }
                else
                {
                    this.setViewPointMarskEnable(true);
                    GameObject child = this.childAtPoint(touches[0].position);
                    // A release on a different slot only restores scrolling.
                    if (null != child && child == this.selectedItem.gameObject)
                    {
                        this.pushSelectedItem(this.selectedItem);
                        if (null != this.callback)
                        {
                            this.callback(IDelegate.ACTION.CLICK, new ArrayList {this.selectedItem.thing});
                        }
                    }
                }   
	        }
        }
        /// <summary>
        /// Touches may be null, since cancelSelected passes null, and they are never read.
        /// </summary>
        public void touchedCancel(MTouch[] touches) {
            this.setViewPointMarskEnable(true);
            if (null != this.selectedItem)
            {
                this.selectedItem.unSelected();
                this.selectedItem.dragBack();
                if (null != this.callback)
                {
                    this.callback(IDelegate.ACTION.CANCEL, null);
                }
		    }
            this.selectedItem = null;
	    }
    }
}
