// Stand-in for the game's server: the HTTP API on loopback, every answer `<code>:<json>` with HTTP status 200.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class PathAttribute : Attribute
    {
        public readonly string path;
        public PathAttribute(string path) { this.path = path; }
    }

    public partial class Server
    {
        delegate string Handler(PlayerState player, Dictionary<string, string> query);

        // paths answered without a token (tk=)
        static readonly HashSet<string> open = new HashSet<string> { "game/getClientVersion", "user/register", "user/registerBeta", "user/login", "download", "game/loadAnnouncement" };

        readonly Dictionary<string, Handler> handlers;
        readonly Dictionary<string, PlayerState> byWawid = new Dictionary<string, PlayerState>();
        readonly Dictionary<string, PlayerState> byHezuoname = new Dictionary<string, PlayerState>();
        readonly Dictionary<string, PlayerState> byToken = new Dictionary<string, PlayerState>();
        readonly object stateLock = new object();
        int nextWawid = 10001;
        TcpListener http;

        public string clientVersion { get; set; } = "1.0.0";
        public int loginQueue { get; set; }
        // 0 before start() picks a free port
        public int httpPort { get; private set; }
        // the TCP battle link (Server.Battle.cs); 0 before start() picks a free port
        public int tcpPort { get; private set; }

        public Server(int httpPort = 8088, int tcpPort = 8089)
        {
            this.httpPort = httpPort;
            this.tcpPort = tcpPort;
            handlers = new Dictionary<string, Handler>
            {
                { "game/getClientVersion", getClientVersion },
                { "download", download },
                { "user/register", register },
                { "user/registerBeta", registerBeta },
                { "user/login", login },
                { "game/getPlayerInfo", getPlayerInfo },
                { "game/getChapterInfo", getChapterInfo },
                { "game/getFootprint", getFootprint },
                { "game/ping", ping },
            };
            // the handlers of the other parts of the API, in their own files, carry a [Path] each
            foreach (MethodInfo m in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                foreach (PathAttribute p in m.GetCustomAttributes<PathAttribute>())
                    handlers[p.path] = (Handler)m.CreateDelegate(typeof(Handler), this);
        }

        // the battle link (TCP), in its own file
        partial void startBattleLink();
        partial void stopBattleLink();

        public void start()
        {
            http = new TcpListener(IPAddress.Loopback, httpPort);
            http.Start();
            httpPort = ((IPEndPoint)http.LocalEndpoint).Port;
            new Thread(acceptLoop) { IsBackground = true }.Start();
            startBattleLink();
        }

        public void stop()
        {
            http.Stop();
            stopBattleLink();
        }

        void acceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = http.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(delegate { serve(client); });
            }
        }

        void serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] body = Encoding.UTF8.GetBytes(answer(requestLine.Length > 1 ? requestLine[1] : "/"));
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                                                         + body.Length + "\r\nConnection: close\r\n\r\n"));
                    stream.Write(body);
                }
                catch (IOException) { }
            }
        }

        // target: "/<path>?<query>"; the signing parameters ts= and ck= are not checked
        public string answer(string target)
        {
            int mark = target.IndexOf('?');
            string path = (mark < 0 ? target : target.Substring(0, mark)).Trim('/');
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (mark >= 0)
            {
                foreach (string pair in target.Substring(mark + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        query[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }

            Handler handler;
            if (!handlers.TryGetValue(path, out handler))
                return reply(404, new { error = "unknown path " + path });

            lock (stateLock)
            {
                PlayerState player = null;
                if (!open.Contains(path) && !byToken.TryGetValue(value(query, "tk"), out player))
                    return reply(400, new { error = "unknown token" });
                return handler(player, query);
            }
        }

        static string reply(int code, object json)
        {
            return code + ":" + JsonSerializer.Serialize(json);
        }

        static string value(Dictionary<string, string> query, string key)
        {
            string found;
            return query.TryGetValue(key, out found) ? found : "";
        }

        PlayerState newPlayer(string wawid, string nickname, int hezuotype)
        {
            wawid = wawid ?? (nextWawid++).ToString();
            PlayerState player = new PlayerState(wawid, nickname ?? wawid, hezuotype);
            byWawid[wawid] = player;
            return player;
        }

        string getClientVersion(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { version = clientVersion, url = "http://127.0.0.1:" + httpPort + "/download" });
        }

        // the page the update alert opens
        string download(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { version = clientVersion });
        }

        // the same hezuoname (device or platform id) gets the same account back
        string register(PlayerState player, Dictionary<string, string> query)
        {
            string hezuoname = value(query, "hezuoname");
            if (hezuoname == "" || !byHezuoname.TryGetValue(hezuoname, out player))
            {
                int hezuotype;
                int.TryParse(value(query, "hezuotype"), out hezuotype);
                player = newPlayer(null, query.ContainsKey("nickname") ? query["nickname"] : null, hezuotype);
                if (hezuoname != "")
                    byHezuoname[hezuoname] = player;
            }
            return reply(200, new { wawid = player.wawid });
        }

        // a tourist: a new account each time
        string registerBeta(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { wawid = newPlayer(null, null, 0).wawid });
        }

        // a new token for the account, the previous one is forgotten; an id unknown here (the state is lost
        // when the server stops) gets a new account under that id
        string login(PlayerState player, Dictionary<string, string> query)
        {
            if (loginQueue > 0)
                return reply(403, new { people_ahead = loginQueue });
            string wawid = value(query, "u");
            if (wawid == "")
                return reply(401, new { error = "no user" });
            if (!byWawid.TryGetValue(wawid, out player))
                player = newPlayer(wawid, null, 0);
            if (player.token != null)
                byToken.Remove(player.token);
            player.token = Guid.NewGuid().ToString("N");
            byToken[player.token] = player;
            return reply(200, new { token = player.token });
        }

        string getPlayerInfo(PlayerState player, Dictionary<string, string> query)
        {
            return withPackReward(player, reply(200, new
            {
                nickname = player.nickname,
                gas = player.gas,
                coin = player.coin,
                money = player.money,
                chapter = player.chapter,
                max_chapter = PlayerState.MAX_CHAPTER,
                unlock_chapter = player.unlockChapter,
                hezuotype = player.hezuotype,
                chapter_not_finished = player.chapterNotFinished,
            }));
        }

        string getChapterInfo(PlayerState player, Dictionary<string, string> query)
        {
            int chapter;
            if (!int.TryParse(value(query, "chapter"), out chapter) || chapter < 1 || chapter > PlayerState.MAX_CHAPTER)
                return reply(404, new { error = "no chapter " + value(query, "chapter") });
            int process;
            player.chapterProcess.TryGetValue(chapter, out process);
            // the town's goods (Towns.resources) and, for a town still locked, the goods that unlock it
            if (chapter > player.unlockChapter)
                return reply(200, new { process = process, milestone = PlayerState.MILESTONE, resources = townGoods(chapter, "resources"), unlock_resources = townGoods(chapter, "unlockResources") });
            return reply(200, new { process = process, milestone = PlayerState.MILESTONE, resources = townGoods(chapter, "resources") });
        }

        string getFootprint(PlayerState player, Dictionary<string, string> query)
        {
            if (value(query, "type") == "ACHIEVEMENT")
                checkAchievementProgress(player);
            return reply(200, new { footprint = player.footprint(value(query, "type")) });
        }

        string ping(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { });
        }
    }
}
