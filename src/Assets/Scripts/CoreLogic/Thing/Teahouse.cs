/*
 * Keeps the tavern's list of recruitable explorers and its refresh price, persisted through
 * serialization and updated from the server. readInfoFromServer merges the server list into the
 * stored roles by tavernid and reports removed, added and changed explorers. Recruiting sends a
 * request keyed by tavernid; the result marks that role sold and charges the actor its price.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

[Serializable()]
public class Teahouse : Thing {
	public float refreshPrice;
	public string refreshCurrencyType;
	private List<Explorer> roles;

	public Teahouse() : base() {
		recover<Teahouse>(this);
		// roles is created only if still null after recover.
		roles = (null == roles) ? new List<Explorer>() : roles;
	}
	protected Teahouse(SerializationInfo info, StreamingContext context) : base(info, context) {
		if(null != info) {
			roles = info.GetValue("roles", typeof(List<Explorer>)) as List<Explorer>;
			refreshPrice = info.GetSingle("refreshPrice");
			refreshCurrencyType = info.GetString("refreshCurrencyType");
		}
	} 
	public List<Explorer> allRoles {get {
			// Returns the stored list itself, so changes made by callers alter the roles.
			return roles;
		}}
	//Exploration
	public void requestRefresh() {
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.TEAHOUSE_REFRESH).send();
	}
	public void sendRequestRecruitExplorer(int index) {
		// An out-of-range index sends no request.
		if(index < 0 || index >= roles.Count) {
			return;
		}
		Explorer role = roles[index];
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.TEAHOUSE_BUY_EXPLORER, role.tavernid);
		order.setOrderContext(role);
		order.send();
	}
	//招募成功: 标记已售出, 扣钱, 刷新自己的探险者
	public void theResultOfRecruitingExplorer(Explorer role) {
		role.isSold = true;
		save();
		Actor.MONEY type = actor().transMoneyType(role.currencyType);
		actor().updateMoneyByDelta(type, -role.price);
		// The recruited role goes in the third, changed, slot, matching the removed, added and
		// changed order used by readInfoFromServer.
		sendEvent(Event.EVENT.TEAHOUSE_UPDATE, new List<Explorer>(), new List<Explorer>(), new List<Explorer>{ role });
		sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, type);
		Director.Instance.Center.teamKnapsack.updateCahce();
	}
	public override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData(info, context);
		info.AddValue("roles", roles);
		info.AddValue("refreshPrice", refreshPrice);
		info.AddValue("refreshCurrencyType", refreshCurrencyType);
	}
	//跟指定的时间戳进行比较,一样则返回false,不一样则返回ture. 需要记录时每次内存中的时间戳
	public override bool checkLastUpdateTimeStamp(string newTimeStamp) {
		// When the base check returns false, no info request is sent.
		if(false == base.checkLastUpdateTimeStamp(newTimeStamp)) {
			return false;
		}
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.TEAHOUSE_GET_INFO).send();
		return true;
	}
	public override void updateCahce() {
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.FOOTPRINT_TAVERN, "TAVERN").send();
	}
	public Explorer roleByTavernid(int tavernid) {
		foreach(var person in roles) {
			if(person.tavernid == tavernid) {
				return person;
			}
		}
		return null;
	}
	public Explorer roleByIndex(int index) {
		return (index >= 0 && index < roles.Count)? roles[index] : null;
	}
	public void readInfoFromServer(Dictionary<string, object> info) {
		float refreshPrice = Extension.toFloat(info["refresh_price"]);
		string currencyType = info["refresh_currency_type"].ToString();
		// TEAHOUSE_UPDATE_INFO fires only when the price or currency differs from the stored
		// values.
		if(currencyType != refreshCurrencyType || this.refreshPrice != refreshPrice) {
			this.refreshPrice = refreshPrice;
			refreshCurrencyType = currencyType;
			sendEvent(Event.EVENT.TEAHOUSE_UPDATE_INFO, refreshPrice, currencyType);
		}
		List<Explorer> news = new List<Explorer>();
		List<Explorer> olds = new List<Explorer>();
		List<object> employees = info["employees"] as List<object>;
		foreach(Dictionary<string, object> employee in employees) {
			Explorer explorer = Goods.create(Extension.toInt(employee["item_classid"]), "EMPLOYEE") as Explorer;
			explorer.updateInfosFromServer(employee);
			//find
			Explorer old = roleByTavernid(explorer.tavernid);
			if(null == old) {
				news.Add(explorer);
				roles.Add(explorer);
			} else {
				olds.Add(explorer);
			}
		}
		//delete
		List<Explorer> except = roles.FindAll(role => !news.Exists(item => item.tavernid == role.tavernid) && !olds.Exists(item => item.tavernid == role.tavernid));
		foreach(var item in except) {
			roles.Remove(item);
		}
		//更新:更新olds
		for(int i=0; i<olds.Count; i++) {
			Explorer explorer = olds[i];
			// The stored role is always found here, since roles present on the server are never
			// removed. Entries whose updateData returns false drop out of olds, so olds ends up
			// holding only changed explorers.
			if(false == roleByTavernid(explorer.tavernid).updateData(explorer)) {
				olds.RemoveAt(i);
				--i;
			}
		}
		//接口->缓存
		if(except.Count > 0 || news.Count > 0 || olds.Count > 0) {
			save();
			sendEvent(Event.EVENT.TEAHOUSE_UPDATE, except, news, olds);
		}
	}
}
