/*
 * Swaps a map node's texture when the season or day and night changes. info holds one resource
 * name per TYPE, and the indexer maps a TYPE to that name. onChangedSeason loads the name from
 * under "UI/MainScene/". Sky nodes cross-fade in a new "icon" child when animated; all other nodes
 * and non-animated changes replace the texture at once. onChangedDayOrNight forwards to the same
 * path.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Resource names under UI/MainScene/, one for each TYPE; an empty name leaves the node unchanged
/// for that type.
/// </summary>
[System.Serializable]
public class PartNodeInfo {
	public string autumn;
	public string summer;
	public string winter;
	public string spring;
	public string night;
	public string day;
}

public class PartNode : MonoBehaviour {

	public enum NODE {CASTLE, SKY, OTHER};

	public enum TYPE {AUTUMN, SUMMER, WINTER, SPRING, NIGHT, DAY};

	public PartNodeInfo info;
	public NODE nodeType = NODE.OTHER;


	/// <summary>
	/// Builds the map on each call, and it covers every declared TYPE. A value outside the enum
	/// returns "".
	/// </summary>
	public string this[TYPE key] {
		get {
			string value = "";
			Dictionary<TYPE, string> files = new Dictionary<TYPE, string>{
				{TYPE.AUTUMN, info.autumn},
				{TYPE.SPRING, info.spring},
				{TYPE.SUMMER, info.summer},
				{TYPE.WINTER, info.winter},
				{TYPE.NIGHT, info.night},
				{TYPE.DAY, info.day}
			};
			if (files.ContainsKey (key)) {
				value = files[key];
			}
			return value;
		}
	}

	/// <summary>
	/// True for DAY and NIGHT, false for the four seasons.
	/// </summary>
	public static bool dayOrNight(TYPE type) {
		return type == TYPE.DAY || TYPE.NIGHT == type;
	}

	/// <summary>
	/// Prefers a child named "icon" and falls back to this object's own RawImage.
	/// </summary>
	private RawImage getImage() {
		RawImage img;
		if (null != transform.FindChild ("icon")) {
			img = transform.FindChild ("icon").gameObject.GetComponent<RawImage>();
		} else {
			img = gameObject.GetComponent<RawImage> ();
		}
		return img;
	}

	/// <summary>
	/// An empty name means this node has no texture for the type, so nothing changes.
	/// </summary>
	public void onChangedSeason(TYPE type, bool animate, IDelegate.callback_0 finished) {
		string file = this[type];
		if (file == string.Empty) {
			return;
		}
		file = "UI/MainScene/" + file;
		if (!animate) {
			RawImage img = getImage ();
			img.texture = Resources.Load (file, typeof(Texture2D)) as Texture2D;
			img.SetNativeSize();
			return;
		}
		switch (nodeType) {
		case NODE.SKY:
			animateChangeSky (file);
			break;
		default:
			animateChangeOther(file);
			break;
		}
	}

	public void onChangedDayOrNight(TYPE type, bool animate, IDelegate.callback_0 finished) {
		onChangedSeason (type, animate, finished);
	}

	/// <summary>
	/// The new image starts at alpha 0 and fades to 1 as the old "icon" fades to 0 and is
	/// destroyed. The new object is renamed "icon" only at the end, so during the fade FindChild
	/// still finds the old one. A child named "icon" must already exist.
	/// </summary>
	private void animateChangeSky(string file) {
		GameObject newIcon = new GameObject("newIcon");
		RawImage img = newIcon.AddComponent<RawImage>();
		img.texture = Resources.Load (file, typeof(Texture2D)) as Texture2D;
		img.SetNativeSize();
		newIcon.transform.SetParent (transform);
		newIcon.transform.localScale = Vector3.one;
		newIcon.transform.localPosition = Vector3.zero;
		newIcon.setAlpha (0);
		Fade fadeIn = new Fade (0.8f, 1);
		CallFunc finished = new CallFunc (() => {
			newIcon.name = "icon";
		});
		newIcon.runAction (new Sequence(fadeIn, finished));

		GameObject oldIcon = transform.FindChild ("icon").gameObject;
		Fade fadeOut = new Fade (0.8f, 0);
		CallFunc destroyOldIcon = new CallFunc (() => {
			GameObject.DestroyImmediate(oldIcon);
		});
		oldIcon.runAction (new Sequence(fadeOut, destroyOldIcon));
	}

	/// <summary>
	/// Same immediate swap as the non-animated path.
	/// </summary>
	private void animateChangeOther(string file) {
		RawImage img = getImage ();
		img.texture = Resources.Load (file, typeof(Texture2D)) as Texture2D;
		img.SetNativeSize();
	}
}
