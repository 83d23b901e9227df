// Stand-in for the game's server: the explorers one account owns and its team.
using System.Collections.Generic;

namespace GameServer
{
    public partial class PlayerState
    {
        // the body size the team holds at most
        public const int TEAM_SIZE = 5;

        // class ids (monster table) of the explorers owned, in or out of the team; a new account starts with three
        public List<int> employees = new List<int> { 1001, 1002, 1003 };
        // class ids of the team members, position 1 first
        public List<int> team = new List<int>();
    }
}
