/*
 * Plays a key animation at an explorer's treasure box and then passes a UI event to the scene
 * controller. The event type comes from context[0]. The event's userInfo gets the invoker's seat
 * ID followed by every context entry from index 1 on.
 */
using UnityEngine;
using System.Collections;
/// <summary>
/// 钥匙--兑换
/// </summary>
public class KeyEffect : Effect {
	public KeyEffect () {
	}

	public override void executeEffect (IElement e, ArrayList context) {

		Player invoker = e as Player;
		Event.EVENT uiEvent = (Event.EVENT)Extension.toInt(context[0]);
		int col = invoker.seatID * 10 + Extension.toInt(context[1]); 
		Explorer role = invoker.getExplorerByPosition(col);
		BattleSceneController controller = getBattleSceneController();

		Item cardItem = getBattleMgr().findTheNeedCardItem(invoker.seatID, cardIdByEffect());
		this.showCard(cardItem, controller.canvas.transform, false);

		SpriteAnimation keyEffect = SpriteAnimation.create("ys_wanneng", "Animations/Key/", 1000f/24f * 0.001f);
		keyEffect.setParent(controller.canvas.transform);
		keyEffect.position = offsetOfTreasureBox(role, DIRECTION.RIGHT_TOP);
		keyEffect.localScale = new Vector3(1.5f, 1.5f, 1.0f);
		keyEffect.play (()=> {
			// After the animation, the key moves toward the box center in 0.1 s and is destroyed,
			// and only then is the event sent.
			Move toAction = new Move(1f/10, offsetOfTreasureBox(role, DIRECTION.RIGHT_TO_CENTER), false);
			CallFunc toFun = new CallFunc(()=>{
				keyEffect.destroy();
				Event uiE = new Event(uiEvent);
				uiE.userInfo.Add(((Player)e).seatID);
				uiE.userInfo.AddRange(context.GetRange(1, context.Count - 1));
				controller.eventHandle(uiE);
			});
			keyEffect.gameObject.runAction(new Sequence(toAction, toFun));
		});

	}
}
