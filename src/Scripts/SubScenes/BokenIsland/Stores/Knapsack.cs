/*
 * Holds the player's single flat list of goods and keeps it in step with local changes and server
 * data. Lookups go by classId, so each class is expected to appear once. Additions merge into an
 * existing entry's total, and removals drop an entry once its total reaches zero. Shop operations
 * and server sync save and send KNAPSACK_UPDATE with deleted, updated and added lists in that
 * order. Battle rewards send no event, and costGoods saves without one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/**
* 仓库数据 可以存储任何商品
**/
[Serializable]
public class Knapsack : Thing {
  private List<Goods> items;   // 所有的商品 (商品不分类)
  
  public Knapsack() {
    Thing.recover<Knapsack>(this, null);
    // Keeps a list that is already present after recover; otherwise starts with an empty one.
    items = null == items ? new List<Goods>() : items;
  }

  protected Knapsack(SerializationInfo info, StreamingContext context) : base(info, context) {
    if (null != info) {
      items = info.GetValue("items"    , typeof(List<Goods>)) as List<Goods>; 
    }
  }

  /**
   * list the items at warehouse
   **/
  public List<Goods> allItems {
    get {
      return this.items;
    }
  }

  /// <summary>
  /// Each element comes from its own copy, so editing a returned object leaves stored goods
  /// unchanged. The list is rebuilt on every read.
  /// </summary>
  public List<Goods> copyAllItems { 
    get {
      List<Goods> clonedList = new List<Goods>();
      foreach (Goods goods in items) {
        clonedList.Add(goods.copy() as Goods);
      }
      return clonedList;
    } 
  }

  /**
   * search one item at warehouse
   **/
  public Goods findTheGoodsByClassId(int classId) {
    // Returns the first entry with that classId, or null.
    foreach (Goods item in items) {
      if (item.classId == classId) {
        return item;
      }
    }
    return null;
  }
  /// <summary>
  /// Nothing is saved and no event is sent here; an existing entry only has its total raised.
  /// </summary>
  public void addGoodsFromBattleRewards(Goods newItem) {
    Goods theGoods = findTheGoodsByClassId(newItem.classId);
    if (null == theGoods) {      // 原来仓库里没有
      newItem.knapsackId = 1;    // fixed boken knapsack id = 1
      items.Add(newItem);
      actor().checkUnlockChapterNeededResources(-1, newItem.classId);
    } else {
      theGoods.total += newItem.total;
    }
  }
  /**
   * supposed
   * 仓库里是否有足够的材料
   **/
  public bool resourceNeededIsEnough(int goodsId, int total) {
    Goods goods = findTheGoodsByClassId(goodsId);
    // Missing goods count as not enough; holding 3 when 5 are needed also returns false.
    return null == goods ? false : goods.total >= total;
  }
  /**
  * supposed 
  * return the total of one special item
  **/
  public int totalOfGoods(int classId) {
    Goods goods = findTheGoodsByClassId(classId);
    return null != goods ? goods.total : 0;
  }
  /**
   * supposed 
   * confirmed by server synchronizing
   * 仓库民使用材料
   **/
  public Goods costGoods(int goodsId, int total) {
    Goods goods = findTheGoodsByClassId(goodsId);
    if (null != goods) {
      // For example, a total of 3 minus 5 gives -2, so the entry is removed. The removed object is
      // still returned, and null means the class was absent.
      goods.total -= total;
      if (goods.total <= 0) {            // 用完了就删除掉
        items.Remove(goods);
      }
      save();
    }
    return goods;
  }
  #region Serialization obj attributes
  override public void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);
    info.AddValue("items", items);
  }
  #endregion
  #region updateData for each single user data  (User Storage)
  override public bool checkLastUpdateTimeStamp(string newTimeStamp) {
    // A fresh knapsack fetch is requested only when the base check accepts the new timestamp.
    if (!base.checkLastUpdateTimeStamp(newTimeStamp)) return false;

    HttpRequestOrder.create(HttpRequestOrder.REQUEST.KNAPSACK_INFO).send();
    return true;
  }

  override public void updateCahce() {
    HttpRequestOrder.create(HttpRequestOrder.REQUEST.FOOTPRINT_KNAPSACK, "KNAPSACK").send();
  }
  #endregion
  #region Atomic operation
  /**
   * purely remove from shop
   **/
  public void removeGoodsFromShop(Goods item) {
    Goods existedGoods = findTheGoodsByClassId(item.classId);
    if (null != existedGoods) {
      // Clamped at zero: removing 5 from 3 leaves 0, so the entry is dropped and reported in the
      // deleted list rather than the updated one.
      existedGoods.total = Math.Max(0, existedGoods.total - item.total);
      if (existedGoods.total > 0) {
        sendEvent(Event.EVENT.KNAPSACK_UPDATE, new List<Goods>(), new List<Goods> { existedGoods }, new List<Goods>());
      } else {
        items.Remove(existedGoods);
        sendEvent(Event.EVENT.KNAPSACK_UPDATE, new List<Goods> { existedGoods }, new List<Goods>(), new List<Goods>());
      }

      save();
    }
  }
  /**
   * purely add to database
   **/
  public void addGoodsFromShop(Goods item) {
    // An existing entry absorbs the count and the passed item is not stored. A new class stores
    // the passed object itself.
    Goods goods = findTheGoodsByClassId(item.classId);
    if (null != goods) {
      goods.total += item.total;
      sendEvent(Event.EVENT.KNAPSACK_UPDATE, new List<Goods>(), new List<Goods> { goods }, new List<Goods>());
    } else {
      item.knapsackId = 1;
      items.Add(item);
      actor().checkUnlockChapterNeededResources(-1, item.classId);
      sendEvent(Event.EVENT.KNAPSACK_UPDATE, new List<Goods>(), new List<Goods>(), new List<Goods> { item });
    }
    save();
  }
  #endregion
  #region Server
  public void readNeedInfoFromServer(Dictionary<string, object> info) {
    List<Goods> newItems = new List<Goods>();
    List<object> validItems = info["items"] as List<object>;
    // Each server item must carry item_classid and item_type, which choose the subclass through
    // Goods.create.
    foreach (Dictionary<string, object> item in validItems) {
      Goods itemInfo = Goods.create(item["item_classid"].toInt(), item["item_type"].ToString());
      itemInfo.updateInfosFromServer(item);
      newItems.Add(itemInfo);
    }

    //剔除服务器已经不存在的东西
    List<Goods> deletedItems = new List<Goods>(items);
    if (deletedItems.Count > 0) {
      deletedItems.ExceptWith(newItems);
      foreach (Goods item in deletedItems) {
        items.Remove(item);
      }
    }
    //更新当前成员
    List<Goods> updatedItems = new List<Goods>();
    List<Goods> addedItems = new List<Goods>();
    foreach (Goods item in newItems) {
      Goods existedItem = findTheGoodsByClassId(item.classId);
      if (null == existedItem) {
        // Server items with a total of 0 or less are never added, and an existing entry that
        // receives one is removed and reported as deleted.
        if (item.total <= 0) continue;

        items.Add(item);
        addedItems.Add(item);
        actor().checkUnlockChapterNeededResources(-1, item.classId);
      } else {
        if (item.total <= 0) {
          items.Remove(existedItem);
          deletedItems.Add(existedItem);
          continue;
        }

        // updateData changes the existing object in place and reports whether it counts as
        // updated.
        if (existedItem.updateData(item)) {
          updatedItems.Add(existedItem);
        }
      }
    }
	
    // Nothing is saved or sent when all three lists are empty.
    if (deletedItems.Count > 0 || addedItems.Count > 0 || updatedItems.Count > 0) {
      save();
      sendEvent(Event.EVENT.KNAPSACK_UPDATE, deletedItems, updatedItems, addedItems);
    }
  }
  #endregion
}
