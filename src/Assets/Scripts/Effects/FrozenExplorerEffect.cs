/*
 * Freezes one explorer of the target player, picked by its slot in context[0], and thaws it after
 * context[1] milliseconds; no card or animation is shown.
 */
using System.Collections;
using UnityEngine;
using PELVABEX;

/// <summary>
/// 冻结探险者效果
/// </summary>
public class FrozenExplorerEffect : Effect{
	public FrozenExplorerEffect() { }

	public override void executeEffect (IElement e, ArrayList context) {

		Player target = (Player)e;
		// The position key is seatID*10 plus the slot, so seat 1, slot 2 gives 12.
		int col = target.seatID * 10 + Extension.toInt(context[0]); 
		Explorer role = target.getExplorerByPosition(col);
		BattleSceneController controller = getBattleSceneController();

		role.status = Explorer.STATUS.FROZEN;

		float duration = Extension.toFloat(context[1])/1000.0f;

		GameObject node = controller.explorerSprite(role);
		ExplorerSprite sprite = node.GetComponent<ExplorerSprite> ();
		sprite.frozen ();


		new PELVABEX.Timer(duration, () => {
			if (role.status == Explorer.STATUS.FROZEN) 
			{
				role.status = Explorer.STATUS.NORMAL;	
			}
			controller.explorerSprite(role).GetComponent<ExplorerSprite>().unFrozen();
		}).start();

	}
}
