/*
 * Removes the treasure box of the explorer at slot context[0] and sets the target's bust point to
 * context[1].
 */
using UnityEngine;
using System.Collections;


public class BuryEffect : Effect {

	public BuryEffect()
	{

	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		int position = target.seatID * 10 + Extension.toInt (context [0]);
		var role = target.getExplorerByPosition (position);
		var controller = getBattleSceneController ();
		removeTreasureBox (role, controller);
		controller.updateBustPoint (Extension.toInt (context[1]), target.seatID, 0);
	}

}
