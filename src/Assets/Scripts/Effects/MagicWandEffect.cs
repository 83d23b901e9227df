/*
 * Shows the invoking seat's card and shakes the treasure box of the explorer picked by context[0]
 * on the player passed in. It then plays an animation at the box centre and gives the Card in
 * context[1] to the invoker's deck. With no box node or no TreasureBox component, the card step
 * runs at once without a shake. The offset is taken before the shake, so both paths use the same
 * point.
 */
using System.Collections;
using UnityEngine;

public class MagicWandEffect : KeyEffect
{
    /// <summary>
    /// Actors get their own deck and others the enemy deck. The card is acted on at frame 2 of the
    /// animation drawn at offset.
    /// </summary>
    void showNewCard(Player owner, Card newCard, Vector3 offset, bool isActor)
    {
        BattleSceneController controller = getBattleSceneController();
        DeckLayer targetDeck = isActor ? controller.OwnerDeck : controller.EnemyDeck;

        SoundManager.instance.playSound(AppConfig.SOUND_MAGIC_WIND);
        SpriteAnimation magicEffect = SpriteAnimation.create("lw_yangwu", "Animations/Gif/");
        magicEffect.setParent(controller.canvas.transform);
        magicEffect.position = offset;
        magicEffect.localScale = new Vector3(1.5f, 1.5f, 1);
        magicEffect.finishedToRemoved = true;
        magicEffect.play(delegate(int frameIndex) 
        {
            if (frameIndex != 2)
                return;

            // A nonzero serialNo adds the card to the owner and to the deck. Serial 0 only adds it
            // to the deck in frosted status and leaves the owner's cards unchanged.
            if(0 != newCard.serialNo)
            {
                owner.addCard(newCard);
                targetDeck.addCard(newCard, offset);
            }
            else
            {
                targetDeck.addCardInFrostedStatus(newCard, offset);
            }
        });
    }
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player invoker = getBattleMgr().getPlayerBySeatID(effectContext.invokerSeatID);

        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        Item card = getBattleMgr().findTheNeedCardItem(invoker.seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        Vector3 offset = offsetOfTreasureBox(role, Effect.DIRECTION.CENTER);
        GameObject boxNode = controller.treasureBoxOfExplorer(role);
        if(null != boxNode)
        {
            TreasureBox boxScript = boxNode.GetComponent<TreasureBox>();
            if(null != boxScript)
            {
                boxScript.shake(delegate
                {
                    showNewCard(invoker, context[1] as Card, offset, invoker.isActor());
                });
                // Returning here keeps the direct call below from running too, so the card is
                // added once.
                return;
            }
        }

        showNewCard(invoker, context[1] as Card, offset, invoker.isActor());
    }
}
