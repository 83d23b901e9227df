/*
 * Shows the card for the invoking seat, then creates a UI image named "lightningRod" under the
 * embattle of the player passed in. The image is placed beside the explorer chosen by context[0]
 * and destroyed when a timer set from context[1] fires. LightningAvoidEffect finds this node by
 * that name.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class LightningRodEffect : WindBreakerEffect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        Item card = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        Embattle embattle = controller.findEmbattleBySeatId(player.seatID);
        ExplorerSprite roleSprite = embattle.explorerSpineAtIndex(role.position).GetComponent<ExplorerSprite>();

        GameObject node = new GameObject("lightningRod");
        node.transform.SetParent(embattle.gameObject.transform);
        // Sibling index 0 draws the rod before the other children of the embattle.
        node.transform.SetSiblingIndex(0);
        node.transform.localScale = Vector3.one;
        Image node_image = node.AddComponent<Image>();
        node_image.sprite = Tools.loadSprite("UI/Card/ui_cards", "tb_card_thunder.png");
        // SetNativeSize sets sizeDelta to the sprite's size, which the offset below reads.
        node_image.SetNativeSize();
        Vector2 viewSize = node.GetComponent<RectTransform>().sizeDelta;
        int dir = roleSprite.flipX ? -1 : 1;
        Vector3 offset = roleSprite.gameObject.transform.localPosition + new Vector3(0, viewSize.y * 0.5f);
        // Example: explorer view width 200 and rod width 40 give 50 + 20 = 70 units to the facing
        // side, with y raised by half the rod's height.
        node.transform.localPosition = offset + new Vector3(dir * (roleSprite.viewSize.x*0.25f+viewSize.x*0.5f), 0);
        new Timer(context[1].toFloat(), delegate
        {
            // DestroyImmediate removes the node at once, so later lookups by name fail.
            UnityEngine.Object.DestroyImmediate(node);
        }).start();
    }
}
