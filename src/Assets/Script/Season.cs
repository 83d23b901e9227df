/*
 * Drives the season and day/night state of every PartNode found under this object from the device
 * clock. Start collects the child nodes once and schedules check every 60 seconds. On its first
 * run check applies the season and day or night without the animated flag; afterwards it forwards
 * only values that differ from the last applied ones. After stop, later checks return at once and
 * pending change callbacks do nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Season : MonoBehaviour {
	
	public enum STATE {
		NONE = 0,
		ON_SEASON_CHANGE,
		ON_DAY_OR_NIGHT_CHANGE,
		STOP,
		IN_NIGHT,
	}
	[HideInInspector] public PartNode.TYPE currentSeason;
	[HideInInspector] public PartNode.TYPE dayOrNight;

	[HideInInspector] public PartNode.TYPE nextSeason;
	[HideInInspector] public PartNode.TYPE nextDayOrNight;

	private List<PartNode> children;

	private STATE state = STATE.NONE;

	/// <summary>
	/// Used only to hold the day window: hours 8 through 17 count as day, and every other hour
	/// counts as night.
	/// </summary>
	private static RangeAttribute thePointOfDay = new RangeAttribute(8, 18);

	private void Start () {
		state = STATE.NONE;
		children = new List<PartNode>(gameObject.GetComponentsInChildren<PartNode>());

		InvokeRepeating ("check", 0.3f, 60f);
	}

	public void check() {
		if (state == STATE.STOP) {
			return;
		}
		string[] seasons = { "winter", "spring", "summer", "autumn" };
		// Month % 12 / 3 maps December, January and February to 0 (winter), March to May to 1,
		// June to August to 2 and September to November to 3. The name is then upper-cased and
		// parsed into PartNode.TYPE.
		nextSeason = transType (seasons[DateTime.Now.Month % 12 / 3]);
		nextDayOrNight = isInNight ? PartNode.TYPE.NIGHT : PartNode.TYPE.DAY;
		if (state == STATE.NONE) {
			onInitSeason (nextSeason);
			onInitDayOrNight (nextDayOrNight);
		} else {
			if (nextSeason != currentSeason) {
				onChangedSeason (nextSeason);
			}
			if (nextDayOrNight != dayOrNight) {
				onChangedDayOrNight (nextDayOrNight);
			}
		}
		currentSeason = nextSeason;
		dayOrNight = nextDayOrNight;
		// Leaving NONE here is what moves later calls from the init path to the change path.
		state = PartNode.TYPE.NIGHT == dayOrNight ? STATE.IN_NIGHT : STATE.ON_DAY_OR_NIGHT_CHANGE;
	}

	private PartNode.TYPE transType (string type) {
		return (PartNode.TYPE)Enum.Parse (typeof(PartNode.TYPE), type.ToUpper ());
	}

	public void stop() {
		state = STATE.STOP;
	}

	private Actor getActor() {
		return Director.Instance.Center.actor;
	}

	private void onChangedSeason(PartNode.TYPE type, IDelegate.callback_0 finished = null) {
		if (state == STATE.STOP)
			return;
		
		// total counts down once per node completion, and finished runs after all nodes have
		// reported; it is skipped if the controller was stopped in the meantime.
		int total = children.Count;
		foreach (PartNode node in this.children) {
			node.onChangedSeason (type, true, delegate() {
				if (state != STATE.STOP && finished != null) {
					total--;
					if (total <= 0) {
						finished();
					}
				}
			});
		}
	}

	public bool isInNight {
		get {
			int hour = DateTime.Now.Hour;

			return hour < thePointOfDay.min || hour >= thePointOfDay.max;
		}
	}

	private void onInitSeason(PartNode.TYPE type) {
		foreach (PartNode node in this.children) {
			node.onChangedSeason (type, false, null);
		}
	}

	private void onInitDayOrNight(PartNode.TYPE type) {
		foreach (PartNode node in this.children) {
			node.onChangedDayOrNight (type, false, null);
		}
	}

	private void onChangedDayOrNight(PartNode.TYPE type, IDelegate.callback_0 finished = null) {
		if (state == STATE.STOP)
			return;

		int total = children.Count;
		foreach (PartNode node in this.children) {
			node.onChangedDayOrNight (type, true, delegate() {
				if (state != STATE.STOP && finished != null) {
					total--;
					if (total <= 0) {
						finished();
					}
				}
			});
		}
	}
}
