/*
 * Drives the older main scene through a simulated player and checks the result in both the UI and
 * the server-side account. Each test reaches the scene through open(), which logs in only if
 * needed, loads "MainScene" by name and clicks the button or role that opens a sub-scene. Actions
 * are drags, touches and clicks on hierarchy paths built from PAGE and GRID. Each action is
 * followed by a waitUntil on the account, the client actor or the UI, because the server's answers
 * arrive asynchronously. Tests that edit the account call login() before open(), so their edits
 * are in place when the scene loads its data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The older main scene (loaded by hand after login, as in the editor) and its scenes: teahouse, warehouse, black market,
// knapsack. The server's new account: the tavern offers 1004-1006 at 100 COIN, the store's first page holds 3 herbs
// (100001) and 2 iron ores (100002), the knapsack one pair of boots (200001), the black market sells 2 woods (100003) at 30.
public class OldMainSceneTests : GameTest
{
    /// <summary>
    /// Path prefix of the cells on the first page of the paged scroll view; the warehouse and
    /// black-market cells are found by appending their clone name.
    /// </summary>
    const string PAGE = "Canvas/Pages/viewport/content/New Game Object/";
    /// <summary>
    /// Path prefix of the knapsack grid; its cells are named cell0, cell1 and so on, in display
    /// order.
    /// </summary>
    const string GRID = "Canvas/Grid/viewport/content/";




    // the n-th cell (0 first) of the knapsack grid or of the first page
    void open(string button)
    {
        // Skipping login when the new main scene is already up keeps the session and any account
        // edits a test made after its own login() call.
        if (!inScene<NewMainSceneController>())
            login();
        // After login the player is in NewMainSceneController's scene, so the old scene has to be
        // loaded by name.
        player.load("MainScene");
        Assert.True(player.waitUntil(() => inScene<MainSceneController>()), errors);
        player.wait(0.1f);
        Assert.True(player.click(button));
    }

    [Fact]
    public void goodsGoIntoTheWarehouseAndComeBack()
    {
        open("Role_4");
        // The warehouse fills its cells after the server replies, so the test waits for the first
        // cell's count label; "3" is the herb stack.
        Assert.True(player.waitUntil(() => null != player.find(PAGE + "WarehouseCell(Clone)/total")), errors);
        Assert.Equal("3", text(PAGE + "WarehouseCell(Clone)/total"));

        // One drag moves the whole herb stack: the knapsack then holds 3 of 100001, and store page
        // 0 keeps only the iron-ore entry.
        Assert.True(player.drag(PAGE + "WarehouseCell(Clone)", GRID + "cell0"));
        Assert.True(player.waitUntil(() => 3 == account.knapsack.GetValueOrDefault(100001)), errors);
        Assert.Single(account.store[0]);

        // tab3 is the tab where the moved herbs show up in the grid, so the grid is switched there
        // before dragging them back.
        player.click("Canvas/TabBar/tab3");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/total")), errors);
        // Dropping the grid cell on the warehouse cell restores both entries of store page 0 and
        // leaves account.knapsack empty.
        Assert.True(player.drag(GRID + "cell0", PAGE + "WarehouseCell(Clone)"));
        Assert.True(player.waitUntil(() => 2 == account.store[0].Count), errors);
        Assert.Empty(account.knapsack);
        // EngineHost.errors gathers errors logged by the engine during the run; an empty list
        // means the moves raised none.
        Assert.Empty(EngineHost.errors);
    }

    [Fact]
    public void goodsAreBoughtAndSoldInTheBlackMarket()
    {
        open("Role_3");
        string goods = PAGE + "BlackMarketCell(Clone)";
        Assert.True(player.waitUntil(() => null != player.find(goods + "/IconAndNumber")), errors);
        Assert.Equal("30", text(goods + "/IconAndNumber/Text"));

        // The purchase is traced through coins: 500 start − 30 price = 470, shown in the
        // navigation bar and kept by the account. Both woods arrive in one drag, so
        // knapsack[100003] is 2.
        Assert.True(player.drag(goods, GRID + "cell0"));
        Assert.True(player.waitUntil(() => "470" == text("Canvas/NavigationBar/Currency/demonMoney/Text")), errors);
        Assert.Equal(470, account.coin);
        Assert.Equal(2, account.knapsack[100003]);

        // tab2 lists equipment. Dropping its first cell on the market cell sells it, bringing the
        // client's coin back to 500 and leaving account.equipments empty.
        player.click("Canvas/TabBar/tab2");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        Assert.True(player.drag(GRID + "cell0", goods));
        Assert.True(player.waitUntil(() => 500 == actor.money(Actor.MONEY.COIN)), errors);
        Assert.Empty(account.equipments);
        // Passing errors as the message makes a failure print the collected engine errors.
        Assert.True(0 == EngineHost.errors.Count, errors);
    }

    [Fact]
    public void theBlackMarketSellsNothingWithoutTheMoney()
    {
        open("Role_3");
        string goods = PAGE + "BlackMarketCell(Clone)";
        Assert.True(player.waitUntil(() => null != player.find(goods + "/IconAndNumber")), errors);
        // The client is left with 20 coins, below the price of 30, while the server account still
        // has 500, so the client side alone has to stop the purchase.
        actor.updateMoney(Actor.MONEY.COIN, 20);

        Assert.True(player.drag(goods, GRID + "cell0"));
        // Nothing is expected to change, so there is no condition to wait for; a fixed second
        // gives any stray request time to land before the checks.
        player.wait(1);
        Assert.Equal(500, account.coin);
        // Both the account's coin and its market entries are unchanged, so no purchase reached the
        // server.
        Assert.Equal(3, account.market.Count);
    }

    [Fact]
    public void inTheKnapsackSceneATipShowsTheTeamIsEditedAndGoodsAreDeleted()
    {
        // Logging in first lets the added 100005 stack land in the account before open() loads the
        // scene; open() then skips its own login.
        login();
        account.knapsack[100005] = 2;
        open("FunctionBtn");
        // The first tab lists explorers; waiting for cell2 means all three are laid out.
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell2/icon")), errors);

        // Dropping an explorer cell anywhere on the TeamLayer adds it to the team; its spine
        // appears under explorerPanel as "<classId>role".
        Assert.True(player.drag(GRID + "cell0", "Canvas/TeamLayer"));
        Assert.True(player.waitUntil(() => account.team.Contains(1001)), errors);
        Assert.NotNull(player.find("Canvas/TeamLayer/explorerPanel/1001role"));

        player.click("Canvas/TabBar/tab2");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        // Equipping from the grid: account.worn gains an entry for member 1001, the boots leave
        // account.equipments, and the client knapsack can no longer find 200001.
        Assert.True(player.drag(GRID + "cell0", "Canvas/TeamLayer/equipmentPanel/slot1"));
        Assert.True(player.waitUntil(() => account.worn.ContainsKey(1001)), errors);
        Assert.Empty(account.equipments);
        Assert.NotNull(player.find("Canvas/TeamLayer/equipmentPanel/slot1/icon"));
        Assert.True(player.waitUntil(() => null == Director.Instance.Center.knapsack.findTheGoodsByClassId(200001)), errors);

        player.click("Canvas/TabBar/tab3");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        // A touch, unlike a drag, opens the GoodsInfoMark panel for the cell; a touch on the
        // navigation bar closes it.
        Assert.True(player.touch(GRID + "cell0"));
        Assert.Equal("清水", text("Canvas/GoodsInfoMark/panel/name"));
        Assert.True(player.touch("Canvas/NavigationBar"));
        Assert.Null(player.find("Canvas/GoodsInfoMark"));

        // A touch selects the cell, and DeleteBtn then removes the whole 100005 entry from the
        // account and its icon from the grid.
        Assert.True(player.touch(GRID + "cell0"));
        Assert.True(player.click("Canvas/DeleteBtn"));
        Assert.True(player.waitUntil(() => !account.knapsack.ContainsKey(100005)), errors);
        Assert.Null(player.find(GRID + "cell0/icon"));
        player.click("Canvas/TabBar/tab2");   // the worn boots stay out of the equipment tab
        Assert.Null(player.find(GRID + "cell0/icon"));

        // BackBtn leaves the knapsack scene for the old main scene, where the final error check
        // runs.
        Assert.True(player.click("Canvas/NavigationBar/BackBtn"));
        Assert.True(player.waitUntil(() => inScene<MainSceneController>()), errors);
        Assert.True(0 == EngineHost.errors.Count, errors);
    }

    // a worn item dragged a little aside and let go comes back whole; another item worn in its place leaves one icon
    [Fact]
    public void theEquipmentSlotKeepsOneWholeIcon()
    {
        login();
        // A second equipment, so that after one is worn the other still sits in the grid to be
        // swapped in.
        account.equipments[200002] = 1;
        open("FunctionBtn");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        firstExplorerInTeamThenEquipmentTab();
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell1/icon")), errors);
        string slot = "Canvas/TeamLayer/equipmentPanel/slot1";
        Assert.True(player.drag(GRID + "cell0", slot));
        // Once the first equipment is worn, the remaining one moves up to cell0, so cell1 empties.
        Assert.True(player.waitUntil(() => account.worn.ContainsKey(1001) && null == player.find(GRID + "cell1/icon")), errors);

        // A short drag of 70 by −5 pixels from the slot's own screen position; after release the
        // slot's alpha must be back at 1.
        Assert.True(player.drag(slot, player.screenPosition(player.find(slot)) + new Vector2(70, -5)));
        Assert.Equal(1f, player.find(slot).GetComponent<EquipmentSlot>().alpha);

        // The worn value is remembered so the wait can tell when the swap has reached the account.
        // The final check includes inactive children (true), so exactly one RawImage may remain
        // under the slot.
        int first = account.worn[1001];
        Assert.True(player.drag(GRID + "cell0", slot));
        Assert.True(player.waitUntil(() => first != account.worn[1001]), errors);
        Assert.Single(player.find(slot).GetComponentsInChildren<RawImage>(true));
    }

    // the server refuses an equipment and then a new member (the account no longer has them): both go back
    [Fact]
    public void whatTheServerRefusesLeavesTheTeamEditor()
    {
        login();
        open("FunctionBtn");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        firstExplorerInTeamThenEquipmentTab();
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        // The grid already shows the equipment, but the account no longer has it, so the server
        // refuses the drag and the client must undo it.
        account.equipments.Clear();
        Assert.True(player.drag(GRID + "cell0", "Canvas/TeamLayer/equipmentPanel/slot1"));
        Assert.True(player.waitUntil(() => null == player.find("Canvas/TeamLayer/equipmentPanel/slot1/icon")), errors);
        // The undo also clears the client's member, not only the slot icon.
        Assert.Null(actor.team.teamMembers[0].equipmentItem);

        player.click("Canvas/TabBar/tab1");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        // With 1001 in the team, cell0 of tab1 is 1002. Removing it from the account makes the
        // server refuse the add.
        account.employees.Remove(1002);
        Assert.True(player.drag(GRID + "cell0", "Canvas/TeamLayer"));
        // The spine is shown at once, before the server answers; the following wait checks that
        // the refusal takes it away.
        Assert.NotNull(player.find("Canvas/TeamLayer/explorerPanel/1002role"));
        Assert.True(player.waitUntil(() => null == player.find("Canvas/TeamLayer/explorerPanel/1002role")), errors);
        Assert.Single(actor.team.teamMembers);
    }

    // the knapsack's first explorer put in the team, then the equipment tab
    void firstExplorerInTeamThenEquipmentTab()
    {
        Assert.True(player.drag(GRID + "cell0", "Canvas/TeamLayer"));
        Assert.True(player.waitUntil(() => account.team.Contains(1001)), errors);
        player.click("Canvas/TabBar/tab2");
    }

    void back(string button)
    {
        // A short wait before the click, then a wait until the old main scene is back in control.
        player.wait(0.1f);
        Assert.True(player.click(button));
        Assert.True(player.waitUntil(() => inScene<MainSceneController>()), errors);
    }

    [Fact]
    public void theOldMainSceneOpensItsScenesAndShowsTheSeasonAndTheTimeOfDay()
    {
        open("Notice");
        // Notice opens NoticePanel with its tab bar; the panel must be gone after its back button.
        Assert.NotNull(player.find("Canvas/NoticePanel/kanpsackTabBar"));
        back("Canvas/NoticePanel/noticeBackBtn");
        Assert.Null(player.find("Canvas/NoticePanel"));

        string[] seasons = { "winter", "spring", "summer", "autumn" };
        // Night is before 8 or from 18 on; at hour 19 the expected castle texture is
        // "castle_night".
        string day = System.DateTime.Now.Hour < 8 || System.DateTime.Now.Hour >= 18 ? "night" : "day";
        RawImage sky = player.find("Canvas/Background/content/Season/sky/icon").GetComponent<RawImage>();
        Assert.True(player.waitUntil(() => null != sky.texture));
        // Month % 12 / 3 gives the season index: December → 0 winter, March → 1 spring, June → 2
        // summer, November → 3 autumn.
        Assert.Equal("sky_" + seasons[System.DateTime.Now.Month % 12 / 3], sky.texture.name);
        Assert.Equal("castle_" + day, player.find("Canvas/Background/content/Season/castle").GetComponent<RawImage>().texture.name);

        Assert.True(player.click("Canvas/Background/content/teapot"));
        // Once clicked, the teapot's button stays non-interactable.
        Assert.False(player.find("Canvas/Background/content/teapot").GetComponent<Button>().interactable);

        Assert.True(player.click("Role_2"));
        Assert.True(player.waitUntil(() => inScene<TeahouseScene>()), errors);
        back("Canvas/BackButton");
        Assert.True(player.click("Role_3"));
        Assert.True(player.waitUntil(() => inScene<BlackMarketScene>()), errors);
        back("Canvas/NavigationBar/BackBtn");
        Assert.True(player.click("Role_4"));
        // The wait also requires the previous scene to be gone, so a black market left behind
        // cannot satisfy it.
        Assert.True(player.waitUntil(() => inScene<WarehouseScene>() && !inScene<BlackMarketScene>()), errors);
        back("Canvas/NavigationBar/BackBtn");
        Assert.True(player.click("FunctionBtn"));
        // Same as above for the warehouse before the knapsack scene counts as open.
        Assert.True(player.waitUntil(() => inScene<KnapsackScene>() && !inScene<WarehouseScene>()), errors);
        back("Canvas/NavigationBar/BackBtn");
        Assert.True(0 == EngineHost.errors.Count, errors);
    }

    [Fact]
    public void aRecruitInTheTeahouseAddsTheExplorerAndTakesThePrice()
    {
        open("Role_2");
        // The first tavern offer fills the info panel: its name, a body size of 3, and a price of
        // 100 on the recruit button.
        Assert.True(player.waitUntil(() => "学者艾伦" == text("Canvas/infoPanel/name")), errors);
        Assert.Equal("3", text("Canvas/infoPanel/size"));
        Assert.Equal("100", text("Canvas/RecruitButton/IconAndNumber/Text"));

        Assert.True(player.click("Canvas/RecruitButton"));
        // Recruiting puts 1004 into the team knapsack and takes 100 coins on both sides: 500 − 100
        // = 400.
        Assert.True(player.waitUntil(() => null != Director.Instance.Center.teamKnapsack.findRoleByClassId(1004)), errors);
        Assert.Equal(400, actor.money(Actor.MONEY.COIN));
        Assert.Equal(400, account.coin);
        Assert.True(player.waitUntil(() => "400" == text("Canvas/Currency/demonMoney/Text")));

        // A refresh costs 10 coins (400 → 390) and replaces the page's offers: role4 appears, and
        // role1 and role3 are gone.
        Assert.True(player.click("Canvas/RefreshButton"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/PageView/content/role4")), errors);
        Assert.Null(player.find("Canvas/PageView/content/role1"));
        Assert.Null(player.find("Canvas/PageView/content/role3"));
        Assert.Equal(390, account.coin);
        Assert.Equal("390", text("Canvas/Currency/demonMoney/Text"));
        back("Canvas/BackButton");
    }

    // the server's sold flag reaches the page: the recruit button of a sold explorer is off and nothing is sent
    [Fact]
    public void aSoldExplorerCannotBeRecruitedAgain()
    {
        login();
        // A single tavern entry for explorer 1005 at 100; its first element, 7, comes back as the
        // shown role's tavernid.
        account.tavern = new List<int[]> { new[] { 7, 1005, 100, 1 } };
        open("Role_2");
        Assert.True(player.waitUntil(() => "盗贼凯特" == text("Canvas/infoPanel/name")), errors);
        Assert.False(player.find("Canvas/RecruitButton").GetComponent<Button>().interactable);
        Assert.Equal(7, Director.Instance.Center.teahouse.roleByIndex(0).tavernid);
    }

    // a page's goods load when it is turned to; goods dropped on the second page go to store2
    [Fact]
    public void theSecondWarehousePageShowsItsOwnGoods()
    {
        login();
        // An extra entry on store page 1; its first element, 9, becomes the goods' storeId.
        account.store[1].Add(new[] { 9, 100004, 1 });
        open("Role_4");
        Assert.True(player.waitUntil(() => null != player.find(PAGE + "WarehouseCell(Clone)/total")), errors);
        PELVABEX.ScrollRect pages = player.find("Canvas/Pages").GetComponent<PELVABEX.ScrollRect>();
        // Turning to page 1 makes it load its goods; only its first cell is filled and the second
        // has no thing.
        pages.selectPage(1);
        player.wait(0.1f);
        knapsackCell first = pages.pageContentAt(1).transform.GetChild(0).GetComponent<knapsackCell>();
        Assert.Equal(9, (first.thing as Goods).storeId);
        Assert.Null(pages.pageContentAt(1).transform.GetChild(1).GetComponent<knapsackCell>().thing);

        player.click("Canvas/TabBar/tab2");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell0/icon")), errors);
        // The drop lands on the page selected by the earlier selectPage(1), so store[1] gains a
        // second entry whose class id (index 1) is 200001.
        Assert.True(player.drag(GRID + "cell0", "Canvas/Pages"));
        Assert.True(player.waitUntil(() => 2 == account.store[1].Count), errors);
        Assert.Equal(200001, account.store[1][1][1]);
    }

    // a new member plays its animation once; a clicked cell stays selected: the grid scrolls again, and a team member
    // dragged out and dropped back on the team leaves the grid with only its own explorer taken away
    [Fact]
    public void aNewMemberStandsOnceAClickedCellLeavesTheGridScrollingAndACancelledDragTakesBackItsOwnExplorer()
    {
        open("FunctionBtn");
        Assert.True(player.waitUntil(() => null != player.find(GRID + "cell2/icon")), errors);
        Assert.True(player.drag(GRID + "cell0", "Canvas/TeamLayer"));
        Assert.True(player.waitUntil(() => null != player.find("Canvas/TeamLayer/explorerPanel/1001role")), errors);
        // Completions of the new spine's animation are counted for 2.5 seconds; fewer than 2 means
        // it did not keep repeating.
        int completions = 0;    // the new member's "stand" plays once
        player.find("Canvas/TeamLayer/explorerPanel/1001role").GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState.Complete += e => completions++;
        player.wait(2.5f);
        Assert.True(completions < 2);

        // After a touch selects a cell, the grid's ScrollRect still scrolls vertically and its
        // viewport mask stays on.
        Assert.True(player.touch(GRID + "cell0"));
        Assert.True(player.find("Canvas/Grid").GetComponent<PELVABEX.ScrollRect>().vertical);
        Assert.True(player.find("Canvas/Grid/viewport").GetComponent<Mask>().enabled);
        Assert.True(player.touch("Canvas/NavigationBar"));

        GameObject spine = player.find("Canvas/TeamLayer/explorerPanel/1001role");
        // A 20-pixel drag of the member's spine, released over the team. The grid's first three
        // cells must then list only 1002 and 1003, so 1001 is not put back in the list.
        Assert.True(player.drag("Canvas/TeamLayer/explorerPanel/1001role", player.screenPosition(spine) + new Vector2(0, 20)));
        Assert.Equal(new[] { 1002, 1003 }, new[] { 0, 1, 2 }.Select(i => player.find(GRID + "cell" + i).GetComponent<knapsackCell>().thing)
            .Where(t => null != t).Select(t => (t as Explorer).classId));
    }
}
