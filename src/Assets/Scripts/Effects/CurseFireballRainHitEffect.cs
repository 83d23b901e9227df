/*
 * Destroys the treasure box of the explorer at slot context[0], sets the bust point from
 * context[1] and shows a dialog line on that explorer's sprite.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class CurseFireballRainHitEffect : Effect {

	public CurseFireballRainHitEffect()
	{
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		int pos = target.seatID * 10 + Extension.toInt(context [0]);
		Explorer role = target.getExplorerByPosition (pos);

		var controller = getBattleSceneController ();
		removeTreasureBox (role, controller);
		// update bust point
		controller.updateBustPoint (Extension.toInt (context [1]), target.seatID, 0);
		var roleSprite = controller.explorerSprite (role).GetComponent<ExplorerSprite>();
		roleSprite.showDialog ("天啊！宝箱没了");
	}

}
