/*
 * Base record for every item in stores, the knapsack, the market or a tavern. It holds identity
 * (classId, knapsackId, storeId, marketId), counts, price fields and display text. The static
 * create factory turns an item type string into the matching subclass, and copy goes through it so
 * a copy keeps that subclass. Serialization writes all shared fields, and subclasses add their own
 * keys and refill table data themselves. Two goods are equal when their class ids match and they
 * are the same object or share a positive knapsackId.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class Goods : Thing {
  #region 根据官网
  public const string ITEM_TYPE_CURRENCY          = "CURRENCY";          // 货币（金币、清洁电力等）
  public const string ITEM_TYPE_EQUIPMENT         = "EQUIPMENT";         // 装备
  public const string ITEM_TYPE_EMPLOYEE          = "EMPLOYEE";          // 员工-探险者
  public const string ITEM_TYPE_POTION            = "POTION";            // 药水，药剂
  public const string ITEM_TYPE_INGREDIENT        = "INGREDIENT";        // 素材
  public const string ITEM_TYPE_RECIPE            = "RECIPE";            // 配方
  public const string ITEM_TYPE_CHAPTER_RESOURCE  = "CHAPTER_RESOURCE";  // 战役资源 (玻璃试管什么的)
  public const string ITEM_TYPE_SPECIAL_RESOURCE  = "SPECIAL_RESOURCE";  // 特殊资源 (眼球什么的)
  #endregion
  public string name;
  public int classId;
  public int orderId;
  public int knapsackId;
  public int storeId;

  public string type;
  public string icon;
  public int sellingRate;     // 出售价格(by 1/10)
  public int total;           // 数量
  public int capacity;        // 可装载上限
  public int marketId;

  public int price;           // 价格
  public string currencyType; // 价格货币类型
  public string endTime;
  public int discount;
  public int freePerPack;
  public int countPerPack;
  public int countOfPacks;

  public string desc;
  #region Init img
  /// <summary>
  /// Maps a currency key to its UI sprite path; iconByType falls back to the COIN entry.
  /// </summary>
  private static Dictionary<string, string> icons = new Dictionary<string, string>() {
    { "GAS", "UI/Common/ty_icon_goblingas" },
    { "COIN", "UI/Common/ty_icon_goblincoin" },
    { "MONEY", "UI/Common/ty_icon_wawcoin" },
    { "SANITY", "UI/PVE/pve_expression_01" }
  };
  #endregion
  #region Init currency
  private static Dictionary<string, int> kf;
  #endregion
  /// <summary>
  /// Sets only classId; subclasses fill the rest from their tables and from the server.
  /// </summary>
  public Goods(int classId) {
    this.classId = classId;
  }
  /// <summary>
  /// Reads back every key that GetObjectData writes; a key missing from info makes GetInt32 or
  /// GetString throw.
  /// </summary>
  protected Goods(SerializationInfo info, StreamingContext context) : base(info, context) {
    if (null == info) return;

    name          = info.GetString("name");
    classId       = info.GetInt32("classId");
    total         = info.GetInt32("total");
    orderId       = info.GetInt32("orderId");
    knapsackId    = info.GetInt32("knapsackId");
    type          = info.GetString("type");
    storeId       = info.GetInt32("storeId");
    marketId      = info.GetInt32("marketId");
    price         = info.GetInt32("price");
    freePerPack   = info.GetInt32("freePerPack");
    countOfPacks  = info.GetInt32("countOfPacks");
    countPerPack  = info.GetInt32("countPerPack");
    discount      = info.GetInt32("discount");
    currencyType  = info.GetString("currencyType");
    endTime       = info.GetString("endTime");
    capacity      = info.GetInt32("capacity");
    desc          = info.GetString("desc");
  }

  /// <summary>
  /// Falls back to name when desc is null or empty.
  /// </summary>
  public virtual string description() {
    return null == desc || string.Empty == desc ? name : desc;
  }

  override public Thing copy() {
    // Recreating through create keeps the subclass named by type; a null or unknown type yields a
    // plain Goods.
    Goods goods = Goods.create(classId, type);
    goods.shallowCopy(this);
    return goods;
  }

  #region Overloads operator methods
  public override int GetHashCode() {
    return base.GetHashCode();
  }

  /// <summary>
  /// For example, two class 7 items that both have knapsackId 1 are equal. With knapsackId 0 or -1,
  /// an item is equal only to itself.
  /// </summary>
  public override bool Equals(object obj) {
    if (!(obj is Goods)) return false;
    Goods goods = obj as Goods;
    if (goods.classId != this.classId) {
      return false;
    } else {
      if (ReferenceEquals(goods, this) || goods.knapsackId > 0 && goods.knapsackId == this.knapsackId) {
        return true;
      }


      return false;
    }
  }
  #endregion

  // factory method override by subclass
  public static Goods create(int classId, string itemType) {
    Goods goods;
    // RECIPE shares Medicament with POTION, and both resource kinds share Ingredient with
    // INGREDIENT. type is set only after the subclass constructor has started its table read.
    switch (itemType) {
    case ITEM_TYPE_EQUIPMENT:
      goods = new Equipment(classId);
      break;
    case ITEM_TYPE_INGREDIENT:
    case ITEM_TYPE_SPECIAL_RESOURCE:
    case ITEM_TYPE_CHAPTER_RESOURCE:
      goods = new Ingredient(classId);
      break;
    case ITEM_TYPE_POTION:
    case ITEM_TYPE_RECIPE:
      goods = new Medicament(classId);
      break;
    case ITEM_TYPE_EMPLOYEE:
      goods = new Explorer(classId);
      break;
    default:
      goods = new Goods(classId);
      break;
    }
    goods.type = itemType;
    return goods;
  }

  public override void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);
    info.AddValue("name"        , name);
    info.AddValue("classId"     , classId);
    info.AddValue("total"       , total);
    info.AddValue("orderId"     , orderId);
    info.AddValue("knapsackId"  , knapsackId);
    info.AddValue("type"        , type);
    info.AddValue("storeId"     , storeId);
    info.AddValue("marketId"    , marketId);
    info.AddValue("price"       , price);
    info.AddValue("freePerPack" , freePerPack);
    info.AddValue("countOfPacks", countOfPacks);
    info.AddValue("countPerPack", countPerPack);
    info.AddValue("discount"    , discount);
    info.AddValue("currencyType", currencyType);
    info.AddValue("endTime"     , endTime);
    info.AddValue("capacity"    , capacity);
    info.AddValue("desc"        , desc);
  }

  /// <summary>
  /// Knapsack fields are taken only when knapsackid is present, and item_count, item_type and
  /// item_order must then be present too. storeid is handled separately.
  /// </summary>
  override public void updateInfosFromServer(Dictionary<string, object> info) {
    if (info.ContainsKey("knapsackid")) {         // store is same as knapsackinfo
      total = info["item_count"].toInt();
      knapsackId = info["knapsackid"].toInt();
      type = info["item_type"].ToString();
      orderId = info["item_order"].toInt();
    }
    if (info.ContainsKey("storeid")) {
      storeId = info["storeid"].toInt();
    }
  }

  #region 修改数据操作
  /// <summary>
  /// Each clear method writes -1 into one location id.
  /// </summary>
  public void clearInfoInBlackmarketUsed() {
    marketId          = -1;
  }

  /// <summary>
  /// Since Equals needs a positive knapsackId, a cleared item matches only itself.
  /// </summary>
  public void clearInfoInKnapsackUsed() {
    knapsackId = -1;
  }

  public void clearInfoInWarehouseUsed() {
    storeId = -1;
  }

  override public bool updateData(Thing newThing) {
    if (!(newThing is Goods)) return false;
    Goods newInfo = newThing as Goods;
    bool updated = false;
    // When total changed, the || returns true at once and base.updateData is not evaluated.
    if (total != newInfo.total) {
      total = newInfo.total;
      updated = true;
    }

    return updated || base.updateData(newThing);
  }
  #endregion
  public static string iconByType(string type) {
    // A null or unknown type, such as "XYZ", gets the COIN icon.
    return null != type && icons.ContainsKey(type) ? icons[type] : icons["COIN"];
  }
}
