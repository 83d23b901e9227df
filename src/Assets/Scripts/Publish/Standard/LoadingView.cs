/*
 * Runs a loading screen. Every 0.35 seconds it reveals one more child of "loadingBar" until all
 * are shown, then hides them all and starts over. It also places a SpineSprite character under
 * this transform. It reads every Tip ID once, and every 3 seconds shows the description of a
 * random tip in the "Text" child. touchedBegin always returns true and the other touch handlers
 * are empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class LoadingView : MonoBehaviour
{
    /// <summary>
    /// Children of "loadingBar" in hierarchy order; index is the next one to reveal.
    /// </summary>
    List<GameObject> loadingIcons;
    ArrayList tipsId;
    int index;


        // Use this for initialization
    void Start ()
    {
        loadingIcons = new List<GameObject>();

        GameObject loadingBar = transform.FindChild("loadingBar").gameObject;
        foreach (Transform child in loadingBar.transform)
        {
            loadingIcons.Add(child.gameObject);
            child.gameObject.SetActive(false);   
        }
        index=0;
        
        InvokeRepeating("loadingAnimation", 0.35f, 0.35f);

        SpineSprite role = SpineSprite.create("lingxi", 1, transform);
        role.nodeName = "role";
        role.playAnimation("daiji");
        // Lowers the sprite by half its view height, then gives it a bottom-centre pivot.
        role.localPosition -= new Vector3(0.0f, role.viewSize.y * 0.5f, 0.0f);
        role.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.0f);

        tipsId = loadedAllTipIds();
        InvokeRepeating("updateTips", 0.0f, 3.0f);
    }

    /// <summary>
    /// The callback adds the ID of each non-empty record and skips empty ones.
    /// </summary>
    ArrayList loadedAllTipIds()
    {
        ArrayList result = new ArrayList();

        string      queryText = string.Format("select ID from Tip ");
        Director.Instance.Center.databaseSearch(queryText, (Dictionary<string, System.Object> record) =>
            {
                if(record.Count <= 0)
                {
                    return;
                }

                result.Add(record["ID"]);
            }
        );

        return result;
    }

    /// <summary>
    /// With no tip IDs the repeating call cancels itself. Otherwise Random.Range picks 0..Count-1,
    /// and single quotes in the ID are doubled inside the query. If no record has a description,
    /// desc stays null and null is assigned to the text.
    /// </summary>
    void updateTips()
    {
        if(0 >= tipsId.Count)
        {
            CancelInvoke("updateTips");
            return;
        }

        string desc = null;

        int tipIndex = UnityEngine.Random.Range(0, tipsId.Count);
        string queryText = string.Format("select description from Tip where ID = '{0}'", Convert.ToString(tipsId[tipIndex]).Replace("'", "''"));
        Director.Instance.Center.databaseSearch(queryText, (Dictionary<string, System.Object> record) =>
            {
                if(record.Count <= 0)
                {
                    return;
                }

                if(record.ContainsKey("description"))
                {
                    desc = record["description"].ToString();
                }
            }
        );

        Text text = transform.FindChild("Text").GetComponent<Text>();
        text.text = desc;
    }


    /// <summary>
    /// With 4 icons the ticks show 1, 2, 3 and 4 icons, and a fifth tick hides them all and resets
    /// index, so one cycle takes 5 ticks.
    /// </summary>
    void loadingAnimation()
    {
        if(index >= loadingIcons.Count)
        {
            index = 0;
            foreach (GameObject icon in loadingIcons)
            {
                icon.SetActive(false);
            }
        }
        else
        {
            loadingIcons[index].SetActive(true);
            index++;
        }
    }


    public float priority
    {
        get{return 0; }
    }

    public bool swallowsTouches
    {
        get{ return true; }
    }

    public bool touchedBegin(MTouch[] touches)
    {
        return true;
    }

    public void touchedMoved(MTouch[] touches)
    {
    }

    public void touchedEnd(MTouch[] touches)
    {
    }

    public void touchedCancel(MTouch[] touches)
    {
    }
}
