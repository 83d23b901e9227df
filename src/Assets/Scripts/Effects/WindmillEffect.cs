/*
 * Plays the windmill card for one explorer: it shows the played card, places a windmill prefab
 * beside the explorer's sprite, spins it and then destroys it, then forwards an event to the
 * battle scene. context[0] carries the event type and context[1] the explorer's position within
 * its seat.
 */
using System.Collections;
using PELVABEX;
using UnityEngine;

public class WindmillEffect : KeyEffect
{
	public WindmillEffect ()
	{
	}
	
	public override void executeEffect (IElement e, ArrayList context)
	{
		Player player = e as Player;
		// Positions are keyed by seat: seat 2 with context[1] = 3 gives 23.
		int index = player.seatID * 10 + context[1].toInt();
		Explorer explorer = player.getExplorerByPosition(index);

		BattleSceneController sc = getBattleSceneController ();
		Item item = getBattleMgr().findTheNeedCardItem (player.seatID, cardIdByEffect (Effect.TYPE.NONE));
		showCard (item, sc.canvas.transform, false);


		
		Embattle embattle = sc.findEmbattleBySeatId (player.seatID);
		ExplorerSprite sprite = embattle.explorerSpineAtIndex (explorer.position).GetComponent<ExplorerSprite> ();
		
		GameObject windmillStick = Tools.createPrefab ("NewUI/Windmill", "Windmill", embattle.transform);
		Vector2 windmillSize = windmillStick.GetComponent<RectTransform> ().sizeDelta;

		int direct = sprite.flipX ? -1 : 1;
		Vector3 explorerCenter = sprite.gameObject.transform.localPosition + new Vector3 (0.0f, windmillSize.y * 0.5f, 0.0f);
		// Shifts to the side the sprite faces by half its scaled width, half the windmill width
		// and a 20-unit gap.
		explorerCenter += new Vector3 (direct * (sprite.viewSize.x * 0.5f * sprite.scaler + windmillSize.x * 0.5f + 20.0f), 0.0f, 0.0f);
		windmillStick.transform.position = embattle.transform.TransformPoint(explorerCenter);
		
		Rotate rt = new Rotate (0.3f,new Vector3(0.0f,0.0f,360.0f),true);
		CallFunc func = new CallFunc (delegate() {
			MonoBehaviour.Destroy (windmillStick);
		});

		// Three 0.3-second full turns, then the windmill is destroyed.
		windmillStick.transform.FindChild("part-1").gameObject.runAction (new Sequence (new Repeat (3, rt), func));

		Event.EVENT uiEvent = (Event.EVENT)(context[0].toInt());
		Event evt = new Event (uiEvent);
		evt.userInfo.Add (player.seatID);
		evt.userInfo.AddRange (context.GetRange (1,context.Count - 1));
		sc.eventHandle (evt);
	}
}
