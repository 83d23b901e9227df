/*
 * Runs a paged main menu in which a Navigation bar and the content scroll view are kept on the
 * same index, and fills the pages from dispatcher events. Swiping a page selects the matching bar
 * button, and selections on the bar reach navigationChanged through its callback. That method
 * scrolls to the page, sets the visibility of the top bar and the setting button, and refreshes
 * the data caches the page shows. eventHandle passes each event's userInfo to MainSceneContents or
 * the top bar, or loads the PVE or battle scene, or opens tips and views. saveSceneContext pushes
 * the current page and the selected chapter, and recoverScene hands the two entries back to the
 * contents.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PELVABEX;

public class NewMainSceneController : SceneController {

    public Navigation bar;
    public ResourcesBar topBar;
    public Button settingBtn;
    public MainSceneContents contents;

    /// <summary>
    /// Static, so it outlives this controller. It is set only when a NOTICE event arrives, so a
    /// request that never answers leaves it false and the next Start asks again.
    /// </summary>
    private static bool alreadyShowNotice = false;

	public override void Start () {
        base.Start();

        Director.Instance.loginProgress = 0;
        // The page index is cast straight to Navigation.BUTTON, so the page order must match the
        // enum's numeric values.
        contents.scrollView.addPageViewChangedListener(delegate(int pageIndex, int prePageIndex) {
            bar.selectButton((Navigation.BUTTON)pageIndex, false);
        });

        bar.callback = navigationChanged;
        bar.selectButton(Navigation.BUTTON.PVE, true);
        resetTipsFlag();

        settingBtn.onClick.AddListener(() => { showSettingView(); });

        if (!alreadyShowNotice) {
            HttpRequestOrder.create(HttpRequestOrder.REQUEST.NOTICE).send();
        }

        showPackRewards();
	}

    void ShowNewBie(string key) {
    }


    void resetTipsFlag() {
        bool hasAchievement = Director.Instance.Center.achievement.hasSomeCompletedAchievements;
        bar.setTipsFlagOnNavigation(Navigation.BUTTON.ACHIEVEMENT, hasAchievement);
    }

    /// <summary>
    /// index serves both as the page to scroll to and as a Navigation.BUTTON. For example, TEAM
    /// hides both the top bar and the setting button and refreshes the actor and teamKnapsack
    /// caches, while PVE shows both and refreshes actor and knapsack.
    /// </summary>
    void navigationChanged(int index) {
        contents.scrollToIndex(index);
        topBar.selectedBtn = (Navigation.BUTTON)index;

        switch ((Navigation.BUTTON)index) {
            case Navigation.BUTTON.TEAM: {
                topBar.gameObject.SetActive(false);
                settingBtn.gameObject.SetActive(false);

                Director.Instance.Center.actor.updateCahce();
                Director.Instance.Center.teamKnapsack.updateCahce();

                break;
            }
            case Navigation.BUTTON.ACHIEVEMENT: {
                topBar.gameObject.SetActive(true);
                settingBtn.gameObject.SetActive(false);

                Director.Instance.Center.achievement.updateCahce();

                break;
            }
            case Navigation.BUTTON.PVE: {
                topBar.gameObject.SetActive(true);
                settingBtn.gameObject.SetActive(true);

                Director.Instance.Center.actor.updateCahce();
                Director.Instance.Center.knapsack.updateCahce();

                break;
            }
            case Navigation.BUTTON.PVP: {
                topBar.gameObject.SetActive(true);
                settingBtn.gameObject.SetActive(true);

                PVPView view = contents.pvpView;
                if (null != view) {
                    // The click handler is set again each time the PVP tab is chosen. With an
                    // empty team the alert's button sends PVE_CLICK_TOWN_TEAM_PANEL, which
                    // eventHandle turns into selecting the TEAM tab, and then destroys the alert;
                    // otherwise loading is shown and a battle is requested.
                    view.onClick(delegate {
                        if (Director.Instance.Center.actor.team.isEmpty) {
                            AlertView.create(AlertView.TYPE.SURE, this.transform, "alertView", delegate(int btnIndex, AlertView alertView) {
                                Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.PVE_CLICK_TOWN_TEAM_PANEL));
                                Object.Destroy(alertView.gameObject);
                            }).resetContent(Localization.value("队伍是空的！"));
                        } else {
                            showLoading();
                            Director.Instance.Center.battle.requestPVPBattle();
                        }
                    });
                }

                break;
            }
            case Navigation.BUTTON.BOOK: {
                settingBtn.gameObject.SetActive(false);
                topBar.gameObject.SetActive(true);

                Director.Instance.Center.book.updateCahce();

                break;
            }
        }
    }

    void OnEnable() {
        dispatcher.addEventListeners(eventHandle,
                                     Event.EVENT.TEAM_KNAPSACK_UPDATE,
                                     Event.EVENT.KNAPSACK_UPDATE,
                                     Event.EVENT.PVE_OPEN,
                                     Event.EVENT.PVE_ENTER_DUNGEON,
                                     Event.EVENT.HTTP_REQUEST_ERROR,
                                     Event.EVENT.TEAM_UPDATE,
                                     Event.EVENT.BIND,
                                     Event.EVENT.ACHIEVEMENT_UPDATE,
                                     Event.EVENT.ACTOR_UPDATE_MONEY,
                                     Event.EVENT.BOOK_UPDATE,
                                     Event.EVENT.SETTING_SHOW_NEWBIE,
                                     Event.EVENT.ACHIEVEMENT_OBTAIN_REWARDS,
                                     Event.EVENT.PVE_UPDATE_CHAPTER_INFO,
                                     Event.EVENT.PVE_UPDATE_UNLOCK_CHAPTER_INFO,
                                     Event.EVENT.PVE_TEAM_MEMBERS_UPDATE,
                                     Event.EVENT.PVE_CLICK_TOWN_TEAM_PANEL,
                                     Event.EVENT.PVE_UNLOCK_CHAPTER,
                                     Event.EVENT.OPEN_BATTLE_SCENE,
                                     Event.EVENT.NOTICE);
    }

    public override void eventHandle(Event e) {
        switch (e.name) {
            case Event.EVENT.PVE_OPEN: {
                // The "as" cast gives null for any other type, and info.isLock would then throw.
                ChapterInfo info = e.userInfo[0] as ChapterInfo;
                // A locked chapter triggers an unlock request. An unlocked one is recorded as
                // selectedChapter, which saveSceneContext also stores, before a new dungeon is
                // requested.
                if (info.isLock) {
                    Director.Instance.Center.pve.UnlockNextChapter(info.chapterId);
                } else {
                    PVE pve = Director.Instance.Center.pve;
                    pve.selectedChapter = info.chapterId;
                    pve.newDungeon();
                }

                break;
            }
            case Event.EVENT.PVE_ENTER_DUNGEON: {
                // The first entry is a success flag; failure shows a retry tip instead of leaving
                // the scene.
                bool ok = Extension.toBool(e.userInfo[0]);
                if (ok) {
                    Director.Instance.loadScene("PVE");
                } else {
                    Tools.showTips("稍后重试!", this.transform, new Vector2());
                }
                break;
            }
            case Event.EVENT.TEAM_UPDATE: {
                contents.updateTeam(e.userInfo);
                break;
            }
            case Event.EVENT.TEAM_KNAPSACK_UPDATE: {
                contents.updateTeamKnapsack(e.userInfo);
                break;
            }
            case Event.EVENT.PVE_TEAM_MEMBERS_UPDATE: {
                contents.updatePveTeamMembers(e.userInfo);
                break;
            }
            case Event.EVENT.PVE_CLICK_TOWN_TEAM_PANEL: {
                bar.selectButton(Navigation.BUTTON.TEAM, false);
                break;
            }
            case Event.EVENT.KNAPSACK_UPDATE: {
                contents.updateKnapsack(e.userInfo);
                break;
            }
            case Event.EVENT.ACHIEVEMENT_UPDATE: {
                contents.updateAchievement(e.userInfo);
                // The fourth entry is the completion flag. Only a completion raises the
                // achievement tip flag; it is cleared through resetTipsFlag after rewards are
                // obtained.
                bool completed = Extension.toBool(e.userInfo[3]);

                if (completed) {
                    showTips("达成新成就！");
                    bar.setTipsFlagOnNavigation(Navigation.BUTTON.ACHIEVEMENT, true);
                }

                break;
            }
            case Event.EVENT.ACHIEVEMENT_OBTAIN_REWARDS: {
                contents.didObtainRewards(e.userInfo, topBar);
                resetTipsFlag();

                break;
            }
            case Event.EVENT.BOOK_UPDATE: {
                contents.updateBookView();
                break;
            }
            case Event.EVENT.HTTP_REQUEST_ERROR: {
                HttpRequestOrder.ERROR error = (HttpRequestOrder.ERROR)e.userInfo[0];
                // The error code is removed from the event's own list, so handleHttpError sees the
                // remaining entries starting at index 0.
                e.userInfo.RemoveAt(0);
                contents.handleHttpError(error, e.userInfo);
                break;
            }
            case Event.EVENT.PVE_UPDATE_CHAPTER_INFO: {
                contents.updateChapterInfo(e.userInfo);
                break;
            }
            case Event.EVENT.PVE_UNLOCK_CHAPTER: {
                contents.unlockChapter(e.userInfo[0] as ChapterInfo, true);
                break;
            }
            case Event.EVENT.PVE_UPDATE_UNLOCK_CHAPTER_INFO: {
                contents.updateLockedChapterNeededGoods(e.userInfo);
                break;
            }
            case Event.EVENT.ACTOR_UPDATE_MONEY: {
                // foreach casts every entry to Actor.MONEY and throws if any entry has another
                // type.
                foreach (Actor.MONEY type in e.userInfo) {
                    topBar.updateResources(type);
                }

                break;
            }
            case Event.EVENT.SETTING_SHOW_NEWBIE: {
                NewbiePanel.createAllNewbie(this.transform);
                break;
            }
            case Event.EVENT.BIND: {
                bool result = Extension.toBool(e.userInfo[0]);
                // When both the result and the show flag are true, a re-login tip is shown and the
                // scene is popped via invoke. That break leaves the switch, so it skips the
                // SettingView update; every other case passes the result to an open SettingView.
                if (result) {
                    bool show = Extension.toBool(e.userInfo[1]);
                    if (show) {
                        Tools.showTips("绑定成功，需重新登陆", this.transform, new Vector2());
                        invoke(1, delegate {
                            Director.Instance.popScene();
                        });
                        break;
                    }
                }
                
                if(null != this.transform.FindChild("SettingView")) {
                    this.transform.FindChild("SettingView").GetComponent<SettingView>().updateBindStatus(Extension.toBool(e.userInfo[0]));
                }

                break;
            }
            case Event.EVENT.OPEN_BATTLE_SCENE: {
                Director.Instance.loadScene("BattleScene", typeof(BattleSceneController));
                break;
            }
            case Event.EVENT.NOTICE: {
                alreadyShowNotice = true;
                // The "as" cast gives null if the first entry is not a List<NoticeInfo>.
                NoticeView.create(e.userInfo[0] as List<NoticeInfo>, this.transform);
                break;
            }
        }
    }

    void showSettingView() {
        // The guard keeps at most one SettingView. The Mark callback destroys the view when the
        // tapped point falls outside its "frame" child.
        if (null != this.transform.FindChild("SettingView"))
            return ;

        GameObject view = Tools.createPrefab("NewUI/SettingView", "SettingView", this.transform);
        if (null != view) {
            view.GetComponent<Mark>().onClicked = delegate(Vector3 offset) {
                if (!GameObjectExtension.containsPoint(view.transform.FindChild("frame").gameObject, offset)) {
                    Object.Destroy(view);
                }
            };
        }
    }

    void showTips(string content) {
        Transform tipsNode = this.transform.FindChild("tips");

        tipsNode.gameObject.SetActive(true);
        tipsNode.GetComponentInChildren<Text>().text = content;
        // Running actions are stopped first, so a new tip restarts the slide instead of competing
        // with an older one. The tip moves to x 233 in 0.2 s, to 222 in 0.01 s, holds 1 s, leaves
        // to 498 in 0.1 s and is hidden, about 1.31 s in all.
        tipsNode.gameObject.stopAllAction();
        Move slideIn = new Move(0.2f, new Vector3(233, tipsNode.localPosition.y, 0), true);
        Move settle = new Move(0.01f, new Vector3(222, tipsNode.localPosition.y, 0), true);
        Delay stay = new Delay(1);
        Move end = new Move(0.1f, new Vector3(498, tipsNode.localPosition.y, 0), true);
        CallFunc hide = new CallFunc(()=>{
            tipsNode.gameObject.SetActive(false);
        });

        tipsNode.gameObject.runAction(new Sequence(slideIn,settle, stay, end, hide));
    }

    public override void recoverScene(SceneContext context) {
        base.recoverScene(context);

        // A context saved by another scene is ignored.
        if (gameObject.scene.name != context.sceneName) {
            return;
        }

        if (null != contents) {
            // Entries follow push order: [0] is the page and [1] goes to showTownAtIndex.
            contents.scrollToIndex(Extension.toInt(context.userInfo[0]));

            PVEView pveView = contents.pveView;
            if (null != pveView) {
                pveView.showTownAtIndex(Extension.toInt(context.userInfo[1]));
            }
        }
    }

    public override SceneContext saveSceneContext() {
        SceneContext context = base.saveSceneContext();

        // The push order fixes the indices that recoverScene reads, so these two lines must stay
        // in this order.
        context.push(new object[] { contents.currentPage });
        context.push(new object[] { Director.Instance.Center.pve.selectedChapter });

        return context;
    }

}
