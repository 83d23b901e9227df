/*
 * Covers the login path from the outside. It checks reaching the main scene and keeping the same
 * account across a restart on one device, the login queue notice, and how request URLs are signed.
 * It also checks how answers are split into a code and JSON, a fresh login and replay when the
 * server no longer knows the token, and the update alert shown for a newer version.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests : GameTest
{
    [Fact]
    public void loginReachesTheMainSceneAndTheSameDeviceKeepsItsAccount()
    {
        login();
        Assert.Empty(EngineHost.errors);
        // The account id is stored in PlayerPrefs under loginUserName; after a restart with the
        // same data folder, login comes back to that account.
        string wawid = PlayerPrefs.GetString(AppConfig.loginUserName);
        Assert.False(string.IsNullOrEmpty(wawid));

        player.quit();
        new Host.UnityPlayer(dataPath);
        newDirector();
        login();
        Assert.Equal(wawid, Director.Instance.Center.actor.pelvabexId);
    }

    [Fact]
    public void aLoginQueueShowsThePeopleAhead()
    {
        // With three people queued, the notice reports three ahead.
        server.loginQueue = 3;
        player.start();
        Assert.True(player.waitUntil(() => null != player.find("notice")));
        Assert.Contains("前方还有3人", player.find("notice").GetComponent<Text>().text);
    }

    [Fact]
    public void requestsAreSignedWithTheSaltedMd5()
    {
        string url = HttpRequestOrder.create(HttpRequestOrder.REQUEST.LOGIN, "10001").requestUrl;
        // The URL is the query plus ts and a 16-hex-digit ck, and ck must equal signature() of the
        // part before "&ck".
        Match m = Regex.Match(url, "^user/login\\?(u=10001&ts=\\d+)&ck=([0-9a-f]{16})$");
        Assert.True(m.Success, url);
        Assert.Equal(signature(m.Groups[1].Value), m.Groups[2].Value);
    }

    static string signature(string content)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(content + AppConfig.tranformCode));
        // MD5 of the content with tranformCode appended, written as 32 lower-case hex digits, of
        // which the last 16 are kept.
        return System.Convert.ToHexString(hash).ToLower().Substring(16);
    }

    [Fact]
    public void answersAreReadAsCodeAndJson()
    {
        HttpRequestOrder ok = HttpRequestOrder.create(HttpRequestOrder.REQUEST.LOGIN, "1");
        int code = 0;
        // An answer is a status code, a colon and then JSON: 200 fills code and jsonRespone, while
        // 403 keeps the raw JSON text as errorDescription.
        ok.handleHttpResponse("200:{\"token\":\"a:b\"}", ref code);
        Assert.Equal(200, code);
        Assert.Equal("a:b", ok.jsonRespone["token"]);

        HttpRequestOrder queued = HttpRequestOrder.create(HttpRequestOrder.REQUEST.LOGIN, "1");
        queued.handleHttpResponse("403:{\"people_ahead\":3}", ref code);
        Assert.Equal(403, queued.errorCode);
        Assert.Equal("{\"people_ahead\":3}", queued.errorDescription);
    }

    [Fact]
    public void anUnknownTokenLogsInAgainAndReplaysTheRequest()
    {
        login();
        Actor actor = Director.Instance.Center.actor;
        string oldToken = actor.token;
        server.answer("/user/login?u=" + actor.pelvabexId);   // another login drops the game's token

        List<HttpRequestOrder.REQUEST> answered = new List<HttpRequestOrder.REQUEST>();
        // Records the type of every answered order, so the extra login shows up.
        Director.Instance.Dispatcher.responseHandle += order => answered.Add(order.requestType);
        HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.ACTOR_INFO);
        order.setOrderContext(true);
        order.send();

        // Once the order is answered, the token has changed and a LOGIN has been answered as well.
        Assert.True(player.waitUntil(() => answered.Contains(HttpRequestOrder.REQUEST.ACTOR_INFO)));
        Assert.NotEqual(oldToken, actor.token);
        Assert.Contains(HttpRequestOrder.REQUEST.LOGIN, answered);
        Match m = Regex.Match(order.requestUrl, "\\?(tk=.*&ts=\\d+)&ck=(\\w+)$");   // signed again with the new token
        Assert.Equal("tk=" + actor.token, m.Groups[1].Value.Split('&')[0]);
        Assert.Equal(signature(m.Groups[1].Value), m.Groups[2].Value);
    }

    [Fact]
    public void aNewerVersionWithMoreDigitsAsksForTheUpdate()
    {
        // Compared as strings, "1.10.0" sorts before "1.9.0", yet the alert is expected, so the
        // version parts are compared as numbers. The variable is set only while the player is
        // constructed.
        server.clientVersion = "1.10.0";
        System.Environment.SetEnvironmentVariable("GAME_VERSION", "1.9.0");
        new Host.UnityPlayer(dataPath);
        System.Environment.SetEnvironmentVariable("GAME_VERSION", null);
        player.start();
        Assert.True(player.waitUntil(() => null != player.find("Canvas/alertView")), errors);
        Assert.Equal("有新的版本内容更新啦!", text("Canvas/alertView/content"));
    }
}
