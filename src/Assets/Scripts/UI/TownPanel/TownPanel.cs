/*
 * Drives one town entry on the chapter map from a ChapterInfo. reset fills in the name, weather,
 * flag and town icon. A locked town gets a lock with its needed resources and its progress,
 * resource and team children hidden; an unlocked town shows progress and two resource icons.
 * unlock refreshes through reset without removing the lock, then starts the town video. Team icons
 * in teamLayer are named "icon-{classId}", which addMember and removeMember use to avoid
 * duplicates. reset must run before the other methods, since they read info.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TownPanel : MonoBehaviour {
	/// <summary>
	/// Video player for the town movie; playTownMovie does nothing while it is null.
	/// </summary>
	public MediaPlayerCtrl scrMedia;
	
	public Transform teamLayer;
	/// <summary>
	/// Chapter last passed to reset or updateChaterInfo. Movie and team loading return early while
	/// it is null or locked.
	/// </summary>
	public ChapterInfo info;
	
	/// <summary>
	/// Adds the same listener to the town icon and, if it exists, to the lock. A lock that reset
	/// creates later does not get it, so this must be called after reset if the lock should respond
	/// too.
	/// </summary>
	public void addClickListener(UnityEngine.Events.UnityAction call) {
		if (null != call) {
			transform.FindChild ("townIcon").GetComponent<Button>().onClick.AddListener (call);
			if (null != transform.FindChild ("townLock")) {
				transform.FindChild ("townLock").GetComponent<Button> ().onClick.AddListener (call);
			}
		}
	}
	
	/// <summary>
	/// Connects the team button; a null listener is ignored.
	/// </summary>
	public void addClickTeamListener(UnityEngine.Events.UnityAction call) {
		if (null != call) {
			transform.FindChild ("Team").GetComponent<Button> ().onClick.AddListener (call);
		}
	}

	public void shakeLock() {
		if (null != transform.FindChild ("townLock")) {
			transform.FindChild ("townLock").GetComponent<TownLock> ().shake ();
		}
	}

	/// <summary>
	/// These four children show progress, resources and the team; they stay hidden while the town
	/// is locked.
	/// </summary>
	private void resetChildsVisible(bool visible) {
		transform.FindChild ("eventObtains").gameObject.SetActive (visible);
		transform.FindChild ("resourceBar").gameObject.SetActive (visible);
		transform.FindChild ("teamTitle").gameObject.SetActive (visible);
		transform.FindChild ("Team").gameObject.SetActive (visible);
	}
	
	/// <summary>
	/// Passing fromUnlock = true keeps the lock object in reset so its unlock animation can play
	/// over the refreshed panel. playTownMovie still returns early if info.isLock remains set.
	/// </summary>
	public void unlock(bool success) {
		if (!success) {
			return;
		}
		if (null != transform.FindChild ("townLock")) {
			transform.FindChild ("townLock").GetComponent<TownLock> ().playUnlockAniamtion ();
		}
		reset (info, true);
		playTownMovie ();
	}
	
	/// <summary>
	/// Null or empty lists return early. Otherwise each goods' slot on the lock, found by classId,
	/// loses its locked look.
	/// </summary>
	public void updateUnlockNeededResources(List<Goods> resources) {
		if (null == resources || resources.Count <= 0) {
			return;
		}
		if (null != transform.FindChild ("townLock")) {
			Transform lockIcon = transform.FindChild ("townLock");
			lockIcon.GetComponent<TownLock>().updateResources(resources);
		}
	}
	
	/// <summary>
	/// A player that is playing or in error is left alone. A paused or stopped player resumes
	/// without reloading. Any other state loads the video named after info.townIcon.
	/// </summary>
	public void playTownMovie() {
		if(info == null || info.isLock || null == scrMedia) {
			return;
		}
		if (null != scrMedia) {
			if (scrMedia.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING 
			    || scrMedia.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR) {
				return;
			} else if (scrMedia.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED
			    || scrMedia.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED) {
				scrMedia.Play();
				return;
			}
		}
		StartCoroutine (loadAndPlay (info.townIcon));
	}
	
	/// <summary>
	/// For example, a townIcon of "x" loads "pve_video/mp4/x_v.mp4". The single yield ends the
	/// coroutine one frame after Load.
	/// </summary>
	private IEnumerator loadAndPlay(string video) {
		string path = "pve_video/mp4/" + video + "_v.mp4";
		Debug.Log (path);
		scrMedia.Load(path);
		yield return null;
	}
	
	/// <summary>
	/// Pauses rather than stops, so a later playTownMovie resumes through the PAUSED branch.
	/// </summary>
	public void stopTownMovie() {
		if (null != scrMedia) {
			scrMedia.Pause();
		}
	}
	
	/// <summary>
	/// Locked chapter 1 returns right after hiding the children, so it gets no lock, weather, flag
	/// or town icon. Other locked chapters reuse the "townLock" child or create one from the
	/// prefab. An unlocked chapter destroys the lock unless fromUnlock is set. It also shows
	/// "process / milestone", for example "3 / 10", and reads info.resources[0] and [1], so that
	/// list needs at least two entries.
	/// </summary>
	public void reset(ChapterInfo info, bool fromUnlock = false) {
		this.info = info;
		Text townName = transform.FindChild ("townName").GetComponent<Text> ();
		townName.text = info.townName;
		if (info.isLock) {
			resetChildsVisible(false);
			if (info.chapterId != 1) {
				if (null != transform.FindChild ("townLock")) {
					transform.FindChild ("townLock").GetComponent<TownLock> ().resetResources (info.unLockNeededResources);
				} else {
					GameObject townLock = Tools.createPrefab ("NewUI/TownLock", "townLock", transform);
					if (null != townLock) {
						townLock.GetComponent<TownLock> ().resetResources (info.unLockNeededResources);
					}
				}
			} else {
				return;
			}
		} else {
			if (!fromUnlock && null != transform.FindChild ("townLock")) {
				Destroy (transform.FindChild ("townLock").gameObject);
			}
			resetChildsVisible(true);
			Text events = transform.FindChild ("eventObtains").GetComponent<Text> ();
			events.text = string.Format ("{0} / {1}", info.process, info.milestone);
			Transform resourceBar = transform.FindChild("resourceBar");
			RawImage value1 = resourceBar.FindChild("icon-1").FindChild("value").GetComponent<RawImage>();
			RawImage value2 = resourceBar.FindChild("icon-2").FindChild("value").GetComponent<RawImage>();
			
			value1.texture = Resources.Load (info.resources[0].iconName(), typeof(Texture2D)) as Texture2D;
			value1.SetNativeSize ();
			value1.transform.localScale = new Vector3 (0.8f, 0.8f, 1f);
			
			value2.texture = Resources.Load (info.resources[1].iconName(), typeof(Texture2D)) as Texture2D;
			value2.SetNativeSize ();
			value2.transform.localScale = new Vector3 (0.8f, 0.8f, 1f);
		}
		Image weather = transform.FindChild("weatherIcon").GetComponent<Image>();
		weather.sprite = Tools.loadSprite("UI/PVE/ui_pve", info.weatherIcon);
		weather.SetNativeSize();

		Image flag = transform.FindChild("flagIcon").GetComponent<Image> ();
		flag.sprite = Tools.loadSprite ("UI/PVE/ui_pve", info.countryIcon);
		flag.SetNativeSize ();

		Transform icon = transform.FindChild ("townIcon");
		// Chapters up to 6 use the "pve_city_1_6" atlas and later ones use "pve_city_7_9"; for
		// example, chapter 7 uses the second.
		string dir = info.chapterId <= 6 ? "pve_city_1_6" : "pve_city_7_9";
		if (!string.IsNullOrEmpty(dir)) {
			icon.GetComponent<Image> ().sprite = Tools.loadSprite ("UI/PVE/" + dir, info.townIcon + ".png");
		}
	}
	
	/// <summary>
	/// Only dirty info is applied, and its flag is cleared. If the current info was locked, the
	/// panel is fully rebuilt through reset, which may remove the lock. Otherwise only the progress
	/// text changes. The old info is read here, so reset must have run first.
	/// </summary>
	public void updateChaterInfo(ChapterInfo newInfo) {
		if (!newInfo.isDirty) {
			return;
		}
		
		bool wasLock = info.isLock;
		newInfo.isDirty = false;
		if (wasLock) {
			reset (newInfo);
		} else {
			info = newInfo;
			Text events = transform.FindChild ("eventObtains").GetComponent<Text> ();
			events.text = string.Format ("{0} / {1}", info.process, info.milestone);
		}
	}
	
	/// <summary>
	/// Rebuilds only when the team is flagged dirty or the layer is empty. DetachChildren unparents
	/// whatever is still attached, so addMember's name check cannot match old icons.
	/// </summary>
	public void loadTeamMembers() {
		if(info == null || info.isLock) {
			return;
		}
		
		if (info.teamMemebersAreDirty || teamLayer.childCount <= 0) {
			info.teamMemebersAreDirty = false;
			teamLayer.gameObject.removeAllChild();
			teamLayer.DetachChildren();
			List<Explorer> team = Director.Instance.Center.actor.team.teamMembers;
			for (int i = 0; i < team.Count; ++i) {
				addMember(team[i]);
			}
		}
	}
	
	/// <summary>
	/// A member with no icon is ignored.
	/// </summary>
	public void removeMember(int classId) {
		string name = "icon-" + classId;
		if (null != teamLayer.FindChild (name)) {
			Destroy (teamLayer.FindChild (name).gameObject);
		}
	}
	
	/// <summary>
	/// A null role, or one whose icon already exists, is ignored. New icons are shown at 0.7 scale.
	/// </summary>
	public void addMember(Explorer role) {
		if (null == role) {
			return;
		}
		
		string name = "icon-" + role.classId;
		if (null != teamLayer.FindChild (name)) {
			return;
		}
		MaterialsCell icon = MaterialsCell.create (null);
		icon.gameObject.name = name;
		icon.transform.SetParent (teamLayer);
		icon.transform.localScale = new Vector3 (0.7f, 0.7f, 1f);
		icon.reset (role.iconName(), -1, true);
	}
}
