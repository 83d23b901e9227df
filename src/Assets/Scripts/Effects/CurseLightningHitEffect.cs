/*
 * Plays a lightning hit on every explorer of the target. Each explorer sprite is hidden while its
 * hit animation plays and is shown again in the play callback. The animation is chosen by whether
 * the explorer holds a box. After init, it is placed at the sprite's position raised by half its
 * view height divided by scaler.
 */
using UnityEngine;
using System.Collections;

using PELVABEX;

public class CurseLightningHitEffect : Effect {

	public CurseLightningHitEffect()
	{
	
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		var controller = getBattleSceneController ();
		foreach (var role in target.roles) {
			var roleNode = controller.explorerSprite (role);
			roleNode.SetActive (false);
			// Explorers holding a box get a different animation from those without one.
			string name = role.hasTreasureBox () ? "tx_leipi" : "tx_leipiren";
			var hitEffect = SpriteAnimation.create(name, "Animations/LightningHit/", 0.041666668f);
			hitEffect.setParent(roleNode.transform.parent);
			hitEffect.finishedToRemoved = true;
			hitEffect.play(2, delegate {
				roleNode.SetActive(true);
			});
			
			// make sure the effect's position and scale and rotation
			hitEffect.addInitFinishedCallback (delegate {
				float scaler = Director.Instance.scaler;
				var spriteRender = roleNode.GetComponent<ExplorerSprite>();
				Vector3 position = roleNode.transform.InverseTransformPoint(spriteRender.position);
				hitEffect.position = roleNode.transform.TransformPoint(position + new Vector3(0f, spriteRender.viewSize.y * 0.5f / scaler, 0f));
			});

		}
	}

}
