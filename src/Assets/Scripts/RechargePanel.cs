/*
 * Shows a two-column scroll grid of purchasable recharge items, and handles buying single items
 * and bundles through the shared Recharge object. create instantiates the prefab and stores the
 * vertical offset, chapter and money type to scroll to. Start then loads infos, orders them into
 * coin, gas and money groups, registers for dispatcher events and fills the grid. Event handlers
 * edit infos and reload the grid, and typeMapIndex lets scrollTo jump to the first cell of the
 * chosen group. OnDisable unregisters the listeners and destroys the purchaser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RechargePanel : MonoBehaviour,  PELVABEX.ScrollGridDelegate
{
	public PELVABEX.ScrollGridView scrollView;
    private int chapterId = 0;
    private float correctOffset = 0f;
    /// <summary>
    /// Maps a money type to the grid index of the first item in its group. Only sort fills it, so
    /// it stays empty while infos has fewer than two entries.
    /// </summary>
    private Dictionary<Actor.MONEY, int> typeMapIndex = new Dictionary<Actor.MONEY, int>();
    /// <summary>
    /// Group brought to the top after each reload. NONE never has an entry in typeMapIndex, so with
    /// NONE no scroll happens.
    /// </summary>
    private Actor.MONEY scrollToType = Actor.MONEY.NONE;
    /// <summary>
    /// Set when a buy request is accepted, and cleared by the RECHARGE_BUY_ITEM handler or a failed
    /// BIND. While it is set, alert button presses are ignored.
    /// </summary>
    private bool isInRecharge = false;

    /// <summary>
    /// The fields are set right after the prefab is created and Start runs later, so Start already
    /// sees them.
    /// </summary>
    public static RechargePanel create(Transform parentNode, float correctOffset,  int chapterId = 0, Actor.MONEY scrollToType = Actor.MONEY.NONE)
    {
        GameObject panel = Tools.createPrefab("NewUI/RechargePanel", "RechargePanel", parentNode);
        RechargePanel rechargePanel = panel.GetComponent<RechargePanel>();
        rechargePanel.correctOffset = correctOffset;
        rechargePanel.chapterId = chapterId;
        rechargePanel.scrollToType = scrollToType;
        return rechargePanel;
    }

    Recharge recharge
    {
        get
        {
            return Director.Instance.Center.recharge;
        }
    }

	/// <summary>
	/// Items shown by the grid, in cell order; sort and the event handlers edit this list in place.
	/// </summary>
	private List <RechargeInfo> infos;


	// Use this for initialization
	void Start () 
	{
        SoundManager.instance.playSound(AppConfig.SOUND_SHOW_ALERTVIEW);
        infos = Director.Instance.Center.recharge.copyInfos;
        // Sorting before the first reload makes cell indexes agree with typeMapIndex.
        sort();
		// A click outside the background area closes the panel.
		transform.GetComponent<Mark>().onClicked = delegate(Vector3 offset) 
		{
			if (!transform.FindChild("background").gameObject.containsPoint(offset))
			{
                Destroy(gameObject);
			}
		};
        transform.FindChild("closed").GetComponent<Button>().onClick.AddListener(() => {
            Destroy(gameObject);
        });
        Director.Instance.Dispatcher.addEventListeners(this.eventHandle, Event.EVENT.RECHARGE_UPDATE, Event.EVENT.RECHARGE_BUY_ITEM,
            Event.EVENT.RECHARGE_UPDATE_PURCHASER, Event.EVENT.BIND, Event.EVENT.PACK_GET, Event.EVENT.PACK_BUY);
        scrollView.sDelegate = this;
        // Cells are built from the sorted infos before scrollTo asks for a cell index.
        scrollView.reload();
        scrollTo();
        // Every direct child is shifted up by correctOffset, for example 100 when ResourcesBar
        // opens the panel while a navigation button is selected.
        foreach (Transform child in transform)
        {
            child.localPosition = child.localPosition + new Vector3(0, correctOffset, 0);
        }
        // The purchaser added here is destroyed again in OnDisable.
        recharge.addInAppPurchaserTo(this.gameObject);
        Director.Instance.Center.recharge.updateCahce();
        recharge.requestBundle();
    }

    private void scrollTo()
    {
        // A missing key covers NONE and also the case where sort never filled the map.
        if (!typeMapIndex.ContainsKey(scrollToType))
        {
            return;
        }
        int index = typeMapIndex[scrollToType];
        scrollView.scrollToCellAtIndex(index, PELVABEX.ScrollGridView.SCROLL_POSITION.TOP);
    }

    private void sort()
    {
        // With zero or one item nothing is reordered, and typeMapIndex keeps whatever it held
        // before.
        if (null == infos || infos.Count <= 1)
        {
            return;
        }
        // The groups are read from the current list before it is cleared. Items whose type is none
        // of these three strings are not put back.
        List<RechargeInfo> coins = getInfosByType("COIN");
        List<RechargeInfo> gases = getInfosByType("GAS");
        List<RechargeInfo> wawCoins = getInfosByType("MONEY");

        typeMapIndex.Clear();
        infos.Clear();
        infos.AddRange(coins);
        infos.AddRange(gases);
        infos.AddRange(wawCoins);

        // Example: 3 coins and 2 gas items give COIN 0, GAS 3 and PELVABEX 5. The MONEY group is
        // stored under Actor.MONEY.PELVABEX.
        typeMapIndex[Actor.MONEY.COIN] = 0;
        typeMapIndex[Actor.MONEY.GAS] = coins.Count;
        typeMapIndex[Actor.MONEY.PELVABEX] = coins.Count + gases.Count;
    }

    /// <summary>
    /// Returns a new list of the matching infos ordered by RechargeInfoComparer; infos itself is
    /// only read.
    /// </summary>
    private List<RechargeInfo> getInfosByType(string type)
    {
        List<RechargeInfo> result = new List<RechargeInfo>();
        infos.ForEach((RechargeInfo info) =>
        {
            if (info.type == type)
                result.Add(info);
        });
        result.Sort(new RechargeInfoComparer());
        return result;
    }

    public void resetTitle(string title, Color color)
    {
        Text text = transform.FindChild("titleBackground").GetComponentInChildren<Text>();
        text.text = title;
        text.color = color;
    }

    private void removeInnerLoading()
    {
        if (null != transform.FindChild("innerLoading"))
        {
            SoundManager.instance.playSound(AppConfig.SOUND_CLOSE_ALERTVIEW);
            Destroy(transform.FindChild("innerLoading").gameObject);
        }
    }

    /// <summary>
    /// Creates at most one innerLoading overlay; a call while one already exists does nothing.
    /// </summary>
    private void showInnerLoading()
    {
        if (null != transform.FindChild("innerLoading"))
        {
            return;
        }
        GameObject loading = Tools.createPrefab("NewUI/InnerLoading", "innerLoading", transform);
        Text loadText = loading.transform.FindChild("title").GetComponent<Text>();
        loadText.text = PELVABEX.Localization.value("加载...");
        loadText.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// Destroy from either close path also brings the panel here, so listener removal and purchaser
    /// teardown happen on every close.
    /// </summary>
    void OnDisable()
	{
        SoundManager.instance.playSound(AppConfig.SOUND_CLOSE_ALERTVIEW);
        Director.Instance.Dispatcher.removeAllEventListeners(this.eventHandle);
        recharge.destroyInAppPurchaser();
    }

    public void eventHandle(Event e)
    {
        switch(e.name)
        {
            case Event.EVENT.RECHARGE_UPDATE:
                {
                    updateInfo(e.userInfo);
                }
                break;
            case Event.EVENT.RECHARGE_BUY_ITEM:
                {
                    // On success an open alert is closed; on failure its buttons are re-enabled so
                    // the player can retry. The tip is shown in both cases.
                    Transform alert = transform.FindChild("alertView");
                    bool success = e.userInfo[0].toBool();
					if (null != alert)
                    {
                        if(success)
						{
                            Destroy(alert.gameObject);
						}
						else
						{
                            alert.GetComponent<AlertView>().resetButtonsEnable(true);
						}
                    }
                    Tools.showTips(success ? "购买成功" : "购买失败", this.transform);
                    isInRecharge = false;
                }
                break;
            case Event.EVENT.RECHARGE_UPDATE_PURCHASER:
                {
                    // Purchaser items missing from the related list are dropped, and related items
                    // whose iD is not yet present are appended.
                    List<RechargeInfo> relatedPurchaserInfos = recharge.copyRelatedToPurchaser;
                    List<RechargeInfo> removed = new List<RechargeInfo>();
                    infos.ForEach((RechargeInfo obj) =>
                    {
                        if (obj.isInAppPurchaser)
                        {
                            removed.Add(obj);
                        }
                    });
                    if (removed.Count > 0)
                    {
                        // After ExceptWith against the related list, whatever is still in removed
                        // is taken out of infos.
                        removed.ExceptWith(relatedPurchaserInfos);
                        removed.ForEach((RechargeInfo obj) =>
                        {
                            infos.Remove(obj);
                        });
                    }
                    relatedPurchaserInfos.ForEach((RechargeInfo info) =>
                    {
                        if (findRechargeInfo(info.iD) == null)
                            infos.Add(info);
                    });
                    // No sort runs here, so appended purchaser items come after the sorted groups.
                    scrollView.reload();
                    scrollTo();
                    break;
                }
            case Event.EVENT.BIND:
                {
                    // userInfo[0] is the success flag. The second entry is either a RechargeInfo
                    // used to finish the purchase or a flag saying the account was bound.
                    bool success = e.userInfo[0].toBool();
                    Transform alert = transform.FindChild("alertView");
                    if (null != alert)
                    {
                        // A failure or a missing second entry re-enables the alert and clears
                        // isInRecharge.
                        if (!success || e.userInfo.Count < 2)
                        {
                            Tools.showTips("稍后重试!", this.transform, default(Vector2));
                            alert.GetComponent<AlertView>().resetButtonsEnable(true);
                            isInRecharge = false;
                        }
                        else if (e.userInfo[1] is RechargeInfo)
                        {
                            recharge.didBindTheGameCenter(e.userInfo[1] as RechargeInfo);
                        }
                        else if(success && e.userInfo[1].toBool())
                        {
                            // After the tip, the scene is popped one second later.
                            Tools.showTips("绑定成功，需重新登陆", this.transform);
                            gameObject.invoke(1f, () => {
                                Director.Instance.popScene();
                            });
                        }
                    }
                }
                break;
            case Event.EVENT.PACK_GET:
                {
                    PackPanel panel = PackPanel.create(e.userInfo[0] as PackInfo, this.transform);
                    Transform background = transform.FindChild("background");
					// Puts the pack panel's bottom 30 units above the background's bottom edge.
					// Example: background y 0, height 800 and panel height 200 give -400 + 100 +
					// 30 = -270.
					float refY = background.localPosition.y - background.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
                    refY += panel.transform.GetComponent<RectTransform>().sizeDelta.y * 0.5f + 30;
                    panel.transform.localPosition = new Vector3(9, refY, 0);
                    panel.listenToBuyAction(() => {
                        Actor actor = Director.Instance.Center.actor;
                        // The bundle is bought only if the player's balance in the pack's currency
                        // covers the price. Otherwise a tip is shown and the buy button is
                        // re-enabled.
                        int playerMoneyValue = actor.money(actor.transMoneyType(panel.info.currencyType));
                        if(playerMoneyValue < panel.info.price)
                        {
                            Tools.showTips("钱不够!", transform);
                            panel.setBuyEnable(true);
                            return;
                        }
                        recharge.buyBundle(panel.info.bundleId, chapterId);
                    });
                }
                break;
            case Event.EVENT.PACK_BUY:
                {
                    // On failure the PackPanel child stays open with its button re-enabled; on
                    // success it is destroyed.
                    Transform panel = transform.FindChild("PackPanel");
                    bool success = e.userInfo[0].toBool();
                    Tools.showTips(success ? "购买成功" : "购买失败", this.transform);
                    if(!success)
                    {
                        if(null != panel)
                         panel.GetComponent<PackPanel>().setBuyEnable(true);
                        return;
                    }
                    if(null != panel)
                       Destroy(panel.gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// Linear search by iD that returns the first match or null.
    /// </summary>
    private RechargeInfo findRechargeInfo(int Id)
    {
        foreach(RechargeInfo info in infos)
        {
            if (info.iD == Id)
                return info;
        }
        return null;
    }

    /// <summary>
    /// context holds three lists in order: items to delete, items to update in place and items to
    /// add. The first two are matched by iD. Re-sorting afterwards rebuilds typeMapIndex before the
    /// grid reloads.
    /// </summary>
    public void updateInfo(ArrayList context)
    {
        List<RechargeInfo> deleteList = context[0] as List<RechargeInfo>;
        foreach (RechargeInfo info in deleteList)
        {
            RechargeInfo other = findRechargeInfo(info.iD);
            if (other != null)
                infos.Remove(other);
        }
        List<RechargeInfo> updateList = context[1] as List<RechargeInfo>;
        foreach (RechargeInfo info in updateList)
        {
            RechargeInfo other = findRechargeInfo(info.iD);
            if (other != null)
            {
                other.update(info);
            }
        }
        List<RechargeInfo> addList = context[2] as List<RechargeInfo>;
        foreach (RechargeInfo info in addList)
        {
            // Items are appended with no duplicate check; sort then moves them into their group.
            infos.Add(info);
        }
        sort();
        scrollView.reload();
        scrollTo();
    }

    #region scrollView delegate
    public void scrollGridCellAtIndex(PELVABEX.ScrollGridView view, ref PELVABEX.ScrollGridCell cell, int index)
    {
        // Indexes at or past infos.Count leave the cell as it is.
        if(index < 0 || index >= infos.Count)
        {
            return;
        }
        // A passed-in RechargeCell is reused; otherwise a new cell is created and handed back
        // through cell.
        RechargeCell rcell = cell as RechargeCell;
        if(null == rcell)
        {
            rcell = RechargeCell.create();
            cell = rcell;
        }
        rcell.item = infos[index];
    }

    public Int32 numberOfCells(PELVABEX.ScrollGridView view)
    {
        // Two more than the item count; scrollGridCellAtIndex leaves those last two cells without
        // an item.
        return infos.Count + 2;
    }

    public void changeGridLayout(PELVABEX.ScrollGridView view, ref PELVABEX.Grid layout)
    {
        layout.cellSize = new Vector2(289, 331);
        layout.edge = new RectOffset(10, 10, 10, 10);
        layout.spacing = new Vector2(30, 30);
        layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
        layout.constraintCount = 2;
    }

    /// <summary>
    /// Opens a recharge alert for the clicked item. Button 1 tries the purchase: if it is accepted
    /// the alert's buttons are disabled and isInRecharge is set, otherwise the error text is shown.
    /// Any other button closes the alert.
    /// </summary>
    public void scrollGridDidClickCell(PELVABEX.ScrollGridView view, PELVABEX.ScrollGridCell cell, Int32 index)
    {
        AlertView.create(AlertView.TYPE.RECHARGE, transform, (int btnIndex, AlertView alertView) =>
        {
            if(isInRecharge)
            {
                return;
            }
            if(btnIndex == 1)
            {
                string error;
                if (Director.Instance.Center.recharge.buy(infos[index], out error))
                {
                    alertView.resetButtonsEnable(false);
                    isInRecharge = true;
                }
                else
                {
                    Tools.showTips(error, transform);
                }
            }
            else
            {
                Destroy(alertView.gameObject);
            }
            view.clearAllSelectedStatus();

        }).rechargeInfoUpdate(infos[index]);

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
    #endregion
}
