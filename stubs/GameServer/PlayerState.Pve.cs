// Stand-in for the game's server: what one account keeps of the dungeons (towns) and of its knapsack.
using System.Collections.Generic;

namespace GameServer
{
    public partial class PlayerState
    {
        // the goods in the knapsack: Ingredient id -> count
        public Dictionary<int, int> knapsack = new Dictionary<int, int>();
        // the dungeon being explored, null outside one
        public Dungeon dungeon;
    }

    // one dungeon of a chapter: size x size rooms at even coordinates, the entrance at (0,end), the exit at (end,0)
    public class Dungeon
    {
        public int chapter;
        public int size;
        public int sanity = 100;
        // an explorer joins once a dungeon
        public bool explorerJoined;
        // the dungeon's own resources, in slot order: Ingredient id, count
        public List<int[]> resources = new List<int[]>();
        public List<DungeonRoom> rooms = new List<DungeonRoom>();

        public DungeonRoom room(string name)
        {
            return rooms.Find(r => r.name == name);
        }
    }

    public class DungeonRoom
    {
        public int x, y;
        public int roomId;
        public string poker;
        public int eventId;
        // Event.type: 1 normal, 2 inevitable, 3 merchant, 4 function (0: the entrance)
        public int type;
        public bool explored, finished, functionAvailable;
        public bool exit;
        public DungeonSelection[] selections = { new DungeonSelection(), new DungeonSelection() };
        // merchant stock: Ingredient id, price (COIN), packs left
        public List<int[]> merchant = new List<int[]>();

        public string name { get { return x + "," + y; } }
    }

    // one of a room's two selections; resultId -1: no selection
    public class DungeonSelection
    {
        public int resultId = -1;
        public int classId = -1;
        public int count;
        public bool needBattle;
    }
}
