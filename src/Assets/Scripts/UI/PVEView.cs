/*
 * Shows each chapter as one page of a paged scroll view and keeps the pages, the chapter list and
 * the header in step. Start takes the chapter list from the actor and listens for page changes. It
 * then builds every page through a coroutine whose first step runs at once. Page changes refresh
 * the title, the page counter and the arrows, start the new page's town movie and stop the old
 * one. The public update methods take event payloads, and most of them treat page index chapterId
 * - 1 as that chapter's page. The view also opens and closes a single knapsack popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PVEView : MonoBehaviour 
{
	public PELVABEX.ScrollRect pageView = null;
	public Transform chapterTitle = null;
	private GameObject knapsackView = null;
	private List<ChapterInfo> chapters = null;

	/// <summary>
	/// One-based chapter index asked for before any chapters were loaded; -1 means nothing is
	/// pending, and loadAllChapters uses it once and then clears it.
	/// </summary>
	int shouldScrollToIndex = -1;
	void Start()
	{
		chapters = Director.Instance.Center.actor.copyAllChapterInfos;
		pageView.addPageViewChangedListener(selectedTownChanged);

        // English titles are shrunk to 80% and the result is truncated, so a font size of 30
        // becomes 24.
        if (AppConfig.LANGUAGE_EN == PlayerPrefs.GetString(AppConfig.LANGUAGE)) {
            var currentSize = chapterTitle.GetComponent<UnityEngine.UI.Text>().fontSize;
            chapterTitle.GetComponent<UnityEngine.UI.Text>().fontSize = (int)(currentSize * 0.8f);
        }

		// StartCoroutine runs up to the first yield straight away, so the pages exist by the end
		// of Start.
		StartCoroutine(initNeedData());
	}

	/// <summary>
	/// The index is one-based. While chapters are not loaded it is only stored for later, and
	/// loaded indexes outside 1..Count are ignored; for example, 3 selects page 2.
	/// </summary>
	public void showTownAtIndex(int index)
	{
		if (null == chapters || chapters.Count <= 0) {
			shouldScrollToIndex = index;
		}
		else if (index >= 1 && index <= chapters.Count) {
			pageView.selectPage(index - 1);
		}
	}

	// Scroll pointsview callback
	void selectedTownChanged(int pageIndex, int prePageIndex)
	{
		// Pages past the end of the chapter list are ignored.
		if (pageIndex >= chapters.Count) {
			return;
		}

		// Coming-soon chapters hide the title background.
		transform.FindChild("ChapterPanel").FindChild("TitleBackground").gameObject.SetActive(!chapters[pageIndex].comingSoon);

		// Update chaptitle.
		chapterTitle.GetComponent<Text>().text = chapters[pageIndex].chapterName;
        Tools.resizeText(chapterTitle.GetComponent<Text>());

		// The counter is one-based, so page index 2 of 5 chapters reads "3/5".
		transform.FindChild("pagesInfo").GetComponent<Text>().text = string.Format("{0}/{1}", 
		                                                                           pageIndex + 1, chapters.Count);
		updatePageArrows();
		// Coming-soon pages hold no TownPanel, so the null checks skip them for both the new page
		// and the old one.
		TownPanel currentPagePanel = getTownPanelAtPage(pageIndex);
		if (null != currentPagePanel) {
			currentPagePanel.loadTeamMembers();
			currentPagePanel.updateChaterInfo(chapters[pageIndex]);
			currentPagePanel.playTownMovie();
		}

		TownPanel prePagePanel = getTownPanelAtPage(prePageIndex);
		if (null != prePagePanel) {
			prePagePanel.stopTownMovie();
		}
	}

	/// <summary>
	/// Returns null when the page has no content or no child named TownPanel. A coming-soon page
	/// only holds a child named commingSoon.
	/// </summary>
	TownPanel getTownPanelAtPage(int page)
	{
		GameObject content = pageView.pageContentAt(page);
		if (null == content || null == content.transform.FindChild("TownPanel")) {
			return null;
		}

		return content.GetComponentInChildren<TownPanel>();
	}

	void updatePageArrows()
	{
		// With zero or one chapter both arrows are hidden. Otherwise both are shown first, and
		// then the arrow at the current end is hidden.
		if (chapters.Count <= 1) {
			transform.FindChild("leftArrow").gameObject.SetActive(false);
			transform.FindChild("rightArrow").gameObject.SetActive(false);
		}
		else {
			transform.FindChild("leftArrow").gameObject.SetActive(true);
			transform.FindChild("rightArrow").gameObject.SetActive(true);

			if (pageView.currentPage == 0) {
				transform.FindChild("leftArrow").gameObject.SetActive(false);
			}
			else if (chapters.Count - 1== pageView.currentPage) {
				transform.FindChild("rightArrow").gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Any index other than 0 moves right. The target is clamped to 0..Count-1, and the current
	/// movie is stopped because the page-change callback only starts the new page's movie.
	/// </summary>
	public void onClickArrow(int index/*0:left.1:right*/)
	{
		SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
		TownPanel currentPagePanel = getTownPanelAtPage(pageView.currentPage);
		if (null != currentPagePanel) {
			currentPagePanel.stopTownMovie();
		}

		if (index == 0) {
			pageView.selectPage(Mathf.Max(0, pageView.currentPage - 1));
		}
		else {
			pageView.selectPage(Mathf.Min(chapters.Count-1, pageView.currentPage + 1));
		}
	}

	IEnumerator initNeedData()
	{
		loadAllChapters();
		yield return null;
	}

	/// <summary>
	/// Pages are added in list order, so page i shows chapters[i].
	/// </summary>
	void loadAllChapters()
	{
		foreach (ChapterInfo item in chapters) {
			pageView.insertPageContent(createChpater(item, pageView.viewPointSize));
		}

		updatePageArrows();
		transform.FindChild("pagesInfo").GetComponent<Text>().text = string.Format("{0}/{1}", 1, chapters.Count);

		// The pending one-based index is applied only if it is in range, and then reset to -1.
		if (shouldScrollToIndex > 0 && shouldScrollToIndex <= chapters.Count) {
			pageView.selectPage(shouldScrollToIndex - 1);
			shouldScrollToIndex = -1;
		}

		// Title and movie are set here for whichever page is current after the optional jump.
		chapterTitle.GetComponent<Text>().text = chapters[pageView.currentPage].chapterName;
		Tools.resizeText(chapterTitle.GetComponent<Text>());

		TownPanel currentPagePanel = getTownPanelAtPage(pageView.currentPage);
		if (null != currentPagePanel) {
			currentPagePanel.playTownMovie();
		}
	}

	/// <summary>
	/// Builds a page container named after the chapter id and sized to the viewport. Coming-soon
	/// chapters get a placeholder; the others get a TownPanel wired to click handlers.
	/// </summary>
	GameObject createChpater(ChapterInfo item, Vector2 size)
	{
		RectTransform content =  new GameObject("chapter" + item.chapterId).AddComponent<RectTransform>();
		content.sizeDelta = size;

		if (item.comingSoon) {
			Tools.createPrefab("NewUI/CommingSoon", "commingSoon", content.transform);
		}
		else {
			GameObject townPanel = Tools.createPrefab("NewUI/TownPanel", "TownPanel", content.transform);
			TownPanel panel = townPanel.GetComponent<TownPanel>();
			panel.reset(item);
			panel.GetComponent<TownPanel>().addClickListener(()=> {
				SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
				// A locked town opens only if its unlock condition is met and shakes its lock
				// otherwise. An unlocked town with an empty team shows an alert whose button sends
				// the team-panel event and destroys the alert.
				if (panel.info.isLock) {
					if (item.isMeetUnlockCondition()) {
						Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.PVE_OPEN, panel.info));
					}
					else {
						panel.GetComponent<TownPanel>().shakeLock();
					}
				}
				else if (Director.Instance.Center.actor.team.isEmpty) {
					AlertView.create(AlertView.TYPE.SURE, transform, "alertView", delegate(int index, AlertView view) {
						Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.PVE_CLICK_TOWN_TEAM_PANEL));
						Destroy(view.gameObject);
					}).resetContent(PELVABEX.Localization.value("队伍是空的！"));
				}
				else {
					Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.PVE_OPEN, panel.info));
				}
			});
			panel.GetComponent<TownPanel>().addClickTeamListener(()=>{
				SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
				Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.PVE_CLICK_TOWN_TEAM_PANEL));
			});

			// Only chapter 1 loads its team at creation; other pages load theirs in
			// selectedTownChanged when selected.
			if (item.chapterId == 1) {
				panel.loadTeamMembers();
			}
		}

		return content.gameObject;
	}

	/// <summary>
	/// Linear search by id that returns the first match, or null if there is none.
	/// </summary>
	ChapterInfo findChapter(int chapterId)
	{
		foreach (ChapterInfo item in chapters) {
			if (item.chapterId == chapterId) {
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// context[0] carries the chapter. A known chapter refreshes the panel at page chapterId - 1
	/// and then updates the stored entry; an unknown one is stored as a copy and appended as the
	/// last page.
	/// </summary>
	public void updateChapterInfo(ArrayList context)
	{
		ChapterInfo info = context[0] as ChapterInfo;
		ChapterInfo chapter = findChapter(info.chapterId);
		if (null != chapter) {
			TownPanel townPanel = pageView.pageContentAt(info.chapterId - 1).GetComponentInChildren<TownPanel>();
			if (null != townPanel) {
				townPanel.updateChaterInfo(info);
			}
			chapter.update(info);
		}
		else {
			chapters.Add(info.copy());
			pageView.insertPageContent(createChpater(info, pageView.viewPointSize));
		}
	}

	/// <summary>
	/// context[0] holds the chapter id and context[1] holds the List&lt;Goods&gt; needed to unlock;
	/// unknown ids are ignored.
	/// </summary>
	public void updateLockedChapterNeededGoods(ArrayList context)
	{
		int chapterId = Extension.toInt(context[0]);
		ChapterInfo chapter = findChapter(chapterId);
		if (null == chapter) {
			return;
		}

		TownPanel townPanel = pageView.pageContentAt(chapter.chapterId - 1).GetComponentInChildren<TownPanel>();
		if (null != townPanel) {
			townPanel.updateUnlockNeededResources(context[1] as List<Goods>);
		}
	}

	/// <summary>
	/// Failed unlocks change nothing. An unknown chapter is inserted at index chapterId - 1 in both
	/// the list and the pages, so chapter 4 lands at index 3, and that page is then selected,
	/// unlocked and given its team.
	/// </summary>
	public void unlockChapter(ChapterInfo unlockChapter, bool success)
	{
		if (!success) {
			return;
		}

		ChapterInfo chapter = findChapter(unlockChapter.chapterId);
		if (null != chapter) {
			chapter.update(unlockChapter);
		}
		else {
			chapters.Insert(unlockChapter.chapterId - 1, unlockChapter);
			pageView.insertPageContent(createChpater(unlockChapter, pageView.viewPointSize), unlockChapter.chapterId - 1);
		}

		int currentPage = unlockChapter.chapterId - 1;
		if (currentPage != pageView.currentPage) {
			pageView.selectPage(currentPage);
		}
		TownPanel townPanel = pageView.pageContentAt(currentPage).GetComponentInChildren<TownPanel>();
		if (null != townPanel) {
			townPanel.unlock(success);

			townPanel.loadTeamMembers();
		}
	}

	/// <summary>
	/// Only the visible panel is updated now and its dirty flag cleared. context[0] lists explorers
	/// to remove by classId, and context[1] lists explorers to add.
	/// </summary>
	public void updateTeamInfo(ArrayList context)
	{
		// Must update all chapter's team members.
		foreach (ChapterInfo item in chapters) {
			item.teamMemebersAreDirty = true;
		}

		GameObject content = pageView.pageContentAt(pageView.currentPage);
		if (null == content || null == content.transform.FindChild("TownPanel")) {
			return;
		}

		Transform townChild = content.transform.FindChild("TownPanel");
		TownPanel panel = townChild.GetComponent<TownPanel>();
		if (null != panel) {
			panel.info.teamMemebersAreDirty = false;
			List<Explorer> removedMembers = (context[0] as List<Explorer>);
			foreach (Explorer item in removedMembers) {
				panel.removeMember(item.classId);
			}

			List<Explorer> addedMembers = (context[1] as List<Explorer>);
			foreach (Explorer item in addedMembers) {
				panel.addMember(item);
			}
		}
	}

	/// <summary>
	/// Only one knapsack popup may exist. A click outside its background closes it and plays the
	/// button nudge again.
	/// </summary>
	public void showKnapsackView(Button sender)
	{
		if (null != knapsackView) {
			return;
		}

		knapsackAnimation(sender.gameObject);
		knapsackView = Tools.createPrefab("NewUI/KnapsackView", "KnapsackView", transform);
		knapsackView.GetComponent<Mark>().onClicked = delegate(Vector3 offset) {
			if (null == knapsackView || null == knapsackView.transform.FindChild("background") ||
				knapsackView.transform.FindChild("background").gameObject.containsPoint(offset)) {
				return;
			}
			Destroy(knapsackView);
			knapsackView = null;
			knapsackAnimation(sender.gameObject);
		};
	}

	/// <summary>
	/// Nudges the button 10 units along x and back, in two 0.1 Move actions run in sequence.
	/// </summary>
	void knapsackAnimation(GameObject knapsack)
	{
		PELVABEX.Action moveAside = new Move(0.1f, knapsack.transform.localPosition + new Vector3(10.0f, 0, 0), true);
		PELVABEX.Action moveBack = new Move(0.1f, knapsack.transform.localPosition, true);
		knapsack.runAction(new Sequence(moveAside, moveBack));
	}

	/// <summary>
	/// Ignored while no knapsack popup is open.
	/// </summary>
	public void updateKnapsackInfo(ArrayList context)
	{
		if (null != knapsackView) {
			knapsackView.GetComponent<KnapsackView>().updateInfo(context);
		}
	}
}
