/*
 * Drives the battle scene: it finds the canvas nodes and builds both decks and formations, then
 * turns dispatcher events into changes to the Battle model, the two DeckLayer hands, treasure
 * boxes, scores and bust points. Setup runs in two stages. Start caches nodes, and a coroutine
 * creates explorers and decks across fixed-update waits. GAME_START then starts the round timer
 * and a socket heartbeat, which raises a network alert when replies stop. Explorer positions are
 * encoded as seatID * 10 + slot, so seat 2, slot 3 is 23, and dividing by 10 recovers the seat in
 * every lookup. GAME_OVER or a failed heartbeat clears the battle and pops the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using PELVABEX;

public class BattleSceneController : SceneController {
    
    [HideInInspector]
    public GameObject canvas;
    [HideInInspector]
    public GameObject explorersPanel;
    [HideInInspector]
    public GameObject enemyScoreNode;
    [HideInInspector]
    public GameObject ownerScoreNode;
    [HideInInspector]
    public Transform cardTips;
    [HideInInspector]
    public Transform bustPoint;

    /// <summary>
    /// Both formations stay null until the second wait in initNeedData, so handlers that touch them
    /// assume setup has finished.
    /// </summary>
    private Embattle embattleEnemy;
    private Embattle embattleOwner;
    private Actor actor;
	private Battle battleMgr;
	private DeckLayer deckOwner;
	private DeckLayer deckEnemy;

    /// <summary>
    /// Seconds a sent heartbeat may go unanswered before the connection is treated as lost.
    /// </summary>
    private const float timeOut = 10f;
    private PELVABEX.Timer heartTicker = null;
    /// <summary>
    /// -1 means no heartbeat is awaiting a reply. A value of 0 or more is the time, in 3-second
    /// steps, since the last heartbeat was sent.
    /// </summary>
    private float waitedTimeForResponse = -1f;

    /// <summary>
    /// Sentinel passed to score callbacks when no box position exists, so updateScore can skip the
    /// floating "+ 1" tip.
    /// </summary>
    private static Vector3 InvaildVector = new Vector3(-9210f, -9210f);

    public DeckLayer OwnerDeck { get { return deckOwner; } }
    public DeckLayer EnemyDeck { get { return deckEnemy; } }

	/// <summary>
	/// Any seat that is not the owner's, including an unknown one, resolves to the enemy deck.
	/// </summary>
	public DeckLayer deckBySeatID(int seatID) {
		return deckOwner.seatID == seatID ? deckOwner : deckEnemy;
	}

	/// <summary>
	/// Only caches scene nodes here. Decks and formations are built later by initNeedData, after
	/// frame waits.
	/// </summary>
	public override void Start() {
		base.Start ();

        actor = Director.Instance.Center.actor;

		canvas = GameObject.Find ("Canvas");
		explorersPanel = canvas.transform.FindChild ("ExplorersPanel").gameObject;
		battleMgr = Director.Instance.Center.at (DataCenter.TKEY.BATTLE) as Battle;

		cardTips = canvas.transform.FindChild ("cardTips");
        Transform score = canvas.transform.FindChild("Score");
        enemyScoreNode = score.FindChild("enemy").FindChild("Text").gameObject;
        ownerScoreNode = score.FindChild("onwer").FindChild("Text").gameObject;

        bustPoint = canvas.transform.FindChild ("BustPoint");

		StartCoroutine (initNeedData ());
	}

	/// <summary>
	/// The fixed-update waits spread the work over frames. createExplorers must finish before the
	/// formations are read, because it fills them with the players' explorers.
	/// </summary>
	IEnumerator initNeedData() {
		yield return new WaitForFixedUpdate ();
		createExplorers ();
		
		yield return new WaitForFixedUpdate ();
		ChooseFreeCard.autoSelect ();
		embattleOwner = explorersPanel.transform.FindChild ("embattleOwner").gameObject.GetComponent<Embattle> ();
		embattleEnemy = explorersPanel.transform.FindChild ("embattleEnemy").gameObject.GetComponent<Embattle> ();
		registerTouchListener (embattleOwner);
		registerTouchListener (embattleEnemy);

		yield return new WaitForFixedUpdate ();
		Debug.LogWarning ("开始战斗");

		SoundManager.instance.playMusic ("background-battle", true);
	}

    /// <summary>
    /// Only the events listed here reach eventHandle, so handling a new event needs both an entry
    /// here and a case there.
    /// </summary>
    private void OnEnable() {
        dispatcher.addEventListeners(eventHandle, new Event.EVENT[] {
            Event.EVENT.SOCKET_KEEP_ALIVE,
            Event.EVENT.GAME_START,
            Event.EVENT.CLICK_EXPLORER,
            Event.EVENT.C_PLAY_CARD,
            Event.EVENT.S_DISCARD_CARD,
            Event.EVENT.S_PLAY_CARD,
            Event.EVENT.GET_TREASURE_BOX,
            Event.EVENT.TREASURE_BOX_OPEN,
            Event.EVENT.TREASURE_BOX_ALL_OPEN,
            Event.EVENT.TREASURE_BOX_OPEN_FOR_ENEMY,
            Event.EVENT.GAME_OVER,
            Event.EVENT.GAME_OVER_REWARDS,
            Event.EVENT.CANCEL_PLAY_CARD,
            Event.EVENT.DID_PLAY_CARD,
            Event.EVENT.C_INVALID_PLAY_CARD,
            Event.EVENT.S_GET_A_CARD,
            Event.EVENT.GAME_NOT_AVAILABLE,
            Event.EVENT.CHECK_PLAY_CARD_CONTEXT
        });
    }

    /// <summary>
    /// Idempotent: a running ticker is kept. Each 3-second tick either sends a heartbeat and marks
    /// it pending, or adds 3 to the pending wait. A missing reply reads 3, 6, 9, then 12, and 12
    /// &gt;= 10 raises the error on the fourth tick after sending. SOCKET_KEEP_ALIVE resets the
    /// wait to -1, so the next tick sends again.
    /// </summary>
    private void startSocketHeartBeat() {
        if (heartTicker != null) {
            return;
        }
        waitedTimeForResponse = -1f;
        heartTicker = new PELVABEX.Timer("socketHeartTicker", 3f, true, delegate () {
            if (waitedTimeForResponse >= 0f) {
                waitedTimeForResponse += 3f;
                if (waitedTimeForResponse >= timeOut) {
                    stopHeartBeat(true);
                }
            } else if (!sendHeartBeat()) {
                stopHeartBeat(true);
            } else {
                waitedTimeForResponse = 0f;
            }
        });
        heartTicker.start(0f, true);
    }

    /// <summary>
    /// With error set, it shows a one-button alert whose confirm clears the battle and leaves the
    /// scene. A normal stop only cancels the ticker.
    /// </summary>
    private void stopHeartBeat(bool error = false) {
        if (heartTicker != null) {
            heartTicker.stop();
            heartTicker = null;
        }
        if (error) {
            AlertView _alert = AlertView.create(AlertView.TYPE.SURE, transform, "alertView", delegate (int index, AlertView view) {
                clearBattleThings();
                gameOver();
            });
            _alert.resetContent("发现网络异常！");
        }
    }

    private bool sendHeartBeat() {
        if (null == actor || string.IsNullOrEmpty(actor.token)) {
            return false;
        }
        // Packet layout: heartbeat code, token length, then token string.
        ByteArray _data = new ByteArray();
        _data.writeInt(ReadSteamHandler.SERVER_CODE.C_HEART_BEAT);
        _data.writeInt(actor.token.Length);
        _data.writeString(actor.token);
        Director.Instance.sendDataToServer(_data);
        return true;
    }

    public override void eventHandle(Event e) {
        switch (e.name) {
        // userInfo[0] maps seatID to each player's chosen free card. The round timer gets the
        // smaller of leftTime and timeInterval, truncated: 45.7 and 30 give 30. The heartbeat
        // starts only from this event.
        case Event.EVENT.GAME_START:
            hideSelectedFreeCardLayer(e.userInfo[0] as Dictionary<int, Card>);
			RoundTimer _timer = GameObject.Find("RoundTimer").GetComponent<RoundTimer>();
			int _remainTime = (int)Mathf.Min(actor.leftTime, actor.timeInterval);
            _timer.start(_remainTime, null);
            
            Debug.Log("start game!!");

            battleMgr.init();
            
            TimeProgress _timeProgress = deckOwner.transform.FindChild("TimeProgress").gameObject.GetComponent<TimeProgress>();
			_timeProgress.startLoop(20.0f);
            startSocketHeartBeat();
            break;
        case Event.EVENT.SOCKET_KEEP_ALIVE:
            waitedTimeForResponse = -1f;
            break;
		// userInfo[0] is an encoded position. Only the actor's own explorers react, and only when
		// the model accepts the box request.
		case Event.EVENT.CLICK_EXPLORER:
			int _index = (int)e.userInfo[0];
			if (_index / 10 == actor.seatID) {
				Explorer _role = battleMgr.getExplorerByPosition(_index);
				bool _canOpen = _role.requestTreasureBox();
				if (_canOpen) {
					explorerSprite(_role).GetComponent<ExplorerSprite>().playAnimationByEvent("click");
				}
			}
            break;
        case Event.EVENT.GET_TREASURE_BOX:
            // userInfo holds seat, slot, box string, box int, bust point and an optional free flag
            // at index 5. Boxes for missing explorers, or for explorers that already carry one,
            // are ignored.
            int _position = (int)e.userInfo[0] * 10 + (int)e.userInfo[1];
            Explorer _role1 = battleMgr.getExplorerByPosition(_position);
			if (_role1 != null && !_role1.hasTreasureBox ()) {
				bool _free = e.userInfo.Count > 5 ? Extension.toBool(e.userInfo [5]) : false;
				_role1.didGetTheTreasureBox((string)e.userInfo[2], (int)e.userInfo[3], _free);
				createTreasureBox (_role1);
				updateBustPoint ((int)e.userInfo[4], (int)e.userInfo [0], delayToRecover: 0, orignalValue: -1);
			}
            break;
        case Event.EVENT.TREASURE_BOX_OPEN:
			// userInfo holds seat, slot, score, bust point and the card list. Cards fly from the
			// opened box, or from the origin when there is no box.
			int _fSeatID = (int)e.userInfo[0];
			bool _isActor = _fSeatID == actor.seatID;
			int _fPosition = _fSeatID * 10 + (int)e.userInfo[1];
			GameObject _fBox = openTreasureBox (battleMgr.getExplorerByPosition (_fPosition), delegate(Vector3 offset) {
				updateScore ((int)e.userInfo [2], _isActor, offset);
			});
			updateBustPoint ((int)e.userInfo[3], _fSeatID, delayToRecover: 0, orignalValue: -1);

			DeckLayer _deck = _isActor ? deckOwner : deckEnemy;
			Player _fPlayer = battleMgr.getPlayerBySeatID (_fSeatID);
			foreach (Card _card in e.userInfo[4] as ArrayList) {
				// A card appears in the deck only when the player model accepts it.
				if(_fPlayer.addCard(_card)) {
					Vector3 _pos = _fBox == null ? Vector3.zero : _fBox.transform.position;
					_deck.addCard(_card, _pos);
				}
			}
            break;
		case Event.EVENT.TREASURE_BOX_OPEN_FOR_ENEMY:
			// The box belongs to the explorer at seat userInfo[0], but the score and cards go to
			// seat userInfo[2]. The bust point is updated for the box owner's seat.
			int _tSeatID = Extension.toInt(e.userInfo [2]);
			bool _isActor1 = _tSeatID == actor.seatID;
			int _tPosition = Extension.toInt(e.userInfo[0]) * 10 + (int)e.userInfo[1];
			GameObject _tBox = openTreasureBox(battleMgr.getExplorerByPosition(_tPosition), delegate(Vector3 offset) {
				updateScore (Extension.toInt(e.userInfo [3]), _isActor1, offset);
			});
			updateBustPoint (Extension.toInt(e.userInfo[4]), Extension.toInt(e.userInfo[0]), delayToRecover: 0, orignalValue: -1);

			DeckLayer _deck1 = _isActor1 ? deckOwner : deckEnemy;
			Player _tPlayer = battleMgr.getPlayerBySeatID (_tSeatID);
			foreach (Card _card in e.userInfo[5] as ArrayList) {
				if(_tPlayer.addCard(_card)) {
					Vector3 _pos = _tBox == null ? Vector3.zero : _tBox.transform.position;
					_deck1.addCard(_card, _pos);
				}
			}
            break;
		case Event.EVENT.TREASURE_BOX_ALL_OPEN:
			// With four or more entries, userInfo is seat, score, bust point, cards. With three it
			// is seat, score, cards, and the bust point is left unchanged.
			int _seatID = (int)e.userInfo [0];
			bool _isActor2 = _seatID == actor.seatID;
			List<GameObject> _boxes = openAllTreasureBoxAtSeat (_seatID, delegate(Vector3 offset) {
				updateScore (Extension.toInt(e.userInfo [1]), _isActor2, offset);
			});
			ArrayList _cards = e.userInfo.Count > 3 ? e.userInfo [3] as ArrayList : e.userInfo [2] as ArrayList;
			if(e.userInfo.Count > 3) {
				updateBustPoint ((int)e.userInfo[2], _seatID, delayToRecover: 0, orignalValue: -1);
			}

			DeckLayer _deck2 = _isActor2 ? deckOwner : deckEnemy;
			Player _seatPlayer = battleMgr.getPlayerBySeatID (_seatID);
			foreach (Card _card in _cards) {
				// Each card starts from a randomly picked opened box. If no box is picked, it
				// starts from the origin.
				GameObject _box = Extension.random<GameObject>(_boxes);
				if(_seatPlayer.addCard(_card)) {
					_deck2.addCard(_card, _box == null ? Vector3.zero : _box.transform.position);
				}
			}
			_boxes.Clear ();
            break;
		case Event.EVENT.GAME_NOT_AVAILABLE:
		{
			// The server reports the game as unusable, so the same alert-and-leave path as a
			// heartbeat timeout runs.
			stopHeartBeat(true);
		}
		break;
        case Event.EVENT.GAME_OVER:
            {
				// The heartbeat stops without an alert here, because ending the game is expected.
				stopHeartBeat(false);
                clearBattleThings();
                int _winSeatID = (int)e.userInfo[0];
                GameObject _gameOverPanel = Tools.createPrefab("GameOverPanel", "GameOverPanel", transform);
                GameOverPanel _form = _gameOverPanel.GetComponent<GameOverPanel>();
                deckOwner.clear();
                deckEnemy.clear();
                _form.gameOver(_winSeatID);
                // The scene is left only when the player clicks the result panel, after the model
                // is told the winner.
                _form.onClick(delegate () {
                    battleMgr.gameOver(_winSeatID);
                    this.gameOver();
                });
                break;
            }
        case Event.EVENT.GAME_OVER_REWARDS:
            {
                // Rewards are shown only if the GameOverPanel from GAME_OVER still exists.
                if (transform.FindChild("GameOverPanel"))
                {
                    GameOverPanel _form = transform.FindChild("GameOverPanel").gameObject.GetComponent<GameOverPanel>();
                    _form.showRewards(e.userInfo[0] as List<Thing>);
                }
                break;
            }
        case Event.EVENT.C_PLAY_CARD:
            {
                Card _card = e.userInfo[0] as Card;
                if(_card == null) {
                    break;
                }

                // Both formations hold the pending card so either can accept the drop.
                embattleEnemy.cardTryToPlay = _card;
                embattleOwner.cardTryToPlay = _card;
                showCardTips(_card.description);
                break;
            }
		case Event.EVENT.CHECK_PLAY_CARD_CONTEXT:
			{
				// The drop position is offered to the own formation first, then to the enemy's. If
				// neither accepts it, any pending card is cancelled through the dispatcher.
				Vector2 _pos = (Vector2)e.userInfo[0];
				bool _ret = embattleOwner.checkThePlayCardContext(_pos);
				if(_ret) {
					break;
				}

				_ret = embattleEnemy.checkThePlayCardContext(_pos);
				if(_ret) {
					break;
				}

				if(embattleOwner.cardTryToPlay != null) {
					Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.CANCEL_PLAY_CARD, embattleOwner.cardTryToPlay));
				}
			}
			break;
        case Event.EVENT.DID_PLAY_CARD:
            {
                hideCardTips();
                // Playing a card starts the owner's card cooldown.
                deckOwner.resetCardCDTime(battleMgr.cdForCard);
                embattleEnemy.cardTryToPlay = null;
                embattleOwner.cardTryToPlay = null;

                Card _card = e.userInfo[0] as Card;
                battleMgr.playCard(_card.serialNo, Extension.toInt(e.userInfo[1]), Extension.toInt(e.userInfo[2]));
                
                // 在播放牌之前，就先隐藏要播的牌
                Item _item = deckOwner.findTheItemByCard(_card);
                // On a frosted deck, the emptied slot is frozen before the item is hidden.
                if (_item != null) {
					if(deckOwner.frosted) {
						deckOwner.frozeCardSlot(_item.index);
					}
                    _item.node.SetActive(false);
                }
                break;
            }
        case Event.EVENT.CANCEL_PLAY_CARD:
            {
                embattleEnemy.cardTryToPlay = null;
                embattleOwner.cardTryToPlay = null;
                hideCardTips();
                if (e.userInfo.Count > 0 && e.userInfo[0] is Card) {
                    Card _card = e.userInfo[0] as Card;
                    // A card with no targets is played on cancel instead of returned. Target type
                    // 1 aims at the enemy seat, any other type at the actor's own seat. The early
                    // return skips the hand-restoring step below.
                    if (_card.targetNumber <= 0) {
                        int _targetSeatID = _card.targetType == 1 ? battleMgr.getEnemyOfPlayer(actor.seatID).seatID : actor.seatID;
						battleMgr.playCard (_card.serialNo, _targetSeatID);
						deckOwner.resetCardCDTime(battleMgr.cdForCard);
						return;
                    }
					// The card goes back to whichever deck accepts it, trying the owner's first.
					if(!deckOwner.cancelToPlay(_card)) {
						deckEnemy.cancelToPlay(_card);
					}
                }
                break;
            }
        case Event.EVENT.S_DISCARD_CARD:
            {
                handleDiscardCard(e.userInfo);
                break;
            }
        case Event.EVENT.S_PLAY_CARD:
            {
                handlePlayingCard(e.userInfo);
                break;
            }
		case Event.EVENT.C_INVALID_PLAY_CARD:
			{
				// The rejected item is put back into its owner's deck if the player model takes
				// the card again. The actor's cooldown is cleared so the card can be retried at
				// once.
				Item _item = e.userInfo[0] as Item;
				Player _player = battleMgr.getPlayerBySeatID(_item.seatID);
				if(_player.addCard(_item.cardItem)) {
					DeckLayer _invalidDeck = _player.isActor() ? deckOwner : deckEnemy;
					_invalidDeck.insertCardItem(_item);
				}
				if(_player.isActor()) {
					deckOwner.resetCardCDTime(0);
				}
			}
            break;
        case Event.EVENT.S_GET_A_CARD:
            {
                // userInfo is free flag, seat, then card.
                int _getSeatID = Extension.toInt(e.userInfo[1]);
                Player _player = battleMgr.getPlayerBySeatID(_getSeatID);
				Card _card = e.userInfo[2] as Card;
				_card.isFreeCard = Extension.toBool(e.userInfo[0]);
				if (_player.addCard(_card)) {	
					DeckLayer _getDeck = _getSeatID == actor.seatID ? deckOwner : deckEnemy;
					_getDeck.addCard(_card);
				}
            }
            break;
        default:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Slides the tip panel off to x -492 in 0.05 s, then deactivates it. Calling it while the
    /// panel is inactive does nothing.
    /// </summary>
    private void hideCardTips() {
        if(cardTips.gameObject.activeSelf == false) {
            return;
        }
		cardTips.gameObject.stopAllAction ();
        Move _move = new Move(0.05f, new Vector3(-492, cardTips.localPosition.y, 0), true);
        CallFunc _func = new CallFunc(delegate () {
            cardTips.gameObject.SetActive(false);
        });
		cardTips.gameObject.runAction (new Sequence(_move, _func));
    }

    private void showCardTips(string tips) {
		// Stopping running actions first keeps a pending hide from deactivating the panel after it
		// reappears. The panel moves to x -200, then settles back to -229.8.
		cardTips.gameObject.stopAllAction ();
        cardTips.gameObject.SetActive(true);
        cardTips.GetComponentInChildren<Text>().text = tips;
        Move _move1 = new Move(0.2f, new Vector3(-200, cardTips.localPosition.y, 0), true);
        Move _move2 = new Move(0.04f, new Vector3(-229.8f, cardTips.localPosition.y, 0), true);
		cardTips.gameObject.runAction(new Sequence(_move1, _move2));
    }

    /// <summary>
    /// Collects only the boxes that actually opened. The callback still runs once for each
    /// explorer, via InvaildVector where there was no box, so the score updates even when nothing
    /// opens.
    /// </summary>
    public List<GameObject> openAllTreasureBoxAtSeat(int seatID, IDelegate.callback_position callback) {
        List<GameObject> _allBoxes = new List<GameObject>();
		Player _player = battleMgr.getPlayerBySeatID(seatID);
		foreach (Explorer role in _player.roles) {
            GameObject _box = openTreasureBox (role, callback);
			if(_box != null) {
				_allBoxes.Add(_box);
			}
		}
		return _allBoxes;
    }

    /// <summary>
    /// Stops input and timers and hides both formations. It does not leave the scene; gameOver does
    /// that.
    /// </summary>
    private void clearBattleThings()
    {
		RoundTimer _timer = GameObject.Find("RoundTimer").GetComponent<RoundTimer>();
		if (null != _timer) {
			_timer.stop();
		}
        
        removeTouchListener(explorersPanel.transform.FindChild("embattleOwner").gameObject.GetComponent<Embattle> ());
		removeTouchListener(explorersPanel.transform.FindChild("embattleEnemy").gameObject.GetComponent<Embattle> ());
		removeTouchListener (deckOwner);

        explorersPanel.transform.FindChild("embattleOwner").gameObject.SetActive(false);
        explorersPanel.transform.FindChild("embattleEnemy").gameObject.SetActive(false);

		battleMgr.stopWeather ();
    }

    /// <summary>
    /// Leaves the battle: it clears the model, pops the scene, closes the socket and clears all
    /// PELVABEX timers, then restarts the Director's own heartbeat.
    /// </summary>
    private void gameOver() {
        Director.Instance.StopAllCoroutines();
        battleMgr.clear();
        Director.Instance.popScene();
        Director.Instance.shutDownSocket();
        PELVABEX.TimerManager.Instance.clear();
        Director.Instance.stopHeartBeat();
        Director.Instance.startHeartBeat();
    }

    // 打出的牌
    private void handlePlayingCard(ArrayList context) {
        // context is seat, card id, then a second number used for the new Card. The actor's card
        // is found in hand by serial number.
        Card _card = new Card(Extension.toInt(context[2]), Extension.toInt(context[1]));
        int _seatID = (int)context[0];
        
        Player _player = battleMgr.getPlayerBySeatID (_seatID);
		Item _item = null;
		if (null != _player) {

		    // 对方播放的牌是，卡牌是随机的，所以手牌中可可能没有
            if (_seatID == actor.seatID) { 
                Card _hand = _player.removeCard(_card.serialNo);
    			if (_hand != null) {
    				_item = deckOwner.remove (_hand, true);
    			}
            } else {
                // The enemy's hand is not known locally, so a random card is removed and
                // relabelled with the played card's id.
                Card _random = _player.randomGetACard(autoRemoved: true);
                if (_random != null) {
                    _random.resetCardId((int)context[1]);
                    _item = deckEnemy.remove(_random, true);
                    if(deckEnemy.frosted) {
                        deckEnemy.frozeCardSlot(_item.index);
                    }
                }

            }

            // When no hand card matched, a fresh Item is built so the effect still plays.
            if (_item == null) {
				_item = new Item (_card, true);
				_item.seatID = _seatID;
            }


            // The item is hidden and handed to the battle's effect context, which plays the card.
            _item.hiden();
            battleMgr.addCardToEffectContext(_item);
		}
    }

    // 搜牌
    private void handleDiscardCard(ArrayList context) {
        // context is seat, card id, then the owner's serial number. The actor's discard also
        // restarts the own card cooldown. For the enemy, a random hidden card is relabelled and
        // removed.
        int _seatID = (int)context[0];
        Player _player = battleMgr.getPlayerBySeatID(_seatID);
		if (null != _player) {
	        if (_seatID == actor.seatID) { // 对方搜掉
	            deckOwner.resetCardCDTime(battleMgr.cdForCard);
	            Card _card = _player.removeCard((int)context[2]);
				if (_card != null) {
					deckOwner.remove (_card, false);
				}
	        } else {
				Card _random = _player.randomGetACard(autoRemoved: true);
				if (_random != null) {
                    _random.resetCardId((int)context[1]);
                    deckEnemy.remove(_random, false);
				}
	        }
		}
    }

    /// <summary>
    /// Adds each seat's free card to its player and deck as a free card. The enemy's copy gets a
    /// new local serial number, while the actor's keeps its own.
    /// </summary>
    private void hideSelectedFreeCardLayer(Dictionary<int, Card> infos) {
        foreach (int _seatID in infos.Keys) {
            Card _card = infos[_seatID];
            Player _player = battleMgr.getPlayerBySeatID(_seatID);
            _player.addCard(_card);
            _card.isFreeCard = true;
            if (_seatID == actor.seatID) {
                deckOwner.addCard(_card);
            } else {
                _card.serialNo = Card.nextCardSerialNo();
                deckEnemy.addCard(_card);
            }
        }
    }

    private void showSelectedFreeCardLayer() {
		// If leftTime does not exceed timeInterval, the round timer starts directly, so 25 against
		// 30 starts it at 25. Otherwise the free-card chooser is opened and wired for touch.
		float _interval = actor.leftTime - actor.timeInterval;
		if (_interval <= 0) {
			RoundTimer _timer = GameObject.Find("RoundTimer").GetComponent<RoundTimer>();
			_timer.start((int)actor.leftTime);
		} else {
			GameObject _chooseFreeCardObject = Tools.createPrefab ("ChooseFreeCard", "ChooseFreeCard", canvas.transform);
			registerTouchListener(_chooseFreeCardObject.GetComponent<ChooseFreeCard>());
		}
    }

    /// <summary>
    /// The deck assignment follows isActor, while the formation choice compares seat IDs. Each deck
    /// is reset to its seat with 5 slots before it receives the player's existing cards. Only the
    /// owner deck gets touch input.
    /// </summary>
    public void createExplorers() {
        foreach (Player _player in battleMgr.gamePlayers) {
            DeckLayer _deck;
            if (_player.isActor()) {
                GameObject _ownerNode = canvas.transform.FindChild("DeckOwner").gameObject;
                deckOwner = _ownerNode.AddComponent<DeckLayer>();
                _deck = deckOwner;
                registerTouchListener(deckOwner);
            } else {
                GameObject _enemyNode = canvas.transform.FindChild("DeckEnemy").gameObject;
                deckEnemy = _enemyNode.AddComponent<DeckLayer>();
                _deck = deckEnemy;
            }
            _deck.reset(_player.seatID, 5);

            bool _isOwner = actor.seatID == _player.seatID;
            GameObject _embattle = explorersPanel.transform.FindChild(_isOwner ? "embattleOwner" : "embattleEnemy").gameObject;
            _embattle.GetComponent<Embattle>().embattleExplorers(_player.roles, _isOwner);

            foreach (Card _card in _player.cards) {
                _deck.addCard(_card);
            }
        }
    }

    /// <summary>
    /// Any seat other than the actor's maps to the enemy formation.
    /// </summary>
    public Embattle findEmbattleBySeatId(int seatID) {
        string _name = actor.seatID == seatID ? "embattleOwner" : "embattleEnemy";
        return explorersPanel.transform.FindChild(_name).gameObject.GetComponent<Embattle>();
    }

    public GameObject createTreasureBox(Explorer role) {
        return findEmbattleBySeatId(role.position / 10).createTreasureBox(role);
    }

    public GameObject treasureBoxOfExplorer(Explorer role) {
        TreasureBoxInfo _info = role.currentBox;
        if (_info == null) {
            return null;
        }
        return treasureBoxByInfo(_info);
    }

    /// <summary>
    /// explorerId is an encoded position, so dividing by 10 gives the formation's seat.
    /// </summary>
    public GameObject treasureBoxByInfo(TreasureBoxInfo info) {
        return findEmbattleBySeatId(info.explorerId / 10).treasureBoxById(info.serialNo);
    }

    public GameObject explorerSprite(Explorer role) {
        return findEmbattleBySeatId(role.position / 10).explorerSpineAtIndex(role.position);
    }

    /// <summary>
    /// Without a callback, nothing opens and null is returned. Otherwise the callback always gets a
    /// value: InvaildVector on every failure path, or the box's own call through TreasureBox.open.
    /// </summary>
    public GameObject openTreasureBox(Explorer role, IDelegate.callback_position callback = null) {
        if (callback == null) {
            return null;
        }

        if (null == role || !role.hasTreasureBox()) {
            callback(InvaildVector);
            return null;
        }

        TreasureBoxInfo _info = role.treasureBoxDidOpen();
        if (_info == null) {
            callback(InvaildVector);
            return null;
        }

        GameObject _box = treasureBoxByInfo(_info);
        if (null != _box) {
            _box.GetComponent<TreasureBox>().open(callback);
        } else {
            callback(InvaildVector);
        }
        return _box;
    }

    /// <summary>
    /// delta is passed to the explorer's current box, if both the box and its node exist.
    /// </summary>
    public void updateTreasureBoxTime(Explorer role, float delta) {
        if (null == role || !role.hasTreasureBox()) {
            return;
        }

        GameObject _box = treasureBoxOfExplorer(role);
        if (null != _box) {
            _box.GetComponent<TreasureBox>().updateLeftTime(delta);
        }
    }

    /// <summary>
    /// Only value and seatID are used. The other parameters do not affect the result.
    /// </summary>
    public void updateBustPoint(int value, int seatID, float delayToRecover = 0f, int orignalValue = -1) {
        string _nodeName = seatID == actor.seatID ? "BustPointOwner" : "BustPointEnemy";
        updateBustPointValue(_nodeName, value);
    }

    private void updateBustPointValue(string nodeName, int value) {
        if (string.IsNullOrEmpty(nodeName) || null == bustPoint) {
            return;
        }

        Transform _node = bustPoint.FindChild(nodeName);
        if (null == _node) {
            return;
        }

        // Above 21 the number turns red. Values under 10 get a leading zero, so 7 shows "07".
        _node.GetComponent<NumberSprite>().setNumberSpriteColor(value > 21 ? Color.red : Color.white);
        _node.GetComponent<NumberSprite>().updateNumber(value < 10 ? string.Format("0{0}", value) : value.ToString());
    }

    public void updateScore(int score, bool isActor, Vector3 offset) {
        // With the sentinel offset only the score changes. Otherwise a "+ 1" tip appears near the
        // converted box position, shifted left and down for the actor and right and down for the
        // enemy.
        if (offset == InvaildVector) {
            updateScore(score, isActor);
            return;
        }

        updateScore(score, isActor);
        Vector3 _shift = isActor ? new Vector3(-50f, -40f, 0f) : new Vector3(30f, -30f, 0f);
        Vector3 _pos = canvas.transform.InverseTransformVector(offset) + _shift;
        Transform _tips = Tools.showTips("+ 1", canvas.transform, _pos, false);
        if (null != _tips) {
            Transform _text = _tips.FindChild("Text");
            if (null != _text) {
                _text.GetComponent<Text>().fontSize = 26;
            }
        }
    }

    public void updateScore(int score, bool isActor) {
        canvas.transform.FindChild("Score").gameObject.GetComponent<Score>().updateScore(score, isActor);
    }
}
