/*
 * Drives the TEAM tab of the main scene and checks the list, the spines in the team layer, the
 * client's Team and the server's team. openTeam skips the announcements by setting a private
 * static through reflection, logs in, opens the tab and waits for the three owned explorers.
 * cells() reads the visible explorer panels in display order, clickCellButton presses a cell's add
 * button, tap simulates a touch, and serverTeam asks the server directly. Several tests change the
 * server with server.answer behind the client's back to see how refused requests are undone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using PELVABEX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The TEAM tab of the main scene. A new account owns the explorers 1001 (body size 3), 1002 (1) and 1003 (2);
// 1004-1006 are not owned; the team holds a body size of 5.
public class TeamTests : GameTest
{
    /// <summary>
    /// Path prefix of the team view; the list, the team layer, tips, card count button and card
    /// view all sit under it.
    /// </summary>
    const string TEAM = "Canvas/contents/content/team/TeamView";


    /// <summary>
    /// Read through Director each time, so after a restart with newDirector it returns the new
    /// actor's team.
    /// </summary>
    Team team { get { return Director.Instance.Center.actor.team; } }

    // what the server has as the team
    string serverTeam { get { return server.answer("/game/getTeamInfo?tk=" + Director.Instance.Center.actor.token); } }

    List<ExplorerPanel> cells()
    {
        // Only active panels count, ordered by their index field, so cells()[0] is the first one
        // shown.
        return player.find(TEAM + "/scrollView/content").GetComponentsInChildren<ExplorerPanel>().Where(c => c.gameObject.activeSelf).OrderBy(c => c.index).ToList();
    }


    void tap(Vector2 p)
    {
        // Press and release at p, each followed by one UnityPlayer.FRAME frame, so the touch is
        // seen as a tap rather than a drag.
        EngineHost.touchDown(p);
        EngineHost.frame(UnityPlayer.FRAME);
        EngineHost.touchUp(p);
        EngineHost.frame(UnityPlayer.FRAME);
    }

    void tap(Component node) { tap(player.screenPosition(node.gameObject)); }

    // logs in (no announcements over the page) and opens the TEAM tab with its six explorers listed
    void openTeam()
    {
        // alreadyShowNotice is static, so setting it to true before login keeps the announcements
        // from covering the tab for this process.
        typeof(NewMainSceneController).GetField("alreadyShowNotice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        login();
        player.wait(0.5f);
        Assert.True(player.click("Canvas/bar/TEAM"));
        // Ready when the team knapsack holds three explorers, three cells are active and the third
        // shows 1003.
        Assert.True(player.waitUntil(() => null != player.find(TEAM + "/scrollView/content") && Director.Instance.Center.teamKnapsack.allExplorers.Count == 3
                                            && cells().Count == 3 && cells()[2].getRole().classId == 1003), errors);
    }

    bool clickCellButton(int index)
    {
        // Returns false without pressing when the button is not interactable, as for explorers not
        // owned. Otherwise onClick is invoked directly and the test waits 0.1 seconds.
        Button b = cells()[index].transform.Find("Button").GetComponent<Button>();
        if (!b.interactable) return false;
        b.onClick.Invoke();
        player.wait(0.1f);
        return true;
    }

    [Fact]
    public void theTabListsTheOwnedExplorersFirstAndTheOthersGreyed()
    {
        openTeam();
        // Button/Text counts the team's cards: 0 here, 2 after adding 1001 with its two cards, 4
        // after adding 1002 as well.
        Assert.Equal("3/15", text(TEAM + "/infoValue"));
        Assert.Equal("0", text(TEAM + "/Button/Text"));
        List<Explorer> notOwned = Director.Instance.Center.teamKnapsack.explorersNotHas;
        Assert.Equal(new[] { 1004, 1005, 1006 }, notOwned.Select(e => e.classId));

        ExplorerPanel first = cells()[0];
        Assert.Equal("猎人莱恩", first.transform.Find("title").GetComponent<Text>().text);
        // The owned first cell shows one size icon per body-size point (3) and its two cards, and
        // has no material; explorers not owned get one.
        Assert.Equal(3, first.transform.Find("teamSizeIcons").childCount);
        Assert.Equal(2, first.transform.Find("cardsPanel").childCount);
        Assert.True(first.transform.Find("Button").GetComponent<Button>().interactable);
        Assert.Null(first.GetComponent<Image>().material);

        // Scrolls the list 600 down to bring the explorers not owned into view; the last, 1006,
        // cannot be added.
        player.find(TEAM + "/scrollView").GetComponent<PELVABEX.ScrollRect>().scrollToOffset(new Vector2(0, 600));
        player.wait(0.2f);
        ExplorerPanel last = cells().Last();
        Assert.Equal(1006, last.getRole().classId);
        Assert.False(last.transform.Find("Button").GetComponent<Button>().interactable);
        Assert.NotNull(last.GetComponent<Image>().material);
    }

    [Fact]
    public void addingAnExplorerPutsItsSpineInTheTeamUntilTheBodySizeIsFull()
    {
        openTeam();
        Assert.True(clickCellButton(0));
        Assert.True(player.waitUntil(() => serverTeam.Contains("\"classid\":1001")), errors);
        // A member leaves the list, so 1002 moves to cells()[0]; the size icons reach index 3 but
        // not 4.
        Assert.NotNull(player.find(TEAM + "/teamLayer/role1001/role1001"));
        Assert.Equal(1002, cells()[0].getRole().classId);
        Assert.Equal("2", text(TEAM + "/Button/Text"));
        Assert.True(player.find(TEAM + "/teamSizeIcons/icon-3").activeSelf);
        Assert.False(player.find(TEAM + "/teamSizeIcons/icon-4") != null);

        Assert.True(clickCellButton(0));                            // 1002: 3 + 1
        Assert.True(player.waitUntil(() => serverTeam.Contains("\"classid\":1002")), errors);
        Assert.True(clickCellButton(0));                            // 1003: 4 + 2 > 5
        // 1003 is refused on the client: the tip shows, nothing goes to the server, 1003 stays at
        // the head of the list, and the team keeps two members.
        Assert.Equal("体格已满!", text(TEAM + "/tips/Text"));
        player.wait(0.5f);
        Assert.DoesNotContain("1003", serverTeam);
        Assert.Equal(1003, cells()[0].getRole().classId);
        Assert.Equal(2, team.teamMembers.Count);

        // the next start of the game shows the same team
        player.quit();
        // A fresh player and director, then the same tab; the two spines come from the team the
        // server kept.
        new UnityPlayer(dataPath);
        newDirector();
        openTeam();
        Assert.True(player.waitUntil(() => null != player.find(TEAM + "/teamLayer/role1002")), errors);
        Assert.NotNull(player.find(TEAM + "/teamLayer/role1001"));
    }

    [Fact]
    public void tappingAMembersSpineTakesItOutOfTheTeamAndBackToTheList()
    {
        openTeam();
        Assert.True(clickCellButton(1));
        Assert.True(player.waitUntil(() => serverTeam.Contains("\"classid\":1002")), errors);

        // Tapping the member's spine removes it; the server team empties, the spine goes, and 1002
        // is back at the head of the list.
        Assert.True(player.click(TEAM + "/teamLayer/role1002/role1002"));
        Assert.True(player.waitUntil(() => serverTeam.Contains("\"members\":[]")), errors);
        Assert.True(player.waitUntil(() => null == player.find(TEAM + "/teamLayer/role1002")));
        Assert.Equal(1002, cells()[0].getRole().classId);
        Assert.True(team.isEmpty);
        Assert.Equal("0", text(TEAM + "/Button/Text"));
    }

    [Fact]
    public void tappingAnExplorerShowsItsDetailsAndItsCards()
    {
        openTeam();
        // A tap on a cell opens ExplorerPanelInTeam with the name, description, size icons and the
        // explorer's cards in order.
        tap(cells()[0]);
        Assert.True(player.waitUntil(() => null != player.find("Canvas/ExplorerPanelInTeam/role")), errors);
        const string PANEL = "Canvas/ExplorerPanelInTeam";
        Assert.Equal("猎人莱恩", text(PANEL + "/name"));
        Assert.Equal("擅长在森林中追踪宝藏的猎人。", text(PANEL + "/description"));
        Assert.Equal(3, player.find(PANEL + "/rightInfoPanel/teamSizeIcons").transform.childCount);
        Transform cards = player.find(PANEL + "/cardsPanel/cards").transform;
        Assert.Equal(new[] { "钥匙", "炸弹" }, Enumerable.Range(0, cards.childCount).Select(i => cards.GetChild(i).Find("name").GetComponent<Text>().text));

        // a tap outside the panel's background closes it
        tap(player.find("Canvas/bar/PVE").GetComponent<RectTransform>());
        Assert.True(player.waitUntil(() => null == player.find(PANEL)));

        // adding from the details
        tap(cells()[1]);
        Assert.True(player.waitUntil(() => null != player.find(PANEL)));
        // addToTeam adds the explorer shown (1002) and closes the panel.
        Assert.True(player.click(PANEL + "/addToTeam"));
        Assert.True(player.waitUntil(() => serverTeam.Contains("\"classid\":1002")), errors);
        Assert.NotNull(player.find(TEAM + "/teamLayer/role1002"));
        Assert.True(player.waitUntil(() => null == player.find(PANEL)));

        // an explorer not owned has no details
        player.find(TEAM + "/scrollView").GetComponent<PELVABEX.ScrollRect>().scrollToOffset(new Vector2(0, 600));
        player.wait(0.2f);
        // An explorer not owned shows the tip in the team view instead of opening the panel.
        tap(cells().Last());
        Assert.Equal("尚未获得!", text(TEAM + "/tips/Text"));
        Assert.Null(player.find(PANEL));
    }

    [Fact]
    public void theCardsButtonShowsTheTeamsCardsWithTheirDescriptions()
    {
        openTeam();
        Assert.True(clickCellButton(0));
        // The second press adds 1002, since 1001 has left the list and 1002 is now cell 0.
        Assert.True(clickCellButton(0));
        Assert.Equal("4", text(TEAM + "/Button/Text"));
        Assert.True(player.click(TEAM + "/Button"));
        Assert.True(player.waitUntil(() => null != player.find(TEAM + "/cardsInTeam/ScrollGridView/content")), errors);
        player.wait(0.2f);
        List<CardCellInTeam> cards = player.find(TEAM + "/cardsInTeam/ScrollGridView/content").GetComponentsInChildren<CardCellInTeam>().OrderBy(c => c.index).ToList();
        Assert.Equal(new[] { "钥匙", "炸弹", "贪婪", "水囊" }, cards.Select(c => c.transform.Find("card/name").GetComponent<Text>().text));

        tap(cards[1]);
        // A tapped card shows its name, a newline, then its description.
        Assert.Equal("炸弹\n炸毁对手的一个宝箱。", text(TEAM + "/cardsInTeam/tips/Text"));

        // A tap on the info value, outside the cards view, closes it.
        tap(player.find(TEAM + "/infoValue").GetComponent<RectTransform>());
        Assert.True(player.waitUntil(() => null == player.find(TEAM + "/cardsInTeam")));
    }

    // the server refuses: the spine goes (add) or comes back (remove), and the team follows
    [Fact]
    public void aRefusedAddOrRemoveIsUndone()
    {
        openTeam();
        string tk = Director.Instance.Center.actor.token;
        // Added directly on the server, which the client does not see: body size 1 + 2 = 3 of 5.
        server.answer("/game/addTeamMember?classid=1002&tk=" + tk);   // the team changes elsewhere: 1 + 2 of 5
        server.answer("/game/addTeamMember?classid=1003&tk=" + tk);
        // Adding 1001 makes 3 + 3 = 6 > 5 on the server, so the refusal removes the spine and
        // leaves the client team empty.
        Assert.True(clickCellButton(0));                              // 1001 (3): full on the server
        Assert.True(player.waitUntil(() => null == player.find(TEAM + "/teamLayer/role1001")), errors);
        Assert.True(team.isEmpty);
        Assert.Equal(1001, cells()[0].getRole().classId);

        // The two removals at position 1 leave the server team empty, so the next add of 1002 is
        // accepted.
        server.answer("/game/removeTeamMember?position=1&tk=" + tk);
        server.answer("/game/removeTeamMember?position=1&tk=" + tk);
        Assert.True(clickCellButton(1));                              // 1002
        Assert.True(player.waitUntil(() => serverTeam.Contains("\"classid\":1002")), errors);
        // After this removal on the server, the client's removal of 1002 is refused, so its spine
        // and its member stay.
        server.answer("/game/removeTeamMember?position=1&tk=" + tk);  // no member left at position 1
        Assert.True(player.click(TEAM + "/teamLayer/role1002/role1002"));
        player.wait(0.5f);
        Assert.NotNull(player.find(TEAM + "/teamLayer/role1002"));
        Assert.NotNull(team.memberByClassId(1002));
    }

    // a new team from the server: the members gone, the new ones and the ones whose numbers changed
    [Fact]
    public void aTeamUpdateListsTheRemovedAddedAndChangedMembers()
    {
        login();
        player.wait(0.5f);
        Team old = new Team();
        foreach (int id in new[] { 1001, 1002, 1003 })
        {
            Explorer e = new Explorer(id);
            // Positions 1 to 3 follow the order of adding.
            e.position = old.teamMembers.Count + 1;
            old.addMember(e);
        }
        Team now = new Team();
        Explorer kept = new Explorer(1002) { position = 1, strength = 9 };
        Explorer same = new Explorer(1003) { position = 2 };
        Explorer joined = new Explorer(1004) { position = 3 };
        // Card 105 is given to both 1003s, so their cards start out equal.
        same.cards.Add(new Card(Card.ACTION.FIXED, 105));
        old.memberByClassId(1003).cards.Add(new Card(Card.ACTION.FIXED, 105));
        now.addMember(kept);
        now.addMember(same);
        now.addMember(joined);

        ArrayList sent = null;
        Director.Instance.Dispatcher.addEventListener(e => sent = e.userInfo, Event.EVENT.TEAM_UPDATE);
        // update returns true when there is something to report. Its TEAM_UPDATE event lists
        // removed (1001), added (1004) and changed members: only 1002, whose strength differs,
        // while 1003 is not listed.
        Assert.True(old.update(now));
        player.wait(0.1f);
        Assert.Equal(new[] { 1001 }, ((List<Explorer>)sent[0]).Select(e => e.classId));
        Assert.Equal(new[] { 1004 }, ((List<Explorer>)sent[1]).Select(e => e.classId));
        Assert.Equal(new[] { 1002 }, ((List<Explorer>)sent[2]).Select(e => e.classId));
        Assert.Equal(9, old.memberByClassId(1002).strength);
        Assert.Equal(3, old.size);                                     // one for each member
        // A second update with the same team returns false.
        Assert.False(old.update(now));

        // A new card on the incoming 1003 makes it changed; the old team's 1003 then holds cards
        // 105 and 110.
        now.memberByClassId(1003).cards.Add(new Card(Card.ACTION.FIXED, 110));
        Assert.True(old.update(now));
        player.wait(0.1f);
        Assert.Equal(new[] { 1003 }, ((List<Explorer>)sent[2]).Select(e => e.classId));
        Assert.Equal(new[] { 105, 110 }, old.memberByClassId(1003).cards.Select(c => c.iD));
    }
}
