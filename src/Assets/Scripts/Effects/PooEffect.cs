/*
 * Shows the card for e's seat, then plays a sound and a 1.5-scale animation on the treasure box of
 * the explorer at seat context[0], slot context[1]. If that explorer has no box node, the card is
 * shown but no sound or animation plays.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class PooEffect : KeyEffect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Battle battleMgr = getBattleMgr();
        Player player = battleMgr.getPlayerBySeatID(context[0].toInt());
        int position = player.seatID * 10 + context[1].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        // The card seat is e's, while the target seat from context[0] may differ.
        Item card = getBattleMgr().findTheNeedCardItem((e as Player).seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        GameObject boxNode = controller.treasureBoxOfExplorer(role);
        if (null == boxNode)
            return;

        SoundManager.instance.playSound(AppConfig.SOUND_POO);
        SpriteAnimation spriteAnimation = SpriteAnimation.create("tx_bianbian", "Animations/TreasureBox/");
        spriteAnimation.setParent(boxNode.transform);
        spriteAnimation.localScale = new Vector3(1.5f, 1.5f, 1);
        spriteAnimation.play();
    }
}
