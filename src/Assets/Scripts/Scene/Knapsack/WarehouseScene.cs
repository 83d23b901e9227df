/*
 * Drives the warehouse screen, which pairs a paged grid of stored goods with the knapsack grid
 * inherited from the base scene and lets the player drag goods between them. Warehouse pages are
 * filled lazily: a page is flagged dirty and rebuilt from the warehouse model only when it is
 * shown, while update events for the visible page patch its cells in place. Drags in either
 * direction share selectedThing and confirmTheAction. The item is previewed in the other grid once
 * the pointer leaves the source grid, and the move reaches the warehouse model only on a confirmed
 * release.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using PELVABEX;

public class WarehouseScene : KnapsackScene
{
    protected PageGridView pageGridView;
    /// <summary>
    /// Set while a drag has left its source grid, so a release should commit the move; it is
    /// cleared again when the drag comes back, commits or is cancelled.
    /// </summary>
    protected bool confirmTheAction;
    /// <summary>
    /// Knapsack tab chosen by checkCondition for the dragged warehouse item; it is -1 from the
    /// start of a drag until that check runs.
    /// </summary>
    protected int tabIndex;
    /// <summary>
    /// Knapsack goods the dragged item would merge into; when non-null, the preview re-splits this
    /// stack instead of adding a separate thing. It is reset to null at the start of every
    /// warehouse drag.
    /// </summary>
    protected Goods overlayTarget;
    
    public override void initSpecialView()
    {
        base.initSpecialView();
        // Drags that start on the warehouse page arrive here, while onHandleGridAction handles
        // drags whose source is gridEditor.
        pageGridView.callback = handlePageGridViewEvent;
        // The previous page index is ignored; only the newly shown page may need rebuilding.
        pageGridView.scroll.addPageViewChangedListener(delegate(int pageIndex, int prePageIndex)
        {
            onPageViewChanged(pageIndex);
        });
    }
    

    #pragma warning disable 162 , 168
    /// <summary>
    /// Rebuilds one view page from the warehouse model, but only if it is flagged dirty. View pages
    /// are zero-based while the warehouse is asked for pageIndex + 1, so view page 0 shows
    /// warehouse page 1. Each stored entry goes through splitGoods, which can yield several things
    /// for one goods entry, each added as its own cell. The dirty flag is cleared afterwards, so
    /// later visits reuse the cells already built.
    /// </summary>
    void onPageViewChanged(int pageIndex)
    {
        if(!pageGridView.getDirtyFlagOfPage(pageIndex))
        {
            return ;
        }
        pageGridView.clearThingsAtPage(pageIndex);
        List<Goods> items = warehouse().itemsAtPageIndex(pageIndex + 1);
        foreach(Goods item in items)
        {
            splitGoods(item, delegate(Goods thing)
            {
                pageGridView.addThing(thing);
            });
        }
        pageGridView.resetDirtyFlagAtPage(pageIndex, false);

    }
    /// <summary>
    /// Sets up the warehouse grid and the knapsack tabs, waits until the coroutine resumes, then
    /// marks every page dirty and fills only the first one. The other page stays dirty until it is
    /// scrolled to.
    /// </summary>
    public override IEnumerator initData()
    {
        pageGridView.resetCellType(knapsackCell.TYPE.WAREHOUSE);
        pageGridView.reset(2, 5);
        pageGridView.pages = 2;
        yield return null;
        knapsackTabBar.reset(3, 0);
        for (int i = 0; i < pageGridView.pages; ++i)
        {
            pageGridView.resetDirtyFlagAtPage(i, true);
        }
        // Page 0 is built directly here instead of waiting for a page-change notification.
        onPageViewChanged(0);
    }
    public override void updateCache()
    {
        base.updateCache();
        warehouse().updateCahce();
        updateMoney();
    }
    //warehouse
    protected Warehouse warehouse()
    {
        return Director.Instance.Center.warehouse;
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // The base OnEnable runs first; this adds the warehouse and money events that eventHandle
        // dispatches.
        dispatcher.addEventListeners(eventHandle, new Event.EVENT[] { Event.EVENT.WAREHOUSE_UPDATE, Event.EVENT.ACTOR_UPDATE_MONEY ,Event.EVENT.WAREHOUSE_UPDATE_ITEM} );
    }
    public override void eventHandle(Event e)
    {
        switch (e.name)
        {
            case Event.EVENT.LOGIN:
                break;
            case Event.EVENT.WAREHOUSE_UPDATE://减少/增加物品
                // userInfo carries [page number, removed goods, added goods, updated goods]. The
                // page number is compared directly with getCurrentPage(), but every per-page call
                // on the view uses pageIndex - 1.
                int pageIndex = Extension.toInt(e.userInfo[0]);
                // An update for a page that is not on screen only marks it dirty, so
                // onPageViewChanged rebuilds it from the model when it is next shown.
                if(pageIndex != pageGridView.getCurrentPage())
                {
                    pageGridView.resetDirtyFlagAtPage(pageIndex - 1, true);
                    break;
                }
                List<Goods> removedGoods = e.userInfo[1] as List<Goods>;
                foreach(Goods item in removedGoods)
                {
                    pageGridView.removeThing(item);
                }
                List<Goods> addedGoods = e.userInfo[2] as List<Goods>;
                foreach(Goods item in addedGoods)
                {
                    splitGoods(item, delegate(Goods thing)
                    {
                        pageGridView.addThing(thing);    
                    });
                }
                // Each updated item reuses the cells that already hold it, in order. New things
                // are added when the new split has more pieces, and leftover cells are removed
                // when it has fewer. Example: an item held in 3 cells that now splits into 2
                // resets cells 0 and 1 and removes cell 2; one that now splits into 4 resets all 3
                // and adds one.
                List<Goods> updatedGoods = e.userInfo[3] as List<Goods>;
                foreach (Goods item in updatedGoods)
                {
                    List<knapsackCell> cells = pageGridView.findCellsOfTheSameThingAtPage(pageIndex - 1, item);
                    int cnt = 0;
                    splitGoods(item, delegate(Goods thing)
                    {
                        if (cnt >= cells.Count)
                        {
                            pageGridView.addThing(thing);
                        }
                        else
                        {
                            cells[cnt].resetTotal(thing.total);
                        }
                        ++cnt;
                    });
                    while (cnt < cells.Count)
                    {
                        pageGridView.removeThingInCellAtPage(pageIndex - 1, cells[cnt]);
                        ++cnt;
                    }
                }
                break;
            case Event.EVENT.ACTOR_UPDATE_MONEY:
                // userInfo[0] names the one currency that changed, so only its label is refreshed.
                updateMoney((Actor.MONEY)e.userInfo[0]);
                break;
            case Event.EVENT.KNAPSACK_UPDATE://减少/增加物品
                base.eventHandle(e);
                break;
            case Event.EVENT.WAREHOUSE_UPDATE_ITEM://物品的某些属性修改
                break;
        }
    }

    /// <summary>
    /// Maps goods to a knapsack tab: 0 for Explorer, 1 for Equipment, 2 for anything else,
    /// including null.
    /// </summary>
    protected int tabIndexByGoods(Goods item)
    {
        return item is Explorer ? 0 : item is Equipment ? 1 : 2;
    }

    /// <summary>
    /// With the default NONE, every label in the table is refreshed; otherwise only the label for
    /// key is. Child names under NavigationBar/Currency must match the table, and a key outside the
    /// table throws KeyNotFoundException at the dictionary lookup.
    /// </summary>
    protected void updateMoney(Actor.MONEY key = Actor.MONEY.NONE)
    {
        Actor actor = this.actor();
        Dictionary<Actor.MONEY,string> names = new Dictionary<Actor.MONEY, string>()
        {
            {Actor.MONEY.COIN,"demonMoney"},
            {Actor.MONEY.GAS,"gasMoney"},
            {Actor.MONEY.PELVABEX,"pelvabexMoney"}
        };
        Transform currency = gameObject.transform.FindChild("NavigationBar").FindChild("Currency");
        if (key != Actor.MONEY.NONE)
        {
            currency.FindChild(names[key]).gameObject.GetComponent<IconAndNumber>().updateText(actor.money(key));
        }
        else
        {
            foreach (Actor.MONEY iter in names.Keys)
            {
                currency.FindChild(names[iter]).gameObject.GetComponent<IconAndNumber>().updateText(actor.money(iter));
            }//end foreach
        }

    }
    protected void showTip(string tip , bool show)
    {
        GameObject tipsPanel = gameObject.transform.FindChild("handleTips").gameObject;
        tipsPanel.SetActive(show);
        // Hiding leaves the old text in place; it is replaced the next time a tip is shown.
        if(!show)
        {
            return ;
        }
        tipsPanel.GetComponent<Text>().text = tip;
    }
    /// <summary>
    /// 处理物品编辑过程中的操作，包括是否取出仓库
    /// </summary>
    /// <param name="action"></param>
    /// <param name="context">参数列表</param>
    public override void onHandleGridAction(IDelegate.ACTION action , ArrayList context)
    {
        // Handles knapsack goods dragged toward the warehouse. The item is previewed on the
        // current page at drag start and is armed for the move only while the pointer is outside
        // gridEditor's area.
        switch(action)
        {
            case IDelegate.ACTION.WILL:
                selectedThing = context[0] as Goods;
                pageGridView.addThing(selectedThing);
                break;
            case IDelegate.ACTION.CANCEL:
                if(null != selectedThing)
                {
                    pageGridView.removeThing(selectedThing);
                    selectedThing = null;   
                    confirmTheAction = false;
                }
                break;
            case IDelegate.ACTION.MOVED:
                {
                    Vector2 position = (Vector2)context[1];
                    if(null != selectedThing)
                    {
                        // Leaving the knapsack area arms the move, and coming back disarms it.
                        if(!gridEditor.gameObject.containsPoint(position))
                        {
                            confirmTheAction = true;
                        }
                        else
                        {
                            confirmTheAction = false;
                        }
                    }
                }
                break;
            case IDelegate.ACTION.DID:
                if(confirmTheAction && null != selectedThing)
                {
                    gridEditor.removeThing(selectedThing);
                    // The knapsack cell is removed first, then the item moves to the warehouse
                    // page currently shown.
                    warehouse().moveItemFromKnapsackToWarehouse(selectedThing , pageGridView.getCurrentPage());
                    selectedThing = null;
                    confirmTheAction = false;
                }
                else
                {
                    gridEditor.cancelSelected();
                }
                break;
            case IDelegate.ACTION.CLICK:
                // Clicks open the info panel only when gridEditor is not in multi-select mode.
                if(!gridEditor.isInMultiSelectedState)
                {
                    showGoodsInfoPanel(context[0] as Goods , false);
                    pageGridView.cancelSelected();
                }
                break;
        }
    }

    /// <summary>
    /// Picks the knapsack tab for the dragged item and stores it in tabIndex for confirmAction. A
    /// tab index of -1 is treated as a full knapsack: the tip is shown and the drag is not armed.
    /// </summary>
    public virtual bool checkCondition()
    {
        tabIndex = tabIndexByGoods(selectedThing);
        if(-1 == tabIndex)
        {
            showTip("你背包太满了，移动不了", true);
            return false;
        }
        return true;
    }

    public virtual void confirmAction()
    {
        // The knapsack tab is passed as a string made from tabIndex, so checkCondition must have
        // run for the current drag.
        warehouse().moveItemFromWarehouseToKnapsack(selectedThing, tabIndex.ToString());
    }


    /// <summary>
    /// 处理拖动方块的物品编辑信息
    /// </summary>
    /// <param name="action"></param>
    /// <param name="context"></param>
    void handlePageGridViewEvent(IDelegate.ACTION action , ArrayList context)
    {
        switch(action)
        {
            case IDelegate.ACTION.WILL:
                // A new warehouse drag clears everything left from the previous one: no tab, no
                // confirmation and no merge target.
                tabIndex = -1;
                confirmTheAction = false;
                selectedThing = context[0] as Goods;
                overlayTarget = null;
                break;
            case IDelegate.ACTION.CANCEL:
                // If the item was already previewed in the knapsack, the preview is taken back
                // out.
                if(confirmTheAction)
                {
                    gridEditor.removeThing(selectedThing);
                    selectedThing = null;
                    confirmTheAction = false;
                }
                showTip("",false);
                break;
            case IDelegate.ACTION.MOVED:
                {
                    Vector2 position = (Vector2)context[1];
                    if(null != selectedThing)
                    {
                        // Outside the warehouse page, the preview is built once per excursion,
                        // guarded by confirmTheAction, and only if checkCondition allows it. The
                        // knapsack switches to the item's tab when that tab is not already
                        // selected. The item is then previewed either merged into overlayTarget or
                        // as a new thing.
                        if (!pageGridView.gameObject.containsPoint(position))
                        {
                            if (confirmTheAction)
                            {
                                break;
                            }
                            if (!checkCondition())
                            {
                                break;
                            }
                            showTip(string.Format("将{0}移入背包?", selectedThing.name), true);
                            confirmTheAction = true;
                            if (tabIndex != knapsackTabBar.getSelectedIndex())
                            {
                                knapsackTabBar.onSelectedButton(tabIndex);
                            }
                            if(null != overlayTarget)
                            {
                                handleTheActionWithOverlayTarget(true);
                            }
                            else
                            {
                                gridEditor.addThing(selectedThing);
                            }
                        }
                        else//如果移入区域则取消操作
                        {
                            // Back over the page, the preview is undone the same way it was made,
                            // merged or separate, and the tip is hidden.
                            if (confirmTheAction)
                            {
                                confirmTheAction = false;
                                if(null != overlayTarget)
                                {
                                    handleTheActionWithOverlayTarget(false);
                                }
                                else
                                {
                                    gridEditor.removeThing(selectedThing);
                                }
                                
                            }
                            
                            showTip("", false);
                        }
                    }
                }
                break;
            case IDelegate.ACTION.DID:
                if(confirmTheAction && null != selectedThing)
                {
                    // On a confirmed release, the model move happens first and then the item
                    // leaves the warehouse page. An unconfirmed release only drops the page
                    // selection.
                    confirmAction();
                    pageGridView.removeThing(selectedThing);
                    selectedThing = null;
                    confirmTheAction = false;
                }
                else//操作了，但是没有完成，则取消高亮显示
                {
                    pageGridView.cancelSelected();
                }
                showTip("", false);
                break;
            case IDelegate.ACTION.CLICK:
                // The second argument is true only when this scene is a BlackMarketScene.
                showGoodsInfoPanel(context[0] as Goods , this is BlackMarketScene);
                gridEditor.clearSelectedState();
                break;
        }
    }
    /// <summary>
    /// Re-splits overlayTarget's stack in the knapsack preview. Its cells are reused in order,
    /// things are added for extra pieces, and leftover cells are removed. With added true, the
    /// dragged item's total is included: an overlay of 5 plus a dragged 3 is split as 8. With
    /// false, it is split as the stack's own 5 again, which undoes the preview.
    /// </summary>
    void handleTheActionWithOverlayTarget(bool added)
    {
        List<knapsackCell> cells = gridEditor.findCellsOfTheSameThing(overlayTarget);
        int cnt = 0;
        int total = added ? overlayTarget.total + selectedThing.total : overlayTarget.total;
        splitGoods(total, overlayTarget ,delegate(Goods thing)
        {
            if (cnt >= cells.Count)
            {
                gridEditor.addThing(thing);
            }
            else
            {
                cells[cnt].resetTotal(thing.total);
            }
            ++cnt;
        });
        while (cnt < cells.Count)
        {
            gridEditor.removeThingInCell(cells[cnt]);
            ++cnt;
        }

    }
}
