/*
 * Plays a blow-away animation at the centre of the treasure box of one explorer of the player
 * passed in. On frame 3 it marks the box opened and makes it fly away. If treasureBoxDidOpen
 * returns null an error is logged, and the animation still finishes.
 */
using System.Collections;
using UnityEngine;

public class ScrapingFlyEffect : Effect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();

        SpriteAnimation blowAwayEffect = SpriteAnimation.create("tf_chuizou", "Animations/Typhoon/");
        blowAwayEffect.setParent(controller.canvas.transform);
        blowAwayEffect.position = offsetOfTreasureBox(role, Effect.DIRECTION.CENTER);
        blowAwayEffect.finishedToRemoved = true;
        blowAwayEffect.play(delegate(int frameIndex) 
        {            
            if (frameIndex == 3)
            {
                // The box is marked opened only when frame 3 is reached, not when the effect
                // starts.
                TreasureBoxInfo boxInfo = role.treasureBoxDidOpen();
                if (null == boxInfo)
                {
                    debugErrorInfo("not found the treasure box,(role's position)", role.position);
                    return;
                }

                GameObject boxNode = controller.treasureBoxByInfo(boxInfo);
                if (null != boxNode)
                    boxNode.GetComponent<TreasureBox>().flyAway();
            }
        });

        // The bust point from context[1] is updated right after play starts, so before frame 3.
        controller.updateBustPoint(context[1].toInt(), player.seatID);
    }
}
