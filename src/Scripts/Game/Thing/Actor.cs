/*
 * Holds the local player's profile (currency balances, chapter progress, team and chapter list),
 * which is serialized through Thing and refreshed from server replies. updateInfosFromServer
 * copies the scalar fields and balances and then, unless told to skip, resizes the chapter list
 * and requests details for each chapter. Each reply goes through readChapterInfoFromServer, which
 * updates one ChapterInfo, recomputes lock and discovery state, and counts chaptersRequestUpdated
 * down until it reaches zero and raises LOGIN. ChapterInfo holds per-chapter progress, town data
 * read from the Towns table, and the goods needed to unlock the chapter, whose total moves from -1
 * to 1 as the player obtains them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using PELVABEX;

/// @brief For saving to json string
[Serializable]
public class Actor : Thing {
	/// <summary>
	/// Balances per currency, read through money and changed through updateMoney or
	/// updateMoneyByDelta.
	/// </summary>
	protected SerializableDictionary<MONEY, int> moneys;
	public string nickName;
	public string pelvabexId;
	public Team team;
	public int chapter;
	public int unlockChapter;
	public int maxChapters;
	public int bindPlatform;
	public int chapterNotFinished;
	/// <summary>
	/// Amounts taken from the server's "reward" object, keyed by currency; the constructor rebuilds
	/// it empty and GetObjectData does not write it.
	/// </summary>
	public Dictionary<MONEY, int> packRewards;

	public List<ChapterInfo> chapterInfos;
	//
	//BEGIN PUBLIC DEFINE
	//
	public enum MONEY {
		NONE = -1,
		GAS = 0,
		COIN = 1,
		PELVABEX = 2,
		RMB = 3,
		SANITY = 4,
	}
	public static class PLATFORM { public const int NONE = 0; public const int GAMECENTER = 1; }
	
	/// <summary>
	/// GetObjectData writes none of token, tableID, seatID, leftTime and timeInterval, so they hold
	/// runtime state only.
	/// </summary>
	public string token;
	public string tableID;
	public int seatID;
	public float leftTime;
	public float timeInterval;
	
	//
	//BEGIN PUBLIC API
	//
	public Actor() : base() {
		chapter = 0;
		maxChapters = 0;
		unlockChapter = 0;
		team = null;
		bindPlatform = PLATFORM.NONE;
		// The defaults above are set before Thing.recover runs, and any field still null
		// afterwards gets an empty value. packRewards and chapterNotFinished are reset in every
		// case.
		Thing.recover(this);
		moneys = (moneys == null) ? new SerializableDictionary<MONEY, int>() : moneys;
		team = (null == team) ? new Team() : team;
		chapterInfos = (null == chapterInfos) ? 
						new List<ChapterInfo>() : chapterInfos;
		packRewards = new Dictionary<MONEY, int> ();
		chapterNotFinished = 0;
		//Runtime Need set from PlayerPrefs
		if (pelvabexId == null || string.Empty == pelvabexId) {
			// An empty player id is filled from PlayerPrefs under the login user name key and
			// saved at once.
			pelvabexId = UnityEngine.PlayerPrefs.GetString (AppConfig.loginUserName);
			save();
		}
		
	}
	
	public Actor(string token) : this() {
		this.token = token;
	}
	
	protected Actor(SerializationInfo info, StreamingContext context) : 
		base(info, context) {
		// Restores the nine fields that GetObjectData writes, using the same keys.
		if (null != info) {
			nickName = info.GetString("nickName");
			moneys = info.GetValue("moneys", typeof(SerializableDictionary<MONEY,int>)) as SerializableDictionary<MONEY,int>;
			chapter = info.GetInt32("chapter");
			maxChapters = info.GetInt32("maxChapters");
			pelvabexId = info.GetString("pelvabexId");
			team = info.GetValue ("team", typeof(Team)) as Team;
			chapterInfos = info.GetValue ("chapterInfos",typeof(List<ChapterInfo>)) as List<ChapterInfo>;
			unlockChapter = info.GetInt32("unlockChapter");
			bindPlatform = info.GetInt32("bindPlatform");
		}
	}
	/// <summary>
	/// Builds a new list from each entry's copy(); the returned list is separate from chapterInfos.
	/// </summary>
	public List<ChapterInfo> copyAllChapterInfos {
		get {
			List<ChapterInfo> copy = new List<ChapterInfo>();
			
			foreach (ChapterInfo info in chapterInfos) {
				copy.Add(info.copy());
			}
			
			return copy;
		}
	}
	
	/// <summary>
	/// Rounds the current hour up to the next multiple of four: 13 gives 16, 22 gives 24, and an
	/// exact multiple such as 8 gives 12.
	/// </summary>
	public int findTheNearestCheckTimeStamp () {
		int hour = DateTime.Now.Hour;
		int nearestHour = (hour / 4 + 1) * 4;
		return nearestHour;
	}
	
	public MONEY transMoneyType (string currencyType) {
		return MoneyType(currencyType);
	}
    /// <summary>
    /// The server string "MONEY" means PELVABEX, and "RMB" or any unknown string yields NONE.
    /// </summary>
    public static Actor.MONEY MoneyType(string currencyType) {
        MONEY type;
        if ("GAS" == currencyType) {
            type = MONEY.GAS;
        } else if("COIN" == currencyType)  {
            type = MONEY.COIN;
        } else if("MONEY" == currencyType)  {
            type = MONEY.PELVABEX;
        } else if("SANITY" == currencyType)  {
            type = MONEY.SANITY;
        }
        else {
            type = MONEY.NONE;
        }
        return type;
    }

	public int money (string currencyType) {
		MONEY type = transMoneyType (currencyType);
		// An unknown currency name reads as 0, so NONE is never looked up in moneys.
		return (type == MONEY.NONE) ? 0 : money(type);
	}
	public int money(MONEY type) {
		return moneys[type];
	}
	
	/// <summary>
	/// Adds delta and floors the result at zero, so a balance of 5 with delta -8 becomes 0. Returns
	/// false, changing nothing, for a zero delta or a currency that has no entry.
	/// </summary>
	public bool updateMoneyByDelta (MONEY type , int delta) {
		if (0 == delta || !moneys.ContainsKey(type)) {
			return false;
		}
		
		moneys[type] = Mathf.Max(0,delta + moneys[type]);
		return true;
	}
	/// <summary>
	/// Sets the balance, floored at zero, and inserts the currency if it is missing. Returns true
	/// only when an existing balance differed, so inserting a new currency returns false.
	/// </summary>
	public bool updateMoney(MONEY type, int value) {
		bool changed = false;
		
		if (moneys.ContainsKey(type)) {
			changed = !(moneys[type] == value);
		}
		moneys[type] = Mathf.Max(0,value);
		return changed;
	}
	
	/// <summary>
	/// Linear search on chapterId; returns null when no chapter matches.
	/// </summary>
	public ChapterInfo getChapterInfoById(int chapterId) {
		foreach (ChapterInfo info in chapterInfos) {
			if (chapterId == info.chapterId) {
				return info;
			}
		}
		return null;
	}

	
	/// <summary>
	/// A chapterId of -1 targets the next chapter, unlockChapter + 1, and targets outside
	/// 0..chapterInfos.Count are ignored. Only a chapter that is discovered and still locked gets
	/// checked.
	/// </summary>
	public void checkUnlockChapterNeededResources(int chapterId = -1, int classId = -1) {
		int toUnlock = (-1 == chapterId) ? unlockChapter + 1 : chapterId;
		if (toUnlock < 0 || toUnlock > chapterInfos.Count) {
			return;
		}
		ChapterInfo info = getChapterInfoById (toUnlock);
		
		if (null != info && info.isDiscover && info.isLock) {
			List<Goods> updated = new List<Goods>();
			Knapsack knapsack = Director.Instance.Center.knapsack;
			// With no class id, every needed good with total 0 or less that the knapsack holds is
			// marked obtained (total 1). With a class id, only the first matching good still at -1
			// is marked.
			if(-1 == classId) {
				info.unLockNeededResources.ForEach(delegate(Goods resource) {
					if (resource.total <= 0 && null != knapsack.findTheGoodsByClassId (resource.classId)) {
						resource.total = 1;
						updated.Add (resource);
					}
				});
			} else {
				for(int i = 0 ; i < info.unLockNeededResources.Count ; ++i) {
					Goods resource = info.unLockNeededResources[i];
					if(classId == resource.classId && -1 == resource.total) {
						resource.total = 1;
						updated.Add (resource);
						break;
					}
				}
			}
			
			// The event carries the chapter id and only the goods that this call changed.
			if (updated.Count > 0) {
				sendEvent(Event.EVENT.PVE_UPDATE_UNLOCK_CHAPTER_INFO , toUnlock , updated);					
			}
		}
	}
	/// <summary>
	/// Once every chapter is unlocked (unlockChapter equals maxChapters), appends a comingSoon
	/// placeholder with chapterId -1. It is skipped if the last entry already is one, so at most
	/// one sits at the end.
	/// </summary>
	public void checkComingSoon() {
		if (unlockChapter == maxChapters) {
		
			if (chapterInfos.Count > 0 && chapterInfos[chapterInfos.Count - 1].comingSoon) {
				return;
			}
		
			ChapterInfo info = new ChapterInfo(-1);
			info.comingSoon = true;
			chapterInfos.Add(info);
			sendEvent (Event.EVENT.PVE_UPDATE_CHAPTER_INFO , info);
		}
	}
	/// <summary>
	/// Applies one chapter's server data, creating the entry if it is missing. Lock and discovery
	/// come from the actor: with unlockChapter 2 and chapter 3, chapter 3 is discovered but locked,
	/// and chapter 2 is discovered and unlocked.
	/// </summary>
	public void readChapterInfoFromServer(int chapterId, Dictionary<string, object> info) {
		bool changed = false;
		ChapterInfo found = getChapterInfoById(chapterId);
		
		if (null != found) {
			changed = found.update(info);
		} else {
			found = new ChapterInfo(chapterId);
			found.initInfo(info);
			chapterInfos.Add(found);
			changed = true;
		}
		
		bool locked = (chapterId > unlockChapter);
		if (locked != found.isLock) {
			changed = true;
			found.isLock = locked;
		}

		bool discover = chapterId <= this.chapter;
		if (discover != found.isDiscover) {
			found.isDiscover = discover;
			changed = true;
		}
		
		// Each reply counts down the pending request total; when it reaches zero, the setter
		// raises LOGIN.
		if (chaptersRequestUpdated > 0) {
			chaptersRequestUpdated --;
		}
		
		// Runs even when nothing changed, so goods already held in the knapsack get marked for
		// this chapter.
		checkUnlockChapterNeededResources(chapterId);
		
		if (changed) {
			save();
			sendEvent(Event.EVENT.PVE_UPDATE_CHAPTER_INFO, found);
		}
	}
		
		/// <summary>
		/// Drops a trailing coming-soon placeholder, then appends chapters numbered Count+1 up to
		/// max, so 2 entries with max 5 gain chapters 3, 4 and 5. The list is never shortened, and
		/// the placeholder is checked again so it stays last.
		/// </summary>
		private void resetChapterInfosSize(int max) {
		
			if (chapterInfos.Count > 0 &&
			    chapterInfos[chapterInfos.Count - 1].comingSoon) {
				chapterInfos.RemoveAt(chapterInfos.Count - 1);
			}
		
			if (max > chapterInfos.Count) {
				for (int i = chapterInfos.Count + 1; i <= max; ++i) {
					ChapterInfo info = new ChapterInfo(i);
					chapterInfos.Add(info);
				}
			}
		
			checkComingSoon();
		}
		private int _chaptersRequestUpdated = 0;
		/// <summary>
		/// Counts chapter requests still outstanding. A positive value is stored, while setting
		/// zero or less on a positive counter resets it and sends LOGIN, so decrementing from 1
		/// fires LOGIN once. Setting zero on a counter that is already zero does nothing.
		/// </summary>
		public int chaptersRequestUpdated {
			get {
				return _chaptersRequestUpdated;
			}
			set {
				if (value > 0) {
					_chaptersRequestUpdated = value;
				} else if (_chaptersRequestUpdated > 0) {
					_chaptersRequestUpdated = 0;
					sendEvent(Event.EVENT.LOGIN);
				}
			}
		}
		
		/// <summary>
		/// The counter is set before any request is sent, so for chapter 3 it starts at 3 and LOGIN
		/// fires after the third reply or skip.
		/// </summary>
		public void requestUpdateChapterInfos() {
			if (maxChapters <= 0 || chapterInfos.Count <= 0) {
				return;
			}

			chaptersRequestUpdated = chapter;
			for (int i = 1 ; i <= chapter ; ++i) {
			
				sendRequestUpdateChapterInfo(i);
			}
		}
		
		public void sendRequestUpdateChapterInfo(int chapter) {
			ChapterInfo info = getChapterInfoById(chapter);
			
			// A chapter whose process equals its milestone needs no request but still counts down,
			// so LOGIN can fire. A chapter missing from the list is still requested.
			if (null != info && info.process == info.milestone) {
				if (chaptersRequestUpdated > 0) {
					chaptersRequestUpdated --;
				}
				return;
			}
			
			HttpRequestOrder order = HttpRequestOrder
				.create(HttpRequestOrder.REQUEST.PVE_GET_CHAPTER_INFO, chapter);
			order.setOrderContext(chapter);
			order.send();
		}
	/// <summary>
	/// Each field is compared before it is assigned, so changed reflects only real differences;
	/// packRewards and chapterNotFinished never affect it.
	/// </summary>
	public void updateInfosFromServer(Dictionary<string,object> info,bool ignoreChapterInfoUpdate) {
		bool changed = false;
		
		string nickName = info["nickname"].ToString ();
		if (this.nickName != nickName) {
			this.nickName = nickName;
			changed = true;
		}
		
		// updateMoney sits before the ||, so every currency is written even after an earlier
		// change has set changed.
		changed = updateMoney(MONEY.GAS, info["gas"].toInt ()) || changed;
		
		changed = updateMoney(MONEY.COIN, info["coin"].toInt()) || changed ;
		
		changed = updateMoney(MONEY.PELVABEX, info["money"].toInt()) || changed;
		
		// This local variable shadows the field, and after the comparison both hold the server
		// value used below.
		int chapter = info["chapter"].toInt ();
		if (this.chapter != chapter) {
			this.chapter = chapter;
			changed = true;
		}
		
		int max_chapter = info["max_chapter"].toInt ();
		if (maxChapters != max_chapter) {
			maxChapters = max_chapter;
			changed = true;
		}
		 int unlock_chapter = info["unlock_chapter"].toInt();
		if(unlockChapter != unlock_chapter) {
			unlockChapter = unlock_chapter;
			changed = true;
		}
		
		// The platform binding comes from the "hezuotype" key; PLATFORM defines 0 as NONE and 1 as
		// GAMECENTER.
		int bind_platform = info["hezuotype"].toInt();
			if (bind_platform != bindPlatform) {
				bindPlatform = bind_platform;
				changed = true;
			}

		
		// Resizing comes before requesting, so every chapter up to the server's chapter has an
		// entry whose progress can be checked.
		if(!ignoreChapterInfoUpdate) {
			resetChapterInfosSize(chapter);
		
			requestUpdateChapterInfos();
		}

		if (info.ContainsKey ("chapter_not_finished")) {
			chapterNotFinished = info ["chapter_not_finished"].toInt ();
		}
		
		if (info.ContainsKey ("reward")) {
			Dictionary<string,object> rewards = info["reward"] as Dictionary<string,object>;
			// These are the names MoneyType accepts, and "MONEY" is stored under PELVABEX. Entries
			// for currencies missing from this reply keep their earlier amounts.
			string[] moneyType = new string[] {"GAS","COIN","MONEY","SANITY"};
			foreach (string str in moneyType) {
				if(rewards.ContainsKey(str)) {
					packRewards[MoneyType(str)] = rewards[str].toInt();
				}
			}
		}
		if (changed) {
			save();
		}
		
	}
	
	/// <summary>
	/// Builds a fresh Team from the "members" array, filling each Explorer from its own data, then
	/// merges it into the current team or adopts it when there is none.
	/// </summary>
	public void updateTeamInfoFromServer(Dictionary<string,object> info) {
		if (null == info) {
			return;
		}
		Team team = new Team();
		
		List<object> members = info["members"] as List<object>;
		for (int i = 0; i < members.Count; ++i) {
			Dictionary<string,object> data = members[i] as Dictionary<string,object>;
			Explorer explorer = new Explorer(data["classid"].toInt());
			explorer.updateInfosFromServer(data);
			team.addMember(explorer);
		}
		
		bool changed = false;
		if (null != this.team) {
			// Team.update reports whether the existing team changed.
			changed = this.team.update(team);
		} else {
			changed = true;
			this.team = team;
			this.team.sort();
			this.team.setTeamIsNew();
		}
		
		// On a change, the team knapsack filters out the team's explorers and the actor is saved.
		if (changed) {
			Director.Instance.Center.teamKnapsack.filterExplorersInTeam(this.team);
			save();
		}
	}
	
	public override bool checkLastUpdateTimeStamp(string newTimeStamp) {
		// A team info request goes out only when the base check accepts the timestamp.
		if (!base.checkLastUpdateTimeStamp(newTimeStamp)) {
			return false;
		}
		
		HttpRequestOrder
			.create(HttpRequestOrder.REQUEST.TEAM_INFO)
				.send();
		
		return true;
	}
	public override void updateCahce () {
		HttpRequestOrder
			.create(HttpRequestOrder.REQUEST.FOOTPRINT_TEAM,"TEAM")
				.send();	
	}
	public void requestUpdate() {
		
		HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.ACTOR_INFO);
		order.setOrderContext (false);
		order.send ();
	}
	
	/// <summary>
	/// Writes the nine persisted fields, which the serialization constructor reads back under the
	/// same keys.
	/// </summary>
	public override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData (info, context);
		info.AddValue ("nickName", nickName);
		info.AddValue ("moneys", moneys);
		info.AddValue ("chapter", chapter);
		info.AddValue ("maxChapters", maxChapters);
		info.AddValue ("team", team);
		info.AddValue ("chapterInfos", chapterInfos);
		info.AddValue ("pelvabexId", pelvabexId);
		info.AddValue ("unlockChapter", unlockChapter);
		info.AddValue ("bindPlatform", bindPlatform);
	}
}

/// @brief For saving to json string
[Serializable]
public sealed class ChapterInfo {
	/// <summary>
	/// True while the chapter id is above the actor's unlockChapter; isDiscover is true when the id
	/// is at most the actor's chapter.
	/// </summary>
	public bool isLock;

	public int chapterId;
	public int process;
	public int milestone;
	public bool isDiscover = false;

	public string chapterName;
	public string townName;
	public int country;
	
	public int weatherId;
	
	/// <summary>
	/// Marks the placeholder entry with chapterId -1 that checkComingSoon appends.
	/// </summary>
	public bool comingSoon = false;
	
	public bool isNew = true;
	public bool isDirty;
	public bool teamMemebersAreDirty = true;
	
	/// <summary>
	/// Goods required to unlock the chapter; a total of -1 means not yet obtained and 1 means
	/// obtained.
	/// </summary>
	public List<Goods> unLockNeededResources;

	public List<Goods> resources;
	
	public string townIcon;
	
	/// <summary>
	/// A new chapter starts locked, at progress 0 of milestone 1 with empty lists, and then starts
	/// a town data lookup by its id.
	/// </summary>
	public ChapterInfo(int chapterId) {
		this.chapterId = chapterId;
		isLock = true;
		isDirty = false;
		milestone = 1;
		process = 0;
		resources = new List<Goods>();
		unLockNeededResources = new List<Goods> ();
		readDataFromDatabase ();
	}
	
	//只能使用对象的拷贝
	public ChapterInfo copy () {
		// The new instance starts its own database lookup before Extension.shallowCopy(newOne,
		// this) is applied to it.
		ChapterInfo newOne = new ChapterInfo(this.chapterId);
		
		Extension.shallowCopy(newOne, this);
		
		return newOne;
	}
	
	//
	//可以直接更新
	//
	public void update(ChapterInfo newItem) {
		// Copies only the lock, dirty and progress fields; names, resources and unlock goods stay
		// as they are.
		this.isLock = newItem.isLock;
		this.isDirty = newItem.isDirty;
		this.milestone = newItem.milestone;
		this.process = newItem.process;
	}
	
	/// <summary>
	/// Counts the needed goods whose total is exactly 1: three needed with two obtained leaves 1
	/// and returns false. An empty list returns true.
	/// </summary>
	public bool isMeetUnlockCondition() {
		int needResource = unLockNeededResources.Count;
		unLockNeededResources.ForEach (delegate(Goods resource) {
			if(resource.total == 1) {
				needResource -- ;
			}
		});
		return needResource <= 0;
	}
	
	/// <summary>
	/// Replaces both lists from the server payload, and every unlock good starts at total -1 until
	/// checkUnlockChapterNeededResources marks it.
	/// </summary>
	public void initInfo(Dictionary<string,object> info) {
		process = info["process"].toInt();
		milestone = info ["milestone"].toInt ();
		resources.Clear ();
		List<object> resourceIds = info["resources"] as List<object>;
		foreach(object obj in resourceIds) {
			resources.Add(Goods.create (obj.toInt(), "INGREDIENT"));
		}
		
		unLockNeededResources.Clear ();
		if (info.ContainsKey ("unlock_resources")) {
			List<object> unlocks = info ["unlock_resources"] as List<object>;
			unlocks.ForEach (delegate(object obj) {
				Goods good = Goods.create (obj.toInt (), "INGREDIENT");
				good.total = -1;
				unLockNeededResources.Add (good);
			});
		}
	}
	
	
	private Goods findItemByClassId (int classId) {
		foreach (Goods info in resources) {
			if (info.classId == classId) {
				return info;
			}
		}
		return null;
	}
	
	private bool listContainsGoods (List<Goods> list, int classId) {
		foreach (Goods info in list) {
			if (info.classId == classId) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True when every id from the server is already in resources; ids held only locally are not
	/// checked, so removals go unnoticed.
	/// </summary>
	private bool resourceIsNotChanged (List<object> newIds) {
		foreach (object obj in newIds) {
			if (null == findItemByClassId(obj.toInt())) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Merges server data: changed progress and newly listed resources or unlock goods set isDirty,
	/// and nothing is removed. Returns isDirty, which this method only ever sets to true, so a
	/// chapter already dirty also returns true.
	/// </summary>
	public bool update(Dictionary<string,object> info) {
		
		int new_process = info["process"].toInt();
		if (new_process != process) {
			process = new_process;
			isDirty = true;
		}
		
		int new_milestone= info["milestone"].toInt();
		if (new_milestone != milestone) {
			milestone = new_milestone;
			isDirty = true;
		}
		
		List<object> resources = info["resources"] as List<object>;
		
		if (!resourceIsNotChanged(resources)) {
			foreach (object obj in resources) {
				int classId = obj.toInt();
				if (!listContainsGoods(this.resources, classId)) {
					this.resources.Add(Goods.create(classId,"INGREDIENT"));
					isDirty = true;
				}
			}
			
		}
		
		if (info.ContainsKey ("unlock_resources")) {
			List<object> unlocks = info ["unlock_resources"] as List<object>;
			unlocks.ForEach (delegate(object obj) {
				int toUnlock = obj.toInt ();
				if (!listContainsGoods (unLockNeededResources, toUnlock)) {
					Goods good = Goods.create (toUnlock, "INGREDIENT");
					good.total = -1;
					unLockNeededResources.Add (good);
					isDirty = true;
				}
			});
		}

		return isDirty;
	}
	
	/// <summary>
	/// weatherId is used directly as the index into weatherIcons.
	/// </summary>
	public string weatherIcon {
		get {
			return weatherIcons [weatherId] + ".png";
		}
	}
	/// <summary>
	/// Country numbers are shifted down by one, and an index of 0 or less, or one past the array,
	/// falls back to the default icon. For example, country 3 gives index 2 and
	/// "pve_flower_mehua.png".
	/// </summary>
	public string countryIcon {
		get {
			int index = country - 1;
			if (index <= 0 || index >= countryIcons.Length) {
				return "pve_flower_heitao.png";
			}
			return countryIcons [index] + ".png";
		}
	}
	
	/// <summary>
	/// Reads town data for this chapter's id from the Towns table. An empty result leaves the
	/// fields unset, and a missing townIcon column falls back to "pve_city_1".
	/// </summary>
	private void readDataFromDatabase() {
		
		string SQLString = string.Format ("select name,townIcon,townName,country,weatherId from Towns where ID = '{0}'", this.chapterId);
		DataCenter.searchResult searchResult = delegate(Dictionary<string, object> result) {
			
			if (result.Count <= 0) {
				return;
			}
			
			chapterName = result["name"].ToString();
			townName = result["townName"].ToString();
			weatherId = result["weatherId"].toInt();
			country = result["country"].toInt();
			townIcon = result.ContainsKey("townIcon") ? 
				result["townIcon"].ToString() : "pve_city_1";
			
		};
		
		Director.Instance.Center.databaseSearch (SQLString, searchResult);
	}
	
	
	private static string[] weatherIcons = new string[] {"pve_weather_qingtian",
		"pve_weather_lieri",
		"pve_weather_yutian",
		"pve_weather_xuetian",
		"pve_weather_taifeng",
		"pve_weather_huimai",
		"",
		"pve_weather_leibao",
		"pve_weather_bingbao",
		"pve_weather_huoyu",
	};
	
	private static string[] countryIcons = new string[] {
		"pve_flower_heitao",
		"pve_flower_fangkuai",
		"pve_flower_mehua",
		"pve_flower_hongtao",
	};
}
