/*
 * Handles hail striking an explorer's open treasure box. It updates the target's bust point from
 * context[1], then finds the box that the explorer at slot context[0] has open. If that box has a
 * scene node, an ice-cube image flies onto it before the freeze animation and the box's exploding
 * effect play.
 */
using System.Collections;
using UnityEngine;
using PELVABEX;
using UnityEngine.UI;

/// <summary>
/// 冰雹击中案子，宝箱冻结
/// </summary>
public class HailHitTreasureBox : Effect{
	public HailHitTreasureBox() { }

	public override void executeEffect (IElement e, ArrayList context) {

		Player target = (Player)e;
		int col = target.seatID * 10 + Extension.toInt(context[0]); 
		Explorer role = target.getExplorerByPosition(col);
		BattleSceneController controller = getBattleSceneController();
		int bustPoint = Extension.toInt(context[1]);
		// This runs before the box lookup, so it applies even when the early return below is
		// taken.
		controller.updateBustPoint(bustPoint, target.seatID);

		TreasureBoxInfo targetBox = role.treasureBoxDidOpen();
		if (targetBox == null) {
			debugErrorInfo("not found the treasure box,(role's position)", role.position);
			return;
		}
		GameObject boxNode = controller.treasureBoxByInfo(targetBox);
		if (null != boxNode) {

			GameObject iceCube = new GameObject("iceCube");
			RawImage image = iceCube.AddComponent<RawImage>();
			image.texture = Resources.Load("Animations/CurseWeather/bky_bingkuai_001", typeof(Texture2D)) as Texture2D;
			image.SetNativeSize();

			iceCube.transform.SetParent(controller.canvas.transform);
			iceCube.transform.localScale = Vector3.one;
			iceCube.transform.localPosition = boxNode.transform.position + controller.canvas.transform.TransformPoint(new Vector3(300, 200, 0));

			// After the 0.1 s flight, the callback plays the freeze animation, triggers the box's
			// exploding effect and destroys the cube.
			Move flyEffect = new Move(0.1f, boxNode.transform.position, false);

			CallFunc frozenEffect = new CallFunc(() => {

				SpriteAnimation frozen = SpriteAnimation.create("bky_bingkuai", "Animations/CurseWeather/", 1000f/24f * 0.001f);
				frozen.setParent(iceCube.transform);
				frozen.finishedToRemoved = true;
				frozen.play();

				boxNode.GetComponent<TreasureBox>().exploding("bky_baoxiangzi");
				GameObject.Destroy(iceCube);
			});

			iceCube.runAction(new Sequence (flyEffect, frozenEffect));
		}


	}

}
