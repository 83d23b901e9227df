/*
 * Marks an explorer's opened treasure box as burned; context[0] is the slot and context[1] the new
 * bust point.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class BurnedEffect : Effect {

	public BurnedEffect()
	{
		
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		int pos = target.seatID * 10 + Extension.toInt(context [0]);
		Explorer role = target.getExplorerByPosition (pos);

		var controller = getBattleSceneController ();
		// update bust point
		controller.updateBustPoint (Extension.toInt (context [1]), target.seatID, 0);
		
		// update box state
		TreasureBoxInfo box = role.treasureBoxDidOpen ();
		// The bust point has already been updated even when no box is found.
		if (null == box) {
			debugErrorInfo ("not found the box and the role's position", role.position);
			return;
		}
		GameObject boxNode = controller.treasureBoxByInfo (box);
		if (null != boxNode) {
			boxNode.GetComponent<TreasureBox> ().burned ();
		} else {
			debugErrorInfo ("not found the box's sprite,(boxid,explorerIndex)", box.boxId, pos);
		}
	}

}
