/*
 * Plays the blind and unblind effects on a player. Blinding shows the played card and flies a
 * smoke animation from it to the target's panel. At a set frame of the follow-up animation, it
 * marks the actor's roles as blinded and blinds their treasure boxes and the bust-point number.
 * Unblinding clears the flags at once, gives boxes new ids from the context and shows the point
 * limit again. Blind calls nextEffect right after scheduling its animation, so later effects do
 * not wait for it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PELVABEX;

public class BlindEffect : Effect {

	public BlindEffect()
	{
		
	}

	/// <summary>
	/// The box sprite is toggled only for roles that hold a box and whose sprite is found.
	/// </summary>
	private void handleTreasureBox(Explorer role, bool isBlind, BattleSceneController controller)
	{
		if (null == role || !role.hasTreasureBox()) {
			return;
		}
		GameObject boxNode = controller.treasureBoxOfExplorer (role);
		if (null != boxNode) {
			if (isBlind) {
				boxNode.GetComponent<TreasureBox> ().blind ();
			} else {
				boxNode.GetComponent<TreasureBox> ().unblind ();
			}
		}
	}

	private void handleStatus(Player target, ArrayList context)
	{
	}

	private void blind(IElement e, ArrayList context)
	{
		var target = e as Player;
		var controller = getBattleSceneController ();
		// The card the invoker played for this effect; its position is where the smoke starts.
		var actorCard = getBattleMgr ().findTheNeedCardItem (effectContext.invokerSeatID, this.cardIdByEffect (TYPE.NONE));
		showCard (actorCard, controller.canvas.transform, false);

		var movedBomb = SpriteAnimation.create ("ywd_danxin", "Animations/SmokeBomb/", 0.041666668f);
		movedBomb.setParent (controller.canvas.transform);
		movedBomb.position = actorCard.position;
		movedBomb.play ();

		// The smoke flies to the owner's or the enemy's embattle panel, depending on whether the
		// target is the actor.
		string name = target.isActor () ? "embattleOwner" : "embattleEnemy";
		GameObject panel = controller.explorersPanel.transform.FindChild (name).gameObject;
		var move = new Move (0.3f, panel.transform.position);
		var rotate = new Rotate (0.3f, new Vector3 (0, 0, 360f));
		var callFunc = new CallFunc (delegate {
			movedBomb.destroy();

			var effect = SpriteAnimation.create("ywd_dayan", "Animations/SmokeBomb/", 0.041666668f);
			effect.setParent(controller.canvas.transform);
			effect.position = panel.transform.position;
			effect.finishedToRemoved = true;
			effect.play(frameIndex => {
					// Blinding is applied at frame 7 of the second animation, not when the
					// sequence is scheduled; non-actor targets only go through handleStatus.
					if (frameIndex == 7) {
					if (!target.isActor()) {
						handleStatus(target, context);
					} else {
						foreach (var role in target.roles) {
							// Roles that are already blinded are skipped, so their box is not
							// blinded again.
							if (!role.isBlinded) {
								role.isBlinded = true;
								handleTreasureBox(role, true, controller);
							}
						}

						GameObject bustGraph = controller.canvas.transform.FindChild("BustPoint").gameObject;
						GameObject bustPointOwner = bustGraph.transform.FindChild("BustPointOwner").gameObject;
						NumberSprite sprite = bustPointOwner.GetComponent<NumberSprite>();
						sprite.blind();
					}
						} 
					});
			
			});
		// Move and rotate run together for 0.3s, then the callback swaps in the second animation.
		var sequence = new Sequence (new Spawn (move, rotate), callFunc);
		movedBomb.gameObject.runAction (sequence);
		// start next effect execution
		nextEffect();

	}

	/// <summary>
	/// context[0] is the point limit and context[1] maps slot numbers to new box ids; non-actor
	/// targets skip all of this.
	/// </summary>
	private void unblind(IElement e, ArrayList context)
	{
		var target = e as Player;
		var controller = getBattleSceneController ();
		if (!target.isActor ()) {
			handleStatus (target, context);
			nextEffect ();
			return;
		}
		foreach (var role in target.roles) {
			role.isBlinded = false;
			handleTreasureBox (role, false, controller);
		}
		var dict = context [1] as Dictionary<int, string>;
		foreach (var key in dict.Keys) {
			// Seat and slot are combined into one position code: seat 2, slot 3 gives 23.
			int position = target.seatID * 10 + key;
			var role = target.getExplorerByPosition (position);
			var box = role.updateTreasureBoxId (dict [key]);
			if (null != box) {
				GameObject boxObject = controller.treasureBoxByInfo (box);
				if (null != boxObject) {
					// The box sprite takes the box's serial number as its name and shows the box's
					// poker number.
					boxObject.name = box.serialNo;
					boxObject.GetComponent<TreasureBox> ().updatePoker (box.pokerNumber);
				}
			}
		}

		// update bustPoint
		GameObject bustGraph = controller.canvas.transform.FindChild("BustPoint").gameObject;
		GameObject bustPointOwner = bustGraph.transform.FindChild("BustPointOwner").gameObject;
		NumberSprite spr = bustPointOwner.GetComponent<NumberSprite>();
		spr.unblind();

		int pointLimit = Extension.toInt(context[0]);
		// Pads to two digits: 7 becomes "07", 12 stays "12".
		string limit = pointLimit < 10 ? "0" + pointLimit.ToString() : pointLimit.ToString();
		spr.updateNumber(limit);

		nextEffect();
	}

	/// <summary>
	/// Any type other than BLIND runs unblind.
	/// </summary>
	public override void executeEffect(IElement e, ArrayList context)
	{
		if (type == TYPE.BLIND) {
			this.blind (e, context);
		} else {
			unblind (e, context);
		}
	}

}
