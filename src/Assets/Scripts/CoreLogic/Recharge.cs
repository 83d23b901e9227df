/*
 * Keeps two persisted lists of RechargeInfo: infos for goods bought with in-game currency, and
 * relatedToPurchaser for goods sold through the platform store, which are managed only on iPhone.
 * Non-store goods go through buy, which checks the balance, then theResultOfBuying. A store
 * purchase runs a chain: bind to the game center if needed, then request an order id from the
 * server. After that, buy the product through the purchaser and store its receipt. Finally the
 * server confirms it and actor info is refreshed. Bundle packs use a separate request/result pair.
 * All outcomes are reported through sendEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine.Purchasing;


[Serializable()]
public class Recharge : Thing {
	private List<RechargeInfo> infos;
	private List<RechargeInfo> relatedToPurchaser;
	public IStoreController storeController;
	public IExtensionProvider extensionProvider;
	private PELVABEX.InAppPurchaser purchaser;

	#region init
	public Recharge() : base() {
		// The lists are created only if still null after recover, so any state it restored is
		// kept.
		recover<Recharge>(this);
		infos = (null == infos) ? new List<RechargeInfo>() : infos;
		relatedToPurchaser = (null == relatedToPurchaser) ? new List<RechargeInfo>() : relatedToPurchaser;
	}
	/**serilization*/
	protected Recharge(SerializationInfo info, StreamingContext context) : base(info, context) {
		if(null != info) {
			// Keys must match those written in GetObjectData.
			infos = info.GetValue("infos", typeof(List<RechargeInfo>)) as List<RechargeInfo>;
			relatedToPurchaser = info.GetValue("relatedToPurchaser", typeof(List<RechargeInfo>)) as List<RechargeInfo>;
		}
	} 
	/// <summary>
	/// Builds a new list of copy() results, so callers can change it without touching infos.
	/// </summary>
	public List<RechargeInfo> copyInfos {get {
			List<RechargeInfo> result = new List<RechargeInfo>();
			foreach(var item in infos) result.Add(item.copy());
			return result;
		}}
	public List<RechargeInfo> copyRelatedToPurchaser {get {
			List<RechargeInfo> result = new List<RechargeInfo>();
			foreach(var item in relatedToPurchaser) result.Add(item.copy());
			return result;
		}}
	public override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData(info, context);
		info.AddValue("infos", infos);
		info.AddValue("relatedToPurchaser", relatedToPurchaser);
	}
	
	
	#endregion
	
	
	//更新商品------
	public override bool checkLastUpdateTimeStamp(string newTimeStamp) {
		// When the base check returns false, no goods request is sent. The store side is still
		// maintained: it is re-initialised if not ready, otherwise listeners are told to refresh.
		if(false == base.checkLastUpdateTimeStamp(newTimeStamp)) {
			//检查AppOnPurchaser的状态
			if(!IsInitialized()) {
				//reInit
				reInitAppPurchaser();
			} else {
				sendEvent(Event.EVENT.RECHARGE_UPDATE_PURCHASER);
			}
			return false;
		}
		// A changed timestamp triggers a fresh goods request, and true is returned.
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.RECHARGE_GET_INFO);
		order.send();
		return true;
	}
	public override void updateCahce() {
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.FOOTPRINT_RECHARGE, "SHOP");
		order.send();
	}
	//-------------

	#region 连点器礼包.........
	public void requestBundle() {
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PACK_GET);
		order.send();
	}
	public void theResultOfGettingBundle(Dictionary<string, object> info) {
		// A null response ends silently, with no PACK_GET event.
		bool res = (null == info) ? false : true;
		if(false == res) {
			return;
		}
		PackInfo info_ = new PackInfo(Extension.toInt(info["bundleid"]));
		info_.readInfoFromServer(info);
		sendEvent(Event.EVENT.PACK_GET, info_);
	}
	//购买连点器礼包
	public void buyBundle(int bundleId, int chapterId = 0) {
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.PACK_BUY, bundleId, chapterId);
		// bundleId and chapterId are stored as order context alongside the request arguments.
		// chapterId defaults to 0.
		order.setOrderContext(bundleId, chapterId);
		order.send();
	}
	public void theResultOfBuyingBundle(Dictionary<string, object> info) {
		bool res = (null == info) ? false : true;
		if(false == res) {
			sendEvent(Event.EVENT.PACK_BUY, false);
			return;
		}
		// reward records every granted amount, including SANITY, and is sent with the PACK_BUY
		// success event.
		Dictionary<Actor.MONEY, int> reward = new Dictionary<Actor.MONEY, int>();
		if(info.ContainsKey("reward")) {
			Dictionary<string, object> reward_ = info["reward"] as Dictionary<string, object>;
			ArrayList newMoneyTypes = new ArrayList();
			string[] Itemattribute = {"GAS", "COIN", "MONEY", "SANITY"};
			foreach(var item in Itemattribute) {
				if(reward_.ContainsKey(item)) {
					reward[Actor.MoneyType(item)] = Extension.toInt(reward_[item]);
					switch (Actor.MoneyType(item)) {
					case Actor.MONEY.SANITY:
							// A SANITY reward sets sanity to 100 whatever amount the pack grants.
							// It is not added as money, so it never appears in newMoneyTypes.
							Director.Instance.Center.pve.sanity = 100;
							sendEvent(Event.EVENT.PVE_REQUEST_RECOVER_SANITY, true);
							break;
						default:							
							actor().updateMoneyByDelta(Actor.MoneyType(item), Extension.toInt(reward_[item]));
							newMoneyTypes.Add(Actor.MoneyType(item));
							break;
							
					}
				}
			}
			// ACTOR_UPDATE_MONEY is sent only when at least one non-sanity currency changed.
			if(newMoneyTypes.Count > 0) {
				sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, newMoneyTypes);
			}
		}
		sendEvent(Event.EVENT.PACK_BUY, true, reward);
	}
	#endregion

	private bool IsInitialized() {
		// Only iPhone needs both store handles; every other platform counts as initialised.
		return (RuntimePlatform.IPhonePlayer == Application.platform) ? ((null != storeController) && (null != extensionProvider)) : true;
	}
	//初始化Android/IOS平台的支付模块
	public void addInAppPurchaserTo(GameObject target) {
		// The purchaser component is attached only on iPhone and only to a non-null target.
		if(null == target || RuntimePlatform.IPhonePlayer != Application.platform) {
			return;
		}
		if((null != purchaser)) {
			// Reattaching to the same GameObject keeps the existing component. Otherwise the old
			// component is destroyed before a new one is added to target.
			if(target == purchaser.gameObject) {
				return;
			}
			GameObject.Destroy(purchaser);
		}
		purchaser = target.AddComponent<PELVABEX.InAppPurchaser>();
	}
	public void destroyInAppPurchaser() {
		if(null != purchaser) {
			GameObject.Destroy(purchaser);
			purchaser = null;
		}
	}
	public void reInitAppPurchaser() {
		// Nothing happens without a purchaser or store goods. The product ids sent are the storeId
		// of each relatedToPurchaser entry.
		if(null == purchaser || relatedToPurchaser.Count <= 0) {
			return;
		}
		List<string> productIds = new List<string>();
		relatedToPurchaser.ForEach(obj => productIds.Add(obj.storeId));
		purchaser.InitializePurchasing(productIds);
	}
	public void didInitialized(IStoreController sc, IExtensionProvider ep) {
		storeController = sc;
		extensionProvider = ep;
		// Each store product's title, price and price string are copied onto the entry with the
		// same storeId. The price is converted through Extension.toInt.
		foreach(Product product in sc.products.all) {
			didGetProductMetadata(product.definition.id, product.metadata.localizedTitle, Extension.toInt(product.metadata.localizedPrice), product.metadata.localizedPriceString);
		}
		// Saves the metadata before notifying listeners.
		save();
		sendEvent(Event.EVENT.RECHARGE_UPDATE_PURCHASER);
		// Any entry still holding a non-empty receipt is sent for confirmation again as a
		// successful purchase (1). A receipt saved before an earlier confirmation finished is
		// therefore retried after each initialisation.
		relatedToPurchaser.ForEach(
			(item) => {
				if(null != item.receipt && string.Empty != item.receipt) {
					confirm(1, item.receipt, item);//apple充值
				}
			}
		);
	}
	public void didGetProductMetadata(string storeId, string localizedTitle, int price, string currency) {
		// Only the first entry with a matching storeId is updated. An unknown storeId changes
		// nothing.
		foreach(var item in relatedToPurchaser) {
			if(item.storeId == storeId) {
				item.name = localizedTitle;
				item.price = price;
				item.priceString = currency;
				return;
			}
		}
	}
	//请求Pid----
	private void requestOrder(RechargeInfo info) {
		// Without an info or storeId no request is sent and no event fires.
		if(null == info || null == info.storeId) {
			return;
		}
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.RECHARGE_REQUEST_ORDER, info.storeId);
		// info rides along as order context so the response can be matched to the item.
		order.setOrderContext(info);
		order.send();
	}
	//apple充值 , apple充值中的第一个请求----
	public void theResultOfRequestOrder(RechargeInfo info, string order, bool success) {
		if(success) {
			// The orderId stored here is required by confirm(int, ...), which does nothing without
			// it.
			info.orderId = order;
			if(null == purchaser) {
				// Without a purchaser the order is confirmed straight away as failed (0) with an
				// empty receipt.
				confirm(0, "", info);
				return;
			}
			purchaser.BuyProductID(info.storeId);
		} else {
			sendEvent(Event.EVENT.RECHARGE_BUY_ITEM, false, info);
		}
	}
	//(apple充值的最后阶段)
	public void confirm(bool success, string receipt, string productId) {
		Debug.Log(string.Format("confirm-bool:{0},{1}",success, productId));
		foreach(var item in relatedToPurchaser) {
			if(item.storeId == productId) {
				// The receipt is saved before the server confirmation, so it survives a restart
				// and can be resent from didInitialized.
				item.receipt = receipt;
				save();
				confirm(success ? 1 : 0, receipt, item);
				return;
			}
		}
		// A productId not in relatedToPurchaser fails the purchase with a null info.
		sendEvent(Event.EVENT.RECHARGE_BUY_ITEM, false, null);
	}
	//----
	public void confirm(int buySuccess, string receipt, RechargeInfo info) {
		// Without an orderId the call only logs and returns; no request is made and no event is
		// sent.
		if(null == info || null == info.orderId || string.Empty == info.orderId) {
			Debug.Log(string.Format("confirm:{0},{1}",buySuccess, null == info ? null : info.orderId));
			return;
		}
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.RECHARGE_CONFIRM, info.orderId, buySuccess, receipt);
		order.setOrderContext(info, buySuccess, receipt);
		order.send();
	}
	public void theResultOfConfirm(RechargeInfo info, bool buySuccess) {
		// On success the actor info is requested again before the success event is sent, so
		// balances are reloaded from the server.
		if(buySuccess) {
			var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.ACTOR_INFO);
			order.setOrderContext(false);
			order.send();
			sendEvent(Event.EVENT.RECHARGE_BUY_ITEM, true, info);		
		} else {
			sendEvent(Event.EVENT.RECHARGE_BUY_ITEM, false, info);
		}
	}

	//游戏中心
	private void tryToBind(string gamecenterId, string pelvabexId, RechargeInfo info) {
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.BIND_PELVABEX_ID, gamecenterId, pelvabexId, 1);
		// The context tags the bind as "recharge" and carries info so the purchase can continue
		// after binding.
		order.setOrderContext(gamecenterId, pelvabexId, 1, "recharge", info);
		order.send();		
	}
	//游戏中心, 登陆
	private void bindBeforeRecharge(RechargeInfo info) {
		// An already authenticated local user binds at once. Otherwise authentication runs first,
		// and a failure sends BIND false instead of starting the purchase.
		if(UnityEngine.Social.localUser.authenticated) {
			tryToBind(UnityEngine.Social.localUser.id, actor().pelvabexId, info);
		} else {
			UnityEngine.Social.localUser.Authenticate((bool success) => {
				if(success) {
					tryToBind(UnityEngine.Social.localUser.id, actor().pelvabexId, info);
				} else {
					sendEvent(Event.EVENT.BIND, false);
				}
			});
		}
	}
	public void didBindTheGameCenter(RechargeInfo info) {
		// A null info ends the chain; otherwise it continues with the order request.
		if(null != info) {
			requestOrder(info);
		}
	}

	public bool buy(RechargeInfo info, out string errorTips) {
		// The item is looked up by iD among regular goods first, then by storeId among store
		// goods.
		RechargeInfo info_ = findRechargeInfo(info.iD);
		if(null == info_) {
			info_ = findPurchaserRechargeInfo(info.storeId);
		}
		// errorTips stays null on every path that returns true.
		errorTips = null;
		if(null == info_) {
			errorTips = PELVABEX.Localization.value("数据错误");;
			return false;
		}
		// For store goods, true means the asynchronous chain has started, not that the purchase
		// succeeded. The chain skips binding when the actor is already bound to the game center.
		if("APPLE_MONEY" == info_.currencyType) {
			if(Actor.PLATFORM.GAMECENTER == actor().bindPlatform) {//已经绑定
				requestOrder(info_);
			} else {
				bindBeforeRecharge(info_);
			}
			return true;
		}
		// Regular goods need at least their price in their own currency: for example price 300
		// with a balance of 200 fails with a tip, while 300 with 300 goes ahead.
		if(info_.price > actor().money(info_.currencyType)) {
			errorTips = PELVABEX.Localization.value("钱不够");
			return false;
		}
		var order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.RECHARGE_BUY_ITEM, info_.iD);
		order.setOrderContext(info_);
		order.send();
		return true;
	}
	public void theResultOfBuying(RechargeInfo info, int amount, string currencyType) {
		// A positive amount is credited in the returned currency. For non-store goods the price is
		// also taken from the item's own currency. For example, an item priced 50 in one currency
		// that yields 10 of another gives +10 and −50. Zero or negative amounts fail the purchase.
		if(amount > 0) {
			var actor_ = actor();
			Actor.MONEY moneyType = actor_.transMoneyType(currencyType);
			actor_.updateMoneyByDelta(moneyType, amount);
			
			if("APPLE_MONEY" != info.currencyType) {
				Actor.MONEY oldType = actor_.transMoneyType(info.currencyType);
				actor_.updateMoneyByDelta(oldType, info.price * -1);
				sendEvent(Event.EVENT.ACTOR_UPDATE_MONEY, moneyType, oldType);
			}
			sendEvent(Event.EVENT.RECHARGE_BUY_ITEM, true, info);
		} else {
			sendEvent(Event.EVENT.RECHARGE_BUY_ITEM, false, info);
		}
	}
	//找"InGameStore"的内容
	public RechargeInfo findRechargeInfo(int Id) {
		foreach(var person in infos) {
			if(person.iD == Id) {
				return person;
			}
		}
		return null;
	}
	//找"Recharge"的内容
	public RechargeInfo findPurchaserRechargeInfo(string Id) {
		foreach(var person in relatedToPurchaser) {
			if(person.storeId == Id) {
				return person;
			}
		}
		return null;
	}
	public override void updateInfosFromServer(Dictionary<string, object> info) {
		List<RechargeInfo> listFromServer = new List<RechargeInfo>();
		//应用内购
		List<RechargeInfo> toYuanbao = new List<RechargeInfo>();
		// Goods flagged isInAppPurchaser are split off from regular goods.
		List<object> employees = info["goods"] as List<object>;
		foreach(Dictionary<string, object> item_ in employees) {
			RechargeInfo info_ = new RechargeInfo(Extension.toInt(item_["goods_id"]));
			info_.readInfoFromServer(item_);
			if(info_.isInAppPurchaser) {//建立:需要用于应用内购的列表
				toYuanbao.Add(info_);
				continue;
			}
			listFromServer.Add(info_);
		}
		checkInfosUpdate(listFromServer);//检查:store普通商品更新
		// Regular goods are always merged; store goods are merged only on iPhone.
		if(RuntimePlatform.IPhonePlayer == Application.platform) {
			checkPurchaserUpdate(toYuanbao);//检查:purchaser(需要用于应用内购)更新
		}
	}
	private void checkPurchaserUpdate(List<RechargeInfo> listFromServer) {
		//删除
		var rely = new List<RechargeInfo>(relatedToPurchaser);
		// Entries left in the copy after ExceptWith are removed from relatedToPurchaser.
		if(rely.Count > 0) {
			rely.ExceptWith(listFromServer);
			foreach(var item in rely) {//item in except
				relatedToPurchaser.Remove(item);
			}
		}
		//增加并重做初始化
		bool needReInit = false;
		// Entries already present are kept as they are, with their receipt and orderId, rather
		// than replaced by the server copy.
		foreach(var item in listFromServer) {//item in listFromServer but not in infos
			if(!relatedToPurchaser.Contains(item)) {//not find
				needReInit = true;
				relatedToPurchaser.Add(item);
			}
		}
		// Only additions trigger re-initialisation, which fetches product metadata for the new
		// ids. Removals alone just notify listeners.
		if(false == needReInit) {
			sendEvent(Event.EVENT.RECHARGE_UPDATE_PURCHASER);
		} else {
			reInitAppPurchaser();
		}
	}
	private void checkInfosUpdate(List<RechargeInfo> listFromServer) {
		List<RechargeInfo> deletePerson = new List<RechargeInfo>(infos);
		// Entries left in deletePerson after ExceptWith are removed from infos and reported as
		// deleted.
		if(deletePerson.Count > 0) {
			deletePerson.ExceptWith(listFromServer);//差集
			foreach(var person in deletePerson) {//person in except
				infos.Remove(person);
			}
		}
		List<RechargeInfo> changePerson = new List<RechargeInfo>();
		List<RechargeInfo> newRechargeInfo = new List<RechargeInfo>();
		foreach(var person in listFromServer) {//person in listFromServer but not in infos
			RechargeInfo old = findRechargeInfo(person.iD);
			if(null == old) {
				infos.Add(person);
				newRechargeInfo.Add(person);
			} else {
				// Existing entries keep their identity and take the server values through update.
				// They are reported only when update returns true.
				if(old.update(person)) {
					changePerson.Add(old);
				}
			}
		}
		//强制保存
		if(deletePerson.Count > 0 || newRechargeInfo.Count > 0 || changePerson.Count > 0) {
			save();
		}
		// The event is sent even when all three lists are empty.
		sendEvent(Event.EVENT.RECHARGE_UPDATE, deletePerson, changePerson, newRechargeInfo);
	}
}
