/*
 * An ingredient-style item, also used for special and chapter resources. Optional columns of the
 * Ingredient table give icon, selling rate, name and description, and the row's type decides
 * isSpecialResource. The server adds a price. Serialization stores only isSpecialResource beyond
 * the Goods fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

[Serializable]
public class Ingredient : Goods {
  public bool isSpecialResource = false;  //是否是特殊资源 - 剧情中添加
  
  public Ingredient(int classId) : base(classId) {
    readDataFromDatabase();
  }

  protected Ingredient(SerializationInfo info, StreamingContext context) : base(info, context) {
    readDataFromDatabase();
    // With a null info, the flag keeps what the table read set; otherwise the saved value is
    // assigned last in this constructor.
    if (null != info) {
      isSpecialResource = info.GetBoolean("isSpecialResource");
    }
  }

  override public Thing copy() {
    Ingredient goods = new Ingredient(classId);
    goods.shallowCopy(this);
    return goods;
  }

  override public void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);

    info.AddValue("isSpecialResource", this.isSpecialResource);
  }

  #region Database
  private void readDataFromDatabase() {
    string sql = "select * from Ingredient where ID = '" + classId + "'";
    Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
      if (result.Count <= 0) return;

      if (result.ContainsKey("icon")) {
        icon = result["icon"] as string;
      }
      if (result.ContainsKey("sellingRate")) {
        sellingRate = result["sellingRate"].toInt();
      }
      if (result.ContainsKey("description")) {
        desc = result["description"] as string;
      }
      if (result.ContainsKey("name")) {
        name = result["name"] as string;
      }
      // True when the row has no type column or its type is 0; a type of 2 leaves it false.
      isSpecialResource = false;
      if (!result.ContainsKey("type") || result["type"].toInt() == 0) {
        isSpecialResource = true;
      }
    });
  }
  #endregion

  #region Server
  override public void updateInfosFromServer(Dictionary<string, object> info) {
    base.updateInfosFromServer(info);
    // Every server payload handled here must carry price.
    price = info["price"].toInt();
  }
  #endregion

  override public string iconName() {
    return "UI/Icon/Material/" + icon;
  }
}
