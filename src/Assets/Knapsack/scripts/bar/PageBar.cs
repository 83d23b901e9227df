/*
 * Shows a row of page indicator images in a grid layout, with the chosen page drawn black and the
 * others white. Awake registers copyItem's own image as the first indicator, setTotalAndCellSize
 * clones copyItem up to the requested total, and selected recolours the indicators.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class PageBar : MonoBehaviour {

    public GameObject copyItem;
    GridLayoutGroup layout;
    List<Image> images;
    int selectedIndex;

    void Awake()
    {
        layout = transform.GetComponent<GridLayoutGroup>();
        images = new List<Image>();
        images.Add(copyItem.GetComponent<Image>());
    }


    public void setTotalAndCellSize(int total, Vector2 size = default(Vector2))
    {
        total = Mathf.Max(1, total);
        if (size != default(Vector2))
        {
            layout.cellSize = size;
        }
        // Reset to -1 so that selected(0) below is not skipped as a repeat of the current index.
        selectedIndex = -1;
        // Runs total - 1 times because copyItem already counts as one indicator; a total of 3 adds
        // two clones, and a total of 0 or less is raised to 1 and adds none.
        for (int i = 0; i < total - 1; ++i)
        {
            GameObject go = Instantiate(copyItem);
            go.name = "image" + i;
            go.transform.parent = transform;
            go.GetComponent<Image>().color = Color.white;
            go.transform.localScale = Vector3.one;
            images.Add(go.GetComponent<Image>());
        }

        selected(0);
    }

    public void selected(int index)
    {
        if (index < 0 || index >= images.Count || selectedIndex == index) return;
        if (selectedIndex >= 0 && selectedIndex < images.Count)
        {
            images[selectedIndex].color = Color.white;
        }
        selectedIndex = index;
        images[selectedIndex].color = Color.black;
    }

}
