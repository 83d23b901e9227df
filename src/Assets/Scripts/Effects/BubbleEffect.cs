/*
 * Puts a water film on one explorer of the target, at position seatID*10 plus context[0], passing
 * context[1] as a float. Then it shows the card the invoker played.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class BubbleEffect : WindBreakerEffect {

	public BubbleEffect()
	{
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		int position = target.seatID * 10 + Extension.toInt (context [0]);
		var role = target.getExplorerByPosition (position);
		var controller = getBattleSceneController ();
		var roleNode = controller.explorerSprite (role);

		roleNode.GetComponent<ExplorerSprite> ().waterFilmEffect (Extension.toFloat (context [1]));
		
		var actorCard = getBattleMgr ().findTheNeedCardItem (effectContext.invokerSeatID, cardIdByEffect (TYPE.NONE));
		showCard (actorCard, controller.canvas.transform, false);
	}

}
