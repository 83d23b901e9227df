/*
 * Shows the selected chapter's story as pages of four entries, with a page bar kept in step with
 * the page view. create returns null unless called from a button or the chapter is flagged new; it
 * clears that flag and saves before building the view. A click outside the page view runs the
 * closed callback and destroys the view.
 */
using System;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;

public class StoryView : MonoBehaviour{
	public PageBar bar;
	public PELVABEX.ScrollRect pageView;
	private IDelegate.callback_0 callback;
	
	public static StoryView create(Transform parent, IDelegate.callback_0 closedCallback, bool fromBtn = false){
		var chapterId = Director.Instance.Center.pve.selectedChapter;
		var chapterInfo = Director.Instance.Center.actor.getChapterInfoById(chapterId);
		if(fromBtn || (null != chapterInfo && chapterInfo.isNew)){
			if(null != chapterInfo) chapterInfo.isNew = false;
			Director.Instance.Center.actor.save();
			var go = Tools.createPrefab("NewUI/StoryView", "StoryView", parent);
			var view = go.GetComponent<StoryView>();
			view.callback = closedCallback;
			return view;
		}
		return null;
	}
	
	void Start(){
		pageView.addPageViewChangedListener((int pageIndex, int prePageIndex)=>{
			bar.selected(pageIndex);
		});
		pageView.ignoreClickedEvent = true;
		transform.GetComponent<Mark>().onClicked = (Vector3 offset)=>{
			if(!pageView.gameObject.containsPoint(offset)){
				if(null != callback) callback();
				Destroy(gameObject);
			}
		};
		loadAllStoryInfo();
	}
	
	private void loadAllStoryInfo(){
		var list = Director.Instance.Center.pve.getStoryOfChapter();
		// An empty or missing story list leaves the view with no pages and the bar unset.
		if(null == list || list.Count <= 0) return;
		// Ceiling division into pages of four, e.g. 9 entries give 2 + 1 = 3 pages.
		var count = (list.Count / 4)  + (list.Count % 4 > 0 ? 1 : 0) ;
		bar.setTotalAndCellSize(count, Vector2.zero);
		var startIndex = 0;
		for(var i=0;i<count;i++){
			var panel = StoryPanel.create(transform);
			panel.reset(list, startIndex);
			pageView.insertPageContent(panel.gameObject);
			// Each page starts four entries after the previous one: 0, 4, 8, ...
			startIndex += 4;
		}
		bar.selected(0);
	}
}
