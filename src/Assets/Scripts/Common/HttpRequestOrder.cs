/*
 * Builds signed query URLs for the game's HTTP API and parses the text replies. A static create
 * overload makes an order, createRequest picks the path and query for the REQUEST value from
 * positional arguments and the actor's token, and md5Ecode appends a timestamp and a check value.
 * send hands the order to Director.Instance.request, and handleHttpResponse later splits off a
 * numeric status prefix, fills errorCode, jsonRespone or errorDescription, and passes the order to
 * the dispatcher. resetRequestURLToken re-signs an existing URL with the actor's current token,
 * and reset returns the result fields to their empty state before an order is reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// One instance carries a single request: its URL, an optional caller context and the parsed
/// outcome. Each create overload returns the same instance that createRequest filled in.
/// </summary>
public class HttpRequestOrder
{
    /// <summary>
    /// Each value selects one case in createRequest. That case decides which positional arguments
    /// it reads and in what order, so callers must pass them in exactly that order.
    /// </summary>
    public enum REQUEST
    {
        LOGIN,
        REGISTER,
        REGISTER_AS_TOURIST,
        BIND_PELVABEX_ID,
        CHECK_VERSION,
        ACTOR_INFO,

        FOOTPRINT_KNAPSACK,
        FOOTPRINT_TEAM,
        FOOTPRINT_STORE,
        FOOTPRINT_BLACKMARKET,
        FOOTPRINT_TAVERN,
        FOOTPRINT_EMPLOYEES,
        FOOTPRINT_ACHIEVEMENT,
        FOOTPRINT_RECHARGE,
        FOOTPRINT_BOOK,

        KNAPSACK_INFO,
        KNAPSACK_REMOVE_ITEMS,
        KNAPSACK_EMPLOYEES,
        KNAPSACK_ALL_EMPLOYEES,

        TEAM_INFO,
        TEAM_ADD_MEMBER,
        TEAM_REMOVE_MEMBER,
        TEAM_ADD_EQUIPMENT_TO_EXPLORER,
        TEAM_REMOVE_EQUIPMENT_FROM_EXPLORER,

        WAREHOUSE_GET_INFO,
        WAREHOUSE_ADD_ITEM,
        WAREHOUSE_REMOVE_ITEM,

        BLACKMARKET_GET_INFO,
        BLACKMARKET_BUY_ITEM,
        BLACKMARKET_SELL_ITEM,

        TEAHOUSE_GET_INFO,
        TEAHOUSE_REFRESH,
        TEAHOUSE_BUY_EXPLORER,

        PVP_GET_ID,

        PVE_NEW_DUNGEON,
        PVE_ENTER_DUNGEON,
        PVE_EXPLORE_DUNGEON,
        PVE_ILLUMINATE_DUNGEON,
        PVE_SELECTION_CHOOSE,
        PVE_USE_FUNCTION,
        PVE_BUY_IN_DUNGEON,
        PVE_SELL_IN_DUNGEON,
        PVE_GET_CHAPTER_INFO,
        PVE_UNLOCK_CHAPTER,
        PVE_LEAVE_DUNGEON,
        PVE_RECOVER_SANITY,
        BATTLE_PVE_REWARDS,
        BATTLE_PVP_REWARDS,

        ACHIEVEMENT_GET_INFO,
        ACHIEVEMENT_OBTAIN_PRIZE,
        RECHARGE_GET_INFO,
        RECHARGE_BUY_ITEM,
        BOOK_GET_INFO,
        BOOK_SAVE,
        RECHARGE_REQUEST_ORDER,
        RECHARGE_CONFIRM,
        NOTICE,
        HEART_BEAT,

        PACK_GET,
        PACK_BUY,

        TEST_DONATE,
        TEST_RESET_ALL
    }

    public enum ERROR
    {
        TEAM_ADD_MEMBER,
        TEAM_REMOVE_MEMBER,
        TEAM_EQUIP_MEMBER,
        TEAM_UNEQUIP_MEMBER,
        PVE_SELECTION_CHOOSE,
        PVE_UNLOCK_CHAPTER
    }

    /// <summary>
    /// Defaults to -1 when an overload without an orderId is used. Building the URL never reads it;
    /// it simply stays with the order through send and dispatch.
    /// </summary>
    public int orderId;
    public REQUEST requestType;
    /// <summary>
    /// Filled only by setOrderContext. The arguments given to create are used for the URL and are
    /// not kept here.
    /// </summary>
    public ArrayList orderContext;
    public string requestUrl;
    /// <summary>
    /// Set only for 2xx replies. It is null when the body does not deserialize to a JSON object.
    /// </summary>
    public Dictionary<string, object> jsonRespone;

    /// <summary>
    /// Holds 200 for any 2xx reply and the raw status otherwise. It is -1 after reset, or when the
    /// reply had no readable status prefix.
    /// </summary>
    public int errorCode;
    public string errorDescription;

    public bool tokenIsDirty = false;
    public bool relogin = false;

    public HttpRequestOrder(int orderId = -1)
    {
        this.orderId = orderId;
    }

    /// <summary>
    /// Overloads without an orderId use -1. Those without arguments pass a null context, which only
    /// suits request types whose case reads no context entry, such as TEAM_INFO or NOTICE.
    /// </summary>
    public static HttpRequestOrder create(REQUEST type)
    {
        return new HttpRequestOrder(-1).createRequest(type, null);
    }

    public static HttpRequestOrder create(int orderId, REQUEST type)
    {
        return new HttpRequestOrder(orderId).createRequest(type, null);
    }

    public static HttpRequestOrder create(int orderId, REQUEST type, params object[] requestContext)
    {
        return new HttpRequestOrder(orderId).createRequest(type, requestContext);
    }

    public static HttpRequestOrder create(REQUEST type, params object[] requestContext)
    {
        return new HttpRequestOrder(-1).createRequest(type, requestContext);
    }


    /// <summary>
    /// Appends a ts parameter holding the current time from Tools.convertDateTimeToSeconds. It then
    /// hashes the UTF-8 bytes of the whole query plus AppConfig.tranformCode with MD5 and appends
    /// the last 16 hex digits in lowercase as ck. The appended code goes into the hash but never
    /// into the URL. For "tk=abc" the result is "tk=abc&amp;ts=&lt;seconds&gt;&amp;ck=&lt;16 hex
    /// digits&gt;". The hash covers the parameters in the order given, so reordering them changes
    /// ck.
    /// </summary>
    private string md5Ecode(string content)
    {
        content += "&ts=" + Tools.convertDateTimeToSeconds(DateTime.Now);
        byte[] plainText = System.Text.Encoding.UTF8.GetBytes(content + AppConfig.tranformCode);
        MD5 md5 = new MD5CryptoServiceProvider();
        // BitConverter yields dash-separated uppercase pairs. Removing the dashes leaves 32 hex
        // characters, and the next line keeps the final 16.
        string cipherText = BitConverter.ToString(md5.ComputeHash(plainText)).Replace("-", "");
        cipherText = cipherText.Substring(cipherText.Length - 16, 16).ToLower(); 
        return content + "&ck=" + cipherText;
    }


    /// <summary>
    /// Every case that sends tk reads the token here, so Director.Instance.Center.actor must be set
    /// before any of those requests is built.
    /// </summary>
    private Actor getActor()
    {
        return Director.Instance.Center.actor;
    }

    /// <summary>
    /// Arguments are read by position and converted with ToString, a direct (int) unbox or
    /// Extension.toInt, depending on the case. A direct (int) cast needs an argument boxed as int;
    /// any other boxed numeric type makes it throw InvalidCastException.
    /// </summary>
    private HttpRequestOrder createRequest(REQUEST type, params object[] requestContext)
    {
        requestType = type;
        // A null context makes any case that indexes context throw NullReferenceException.
        // Requests with parameters must therefore come through the params overloads.
        ArrayList context = requestContext != null ? new ArrayList(requestContext) : null;
        // Cleared first so that a type with no matching case leaves requestUrl null rather than an
        // earlier URL.
        requestUrl = null;

        switch (type)
        {
            // Login is signed but carries no token; the user value comes from context[0].
            case REQUEST.LOGIN:     
                requestUrl = "user/login?" + md5Ecode("u=" + context[0]);
                break;
            // Like NOTICE, this path has no query string and is sent without ts or ck.
            case REQUEST.REGISTER_AS_TOURIST:
                requestUrl = "user/registerBeta";
                break;
            // The nickname is a fixed literal. context[0] is sent as hezuoname and context[1] as
            // hezuotype.
            case REQUEST.REGISTER:
                string nickname = "nickname=nickname";
                string uid = "&hezuoname=" + context[0].ToString();
                string hezuotype = "&hezuotype=" + context[1].ToString();
                requestUrl = "user/register?" + md5Ecode(nickname + uid + hezuotype);
                break;

            case REQUEST.HEART_BEAT:
                string content = "tk=" + getActor().token;
                requestUrl = "game/ping?" + md5Ecode(content);
                break;

            case REQUEST.NOTICE:
                requestUrl = "game/loadAnnouncement";
                break;

            // The argument indexes differ from the query order: context[1] becomes u, context[0]
            // hezuoname and context[2] hezuotype. The string is built with u first, and since the
            // signature depends on order, that order must stay.
            case REQUEST.BIND_PELVABEX_ID:      
                string hezuotype1 = "&hezuotype=" + context[2].ToString();
                string uid1 = "&hezuoname=" + context[0].ToString();
                string wawid = "u=" + context[1].ToString();
                requestUrl = "user/bindWawid?" + md5Ecode(wawid + uid1 + hezuotype1);
                break;

            // The platform maps to hezuotype: 1 for iPhone players, 2 for Android and 3 for every
            // other platform. The version comes from Application.version.
            case REQUEST.CHECK_VERSION:    
                int source = 3;
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    source = 1;
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    source = 2;
                }
                string hezuotype2 = "hezuotype=" + source.ToString();
                string clientVersion =  "&version=" + Application.version;
                requestUrl = "game/getClientVersion?" + md5Ecode(hezuotype2 + clientVersion);
                break;

            case REQUEST.ACTOR_INFO:    
                requestUrl = "game/getPlayerInfo?" + md5Ecode("tk="+getActor().token);    
                break;

            // All nine footprint values share one endpoint. The type sent comes from context[0]
            // and is not derived from which enum value was used, so callers must always pass it.
            case REQUEST.FOOTPRINT_KNAPSACK:
            case REQUEST.FOOTPRINT_TEAM:
            case REQUEST.FOOTPRINT_STORE:
            case REQUEST.FOOTPRINT_BLACKMARKET:
            case REQUEST.FOOTPRINT_TAVERN:
            case REQUEST.FOOTPRINT_EMPLOYEES:
            case REQUEST.FOOTPRINT_ACHIEVEMENT:
            case REQUEST.FOOTPRINT_RECHARGE:
            case REQUEST.FOOTPRINT_BOOK:
                
                string content3 = "tk=" + getActor().token;
                string footPrintType = "&type=" + context[0];
                requestUrl = "game/getFootprint?" + md5Ecode(content3 + footPrintType);
                break;

            case REQUEST.TEAM_INFO:                      
                string content4 = "tk=" + getActor().token;             
                requestUrl = "game/getTeamInfo?" + md5Ecode(content4);
                break;


            case REQUEST.KNAPSACK_INFO:       
                string content15 = "tk=" + getActor().token;                
                requestUrl = "game/getKnapSackInfo?" + md5Ecode(content15);
                break;

            case REQUEST.KNAPSACK_EMPLOYEES:      
                string content17 = "tk=" + getActor().token;
                requestUrl = "game/getMyEmployees?" + md5Ecode(content17);
                break;

            case REQUEST.KNAPSACK_ALL_EMPLOYEES:
                string content18 = "tk=" + getActor().token;
                requestUrl = "game/getAllEmployees?" + md5Ecode(content18);
                break;

            case REQUEST.TEAM_ADD_MEMBER:            
                string content20 = "tk=" + getActor().token;
                string classid = "&classid=" + (int)context[0];
                requestUrl = "game/addTeamMember?" + md5Ecode(content20 + classid);
                break;

            case REQUEST.TEAM_REMOVE_MEMBER:       
                string content21 = "tk=" + getActor().token;
                string position = "&position=" + (int)context[0];
                requestUrl = "game/removeTeamMember?" + md5Ecode(content21 + position);
                break;

            // Arguments in order are teamno, position and knapsackid, and each must be boxed as
            // int.
            case REQUEST.TEAM_ADD_EQUIPMENT_TO_EXPLORER:      
                string content22 = "tk=" + getActor().token;
                string teamno = "&teamno=" + (int)context[0];
                string position1 = "&position=" + (int)context[1];
                string knapstackid = "&knapsackid=" + (int)context[2];
                requestUrl = "game/addEquipment2Employee?" + md5Ecode(content22 + teamno + position1 + knapstackid);
                break;

            case REQUEST.TEAM_REMOVE_EQUIPMENT_FROM_EXPLORER:
                string content23 = "tk=" + getActor().token;
                string teamno1 = "&teamno=" + (int)context[0];
                string position2 = "&position=" + (int)context[1];
                requestUrl = "game/removeEquipmentFromEmployee?" + md5Ecode(content23 + teamno1 + position2);
                break;

            // knapsackid must be boxed as int, while the count is converted through
            // Extension.toInt.
            case REQUEST.KNAPSACK_REMOVE_ITEMS:              
                string content16 = "tk=" + getActor().token;   
                string knapsackid16 = "&knapsackid=" + (int)context[0];
                string item_count16 = "&item_count=" + Extension.toInt(context[1]);
                requestUrl = "game/deleteItem?" + md5Ecode(content16 + knapsackid16 + item_count16);
                break;

            case REQUEST.WAREHOUSE_GET_INFO:
                string content24 = "tk=" + getActor().token;                
                requestUrl = "game/getStoreInfo?" + md5Ecode(content24);
                break;

            // context[2] is appended by plain string concatenation, so a null slot type produces
            // an empty value rather than an exception.
            case REQUEST.WAREHOUSE_ADD_ITEM:                
                string content25 = "tk=" + getActor().token;
                string knapsackid1 = "&knapsackid=" + (int)context[0];
                string item_count1 = "&item_count=" + Extension.toInt(context[1]);
                string slot_type = "&slot_type=" + context[2];
                requestUrl = "game/knapsack2store?" + md5Ecode(content25 + knapsackid1 + item_count1 + slot_type);
                break;

            case REQUEST.WAREHOUSE_REMOVE_ITEM:       
                string content26 = "tk=" + getActor().token;
                string storeid = "&storeid=" + (int)context[0];
                string item_count2 = "&item_count=" + Extension.toInt(context[1]);
                string slot_type1 = "&slot_type=" + context[2];
                requestUrl = "game/store2knapsack?" + md5Ecode(content26 + storeid + item_count2 + slot_type1);
                break;

            case REQUEST.BLACKMARKET_GET_INFO:     
                string content27 = "tk=" + getActor().token;
                requestUrl = "game/getBlackMarketInfo?" + md5Ecode(content27);
                break;

            case REQUEST.BLACKMARKET_BUY_ITEM:              
                string content28 = "tk=" + getActor().token;
                string marketid28 = "&marketid=" + Extension.toInt(context[0]);
                requestUrl = "game/buy?" + md5Ecode(content28 + marketid28);
                break;

            case REQUEST.BLACKMARKET_SELL_ITEM:             
                string content29 = "tk=" + getActor().token;
                string knapsackid29 = "&knapsackid=" + (int)context[0];
                string item_count29 = "&item_count=" + Extension.toInt(context[1]);
                requestUrl = "game/sell?" + md5Ecode(content29 + knapsackid29 + item_count29);
                break;

            case REQUEST.TEAHOUSE_GET_INFO:      
                string content30 = "tk=" + getActor().token;
                requestUrl = "game/getTavernInfo?" + md5Ecode(content30);
                break;

            case REQUEST.TEAHOUSE_REFRESH:             
                string content31 = "tk=" + getActor().token;           
                requestUrl = "game/refreshTavern?" + md5Ecode(content31);
                break;


            case REQUEST.TEAHOUSE_BUY_EXPLORER:
                string content32 = "tk=" + getActor().token;
                string tavernid = "&tavernid=" + Extension.toInt(context[0]);
                requestUrl = "game/buyInTavern?" + md5Ecode(content32 + tavernid);
                break;


            case REQUEST.PVE_NEW_DUNGEON:               
                string content34 = "tk=" + getActor().token;
                string chapter = "&chapter=" + Extension.toInt(context[0]);
                requestUrl = "game/newDungeon?" + md5Ecode(content34 + chapter);
                break;

            case REQUEST.PVE_ENTER_DUNGEON:       
                string content35 = "tk=" + getActor().token;
                string chapter35 = "&chapter=" + Extension.toInt(context[0]);
                requestUrl = "game/viewDungeon?" + md5Ecode(content35 + chapter35);
                break;

            // room is context[1] appended without conversion, unlike chapter, so whatever object
            // is passed is written in its ToString form.
            case REQUEST.PVE_EXPLORE_DUNGEON:                
                string content36 = "tk=" + getActor().token;
                string chapter36 = "&chapter=" + Extension.toInt(context[0]);
                string room36 = "&room=" + context[1];
                requestUrl = "game/exploreDungeon?" + md5Ecode(content36 + chapter36 + room36);
                break;

            case REQUEST.PVE_ILLUMINATE_DUNGEON:              
                string content37 = "tk=" + getActor().token;
                string chapter37 = "&chapter=" + Extension.toInt(context[0]);
                string room37 = "&room=" + context[1];
                requestUrl = "game/illuminateDungeon?" + md5Ecode(content37 + chapter37 + room37);
                break;

            case REQUEST.PVE_SELECTION_CHOOSE:
                string content38 = "tk=" + getActor().token;
                string chapter38 = "&chapter=" + Extension.toInt(context[0]);
                string room38 = "&room=" + context[1];
                string result_id38 = "&result_id=" + Extension.toInt(context[2]);
                requestUrl = "game/chooseInDungeon?" + md5Ecode(content38 + chapter38 + room38 + result_id38);
                break;

            // The third argument is sent under the classid key and the count comes from
            // context[3]. The sell case below uses the same four-argument layout.
            case REQUEST.PVE_BUY_IN_DUNGEON:
                string content40 = "tk=" + getActor().token;
                string chapter40 = "&chapter=" + Extension.toInt(context[0]);
                string room40 = "&room=" + context[1];
                string result_id40 = "&classid=" + Extension.toInt(context[2]);
                string count40 = "&count=" + Extension.toInt(context[3]);
                requestUrl = "game/buyInDungeon?" + md5Ecode(content40 + chapter40 + room40 + result_id40 + count40);
                break;

            case REQUEST.PVE_SELL_IN_DUNGEON:               
                string content41 = "tk=" + getActor().token;
                string chapter41 = "&chapter=" + Extension.toInt(context[0]);
                string room41 = "&room=" + context[1];
                string result_id41 = "&classid=" + Extension.toInt(context[2]);
                string count41 = "&count=" + Extension.toInt(context[3]);
                requestUrl = "game/sellInDungeon?" + md5Ecode(content41 + chapter41 + room41 + result_id41 + count41);
                break;
            case REQUEST.PVE_USE_FUNCTION:
                string content39 = "tk=" + getActor().token;
                string chapter39 = "&chapter=" + Extension.toInt(context[0]);
                string room39 = "&room=" + context[1];
                requestUrl = "game/useFunction?" + md5Ecode(content39 + chapter39 + room39);
                break;

            case REQUEST.PVE_GET_CHAPTER_INFO:
                string content42 = "tk=" + getActor().token;
                string chapter42 = "&chapter=" + Extension.toInt(context[0]);
                requestUrl = "game/getChapterInfo?" + md5Ecode(content42 + chapter42);
                break;

            case REQUEST.BATTLE_PVP_REWARDS:              
                string content47 = "tk=" + getActor().token;
                string pvp_id47 = "&pvp_id=" + context[0];              
                requestUrl = "game/claimPVPReward?" + md5Ecode(content47 + pvp_id47);
                break;

            case REQUEST.PVE_UNLOCK_CHAPTER:
                string content43 = "tk=" + getActor().token;
                string chapter43 = "&chapter=" + Extension.toInt(context[0]);
                requestUrl = "game/unlockChapter?" + md5Ecode(content43 + chapter43);
                break;

            case REQUEST.PVE_RECOVER_SANITY:               
                string content45 = "tk=" + getActor().token;
                string chapter45 = "&chapter=" + Extension.toInt(context[0]);
                requestUrl = "game/regainSanity?" + md5Ecode(content45 + chapter45);
                break;

            case REQUEST.BATTLE_PVE_REWARDS:             
                string content46 = "tk=" + getActor().token;
                string room_id46 = "&room_id=" + context[0];              
                requestUrl = "game/claimPVEReward?" + md5Ecode(content46 + room_id46);
                break;

            case REQUEST.PVE_LEAVE_DUNGEON:            
                string content44 = "tk=" + getActor().token;
                string chapter44 = "&chapter=" + Extension.toInt(context[0]);
                requestUrl = "game/leaveDungeon?" + md5Ecode(content44 + chapter44);
                break;

            case REQUEST.PVP_GET_ID:         
                string content33 = "tk=" + getActor().token;
                requestUrl = "game/newPVP?" + md5Ecode(content33);
                break;

            case REQUEST.ACHIEVEMENT_GET_INFO:       
                string content48 = "tk=" + getActor().token;
                requestUrl = "game/getAchievements?" + md5Ecode(content48);
                break;

            case REQUEST.ACHIEVEMENT_OBTAIN_PRIZE:            
                string content49 = "tk=" + getActor().token;
                string achieve_id49 = "&achieve_id=" + Extension.toInt(context[0]);
                string achieve_subid49 = "&achieve_subid=" + Extension.toInt(context[1]);
                requestUrl = "game/claimAchievementReward?" + md5Ecode(content49 + achieve_id49 + achieve_subid49);
                break;

            case REQUEST.RECHARGE_GET_INFO:             
                string content50 = "tk=" + getActor().token;               
                requestUrl = "game/getShopInfo?" + md5Ecode(content50);
                break;

            case REQUEST.RECHARGE_BUY_ITEM:              
                string content51 = "tk=" + getActor().token;
                string goods_id51 = "&goods_id=" + Extension.toInt(context[0]);
                requestUrl = "game/buyInShop?" + md5Ecode(content51 + goods_id51);
                break;

            case REQUEST.BOOK_GET_INFO:          
                string content52 = "tk=" + getActor().token;               
                requestUrl = "game/loadGallery?" + md5Ecode(content52);
                break;

            case REQUEST.BOOK_SAVE:          
                string content53 = "tk=" + getActor().token;
                string save53 = "&save=" + context[0];
                requestUrl = "game/saveGallery?" + md5Ecode(content53 + save53);
                break;

            case REQUEST.RECHARGE_REQUEST_ORDER:
                string content54 = "tk=" + getActor().token;
                string goods_appleid54 = "&goods_appleid=" + context[0];
                requestUrl = "game/orderIAP4apple?" + md5Ecode(content54 + goods_appleid54);
                break;

            // order_id is concatenated directly and issuc goes through Extension.toInt. The
            // receipt uses ToString, so context[2] must not be null.
            case REQUEST.RECHARGE_CONFIRM:
                string content55 = "tk=" + getActor().token;
                string order_id = "&order_id=" + context[0];
                string issuc = "&issuc=" + Extension.toInt(context[1]);
                string receipt = "&receipt=" + context[2].ToString();
                requestUrl = "game/confirmIAP4apple?" + md5Ecode(content55 + order_id + issuc + receipt);
                break;

            case REQUEST.PACK_GET:
                string content56 = "tk=" + getActor().token;
                requestUrl = "game/getBundle?" + md5Ecode(content56);
                break;

            // Both arguments go through ToString, so neither may be null.
            case REQUEST.PACK_BUY:
                string content57 = "tk=" + getActor().token;
                string bundleid = "&bundleid=" + context[0].ToString();
                string chapter57 = "&chapter=" + context[1].ToString();
                requestUrl = "game/buyBundle?" + md5Ecode(content57 + bundleid + chapter57);
                break;

            case REQUEST.TEST_DONATE:
                string content58 = "tk=" + getActor().token;
                requestUrl = "game/donate?" + md5Ecode(content58);
                break;

            case REQUEST.TEST_RESET_ALL:
                string content59 = "tk=" + getActor().token;
                requestUrl = "game/rebirth?" + md5Ecode(content59);
                break;

            // Leaves requestUrl null.
            default:                       
                break;
        }
        // Returns this so each create overload can construct and fill an order in one expression.
        return this;
    }


    /**This is for the situation when "Unauthorized token" code appear. Update the token with the last one*/
    public void resetRequestURLToken()
    {
        if (requestUrl == null || string.Empty == requestUrl)
        {
            return;
        }

        // Only URLs containing tk are rewritten. LOGIN, REGISTER, CHECK_VERSION and the unsigned
        // paths come back unchanged.
        int index = requestUrl.IndexOf("tk=");
        if (-1 == index)
        {
            return;
        }

        // prefix keeps the path and the question mark before tk. The remainder is cut to the
        // parameters after the old token. For example, game/buy?tk=old&marketid=5&ts=100&ck=...
        // gives the prefix game/buy? and the remainder &marketid=5&ts=100&ck=...
        string prefix = requestUrl.Substring(0, index);
        requestUrl = requestUrl.Substring(index, requestUrl.Length - index);
        int nextParamIndex = requestUrl.IndexOf("&");

        if (nextParamIndex >= 0)
        {
            requestUrl = requestUrl.Substring(nextParamIndex, requestUrl.Length - nextParamIndex);
        }
        else
        {
            requestUrl = "";
        }

        // Cutting at the last &ts= drops the old timestamp and ck, which md5Ecode always writes as
        // the final two parameters. In the example the URL becomes game/buy? plus
        // md5Ecode("tk=<current token>&marketid=5"), with a fresh ts and ck.
        requestUrl = prefix + md5Ecode("tk=" + getActor().token + requestUrl.Substring(0, requestUrl.LastIndexOf("&ts=")));
          
    }

    /// <summary>
    /// An existing list is emptied and refilled rather than replaced, so anyone holding the
    /// orderContext reference sees the new values.
    /// </summary>
    public void setOrderContext(params object[] context)
    {
        if (orderContext != null)
        {
            orderContext.Clear();
            orderContext.AddRange(context);
        }
        else
        {
            orderContext = new ArrayList(context);
        }      
    }

    public void send()
    {
        // Passes the order itself, so the URL, context and later results all travel on this one
        // instance.
        Director.Instance.request(this);
    }

    /// <summary>
    /// Splits a reply of the form status:body at the first colon, so colons inside the JSON body
    /// don't matter. For example, 200:{"a":1} returns 200 and leaves {"a":1} in response. With no
    /// colon, or a leading colon, it returns -1 and leaves response untouched. A non-numeric prefix
    /// makes Convert.ToInt32 throw FormatException.
    /// </summary>
    private int code(ref string response)
    {
        if (string.IsNullOrEmpty(response))
        {
            return -1;
        }

        int index = response.IndexOf(":");
        if (index <= 0 || index >= response.Length)
        {
            return -1;
        }
        
        int codeRespone = Convert.ToInt32(response.Substring(0, index));

        response = response.Substring(index + 1);
      
        return codeRespone;
    }

    /// <summary>
    /// Returns the result fields to the no-reply state. Clear also empties the dictionary for
    /// anyone still holding the reference from an earlier dispatch.
    /// </summary>
    public void reset()
    {
        errorCode = -1;
        errorDescription = "";    

        if (jsonRespone != null)
        {
            jsonRespone.Clear();
            jsonRespone = null;
        }
    }

    public void handleHttpResponse(string jsonConent, ref int responseCode)
    {
        Debug.Log(jsonConent);
        // The caller gets the status through the ref parameter before any other step, so it learns
        // the code even when the method returns early.
        responseCode =  code(ref  jsonConent);

        // A 400 status returns without touching errorCode, jsonRespone or errorDescription and
        // without dispatching. Handling that case is left to the caller through responseCode.
        if (400 == responseCode)
        {
            return;
        }

        if (responseCode >= 200 && responseCode < 300)
        {
            // Any 2xx status is stored as 200, so handlers cannot tell 201 from 200 here. The
            // as-cast yields null when MiniJSON does not return an object.
            errorCode = 200;

            jsonRespone = MiniJSON.Json.Deserialize(jsonConent) as Dictionary<string, object>;
        
        }
        else
        {
            // This branch also covers -1. With no status prefix, errorDescription receives the
            // full unsplit text.
            errorCode = responseCode;
            errorDescription = jsonConent;
        }

        // Dispatch happens for every status except 400, for success and failure alike.
        Director.Instance.Dispatcher.sendHttpResponse(this);       
        
    }
}
