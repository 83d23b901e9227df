/*
 * Holds the client-side state of one dungeon run and turns server responses into it. PVE builds a
 * square grid of rooms. getDungeonInfoFromServer clears and resizes that grid, loads sanity and
 * resources, raises PVE_INIT, then updateInfo marks explored and selectable rooms and newly
 * visible paths and raises PVE_UPDATE with only the changes. Player actions such as explore,
 * illuminate, choose, buy, sell, leave and unlock each send an HttpRequestOrder carrying a context
 * object, and handlers such as didExploreRoom and theResultOfBuyingGoods take the reply, apply it
 * and raise events. SelectionInfo describes one of a room's two options, SelectionResult reads
 * rewards into actor money and PVE sanity, and Barrage keeps tip lines per explorer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

#region dataBean

/// <summary>
/// 副本信息实体类
/// </summary>
public class PVE : Thing
{
	/// <summary>
	/// Side length of the room grid; after resetSize the grid holds size*size rooms at even
	/// coordinates from 0 to (size-1)*2.
	/// </summary>
	public int size;
	/// <summary>
	/// Chapter sent with every dungeon request; starts at 1.
	/// </summary>
	public int selectedChapter;
	/// <summary>
	/// Overwritten from dungeon info, explore replies and SANITY rewards in
	/// SelectionResult.readRewards.
	/// </summary>
	public int sanity;
	
	/// <summary>
	/// Per-dungeon ingredient counts matched by classId; a resource's list position plus one is the
	/// index sent with resource events.
	/// </summary>
	public List<Goods> resouces;
	public List<Room> rooms;

	// save the current vertical or horizontal visible path when the user entering this room
	public List<string> verticalPaths;
	/// <summary>
	/// Both path lists only grow in updateInfo, which skips duplicates; only clear() empties them.
	/// </summary>
	public List<string> horizontalPaths;

	/// <summary>
	/// Room whose battle was last requested; didBattleEnd checks it and updateCahce consumes and
	/// resets it.
	/// </summary>
	private Room battleEventRoom;

	/// <summary>
	/// Set when a new-dungeon or unlock request is sent and cleared when getDungeonInfoFromServer
	/// runs; newDungeon and UnlockNextChapter refuse while it is set, and enterDungeon sends only
	/// while it is set.
	/// </summary>
	public bool requestNewDungeonOrUnlock;
	
	/// <summary>
	/// size and sanity stay 0 until resetSize and server data fill them.
	/// </summary>
	public PVE()
	{
		this.selectedChapter = 1;
		this.requestNewDungeonOrUnlock = false;

		this.battleEventRoom = null;
		this.rooms = new List<Room>();
		this.verticalPaths = new List<string>();
		this.horizontalPaths = new List<string>();
		this.resouces = new List<Goods>();
	}
	
	/// <summary>
	/// Looked up through Director on every access rather than cached.
	/// </summary>
	private Knapsack knapsack
	{
		get
		{
			return Director.Instance.Center.knapsack;
		}
	}
	
	/// <summary>
	/// Resets the grid and paths only; resources, sanity, size and battleEventRoom are kept.
	/// </summary>
	public void clear()
	{
		this.rooms.Clear();
		this.verticalPaths.Clear();
		this.horizontalPaths.Clear();
	}

	/// <summary>
	/// 获取某个章节的各个故事
	/// </summary>
	public List<ChapterStoryInfo> getStoryOfChapter()
	{
		return ChapterStoryInfo.getStoryInfosByChapterId(this.selectedChapter);
	}

	/// <summary>
	/// Appends rooms without clearing, so callers clear first. Rooms go in row by row with y outer.
	/// Example: size 3 gives endPos 4, rooms at x and y in {0,2,4}, the entrance at (0,4) and the
	/// exit at (4,0).
	/// </summary>
	public void resetSize(int size)
	{
		this.size = size;
		int endPos = (this.size - 1) * 2;
		for (int yA = 0; yA < this.size; yA++) 
		{
			for(int xA = 0; xA < this.size; xA++)
			{
				Room newRoom = new Room(xA * 2, yA * 2);
				
				if (newRoom.equalTo(0, endPos)) 
				{
					newRoom.roomType = Room.TYPE.ENTRANCE;
				}
				else if (newRoom.equalTo(endPos, 0)) 
				{
					newRoom.roomType = Room.TYPE.EXIT;
				}
				rooms.Add(newRoom);
			}
		}
	}

	/// <summary>
	/// 根据坐标获取地下城房间的数据
	/// </summary>
	public Room roomAt(int x, int y)
    {
		// Linear search; coordinates with no room, such as odd values or values past endPos, give
		// null.
		foreach(Room room in this.rooms)
        {
			if(room.equalTo(x,y))
            {
				return room;
            }
        }
		return null;
    }

	/// <summary>
	/// 根据名称获取房间数据
	/// </summary>
	public Room roomByName(string roomName)
	{
		// Returns the first room with that name, or null.
		foreach(Room room in this.rooms)
		{
			if (room.name == roomName)
			{
				return room;
			}
		}
		return null;
	}

	/// <summary>
	/// 发现新章节
	/// </summary>
	public int discoverNewChapter()
	{
		// Returns the newly opened chapter number, or -1 when no chapter was advanced.
		Actor actor = this.actor();

		int result;
		// Advances only when the player is on the furthest chapter reached and that chapter is
		// already unlocked.
		if(this.selectedChapter == actor.unlockChapter && this.selectedChapter == actor.chapter)
		{//刚通关开启下一章节的提示
			if(actor.chapter < actor.maxChapters)
			{
				// The local chapter count is raised before the update request goes out.
				actor.chapter++;
				this.actor().sendRequestUpdateChapterInfo(actor.chapter);
				result = actor.chapter;
			}
			else
			{
				actor.checkComingSoon();
				result = -1;
			}
		}else
		{
			actor.checkComingSoon();
			result = -1;
		}

		return result;
	}
	
	/// <summary>
	/// 解锁下一章节
	/// </summary>
	public bool UnlockNextChapter(int tryUnlockChapter)
	{
		// Blocks a second unlock while a new-dungeon or unlock request is still pending.
		if(this.requestNewDungeonOrUnlock)
			return false;

		Actor actor = this.actor();

		// Only the chapter right after unlockChapter passes, and only if it is not beyond the
		// reached chapter. Example: unlockChapter 2 and chapter 3 accept only 3; chapter 2 would
		// reject it.
		if(tryUnlockChapter > actor.unlockChapter && tryUnlockChapter <= this.actor().chapter && tryUnlockChapter == actor.unlockChapter + 1)
		{//解锁下一章节
			ChapterInfo chapterInfo = actor.getChapterInfoById(tryUnlockChapter);
			if(chapterInfo != null)
			{
				if(!chapterInfo.isMeetUnlockCondition())
					return false;

				// The flag is set before sending, so repeated taps send one request; the chapter
				// travels as context for the reply.
				this.requestNewDungeonOrUnlock = true;
				HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_UNLOCK_CHAPTER, tryUnlockChapter);
				order.setOrderContext(tryUnlockChapter);
				order.send();
				return true;
			}
			return false;
		}

		return false;
	}
	
	/// <summary>
	/// 获取请求后地下城基本数据
	/// </summary>
	public void getDungeonInfoFromServer(Dictionary<string, object> info)
	{
		// Clears the pending flag so newDungeon and UnlockNextChapter work again.
		this.requestNewDungeonOrUnlock = false;

		// Required because resetSize appends; without it the grid would hold duplicate rooms.
		this.clear();

		//初始化地图大小
		this.resetSize(info["size"].toInt());
		
		//初始化法力值
		this.sanity = info["sanity"].toInt();

		// Each entry supplies classid and count and is created as an INGREDIENT.
		this.resouces.Clear();
		List<object> res = info["resources"] as List<object>;
		foreach(Dictionary<string,object> resourceInfo in res)
		{
			Goods newItem = Goods.create(resourceInfo["classid"].toInt(), "INGREDIENT");
			newItem.total = resourceInfo["count"].toInt();
			this.resouces.Add(newItem);
		}

		// 初始化地图
		this.sendEvent(Event.EVENT.PVE_INIT, this.rooms);
		
		//解析更新数据
		this.updateInfo(info);
	}

	/// <summary>
	/// 点击选择的时候，判断是否可选中
	/// </summary>
	public bool isSelectionCanChoosed(SelectionInfo info)
	{
		// Checks in order: null gives false; itemId -1 or a non-positive total costs nothing; a
		// matching dungeon resource decides alone; otherwise the knapsack decides. Example: cost 3
		// of an item held as 2 in resouces gives false without asking the knapsack.
		if(info == null)
			return false;

		// the current selection is not need any resource or special resource
		if(-1 == info.itemId || info.total <= 0)
		   return true;

		foreach(Goods res in this.resouces)
		{
			if(res.classId == info.itemId)
			   return res.total >= info.total;
		}
		
		return this.knapsack.resourceNeededIsEnough(info.itemId, info.total);
	}

	/// <summary>
	/// 选择结束之后，战斗掉落获取资源员工等
	/// </summary>
	public bool getResourceFromBattleRewards(Goods newItem)
	{
		// Merges only into an existing classId; an unknown item returns false and is not added.
		foreach(Goods res in this.resouces)
		{
			if(res.classId == newItem.classId)
			{
				res.total += newItem.total;
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// 选择房间事件扣除资源
	/// </summary>
	public int costResourceOfSelectionChoosed(int classId, int reduceValue, out Goods info)
	{
		// Returns the 1-based position of the matched resource, or -1 when none matches, with info
		// holding the changed entry. Example: for the second resource the result is 2.
		int index = -1;
		info = null;
		for(int i = 0; i < this.resouces.Count; i++)
		{
			if(this.resouces[i].classId == classId)
			{
				info = this.resouces[i];
				info.total -= reduceValue;
				index = i + 1;
				break;
			}
		}

		return index;
	}

	/// <summary>
	/// 消耗特殊物品-部件
	/// </summary>
	public Goods costSpecialResourceOfSelectionChoosed(int classId, int reduceValue)
	{
		// Parts are taken from the knapsack rather than from dungeon resources.
		return this.knapsack.costGoods(classId,reduceValue);
	}
	
	/// <summary>
	/// 恢复法力
	/// </summary>
	public void requestRecoverSanity()
	{
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_RECOVER_SANITY, this.selectedChapter);
		order.setOrderContext(this.selectedChapter);
		order.send();
	}
	
	/// <summary>
	/// 更新字段数据
	/// </summary>
	private void initExploredRoomData(Room target, string filedName, string key, Dictionary<string, object> info)
	{
		// Sets a Room field by reflection from a map keyed by room name. Example: field "isFinish"
		// with key "room2isfinish" converts the value stored under this room's name to the field's
		// type and assigns it. A missing room, key or entry leaves the field unchanged.
		if(target == null || !info.ContainsKey(key))
		   return;

		string roomName = target.name;
		Dictionary<string, object> map = info[key] as Dictionary<string, object>;
		if(map == null || map.Count <= 0 || !map.ContainsKey(roomName))
		   return;
		
		System.Reflection.FieldInfo fieldInfo = target.GetType().GetField(filedName);
		fieldInfo.SetValue(target, Convert.ChangeType(map[roomName], fieldInfo.FieldType));
	}

	/// <summary>
	/// 选择事件
	/// </summary>
	private void initExploredRoomSelections(Room target, Dictionary<string, object> info)
	{
		// Copies exactly the first two entries into target.selections[0] and [1], then has each
		// selection look up its Ingredient row.
		if(target == null || !info.ContainsKey("room2selections"))
		   return;
		
		string roomName = target.name;
		Dictionary<string, object> map = info["room2selections"] as Dictionary<string, object>;
		if(!map.ContainsKey(roomName))
		   return;
		
		List<object> selections = map[roomName] as List<object>;
		if(selections == null || selections.Count <= 0)
		   return;
		
		// every room is just two option
		for (int index = 0; index < 2; index++)
		{
			Dictionary<string, object> selection = selections[index] as Dictionary<string, object>;
			target.selections[index].resultId = selection["result_id"].toInt();
			target.selections[index].itemId = selection["classid"].toInt();
			target.selections[index].total = selection["count"].toInt();
			target.selections[index].readDataFromDatabase();
		}
	}

	/// <summary>
	/// 商店数据
	/// </summary>
	private void initExploredRoomMerchant(Room target, Dictionary<string, object> info)
	{
		// Appends to the room's shop without clearing it; each item's total starts as its number
		// of packs.
		if(target == null || !info.ContainsKey("room2merchant"))
		   return;
		
		string roomName = target.name;
		Dictionary<string, object> map = info["room2merchant"] as Dictionary<string, object>;
		if(!map.ContainsKey(roomName))
		   return;
		
		List<object> goodsInShop = map[roomName] as List<object>;
		if(goodsInShop == null || goodsInShop.Count <= 0)
		   return;
		
		foreach(Dictionary<string, object> goodsInfo in goodsInShop)
		{
			Goods newItem = Goods.create(goodsInfo["item_classid"].toInt(), goodsInfo["item_type"] as string);
			newItem.orderId = goodsInfo["item_order"].toInt();
			newItem.price = goodsInfo["price"].toInt();
			newItem.countOfPacks = goodsInfo["count_of_packs"].toInt();
			newItem.countPerPack = goodsInfo["count_per_pack"].toInt();
			newItem.currencyType = goodsInfo["currency_type"].ToString();
			newItem.total = newItem.countOfPacks;
			target.goodsInShop.Add(newItem);
		}
	}

	/// <summary>
	/// 更新地下城的数据
	/// </summary>
	private void updateInfo(Dictionary<string, object> info)
	{
		// cachedRoom collects only rooms whose status changes, so PVE_UPDATE carries deltas;
		// explored rooms still get their data reloaded every time.
		int x, y;
		List<Room> cachedRoom = new List<Room>();

		//初始化以探索房间
		List<object> exploredRooms = info["explored_rooms"] as List<object>;
		foreach(string posInfo in exploredRooms)
		{
			// Positions come as "x,y" strings; split turns them into grid coordinates.
			split(posInfo, out x, out y);
			Room room = roomAt(x,y);

			this.initExploredRoomData(room, "poker", "room2poker", info);
			this.initExploredRoomData(room, "eventId", "room2event_id", info);
			this.initExploredRoomData(room, "isFinish", "room2isfinish", info);
			this.initExploredRoomData(room, "functionEnable", "room2is_func_avail", info);
			this.initExploredRoomSelections(room, info);
			this.initExploredRoomMerchant(room, info);

			// Runs after the field loads above, so it sees the server's values.
			if(room != null)
				room.readDataFromDatabase();
			
			if(room != null && room.status != Room.STATUS.EXPLORERD)
			{
				room.status = Room.STATUS.EXPLORERD;
				cachedRoom.Add(room);
			}
		}

		//初始化可探索房间
		List<object> canExploreRooms = info["can_explore_rooms"] as List<object>;
		foreach(string posInfo in canExploreRooms)
		{
			split(posInfo, out x, out y);
			Room room = roomAt(x,y);
			// Only locked rooms become selectable, so rooms already explored are never downgraded.
			if(room != null && room.status == Room.STATUS.LOCK)
			{
				room.status = Room.STATUS.SELECTABLE;
				cachedRoom.Add(room);
			}
		}
		
		//上下通道
		List<string> verticalPathChanges =  new List<string>();
		// 左右通道
		List<string> horizontalPathChanges =  new List<string>();
		
		// 上下通道
		List<object> visibleVerticalPaths = info["paths4vertical4visible"] as List<object>;
		// Only strings not seen before enter the change lists sent with PVE_UPDATE.
		foreach(string pathInfo in visibleVerticalPaths)
		{
			if(this.verticalPaths.Contains(pathInfo))
				continue;
			
			this.verticalPaths.Add(pathInfo);
			verticalPathChanges.Add(pathInfo);
		}

		// 左右通道
		List<object> visibleHorizontalPaths = info["paths4horizontal4visible"] as List<object>;
		foreach(string pathInfo in visibleHorizontalPaths)
		{
			if(this.horizontalPaths.Contains(pathInfo))
				continue;
			
			this.horizontalPaths.Add(pathInfo);
			horizontalPathChanges.Add(pathInfo);
		}
		
		this.sendEvent(Event.EVENT.PVE_UPDATE, cachedRoom, verticalPathChanges, horizontalPathChanges);
	}
	
	/// <summary>
	/// 拆分坐标
	/// </summary>
	public static void split(string name, out int x, out int y)
    {
		// Example: "4,2" gives x = 4 and y = 2.
		string[] pos = name.Split(',');
		x = pos[0].toInt();
		y = pos[1].toInt();
    }
	
	/// <summary>
	/// 进入副本
	/// </summary>
	public void enterDungeon()
	{
		// Sends only while a new-dungeon or unlock request is flagged as pending.
		if(!this.requestNewDungeonOrUnlock)
			return;
		
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_ENTER_DUNGEON, this.selectedChapter).send();
	}

	/// <summary>
	/// 退出战斗之后，返回副本界面首先更新之前有缓存的数据
	/// </summary>
	public override void updateCahce()
    {
		// With no battle room pending it asks for a new dungeon, which does nothing while another
		// request is pending. Otherwise it resends the full room and path lists, then the room
		// update, and clears the room.
		if (this.battleEventRoom == null)
		{
			this.newDungeon();
		}else
		{
			this.sendEvent(Event.EVENT.PVE_UPDATE, this.rooms, this.verticalPaths, this.horizontalPaths);
			this.sendEvent(Event.EVENT.PVE_UPATE_ROOM, true, true, this.battleEventRoom);
			this.battleEventRoom = null;
		}
    }
	
	/// <summary>
	/// 重新生成地下城
	/// </summary>
	public void newDungeon()
	{
		if(this.requestNewDungeonOrUnlock)
			return;

		this.requestNewDungeonOrUnlock = true;
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_NEW_DUNGEON, this.selectedChapter).send();
	}

	/// <summary>
	/// 请求某个房间的战斗
	/// </summary>
	public void requestPVEBattle(Room room)
	{
		// Stored before the null check, so a null argument also clears any earlier battle room.
		this.battleEventRoom = room;
		if(this.battleEventRoom == null)
			return;
		
		Director.Instance.Center.battle.requestPVEBattle(room.roomId);
	}
	
	/// <summary>
	/// 战斗结束
	/// </summary>
	public void didBattleEnd(bool isWinner, int roomId)
	{
		// 保存战斗正常结束的战斗id
		if(isWinner && this.battleEventRoom != null && this.battleEventRoom.roomId == roomId)
		{
			// Marked finished locally before the illumination request; the room is passed as
			// context for the reply.
			this.battleEventRoom.isFinish = true;
			
			// request to illuminate the room when the battle is victory
			HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_ILLUMINATE_DUNGEON, this.selectedChapter, this.battleEventRoom.name);
			order.setOrderContext(this.battleEventRoom);
			order.send();
		}
	}

	/// <summary>
	/// send request to explore the dungeon room
	/// </summary>
	public void sendRquesetToExploreDungeonRoom(Room room)
	{
		// Uses the grid's own room at those coordinates. It is marked explored before sending, so
		// a second request for it returns early; exploreRoomError sets it back.
		Room exploreRoom = this.roomAt(room.x, room.y);
		if(exploreRoom == null || exploreRoom.status == Room.STATUS.EXPLORERD)
		   return;

		exploreRoom.status = Room.STATUS.EXPLORERD;
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_EXPLORE_DUNGEON, this.selectedChapter, exploreRoom.name);
		order.setOrderContext(exploreRoom);
		order.send();
	}
	
	/// <summary>
	/// 发送请求点亮房间
	/// </summary>
	public void illuminateDungeon(Room target)
	{
		// Needs a finished room not yet requested; setting isRequestIlluminated before sending
		// stops repeat requests.
		if(target == null || target.isRequestIlluminated || !target.isFinish)
		   return;
		
		target.isRequestIlluminated = true;
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_ILLUMINATE_DUNGEON, this.selectedChapter, target.name);
		order.setOrderContext(target);
		order.send();
	}

	/// <summary>
	/// explore a room error
	/// </summary>
	public void exploreRoomError(Room target)
	{
		// Restores the selectable status set aside by sendRquesetToExploreDungeonRoom and tells
		// listeners the update failed.
		if(target != null && target.status == Room.STATUS.EXPLORERD)
			target.status = Room.STATUS.SELECTABLE;

		this.sendEvent(Event.EVENT.PVE_UPATE_ROOM, false, false, target);
	}

	/// <summary>
	/// explore success for the room which is selected
	/// </summary>
	public void didExploreRoom(Room target, Dictionary<string, object> info)
	{
		// The room is updated and announced first, then sanity and gas from the same reply; gas is
		// written into the actor's GAS money.
		target.updateFromServer(info);
		this.sendEvent(Event.EVENT.PVE_UPATE_ROOM, true, false, target);

		this.sanity = info["sanity"].toInt();
		int gas = info["gas"].toInt();
		this.actor().updateMoney (Actor.MONEY.GAS, gas);
		this.sendEvent(Event.EVENT.PVE_UPDATE_RESOURCES, false, sanity, gas);
	}

	/// <summary>
	/// illuminate the room success
	/// </summary>
	public void didIlluminateDungeon(Dictionary<string, object> info)
	{
		// The illumination reply has the same shape as dungeon info, so updateInfo turns it into
		// deltas.
		this.updateInfo(info);
	}

	/// <summary>
	/// 选择房间事件
	/// </summary>
	public void chooseSelection(SelectionInfo info)
	{
		// An unknown room is logged and the choice dropped; the SelectionInfo rides as context so
		// the reply can find it.
		Room room = this.roomByName(info.room);
		if(room == null)
		{
			Tools.print("error-not found the roomt:" + info.room);
			return;
		}
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_SELECTION_CHOOSE, this.selectedChapter, info.room, info.resultId);
		order.setOrderContext(info);
		order.send();
	}

	/// <summary>
	/// 选择房间事件响应
	/// </summary>
	public void theResultOfChoosingSelection(Dictionary<string, object> result, SelectionInfo info)
	{
		// The SelectionResult constructor also loads its description and barrages from the
		// database.
		info.result = new SelectionResult(result["result_id"].toInt(), result["result_subid"].toInt());
		info.needBattle = result["need_fight"].toBool();
		
		Goods costGoods = null;
		int index = -1;
		// Dungeon resources are charged first; when none matches, index stays -1 and the knapsack
		// is charged as a part. Example: itemId 7 absent from resouces is taken from the knapsack.
		if(info.itemId > 0)
		{//扣除资源
			index = this.costResourceOfSelectionChoosed(info.itemId, info.total, out costGoods);
			if(index == -1)
			{// 可能扣除的是部件
				costGoods = this.costSpecialResourceOfSelectionChoosed(info.itemId, info.total);
			}
		}

		if(!info.needBattle)
		{
			Room room = this.roomByName(info.room);
			if(room != null)
			{
				if(result.ContainsKey("is_func_avail"))
				   room.functionEnable = result["is_func_avail"].toBool();

				// 普通房间或必经之路
				if(room.type == Room.EVENT.NORMAL || room.type == Room.EVENT.INEVITABLE)
					room.isFinish = info.itemId > 0;
			}
		}
		
		// readRewards returns false when the reply has no "rewards" key; the result is shown
		// directly only with no rewards and no battle.
		bool noRewards = !info.result.readRewards(result);
		info.skipToShowResult = noRewards && !info.needBattle;
		// 最后播放选择资源减少的动画
		this.sendEvent(Event.EVENT.PVE_SELECTION_RESULT, info, index, costGoods);
	}

	/// <summary>
	/// 购物
	/// </summary>
	public bool sellGoods(Room room, Goods item)
	{
		// Returns false without sending when there is nothing to sell; otherwise sends room name,
		// classId and total with room and item as context.
		if(null == item || item.total <= 0)
			return false;

		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_SELL_IN_DUNGEON, this.selectedChapter, room.name, item.classId, item.total);
		order.setOrderContext(room, item);
		order.send();
		return true;
	}
	
	/// <summary>
	/// 售货结果
	/// </summary>
	public void theResultOfSellingGoods(Goods target, bool success)
	{
		// always remove it from the shop
		Director.Instance.Center.knapsack.removeGoodsFromShop(target);

		// Listeners get "SELL" and the success flag whether or not the sale worked.
		this.sendEvent(Event.EVENT.PVE_SHOP_UPDATE, "SELL", success, target);
	}
	
	/// <summary>
	/// 购物物品
	/// </summary>
	public int buyGoods(Room room, Goods item)
	{
		// Returns 0 for nothing to buy, -1 when the price is beyond the actor's money, 1 when the
		// request is sent. Example: price 20 times total 3 is 60, and with 50 in that currency the
		// result is -1.
		if(null == item || item.total <= 0)
			return 0;

		if (item.price*item.total > this.actor().money(item.currencyType))
		{
			//money isn't enough
			return -1;
		}

		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_BUY_IN_DUNGEON, this.selectedChapter, room.name, item.classId, item.total);
		order.setOrderContext(room, item);
		order.send();
		return 1;
	}
	
	/// <summary>
	/// 购物人物
	/// </summary>
	public void theResultOfBuyingGoods(Room room, Goods target, int knapsackId, bool success)
	{
		if(!success)
		{
			this.sendEvent(Event.EVENT.PVE_SHOP_UPDATE, "BUY", false,  target);
			return;
		}
		
		Actor actor = this.actor();
		// Money is deducted locally, clamped at 0; the money event goes out only when updateMoney
		// returns true.
		int cost = target.price * target.total;
		int moneyVal = actor.money(target.currencyType);
		Actor.MONEY type = actor.transMoneyType(target.currencyType);
		if (actor.updateMoney(type, System.Math.Max(0, moneyVal - cost)))
			this.sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, type);

		// 以获得道具
		if(knapsackId > 0)
		{
			Director.Instance.Center.knapsack.addGoodsFromShop(target);
		}else
		{
			// 获得散件，合并数据
			for (int i = 0; i < this.resouces.Count; i++) 
			{
				if (this.resouces [i].classId == target.classId) 
				{
					this.resouces [i].total += target.total;
					// Event arguments are the resource, its 1-based position and the amount
					// gained.
					this.sendEvent(Event.EVENT.PVE_UPDATE_RESOURCES, true, this.resouces[i], (i + 1), target.total);
					break;
				}
			}
		}
		
		// update the shop data when buy some goods
		room.updateGoodsInShop(target);
		this.sendEvent(Event.EVENT.PVE_SHOP_UPDATE, "BUY", true,  target);
	}
	
	/// <summary>
	/// 离开地下城
	/// </summary>
	public void requestLeaveDungeon(bool fromTheDungeonExit)
	{
		// The flag rides as context so the reply handler can tell whether the player left through
		// the exit.
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PVE_LEAVE_DUNGEON, this.selectedChapter);
		order.setOrderContext(fromTheDungeonExit);
		order.send();
	}

	/// <summary>
	/// 离开地下城的请求响应
	/// </summary>
	public void theResultOfLeaveDungeon(Dictionary<string, object> info, bool fromTheDungeonExit)
	{
		// A non-null reply is read as a half-way result whose rewards sit at the top level of the
		// reply; all three money types are then refreshed.
		if(info != null)
		{
			SelectionResult halfWay = new SelectionResult(info["result_id"].toInt(), info["result_subid"].toInt(),true);
			halfWay.readRewards(info);
			this.sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, Actor.MONEY.GAS, Actor.MONEY.COIN, Actor.MONEY.PELVABEX);

			this.sendEvent(Event.EVENT.PVE_LEAVE_DUNGEON, fromTheDungeonExit, halfWay);
		}else
		{
			this.sendEvent(Event.EVENT.PVE_LEAVE_DUNGEON, fromTheDungeonExit);
		}
	}

	/// <summary>
	/// 法力值过低提示
	/// </summary>
	public string randomGetAMoodTips(int value)
	{
		// Collects the tip of every Mood row whose min and max bracket value; tips are read after
		// databaseSearch returns, so only rows delivered by then count. None gives "", one gives
		// that tip, more give a random one.
		string query = string.Format("select tip from Mood where cast(min as int) <= {0} and cast(max as int) >= {0}", value);

		List<string> tips = new List<string>();
		Director.Instance.Center.databaseSearch(query, delegate(Dictionary<string, object> result) {
			
			if(result.Count <= 0)
			    return;
			
			if(result.ContainsKey("tip"))
			{
				tips.Add(result["tip"].ToString());
			}
		});
		
		if(tips.Count <= 0)
		{
			return "";
		}else if(tips.Count == 1)
		{
			return tips[0];
		}else
		{
			return tips[Tools.random(0, tips.Count)];
		}
	}

}

/// <summary>
/// 弹幕
/// </summary>
public sealed class Barrage
{
	public int explorerId;
	/// <summary>
	/// Flat list of triples: content, min count, max count.
	/// </summary>
	private System.Collections.ArrayList context;
	
	public Barrage(int explorerId)
	{
		this.explorerId = explorerId;
		this.context = new System.Collections.ArrayList();
	}
	
	/// <summary>
	/// Empty content is skipped so the triples stay aligned.
	/// </summary>
	public void addTip(string content, int min, int max)
	{
		if(content == null || string.Empty == content)
		   return;

		this.context.Add(content);
		this.context.Add(min);
		this.context.Add(max);
	}
	
	public List<string> randomTip()
	{
		List<string> list = new List<string>();
		// Example: two tips give six entries; a drawn tip 0 or 1 times 3 gives offset 0 or 3.
		int realCount = this.context.Count / 3;
		if(realCount <= 0)
			return list;
		
		int index = Tools.random(0, realCount);
		index *= 3;
		
		int min = this.context[index + 1].toInt();
		int max = this.context[index + 2].toInt();
		// The same content is repeated count times; equal min and max give exactly that count.
		int count = min == max ? min : Tools.random(min, (max + 1));

		for(int i = 0; i < count; i++)
		{
			list.Add(this.context[index].ToString());
		}
		return list;
	}
}

/// <summary>
/// 选择结果实体类
/// </summary>
public sealed class SelectionResult
{
	public int iD;
	public int subId;
	public string description;

	public bool alreadyUpdateResources;
	/// <summary>
	/// Holds the change each reward made, not the new total.
	/// </summary>
	public PELVABEX.SerializableDictionary<string, int> rewardsMoney;
	public List<Goods> specialResources;
	public Explorer explorerAsPrize;

	public List<Barrage> barrageList;

	/// <summary>
	/// Chooses the Halfway table over Result and makes readRewards treat the whole reply as the
	/// rewards map.
	/// </summary>
	private bool fromHalfWay;

	public SelectionResult(int iD, int subId, bool fromHalfWay = false)
	{
		this.iD = iD;
		this.subId = subId;
		this.fromHalfWay = fromHalfWay;
		this.alreadyUpdateResources = false;
		this.rewardsMoney = new PELVABEX.SerializableDictionary<string, int>();
		this.specialResources = new List<Goods>();
		this.barrageList = new List<Barrage>();
		this.explorerAsPrize = null;
		
		readDataFromDatabase();
	}

	/// <summary>
	/// explorerAsPrize is not considered here.
	/// </summary>
	public bool rewardIsEmpty()
	{
		return (this.rewardsMoney.Keys.Count <= 0 && !(this.specialResources.Count > 0));
	}

	/// <summary>
	/// Server values are new totals. Example: GAS 100 held and a reward of 130 stores 30 and sets
	/// GAS to 130. The "MONEY" key maps to PELVABEX.
	/// </summary>
	public bool readRewards(Dictionary<string, object> info)
	{
		if(!fromHalfWay && !info.ContainsKey("rewards"))
		{
			return false;
		}

		Dictionary<string, object> rewards = fromHalfWay ? info : info["rewards"] as Dictionary<string, object>;

		Actor actor = Director.Instance.Center.actor;
		PVE pve = Director.Instance.Center.pve;
		if(rewards.ContainsKey("GAS")) 
		{
			int val = rewards["GAS"].toInt();
			this.rewardsMoney["GAS"] = (val - actor.money(Actor.MONEY.GAS));
			actor.updateMoney(Actor.MONEY.GAS, val);
		}
		
		if(rewards.ContainsKey("COIN")) 
		{
			int val = rewards["COIN"].toInt();
			this.rewardsMoney["COIN"] = (val - actor.money(Actor.MONEY.COIN));
			actor.updateMoney(Actor.MONEY.COIN, val);
		}
		
		if(rewards.ContainsKey("MONEY")) 
		{
			int val = rewards["MONEY"].toInt();
			this.rewardsMoney["MONEY"] = (val - actor.money(Actor.MONEY.PELVABEX));
			actor.updateMoney(Actor.MONEY.PELVABEX, val);
		}
		
		if(rewards.ContainsKey("SANITY")) 
		{
			int val = rewards["SANITY"].toInt();
			this.rewardsMoney["SANITY"] = (val - pve.sanity);
			pve.sanity = val;
		}
		
		if(rewards.ContainsKey("EMPLOYEE")) 
		{
			// is a new explorer and return the object of the explorer to the last root window.
			int explorerId = rewards["EMPLOYEE"].toInt();
			// explorerAsPrize is set only when the book reports this explorer as new.
			bool newExplorer = Director.Instance.Center.book.didGetAExplorer(explorerId, false);
			if(newExplorer)
			{
				this.explorerAsPrize = new Explorer(explorerId);
			}
		}

		if(rewards.ContainsKey("SPECIAL_RESOURCE")) 
		{
			// The list is read as [classId, count] and replaces any earlier special resource.
			this.specialResources.Clear();
			List<object> resources = rewards["SPECIAL_RESOURCE"] as List<object>;
			Goods newItem = Goods.create(resources[0].toInt(), "INGREDIENT");
			newItem.total = resources[1].toInt();
			this.specialResources.Add(newItem);
		}

		return true;
	}

	/// <summary>
	/// Loads description and, for non-half-way results, barrages for up to three explorers
	/// (explorerId1 to explorerId3), each with up to three tips "tip{i}-{j}" whose min and max
	/// counts default to 1.
	/// </summary>
	public void readDataFromDatabase()
	{
		string tableName =  this.fromHalfWay ? "Halfway" : "Result";
		string query = string.Format("select * from {0} where ID = '{1}' and subID = '{2}'", tableName, this.iD, this.subId);
		Director.Instance.Center.databaseSearch(query, delegate(Dictionary<string, object> result)
		{
			if(result.Count <= 0)
			   return;

			this.description = result["description"].ToString();
			
			// explorer barrage
			if(!this.fromHalfWay)
			{
				for(int i = 1; i <= 3; i++)
				{
					string key = "explorerId" + i.ToString();
					if(result.ContainsKey(key))
					{
						Barrage newTip = new Barrage(result[key].toInt());
						this.barrageList.Add(newTip);
						
						for(int j = 1; j <= 3; j++)
						{
							string contentKey = string.Format("tip{0}-{1}", i, j);
							if(!result.ContainsKey(contentKey))
							{
								continue;
							}
							
							string minKey = string.Format("tip{0}-{1}min",i, j);
							string maxKey = string.Format("tip{0}-{1}max",i, j);
							
							int min = result.ContainsKey(minKey) ? result[minKey].toInt() : 1;
							int max = result.ContainsKey(maxKey) ? result[maxKey].toInt() : 1;
							
							newTip.addTip(result[contentKey].ToString(), min, max);
						}
					}
				}
			}
		});
	}
}

/// <summary>
/// 选择事件实体类
/// </summary>
public sealed class SelectionInfo
{
	public string name;
	public int resultId;
	public int itemId;
	public int total;
	public string room;
	public bool directlyIntoBattle;
	public bool needBattle;
	public bool skipToShowResult;
	
	public string icon;
	public bool isSpecialResource;
	public string wayOfGain;
	
	public SelectionResult result;
	
	/// <summary>
	/// The -1 defaults mark no result (isInvaild) and no cost, which isSelectionCanChoosed treats
	/// as free.
	/// </summary>
	public SelectionInfo(string room)
	{
		this.name = "";
		this.room = room;
		this.resultId = -1;
		this.itemId = -1;
		this.total = -1;
		this.needBattle = false;
		this.directlyIntoBattle = false;
		this.skipToShowResult = false;
		this.result = null;
	}
	
	/// <summary>
	/// A selection with no name counts as hidden.
	/// </summary>
	public bool hidden
	{
		get
		{
			return string.IsNullOrEmpty(this.name);
		}
	}
	
	public bool isChoosed
	{
		get
		{
			// True only once a result exists and the option cost an item.
			return this.result != null && this.itemId > 0;
		}
	}
	
	public bool isInvaild
	{
		get
		{
			return -1 == this.resultId;
		}
	}

	/// <summary>
	/// Looks up the Ingredient row for itemId; a missing or zero type marks it as a special
	/// resource.
	/// </summary>
	public void readDataFromDatabase()
	{
		string query = string.Format("select name,icon,description,type,wayOfGain from Ingredient where ID = '{0}'", this.itemId);
		Director.Instance.Center.databaseSearch(query, delegate(Dictionary<string, object> result)
		{
			if(result.Count <= 0)
			   return;

			if(result.ContainsKey("icon"))
				this.icon = result["icon"].ToString();

			this.isSpecialResource = false;
			if(!result.ContainsKey("type") || result["type"].toInt() == 0)
				this.isSpecialResource = true;
			
			if(result.ContainsKey("wayOfGain"))
				this.wayOfGain = result["wayOfGain"].ToString();
		});
	}
}
#endregion
