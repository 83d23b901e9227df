/*
 * Displays one equipment slot with two image children: "icon" for the equipped item and "swap" for
 * an item being previewed. loadEquipment puts the preview in "swap". addEquipment then promotes it
 * to "icon" or draws "icon" directly, and sets item. dragout moves "icon" with the pointer and
 * fades it as it moves down. dragBack returns "icon" to its place and restores full opacity.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentSlot : MonoBehaviour
{
	[HideInInspector]
	public Equipment item;
	Equipment swapItem;
	//是否被拖到了界面之外
	public bool isDragOut = false;
	Vector3 originalOffset = Vector3.zero;
	void Start () {
		item = null;
		swapItem = null;
	}

	/// <summary>
	/// With a preview pending, the old icon is destroyed and the swap node is renamed to icon. It
	/// is only retextured when the equipped item differs from the previewed one.
	/// </summary>
	public void addEquipment(Equipment newItem) {
		if (null == newItem)
			return;

		if (null != swapItem && null != transform.FindChild("icon")) {
			UnityEngine.Object.DestroyImmediate (transform.FindChild("icon").gameObject);
		}
		if (null == swapItem) {
			addIconChild(newItem.iconName(),"icon");
		} else if(swapItem == newItem){
			transform.FindChild("swap").gameObject.name = "icon";
		} else {
			GameObject icon = transform.FindChild("swap").gameObject;
			icon.name = "icon";
			RawImage headPic = icon.gameObject.GetComponent<RawImage>();
			headPic.texture = Resources.Load(newItem.iconName(), typeof(Texture2D)) as Texture2D;
			headPic.SetNativeSize();
		}
		item = newItem;
		swapItem = null;
	}

	public void clear(){
		item = null;
		swapItem = null;
		// Removes every child, both icon and swap.
		gameObject.removeAllChild ();
	}

	void addIconChild(string fileName,string nodeName){
		GameObject icon;
		// Reuses an existing child with that name, so a second preview replaces the texture
		// instead of adding a node.
		if (null != gameObject.transform.FindChild (nodeName)) {
			icon = gameObject.transform.FindChild(nodeName).gameObject;
		} else {
			icon = new GameObject (nodeName);
			icon.gameObject.AddComponent<RawImage> ();
			icon.transform.SetParent (gameObject.transform);
			icon.transform.localScale = Vector3.one;
			icon.transform.localPosition = Vector3.zero;
		}
		RawImage headPic = icon.gameObject.GetComponent<RawImage>();
		headPic.texture = Resources.Load(fileName, typeof(Texture2D)) as Texture2D;
		headPic.SetNativeSize();
	}

	public void loadEquipment(Equipment newItem){
		if (swapItem == newItem) {
			return;
		}
		this.swapItem = newItem;
		addIconChild(newItem.iconName(),"swap");
	}

	public void unloadEquipment(){
		this.swapItem = null;
		//已购买的物品一定保存在icon节点内
		Transform node = gameObject.transform.FindChild ("swap");
		// A pending preview is removed first. Only when there is none is the equipped icon
		// removed.
		if (null == node) {
			node = gameObject.transform.FindChild ("icon");
		}
		if (null != node) {
			UnityEngine.Object.DestroyImmediate (node.gameObject);
		}
	}

	public float alpha{
		get{
			if (null != gameObject.transform.FindChild ("icon")) {
				return gameObject.transform.FindChild ("icon").gameObject.getAlpha ();
			}
			// Reports full opacity when no icon exists.
			return 1;
		}
	}

	public void dragout(Vector2 point,float edgeY){
		//只有可穿戴的装备可以拖动
		if (!gameObject.transform.FindChild ("icon")) {
			return;
		}
		GameObject icon= gameObject.transform.FindChild ("icon").gameObject;
		if (!isDragOut) {
			// The start position is recorded only on the first move of a drag, and fading is
			// measured from it.
			originalOffset = icon.transform.position;
		}
		isDragOut = true;
		Vector2 dragPoint = gameObject.screenToWorldPosition (point);
		icon.transform.position = dragPoint;
		float opacity = 1.0f;
		if (dragPoint.y < originalOffset.y) {
			// Fades five times faster than distance toward edgeY. With start y 100 and edgeY 0, y
			// 90 gives 1 - 0.1*5 = 0.5, and y 80 or below gives 0.
			opacity = Mathf.Max(0,1.0f - (originalOffset.y-dragPoint.y)/(originalOffset.y - edgeY)*5.0f);
		}
		icon.setAlpha (opacity);
	}

	public void dragBack(){
		if (!isDragOut) {
			return;
		}
		isDragOut = false;
		// Goes back to the slot centre by local position, not to the recorded world position.
		gameObject.transform.FindChild ("icon").localPosition = Vector3.zero;
		gameObject.transform.FindChild ("icon").gameObject.setAlpha (1.0f);
	}
}
