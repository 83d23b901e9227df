/*
 * Shows the result at the end of a battle, together with its rewards. gameOver picks a result
 * animation by seat, disables the confirm Button and asks the battle for rewards. showRewards
 * fills the reward list and enables the Button again. A callback registered with onClick runs when
 * makeSure is invoked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IDelegate;
using PELVABEX;

public class GameOverPanel : MonoBehaviour
{
    #region Public Method

    /// <summary>
    /// Only the most recent callback passed to onClick is kept.
    /// </summary>
    private callback_0 callback;

    public void gameOver(int seatID){
        // Seat 0 shows the win animation with its two character images swapped. The local actor's
        // seat shows the normal win, and any other seat shows the fail animation.
        if (seatID == 0) {
            showWinAnimation (false);
        } else if (seatID == Director.Instance.Center.actor.seatID) {
            showWinAnimation ();
        } else{
            showFailAnimation ();
        }
        // The Button stays disabled until showRewards enables it again.
        transform.FindChild("Button").gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
        Director.Instance.Center.battle.requestRewards ();
	}

    public void showRewards(List<Thing> things){
        Transform content = this.transform.FindChild ("rewards").FindChild("content");
        GameObject cellPrefab =Resources.Load ("Prefabs/NewUI/MaterialsCell", typeof(GameObject))as GameObject;
        // Each Currency or Goods reward gets a MaterialsCell showing its icon and total.
        foreach (Thing thing in things) {
            GameObject cell = Instantiate (cellPrefab);
            cell.transform.SetParent (content);
            cell.transform.localScale = Vector3.one;
            if (thing is Currency) {
                cell.GetComponent <MaterialsCell>().reset((thing as Currency).iconName(),(thing as Currency).total,true);
            } else if (thing is Goods) {
                cell.GetComponent<MaterialsCell> ().reset ((thing as Goods).iconName (), (thing as Goods).total, true);
            }
        }
        transform.FindChild ("Button").gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
    }

    #endregion

    #region Private Method

    //显示胜利胜利动画
    private void showWinAnimation(bool isWin = true)
    {
        // Only one win animation is built, because this guard looks for the same name that is
        // passed to createPrefab below.
        if (null != transform.FindChild ("winNode")) {
            return;
        }
        SoundManager.instance.playSound (AppConfig.SOUND_BATTLE_WIN, false);

		GameObject winNode = Tools.createPrefab ("NewUI/GameWinAnimation", "winNode", transform);
        if (!isWin) {
            Transform firstCharNode = winNode.transform.FindChild ("js_shengli_shenzi");
            Transform secondCharNode = winNode.transform.FindChild ("js_shengli_lizi");
            firstCharNode.GetComponent<Image> ().sprite = Resources.Load("Animations/Battle/js_shengli_pingzi", typeof(Sprite)) as Sprite;
            secondCharNode.GetComponent<Image> ().sprite = Resources.Load("Animations/Battle/js_shengli_juzi", typeof(Sprite)) as Sprite;
        }

		Transform bottom = winNode.transform.FindChild("js_shengli_guang");
		if(null != bottom)
		{
			// The glow turns a full 360 degrees every 0.2 s, repeated with a count of -1.
			Rotate rotateAction = new Rotate(0.2f,new Vector3(0.0f,0.0f,360.0f),true);
			bottom.gameObject.runAction(new Repeat(-1,rotateAction));
		}
    }

    //显示游戏失败动画
    private void showFailAnimation()
    {
        if (null != transform.FindChild ("failNode")) {
            return;
        }
        SoundManager.instance.playSound (AppConfig.SOUND_BATTLE_FAIL, false);

		GameObject failNode = Tools.createPrefab ("NewUI/GameFailAnimation", "failNode", transform);

        string nameFormat = "fire-{0}";
		// Fire effects go on up to four nodes, fire-1 to fire-4, and any missing node is skipped.
		for(int i = 1;i <= 4;i++)
		{
			string goName = string.Format(nameFormat,i);
			Transform node = failNode.transform.FindChild (goName);
            if (null == node)
            {
                continue;
            }
			SpriteAnimation fireEffect = SpriteAnimation.create ("js_shibai_guihuo", "Animations/Battle/", node.gameObject, 1 / 24.0f);
            fireEffect.loop = true;
            fireEffect.localScale = Vector3.one;
			fireEffect.play();
		}
    }

    public void onClick (callback_0 callback){
        this.callback = callback;
    }

    public void makeSure(){
        // Nothing happens when no callback has been registered.
        if (this.callback != null) {
            this.callback ();
        }
    }

	#endregion
}
