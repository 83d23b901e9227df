/*
 * Keeps the player's achievement list in step with the server and persists it through Thing
 * serialization. readNewListFromServer parses a server payload into AchievementInfo entries, and
 * updateInfosFromServer diffs them against the local list by iD and subId: it removes, adds and
 * merges entries, saves when anything changed, and raises ACHIEVEMENT_UPDATE. Claiming a reward
 * takes two steps: sendRequestAchievementRewards sends the HTTP order, and didObtainRewards, on
 * success, marks the entry rewarded, credits up to three currencies to the actor and raises an
 * event. Each AchievementInfo starts a title and description lookup in the local Achievements
 * table when it is constructed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// @brief For saving json string to file
[Serializable]
public class Achievements : Thing {
	/// <summary>
	/// Entries are identified by the pair iD/subId, which is how findAchievementInfo and the server
	/// diff match them.
	/// </summary>
	List<AchievementInfo> items;
	
	//
	//BEGIN PUBLIC API
	//
	public Achievements() {
		Thing.recover(this);
		// Any list that Thing.recover leaves null becomes an empty list, so loops over items never
		// meet null.
		items = (null == items) ? new List<AchievementInfo>() : items;
	}
	protected Achievements(SerializationInfo info, StreamingContext context) : 
		base(info, context) {
		if (null != info) {
			// Restores the list that GetObjectData writes under the same "items" key.
			items = info.GetValue("items", typeof(List<AchievementInfo>)) as List<AchievementInfo>;
		}
	}
	public List<AchievementInfo> allItems {
		get {
			return items;
		}
	}
	public void sendRequestAchievementRewards(AchievementInfo info) {
		// Only an entry that is finished and not yet rewarded can be claimed; a null or already
		// claimed entry sends nothing.
		if (null == info || !info.isFinish || info.isRewards) {
			return;
		}
		// Requests the prize for this iD/subId pair and attaches the entry itself as the order
		// context.
		HttpRequestOrder order = HttpRequestOrder.create(
            HttpRequestOrder.REQUEST.ACHIEVEMENT_OBTAIN_PRIZE, info.iD,info.subId);
        order.setOrderContext(info);            
		order.send();
	}
	public void didObtainRewards(AchievementInfo info,bool success) {
		// A failed claim leaves both the entry and the balances untouched.
		if (!success) {
			return ;
		}
		info.isRewards = true;
		// Reward slots map 0 to GAS, 1 to COIN and 2 to PELVABEX, and zero or negative amounts are
		// skipped. For example, rewards {50, 0, 3} credits 50 gas and 3 pelvabex.
		Actor actor = this.actor ();
		if(info.rewards[0]>0){
			actor.updateMoneyByDelta (Actor.MONEY.GAS, info.rewards [0]);
		}
		if(info.rewards[1]>0){
			actor.updateMoneyByDelta (Actor.MONEY.COIN, info.rewards [1]);
		}
		if(info.rewards[2]>0){
			actor.updateMoneyByDelta (Actor.MONEY.PELVABEX, info.rewards [2]);
		}
		sendEvent(Event.EVENT.ACHIEVEMENT_OBTAIN_REWARDS,info);
	}
	
	//
	// BEGIN OVERRIDE FUNCTIONS
	//
	public override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData (info, context);
		// Stored under "items", the key the serialization constructor reads back.
		info.AddValue ("items", items);
	}
	
	public override bool checkLastUpdateTimeStamp(string newTimeStamp) {
		// A fresh achievement list is requested only when the base check accepts the new
		// timestamp.
		if (!base.checkLastUpdateTimeStamp(newTimeStamp)) {
			return false;
		}
		
		HttpRequestOrder
		.create(HttpRequestOrder.REQUEST.ACHIEVEMENT_GET_INFO)
			.send();
		
		return true;
		
	}
	public override void updateCahce () {
		HttpRequestOrder
			.create(HttpRequestOrder.REQUEST.FOOTPRINT_ACHIEVEMENT,"ACHIEVEMENT")
				.send();

	}
	
	/// <summary>
	/// Builds entries from the "achievements" array, and each construction also starts a title
	/// lookup. The reward keys "GAS", "COIN" and "MONEY" fill slots 0, 1 and 2; a missing key
	/// leaves its slot at 0.
	/// </summary>
	private List<AchievementInfo> readNewListFromServer(Dictionary<string,object> info) {
		List<AchievementInfo> newList = new List<AchievementInfo>();
		
		List<object> achievements = info["achievements"] as List<object>;
		
		foreach (Dictionary<string,object> data in achievements) {
			AchievementInfo newInfo = new AchievementInfo(data["achieve_id"].toInt(),data["achieve_subid"].toInt());
			newInfo.process = data["process"].toInt();
			newInfo.milestone = data["milestone"].toInt();
			newInfo.isFinish = data["isfinish"].toBool();
			newInfo.isRewards = data["isreward"].toBool();
			newInfo.orderId = data["item_order"].toInt();
			Dictionary<string,object> rewards = data["rewards"] as Dictionary<string,object>;
			if(rewards.ContainsKey("GAS")){
				newInfo.rewards [0] = rewards ["GAS"].toInt ();
			}
			if(rewards.ContainsKey("COIN")){
				newInfo.rewards [1] = rewards ["COIN"].toInt ();
			}
			if(rewards.ContainsKey("MONEY")){
				newInfo.rewards [2] = rewards ["MONEY"].toInt ();
			}
			
			newList.Add(newInfo);
		}
		
		return newList;
	}
	
	/// <summary>
	/// Linear search on iD and subId; returns null when no entry matches.
	/// </summary>
	public AchievementInfo findAchievementInfo(int iD, int subId) {
		foreach (AchievementInfo info in items) {
			if(info.iD == iD && info.subId == subId) {
				return info;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns true as soon as one entry is finished but unclaimed, and false for an empty list.
	/// </summary>
	public bool hasSomeCompletedAchievements {
		get {
			foreach (AchievementInfo info in items) {
				if (info.isCompleted) {
					return true;
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Deletion runs first, so findAchievementInfo below only searches entries the server still
	/// lists; the server list is then either added as new entries or merged into the existing ones.
	/// </summary>
	public override void updateInfosFromServer(Dictionary<string,object> info) {
		List<AchievementInfo> listFromServer = readNewListFromServer (info);
		List<AchievementInfo> toDeleteItems = items.FindAll (delegate(AchievementInfo item) {
			foreach(AchievementInfo server in listFromServer) {
				if(server.isEqual(item)) {
					return false;
				}
			}
			return true;
		});
		foreach(AchievementInfo deleted in toDeleteItems) {
			items.Remove(deleted);
		}
		
		List<AchievementInfo> toAddItems = new List<AchievementInfo> ();
		List<AchievementInfo> toUpdateItems = new List<AchievementInfo> ();
		// Becomes true if any added or changed entry is finished but unclaimed; unchanged entries
		// never set it.
		bool showFootprint = false;
		
		foreach (AchievementInfo newInfo in listFromServer) {
			AchievementInfo localStorage = findAchievementInfo(newInfo.iD,newInfo.subId);
			if(null == localStorage) {
				items.Add(newInfo);
				toAddItems.Add(newInfo);
				showFootprint = showFootprint || newInfo.isCompleted;
			} else if(localStorage.update(newInfo)) {
				toUpdateItems.Add(localStorage);
				showFootprint = showFootprint || localStorage.isCompleted;
			}
		}
		
		// The list is saved only on a real change, but the update event is sent every time,
		// possibly with three empty lists.
		if(toDeleteItems.Count>0 || toAddItems.Count>0 || toUpdateItems.Count>0) {
			save();
		}
		
		sendEvent (Event.EVENT.ACHIEVEMENT_UPDATE, toDeleteItems, toUpdateItems, toAddItems, showFootprint);
	}
}

/// @brief  For saving json string to file
[Serializable]
public sealed class AchievementInfo {
	public int iD;
	public int subId;
	public string title;
	public string description;
	public int process;
	public int milestone;
	public bool isFinish;
	public bool isRewards;
	public int orderId;
	/// <summary>
	/// Three slots in the order GAS, COIN, PELVABEX, all set to zero by the constructor.
	/// </summary>
	public List<int> rewards;

	//
	//BEGIN PUBLIC API
	//
	public AchievementInfo(int iD,int subId) {
		this.iD = iD;
		this.subId = subId;
		this.orderId = 0;
		this.rewards = new List<int>{ 0, 0, 0 };
		readDataFromDatabase ();
	}
	/// <summary>
	/// Identity uses iD and subId only; progress and flags are ignored.
	/// </summary>
	public bool isEqual(AchievementInfo info) {
		return (info.iD == iD && info.subId == subId);
	}
	public bool isCompleted {
		get {
			// True for an achievement that is finished but whose reward has not been collected
			// yet.
			return (isFinish && !isRewards);
		}
	}
	
	/// <summary>
	/// Looks up name and description in the Achievements table by iD and subID; an empty result
	/// leaves title and description as they were.
	/// </summary>
	public void readDataFromDatabase() {
		
		string SQLString = string.Format ("select name,description from Achievements where ID = '{0}' and subID = '{1}'", iD, subId);
		DataCenter.searchResult searchResult = delegate(Dictionary<string, object> result) {
			
			if (result.Count <= 0) {
				return;
			}
			
			title = result["name"].ToString();
			description = result["description"].ToString();

			
		};
		
		Director.Instance.Center.databaseSearch (SQLString, searchResult);
	}
	
	/// <summary>
	/// Copies progress, flags, order and reward slots from newInfo and reports whether any of them
	/// differed; title and description are not compared. For example, a change of process alone
	/// from 3 to 4 returns true.
	/// </summary>
	public bool update (AchievementInfo newInfo) {
		bool changed = false;
		if (process != newInfo.process) {
			process = newInfo.process;
			changed = true;
		}
		
		if (milestone != newInfo.milestone) {
			milestone = newInfo.milestone;
			changed = true;
		}
		
		if (isFinish != newInfo.isFinish) {
			isFinish = newInfo.isFinish;
			changed = true;
		}
		
		if (isRewards != newInfo.isRewards) {
			isRewards = newInfo.isRewards;
			changed = true;
		}

		if (orderId != newInfo.orderId) {
			orderId = newInfo.orderId;
			changed = true;
		}
		// Loops over this entry's slot count, three from the constructor, and indexes newInfo the
		// same way.
		for (int i=0; i<rewards.Count; ++i) {
			if(rewards[i]!=newInfo.rewards[i]) {
				rewards[i] = newInfo.rewards[i];
				changed = true;
			}
		}
		return changed;
	}
}
