// Stand-in for the game's server: the recharge shop, its App Store purchases and the gift packs (bundles).
// The App Store's receipt verification is not here: a confirmed App Store order credits nothing, whatever its
// receipt, unless a test sets receiptsVerified.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        // A test's switch: while a test sets it, the receipt of a paid App Store order counts as verified.
        // Nothing else sets it (no option, no environment variable).
        public bool receiptsVerified { get; set; }

        class ShopGoods
        {
            public int id;
            public string appleId;      // App Store product id, "" when bought with game money
            public string name;
            public string icon;
            public string type;         // the currency gained
            public int price;
            public string currency;     // the currency paid, APPLE_MONEY: the App Store
            public int amount;          // gained, with the given bonus on top
            public int given;
        }

        static readonly ShopGoods[] shopGoods =
        {
            new ShopGoods { id = 1, appleId = "", name = "1000妖币", icon = "coin_1", type = "COIN", price = 10, currency = "MONEY", amount = 1000 },
            new ShopGoods { id = 2, appleId = "", name = "5500妖币", icon = "coin_2", type = "COIN", price = 50, currency = "MONEY", amount = 5000, given = 500 },
            new ShopGoods { id = 3, appleId = "", name = "50妖气", icon = "gas_1", type = "GAS", price = 200, currency = "COIN", amount = 50 },
            new ShopGoods { id = 4, appleId = "", name = "300妖气", icon = "gas_2", type = "GAS", price = 800, currency = "COIN", amount = 250, given = 50 },
            new ShopGoods { id = 5, appleId = "com.pelvabex.money60", name = "60哇币", icon = "money_1", type = "MONEY", price = 6, currency = "APPLE_MONEY", amount = 60 },
            new ShopGoods { id = 6, appleId = "com.pelvabex.money330", name = "330哇币", icon = "money_2", type = "MONEY", price = 30, currency = "APPLE_MONEY", amount = 300, given = 30 },
        };

        class Bundle
        {
            public int id;              // the Pack table's ID
            public int days;            // a monthly card pays its reward once a day for that many days
            public int price;
            public string currency;
            public Dictionary<string, int> reward;
        }

        static readonly Bundle[] bundles =
        {
            new Bundle { id = 1, price = 50, currency = "GAS", reward = new Dictionary<string, int> { { "COIN", 300 }, { "MONEY", 10 } } },
            new Bundle { id = 2, days = 30, price = 60, currency = "MONEY", reward = new Dictionary<string, int> { { "MONEY", 20 } } },
            new Bundle { id = 3, price = 30, currency = "MONEY", reward = new Dictionary<string, int> { { "COIN", 1000 }, { "GAS", 100 } } },
        };

        static ShopGoods findGoods(Predicate<ShopGoods> match)
        {
            return Array.Find(shopGoods, match);
        }

        [Path("game/getShopInfo")]
        string getShopInfo(PlayerState player, Dictionary<string, string> query)
        {
            List<object> goods = new List<object>();
            foreach (ShopGoods g in shopGoods)
                goods.Add(new { goods_id = g.id, goods_appleid = g.appleId, name = g.name, icon = g.icon, type = g.type, price = g.price, currency_type = g.currency, given = g.given });
            return reply(200, new { goods = goods });
        }

        // paid with game money: answers what was gained
        [Path("game/buyInShop")]
        string buyInShop(PlayerState player, Dictionary<string, string> query)
        {
            ShopGoods g = findGoods(x => x.id.ToString() == value(query, "goods_id"));
            if (null == g || "APPLE_MONEY" == g.currency)
                return reply(404, new { error = "no goods " + value(query, "goods_id") });
            if (player.shopMoney(g.currency) < g.price)
                return reply(403, new { error = "not enough " + g.currency });
            player.shopAdd(g.currency, -g.price);
            player.shopAdd(g.type, g.amount + g.given);
            return reply(200, new { price = g.amount + g.given, currency_type = g.type });
        }

        [Path("game/orderIAP4apple")]
        string orderIAP4apple(PlayerState player, Dictionary<string, string> query)
        {
            ShopGoods g = findGoods(x => "" != x.appleId && x.appleId == value(query, "goods_appleid"));
            if (null == g)
                return reply(404, new { error = "no goods " + value(query, "goods_appleid") });
            string orderId = Guid.NewGuid().ToString("N");
            player.shopOrders[orderId] = g.id;
            return reply(200, new { order_id = orderId });
        }

        // the order is closed either way; a paid one with its receipt is credited once, only while receipts are verified
        [Path("game/confirmIAP4apple")]
        string confirmIAP4apple(PlayerState player, Dictionary<string, string> query)
        {
            int goodsId;
            string orderId = value(query, "order_id");
            if (player.shopOrders.TryGetValue(orderId, out goodsId))
            {
                player.shopOrders.Remove(orderId);
                ShopGoods g = findGoods(x => x.id == goodsId);
                if (receiptsVerified && "1" == value(query, "issuc") && "" != value(query, "receipt"))
                    player.shopAdd(g.type, g.amount + g.given);
            }
            return reply(200, new { });
        }

        // the first pack not bought yet
        [Path("game/getBundle")]
        string getBundle(PlayerState player, Dictionary<string, string> query)
        {
            Bundle b = Array.Find(bundles, x => !player.bundlesBought.Contains(x.id));
            if (null == b)
                return reply(404, new { error = "no bundle" });
            return reply(200, new { bundleid = b.id, days = b.days, price = b.price, currency_type = b.currency, reward = b.reward });
        }

        // answers the changes of the money (the price taken, the rewards added)
        [Path("game/buyBundle")]
        string buyBundle(PlayerState player, Dictionary<string, string> query)
        {
            Bundle b = Array.Find(bundles, x => x.id.ToString() == value(query, "bundleid"));
            if (null == b || player.bundlesBought.Contains(b.id))
                return reply(404, new { error = "no bundle " + value(query, "bundleid") });
            if (player.shopMoney(b.currency) < b.price)
                return reply(403, new { error = "not enough " + b.currency });
            player.bundlesBought.Add(b.id);
            Dictionary<string, int> delta = new Dictionary<string, int> { { b.currency, -b.price } };
            foreach (KeyValuePair<string, int> r in b.reward)
                delta[r.Key] = (delta.ContainsKey(r.Key) ? delta[r.Key] : 0) + r.Value;
            foreach (KeyValuePair<string, int> d in delta)
                player.shopAdd(d.Key, d.Value);
            if (b.days > 0)
            {
                player.cardDays = b.days - 1;
                player.cardLastDay = DateTime.UtcNow.Date;
            }
            return reply(200, new { reward = delta });
        }

        // game/getPlayerInfo's answer: on a new day the monthly card pays, and the answer carries that reward
        string withPackReward(PlayerState player, string answer)
        {
            if (player.cardDays <= 0 || player.cardLastDay >= DateTime.UtcNow.Date)
                return answer;
            player.cardDays--;
            player.cardLastDay = DateTime.UtcNow.Date;
            Bundle card = Array.Find(bundles, x => x.days > 0);
            JsonObject info = JsonNode.Parse(answer.Substring(answer.IndexOf(':') + 1)).AsObject();
            JsonObject reward = new JsonObject();
            foreach (KeyValuePair<string, int> r in card.reward)
            {
                player.shopAdd(r.Key, r.Value);
                reward[r.Key] = r.Value;
            }
            info["gas"] = player.gas;
            info["coin"] = player.coin;
            info["money"] = player.money;
            info["reward"] = reward;
            return "200:" + info.ToJsonString();
        }
    }
}
