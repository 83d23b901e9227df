/*
 * Holds the game-logic state of one map cell at grid position x,y: its card code, its exploration
 * status, its event and the two choices offered there. A cell starts locked with no event.
 * updateFromServer then fills it from a server dictionary, marks it explored and looks up its
 * event row through readDataFromDatabase. It also loads shop goods for merchant events and the
 * result of each selection, then records the event in the shared book. Derived properties read the
 * card code to give its rank, suit icon and joker flag.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Thing used in game logic, different from vision object
/// </summary>
public sealed class Room
{
    public enum TYPE
    {
        ENTRANCE,//入口
        EXIT,//出口
        NORMAL,//可以进入的房间
    }

    public enum STATUS
    {
        LOCK,//未揭开
        SELECTABLE,
        EXPLORERD,//已经揭开
        NONE,
    }

    public enum EVENT
    {
        NONE = 0,
        NORMAL = 1,
        INEVITABLE = 2,
        MERCHANT = 3,
        FUNCTION = 4,
    };

    /// <summary>
    /// 存储的位置，原点为开始的地方
    /// </summary>
    public int x, y;
    /// <summary>
    /// Card code whose first character is the rank and second the suit, or "GS"/"GB" for jokers;
    /// null until the server fills the room.
    /// </summary>
    public string poker;
    public int roomId;
    public TYPE roomType = TYPE.NORMAL;
    public STATUS status = STATUS.LOCK;
    /// <summary>
    /// Event kind, assigned from the Event table row inside readDataFromDatabase rather than from
    /// the server dictionary.
    /// </summary>
    public EVENT type = EVENT.NONE;
    public int eventId;
    public bool isFinish = false;
    public bool functionEnable;
    public string eventName;
    public string description;
    public string resourceID;
    public List<SelectionInfo> selections;
    public bool isRequestIlluminated = false;
    public List<Goods> goodsInShop;

    /// <summary>
    /// eventId starts at -1 so readDataFromDatabase skips the lookup. Exactly two selections are
    /// built, the count that updateFromServer and readDataFromDatabase index into.
    /// </summary>
    public Room(int x, int y)
    {
        this.x = x;
        this.y = y;
        eventId = -1;
        functionEnable = true;
        // name is already "x,y" here because x and y were set above, so a room at (2,-1) gives
        // both selections "2,-1".
        selections = new List<SelectionInfo>()
        {
            new SelectionInfo(name),
            new SelectionInfo(name),
        };
        goodsInShop = new List<Goods>();
    }

    public bool equalTo(int x, int y)
    {
        return this.x == x && this.y == y;
    }

    public bool equal(Room target)
    {
        if (null == target)
        {
            return false;
        }
        else
        {
            return target.x == x && target.y == y;
        }
    }

    public bool notAlreadyInit
    {
        get
        {
            return null == poker;
        }
    }

    public string name
    {
        get
        {
            return string.Format("{0},{1}", x, y);
        }
    }

    public bool IsJoker
    {
        get
        {
            return poker == "GS" || poker == "GB";
        }
    }

    /// <summary>
    /// For example "0H" gives "10" and "7S" gives "7"; jokers give "G", and a null poker throws.
    /// </summary>
    public string pokerNumber
    {
        get
        {
            var number = poker.Substring(0, 1);
            return "0" == number ? "10" : number;
        }
    }

    /// <summary>
    /// Merchant rooms, and function rooms whose function is still enabled, always report false; any
    /// other room reports true once either selection is marked chosen.
    /// </summary>
    public bool didChooseSelection
    {
        get
        {
            var result = false;
            if (type != EVENT.MERCHANT && !(type == EVENT.FUNCTION && functionEnable))
            {
                foreach (var item in selections)
                {
                    if (item.isChoosed)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
    }

    public string pokerIcon
    {
        get
        {
            var iconTable = new Dictionary<string, string>()
            {
                {"D","pve_flower_fangkuai" },
                {"C","pve_flower_mehua" },
                {"S","pve_flower_heitao" },
                {"H","pve_flower_hongtao" },
                {"GS","pve_number_bigjoker" },
                {"GB","pve_number_smalljoker" },
            };

            // Jokers are looked up by their full code and other cards by the second character, so
            // "0H" uses the "H" entry; a suit missing from the table throws KeyNotFoundException.
            return (poker == "GS" || poker == "GB") ? iconTable[poker] : iconTable[poker.Substring(1, 1)];
        }

    }

    /// <summary>
    /// Only the first goods entry with the same classId is reduced, and it is clamped at zero: a
    /// stock of 3 bought with a total of 5 leaves 0, not -2.
    /// </summary>
    public void updateGoodsInShop(Goods targetItem)
    {
        foreach (var item in goodsInShop)
        {
            if (item.classId == targetItem.classId)
            {
                item.total = Math.Max(item.total - targetItem.total, 0);
                break;
            }
        }
    }

    public void updateFromServer(Dictionary<string, object> info)
    {
        poker = info["poker"].ToString();
        roomId = info["room_id"].toInt();
        eventId = info["event_id"].toInt();
        isFinish = info["isfinish"].toBool();
        functionEnable = info["is_func_avail"].toBool();

        this.status = STATUS.EXPLORERD;

        readDataFromDatabase();

        // This check reads type, which is assigned inside the readDataFromDatabase callback just
        // above, so the lookup must come first.
        if (type == EVENT.MERCHANT)
        {
            readGoodsInShop(info);
        }

        if (info.ContainsKey("selections"))
        {
            var selectionList = info["selections"] as List<object>;

            // Only the first two entries are read, matching the two selections built in the
            // constructor; a shorter list throws.
            for (int i = 0; i < 2; ++i) {
                var selection = selectionList[i] as Dictionary<string, object>;

                selections[i].resultId = selection["result_id"].toInt();
                selections[i].itemId = selection["classid"].toInt();
                selections[i].total = selection["count"].toInt();

                selections[i].readDataFromDatabase();
            }
        }

        Director.Instance.Center.book.didGetAEvent(eventId, false);
    }

    void readGoodsInShop(Dictionary<string, object> info)
    {
        // The list is cleared before the key check, so a merchant update without goods leaves an
        // empty shop instead of stale stock.
        goodsInShop.Clear();
        if (!info.ContainsKey("merchant"))
            return;

        var list = info["merchant"] as List<object>;
        if (null != list && list.Count > 0)
        {
            foreach (Dictionary<string, object> itemInfo in list)
            {
                //item_order 货架位置
                //item_classid 货物Id
                //item_type  货物类型

                //currency_type 货币类型
                //price: 单价
                //count_of_packs: 总的包裹数量
                //count_per_pack: 单个包裹的数量

                var target = Goods.create(itemInfo["item_classid"].toInt(), itemInfo["item_type"] as string);

                target.orderId = itemInfo["item_order"].toInt();
                target.price = itemInfo["price"].toInt();
                target.countOfPacks = itemInfo["count_of_packs"].toInt();
                target.countPerPack = itemInfo["count_per_pack"].toInt();
                target.currencyType = itemInfo["currency_type"].ToString();
                // Remaining stock starts at the number of packs, and updateGoodsInShop later
                // reduces it.
                target.total = target.countOfPacks;
                goodsInShop.Add(target);
            }
        }
    }

    public void readDataFromDatabase()
    {
        // Zero and negative ids, including the constructor's -1, mean no event, so no query runs
        // and earlier event fields keep their values.
        if (eventId <= 0)
        {
            return;
        }

        string query = string.Format("select * from Event where eventID = '{0}'", eventId);
        Director.Instance.Center.databaseSearch(query, (result) => {
            if (result.Count > 0)
            {
                type = (EVENT)result["type"].toInt();
                eventName = result["eventName"].ToString();
                description = result["description"].ToString();
                resourceID = result["resourceID"].ToString();
                // The selection and battle columns are optional, and a missing one keeps that
                // selection's constructor default.
                if (result.ContainsKey("selection1"))
                {
                    selections[0].name = result["selection1"].ToString().Trim();
                }
                if (result.ContainsKey("needBattle1"))
                {
                    selections[0].directlyIntoBattle = result["needBattle1"].toBool();
                }

                if (result.ContainsKey("selection2"))
                {
                    selections[1].name = result["selection2"].ToString().Trim();
                }
                if (result.ContainsKey("needBattle2"))
                {
                    selections[1].directlyIntoBattle = result["needBattle2"].toBool();
                }
            }
        });
    }
}
