/*
 * Plays a bomb card against one of a player's opened treasure boxes, then updates the bust point
 * and score. context[0] is the slot, [1] the bust point, [2] the invoker's seat and [3] the score.
 * If no opened box is found, the card is destroyed and nothing else is updated.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class BombEffect : KeyEffect {

	public BombEffect()
	{
	}

	/// <summary>
	/// Reads the invoker seat from the effect context's userInfo rather than from the ArrayList
	/// passed to executeEffect.
	/// </summary>
	public override int seatIDAsKey(EffectContext context)
	{
		int invokerSeatId = Extension.toInt (context.userInfo [2]);
		return invokerSeatId;
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		var position = target.seatID * 10 + Extension.toInt(context[0]);
		var role = target.getExplorerByPosition(position);
		var controller = getBattleSceneController ();
		var invokerSeatId = Extension.toInt (context[2]);
		var actorCard = getBattleMgr().findTheNeedCardItem(invokerSeatId, cardIdByEffect(TYPE.NONE));
		// box did not explode card want to display front to game player
		TreasureBoxInfo info = role.treasureBoxDidOpen ();
		if (null == info) {
			debugErrorInfo ("not found the treasure box,(the card's id,role's position)", actorCard.cardItem.iD, role.position);
			// destory card
			actorCard.destory();
			return;
		}
		showCard (actorCard, controller.canvas.transform, false);
		GameObject boxNode = controller.treasureBoxByInfo(info);
		if(null != boxNode) {

			SpriteAnimation movedBomb = SpriteAnimation.create("ywd_danxin", "Animations/SmokeBomb/", 0.041666668f);
			movedBomb.setParent(controller.canvas.transform);
			movedBomb.position = actorCard.position;
			movedBomb.finishedToRemoved = true;
			// The box explodes in the smoke animation's callback, while the smoke flies and spins
			// toward the box for 0.33s.
			movedBomb.play(delegate () {

					boxNode.GetComponent<TreasureBox>().exploding("tx_baozha");
				});
			var move = new Move(0.33f, boxNode.transform.position);
			var rotate = new Rotate(0.33f, new Vector3(0f, 0, 360f));
			movedBomb.gameObject.runAction(new Spawn(move, rotate));
		}

		// update bust point
		controller.updateBustPoint(Extension.toInt(context[1]), target.seatID, 0);

		// update score
		controller.updateScore(Extension.toInt(context[3]), Extension.toInt(context[2]) == getActor().seatID);
	}

}
