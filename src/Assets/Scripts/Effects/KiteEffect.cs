/*
 * Plays a looping kite animation beside one explorer of the player passed in, after showing the
 * card found for the invoking seat, and destroys it when a timer set from context[1] fires.
 * context[0] picks the explorer's slot. The animation is placed only in its init callback, because
 * the offset needs the animation's own size.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class KiteEffect : WindBreakerEffect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        // Positions combine seat and slot as seatID * 10 + slot, so seat 2, slot 3 gives 23.
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        Item card = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        Embattle embattle = controller.findEmbattleBySeatId(player.seatID);
        ExplorerSprite spineTarget = embattle.explorerSpineAtIndex(role.position).GetComponent<ExplorerSprite>();
        // Sibling index 0 draws the explorer sprite before its siblings under the embattle.
        spineTarget.transform.SetSiblingIndex(0);

        SpriteAnimation sprite = SpriteAnimation.create("tx_fengzheng", "Animations/Kite/");
        sprite.setParent(embattle.transform);
        sprite.addInitFinishedCallback(delegate 
        {
            // The kite is placed to the side the explorer faces, with dir -1 when flipped, at half
            // the explorer's scaled width plus half the kite's width plus 20. Example: viewSize.x
            // 100, scaler 1 and kite width 60 give 50 + 30 + 20 = 100 units out, raised by half
            // the kite's height.
            int dir = spineTarget.flipX ? -1 : 1;
            Vector3 offset = spineTarget.gameObject.transform.localPosition + new Vector3(0, sprite.size.y*0.5f);
            offset += new Vector3(dir*(spineTarget.viewSize.x*0.5f*spineTarget.scaler+sprite.size.x*0.5f+20), 0);
            sprite.position = embattle.transform.TransformPoint(offset);
        });
        sprite.flipX = spineTarget.flipX;
        sprite.loop = true;
        sprite.play();
        new Timer(context[1].toFloat(), delegate 
        {
            sprite.destroy();
        }).start();
    }
}
