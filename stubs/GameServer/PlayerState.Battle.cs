// Stand-in for the game's server: what one account keeps of its last battle until the rewards are claimed.
namespace GameServer
{
    public partial class PlayerState
    {
        // the coins the last battle earned (0: none to claim); its dungeon room (PVE) or pvp id (PVP)
        public int battleRewards;
        public int battleRoomId = -1;
        public string battlePvpId;
    }
}
