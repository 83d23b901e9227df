/*
 * Card effects that put an animation on one explorer or on its treasure box. Each executeEffect
 * resolves the target explorer from a seat and a slot as seatID * 10 + slot, so seat 2, slot 3
 * gives 23. It then shows the played card with showCard and creates a SpriteAnimation under the
 * target's Embattle panel or box. Explorer animations are positioned inside
 * addInitFinishedCallback using sprite.size. The umbrella and torch animations loop until a Timer,
 * with its delay from context[1], destroys them.
 */
using UnityEngine;
using System.Collections;
using PELVABEX;


public class UmbrellaEffect : WindBreakerEffect 
{

	public UmbrellaEffect()
	{

	}
    
    /// <summary>
    /// The target player is the element itself; context[0] is the slot and context[1] the seconds
    /// until removal. The UMBRELLA equipType is what HeavySnow's update checks to keep snow off
    /// this explorer's box, and the timer sets it back to NONE.
    /// </summary>
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + Extension.toInt(context[0]);
        Explorer explorer = player.getExplorerByPosition(position);
		explorer.equipType = Explorer.EQUIP_BY_CARD.UMBRELLA;
		BattleSceneController controller = getBattleSceneController ();
		Item item = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID,cardIdByEffect());
		showCard(item,controller.canvas.transform,false);
		Embattle panel = controller.findEmbattleBySeatId (player.seatID);
		GameObject spine = panel.explorerSpineAtIndex (explorer.position);
		var spineTarget = spine.GetComponent<ExplorerSprite>();
		// Sibling index 0 puts the explorer sprite first among its siblings, which in Unity UI
		// draw order places it behind them.
		spineTarget.transform.SetSiblingIndex (0);

		SpriteAnimation sprite = SpriteAnimation.create("ys_heye", "Animations/Equipment/", 1f / 24f);
		sprite.setParent (panel.gameObject.transform);
		sprite.flipX = spineTarget.flipX;
		// Scale by explorer size: 1 gives 0.6, 2 gives 0.8 and 3 gives 1.0; any other size falls
		// outside the array and throws.
		int[] iscale = new int[]{60,80,100};
		float scale = iscale[explorer.size-1]/100f;
		sprite.localScaleWithScale (scale);
		sprite.addInitFinishedCallback ( ()=>{
			int posFlip = spineTarget.flipX?1:-1;
			Vector3 pivotOffSet = spineTarget.gameObject.transform.localPosition+new Vector3(0,sprite.size.y*0.5f*scale,0);
			Vector3 sizeOffset =  new Vector3(posFlip*(spineTarget.viewSize.x*0.25f+sprite.size.x*0.15f*scale),0,0);
			sprite.localPosition = pivotOffSet+sizeOffset;
		});
		sprite.loop = true;
		sprite.play ();

		Timer timer = new Timer (Extension.toFloat(context[1]), delegate {
			sprite.destroy();
			explorer.equipType = Explorer.EQUIP_BY_CARD.NONE;
		});
		timer.start ();
    }

}

public class VacuumEffect : WindBreakerEffect 
{

	public VacuumEffect()
	{

	}
    
    /// <summary>
    /// context[0] is the target seat and context[1] the slot. The card is looked up under the seat
    /// of the element passed in.
    /// </summary>
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = getBattleMgr().getPlayerBySeatID(Extension.toInt(context[0]));
        int position = player.seatID * 10 + Extension.toInt(context[1]);
        Explorer explorer = player.getExplorerByPosition(position);
		BattleSceneController  controller = getBattleSceneController();
		Item item = getBattleMgr().findTheNeedCardItem((e as Player).seatID,cardIdByEffect());
		showCard(item,controller.canvas.transform,false);
		Embattle panel = controller.findEmbattleBySeatId (player.seatID);
		GameObject spine = panel.explorerSpineAtIndex (explorer.position);
		var spineTarget = spine.GetComponent<ExplorerSprite>();

		SpriteAnimation sprite = SpriteAnimation.create("xcj_jizishang", "Animations/Vacuum/", 1f / 24f);
		sprite.setParent (panel.transform);
		sprite.addInitFinishedCallback ( ()=>{
			int posFlip = spineTarget.flipX?-1:1;
			Vector3 pivotOffSet = spineTarget.gameObject.transform.localPosition+new Vector3(0,sprite.size.y*0.5f,0);
			Vector3 sizeOffset = new Vector3(posFlip*(spineTarget.viewSize.x*0.5f*spineTarget.scaler+sprite.size.x*0.5f),0,0);
			sprite.position =(panel.transform.TransformPoint(pivotOffSet+sizeOffset));
		});

		// When the first clip ends, the vacuum sprite switches to a looping clip. An existing
		// tx_wurang animation on the explorer is turned into a one-shot xcj_yw clip that removes
		// itself, and its end destroys the vacuum sprite. Without that child or its
		// SpriteAnimation, this method has no path that destroys the vacuum sprite.
		sprite.play (()=>{
			Transform child = spineTarget.transform.FindChild("tx_wurang");
			if(null != child)
			{
				var wurang = child.GetComponent<SpriteAnimation>();
				if(null != wurang)
				{
					wurang.loop = false;
					wurang.resetCircle("xcj_yw","Animations/Vacuum/");
					wurang.finishedToRemoved = true;
					wurang.addAnimationFinishedListener(()=>{
						sprite.destroy();
					});
				}
			}
			sprite.resetCircle("xcj_jizixunhuan","Animations/Vacuum/");
			sprite.loop = true;
		});
    }

}

public class WaterBagEffect : UmbrellaEffect 
{
	public WaterBagEffect()
	{

	}
    
    /// <summary>
    /// context[0] is the target seat and context[1] the slot; when the explorer has no treasure box
    /// node, only the card is shown.
    /// </summary>
    public override void executeEffect(IElement e, ArrayList context)
    {
		Battle battle = getBattleMgr();
		Player player = battle.getPlayerBySeatID(Extension.toInt(context[0]));
		int position = player.seatID * 10 + Extension.toInt(context[1]);
		Explorer explorer = player.getExplorerByPosition(position);
		BattleSceneController  controller = getBattleSceneController();
		Item item = getBattleMgr().findTheNeedCardItem((e as Player).seatID,cardIdByEffect());
		showCard(item,controller.canvas.transform,false);
		GameObject boxNode = controller.treasureBoxOfExplorer(explorer);
		if(null != boxNode)
		{
			SpriteAnimation animation = SpriteAnimation.create("tx_shuidai", "Animations/TreasureBox/", 1f / 24f);
			animation.setParent (boxNode.transform);
			animation.finishedToRemoved = true;
			// The water film is applied when frame 3 plays, but notBurning is called right away,
			// before the animation advances.
			animation.play(delegate(int frameIndex) {
				if(3 == frameIndex)
				{
					boxNode.GetComponent<TreasureBox>().waterFilmEffect();
				}
			});			
			boxNode.GetComponent<TreasureBox>().notBurning();
		}
    }

}



public class TorchEffect : KeyEffect 
{
	public TorchEffect()
	{

	}
    
    /// <summary>
    /// context[0] is the slot on the player passed in and context[1] the seconds before the torch
    /// animation is destroyed; the explorer is unfrozen immediately, not when the timer ends.
    /// </summary>
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + Extension.toInt(context[0]);
        Explorer explorer = player.getExplorerByPosition(position);
		BattleSceneController  controller = getBattleSceneController();
        Item item = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
        showCard(item, controller.canvas.transform, false);
		Embattle panel = controller.findEmbattleBySeatId (player.seatID);
		GameObject targetNode = panel.explorerSpineAtIndex (explorer.position);
		var spineTarget = targetNode.GetComponent<ExplorerSprite> ();
		spineTarget.transform.SetSiblingIndex (0);
		SpriteAnimation sprite = SpriteAnimation.create ("hb_zijiyong", "Animations/Equipment/", 1f / 24f);
		sprite.setParent (panel.gameObject.transform);
		sprite.addInitFinishedCallback (()=>{
			int posFlip = spineTarget.flipX?-1:1;
			Vector3 pivotOffSet = spineTarget.gameObject.transform.localPosition+new Vector3(0,sprite.size.y*0.5f,0);
			// Same world-space placement as the vacuum animation, plus a fixed 20-unit gap.
			Vector3 sizeOffset = new Vector3(posFlip*(spineTarget.viewSize.x*0.5f*spineTarget.scaler+sprite.size.x*0.5f+20),0,0);
			sprite.position = (panel.transform.TransformPoint (pivotOffSet + sizeOffset));
		});
		sprite.loop = true;
		sprite.play ();
		Timer timer = new Timer (Extension.toFloat(context[1]), delegate {
            sprite.destroy ();
		});
		timer.start ();
		unfreezeExplorer(explorer,spineTarget);
        
    }
	/// <summary>
	/// Only a FROZEN explorer changes: its status returns to NORMAL and its sprite runs unFrozen.
	/// </summary>
	private void unfreezeExplorer(Explorer role,ExplorerSprite spineTarget)
	{
		if(role.status != Explorer.STATUS.FROZEN){
			return;
		}
		role.status = Explorer.STATUS.NORMAL;
		spineTarget.unFrozen ();
	}

}





public class ThreatenEffect : KeyEffect
{
	public ThreatenEffect()
	{

	}

    /// <summary>
    /// From a treasure box, the target is the element passed in and the card belongs to the invoker
    /// seat. Otherwise the target seat is context[0] and the card belongs to the element's seat.
    /// context[1] is the slot. context[2] is milliseconds divided by 1000, so 3000 becomes 3
    /// seconds, and it is applied to the box only after the animation finishes.
    /// </summary>
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player;
        Item item;
        if (invokeByTreasureBox)
        {
            player = e as Player;
            item = getBattleMgr().findTheNeedCardItem(effectContext.invokerSeatID, cardIdByEffect());
        }
        else
        {
            player = getBattleMgr().getPlayerBySeatID(Extension.toInt(context[0]));
            item = getBattleMgr().findTheNeedCardItem((e as Player).seatID, cardIdByEffect());
        }
        
        int position = player.seatID * 10 + Extension.toInt(context[1]);
        Explorer explorer = player.getExplorerByPosition(position);
        BattleSceneController controller = getBattleSceneController();
        showCard(item, controller.canvas.transform, false);
        SpriteAnimation threatenEffect = SpriteAnimation.create("zz_xiaolian", "Animations/Threaten/", 1f / 24f);
        threatenEffect.setParent(controller.canvas.transform);
        threatenEffect.addInitFinishedCallback(delegate
        {

            // Placed at the explorer sprite's world position, raised by half the animation's
            // world-space height.
            threatenEffect.position = controller.explorerSprite(explorer).transform.position + new Vector3(0, threatenEffect.sizeToWorldSpace.y * 0.5f, 0);
        });
        threatenEffect.finishedToRemoved = true;
        threatenEffect.play(() =>
        {
            controller.updateTreasureBoxTime(explorer, Extension.toInt(context[2]) / 1000f);
        });
    }
}
