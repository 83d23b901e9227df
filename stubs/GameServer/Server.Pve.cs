// Stand-in for the game's server: the towns (chapters), their dungeons and the knapsack.
// A plain dungeon a chapter: 3 x 3 rooms (a test may set dungeonSize), the chapter's events (table Event) given to the rooms in turn from the entrance,
// the exit holding an inevitable event (else a normal one); exploring a room costs 1 gas and 10 sanity.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class Server
    {
        const int DUNGEON_SIZE = 3;
        const int EXPLORE_SANITY = 10;
        const int REGAIN_SANITY_COIN = 1000;
        const int CHOICE_COIN = 20;
        const int EXIT_COIN = 50;
        // the resources a dungeon starts with: Ingredient id, count
        static readonly int[][] dungeonResources = { new[] { 100001, 4 }, new[] { 100002, 2 }, new[] { 100003, 2 } };
        // what a normal (inevitable) event's selection costs when it needs no battle: Ingredient id, count
        static readonly int[] normalCost = { 100001, 2 };
        static readonly int[] inevitableCost = { 100003, 1 };
        const string POKER_NUMBERS = "234567890JQKA";
        const string POKER_SUITS = "DCSH";

        readonly Random dungeonRandom = new Random();
        public int dungeonSize { get; set; } = DUNGEON_SIZE;

        // Towns.unlockResources or Towns.resources of a chapter
        static List<int> townGoods(int chapter, string column)
        {
            List<int> ids = new List<int>();
            foreach (Dictionary<string, object> row in Tables.query("select " + column + " from Towns where ID = " + chapter))
                if (row.ContainsKey(column))
                    foreach (string id in row[column].ToString().Split(','))
                        ids.Add(int.Parse(id));
            return ids;
        }

        static int knapsackCount(PlayerState player, int classId)
        {
            int count;
            player.knapsack.TryGetValue(classId, out count);
            return count;
        }

        static void knapsackAdd(PlayerState player, int classId, int delta)
        {
            int count = knapsackCount(player, classId) + delta;
            if (count > 0)
                player.knapsack[classId] = count;
            else
                player.knapsack.Remove(classId);
            player.footprints["KNAPSACK"] = DateTime.UtcNow.Ticks.ToString();
        }

        static int[] dungeonResource(Dungeon dungeon, int classId)
        {
            return dungeon.resources.Find(r => r[0] == classId);
        }

        Dungeon newDungeon(int chapter)
        {
            Dungeon dungeon = new Dungeon { chapter = chapter, size = dungeonSize };
            foreach (int[] r in dungeonResources)
                dungeon.resources.Add(new[] { r[0], r[1] });
            int end = (dungeon.size - 1) * 2;
            for (int gy = 0; gy < dungeon.size; gy++)
                for (int gx = 0; gx < dungeon.size; gx++)
                {
                    DungeonRoom room = new DungeonRoom { x = gx * 2, y = gy * 2, roomId = gy * dungeon.size + gx + 1 };
                    room.poker = "" + POKER_NUMBERS[dungeonRandom.Next(POKER_NUMBERS.Length)] + POKER_SUITS[dungeonRandom.Next(POKER_SUITS.Length)];
                    room.explored = room.finished = room.x == 0 && room.y == end;
                    room.exit = room.x == end && room.y == 0;
                    dungeon.rooms.Add(room);
                }

            List<Dictionary<string, object>> events = Tables.query("select * from Event where chapterID = " + chapter + " order by eventID");
            Dictionary<string, object> exitEvent = events.Find(e => Convert.ToInt32(e["type"]) == 2) ?? events.Find(e => Convert.ToInt32(e["type"]) == 1);
            List<DungeonRoom> order = dungeon.rooms.FindAll(r => !r.finished && !r.exit);
            order.Sort((a, b) => a.x + end - a.y != b.x + end - b.y ? (a.x + end - a.y).CompareTo(b.x + end - b.y) : a.x.CompareTo(b.x));
            for (int i = 0; i < order.Count; i++)
                setEvent(order[i], events[i % events.Count], chapter);
            setEvent(dungeon.rooms.Find(r => r.exit), exitEvent, chapter);
            return dungeon;
        }

        static void setEvent(DungeonRoom room, Dictionary<string, object> row, int chapter)
        {
            room.eventId = Convert.ToInt32(row["eventID"]);
            room.type = Convert.ToInt32(row["type"]);
            for (int i = 0; i < 2; i++)
            {
                if (!row.ContainsKey("selection" + (i + 1)) || 3 == room.type)
                    continue;
                DungeonSelection s = room.selections[i];
                s.resultId = room.eventId * 10 + i + 1;
                object battle;
                s.needBattle = row.TryGetValue("needBattle" + (i + 1), out battle) && Convert.ToInt32(battle) == 1;
                int[] cost = 1 == room.type ? normalCost : 2 == room.type ? inevitableCost : null;
                if (null != cost && !s.needBattle)
                {
                    s.classId = cost[0];
                    s.count = cost[1];
                }
            }
            if (3 == room.type)
            {
                room.merchant.Add(new[] { normalCost[0], 10, 5 });
                room.merchant.Add(new[] { townGoods(chapter, "resources")[0], 100, 1 });
            }
        }

        static IEnumerable<DungeonRoom> neighbours(Dungeon dungeon, DungeonRoom room)
        {
            foreach (DungeonRoom other in dungeon.rooms)
                if (Math.Abs(other.x - room.x) + Math.Abs(other.y - room.y) == 2)
                    yield return other;
        }

        static bool canExplore(Dungeon dungeon, DungeonRoom room)
        {
            if (room.explored)
                return false;
            foreach (DungeonRoom n in neighbours(dungeon, room))
                if (n.finished)
                    return true;
            return false;
        }

        // the rooms and the corridors the client shows: a corridor leads from a finished room to each explored or explorable neighbour
        static Dictionary<string, object> dungeonLists(Dungeon dungeon)
        {
            List<string> explored = new List<string>(), explorable = new List<string>(), vertical = new List<string>(), horizontal = new List<string>();
            foreach (DungeonRoom room in dungeon.rooms)
            {
                if (room.explored)
                    explored.Add(room.name);
                else if (canExplore(dungeon, room))
                    explorable.Add(room.name);
                if (!room.finished)
                    continue;
                foreach (DungeonRoom n in neighbours(dungeon, room))
                {
                    if (!n.explored && !canExplore(dungeon, n))
                        continue;
                    string path = (room.x + n.x) / 2 + "," + (room.y + n.y) / 2;
                    List<string> list = room.x == n.x ? vertical : horizontal;
                    if (!list.Contains(path))
                        list.Add(path);
                }
            }
            return new Dictionary<string, object>
            {
                { "explored_rooms", explored },
                { "can_explore_rooms", explorable },
                { "paths4vertical4visible", vertical },
                { "paths4horizontal4visible", horizontal },
            };
        }

        static List<object> selectionsOf(DungeonRoom room)
        {
            List<object> list = new List<object>();
            foreach (DungeonSelection s in room.selections)
                list.Add(new { result_id = s.resultId, classid = s.classId, count = s.count });
            return list;
        }

        static List<object> merchantOf(DungeonRoom room)
        {
            List<object> list = new List<object>();
            for (int i = 0; i < room.merchant.Count; i++)
                list.Add(new
                {
                    item_classid = room.merchant[i][0],
                    item_type = "INGREDIENT",
                    item_order = i + 1,
                    price = room.merchant[i][1],
                    count_of_packs = room.merchant[i][2],
                    count_per_pack = 1,
                    currency_type = "COIN",
                });
            return list;
        }

        // the dungeon of the chapter in the query, or null
        static Dungeon dungeonOf(PlayerState player, Dictionary<string, string> query)
        {
            return null != player.dungeon && value(query, "chapter") == player.dungeon.chapter.ToString() ? player.dungeon : null;
        }

        [Path("game/unlockChapter")]
        string unlockChapter(PlayerState player, Dictionary<string, string> query)
        {
            int chapter;
            int.TryParse(value(query, "chapter"), out chapter);
            if (chapter != player.unlockChapter + 1 || chapter > player.chapter)
                return reply(403, new { error = "chapter " + chapter + " can not be unlocked" });
            foreach (int classId in townGoods(chapter, "unlockResources"))
                if (knapsackCount(player, classId) <= 0)
                    return reply(403, new { error = "goods " + classId + " missing" });
            player.unlockChapter = chapter;
            return reply(200, new { });
        }

        [Path("game/newDungeon")]
        string newDungeon(PlayerState player, Dictionary<string, string> query)
        {
            int chapter;
            if (!int.TryParse(value(query, "chapter"), out chapter) || chapter < 1 || chapter > player.unlockChapter)
                return reply(403, new { error = "chapter " + value(query, "chapter") + " is locked" });
            player.dungeon = newDungeon(chapter);
            return reply(200, new { });
        }

        [Path("game/viewDungeon")]
        string viewDungeon(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            if (null == dungeon)
                return reply(404, new { error = "no dungeon" });
            Dictionary<string, object> info = dungeonLists(dungeon);
            List<object> resources = new List<object>();
            foreach (int[] r in dungeon.resources)
                resources.Add(new { classid = r[0], count = r[1] });
            Dictionary<string, object> pokers = new Dictionary<string, object>(), events = new Dictionary<string, object>(),
                finished = new Dictionary<string, object>(), functions = new Dictionary<string, object>(),
                selections = new Dictionary<string, object>(), merchants = new Dictionary<string, object>();
            foreach (DungeonRoom room in dungeon.rooms)
            {
                if (!room.explored)
                    continue;
                pokers[room.name] = room.poker;
                events[room.name] = room.eventId;
                finished[room.name] = room.finished;
                functions[room.name] = room.functionAvailable;
                if (room.eventId > 0)
                    selections[room.name] = selectionsOf(room);
                if (3 == room.type)
                    merchants[room.name] = merchantOf(room);
            }
            info["size"] = dungeon.size;
            info["sanity"] = dungeon.sanity;
            info["resources"] = resources;
            info["room2poker"] = pokers;
            info["room2event_id"] = events;
            info["room2isfinish"] = finished;
            info["room2is_func_avail"] = functions;
            info["room2selections"] = selections;
            info["room2merchant"] = merchants;
            return reply(200, info);
        }

        [Path("game/exploreDungeon")]
        string exploreDungeon(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            DungeonRoom room = null == dungeon ? null : dungeon.room(value(query, "room"));
            if (null == room || !canExplore(dungeon, room))
                return reply(403, new { error = "the room can not be explored" });
            if (player.gas <= 0 || dungeon.sanity <= 0)
                return reply(403, new { error = "no gas or sanity" });
            player.gas--;
            dungeon.sanity = Math.Max(0, dungeon.sanity - EXPLORE_SANITY);
            room.explored = true;
            room.finished = 3 == room.type || 4 == room.type;
            room.functionAvailable = 4 == room.type;
            int process;
            player.chapterProcess.TryGetValue(dungeon.chapter, out process);
            player.chapterProcess[dungeon.chapter] = Math.Min(PlayerState.MILESTONE, process + 1);
            Dictionary<string, object> info = new Dictionary<string, object>
            {
                { "poker", room.poker },
                { "room_id", room.roomId },
                { "event_id", room.eventId },
                { "isfinish", room.finished },
                { "is_func_avail", room.functionAvailable },
                { "selections", selectionsOf(room) },
                { "sanity", dungeon.sanity },
                { "gas", player.gas },
            };
            if (3 == room.type)
                info["merchant"] = merchantOf(room);
            return reply(200, info);
        }

        // a selection with a cost finishes a normal room and brings coins, one of the town's goods (and an explorer); the function of a
        // function room (its first selection) restores the sanity; a selection needing a battle hands the room to the battle
        [Path("game/chooseInDungeon")]
        string chooseInDungeon(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            DungeonRoom room = null == dungeon ? null : dungeon.room(value(query, "room"));
            int resultId;
            int.TryParse(value(query, "result_id"), out resultId);
            int index = null == room ? -1 : Array.FindIndex(room.selections, s => s.resultId == resultId && resultId != -1);
            if (index < 0 || !room.explored || (room.finished && !room.functionAvailable))
                return reply(403, new { error = "no such selection" });
            DungeonSelection selection = room.selections[index];
            if (selection.classId > 0)
            {
                int[] resource = dungeonResource(dungeon, selection.classId);
                if ((null != resource ? resource[1] : knapsackCount(player, selection.classId)) < selection.count)
                    return reply(403, new { error = "not enough " + selection.classId });
                if (null != resource)
                    resource[1] -= selection.count;
                else
                    knapsackAdd(player, selection.classId, -selection.count);
            }

            Dictionary<string, object> info = new Dictionary<string, object>
            {
                { "result_id", room.eventId },
                { "result_subid", index + 1 },
                { "need_fight", selection.needBattle },
            };
            Dictionary<string, object> rewards = new Dictionary<string, object>();
            if (4 == room.type)
            {
                if (0 == index && room.functionAvailable)
                {
                    room.functionAvailable = false;
                    dungeon.sanity = 100;
                    rewards["SANITY"] = dungeon.sanity;
                }
                info["is_func_avail"] = room.functionAvailable;
            }
            else if (!selection.needBattle && selection.classId > 0)
            {
                room.finished = true;
                player.coin += CHOICE_COIN;
                rewards["COIN"] = player.coin;
                List<int> goods = townGoods(dungeon.chapter, "resources");
                int found = goods.Find(id => knapsackCount(player, id) <= 0);
                found = found > 0 ? found : goods[0];
                knapsackAdd(player, found, 1);
                rewards["SPECIAL_RESOURCE"] = new[] { found, 1 };
                // the first explorer (table monster) not with the account yet joins at the dungeon's first normal event
                Dictionary<string, object> explorer = 1 == room.type && !dungeon.explorerJoined ?
                    Tables.query("select ID from monster order by ID").Find(m => !player.employees.Contains(Convert.ToInt32(m["ID"]))) : null;
                if (null != explorer)
                {
                    dungeon.explorerJoined = true;
                    player.employees.Add(Convert.ToInt32(explorer["ID"]));
                    player.footprints["MYEMPLOYEE"] = DateTime.UtcNow.Ticks.ToString();
                    rewards["EMPLOYEE"] = explorer["ID"];
                }
            }
            if (rewards.Count > 0)
                info["rewards"] = rewards;
            return reply(200, info);
        }

        [Path("game/illuminateDungeon")]
        string illuminateDungeon(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            DungeonRoom room = null == dungeon ? null : dungeon.room(value(query, "room"));
            if (null == room || !room.finished)
                return reply(403, new { error = "the room is not finished" });
            return reply(200, dungeonLists(dungeon));
        }

        [Path("game/buyInDungeon")]
        string buyInDungeon(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            DungeonRoom room = null == dungeon ? null : dungeon.room(value(query, "room"));
            int classId, count;
            int.TryParse(value(query, "classid"), out classId);
            int.TryParse(value(query, "count"), out count);
            int[] stock = null == room || !room.explored ? null : room.merchant.Find(g => g[0] == classId);
            if (null == stock || count <= 0 || count > stock[2] || player.coin < stock[1] * count)
                return reply(403, new { error = "can not buy" });
            player.coin -= stock[1] * count;
            stock[2] -= count;
            int[] resource = dungeonResource(dungeon, classId);
            if (null != resource)
            {
                resource[1] += count;
                return reply(200, new { });
            }
            knapsackAdd(player, classId, count);
            return reply(200, new { knapsackid = classId });
        }

        [Path("game/sellInDungeon")]
        string sellInDungeon(PlayerState player, Dictionary<string, string> query)
        {
            int classId, count;
            int.TryParse(value(query, "classid"), out classId);
            int.TryParse(value(query, "count"), out count);
            if (null == dungeonOf(player, query) || count <= 0 || knapsackGoods(player, classId) < count)
                return reply(403, new { error = "can not sell" });
            knapsackGoodsAdd(player, classId, -count);
            int coin = goodsPrice(classId) * count;
            player.coin += coin;
            return reply(200, new { COIN = coin });
        }

        static int sellingPrice(int classId)
        {
            foreach (Dictionary<string, object> row in Tables.query("select sellingRate from Ingredient where ID = " + classId))
                if (row.ContainsKey("sellingRate"))
                    return Convert.ToInt32(row["sellingRate"]);
            return 0;
        }

        // from the finished exit: Halfway 1/1 with coins, the chapter counted as passed and the next town discovered;
        // half way: Halfway 1/2 and nothing
        [Path("game/leaveDungeon")]
        string leaveDungeon(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            if (null == dungeon)
                return reply(404, new { error = "no dungeon" });
            player.dungeon = null;
            if (!dungeon.rooms.Find(r => r.exit).finished)
                return reply(200, new { result_id = 1, result_subid = 2 });
            player.coin += EXIT_COIN;
            if (dungeon.chapter == player.chapter && player.chapter == player.unlockChapter && player.chapter < PlayerState.MAX_CHAPTER)
                player.chapter++;
            return reply(200, new { result_id = 1, result_subid = 1, COIN = player.coin });
        }

        [Path("game/regainSanity")]
        string regainSanity(PlayerState player, Dictionary<string, string> query)
        {
            Dungeon dungeon = dungeonOf(player, query);
            if (null == dungeon || player.coin < REGAIN_SANITY_COIN)
                return reply(403, new { error = "can not regain sanity" });
            player.coin -= REGAIN_SANITY_COIN;
            dungeon.sanity = 100;
            return reply(200, new { });
        }

        // the knapsack holds Ingredient goods; their selling price is the table's sellingRate
        [Path("game/getKnapSackInfo")]
        string getKnapSackInfo(PlayerState player, Dictionary<string, string> query)
        {
            List<object> items = new List<object>();
            int order = 1;
            foreach (KeyValuePair<int, int> item in player.knapsack)
                items.Add(new
                {
                    item_classid = item.Key,
                    item_type = "INGREDIENT",
                    knapsackid = item.Key,
                    item_count = item.Value,
                    item_order = order++,
                    price = sellingPrice(item.Key),
                });
            items.AddRange(equipmentItems(player));
            return reply(200, new { items = items });
        }
    }
}
