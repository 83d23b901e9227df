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
        server.loginQueue = 3;
        player.start();
        Assert.True(player.waitUntil(() => null != player.find("notice")));
        Assert.Contains("前方还有3人", player.find("notice").GetComponent<Text>().text);
    }

    [Fact]
    public void requestsAreSignedWithTheSaltedMd5()
    {
        string url = HttpRequestOrder.create(HttpRequestOrder.REQUEST.LOGIN, "10001").requestUrl;
        Match m = Regex.Match(url, "^user/login\\?(u=10001&ts=\\d+)&ck=([0-9a-f]{16})$");
        Assert.True(m.Success, url);
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(m.Groups[1].Value + AppConfig.tranformCode));
        string hex = System.Convert.ToHexString(hash).ToLower();
        Assert.Equal(hex.Substring(16), m.Groups[2].Value);
    }

    [Fact]
    public void answersAreReadAsCodeAndJson()
    {
        HttpRequestOrder ok = HttpRequestOrder.create(HttpRequestOrder.REQUEST.LOGIN, "1");
        int code = 0;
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
        Director.Instance.Dispatcher.responseHandle += order => answered.Add(order.requestType);
        HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.ACTOR_INFO);
        order.setOrderContext(true);
        order.send();

        Assert.True(player.waitUntil(() => answered.Contains(HttpRequestOrder.REQUEST.ACTOR_INFO)));
        Assert.NotEqual(oldToken, actor.token);
        Assert.Contains(HttpRequestOrder.REQUEST.LOGIN, answered);
    }
}
