/*
 * Renders one story page of up to four entries, each a Spine animation or image placed in one of
 * four fixed slots with a caption. StoryView creates one per page and calls reset with the index
 * of that page's first entry.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;


public class StoryPanel : MonoBehaviour{
	/// <summary>
	/// Slot positions in order: top-left, top-right, bottom-left, bottom-right.
	/// </summary>
	private static Vector3[] offsets = {new Vector3(-166, 150.5f, 0), new Vector3(164, 150.5f, 0), new Vector3(-166, -272, 0), new Vector3(164, -272, 0)};
	
	public static StoryPanel create(Transform parent){
		var go = Tools.createPrefab("NewUI/StoryPanel", "storyPanel", parent);
		return go.GetComponent<StoryPanel>();
	}
	
	public void reset(List<ChapterStoryInfo> list, int startIndex){
		for(var i=0;i<4;i++){
			var description = transform.FindChild(string.Format("description-{0}", i + 1));
			// Slots past the end of the list hide their caption; e.g. 6 entries with startIndex 4
			// fill slots 0 and 1 and hide 2 and 3.
			if(i + startIndex < list.Count){
				var info = list[i + startIndex];
				if(info.isSpine()){
					createSpine(info.resource, i);
				}else{
					createPveImage(info.resource, i);
				}
				description.GetComponent<Text>().text = info.description;
			}else{
				description.gameObject.SetActive(false);
			}
		}
	}
	
	private void createSpine(string spineName, int index){
		var spine = SpineSprite.create(spineName, 0.5f,  transform);
        spine.nodeName = spineName;
        spine.playAnimation("daiji", true);
        // The animation is lowered by half its height and given a bottom-centre pivot.
        spine.localPosition = offsets[index] - new Vector3(0, spine.viewSize.y * 0.5f, 0);
		spine.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0);
		spine.transform.SetSiblingIndex(-1);
	}
	
	private void createPveImage(string imageName, int index){
		var go = new GameObject(imageName);
		var image = go.AddComponent<RawImage>();
		image.texture = Resources.Load( "UI/PVE/Events/" + imageName, typeof(Texture2D)) as Texture2D;
		// A missing texture is only logged; the image object is still created empty.
		if(null == image.texture){
			Debug.Log("story:createPveImage---" + imageName);
		}
		image.SetNativeSize();
		go.transform.SetParent(transform);
		go.transform.localScale = new Vector3(0.6f, 0.6f, 1);
		go.transform.localPosition = offsets[index];
		go.transform.SetSiblingIndex(-1);
	}
}
