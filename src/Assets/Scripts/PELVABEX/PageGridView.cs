/*
 * Builds a paged grid of knapsack cells inside a ScrollRect that is set to page scrolling, with
 * one PageContent child of scroll.content per page, and turns touches on it into selection and
 * drag-out events. reset and resetCellType must be called before pages are created, because
 * insertPageContent reads row, col, spacing, padding and cell type when it builds each page.
 * Page-level operations look a page up through scroll.pageContentAt and hand the work to its
 * PageContent. The touch handlers share selectedItem, touchBegan and isDrag, and they report WILL,
 * MOVED, DID, CLICK and CANCEL through callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

namespace PELVABEX
{
    public class PageGridView : MonoBehaviour, ITouch
    {
        // Attribute perporities
        private static Vector2 CELL_SIZE = new Vector2(100, 100);
        private knapsackCell.TYPE cellType = knapsackCell.TYPE.KNAPSACK;

        
        private ScrollRect _scrollRect;
        // for paged GridLayout
        public ScrollRect scroll
        {
            get
            {
                // Caches the ScrollRect on first use; if the object has none, the assignment
                // yields null and the lookup runs again on the next access.
                if (null == _scrollRect) return _scrollRect = gameObject.GetComponent<ScrollRect>();
                return _scrollRect;
            }
        }

        public int getCurrentPage()
        {
            // Returns currentPage plus one, so a currentPage of 0 gives 1, while the other methods
            // here pass currentPage itself to pageContentAt.
            return scroll.currentPage + 1;
        }

        private int row;
        private int col;
        private Vector2 cellSpace;
        private Vector2 paddingLeftTop;

        public IDelegate.onHandleAction callback;
        /// <summary>
        /// selectedItem is the filled cell hit in touchedBegin. preSelectedItem is the last clicked
        /// cell, and it is unselected when another cell is clicked.
        /// </summary>
        knapsackCell selectedItem;
        knapsackCell preSelectedItem;
        Vector2 touchBegan;
        /// <summary>
        /// 15 degrees in radians (about 0.2618); isDragInTheVertical compares against its tangent,
        /// about 0.268.
        /// </summary>
        float angle = 15 * Mathf.PI / 180;
        bool isDrag = false;

		void Awake () {
            // Set in Awake so that page scrolling is in place before any page is inserted.
            scroll.scrollType = ScrollRect.SCROLL.PAGE;
		}

        // Use this for initialization
        void Start()
        {
        }

        public void reset(int row, int col)
        {
            // Zero spacing and zero padding.
            this.reset(row, col, Vector2.zero, Vector2.zero);
        }

        public void reset(int row, int col, Vector2 cellSpace, Vector2 paddingLeftTop)
        {
            this.row = row;
            this.col = col;
            this.cellSpace = cellSpace;
            this.paddingLeftTop = paddingLeftTop;
        }
        public void resetCellType(knapsackCell.TYPE type)
        {
            cellType = type;
        }
        public void addNewPageContent()
        {
            insertPageContent();
        }

        public void insertPageContent(int insertIndex = -1)
        {
            // Each page is a new object whose RectTransform is sized to scroll.viewPointSize, so a
            // page fills the view.
            GameObject content = new GameObject();
            RectTransform rt = content.AddComponent<RectTransform>();
            rt.sizeDelta = scroll.viewPointSize;

            // set layout
            initPageContentGridLayoutSetting(content.AddComponent<GridLayoutGroup>());

            // create cell
            initPageCells(content.AddComponent<PageContent>(), row, col);

            // add to scroll
            scroll.insertPageContent(content, insertIndex);
        }

        private void initPageContentGridLayoutSetting(GridLayoutGroup layout)
        {
            if (null != layout)
            {
                layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                layout.constraintCount = col;
                // Uses the fixed 100x100 size, whereas refreshPageConentGridSetting takes the size
                // from the cell prefab.
                layout.cellSize = CELL_SIZE;
                layout.spacing = cellSpace;
                // Padding is truncated to int, so 12.7 becomes 12.
                layout.padding.left = (int)paddingLeftTop.x;
                layout.padding.top = (int)paddingLeftTop.y;
            }
        }

        private void initPageCells(PageContent content, int row, int col)
        {
            // row and col go on the content before addCell is called, because addCell stops once
            // row * col children exist.
            content.row = row;
            content.col = col;
            // create cells
            GameObject cell = Resources.Load(knapsackCell.cellResouce(cellType)) as GameObject; // "Prefabs/knapsackCell"
            // Each addCell instantiates a copy of the same loaded prefab, giving row * col cells.
            int n = row * col;
            for (int i = 0; i < n; ++i)
            {
                content.addCell(cell);
            }
        }

        public int pages
        {
            get
            {
                return scroll.content.transform.childCount;
            }
            set
            {
                // Shrinking removes pages one at a time through removeLastPage, and growing
                // appends them; for example, going from 5 to 3 makes two removals and going from 3
                // to 5 makes two additions.
                int curValue = scroll.content.transform.childCount;
                if (curValue == value) return;
                if (value < curValue)
                {
                    int n = curValue - value;
                    for (int i = 0; i < n; ++i)
                    {
                        removeLastPage();
                    }
                }
                else
                {
                    for (int i = curValue; i < value; ++i)
                    {
                        addNewPageContent();
                    }
                }
            }
        }

        public void removeLastPage()
        {
            removePageAtIndex(-1);
        }

        public void removePageAtIndex(int pageIndex)
        {
            GameObject remPage = scroll.pageContentAt(pageIndex);
            if (null == remPage)
            {
                return;
            }
            else
            {
                PageContent content = remPage.GetComponent<PageContent>();
                // A page without a PageContent is left in the scroll.
                if (null != content)
                {
                    content.clear();     // clear the item before destroy it!!!
                    scroll.removePageAtIndex(pageIndex);
                }
            }
        }

        public void resetDirtyFlagAtPage(int page, bool dirty)
        {
            GameObject curPage = scroll.pageContentAt(page);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                // The dirty flag lives on the page's PageContent. A page that is not found is
                // ignored here and reads as false in getDirtyFlagOfPage.
                content.isDirty = dirty;
            }
        }

        public bool getDirtyFlagOfPage(int page)
        {
            GameObject curPage = scroll.pageContentAt(page);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                return content.isDirty;
            }
            return false;
        }
        public void clearThingsAtPage(int page)
        {
            GameObject curPage = scroll.pageContentAt(page);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                content.clear();
            }
        }

        public List<knapsackCell> findCellsOfTheSameThingAtPage(int page, Thing thing)
        {
            GameObject curPage = scroll.pageContentAt(page);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                return content.findCellsOfTheSameThing(thing);
            }
            else
            {
                return new List<knapsackCell>();
            }
        }
        public void removeThingInCellAtPage(int page, knapsackCell cell)
        {
            GameObject curPage = scroll.pageContentAt(page);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                content.removeThingInCell(cell);
            }
        }

        public void addThing(Thing item)
        {
            // Only the current page is tried, so a full current page adds nothing and the result
            // of PageContent.addThing is not used.
            GameObject curPage = scroll.pageContentAt(scroll.currentPage);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                content.addThing(item);
            }
        }

        // 删除物品， 只有在拉出来的物品才可以删除
        // 在背包中的物品不可直接删除。  并且我的删除操作是只用来删除拖出来的物品的
        public void removeThing(Thing item)
        {
            // scroll.content
            foreach (Transform child in scroll.content.transform)
            {
                PageContent content = child.gameObject.GetComponent<PageContent>();
                // Pages are searched in child order, and the search stops at the first page that
                // removed the thing; cleanup is false, so the cell objects are kept.
                if (null != content && content.removeThing(item, false)) break;
            }
        }

        public void resetThingAsItemInWareHouse(int page, int knapsackid, Goods item)
        {
            GameObject curPage = scroll.pageContentAt(page);
            if (null != curPage)
            {
                PageContent content = curPage.GetComponent<PageContent>();
                // Every cell on the page whose Goods has this knapsackid gets item's storeId.
                List<knapsackCell> cells = content.findCellByKnapsackId(knapsackid);
                foreach (knapsackCell cell in cells)
                {
                    (cell.thing as Goods).storeId = item.storeId;
                } 
            }
        }
        public void cancelSelected()
        {
            // touchedCancel does not read its touches argument, so null is passed.
            touchedCancel(null);
        }
        GameObject childAtPoint(Vector2 point)
        {
            // Hit testing covers only the current page's cells.
            GameObject curPage = scroll.pageContentAt(scroll.currentPage);
            if (null == curPage) return null;
            PageContent content = curPage.GetComponent<PageContent>();
            if (null == content) return null;
            return content.cellAtPoint(point);
        }
        private void setViewPointMarskEnable(bool enable)
        {
            // During a drag, horizontal scrolling and the viewport Mask are turned off so that the
            // page stays still and the dragged item can show outside the viewport; end and cancel
            // turn both back on.
            scroll.horizontal = enable;
            scroll.viewport.GetComponent<Mask>().enabled = enable;
        }
        private bool isDragInTheVertical(Vector2 toPoint)
        {
            Vector2 offset = toPoint - touchBegan;
            if (Mathf.Abs(offset.y) < Mathf.Abs(offset.x)) return false;
            // A zero offset fails the check above (NaN here, and NaN >= 0 is false), so it is not
            // vertical. For example, an offset of (2,10) gives k = 0.2 < 0.268 and counts as
            // vertical, while (10,10) gives k = 1 and does not.
            float k = Mathf.Abs(offset.x / offset.y);
            return k >= 0 && k < Mathf.Tan(angle);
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
                // default value = false, let msg not swallow and goting on passing
                return false;
            }
        }

        public bool touchedBegin(MTouch[] touches)
        {
            // Only the first touch is used, and only when it lies inside this view.
            if (!gameObject.containsPoint(touches[0].position)) return false;
            GameObject cell = childAtPoint(touches[0].position);
            if (null != cell)
            {
                selectedItem = cell.GetComponent<knapsackCell>();
                // Returns true only for a filled cell; it records the start point there and clears
                // isDrag.
                if (null != selectedItem && !selectedItem.isEmpty())
                {
                    touchBegan = touches[0].position;
                    isDrag = false;
                    return true;
                }
            }
            selectedItem = null;
            return false;
        }

        public void touchedMoved(MTouch[] touches)
        {
            // A drag begins only when the movement from touchBegan is within 15 degrees of
            // vertical; until then each move checks again. Once isDrag is true, later moves go on
            // in any direction.
            if (null == selectedItem || (!isDrag && !isDragInTheVertical(touches[0].position)))
            {
                isDrag = false;
                return;
            }
            isDrag = true;
            setViewPointMarskEnable(false);

            // let it drag out of the page view point
            if (!selectedItem.isDragOut)
            {
                // WILL is sent with the item's thing only while selectedItem.isDragOut is false,
                // before dragout is called.
                if (null != callback) {
                    callback(IDelegate.ACTION.WILL, new System.Collections.ArrayList(){selectedItem.thing});
                }
            }
            selectedItem.dragout(touches[0].position);
            if (null != callback)
            {
                // MOVED carries the cell's originalPosition and the current touch position.
                callback(IDelegate.ACTION.MOVED, new System.Collections.ArrayList() { selectedItem.originalPosition, touches[0].position });
            }
        }

        public void touchedEnd(MTouch[] touches)
        {
            if (!gameObject.containsPoint(touches[0].position)) {   // 当点击落在了在当前OnScrollRect 之外时
                // A release outside the view restores scrolling and the mask, and reports DID only
                // if a drag was in progress; selectedItem is not cleared or dragged back on this
                // path.
                setViewPointMarskEnable(true);
                if (isDrag && null != callback) callback(IDelegate.ACTION.DID, null);
                return;
            }   

            if (!isDrag)
            {
                GameObject go = childAtPoint(touches[0].position);
                // A tap counts only if it ends on the same cell it began on.
                if (null == go || go.GetComponent<knapsackCell>() != selectedItem) 
                {
                    // must be the same item, or we cancel it.
                    touchedCancel(touches);
                    return;
                }
                // The earlier clicked cell is unselected so that only one cell shows as selected.
                if (null != preSelectedItem) preSelectedItem.unSelected();
                preSelectedItem = selectedItem;
                selectedItem.selected();
                
                // did click a right item
                if (null != callback) {
                    callback(IDelegate.ACTION.CLICK, new System.Collections.ArrayList(){selectedItem.thing});
                }

            }
            else 
            {
                // must be move out of the right page content or onScrollView
                touchedCancel(touches);
            }
        }

        public void touchedCancel(MTouch[] touches)
        {
            // CANCEL is sent even when nothing was selected; a selected item is unselected and
            // dragged back before selectedItem is cleared.
            setViewPointMarskEnable(true);
            if (null != selectedItem)
            {
                selectedItem.unSelected();
                selectedItem.dragBack();
            }
            selectedItem = null;
            if (null != callback) callback(IDelegate.ACTION.CANCEL, null);
        }
        // ------------------------- 计算! ---------------------------------------
        public void refreshPageConentGridSetting(System.Collections.ArrayList context, GameObject cell)
        {
            // This local shadows the static CELL_SIZE and takes the size from the given cell's
            // RectTransform.
            Vector2 CELL_SIZE = cell.transform.GetComponent<RectTransform>().sizeDelta;
            foreach (Transform child in scroll.content.transform)
            {
                GridLayoutGroup layout = child.gameObject.GetComponent<GridLayoutGroup>();
                if (null != layout)
                {
                    layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    // context holds, in this order, row (int), col (int), spacing (Vector2) and
                    // padding (Vector2), the same order that getPageGridSetting fills; unboxing
                    // throws if an entry has another type.
                    layout.constraintCount = (int)context[1];
                    layout.cellSize = CELL_SIZE;
                    layout.spacing = (Vector2)context[2];
                    layout.padding.left = (int)((Vector2)context[3]).x;
                    layout.padding.top = (int)((Vector2)context[3]).y;
                }

                PageContent content = child.gameObject.GetComponent<PageContent>();
                // Each page then adds or destroys cells to match row * col.
                if (null != content) content.refresh((int)context[0], (int)context[1], cell);
            }
        }

        public void getPageGridSetting(out System.Collections.ArrayList context)
        {
            // With no pages, the defaults 0, 0, zero and zero are returned; otherwise only the
            // first page is read.
            context = new System.Collections.ArrayList(){0, 0, Vector2.zero, Vector2.zero};
            
            if (scroll.content.childCount > 0)
            {
                PageContent content = scroll.content.GetChild(0).gameObject.GetComponent<PageContent>();
                if (null != content)
                {
                    context[0] = content.row;
                    context[1] = content.col;
                    GridLayoutGroup layout = scroll.content.GetChild(0).gameObject.GetComponent<GridLayoutGroup>();
                    context[2] = layout.spacing;
                    // The integer padding is packed back into a Vector2 so that
                    // refreshPageConentGridSetting can read it as context[3].
                    context[3] = new Vector2(layout.padding.left, layout.padding.top);
                }
            }
        }
    } // end of class.
}
