/*
 * Strikes the opened treasure box of one explorer of the player passed in with a lightning
 * animation, then explodes the box when the animation ends. If treasureBoxDidOpen returns null an
 * error is logged and nothing is shown. If no node matches the box info, the method also stops.
 */
using System.Collections;
using UnityEngine;

public class LightningHitBoxEffect : Effect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        // The returned info identifies the box node through treasureBoxByInfo below.
        TreasureBoxInfo boxInfo = role.treasureBoxDidOpen();
        if (null == boxInfo)
        {
            debugErrorInfo("not found the treasure box,(role's position)", role.position);
            return;
        }

        GameObject boxNode = controller.treasureBoxByInfo(boxInfo);
        if (null == boxNode)
            return;

        SpriteAnimation effect = SpriteAnimation.create("blz_dalei1", "Animations/CurseWeather/");
        effect.setParent(boxNode.transform);
        effect.finishedToRemoved = true;
        // The explosion runs in the play-finished callback. The init callback below raises the
        // animation by half its own height above the box's local origin, once its size is known.
        effect.play(delegate()
        {
            boxNode.GetComponent<TreasureBox>().exploding("tx_jibao");
        });
        effect.addInitFinishedCallback(delegate
        {
            effect.localPosition = new Vector3(0, effect.size.y * 0.5f);
        });
    }
}
