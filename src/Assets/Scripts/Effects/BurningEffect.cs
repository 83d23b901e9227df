/*
 * Starts the burning animation on the box sprite of the explorer at slot context[0]; a missing
 * sprite is logged with the box id and position code.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;


public class BurningEffect : Effect {

	public BurningEffect()
	{

	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		int pos = target.seatID * 10 + Extension.toInt(context[0]);
		Explorer role = target.getExplorerByPosition (pos);

		var controller = getBattleSceneController ();
		GameObject boxNode = controller.treasureBoxOfExplorer (role);
		if (null != boxNode) {
			boxNode.GetComponent<TreasureBox>().burning();
		} else {
			debugErrorInfo ("not found the box's sprite,(boxid,explorerIndex)", role.currentBox.boxId, pos);
		}

	}

}
