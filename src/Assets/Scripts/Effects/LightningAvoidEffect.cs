/*
 * Plays a one-shot animation on the child named "lightningRod" under the embattle of the player
 * passed in. LightningRodEffect creates that node, so if it is absent or already destroyed, the
 * method returns with no visual.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class LightningAvoidEffect : Effect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        Embattle embattle = controller.findEmbattleBySeatId(player.seatID);
        // The lookup is by exact name, which must match the name LightningRodEffect gives its
        // node.
        Transform lightningRodNode = embattle.gameObject.transform.FindChild("lightningRod");
        if (null == lightningRodNode)
            return;

        SpriteAnimation sprite = SpriteAnimation.create("blz_dizhen", "Animations/Equipment/");
        sprite.setParent(lightningRodNode.gameObject.transform);
        sprite.localPosition = Vector3.zero;
        // The animation is not looped and is set to remove itself when finished, so no timer or
        // destroy call follows.
        sprite.finishedToRemoved = true;
        sprite.play();
    }
}
