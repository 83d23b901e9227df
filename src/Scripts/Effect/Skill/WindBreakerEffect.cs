/*
 * Shows a windbreaker image beside an explorer and removes it when a timer ends. context[0] is the
 * explorer's position within the seat and context[1] the duration handed straight to Timer;
 * nothing happens if no explorer sits at that position.
 */
using System.Collections;
using PELVABEX;
using UnityEngine;
using UnityEngine.UI;

public class WindBreakerEffect : Effect
{
	public WindBreakerEffect ()
	{
	}

	public override void executeEffect (IElement e, ArrayList context)
	{
		Player player = e as Player;
		int index = player.seatID * 10 + context[0].toInt();
		Explorer explorer = player.getExplorerByPosition(index);
		if (null == explorer)
		{
			return;
		}

		BattleSceneController sc = getBattleSceneController ();
		// The card is looked up under the invoking player's seat, not the target's.
		Item item = getBattleMgr().findTheNeedCardItem (effectContext.invokerSeatID, cardIdByEffect (Effect.TYPE.NONE));
		showCard (item, sc.canvas.transform, false);

		Embattle embattle = sc.findEmbattleBySeatId(player.seatID);
		ExplorerSprite sprite = embattle.explorerSpineAtIndex(explorer.position).GetComponent<ExplorerSprite>();

		GameObject windbreaker = new GameObject ("windbreaker");
		windbreaker.transform.SetParent (embattle.gameObject.transform);
		windbreaker.transform.localScale = Vector3.one;
		// As first sibling it draws before, and so behind, the other formation children.
		windbreaker.transform.SetSiblingIndex (0);
		Image image = windbreaker.AddComponent<Image> ();
		image.sprite = Tools.loadSprite ("UI/Card/ui_cards","tb_card_windbreaker.png");
		image.SetNativeSize ();
		Vector2 windbreakerSize = windbreaker.GetComponent<RectTransform> ().sizeDelta;

		int direct = sprite.flipX ? -1 : 1;
		Vector3 explorerCenter = sprite.gameObject.transform.localPosition + new Vector3 (0.0f, windbreakerSize.y * 0.5f, 0.0f);

		// Offset toward the facing side by a quarter of the unscaled sprite width plus half the
		// image width.
		windbreaker.transform.localPosition = explorerCenter + new Vector3 (direct * ( sprite.viewSize.x * 0.25f + windbreakerSize.x * 0.5f ), 0.0f, 0.0f);

		Timer timer = new Timer (context[1].toFloat (), delegate ()
			{
				GameObject.DestroyImmediate(windbreaker);
			});
		timer.start();
	}

	

}
