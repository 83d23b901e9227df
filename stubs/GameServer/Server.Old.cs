// Stand-in for the game's server: the older buildings: the tavern (explorers for hire), the store (warehouse pages), the black
// market, deleting goods from the knapsack and equipping team members. Prices are in COIN.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class Server
    {
        const int TAVERN_PRICE = 100;
        const int TAVERN_REFRESH_PRICE = 10;
        const int EQUIPMENT_ID = 200000;

        static void touch(PlayerState player, params string[] parts)
        {
            foreach (string part in parts)
                player.footprints[part] = DateTime.UtcNow.Ticks.ToString();
        }

        static int intValue(Dictionary<string, string> query, string key)
        {
            int found;
            int.TryParse(value(query, key), out found);
            return found;
        }

        // a goods entry as the game reads it (Goods, Ingredient, Equipment); knapsackid is the goods id
        static Dictionary<string, object> goodsInfo(int classId, int count)
        {
            bool equipment = classId > EQUIPMENT_ID;
            return new Dictionary<string, object>
            {
                { "item_classid", classId },
                { "item_type", equipment ? "EQUIPMENT" : "INGREDIENT" },
                { "knapsackid", classId },
                { "item_count", count },
                { "item_order", 0 },
                { "price", goodsPrice(classId) },
                { "currency_type", "COIN" },
                { "unlocktime", 1 },
                { "strength", 1 },
                { "wet", 0 },
            };
        }

        // the table's sellingRate of an Ingredient or an Equipment
        static int goodsPrice(int classId)
        {
            string table = classId > EQUIPMENT_ID ? "Equipment" : "Ingredient";
            foreach (Dictionary<string, object> row in Tables.query("select sellingRate from " + table + " where ID = " + classId))
                return Convert.ToInt32(row["sellingRate"]);
            return 0;
        }

        // the equipment in the knapsack, beside the knapsack's goods
        static List<object> equipmentItems(PlayerState player)
        {
            List<object> items = new List<object>();
            foreach (KeyValuePair<int, int> item in player.equipments)
                items.Add(goodsInfo(item.Key, item.Value));
            return items;
        }

        static int knapsackGoods(PlayerState player, int classId)
        {
            int count;
            if (classId > EQUIPMENT_ID)
                player.equipments.TryGetValue(classId, out count);
            else
                count = knapsackCount(player, classId);
            return count;
        }

        static void knapsackGoodsAdd(PlayerState player, int classId, int delta)
        {
            if (classId <= EQUIPMENT_ID)
            {
                knapsackAdd(player, classId, delta);
                return;
            }
            int count = knapsackGoods(player, classId) + delta;
            if (count > 0)
                player.equipments[classId] = count;
            else
                player.equipments.Remove(classId);
            touch(player, "KNAPSACK");
        }

        // ---- the tavern: the explorers not owned yet, one page each ----
        static void newTavern(PlayerState player)
        {
            player.tavern = new List<int[]>();
            foreach (Dictionary<string, object> m in monsters())
            {
                int id = Convert.ToInt32(m["ID"]);
                if (!player.employees.Contains(id))
                    player.tavern.Add(new[] { player.nextTavernId++, id, TAVERN_PRICE, 0 });
            }
        }

        [Path("game/getTavernInfo")]
        string getTavernInfo(PlayerState player, Dictionary<string, string> query)
        {
            if (null == player.tavern)
                newTavern(player);
            List<object> employees = new List<object>();
            foreach (int[] role in player.tavern)
            {
                Dictionary<string, object> info = explorerInfo(Tables.query("select ID, cards from monster where ID = " + role[1])[0], "item_classid", 0);
                info["tavernid"] = role[0];
                info["price"] = role[2];
                info["currency_type"] = "COIN";
                info["sold"] = role[3];
                employees.Add(info);
            }
            return reply(200, new { refresh_price = TAVERN_REFRESH_PRICE, refresh_currency_type = "COIN", employees = employees });
        }

        [Path("game/refreshTavern")]
        string refreshTavern(PlayerState player, Dictionary<string, string> query)
        {
            if (player.coin < TAVERN_REFRESH_PRICE)
                return reply(403, new { error = "not enough COIN" });
            player.coin -= TAVERN_REFRESH_PRICE;
            newTavern(player);
            touch(player, "TAVERN");
            return reply(200, new { });
        }

        [Path("game/buyInTavern")]
        string buyInTavern(PlayerState player, Dictionary<string, string> query)
        {
            int tavernId = intValue(query, "tavernid");
            int[] role = null == player.tavern ? null : player.tavern.Find(r => r[0] == tavernId);
            if (null == role || 1 == role[3])
                return reply(404, new { error = "no explorer for hire " + tavernId });
            if (player.coin < role[2])
                return reply(403, new { error = "not enough COIN" });
            player.coin -= role[2];
            role[3] = 1;
            if (!player.employees.Contains(role[1]))
                player.employees.Add(role[1]);
            touch(player, "TAVERN", "MYEMPLOYEE");
            return reply(200, new { });
        }

        // ---- the store: pages store1, store2 ----
        [Path("game/getStoreInfo")]
        string getStoreInfo(PlayerState player, Dictionary<string, string> query)
        {
            Dictionary<string, object> pages = new Dictionary<string, object>();
            for (int i = 0; i < player.store.Count; i++)
            {
                List<object> items = new List<object>();
                foreach (int[] item in player.store[i])
                {
                    Dictionary<string, object> info = goodsInfo(item[1], item[2]);
                    info["storeid"] = item[0];
                    items.Add(info);
                }
                pages["store" + (i + 1)] = items;
            }
            return reply(200, pages);
        }

        // knapsackid (the goods id) and item_count from the knapsack into the page slot_type (store<n>)
        [Path("game/knapsack2store")]
        string knapsackToStore(PlayerState player, Dictionary<string, string> query)
        {
            int classId = intValue(query, "knapsackid"), count = intValue(query, "item_count"), page;
            string slot = value(query, "slot_type");
            if (!slot.StartsWith("store") || !int.TryParse(slot.Substring(5), out page) || page < 1 || page > player.store.Count)
                return reply(404, new { error = "no store page " + slot });
            if (count <= 0 || knapsackGoods(player, classId) < count)
                return reply(403, new { error = "not enough goods " + classId });
            knapsackGoodsAdd(player, classId, -count);
            int[] item = player.store[page - 1].Find(s => s[1] == classId);
            if (null == item)
                player.store[page - 1].Add(item = new[] { player.nextStoreId++, classId, 0 });
            item[2] += count;
            touch(player, "STORE");
            return reply(200, new { storeid = item[0] });
        }

        [Path("game/store2knapsack")]
        string storeToKnapsack(PlayerState player, Dictionary<string, string> query)
        {
            int storeId = intValue(query, "storeid"), count = intValue(query, "item_count");
            foreach (List<int[]> page in player.store)
            {
                int[] item = page.Find(s => s[0] == storeId);
                if (null == item)
                    continue;
                if (count <= 0 || item[2] < count)
                    return reply(403, new { error = "not enough goods in the store" });
                item[2] -= count;
                if (0 == item[2])
                    page.Remove(item);
                knapsackGoodsAdd(player, item[1], count);
                touch(player, "STORE");
                return reply(200, new { });
            }
            return reply(404, new { error = "no stored goods " + storeId });
        }

        // ---- the black market: a few goods for sale; selling pays the table's sellingRate ----
        [Path("game/getBlackMarketInfo")]
        string getBlackMarketInfo(PlayerState player, Dictionary<string, string> query)
        {
            if (null == player.market)
                player.market = new List<int[]> { new[] { 1, 100003, 2, 30 }, new[] { 2, 100004, 1, 50 }, new[] { 3, 200002, 1, 200 } };
            List<object> items = new List<object>();
            foreach (int[] goods in player.market)
                items.Add(new { marketid = goods[0], item_classid = goods[1], item_type = goods[1] > EQUIPMENT_ID ? "EQUIPMENT" : "INGREDIENT",
                                item_count = goods[2], price = goods[3], currency_type = "COIN" });
            return reply(200, new { items = items });
        }

        [Path("game/buy")]
        string buyInBlackMarket(PlayerState player, Dictionary<string, string> query)
        {
            int marketId = intValue(query, "marketid");
            int[] goods = null == player.market ? null : player.market.Find(g => g[0] == marketId);
            if (null == goods)
                return reply(404, new { error = "no goods " + marketId });
            if (player.coin < goods[3])
                return reply(403, new { error = "not enough COIN" });
            player.coin -= goods[3];
            player.market.Remove(goods);
            knapsackGoodsAdd(player, goods[1], goods[2]);
            touch(player, "BLACKMARKET");
            return reply(200, new { });
        }

        [Path("game/sell")]
        string sellInBlackMarket(PlayerState player, Dictionary<string, string> query)
        {
            int classId = intValue(query, "knapsackid"), count = intValue(query, "item_count");
            if (count <= 0 || knapsackGoods(player, classId) < count)
                return reply(403, new { error = "not enough goods " + classId });
            knapsackGoodsAdd(player, classId, -count);
            int price = goodsPrice(classId) * count;
            player.coin += price;
            return reply(200, new { price = price, currency_type = "COIN" });
        }

        [Path("game/deleteItem")]
        string deleteItem(PlayerState player, Dictionary<string, string> query)
        {
            int classId = intValue(query, "knapsackid"), count = intValue(query, "item_count");
            if (count <= 0 || knapsackGoods(player, classId) < count)
                return reply(403, new { error = "not enough goods " + classId });
            knapsackGoodsAdd(player, classId, -count);
            return reply(200, new { });
        }

        // ---- equipment on the team member at a position (teamno: the one team) ----
        [Path("game/addEquipment2Employee")]
        string addEquipmentToEmployee(PlayerState player, Dictionary<string, string> query)
        {
            int position = intValue(query, "position"), classId = intValue(query, "knapsackid");
            if (position < 1 || position > player.team.Count)
                return reply(404, new { error = "no member at " + position });
            if (knapsackGoods(player, classId) < 1)
                return reply(403, new { error = "no equipment " + classId });
            int explorer = player.team[position - 1], old;
            if (player.worn.TryGetValue(explorer, out old))
                knapsackGoodsAdd(player, old, 1);
            knapsackGoodsAdd(player, classId, -1);
            player.worn[explorer] = classId;
            touch(player, "TEAM");
            return reply(200, new { });
        }

        [Path("game/removeEquipmentFromEmployee")]
        string removeEquipmentFromEmployee(PlayerState player, Dictionary<string, string> query)
        {
            int position = intValue(query, "position"), old;
            if (position < 1 || position > player.team.Count || !player.worn.TryGetValue(player.team[position - 1], out old))
                return reply(404, new { error = "no equipment at " + position });
            player.worn.Remove(player.team[position - 1]);
            knapsackGoodsAdd(player, old, 1);
            touch(player, "TEAM");
            return reply(200, new { });
        }
    }
}
