/*
 * Lists achievements in a one-column ScrollGridView, acting as its ScrollGridDelegate. Start
 * copies the achievement center's items, sorts them with AchievementComparer and reloads the grid.
 * scrollGridCellAtIndex supplies cells and their info. didObtainRewards and updateInfo take
 * results as ArrayList contexts, patch the local list and refresh one cell or the whole grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using PELVABEX;

public class AchievementView : MonoBehaviour, ScrollGridDelegate
{
    List<AchievementInfo>   list;
    public ScrollGridView   scrollView;

	// Use this for initialization
	void Start ()
    {
        list = new List<AchievementInfo>(Director.Instance.Center.achievement.allItems);
        list.Sort(new AchievementComparer());

        scrollView.sDelegate = this;
        scrollView.reload(false);
	}

    /// <summary>
    /// If the grid passes no AchievementCell, a new one is created and returned through the ref
    /// cell, and its claim button is wired once. The handler reads panel.info when clicked, so a
    /// recycled cell sends the achievement it currently shows. Out-of-range indices leave the cell
    /// untouched.
    /// </summary>
    public void scrollGridCellAtIndex(PELVABEX.ScrollGridView view,  ref PELVABEX.ScrollGridCell cell, int index) 
    {
        if(index < 0 || index >= list.Count)
        {
            return;
        }

        var panel = (cell as AchievementCell);
        if(null == panel)
        {
            cell = AchievementCell.create();
            panel = (cell as AchievementCell);

            Button button = panel.transform.FindChild("Button").GetComponent<Button>();
            if(null != button)
            {
                button.onClick.RemoveAllListeners();
				button.onClick.AddListener(delegate() {
					SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
					Director.Instance.Center.achievement.sendRequestAchievementRewards(panel.info);
					});
            }
        }

        panel.info = list[index];
    }

    public int numberOfCells(PELVABEX.ScrollGridView view)
    {
        return list.Count;
    }

    public void changeGridLayout(PELVABEX.ScrollGridView view, ref PELVABEX.Grid layout)
    {
        // Cells are 652x193 with 10-unit margins and 10 units between rows, in a single column.
        layout.cellSize = new Vector2(652, 193);
        layout.edge = new RectOffset(10, 10, 10, 10);
        layout.spacing = new Vector2(0, 10);
        layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layout.constraintCount = 1;
    }
    
    public void scrollGridDidClickCell(PELVABEX.ScrollGridView view,  PELVABEX.ScrollGridCell cell, int index) 
    {
    }
    
    public void scrollGridDidScroll(PELVABEX.ScrollGridView view, Vector2 offset) 
    {
    }
    
    public void scrollGridBeginDrag(PELVABEX.ScrollGridView view) 
    {
    }
    
    public void scrollGridEndDrag(PELVABEX.ScrollGridView view) 
    {
    }

    /// <summary>
    /// Linear search matching both iD and subId; returns null when nothing matches.
    /// </summary>
    AchievementInfo findAchievementInfo(int iD, int subId)
    {
        foreach(AchievementInfo info in list)
        {
            if(info.iD == iD && info.subId == subId)
            {
                return info;
            }
        }

        return null;
    }

    /// <summary>
    /// context[0] must be the rewarded AchievementInfo. The entry matched by iD and subId is marked
    /// claimed.
    /// </summary>
    public void didObtainRewards(ArrayList context, ResourcesBar bar)
    {
        AchievementInfo rewarded = context[0] as AchievementInfo;
        if(null == rewarded)
        {
            return;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if(list[i].iD == rewarded.iD && list[i].subId == rewarded.subId)
            {
                list[i].isRewards = true;
                AchievementCell cell = scrollView.cellAtIndex(i) as AchievementCell;
                if(null != cell)
                {
                    // The effect runs before the reload because it reads the active reward slots,
                    // which the completed layout then hides.
                    cell.showObtainRewardsEffect(bar);
                }
                scrollView.reloadCellAtIndex(i);
                break;
            }
        }
    }

    /// <summary>
    /// context must hold three lists: [0] deletions, [1] updates and [2] additions, applied in that
    /// order. Deletions and updates match by iD and subId, and entries with no match are ignored.
    /// Additions are appended without checking for duplicates. The grid is sorted and reloaded only
    /// if any list is non-empty.
    /// </summary>
    public void updateInfo(ArrayList context)
    {
        List<AchievementInfo>   deleteList = context[0] as List<AchievementInfo>;
        foreach(AchievementInfo info in deleteList)
        {
            AchievementInfo existing = findAchievementInfo(info.iD, info.subId);
            if(null != existing)
            {
                list.Remove(existing);
            }
        }

        List<AchievementInfo>   updateList = context[1] as List<AchievementInfo>;
        foreach(AchievementInfo info in updateList)
        {
            AchievementInfo existing = findAchievementInfo(info.iD, info.subId);
            if(null != existing)
            {
                existing.update(info);
            }
        }

        List<AchievementInfo>   addList = context[2] as List<AchievementInfo>;
        foreach(AchievementInfo info in addList)
        {
            list.Add(info);
        }

        if(0 < deleteList.Count || 0 < updateList.Count || 0 < addList.Count)
        {
            list.Sort(new AchievementComparer());
            scrollView.reload(false);
        }
    }
}
