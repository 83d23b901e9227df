/*
 * Represents equipment sold in stores. Static data comes from the Equipment table keyed by
 * classId: icon, selling rate, the second effect parameter, name and description. The server
 * supplies price, currency, unlocktime, strength and wet. Both constructors rerun the table
 * lookup, so serialized data holds only unlocktime, strength and wet on top of the Goods fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

[Serializable]
public class Equipment : Goods {
  public int unlocktime = 0;
  public int strength = 0;
  public int wet = 0;
  public int effectParam2 = 0;

  public Equipment(int classId) : base(classId) {
    readDataFromDatabase();
  }

  protected Equipment(SerializationInfo info, StreamingContext context) : base(info, context) {
    readDataFromDatabase();

    unlocktime = info.GetInt32("unlocktime");
    strength = info.GetInt32("strength");
    wet = info.GetInt32("wet");
  }

  #region Database
  private void readDataFromDatabase() {
    string sql = "select * from Equipment where ID = '" + classId + "'";
    Director.Instance.Center.databaseSearch(sql, delegate(Dictionary<string, object> result) {
      // An empty result leaves every table-derived field as it was.
      if (result.Count <= 0) return;

      icon = result["icon"] as string;
      sellingRate = result["sellingRate"].toInt();
      effectParam2 = result["effect2"].toInt();
      if (result.ContainsKey("description")) {
        desc = result["description"] as string;
      }
      if (result.ContainsKey("name")) {
        name = result["name"] as string;
      }
    }
    );
  }
  #endregion

  #region Server
  override public void updateInfosFromServer(Dictionary<string, object> info) {
    base.updateInfosFromServer(info);
    // Each key read here must be present in info, since indexing a Dictionary with a missing key
    // throws. This differs from the optional description and name columns in the database
    // callback.
    price = info["price"].toInt();
    currencyType = info["currency_type"].ToString();
    unlocktime = info["unlocktime"].toInt();
    strength = info["strength"].toInt();
    wet = info["wet"].toInt();
  }
  #endregion

  override public string iconName() {
    return "UI/Icon/Equipments/" + icon;
  }

  override public void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);

    info.AddValue("unlocktime", unlocktime);
    info.AddValue("strength", strength);
    info.AddValue("wet", wet);
  }
}
