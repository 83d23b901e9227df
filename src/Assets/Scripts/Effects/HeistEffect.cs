/*
 * Moves a card from the player seated at context[0] to the invoking player, with animation.
 * itemBeRobbed takes the card's item out of the prey's deck, and executeEffect shows the invoker's
 * card and sends a hand animation toward the robbed item. At frame 13 the robbed item flies to the
 * shown card. There heistCard either adds the new card to the heister's deck or, when its serialNo
 * is 0, puts the item back in a frosted state.
 */
using UnityEngine;
using System.Collections;
/// <summary>
/// 抢夺
/// </summary>
public class HeistEffect : Effect{
	
	public HeistEffect () {}

	private Item itemBeRobbed(Player targetPlayer, ArrayList context) {
		BattleSceneController controller = getBattleSceneController();
		Item removedItem = null;
		// The actor's own card is removed by the ID in context[2], while an opponent loses a
		// random card instead.
		if (targetPlayer.isActor()) {
			removedItem = controller.OwnerDeck.remove(targetPlayer.removeCard(Extension.toInt(context[2])), true);
		} else {
			removedItem = controller.EnemyDeck.remove(targetPlayer.randomGetACard(true), true);
		}

		// When no item is removed, a fresh item is built from context[2] and context[3], so the
		// animation still has a node to move.
		if (removedItem == null) {
			removedItem = new Item(new Card(Extension.toInt(context[2]), Extension.toInt(context[3])), true);
		}

		return removedItem;
	}

	private void heistCard(Card newCard,Player heister, Item oldItem ) {

		BattleSceneController controller = getBattleSceneController();

		DeckLayer targetDeck = heister.isActor()? controller.OwnerDeck : controller.EnemyDeck;

		// With serialNo 0 no card is added to the heister; the item's heist effect stops and the
		// card goes into the heister's deck in a frosted state at the item's position.
		if (newCard.serialNo != 0) {

			heister.addCard(newCard);
			oldItem.resetCard(newCard);

			// 将 oldItem 抢到自己的牌库
			targetDeck.heist(oldItem);
		} else {
			oldItem.node.GetComponent<CardSprite>().stopHeistEffect();
			targetDeck.addCardInFrostedStatus(oldItem.cardItem, oldItem.node.transform.position);
		}

	}

	public override void executeEffect (IElement e, ArrayList context) {

		BattleSceneController controller = getBattleSceneController();

		Player heister = (Player)e;
		Player prey = getBattleMgr().getPlayerBySeatID(Extension.toInt(context[0]));
		//将要被抢夺的牌
		Item removedItem = itemBeRobbed(prey, context);

		// Only the actor gets the real card ID from context[1]; for an opponent the ID is -1.
		Card newCard = new Card(heister.isActor()? Extension.toInt(context[1]) : -1, Extension.toInt(context[3]));

		Item cardItem = getBattleMgr().findTheNeedCardItem(heister.seatID, cardIdByEffect());
		if (cardItem == null) {
			cardItem = new Item(newCard, false);
		}
		showCard(cardItem, controller.canvas.transform, true);
		cardItem.node.GetComponent<CardSprite>().playHeistEffect();

		SpriteAnimation heistEffect = SpriteAnimation.create("qj_guishou", "Animations/Heist/", 1000f/24f * 0.001f);
		heistEffect.setParent(controller.canvas.transform);
		heistEffect.position = cardItem.position;

		heistEffect.finishedToRemoved = true;
		
		heistEffect.play ((frameIndex) => {

			if (frameIndex == 13) {
				if (heister.isActor()) {
					removedItem.node.GetComponent<CardSprite>().showCardContent(newCard.icon, newCard.name, newCard.typeIcon());
				}
				Move moveAction = new Move(0.54f, cardItem.position, false);
				CallFunc completion = new CallFunc(()=>{
					// 从被抢夺者的牌库转移出来，在动画执行过程中
					heistCard(newCard, heister,cardItem);
					removedItem.destory();
				});
				removedItem.node.runAction(new Sequence(moveAction, completion));

				Move heistBackEffect = new Move(0.54f, cardItem.node.transform.position, false);
				heistEffect.gameObject.runAction(heistBackEffect);
				
			}
		});

		float theta = Vector3.Angle(removedItem.node.transform.position - cardItem.position , cardItem.node.transform.up) * -1;
		if (!heister.isActor())  {
			heistEffect.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, theta + 180));
		} else {
			heistEffect.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, theta));
		}
		heistEffect.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, theta));
		
		Move heistActionEffect = new Move(0.54f, removedItem.node.transform.position, false);
		heistEffect.gameObject.runAction(heistActionEffect);
	
	}
}
