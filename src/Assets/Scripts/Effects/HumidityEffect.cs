/*
 * Changes the look of an explorer's treasure box by its damp level. The treasure type and
 * durability from the context pick an icon and a status suffix, which are passed to the box.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 受潮的箱子--宝物变质效果
/// </summary>
public class HumidityEffect : Effect {
	public HumidityEffect() { }
	public override void executeEffect(IElement e, ArrayList context ) {
		Player target = (Player)e;
		int col = target.seatID * 10 + Extension.toInt(context[0]); 
		Explorer role = target.getExplorerByPosition(col);
		// Returns quietly when the slot is empty or holds no box.
		if (null == role || !role.hasTreasureBox()) {
			return;
		}
		BattleSceneController controller = getBattleSceneController();
		GameObject targetBoxNode = controller.treasureBoxOfExplorer(role);
		if (null == targetBoxNode) {
			debugErrorInfo("not found the box (role's position)", role.position);
			return;
		}
		int treasureType = Extension.toInt(context[1]); // 1:食品 其他:衣物
		int durability = Extension.toInt(context[2]); // 耐久值
		string icon = treasureType==1?"tx_chaoshi":"ty_xzganzao";
		string status = "_0";

		// A durability of 55 gives the suffix "_02" and one above 70 gives "_03", while one below
		// 10 clears both the icon and the status.
		if (durability < 10) {
			icon = null;
			status = null;
		} else if (durability <= 40) {
			status += "1";
		} else if (durability <= 70) {
			status += "2";
		} else {
			status += "3";
		}
		targetBoxNode.GetComponent<TreasureBox>().staticStatusChanged(icon, status);
	}
}
