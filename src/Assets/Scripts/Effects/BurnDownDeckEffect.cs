/*
 * Wipes all of the target's cards in the player model and in its deck layer, and destroys each
 * Item the deck returns so their GameObjects go too. A missing deck leaves only the model cleared.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;
using System.Collections.Generic;

public class BurnDownDeckEffect : Effect {
	public BurnDownDeckEffect()
	{
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		var controller = getBattleSceneController ();

		target.clearAllCards ();
		DeckLayer deck = target.isActor () ? controller.OwnerDeck : controller.EnemyDeck;
		if (null != deck) {
			List<Item> allCards = deck.clearAllCards ();
			foreach (Item item in allCards) {
				item.destory ();
			}
		}

	}



}
