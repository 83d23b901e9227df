/*
 * Draws a number as a row of RawImage children, one per character, named "n" plus their index and
 * textured from Resources at path + prefix + character. updateNumber(string, ref Texture) does the
 * work: it stores the text and lets the poker/blind path draw a single picture first. Otherwise it
 * loads one texture per digit, then removes surplus children and widens the RectTransform to fit.
 * Children are reused across calls, so a shorter number removes those left by a longer one. The
 * other members set cell size, tint, or the blind flag that makes each update show one
 * placeholder.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumberSprite : MonoBehaviour
{
    [HideInInspector][SerializeField]public string path;
    [HideInInspector][SerializeField]public string prefix;
    [HideInInspector][SerializeField]public string number;
    /// <summary>
    /// When set, isPokerNumber draws only the "nothing" texture and no digits, until unblind and
    /// the next update.
    /// </summary>
    private bool isBlinded = false;

    public enum TYPE
    {
        NORMAL,
        POKER
    }

    [HideInInspector]
    public TYPE type = TYPE.NORMAL;

    public void updateSetting(Vector2 size)
    {
        GridLayoutGroup glg = gameObject.GetComponent<GridLayoutGroup>();
        if (null != glg)
        {
            glg.cellSize = size;
        }
    }

    private void updateSize()
    {
        GridLayoutGroup glg = gameObject.GetComponent<GridLayoutGroup>();
        if (null != glg)
        {
            Vector2 newSize = glg.cellSize;
            // Width grows with child count: with 40×60 cells and three digits the rect becomes
            // 120×60.
            newSize.x = newSize.x * gameObject.transform.childCount;
            gameObject.GetComponent<RectTransform>().sizeDelta = newSize;
        }
    }

    public void setNumberSpriteColor(Color color)
    {
        foreach (Transform child in transform)
        {
            RawImage im = child.GetComponent<RawImage>();
            if (null == im)
            {
                continue;
            }
            im.color = color;
        }
    }


    public void updateNumber(int number)
    {
        updateNumber(number.ToString());
    }

    public void clear(int fromIndex = 0)
    {
        int childCount = gameObject.transform.childCount;
        // Called with the count of pictures just drawn, so names from n{fromIndex} upward, left by
        // an earlier longer number, are passed to removeChildByName.
        for (int c = fromIndex; c <= childCount; c++)
        {
            gameObject.removeChildByName("n" + c);
        }
    }

    private RawImage imageInIndex(int index)
    {

        if (index >= 0 && index < gameObject.transform.childCount)
        {
            string picName = "n" + index;
            if (transform.FindChild(picName))
            {
                return transform.FindChild(picName).gameObject.GetComponent<RawImage>();
            }
        }
        return null;
    }

    public void updateNumber(string number)
    {
        Texture temp = null;
        updateNumber(number,ref temp);
    }

    /// <summary>
    /// Returns the loaded texture or null; a null texture leaves child index untouched, otherwise a
    /// missing child is created at scale one and z zero under this object.
    /// </summary>
    private Texture createNumber(string path,int index){
        Texture im = Resources.Load(path,typeof(Texture2D)) as Texture;
            if (null != im)
            {
                RawImage img = imageInIndex(index);
                if (null == img)
                {
                    GameObject go = new GameObject();
                    go.name = "n" + index;
                    img = go.AddComponent<RawImage>();
                    go.transform.SetParent(gameObject.transform);
                    go.transform.localScale = Vector3.one;
                    Vector3 localPosition = go.transform.localPosition;
                    localPosition.z = 0;
                    go.transform.localPosition = localPosition;
                }
                img.transform.localRotation = Quaternion.Euler(Vector3.zero);
                img.texture = im;
            }
       return im;
    }

    /// <summary>
    /// Returns true when it drew the whole value as one picture, advancing index past it so the
    /// caller clears from there. When blinded it returns true even if the placeholder failed to
    /// load. In POKER mode "1" and "A" both map to the "a" texture and "Q" to "q"; a face value
    /// whose texture is missing returns false and falls back to the digit loop, which breaks at
    /// once on a letter.
    /// </summary>
    private bool isPokerNumber(ref int index,ref Texture outSource)
    {
        if (isBlinded)
        {
            Texture im = createNumber(path + prefix + "nothing", 0);
            if (null == outSource)
            {
                outSource = im;
            }
            if (null != im)
            {
                index++;
            }
            return true;
        }
        else
        {
            if (type != TYPE.POKER)
                return false;
            string real = "1" == number ? "a" : number;
            string[] numbers = {"10", "a", "j", "q", "k"};
            for (int i = 0; i < numbers.Length; i++)
            {
                if (numbers[i] == real.ToLower())
                {
                    Texture im = createNumber(path + prefix + numbers[i], index);
                    if (null == outSource)
                    {
                        outSource = im;
                    }

                    if (null != im)
                    {
                        index++;
                        return true;
                    }

                    return false;
                }
            }
            return false;
        }
    }

    public void blind()
    {
        if (isBlinded)
        {
            return;
        }
        isBlinded = true;
        // Redraws the stored value so the placeholder shows at once; unblind does not redraw, so
        // digits return only on the next updateNumber.
        updateNumber(number);

    }
    public void unblind()
    {
        if (!isBlinded)
        {
            return;
        }
        isBlinded = false;
    }

    /// <summary>
    /// If outSource is null on entry it ends as the first texture that loads, or null.
    /// </summary>
    public void updateNumber(string number, ref Texture outSource)
    {
        this.number = number;
        if (number == null || string.Empty == number)
        {
            this.number = "0";
        }
        int i = 0;
        if (!isPokerNumber(ref i,ref outSource))
        {
            for (; i < this.number.Length; i++)
            {
                int real = 0;
                string picName = string.Empty;
                string value = this.number[i].ToString();
                // Any non-digit stops drawing: "12x3" renders only 1 and 2, and the counter then
                // marks where clearing starts.
                if (int.TryParse(value,out real))
                {
                    picName = path + prefix + real;
                }
                if(picName == string.Empty){
                    break;
                }

                Texture im = createNumber(picName,i);

                if(null == outSource){
                    outSource = im;
                }

            }


        }

        clear(i);
        updateSize();
    }

}
