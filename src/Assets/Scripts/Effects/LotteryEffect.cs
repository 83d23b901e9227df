/*
 * Shows the card, updates the bust point and plays an animation at the target explorer's treasure
 * box. On frame 7 it plays a sound. When invokeByTreasureBox is set it then forwards an event
 * built from context to the controller; otherwise it opens the box itself. The two helpers below
 * pick the card seat and the target seat from the same flag.
 */
using System.Collections;
using UnityEngine;

public class LotteryEffect : KeyEffect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        BattleSceneController controller = getBattleSceneController();
        showTheCard(controller, e, context);

        int seatID;
        int slot;
        findTheSeatAndSlot(out seatID, out slot, e, context);

        Player player = getBattleMgr().getPlayerBySeatID(seatID);
        int position = seatID * 10 + slot;
        Explorer role = player.getExplorerByPosition(position);
        // The bust point comes from context[2] and is updated before the box check, so it changes
        // even when no box node exists.
        controller.updateBustPoint(context[2].toInt(), seatID);

        GameObject boxNode = controller.treasureBoxOfExplorer(role);
        if (null == boxNode)
            return;
 
        SpriteAnimation lotteryEffect = SpriteAnimation.create("tx_caidan", "Animations/Lottery/");
        lotteryEffect.setParent(boxNode.transform.parent);
        // The position is the box's right-top point shifted by (-20, -10), drawn at 1.5 scale.
        lotteryEffect.position = offsetOfTreasureBox(role, Effect.DIRECTION.RIGHT_TOP, new Vector3(-20, -10));
        lotteryEffect.localScale = new Vector3(1.5f, 1.5f, 1);
        lotteryEffect.finishedToRemoved = true;
        lotteryEffect.play(delegate(int frameIndex) 
        {
            if (frameIndex != 7)
                return;

            SoundManager.instance.playSound(AppConfig.SOUND_HIT_GOLDEN_EGG);
            if (invokeByTreasureBox)
            {
                // The event type is context[0]. userInfo holds e's seat followed by context[1]
                // onward, so context [5, 2, 30] gives userInfo [seat, 2, 30].
                Event e1 = new Event((Event.EVENT)context[0].toInt());
                e1.userInfo.Add((e as Player).seatID);
                e1.userInfo.AddRange(context.GetRange(1, context.Count-1));
                controller.eventHandle(e1);
            }
            else
            {
                // Here the box is marked opened through treasureBoxDidOpen before the open
                // animation plays.
                role.treasureBoxDidOpen();
                boxNode.GetComponent<TreasureBox>().playOpenEffectForLottery();
            }
        });
    }
    /// <summary>
    /// slot is context[1] in both cases. Only the seat differs: e's seat when invoked by a treasure
    /// box, and context[0] otherwise.
    /// </summary>
    void findTheSeatAndSlot(out int seatID, out int slot, IElement e, ArrayList context)
    {
        if (invokeByTreasureBox)
        {
            seatID = (e as Player).seatID;
            slot = context[1].toInt();
        }
        else
        {
            seatID = context[0].toInt();
            slot = context[1].toInt();
        }
    }
    /// <summary>
    /// The card is looked up under the invoking seat from effectContext when invoked by a treasure
    /// box, and under e's seat otherwise.
    /// </summary>
    void showTheCard(BattleSceneController controller, IElement e, ArrayList context)
    {
        Item card = null;
        if (invokeByTreasureBox)
            card = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
        else
            card = getBattleMgr().findTheNeedCardItem((e as Player).seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);
    }
}
