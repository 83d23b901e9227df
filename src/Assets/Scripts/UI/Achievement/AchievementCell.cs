/*
 * Shows one AchievementInfo in a scroll grid cell and picks one of three layouts from its state. A
 * claimed achievement shows only the "completed" mark. A finished, unclaimed one shows the claim
 * "Button" and reward icons. One in progress shows reward icons and a progress bar. info.rewards
 * indices 0, 1 and 2 map to GAS, COIN and MONEY, and up to two positive entries fill the
 * "rewards-1" and "rewards-2" slots. reused clears info, which isEmpty reports and reset treats as
 * nothing to draw.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class AchievementCell : ScrollGridCell
{
    public AchievementInfo info;

    public static AchievementCell create()
    {
        GameObject node = Tools.createPrefab("NewUI/AchievementCell", "AchievementCell", null);
        AchievementCell cell = node.GetComponent<AchievementCell>();
        return cell;
    }

    public override void reset()
    {
        if(null == info)
        {
            return;
        }

        Text title = transform.FindChild("title").GetComponent<Text>();
        title.text = info.title;
        Text description = transform.FindChild("description").GetComponent<Text>();
        description.text = info.description;
        // Smaller fonts apply only when the stored language setting equals AppConfig.LANGUAGE_EN.
        if(AppConfig.LANGUAGE_EN == PlayerPrefs.GetString(AppConfig.LANGUAGE))
        {
            title.fontSize = 28;
            description.fontSize = 24;
        }

        // isRewards is tested first, so a claimed achievement shows as completed even when
        // isFinish is also true.
        if(info.isRewards)
        {
            showCompleteInfoPanel();
        }
        else if(info.isFinish)
        {
            showFinishedInfoPanel();
        }
        else
        {
            showProcessInfoPanel();
        }
    }

    void showCompleteInfoPanel()
    {
        GameObject progressBar = transform.FindChild("processBar").gameObject;
        progressBar.SetActive(false);

        GameObject rewards1 = transform.FindChild("rewards-1").gameObject;
        rewards1.SetActive(false);

        GameObject rewards2 = transform.FindChild("rewards-2").gameObject;
        rewards2.SetActive(false);
        
        GameObject button = transform.FindChild("Button").gameObject;
        button.SetActive(false);

        GameObject completed = transform.FindChild("completed").gameObject;
        completed.SetActive(true);
    }

    void showFinishedInfoPanel()
    {
        GameObject progressBar = transform.FindChild("processBar").gameObject;
        progressBar.SetActive(false);
        
        GameObject button = transform.FindChild("Button").gameObject;
        button.SetActive(true);
        
        GameObject completed = transform.FindChild("completed").gameObject;
        completed.SetActive(false);

        updateRewards();
    }

    /// <summary>
    /// Amounts up to 10 use one icon per unit. Larger amounts use the highest power of ten below
    /// their digit count: 250 has 3 digits, so each icon is worth 100 and total is 2. An amount of
    /// 11 gives one icon worth 10.
    /// </summary>
    void calculateTotalIcons(int amount, out int total, out int valuePerOne)
    {
        total = amount;
        valuePerOne = 1;

        if(amount <= 10)
        {
            return;
        }

        valuePerOne = (int)Mathf.Pow(10, (Mathf.Abs(amount).ToString().Length - 1));
        total = amount / valuePerOne;
    }

    /// <summary>
    /// Turns the still-active reward slots into IconsEffect bursts flying to the bar's slot for
    /// each resource. Each slot is deactivated as it is used, so rewards pair with slots in the
    /// same order as updateRewards.
    /// </summary>
    public void showObtainRewardsEffect(ResourcesBar bar)
    {
        GameObject rewards1 = transform.FindChild("rewards-1").gameObject;
        GameObject rewards2 = transform.FindChild("rewards-2").gameObject;

        string[]    types = { "GAS", "COIN", "MONEY" };
        for(int i = 0; i < info.rewards.Count; i++)
        {
            if(info.rewards[i] <= 0)
            {
                continue;
            }

            if(rewards1.activeSelf)
            {
                int valuePerOne, count;
                calculateTotalIcons(info.rewards[i], out count, out valuePerOne);
                // The remainder lost by whole icons, for example 250 - 2*100 = 50.
                int rest = info.rewards[i] - count * valuePerOne;

                IconsEffect effect = bar.gameObject.AddComponent<IconsEffect>();
                // A per-iteration copy, because the shared loop variable i would hold its final
                // value when the callback runs.
                int indexCopy = i;
                effect.burstInit(count, Goods.iconByType(types[i]), rewards1.transform.position, bar.offsetAtIndex(i), delegate()
                    {
                        // The first call credits valuePerOne plus the remainder and later calls
                        // credit valuePerOne alone. If the callback runs once per icon, the bar
                        // gains the full amount: 100+50, then 100.
                        bar.updateResourceAtIndex(indexCopy, valuePerOne + rest);
                        rest = 0;
                    });
                rewards1.SetActive(false);
            }
            else if(rewards2.activeSelf)
            {
                int valuePerOne, count;
                calculateTotalIcons(info.rewards[i], out count, out valuePerOne);
                int rest = info.rewards[i] - count * valuePerOne;
                
                IconsEffect effect = bar.gameObject.AddComponent<IconsEffect>();
                int indexCopy = i;
                effect.burstInit(count, Goods.iconByType(types[i]), rewards2.transform.position, bar.offsetAtIndex(i), delegate()
                    {
                        bar.updateResourceAtIndex(indexCopy, valuePerOne + rest);
                        rest = 0;
                    });
                rewards2.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Both slots are hidden and then filled in order, so a third positive reward has no slot and
    /// is not shown.
    /// </summary>
    void updateRewards()
    {
        GameObject rewards1 = transform.FindChild("rewards-1").gameObject;
        GameObject rewards2 = transform.FindChild("rewards-2").gameObject;
        rewards1.SetActive(false);
        rewards2.SetActive(false);

        string[]    types = { "GAS", "COIN", "MONEY" };
        for(int i = 0; i < info.rewards.Count; i++)
        {
            if(info.rewards[i] <= 0)
            {
                continue;
            }

            if(false == rewards1.activeSelf)
            {
                rewards1.SetActive(true);

                IconAndNumber iconNum = rewards1.GetComponent<IconAndNumber>();
                iconNum.updateIcon(Goods.iconByType(types[i]));
                iconNum.updateText(string.Format("x{0}", info.rewards[i]));
            }
            else if(false == rewards2.activeSelf)
            {
                rewards2.SetActive(true);

                IconAndNumber iconNum = rewards2.GetComponent<IconAndNumber>();
                iconNum.updateIcon(Goods.iconByType(types[i]));
                iconNum.updateText(string.Format("x{0}", info.rewards[i]));
            }
        }
    }

    void showProcessInfoPanel()
    {
        GameObject button = transform.FindChild("Button").gameObject;
        button.SetActive(false);
        
        GameObject completed = transform.FindChild("completed").gameObject;
        completed.SetActive(false);

        updateRewards();

        updateProcess();
    }

    /// <summary>
    /// Shows "process/milestone" and scales the bar image's x by their ratio, capped at 1; for
    /// example 3/4 gives 0.75. A milestone of 0 or less gives a full bar.
    /// </summary>
    void updateProcess()
    {
        Transform progressBar = transform.FindChild("processBar");
        progressBar.gameObject.SetActive(true);
        
        Text progressText = progressBar.FindChild("Text").GetComponent<Text>();
        progressText.text = string.Format("{0}/{1}", info.process, info.milestone);
        
        float scale = (0 >= info.milestone) ? 1: (float)info.process / info.milestone;
        scale = Mathf.Min(scale, 1.0f);
        progressBar.FindChild("Image").localScale = new Vector3(scale, 1, 1);
    }

    public override void reused()
    {
        info = null;
    }

    public override bool isEmpty()
    {
        return (null == info);
    }
}
