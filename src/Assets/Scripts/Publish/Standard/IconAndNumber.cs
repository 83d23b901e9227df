/*
 * Drives a UI widget made of a "RawImage" icon child and a "Text" child. It sets the icon from a
 * Resources texture and sets the text either at once or by counting toward a numeric target. An
 * animated updateText stores the start, current and target values and raises the animate flag.
 * Update then steps the value each frame and rewrites the text until it reaches the target, when
 * resetAnimateStatus clears the flag and scales the widget back. Awake records the text child's
 * starting position, and updateText restores it after hideIconAndShowText has centred the text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PELVABEX;

public class IconAndNumber : MonoBehaviour
{
    /// <summary>
    /// Text component cached by an animated updateText call and written by Update; it stays null
    /// until the first animated update.
    /// </summary>
    Text    textNode;
    /// <summary>
    /// Local position of the "Text" child captured in Awake and put back on every updateText call.
    /// </summary>
    Vector3 textOriginalOffset;

    /// <summary>
    /// True while a count animation runs; set by updateText and cleared only by resetAnimateStatus.
    /// </summary>
    bool    animate = false;
    /// <summary>
    /// Rate factor: each second the value moves this many times the whole start-to-target distance,
    /// so 10 covers the distance in about 0.1 seconds.
    /// </summary>
    float   animationTime = 10.0f;
    float   desiredValue = 0.0f;
    float   initialValue = 0.0f;
    float   currentValue = 0.0f;

    /// <summary>
    /// Creates a temporary "IconAndNumber" prefab under parent at offset, showing "xN" and the
    /// optional "background" child. It waits 1 second, then moves 100 units up while fading to 0
    /// over 1 second, then destroys the node. For example, offset (0,50,0) ends at (0,150,0).
    /// </summary>
    public static void showAsTips(string icon, int amout, Vector3 offset, Transform parent)
    {
        GameObject      alertNode = Tools.createPrefab("IconAndNumber", "IconAndNumber", parent);
        IconAndNumber   iconAndNumber = alertNode.GetComponent<IconAndNumber>();
        if(null != iconAndNumber.transform.FindChild("background"))
        {
            iconAndNumber.transform.FindChild("background").gameObject.SetActive(true);
        }

        iconAndNumber.updateIcon(icon);
        iconAndNumber.updateText(string.Format("x{0}", amout), false);
        iconAndNumber.transform.localPosition = offset;

        Delay       delay = new Delay(1.0f);
        Vector3     position = offset + new Vector3(0.0f, 100.0f, 0.0f);
        Move        move = new Move(1.0f, position, true);
        Fade        fade = new Fade(1.0f, 0.0f);
        CallFunc    func = new CallFunc(delegate() {
            GameObject.Destroy(alertNode);
        });

        Action[]    actions = { delay, new Spawn(move, fade), func };
        alertNode.runAction(new Sequence(actions));
    }

    /// <summary>
    /// Clones this whole GameObject under node with unit local scale and the same world position,
    /// so the copy appears over the original.
    /// </summary>
    public GameObject copyToNode(Transform node)
    {
        GameObject copy = Object.Instantiate(gameObject);
        copy.transform.SetParent(node);
        copy.transform.localScale = Vector3.one;
        copy.transform.position = transform.position;

        return copy;
    }

    public void updateText(int value, bool aniamte = false)
    {
        updateText(value.ToString(), aniamte);
    }

    /// <summary>
    /// Write-only; applies the alignment to the "Text" child's Text component.
    /// </summary>
    public TextAnchor align
    {
        set
        {
            Text t = transform.FindChild("Text").GetComponent<Text>();
            t.alignment = value; 
        }
    }


    /// <summary>
    /// The text gets the width left after the scaled icon and a 10-unit gap, and a height of
    /// fontSize + 6. For example, width 200 with a 40-wide icon at scale 1 gives text width 150.
    /// Both children are then offset by half their width divided by Director.Instance.scaler: the
    /// icon in +x and the text in -x.
    /// </summary>
    public void resetSize(Vector2 newSize)
    {
        gameObject.GetComponent<RectTransform>().sizeDelta = newSize;

        GameObject textObject = gameObject.transform.FindChild("Text").gameObject;
        RectTransform textTransform = textObject.GetComponent<RectTransform>();
  		
        GameObject iconObject = gameObject.transform.FindChild("RawImage").gameObject;
        RectTransform iconTransform = iconObject.GetComponent<RectTransform>();
        Vector2 iconScale = iconObject.transform.localScale.toVector2();
		
        textTransform.sizeDelta = new Vector2(newSize.x - iconTransform.sizeDelta.x * iconScale.x - 10, textObject.GetComponent<Text>().fontSize + 6);

        float containerScale = Director.Instance.scaler;
        iconTransform.anchoredPosition = new Vector3(iconTransform.sizeDelta.x * 0.5f / containerScale, 0, 0);
        textTransform.anchoredPosition = new Vector3((-1) * textTransform.sizeDelta.x * 0.5f / containerScale, 0, 0);
    }
		

    /// <summary>
    /// During a count animation this returns the latest rounded frame value, not the target.
    /// </summary>
    public string text
    {
        get
        {
            Text t = transform.FindChild("Text").GetComponent<Text>();
            return t.text;
        }
    }

    void Awake()
    {
        textOriginalOffset = gameObject.transform.FindChild("Text").localPosition;
    }

	/// <summary>
	/// Hides the icon and moves the text to the local origin; the next updateText moves it back to
	/// the recorded offset.
	/// </summary>
	public void hideIconAndShowText(string value)
	{
		GameObject rawImage = gameObject.transform.FindChild("RawImage").gameObject;
		rawImage.SetActive(false);
		
		Transform text = gameObject.transform.FindChild("Text");
		text.GetComponent<Text>().text = value;
		text.localPosition = Vector3.zero;
	}

    IEnumerator scrollNumber(Text text, int value)
    {
        text.text = value.ToString();

        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// When animate is set, both the shown text and the new value are parsed with toFloat. If they
    /// are equal, nothing changes, and the text is not rewritten. Otherwise the widget grows to 1.2
    /// over 0.1 seconds and Update does the counting.
    /// </summary>
    public void updateText(string value, bool animate = false)
    {
        GameObject textObject = gameObject.transform.FindChild("Text").gameObject;
        textObject.transform.localPosition = textOriginalOffset;

        if(!animate)
        {
            textObject.GetComponent<Text>().text = value;
        }
        else
        {
            textNode = textObject.GetComponent<Text>();
            // The displayed number is the start point, for example "120" gives 120.
            currentValue = textNode.text.toFloat();
            initialValue = currentValue;
            desiredValue = value.toFloat();

            if(initialValue != desiredValue)
            {
                this.animate = true;

                Scale scale = new Scale(0.1f, new Vector3(1.2f, 1.2f, 1));
                gameObject.runAction(scale);
            }
        }
    }

    /// <summary>
    /// Ends a count animation only once: clears the flag and scales back to 1 over 0.1 seconds, and
    /// does nothing if no animation is running.
    /// </summary>
    void resetAnimateStatus()
    {
        if(false == animate)
        {
            return;
        }

        animate = false;
        Scale scale = new Scale(0.1f, Vector3.one);
        gameObject.runAction(scale);
    }

    void Update()
    {
        if(false == animate)
        {
            return;
        }
        if(currentValue == desiredValue)
        {
            return;
        }

        // Trace: from 100 to 200 with deltaTime 0.02, each step adds 10 * 0.02 * 100 = 20. The
        // value reaches 200 after 5 frames and is clamped there.
        if(initialValue < desiredValue)
        {
            currentValue += animationTime * Time.deltaTime * (desiredValue - initialValue);
            if(currentValue >= desiredValue)
            {
                currentValue = desiredValue;
                resetAnimateStatus();
            }
        }
        else
        {
            float offset = animationTime * Time.deltaTime * (initialValue - desiredValue);
            currentValue -= offset;
            if(currentValue <= desiredValue)
            {
                currentValue = desiredValue;
                resetAnimateStatus();
            }
        }

        // Written after clamping, so the final frame shows exactly the target, rounded to a whole
        // number.
        textNode.text = currentValue.ToString("0");
    }

    /// <summary>
    /// Returns zero for a null or empty path before touching the icon. If the texture fails to
    /// load, the icon stays active with no texture and zero is returned. Otherwise it returns the
    /// texture size times scaler divided by Director.Instance.scaler. For example, a 64x64 texture
    /// with scaler 0.5 and Director scaler 2 gives (16,16).
    /// </summary>
    public Vector2 updateIcon(string iconPath, float scaler = 1.0f)
    {
        if(null == iconPath || string.Empty == iconPath)
        {
            return Vector2.zero;
        }

        RawImage iconImage = transform.FindChild("RawImage").gameObject.GetComponent<RawImage>();		
        iconImage.gameObject.SetActive(true);
        iconImage.texture = Resources.Load(iconPath, typeof(Texture2D)) as Texture2D;

        if(null == iconImage.texture)
        {
            return Vector2.zero;
        }

        iconImage.SetNativeSize();
        gameObject.transform.FindChild("RawImage").localScale = new Vector3(scaler, scaler, 1.0f);
        return new Vector2(iconImage.texture.width, iconImage.texture.height) * scaler / Director.Instance.scaler;
    }
}
