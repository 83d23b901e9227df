// Stand-in for the game's server: what one account keeps of the older buildings: the tavern, the store (warehouse), the black
// market, and the equipment (in the knapsack or worn by a team member).
using System.Collections.Generic;

namespace GameServer
{
    public partial class PlayerState
    {
        // the tavern's explorers for hire: tavernid, monster id, price (COIN), sold 0/1
        public List<int[]> tavern;
        public int nextTavernId = 1;
        // the store's pages (store1, store2): storeid, goods id, count
        public List<List<int[]>> store = new List<List<int[]>>
        {
            new List<int[]> { new[] { 1, 100001, 3 }, new[] { 2, 100002, 2 } },
            new List<int[]>(),
        };
        public int nextStoreId = 3;
        // the black market's goods: marketid, goods id, count, price (COIN)
        public List<int[]> market;
        // Equipment id -> count in the knapsack
        public Dictionary<int, int> equipments = new Dictionary<int, int> { { 200001, 1 } };
        // explorer (monster id) -> the Equipment id it wears
        public Dictionary<int, int> worn = new Dictionary<int, int>();
    }
}
