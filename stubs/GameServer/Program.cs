// Stand-in for the game's server: serves on loopback the HTTP API the game's HttpRequestOrder builds.
// Settings (a command-line option wins over its environment variable):
//   --http-port N        GAME_HTTP_PORT               HTTP port on 127.0.0.1 (default 8088)
//   --tcp-port N         GAME_SERVER_PORT             TCP battle port on 127.0.0.1 (default 8089)
//   --client-version X   GAME_SERVER_CLIENT_VERSION   newest client version announced by game/getClientVersion (default 1.0.0,
//                                                     the client's default version: no update alert)
//   --login-queue N      GAME_SERVER_LOGIN_QUEUE      when N > 0, user/login answers 403 {"people_ahead":N} (default 0)
// Runs until killed.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        static string setting(string[] args, string option, string variable, string fallback)
        {
            int i = Array.IndexOf(args, option);
            if (i >= 0 && i + 1 < args.Length)
                return args[i + 1];
            return Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(setting(args, "--http-port", "GAME_HTTP_PORT", "8088")),
                                       int.Parse(setting(args, "--tcp-port", "GAME_SERVER_PORT", "8089")));
            server.clientVersion = setting(args, "--client-version", "GAME_SERVER_CLIENT_VERSION", "1.0.0");
            server.loginQueue = int.Parse(setting(args, "--login-queue", "GAME_SERVER_LOGIN_QUEUE", "0"));
            server.start();
            Console.WriteLine("listening on http://127.0.0.1:" + server.httpPort + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
