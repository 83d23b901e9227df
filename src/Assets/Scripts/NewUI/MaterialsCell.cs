/*
 * Scroll-grid cell that shows one material as an icon, a count label, an optional frame and a
 * selection highlight. The grid drives it through reset, isEmpty, reused and the selection
 * overrides, and reset reads the assigned item. Callers can also fill it directly through the
 * public reset overload or through resetIcon with resetTextAllowNegative. Both icon paths load
 * through resetIconImage.
 */
using UnityEngine;
using PELVABEX;
using UnityEngine.UI;

// 材料表格
public class MaterialsCell : ScrollGridCell
{
    public Goods item = null; // 材料
    /// <summary>
    /// When set, reset tints the icon gray at a total of zero or less and white otherwise; when
    /// unset, the icon color is left as it was.
    /// </summary>
    public bool grayIfZero = false; // 灰度模式

    public static MaterialsCell create(Transform parent = null)
    {
        GameObject go = Tools.createPrefab("NewUI/MaterialsCell", "MaterialsCell", parent);
        return go.GetComponent<MaterialsCell>();
    }

    public override void reset ()
    {
        if (null == item)
            return;

        reset(item.iconName(), item.total, true);
    }

    // 延迟显示
    public void delayToShow(float delay)
    {
        // 显示出来
        gameObject.SetActive(true);

        // With no delay the cell only becomes active, at whatever alpha it already has.
        if (delay > 0f)
        {
            Action wait = new Delay(delay);
            Action show = new CallFunc(() =>
            {
                gameObject.setAlpha(1f);
            });

            // Hidden now so the cell stays invisible during the delay, before the sequence
            // restores full alpha.
            gameObject.setAlpha(0f);
            gameObject.runAction(new Sequence(wait, show));
        }
    }

    // 飞到显示的位置
    public void flyToShow(float delay, Vector3 fromOffset)
    {
        // 显示出来
        gameObject.SetActive(true);

        // 隐藏文字
        transform.FindChild("Text").gameObject.SetActive(false);

        // 显示图标
        Transform trans = transform.FindChild("icon");
        // The icon's resting local position is kept as the flight target before the icon is moved
        // away.
        Vector3 toPos = trans.localPosition;

        // 从指定位置开始显示
        trans.position = fromOffset;
        trans.localScale = Vector3.zero;

        // 飞到对应位置
        Action move = new Move(0.3f, toPos, true);
        Action scale = new Scale(0.3f, Vector3.one);
        Action showText = new CallFunc(() =>
        {
            transform.FindChild("Text").gameObject.SetActive(true);
        });

        if (delay > 0f)
        {
            // Move and scale run together for 0.3 s, then the count label reappears.
            trans.gameObject.runAction(new Sequence(new Delay(delay), new Spawn(move, scale), showText));
        }
        else
        {
            trans.gameObject.runAction(new Sequence(new Spawn(move, scale), showText));
        }
    }

    // 直接显示图标
    public void resetIcon(string icon, float scale)
    {
        // 重置图标
        Image img = resetIconImage(icon);
        img.transform.localScale = new Vector3(scale, scale, 1);

        // 往左边偏移半个图标宽度
        Vector2 sizeDelta = img.GetComponent<RectTransform>().sizeDelta;
        // Shifts the icon left by half its scaled width; for example, width 100 at scale 0.8 gives
        // x = -40. y is kept and z is set to 0.
        img.transform.localPosition = new Vector3(-1f * sizeDelta.x * 0.5f * scale, img.transform.localPosition.y, 0f);
    }

    public void resetTextAllowNegative(int total, bool showFrame)
    {
        Transform trans = transform.FindChild("Text");
        // Unlike reset, only zero hides the label, so a negative total shows as, for example,
        // "-3".
        trans.gameObject.SetActive(total != 0); // 总数为0显示灰白
        if (trans.gameObject.activeSelf)
        {
            // 重置数量
            trans.GetComponent<RectTransform>().sizeDelta = new Vector2(80, 28);

            Text text = trans.GetComponent<Text>();
            text.text = total.ToString();
            text.alignment = TextAnchor.MiddleCenter;
            text.fontSize = 24;
            trans.localPosition = new Vector3(40, 0, 0);
        }

        transform.FindChild("frame").gameObject.SetActive(showFrame);
    }

    private Image resetIconImage(string icon)
    {
        // 重置图标
        Image img = transform.FindChild("icon").GetComponent<Image>();
        img.sprite = Resources.Load(icon, typeof(Sprite)) as Sprite;
        // load not found PVE图标
        if (null == img.sprite)
        {
            // Fallback for a path containing PVE/: the part after the last PVE/ is used as a
            // sprite name in the PVE atlas, so Icons/PVE/boss loads boss.png.
            int indexPVE = icon.LastIndexOf("PVE/");
            if (indexPVE >= 0)
            {
                icon = icon.Substring(indexPVE + 4);
                img.sprite = Tools.loadSprite("UI/PVE/ui_pve", icon + ".png");
            }
        }

        // Sizes the image to the loaded sprite, and resetIcon relies on that size for its offset.
        img.SetNativeSize();

        return img;
    }

    public void reset(string icon, int total, bool showFrame = true)
    {
        // 重置图标
        Image img = resetIconImage(icon);
        
        // 重置数量
        Transform trans = transform.FindChild("Text");
        // The label is visible only for positive totals. At 0 its text is still set to "0" but
        // hidden, and a negative total leaves the old text in place, hidden.
        trans.gameObject.SetActive(total > 0); // 总数为0显示灰白
        if (total >= 0)
            trans.GetComponent<Text>().text = total.ToString();

        transform.FindChild("frame").gameObject.SetActive(showFrame);

        // 灰度模式
        if (grayIfZero && total <= 0)
        {
            img.color = Color.gray;
        }
        else if (grayIfZero)
        {
            img.color = Color.white;
        }
    }

    public override bool isEmpty ()
    {
        return null == item;
    }

    public override void reused()
    {
        item = null;
    }

    public override void selected ()
    {
        transform.FindChild("selected").gameObject.SetActive(true);
    }

    public override void unSelected ()
    {
        transform.FindChild("selected").gameObject.SetActive(false);
    }
}
