/*
 * Shows the resources a locked town needs to unlock, one per slot on a dial, and plays the lock's
 * feedback effects. resetResources sets up the slots and renames each one after its goods'
 * classId. updateResources relies on those names to find slots again and clear their locked look.
 * shake rocks the dial's children, playUnlockAniamtion starts the Animator, and unlockDestore
 * removes the whole lock.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TownLock : MonoBehaviour {
	/// <summary>
	/// Fills the three slots from the first three goods in list order: index 0 goes top, 1 left and
	/// 2 right. A list with fewer than three entries leaves the dial unchanged, and entries after
	/// the third are ignored.
	/// </summary>
	public void resetResources(List<Goods> list) {
		if (list.Count < 3) {
			return;
		}
		
		Transform center = transform.FindChild("dial-center-top");
		string[] names = new string[]{"value-top", "value-left", "value-right"};
		Material material = Resources.Load("Animations/PVE/black2White", typeof(Material)) as Material;
		for (int i = 0; i < names.Length; ++i) {
			Transform loc = center.FindChild(names[i]);
			if (null != loc) {
				initTheNeededGoods(loc, list[i], material);
			}
		}
	}
	
	/// <summary>
	/// Renames the slot "goods-{classId}" so updateResources can find it. A total of exactly 1
	/// gives a plain image with no outline. Any other total applies the shared material and a black
	/// outline offset (2, -2), reusing an existing Outline if there is one. The added Button shows
	/// the item's name as a tip anchored on the slot.
	/// </summary>
	private void initTheNeededGoods(Transform child, Goods item, Material material) {
		child.gameObject.SetActive(true);
		child.name = string.Format ("goods-{0}", item.classId);
		child.GetComponent<Image> ().sprite = Resources.Load (item.iconName(), typeof(Sprite)) as Sprite;
		Image image = child.GetComponent<Image> ();
		Outline outline = child.GetComponent<Outline> ();
		if (item.total == 1) {
			image.material = null;
			if (null != outline) {
				Destroy(outline);
			}
		} else {
			image.material = material;
			if (null == outline) {
				outline = child.gameObject.AddComponent<Outline>();
			}
			outline.effectColor = Color.black;
			outline.effectDistance = new Vector2 (2.0f, -2.0f);
		}
		Button button = child.gameObject.AddComponent<Button>();
		button.onClick.AddListener (() => {
			Tools.showTips(item.name, child);		
		});
	}
	
	/// <summary>
	/// Goods with no slot of the matching name are skipped. Every matched slot loses its material
	/// and outline, the same look initTheNeededGoods gives a total of 1.
	/// </summary>
	public void updateResources(List<Goods> list) {
		Transform center = transform.FindChild("dial-center-top");
		foreach(Goods item in list) {
			Transform child = center.FindChild(string.Format ("goods-{0}", item.classId));
			if (null != child) {
				child.gameObject.SetActive(true);
				child.GetComponent<Image> ().material = null;
				Outline outline = child.GetComponent<Outline> ();
				if (null != outline) {
					Destroy(outline);
				}
			}
		}
	}
	
	/// <summary>
	/// Only enables a disabled Animator. A missing Animator, or one already running, is left alone,
	/// so repeated calls don't restart it.
	/// </summary>
	public void playUnlockAniamtion() {
		Animator anim = gameObject.GetComponent<Animator> ();
		if (null == anim || anim.enabled) {
			return;
		}
		
		anim.enabled = true;
	}
	
	/// <summary>
	/// Each child rotates about z to 3, 0, -3 and back to 0, with 0.03 as each step's first
	/// argument, and this four-step sequence repeats twice.
	/// </summary>
	public void shake() {
		Transform center = transform.FindChild("dial-center-top");
		foreach (Transform item in center) {
			Rotate rotAction1 = new Rotate (0.03f, new Vector3 (0, 0, 3));
			Rotate rotAction2 = new Rotate (0.03f, new Vector3 (0, 0, 0));
			Rotate rotAction3 = new Rotate (0.03f, new Vector3 (0, 0, -3));
			
			Sequence action = new Sequence (new PELVABEX.Action[]{ rotAction1, rotAction2, rotAction3, rotAction2});
			item.gameObject.runAction (new Repeat (2, action));
		}
	}
	
	public void unlockDestore() {
		Destroy (gameObject);
	}
}
