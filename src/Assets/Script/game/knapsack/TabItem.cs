/*
 * Controls how one tab looks. It holds its selected and unselected textures and swaps them on its
 * RawImage as the selection changes. It also adds or removes a "Lock" overlay child and a "text"
 * label child. A locked tab ignores selected and unSelected and only pulses its lock when clicked.
 * isLock and isSelected are set here but read by TabBar.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(RawImage))]
[RequireComponent(typeof(Button))]
public class TabItem : MonoBehaviour {
    [HideInInspector]
    public bool isLock;
    [HideInInspector]
    public bool isSelected = false;
    private Texture2D selectedImage;
    private Texture2D normalImage;
    private Texture2D lockImage;

    /// <summary>
    /// selected reads the size of both textures, so this must run before any tab is selected.
    /// </summary>
    public void resetImages(string selected, string unselected) {
        this.selectedImage = Resources.Load (selected, typeof(Texture2D)) as Texture2D;
        this.normalImage =  Resources.Load (unselected, typeof(Texture2D)) as Texture2D;
    }

    public void resetInfo(bool isLock, string title) {
        this.isLock = isLock;

        if (isLock) {
            // An existing Lock child means the overlay is already in place, so the method returns
            // without adding a second one. The title is not applied while the tab is locked.
            if (null != this.gameObject.transform.FindChild("Lock")) {
                return;
            }

            GameObject _lock = new GameObject("Lock");
            RawImage image = _lock.AddComponent<RawImage>();
            image.texture = Resources.Load ("UI/Common/ty_lock", typeof(Texture2D)) as Texture2D;
            _lock.transform.SetParent (this.gameObject.transform);
            _lock.transform.localScale = Vector3.one;
            _lock.transform.localPosition = Vector3.zero;
            image.SetNativeSize ();
        } else {
            Transform _lock = this.gameObject.transform.FindChild ("Lock");
            if (null != _lock) {
                // DestroyImmediate removes the child at once, so the FindChild calls and child
                // loops that follow no longer see it.
                DestroyImmediate (_lock.gameObject);
            }
            // When a label already exists, only its text changes and no second label is made.
            if (null != this.gameObject.transform.FindChild ("text")) {
                this.gameObject.transform.FindChild ("text").GetComponent<Text> ().text = title;
                return;
            }

            GameObject txtObj = new GameObject ("text");
            Outline outline = txtObj.AddComponent<Outline> ();
            outline.effectColor = Extension.toColor("432C0CFF");
            Text label = txtObj.AddComponent<Text> ();
            label.text = title;
            label.font = (Font)Resources.GetBuiltinResource (typeof(Font), "Arial.ttf");
            label.color = Extension.toColor ("FFF0A9FF");
            label.alignment = TextAnchor.MiddleCenter;
            label.fontSize = 33;

            txtObj.transform.SetParent (this.gameObject.transform);
            txtObj.transform.localScale = Vector3.one;
            txtObj.transform.localPosition = Vector3.zero;
        }
    }
    
    /// <summary>
    /// Plays only when the tab is locked and has a Lock child: a 0.15 s grow to 1.2 and a 0.15 s
    /// shrink back to 1.
    /// </summary>
    public void showLockClickedFeekback() {
        if (!isLock) {
            return;
        }
        Transform _lock = this.gameObject.transform.FindChild("Lock");
        if (null != _lock) {
            Scale big = new Scale (0.15f, new Vector3 (1.2f, 1.2f, 1f));
            Scale small = new Scale(0.15f, new Vector3 (1f, 1f, 1.0f));
            _lock.gameObject.runAction (new Sequence (big,small));
        }
    }

    public void selected() {
        // The isSelected guard makes repeated calls do nothing.
        if (this.isLock || this.isSelected) {
            return;
        }

        isSelected = true;
        RawImage image = this.gameObject.GetComponent<RawImage> ();
        image.texture = this.selectedImage;
        image.SetNativeSize ();

        // texelSize is the inverse of width and height, so it differs whenever the two textures
        // differ in size. For example, selected 220x90 and normal 200x80 with scaler 1 give an
        // offset of (10, 5, 0), which is then applied to every child.
        if (this.selectedImage.texelSize != this.normalImage.texelSize) {
            float invScale = Director.Instance.scaler;
            Vector3 offset = new Vector3 (this.selectedImage.width - this.normalImage.width, this.selectedImage.height - this.normalImage.height, 0)*0.5f/invScale;

            foreach (Transform child in this.gameObject.transform) {
                child.localPosition = offset;
            }
        }
    }

    public void unSelected() {
        if (this.isLock || !this.isSelected) {
            return;
        }
        isSelected = false;
        RawImage image = this.gameObject.GetComponent<RawImage> ();
        image.texture = this.normalImage;
        image.SetNativeSize ();
        // Puts every child back at the origin, undoing the offset set in selected.
        foreach (Transform child in this.gameObject.transform) {
            child.localPosition = Vector3.zero;
        }
    }
}
