/*
 * Drives a scene whose buttons load other scenes, request a PVP battle or toggle a notice panel,
 * and whose decorative nodes run PELVABEX action animations. Start finds the notice panel and its
 * tab bar, then a coroutine starts the floor-4 light loop and the floor-5 lift loop on successive
 * frames. Once enabled, the dispatcher routes battle-open and season-update events to eventHandle.
 * saveSceneContext stores the background scroll position, and recoverScene puts it back only when
 * the context belongs to this scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class MainSceneController : SceneController {

    public Season seasonHander;
    protected TabBar knapsackTabBar;
    private GameObject noticePanel;
    public GameObject floor4Light;
    public GameObject liftBoard;
    public GameObject liftLine;

    /// <summary>
    /// Tracks whether the "cover" node is rotated open, so clicks alternate between +40 and -40
    /// degrees.
    /// </summary>
    private bool isOpened = false;

    public override void Start () {
        base.Start();

        noticePanel = this.transform.FindChild("NoticePanel").gameObject;
        // The child names must match the hierarchy exactly, including the "kanpsack" spelling; a
        // failed FindChild returns null and the chained .gameObject throws.
        knapsackTabBar = noticePanel.transform.FindChild("kanpsackTabBar").gameObject.GetComponent<TabBar>();
        knapsackTabBar.reset(4, 0);

        StartCoroutine(showAllUIEffect());
    }

    void OnEnable() {
        dispatcher.addEventListeners(eventHandle,
                                     Event.EVENT.OPEN_BATTLE_SCENE,
                                     Event.EVENT.ACTOR_UPDATE_SEASON);
    }

    public override void eventHandle(Event e) {
        switch (e.name) {
            case Event.EVENT.OPEN_BATTLE_SCENE: {
                Director.Instance.loadScene("BattleScene", typeof(BattleSceneController));
                break;
            }
            case Event.EVENT.ACTOR_UPDATE_SEASON: {
                if (null != seasonHander) {
                    seasonHander.check();
                }
                break;
            }
        }
    }

    public void onClick(Button sender) {
        Transform spineNode = sender.gameObject.transform.FindChild("spine");
        if (null != spineNode) {
            SpineSprite spine = spineNode.gameObject.GetComponent<SpineSprite>();
            // The callback runs when "attack" finishes and switches the spine to "daiji"; buttons
            // without a "spine" child skip the animation but still reach the switch below.
            spine.playAnimation("attack", delegate(string animationName) {
                spine.playAnimation("daiji", true);
                return true;
            });
        }

        switch (sender.name) {
            case "Role_0": {
                Director.Instance.loadScene("PVE");
                break;
            }
            case "Role_1": {
                // Disabled before requesting, so repeated clicks cannot send further PVP requests
                // while loading is shown.
                sender.interactable = false;
                Director.Instance.Center.battle.requestPVPBattle();
                showLoading();
                break;
            }
            case "Role_2": {
                Director.Instance.loadScene("Teahouse");
                break;
            }
            case "Role_3": {
                Director.Instance.loadScene("BlackMarket");
                break;
            }
            case "Role_4": {
                Director.Instance.loadScene("Warehouse");
                break;
            }
            case "FunctionBtn": {
                Director.Instance.loadScene("KnapsackScene");
                break;
            }
            case "Notice": {
                noticePanel.SetActive(true);
                break;
            }
            case "noticeBackBtn": {
                noticePanel.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Each yield resumes on the next frame, so the light loop starts one frame before the lift
    /// loop.
    /// </summary>
    IEnumerator showAllUIEffect() {
        floor_4_lightEffect();
        yield return null;

        floor_5_liftEffect();
        yield return null;
    }

    /// <summary>
    /// The button stays disabled until the final CallFunc runs: 1 s out, 1 s hold and 0.5 s back
    /// make 2.5 s during which clicks are ignored.
    /// </summary>
    void floor_3_teapotEffect(Button sender) {
        sender.interactable = false;

        Move move = new Move(1f, new Vector3(51f, -18.5f, 0), true);
        Rotate rotate = new Rotate(1f, new Vector3(0, 0, -30.5f), true);
        Move moveBack = new Move(0.5f, new Vector3(24.8f, -61.6f, 0), true);
        Rotate rotateBack = new Rotate(0.5f, Vector3.zero, true);
        CallFunc finished = new CallFunc(() => {
            sender.interactable = true;
        });

        // The outgoing move and tilt are grouped in one Spawn, followed by a 1 s Delay, then the
        // return pair, then the callback that re-enables the button.
        sender.gameObject.runAction(new Sequence(new Spawn(new PELVABEX.Action[] { move, rotate }),
                                                 new Delay(1f),
                                                 new Spawn(new PELVABEX.Action[] { moveBack, rotateBack }),
                                                 finished));
    }

    void floor_4_lightEffect() {
        CallFunc lightOn = new CallFunc(() => {
            GameObjectExtension.setAlpha(floor4Light, 1f);
        });
        CallFunc lightOff = new CallFunc(() => {
            GameObjectExtension.setAlpha(floor4Light, 0f);
        });
        Fade fadeIn = new Fade(0.3f, 1f);
        Fade fadeOut = new Fade(1f, 0.3f);
        // The alpha is switched 0 then 1 five times, then the two fades and a 6 s Delay run; the
        // outer Repeat receives -1 as its count.
        Repeat flicker = new Repeat(5, new Sequence(lightOff, lightOn));
        Sequence loop = new Sequence(flicker, fadeOut, fadeIn, new Delay(6f));

        floor4Light.runAction(new Repeat(-1, loop));
    }

    void floor_5_liftEffect() {
        Move up = new Move(8f, new Vector3(286.3f, 130.3f, 0), true);
        Delay boardDelay = new Delay(1.2f);
        Move down = new Move(8f, new Vector3(286.3f, -159.9f, 0), true);
        Scale shrink = new Scale(8f, new Vector3(1f, 0, 1f));
        Delay lineDelay = new Delay(1.2f);
        Scale grow = new Scale(8f, Vector3.one);

        liftBoard.runAction(new Sequence(new EaseExponentialOut(up), boardDelay, new EaseExponentialOut(down)));
        liftLine.runAction(new Sequence(new EaseExponentialOut(shrink), lineDelay, new EaseExponentialOut(grow)));

        // Reschedules itself by method name, so the string must match. The motion takes 8 + 1.2 +
        // 8 = 17.2 s, which leaves 5 s idle before the next 22.2 s cycle.
        Invoke("floor_5_liftEffect", 22.2f);
    }

    public void onClickEffectNode(Button sender) {
        switch (sender.name) {
            case "cover": {
                // Rotates about a fixed world-space point around the z axis; an open cover turns
                // back by -40 and a closed one opens by +40.
                float angle = isOpened ? -40f : 40f;
                sender.transform.RotateAround(new Vector3(-2.2f, -3.6f, 0), Vector3.forward, angle);
                isOpened = !isOpened;
                break;
            }
            case "puppet-fox": {
                sender.interactable = false;

                Rotate turn = new Rotate(1.5f, new Vector3(0, 360f, 0), true);
                CallFunc finished = new CallFunc(() => {
                    sender.interactable = true;
                });

                sender.gameObject.runAction(new Sequence(turn, finished));
                break;
            }
            case "teapot": {
                floor_3_teapotEffect(sender);
                break;
            }
            case "sign": {
                sender.interactable = false;

                Rotate swingLeft = new Rotate(0.6f, new Vector3(0, 30f, 0), true);
                Rotate swingRight = new Rotate(0.6f, new Vector3(0, -30f, 0), true);
                Rotate center = new Rotate(0.6f, new Vector3(0, 0, 0), true);
                CallFunc finished = new CallFunc(() => {
                    sender.interactable = true;
                });

                // Four 0.6 s swings repeated three times give 3 × 4 × 0.6 = 7.2 s before the
                // button is re-enabled.
                sender.gameObject.runAction(new Sequence(new Repeat(3, new Sequence(swingLeft, center, swingRight, center)), finished));
                break;
            }
        }
    }

    public override SceneContext saveSceneContext() {
        SceneContext context = base.saveSceneContext();

        GameObject background = this.transform.FindChild("Background").gameObject;
        // The scroll content's anchoredPosition becomes the first user entry, which recoverScene
        // reads back as userInfo[0].
        context.push(new object[] { background.GetComponent<UnityEngine.UI.ScrollRect>().content.anchoredPosition });

        return context;
    }

    public override void recoverScene(SceneContext context) {
        base.recoverScene(context);

        // A context saved by another scene is ignored, so its userInfo is never cast to Vector2
        // here.
        if (gameObject.scene.name != context.sceneName) {
            return;
        }

        // The unboxing cast throws if the first entry is not a Vector2.
        Vector2 position = (Vector2)context.userInfo[0];
        GameObject background = this.transform.FindChild("Background").gameObject;
        background.GetComponent<UnityEngine.UI.ScrollRect>().content.anchoredPosition = position;
    }

}
