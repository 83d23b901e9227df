/*
 * Wakes a stunned explorer. e is the invoking player whose played card is shown, context[0] is the
 * target seat and context[1] the slot. The status changes from STUN to NORMAL at once, before any
 * animation, and other statuses stay as they are. The animation is parented to the explorer's
 * sprite.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class CardiotonicEffect : WindBreakerEffect {

	public CardiotonicEffect()
	{
	
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var invoker = e as Player;
		var controller = getBattleSceneController ();
		var actorCard = getBattleMgr ().findTheNeedCardItem (invoker.seatID, cardIdByEffect (TYPE.NONE));
		showCard (actorCard, controller.canvas.transform, false);

		var target = getBattleMgr ().getPlayerBySeatID (Extension.toInt (context [0]));
		int pos = target.seatID * 10 + Extension.toInt(context[1]);
		var role = target.getExplorerByPosition (pos);

		if (role.status == Explorer.STATUS.STUN) {
			role.status = Explorer.STATUS.NORMAL;
		}
		var spriteTarget = controller.explorerSprite (role).GetComponent<ExplorerSprite>();
		var effectAniamte = SpriteAnimation.create ("jx_dazheng", "Animations/Cardiotonic/", 0.041666668f);
		effectAniamte.setParent (spriteTarget.transform);
		effectAniamte.finishedToRemoved = true;
		effectAniamte.play (delegate(int frameIndex) {
			// At frame 4 the effect moves 30 units left and turns -45 degrees over 0.08s; at frame
			// 6 the sprite recovers from dizziness.
			if(frameIndex == 4) {
				var newPosition = effectAniamte.localPosition - new Vector3(30f, 0f, 0f);
				var move = new Move(0.08f, newPosition, true);
				var rotate = new Rotate(0.08f, new Vector3(0f, 0f, -45f), true);
				var spawn = new Spawn(move, rotate);
				effectAniamte.gameObject.runAction(spawn);
			} else if(frameIndex == 6) {
				spriteTarget.recoverFromDizzy(true);
			}
		});

		// make sure the effect's position and scale and rotation
		effectAniamte.addInitFinishedCallback (delegate {
			// Runs after init: the sprite's world position is turned into its own local space, and
			// the effect is placed 80 right and 50 up from it.
			Vector3 pos1 = spriteTarget.transform.InverseTransformPoint (spriteTarget.position);
			effectAniamte.localPosition = pos1 + new Vector3 (80f, 50f, 0f);
		});
		
	}

}
