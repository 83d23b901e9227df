using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The PVE tab (towns) and a town's dungeon, against the server's plain dungeon of chapter 1 (rooms "x,y", entrance "0,4"):
// "0,2" holds the normal event 101 (帮助他们 costs 2 herbs, 抢夺货物 is a battle), "0,0" the merchant 103, the exit "4,0".
public class PveTests : GameTest
{
    /// <summary>
    /// Paths under the PVE tab of the main scene.
    /// </summary>
    const string VIEW = "Canvas/contents/content/pve/PVEView/";
    /// <summary>
    /// Paths under the detail card a room flips into.
    /// </summary>
    const string CARD = "Canvas/roomView/RoomDetailPanel/RoomPoker/";

    /// <summary>
    /// Read through the property so each use gets the current PVE of the center.
    /// </summary>
    PVE pve { get { return Director.Instance.Center.pve; } }


    /// <summary>
    /// The town of a chapter lies on that chapter's page of the page view.
    /// </summary>
    string town(int chapter) { return VIEW + "pageView/content/chapter" + chapter + "/TownPanel"; }

    // the detail card's selection button showing name
    string selection(string name)
    {
        // selection-1 is used only when it exists and shows name. Otherwise selection-2 is
        // returned without checking its text, so this assumes a card has at most two choices.
        return null != player.find(CARD + "selection-1") && text(CARD + "selection-1/Text") == name ? CARD + "selection-1" : CARD + "selection-2";
    }

    // a tip (Tools.showTips) showing content over parent
    bool tip(string parent, string content)
    {
        // Only active children named "tips" count, so a tip left inactive under the same parent
        // never matches.
        foreach (Transform c in player.find(parent).transform)
            if ("tips" == c.name && c.gameObject.activeSelf && content == c.GetComponentInChildren<Text>().text)
                return true;
        return false;
    }

    // the cell of a grid (ScrollGridView content) showing the goods classId
    GameObject cell(string content, int classId)
    {
        foreach (Transform c in player.find(content).transform)
            if (c.gameObject.activeSelf && classId == c.GetComponent<MaterialsCell>().item.classId)
                return c.gameObject;
        return null;
    }

    // clicks path until the view gone is gone (a view adds its listeners on its first frame)
    void close(string path, string gone)
    {
        Assert.True(player.waitUntil(() => { player.click(path); return null == player.find(gone); }), errors);
    }

    void touch(GameObject target)
    {
        // Grid cells and the mood bar are driven by a touch down and up rather than by click. The
        // waits give the views frames between the two.
        EngineHost.touchDown(player.screenPosition(target));
        player.wait(0.1f);
        EngineHost.touchUp(player.screenPosition(target));
        player.wait(0.1f);
    }

    void addToTeam(int classId)
    {
        // The server adds the member first. The team then has to be fetched again before it can
        // show the new member.
        server.answer("/game/addTeamMember?tk=" + actor.token + "&classid=" + classId);
        actor.updateCahce();
        // The refetch is not immediate, so this waits until the member is in the team.
        Assert.True(player.waitUntil(() => null != actor.team.teamMembers.Find(e => e.classId == classId)), errors);
    }

    // logs in with explorer 1001 in the team; the announcements of the first login closed
    void loginWithTeam()
    {
        login();
        Assert.True(player.waitUntil(() => null != player.find(town(1))), errors);
        addToTeam(1001);
        // The announcements appear only on some logins, so they are closed only when present.
        if (null != player.find("Canvas/NoticeView"))
            close("Canvas/NoticeView/closed", "Canvas/NoticeView");
    }

    // the dungeon of chapter 1 entered from its town, the story of the first visit closed
    void enterDungeon()
    {
        loginWithTeam();
        Assert.True(player.click(town(1) + "/townIcon"));
        // The first visit of a chapter opens the story. It has to be gone before a room can be
        // touched.
        Assert.True(player.waitUntil(() => inScene<PveScene>() && null != player.find("0,2") && null != player.find("StoryView")), errors);
        Assert.True(player.touch("Canvas/StoryView/bar"));
        Assert.True(player.waitUntil(() => null == player.find("StoryView")), errors);
    }

    void openRoom(string room)
    {
        Assert.True(player.touch(room));
        // A card shows either one or both choices, so either button marks the card as open.
        Assert.True(player.waitUntil(() => null != player.find(CARD + "selection-1") || null != player.find(CARD + "selection-2")), errors);
    }

    // 帮助他们 in "0,2": an explorer joins, the result shows, and the rooms beyond are lit
    void helpTheCaravan()
    {
        openRoom("0,2");
        Assert.True(player.click(selection("帮助他们")));
        Assert.True(player.waitUntil(() => player.click("Canvas/roomView/GetAExplorer/Button")), errors);
        Assert.True(player.waitUntil(() => null != player.find("Canvas/roomView/result/Button")), errors);
        Assert.Equal("商队送给你一些草药作为谢礼。", text("Canvas/roomView/result/background/Text"));
        close("Canvas/roomView/result/Button", "Canvas/roomView/result");
        // Later steps open "0,0", which stays locked until this choice is done and the card is
        // closed.
        Assert.True(player.waitUntil(() => Room.STATUS.SELECTABLE == pve.roomAt(0, 0).status && null == player.find("Canvas/roomView/RoomDetailPanel")), errors);
    }

    [Fact]
    public void theTownsPageOneTownAPageWithItsVideoGoodsAndTeam()
    {
        loginWithTeam();
        // Two chapters, one town per page.
        Assert.Equal("1/2", text(VIEW + "pagesInfo"));
        Assert.Equal("第一章 迷雾森林", text(VIEW + "ChapterPanel/chapterTitle"));
        Assert.Equal("雾隐镇", text(town(1) + "/townName"));
        Assert.Equal("0 / 10", text(town(1) + "/eventObtains"));
        Assert.Equal("material_100006", player.find(town(1) + "/resourceBar/icon-1/value").GetComponent<RawImage>().texture.name);
        MediaPlayerCtrl video = player.find(town(1) + "/video").GetComponent<MediaPlayerCtrl>();
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, video.GetCurrentState());
        Assert.Equal("pve_video/mp4/pve_city_1_v.mp4", video.m_strFileName);
        Assert.True(player.waitUntil(() => null != player.find(town(1) + "/teamLayer/icon-1001")), errors);

        Assert.True(player.click(VIEW + "rightArrow"));
        Assert.Equal("2/2", text(VIEW + "pagesInfo"));
        Assert.Equal("黄沙城", text(town(2) + "/townName"));
        Assert.Null(player.find(VIEW + "rightArrow"));
        // Leaving the page pauses the town's video.
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, video.GetCurrentState());

        // a team change seen from another page: back on the town, its icons are laid out again, none lost
        addToTeam(1002);
        Assert.True(player.click(VIEW + "leftArrow"));
        player.wait(0.2f);
        Assert.NotNull(player.find(town(1) + "/teamLayer/icon-1001"));
        Assert.NotNull(player.find(town(1) + "/teamLayer/icon-1002"));
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void aLockedTownShakesWithoutItsThreeGoodsAndOpensWithThem()
    {
        loginWithTeam();
        string dial = town(2) + "/townLock/dial-center-top/";
        Assert.True(player.click(VIEW + "rightArrow"));
        // An outline marks a goods the player lacks.
        Assert.NotNull(player.find(dial + "goods-100006").GetComponent<Outline>());
        Assert.True(player.click(town(2) + "/townLock"));
        // Only the missing goods shakes.
        Assert.NotNull(player.find(dial + "goods-100010").GetComponent<PELVABEX.ActionComponent>());
        player.wait(0.5f);
        // The unlock was not sent, so the chapter stays locked.
        Assert.Equal(1, account.unlockChapter);

        // The three goods are written into the account together with a changed "KNAPSACK"
        // footprint. Only then is the client's knapsack refreshed.
        foreach (int id in new[] { 100006, 100009, 100010 })
            account.knapsack[id] = 1;
        account.footprints["KNAPSACK"] = "found";
        Director.Instance.Center.knapsack.updateCahce();
        // The outline goes away once the goods are owned.
        Assert.True(player.waitUntil(() => null == player.find(dial + "goods-100010").GetComponent<Outline>()), errors);
        Assert.True(player.click(town(2) + "/townLock"));
        // The enabled animator marks the unlock.
        Assert.True(player.waitUntil(() => player.find(town(2) + "/townLock").GetComponent<Animator>().enabled), errors);
        Assert.Equal(2, account.unlockChapter);
        Assert.Equal("0 / 10", text(town(2) + "/eventObtains"));
    }

    [Fact]
    public void anEmptyTeamLeadsToTheTeamTabAndATeamEntersTheDungeon()
    {
        login();
        Assert.True(player.waitUntil(() => null != player.find(town(1))), errors);
        Assert.True(player.click(town(1) + "/townIcon"));
        // An empty team cannot enter; btn-1 of the alert switches the contents to page 1.
        Assert.Equal("队伍是空的！", text(VIEW + "alertView/content"));
        Assert.True(player.click(VIEW + "alertView/buttonsPanel/btn-1"));
        Assert.Equal(1, player.find("Canvas/contents").GetComponent<MainSceneContents>().currentPage);

        addToTeam(1001);
        Assert.True(player.click(town(1) + "/townIcon"));
        Assert.True(player.waitUntil(() => inScene<PveScene>() && null != player.find("0,2")), errors);
        // The default size gives 3 × 3 rooms at x, y in {0, 2, 4}, so 9 rooms. Odd coordinates
        // such as "0,3" are corridors between them.
        Assert.Equal(9, pve.rooms.Count);
        // The entrance is explored, its neighbour selectable, and "0,0" locked until "0,2" is
        // done.
        Assert.Equal(Room.STATUS.EXPLORERD, pve.roomAt(0, 4).status);
        Assert.Equal(Room.STATUS.SELECTABLE, pve.roomAt(0, 2).status);
        Assert.Equal(Room.STATUS.LOCK, pve.roomAt(0, 0).status);
        Assert.NotNull(player.find("Canvas/roomView/scrollView/content/pathNode/0,3"));
    }

    [Fact]
    public void aSelectableRoomFlipsIntoItsCardALockedRoomShakes()
    {
        enterDungeon();
        Assert.True(player.touch("4,0"));
        // A locked room only shakes; no card opens.
        Assert.NotNull(player.find("4,0").GetComponent<PELVABEX.ActionComponent>());
        Assert.Null(player.find(CARD));

        openRoom("0,2");
        Assert.Equal("迷路的商队", text(CARD + "title"));
        Assert.Equal("迷路的商队", text("Canvas/roomView/scrollView/content/0,2/title"));
        Assert.Equal("x2", text(selection("帮助他们") + "/IconAndNumber/Text"));
        // Opening a room took one gas (100 → 99) and ten sanity (to 90).
        Assert.Equal(99, account.gas);
        Assert.Equal(90, pve.sanity);
        Assert.Equal("99", text("Canvas/topBar/Gas/Text"));
    }

    [Fact]
    public void withoutGasTheRechargePanelOpensWithoutSanityItIsRegainedForCoins()
    {
        enterDungeon();
        // Only the client's gas is set to 0. The account keeps 100, which shows that no request
        // was sent.
        actor.updateMoney(Actor.MONEY.GAS, 0);
        Assert.True(player.touch("0,2"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/RechargePanel")), errors);
        Assert.Equal(100, account.gas);
        close("Canvas/RechargePanel/closed", "Canvas/RechargePanel");

        actor.updateMoney(Actor.MONEY.GAS, 100);
        // With no sanity, touching a room asks to regain it; btn-2 pays coins.
        pve.sanity = 0;
        Assert.True(player.touch("2,4"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/alertViewMood")), errors);
        // The alert adds its listeners on its first frame.
        player.wait(0.1f);
        Assert.True(player.click("Canvas/alertViewMood/buttonsPanel/btn-2"));
        // The client still holds fewer than 1000 coins, so the game refuses before the server is
        // asked.
        Assert.True(tip("Canvas", "妖币不足!"));
        // Client and server both get 1000, and regaining sanity takes all of it: 1000 → 0.
        actor.updateMoney(Actor.MONEY.COIN, 1000);
        account.coin = 1000;
        Assert.True(player.click("Canvas/alertViewMood/buttonsPanel/btn-2"));
        Assert.True(player.waitUntil(() => null == player.find("Canvas/alertViewMood")), errors);
        Assert.Equal(100, pve.sanity);
        Assert.Equal(0, account.coin);
    }

    [Fact]
    public void anAffordableChoiceBringsItsRewardsAndLightsTheRoomsBeyond()
    {
        enterDungeon();
        Vector2 sceneSize = player.find("Canvas").GetComponent<RectTransform>().sizeDelta;
        helpTheCaravan();
        // The explorer and result views must leave the canvas size as it was.
        Assert.Equal(sceneSize, player.find("Canvas").GetComponent<RectTransform>().sizeDelta);
        Assert.Equal("x2", text("Canvas/pveResourceBar/value-1/Text"));
        // 500 coins at login, plus a reward of 20.
        Assert.Equal(520, account.coin);
        Assert.Equal(1, account.knapsack[100006]);
        Assert.Contains(1004, account.employees);
        Assert.True(player.waitUntil(() => null != player.find("Canvas/roomView/scrollView/content/pathNode/0,1")), errors);
    }

    [Fact]
    public void aChoiceWithoutItsResourceOffersAResetOrToGoOn()
    {
        enterDungeon();
        openRoom("0,2");
        // The dungeon's herbs drop to 1, below the 2 this choice costs, so the resources alert
        // opens. btn-2 goes on anyway.
        pve.resouces[0].total = 1;
        Assert.True(player.click(selection("帮助他们")));
        close("Canvas/alertViewResources/buttonsPanel/btn-2", "Canvas/alertViewResources");
        Assert.Equal(4, account.dungeon.resources[0][1]);

    }

    [Fact]
    public void theMerchantSellsAndBuysAtTheSliderAmount()
    {
        enterDungeon();
        helpTheCaravan();
        openRoom("0,0");
        Assert.True(player.click(selection("交易")));
        string shop = "Canvas/roomView/ShopView/";
        Assert.True(player.waitUntil(() => null != player.find(shop + "knapsack/content/MaterialsCell") && null != cell(shop + "knapsack/content", 100006)), errors);
        Assert.Equal("流浪商人", text(shop + "title"));

        // The herbs cost 10 coins each. The slider at 3 prices 30, taking the herbs from x2 to x5
        // and the coins from 520 to 490.
        touch(cell(shop + "shop/content", 100001));
        Assert.Equal("草药", text(shop + "infoPanel/name"));
        Assert.True(player.set(shop + "infoPanel/Slider", "3"));
        Assert.Equal("30", text(shop + "infoPanel/Button/IconAndNumber/Text"));
        Assert.True(player.click(shop + "infoPanel/Button"));
        Assert.True(player.waitUntil(() => "x5" == text("Canvas/pveResourceBar/value-1/Text")), errors);
        Assert.Equal(490, account.coin);

        touch(cell(shop + "shop/content", 100006));
        // After a shop cell, a knapsack cell turns the panel's button into selling.
        touch(cell(shop + "knapsack/content", 100006));
        Assert.Equal("出售", text(shop + "infoPanel/Button/Text"));
        Assert.True(player.click(shop + "infoPanel/Button"));
        Assert.True(player.waitUntil(() => !account.knapsack.ContainsKey(100006)), errors);
        // Selling the single glass tube gives 10 (490 → 500) and removes its cell.
        Assert.Equal(500, account.coin);
        Assert.True(player.waitUntil(() => null == cell(shop + "knapsack/content", 100006)), errors);
        touch(cell(shop + "knapsack/content", 200001));
        Assert.Equal("皮靴", text(shop + "infoPanel/name"));
        Assert.True(player.click(shop + "infoPanel/Button"));
        // The boots sell for 30 (500 → 530). With nothing left selected, the button is disabled.
        Assert.True(player.waitUntil(() => null == cell(shop + "knapsack/content", 200001) && 530 == account.coin), errors);
        Assert.False(player.find(shop + "infoPanel/Button").GetComponent<Button>().interactable);

        touch(cell(shop + "shop/content", 100001));
        touch(cell(shop + "shop/content", 100006));
        // Only the client's coins drop to 50, so the refusal comes from the game before any
        // request.
        actor.updateMoney(Actor.MONEY.COIN, 50);
        Assert.True(player.click(shop + "infoPanel/Button"));
        Assert.True(tip(shop, "钱不够！"));
    }

    // a part of a stack sold: its cell keeps the rest
    [Fact]
    public void sellingPartOfAStackLeavesTheRestInItsCell()
    {
        enterDungeon();
        helpTheCaravan();
        // Three of a kind are put into the account with a new footprint, so the knapsack is read
        // again when the shop opens.
        account.knapsack[100006] = 3;
        account.footprints["KNAPSACK"] = "three";
        openRoom("0,0");
        Assert.True(player.click(selection("交易")));
        string content = "Canvas/roomView/ShopView/knapsack/content";
        Assert.True(player.waitUntil(() => null != cell(content, 100006) && "3" == cell(content, 100006).GetComponentInChildren<Text>().text), errors);
        touch(cell(content, 100006));
        Assert.True(player.click("Canvas/roomView/ShopView/infoPanel/Button"));
        // Selling one of three leaves 2.
        Assert.True(player.waitUntil(() => 2 == account.knapsack[100006]), errors);
        player.wait(0.2f);
        // The cell stays and shows the rest, instead of being removed as for the last item.
        Assert.Equal("2", cell(content, 100006).GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void theKnapsackShowsAGoodsNameAndDescriptionOnTheTownPageAndInTheDungeon()
    {
        loginWithTeam();
        account.knapsack[100006] = 2;
        account.footprints["KNAPSACK"] = "found";
        Assert.True(player.click(VIEW + "knapsackBtn"));
        Assert.True(player.waitUntil(() => null != player.find(VIEW + "KnapsackView/scrollView/content/MaterialsCell") && null != cell(VIEW + "KnapsackView/scrollView/content", 100006)), errors);
        touch(cell(VIEW + "KnapsackView/scrollView/content", 100006));
        Assert.Equal("玻璃试管", text(VIEW + "KnapsackView/infoPanel/name"));
        Assert.Equal("装着奇怪液体的试管。", text(VIEW + "KnapsackView/infoPanel/description"));
        // A second touch of the button closes the knapsack.
        touch(player.find(VIEW + "knapsackBtn"));
        Assert.Null(player.find(VIEW + "KnapsackView"));

        Assert.True(player.click(town(1) + "/townIcon"));
        Assert.True(player.waitUntil(() => inScene<PveScene>() && null != player.find("StoryView")), errors);
        Assert.True(player.touch("Canvas/StoryView/bar"));
        Assert.True(player.click("Canvas/knapsackBtn"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/KnapsackView/scrollView/content/MaterialsCell")), errors);
    }

    [Fact]
    public void aNewChapterAndTheStoryButtonShowTheStoryPages()
    {
        loginWithTeam();
        Assert.True(player.click(town(1) + "/townIcon"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/StoryView/pageView/content/storyPanel")), errors);
        Assert.Equal("猎人莱恩听说迷雾森林里藏着宝藏。", text("Canvas/StoryView/pageView/content/storyPanel/description-1"));
        // Back stays disabled while the story is shown.
        Assert.False(player.find("Canvas/BackBtn").GetComponent<Button>().interactable);
        Assert.True(player.touch("Canvas/StoryView/bar"));
        Assert.True(player.waitUntil(() => null == player.find("Canvas/StoryView")), errors);
        Assert.True(player.find("Canvas/BackBtn").GetComponent<Button>().interactable);

        // The story button shows the pages again, including later ones.
        Assert.True(player.click("Canvas/roomView/StoryBtn"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/StoryView/pageView/content/storyPanel/description-4")), errors);
    }

    [Fact]
    public void goingBackLeavesHalfWayAndReturnsToTheTownsWithTheChapterRefreshed()
    {
        enterDungeon();
        openRoom("0,2");
        touch(player.find("Canvas/pveResourceBar/Mood"));
        // Back is clicked only once it becomes interactable.
        Assert.True(player.waitUntil(() => player.find("Canvas/BackBtn").GetComponent<Button>().interactable), errors);
        Assert.True(player.click("Canvas/BackBtn"));
        Assert.Equal("返回将重置迷宫,确定返回?", text("Canvas/alertView/content"));
        Assert.True(player.click("Canvas/alertView/buttonsPanel/btn-1"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/roomView/result/Button")), errors);
        Assert.Equal("你在迷宫中迷失了方向，只好撤离。", text("Canvas/roomView/result/background/Text"));
        // The server's dungeon is already gone while the result still shows.
        Assert.Null(account.dungeon);
        Assert.True(player.click("Canvas/roomView/result/Button"));
        Assert.True(player.waitUntil(() => inScene<NewMainSceneController>() && null != player.find(town(1)) && "1 / 10" == text(town(1) + "/eventObtains")), errors);
    }

    [Fact]
    public void theExitShowsItsRewardsResetStartsANewDungeonExitReturns()
    {
        enterDungeon();
        // The exit is marked finished on the account directly, so the leave request is accepted
        // with its rewards: 500 → 550 coins.
        account.dungeon.rooms.Find(r => r.exit).finished = true;
        pve.requestLeaveDungeon(true);
        string exit = "Canvas/roomView/exitTheDungeon/";
        Assert.True(player.waitUntil(() => null != player.find(exit + "reset")), errors);
        Assert.Equal("你中途离开了迷宫，带走了一部分收获。", text(exit + "description"));
        Assert.Equal(550, actor.money(Actor.MONEY.COIN));
        Assert.True(player.waitUntil(() => "550" == text("Canvas/topBar/Coin/Text")), errors);
        Assert.True(player.click(exit + "reset"));
        // Reset closes the exit view and creates a new server dungeon.
        Assert.True(player.waitUntil(() => null == player.find("Canvas/roomView/exitTheDungeon") && null != account.dungeon), errors);
        // The new dungeon's rooms flip in again.
        Assert.True(player.waitUntil(() => null != player.find("Canvas/roomView/scrollView/content/0,2/tx_pve_fanka")), errors);

        account.dungeon.rooms.Find(r => r.exit).finished = true;
        pve.requestLeaveDungeon(true);
        Assert.True(player.waitUntil(() => player.click(exit + "exit")), errors);
        Assert.True(player.waitUntil(() => inScene<NewMainSceneController>()), errors);
    }

    // a new dungeon of a smaller size lays its rooms anew, none of the old size left
    [Fact]
    public void aSmallerNewDungeonLeavesNoRoomOfTheOldOne()
    {
        enterDungeon();
        // The server makes a 2 × 2 dungeon next: rooms at 0 and 2 only, so 4 rooms, and "4,0" must
        // be gone.
        server.dungeonSize = 2;
        pve.newDungeon();
        Assert.True(player.waitUntil(() => 4 == pve.rooms.Count && null == player.find("4,0")), errors);
        RoomPoker[] pokers = player.find("Canvas/roomView/scrollView/content").GetComponentsInChildren<RoomPoker>();
        Assert.Equal(new[] { "0,0", "0,2", "2,0", "2,2" }, pokers.Select(p => p.name).OrderBy(n => n));
        // Each poker's name must match its room, so no poker keeps a room of the old size.
        Assert.All(pokers, p => Assert.Equal(p.name, p.item.name));
        openRoom("0,0");
    }

    // the error paths: a refused new dungeon leaves later requests possible; a refused unlock gives its chapter back; a refused leave gives the alert back;
    // a result for a room not in the dungeon closes the card
    [Fact]
    public void refusedRequestsLeaveTheDungeonUsable()
    {
        loginWithTeam();
        // Chapter 2 is locked, so the server refuses its dungeon.
        pve.selectedChapter = 2;
        pve.newDungeon();
        Assert.True(player.waitUntil(() => tip("Canvas", "稍后重试!")), errors);
        // The pending flag is cleared on the refusal; otherwise later requests would be blocked.
        Assert.False(pve.requestNewDungeonOrUnlock);
        ChapterInfo refused = null;
        // The failed request's chapter comes as the last entry of the error event.
        Director.Instance.Dispatcher.addEventListener(e => refused = e.userInfo[e.userInfo.Count - 1] as ChapterInfo, Event.EVENT.HTTP_REQUEST_ERROR);
        // Needing one of each lets the client send the unlock, which the server then refuses.
        actor.getChapterInfoById(2).unLockNeededResources.ForEach(g => g.total = 1);
        Assert.True(pve.UnlockNextChapter(2));
        Assert.True(player.waitUntil(() => null != refused && 2 == refused.chapterId), errors);
        Assert.True(player.click(town(1) + "/townIcon"));
        Assert.True(player.waitUntil(() => inScene<PveScene>() && null != player.find("StoryView")), errors);
        Assert.True(player.touch("Canvas/StoryView/bar"));

        // Without a dungeon on the account, the server refuses the leave. The alert's btn-1 must
        // become usable again.
        account.dungeon = null;
        Assert.True(player.waitUntil(() => player.click("Canvas/BackBtn")), errors);
        Assert.True(player.click("Canvas/alertView/buttonsPanel/btn-1"));
        Assert.True(player.waitUntil(() => player.find("Canvas/alertView/buttonsPanel/btn-1").GetComponent<Button>().interactable), errors);
        Assert.True(player.click("Canvas/alertView/buttonsPanel/btn-2"));

        // "9,9" is no room of the dungeon. The result must close the card without errors.
        Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.PVE_SELECTION_RESULT, new SelectionInfo("9,9")));
        player.wait(0.2f);
        Assert.Empty(EngineHost.errors);

        // corridors drawn again after a reset
        pve.newDungeon();
        player.wait(0.2f);
        // The corridors have to be drawn again after this reset.
        Assert.True(player.waitUntil(() => null != player.find("Canvas/roomView/scrollView/content/pathNode/0,3")), errors);
    }

    // what a selection may cost: nothing, the dungeon's resources, or goods of the knapsack
    [Fact]
    public void aSelectionIsAffordableFromTheDungeonResourcesOrTheKnapsack()
    {
        login();
        pve.resouces.Add(Goods.create(100001, Goods.ITEM_TYPE_INGREDIENT));
        pve.resouces[0].total = 2;
        SelectionInfo info = new SelectionInfo("0,2");
        // A selection with no item costs nothing.
        Assert.True(pve.isSelectionCanChoosed(info));
        info.itemId = 100001;
        info.total = 2;
        // Two herbs in the dungeon's resources cover a cost of 2 but not 3.
        Assert.True(pve.isSelectionCanChoosed(info));
        info.total = 3;
        Assert.False(pve.isSelectionCanChoosed(info));
        info.itemId = 100006;
        info.total = 1;
        // Goods missing from the dungeon's resources are looked for in the knapsack.
        Assert.False(pve.isSelectionCanChoosed(info));
        Director.Instance.Center.knapsack.addGoodsFromShop(Goods.create(100006, Goods.ITEM_TYPE_INGREDIENT));
        Director.Instance.Center.knapsack.allItems[0].total = 1;
        Assert.True(pve.isSelectionCanChoosed(info));

        Goods herbs = Goods.create(100001, Goods.ITEM_TYPE_INGREDIENT);
        herbs.price = 10;
        herbs.currencyType = "COIN";
        herbs.total = 0;
        // Buying none returns 0.
        Assert.Equal(0, pve.buyGoods(new Room(0, 0), herbs));
        herbs.total = 51;
        // 51 × 10 = 510 is more than the 500 coins at login, so the buy returns -1.
        Assert.Equal(-1, pve.buyGoods(new Room(0, 0), herbs));
    }
}
