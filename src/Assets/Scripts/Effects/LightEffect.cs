/*
 * Shows the torch card held by e's seat, then sets burning the treasure box of the explorer chosen
 * by seat context[0] and slot context[1].
 */
using System.Collections;
using UnityEngine;

public class LightEffect : Effect
{
    /// <summary>
    /// The passed type is ignored, so the base lookup always gets TORCH.
    /// </summary>
    public override int cardIdByEffect(TYPE type = TYPE.NONE)
    {
        return base.cardIdByEffect(TYPE.TORCH);
    }
    public override void executeEffect(IElement e, ArrayList context)
    {
        Battle battle = getBattleMgr();
        Player player = battle.getPlayerBySeatID(context[0].toInt());
        int position = player.seatID * 10 + context[1].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        // The card comes from e's seat, while the target explorer may belong to another seat.
        Item card = getBattleMgr().findTheNeedCardItem((e as Player).seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        GameObject boxNode = controller.treasureBoxOfExplorer(role);
        // Without a box node the card has still been shown, but nothing burns.
        if (null == boxNode)
            return;
        boxNode.GetComponent<TreasureBox>().burning();
    }
}
