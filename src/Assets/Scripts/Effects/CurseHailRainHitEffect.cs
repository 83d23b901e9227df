/*
 * Freezes the target's deck for context[0] milliseconds, converted to seconds: 3000 becomes 3.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class CurseHailRainHitEffect : Effect {

	public CurseHailRainHitEffect()
	{
	
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		var controller = getBattleSceneController ();
		DeckLayer deck = (target.seatID == getActor().seatID) ? controller.OwnerDeck : controller.EnemyDeck;
		deck.frozen (Extension.toFloat(context[0]) / 1000f);
	}

}
