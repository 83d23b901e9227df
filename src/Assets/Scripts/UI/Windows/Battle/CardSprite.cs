/*
 * Controls the look of a battle card built from five named child nodes: face or back, cooldown
 * mark, a looping effect, and a selection highlight. Awake stores the background, content, name,
 * mark and type children, and every other method reads them. A missing child makes Awake throw.
 * The face side is shown when content is active, and cooldown is shown when mark is active.
 * Selection and the effect are child nodes found by name, added on demand and removed on demand.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardSprite : MonoBehaviour {
	GameObject background;
	GameObject content;
	GameObject nameObj;
	GameObject mark;
	GameObject typeIcon;

	// Use this for initialization
	void Awake ()
	{
		background = transform.FindChild ("background").gameObject;
		content = transform.FindChild ("content").gameObject;
		nameObj = transform.FindChild ("name").gameObject;
		mark = transform.FindChild ("mark").gameObject;
		typeIcon = transform.FindChild ("type").gameObject;
	}

	public void showCardBack(){
		content.SetActive (false);
		nameObj.SetActive (false);
		typeIcon.SetActive (false);

		Image imgComponent = background.GetComponent<Image> ();
		imgComponent.sprite = Tools.loadSprite ("UI/Card/ui_cards","tb_card_back.png");
	}

	public bool isCardBack ()
	{
		// Read from content alone, the same node showCardBack hides.
		return !content.activeSelf;
	}

	public void showCardContent(string icon,string cardName,string iconOfType){
		content.SetActive (true);
		// The name is hidden for a null or empty name, and the text is still set.
		nameObj.SetActive (null != cardName && string.Empty != cardName);
		typeIcon.SetActive (true);
		Image imgComponent = background.GetComponent<Image> ();
		imgComponent.sprite = Tools.loadSprite ("UI/Card/ui_cards","tb_card_box1.png");

		Image imgComponentHead = content.GetComponent<Image> ();
		imgComponentHead.sprite = Tools.loadSprite ("UI/Card/ui_cards", icon + ".png");
		imgComponentHead.SetNativeSize ();

		nameObj.GetComponent<Text> ().text = cardName;

		typeIcon.GetComponent<Image> ().sprite = Tools.loadSprite ("UI/Card/ui_cards", iconOfType + ".png");
	}

	/// <summary>
	/// Stays true until the TimeProgress callback hides mark, or until resetCdTime is called with
	/// zero or less.
	/// </summary>
	public bool isInCoolDown{
		get{
			return mark.activeSelf;
		}
	}

	public void resetCdTime(float timeInterval){
		if (timeInterval <= 0) {
			mark.SetActive (false);
			return;
		}
		mark.SetActive (true);
		mark.GetComponent<TimeProgress> ().reset (timeInterval, delegate() {
			mark.SetActive(false);
		});
	}

	public void playHeistEffect(){
		SpriteAnimation heistAnimation = SpriteAnimation.create ("qj_hixian", "Animations/Heist/", 0.041666668f);
		heistAnimation.setParent (gameObject.transform);
		heistAnimation.localPosition = Vector3.zero;
		heistAnimation.loop = true;
		heistAnimation.play ();
	}

	public void stopHeistEffect(){
		// Looks for a child named qj_hixian, the name given to SpriteAnimation.create in
		// playHeistEffect.
		Transform node = gameObject.transform.FindChild ("qj_hixian");
		if (null != node) {
			Destroy (node.gameObject);
		}
	}

	public void selected(){
		// Leaves an existing highlight alone, so repeated calls add only one.
		Transform node = gameObject.transform.FindChild ("selected");
		if (null != node) {
			return;
		}
		GameObject selectedNode = new GameObject ("selected");
		selectedNode.transform.SetParent (gameObject.transform);
		selectedNode.transform.localPosition = Vector3.zero;
		// Sibling index 0 draws the highlight behind the card's other children.
		selectedNode.transform.SetSiblingIndex (0);

		RawImage selectedImage = selectedNode.AddComponent<RawImage> ();
		selectedImage.texture = Resources.Load ("UI/Battle/zd_kapaitx") as Texture2D;
		selectedImage.SetNativeSize ();
		selectedNode.transform.localRotation = Quaternion.Euler (Vector3.zero);
		selectedNode.transform.localScale = new Vector3 (0.75f, 0.75f, 1);
	}

	public void unSelected(){
		Transform node = gameObject.transform.FindChild ("selected");
		if (null != node) {
			// Destroyed at once rather than at frame end, so a call to selected() in the same
			// frame finds no old highlight.
			DestroyImmediate(node.gameObject);
		}
	}
}
