/*
 * Applies a timed effect to the target's deck: context[0] selects an ABOUT value, and context[1]
 * is the duration in milliseconds, so 2500 gives 2.5s. Burning is handed to the deck itself. Flood
 * builds a masked container the size of the deck and moves a flood prefab inside it over the
 * duration. Any other value freezes empty slots and unfreezes them with a one-shot timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using PELVABEX;

public class DeckRelatedEffect : Effect {

	/// <summary>
	/// Values are cast from an int in the context: 0 is BURNING, 1 is FLOOD and 2 is
	/// FILL_WITH_ICECUBES.
	/// </summary>
	public enum ABOUT{
		BURNING,
		FLOOD,
		FILL_WITH_ICECUBES,
	}

	public DeckRelatedEffect()
	{
	}

	public override void executeEffect(IElement e, ArrayList context)
	{
		var target = e as Player;
		ABOUT about = (ABOUT)Extension.toInt(context [0]);
		float time = Extension.toFloat(context [1]) / 1000f;
		var controller = getBattleSceneController ();
		DeckLayer targetDeck = target.isActor () ? controller.OwnerDeck : controller.EnemyDeck;
		if (null == targetDeck) {
			return;
		}
		if (ABOUT.BURNING == about) {
			targetDeck.burning (time);
		} else if (ABOUT.FLOOD == about) {
			GameObject box = new GameObject ("flood");
			box.AddComponent<Image>();
			// The mask hides its own graphic and clips the flood to the deck's area.
			box.AddComponent<Mask>().showMaskGraphic = false;
			box.GetComponent<RectTransform>().sizeDelta = targetDeck.gameObject.GetComponent<RectTransform>().sizeDelta;
			box.transform.SetParent(targetDeck.transform);
			box.transform.localPosition = Vector3.zero;
			box.transform.localScale = Vector3.one;
			GameObject flood = Tools.createPrefab("NewUI/Flood", "flood", box.transform);
			Vector2 boxsizeDelta = flood.GetComponent<RectTransform>().sizeDelta;
			// The actor's flood starts one flood height below the container; the enemy's is placed
			// higher and turned 180 degrees.
			if(targetDeck.isActorDeck()) {
				flood.transform.localPosition = new Vector3(0, -1 * boxsizeDelta.y, 0);
			}
			else {
				flood.transform.localPosition = new Vector3(0, boxsizeDelta.y * 0.231f , 0);
				flood.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
			}
			Move move = new Move(time, Vector3.zero, true);
			flood.runAction(move);
		} else {

			// FILL_WITH_ICECUBES and any out-of-range value both reach this branch.
			targetDeck.frozeAllEmptySlots();
		
			new Timer (time, delegate {
				targetDeck.unfrozenAllSlots ();
			}).start (0, false);
		}
	}

}
