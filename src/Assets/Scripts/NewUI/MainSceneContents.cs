/*
 * Manages a paged scroll view with five pages in the fixed order book, team, pve, pvp,
 * achievement. Each page's view prefab is created the first time that page becomes current. The
 * update methods pass data to the matching view only when that view exists, so updates for pages
 * never opened are dropped.
 */
using UnityEngine;
using System.Collections;
using PELVABEX;

public class MainSceneContents : MonoBehaviour
{
	private ScrollRect _scrollView;

	#region function
	/// <summary>
	/// On first access this stores the ScrollRect and registers the page-change listener. Lazy
	/// creation starts only once something reads this property.
	/// </summary>
	public ScrollRect scrollView
	{
		get
		{
			if( null == this._scrollView)
			{
				this._scrollView = this.gameObject.GetComponent<ScrollRect>();

				this._scrollView.addPageViewChangedListener(delegate(int pageIndex, int prePageIndex){
					showContentAtPage(pageIndex);
				});
			}

			return _scrollView;
		}
	}

	public int currentPage
	{
		get{
			return this.scrollView.currentPage;
		}
	}

	/// <summary>
	/// The same index selects both the node name here and the prefab name in showContentAtPage, and
	/// the Navigation.BUTTON casts rely on this order. Out-of-range pages give null.
	/// </summary>
	private Transform pageNodeAt(int page)
	{
		string[] names = {"book","team","pve","pvp","achievement"};

		if (page < 0 || page >= names.Length) {
			return null;
		}

		return this.scrollView.content.FindChild (names [page]);
	}
		
	/// <summary>
	/// Returns null until the page's prefab has been created.
	/// </summary>
	public PVPView pvpView
	{
		get
		{
			Transform page = this.pageNodeAt((int)Navigation.BUTTON.PVP);
			if (null != page && null != page.FindChild ("PVPView")) {
				return page.FindChild ("PVPView").GetComponent<PVPView> ();
			}

			return null;
		}
	}

	private TeamView teamView
	{
		get
		{
			Transform page = this.pageNodeAt((int)Navigation.BUTTON.TEAM);
			if (null != page && null != page.FindChild ("TeamView")) {
				return page.FindChild ("TeamView").GetComponent<TeamView> ();
			}

			return null;
		}
	}

	private BookView bookView
	{
		get
		{
			Transform page = this.pageNodeAt((int)Navigation.BUTTON.BOOK);
			if (null != page && null != page.FindChild ("BookView")) {
				return page.FindChild ("BookView").GetComponent<BookView> ();
			}

			return null;
		}
	}

	public PVEView pveView
	{
		get
		{
			Transform page = this.pageNodeAt((int)Navigation.BUTTON.PVE);
			if (null != page && null != page.FindChild ("PVEView")) {
				return page.FindChild ("PVEView").GetComponent<PVEView> ();
			}

			return null;
		}
	}

	private AchievementView achievementView
	{
		get
		{
			Transform page = this.pageNodeAt((int)Navigation.BUTTON.ACHIEVEMENT);
			if (null != page && null != page.FindChild ("AchievementView")) {
				return page.FindChild ("AchievementView").GetComponent<AchievementView> ();
			}

			return null;
		}
	}
	#endregion

	public void scrollToIndex(int index)
	{
		if (index < 0) {
			return;
		}

		this.scrollView.selectPage (index);
	}

	/// <summary>
	/// A page that already has children is skipped, so each prefab is created at most once. Index
	/// 2, for example, loads NewUI/PVEView under the pve node.
	/// </summary>
	private void showContentAtPage(int index)
	{
		Transform node = this.pageNodeAt(index);
		if (null == node || node.childCount > 0) {
			return;
		}

		string[] names = {"BookView","TeamView","PVEView","PVPView","AchievementView"};

		string prefab = names[index];

		if (string.Empty == prefab) {
			return;
		}

		Tools.createPrefab ("NewUI/"+ prefab, prefab, node);
	}

	public void updateChapterInfo(ArrayList context)
	{
		PVEView view = this.pveView;
		if (null != view) {
			view.updateChapterInfo (context);
		}
	}

	public void unlockChapter(ChapterInfo unlockChapter, bool success)
	{
		PVEView view = this.pveView;
		if (null != view) {
			view.unlockChapter(unlockChapter, success);
		}
	}

	public void updateLockedChapterNeededGoods(ArrayList context)
	{
		PVEView view = this.pveView;
		if (null != view) {
			view.updateLockedChapterNeededGoods (context);
		}
	}

	/// <summary>
	/// Team changes also go to the PVE page, which shows team members.
	/// </summary>
	public void updateTeam(ArrayList context)
	{
		TeamView view = this.teamView;
		if (null != view) {
			view.updateTeam (context);
		}

		// 更新关卡中的 team info
		this.updatePveTeamMembers(context);
	}

	public void updatePveTeamMembers(ArrayList context)
	{
		PVEView view = this.pveView;
		if (null != view){
			view.updateTeamInfo (context);
		}
	}

	public void updateTeamKnapsack(ArrayList context)
	{
		TeamView view = this.teamView;
		if (null != view) {
			view.updateInfo (context);
		}
	}

	public void updateKnapsack(ArrayList context)
	{
		PVEView view = this.pveView;
		if (null != view) {
			view.updateKnapsackInfo (context);
		}
	}

	public void updateAchievement(ArrayList context)
	{
		AchievementView view = this.achievementView;
		if (null != view) {
			view.updateInfo (context);
		}
	}

	public void didObtainRewards(ArrayList context, ResourcesBar bar)
	{
		AchievementView view = this.achievementView;
		if (null != view) {
			view.didObtainRewards (context, bar);
		}
	}

	public void updateBookView()
	{
		BookView view = this.bookView;
		if (null != view) {
			view.refresh ();
		}
	}

    /// <summary>
    /// Reverses a failed request in the views. A failed add removes the explorer's spine, a failed
    /// remove puts it back, and a failed chapter unlock is reported as unsuccessful. userInfo[0]
    /// holds the explorer or chapter.
    /// </summary>
    public void handleHttpError(HttpRequestOrder.ERROR errorCode, ArrayList userInfo)
    {
        switch (errorCode)
        {
            case HttpRequestOrder.ERROR.TEAM_ADD_MEMBER:
                TeamView teamViewTemp = this.teamView;
                if (null != teamViewTemp)
                {
                    teamViewTemp.removeTeamSpine(userInfo[0] as Explorer);
                }
                break;
            case HttpRequestOrder.ERROR.TEAM_REMOVE_MEMBER:
                TeamView teamViewTempAdd = this.teamView;
                if (null != teamViewTempAdd)
                {
                    teamViewTempAdd.addTeamSpine(userInfo[0] as Explorer);
                }
                break;
            case HttpRequestOrder.ERROR.PVE_UNLOCK_CHAPTER:
                unlockChapter(userInfo[0] as ChapterInfo, false);
                break;
            default:
                break;
        }
    }
}
