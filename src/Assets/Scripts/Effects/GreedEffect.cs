/*
 * Gives a treasure box to the explorer at seat context[0], slot context[1], and shows the invoking
 * player's card. It then animates the box appearing above the explorer before it drops into place.
 * The context also carries the box ID (2), the values passed to didGetTheTreasureBox (3 and 5) and
 * the new bust point (4).
 */
using UnityEngine;
using System.Collections;

public class GreedEffect : FrozenEffect{
	
	public GreedEffect () {
	}
	
	public override void executeEffect (IElement e, ArrayList context) {

		int seatID = Extension.toInt(context[0]);
		int col = seatID * 10 + Extension.toInt(context[1]); 
		//获得宝箱
		Player targetPlayer = getBattleMgr().getPlayerBySeatID (seatID);
		Explorer role = targetPlayer.getExplorerByPosition(col);
		BattleSceneController controller = getBattleSceneController();

		Item cardItem = getBattleMgr().findTheNeedCardItem(((Player) e).seatID, cardIdByEffect());
		this.showCard(cardItem, controller.canvas.transform, false);

		string targetBoxID = context[2] as string;
		TreasureBoxInfo treasureBoxInfo = role.didGetTheTreasureBox(targetBoxID, Extension.toInt(context[3]), Extension.toBool(context[5]));
		Debug.Log("treasurebox's duration" + treasureBoxInfo.duration);
		GameObject treasureBoxNode = controller.createTreasureBox(role);

		if (null != treasureBoxNode) {
			 
			Vector3 toOffset = treasureBoxNode.transform.localPosition;
			// The box starts 60 units above its resting position and stays hidden until the gift
			// animation reaches frame 2.
			Vector3 offset = toOffset + new Vector3(0, 60, 0);
			// 案子立刻出现在头顶
			treasureBoxNode.transform.localPosition = offset;
			treasureBoxNode.SetActive(false);

			SoundManager.instance.playSound(AppConfig.SOUND_GIFT);
			SpriteAnimation giftEffect = SpriteAnimation.create("lw_yangwu", "Animations/Gif/", 1000f/24f * 0.001f);
			giftEffect.setParent(controller.canvas.transform);
			giftEffect.position = treasureBoxNode.transform.parent.TransformPoint(offset); 
			giftEffect.localScale = new Vector3(1.5f, 1.5f, 1.0f);

			giftEffect.finishedToRemoved = true;
			giftEffect.play ((frameIndex) => {
				if (frameIndex == 2) {
					treasureBoxNode.SetActive(true);
					// The box moves back to the saved toOffset in 0.02 s and then shakes.
					Move toAction = new Move(1.0f/50, toOffset, true);
					CallFunc quakeFun = new CallFunc(()=> {
						treasureBoxNode.GetComponent<TreasureBox>().shake();
					});
					treasureBoxNode.runAction(new Sequence(toAction, quakeFun));
				}
			});
		}

		// The bust point is updated even when no box node was created.
		controller.updateBustPoint(Extension.toInt(context[4]), seatID);
	}


}
