// Stand-in for the Unity player: `dotnet run --project stubs/Player [-- <first scene>]`, then one command a line.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            UnityPlayer player = new UnityPlayer();
            player.start(args.Length > 0 ? args[0] : null);

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while (null != (line = Console.ReadLine()))
                    lines.Add(line);
                lines.Add("quit");
            });
            reader.IsBackground = true;
            reader.Start();

            while (true)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    if (line.Trim() == "quit")
                        break;
                    string output = player.execute(line);
                    if (output.Length > 0)
                        Console.WriteLine(output.TrimEnd('\n'));
                    continue;
                }
                player.wait(UnityPlayer.FRAME);
                Thread.Sleep(30);
            }
            player.quit();
            //手机上的播放器退出时结束整个进程（游戏的 HTTP 读取线程不是后台线程）
            Environment.Exit(0);
            return 0;
        }
    }
}
