// Stand-in for the game's server: what it keeps of one account's book (gallery) and achievements.
using System.Collections.Generic;

namespace GameServer
{
    public partial class PlayerState
    {
        // the gallery as the client last saved it; its form is the client's
        public string gallery = "";
        // "id/subid" of the achievements whose reward was paid
        public HashSet<string> achievementsClaimed = new HashSet<string>();
        // the achievements' progress as getAchievements last answered it
        public string achievementsSent;
        // the battles won (achievements 3/x)
        public int battlesWon;
    }
}
