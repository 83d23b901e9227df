/*
 * Tests the recharge shop by tapping it as a player would: a shared base class logs in, clears the
 * announcements, opens the shop from a top-bar currency and waits until offers are filled. The
 * helpers find an offer cell by name, buy it with a touch and the alert's confirm button, search
 * the UI tree for a message, and read a bar label. serverPlayer reaches the server's own record of
 * the logged-in player through reflection, so each purchase is checked on the server as well as in
 * the bar. One subclass runs on the default platform and the other on "IPhonePlayer" for App Store
 * offers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The recharge shop opened from the resource bar, driven as a player taps it.
public abstract class ShopTest : GameTest
{
    /// <summary>
    /// The platform goes to GameTest; the subclasses pass null and "IPhonePlayer".
    /// </summary>
    protected ShopTest(string platform) : base(platform) { }

    protected RechargePanel openShop(string currency)
    {
        login();
        // Waits up to 5 seconds for NoticeView; if it comes, it is closed so it does not cover the
        // top bar. If not, the test goes on.
        if (player.waitUntil(() => null != player.find("Canvas/NoticeView"), 5))    // the announcements are closed first
        {
            player.wait(0.1f);
            player.click("Canvas/NoticeView/closed");
        }
        Assert.True(player.click("Canvas/topBar/" + currency));
        // The shop counts as open only when the pack title has non-empty text and a RechargeCell
        // holds an item. The ?. operators cover parts not built yet.
        Assert.True(player.waitUntil(() => "" != (player.find("Canvas/RechargePanel/PackPanel/title")?.GetComponent<Text>().text ?? "")
            && null != player.find("Canvas/RechargePanel").GetComponentInChildren<RechargeCell>()?.item));
        return player.find("Canvas/RechargePanel").GetComponent<RechargePanel>();
    }

    protected RechargeCell cell(string name, float seconds = 10)
    {
        RechargeCell found = null;
        // Polls for up to `seconds` for the cell whose item has this name; found keeps the last
        // search, so a timeout returns null.
        player.waitUntil(() => null != (found = Array.Find(player.find("Canvas/RechargePanel").GetComponentsInChildren<RechargeCell>(),
            c => null != c.item && c.item.name == name)), seconds);
        return found;
    }

    // a cell is tapped (the scroll view's touch), then the alert's buy button
    protected void buy(string name)
    {
        // The cell is pressed and released at its screen position with a 0.1-second pause each, so
        // the scroll view sees a tap. btn-1 then confirms in the alert.
        Vector2 p = player.screenPosition(cell(name).gameObject);
        EngineHost.touchDown(p);
        player.wait(0.1f);
        EngineHost.touchUp(p);
        player.wait(0.1f);
        Assert.True(player.click("Canvas/RechargePanel/alertView/buttonsPanel/btn-1"));
    }

    protected bool shows(string text)
    {
        // Matches the serialized UI tree against the text wrapped as ("..."): text x is found as
        // ("x"). Gives up after 5 seconds.
        return player.waitUntil(() => player.tree().Contains("(\"" + text + "\")"), 5);
    }

    protected string bar(string currency)
    {
        return player.find("Canvas/topBar/" + currency + "/Text").GetComponent<Text>().text;
    }

    protected GameServer.PlayerState serverPlayer()
    {
        // Server keeps players in a private byToken dictionary; it is read by reflection and
        // indexed with the client's token. It throws if that token is unknown.
        var byToken = (Dictionary<string, GameServer.PlayerState>)typeof(GameServer.Server)
            .GetField("byToken", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
        return byToken[Director.Instance.Center.actor.token];
    }
}

// Offers, buying with game money, gift packs.
public class RechargeTests : ShopTest
{
    /// <summary>
    /// Default platform.
    /// </summary>
    public RechargeTests() : base(null) { }

    [Fact]
    public void theBarOpensTheOffersScrolledToTheTappedCurrencyAndClosedClosesThem()
    {
        RechargePanel panel = openShop("Gas");
        Assert.Equal(new[] { "1000妖币", "5500妖币", "50妖气", "300妖气" },
            Director.Instance.Center.recharge.copyInfos.ConvertAll(i => i.name).ToArray());
        // scrolled to the first gas offer (index 2: the second row), also when opened again
        Assert.Equal(10 + 331 + 30, panel.scrollView.scroll.offset.y);
        // Closing and reopening from the Gas button must land at the same offset again, so the
        // offset is set on each opening.
        Assert.True(player.click("Canvas/RechargePanel/closed"));
        player.wait(0.1f);
        Assert.Null(player.find("Canvas/RechargePanel"));
        Assert.True(player.click("Canvas/topBar/Gas"));
        player.wait(0.5f);
        Assert.Equal(10 + 331 + 30, player.find("Canvas/RechargePanel").GetComponent<RechargePanel>().scrollView.scroll.offset.y);
    }

    [Fact]
    public void buyingGasWithCoinsMovesTheMoneyOnTheServerAndInTheBar()
    {
        openShop("Coin");
        // The trade is traced through both currencies: gas 100 → 150 and coin 500 → 300, in the
        // bar and in the server's record. The alert closes on success.
        buy("50妖气");
        Assert.True(shows("购买成功"));
        Assert.True(player.waitUntil(() => "150" == bar("Gas") && "300" == bar("Coin")));
        Assert.Equal(150, serverPlayer().gas);
        Assert.Equal(300, serverPlayer().coin);
        Assert.Null(player.find("Canvas/RechargePanel/alertView"));
    }

    [Fact]
    public void tooLittleMoneyIsRefusedByTheGameAndByTheServer()
    {
        openShop("Coin");
        buy("300妖气");                                       // 800 coins, 500 owned
        Assert.True(shows("钱不够"));
        // After the refusal the confirm button stays usable, so the same alert can retry.
        Assert.True(player.find("Canvas/RechargePanel/alertView/buttonsPanel/btn-1").GetComponent<Button>().interactable);

        Director.Instance.Center.actor.updateMoney(Actor.MONEY.COIN, 5000);   // the game believes it has more than the server
        // The retry passes the client check but the server refuses, so the server's coin 500 and
        // gas 100 are unchanged.
        Assert.True(player.click("Canvas/RechargePanel/alertView/buttonsPanel/btn-1"));
        Assert.True(shows("购买失败"));
        Assert.True(player.find("Canvas/RechargePanel/alertView/buttonsPanel/btn-1").GetComponent<Button>().interactable);
        Assert.Equal(500, serverPlayer().coin);
        Assert.Equal(100, serverPlayer().gas);

        Director.Instance.Center.actor.updateMoney(Actor.MONEY.GAS, 10);      // the pack costs 50 gas
        // The pack is checked on the client too: with 10 gas it shows the refusal, and the server
        // records no bundle.
        Assert.True(player.click("Canvas/RechargePanel/PackPanel/Button"));
        Assert.True(shows("钱不够!"));
        Assert.Empty(serverPlayer().bundlesBought);
    }

    [Fact]
    public void aPackIsBoughtAndTheMonthlyCardPaysOnTheNextDay()
    {
        openShop("Coin");
        Assert.Equal("新手礼包", player.find("Canvas/RechargePanel/PackPanel/title").GetComponent<Text>().text);
        Assert.True(player.click("Canvas/RechargePanel/PackPanel/Button"));
        Assert.True(shows("购买成功"));
        Assert.Null(player.find("Canvas/RechargePanel/PackPanel"));
        // 50 gas paid, 300 coins and 10 money gained
        Assert.True(player.waitUntil(() => "50" == bar("Gas") && "800" == bar("Coin") && "10" == bar("Pelvabex")));
        Assert.Equal(new[] { 50, 800, 10 }, new[] { serverPlayer().gas, serverPlayer().coin, serverPlayer().money });

        // the monthly card is offered next
        serverPlayer().money = 100;
        Director.Instance.Center.actor.updateMoney(Actor.MONEY.PELVABEX, 100);
        Assert.True(player.click("Canvas/RechargePanel/closed"));
        player.wait(0.1f);
        Assert.True(player.click("Canvas/topBar/Coin"));
        Assert.True(player.waitUntil(() => "月卡" == player.find("Canvas/RechargePanel/PackPanel/title")?.GetComponent<Text>().text));
        Assert.True(player.click("Canvas/RechargePanel/PackPanel/Button"));
        Assert.True(player.waitUntil(() => null == player.find("Canvas/RechargePanel/PackPanel")));
        Assert.Equal(60, serverPlayer().money);

        // a day later the card's reward floats up at the start of the main scene
        serverPlayer().cardLastDay = DateTime.UtcNow.Date.AddDays(-1);
        player.quit();
        new Host.UnityPlayer(dataPath);
        newDirector();
        login();
        Assert.True(player.waitUntil(() => null != player.find("Canvas/IconAndNumber")));
        // The payout is 20: 60 + 20 = 80 on the server, which keeps 28 card days after it.
        Assert.Equal("x20", player.find("Canvas/IconAndNumber/Text").GetComponent<Text>().text);
        Assert.Equal(80, serverPlayer().money);
        Assert.Equal(28, serverPlayer().cardDays);
    }

    [Fact]
    public void theOfferListFollowsTheServerAndIsSortedByPrice()
    {
        login();
        Recharge recharge = Director.Instance.Center.recharge;
        // Builds one offer in the shape of the server's reply, with the given id, currency type
        // and price.
        Func<int, string, int, Dictionary<string, object>> offer = (id, type, price) => new Dictionary<string, object> {
            { "goods_id", id }, { "goods_appleid", "" }, { "name", "o" + id }, { "icon", "" }, { "type", type },
            { "price", price }, { "currency_type", "COIN" }, { "given", 0 } };
        Event update = null;
        // Keeps the last RECHARGE_UPDATE event, whose userInfo lists removed, changed and added
        // offers in that order.
        Director.Instance.Dispatcher.addEventListener(e => update = e, Event.EVENT.RECHARGE_UPDATE);

        recharge.updateInfosFromServer(new Dictionary<string, object> { { "goods", new List<object> {
            offer(1, "GAS", 30), offer(2, "GAS", 10), offer(3, "MONEY", 5), offer(4, "COIN", 20), offer(5, "GAS", 10) } } });
        // Compared with the first list, 1 is gone, 3's price goes from 5 to 50, 6 is new, and 2, 4
        // and 5 are unchanged.
        recharge.updateInfosFromServer(new Dictionary<string, object> { { "goods", new List<object> {
            offer(2, "GAS", 10), offer(3, "MONEY", 50), offer(4, "COIN", 20), offer(5, "GAS", 10), offer(6, "COIN", 1) } } });
        // The event is checked after a short wait, so it is not assumed to arrive during the call.
        player.wait(0.1f);
        // deleted, changed, new
        Assert.Equal(new[] { 1 }, ((List<RechargeInfo>)update.userInfo[0]).ConvertAll(i => i.iD));
        Assert.Equal(new[] { 3 }, ((List<RechargeInfo>)update.userInfo[1]).ConvertAll(i => i.iD));
        Assert.Equal(new[] { 6 }, ((List<RechargeInfo>)update.userInfo[2]).ConvertAll(i => i.iD));

        // coins, gas, money; the cheapest first, then by id
        RechargePanel panel = RechargePanel.create(player.find("Canvas").transform, 0);
        EngineHost.frame();
        // The panel's private offer list is read by reflection after one frame. The two GAS offers
        // priced 10, 2 and 5, are ordered by id.
        var infos = (List<RechargeInfo>)typeof(RechargePanel).GetField("infos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        Assert.Equal(new[] { 6, 4, 2, 5, 3 }, infos.ConvertAll(i => i.iD));
    }
}

// On iPhone the money offers are App Store products, bought through the billing stand-in.
public class RechargeAppStoreTests : ShopTest
{
    /// <summary>
    /// Runs the shop as on an iPhone.
    /// </summary>
    public RechargeAppStoreTests() : base("IPhonePlayer") { }

    [Fact]
    public void anAppStoreOfferNeedsGameCenterEndsUnpaidAndIsCreditedOnlyWhenPaid()
    {
        RechargePanel panel = openShop("Pelvabex");
        string product = "com.pelvabex.money60";    // the billing stand-in's title: the product's id
        // the App Store offers come last: the player scrolls down to them
        Assert.True(player.waitUntil(() => {
            // The predicate scrolls to cell index 5 on each poll and checks once with 0 seconds,
            // so the outer waitUntil does the waiting.
            panel.scrollView.scrollToCellAtIndex(5, PELVABEX.ScrollGridView.SCROLL_POSITION.TOP);
            return null != cell(product, 0);
        }));
        buy(product);
        Assert.True(shows("稍后重试!"));                          // Game Center sign-in refused

        // With Game Center bound, the retry reaches the purchase, which ends unpaid: no money and
        // no order is left on the server.
        Director.Instance.Center.actor.bindPlatform = Actor.PLATFORM.GAMECENTER;
        Assert.True(player.click("Canvas/RechargePanel/alertView/buttonsPanel/btn-1"));
        Assert.True(shows("购买失败"));
        Assert.Equal(0, serverPlayer().money);
        Assert.Empty(serverPlayer().shopOrders);               // the order was confirmed unpaid

        // testPaid is a static on UnityPurchasing, so the finally resets it and receiptsVerified
        // even if an assert fails; otherwise later tests would see paid purchases.
        UnityPurchasing.testPaid = server.receiptsVerified = true;
        try
        {
            Assert.True(player.click("Canvas/RechargePanel/alertView/buttonsPanel/btn-1"));
            Assert.True(shows("购买成功"));
            Assert.True(player.waitUntil(() => "60" == bar("Pelvabex")));
            Assert.Equal(60, serverPlayer().money);
        }
        finally
        {
            UnityPurchasing.testPaid = server.receiptsVerified = false;
        }
    }
}
