using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Host;
using PELVABEX;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh game for each test: the server stand-in in-process on free ports, a new data folder and the player.
public abstract class GameTest : IDisposable
{
    protected readonly GameServer.Server server;
    protected readonly UnityPlayer player;
    protected readonly string dataPath;

    /// <summary>
    /// AppConfig and the platform variable are process-wide, so only one test at a time may set
    /// them. That is why the assembly turns off parallel runs.
    /// </summary>
    protected GameTest(string platform = null)
    {
        // Port 0 lets the system pick free ports. The ports actually taken are read back below.
        server = new GameServer.Server(0, 0);
        server.start();
        // Request paths such as "user/login?..." are appended to this base, so it must end with a
        // slash.
        AppConfig.HttpIP = AppConfig._HttpIP = "http://127.0.0.1:" + server.httpPort + "/";
        AppConfig.serverIP = "127.0.0.1";
        AppConfig.serverPort = server.tcpPort;
        Environment.SetEnvironmentVariable("GAME_PLATFORM", platform);
        // A new folder per test keeps the saved prefs of one test away from the next.
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        player = new UnityPlayer(dataPath);
        newDirector();
    }

    // the game's singletons live as long as the process: a test starts them anew, as a new start of the app does
    protected void newDirector()
    {
        // Director.Instance builds a new director once this private static is null. Renaming that
        // field breaks every test.
        typeof(Director).GetField("s_director", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        TimerManager.Instance.clear();
    }

    protected string errors { get { return string.Join("\n", EngineHost.errors); } }
    protected Actor actor { get { return Director.Instance.Center.actor; } }

    // the server's state of the logged-in account
    protected GameServer.PlayerState account
    {
        get
        {
            // Keyed by the account id the client holds, so this fails before a login.
            var all = (Dictionary<string, GameServer.PlayerState>)typeof(GameServer.Server).GetField("byWawid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            return all[actor.pelvabexId];
        }
    }

    protected string text(string path)
    {
        return player.find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    protected bool inScene<T>() where T : SceneController
    {
        GameObject canvas = player.find("Canvas");
        return null != canvas && null != canvas.GetComponent<T>();
    }

    protected void login()
    {
        player.start();
        Assert.True(player.waitUntil(() => inScene<NewMainSceneController>(), 20), string.Join("\n", EngineHost.errors));
    }

    public void Dispose()
    {
        player.quit();
        server.stop();
        Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
        // A missing folder, or a file still held open, leaves the folder behind instead of failing
        // the test.
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
