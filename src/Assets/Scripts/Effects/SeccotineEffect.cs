/*
 * Shows the card for e's seat, then plays a glue animation under the embattle of the target seat,
 * next to the explorer's treasure box. The target is seat context[0], slot context[1]. When the
 * animation ends the box gets glueEffect. If the explorer has no box node only the card is shown.
 * The glue is placed in its init callback, since the offset needs its size.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class SeccotineEffect : WindBreakerEffect
{
    public override  void executeEffect(IElement e, ArrayList context)
    {
        Player player = getBattleMgr().getPlayerBySeatID(context[0].toInt());
        int position = player.seatID * 10 + context[1].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        Item card = getBattleMgr().findTheNeedCardItem((e as Player).seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        Embattle embattle = controller.findEmbattleBySeatId(player.seatID);
        GameObject boxNode = controller.treasureBoxOfExplorer(role);
        if (null == boxNode)
            return;

        // The box size is read once, before the animation starts.
        Vector2 boxSize = boxNode.GetComponent<RectTransform>().sizeDelta;

        SpriteAnimation glue = SpriteAnimation.create("qlj_jiaoshui", "Animations/Seccotine/");
        glue.setParent(embattle.gameObject.transform);
        glue.flipX = player.isActor();
        glue.addInitFinishedCallback(delegate{
            int dir = glue.flipX ? -1 : 1;
            Vector3 offset = boxNode.transform.localPosition + new Vector3(0, glue.size.y * 0.5f);
            // Example: box width 80 and glue width 40 give (80 + 40) * 0.5 = 60 units. The glue
            // goes left when flipped, which happens for the actor.
            offset += new Vector3(dir*(boxSize.x+glue.size.x)*0.5f, 0);
            glue.position = embattle.transform.TransformPoint(offset);
        });
        glue.finishedToRemoved = true;
        glue.play(delegate()
        {
            boxNode.GetComponent<TreasureBox>().glueEffect();
        });
    }
}
