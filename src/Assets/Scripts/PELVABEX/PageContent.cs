/*
 * Holds one page of knapsack cells, which are this object's children, and keeps the filled cells
 * packed at the front. Start collects the children into cells. addThing fills the first empty
 * slot, and removal clears a cell and then shifts each later cell's thing one slot forward so that
 * no gap is left. refresh and addCell grow or shrink the children to row * col when the page's
 * grid size changes, and they update cells only once Start has created it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PELVABEX
{
    public sealed class PageContent : MonoBehaviour    
    {
        [HideInInspector]
        public int row;

        [HideInInspector]
        public int col;

        /// <summary>
        /// Child objects in sibling order; the code reads a knapsackCell component from them
        /// without a null check in moveForwardFrom.
        /// </summary>
        private List<GameObject> cells;
        
        [HideInInspector]
        public bool isDirty = false;

        void Start()
        {
            cells = new List<GameObject>();
            for (int i = 0; i < gameObject.transform.childCount; ++i)
            {
                cells.Add(gameObject.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Because items stay packed, the first empty slot is right after the last filled one;
        /// returns false when the page is full.
        /// </summary>
        public bool addThing(Thing item)
        {
            knapsackCell nextEmpty = nextEmptyGrid();
            if (null != nextEmpty)
            {
                nextEmpty.refresh(item);
                return true;
            }
            return false;
        }

        public void clear()
        {
            foreach (GameObject cell in cells)
            {
                knapsackCell kc = cell.GetComponent<knapsackCell>();
                if (null != kc)
                {
                    kc.clear();
                }
            }
        }

        // for hittest
        public GameObject cellAtPoint(Vector2 point)
        {
            // Returns the first cell whose area contains the point, using the containsPoint
            // extension, or null when no cell does.
            foreach (GameObject cell in cells)
            {
                if (cell.containsPoint(point)) 
                    return cell;
            }
            return null;
        }
        /// <summary>
        /// Compares GameObjects; returns -1 for a cell that is not on this page, and
        /// moveForwardFrom then does nothing.
        /// </summary>
        private int indexOfCell(knapsackCell cell)
        {
            for (int i = 0; i < cells.Count; ++i) { if (cell.gameObject == cells[i]) return i; }
            return -1;
        }

        public List<knapsackCell> findCellsOfTheSameThing(Thing thing) 
        {
            List<knapsackCell> ret = new List<knapsackCell>();
            foreach (GameObject cell in cells)
            {
                knapsackCell kc = cell.GetComponent<knapsackCell>();
                if (null != kc && kc.thing == thing) ret.Add(kc);
            }
            return ret;
        }

        public List<knapsackCell> findCellByKnapsackId(int knapsackid)
        {
            List<knapsackCell> ret = new List<knapsackCell>();
            foreach (GameObject cell in cells)
            {
                knapsackCell kc = cell.GetComponent<knapsackCell>();
                if (null != kc && !kc.isEmpty()) 
                {
                    // Only Goods carry a knapsackId, so filled cells that hold other kinds of
                    // Thing are skipped.
                    Goods goods = kc.thing as Goods;
                    if (null != goods && goods.knapsackId == knapsackid) ret.Add(kc);
                }
            }
            return ret;

        }

        public void removeThingInCell(knapsackCell cell)
        {
            if (null == cell || cell.isEmpty()) return;
            // remove
            cell.clear();
            // move forward one by one
            moveForwardFrom(cell);
        }

        private void moveForwardFrom(knapsackCell cell)
        {
            int index = indexOfCell(cell);
            if (-1 == index) return;
            // Each slot takes the thing and icon of the slot after it, and the last slot is
            // cleared afterwards. For example, A,_,C,D with slot 1 just cleared becomes A,C,D,_.
            for (int i = index; i < cells.Count - 1; ++i)
            {
                knapsackCell cellFront = cells[i].GetComponent<knapsackCell>();
                knapsackCell cellBack = cells[i + 1].GetComponent<knapsackCell>();
                cellFront.resetThing(cellBack.thing, cellBack.iconTexture());
            }

            cells[cells.Count - 1].GetComponent<knapsackCell>().clear();
        }

        // remove from grid table from the first one.
        // when removes one item, the middle or tail can not has empty hole
        // so, when we remove an item, the items should move forwards one by one.
        // if item not in the grid, we will do nothing.
        public bool removeThing(Thing removedItem, bool cleanup = false) 
        {
            if (null == removedItem) return false;

            foreach (GameObject cell in cells)
            {
                knapsackCell kc = cell.gameObject.GetComponent<knapsackCell>();
                // Only the first filled cell whose thing Equals removedItem is removed, even if
                // later cells hold equal things.
                if (null != kc && false == kc.isEmpty() && kc.thing.Equals(removedItem))
                {
                    kc.clear();
                    moveForwardFrom(kc);
                    
                    // moforwardFrom的时候将remove出去的拿到最后面 ，如果是清理页面
                    // 就要实际删除本身，然后新添加一个。
                    if (cleanup)
                    {
                        // The last slot is replaced instead of being reused: its object is taken
                        // out of cells and destroyed, and addCell then appends a fresh one.
                        // addCell passes its row * col check only because DestroyImmediate has
                        // already lowered childCount.
                        GameObject last = cells[cells.Count - 1];
                        cells.Remove(last);
                        DestroyImmediate(last);

                        // Loads the prefab from Resources at "Prefabs/knapsackCell".
                        addCell("knapsackCell");
                    }
                    return true;
                }
            }
            return false;
        }
        knapsackCell nextEmptyGrid()
        {
            for (int i = 0; i < cells.Count; ++i)
            {
                knapsackCell kc = cells[i].GetComponent<knapsackCell>();
                if (null != kc && kc.isEmpty()) return kc;
            }
            return null;
        }


        // 当Page切片的对应规格改变的时候
        public void refresh(int row, int col, GameObject cell)
        {
            this.row = row;
            this.col = col;
            int n = row * col;
            int curChildCount = base.transform.childCount;
            if (n < curChildCount)
            {
                // Goes from the highest index down. DestroyImmediate detaches each child at once,
                // so the remaining indices stay valid. For example, a 3x4 grid shrunk to 2x4
                // destroys children 11 to 8.
                for (int i = curChildCount - 1; i >= n; --i)
                {
                    if (null != cells) cells.Remove(base.transform.GetChild(i).gameObject);
                    DestroyImmediate(base.transform.GetChild(i).gameObject);
                }

            }
            else
            {
                // Only the missing count is added. For example, a 3x4 grid (12) with 8 children
                // adds 4 cells.
                n = Mathf.Max(0, n - curChildCount);
                for (int i = 0; i < n; ++i)
                {
                    addCell(cell);
                }
            }
        }


        // 添加空白的
        public void addCell(GameObject cell)
        {
            if (null == cell) return;
            // Refuses to exceed row * col children, so row and col must be set before cells are
            // added; with either of them at 0, nothing is added.
            int n = this.row * col;
            if (n > base.transform.childCount)
            {
                GameObject instance = Instantiate(cell);
                instance.transform.parent = base.transform;
                instance.transform.localScale = new Vector3(1, 1, 1);
                if (null != cells) cells.Add(instance);
            }
        }
        public void addCell(string prefabName)
        {
            GameObject cell = Resources.Load("Prefabs/" + prefabName) as GameObject;
            addCell(cell);
        }
    }
}
