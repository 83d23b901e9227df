/*
 * Base class for card effects. The static create factory maps a TYPE to a subclass and stamps the
 * requested TYPE on it. A caller then runs executeEffect with a target element and an ArrayList of
 * arguments. Subclasses share the helpers here to find the played card's id in the Effect table,
 * show that card, and place animations relative to an explorer's treasure box. They also reach the
 * Actor, Battle and battle scene controller through Director.Instance. The base executeEffect only
 * logs and sends EFFECT_NEXT through the dispatcher, so the effect chain keeps moving.
 */
using UnityEngine;
public class Effect :IVisitor{
	public Effect(){}

	public const string BREAK = "BREAK";

	/// <summary>
	/// Corner selector for offsetOfTreasureBox; CENTER has no case there, so it leaves the position
	/// at the box centre.
	/// </summary>
	public enum DIRECTION{
		RIGHT_TOP,		
		LEFT_TOP,
		CENTER,
		RIGHT_TO_CENTER
	}

	/// <summary>
	/// Each member's numeric value is sent as EffectID in cardIdByEffect's query, so it has to
	/// match the Effect table. The pairs FROZEN/FROZEN_END, BLIND/BLIND_END and BUST/BUST_END build
	/// the same class in create, and only the type field set there tells start from end.
	/// </summary>
	public enum TYPE
	{
		NONE = -1,
		TRANSFER = 1998, // 转手
		TRASH = 1999, // 弃牌
		KEY = 2000, // 兑换
		GREED = 2001, // 贪婪
		THREATEN = 2002, // 威胁 
		PEEK = 2003, // 窥探
		RETURN = 2004, // 收回
		FROZEN = 2006, // 定格
		FROZEN_END = 20060,
		HEIST = 2008,	// 抢夺
		BLIND = 2009,	// 冥顽
		BLIND_END = 20090,
		BOMB = 2010,	// 炸弹
		TORCH = 2011,	// 火把//天气咒术
		WATER_BAG = 2012,	// 水囊
		UMBRELLA = 2013,	// 雨伞
		LIGHTNING_ROD = 2014,	// 避雷针//天气咒术
		WINDBREAKER = 2015,	// 防风外套
		POO = 2016,		// 便便
		HUMIDITY_BOX = 2017,	 //受潮的箱子
		SCRAPING_FLY_BOX = 2018, // 刮伤的箱子
		BURY_BOX = 2019,	// 掩埋的箱子
		BURNING_BOX = 2020,	// 燃烧的箱子
		BURNED_BOX = 2021,	// 焚毁的箱子
		LIGHT_BOX = 2022,	// 发光的箱子
		LIGHTNING_HIT = 2023,	// 遭雷击
		LIGHTNING_AVOID = 2024,	// 雷击中断
		CURSE_LIGHTNING_HIT = 2025,  //punish's lighting weather
		CURSE_HAILRAIN_HIT = 2026,
		CURSE_FIRBALLRAIN_HIT = 2027, // 火球雨
		MAGIC_WAND = 2028, // 魔法杖
		LOTTERY = 2029,	// 都有奖

		ICE_CUBE = 2030,	// 冰雹
		NAIL = 2031,		// 钉子
		VACUUM = 2032,		// 真空
		BUBBLE = 2033,		// 泡泡
		CARDIOTONIC = 2034,	// 强心剂
		SECCOTINE = 2035,	// 速干胶
		KITE = 2036,		// 风筝
		WINDMILL = 2037,	// 风车
		FROZEN_EXPLORER = 2038,	// 冻结探险者

		FLOOD_WASH_AWAY_DECK = 2039,	// 水灾卡组
		LIGHTNING_HIT_BOX = 2040,	// 雷雨 targetBox
		DECK_RELATED_EFFECT = 2041,	// 牌库相关model
		BURN_DOWN_DECK = 2042,	// 炼金术死神 model

		SUNSTROKE = 2043,	// 暑热 model
		ROLL_UP_EXPLORER = 2044,	// 諝狼 model
		POLLUTE_EXPLORER = 2045,	// PollActor 
		SWAP_DECK = 2046,	// 接力卡组 model
		HAIL_HIT_BOX = 2047,
		HAIL_STUN_EXPLORER = 2048,

		BUST = 22005, // 爆牌点
		BUST_END = 22006,

		POKER = 3000, // 重开牌面
		WEATHER = 3001, // 天气
	}
	/// <summary>
	/// Read by ThreatenEffect to choose whether the target player is the element passed in or the
	/// seat given in the context.
	/// </summary>
	public bool invokeByTreasureBox = false;
	
	public TYPE type;
	/// <summary>
	/// UmbrellaEffect, TorchEffect and ThreatenEffect read invokerSeatID from this to find the
	/// played card, so it has to be assigned before their executeEffect runs.
	/// </summary>
	public EffectContext effectContext;
	
	public Item invoker;

	/// <summary>
	/// With NONE the query uses this effect's own type, otherwise the given one. cardID is only
	/// written inside the databaseSearch callback, so the result stays -1 unless that callback runs
	/// before databaseSearch returns and its row has a CardID key. If the callback runs more than
	/// once, the last row wins.
	/// </summary>
	public virtual int cardIdByEffect(TYPE type = TYPE.NONE){

		int cardID = -1;
		int effectID = (int)(type == TYPE.NONE? this.type : type);
		string sql = "select CardID from Effect where EffectID = '"+effectID+"'";
		Director.Instance.Center.databaseSearch(sql, (result) => {
			if(result.ContainsKey("CardID"))
			{
				cardID = result["CardID"].toInt();
			}
		});
		return cardID;
	}

	/// <summary>
	/// Every TYPE member except NONE has a case. NONE, or any integer cast to TYPE without a case,
	/// gets a plain Effect whose executeEffect just advances the chain. The result is therefore
	/// never null, and its type field is always the argument.
	/// </summary>
	public static Effect create (TYPE type)
	{
		Effect effect = null;
		switch (type)
		{
		case TYPE.TRANSFER:
			effect = new TransferEffect();
			break;
		case TYPE.TRASH:
			effect = new TrashEffect();
			break;
		case TYPE.BUST:
		case TYPE.BUST_END:
			effect = new BustEffect();
			break;
		case TYPE.KEY:
			effect = new KeyEffect();
			break;
		case TYPE.GREED:
			effect = new GreedEffect();
			break;
		case TYPE.PEEK:
			effect = new PeekEffect();
			break;
		case TYPE.THREATEN:
			effect = new ThreatenEffect();
			break;
		case TYPE.RETURN:
			effect = new ReturnEffect();
			break;
		case TYPE.FROZEN:
		case TYPE.FROZEN_END:
			effect = new FrozenEffect();
			break;
		case TYPE.HEIST:
			effect = new HeistEffect();
			break;
		case TYPE.BLIND:
		case TYPE.BLIND_END:
			effect = new BlindEffect();
			break;
		case TYPE.POKER:
			effect = new PokerEffect();
			break;
		case TYPE.BOMB:
			effect = new BombEffect();
			break;
		case TYPE.TORCH:
			effect = new TorchEffect();
			break;
		case TYPE.WATER_BAG:
			effect = new WaterBagEffect();
			break;
		case TYPE.UMBRELLA:
			effect = new UmbrellaEffect();
			break;
		case TYPE.LIGHTNING_ROD:
			effect = new LightningRodEffect();
			break;
		case TYPE.WINDBREAKER:
			effect = new WindBreakerEffect();
			break;
		case TYPE.POO:
			effect = new PooEffect();
			break;
		case TYPE.HUMIDITY_BOX:
			effect = new HumidityEffect();
			break;
		case TYPE.SCRAPING_FLY_BOX:
			effect = new ScrapingFlyEffect();
			break;
		case TYPE.BURY_BOX:
			effect = new BuryEffect();
			break;
		case TYPE.BURNING_BOX:
			effect = new BurningEffect();
			break;
		case TYPE.BURNED_BOX:
			effect = new BurnedEffect();
			break;
		case TYPE.LIGHT_BOX:
			effect = new LightEffect();
			break;
		case TYPE.LIGHTNING_HIT:
			effect = new LightningHitEffect();
			break;
		case TYPE.LIGHTNING_AVOID:
			effect = new LightningAvoidEffect();
			break;
		case TYPE.CURSE_LIGHTNING_HIT:
			effect = new CurseLightningHitEffect();
			break;
		case TYPE.CURSE_HAILRAIN_HIT:
			effect = new CurseHailRainHitEffect();
			break;
		case TYPE.CURSE_FIRBALLRAIN_HIT:
			effect = new CurseFireballRainHitEffect();
			break;
		case TYPE.MAGIC_WAND:
			effect = new MagicWandEffect();
			break;
		case TYPE.LOTTERY:
			effect = new LotteryEffect();
			break;

		case TYPE.WEATHER:
			effect = new WeatherEffect();
			break;
		case TYPE.FROZEN_EXPLORER:
			effect = new FrozenExplorerEffect();
			break;

		case TYPE.FLOOD_WASH_AWAY_DECK:
			effect = new WashAwayDeckEffect();
			break;

		case TYPE.CARDIOTONIC:
			effect = new CardiotonicEffect();
			break;
		case TYPE.LIGHTNING_HIT_BOX:
			effect = new LightningHitBoxEffect();
			break;
		case TYPE.DECK_RELATED_EFFECT:
			effect = new DeckRelatedEffect();
			break;

		case TYPE.BURN_DOWN_DECK:
			effect = new BurnDownDeckEffect();
			break;

		case TYPE.SUNSTROKE:
			effect = new SunstrokeEffect();
			break;
		case TYPE.WINDMILL:
			effect = new WindmillEffect();
			break;
		case TYPE.KITE:
			effect = new KiteEffect();
			break;
		
		case TYPE.ICE_CUBE:
			effect = new IceCubeEffect();
			break;

		case TYPE.NAIL:
			effect = new NailEffect();
			break;

		case TYPE.BUBBLE:
			effect = new BubbleEffect ();
			break;
		
		case TYPE.SECCOTINE:
			effect = new SeccotineEffect ();
			break;

		case TYPE.VACUUM:
			effect = new VacuumEffect ();
			break;
		
		case TYPE.ROLL_UP_EXPLORER:
			effect = new RollUpExplorerEffect ();
			break;

		case TYPE.POLLUTE_EXPLORER:
			effect = new PolluteExplorerEffect ();
			break;

		case TYPE.SWAP_DECK:
			effect = new SwapDeckEffect ();
			break;

		case TYPE.HAIL_HIT_BOX:
			effect = new HailHitTreasureBox ();
			break;

		case TYPE.HAIL_STUN_EXPLORER:
			effect = new HailStunExplorer ();
			break;

		default:
			effect = new Effect();
			break;
		}
		if (effect != null) {
			effect.type = type;
		}
		return effect;
	}

	public virtual void executeEffect(IElement e, System.Collections.ArrayList context){
		Debug.Log("executeEffect");
		nextEffect ();
	}

	// invoke next card's effect
	public void nextEffect(){
		Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.EFFECT_NEXT));
	}

	/// <summary>
	/// Prefers the invoker's seat and falls back to the context's own seat when invokerSeatID is
	/// -1. For example, invokerSeatID -1 with seatID 2 gives 2, and invokerSeatID 0 with seatID 2
	/// gives 0.
	/// </summary>
	public virtual int seatIDAsKey(EffectContext context){
		return context.invokerSeatID == -1? context.seatID : context.invokerSeatID;
	}

	/// <summary>
	/// Cards of the local actor's seat go to local (-297, -120) under parent, and any other seat's
	/// to (-297, 334). Unless notDestroy is true, the card starts its self-destruct timer with no
	/// callback. A null item is only logged with this effect's type.
	/// </summary>
	public void showCard (Item item, Transform parent, bool notDestroy = false) {
		if (item == null) {
			Debug.Log("error:---effect--showCard found a null-----"+ type.ToString());
		} else {
			Vector3 toOffset = item.seatID == getActor().seatID? new Vector3 (-297, -120, 0) : new Vector3 (-297, 334, 0);
			item.setParent (parent);
			item.localPosition = toOffset;
			item.show();
			if (!notDestroy)
				item.startSelfDestructTimer(null);
		}
	}


	/// <summary>
	/// 计算宝箱左上、右上的位置坐标,用来设置特效的中心点
	/// </summary>
	/// <returns>The of treasure box.</returns>
	/// <param name="role">探险者.</param>
	/// <param name="dir">Dir.</param>
	/// <param name="delta">delta 补偿量</param>
	public Vector3 offsetOfTreasureBox(Explorer role, DIRECTION dir, Vector3 delta = new Vector3()) {
		// Works in the explorer sprite's parent space. The box is a 100 by 100 square divided by
		// the director's scaler, and the box centre lies on the flipped side (signX +1 when flipX)
		// at a quarter of the explorer's view width plus half the box width.
		float scaler = Director.Instance.scaler;
		Vector2 viewSize = new Vector2 (100, 100) / scaler;


		BattleSceneController controller = getBattleSceneController();
		GameObject explorerSprite = controller.explorerSprite(role);
		ExplorerSprite node = explorerSprite.GetComponent<ExplorerSprite>();
		int signX = node.flipX?1:-1;
		// 探险者的按钮坐落在脚底，将其向左移动其viewSize的一半，意味着按钮的中心势必缺失了身体的一半，因此需要加上这一半
		Vector3 position = explorerSprite.transform.localPosition + new Vector3 (0, viewSize.y * 0.5f, 0);
		position = position + new Vector3(signX * (node.viewSize.x * 0.25f + viewSize.x * 0.5f), 0, 0);
		position += delta;

		Vector3 cornerInset = new Vector3(30, 30, 0) / scaler;
		// Example with scaler 1, flipX true, explorer viewSize.x 200, sprite at (0, 0) and zero
		// delta. The centre is (100, 50). LEFT_TOP adds (30 - 50, 50 - 30), giving (80, 70).
		// RIGHT_TO_CENTER adds the (30, 30) inset, giving (130, 80). CENTER keeps (100, 50).
		switch (dir) {
		case DIRECTION.LEFT_TOP:
			position = position + new Vector3(cornerInset.x - viewSize.x * 0.5f, viewSize.y * 0.5f - cornerInset.y, 0);
			
			break;
		case DIRECTION.RIGHT_TOP:
			position = position + (viewSize * 0.5f).toVector3() + cornerInset;
			break;
		case DIRECTION.RIGHT_TO_CENTER:
			position = position + cornerInset;
			break;
		}
		// The local point is turned into world space through the explorer sprite's parent, so
		// callers receive a world position.
		return explorerSprite.transform.parent.TransformPoint(position);

	} 

	/// <summary>
	/// Removes the treasure box.
	/// </summary>
	/// <param name="role">Role.</param>
	/// <param name="controller">Controller.</param>
	public void removeTreasureBox(Explorer role, BattleSceneController controller) {
		// Does nothing without a controller, a role, or a treasure box on the role. A missing box
		// info or box sprite is only logged.
		if (null == controller || null == role || !role.hasTreasureBox()) {
			return;
		}
		TreasureBoxInfo treasureBoxInfo = role.treasureBoxDidOpen();
		if (treasureBoxInfo == null) {
			Debug.Log("not found the targetBox of role: " + role.position);
		} else {
			GameObject possessBox = controller.treasureBoxByInfo(treasureBoxInfo);
			if (null != possessBox) {
				possessBox.GetComponent<TreasureBox>().destory();
			} else {
				Debug.Log(string.Format("not found the targetBox's sprite (boxid:{0},role:{1})", treasureBoxInfo.boxId, role.position));
			}
		}
	}

	/// <summary>
	/// Joins this effect's type and every extra part, each followed by a semicolon, into one log
	/// line; a null part throws when ToString is called on it.
	/// </summary>
	public void debugErrorInfo(params object[] appendInfo) {
		string info = string.Format("the invoked effect:{0} occur an error;", type.ToString());
		foreach (object part in appendInfo) {
			info = info + part.ToString() + ";";
		}
		Debug.Log(info);
	}

	public void sendEvent(Event e)
	{
		Director.Instance.Dispatcher.sendEvent(e);
	}

	/// <summary>
	/// These three getters use an as cast, so they yield null when the stored object or the active
	/// scene controller is not of the expected type.
	/// </summary>
	public Actor getActor(){
		return Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor;
	}

	public Battle getBattleMgr()
	{
		return Director.Instance.Center.at (DataCenter.TKEY.BATTLE) as Battle;
	}

	public BattleSceneController getBattleSceneController()
	{
		return Director.Instance.getActiveSceneController () as BattleSceneController;
	}
}
