using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The card battle over the TCP link against the server stand-in's opponent.
public class BattleTests : GameTest, System.IDisposable
{
    public BattleTests()
    {
        // Ten seconds is short enough that the game-over test sees the end inside its 20 s wait.
        server.battleSeconds = 10;
        // With a single card id in the deck, the dealt slots in either hand are bombs, so the
        // drags below can play hand("DeckOwner")[1] as a bomb.
        server.battleCards = new[] { 109 };   // every card dealt is a bomb
    }

    // the link's threads end with the test
    void System.IDisposable.Dispose()
    {
        Director.Instance.shutDownSocket();
        // The socket goes down first, then the inherited Dispose runs.
        Dispose();
    }

    /// <summary>
    /// Looked up on each use through Director, so it follows whatever battle the center holds after
    /// a scene change.
    /// </summary>
    Battle battle { get { return Director.Instance.Center.battle; } }


    bool waitFor(System.Func<bool> condition, float seconds = 10)
    {
        // Returns false on timeout rather than throwing, so every caller wraps it in Assert.True
        // with errors as the failure message.
        return player.waitUntil(condition, seconds);
    }

    void inBattle()
    {
        // The scene can load before the battle reports itself started, so both are polled
        // together, with 15 s instead of the default 10.
        Assert.True(waitFor(() => inScene<BattleSceneController>() && battle.isInBattle(), 15), errors);
    }

    // logs in with explorer 1001 in the team
    void loginWithTeam()
    {
        login();
        Actor actor = Director.Instance.Center.actor;
        server.answer("/game/addTeamMember?tk=" + actor.token + "&classid=1001");
        actor.updateCahce();
        Assert.True(waitFor(() => !actor.team.isEmpty), errors);
    }

    // the PVP tab's button starts the battle
    void startPVP()
    {
        loginWithTeam();
        Assert.True(player.click("Canvas/bar/PVP"));
        // The icon exists only once the PVP tab has loaded, so the click itself is retried inside
        // waitFor until it succeeds.
        Assert.True(waitFor(() => player.click("Canvas/contents/content/pvp/PVPView/icon")), errors);
        inBattle();
    }

    List<GameObject> hand(string deck)
    {
        Transform panel = player.find("Canvas/" + deck + "/CardPanel").transform;
        // Children are taken by index, and only those active in the hierarchy count, so hidden
        // slots in the panel are not counted as cards.
        return Enumerable.Range(0, panel.childCount).Select(i => panel.GetChild(i).gameObject).Where(c => c.activeInHierarchy).ToList();
    }

    int boxes(string side)
    {
        // Counts boxes whose own object is active (activeSelf), under one side's explorers.
        return player.find("Canvas/ExplorersPanel/" + side).GetComponentsInChildren<TreasureBox>().Count(b => b.gameObject.activeSelf);
    }

    /// <summary>
    /// The hand's cooldown shows as the "mark" child of the owner's deck being active.
    /// </summary>
    bool coolingDown { get { return player.find("Canvas/DeckOwner").transform.Find("mark").gameObject.activeSelf; } }


    void touch(GameObject target)
    {
        // With zero steps the move loop never runs, so this is a down and up at the same point: a
        // tap.
        drag(target, player.screenPosition(target), 0);
    }

    void drag(GameObject from, Vector2 to, int steps = 5)
    {
        Vector2 p = player.screenPosition(from);
        EngineHost.touchDown(p);
        player.wait(0.1f);
        // Each step moves a fraction i/steps of the way. For example, with 5 steps from (100,100)
        // to (100,600), the moves land at y 200, 300, 400, 500 and 600, with 0.1 s between them so
        // the engine sees each frame.
        for (int i = 1; i <= steps; i++)
        {
            EngineHost.touchMove(Vector2.Lerp(p, to, i / (float)steps));
            player.wait(0.1f);
        }
        EngineHost.touchUp(to);
        player.wait(0.1f);
    }

    [Fact]
    public void thePVPButtonStartsABattleWithBothTeamsAndHands()
    {
        startPVP();
        Assert.NotNull(player.find("Canvas/ExplorersPanel/embattleOwner/explorer11"));   // the team
        Assert.Equal(3, player.find("Canvas/ExplorersPanel/embattleEnemy").GetComponentsInChildren<ExplorerSprite>().Length);
        Assert.Equal(3, hand("DeckOwner").Count);   // two cards and the free card
        Assert.Equal(3, hand("DeckEnemy").Count);
        Assert.True(hand("DeckEnemy").All(c => c.GetComponent<CardSprite>().isCardBack()));
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void tappingAnExplorerOpensABoxWithScoreAndACard()
    {
        startPVP();
        // A tap on the player's own explorer starts exploring; the box appears first, then
        // resolves into a point of score and a fourth card.
        touch(player.find("explorer11"));
        Assert.True(waitFor(() => boxes("embattleOwner") == 1), errors);
        Assert.True(waitFor(() => text("Canvas/Score/onwer/Text") == "1" && hand("DeckOwner").Count == 4 && boxes("embattleOwner") == 0), errors);
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void aCardPlayedOnTheEnemyRunsItsEffectAnInvalidOneReturnsAndASlidOneIsDiscarded()
    {
        startPVP();
        Assert.True(waitFor(() => boxes("embattleEnemy") == 1), errors);   // the opponent explores with explorer 21
        // The card is dropped on the screen position of the enemy explorer that holds the box.
        drag(hand("DeckOwner")[1], player.screenPosition(player.find("explorer21")));
        Assert.True(waitFor(() => boxes("embattleEnemy") == 0 && hand("DeckOwner").Count == 2), errors);   // the bomb blew the box up
        Assert.True(coolingDown);   // the hand cools down

        // The wait lets the cooldown asserted just above pass before the next card is dragged.
        player.wait(1.5f);
        drag(hand("DeckOwner")[1], player.screenPosition(player.find("explorer22")));   // no box there: the server returns the card
        Assert.True(waitFor(() => hand("DeckOwner").Count == 2 && !coolingDown), errors);

        player.wait(1.5f);
        GameObject card = hand("DeckOwner")[1];
        // Dragged 200 px down from its own position, onto no explorer, so it is discarded and the
        // hand goes from 2 to 1.
        drag(card, player.screenPosition(card) + new Vector2(0, -200));
        Assert.True(waitFor(() => hand("DeckOwner").Count == 1), errors);
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void theWeatherChangeShows()
    {
        startPVP();
        Assert.True(waitFor(() => text("Canvas/WeatherTips/normal") == "大雨" && null != player.find("Canvas/Rain")), errors);
        Assert.Equal(2, battle.weatherId);
    }

    [Fact]
    public void theGameEndsWithRewardsAndTheButtonReturnsToTheMainScene()
    {
        startPVP();
        // The coin count is taken before the game ends, so the reward is checked as a difference
        // of 5.
        int coin = Director.Instance.Center.actor.money(Actor.MONEY.COIN);
        // The button is polled for interactable as well as the panel for existence; 20 s covers
        // the 10 s battle set in the constructor.
        Assert.True(waitFor(() => null != player.find("Canvas/GameOverPanel") && player.find("Canvas/GameOverPanel/Button").GetComponent<Button>().interactable, 20), errors);
        Assert.NotNull(player.find("Canvas/GameOverPanel/failNode"));   // the opponent's box scored
        Assert.Single(player.find("Canvas/GameOverPanel/rewards/content").GetComponentsInChildren<MaterialsCell>());
        Assert.Equal(coin + 5, Director.Instance.Center.actor.money(Actor.MONEY.COIN));

        Assert.True(player.click("Canvas/GameOverPanel/Button"));
        Assert.True(waitFor(() => inScene<NewMainSceneController>()), errors);
        Assert.False(battle.isInBattle());
        // timerNames reads the timer manager's private table, so this checks the timer is
        // registered by name after the battle.
        Assert.Contains("heartTicker", timerNames());   // the HTTP heartbeat runs again
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void aBattleRoomOfTheDungeonIsWonAndItsRewardsAreThereBack()
    {
        loginWithTeam();
        string town = "Canvas/contents/content/pve/PVEView/pageView/content/chapter1/TownPanel/townIcon";
        Assert.True(waitFor(() => player.click(town)), errors);
        // Both the story bar and room "0,2" must exist before the story is dismissed and the room
        // is touched.
        Assert.True(waitFor(() => null != player.find("Canvas/StoryView/bar") && null != player.find("0,2")), errors);
        Assert.True(player.touch("Canvas/StoryView/bar"));
        Assert.True(waitFor(() => null == player.find("StoryView")), errors);
        Assert.True(player.touch("0,2"));
        string card = "Canvas/roomView/RoomDetailPanel/RoomPoker/";
        Assert.True(waitFor(() => null != player.find(card + "selection-2")), errors);
        // Goes to selection-2 when its text matches, otherwise to selection-1, so the battle
        // choice is picked whichever slot it lands in.
        Assert.True(player.click(text(card + "selection-2/Text") == "抢夺货物" ? card + "selection-2" : card + "selection-1"));
        inBattle();

        Assert.True(waitFor(() => boxes("embattleEnemy") == 1), errors);
        drag(hand("DeckOwner")[1], player.screenPosition(player.find("explorer21")));   // a bomb on the opponent's box
        // After the bomb removes the opponent's box, the player's own explore scores, which wins
        // the battle.
        touch(player.find("explorer11"));
        Assert.True(waitFor(() => null != player.find("Canvas/GameOverPanel/winNode") && player.find("Canvas/GameOverPanel/Button").GetComponent<Button>().interactable, 20), errors);
        Assert.Equal(2, player.find("Canvas/GameOverPanel/rewards/content").GetComponentsInChildren<MaterialsCell>().Length);
        Assert.Equal(1, account.battlesWon);   // the battle achievements count it
        Assert.True(player.click("Canvas/GameOverPanel/Button"));
        Assert.True(waitFor(() => inScene<PveScene>()), errors);
        // Gives the dungeon scene a second to refresh its resources before they are read.
        player.wait(1);
        Assert.Equal(6, Director.Instance.Center.pve.resouces.Find(g => g.classId == 100001).total);   // 4 and the 2 won
        Assert.True(Director.Instance.Center.pve.roomAt(0, 2).isFinish);
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void aLostLinkShowsTheAlertAndLeavesTheBattle()
    {
        startPVP();
        server.stop();
        Assert.True(waitFor(() => null != player.find("Canvas/alertView"), 20), errors);
        Assert.Equal("发现网络异常！", text("Canvas/alertView/content"));
        player.wait(0.1f);
        Assert.True(player.click("Canvas/alertView/buttonsPanel/btn-1"));
        Assert.True(waitFor(() => inScene<NewMainSceneController>()), errors);
    }

    [Fact]
    public void aDroppedLinkConnectsAgainEachTimeAndSendsTheFailedRequest()
    {
        // Thirty seconds, so three drop-and-reconnect rounds fit inside one battle.
        server.battleSeconds = 30;
        startPVP();
        int alive = 0;
        // Counts heartbeat events, so each round can wait for a fresh one.
        Director.Instance.Dispatcher.addEventListeners(e => alive++, Event.EVENT.SOCKET_KEEP_ALIVE);
        for (int i = 0; i < 3; i++)   // as many drops as the tries to connect again
        {
            int heard = alive;
            // The count is compared with its value at the round's start, so the drop comes just
            // after a new heartbeat and its own box has resolved.
            Assert.True(waitFor(() => boxes("embattleOwner") == 0 && alive > heard), errors);   // just after a heartbeat
            server.stop();
            server.start();   // on the same ports: the game's link is gone
            touch(player.find("explorer11"));   // lost on the old link
            touch(player.find("explorer11"));   // its send fails: the link connects again and sends it
            Assert.True(waitFor(() => boxes("embattleOwner") == 1), errors);
        }
    }

    [Fact]
    public void aRefusedLinkTellsTheBattleTheServerIsNotAvailable()
    {
        loginWithTeam();
        // Port 0 lets the OS pick a free port. It is read, then the listener stops, so connecting
        // there is refused.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        // Set before the PVP click, so the battle link connects to the dead port.
        AppConfig.serverPort = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();   // nothing listens there
        bool notAvailable = false;
        Director.Instance.Dispatcher.addEventListeners(e => notAvailable = true, Event.EVENT.GAME_NOT_AVAILABLE);
        Assert.True(player.click("Canvas/bar/PVP"));
        Assert.True(waitFor(() => player.click("Canvas/contents/content/pvp/PVPView/icon")), errors);
        Assert.True(waitFor(() => notAvailable), errors);
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    // a server message: its code and int fields
    static ByteArray message(params int[] fields)
    {
        // Writes each int in order. For example, message(23115, 2, 1, 3000) writes the code 23115,
        // then 2, 1 and 3000.
        ByteArray data = new ByteArray();
        foreach (int f in fields)
            data.writeInt(f);
        return data;
    }

    [Fact]
    public void anEffectRunsAfterTheEventsOfTheEffectBeforeIt()
    {
        startPVP();
        ReadSteamHandler.handleReceiveDataFromServer(message(23000, 2, 2, 106, 99, 0));   // the opponent plays a freeze card
        // The effect for the freeze card arrives right behind the card itself, before the card's
        // own events have run.
        ReadSteamHandler.handleReceiveDataFromServer(message(23115, 2, 1, 3000));   // and its effect comes at once
        ReadSteamHandler.handleReceiveDataFromServer(message(23000, 1, 2, 113, 98, 0));   // the player's lightning rod on the enemy's explorer 21
        ReadSteamHandler.handleReceiveDataFromServer(message(23123, 1, 2, 1, 3000));
        player.wait(0.5f);
        // Null means the card is no longer in that seat's hand.
        Assert.Null(battle.findTheNeedCardItem(2, 106));   // the effect found the played card
        Assert.Null(battle.findTheNeedCardItem(1, 113));   // the rod's effect found the player's card
        Assert.Equal(2, hand("DeckEnemy").Count);
        Assert.NotNull(player.find("Canvas/Card(Clone)"));   // shown beside the enemy's deck
        // Every explorer of seat 1 is frozen by the opponent's card.
        Assert.All(battle.getPlayerBySeatID(1).roles, r => Assert.Equal(Explorer.STATUS.FROZEN, r.status));
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void aNailAndABustFromTheServerShowOnTheBoard()
    {
        startPVP();
        ReadSteamHandler.handleReceiveDataFromServer(message(23217, 1, 2, 1));   // the player nails the box of explorer 21
        Assert.True(waitFor(() => null != player.find("Canvas/nailNode"), 2), errors);
        ByteArray bust = message(22005, 2, 2);   // the opponent's box at explorer 22 bursts: poker, ms, bust point, score
        // After the code and two ints come the string and three ints. So "5 " is the poker, 5000
        // the ms, 22 the bust point and 3 the score, which the enemy score text then shows.
        bust.writeString("5 ");
        foreach (int f in new[] { 5000, 22, 3 })
            bust.writeInt(f);
        ReadSteamHandler.handleReceiveDataFromServer(bust);
        Assert.True(waitFor(() => null != player.find("Canvas/InBattlePanel2") && text("Canvas/Score/enemy/Text") == "3"), errors);
        Assert.Equal("爆掉", text("Canvas/InBattlePanel2/Text"));
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void handsKeepEachHiddenCardAndAFullDeckTakesNoMore()
    {
        startPVP();
        Player enemy = battle.getPlayerBySeatID(2);
        Assert.Equal(3, enemy.cards.Select(c => c.serialNo).Distinct().Count());   // hidden cards have their own serials
        // Serial 77 is new, so it is added; the next card has a different id but the same serial,
        // and is refused.
        Assert.True(enemy.addCard(new Card(77, 109)));
        Assert.False(enemy.addCard(new Card(77, 110)));   // a serial it has
        // autoRemoved takes the drawn card out of the hand, which the next line checks.
        Card drawn = enemy.randomGetACard(autoRemoved: true);
        Assert.DoesNotContain(drawn, enemy.cards);

        DeckLayer deck = player.find("Canvas/DeckOwner").GetComponent<DeckLayer>();
        deck.addCard(new Card(-1, 109));
        deck.addCard(new Card(-1, 109));   // the free slot and four more: full
        deck.addItem(new Item(new Card(-1, 109)));
        player.wait(0.5f);
        // Three cards plus the two addCard calls make five; the addItem on the full deck added
        // nothing.
        Assert.Equal(5, hand("DeckOwner").Count);
        // Removing the free card leaves four. The addItem and heist that follow find no place, so
        // the count stays at four.
        deck.remove(battle.getPlayerBySeatID(actor.seatID).cards.Find(c => c.isFreeCard), false);
        deck.addItem(new Item(new Card(-1, 109)));   // the free slot is empty, the others full: no place for it
        deck.heist(new Item(new Card(-1, 109)));
        player.wait(0.5f);
        Assert.Equal(4, hand("DeckOwner").Count);
        // Two ids made back to back must differ.
        Assert.NotEqual(Tools.createUniqueIdByTime(), Tools.createUniqueIdByTime());   // boxes made at once differ
        Assert.True(EngineHost.errors.Count == 0, errors);
    }

    [Fact]
    public void theLinkReadsMessagesInTheServersFieldOrder()
    {
        login();
        // Seat 1 is the player, so the game info's other player is seat 2.
        Director.Instance.Center.actor.seatID = 1;
        List<Event> heard = new List<Event>();
        // Events are recorded in the order heard: heard[0] is the game info and heard[1] the
        // effect from the wand message.
        Director.Instance.Dispatcher.addEventListeners(heard.Add, Event.EVENT.GET_GAME_INFO, Event.EVENT.EFFECT);
        ByteArray info = message(21005, 60, 60, 1000, 0, 0, 1, 101, 1, 1, 5, 102, 1);
        info.writeInt(2); info.writeInt(-1); info.writeInt(0); info.writeInt(1); info.writeString("x");
        foreach (int f in new[] { 0, 0, 3, 2, 1001, 1 })   // three hidden cards, two explorers: one with box "3", one without
            info.writeInt(f);
        // The box string "3 " reads back as pokerNumber "3", while the blank "  " below leaves the
        // second explorer with no box.
        info.writeString("3 ");
        foreach (int f in new[] { 2000, 1002, 1 })
            info.writeInt(f);
        info.writeString("  ");
        info.writeInt(0);
        ReadSteamHandler.handleReceiveDataFromServer(info);
        ReadSteamHandler.handleReceiveDataFromServer(message(23129, 2, 2, 1, 0, 116));   // the opponent's wand gives no card
        player.wait(0.1f);

        Assert.Equal(new List<int> { 101 }, heard[0].userInfo[5]);
        Player other = ((ArrayList)heard[0].userInfo[7])[0] as Player;
        Assert.Equal(3, other.cards.Count);
        Assert.Equal(new[] { 21, 22 }, other.roles.Select(r => r.position));
        Assert.Equal("3", other.roles[0].currentBox.pokerNumber);
        Assert.False(other.roles[1].hasTreasureBox());
        // Serial 0 in the effect's card is how "no card" comes through.
        Assert.Equal(0, (((EffectContext)heard[1].userInfo[0]).userInfo[1] as Card).serialNo);
    }

    [Fact]
    public void clientFramesAreSignedAndServerFramesSplitByLength()
    {
        ByteArray data = message(13000, 2);
        data.writeString("tk");
        byte[] bytes = data.toBytes();
        // The first four bytes hold the frame's total length.
        Assert.Equal(bytes.Length, System.BitConverter.ToInt32(bytes, 0));
        // The signed body runs from after the length up to the last 16 bytes, with a fixed suffix
        // appended before hashing.
        byte[] salted = bytes.Skip(4).Take(bytes.Length - 20).Concat(System.Text.Encoding.UTF8.GetBytes("pelvabex")).ToArray();
        string md5 = System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(salted)).ToLower();
        // The frame ends with the second half, 16 hex characters, of the body's MD5 hex digest.
        Assert.Equal(md5.Substring(16), System.Text.Encoding.ASCII.GetString(bytes, bytes.Length - 16, 16));

        // Three frames as ints: 8 then 33000, 12 then 21001 and 2, and 8 then 20002, each led by
        // its byte length. The stream is 28 bytes in all.
        byte[] stream = new[] { 8, 33000, 12, 21001, 2, 8, 20002 }.SelectMany(System.BitConverter.GetBytes).ToArray();
        ByteArray received = new ByteArray();
        List<int> codes = new List<int>();
        // Cutting the last two bytes leaves the first two frames whole and the third incomplete,
        // so only two codes come out.
        received.appendBytes(stream, stream.Length - 2);   // the last frame is cut
        received.enumerator(p => { if (p != null) codes.Add(p.readInt()); });
        Assert.Equal(new List<int> { 33000, 21001 }, codes);
        // The two missing bytes complete the third frame, and its code is read on the next pass.
        received.appendBytes(stream.Skip(stream.Length - 2).ToArray(), 2);
        received.enumerator(p => { if (p != null) codes.Add(p.readInt()); });
        Assert.Equal(20002, codes.Last());
    }

    static List<string> timerNames()
    {
        // Reads the private timers dictionary of the TimerManager singleton by reflection; its
        // keys are the timer names.
        var timers = typeof(PELVABEX.TimerManager).GetField("timers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(PELVABEX.TimerManager.Instance) as IDictionary;
        return timers.Keys.Cast<string>().ToList();
    }
}
