/*
 * Updates the bust point from context[1] and finds the explorer's opened box. It then shows the
 * card and puts a looping animation and a still ring image at the canvas point (17, 89). When the
 * box's breathing finishes, the box moves in 0.1 to that point. The animation, box and ring are
 * then destroyed together.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class ReturnEffect : KeyEffect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        BattleSceneController controller = getBattleSceneController();

        Player player = e as Player;
        // context[0] is cast with (int), so it must hold a boxed int rather than any value toInt
        // accepts.
        int position = player.seatID * 10 + ((int)context[0]);
        Explorer role = player.getExplorerByPosition(position);
        controller.updateBustPoint(context[1].toInt(), player.seatID);

        Item card = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
        TreasureBoxInfo boxInfo = role.treasureBoxDidOpen();
        if(null == boxInfo)
        {
            // With no opened box, the card id and role position are logged and the card is
            // destroyed without being shown.
            debugErrorInfo("not found the treasure box,(the card's id,role's position)", card.cardItem.iD, role.position);
            card.destory();
            return;
        }
        showCard(card, controller.canvas.transform);

        SpriteAnimation returnEffect = SpriteAnimation.create("th_waibian", "Animations/Return/");
        returnEffect.setParent(controller.canvas.transform);
        returnEffect.localPosition = new Vector3(17, 89, 0);
        returnEffect.localScale = new Vector3(1.3f, 1.3f, 1);
        returnEffect.loop = true;
        GameObject middleEffect = new GameObject("th_quanquan");
        middleEffect.transform.SetParent(controller.canvas.transform);
        middleEffect.transform.localScale = Vector3.one;
        middleEffect.transform.localPosition = new Vector3(17, 89, 0);
        middleEffect.AddComponent<RawImage>().texture = Resources.Load("Animations/Return/th_quanquan", typeof(Texture2D)) as Texture2D;
        
        GameObject boxNode = controller.treasureBoxByInfo(boxInfo);
        // Only the callback below destroys returnEffect and middleEffect, so returning here leaves
        // both on the canvas.
        if (null == boxNode)
            return;

        boxNode.GetComponent<TreasureBox>().breathing(delegate
        {
            // The target position is read when breathing ends. The loop flag keeps the animation
            // playing until the callback destroys it.
            Move move = new Move(0.1f, returnEffect.transform.position);
            CallFunc callback = new CallFunc(delegate
            {
                returnEffect.destroy();
                boxNode.GetComponent<TreasureBox>().destory();
                GameObject.Destroy(middleEffect);
            });
            boxNode.runAction(new Sequence(move, callback));
        });
    }
}
