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

    public void resetImages(string selected, string unselected) {
        this.selectedImage = Resources.Load (selected, typeof(Texture2D)) as Texture2D;
        this.normalImage =  Resources.Load (unselected, typeof(Texture2D)) as Texture2D;
    }

    public void resetInfo(bool isLock, string title) {
        this.isLock = isLock;

        if (isLock) {
            if (null != this.gameObject.transform.FindChild("Lock")) {
                return;
            }

            GameObject _lock = new GameObject("Lock");
            RawImage tmpImg = _lock.AddComponent<RawImage>();
            tmpImg.texture = Resources.Load ("UI/Common/ty_lock", typeof(Texture2D)) as Texture2D;
            _lock.transform.SetParent (this.gameObject.transform);
            _lock.transform.localScale = Vector3.one;
            _lock.transform.localPosition = Vector3.zero;
            tmpImg.SetNativeSize ();
        } else {
            Transform _lock = this.gameObject.transform.FindChild ("Lock");
            if (null != _lock) {
                DestroyImmediate (_lock.gameObject);
            }
            if (null != this.gameObject.transform.FindChild ("text")) {
                this.gameObject.transform.FindChild ("text").GetComponent<Text> ().text = title;
                return;
            }

            GameObject txtObj = new GameObject ("text");
            Outline outline = txtObj.AddComponent<Outline> ();
            outline.effectColor = Extension.toColor("432C0CFF");
            Text tmpTxt = txtObj.AddComponent<Text> ();
            tmpTxt.text = title;
            tmpTxt.font = (Font)Resources.GetBuiltinResource (typeof(Font), "Arial.ttf");
            tmpTxt.color = Extension.toColor ("FFF0A9FF");
            tmpTxt.alignment = TextAnchor.MiddleCenter;
            tmpTxt.fontSize = 33;

            txtObj.transform.SetParent (this.gameObject.transform);
            txtObj.transform.localScale = Vector3.one;
            txtObj.transform.localPosition = Vector3.zero;
        }
    }
    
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
        if (this.isLock || this.isSelected) {
            return;
        }

        isSelected = true;
        RawImage tmpImg = this.gameObject.GetComponent<RawImage> ();
        tmpImg.texture = this.selectedImage;
        tmpImg.SetNativeSize ();

        if (this.selectedImage.texelSize != this.normalImage.texelSize) {
            float invScale = Director.Instance.scaler;
            Vector3 vec = new Vector3 ((float)(this.selectedImage.width - this.normalImage.width), (float)(this.selectedImage.height - this.normalImage.height), 0)*0.5f/invScale;

            foreach (Transform obj in this.gameObject.transform) {
                obj.localPosition = vec;
            }
        }
    }

    public void unSelected() {
        if (this.isLock || !this.isSelected) {
            return;
        }
        isSelected = false;
        RawImage tmpImg = this.gameObject.GetComponent<RawImage> ();
        tmpImg.texture = this.normalImage;
        tmpImg.SetNativeSize ();
        foreach (Transform obj in this.gameObject.transform) {
            obj.localPosition = Vector3.zero;
        }
    }
}
