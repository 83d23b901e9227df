/*
 * Models a hired explorer as a Goods entry. The monster table gives its icon, spine, name and
 * description. The server supplies position, size, strength, tavern sale data and fixed cards, and
 * serialization keeps these plus the equipped item. It also keeps a local queue of treasure boxes:
 * didGetTheTreasureBox appends, updateTreasureBoxId renames the head, currentBox and
 * hasTreasureBox look for unopened entries, and treasureBoxDidOpen pops the head.
 * requestTreasureBox asks the server for a box only while the explorer is NORMAL and holds no
 * unopened box.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class Explorer : Goods {
  /// <summary>
  /// Only NORMAL lets requestTreasureBox send a request; any other status makes it return false.
  /// </summary>
  public enum STATUS {
    NORMAL,
    FROZEN,
    STUN,
    SUNSTROKE,
    CONTAMINATED,
    BE_ROLLED_UP
  }
  public enum EQUIP_BY_CARD {
    NONE,
    UMBRELLA,
  }

  public int groupID;
  public int employeeId = 0;
  public int position;                  //工作位置
  public string spineName;              //spine名称
  public Equipment equipmentItem;       //装备
  public string roleName;
  public int unlocktime         = 0;    //开启格子数目
  public int strength           = 0;    //商人体力
  public string skin            = "default";   //商人皮肤
  public int size               = 1;           //商人体型 - 用来地图，探索进度
  public bool showInBook;               //是否显示图鉴
  public bool didGet;                   //是否获得过
  public int tavernid;
  public bool isSold;                   //是否被出售
  /// <summary>
  /// Ordered oldest first: the head is what updateTreasureBoxId renames and treasureBoxDidOpen
  /// removes. GetObjectData does not write it, so a restored explorer starts with an empty queue.
  /// </summary>
  private List<TreasureBoxInfo> boxInQuue = new List<TreasureBoxInfo>();    //由同一商人探索的探索队列
  public List<Card> cards       = new List<Card>();   //锁定的卡牌 fix_cards
  public bool isBlinded = false;                      //在场景中目前是否被投影卡片致盲了
  public int degreeOfSnowBuried = 0;
  #region non_serialized
  /// <summary>
  /// Not written by GetObjectData, so a restored explorer starts NORMAL.
  /// </summary>
  private STATUS _status        = STATUS.NORMAL;
  [NonSerialized]
  public GameObject node;
  #endregion
  #region Card flags
  public EQUIP_BY_CARD equipType = EQUIP_BY_CARD.NONE;
  #endregion

  /// <summary>
  /// Chains to the classId constructor, so the monster table lookup is started before employeeId is
  /// set.
  /// </summary>
  public Explorer(int classId, int employeeId) : this(classId) {
    this.employeeId = employeeId;
  }


  public Explorer(int classId) : base(classId) {
    boxInQuue = new List<TreasureBoxInfo>();
    equipmentItem = null;
    readDataFromDatabase();
  }
  public Explorer() : base(0){ }

  /// <summary>
  /// classId and knapsackId are read again after the Goods constructor has read them. Equipment and
  /// cards come back from their own keys, and the table lookup runs last, once classId is set.
  /// </summary>
  protected Explorer(SerializationInfo info, StreamingContext context) : base(info, context) {
    if (null == info) return;

    classId     = info.GetInt32 ("classId");
    employeeId  = info.GetInt32 ("employeeId");
    position    = info.GetInt32 ("position");
    size        = info.GetInt32 ("size");
    knapsackId  = info.GetInt32 ("knapsackId");
    tavernid    = info.GetInt32 ("tavernid");
    isSold      = info.GetBoolean("isSold");
    unlocktime  = info.GetInt32 ("unlocktime");
    strength    = info.GetInt32 ("strength");
    didGet = info.GetBoolean("didGet");
    equipmentItem = info.GetValue("equipmentItem", typeof(Equipment)) as Equipment;
    cards = info.GetValue("cards", typeof(List<Card>)) as List<Card>;
    readDataFromDatabase();
  }
  ~Explorer() {
    node = null;
  }
  /**
   * copy a one
   **/
  override public Thing copy() {
    // Going through the classId constructor reruns the table lookup before shallowCopy brings over
    // this explorer's fields.
    Explorer explorer = new Explorer(classId);
    explorer.shallowCopy(this);
    return explorer;
  }
  public void clearInfoInTeahouse() {
    this.tavernid = -1;
  }

  /// <summary>
  /// Returns whatever was equipped, or null if nothing was, and leaves the slot empty.
  /// </summary>
  public Equipment unloadEquipment() {
    Equipment oldEquipment = equipmentItem;
    equipmentItem = null;

    return oldEquipment;
  }
  public void loadEquipment(Equipment newEquipment) {
    this.equipmentItem = newEquipment;
  }
  #region Database
  private void readDataFromDatabase() {
    string sql = "select * from monster where ID = '" + classId + "'";
    Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
      // A missing row leaves icon, spine, name and description unchanged.
      if (result.Count <= 0) return;

      icon      = result["icon"].ToString();
      spineName = result["spine"].ToString();
      roleName  = result["name"].ToString();
      desc      = result["description"].ToString();
    });
  }
  #endregion

  #region Server
  override public bool updateData(Thing newThing) {
    return updateInfo(newThing as Explorer);
  }

  /// <summary>
  /// Returns true when anything changed. A null argument returns false and changes nothing;
  /// updateData passes null whenever newThing is not an Explorer.
  /// </summary>
  public bool updateInfo(Explorer newInfo) {
    bool updated = false;
    if (null == newInfo) return updated;

    //服务器发来的字段: 有变化就更新
    if (size != newInfo.size || position != newInfo.position || unlocktime != newInfo.unlocktime
        || strength != newInfo.strength || orderId != newInfo.orderId || tavernid != newInfo.tavernid
        || price != newInfo.price || currencyType != newInfo.currencyType || isSold != newInfo.isSold) {
      // Any single difference copies all nine server fields together.
      size = newInfo.size;
      position = newInfo.position;
      unlocktime = newInfo.unlocktime;
      strength = newInfo.strength;
      orderId = newInfo.orderId;
      tavernid = newInfo.tavernid;
      price = newInfo.price;
      currencyType = newInfo.currencyType;
      isSold = newInfo.isSold;
      updated = true;
    }

    // Cards match only when the counts are equal and every index has the same iD. For example, [3,
    // 8] against [8, 3] counts as changed, and the list is replaced by a copy of the new one.
    bool sameCards = cards.Count == newInfo.cards.Count;
    for (int i = 0; sameCards && i < cards.Count; i++) {
      sameCards = cards[i].iD == newInfo.cards[i].iD;
    }
    if (!sameCards) {
      cards = new List<Card>(newInfo.cards);
      updated = true;
    }
    return updated;
  }

  /// <summary>
  /// Does not call the Goods version. bodysize, unlocktime and strength must be present, while
  /// position and item_order are optional. A tavernid key also requires price, currency_type and
  /// sold.
  /// </summary>
  public override void updateInfosFromServer(Dictionary<string, object> info) {
    size = info["bodysize"].toInt();
    if (info.ContainsKey("position")) {
      position = info["position"].toInt();
    }
    unlocktime = info["unlocktime"].toInt();
    strength = info["strength"].toInt();
    if (info.ContainsKey("item_order")) {
      orderId = info["item_order"].toInt();
    }
    if (info.ContainsKey("tavernid")) {
      tavernid = info["tavernid"].toInt();
      price = info["price"].toInt();
      currencyType = info["currency_type"].ToString();
      isSold = info["sold"].toBool();
    }

    // Cards are rebuilt from scratch on every call, so a payload without fix_cards leaves none.
    // Each fix_cards entry is a list whose first element is the card id; empty or non-list entries
    // are skipped.
    cards.Clear();
    if (info.ContainsKey("fix_cards")) {
      List<object> fixCards = info["fix_cards"] as List<object>;
      fixCards.ForEach(delegate(object obj) {
        List<object> cardInfo = obj as List<object>;
        if (cardInfo != null && cardInfo.Count > 0) {
          cards.Add(new Card(Card.ACTION.FIXED, cardInfo[0].toInt()));
        }
      });
    }
  }
  #endregion
  #region Serialization obj attributes
  override public void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);

    info.AddValue("employeeId" , employeeId);
    info.AddValue("position"   , position);
    info.AddValue("equipmentItem", equipmentItem);
    info.AddValue("size"       , size);
    info.AddValue("tavernid"   , tavernid);
    info.AddValue("isSold"     , isSold);
    info.AddValue("unlocktime" , unlocktime);
    info.AddValue("strength"   , strength);
    info.AddValue("cards"      , cards);
    info.AddValue("didGet"     , didGet);
  }

  #endregion
  /**
   * find the icon with its name
   **/
  override public string iconName() {
    return "UI/Icon/Explorers/" + icon;
  }


  public override int GetHashCode() {
    return base.GetHashCode();
  }

  public override bool Equals(object obj) {
    if (!(obj is Explorer)) return false;
    // With a positive classId only the class is compared, so two class 5 explorers in different
    // positions are equal. Otherwise the Goods rule applies.
    if (this.classId > 0) return this.classId == (obj as Explorer).classId;
    return base.Equals(obj);
  }

  #region Treasure Box操作
  public STATUS status {
    get {
      return _status;
    }
    set {
      _status = value;
    }
  }

  public string nodeName {
    // For example, position 2 gives "explorer2".
    get { return "explorer" + position; }
  }
  /**
   * 获得箱子的意向
   */
  public TreasureBoxInfo updateTreasureBoxId(string boxId) {
    // Only the head of the queue gets the new id; an empty queue logs and returns null.
    if (boxInQuue.Count <= 0) {
      Debug.Log("not found the treasureBoxId");
      return null;
    }

    boxInQuue[0].boxId = boxId;
    return boxInQuue[0];
  }

  /**
   * supposed
   * 是否获得了箱子(本地生成的箱子意向)
   * contracted
   * 获得了箱子 （箱子ID不为空则代理是真正的箱子）
   */
  public TreasureBoxInfo didGetTheTreasureBox(string boxID, float needTime, bool confused = false) {
    // Null or empty ids add nothing. Otherwise the id is trimmed and the new box records this
    // explorer's position as its explorerId.
    if (boxID == null || string.Empty == boxID) return null;
    TreasureBoxInfo boxInfo = new TreasureBoxInfo(boxID.Trim(), needTime, position);
    boxInfo.confused = confused;
    boxInQuue.Add(boxInfo);
    return boxInfo;
  }

  public TreasureBoxInfo findTreasureBox(string boxId) {
    TreasureBoxInfo box = null;
    foreach (TreasureBoxInfo tb in boxInQuue) {
      if (tb.boxId == boxId) {
        box = tb;
        break;
      }
    }

    return box;
  }

  public TreasureBoxInfo currentBox {
    get {
      TreasureBoxInfo box = null;
      foreach (TreasureBoxInfo tb in boxInQuue) {
        // Returns the first unopened box, or null when the queue is empty or every box is opened.
        if (tb.isOpened) continue;
        box = tb;
        break;
      }

      return box;
    }
  }

  /// <summary>
  /// True when at least one queued box is still unopened.
  /// </summary>
  public bool hasTreasureBox() {
    if (boxInQuue.Count <= 0) return false;
    bool allOpened = true;
    foreach (TreasureBoxInfo tb in boxInQuue) {
      if (!tb.isOpened) allOpened = false;
    }
    return !allOpened;
  }
  /**
   * 探险队列弹出开过的箱子
   **/
  public TreasureBoxInfo treasureBoxDidOpen() {
    // Removes the head whichever box it is and marks it opened. The snow counter below is reset
    // even when the queue was empty.
    TreasureBoxInfo box = null;
    if (boxInQuue.Count > 0) {
      box = boxInQuue[0];
      boxInQuue.RemoveAt(0);
      box.isOpened = true;
    }
    degreeOfSnowBuried = 0;  //清空被雪埋的度数
    return box;
  }
  /**
   * 向服务器请求一个箱子 (缓存一个请求)
   * return: 通知服务器是否成功
   **/
  public bool requestTreasureBox() {
    if (status != STATUS.NORMAL) return false;
    if (hasTreasureBox()) return false;

    // The packet holds the request code, then the token and the table id, each as a length
    // followed by the string, then the last decimal digit of position; position 23 sends 3.
    // Returning true means only that the request was sent; no box is queued here.
    Actor actor = Director.Instance.Center.at(DataCenter.TKEY.ACTOR) as Actor;
    ByteArray data = new ByteArray();
    data.writeInt(ReadSteamHandler.SERVER_CODE.C_TREASURE_BOX);
    data.writeInt(actor.token.Length);
    data.writeString(actor.token);
    data.writeInt(actor.tableID.Length);
    data.writeString(actor.tableID);
    data.writeInt(position % 10);
    Director.Instance.sendDataToServer(data);
    return true;
  }
  #endregion
}
