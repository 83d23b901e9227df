/*
 * Decodes messages arriving from the game server into dispatcher events, and builds the two
 * outgoing requests that join a table and fetch its state. handleReceiveDataFromServer reads a
 * leading int code, then reads the rest of the message field by field in a fixed order per code,
 * so each case must consume exactly the fields the server wrote, in the same order. Most gameplay
 * messages become an EFFECT event carrying an EffectContext, while box, card and game-over
 * messages are wrapped by sendTransferEffectEvent into a TRANSFER effect. The Actor stored in
 * DataCenter is shared state: S_LOGIN creates it and sets the token, S_NEW_GAME fills table and
 * seat, and requestLinkTable and requestGameInfo send both back, so login and a new game must come
 * before either request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReadSteamHandler
{
    /// <summary>
    /// Message codes exchanged with the server; every incoming message starts with one of these as
    /// an int. C_ codes are mostly written by the client and S_ codes read from it, but
    /// C_NOT_AVAILABLE and C_RECONNECT also arrive and are handled in the receive switch. Only the
    /// numeric values matter, not declaration order, because the switch casts the raw int to this
    /// enum.
    /// </summary>
    public enum SERVER_CODE
    {
        /// <summary>
        /// Handled on receipt: raises GAME_NOT_AVAILABLE and reads no further fields.
        /// </summary>
        C_NOT_AVAILABLE = 0,		//服务器不可用
        /// <summary>
        /// Handled on receipt by sending C_LINK_TABLE again with the stored token and table ID.
        /// </summary>
        C_RECONNECT = 1,            //长链接断开，本地重新房间号

        /// <summary>
        /// Its reply S_LOGIN carries the token and creates the shared Actor.
        /// </summary>
        C_LOGIN = 10001,        //登录
        S_LOGIN = 20001,

        C_CREATE_LINK = 10002,  //创建房间
        S_CREATE_LINK = 20002,

        C_LINK_TABLE = 10003,   //连接要进入的房间
        S_LINK_TABLE = 20003,

        /// <summary>
        /// The new-game request variants all share the single reply code S_NEW_GAME, which carries
        /// the table ID and seat.
        /// </summary>
        C_NEW_GAME = 11000,     //新开一局游戏
        C_NEW_GAME_PVE = 11001,
        C_NEW_GAME_PVP = 11002,
        S_NEW_GAME = 21000,

        C_SELECT_CARD = 11003,  //抽取侦察卡

        /// <summary>
        /// S_GAMEOVER carries a single int; S_GAMEOVER_EXCEPTION has no case in the switch and
        /// falls to the default branch.
        /// </summary>
        S_GAMEOVER = 21001,     //游戏结束
        S_GAMEOVER_EXCEPTION=21002,
        S_GAME_START = 21003,   //下发游戏卡牌信息,伺服器通知其他玩家

        /// <summary>
        /// C_GAMEINFO is written by requestGameInfo; the reply S_GAMEINFO is parsed by
        /// readGameInfo.
        /// </summary>
        C_GAMEINFO = 11005,     //请求当前游戏信息
        S_GAMEINFO = 21005,     //下发当前游戏信息

        /// <summary>
        /// Request and reply numbers here are not paired by a fixed offset, for example 12011 and
        /// 23002, so each reply has to be matched by name.
        /// </summary>
        C_DISCARD_CARD = 12011,     //弃牌
        S_DISCARD_CARD = 23002,

        C_TREASURE_BOX = 12000,     //开宝箱
        S_TREASURE_BOX = 22000,		//通知开宝箱玩家的信息

        C_PLAY_CARD = 12010,     //请求打出侦查卡
        S_PLAY_CARD = 23000,
        S_INVALID_PLAY_CARD = 23001,    //非法请求

        /// <summary>
        /// S_GET_A_CARD and S_GET_A_FREE_CARD share one case; only the free variant sets the
        /// continue flag to true.
        /// </summary>
        S_GET_A_CARD = 23200,			//通知其他玩家，抽牌成功，牌数增加

        S_GET_A_FREE_CARD = 23201,		//奖励可抽侦查卡时，通知其他玩家抽牌

        /// <summary>
        /// In the OPEN and _21 owner/other pairs, owner messages carry card data while other
        /// messages carry only counts and are filled with placeholder cards.
        /// </summary>
        S_OWNER_TREASURE_BOX_OPEN = 22001,	//宝箱打开，打给开箱子的玩家
        S_OTHER_TREASURE_BOX_OPEN = 22002,	//宝箱打开，打给没有开箱子的玩家

        S_OWNER_TREASURE_BOX_21 = 22003,	//宝箱打开，打给开箱子的玩家
        S_OTHER_TREASURE_BOX_21 = 22004,	//宝箱打开，打给没有开箱子的玩家

        /// <summary>
        /// The CAUSED_21 pair is handled in one case; there the seat compared with the local seat,
        /// not the code, decides whether card data follows.
        /// </summary>
        S_OWNER_OPEN_BOX_CAUSED_21 = 22007,	//由于默认开始21点打给开箱子的玩家
        S_OTHER_OPEN_BOX_CAUSED_21 = 22008,	//由于默认开始21点打给没有开箱子的玩家

        S_OPEN_BOX_FOR_ENEMY = 22009,   //替敌方开箱子

        /// <summary>
        /// Parsed through readTreasureBoxInfo and then turned into a BUST effect; S_BUST_BATTLE_END
        /// has no case and is ignored.
        /// </summary>
        S_TREASURE_BOX_BUST = 22005,		//宝箱打开，将宝箱status = 1， bust,通知执行的Actor
        S_BUST_BATTLE_END = 22006,		//通知弃标完毕,发送赢家(0:平局)

        /// <summary>
        /// Effect codes in this block are neither contiguous nor listed in numeric order;
        /// S_EFFECT_FROZEN_END is recognised but produces no event.
        /// </summary>
        S_EFFECT_RETURN		= 23101,	//返回效果 	由宝箱引起的
        S_EFFECT_HEIST		= 23107,	//繁育效果 

        S_EFFECT_FROZEN_START	= 23115,		//冰冻效果 
        S_EFFECT_FROZEN_END		= 23116,		//解冻效果

        S_EFFECT_BLIND_START	= 23110,		//蒙蔽效果
        S_EFFECT_BLIND_END		= 23111,		//蒙蔽解除

        S_EFFECT_PEEK			= 23103,		//透视效果
        S_EFFECT_PEEK_OTHER		= 23104,		//对手透视效果
        S_EFFECT_BOMB			= 23105,		//炸弹效果

        S_EFFECT_TORCH = 23117,			//火把
        S_EFFECT_WATER_BAG = 23119,		//小水壶
        S_EFFECT_UMBRELLA = 23121,		//雨伞
        S_EFFECT_LIGHTNING_ROD = 23123,	//避雷针
        S_EFFECT_WINDBREAKER = 23125,	//防风外套
        S_EFFECT_POO = 23127,           //拉屎

        S_EFFECT_MAGIC_WAND = 23129,	//魔法棒

        S_EFFECT_GREED = 23205,  //贪婪
        S_EFFECT_TREATEN = 23209,  //威胁宝箱
        S_EFFECT_LOTTERY = 23207, //彩票

        S_EFFECT_ICE_CUBE = 23211,  //冰块

        S_EFFECT_NAIL_EXPLORER = 23215,  //钉子
        S_EFFECT_BUBBLE = 23213,  //肥皂泡
        S_EFFECT_NAIL_BOX = 23217,  //钉子
        S_EFFECT_CARDIOTONIC = 23219,  //强心针
        S_EFFECT_KITE = 23220,  //风筝
        S_EFFECT_VACUUM = 23222,  //真空管
        S_EFFECT_SECCOTINE = 23224,  //502


        /// <summary>
        /// Handled as a HUMIDITY_BOX effect with a seat and three more ints.
        /// </summary>
        S_EFFECT_HUMIDITY = 24001,	//潮湿

        //convert weather to S_EFFECT
        S_EFFECT_SCRAPING_FLY = 25001,	//刮骨毒蝇
        /// <summary>
        /// Several of these weather codes map to one Effect.TYPE through small per-case
        /// dictionaries in the switch; a new code needs both a case label and a dictionary entry,
        /// or the lookup throws KeyNotFoundException.
        /// </summary>
        S_EFFECT_EXPLORER_SUNSTROKE = 25011,    //中暑
        S_EFFECT_BURY   = 25002,	//掩埋
        S_EFFECT_WASH_AWAY_DECK = 25012,    //洪水
        /// <summary>
        /// Handled together with S_EFFECT_CURSE_HAILRAIN_HIT and yields the CURSE_HAILRAIN_HIT
        /// effect type; S_EFFECT_SNOW_FROZEN_EXPLORER yields FROZEN_EXPLORER instead.
        /// </summary>
        S_EFFECT_SNOW_FROZEN_DECK = 25013,  //寒潮
        S_EFFECT_SNOW_FROZEN_EXPLORER = 25014,  //寒潮
        S_EFFECT_BURNING = 25003,	//爆燃
        S_EFFECT_BURNED = 25004,	//兔死狐悲
        S_EFFECT_LIGHT_BOX = 25005,	//点燃
        S_EFFECT_LIGHTNING_HIT = 25006,	//以身饲电
        S_EFFECT_LIGHTNING_AVOID = 25007,	//避免雷击

        S_EFFECT_LIGHTNING_HIT_BOX = 25008, //雷击

        S_EFFECT_BURN_DOWN_THE_DECK = 25010, //焚城
        S_EFFECT_ROLL_UP_EXPLORER = 25015,  //卷入
        S_EFFECT_SWAP_DECK = 25016,    //对换
        S_EFFECT_POLLUTE_EXPLORER = 25017,    //污染

        S_EFFECT_CURSE_LIGHTNING_HIT = 25101,	    //以身饲电
        S_EFFECT_CURSE_HAILRAIN_HIT = 25102,        //神罚冰雹
        S_EFFECT_CURSE_FIRBALLRAIN_HIT = 25103,     //惩罚火球

        S_EFFECT_DECK_BURNING = 25018, //火烧牌库
        S_EFFECT_DECK_FLOOD = 25019, //洪水
        S_EFFECT_DECK_FILL_WITH_ICECUBES = 25022, //冰块
        S_EFFECT_HAIL_HIT_BOX = 25020,          //冰雹砸箱子
        S_EFFECT_HAIL_STUN_EXPLORER = 25021,    //霰击

        /// <summary>
        /// Reported against the local actor's own seat, since the message itself carries no seat.
        /// </summary>
        S_WEATHER_CHANGES = 25000,//天气改变

        /// <summary>
        /// Both curse-weather messages become WEATHER effects whose first userInfo item records the
        /// cause, so a consumer can tell their two different field layouts apart.
        /// </summary>
        S_CURSE_WEATHER_BY_BUSTPOINT = 25100,
        S_CURSE_WEATHER_BY_MATERIAL = 25200,

        //Heartbeat
        C_HEART_BEAT = 13000,
        /// <summary>
        /// Answered by raising SOCKET_KEEP_ALIVE; C_HEART_BEAT itself is not written anywhere in
        /// this class.
        /// </summary>
        S_HEART_BEAT = 33000,
    }

    /// <summary>
    /// Private constructor: every member is static, so the class is never instantiated.
    /// </summary>
    private ReadSteamHandler() { }

    /// <summary>
    /// Fetches the shared Actor from DataCenter; the as cast yields null when the entry is missing
    /// or not an Actor, and callers here dereference the result directly, so login must have stored
    /// it first.
    /// </summary>
    public static Actor getActor()
    {
        return (Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor);
    }

    //服务器数据解析
    public static void handleReceiveDataFromServer(ByteArray result)
    {
        // The leading int selects the case; every later read continues from where this one
        // stopped.
        int code = result.readInt();

        // For codes not declared in the enum, ToString prints the bare number.
        Debug.Log(((SERVER_CODE)code).ToString());

        // C# evaluates call arguments left to right, so in new Card(result.readInt(),
        // result.readInt()) the first int read becomes the first argument; every case depends on
        // this ordering.
        switch ((SERVER_CODE)code)
        {
            //服务器不可用
            case SERVER_CODE.C_NOT_AVAILABLE:
                Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.GAME_NOT_AVAILABLE));
                break;
            //长链接断开
            case SERVER_CODE.C_RECONNECT:
                // Rejoins the stored table with the existing token and tableID, so both must
                // already be set by a login and a new game.
                requestLinkTable();
                break;

            //登录验证
            case SERVER_CODE.S_LOGIN:
                {
                    // A new Actor replaces any earlier one under the ACTOR key before the token is
                    // read; the token is length-prefixed, with the int length read first and
                    // passed to readString.
                    Actor actor = new Actor();

                    Director.Instance.Center.push(DataCenter.TKEY.ACTOR, actor);
                    actor.token = result.readString(result.readInt());

                    // Listeners receive LOGIN only after the token has been set.
                    Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.LOGIN));

                    break;
                }
            //创建新Link Table
            case SERVER_CODE.S_CREATE_LINK:
                {
                    // Hands over to the battle object to start a new game; no fields are read from
                    // this message.
                    Director.Instance.Center.battle.tryToCreateNewGame();
                    break;
                }
            //开启新对局 
            case SERVER_CODE.S_NEW_GAME:
                {
                    Actor actor = getActor();

                    // The table ID is length-prefixed like the token; the seat ID follows it and
                    // is later compared with seats in other messages to tell the local player's
                    // data from an opponent's.
                    actor.tableID = result.readString(result.readInt());
                    actor.seatID = result.readInt();

                    Debug.Log("get a table id from server:" + actor.tableID);

                    // Joining the table right away triggers the S_LINK_TABLE reply handled below.
                    requestLinkTable();

                    break;
                }
            case SERVER_CODE.S_LINK_TABLE:
                {
                    //reconnect will auto read previous game info
                    Battle battle = Director.Instance.Center.at(DataCenter.TKEY.BATTLE) as Battle;
                    // Game info is requested only when no battle is running; a battle already in
                    // progress, as after a reconnect, skips the request, and a missing BATTLE
                    // entry counts as not in battle.
                    if (battle == null || !battle.isInBattle())
                    {
                        requestGameInfo();
                    }
                    break;
                }
            //查看当前游戏状态
            case SERVER_CODE.S_GAMEINFO:
                {
                    readGameInfo(result);
                    break;
                }
            case SERVER_CODE.S_GAME_START:
                {
                    // Cards are keyed by serial number; a repeated serial overwrites the earlier
                    // entry, so the dictionary can end up holding fewer than count cards.
                    Event e = new Event(Event.EVENT.GAME_START);

                    int count = result.readInt();

                    Dictionary<int, Card> cards = new Dictionary<int, Card>();
                    
                    // The dictionary is added before it is filled; since the event holds a
                    // reference, listeners see the filled contents.
                    e.userInfo.Add(cards);
                    for (int i = 0; i < count; i++)
                    {
                        int serialNo = result.readInt();
                        cards[serialNo] = new Card(result.readInt(), result.readInt());
                    }

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_GET_A_FREE_CARD:
            case SERVER_CODE.S_GET_A_CARD:
                {
                    Event e = new Event(Event.EVENT.S_GET_A_CARD);

                    // Own-seat draws carry the card's two ints; for other seats no card fields are
                    // read and a (-1, -1) placeholder is sent, so the drawn card stays hidden.
                    int seatID = result.readInt();
                    bool isSelf = (seatID == getActor().seatID);
                    // userInfo ends as [canContinue, seatID, card], with canContinue true only for
                    // S_GET_A_FREE_CARD.
                    bool canContinue = code == (int)SERVER_CODE.S_GET_A_FREE_CARD;
                    e.userInfo.Add(canContinue);
                    e.userInfo.Add(seatID);

                    e.userInfo.Add(isSelf ? new Card(result.readInt(), result.readInt()) : new Card(-1, -1));

                    sendTransferEffectEvent(e);
                    break;
                }
            //开宝箱
            case SERVER_CODE.S_TREASURE_BOX:
                {
                    // readTreasureBoxInfo consumes the fields and dispatches GET_TREASURE_BOX
                    // itself, so the returned list is not needed here.
                    readTreasureBoxInfo(result, (SERVER_CODE)code);
                    break;
                }
            //开宝箱爆牌
            case SERVER_CODE.S_TREASURE_BOX_BUST:
                {
                    // For a bust the returned list is [seatID, int read in the bust branch, the
                    // first int after the seat, final int]; index 0 becomes the context seat and
                    // the other three become context userInfo in that order.
                    ArrayList data = readTreasureBoxInfo(result, (SERVER_CODE)code);
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context = new EffectContext(Effect.TYPE.BUST, (int)data[0]);
                    // GetRange(1, Count - 1) copies everything after the seat; for example, a
                    // 4-item list yields its items 1 to 3.
                    context.userInfo.AddRange(data.GetRange(1, data.Count - 1));
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            //广播玩家开箱子
            case SERVER_CODE.S_OWNER_TREASURE_BOX_OPEN:
            case SERVER_CODE.S_OTHER_TREASURE_BOX_OPEN:
                {
                    // Field order: seat, effect card ID, four ints, card count, then per card a
                    // serial number and card ID, read only for the owner code.
                    int seatID = result.readInt();
                    int effectCardID = result.readInt();
                    ArrayList data = new ArrayList();

                    data.Add(result.readInt());
                    data.Add(result.readInt());
                    data.Add(result.readInt());
                    data.Add(result.readInt());

                    int count = result.readInt();

                    ArrayList cards = new ArrayList();
                    for (int i = 0; i < count; i++)
                    {
                        // Other players get a (-1, -1) placeholder per card with nothing read for
                        // it, so the count still shows how many cards came out.
                        Card card = new Card(-1, -1);
                        if (code == (int)SERVER_CODE.S_OWNER_TREASURE_BOX_OPEN)
                        {
                            card.serialNo = result.readInt();
                            card.resetCardId(result.readInt());
                        }

                        cards.Add(card);
                    }
                    data.Add(cards);

                    Event e = new Event(Event.EVENT.TREASURE_BOX_OPEN);
                    int effectID = 0;
                    // effectID is looked up only when effectCardID is positive, because &&
                    // short-circuits; with 0 it stays 0 and the plain TREASURE_BOX_OPEN path is
                    // taken, as it is for a card whose mapped effect ID is not positive.
                    if (effectCardID > 0 && (effectID = Director.Instance.Center.getEffectIDByCardID(effectCardID)) > 0)
                    {
                        // Renaming the event to EFFECT delivers the box data inside an effect of
                        // the mapped type, with the first of the four ints as the context's third
                        // argument.
                        e.name = Event.EVENT.EFFECT;
                        EffectContext context =
                            new EffectContext((Effect.TYPE)effectID, seatID, Extension.toInt(data[0]));

                        context.invokeByTreasureBox = true;

                        // The marker goes first, so userInfo reads [TREASURE_BOX_OPEN, the last
                        // three ints, card list] and the effect knows which box event it stands in
                        // for.
                        context.userInfo.Add(Event.EVENT.TREASURE_BOX_OPEN);
                        context.userInfo.AddRange(data.GetRange(1, data.Count - 1));

                        e.userInfo.Add(context);
                        Director.Instance.Dispatcher.sendEvent(e);
                    }
                    else
                    {
                        // Without an effect, the event carries the four ints and the card list but
                        // not the seat ID.
                        e.userInfo.AddRange(data);
                        sendTransferEffectEvent(e);
                    }

                    break;
                }
            //开箱子引起的特效 替敌开箱子
            case SERVER_CODE.S_OPEN_BOX_FOR_ENEMY:
                {
                    // Same structure as the box-open case, but five ints precede the card list,
                    // and card data is always read whatever the seat.
                    int seatID = result.readInt();

                    int effectCardID = result.readInt();
                    ArrayList data = new ArrayList();
                    data.Add(result.readInt());//param1			int	开宝箱后的宝箱剩余次数
                    data.Add(result.readInt());//param2			int	下一个开宝箱的玩家
                    data.Add(result.readInt());//param3			int	是否是守护神标记
                    data.Add(result.readInt());//param4			int	宝箱内的侦查科数量 
                    data.Add(result.readInt());//param5			int	被放进宝箱内的侦查卡数量

                    int count = result.readInt();
                    ArrayList cards = new ArrayList();

                    for (int i = 0; i < count; i++)
                        cards.Add(new Card(result.readInt(), result.readInt()));

                    data.Add(cards);

                    Event e = new Event(Event.EVENT.TREASURE_BOX_OPEN_FOR_ENEMY);
                    int effectID = 0;
                    // Same short-circuit rule as above: a zero or unmapped effect card takes the
                    // TREASURE_BOX_OPEN_FOR_ENEMY path.
                    if (effectCardID > 0 && (effectID = Director.Instance.Center.getEffectIDByCardID(effectCardID)) > 0)
                    {
                        e.name = Event.EVENT.EFFECT;
                        EffectContext context =
                            new EffectContext((Effect.TYPE)effectID, seatID, Extension.toInt(data[0]));

                        context.invokeByTreasureBox = true;

                        context.userInfo.Add(Event.EVENT.TREASURE_BOX_OPEN_FOR_ENEMY);
                        context.userInfo.AddRange(data.GetRange(1, data.Count - 1));

                        e.userInfo.Add(context);
                        Director.Instance.Dispatcher.sendEvent(e);
                    }
                    else
                    {
                        e.userInfo.AddRange(data);
                        sendTransferEffectEvent(e);
                    }

                    break;
                }
            //广播玩家开箱子（21点）
            case SERVER_CODE.S_OWNER_TREASURE_BOX_21:
                {
                    // For this code the helper returns [seatID, extra int]; the card list is read
                    // only after it returns, so the helper must consume exactly its part. It also
                    // dispatches its own GET_TREASURE_BOX transfer ahead of this one.
                    ArrayList data = readTreasureBoxInfo(result, (SERVER_CODE)code);
                    Event e = new Event(Event.EVENT.TREASURE_BOX_ALL_OPEN);


                    e.userInfo.AddRange(data);

                    int count = result.readInt();

                    ArrayList cards = new ArrayList();
                    for (int i = 0; i < count; i++)
                        cards.Add(new Card(result.readInt(), result.readInt()));

                    e.userInfo.Add(cards);

                    sendTransferEffectEvent(e);


                    break;

                }
            //广播玩家开箱子（21点）
            case SERVER_CODE.S_OTHER_TREASURE_BOX_21:
                {
                    // Same layout as the owner variant except that no card fields follow the
                    // count; one placeholder is added per counted card.
                    ArrayList data = readTreasureBoxInfo(result, (SERVER_CODE)code);
                    Event e = new Event(Event.EVENT.TREASURE_BOX_ALL_OPEN);


                    e.userInfo.AddRange(data);

                    int count = result.readInt();
                    ArrayList cards = new ArrayList();
                    for (int i = 0; i < count; i++)
                        cards.Add(new Card(-1, -1));

                    e.userInfo.Add(cards);

                    sendTransferEffectEvent(e);
                    break;
                }
            //21点开箱子引起的特效
            case SERVER_CODE.S_OWNER_OPEN_BOX_CAUSED_21:
            case SERVER_CODE.S_OTHER_OPEN_BOX_CAUSED_21:
                {
                    Event e = new Event(Event.EVENT.TREASURE_BOX_ALL_OPEN);

                    // Layout: seat, two ints, card count, then card pairs only when the seat is
                    // the local one; userInfo ends as [seat, int, int, cards].
                    int seatID = result.readInt();
                    e.userInfo.Add(seatID);
                    e.userInfo.Add(result.readInt());
                    e.userInfo.Add(result.readInt());

                    bool isSelf = (seatID == getActor().seatID);
                    int count = result.readInt();
                    ArrayList cards = new ArrayList();
                    for (int i = 0; i < count; i++)
                    {
                        Card card = (isSelf ? new Card(result.readInt(), result.readInt()) : new Card(-1, -1));
                        cards.Add(card);
                    }

                    e.userInfo.Add(cards);
                    sendTransferEffectEvent(e);

                    break;
                }

            case SERVER_CODE.S_GAMEOVER:
                {
                    // The collection initializer calls userInfo.Add with the single int read, so
                    // the GAME_OVER event carries exactly one value.
                    sendTransferEffectEvent(new Event(Event.EVENT.GAME_OVER) { userInfo = { result.readInt() } });
                    break;
                }
            case SERVER_CODE.S_PLAY_CARD:
                {
                    // Five ints follow the code; the second is read and dropped so the stream
                    // stays aligned, and the other four go into userInfo in reading order.
                    Event e = new Event(Event.EVENT.S_PLAY_CARD);
                    e.userInfo.Add(result.readInt());
                    result.readInt();
                    e.userInfo.Add(result.readInt());
                    e.userInfo.Add(result.readInt());
                    e.userInfo.Add(result.readInt());
                    sendTransferEffectEvent(e);
                    break;
                }
            case SERVER_CODE.S_DISCARD_CARD:
                // The initializer adds the four ints left to right, in reading order.
                sendTransferEffectEvent(new Event(Event.EVENT.S_DISCARD_CARD)
                {
                    userInfo = { result.readInt(), result.readInt(), result.readInt(), result.readInt() },
                });
                break;

            case SERVER_CODE.S_INVALID_PLAY_CARD://错误操作
                {
                    Event e = new Event(Event.EVENT.C_INVALID_PLAY_CARD);

                    int seatID = result.readInt();
                    e.userInfo.Add(seatID);
                    // The count is discarded; exactly one serial number and material ID pair is
                    // read after it.
                    result.readInt();//count
                    int serialNo = result.readInt();
                    int materialID = result.readInt();

                    Debug.Log(string.Format("S_INVALID_PLAY_CARD:id--{0},  seatid -- {1}", serialNo, seatID));
                    // Only the local seat sees the material ID; other seats get -1 in that
                    // position while the serial number is kept.
                    e.userInfo.Add(new Card(seatID == getActor().seatID ? materialID : -1, serialNo));
                    sendTransferEffectEvent(e);

                    break;
                }

            //魔法棒
            case SERVER_CODE.S_EFFECT_MAGIC_WAND:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    int seatID = result.readInt();
                    int param1 = result.readInt();

                    bool isSelf = (seatID == getActor().seatID);
                    // Context userInfo ends as [param 2, removed card].
                    EffectContext context = new EffectContext(Effect.TYPE.MAGIC_WAND, seatID, param1);
                    context.userInfo.Add(result.readInt());//param 2
                    int serialNo = result.readInt();//remove card serial no
                    int materialID = result.readInt();//remove card material id
                    // A zero serial number stays 0 for every seat; a non-zero one is kept only for
                    // the local seat and becomes -1 otherwise. For example, serial 7 from another
                    // seat is sent as -1, while serial 0 stays 0.
                    serialNo = (serialNo == 0 ? serialNo : (isSelf ? serialNo : -1));
                    context.userInfo.Add(new Card(serialNo, materialID));

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            //返回
            case SERVER_CODE.S_EFFECT_RETURN:
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    // The first int read becomes the second constructor argument and the next int
                    // the third; two more ints follow into userInfo.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.RETURN, result.readInt(), result.readInt());

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            //繁育
            case SERVER_CODE.S_EFFECT_HEIST:
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    EffectContext context =
                        new EffectContext(Effect.TYPE.HEIST, result.readInt());

                    //繁育至宝箱面板的Card
                    context.userInfo.Add(result.readInt());//param1 剩余次数
                    context.userInfo.Add(result.readInt());//param2 下家座位号
                    context.userInfo.Add(result.readInt());//繁育效果的Card id
                    context.userInfo.Add(result.readInt());//繁育效果的Card 材料

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            // Reads three ints: two for the context constructor and one for userInfo.
            case SERVER_CODE.S_EFFECT_FROZEN_START://冰冻效果
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context = new EffectContext(Effect.TYPE.FROZEN, result.readInt(),
                        result.readInt());

                    context.userInfo.Add(result.readInt());

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);

                    break;
                }

            // The message is recognised, but nothing is read and no event is raised.
            case SERVER_CODE.S_EFFECT_FROZEN_END://解冻效果
                break;

            case SERVER_CODE.S_EFFECT_BLIND_START://蒙蔽效果
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context = new EffectContext(Effect.TYPE.BLIND, result.readInt(),
                        result.readInt());

                    context.userInfo.Add(result.readInt());

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);

                    break;
                }
            case SERVER_CODE.S_EFFECT_BLIND_END://蒙蔽解除
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Layout: seat, one int, pair count, then per pair an int key and a string
                    // read with readString(2); keys are set through the indexer, so a repeated key
                    // keeps the last string.
                    EffectContext context = new EffectContext(Effect.TYPE.BLIND_END, result.readInt());
                    context.userInfo.Add(result.readInt());
                    Dictionary<int, string> dict = new Dictionary<int, string>();
                    for (int count = result.readInt(), i = 0; i < count; i++)
                        dict[result.readInt()] = result.readString(2);

                    context.userInfo.Add(dict);
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_PEEK://透视效果
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    // The context seat is the local actor's, taken from DataCenter rather than the
                    // message; the message carries only a count and that many strings read with
                    // readString(2).
                    EffectContext context =
                        new EffectContext(Effect.TYPE.PEEK, Director.Instance.Center.actor.seatID);

                    int count = result.readInt();
                    ArrayList data = new ArrayList();

                    for (int i = 0; i < count; i++)
                        data.Add(result.readString(2));

                    context.userInfo.Add(data);
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_PEEK_OTHER://对手透视
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    // The first int becomes the context seat and the second follows it in
                    // userInfo.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.PEEK, result.readInt());

                    context.userInfo.Add(result.readInt());//Seat ID

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_BOMB://炸弹
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    // The first int on the wire is held back: the context seat is the second int,
                    // and userInfo ends as [third, fourth, first, fifth] wire ints.
                    int param2 = result.readInt();
                    EffectContext context = new EffectContext(Effect.TYPE.BOMB, result.readInt());

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(param2);//seatID of bomb target
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_WATER_BAG://小水壶
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    EffectContext context = new EffectContext(Effect.TYPE.WATER_BAG, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_TORCH://火把
            case SERVER_CODE.S_EFFECT_UMBRELLA://雨伞
            case SERVER_CODE.S_EFFECT_LIGHTNING_ROD://避雷针
            case SERVER_CODE.S_EFFECT_WINDBREAKER://防风外套
            case SERVER_CODE.S_EFFECT_BUBBLE:
            case SERVER_CODE.S_EFFECT_KITE:
                {
                    // The table is built on every message; its keys must match the case labels
                    // above, otherwise dict[...] throws KeyNotFoundException.
                    Dictionary<SERVER_CODE, Effect.TYPE> dict =
                        new Dictionary<SERVER_CODE, Effect.TYPE>()
                    {
                        {SERVER_CODE.S_EFFECT_TORCH,Effect.TYPE.TORCH},
                        {SERVER_CODE.S_EFFECT_UMBRELLA,Effect.TYPE.UMBRELLA},
                        {SERVER_CODE.S_EFFECT_LIGHTNING_ROD,Effect.TYPE.LIGHTNING_ROD},
                        {SERVER_CODE.S_EFFECT_WINDBREAKER,Effect.TYPE.WINDBREAKER},
                        {SERVER_CODE.S_EFFECT_KITE, Effect.TYPE.KITE},
                        {SERVER_CODE.S_EFFECT_BUBBLE, Effect.TYPE.BUBBLE},
                    };

                    Event e = new Event(Event.EVENT.EFFECT);

                    // The context takes the first two ints; the third goes into userInfo
                    // unchanged.
                    EffectContext context = new EffectContext(dict[(SERVER_CODE)code], result.readInt(),
                        result.readInt());
                    context.userInfo.Add(result.readInt());
                    // The fourth int is divided by 1000.0f into a float, so 2500 becomes 2.5f.
                    context.userInfo.Add(result.readInt() / 1000.0f);
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_EFFECT_POO://粑粑
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Seat, then two ints in order.
                    EffectContext context = new EffectContext(Effect.TYPE.POO, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_EFFECT_HUMIDITY:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Seat, then three ints in reading order.
                    EffectContext context = new EffectContext(Effect.TYPE.HUMIDITY_BOX, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            //convert WEATHER to S_EFFECT
            case SERVER_CODE.S_EFFECT_SCRAPING_FLY:
            case SERVER_CODE.S_EFFECT_BURY:
            case SERVER_CODE.S_EFFECT_BURNED:
            case SERVER_CODE.S_EFFECT_CURSE_FIRBALLRAIN_HIT:
                {
                    // Same rule as the table above: each case label in this group needs a matching
                    // key.
                    Dictionary<SERVER_CODE, Effect.TYPE> dict =
                        new Dictionary<SERVER_CODE, Effect.TYPE>()
                    {
                        {SERVER_CODE.S_EFFECT_BURY,Effect.TYPE.BURY_BOX},
                        {SERVER_CODE.S_EFFECT_SCRAPING_FLY,Effect.TYPE.SCRAPING_FLY_BOX},
                        {SERVER_CODE.S_EFFECT_CURSE_FIRBALLRAIN_HIT,Effect.TYPE.CURSE_FIRBALLRAIN_HIT},
                        {SERVER_CODE.S_EFFECT_BURNED,Effect.TYPE.BURNED_BOX},
                    };

                    Event e = new Event(Event.EVENT.EFFECT);
                    // Every code in this group reads a seat and two ints.
                    EffectContext context = new EffectContext(dict[(SERVER_CODE)code], result.readInt());

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_BURNING:
            case SERVER_CODE.S_EFFECT_LIGHTNING_HIT:
            case SERVER_CODE.S_EFFECT_LIGHTNING_AVOID:
                {
                    Dictionary<SERVER_CODE, Effect.TYPE> dict =
                       new Dictionary<SERVER_CODE, Effect.TYPE>()
                    {
                        {SERVER_CODE.S_EFFECT_BURNING,Effect.TYPE.BURNING_BOX},
                        {SERVER_CODE.S_EFFECT_LIGHTNING_HIT, Effect.TYPE.LIGHTNING_HIT},
                        {SERVER_CODE.S_EFFECT_LIGHTNING_AVOID,Effect.TYPE.LIGHTNING_AVOID},
                    };

                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context = new EffectContext(dict[(SERVER_CODE)code], result.readInt());

                    // Only LIGHTNING_HIT reads a second userInfo int, so the other two codes
                    // consume one field fewer.
                    context.userInfo.Add(result.readInt());
                    if (code == (int)SERVER_CODE.S_EFFECT_LIGHTNING_HIT)
                    {
                        //Lightning hit removed card material id(param2)
                        context.userInfo.Add(result.readInt());

                    }
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_LIGHT_BOX:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Seat, then two ints in order.
                    EffectContext context = new EffectContext(Effect.TYPE.LIGHT_BOX, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_SNOW_FROZEN_DECK:
            case SERVER_CODE.S_EFFECT_CURSE_HAILRAIN_HIT:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Both codes produce the CURSE_HAILRAIN_HIT type with a seat and one int.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.CURSE_HAILRAIN_HIT, result.readInt());

                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_CURSE_LIGHTNING_HIT:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Only the seat is read, so this context has no userInfo.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.CURSE_LIGHTNING_HIT, result.readInt());

                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_WEATHER_CHANGES:
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    // No seat is read: the context uses the local actor's seat, and the two ints
                    // go into userInfo.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.WEATHER, Director.Instance.Center.actor.seatID);

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);

                    break;
                }
            case SERVER_CODE.S_CURSE_WEATHER_BY_BUSTPOINT:
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    EffectContext context =
                        new EffectContext(Effect.TYPE.WEATHER, result.readInt());

                    // The left time is second on the wire but stored third, after the cause marker
                    // and the next int; a readString(2) string and five ints follow.
                    int leftTime = result.readInt();
                    context.userInfo.Add(WEATHER.Weather.CAUSE.BY_BUSTPOINT);//cause of curse
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(leftTime);
                    context.userInfo.Add(result.readString(2));
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);

                    break;
                }
            case SERVER_CODE.S_CURSE_WEATHER_BY_MATERIAL:
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    EffectContext context =
                        new EffectContext(Effect.TYPE.WEATHER, result.readInt());

                    // The material count comes before the weather ID on the wire but is stored
                    // third, after the cause marker and the weather ID.
                    int count = result.readInt();
                    context.userInfo.Add(WEATHER.Weather.CAUSE.BY_MATERIAL);//cause of curse
                    context.userInfo.Add(result.readInt());//weather id
                    context.userInfo.Add(count);//materials card count
                    context.userInfo.Add(result.readInt());//card material
                    context.userInfo.Add(result.readInt());//left time
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);

                    break;
                }
            case SERVER_CODE.S_EFFECT_GREED:
                {
                    Event e = new Event(Event.EVENT.EFFECT);

                    // Layout: seat, two ints, a readString(2) string, three ints, all kept in
                    // reading order.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.GREED, result.readInt());

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readString(2));
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());

                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_TREATEN:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Seat, then three ints in reading order.
                    EffectContext context = new EffectContext(Effect.TYPE.THREATEN, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_LOTTERY:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Same layout as the threaten case: seat, then three ints.
                    EffectContext context = new EffectContext(Effect.TYPE.LOTTERY, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_EXPLORER_SUNSTROKE:
            case SERVER_CODE.S_EFFECT_SNOW_FROZEN_EXPLORER:
            case SERVER_CODE.S_EFFECT_ROLL_UP_EXPLORER:
            case SERVER_CODE.S_EFFECT_POLLUTE_EXPLORER:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Each of the four case labels has a key here; a label without one would throw
                    // on lookup.
                    Dictionary<SERVER_CODE, Effect.TYPE> dict =
                        new Dictionary<SERVER_CODE, Effect.TYPE>()
                    {
                        {SERVER_CODE.S_EFFECT_SNOW_FROZEN_EXPLORER,Effect.TYPE.FROZEN_EXPLORER},
                        {SERVER_CODE.S_EFFECT_EXPLORER_SUNSTROKE, Effect.TYPE.SUNSTROKE},
                        {SERVER_CODE.S_EFFECT_ROLL_UP_EXPLORER,Effect.TYPE.ROLL_UP_EXPLORER},
                        {SERVER_CODE.S_EFFECT_POLLUTE_EXPLORER, Effect.TYPE.POLLUTE_EXPLORER},
                    };

                    EffectContext context = new EffectContext(dict[(SERVER_CODE)code], result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_BURN_DOWN_THE_DECK:
            case SERVER_CODE.S_EFFECT_WASH_AWAY_DECK:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // FLOOD_WASH_AWAY_DECK is the default and is replaced only for
                    // BURN_DOWN_THE_DECK; only the seat is read.
                    Effect.TYPE type = Effect.TYPE.FLOOD_WASH_AWAY_DECK;
                    if (code == (int)SERVER_CODE.S_EFFECT_BURN_DOWN_THE_DECK)
                        type = Effect.TYPE.BURN_DOWN_DECK;

                    EffectContext context = new EffectContext(type, result.readInt());
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_NAIL_EXPLORER:
            case SERVER_CODE.S_EFFECT_NAIL_BOX:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context = new EffectContext(Effect.TYPE.NAIL, result.readInt());
                    // The target marker goes first so the nail effect can tell a box target from
                    // an explorer target; two ints follow it.
                    if (code == (int)SERVER_CODE.S_EFFECT_NAIL_BOX)
                        context.userInfo.Add(NailEffect.TARGET.NAIL_BOX);//手动添加是为了区分钉子的作用对象
                    else
                        context.userInfo.Add(NailEffect.TARGET.NAIL_EXPLOROR);

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);

                    break;
                }
            case SERVER_CODE.S_EFFECT_ICE_CUBE:
            case SERVER_CODE.S_EFFECT_CARDIOTONIC:
            case SERVER_CODE.S_EFFECT_SECCOTINE:
                {
                    // Keys cover exactly the three case labels of this group.
                    Dictionary<SERVER_CODE, Effect.TYPE> dict =
                        new Dictionary<SERVER_CODE, Effect.TYPE>()
                    {
                        {SERVER_CODE.S_EFFECT_CARDIOTONIC, Effect.TYPE.CARDIOTONIC},
                        {SERVER_CODE.S_EFFECT_ICE_CUBE, Effect.TYPE.ICE_CUBE},
                        {SERVER_CODE.S_EFFECT_SECCOTINE, Effect.TYPE.SECCOTINE},
                    };

                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context = new EffectContext(dict[(SERVER_CODE)code], result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_LIGHTNING_HIT_BOX:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context =
                        new EffectContext(Effect.TYPE.LIGHTNING_HIT_BOX, result.readInt());

                    // Seat, then two ints in order.
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }
            case SERVER_CODE.S_EFFECT_VACUUM:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // Seat, then two ints in order.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.VACUUM, result.readInt());

                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_EFFECT_DECK_BURNING:
            case SERVER_CODE.S_EFFECT_DECK_FLOOD:
            case SERVER_CODE.S_EFFECT_DECK_FILL_WITH_ICECUBES:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context =
                        new EffectContext(Effect.TYPE.DECK_RELATED_EFFECT, result.readInt());

                    // The three codes share DECK_RELATED_EFFECT, and the ABOUT marker placed first
                    // tells them apart; the final else can only be FILL_WITH_ICECUBES, since just
                    // three codes reach this case.
                    if (code == (int)SERVER_CODE.S_EFFECT_DECK_BURNING)
                        context.userInfo.Add(DeckRelatedEffect.ABOUT.BURNING);
                    else if (code == (int)SERVER_CODE.S_EFFECT_DECK_FLOOD)
                        context.userInfo.Add(DeckRelatedEffect.ABOUT.FLOOD);
                    else
                        context.userInfo.Add(DeckRelatedEffect.ABOUT.FILL_WITH_ICECUBES);

                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);

                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_EFFECT_SWAP_DECK:
                {
                    Event e = new Event(Event.EVENT.EFFECT);
                    // The context uses the local seat; the message holds two deck blocks, the
                    // local one first and the opponent's second, each parsed by readSwapDeck.
                    EffectContext context =
                        new EffectContext(Effect.TYPE.SWAP_DECK, getActor().seatID);

                    int selfDeck, oppDeck;
                    List<Card> selfCards, oppCards;
                    readSwapDeck(result, out selfDeck, out selfCards);
                    readSwapDeck(result, out oppDeck, out oppCards);

                    context.userInfo.Add(selfDeck, selfCards, oppDeck, oppCards);
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_EFFECT_HAIL_HIT_BOX:
                {
                    // Seat, then two ints in order.
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context =
                        new EffectContext(Effect.TYPE.HAIL_HIT_BOX, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_EFFECT_HAIL_STUN_EXPLORER:
                {
                    // Seat, then two ints in order.
                    Event e = new Event(Event.EVENT.EFFECT);
                    EffectContext context =
                        new EffectContext(Effect.TYPE.HAIL_STUN_EXPLORER, result.readInt());
                    context.userInfo.Add(result.readInt());
                    context.userInfo.Add(result.readInt());
                    e.userInfo.Add(context);
                    Director.Instance.Dispatcher.sendEvent(e);
                    break;
                }

            case SERVER_CODE.S_HEART_BEAT:
                Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.SOCKET_KEEP_ALIVE));
                break;
            // Unhandled codes are ignored after logging; only the code int has been read.
            default:
                break;
        }
    }

    /// <summary>
    /// Reads one deck block: deck value, free serial number, card count, then that many card pairs.
    /// A card is flagged isFreeCard when its serialNo equals the free serial number, and a count of
    /// zero or less leaves the list empty and reads nothing more.
    /// </summary>
    private static void readSwapDeck(ByteArray result, out int deck, out List<Card> list)
    {
        // The list is created before any read, so the out parameter is always assigned, even for
        // an empty block.
        list = new List<Card>();

        deck = result.readInt();
        int freeSerialNo = result.readInt();
        int size = result.readInt();
        if (size <= 0)
            return;

        for (int i = 0; i < size; i++)
        {
            Card card = new Card(result.readInt(), result.readInt());
            card.isFreeCard = freeSerialNo == card.serialNo;
            list.Add(card);
        }
    }

    /// <summary>
    /// Wraps a finished event inside an EFFECT event carrying a TRANSFER context on the local seat,
    /// so box, card and game-over updates run through the effect pipeline instead of being
    /// dispatched directly.
    /// </summary>
    private static void sendTransferEffectEvent(Event boxEvent)
    {
        Event e = new Event(Event.EVENT.EFFECT);
        EffectContext context = new EffectContext(Effect.TYPE.TRANSFER, Director.Instance.Center.actor.seatID);
        context.userInfo.Add(boxEvent);
        e.userInfo.Add(context);
        Director.Instance.Dispatcher.sendEvent(e);
    }

    /// <summary>
    /// Parses the full game state. The GET_GAME_INFO userInfo ends as five global ints at indices 0
    /// to 4, the leftover list at 5, the local seat at 6 and the player list at 7.
    /// </summary>
    public static void readGameInfo(ByteArray data)
    {
        Event globalInfoEvent = new Event(Event.EVENT.GET_GAME_INFO);
        globalInfoEvent.userInfo.Add(data.readInt());
        globalInfoEvent.userInfo.Add(data.readInt());
        globalInfoEvent.userInfo.Add(data.readInt());
        globalInfoEvent.userInfo.Add(data.readInt());
        globalInfoEvent.userInfo.Add(data.readInt());

        // Lists are added before they are filled; listeners see the full contents because the
        // event holds references.
        List<int> leftover = new List<int>();
        globalInfoEvent.userInfo.Add(leftover);
        for (int i = 0, count = data.readInt(); i < count; i++)
            leftover.Add(data.readInt());

        // The local player is built from its seat ID and its own cards, the only hand that arrives
        // with real data.
        Player self = new Player(data.readInt());

        for (int i = 0, count = data.readInt(); i < count; i++)
        {
            //读取一张卡
            Card card = new Card(data.readInt(), data.readInt());
            self.addCard(card);
        }

        globalInfoEvent.userInfo.Add(self.seatID);

        int playersCount = data.readInt();

        ArrayList playerList = new ArrayList();
        globalInfoEvent.userInfo.Add(playerList);
        for (int p = 0; p < playersCount; p++)
        {
            int seatID = data.readInt();
            bool isSelf = (seatID == self.seatID);
            // The local entry reuses the object built above, so its earlier cards stay and the
            // per-player fields are filled in on it; if no entry matches the local seat, that
            // player does not appear in playerList.
            Player player = (isSelf ? self : new Player(seatID));
            player.curseWeatherId = data.readInt();
            player.curseWeatherLeftTime = data.readInt();
            // The name is length-prefixed: the inner readInt runs first and supplies the length.
            player.name = data.readString(data.readInt());
            player.GEMS = data.readInt();
            player.BustPoint = data.readInt();
            player.totalCards = data.readInt();
            // Opponents get totalCards placeholder cards so their count shows without revealing
            // them; the local hand comes from the earlier list.
            if (!isSelf)
            {
                for (int i = 0; i < player.totalCards; i++)
                {
                    player.addCard(new Card(-1, -1));
                }
            }

            for (int i = 0, count = data.readInt(); i < count; i++)
            {
                Explorer explorer = new Explorer(data.readInt());
                explorer.size = data.readInt();
                // Position packs seat and slot as seat*10 + index + 1; for example, seat 2's third
                // explorer (i = 2) gets 23. Positions stay distinct per seat while a seat has at
                // most nine explorers.
                explorer.position = (seatID * 10) + i + 1;

                // The string is trimmed before use; the int after it is read second, since
                // arguments evaluate left to right, and false is passed as the third argument.
                explorer.didGetTheTreasureBox(data.readString(2).Trim(), data.readInt(), false);

                player.addExplorer(explorer);
            }

            playerList.Add(player);
        }

        Director.Instance.Dispatcher.sendEvent(globalInfoEvent);
    }

    /// <summary>
    /// Reads the box fields shared by four codes, dispatches them as a GET_TREASURE_BOX event
    /// wrapped in a TRANSFER effect, and returns what the caller needs. Layout: seat, int,
    /// readString(2) string, a code-specific part, one int, then a trailing int for the plain box
    /// and bust codes only.
    /// </summary>
    public static ArrayList readTreasureBoxInfo(ByteArray data, SERVER_CODE code)
    {
        ArrayList info = new ArrayList();

        int seatID = data.readInt();
        info.Add(seatID);

        Event e = new Event(Event.EVENT.GET_TREASURE_BOX);
        e.userInfo.Add(seatID);

        e.userInfo.Add(data.readInt());
        e.userInfo.Add(data.readString(2));

        // The event gets the code-specific int for a plain box, the constant 1000 for the 21
        // variants and -1 for a bust; the 21 and bust variants put their int into the returned
        // list instead.
        switch (code)
        {
            case SERVER_CODE.S_TREASURE_BOX:
                e.userInfo.Add(data.readInt());
                break;
            case SERVER_CODE.S_OWNER_TREASURE_BOX_21:
            case SERVER_CODE.S_OTHER_TREASURE_BOX_21:
                {
                    e.userInfo.Add(1000);
                    info.Add(data.readInt());
                    break;
                }
            case SERVER_CODE.S_TREASURE_BOX_BUST:
                {
                    e.userInfo.Add(-1);
                    info.Add(data.readInt());
                    // userInfo[1] is the int read right after the seat, copied into the returned
                    // list.
                    info.Add(e.userInfo[1]);
                    break;
                }
        }

        e.userInfo.Add(data.readInt());

        // For a bust the trailing int goes to the returned list, for a plain box to the event; the
        // 21 variants read nothing more. Returned lists end as [seat], [seat, int] or [seat, int,
        // userInfo[1], int].
        if (code == SERVER_CODE.S_TREASURE_BOX_BUST)
            info.Add(data.readInt());
        else if (code == SERVER_CODE.S_TREASURE_BOX)
            e.userInfo.Add(data.readInt());

        // Dispatched before returning, so this event goes out ahead of any event the caller raises
        // from the returned data.
        sendTransferEffectEvent(e);

        return info;
    }

    /// <summary>
    /// Sends C_GAMEINFO with the token and table ID, each preceded by its Length; needs a stored
    /// Actor with both strings set, as after S_NEW_GAME.
    /// </summary>
    public static void requestGameInfo()
    {
        Actor actor = Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor;
        ByteArray ba = new ByteArray();
        ba.writeInt(SERVER_CODE.C_GAMEINFO);
        // Length counts the string's chars.
        ba.writeInt(actor.token.Length);
        ba.writeString(actor.token);
        ba.writeInt(actor.tableID.Length);
        ba.writeString(actor.tableID);
        Director.Instance.sendDataToServer(ba);
    }

    /// <summary>
    /// Same message layout as requestGameInfo, under C_LINK_TABLE; called after S_NEW_GAME and on
    /// C_RECONNECT, and answered by S_LINK_TABLE.
    /// </summary>
    public static void requestLinkTable()
    {
        Actor actor = Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor;

        ByteArray ba = new ByteArray();
        ba.writeInt(SERVER_CODE.C_LINK_TABLE);
        ba.writeInt(actor.token.Length);
        ba.writeString(actor.token);
        ba.writeInt(actor.tableID.Length);
        ba.writeString(actor.tableID);
        Director.Instance.sendDataToServer(ba);
    }
}
