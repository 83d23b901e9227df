/*
 * Shows the card for e's seat and puts a nail image at the right-top of the target explorer's
 * treasure box; the target is seat context[1], slot context[2]. context[0] chooses the target. For
 * NAIL_BOX the nail moves in 0.1 to the right-to-centre point, then the box's water film stops and
 * a burst animation plays where stopWaterfilmEffect points. Otherwise the explorer sprite's water
 * film stops and the nail is removed at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NailEffect : KeyEffect
{
    /// <summary>
    /// Values are cast from context[0], so 0 is NAIL_EXPLOROR and 1 is NAIL_BOX, and the order must
    /// match the sender.
    /// </summary>
    public enum TARGET
    {
        NAIL_EXPLOROR,
        NAIL_BOX
    }
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;

        BattleSceneController controller = getBattleSceneController();

        NailEffect.TARGET target = (NailEffect.TARGET)context[0].toInt();
        Item card = getBattleMgr().findTheNeedCardItem(player.seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        Player targetPlayer = getBattleMgr().getPlayerBySeatID(context[1].toInt());
        int position = targetPlayer.seatID * 10 + context[2].toInt();
        Explorer role = targetPlayer.getExplorerByPosition(position);

        GameObject node = new GameObject("nailNode");
        node.transform.SetParent(controller.canvas.transform);
        RawImage nailImage = node.AddComponent<RawImage>();
        nailImage.texture = Resources.Load("Animations/Nail/dz_dz", typeof(Texture2D)) as Texture2D;
        node.transform.position = offsetOfTreasureBox(role, Effect.DIRECTION.RIGHT_TOP);
        // The nail is placed before this branch, so the explorer case also creates and positions
        // it before destroying it.
        if(NailEffect.TARGET.NAIL_BOX == target)
        {
            Move move = new Move(0.1f, offsetOfTreasureBox(role, Effect.DIRECTION.RIGHT_TO_CENTER));
            CallFunc callback = new CallFunc(delegate
            {
                GameObject boxNode = controller.treasureBoxOfExplorer(role);
                if(null != boxNode)
                {
                    Vector3 nailDest = boxNode.GetComponent<TreasureBox>().stopWaterfilmEffect();
                    SpriteAnimation nailEffect = SpriteAnimation.create("dz_paobao", "Animations/Nail/");
                    nailEffect.setParent(controller.canvas.transform);
                    nailEffect.position = nailDest;
                    nailEffect.finishedToRemoved = true;
                    nailEffect.play();
                }
                // The nail is destroyed whether or not a box node was found.
                GameObject.Destroy(node);
            });
            node.runAction(new Sequence(move, callback));
        }
        else
        {
            // For the explorer target no move or burst plays.
            controller.explorerSprite(role).GetComponent<ExplorerSprite>().stopWaterfilmEffect();
            GameObject.Destroy(node);
        }
    }
}
