/*
 * Builds a tab bar whose buttons list holds "BackBtn" at index 0, then each of "Knapsack", "Book"
 * and "Setting" under "GridLayer" that has a Button. Each tab gets selected and unselected images
 * from "UI/Common/". A click is mapped back to its list index. Index 0 only reports 0 to
 * changedListener, while other indices move the TabItem highlight and report the new index. Start
 * selects index 1, the first tab added.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NavigationBar : MonoBehaviour
{
    public delegate void onChangedSelectedButton(int index);

    List<GameObject> buttons;
    /// <summary>
    /// -1 means no tab has been selected yet.
    /// </summary>
    int selectedIndex = -1;

    public onChangedSelectedButton changedListener;

    // Use this for initialization
	void Start ()
    {
        buttons = new List<GameObject>();
		GameObject backBtn = gameObject.transform.FindChild("BackBtn").gameObject;
		buttons.Add(backBtn);
		
        GameObject gridLayer = gameObject.transform.FindChild("GridLayer").gameObject;
        GameObject knapsack = gridLayer.transform.FindChild("Knapsack").gameObject;
        knapsack.GetComponent<TabItem>().resetImages(pathOfButton("ty_bb_selected"), pathOfButton("ty_bb_uncheck"));
        addListenerToButton(knapsack);
		
        GameObject book = gridLayer.transform.FindChild("Book").gameObject;
        book.GetComponent<TabItem>().resetImages(pathOfButton("ty_tj_selected"), pathOfButton("ty_tj_uncheck"));
        addListenerToButton(book);
		
        GameObject setting = gridLayer.transform.FindChild("Setting").gameObject;
        setting.GetComponent<TabItem>().resetImages(pathOfButton("ty_set_selected"), pathOfButton("ty_set_uncheck"));
        addListenerToButton(setting);
		
		onSelectedButton(1);
		
    }

	string pathOfButton(string name)
	{
		return "UI/Common/" + name;
	}
		
    /// <summary>
    /// Items without a Button are neither listed nor wired, so later tabs take lower indices.
    /// </summary>
    void addListenerToButton(GameObject item)
    {
        Button itemBtn = item.gameObject.GetComponent<Button>();
        if(null == itemBtn)
        {
            return;
        }

        buttons.Add(item);
        itemBtn.onClick.AddListener
        (
            () =>
            {
                onClick(itemBtn);
            }
        );
    }

    /// <summary>
    /// Index 0 never changes the selection. A repeat of the current index, or an index at or past
    /// Count, is ignored.
    /// </summary>
    void onSelectedButton(int index)
    {
		if(0 == index)
		{
			if(null != changedListener)
			{
                changedListener(0);
			}
			
			return;
		}
		
        if(index == selectedIndex)
        {
            return;
        }
        if(index >= buttons.Count)
        {
            return;
        }
        // The previous tab is deselected only if it lies in 1..Count-1, so the initial -1 is
        // skipped.
        if(selectedIndex > 0 && selectedIndex < buttons.Count)
        {
            GameObject lastObject = buttons[selectedIndex];
            lastObject.GetComponent<TabItem>().unSelected();
        }

        selectedIndex = index;
        GameObject selectedObject = buttons[index];
        selectedObject.GetComponent<TabItem>().selected();

        if(null != changedListener)
        {
            changedListener(selectedIndex);
        }
    }

    public void onClick(Button sender)
    {
        int index = buttons.IndexOf(sender.gameObject);
        onSelectedButton(index);
    }

}
