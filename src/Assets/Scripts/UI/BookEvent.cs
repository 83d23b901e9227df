/*
 * Renders one scroll-grid cell whose item is either a ChapterInfo or an EventInfo; any other item
 * type leaves the cell unchanged. Chapters show a town picture with progress text and are greyed
 * out when locked. Events show a small card with the event picture and name. The first reset
 * builds the picture, the front overlay and the text styling as child nodes, and later resets only
 * swap the picture.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class BookEventCell : ScrollGridCell
{
	/// <summary>
	/// Typed as object because the cell holds either kind of entry.
	/// </summary>
	public object item;

	public static BookEventCell create()
	{
		GameObject node = Tools.createPrefab("NewUI/BookEventCell", "BookEventCell", null);
		BookEventCell cell = node.GetComponent<BookEventCell>();
		return cell;
	}

	public override bool isEmpty()
	{
		return null == item;
	}

	public override void resetContentSize(Vector2 newSize)
	{
		gameObject.GetComponent<RectTransform>().sizeDelta = newSize;
	}

	public override void reset()
	{
		if (null == item) {
			return;
		}

		Text textNode = this.transform.FindChild("Text").GetComponent<Text>();
		Image background = this.transform.FindChild("background").GetComponent<Image>();

		if (item is ChapterInfo) {
			ChapterInfo chapter = item as ChapterInfo;
			background.sprite = Tools.loadSprite("UI/UIAtlas/ui_book", chapter.townIcon + ".png");
			background.SetNativeSize();
			// Locked chapters hide the progress text entirely.
			textNode.gameObject.SetActive(!chapter.isLock);
			if (!chapter.isLock) {
				textNode.GetComponent<RectTransform>().sizeDelta = new Vector2(126, 47);
				textNode.text = string.Format("{0} / {1}", chapter.process, chapter.milestone);
				// Places the progress label on the right for even cell indexes and on the left for
				// odd ones.
				if (index % 2 == 0) {
					textNode.transform.localPosition = new Vector3(221, -29, 0);
					textNode.alignment = TextAnchor.MiddleRight;
				} else {
					textNode.transform.localPosition = new Vector3(-219, -29, 0);
					textNode.alignment = TextAnchor.MiddleLeft;
				}
			}
			// Clearing the material when unlocked removes a grey shader left over from a previous
			// use of the cell.
			background.material = chapter.isLock ? Resources.Load ("UI/Shader/GreyShader", typeof(Material)) as Material : null;
		} else if (item is EventInfo) {
			EventInfo eventInfo = item as EventInfo;
			background.sprite = Tools.loadSprite("UI/PVE/ui_pve", "pve_card_small02.png");
			background.SetNativeSize();

			//文本
			textNode.text = eventInfo.eventName;
			var icon = this.transform.FindChild ("icon");
			// An existing icon child means the card nodes were already built for this cell, so
			// only the sprite changes.
			if (null != icon) {
				icon.GetComponent<Image> ().sprite = Resources.Load ("UI/PVE/Events/" + eventInfo.icon, typeof(Sprite)) as Sprite;
			} else {
				//图片
				Vector2 cellSize = this.gameObject.GetComponent<RectTransform>().sizeDelta;
				Transform iconSprite = createRawImageNode("UI/PVE/Events/" + eventInfo.icon, "icon", this.transform);
				iconSprite.localScale = new Vector3(0.373f, 0.373f, 1f);
				// Aligns the scaled picture to the top of the cell. For cell height 300 and
				// picture height 400, y = 150 - 400 * 0.5 * 0.373 = 75.4.
				float spriteY = cellSize.y * 0.5f - iconSprite.GetComponent<RectTransform>().sizeDelta.y * 0.5f * iconSprite.localScale.y;
				iconSprite.localPosition = new Vector3(0, spriteY, 0);

				//正(前者)
				Transform frontNode = createRawImageNode("pve_card_small01.png", "front", this.transform, "UI/PVE/ui_pve");

				textNode.GetComponent<RectTransform>().sizeDelta = new Vector2(172, 42);
				// Moving the text to the last sibling draws it above both the picture and the
				// front overlay created just before.
				textNode.transform.SetAsLastSibling();
				textNode.transform.localPosition = new Vector3(-3.3f, -94.9f, 0);
				textNode.alignment = TextAnchor.MiddleCenter;
				textNode.color = Color.white;
			}

			autoResizeFont (textNode, 24);
		}
	}

	private void autoResizeFont(Text textNode, int fontSize)
	{
		// Best fit is switched on only once, and only when the saved language is English, letting
		// the text shrink down to size 21.
		if (textNode.resizeTextForBestFit == false &&
		    AppConfig.LANGUAGE_EN == PlayerPrefs.GetString (AppConfig.LANGUAGE)) {
			textNode.resizeTextForBestFit = true;
			textNode.resizeTextMinSize = 21;
			textNode.resizeTextMaxSize = fontSize;
		}
		// Text smaller than the target size is left-aligned; otherwise it is centred.
		textNode.alignment = textNode.fontSize < fontSize ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
	}

	/// <summary>
	/// Adds an Image component. With no atlas the sprite is loaded from Resources at path;
	/// otherwise path names a sprite inside the atlas.
	/// </summary>
	private Transform createRawImageNode(string path, string nodeName, Transform parent, string atlas = "")
	{
		GameObject imageNode = new GameObject(nodeName);
		Image bgSprite = imageNode.AddComponent<Image> ();
		if (string.IsNullOrEmpty (atlas)) {
			bgSprite.sprite = Resources.Load(path, typeof(Sprite)) as Sprite;
		} else {
			bgSprite.sprite = Tools.loadSprite (atlas, path);
		}
		bgSprite.SetNativeSize ();
		imageNode.transform.SetParent(parent);
		imageNode.transform.localPosition = Vector3.zero;
		imageNode.transform.localScale = Vector3.one;
		return imageNode.transform;
	}

	public override void reused()
	{
		item = null;
	}

}
