/*
 * Drives the book and achievement tabs of a logged-in main scene through the player. Each test
 * records discoveries directly on the Book store, opens a tab by clicking the bottom bar and waits
 * for the page's grid content to exist. It then reads the visible cells sorted by grid index and
 * taps them with a raw touch down and up, one frame apart. Some tests also check what reaches the
 * server's account state, such as the gallery string and gas, or send requests to the server
 * directly. The helpers share the player and expect login() to have reached the main scene first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using Host;
using PELVABEX;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The BOOK and ACHIEVEMENT tabs of the main scene. Discoveries are made with the calls the dungeon, the battle and
// recruiting make (Book.didGetAEvent / didGetACard / didGetAExplorer).
public class BookTests : GameTest
{
    /// <summary>
    /// Scene paths of the two pages; the helpers append "/scrollView/content" to them to find each
    /// grid's cells.
    /// </summary>
    const string BOOK = "Canvas/contents/content/book/BookView";
    const string ACHIEVEMENTS = "Canvas/contents/content/achievement/AchievementView";


    // the announcements, shown once a run, would cover the pages
    public BookTests()
    {
        // The flag is private and static, so it is set by reflection, and it stays set for the
        // process until the main scene tests' base constructor clears it again.
        typeof(NewMainSceneController).GetField("alreadyShowNotice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
    }

    /// <summary>
    /// Read afresh on each use, because newDirector replaces the Director, and with it the Center's
    /// book, after a restart.
    /// </summary>
    Book book { get { return Director.Instance.Center.book; } }


    // the visible cells of a page's grid, by index
    List<T> cells<T>(string page) where T : ScrollGridCell
    {
        // A missing content node gives an empty list rather than a throw, so waitUntil can poll
        // this before the page is built. Inactive cells are skipped and the rest are sorted by
        // their index, so [0] is the grid's first cell whatever its sibling order.
        GameObject content = player.find(page + "/scrollView/content");
        return null == content ? new List<T>() : content.GetComponentsInChildren<T>().Where(c => c.gameObject.activeSelf).OrderBy(c => c.index).ToList();
    }

    /// <summary>
    /// Throws if the child or its Text component is missing; the tests call it only on cells
    /// already found.
    /// </summary>
    string text(Component node, string path) { return node.transform.Find(path).GetComponent<Text>().text; }

    void tap(Component node, float above = 0)
    {
        // The touch lands at the node's screen position raised by `above` pixels, so a node
        // covered by other cells can be hit where nothing lies over it.
        Vector2 p = player.screenPosition(node.gameObject) + new Vector2(0, above);
        EngineHost.touchDown(p);
        // One frame after the down and one after the up lets the engine handle each event before
        // the test goes on.
        EngineHost.frame(UnityPlayer.FRAME);
        EngineHost.touchUp(p);
        EngineHost.frame(UnityPlayer.FRAME);
    }

    void openTab(string tab, string page)
    {
        // A one-second wait comes before the click; the tab then counts as open once its grid
        // content exists, and the assertion message carries the engine's errors.
        player.wait(1);
        Assert.True(player.click("Canvas/bar/" + tab));
        Assert.True(player.waitUntil(() => null != player.find(page + "/scrollView/content")), errors);
    }

    /// <summary>
    /// White means the explorer is discovered and black means it is undiscovered, as the explorers
    /// test checks.
    /// </summary>
    Color spineColor(BookExplorerCell cell) { return cell.transform.Find("iconBackground/role").GetComponent<SkeletonGraphic>().color; }

    [Fact]
    public void theEventsTabShowsTheChaptersAndTheirDiscoveredEvents()
    {
        login();
        // Events 101 and 201 are recorded before the tab opens, so the page is built with them.
        book.didGetAEvent(101, false);
        book.didGetAEvent(201, false);
        openTab("BOOK", BOOK);
        // The first level of the page lists the chapters, and three chapter cells are expected.
        Assert.True(player.waitUntil(() => cells<BookEventCell>(BOOK).Count == 3), errors);
        List<BookEventCell> towns = cells<BookEventCell>(BOOK);
        // The first chapter's counter reads "0 / 10"; the second chapter hides its counter and its
        // background carries a material.
        Assert.Equal("0 / 10", text(towns[0], "Text"));
        Assert.False(towns[1].transform.Find("Text").gameObject.activeSelf);
        Assert.NotNull(towns[1].transform.Find("background").GetComponent<Image>().material);

        // Tapping a chapter replaces the chapter cells with its events: one cell titled with the
        // event's name, while the total at the top still reads "0 / 10".
        tap(towns[0]);
        Assert.True(player.waitUntil(() => cells<BookEventCell>(BOOK).Count == 1), errors);
        Assert.Equal("迷路的商队", text(cells<BookEventCell>(BOOK)[0], "Text"));
        Assert.Equal("0 / 10", player.find(BOOK + "/eventsTotal/Text").GetComponent<Text>().text);

        // Tapping the event opens detail_poker with the same title; after a 1.5 s wait, a tap on
        // the detail closes it.
        tap(cells<BookEventCell>(BOOK)[0]);
        Assert.True(player.waitUntil(() => null != player.find(BOOK + "/detail_poker")), errors);
        Assert.Equal("迷路的商队", player.find(BOOK + "/detail_poker/title").GetComponent<Text>().text);
        player.wait(1.5f);
        tap(player.find(BOOK + "/detail_poker").transform);
        Assert.True(player.waitUntil(() => null == player.find(BOOK + "/detail_poker")), errors);
    }

    [Fact]
    public void theExplorersTabShowsTheUndiscoveredBlackAndABigFigure()
    {
        login();
        // Explorer 1002 is recorded before the page is built.
        book.didGetAExplorer(1002, false);
        openTab("BOOK", BOOK);
        Assert.True(player.click(BOOK + "/tabBar/explorer"));
        // Before any tap, the detail panel already shows an explorer's name.
        Assert.Equal("猎人莱恩", player.find(BOOK + "/explorerDetailPanel/name").GetComponent<Text>().text);
        List<BookExplorerCell> rows = cells<BookExplorerCell>(BOOK);
        Assert.Equal("药剂师米拉", text(rows[2], "name"));
        // Row 2 is drawn white (discovered) and row 3 black (undiscovered).
        Assert.Equal(Color.white, spineColor(rows[2]));
        Assert.Equal(Color.black, spineColor(rows[3]));

        // Tapping the black row opens no big figure, while tapping the white one does, and the
        // figure carries the row's name.
        tap(rows[3]);
        Assert.Null(player.find(BOOK + "/Big-Spine"));
        tap(rows[2]);
        Assert.True(player.waitUntil(() => null != player.find(BOOK + "/Big-Spine")), errors);
        Assert.Equal("药剂师米拉", player.find(BOOK + "/Big-Spine").GetComponentInChildren<Text>().text);
        tap(player.find(BOOK + "/Big-Spine").transform, 560);    // above the grid, whose cells take the taps first
        Assert.True(player.waitUntil(() => null == player.find(BOOK + "/Big-Spine")), errors);
    }

    [Fact]
    public void theExplorerPanelShowsTheTeamTabsNumbersAndAfterADragTheRowUnderIt()
    {
        login();
        // The team tab is opened first, and the test waits until the knapsack holds three
        // explorers before reading the explorer panel.
        openTab("TEAM", "Canvas/contents/content/team/TeamView");
        Assert.True(player.waitUntil(() => Director.Instance.Center.teamKnapsack.allExplorers.Count == 3), errors);
        openTab("BOOK", BOOK);
        Assert.True(player.click(BOOK + "/tabBar/explorer"));
        Transform panel = player.find(BOOK + "/explorerDetailPanel").transform;
        // The panel shows time "25's", power "3" and three size icons.
        Assert.Equal("25's", text(panel, "detailInfoPanel/timeValue"));
        Assert.Equal("3", text(panel, "detailInfoPanel/powerValue"));
        Assert.Equal(3, panel.Find("detailInfoPanel/sizeIcons").childCount);

        Assert.True(player.drag("BookExplorerCell[3]", new Vector2(360, 1100)));   // flung up: the list snaps to a row and stops
        // Three seconds let the flung list settle; tapping the panel then opens the big figure of
        // whichever row the panel now names.
        player.wait(3);
        tap(panel);
        Assert.True(player.waitUntil(() => null != player.find(BOOK + "/Big-Spine")), errors);
        Assert.Equal(text(panel, "name"), player.find(BOOK + "/Big-Spine").GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void theCardsTabShowsTheDiscoveredFaceUp()
    {
        login();
        // After card 102 is recorded, the first row on the cards tab, named "钥匙", stays face down
        // while the second row shows its face.
        book.didGetACard(102, false);
        openTab("BOOK", BOOK);
        Assert.True(player.click(BOOK + "/tabBar/card"));
        List<BookCardCell> rows = cells<BookCardCell>(BOOK);
        Assert.Equal("钥匙", text(rows[0], "name"));
        Assert.False(rows[0].transform.Find("Card/content").gameObject.activeSelf);
        Assert.True(rows[1].transform.Find("Card/content").gameObject.activeSelf);
    }

    [Fact]
    public void aDiscoveryShowsAtOnceIsSavedOnPauseAndComesBackFromTheServer()
    {
        login();
        openTab("BOOK", BOOK);
        Assert.True(player.click(BOOK + "/tabBar/card"));
        // The third cell's face is captured before the discovery, so the wait follows that same
        // object as it changes.
        Transform face = cells<BookCardCell>(BOOK)[2].transform.Find("Card/content");
        Assert.False(face.gameObject.activeSelf);
        // Recording card 103 while the page is open turns that face on without reopening the tab.
        book.didGetACard(103, false);
        Assert.True(player.waitUntil(() => face.gameObject.activeSelf), errors);

        // Pausing the engine saves the book to the server, whose gallery string then ends with
        // "_103_".
        EngineHost.pause(true);
        Assert.True(player.waitUntil(() => account.gallery.EndsWith("_103_")), errors);

        player.quit();
        // The local save is deleted so that, after the restart, the discovery can only come back
        // from the server.
        File.Delete(Path.Combine(dataPath, "Book.sav"));
        new UnityPlayer(dataPath);
        newDirector();
        login();
        // Right after login no card is shown yet; opening the tab brings card 103 back as shown.
        Assert.DoesNotContain(book[Book.KEY.CARD].Cast<Card>(), c => c.showInBook);
        openTab("BOOK", BOOK);
        Assert.True(player.waitUntil(() => book[Book.KEY.CARD].Cast<Card>().Any(c => c.iD == 103 && c.showInBook)), errors);
    }

    [Fact]
    public void discoveriesCountOnceAndMergeWithTheServersGallery()
    {
        login();
        // The total is read before the explorer page's list is emptied, and it stays the same
        // afterwards, so totalByKey doesn't count that list.
        int explorers = book.totalByKey(Book.KEY.EXPLORER);
        ArrayList page = book[Book.KEY.EXPLORER];
        page.Clear();
        Assert.Equal(explorers, book.totalByKey(Book.KEY.EXPLORER));
        // Id 0 isn't recorded; 1006 is recorded once, and a second call for it returns false.
        Assert.False(book.didGetAExplorer(0, false));
        Assert.True(book.didGetAExplorer(1006, true));
        Assert.False(book.didGetAExplorer(1006, false));

        // Recording card 101 twice marks the book dirty; a save request then puts "_101_" at the
        // end of the server's gallery.
        book.didGetACard(101, false);
        book.didGetACard(101, false);
        Assert.True(book.isDirty);
        book.requestSaveToServer();
        Assert.True(player.waitUntil(() => account.gallery.EndsWith("_101_")), errors);

        // Merging a server save of "_102_101" leaves cards 101 and 102 shown in that order, a
        // single event of chapter 1 with icon event_101, and the book still dirty.
        book.updateInfosFromServer(new Dictionary<string, object> { { "save", "_102_101" } });
        Assert.Equal(new[] { 101, 102 }, book[Book.KEY.CARD].Cast<Card>().Where(c => c.showInBook).Select(c => c.iD));
        EventInfo found = Assert.Single(book[Book.KEY.EVENT].Cast<EventInfo>());
        Assert.Equal(1, found.chapterID);
        Assert.Equal("event_101", found.icon);
        Assert.True(book.isDirty);
    }

    [Fact]
    public void theAchievementsTabListsClaimableFirst()
    {
        login();
        openTab("ACHIEVEMENT", ACHIEVEMENTS);
        // Five achievements are expected. The first, "招兵买马", already has its claim button; the
        // second, "初出茅庐", shows progress 0/10 and a reward of x100.
        Assert.True(player.waitUntil(() => cells<AchievementCell>(ACHIEVEMENTS).Count == 5), errors);
        List<AchievementCell> rows = cells<AchievementCell>(ACHIEVEMENTS);
        Assert.Equal("招兵买马", text(rows[0], "title"));
        Assert.True(rows[0].transform.Find("Button").gameObject.activeSelf);
        Assert.Equal("初出茅庐", text(rows[1], "title"));
        Assert.Equal("0/10", text(rows[1], "processBar/Text"));
        Assert.Equal("x100", text(rows[1], "rewards-1/Text"));

        account.chapterProcess[1] = 10;   // the dungeon of chapter 1 explored: the footprint follows, the list refreshes
        // updateCahce reads the achievement state again; the list then shows "初出茅庐" first, with
        // its button, now that it can be claimed.
        Director.Instance.Center.achievement.updateCahce();
        Assert.True(player.waitUntil(() => text(cells<AchievementCell>(ACHIEVEMENTS)[0], "title") == "初出茅庐"
                                           && cells<AchievementCell>(ACHIEVEMENTS)[0].transform.Find("Button").gameObject.activeSelf), errors);
    }

    [Fact]
    public void claimingPaysTheRewardOnce()
    {
        login();
        openTab("ACHIEVEMENT", ACHIEVEMENTS);
        Assert.True(player.waitUntil(() => cells<AchievementCell>(ACHIEVEMENTS).Count == 5), errors);
        AchievementCell row = cells<AchievementCell>(ACHIEVEMENTS)[0];
        // The path finds the first AchievementCell under content, which is the row captured above.
        Assert.True(player.click(ACHIEVEMENTS + "/scrollView/content/AchievementCell/Button"));
        // Gas goes from 100 to 110 in the top bar, on the actor and in the server's account, and
        // the row shows as completed.
        Assert.True(player.waitUntil(() => player.find("Canvas/topBar/Gas/Text").GetComponent<Text>().text == "110"), errors);
        Assert.Equal(110, Director.Instance.Center.actor.money(Actor.MONEY.GAS));
        Assert.Equal(110, account.gas);
        Assert.True(row.transform.Find("completed").gameObject.activeSelf);

        // Claims sent straight to the server with the actor's token are both refused with 403, and
        // the gas stays at 110.
        string claim = "/game/claimAchievementReward?tk=" + Director.Instance.Center.actor.token + "&achieve_id=";
        Assert.StartsWith("403:", server.answer(claim + "2&achieve_subid=1"));
        Assert.StartsWith("403:", server.answer(claim + "1&achieve_subid=1"));
        Assert.Equal(110, account.gas);
    }

    [Fact]
    public void achievementsSortClaimableThenUnfinishedThenClaimedEachByOrder()
    {
        player.start();
        AchievementInfo unfinished2 = new AchievementInfo(1, 2) { orderId = 2 };
        AchievementInfo unfinished1 = new AchievementInfo(1, 1) { orderId = 1 };
        // Claimable means finished but not rewarded, and it sorts first despite order 3.
        // Unfinished entries follow, by order 1 then 2, and the claimed one comes last despite
        // order 0.
        AchievementInfo claimable = new AchievementInfo(2, 1) { orderId = 3, isFinish = true };
        AchievementInfo claimed = new AchievementInfo(3, 1) { orderId = 0, isFinish = true, isRewards = true };
        List<AchievementInfo> list = new List<AchievementInfo> { claimed, unfinished2, claimable, unfinished1 };
        list.Sort(new AchievementComparer());
        Assert.Equal(new[] { claimable, unfinished1, unfinished2, claimed }, list);
    }
}
