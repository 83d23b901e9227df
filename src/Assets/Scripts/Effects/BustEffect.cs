/*
 * Handles a player going bust (type BUST) or recovering from it. Going bust updates the score and
 * places a per-seat Mark prefab on the Canvas with a round timer. It opens the box of the role at
 * the given slot and updates box times for the other box holders. Recovery updates the bust point
 * and destroys that seat's mark.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

using UnityEngine.UI;

public class BustEffect : Effect {

	public BustEffect()
	{

	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		var controller = getBattleSceneController ();
		var backPanel = GameObject.Find ("Canvas");
		if (type == TYPE.BUST) {
			bool isActor = target.seatID == getActor ().seatID;
			// update score
			controller.updateScore ((int)context [2], isActor);
			// update mark
			var mark = Tools.createPrefab ("Mark", "InBattlePanel" + target.seatID, backPanel.transform);
			
			float scaler = Director.Instance.scaler;
			Rect rect = mark.GetComponent<RectTransform> ().rect;
			// The mark is offset by half its size and raised 200 units, each divided by scaler; an
			// enemy's mark sits one mark height plus another 200 units higher.
			mark.transform.position = new Vector3 (rect.width * 0.5f / scaler, rect.height * 0.5f / scaler + 200f / scaler);

			if (!isActor) {
				mark.transform.position += new Vector3 (0f, rect.height / Director.Instance.scaler + 200f/scaler);
			}

			// context[0] is in milliseconds and integer division drops the remainder: 4500 becomes
			// 4.
			int seconds = (int)context [0] / 1000;
			var timerObj = mark.transform.FindChild ("RoundTimer").gameObject;
			var timer = timerObj.GetComponent<RoundTimer> ();
			timer.start (seconds);
			var labelComponent = mark.transform.FindChild ("Text").gameObject.GetComponent<Text> ();
			labelComponent.text = "爆掉";

			int position = target.seatID * 10 + (int)context [1];
			foreach (var role in target.roles) {
				if (null == role || !role.hasTreasureBox ()) {
					continue;
				}
				// The role at the bust position has its box opened; every other box holder has its
				// box time set to the same seconds.
				if (role.position == position) {
					role.treasureBoxDidOpen ();
				} else {
					controller.updateTreasureBoxTime(role, seconds);
				}
			}

		} else {
			// update bust point
			controller.updateBustPoint ((int)context [0], target.seatID, 0);
			// remove mark
			Transform mark = backPanel.transform.FindChild ("InBattlePanel" + target.seatID);
			if (mark != null) {
				GameObject.Destroy (mark.gameObject);
			}
		}
	}

}
