/*
 * Stuns the explorer at slot context[0] of the target player. An ice cube flies onto its sprite
 * and makes it dizzy on impact, and after context[1] milliseconds the explorer is restored.
 */
using System.Collections;
using UnityEngine;
using PELVABEX;
using UnityEngine.UI;

/// <summary>
/// 冰雹效果--眩晕一回合
/// </summary>
public class HailStunExplorer : Effect{
	public HailStunExplorer() { }

	public override void executeEffect (IElement e, ArrayList context) {

		Player target = (Player)e;
		int col = target.seatID * 10 + Extension.toInt(context[0]); 
		Explorer role = target.getExplorerByPosition(col);
		// The status changes right away, even when the explorer has no sprite, but the recovery
		// timer only starts when a sprite exists.
		role.status = Explorer.STATUS.STUN;

		BattleSceneController controller = getBattleSceneController();

		GameObject explorerNode = controller.explorerSprite(role);
		if (null != explorerNode) {

			GameObject iceCube = new GameObject("iceCube");
			RawImage image = iceCube.AddComponent<RawImage>();
			image.texture = Resources.Load("Animations/CurseWeather/bky_bingkuai_001", typeof(Texture2D)) as Texture2D;
			image.SetNativeSize();

			iceCube.transform.SetParent(controller.canvas.transform);
			iceCube.transform.localScale = Vector3.one;
			iceCube.transform.localPosition = explorerNode.transform.position + controller.canvas.transform.TransformPoint(new Vector3(300, 200, 0));

			Move flyEffect = new Move(0.1f, explorerNode.transform.position, false);

			CallFunc stunEffect = new CallFunc(() => {

				explorerNode.GetComponent<ExplorerSprite>().dizzy();
				GameObject.Destroy(iceCube);
			});

			iceCube.runAction(new Sequence (flyEffect, stunEffect));


			// A context[1] of 1000 gives a 1.0 s stun.
			new PELVABEX.Timer(Extension.toFloat(context[1])/1000.0f, () => {
				// Only a role still STUN is set back to NORMAL, but the sprite recovers from dizzy
				// either way.
				if (role.status == Explorer.STATUS.STUN) 
				{
					role.status = Explorer.STATUS.NORMAL;	
				}
				explorerNode.GetComponent<ExplorerSprite>().recoverFromDizzy(false);
			}).start();
		}


	}

}
