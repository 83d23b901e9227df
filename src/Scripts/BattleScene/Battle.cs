// The battle: its players, the cards played and their effects, the socket game with the server, the rewards.
using System;
using System.Collections;
using System.Collections.Generic;

public class Battle : Thing
{
	private List<Player> players = new List<Player>();
	private List<int> freeCards = new List<int>();
	/// <summary>
	/// Items wait here until findTheNeedCardItem takes them for their effect.
	/// </summary>
	private Dictionary<int, List<Item>> playedCards = new Dictionary<int, List<Item>>();	//key: seatID
	private List<Effect> effects = new List<Effect>();	//等待执行的效果
	/// <summary>
	/// Set from the start of an effect until the EFFECT_NEXT that ends it; EFFECT events that
	/// arrive meanwhile only queue.
	/// </summary>
	private Effect runningEffect = null;
	private float cd = 0f;
	private bool inBattle = false;
	private int roomId = -1;	//PVE: 战斗的房间, PVP: -1
	/// <summary>
	/// null means PVE; every PVE/PVP choice in this class tests it.
	/// </summary>
	private string pvpId = null;

	public List<Player> gamePlayers {
		get { return players; }
	}

	public List<int> freeCardIdToChoosed {
		get { return freeCards; }
	}

	//出牌后的冷却时间(秒)
	public float cdForCard {
		get { return cd; }
	}

	public int weatherId { get; set; }

	/// <summary>
	/// Listened to from connect until clear.
	/// </summary>
	private static readonly Event.EVENT[] events = {
		Event.EVENT.GET_GAME_INFO,
		Event.EVENT.EFFECT,
		Event.EVENT.EFFECT_NEXT,
		Event.EVENT.C_DISCARD_CARD,
	};

	//游戏开始
	public void init() {
		inBattle = true;
	}

	//离开战斗场景
	public void clear() {
		// roomId and pvpId are not reset here.
		Director.Instance.Dispatcher.removeEventListeners(eventHandle, events);
		inBattle = false;
		players.Clear();
		freeCards.Clear();
		playedCards.Clear();
		effects.Clear();
		runningEffect = null;
		weatherId = 0;
	}

	public bool isInBattle() {
		return inBattle;
	}

	#region socket
	/// <summary>
	/// Every socket message starts with the code, the token length and the token; withTable adds
	/// the table id in the same way.
	/// </summary>
	private static ByteArray message(ReadSteamHandler.SERVER_CODE code, bool withTable) {
		Actor actor = Director.Instance.Center.actor;
		ByteArray data = new ByteArray();
		data.writeInt(code);
		data.writeInt(actor.token.Length);
		data.writeString(actor.token);
		if (withTable) {
			data.writeInt(actor.tableID.Length);
			data.writeString(actor.tableID);
		}
		return data;
	}

	//登录长链接, 创建房间; 服务器回复S_CREATE_LINK后开新局
	private void connect() {
		// Listeners are added before sending, so replies to these messages find them in place.
		Director.Instance.Dispatcher.addEventListeners(eventHandle, events);
		Director.Instance.sendDataToServer(message(ReadSteamHandler.SERVER_CODE.C_LOGIN, false));
		Director.Instance.sendDataToServer(message(ReadSteamHandler.SERVER_CODE.C_CREATE_LINK, false));
	}

	public void tryToCreateNewGame() {
		ByteArray data;
		// PVE sends the room id; PVP sends the id string after its length.
		if (null == pvpId) {
			data = message(ReadSteamHandler.SERVER_CODE.C_NEW_GAME_PVE, false);
			data.writeInt(roomId);
		} else {
			data = message(ReadSteamHandler.SERVER_CODE.C_NEW_GAME_PVP, false);
			data.writeInt(pvpId.Length);
			data.writeString(pvpId);
		}
		Director.Instance.sendDataToServer(data);
	}

	public void requestPVPBattle() {
		// Only asks for a PVP id; connecting happens in readPVPNeededContextFromServer.
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVP_GET_ID).send();
	}

	public void requestPVEBattle(int roomId) {
		this.roomId = roomId;
		pvpId = null;
		connect();
	}

	public void readPVPNeededContextFromServer(Dictionary<string, object> info) {
		roomId = -1;
		pvpId = info["pvp_id"].ToString();
		connect();
	}

	public void playCard(int serialNo, int targetSeatID) {
		// The seat goes as camp, and position 0 means no explorer is targeted.
		playCard(serialNo, targetSeatID, 0);
	}

	//position: 目标探险者的位置(1..), 0: 不选目标
	public void playCard(int serialNo, int camp, int position) {
		// Card plays and discards carry the table id.
		ByteArray data = message(ReadSteamHandler.SERVER_CODE.C_PLAY_CARD, true);
		data.writeInt(serialNo);
		data.writeInt(camp);
		data.writeInt(position);
		Director.Instance.sendDataToServer(data);
	}

	private void discardCard(Card card) {
		ByteArray data = message(ReadSteamHandler.SERVER_CODE.C_DISCARD_CARD, true);
		data.writeInt(card.serialNo);
		Director.Instance.sendDataToServer(data);
	}
	#endregion

	#region rewards
	public void requestRewards() {
		if (null == pvpId) {
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.BATTLE_PVE_REWARDS, roomId).send();
		} else {
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.BATTLE_PVP_REWARDS, pvpId).send();
		}
	}

	//rewards: [{type, classid, count}], 货币类型(GAS, COIN, MONEY)加到角色, 其他的放进背包(PVE: 先放进地下城的资源)
	public void readRewards(Dictionary<string, object> info) {
		List<Thing> things = new List<Thing>();
		Actor actor = Director.Instance.Center.actor;
		PVE pve = Director.Instance.Center.pve;
		foreach (Dictionary<string, object> reward in info["rewards"] as List<object>) {
			string type = reward["type"].ToString();
			int count = reward["count"].toInt();
			Actor.MONEY money = Actor.MoneyType(type);
			if (money != Actor.MONEY.NONE) {
				// A currency adds count to the current amount and is shown as a Currency.
				actor.updateMoney(money, actor.money(money) + count);
				sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, money);
				things.Add(new Currency(type, count));
			} else {
				Goods goods = Goods.create(reward["classid"].toInt(), type);
				goods.total = count;
				// PVP rewards always go to the knapsack; PVE ones go there only when the dungeon's
				// resources do not take them. The knapsack gets a copy, and the reward list gets
				// the original.
				if (null != pvpId || !pve.getResourceFromBattleRewards(goods)) {
					Director.Instance.Center.knapsack.addGoodsFromBattleRewards(goods.copy() as Goods);
				}
				things.Add(goods);
			}
		}
		sendEvent(Event.EVENT.GAME_OVER_REWARDS, things);
	}

	public void gameOver(int winSeatID) {
		if (null == pvpId) {
			// Only PVE reports the result; the actor won when the winning seat is its own.
			Director.Instance.Center.pve.didBattleEnd(winSeatID == actor().seatID, roomId);
		}
	}
	#endregion

	#region players
	public Player getPlayerBySeatID(int seatID) {
		return players.Find(p => p.seatID == seatID);
	}

	public Player getEnemyOfPlayer(int seatID) {
		return players.Find(p => p.seatID != seatID);
	}

	//position: seatID * 10 + 探险者序号
	public Explorer getExplorerByPosition(int position) {
		// E.g. position 23 belongs to seat 2.
		Player player = getPlayerBySeatID(position / 10);
		return null == player ? null : player.getExplorerByPosition(position);
	}
	#endregion

	#region effects
	//打出的牌, 等它的效果来取
	public void addCardToEffectContext(Item item) {
		if (!playedCards.ContainsKey(item.seatID)) {
			playedCards[item.seatID] = new List<Item>();
		}
		playedCards[item.seatID].Add(item);
	}

	public Item findTheNeedCardItem(int seatID, int cardId) {
		List<Item> items;
		if (!playedCards.TryGetValue(seatID, out items)) {
			return null;
		}
		// The first item of that seat with the card id is taken out of the list; when none
		// matches, Find gives null and Remove(null) removes nothing.
		Item item = items.Find(i => i.cardItem.iD == cardId);
		items.Remove(item);
		return item;
	}

	//结束当前的天气
	public void stopWeather() {
		// Runs the weather effect with no player, passing weatherId and -1.
		Effect.create(Effect.TYPE.WEATHER).executeEffect(null, new ArrayList { weatherId, -1 });
	}

	private void eventHandle(Event e) {
		switch (e.name) {
		case Event.EVENT.GET_GAME_INFO:
			readGameInfo(e.userInfo);
			break;
		case Event.EVENT.C_DISCARD_CARD:
			discardCard(e.userInfo[0] as Card);
			break;
		case Event.EVENT.EFFECT:
			EffectContext context = e.userInfo[0] as EffectContext;
			Effect effect = Effect.create(context.type);
			if (null == effect) {
				break;
			}
			effect.effectContext = context;
			effect.invokeByTreasureBox = context.invokeByTreasureBox;
			effects.Add(effect);
			if (null == runningEffect) {
				runNextEffect();
			}
			break;
		case Event.EVENT.EFFECT_NEXT:
			//效果自己发的, 或者执行完后由这里发的(带着效果); 旧的不理
			if (null != runningEffect && (e.userInfo.Count == 0 || e.userInfo[0] == runningEffect)) {
				runningEffect = null;
				runNextEffect();
			}
			break;
		}
	}

	//按顺序执行: 一个效果执行完(或它发出EFFECT_NEXT)后, 下一帧才执行下一个, 让它发出的事件先处理
	private void runNextEffect() {
		// With the queue empty, runningEffect stays null, so the next EFFECT starts at once.
		if (effects.Count <= 0) {
			return;
		}
		Effect effect = effects[0];
		effects.RemoveAt(0);
		runningEffect = effect;
		// An effect for an unknown seat is not applied but still sends EFFECT_NEXT, so the queue
		// moves on.
		Player player = getPlayerBySeatID(effect.effectContext.seatID);
		if (null != player) {
			player.accept(effect, effect.effectContext.userInfo);
		}
		sendEvent(Event.EVENT.EFFECT_NEXT, effect);
	}

	//[leftTime(秒), timeInterval(秒), cdForCard(毫秒), weatherId, -, 可选的侦察卡, selfSeat, players]
	private void readGameInfo(ArrayList info) {
		Actor actor = Director.Instance.Center.actor;
		actor.leftTime = info[0].toInt();
		actor.timeInterval = info[1].toInt();
		// E.g. 1500 ms gives 1.5 s.
		cd = info[2].toInt() / 1000f;
		weatherId = info[3].toInt();
		// info[4] is not read.
		freeCards = info[5] as List<int>;
		actor.seatID = info[6].toInt();
		// A new game replaces the players and drops every played card and queued effect from the
		// last one.
		players.Clear();
		foreach (Player player in info[7] as ArrayList) {
			players.Add(player);
		}
		playedCards.Clear();
		effects.Clear();
		runningEffect = null;
		sendEvent(Event.EVENT.OPEN_BATTLE_SCENE);
	}
	#endregion
}
