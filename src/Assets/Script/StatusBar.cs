/*
 * Shows one icon per status type in a horizontal row attached to a node. addStatusBarTo builds the
 * row and parents it. addStatus and removeStatus keep dict in step with the icon objects and grow
 * or shrink the row's width by each icon's width.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StatusBar : MonoBehaviour {

	private Dictionary<Status.TYPE, GameObject> dict;

	public static GameObject addStatusBarTo(GameObject node) {
		GameObject bar = new GameObject ("statusBar");
		UnityEngine.UI.HorizontalLayoutGroup layout = bar.AddComponent<HorizontalLayoutGroup> ();
		layout.spacing = 5;
		layout.childAlignment = TextAnchor.MiddleCenter;
		bar.AddComponent<StatusBar>();
		bar.transform.SetParent (node.transform);
		bar.transform.localScale = Vector3.one;

		ExplorerSprite explorerSprite = node.GetComponent<ExplorerSprite> ();
		// Places the bar at the sprite's scaled height so it sits above an explorer; for other
		// nodes the position is left as it was after SetParent.
		if (null != explorerSprite) {
			float height = explorerSprite.viewSize.y;
			bar.transform.localPosition = new Vector3 (0, height, 0);
		}

		return bar;
	}

	private void Awake() {
		dict = new Dictionary<Status.TYPE, GameObject> ();
	}
	public void addStatus(Status item) {
		StatusIcon statusIcon = null;
		// A repeated type does not add a second icon; it only refreshes the remaining time on the
		// existing one.
		if (!dict.ContainsKey(item.type)) {
			GameObject icon = Tools.createPrefab ("StatusIcon", item.type.ToString(), gameObject.transform);
			statusIcon = icon.GetComponent<StatusIcon> ();
			dict [item.type] = icon;
			statusIcon.reset (item.icon, item.timeInterval);
			gameObject.GetComponent<RectTransform> ().sizeDelta += new Vector2 (statusIcon.viewSize.x, 0);
		} else {
			statusIcon = dict [item.type].GetComponent<StatusIcon> ();
			statusIcon.updateLeftTime (item.timeInterval);
		}
	}

	public void removeStatus(Status item) {
		if (dict.ContainsKey (item.type)) {
			gameObject.GetComponent<RectTransform> ().sizeDelta -= new Vector2 (dict [item.type].GetComponent<StatusIcon> ().viewSize.x, 0);
			Destroy (dict [item.type]);
			dict.Remove (item.type);
		}
	}
}
