/*
 * Stuns one explorer of the player passed in: it sets STUN, hides the explorer sprite and plays a
 * strike animation twice at its place, then shows the sprite again as dizzy. A timer of context[1]
 * / 1000 later clears STUN and calls recoverFromDizzy.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class LightningHitEffect : Effect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);
        role.status = Explorer.STATUS.STUN;

        BattleSceneController controller = getBattleSceneController();
        GameObject roleNode = controller.explorerSprite(role);
        roleNode.SetActive(false);

        // The animation name depends on whether the explorer holds a treasure box.
        System.String name = role.hasTreasureBox() ? "tx_leipi" : "tx_leipiren";
        SpriteAnimation hitEffect = SpriteAnimation.create(name, "Animations/LightningHit/");
        hitEffect.setParent(roleNode.transform.parent);
        hitEffect.finishedToRemoved = true;
        // The sprite is hidden before play and shown again only in this callback.
        hitEffect.play(2, delegate
        {
            roleNode.SetActive(true);
            roleNode.GetComponent<ExplorerSprite>().dizzy();
        });
        hitEffect.addInitFinishedCallback(delegate
        {
            float scaler = Director.Instance.scaler;
            ExplorerSprite explorerSprite = roleNode.GetComponent<ExplorerSprite>();
            Vector3 localPos = roleNode.transform.InverseTransformPoint(explorerSprite.position);
            // The sprite's position is converted into roleNode space and raised by half its view
            // height divided by the Director scaler, then converted back to world space.
            hitEffect.position = roleNode.transform.TransformPoint(localPos + new Vector3(0, explorerSprite.viewSize.y*0.5f/scaler));
        });

        // Example: context[1] 3000 gives 3. STUN is reset only if still set, so a different status
        // set meanwhile is kept.
        new Timer(context[1].toFloat()/1000f, delegate
        {
            if (role.status == Explorer.STATUS.STUN)
                role.status = Explorer.STATUS.NORMAL;
            roleNode.GetComponent<ExplorerSprite>().recoverFromDizzy(false);
        }).start();
    }
}
