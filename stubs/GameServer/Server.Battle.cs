// Stand-in for the game's server: the TCP battle link on loopback in the framing of the game's ByteArray, a plain card game
// of the player (seat 1) against a stand-in opponent (seat 2), and the HTTP battle paths (PVP id, rewards).
// Client frame: int length (with these 4 bytes), payload (int code, fields), int unix seconds, 16 chars of
// lower(last 16 hex of MD5(payload + seconds + "pelvabex"))). Server frame: int length (with these 4 bytes), int code, fields.
// Ints are little-endian; a string is an int byte count and UTF-8 bytes; a box id is 2 bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        // the salt the game signs its frames with (AppConfig.tranformCode)
        const string TRANFORM_CODE = "pelvabex";
        const int BOX_MS = 2000;
        const int CARD_CD_MS = 1000;
        const int REWARD_INGREDIENT = 100001;

        // seconds from the start of a game to its end (one round)
        public int battleSeconds { get; set; } = 45;
        // the card ids dealt in turn (null: random ones of the Card table)
        public int[] battleCards { get; set; }
        int dealt;

        TcpListener battleLink;
        Timer battleClock;
        readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();
        readonly List<TcpClient> battleClients = new List<TcpClient>();
        readonly Random random = new Random();

        class Seat
        {
            public int seat;
            public string name;
            public int[] explorers;
            public List<int[]> hand = new List<int[]>();   // {serialNo, cardId}
            public Dictionary<int, Box> boxes = new Dictionary<int, Box>();   // by slot 1..
            public int score, bust;
        }

        class Box
        {
            public string id;
            public int poker;
        }

        class Table
        {
            public string id;
            public PlayerState player;
            public NetworkStream link;
            public int roomId = -1;
            public string pvpId;
            public Seat[] seats;
            public List<int> freeCards = new List<int>();
            public int nextSerial = 1, nextBox;
            public DateTime started = DateTime.MaxValue;
            public List<KeyValuePair<DateTime, Action>> later = new List<KeyValuePair<DateTime, Action>>();
            public bool over;

            public Seat at(int seat) { return seats[seat - 1]; }
        }

        partial void startBattleLink()
        {
            battleLink = new TcpListener(IPAddress.Loopback, tcpPort);
            battleLink.Start();
            tcpPort = ((IPEndPoint)battleLink.LocalEndpoint).Port;
            battleClock = new Timer(delegate { lock (stateLock) { foreach (Table t in tables.Values.ToList()) runDue(t); } }, null, 50, 50);
            new Thread(battleAcceptLoop) { IsBackground = true }.Start();
        }

        partial void stopBattleLink()
        {
            battleLink.Stop();
            battleClock.Dispose();
            lock (stateLock)
                battleClients.ForEach(c => c.Close());
        }

        void battleAcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = battleLink.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                lock (stateLock)
                    battleClients.Add(client);
                new Thread(() => serveBattle(client)) { IsBackground = true }.Start();
            }
        }

        void serveBattle(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] head = readExactly(stream, 4);
                        byte[] frame = readExactly(stream, BitConverter.ToInt32(head, 0) - 4);
                        Reader r = Reader.ofClientFrame(frame);
                        if (r != null)
                            lock (stateLock) { handleBattle(stream, r); }
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException) { }
                lock (stateLock)
                    battleClients.Remove(client);
            }
        }

        static byte[] readExactly(Stream stream, int count)
        {
            byte[] data = new byte[Math.Max(0, count)];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return data;
        }

        // reads the fields of one client frame
        class Reader
        {
            byte[] data;
            int pos;

            // null when the MD5 tail does not match
            public static Reader ofClientFrame(byte[] frame)
            {
                if (frame.Length < 24)
                    return null;
                int payload = frame.Length - 16;
                byte[] salted = frame.Take(payload).Concat(Encoding.UTF8.GetBytes(TRANFORM_CODE)).ToArray();
                string md5 = Convert.ToHexString(MD5.HashData(salted)).ToLower().Substring(16);
                if (md5 != Encoding.ASCII.GetString(frame, payload, 16))
                    return null;
                return new Reader { data = frame.Take(payload - 4).ToArray() };
            }

            public int i()
            {
                if (pos + 4 > data.Length)
                    return 0;
                pos += 4;
                return BitConverter.ToInt32(data, pos - 4);
            }

            public string s()
            {
                int n = i();
                n = Math.Min(Math.Max(n, 0), data.Length - pos);
                pos += n;
                return Encoding.UTF8.GetString(data, pos - n, n);
            }
        }

        // a server frame: ints, strings and 2-char box ids (char[])
        static void send(Table table, int code, params object[] fields)
        {
            if (table.link != null && !write(table.link, code, fields))
                table.link = null;
        }

        static bool write(NetworkStream link, int code, params object[] fields)
        {
            List<byte> body = new List<byte>(BitConverter.GetBytes(code));
            foreach (object f in fields)
            {
                if (f is int)
                    body.AddRange(BitConverter.GetBytes((int)f));
                else if (f is char[])
                    body.AddRange(Encoding.ASCII.GetBytes((char[])f));
                else
                {
                    byte[] text = Encoding.UTF8.GetBytes((string)f);
                    body.AddRange(BitConverter.GetBytes(text.Length));
                    body.AddRange(text);
                }
            }
            body.InsertRange(0, BitConverter.GetBytes(body.Count + 4));
            try { link.Write(body.ToArray()); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { return false; }
            return true;
        }

        // a box id on the link: 2 chars, blank for none
        static char[] boxId(string id)
        {
            return (id ?? "").PadRight(2).ToCharArray(0, 2);
        }

        void handleBattle(NetworkStream stream, Reader r)
        {
            int code = r.i();
            PlayerState player;
            if (!byToken.TryGetValue(r.s(), out player))
                return;
            switch (code)
            {
                case 13000:   // C_HEART_BEAT
                    write(stream, 33000);
                    return;
                case 10001:   // C_LOGIN: the token is known, the link is the player's
                    return;
                case 10002:   // C_CREATE_LINK
                    write(stream, 20002);
                    return;
                case 11001:   // C_NEW_GAME_PVE: room id
                case 11002:   // C_NEW_GAME_PVP: pvp id
                    Table table = newTable(player, stream);
                    if (code == 11001)
                        table.roomId = r.i();
                    else
                        table.pvpId = r.s();
                    send(table, 21000, table.id, 1);   // S_NEW_GAME: table id, seat
                    return;
            }
            Table t;
            if (!tables.TryGetValue(r.s(), out t) || t.player != player)
                return;
            t.link = stream;
            switch (code)
            {
                case 10003:   // C_LINK_TABLE
                    send(t, 20003);
                    break;
                case 11005:   // C_GAMEINFO
                    sendGameInfo(t);
                    break;
                case 11003:   // C_SELECT_CARD: the free card
                    startGame(t, r.i());
                    break;
                case 12000:   // C_TREASURE_BOX: slot
                    newBox(t, t.at(1), r.i());
                    break;
                case 12010:   // C_PLAY_CARD: serial, target seat, slot (0: none)
                    playCard(t, t.at(1), r.i(), r.i(), r.i());
                    break;
                case 12011:   // C_DISCARD_CARD: serial
                    int serial = r.i();
                    int[] card = t.at(1).hand.Find(c => c[0] == serial);
                    if (card != null && !t.over)
                    {
                        t.at(1).hand.Remove(card);
                        send(t, 23002, 1, card[1], card[0], 0);   // S_DISCARD_CARD: seat, card id, serial, -
                    }
                    break;
            }
        }

        Table newTable(PlayerState player, NetworkStream stream)
        {
            foreach (string old in tables.Where(p => p.Value.player == player).Select(p => p.Key).ToList())
                tables.Remove(old);
            Table t = new Table { id = Guid.NewGuid().ToString("N").Substring(0, 12), player = player, link = stream };
            t.seats = new[]
            {
                new Seat { seat = 1, name = player.nickname, explorers = (player.team.Count > 0 ? player.team : player.employees).Take(5).ToArray() },
                new Seat { seat = 2, name = "对手", explorers = new[] { 1004, 1005, 1006 } },
            };
            foreach (Seat s in t.seats)
                for (int i = 0; i < 2; i++)
                    s.hand.Add(new[] { t.nextSerial++, randomCard() });
            for (int i = 0; i < 3; i++)
                t.freeCards.Add(randomCard());
            tables[t.id] = t;
            return t;
        }

        int randomCard()
        {
            if (battleCards != null)
                return battleCards[dealt++ % battleCards.Length];
            List<Dictionary<string, object>> cards = Tables.query("select CardID from Card");
            return Convert.ToInt32(cards[random.Next(cards.Count)]["CardID"]);
        }

        // S_GAMEINFO: left seconds, round seconds, card cd ms, weather, -, the free cards to choose, own seat and hand, the seats
        void sendGameInfo(Table t)
        {
            List<object> f = new List<object> { battleSeconds, battleSeconds, CARD_CD_MS, 0, 0, t.freeCards.Count };
            f.AddRange(t.freeCards.Cast<object>());
            f.Add(1);
            f.Add(t.at(1).hand.Count);
            foreach (int[] c in t.at(1).hand)
                f.AddRange(new object[] { c[0], c[1] });
            f.Add(t.seats.Length);
            foreach (Seat s in t.seats)
            {
                f.AddRange(new object[] { s.seat, -1, 0, s.name, 0, s.bust, s.hand.Count, s.explorers.Length });
                foreach (int classId in s.explorers)
                    f.AddRange(new object[] { classId, 1, boxId(null), 0 });
            }
            send(t, 21005, f.ToArray());
        }

        void startGame(Table t, int freeCard)
        {
            if (t.started != DateTime.MaxValue)
                return;
            t.started = DateTime.UtcNow;
            int[] own = { t.nextSerial++, freeCard }, other = { t.nextSerial++, randomCard() };
            t.at(1).hand.Add(own);
            t.at(2).hand.Add(other);
            send(t, 21003, 2, 1, own[0], own[1], 2, other[0], other[1]);   // S_GAME_START: each seat's free card
            // the opponent explores, the weather changes, the opponent plays a card on the player, the round ends
            at(t, 1000, () => newBox(t, t.at(2), 1, BOX_MS * 3));
            at(t, 3000, () => send(t, 25000, 0, 2));   // S_WEATHER_CHANGES: sunny to heavy rain
            at(t, 6000, () => playCard(t, t.at(2), t.at(2).hand[0][0], 1, 0));
            at(t, battleSeconds * 1000, () => gameOver(t));
        }

        static void at(Table t, int ms, Action action)
        {
            t.later.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(ms), action));
        }

        void runDue(Table t)
        {
            DateTime now = DateTime.UtcNow;
            foreach (KeyValuePair<DateTime, Action> a in t.later.Where(a => a.Key <= now).ToList())
            {
                t.later.Remove(a);
                if (!t.over)
                    a.Value();
            }
        }

        void newBox(Table t, Seat s, int slot, int ms = BOX_MS)
        {
            if (slot < 1 || slot > s.explorers.Length || s.boxes.ContainsKey(slot) || t.over)
                return;
            Box box = new Box { poker = random.Next(1, 11) };
            box.id = (box.poker % 10) + ((char)('a' + t.nextBox++ % 26)).ToString();
            s.boxes[slot] = box;
            send(t, 22000, s.seat, slot, boxId(box.id), ms, s.bust, 0);   // S_TREASURE_BOX
            at(t, ms, () => openBox(t, s, slot, box, 0));
        }

        // S_OWNER/OTHER_TREASURE_BOX_OPEN: opener, effect card (0: none), box seat, slot, score, bust, cards
        void openBox(Table t, Seat s, int slot, Box box, int effectCard)
        {
            Box now;
            if (!s.boxes.TryGetValue(slot, out now) || now != box)
                return;
            s.boxes.Remove(slot);
            s.score += 1;
            s.bust += box.poker;
            int[] card = { t.nextSerial++, randomCard() };
            s.hand.Add(card);
            if (s.seat == 1)
                send(t, 22001, 1, effectCard, 1, slot, s.score, s.bust, 1, card[0], card[1]);
            else
                send(t, 22002, 2, effectCard, 2, slot, s.score, s.bust, 1);
        }


        // the card's effect (Effect table) as its message; a card that needs a box where there is none is returned
        void playCard(Table t, Seat s, int serial, int targetSeat, int slot)
        {
            int[] card = s.hand.Find(c => c[0] == serial);
            if (card == null || t.over)
                return;
            s.hand.Remove(card);
            send(t, 23000, s.seat, s.hand.Count, card[1], card[0], 0);   // S_PLAY_CARD: seat, cards left, card id, serial, -
            List<Dictionary<string, object>> rows = Tables.query("select EffectID from Effect where CardID = " + card[1]);
            int effect = rows.Count > 0 ? Convert.ToInt32(rows[0]["EffectID"]) : 0;
            Seat target = t.at(targetSeat == 2 ? 2 : 1), other = t.at(3 - s.seat);
            if (slot == 0)
                slot = target.boxes.Count > 0 ? target.boxes.Keys.Min() : 1;
            Box box;
            target.boxes.TryGetValue(slot, out box);
            int ms = 3000;
            switch (effect)
            {
                case 2000:   // KEY: the box of the own seat opens at once
                    if (box != null && target == s) { openBox(t, target, slot, box, card[1]); return; }
                    break;
                case 2001:   // GREED: a new box drops on an explorer without one
                    slot = Enumerable.Range(1, target.explorers.Length).FirstOrDefault(i => !target.boxes.ContainsKey(i));
                    if (slot > 0)
                    {
                        Box greed = new Box { poker = random.Next(1, 11) };
                        greed.id = (greed.poker % 10) + "g";
                        target.boxes[slot] = greed;
                        send(t, 23205, s.seat, target.seat, slot, boxId(greed.id), BOX_MS, target.bust, 0);
                        at(t, BOX_MS, () => openBox(t, target, slot, greed, 0));
                        return;
                    }
                    break;
                case 2002:   // THREATEN: seat, target seat, slot, ms
                    if (box != null) { send(t, 23209, s.seat, target.seat, slot, BOX_MS); return; }
                    break;
                case 2003:   // PEEK: the opponent's box ids; the opponent's peek: invoker, seat
                    if (s.seat == 2) { send(t, 23104, s.seat, other.seat); return; }
                    List<object> ids = new List<object> { other.boxes.Count };
                    ids.AddRange(other.boxes.Values.Select(b => (object)boxId(b.id)));
                    send(t, 23103, ids.ToArray());
                    return;
                case 2004:   // RETURN: invoker, seat, slot, bust
                case 2010:   // BOMB: invoker, seat, slot, bust, score
                    if (box != null)
                    {
                        target.boxes.Remove(slot);
                        if (effect == 2004)
                            send(t, 23101, s.seat, target.seat, slot, target.bust);
                        else
                            send(t, 23105, s.seat, target.seat, slot, target.bust, s.score);
                        return;
                    }
                    break;
                case 2006:   // FROZEN: invoker, seat, ms
                    send(t, 23115, s.seat, other.seat, ms);
                    return;
                case 2008:   // HEIST: heister, prey, new serial, prey's serial, card id
                    if (other.hand.Count > 0)
                    {
                        int[] prey = other.hand[0];
                        other.hand.Remove(prey);
                        int[] got = { t.nextSerial++, prey[1] };
                        s.hand.Add(got);
                        send(t, 23107, s.seat, other.seat, got[0], prey[0], prey[1]);
                        return;
                    }
                    break;
                case 2009:   // BLIND: invoker, seat, -; the end after ms: seat, bust limit, the boxes
                    send(t, 23110, s.seat, other.seat, ms);
                    at(t, ms, () =>
                    {
                        List<object> end = new List<object> { other.seat, 21, other.boxes.Count };
                        foreach (KeyValuePair<int, Box> b in other.boxes)
                            end.AddRange(new object[] { b.Key, boxId(b.Value.id) });
                        send(t, 23111, end.ToArray());
                    });
                    return;
                case 2011: case 2013: case 2014: case 2015:   // TORCH, UMBRELLA, LIGHTNING_ROD, WINDBREAKER: invoker, seat, slot, ms
                    send(t, new Dictionary<int, int> { { 2011, 23117 }, { 2013, 23121 }, { 2014, 23123 }, { 2015, 23125 } }[effect],
                         s.seat, target.seat, slot, ms);
                    return;
                case 2012: case 2016:   // WATER_BAG, POO: seat, target seat, slot
                    if (box != null) { send(t, effect == 2012 ? 23119 : 23127, s.seat, target.seat, slot); return; }
                    break;
                case 2028:   // MAGIC_WAND: invoker, seat, slot, new card
                    if (box != null)
                    {
                        int[] wand = { t.nextSerial++, randomCard() };
                        s.hand.Add(wand);
                        send(t, 23129, s.seat, target.seat, slot, wand[0], wand[1]);
                        return;
                    }
                    break;
                case 2029:   // LOTTERY: seat, target seat, slot, bust; the box opens
                    if (box != null)
                    {
                        send(t, 23207, s.seat, target.seat, slot, target.bust);
                        openBox(t, target, slot, box, 0);
                        return;
                    }
                    break;
            }
            s.hand.Add(card);
            send(t, 23001, s.seat, s.hand.Count, card[1], card[0]);   // S_INVALID_PLAY_CARD: seat, cards, card id, serial
        }

        void gameOver(Table t)
        {
            int a = t.at(1).score, b = t.at(2).score;
            int winner = a > b ? 1 : a < b ? 2 : 0;
            send(t, 21001, winner);   // S_GAMEOVER: the winner's seat, 0: a draw
            t.over = true;
            t.player.battleRewards = winner == 1 ? 20 : 5;
            DungeonRoom room = null == t.player.dungeon ? null : t.player.dungeon.rooms.Find(r => r.roomId == t.roomId);
            if (null != room && winner == 1)
                room.finished = true;
            if (winner == 1)
                t.player.battlesWon++;
            t.player.battleRoomId = t.roomId;
            t.player.battlePvpId = t.pvpId;
            tables.Remove(t.id);
        }

        [Path("game/newPVP")]
        string newPVP(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { pvp_id = Guid.NewGuid().ToString("N").Substring(0, 8) });
        }

        [Path("game/claimPVEReward")]
        string claimPVEReward(PlayerState player, Dictionary<string, string> query)
        {
            return claimReward(player, player.battleRoomId.ToString() == value(query, "room_id") && player.battlePvpId == null);
        }

        [Path("game/claimPVPReward")]
        string claimPVPReward(PlayerState player, Dictionary<string, string> query)
        {
            return claimReward(player, player.battlePvpId != null && player.battlePvpId == value(query, "pvp_id"));
        }

        // coins for the game (more for a win) and, for a win, an ingredient: to the dungeon's resources if it has it, else to the knapsack
        string claimReward(PlayerState player, bool thatBattle)
        {
            if (!thatBattle || player.battleRewards <= 0)
                return reply(404, new { error = "no battle to reward" });
            List<object> rewards = new List<object> { new { type = "COIN", count = player.battleRewards } };
            player.coin += player.battleRewards;
            if (player.battleRewards >= 20)
            {
                rewards.Add(new { type = "INGREDIENT", classid = REWARD_INGREDIENT, count = 2 });
                int[] resource = null == player.battlePvpId && null != player.dungeon ? dungeonResource(player.dungeon, REWARD_INGREDIENT) : null;
                if (null != resource)
                    resource[1] += 2;
                else
                    knapsackAdd(player, REWARD_INGREDIENT, 2);
            }
            player.battleRewards = 0;
            return reply(200, new { rewards = rewards });
        }
    }
}
