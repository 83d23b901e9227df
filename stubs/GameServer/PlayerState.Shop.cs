// Stand-in for the game's server: what one account keeps of the recharge shop (App Store orders, gift packs, the monthly card).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class PlayerState
    {
        // App Store orders: order_id -> goods_id, removed when confirmed
        public Dictionary<string, int> shopOrders = new Dictionary<string, int>();
        // the gift packs bought (each once)
        public HashSet<int> bundlesBought = new HashSet<int>();
        // the monthly card: days of reward left and the last day it paid
        public int cardDays;
        public DateTime cardLastDay;

        // GAS, COIN, MONEY
        public int shopMoney(string currency)
        {
            return "GAS" == currency ? gas : "COIN" == currency ? coin : "MONEY" == currency ? money : 0;
        }

        public void shopAdd(string currency, int delta)
        {
            if ("GAS" == currency)
                gas += delta;
            else if ("COIN" == currency)
                coin += delta;
            else if ("MONEY" == currency)
                money += delta;
        }
    }
}
