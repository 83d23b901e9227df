/*
 * Tests the main scene's shell: the tab bar and its paged content, the resource bar, the
 * announcements and how list cells receive taps. They also cover the settings view with music,
 * language and the tutorial, page snapping, and the achievement badge. MainSceneTest clears the
 * static announcement flag so that each test's login opens the announcements, and it offers
 * helpers that log in and close them or open the settings. The iPhone class runs the same base
 * with GAME_PLATFORM set, for the platform-only buttons.
 */
using System.Collections.Generic;
using System.Reflection;
using PELVABEX;
using UnityEngine;
using UnityEngine.UI;
using ScrollRect = PELVABEX.ScrollRect;
using Xunit;

public abstract class MainSceneTest : GameTest
{
    /// <summary>
    /// The base constructor starts the server and player; this one then clears the static flag that
    /// BookTests sets to true.
    /// </summary>
    protected MainSceneTest(string platform = null) : base(platform)
    {
        // the announcements show once a start of the app
        typeof(NewMainSceneController).GetField("alreadyShowNotice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }


    protected void loginAndCloseNotice()
    {
        login();
        // Waits for the first notice cell before closing, so the view has opened and is gone after
        // the click.
        Assert.True(player.waitUntil(() => null != player.find("Canvas/NoticeView/scroll/content/NoticeCell")));
        Assert.True(player.click("Canvas/NoticeView/closed"));
    }

    protected void openSettings()
    {
        Assert.True(player.click("Canvas/settingBtn"));
        // The view must exist right after the click, with no wait.
        Assert.NotNull(player.find("Canvas/SettingView"));
    }
}

public class MainSceneTests : MainSceneTest
{
    [Fact]
    public void eachTabShowsItsPageAndRefreshesItsStoresByFootprint()
    {
        loginAndCloseNotice();
        List<HttpRequestOrder.REQUEST> answered = new List<HttpRequestOrder.REQUEST>();
        Director.Instance.Dispatcher.responseHandle += order => answered.Add(order.requestType);
        ScrollRect pages = player.find("Canvas/contents").GetComponent<ScrollRect>();
        // The four arrays line up by index: the tab's name, its view, and whether the top bar and
        // the settings button show.
        string[] tabs = { "BOOK", "TEAM", "PVE", "PVP", "ACHIEVEMENT" };
        string[] views = { "book/BookView", "team/TeamView", "pve/PVEView", "pvp/PVPView", "achievement/AchievementView" };
        bool[] topBar = { true, false, true, true, true };
        bool[] setting = { false, false, true, true, false };
        for (int i = 0; i < tabs.Length; i++)
        {
            Assert.True(player.click("Canvas/bar/" + tabs[i]));
            Assert.Equal(i, pages.currentPage);
            // Pages are 720 wide, so tab 3 (PVP) sits at offset 2160.
            Assert.Equal(i * 720f, pages.offset.x);
            Assert.NotNull(player.find("Canvas/contents/content/" + views[i]));
            Assert.Equal(topBar[i], null != player.find("Canvas/topBar"));
            Assert.Equal(setting[i], null != player.find("Canvas/settingBtn"));
        }
        // After the loop, the achievement info and the book's footprint have both been fetched.
        Assert.True(player.waitUntil(() => answered.Contains(HttpRequestOrder.REQUEST.ACHIEVEMENT_GET_INFO)));
        Assert.Contains(HttpRequestOrder.REQUEST.FOOTPRINT_BOOK, answered);

        // the team's footprint, known since the login, asks for no team; a new one does
        answered.Clear();
        Assert.True(player.click("Canvas/bar/TEAM"));
        Assert.True(player.waitUntil(() => answered.Contains(HttpRequestOrder.REQUEST.FOOTPRINT_TEAM)));
        player.wait(0.5f);
        // Another half second passes with no TEAM_INFO; once the server's team footprint changes,
        // the next tab switch, to PVE, asks for the team.
        Assert.DoesNotContain(HttpRequestOrder.REQUEST.TEAM_INFO, answered);
        account.footprints["TEAM"] = "changed";
        Assert.True(player.click("Canvas/bar/PVE"));
        Assert.True(player.waitUntil(() => answered.Contains(HttpRequestOrder.REQUEST.TEAM_INFO)));
    }

    [Fact]
    public void theResourceBarShowsTheMoneyAndOpensTheRechargePanel()
    {
        loginAndCloseNotice();
        // The account starts with 100 gas, 500 coin and 0 pelvabex.
        Assert.Equal("100", text("Canvas/topBar/Gas/Text"));
        Assert.Equal("500", text("Canvas/topBar/Coin/Text"));
        Assert.Equal("0", text("Canvas/topBar/Pelvabex/Text"));

        account.coin = 777;
        // requestUpdate fetches the money again, and the label then reaches the new value.
        Director.Instance.Center.actor.requestUpdate();
        Assert.True(player.waitUntil(() => "777" == text("Canvas/topBar/Coin/Text")));
        account.coin = 77;      // a fall counts down as fast as a rise counts up
        Director.Instance.Center.actor.requestUpdate();
        Assert.True(player.waitUntil(() => "77" == text("Canvas/topBar/Coin/Text"), 2));

        // Tapping the gas entry opens the recharge panel.
        Assert.True(player.click("Canvas/topBar/Gas"));
        Assert.NotNull(player.find("Canvas/RechargePanel"));
    }

    [Fact]
    public void theAnnouncementsAreListedOnceAndClose()
    {
        login();
        Assert.True(player.waitUntil(() => null != player.find("Canvas/NoticeView/scroll/content/NoticeCell")));
        Transform list = player.find("Canvas/NoticeView/scroll/content").transform;
        // There is one cell for each announcement on the server, and the first cell shows the
        // first announcement's title and date.
        Assert.Equal(server.announcements.Count, list.childCount);
        Assert.Equal("新城镇开放", list.GetChild(0).Find("title").GetComponent<Text>().text);
        Assert.Equal("2026年12月1日", list.GetChild(0).Find("date").GetComponent<Text>().text);
        Assert.True(player.click("Canvas/NoticeView/closed"));
        Assert.Null(player.find("Canvas/NoticeView"));

        // the main scene again (another scene left): no second time
        Director.Instance.loadScene("NewMainScene");
        // The scene is ready once the PVE tab and view exist; a second later there is still no
        // notice view, because the static flag is now set.
        Assert.True(player.waitUntil(() => null != player.find("Canvas/bar/PVE") && null != player.find("Canvas/contents/content/pve/PVEView")));
        player.wait(1);
        Assert.Null(player.find("Canvas/NoticeView"));
    }

    [Fact]
    public void noAnnouncementsOpenNoView()
    {
        // With the server's list empty, two seconds after login there is no view and no engine
        // error.
        server.announcements.Clear();
        login();
        player.wait(2);
        Assert.Null(player.find("Canvas/NoticeView"));
        Assert.Empty(EngineHost.errors);
    }

    // taps reach the list's cells through the scene's touch listeners
    sealed class GridLog : ScrollGridDelegate
    {
        /// <summary>
        /// The grid's real delegate, which keeps supplying the cells and the layout while clicks
        /// and drags are only logged.
        /// </summary>
        readonly ScrollGridDelegate view;
        public readonly List<int> clicks = new List<int>();
        /// <summary>
        /// Begin and end of a drag each add one, so a single drag adds 2.
        /// </summary>
        public int drags;
        public GridLog(ScrollGridDelegate view) { this.view = view; }
        public void scrollGridCellAtIndex(ScrollGridView v, ref ScrollGridCell cell, int index) { view.scrollGridCellAtIndex(v, ref cell, index); }
        public int numberOfCells(ScrollGridView v) { return view.numberOfCells(v); }
        public void changeGridLayout(ScrollGridView v, ref PELVABEX.Grid layout) { view.changeGridLayout(v, ref layout); }
        public void scrollGridDidClickCell(ScrollGridView v, ScrollGridCell cell, int index) { clicks.Add(index); }
        public void scrollGridDidScroll(ScrollGridView v, Vector2 offset) { }
        public void scrollGridBeginDrag(ScrollGridView v) { drags++; }
        public void scrollGridEndDrag(ScrollGridView v) { drags++; }
    }

    [Fact]
    public void aTapClicksAListCellADragDoesNotAndAClosedListLeavesTheTouchListeners()
    {
        login();
        Assert.True(player.waitUntil(() => null != player.find("Canvas/NoticeView/scroll/content/NoticeCell")));
        ScrollGridView grid = player.find("Canvas/NoticeView/scroll").GetComponent<ScrollGridView>();
        // The delegate is swapped for the log after the notice list has been built.
        GridLog log = new GridLog(grid.sDelegate);
        grid.sDelegate = log;
        string cell = "Canvas/NoticeView/scroll/content/NoticeCell";

        // A touch on the first cell reports a click for index 0; a drag from that cell to the
        // close button reports begin and end but no click.
        Assert.True(player.touch(cell));
        Assert.Equal(new List<int> { 0 }, log.clicks);
        Assert.True(player.drag(cell, "Canvas/NoticeView/closed"));
        Assert.Equal(2, log.drags);
        Assert.Single(log.clicks);

        // The scene holds one touch listener for the grid while the view is open, and none 0.1 s
        // after it closes.
        Assert.Equal(1, touchListenersOn(grid));
        Assert.True(player.click("Canvas/NoticeView/closed"));
        player.wait(0.1f);
        Assert.Equal(0, touchListenersOn(grid));
        Assert.Empty(EngineHost.errors);
    }

    int touchListenersOn(ScrollGridView grid)
    {
        // touchListeners is private on SceneController, so the active scene controller's list is
        // read by reflection and filtered by target.
        var listeners = (List<TouchSorter>)typeof(SceneController).GetField("touchListeners", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(Director.Instance.getActiveSceneController());
        return listeners.FindAll(l => l.target == (ITouch)grid).Count;
    }

    [Fact]
    public void settingsShowTheAccountAndKeepTheMusicOffAfterARestart()
    {
        loginAndCloseNotice();
        openSettings();
        // The account field shows the actor's pelvabexId.
        Assert.Equal(Director.Instance.Center.actor.pelvabexId, text("Canvas/SettingView/acountValue"));
        // One click turns music off: the toggle reads "关闭" and the sound manager's music is
        // disabled.
        Assert.True(player.click("Canvas/SettingView/musicToggle"));
        Assert.Equal("关闭", text("Canvas/SettingView/musicToggle/Text"));
        Assert.False(SoundManager.instance.musicEnable);
        // A tap on the credits panel closes it but keeps the settings open.
        Assert.True(player.click("Canvas/SettingView/teamInfoBtn") && player.touch("Canvas/SettingView/teamInfoPanel"));
        Assert.True(null == player.find("Canvas/SettingView/teamInfoPanel") && null != player.find("Canvas/SettingView"));   // a tap closes the credits, not the settings
        Assert.True(player.touch("Canvas/bar/PVE"));   // outside the frame
        Assert.Null(player.find("Canvas/SettingView"));

        // After a restart with the same data folder, the music setting reads back as "False" from
        // PlayerPrefs, the audio isn't playing and the toggle still shows off.
        player.quit();
        new Host.UnityPlayer(dataPath);
        newDirector();
        login();
        player.wait(0.1f);
        Assert.Equal("False", PlayerPrefs.GetString(AppConfig.SETTING_MUSIC));
        Assert.False(SoundManager.instance.musicEnable);
        Assert.False(SoundManager.instance.GetComponent<AudioSource>().isPlaying);
        openSettings();
        Assert.Equal("关闭", text("Canvas/SettingView/musicToggle/Text"));
    }

    void selectLanguage(int index)
    {
        Director.Instance.stopHeartBeat();   // a heartbeat still on its way when the login scene asks again would hold the queue
        openSettings();
        // Choosing a language reloads the main scene; the wait allows up to 20 s, and the settings
        // are opened again because the reload closed them.
        Assert.True(player.set("Canvas/SettingView/languageSelected", index.ToString()));
        Assert.True(player.waitUntil(() => inScene<NewMainSceneController>() && null != player.find("Canvas/contents/content/pve/PVEView"), 20));
        openSettings();
    }

    [Fact]
    public void theLanguageSwitchReloadsTheSceneWithTheOtherTexts()
    {
        loginAndCloseNotice();
        // Index 2 gives the English texts for the settings, the Localization table and the actor's
        // chapter names, and the reload brings no announcements back.
        selectLanguage(2);
        Assert.Equal("Tutorial", text("Canvas/SettingView/newbie/Text"));
        Assert.Equal("Off", Localization.value("关闭"));
        Assert.Equal("Chapter 1: Misty Forest", Director.Instance.Center.actor.copyAllChapterInfos[0].chapterName);
        Assert.Null(player.find("Canvas/NoticeView"));

        // Back at index 0 the original texts return, and after two reloads exactly one root object
        // carries App.
        selectLanguage(0);
        Assert.Equal("新手引导", text("Canvas/SettingView/newbie/Text"));
        Assert.Single(EngineHost.allRootObjects(), root => null != root.GetComponent<App>());
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void theNewbieButtonShowsTheTutorialPages()
    {
        loginAndCloseNotice();
        openSettings();
        Assert.True(player.click("Canvas/SettingView/newbie"));
        // The tutorial has four pages, xs_01 to xs_04; its button is absent until the last page is
        // selected, and clicking it closes the tutorial.
        Transform content = player.find("Canvas/newbie/scroll/content").transform;
        Assert.Equal(new[] { "xs_01", "xs_02", "xs_03", "xs_04" }, new[] { content.GetChild(0).name, content.GetChild(1).name, content.GetChild(2).name, content.GetChild(3).name });
        Assert.Null(player.find("Canvas/newbie/Button"));
        player.find("Canvas/newbie/scroll").GetComponent<ScrollRect>().selectPage(3);
        Assert.True(player.click("Canvas/newbie/Button"));
        player.wait(0.1f);
        Assert.Null(player.find("Canvas/newbie"));
    }

    /// <summary>
    /// Drags by dx pixels in steps: a touch down, a 12-pixel move that starts the drag, four equal
    /// steps to dx and a release there, each 0.04 s apart, then 0.1 s to settle.
    /// </summary>
    void dragBy(ScrollRect pages, float dx)
    {
        Vector2 from = player.screenPosition(pages.gameObject);
        EngineHost.touchDown(from);
        player.wait(0.04f);
        EngineHost.touchMove(from + new Vector2(Mathf.Sign(dx) * 12, 0));   // the drag begins
        player.wait(0.04f);
        // For dx = -430, the moves reach -107.5, -215, -322.5 and -430.
        for (int i = 1; i <= 4; i++)
        {
            EngineHost.touchMove(from + new Vector2(dx * i / 4, 0));
            player.wait(0.04f);
        }
        EngineHost.touchUp(from + new Vector2(dx, 0));
        player.wait(0.1f);
    }

    [Fact]
    public void pagesSnapToTheNearestPageAndFollowRemovals()
    {
        loginAndCloseNotice();
        openSettings();
        Assert.True(player.click("Canvas/SettingView/newbie"));
        ScrollRect pages = player.find("Canvas/newbie/scroll").GetComponent<ScrollRect>();
        List<string> changes = new List<string>();
        pages.addPageViewChangedListener((page, prePage) => changes.Add(prePage + ">" + page));

        dragBy(pages, -430);   // more than half a page
        // A page is 720 wide, so -430 passes the 360 midpoint and the view snaps to page 1 at
        // offset 720.
        Assert.Equal(1, pages.currentPage);
        Assert.Equal(720f, pages.offset.x);
        dragBy(pages, -200);   // less than half: back
        Assert.Equal(1, pages.currentPage);
        Assert.Equal(720f, pages.offset.x);
        dragBy(pages, 1000);   // past the first page
        Assert.Equal(0, pages.currentPage);
        Assert.Equal(0f, pages.offset.x);
        // The listener receives (page, prePage); the drag that returns to the same page raises no
        // change, so only two changes are logged.
        Assert.Equal(new List<string> { "0>1", "1>0" }, changes);

        // Page 9 doesn't exist, so the selection is ignored.
        pages.selectPage(9);
        Assert.Equal(0, pages.currentPage);
        pages.selectPage(3);
        // Removing the current, last page moves to page 2 of the 3 pages left, and
        // pageContentAt(-1) gives the last page, xs_03.
        pages.removePageAtIndex(3);
        Assert.Equal(3, pages.totalPages);
        Assert.Equal(2, pages.currentPage);
        Assert.Equal("xs_03", pages.pageContentAt(-1).name);
        // After xs_01 is removed, xs_02 is first and index 2 lies past the two pages left.
        pages.removePageByName("xs_01");
        Assert.Equal("xs_02", pages.pageContentAt(0).name);
        Assert.Null(pages.pageContentAt(2));
    }

    [Fact]
    public void aCompletedAchievementShowsTheBadgeAndTips()
    {
        loginAndCloseNotice();
        // Before the tab is opened, the ACHIEVEMENT bar has no flag.
        Assert.Null(player.find("Canvas/bar/ACHIEVEMENT/flag"));
        Assert.True(player.click("Canvas/bar/ACHIEVEMENT"));   // three explorers: an achievement done
        // The bar's flag appears, the tips text shows, and hasSomeCompletedAchievements is set.
        Assert.True(player.waitUntil(() => null != player.find("Canvas/bar/ACHIEVEMENT/flag")));
        Assert.Equal("达成新成就！", text("Canvas/tips/Text"));
        Assert.True(Director.Instance.Center.achievement.hasSomeCompletedAchievements);
    }
}

public class MainSceneIPhoneTests : MainSceneTest
{
    /// <summary>
    /// GAME_PLATFORM is set to IPhonePlayer before the player is built, and Dispose clears it.
    /// </summary>
    public MainSceneIPhoneTests() : base("IPhonePlayer")
    {
    }

    [Fact]
    public void theGameCenterBindFailsAndRateUsOpensTheStore()
    {
        loginAndCloseNotice();
        openSettings();
        // Binding to Game Center fails here: the button stays interactable and still reads "绑定".
        // "Rate us" opens an App Store link, which is recorded in openedURLs.
        Assert.True(player.click("Canvas/SettingView/bind"));
        Assert.True(player.find("Canvas/SettingView/bind").GetComponent<Button>().interactable);
        Assert.Equal("绑定", text("Canvas/SettingView/bind/Text"));
        Assert.True(player.click("Canvas/SettingView/reatus"));
        Assert.Contains(Application.openedURLs, url => url.StartsWith("itms-apps://itunes.apple.com/"));
    }
}
