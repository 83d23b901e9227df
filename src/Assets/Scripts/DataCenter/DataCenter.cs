/*
 * Keeps one shared model object per game area in a dictionary keyed by TKEY and opens a localized
 * SQLite database for lookups. It also turns every HTTP reply into model updates and UI events.
 * init must run first: it loads the database, fills the dictionary and subscribes
 * handleHttpResponse to the dispatcher. Replies with code 200 go through the large switch in
 * handleHttpResponse, and all other replies go to handleHttpError, which rolls back local state,
 * retries or reports the failure. Login state is shared through Director.Instance, PlayerPrefs and
 * the reloginTimes counter. sendEvent wraps arguments into an Event, and the databaseSearch
 * helpers adapt field-by-field SQLite callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PELVABEX;

public class DataCenter  {

    /// <summary>
    /// Keys for the per-area models in things; each value maps to exactly one push in initThings
    /// and one typed accessor property below.
    /// </summary>
    public enum TKEY
    {
        ACTOR = 1,
        BATTLE = 2,
        KNAPSACK = 3,
        WAREHOUSE = 4,
        BLACKMARKET = 5,
        TEAHOUSE = 6,
        PVE = 7,
        TEAM_KNAPSACK = 8,
        BOOK = 9,
        ACHIEVEMENT = 10,
        RECHARGE = 11
    }


    /// <summary>
    /// One model per TKEY. It is filled by initThings, and every typed accessor reads through at(),
    /// so an accessor used before initThings throws instead of returning null.
    /// </summary>
    private    Dictionary<TKEY, Thing> things;
    /// <summary>
    /// Counts consecutive 403 login failures. handleHttpError raises it and a successful LOGIN
    /// reply resets it to 0.
    /// </summary>
    private int reloginTimes = 0;

    /// <summary>
    /// Opened by init and replaced by reopenDB. Every query helper at the bottom of the class goes
    /// through this handle.
    /// </summary>
    private SqliteAccess dbAccess;

    public delegate void searchResult( Dictionary< string , object > result );

    /// <summary>
    /// Upper bound for automatic relogin attempts. Retries are scheduled while reloginTimes is at
    /// most this value, so counting from 0 exactly 922 retries are scheduled before isOutOfTime
    /// turns true.
    /// </summary>
    private const int MAX_RELOGIN_TIMES =  921;


    /// <summary>
    /// Becomes true once the retry loop in handleHttpError has used up all its attempts, which
    /// happens when reloginTimes reaches 922.
    /// </summary>
    public bool isOutOfTime
    {
        get
        {
            return reloginTimes > MAX_RELOGIN_TIMES;
        }
    }


    /// <summary>
    /// Maps the language code saved in PlayerPrefs to the database name passed to
    /// SqliteAccess.loadDB. A code missing from this table makes transDB throw a
    /// KeyNotFoundException.
    /// </summary>
    readonly static Dictionary<string, string> dictLanguage = new Dictionary<string, string>
    {
        { "ch_cn", "ps3" },
        { "ch_tw", "ps3_zh_tw" },
        { "en", "ps3_en" },
    };

    public DataCenter()
    {   
        things = new Dictionary<TKEY, Thing>();
    }

    /// <summary>
    /// Resets the session. It reopens the database, which picks up the current language setting,
    /// and clears the local cache without the full flag. It then rebuilds every model from scratch,
    /// so objects held from the old accessors are no longer the live ones.
    /// </summary>
    public void cleanup()
    {
        reopenDB();
        Director.Instance.cleanupLocalCache( false );
        // initThings runs only when the dictionary exists, and the constructor always creates it.
        if ( null != things )
        {   
            things.Clear();
            initThings();
        }
    }

    /// <summary>
    /// Asks the book to save itself to the server when the game pauses, but only after models
    /// exist.
    /// </summary>
    public void onGamePause()
    {
        // The Count check matters because the book accessor goes through at(), which would throw
        // on an empty dictionary, for example during a pause that happens before init.
        if ( null == things || things.Count <= 0 || null == book )
        {
            return;
        }
        book.requestSaveToServer();
    }

    

    /// <summary>
    /// Closes any open handle before loading a new one, so two connections never stay open at the
    /// same time.
    /// </summary>
    void reopenDB()
    {
        if ( null != dbAccess )
        {
            dbAccess.close();
            dbAccess = null;
        }
        dbAccess = SqliteAccess.loadDB( transDB() );
    }

    public void onGameResume()
    {

    }

    /// <summary>
    /// Creates a fresh model for every TKEY. push replaces an existing entry, so calling this twice
    /// leaves one object per key.
    /// </summary>
    void initThings()
    {
        push( TKEY.ACTOR , new Actor() );
        push( TKEY.BATTLE , new Battle() );
        push( TKEY.KNAPSACK , new Knapsack() );
        push( TKEY.WAREHOUSE , new Warehouse() );
        push( TKEY.BLACKMARKET , new BlackMarket() );
        push( TKEY.TEAHOUSE , new Teahouse() );
        push( TKEY.PVE , new PVE() );
        push( TKEY.TEAM_KNAPSACK , new TeamKnapsack() );
        push( TKEY.BOOK, new Book() );
        push( TKEY.ACHIEVEMENT, new Achievements() );
        push( TKEY.RECHARGE , new Recharge() );
        // This must come after the BOOK push because the book property looks the model up in the
        // dictionary.
        book.checkAndInitData();
    }

    /// <summary>
    /// Reads the saved language and turns it into a database name through dictLanguage. For
    /// example, "en" gives "ps3_en".
    /// </summary>
    string transDB()
    {
        string strLanguage = PlayerPrefs.GetString(AppConfig.LANGUAGE);
        return dictLanguage[strLanguage];
    }

    /// <summary>
    /// Order matters here. The database must be open before models that query it are built, and the
    /// response handler is attached last so no reply arrives before the models exist.
    /// </summary>
    public void init()
    {
        dbAccess = SqliteAccess.loadDB( transDB() );
        initThings();
        Director.Instance.Dispatcher.responseHandle += new EventDispatcher.dispatchHttpResponse( handleHttpResponse );
    }

    /// <summary>
    /// Insert-or-replace. It removes an existing entry first because Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    public void push(TKEY key, Thing value)
    {
        if (things.ContainsKey(key))
        {
            things.Remove(key);
        }

        things.Add(key, value);
    }

    /// <summary>
    /// Uses the dictionary indexer, so an unknown key throws KeyNotFoundException rather than
    /// returning null.
    /// </summary>
    public Thing at(TKEY key)
    {
        return things[key];
    }

    /// <summary>
    /// Each typed accessor casts with 'as', so it returns null if a model of a different type was
    /// pushed under its key.
    /// </summary>
    public Actor actor
    {
        get { return at( TKEY.ACTOR ) as Actor; }
    }

    public Knapsack knapsack
    {
        get { return at( TKEY.KNAPSACK ) as Knapsack; }
    }

    public Battle battle
    {
        get { return at( TKEY.BATTLE ) as Battle; }
    }

    public Warehouse warehouse
    {
        get { return at( TKEY.WAREHOUSE ) as Warehouse; }
    }

    public BlackMarket blackmarket
    {
        get { return at( TKEY.BLACKMARKET ) as BlackMarket; }
    }

    public Teahouse teahouse
    {
        get { return at( TKEY.TEAHOUSE ) as Teahouse; }
    }

    public PVE pve
    {
        get { return at( TKEY.PVE ) as PVE; }
    }

    public TeamKnapsack teamKnapsack
    {
        get { return at( TKEY.TEAM_KNAPSACK ) as TeamKnapsack; }
    }

    public Book book
    {
        get { return at ( TKEY.BOOK ) as Book; }
    }

    public Achievements achievement
    {
        get { return at ( TKEY.ACHIEVEMENT ) as Achievements; }
    }

    public Recharge recharge
    {
        get { return at( TKEY.RECHARGE ) as Recharge; }
    }

    /// <summary>
    /// Handles the player id that the server returned. It returns true and resets local data when
    /// the id differs from the one saved as the login user name. It returns false when the id
    /// matches.
    /// </summary>
    bool didGetAPelvabexId( string pelvabexId )
    {
        string lastPelvabexID = PlayerPrefs.GetString( AppConfig.loginUserName );

        // A changed id means another account: the local cache is wiped with the full flag and the
        // newbie flags are reset before the new id is stored and saved on the actor.
        if ( null == lastPelvabexID || lastPelvabexID != pelvabexId )
        {   
            //when get a new wawid and clean the saved data.
            Director.Instance.cleanupLocalCache( true );

            PlayerPrefs.SetString( AppConfig.NEWBIE_BATTLE , false.ToString() ); //set battle as a new batterlist
            PlayerPrefs.SetString( AppConfig.NEWBIE_TEAM , false.ToString() ); // does not show a new garson 

            PlayerPrefs.SetString( AppConfig.loginUserName , pelvabexId );
            actor.pelvabexId = pelvabexId;
            actor.save();

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Sends a BIND_PELVABEX_ID request that links the Game Center id to the stored player id. It
    /// does nothing when no player id has been saved yet.
    /// </summary>
    void bindOrRegisterTheGameCenterID( string gameCenterID )
    {
        string pelvabexId = PlayerPrefs.GetString( AppConfig.loginUserName );
        if ( string.IsNullOrEmpty( pelvabexId ) )
        {
            return;
        }
      
        HttpRequestOrder reqBind = HttpRequestOrder.create( HttpRequestOrder.REQUEST.BIND_PELVABEX_ID , gameCenterID , pelvabexId , Actor.PLATFORM.GAMECENTER );
        // The fourth context value "login" is what the BIND handlers check. The second value, the
        // player id, is what the error handler uses to log in again.
        reqBind.setOrderContext( gameCenterID , pelvabexId , Actor.PLATFORM.GAMECENTER , "login" );
        reqBind.send();
        
       
    }

    /// <summary>
    /// Runs only on iPhone. An already authenticated Game Center user is bound at once. Otherwise
    /// authentication is started and binding happens in the callback only on success, so a failure
    /// has no effect beyond the log line in the catch.
    /// </summary>
    void tryToLoginPlatform()
    {
         ///login to game center
        if ( Application.platform == RuntimePlatform.IPhonePlayer )
        {   //already login to game center
            if ( Social.localUser.authenticated )
            {
                bindOrRegisterTheGameCenterID( Social.localUser.id );
                return;
            }

            //try to login game center, if sucessed, login to game
            try
            {
                Social.localUser.Authenticate( ( bool success ) =>
                {
                    if ( success )
                    {
                        bindOrRegisterTheGameCenterID( Social.localUser.id );
                    }
                });
            }
            catch
            {
                Debug.Log( "login gamecenter error" );
            }
            
        }

    }

    /// <summary>
    /// Entry point for every dispatched HTTP reply. Any code other than 200 is routed to
    /// handleHttpError, and successful replies are switched on the request type to update the
    /// matching model and raise events.
    /// </summary>
    public void handleHttpResponse( HttpRequestOrder order )
    {
        if ( 200 != order.errorCode )
        {
            handleHttpError( order );
            return;
        }
       
        switch( order.requestType )
        {   
            case HttpRequestOrder.REQUEST.LOGIN:
            {
                // The Game Center bind request is sent alongside the login flow, and the token
                // below is stored whatever its outcome.
                tryToLoginPlatform( );

                Director.Instance.loginProgress += 10f;
                actor.token = order.jsonRespone["token"] as string ;
                Director.Instance.loginSuccessfully = true;
    
                ///set relogin attemps as default
                reloginTimes = 0;
                Director.Instance.startHeartBeat();

                // A relogin only refreshes the token and heartbeat. A first login goes on to fetch
                // actor info.
                if ( order.relogin )
                {
                    break;
                }

                HttpRequestOrder reqActor = HttpRequestOrder.create( HttpRequestOrder.REQUEST.ACTOR_INFO );
                // Context true means silent. The ACTOR_INFO case reads orderContext[0] as
                // 'silence', so this first fetch updates the actor without sending the money
                // update event.
                reqActor.setOrderContext( true );
                reqActor.send();
                break;
            }
            case HttpRequestOrder.REQUEST.REGISTER: 
            case HttpRequestOrder.REQUEST.REGISTER_AS_TOURIST :
            {
                Director.Instance.loginProgress += 10f;
                // Both registration types return the new id under "wawid". didGetAPelvabexId
                // stores it, and the login that follows uses it directly.
                string pelvabexId = order.jsonRespone[ "wawid" ].ToString();
                didGetAPelvabexId( pelvabexId );
               
                ///login with the wawid
                /// 
                HttpRequestOrder reqLogin = HttpRequestOrder.create( HttpRequestOrder.REQUEST.LOGIN , pelvabexId );
                reqLogin.send();
                break;
            }
            case HttpRequestOrder.REQUEST.BIND_PELVABEX_ID :
            {
                string pelvabexId = order.jsonRespone[ "wawid" ].ToString();
                bool didChangePelvabexID = didGetAPelvabexId( pelvabexId );

                // orderContext[3] holds the purpose set by whoever sent the bind: "login" from
                // bindOrRegisterTheGameCenterID, or another label such as "recharge".
                string simpleContext = order.orderContext[ 3 ].ToString();
                if ( "login" == simpleContext )
                {   
                    // For a login-time bind an event is raised only when the account actually
                    // changed, so an unchanged bind stays silent.
                    if ( didChangePelvabexID )
                    {
                        sendEvent( Event.EVENT.BIND , true , true );
                    }
                }
                else
                {   //only bind for recharge will have different context
                    // For other purposes an event is always raised. A changed account sends true,
                    // an unchanged recharge bind forwards orderContext[4], and any other unchanged
                    // bind sends false.
                    if ( !didChangePelvabexID )
                    {
                        if ( "recharge" == simpleContext )
                        {
                            sendEvent( Event.EVENT.BIND , true  , order.orderContext[ 4 ] );
                        }
                        else
                        {
                            sendEvent( Event.EVENT.BIND , true , false );
                        }
                    }
                    else
                    {
                        sendEvent( Event.EVENT.BIND , true , true  );
                    }                 
                }

               
                break;
            }
            case HttpRequestOrder.REQUEST.CHECK_VERSION:
            {
                string version = order.jsonRespone["version"].ToString();
                string url = order.jsonRespone["url"].ToString();

                // The "IP" field is optional. When present, it overrides the address stored on the
                // Director before the version event is raised.
                if ( order.jsonRespone.ContainsKey( "IP" ) )
                {
                    Director.Instance.correctIPAddress = order.jsonRespone["IP"].ToString();
                }

                sendEvent( Event.EVENT.CHECK_VERSION , version , url );
                break;
            }
            case HttpRequestOrder.REQUEST.ACTOR_INFO:
            {   
                Director.Instance.loginProgress += 10f;
                
                // orderContext[0] is the silence flag, true for the fetch right after login.
                // Notifying is the inverse of it, and the money event is raised only in the
                // non-silent case.
                bool silence = order.orderContext[ 0 ].toBool();
                actor.updateInfosFromServer( order.jsonRespone , !silence );
                if ( !silence )
                {
                    sendEvent( Event.EVENT.ACTOR_UPDATE_MONEY , Actor.MONEY.COIN , Actor.MONEY.PELVABEX , Actor.MONEY.GAS );
                }
                break;
            }
            case HttpRequestOrder.REQUEST.TEAM_INFO:
            {
                ///update team and reload the item from the server
                actor.updateTeamInfoFromServer( order.jsonRespone );    //sned event if the team has been update
                break;
            }
            // Both employee replies go to the team knapsack. This one refreshes its contents,
            // while the ALL variant below is passed to didGetExplorersWithNotGet.
            case HttpRequestOrder.REQUEST.KNAPSACK_EMPLOYEES:
            {
                ///here used for explorer in the knapsack and update the new explorer
                teamKnapsack.updateInfosFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.KNAPSACK_ALL_EMPLOYEES:
            {
                teamKnapsack.didGetExplorersWithNotGet( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.TEAM_ADD_MEMBER:
            case HttpRequestOrder.REQUEST.TEAM_REMOVE_MEMBER:
            {
                // The team change is already reflected in the actor, so it is persisted before
                // listeners are notified.
                actor.save();

                Explorer target = order.orderContext[ 0 ] as Explorer ;
                List<Explorer> aList = new List<Explorer>{ target };
                List<Explorer> empty = new List<Explorer>{ };
                // The event carries three lists. A removal puts the explorer in the first slot and
                // an addition puts it in the second, with the other slots empty. The same empty
                // list instance fills both unused slots.
                if ( order.requestType == HttpRequestOrder.REQUEST.TEAM_REMOVE_MEMBER )
                {
                    sendEvent( Event.EVENT.PVE_TEAM_MEMBERS_UPDATE , aList , empty , empty );
                }
                else
                {
                    sendEvent( Event.EVENT.PVE_TEAM_MEMBERS_UPDATE  , empty , aList , empty );
                }
                break;
            }
            case HttpRequestOrder.REQUEST.TEAM_ADD_EQUIPMENT_TO_EXPLORER:
            case HttpRequestOrder.REQUEST.TEAM_REMOVE_EQUIPMENT_FROM_EXPLORER:
            {
                // Equipment moves change what the knapsack holds, so its cache is rebuilt.
                // Failures of the add variant are reported in handleHttpError.
                knapsack.updateCahce();
                break;
            }
            case HttpRequestOrder.REQUEST.KNAPSACK_INFO:
            {
                knapsack.readNeedInfoFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.KNAPSACK_REMOVE_ITEMS:
            {
                break;
            }
            // Each FOOTPRINT reply carries a "footprint" value that is handed to the matching
            // model's checkLastUpdateTimeStamp. The cases below differ only in which model
            // receives it.
            case HttpRequestOrder.REQUEST.FOOTPRINT_KNAPSACK:
            {   
                knapsack.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_TEAM:
            {
                actor.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_STORE:
            {   
                warehouse.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_BLACKMARKET:
            {
                blackmarket.checkLastUpdateTimeStamp(  order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_TAVERN:
            {   
                teahouse.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_EMPLOYEES:
            {
                teamKnapsack.checkLastUpdateTimeStamp(  order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_ACHIEVEMENT:
            {
                achievement.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_RECHARGE:
            {
                recharge.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.FOOTPRINT_BOOK:
            {
                book.checkLastUpdateTimeStamp( order.jsonRespone[ "footprint" ] as string );
                break;
            }
            case HttpRequestOrder.REQUEST.WAREHOUSE_GET_INFO:
            {
                warehouse.readInfoFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.BLACKMARKET_GET_INFO:
            {
                blackmarket.readInfoFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.TEAHOUSE_GET_INFO:
            {
                teahouse.readInfoFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.TEAHOUSE_REFRESH:
            {
                // The refresh cost is deducted locally using the teahouse's current price and
                // currency, instead of reading new totals from the reply, and the explorer list is
                // then fetched again.
                Actor.MONEY type = actor.transMoneyType( teahouse.refreshCurrencyType );
                // The price is negated to form the delta. For example, a refreshPrice of 20
                // becomes a change of -20 in the mapped currency.
                actor.updateMoneyByDelta( type , -(int)teahouse.refreshPrice );
                sendEvent( Event.EVENT.ACTOR_UPDATE_MONEY , type );
                //resend the request for refresh the explorer
                HttpRequestOrder.create( HttpRequestOrder.REQUEST.TEAHOUSE_GET_INFO ).send();
                break;
            }   
            case HttpRequestOrder.REQUEST.TEAHOUSE_BUY_EXPLORER:
            {
                teahouse.theResultOfRecruitingExplorer( order.orderContext[ 0 ] as Explorer );
                break;
            }
            case HttpRequestOrder.REQUEST.BLACKMARKET_BUY_ITEM:
            {
                blackmarket.theResultOfBuyingItem( order.orderContext[ 0 ] as Goods );
                break;
            }
            case HttpRequestOrder.REQUEST.BLACKMARKET_SELL_ITEM:
            {
                blackmarket.theResultOfSellingItem( order.jsonRespone[ "price" ].toInt() , order.jsonRespone[ "currency_type" ].ToString() );
                break;
            }
            case HttpRequestOrder.REQUEST.WAREHOUSE_ADD_ITEM:
            {
                // The server assigns "storeid". orderContext[1] is the warehouse page the item
                // goes to. The warehouse is saved and the knapsack cache rebuilt because the item
                // left the knapsack.
                Goods item = order.orderContext[ 0 ] as Goods;
                item.storeId = order.jsonRespone[ "storeid" ].toInt();
                warehouse.addThingToPage( item , order.orderContext[ 1 ].toInt() );
                warehouse.save();
                knapsack.updateCahce();
                break;
            }
            case HttpRequestOrder.REQUEST.WAREHOUSE_REMOVE_ITEM:
            {
                warehouse.removeThing( order.orderContext[ 0 ] as Goods );
                knapsack.updateCahce();
                break;
            }

            case HttpRequestOrder.REQUEST.PVE_NEW_DUNGEON:
            {
                sendEvent( Event.EVENT.PVE_ENTER_DUNGEON , true );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_ENTER_DUNGEON:
            {
                pve.getDungeonInfoFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_EXPLORE_DUNGEON:
            {
                pve.didExploreRoom( order.orderContext[ 0 ] as Room , order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_ILLUMINATE_DUNGEON:
            {
                pve.didIlluminateDungeon( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_SELECTION_CHOOSE:
            {
                pve.theResultOfChoosingSelection( order.jsonRespone , order.orderContext[ 0 ] as SelectionInfo );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_BUY_IN_DUNGEON:
            {
                // "knapsackid" is optional in the reply, and -1 is passed when it is absent. The
                // error path also uses -1, with a false success flag.
                int knapsackId = -1;
                if ( order.jsonRespone.ContainsKey( "knapsackid" ) )
                {
                    knapsackId = order.jsonRespone[ "knapsackid" ].toInt();
                }
                Goods good = order.orderContext[ 1 ] as Goods;
                Room room = order.orderContext[ 0 ] as Room;
                pve.theResultOfBuyingGoods( room , good , knapsackId , true );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_SELL_IN_DUNGEON:
            {   
                Goods good = order.orderContext[ 1 ] as Goods;
                // The server returns the coins earned. They are added to the current balance and
                // written back as an absolute value. For example, a balance of 100 and a COIN
                // value of 30 stores 130. The event is raised only when updateMoney returns true.
                int coin = order.jsonRespone[ "COIN" ].toInt();
                pve.theResultOfSellingGoods( good , true );

                int userCoin = actor.money( Actor.MONEY.COIN ) + coin;
                if ( actor.updateMoney( Actor.MONEY.COIN , userCoin ) )
                {
                    sendEvent( Event.EVENT.ACTOR_UPDATE_MONEY , Actor.MONEY.COIN );
                }

                break;
            }
            case HttpRequestOrder.REQUEST.PVE_GET_CHAPTER_INFO:
            {
                actor.readChapterInfoFromServer( order.orderContext[ 0 ].toInt() , order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_UNLOCK_CHAPTER:
            {
                pve.requestNewDungeonOrUnlock = false;
                // The counter is incremented before the lookup, so the chapter that gets unlocked
                // is the next one. For example, unlockChapter 3 becomes 4 and chapter 4 is marked
                // unlocked and dirty.
                actor.unlockChapter++;
                ChapterInfo info = actor.getChapterInfoById( actor.unlockChapter );
                info.isLock = false;
                info.isDirty = true;
                sendEvent( Event.EVENT.PVE_UNLOCK_CHAPTER , info );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_RECOVER_SANITY:
            {
                // A successful recovery sets sanity to 100 locally without reading a value from
                // the reply.
                pve.sanity = 100 ;
                sendEvent( Event.EVENT.PVE_REQUEST_RECOVER_SANITY , true );
                break;
            }
            case HttpRequestOrder.REQUEST.BATTLE_PVE_REWARDS:
            case HttpRequestOrder.REQUEST.BATTLE_PVP_REWARDS:
            {   
                battle.readRewards( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.PVP_GET_ID:
            {
                battle.readPVPNeededContextFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.ACHIEVEMENT_GET_INFO:
            {   
                achievement.updateInfosFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.ACHIEVEMENT_OBTAIN_PRIZE:
            {
                AchievementInfo info = order.orderContext[ 0 ] as AchievementInfo;
                achievement.didObtainRewards( info , true);
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_GET_INFO:
            {
                recharge.updateInfosFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_BUY_ITEM:
            {
                RechargeInfo info = order.orderContext[ 0 ] as RechargeInfo;
                
                int price = order.jsonRespone[ "price" ].toInt();
                string type = order.jsonRespone[ "currency_type" ].ToString();
                recharge.theResultOfBuying( info , price , type );
                break;
            }
            case HttpRequestOrder.REQUEST.BOOK_GET_INFO:
            {
                book.updateInfosFromServer( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_REQUEST_ORDER:
            {   
                RechargeInfo info = order.orderContext[ 0 ] as RechargeInfo;

                recharge.theResultOfRequestOrder( info
                                                , order.jsonRespone[ "order_id" ].ToString()
                                                , true );
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_CONFIRM :
            {
                RechargeInfo info = order.orderContext[ 0 ] as RechargeInfo;
                // orderContext[1] is the confirmation status sent with the request. Only 1 counts
                // as success. After the result is handled, the stored receipt is cleared and
                // recharge is saved so it is not confirmed again.
                bool result = 1 == order.orderContext[ 1 ].toInt() ? true : false;
                recharge.theResultOfConfirm( info , result );

                info.receipt = null;
                recharge.save();
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_LEAVE_DUNGEON :
            {
                pve.theResultOfLeaveDungeon( order.jsonRespone , order.orderContext[ 0 ].toBool() );
                break;
            }
            case HttpRequestOrder.REQUEST.PACK_GET :
            {
                recharge.theResultOfGettingBundle( order.jsonRespone );
                break;
            }
            case HttpRequestOrder.REQUEST.PACK_BUY :
            {
                recharge.theResultOfBuyingBundle( order.jsonRespone );
                break;
            }
            // Sets absolute balances rather than adding: coin 0, gas 50 and the premium currency
            // 0. One event then reports all three.
            case HttpRequestOrder.REQUEST.TEST_DONATE:
            {   
                Actor self = actor;
                self.updateMoney( Actor.MONEY.COIN , 0 );
                self.updateMoney( Actor.MONEY.GAS , 50 );
                self.updateMoney( Actor.MONEY.PELVABEX , 0 );
                sendEvent( Event.EVENT.ACTOR_UPDATE_MONEY , Actor.MONEY.COIN, Actor.MONEY.GAS , Actor.MONEY.PELVABEX );
                break;
            }
            case HttpRequestOrder.REQUEST.TEST_RESET_ALL:
            {
                // The full cache wipe runs first, then cleanup rebuilds the database handle and
                // models, and then the current scene is popped.
                Director.Instance.cleanupLocalCache( true );
                cleanup();
                Director.Instance.popScene();
                break;
            }
            case HttpRequestOrder.REQUEST.NOTICE:
            {
                // A missing or empty "announcement" list ends the case without raising the NOTICE
                // event.
                if ( !order.jsonRespone.ContainsKey( "announcement" ) )
                {
                    break;
                }

                List< object > ann = order.jsonRespone[ "announcement" ] as List< object >;
                if ( null == ann || ann.Count <= 0 )
                {
                    break;
                }

                List< NoticeInfo > aList = new List<NoticeInfo>();
                // Each element is cast to a dictionary, so an element of another type throws. A
                // null element stops the loop, but notices collected before it are still sent.
                foreach( Dictionary< string , object > item in ann )
                {
                    if ( null == item )
                    {
                        break;
                    }

                    NoticeInfo notice = new NoticeInfo();
                    notice.title = item["title"].ToString();
                    // The date is built from the "year", "month" and "day" fields in
                    // year-month-day order with the Chinese unit characters.
                    notice.date = string.Format( "{0}年{1}月{2}日" , item[ "year" ]
                                                                   , item[ "month" ] 
                                                                   , item[ "day" ] );
                    notice.content = item[ "announce" ].ToString();
                    aList.Add( notice );

                }

                sendEvent( Event.EVENT.NOTICE , aList );
                break;
            }
            default:
            {
                
                break;
            }
        }
    }

    /// <summary>
    /// Handles non-200 replies per request type. Many cases undo the optimistic local change or
    /// clear an in-flight flag so the UI can try again. Types not listed are ignored.
    /// </summary>
    void handleHttpError( HttpRequestOrder order )
    {   
        switch( order.requestType )
        {   
            case HttpRequestOrder.REQUEST.LOGIN:
            {
                // Only a 403 schedules a retry, a new LOGIN with the actor's current id after 10
                // seconds, and the count is then incremented. Every login error, including a 403
                // with a retry pending, still clears the login flag and raises LOGIN_ERROR.
                if ( 403 == order.errorCode )
                {
                    if ( reloginTimes <= DataCenter.MAX_RELOGIN_TIMES )
                    {
                        new PELVABEX.Timer( "relogin" , 10f , delegate()
                        {
                            HttpRequestOrder.create( HttpRequestOrder.REQUEST.LOGIN , actor.pelvabexId ).send();    
                        }).start();

                        reloginTimes++;
                    }

                }

                Director.Instance.loginSuccessfully = false;
                sendEvent( Event.EVENT.LOGIN_ERROR , order );
                break;
            }
            case HttpRequestOrder.REQUEST.REGISTER:
            case HttpRequestOrder.REQUEST.REGISTER_AS_TOURIST:
            {
                sendEvent( Event.EVENT.REGISTER_ERROR , order );
                break;
            }
            case HttpRequestOrder.REQUEST.BIND_PELVABEX_ID:
            {   
                string simpleContext = order.orderContext[ 3 ].ToString(); 
                // For a login-time bind, login is sent again with the player id kept in
                // orderContext[1]. Any failed bind raises BIND with false.
                if ( "login" == simpleContext )
                {   
                    ///if server not return 200,then relogin for force the server make a new token
                    string pelvabexId = order.orderContext[1].ToString();
                    HttpRequestOrder.create( HttpRequestOrder.REQUEST.LOGIN , pelvabexId ).send();   
                }
                sendEvent( Event.EVENT.BIND , false  );
                break;
            }
            case HttpRequestOrder.REQUEST.CHECK_VERSION :
            {   
                sendEvent( Event.EVENT.CHECK_VERSION );
                break;
            }
            case HttpRequestOrder.REQUEST.TEAM_ADD_EQUIPMENT_TO_EXPLORER:
            {
                // The context holds the equipment first and the explorer second, and both are
                // forwarded with the error code.
                Equipment target = order.orderContext[ 0 ] as Equipment;
                Explorer explorer = order.orderContext[ 1 ] as Explorer;
                
                sendEvent( Event.EVENT.HTTP_REQUEST_ERROR , HttpRequestOrder.ERROR.TEAM_EQUIP_MEMBER , target , explorer );
                
                break;
            }
            case HttpRequestOrder.REQUEST.TEAM_ADD_MEMBER :
            {
                ///normally, we can not reviced any error

                Explorer target = order.orderContext[ 0 ] as Explorer;
                // Rolls the local team back by removing the explorer that failed to be added. The
                // REMOVE case below does the reverse by adding it back.
                actor.team.removeMember( target );

                sendEvent( Event.EVENT.HTTP_REQUEST_ERROR , HttpRequestOrder.ERROR.TEAM_ADD_MEMBER , target );
                break;
            }
            case HttpRequestOrder.REQUEST.TEAM_REMOVE_MEMBER:
            {
                Explorer target = order.orderContext[ 0 ] as Explorer;
                actor.team.addMember( target );

                sendEvent( Event.EVENT.HTTP_REQUEST_ERROR , HttpRequestOrder.ERROR.TEAM_REMOVE_MEMBER , target );
                break;
            }

            case HttpRequestOrder.REQUEST.PVE_NEW_DUNGEON :
            {
                // Clears the in-flight flag that is shared by new-dungeon, enter and unlock
                // requests, so another request can be made.
                pve.requestNewDungeonOrUnlock = false;
                sendEvent( Event.EVENT.PVE_ENTER_DUNGEON , false );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_ENTER_DUNGEON:
            {
                pve.requestNewDungeonOrUnlock = false;
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_SELECTION_CHOOSE:
            {
                sendEvent( Event.EVENT.HTTP_REQUEST_ERROR , HttpRequestOrder.ERROR.PVE_SELECTION_CHOOSE , order.orderContext[ 0 ] );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_EXPLORE_DUNGEON:
            {
                pve.exploreRoomError( order.orderContext[ 0 ] as Room );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_SELL_IN_DUNGEON:
            {
                pve.theResultOfSellingGoods( order.orderContext[ 1 ] as Goods , false );

                break;
            }
            case HttpRequestOrder.REQUEST.PVE_BUY_IN_DUNGEON:
            {
                Goods good = order.orderContext[ 1 ] as Goods;
                Room room = order.orderContext[ 0 ] as Room;
                pve.theResultOfBuyingGoods( room , good , -1, false );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_ILLUMINATE_DUNGEON:
            {
                Room room = order.orderContext[ 0 ] as Room;
                // Clears the pending-illumination flag on the room when one was passed, so the
                // same room can be illuminated again.
                if ( null != room )
                {
                    room.isRequestIlluminated = false;
                }
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_RECOVER_SANITY:
            {
                sendEvent( Event.EVENT.PVE_REQUEST_RECOVER_SANITY , false );
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_BUY_ITEM:
            {
                // Reports failure with a price of -1 and a null currency type. The success path
                // passes real values read from the reply.
                recharge.theResultOfBuying( order.orderContext[ 0 ] as RechargeInfo , -1, null );
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_REQUEST_ORDER :
            {
                RechargeInfo  info = order.orderContext[ 0 ] as RechargeInfo;
                recharge.theResultOfRequestOrder( info
                                                , "" 
                                                , false );
                break;
            }
            case HttpRequestOrder.REQUEST.RECHARGE_CONFIRM :
            {
                RechargeInfo info = order.orderContext[ 0 ] as RechargeInfo;
                // Calls recharge.confirm again with the same status and the receipt still stored
                // on the info. The success path is the one that clears the receipt.
                recharge.confirm( order.orderContext[ 1 ].toInt() , info.receipt , info );

                
                
                break;
            }
            case HttpRequestOrder.REQUEST.BOOK_SAVE:
            {   
                // Marks the book dirty again, so its data is still treated as unsaved after the
                // failed save.
                book.isDirty = true;
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_UNLOCK_CHAPTER:
            {
                pve.requestNewDungeonOrUnlock = false;
                sendEvent( Event.EVENT.HTTP_REQUEST_ERROR , HttpRequestOrder.ERROR.PVE_UNLOCK_CHAPTER , actor.getChapterInfoById( order.orderContext[ 0 ].toInt() ) );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_LEAVE_DUNGEON :
            {
                //on this state we can send error relogin message
                pve.theResultOfLeaveDungeon( null , order.orderContext[ 0 ].toBool() );
                break;
            }
            case HttpRequestOrder.REQUEST.PVE_GET_CHAPTER_INFO:
            {
                // Decrements the pending chapter-request counter, but never below zero.
                if ( actor.chaptersRequestUpdated > 0 )
                {
                    actor.chaptersRequestUpdated--;
                }
                break;
            }
            case HttpRequestOrder.REQUEST.PACK_BUY :
            {
                // A null reply is how theResultOfBuyingBundle learns that the purchase failed.
                recharge.theResultOfBuyingBundle( null );
                break;
            }
            default : break;
        }
    }

   

	/// <summary>
	/// Convenience overload that copies the params array into an ArrayList for the overload below.
	/// </summary>
	public void sendEvent( Event.EVENT sEvent , params object[] list )
    {
        sendEvent(sEvent, new ArrayList( list ));
    }

    /// <summary>
    /// Wraps the event type and arguments into an Event and hands it to the Director's dispatcher.
    /// </summary>
    public void sendEvent(Event.EVENT sEvent, ArrayList context)
    {
        Director.Instance.Dispatcher.sendEvent(new Event(sEvent,context));
    }

    /// <summary>
    /// Passes the raw field callback straight to the open database. It requires init or reopenDB to
    /// have run.
    /// </summary>
    public void databaseSearch( string sql , SqliteAccess.findField callback )
    {
        dbAccess.execute( sql , callback );
    }
    
    /// <summary>
    /// Turns field-by-field callbacks into dictionaries. Fields are collected by name until
    /// readTheEnd, then the callback receives the collected dictionary and it is cleared. Because
    /// the same instance is reused, a callback that keeps results must copy them.
    /// </summary>
    public void databaseSearch( string sql , searchResult callback )
    {   
        Dictionary< string , object > result = new Dictionary<string, object>();
        dbAccess.execute( sql ,delegate( string key , object value ,bool readTheEnd ) 
        {   
            if ( readTheEnd )
            {
                if ( null != callback )
                {
                    callback( result );
                }
                result.Clear();
            }
            else
            {
                // The indexer overwrites, so a repeated column name keeps only its last value.
                result[ key ] = value;
            }

        } );
    }

    /// <summary>
    /// Looks up the effect id for a card. It returns 0 if the delegate never sees an "EffectID"
    /// field, and if several rows match the last value reported wins.
    /// </summary>
    public int getEffectIDByCardID(int cardID)
    {
        //根据卡牌ID到数据库中查找对应的效果ID
        string sql = "select EffectID from Effect where CardID = " + cardID;

        int effectID = 0;
        SqliteAccess.findField delegateFindData = delegate(string name, object value, bool readTheEnd)
        {
            if ("EffectID" == name)
            {
                effectID = value.toInt();
            }
        };

        dbAccess.execute(sql, delegateFindData);


        return effectID;
    }

    /// <summary>
    /// Returns a card's name, or "unkown" when no "name" field is reported. Because of the 'as
    /// string' cast, a non-string value yields null.
    /// </summary>
    public string getCardNameByID(int cardID)
    {
        string sql = "select name from Card where CardID = " + cardID;

        string result = "unkown";

        SqliteAccess.findField delegateFindData = delegate(string name, object value, bool readTheEnd)
        {
            if ("name" == name)
            {
                result = value as string;
            }
        };

        dbAccess.execute(sql, delegateFindData);
        
        return result;
    }
}
