/*
 * Shows the invoker's card and cures sunstroke on the explorer at seat context[0], slot
 * context[1], returning it to NORMAL and recovering its sprite.
 */
using UnityEngine;
using System.Collections;
public class IceCubeEffect : WindBreakerEffect{
	public IceCubeEffect () {
	}
	public override void executeEffect (IElement e, ArrayList context) {
		Player player = e as Player;

		BattleSceneController controller = getBattleSceneController();
		Item cardItem = getBattleMgr().findTheNeedCardItem(player.seatID, cardIdByEffect());
		this.showCard(cardItem, controller.canvas.transform, false);

		Player targetPlayer = getBattleMgr().getPlayerBySeatID (Extension.toInt(context[0]));
		int col = targetPlayer.seatID * 10 + Extension.toInt(context[1]); 
		Explorer role = targetPlayer.getExplorerByPosition(col);

		// Other statuses are left as they are, but the sprite still recovers from sunstroke.
		if (role.status == Explorer.STATUS.SUNSTROKE) {
			role.status = Explorer.STATUS.NORMAL;
		}

		GameObject explorerSprite = controller.explorerSprite(role);
		ExplorerSprite exNode = explorerSprite.GetComponent<ExplorerSprite>();
		exNode.recoverFromSunstroke();

	}

}
