/*
 * Shows the card for e's seat. For the actor only, it builds a node on the canvas at (17, 89),
 * plays a lens animation there and then shows context[0]'s strings one by one as treasure boxes.
 * Each box is made from the TreasureBox prefab with a number from pokerNumber. All boxes stack at
 * the same local point, fade in one after another, and disappear when the next one appears.
 * Destroying the node at the end removes the animation and all the boxes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class PeekEffect : Effect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        BattleSceneController controller = getBattleSceneController();
        Item card = getBattleMgr().findTheNeedCardItem((e as Player).seatID, cardIdByEffect());
        showCard(card, controller.canvas.transform);

        //only the actor effect shows UI
        if (!(e as Player).isActor())
            return;

        GameObject node = new GameObject("peek");
        node.AddComponent<RectTransform>();
        node.transform.SetParent(controller.canvas.transform);
        node.transform.localPosition = new Vector3(17, 89, 0);
        node.transform.localScale = Vector3.one;

        SpriteAnimation spriteAni = SpriteAnimation.create("wyj_jingtou", "Animations/Peek/");
        spriteAni.setParent(node.transform);
        
        // The boxes are created only when the lens animation finishes.
        spriteAni.play(delegate()
        {
            ArrayList list = context[0] as ArrayList;
            GameObject prefab = Resources.Load("Prefabs/TreasureBox") as GameObject;
            for(int i=0; i<list.Count; ++i)
            {
                GameObject instance = UnityEngine.Object.Instantiate(prefab);
                instance.transform.SetParent(node.transform);
                instance.transform.localScale = Vector3.one;
                instance.transform.localPosition = new Vector3(-5, 18, 0);
                instance.GetComponent<TreasureBox>().createNormalBox(pokerNumber(list[i] as System.String));
                instance.setAlpha(0);
                Sequence action;
                // Box i starts after i, fades over 0.15 to full alpha and holds for 1. With three
                // strings, box 0 shows from 0 to 1.15, box 1 from 1 to 2.15 and box 2 from 2 to
                // 3.15, where it destroys node.
                Delay delayAction = new Delay(i*1);
                Fade fadeAction = new Fade(0.15f, 1);
                Delay delayAction2 = new Delay(1);
                // Only the last box's sequence destroys node; earlier boxes just deactivate. With
                // an empty list no sequence runs and node stays.
                if (i != list.Count - 1)
                {
                    CallFunc callback = new CallFunc(delegate
                    {
                        instance.SetActive(false);
                    });
                    action = new Sequence(delayAction, fadeAction, delayAction2, callback);
                }
                else
                {
                    CallFunc callback = new CallFunc(delegate
                    {
                        UnityEngine.Object.Destroy(node);
                    });
                    action = new Sequence(delayAction, fadeAction, delayAction2, callback);
                }
                instance.runAction(action);
            }
        });
    }
    /// <summary>
    /// Returns the string's first character, except "0", which becomes "10"; null or empty returns
    /// "". For example "05" gives "10" and "73" gives "7".
    /// </summary>
    System.String pokerNumber(System.String number)
    {
        if (null == number || System.String.Empty == number)
            return "";

        System.String first = number.Substring(0, 1);
        return "0" == first ? "10" : first;
    }
}
