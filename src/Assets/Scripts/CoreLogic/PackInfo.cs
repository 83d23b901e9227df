/*
 * Holds one bundle's display and purchase data. The constructor looks up its title and description
 * in the local database by bundleId. readInfoFromServer then fills in days, price, currency and
 * rewards from a server dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
public sealed class PackInfo {//页面配置表：小额礼包
	public int bundleId;
	public string currencyType;
	public int price;
	public int days;
	public string title;
	public string description;
	public Dictionary<Actor.MONEY, int> rewards;//指定类型的应用货币

	public PackInfo(int bundleId) {
		this.bundleId = bundleId;
		rewards = new Dictionary<Actor.MONEY, int>();
		readDataFromDatabase();
	}
	private void readDataFromDatabase() {
		string cmd = string.Format("select name,description from Pack where ID = '{0}'", bundleId);
		// title and description are set inside this callback, so they stay null until it runs with
		// a non-empty result.
		Director.Instance.Center.databaseSearch(cmd, (Dictionary<string, object> result)=>{
			if(result.Count <= 0) {
				return;
			}
			title = result["name"].ToString();
			if(result.ContainsKey("description")) {
				description = result["description"].ToString();
			}
		});
	}
	public void readInfoFromServer(Dictionary<string, object> info) {
		// A null or empty dictionary leaves every field unchanged.
		if(null == info || info.Count <= 0) {
			return;
		}
		days = Extension.toInt(info["days"]);
		price = Extension.toInt(info["price"]);
		currencyType = info["currency_type"].ToString();
		if(info.ContainsKey("reward")) {
			if(null == rewards) {
				rewards = new Dictionary<Actor.MONEY, int>();
			}
			// Rewards are rebuilt from scratch, so a currency missing from the new reward map is
			// dropped rather than kept from an earlier read.
			rewards.Clear();
			Dictionary<string, object> reward_ = info["reward"] as Dictionary<string, object>;
			string[] Itemattribute = {"GAS", "COIN", "MONEY", "SANITY"};
			foreach(var item in Itemattribute) {
				if(reward_.ContainsKey(item)) {
					rewards[Actor.MoneyType(item)] = Extension.toInt(reward_[item]);
				}
			}
		}
	}
}
