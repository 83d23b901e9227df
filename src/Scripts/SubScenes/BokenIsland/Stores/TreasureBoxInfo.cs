public sealed class TreasureBoxInfo{
  public string boxId;            // 箱子类型
  public float  duration;         // 开启箱子的时间
  public string serialNo;         // 系列码--用于表达唯一性
  public bool   confused;         // 是否被迷惑了
  public int    explorerId;       // explorer's position
  public bool   isOpened;         // 已经开箱子标识 ！！！用于动画展现

  /// <summary>
  /// serialNo is generated locally for each instance, so two boxes with the same boxId stay
  /// distinct. explorerId holds the explorer's position.
  /// </summary>
  public TreasureBoxInfo(string boxId, float duration, int explorerId) {
    this.boxId      = boxId;
    this.duration   = duration;
    // Create the unique id for local
    this.serialNo   = Tools.createUniqueIdByTime();
    this.isOpened   = false;
    this.confused   = false;

    this.explorerId = explorerId;
  }

  /**
   * 取得箱子类型结果：
   * 第一位表示类型
   * 后三位表示箱子里物品或角色的种类
   * the info of treasure box type = ( type per one , kinds ) 
   **/
  public string pokerNumber{
    get {
      if (null == boxId) return null;
      // Takes the first character of boxId, with "0" mapped to "10". For example, "5123" gives "5"
      // and "0123" gives "10". An empty boxId throws.
      string firstDigit = boxId.Substring(0, 1);
      return "0" == firstDigit ? "10" : firstDigit;
    }
  }
}
