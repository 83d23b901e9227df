/*
 * Shows one team as a row of explorer spine animations over a strip of placeholder grids, with an
 * equipment slot under each explorer, and handles touches that drag explorers or equipment out of
 * the row. Each explorer covers role.size consecutive grids from the left, and grids before
 * visibleStartIndex are faded out as occupied. Adding takes two steps: willAddExplorer fades the
 * grids and places a faint pending spine, then didAddExplorer commits it or cancelAddExplorer
 * undoes it. Equipment follows the same will/did/cancel pattern, keyed by selectedIndex, and drag
 * results reach the owner through callback as WILL, DID and CANCEL.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TeamLayer : MonoBehaviour , ITouch
{
    /// <summary>
    /// Index of the first grid not covered by an explorer, which equals the total size of the
    /// explorers shown, a pending one included.
    /// </summary>
    private int visibleStartIndex;
    /// <summary>
    /// Children of explorerPanel in sibling order, collected in Start.
    /// </summary>
    private ArrayList grids;
    public int teamNo = 1;
    /// <summary>
    /// explorers[i] pairs with equipments[i]; positions used elsewhere are one-based, so slot n is
    /// equipments[n - 1].
    /// </summary>
    List<SpineSprite> explorers;
    List<GameObject> equipments;
    /// <summary>
    /// One-based slot that an equipment drag is previewing or targeting, or -1 for none.
    /// </summary>
    public int selectedIndex = -1;
    public IDelegate.onHandleAction callback;
    /// <summary>
    /// Number of grids hidden for the pending explorer; zero when nothing is pending.
    /// </summary>
    private int willHideTotal = 0;
    private SpineSprite willAddedSpine = null;
    /// <summary>
    /// Sentinel meaning the bottom edge has not been computed yet.
    /// </summary>
    private float buttom_y = -1281.0f;
    private GameObject explorerPanel;
    SpineSprite selectedSpine = null;
    EquipmentSlot equipmentNode = null;
    /// <summary>
    /// True once a WILL has been sent for equipment dragged away from every explorer, so that WILL
    /// is sent once and later matched by a CANCEL.
    /// </summary>
    bool didCallWillAction = false;
	/// <summary>
	/// Caches the grids and equipment slots from the two panels' children, in sibling order.
	/// </summary>
	void Start () {
        visibleStartIndex = 0;
        grids = new ArrayList();
        equipments = new List<GameObject>();
        explorerPanel = gameObject.transform.FindChild("explorerPanel").gameObject;
        foreach (Transform grid in explorerPanel.transform)
        {
            grids.Add(grid.gameObject);
        }
        GameObject equipList = gameObject.transform.FindChild("equipmentPanel").gameObject;
        foreach (Transform equip in equipList.transform)
        {
            equipments.Add(equip.gameObject);
        }
        explorers = new List<SpineSprite>();
    }

    /// <summary>
    /// Destroys every spine node under explorerPanel, found by the "role" name suffix set in
    /// willAddExplorer. It returns early when the panel has five or fewer children. Children are
    /// walked from the end because DestroyImmediate removes them at once, which would shift the
    /// indices still ahead.
    /// </summary>
    void clearSpines()
    {
        explorerPanel = null == explorerPanel ? gameObject.transform.FindChild("explorerPanel").gameObject : explorerPanel;
        if(explorerPanel.transform.childCount <= 5)
        {
            return ;
        }
        for(int i = explorerPanel.transform.childCount - 1;i >= 0;--i)
        {
            Transform grid = explorerPanel.transform.GetChild(i);
            if(grid.name.EndsWith("role"))
            {
                DestroyImmediate(grid.gameObject);
            }
        }
    }
    /// <summary>
    /// 用队伍信息重置探员展示
    /// </summary>
    public void resetTeamShow(Team team)
    {
        if(null == team)
        {
            return;
        }
        // showGrids(visibleStartIndex) fades every covered grid back in and returns
        // visibleStartIndex to 0, so explorers are laid out again from the first grid. Members are
        // added in list order with an immediate will/did pair, and member i's equipment goes into
        // slot i.
        teamNo = team.Id;
        clearSpines();
        explorers.Clear();
        showGrids(visibleStartIndex);
        foreach (GameObject equip in equipments)
        {
            EquipmentSlot slot = equip.GetComponent<EquipmentSlot>();
            slot.unloadEquipment();
            slot.item = null;
        }
        List<Explorer> curTeam = team.teamMembers;
        for (int i = 0;i < curTeam.Count;++i)
        {
            Explorer explorer = curTeam[i];
            willAddExplorer(explorer);
            didAddExplorer(explorer);
            if(null != explorer.equipmentItem )
            {
                equipments[i].GetComponent<EquipmentSlot>().addEquipment(explorer.equipmentItem);
            }
        }
    }

    /// <summary>
    /// Finds the shown spine by employeeId; returns null when the explorer is not in the row.
    /// </summary>
    SpineSprite spineByExplorer(Explorer role)
    {
        SpineSprite theRole = null;
        foreach(SpineSprite eachRole in explorers)
        {
            if(role.employeeId == eachRole.role.employeeId)
            {
                theRole = eachRole;
                break;
            }
        }
        return theRole;
    }
    //移除探员
    public void removeSpineByExplorer(Explorer role)
    {
        SpineSprite spine = spineByExplorer(role);
        if (null != spine)
        {
            removeSelectedSpine(spine);
        }
    }

    //添加探员
    public void addSpineByExplorer(Explorer role)
    {
        willAddExplorer(role);
        didAddExplorer(role);
        updateSpineByExplorer(role);
    }

    //替换探员
    public void updateSpineByExplorer(Explorer role)
    {
        SpineSprite spine = spineByExplorer(role);
        if(null == spine)
        {
            return;
        }
        // role.position is a one-based slot index; positions outside 1..equipments.Count are
        // ignored.
        if(role.position <= 0 || role. position > equipments.Count)
        {
            return ;
        }
        EquipmentSlot theSlot = equipments[role.position - 1].GetComponent<EquipmentSlot>();
        theSlot.unloadEquipment();
        theSlot.addEquipment(role.equipmentItem);
    }
    /// <summary>
    /// Returns the one-based explorer under a point, or -1. Equipment slots are checked before
    /// spines, and only the first explorers.Count slots are tested, so slots under empty grids are
    /// never a target.
    /// </summary>
    int findTheNearestIndex(Vector2 toPostion)
    {
        int index = 0;
        if (!gameObject.containsPoint(toPostion))
        {
            index = -1;
        }
        else
        {
            for (int i = 0; i < explorers.Count; ++i)
            {
                if (equipments[i].containsPoint(toPostion))
                {
                    index = i + 1;
                    break;
                }
            }
            for (int i = 0; index <= 0 && i < explorers.Count; ++i)
            {
                if (explorers[i].gameObject.containsPoint(toPostion))
                {
                    index = i + 1;
                    break;
                }
            }
            if (index <= 0)
            {
                index = -1;
            }
        }
        return index;
    }
    public void willAddEquipment(Equipment equip , ArrayList context)
    {
        if(explorers.Count <= 0)
        {
            return ;
        }
        int index = findTheNearestIndex((Vector2)context[1]);
        if(-1 == index)
        {
            goto END;
        }
        // Still over the same explorer, so the current preview is kept.
        if(selectedIndex == index)
        {
            goto END;
        }
        Explorer finder = explorers[index - 1].role;
        // A positive effectParam2 limits the equipment to explorers whose groupID equals it; any
        // other explorer gets no preview.
        if(equip.effectParam2 > 0 && equip.effectParam2 != finder.groupID)
        {
            goto END;
        }
        // Only one slot previews at a time: the previous one is unloaded before the new one loads.
        if(selectedIndex > 0)
        {
            equipments[selectedIndex - 1].GetComponent<EquipmentSlot>().unloadEquipment();
        }
        selectedIndex = index;
        equipments[selectedIndex - 1].GetComponent<EquipmentSlot>().loadEquipment(equip);
        END:
        return;
    }
    /// <summary>
    /// Commits the previewed equipment to its slot and returns that one-based position, or -1 when
    /// nothing is previewed.
    /// </summary>
    public int didAddEquipment(Equipment equip)
    {
        if(-1 == selectedIndex)
        {
            return -1;
        }
        int ret = selectedIndex;
        equipments[selectedIndex - 1].GetComponent<EquipmentSlot>().addEquipment(equip);
        selectedIndex = -1;
        return ret;
    }
    public void cancelAddEquipment()
    {
        if(-1 == selectedIndex)
        {
            return ;
        }
        equipments[selectedIndex - 1].GetComponent<EquipmentSlot>().unloadEquipment();
        selectedIndex = -1;
    }
    /// <summary>
    /// Starts adding an explorer: hides role.size grids from visibleStartIndex, places a pending
    /// spine centred over them at alpha 0.1, and realigns the slots. It returns false for null, a
    /// full row, a size equal to willHideTotal, or a size that would run past the last grid.
    /// Example: with visibleStartIndex 2 and size 3, grids 2 to 4 fade out and visibleStartIndex
    /// becomes 5. The spine sits midway between grids 2 and 4, 40 units below them.
    /// </summary>
    public bool willAddExplorer(Explorer role)
    {
        bool ret = true;
        if(null == role || visibleStartIndex >= grids.Count || role.size == willHideTotal || role.size + visibleStartIndex > grids.Count)
        {
            ret = false;
            goto END;
        }
        willHideTotal = role.size;
        int justHideTotal = hideGrids(willHideTotal);
        GameObject firstGrid = grids[visibleStartIndex - justHideTotal] as GameObject;
        GameObject lastGrid = grids[visibleStartIndex - 1] as GameObject;
        float middle_x = (lastGrid.transform.localPosition.x - firstGrid.transform.localPosition.x) * 0.5f + firstGrid.transform.localPosition.x;
        Vector3 position = new Vector3(middle_x, lastGrid.transform.localPosition.y - 40.0f, 0.0f);
        willAddedSpine = SpineSprite.create(role.spineName, 0.4f , explorerPanel.transform);
        // clearSpines and removeNodesAboutExplorer find the spine by this employeeId + "role"
        // name.
        willAddedSpine.nodeName = role.employeeId + "role";
        // Class ids 5001 to 5005 play "attack"; all others play "stand".
        if(role.classId >= 5001 && role.classId <= 5005)
        {
            willAddedSpine.playAnimation("attack");    
        }
        else
        {
            willAddedSpine.playAnimation("stand");
        }
        willAddedSpine.localPosition = position;

        willAddedSpine.alpha = 0.1f;
        moveEquipmentSlots();
        
        END:
        return ret;
    }
    /// <summary>
    /// Lays out the slots after the committed explorers, whose own slots stay where they are. The
    /// slot after the last explorer moves under the pending spine if there is one, and each further
    /// slot moves under one free grid from visibleStartIndex on. Slots past those stay opaque when
    /// nothing is pending and become transparent while an explorer is pending.
    /// </summary>
    void moveEquipmentSlots()
    {
        int index = explorers.Count - 1;
        if(null != willAddedSpine)
        {
            ++index;
            Vector3 position = equipments[index].transform.position;
            position.x = willAddedSpine.gameObject.transform.position.x;

            equipments[index].setAlpha(1.0f);
            equipments[index].transform.position = position;
        }
        for(int i = visibleStartIndex;i < grids.Count;++i)
        {
            if(index >= equipments.Count)
            {
                break;
            }
            ++index;
            Vector3 position = equipments[index].transform.position;
            position.x = (grids[i] as GameObject).transform.position.x;
            equipments[index].setAlpha(1.0f);
            equipments[index].transform.position = position;
        }
        
        for (int i = index + 1; i < equipments.Count; ++i)
        {    
            equipments[i].setAlpha(null == willAddedSpine ? 1.0f : 0.0f);
        }
    }
    /// <summary>
    /// Undoes willAddExplorer: fades the hidden grids back, clears the pending count, destroys the
    /// pending spine node by name and realigns the slots. It does nothing for null or when nothing
    /// is pending.
    /// </summary>
    public void cancelAddExplorer(Explorer role)
    {
        if(null == role || willHideTotal <= 0)
        {
            return ;
        }
        showGrids(willHideTotal);
        willHideTotal = 0;
        removeNodesAboutExplorer(role);
        moveEquipmentSlots();
    }
    /// <summary>
    /// Commits the pending spine: tags it with role, appends it to explorers at full opacity and
    /// clears the pending state. It returns false when no pending spine exists.
    /// </summary>
    public bool didAddExplorer(Explorer role)
    {
        bool ret = true;
        if(null == willAddedSpine)
        {
            ret = false;
            goto END;
        }
        willHideTotal = 0;
        willAddedSpine.role = role;
        explorers.Add(willAddedSpine);    
        willAddedSpine.alpha = 1.0f;
        willAddedSpine = null;
        END:
        return ret;
    }
    /// <summary>
    /// Fades the pending spine as the pointer drops below it. context[0] is the drag's start
    /// position and context[1] the current screen point. alpha = 1 - (spineY - pointerY) / (spineY
    /// - startY), so a spine at y 100 with start 0 and pointer 50 gives 0.5. At or above the spine,
    /// alpha stays 1.
    /// </summary>
    public void moveWillAddedExplorer(Explorer role , ArrayList context)
    {
        if(null == willAddedSpine)
        {
            return ;
        }
        Vector3 oldPosition = (Vector3)context[0];
        Vector2 newPosition = gameObject.screenToWorldPosition((Vector2)context[1]);
        float alpha = 1.0f;
        if(willAddedSpine.transform.position.y > newPosition.y)
        {
            float step = willAddedSpine.transform.position.y - oldPosition.y;
            alpha = 1.0f - (willAddedSpine.transform.position.y - newPosition.y) / step;
        }
        willAddedSpine.alpha = alpha;
    }
    
    void removeNodesAboutExplorer(Explorer role)
    {
        Transform nameNode = explorerPanel.transform.FindChild(role.employeeId + "role");
        if(null != nameNode)
        {
            Object.Destroy(nameNode.gameObject);
        }
        willAddedSpine = null;
    }

    /// <summary>
    /// Fades out up to total grids from visibleStartIndex over 0.2 seconds and advances
    /// visibleStartIndex by total. It returns 0 without any change for a non-positive total or a
    /// full row.
    /// </summary>
    int hideGrids(int total)
    {
        int ret = 0;
        if(total <= 0 || visibleStartIndex >= grids.Count)
        {
            goto END;
        }
        int actualTotal =  Mathf.Min(total,grids.Count - visibleStartIndex);
        int until = visibleStartIndex + actualTotal;
        for (int i = visibleStartIndex; i < until; ++i)
        {
            Fade action = new Fade(0.2f, 0.0f);
            (grids[i] as GameObject).runAction(action);
        }
        visibleStartIndex += total;
        
        ret = total;
        END:
        return ret;
    }
    /// <summary>
    /// Fades grids back in over 0.2 seconds, walking down from visibleStartIndex to
    /// visibleStartIndex - total (not below 0) and skipping indices past the last grid. Then
    /// visibleStartIndex moves back by total.
    /// </summary>
    void showGrids(int total)
    {
        if(total <= 0 || visibleStartIndex <= 0)
        {
            return ;
        }
        int prevIndex = Mathf.Max(0,visibleStartIndex - total);
        for(int i = visibleStartIndex;i >= prevIndex;i--)
        {
            if(i >=grids.Count)
            {
                continue;
            }
            Fade action = new Fade(0.2f, 1.0f);
            (grids[i] as GameObject).runAction(action);
        }
        visibleStartIndex -= total;
    }

    SpineSprite spineAtPoint(Vector2 point)
    {
        SpineSprite ret = null;
        foreach (SpineSprite spine in explorers)
        {
            if (spine.gameObject.containsPoint(point))
            {
                ret = spine;
                break;
            }
        }
        return ret;
    }
    /// <summary>
    /// Only a slot that holds an item counts; an empty slot under the point returns null without
    /// checking later slots.
    /// </summary>
    EquipmentSlot equipmentAtPoint(Vector2 point)
    {
        EquipmentSlot ret = null;
        foreach (GameObject item in equipments)
        {
            if (item.containsPoint(point))
            {
                EquipmentSlot slot = item.GetComponent<EquipmentSlot>();
                ret = null != slot.item ? slot : null;
                goto END;
            }
        }
END:
        return ret;
    }

    /// <summary>
    /// One-based position of slot in equipments, or -1 when it is not found.
    /// </summary>
    int positionOfEquipment(EquipmentSlot slot)
    {
        int ret = 0;
        for (int i = 0; i < equipments.Count; ++i)
        {
            if (equipments[i] == slot.gameObject)
            {
                ret = i + 1;
                goto END;
            }
        }//end for
        ret = -1;
    END:
        return ret;
    }
    /// <summary>
    /// Grid where the explorer at index starts: the sum of the sizes of the explorers before it.
    /// </summary>
    int findStartGrid(int index)
    {
        int pos = 0;
        for (int i = 0; i < index; ++i)
        {
            pos += explorers[i].role.size;
        }
        return pos;
    }

    /// <summary>
    /// Removes an explorer and closes the gap: each later explorer and its slot slide over 0.2
    /// seconds to the centre of their new grid span. Example: with sizes [2, 1, 2], removing the
    /// first moves the second to grid 0 and the third to midway between grids 1 and 2. The freed
    /// grids are then shown again, the spine leaves explorers, and moveElement reorders equipments
    /// before the slots are realigned.
    /// </summary>
    void removeSelectedSpine(SpineSprite spineItem)
    {
        int startIndex = explorers.IndexOf(spineItem);//起始下标
        Object.Destroy(spineItem.gameObject);
        EquipmentSlot slot = equipments[spineItem.role.position - 1].GetComponent<EquipmentSlot>();
        slot.unloadEquipment();
        
        int toMoveIndex = findStartGrid(startIndex);
        for (int i = startIndex + 1; i < explorers.Count; ++i)
        {
            GameObject item = explorers[i].gameObject;
            GameObject firstGrid = grids[toMoveIndex]as GameObject;
            GameObject lastGrid = grids[toMoveIndex + explorers[i].role.size - 1] as GameObject;
            float middle = (lastGrid.transform.position.x - firstGrid.transform.position.x) * 0.5f + firstGrid.transform.position.x;
            Move action = new Move(0.2f, new Vector3(middle, item.transform.position.y, 0.0f), false);
            item.gameObject.runAction(action);

            GameObject equipment = equipments[i];
            Move equipAction = new Move(0.2f , new Vector3(middle , equipment.transform.position.y , 0.0f),false);
            equipment.runAction(equipAction);
            toMoveIndex += explorers[i].role.size;
        }
        showGrids(spineItem.role.size);
        // explorers shrinks before the moveElement call, so explorers.Count there is already the
        // reduced count.
        explorers.Remove(spineItem);
        equipments.moveElement<GameObject>(startIndex , explorers.Count + startIndex);
        moveEquipmentSlots();
    }

    /// <summary>
    /// Computes once and then caches the world y of the layer's bottom edge: the local y minus half
    /// the rect height divided by Director.Instance.scaler, converted from screen to world. Every
    /// dragout call receives this value.
    /// </summary>
    float buttom()
    {
        if(buttom_y == -1281.0f)
        {
            Rect rect = gameObject.GetComponent<RectTransform>().rect;
            rect.y = gameObject.transform.localPosition.y - rect.size.y / Director.Instance.scaler * 0.5f;//特殊处理
            buttom_y = gameObject.screenToWorldPosition(rect.position.toVector3()).y;
        }
        return buttom_y;
    }
    /********************* 实现接口 *********************/
    public float priority
    {
        get { return 0.0f; }
    }

    public bool swallowsTouches
    {
        get { return false; }
    }

    /// <summary>
    /// 点击起始点写回的返回值，如果不想这一次响应，不要吞噬事件
    /// 如果点击到Spine , return YES , else return NO
    /// </summary>
    public bool touchedBegin(MTouch[] touches)
    {
        // Claims a touch only when at least one explorer is shown and the first touch starts
        // inside the layer. A spine under the touch wins; otherwise only a slot holding an item
        // qualifies.
        bool ret = true;
        if (visibleStartIndex <= 0)
        {
            ret = false;
            goto END;
        }
        if(!gameObject.containsPoint(touches[0].position))
        {
            ret = false;
            goto END;
        }
        //查找是否点击到探员
        selectedSpine = spineAtPoint(touches[0].position);
        //查找是否点击到装备
        equipmentNode = null == selectedSpine ? equipmentAtPoint(touches[0].position) : null;
        didCallWillAction = false;
        ret = null != selectedSpine || null != equipmentNode;
        END:
        return ret;
    }

    public void touchedMoved(MTouch[] touches)
    {
        // Until the spine reports isDragout, every move sends WILL with its explorer.
        if(null != selectedSpine && !selectedSpine.isDragout && null != callback)
        {
            callback(IDelegate.ACTION.WILL,new ArrayList(){selectedSpine.role});
        }
        if (null != selectedSpine)
        {
            selectedSpine.dragout(touches[0].position, buttom());
        }
        else if( null != equipmentNode)
        {
            //移动的过程中参照探员展示的那个点查找
            int index = findTheNearestIndex(touches[0].position);
            // selectedIndex follows the explorer under the finger, or -1, and touchedEnd reports
            // it as the drop target.
            selectedIndex = index;
            if (-1 != index)//当前点探员上
            {
                //如果有无装备提示则关闭
                if (didCallWillAction)
                {
                    didCallWillAction = false;
                    if (null != callback)
                    {
                        callback(IDelegate.ACTION.CANCEL, null);
                    }
                }
                // Over an explorer, the dragged equipment snaps to that explorer's slot, converted
                // to screen coordinates.
                Vector3 screenpos = gameObject.worldToScreenPosition(equipments[index - 1].transform.position);
                equipmentNode.dragout(screenpos, buttom());
                
            }
            else//当前不点探员
            {
                //显示无装备提示
                if (!didCallWillAction && null != callback)
                {
                    didCallWillAction = true;
                    callback(IDelegate.ACTION.WILL, new ArrayList() { equipmentNode.item });
                }
                equipmentNode.dragout(touches[0].position, buttom());
            }
        }
    }

    public void touchedEnd(MTouch[] touches)
    {
        // A drag completes only when the dragged item's alpha has fallen below 0.6 and a callback
        // is set; anything else goes to touchedCancel, which drags the item back.
        if(null != selectedSpine && selectedSpine.isDragout && selectedSpine.alpha < 0.6f && null != callback)
        {
            removeSelectedSpine(selectedSpine);
            selectedSpine = null;
            callback(IDelegate.ACTION.DID,null);
        }
        else if(null != equipmentNode && equipmentNode.isDragOut && equipmentNode.alpha < 0.6f && null != callback)
        {
            EquipmentSlot lastSlot = equipmentNode;
            // DID carries [target one-based explorer index or -1, one-based position of the source
            // slot]; the source slot is cleared after the callback.
            callback(IDelegate.ACTION.DID, new ArrayList() { selectedIndex,positionOfEquipment(lastSlot)});
            lastSlot.clear();
            equipmentNode = null;
            selectedIndex = -1;
        }
        else
        {
            touchedCancel(touches);
        }
    }

    public void touchedCancel(MTouch[] touches)
    {
        // Returns whichever item was being dragged, and reports CANCEL whenever a callback is set,
        // even if nothing was dragged.
        if(null != selectedSpine)
        {
            selectedSpine.dragback();
            selectedSpine = null;
        }
        else if(null != equipmentNode)
        {
            equipmentNode.dragBack();
            equipmentNode = null;
        }
        if(null != callback)
        {
            callback(IDelegate.ACTION.CANCEL, null);
        }
    }
}
