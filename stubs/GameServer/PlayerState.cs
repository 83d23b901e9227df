// Stand-in for the game's server: the state the server keeps for one account, in memory.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class PlayerState
    {
        public const int MAX_CHAPTER = 3;
        public const int MILESTONE = 10;

        public string wawid;
        public string nickname;
        public int hezuotype;
        public string token;
        public int gas = 100;
        public int coin = 500;
        public int money = 0;
        // the towns discovered: a new account knows the first two, the second still locked
        public int chapter = 2;
        public int unlockChapter = 1;
        public int chapterNotFinished = 0;
        public Dictionary<int, int> chapterProcess = new Dictionary<int, int>();
        // a new value (DateTime.UtcNow.Ticks) when a part changes: the client refreshes that part at its next footprint check
        public Dictionary<string, string> footprints = new Dictionary<string, string>();
        readonly string created = DateTime.UtcNow.Ticks.ToString();

        public PlayerState(string wawid, string nickname, int hezuotype)
        {
            this.wawid = wawid;
            this.nickname = nickname;
            this.hezuotype = hezuotype;
        }

        // the footprint of one part of the state (KNAPSACK, TEAM, STORE, TAVERN, MYEMPLOYEE, ACHIEVEMENT, SHOP, BOOK...)
        public string footprint(string type)
        {
            string value;
            return footprints.TryGetValue(type, out value) ? value : created;
        }
    }
}
