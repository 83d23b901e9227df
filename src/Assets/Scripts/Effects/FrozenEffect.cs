/*
 * Freezes every explorer of the target player for a time taken from context[0] in milliseconds. It
 * also shows the invoking card and plays a looping freeze animation over that player's formation.
 * A timer later thaws the explorers' sprites.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 定格
/// </summary>
public class FrozenEffect : Effect{
	public FrozenEffect () {}

	public override void executeEffect (IElement e, ArrayList context) {
		Player target = (Player)e;
		foreach (Explorer  role in target.roles) {
			role.status = Explorer.STATUS.FROZEN;
		}
		BattleSceneController controller = getBattleSceneController();
		// Milliseconds to seconds, so 3000 becomes 3.0f.
		float time = Extension.toFloat(context[0]) / 1000.0f;

		Item cardItem = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
		this.showCard(cardItem, controller.canvas.transform, false);
		string embattleName = target.isActor()? "embattleOwner" : "embattleEnemy";
		GameObject embattle = controller.explorersPanel.transform.FindChild(embattleName).gameObject;

		SoundManager.instance.playSound(AppConfig.SOUND_FREEZER);
		//定格动画
		SpriteAnimation frozenEffect = SpriteAnimation.create("bx_xue", "Animations/Frozen/",  1000f/24f *0.001f);
		frozenEffect.setParent(controller.canvas.transform);
		frozenEffect.position = embattle.transform.position;
		frozenEffect.finishedToRemoved = true;
		frozenEffect.loop = true;
		int repeat = 0;
		// Sprites switch to the frozen look only on the first callback, and the counter keeps
		// later repeats from calling frozen() again.
		frozenEffect.play(3, () => {
			repeat ++;
			if (repeat == 1) {
				foreach (Explorer role in target.roles) {
					GameObject sprite = controller.explorerSprite(role);
					sprite.GetComponent<ExplorerSprite>().frozen();
				}
			}
		});

		new PELVABEX.Timer(time, () => {
			foreach (Explorer role in target.roles) {
				// Only roles still FROZEN are reset, so a role whose status changed to something
				// else during the freeze keeps it.
				if (role.status == Explorer.STATUS.FROZEN) 
				{
					role.status = Explorer.STATUS.NORMAL;	
				}
				GameObject node = controller.explorerSprite(role);
				node.GetComponent<ExplorerSprite>().unFrozen();

			}
		}).start();



	}
}
