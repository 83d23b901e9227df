/*
 * Static helpers for loading prefabs and sprites from Resources, random integers, unique id
 * strings, building rects, a floating tip built from chained actions, and sizing UI text. The text
 * helpers measure the same way: request glyphs, add up each character's advance, then divide by
 * the rect width to count lines.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using System.Linq;

public class Tools
{
    private Tools()
    { }

    public static int convertDateTimeToSeconds(DateTime time)
    {

        // Counts whole seconds to time from the Unix epoch, as converted by the current time zone;
        // the int cast drops fractional seconds.
        System.DateTime startTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 01, 01));
        TimeSpan toNow = time.Subtract(startTime);
        int timestamp = (int)toNow.TotalSeconds;
        return timestamp;
    }

    public static GameObject createPrefab(string prefabName, string name = null, Transform parent = null)
    {
        // Names are relative to a Prefabs folder under Resources.
        prefabName = "Prefabs/" + prefabName;
        return loadPrefab(prefabName, name, parent);
    }

    /// <summary>
    /// load prefab 
    /// </summary>
    /// <param name="resoucePath">api 'resources/App/Prefab/Mark/UICreateTitle'</param>
    /// <param name="nodeName">the node'name</param>
    /// <param name="parent">the node's parent</param>
    /// <returns></returns>
    public static GameObject loadPrefab(string resoucePath, string nodeName = null, Transform parent = null)
    {
        GameObject prefab = Resources.Load(resoucePath) as GameObject;
        if (null == prefab)
        {
            // A missing resource is logged and yields null rather than throwing.
            Debug.Log("not found the prefab:" + resoucePath);
            return null;
        }

        GameObject uiNode = UnityEngine.Object.Instantiate<GameObject>(prefab);
        uiNode.name = nodeName != null ? nodeName : uiNode.name;

        if (null != parent)
        {
            // SetParent keeps the world transform, so scale and local position are reset to fit
            // the parent.
            uiNode.transform.SetParent(parent);
            uiNode.transform.localScale = Vector3.one;
            uiNode.transform.localPosition = Vector3.zero;
        }

        return uiNode;
    }

    public static int random(int start, int end)
    {
        if (start == end)
        {
            return start;
        }

        byte[] randomBytes = new byte[4];
        RNGCryptoServiceProvider rngServiceProvider = new RNGCryptoServiceProvider();
        rngServiceProvider.GetBytes(randomBytes);
        // Seeds a new System.Random from four cryptographic bytes; the result lies in [start,
        // end), and a start above end makes Next throw.
        System.Random random = new System.Random(BitConverter.ToInt32(randomBytes, 0));
        return random.Next(start, end);
    }

    public static Rect merger(Vector2 min, Vector2 max)
    {
        // Example: min (10,20) and max (110,70) give Rect(10,20,100,50).
        Vector2 size = max - min;
        return new Rect(min.x, min.y, size.x, size.y);
    }

    public static Sprite loadSprite(string path, string spriteName)
    {
        var sprites = Resources.LoadAll<Sprite>(path);
        if (sprites.Length > 0)
        {
            // Returns the first sprite with an exact name match, or null when there is none or
            // nothing loaded.
            var collection = sprites.Where(t => t.name == spriteName);
            if (null != collection && collection.Count() > 0)
            {
                return collection.First();
            }
        }

        return null;
    }

    public static void print(string description)
    {
        Debug.Log(description);
    }

    public static string createUniqueId()
    {
        // Multiplies (byte + 1) over the GUID's sixteen bytes, wrapping on long overflow, then
        // subtracts the current ticks and prints the result in hex.
        long hash = 1;
        foreach (byte b in Guid.NewGuid().ToByteArray())
        {
            hash *= (b + 1);
        }
        return string.Format("{0:x}", hash - DateTime.Now.Ticks);
    }

    private static int lastUniqueId = 0;

    public static string createUniqueIdByTime()
    {
        DateTime time = DateTime.Now;
        string timeText = time.ToString("MMddHHmmssfff");
        // The counter separates ids made within the same millisecond; Interlocked keeps it correct
        // across threads.
        int serial = System.Threading.Interlocked.Increment(ref lastUniqueId);
        string id = timeText + serial.ToString();
        return id;
    }

    public static Transform showTips(string content, Transform parent, Vector2 size = default(Vector2))
    {
        // Uses the prefab's own size when size is zero, and shows the background.
        return showTips(content, parent, size, Vector3.zero);
    }

    public static Transform showTips(string content, Transform parent, Vector3 position, bool showBackground)
    {
        return showTips(content, parent, Vector2.zero, position, showBackground);
    }
    public static Transform showTips(string content, Transform parent, Vector2 size, Vector3 position, bool showBackground = true)
    {
        // Returns null for a null parent, null or empty content, or a missing prefab.
        if (null == parent || content == null || string.Empty == content)
        {
            return null;
        }

        var tips = Tools.createPrefab("NewUI/Tips", "tips", parent)?.transform;
        if (null == tips)
        {
            return null;
        }

        tips.GetComponent<Image>().enabled = showBackground;
        var text = tips.FindChild("Text");
        // A zero size keeps the prefab's layout; otherwise the background and the text get the
        // same size.
        if (size != Vector2.zero)
        {
            tips.GetComponent<RectTransform>().sizeDelta = size;
            text.GetComponent<RectTransform>().sizeDelta = size;
        }
        text.GetComponent<Text>().text = PELVABEX.Localization.value(content);
        tips.gameObject.SetActive(true);
        tips.localPosition = position;
        tips.gameObject.setAlpha(1f);

        // Builds a 1-second Delay, a Move up 100 local units and a Fade to alpha 0 of 1 second
        // each, and a CallFunc that destroys the tip; toPosition uses localPosition because the
        // Move is local.
        Delay delay = new Delay(1f);
        Vector3 toPosition = tips.localPosition + new Vector3(0, 100, 0);
        Move move = new Move(1f, toPosition, true);
        Fade fade = new Fade(1f, 0f);
        CallFunc func = new CallFunc(() =>
        {
            UnityEngine.Object.Destroy(tips.gameObject);
        });
        tips.gameObject.runAction(new Sequence(delay, new Spawn(move, fade), func));

        return tips;
    }

    /// <summary>
    /// 根据内容调节文本框大小
    /// </summary>
    /// <param name="textNode">要调节的文本框</param>
    public static void resizeText(Text textNode)
    {
        // Glyphs must be requested at this size before GetCharacterInfo can report their advance.
        textNode.font.RequestCharactersInTexture(textNode.text, textNode.fontSize, FontStyle.Normal);
        CharacterInfo info;
        int width = 0;
        for (int i = 0; i < textNode.text.Length; ++i)
        {
            textNode.font.GetCharacterInfo(textNode.text[i], out info, textNode.fontSize);
            width += info.advance;
        }
        Vector2 size = textNode.GetComponent<RectTransform>().sizeDelta;
        // The line count is width over rect width rounded up, at least 1; for example, a width of
        // 450 in a 200-wide rect gives 3 lines, left aligned, with height (fontSize + 6) * 3.
        int count = Mathf.Max((int)(width / size.x) + (width % size.x > 0 ? 1 : 0), 1);
        textNode.alignment = count > 2 ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
        size.y = (textNode.fontSize + 6) * count;
        textNode.GetComponent<RectTransform>().sizeDelta = size;
    }

    /// <summary>
    /// Same measurement as resizeText, but it only writes the height into size; the caller sets
    /// size.x as the line width. Empty content, a zero font size or a null font leave size
    /// unchanged.
    /// </summary>
    static void sizeOfText(string content, int fontSize, Font usedFont, ref Vector2 size)
    {
        if (string.IsNullOrEmpty(content) || fontSize == 0 || null == usedFont)
        {
            return;
        }

        usedFont.RequestCharactersInTexture(content, fontSize, FontStyle.Normal);
        CharacterInfo info;
        int width = 0;
        for (int i = 0; i < content.Length; ++i)
        {
            usedFont.GetCharacterInfo(content[i], out info, fontSize);
            width += info.advance;
        }

        int count = Mathf.Max((int)(width / size.x) + (width % size.x > 0 ? 1 : 0), 1);
        size.y = (fontSize + 6) * count;
    }

    /// <summary>
    /// 调整字体大小使得文本框大小合适
    /// </summary>
    public static void resizeTheFont(Text textNode, int defalutFontSize)
    {
        // Shrinks the font by 2 until lines times font size fits under the rect height, or until
        // the size reaches 0 or below. This check leaves out the 6-pixel padding that resizeText
        // adds.
        int fontSize = defalutFontSize;
        while (true)
        {
            textNode.font.RequestCharactersInTexture(textNode.text, fontSize, FontStyle.Normal);
            CharacterInfo info;
            int width = 0;
            for (int i = 0; i < textNode.text.Length; ++i)
            {
                textNode.font.GetCharacterInfo(textNode.text[i], out info, fontSize);
                width += info.advance;
            }
            Vector2 size = textNode.GetComponent<RectTransform>().sizeDelta;
            int count = Mathf.Max((int)(width / size.x) + (width % size.x > 0 ? 1 : 0), 1);
            textNode.alignment = count > 2 ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
            float height = fontSize * count;
            if (height < size.y)
            {
                break;
            }

            fontSize -= 2;
            if (fontSize <= 0)
            {
                break;
            }
        }

        textNode.fontSize = fontSize;
    }
}
