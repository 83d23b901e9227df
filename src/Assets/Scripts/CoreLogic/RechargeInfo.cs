// One offer of the recharge shop (game/getShopInfo "goods"), and the state of its Apple purchase.
using System;
using System.Collections.Generic;

[Serializable]
public class RechargeInfo {
	public int iD;                  //goods_id
	public string storeId;          //apple product id
	public string name;
	public string icon;             //UI/Icon/Wawshop/
	public string type;             //获得的货币: COIN, GAS, MONEY
	public int price;
	public string priceString;
	public string currencyType;     //价格货币类型, APPLE_MONEY: 应用内购
	public int givenAmount;         //赠送
	public string orderId;
	public string receipt;

	/// <summary>
	/// Only the id is set; the other fields stay null or 0 until readInfoFromServer or update fills
	/// them.
	/// </summary>
	public RechargeInfo(int goodsId) {
		iD = goodsId;
	}

	public bool isInAppPurchaser {
		get { return "APPLE_MONEY" == currencyType; }
	}

	/// <summary>
	/// Throws KeyNotFoundException if a key is missing; orderId, receipt and priceString are left
	/// as they were.
	/// </summary>
	public void readInfoFromServer(Dictionary<string, object> info) {
		storeId = info["goods_appleid"].ToString();
		name = info["name"].ToString();
		icon = info["icon"].ToString();
		type = info["type"].ToString();
		price = info["price"].toInt();
		currencyType = info["currency_type"].ToString();
		givenAmount = info["given"].toInt();
	}

	/// <summary>
	/// Takes over the server fields and reports whether any differed; iD, priceString, orderId and
	/// receipt are kept, so purchase state survives a refresh.
	/// </summary>
	public bool update(RechargeInfo newInfo) {
		bool changed = storeId != newInfo.storeId || name != newInfo.name || icon != newInfo.icon || type != newInfo.type
			|| price != newInfo.price || currencyType != newInfo.currencyType || givenAmount != newInfo.givenAmount;
		storeId = newInfo.storeId;
		name = newInfo.name;
		icon = newInfo.icon;
		type = newInfo.type;
		price = newInfo.price;
		currencyType = newInfo.currencyType;
		givenAmount = newInfo.givenAmount;
		return changed;
	}

	/// <summary>
	/// Shallow copy; every field is an int or a string, so the copy shares nothing mutable.
	/// </summary>
	public RechargeInfo copy() {
		return MemberwiseClone() as RechargeInfo;
	}

	/// <summary>
	/// Identity is iD alone: two infos for the same goods are equal even with a different price,
	/// and GetHashCode agrees by returning iD.
	/// </summary>
	public override bool Equals(object obj) {
		RechargeInfo other = obj as RechargeInfo;
		return null != other && other.iD == iD;
	}

	public override int GetHashCode() {
		return iD;
	}
}
