// Stand-in for the game's server: the main scene's part of the HTTP API (the announcements, asked without a token).
using System.Collections.Generic;

namespace GameServer
{
    public partial class Server
    {
        // the announcements shown once a start, newest first
        public List<Dictionary<string, object>> announcements { get; } = new List<Dictionary<string, object>>
        {
            new Dictionary<string, object> { { "title", "新城镇开放" }, { "year", 2026 }, { "month", 12 }, { "day", 1 }, { "announce", "风暴海岸的雨港现已开放，集齐资源即可解锁。" } },
            new Dictionary<string, object> { { "title", "欢迎来到妖星" }, { "year", 2026 }, { "month", 11 }, { "day", 20 }, { "announce", "组建你的探险队，去迷雾森林寻找宝藏吧！" } },
        };

        [Path("game/loadAnnouncement")]
        string loadAnnouncement(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { announcement = announcements });
        }
    }
}
