/*
 * A potion or recipe item whose icon, selling rate, description and recipe come from the
 * Medicament table keyed by classId. The recipe maps material class id to amount for up to three
 * slots. Price and currency type come from the server. Nothing beyond the Goods fields is
 * serialized, so the table is read again on deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

[Serializable]
public class Medicament : Goods {
  public Dictionary<int, int> recipe;

  public Medicament(int classId) : base(classId) {
    readDataFromDatabase();
  }

  protected Medicament(SerializationInfo info, StreamingContext context) : base(info, context) {
    readDataFromDatabase();
  }

  override public void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);
  }

  #region Database
  private void readDataFromDatabase() {
    string sql = "select * from Medicament where ID = '" + classId + "'";
    Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
      if (result.Count <= 0) return;

      icon = result["icon"] as string;
      sellingRate = result["sellingRate"].toInt();
      desc = result["description"] as string;
      initRecipe(result);
    });
  }
  
  private void initRecipe(Dictionary<string, object> result) {
    // The map is created once and never cleared, so later reads overwrite keys. Two slots naming
    // the same material keep the later amount: 4→2 then 4→5 gives {4: 5}.
    if (null == recipe) { recipe = new Dictionary<int, int>(); }
    if (result.ContainsKey("materialID1")) recipe[result["materialID1"].toInt()] = result["amount1"].toInt();
    if (result.ContainsKey("materialID2")) recipe[result["materialID2"].toInt()] = result["amount2"].toInt();
    if (result.ContainsKey("materialID3")) recipe[result["materialID3"].toInt()] = result["amount3"].toInt();
  }
  #endregion

  #region Server
  override public void updateInfosFromServer(Dictionary<string, object> info) {
    base.updateInfosFromServer(info);
    price = info["price"].toInt();
    currencyType = info["currency_type"].ToString();
  }
  #endregion

  override public string iconName() {
    return "UI/Icon/Medicament/" + icon;
  }
}
