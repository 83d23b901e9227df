/*
 * Builds a row of tab buttons from its children and keeps at most one of them selected. reset
 * loads each tab's images for the bar's type and registers every child with a Button into buttons,
 * in order, with a click listener. It then selects initSelectedIndex. A click maps back to an
 * index through that list and goes through onSelectedButton. That method refuses locked tabs,
 * moves the selected state from the old tab to the new one, and notifies every callback added with
 * addListener.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using IDelegate;

public class TabBar : MonoBehaviour {
    public enum TYPE: int {
        KNAPSACK = 0,
        CORPS,
        NOTICE,
    }
    [HideInInspector]
    public int unlockNumber;
    public TYPE type = TYPE.KNAPSACK;
    /// <summary>
    /// -1 means nothing is selected yet; it is not cleared by reset.
    /// </summary>
    private int selectedIndex = -1;
    private List<GameObject> buttons;
    /// <summary>
    /// A multicast delegate: addListener appends, so every added callback receives the new index.
    /// </summary>
    private callback_index callback;

    public int getSelectedIndex() {
        return this.selectedIndex;
    }

    public void addListener(callback_index callback) {
        this.callback += callback;
    }

	public void reset(int unlockNumber, int initSelectedIndex){
        this.unlockNumber = unlockNumber;
        if (null == buttons) {
            buttons = new List<GameObject> ();
        }
        switch (type)
        {
            case TYPE.KNAPSACK:
                {
                    // Children without a TabItem are skipped here, and those without a Button are
                    // skipped in addListenerToButton, so a button's index is its place among the
                    // qualifying children.
                    foreach (Transform child in this.gameObject.transform) {
                        TabItem tabItem = child.gameObject.GetComponent<TabItem> ();
                        if (null == tabItem) {
                            continue;
                        }
                        tabItem.resetImages ("UI/Common/ty_options_selected", "UI/Common/ty_options_uncheck");
                        this.addListenerToButton (child.gameObject);
                    }

                    string[] titleStrings = {
                        "物品1","物品2","物品3"
                    };

                    // The first unlockNumber item tabs are unlocked and the rest locked. With
                    // unlockNumber 1, buttons[2] is unlocked and buttons[3] and buttons[4] are
                    // locked. This needs at least five buttons, and buttons 0 and 1 keep their
                    // lock state.
                    int unlockedLeft = unlockNumber;
                    for (int i = 0; i < titleStrings.Length; ++i) {
                        if (unlockedLeft > 0) {
                            this.buttons [2 + i].GetComponent<TabItem> ().resetInfo (false, titleStrings [i]);
                            unlockedLeft--;
                        } else {
                            this.buttons [2 + i].GetComponent<TabItem> ().resetInfo (true, titleStrings [i]);
                        }
                    }
                }
                break;
            case TYPE.CORPS:
                {
                    // The children are found by fixed name, so corp_1, corp_2 and corp_3 become
                    // indices 0, 1 and 2.
                    GameObject _corpsA = this.gameObject.transform.FindChild ("corp_1").gameObject;
                    _corpsA.GetComponent<TabItem> ().resetImages ("UI/Knapsack/bb_team1_selected", "UI/Knapsack/bb_team1_uncheck");
                    this.addListenerToButton (_corpsA);
                    GameObject _corpsB = this.gameObject.transform.FindChild ("corp_2").gameObject;
                    _corpsB.GetComponent<TabItem> ().resetImages ("UI/Knapsack/bb_team2_selected", "UI/Knapsack/bb_team2_uncheck");
                    this.addListenerToButton (_corpsB);
                    GameObject _corpsC = this.gameObject.transform.FindChild ("corp_3").gameObject;
                    _corpsC.GetComponent<TabItem> ().resetImages ("UI/Knapsack/bb_team3_selected", "UI/Knapsack/bb_team3_uncheck");
                    this.addListenerToButton (_corpsC);
                }
                break;
            case TYPE.NOTICE:
                {
                    foreach (Transform child in this.gameObject.transform) {
                        TabItem tabItem = child.gameObject.GetComponent<TabItem> ();
                        if (null == tabItem) {
                            continue;
                        }
                        tabItem.resetImages ("UI/Notice/gs_options_selected", "UI/Notice/gs_options_uncheck");
                        this.addListenerToButton (child.gameObject);
                    }
                }
                break;
        }
        // If initSelectedIndex equals the current selectedIndex, this does nothing and no callback
        // fires.
        this.onSelectedButton (initSelectedIndex);
    }

	private void addListenerToButton(GameObject item){
		Button itemBtn = item.gameObject.GetComponent<Button>();
		if (null == itemBtn) {
			return;
		}
		
		buttons.Add (item);
		itemBtn.onClick.AddListener(()=>
		                            {
			this.onClick(itemBtn);
		});
	}

    public void onSelectedButton(int index) {
        // A negative index, such as -1 from IndexOf, or the already selected index changes nothing
        // and sends no callback.
        if (index < 0 || selectedIndex == index) {
            return;
        }

        TabItem tabItem = buttons [index].GetComponent<TabItem> ();
        // A locked tab only plays its lock feedback; the selection and the callbacks stay
        // untouched.
        if (tabItem.isLock) {
            tabItem.showLockClickedFeekback();
            return;
        }

        if (selectedIndex >= 0) {
            if (this.type == TYPE.KNAPSACK) {
                // In KNAPSACK mode the old tab is put back at sibling position selectedIndex,
                // undoing the move to the end made below.
                buttons [selectedIndex].transform.SetSiblingIndex (selectedIndex);
            }
            buttons [selectedIndex].GetComponent<TabItem> ().unSelected ();
        }
        
        selectedIndex = index;
        buttons [selectedIndex].GetComponent<TabItem> ().selected ();
        if (this.type == TYPE.KNAPSACK) {
            // A sibling index past the end places the tab last, so it is drawn over the other
            // tabs.
            buttons [selectedIndex].transform.SetSiblingIndex (buttons.Count+1);
        }

        if (null != this.callback) {
            this.callback (selectedIndex);
        }
    }

    public void onClick(Button sender) {
        TabItem tabItem = sender.gameObject.GetComponent<TabItem> ();
        if (null == tabItem) {
            return;
        }

        // IndexOf returns -1 for a button that is not in the list, which onSelectedButton ignores.
        this.onSelectedButton (this.buttons.IndexOf (sender.gameObject));
    }
}
