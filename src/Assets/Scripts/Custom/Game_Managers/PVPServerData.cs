/*
 * Keeps the client's PVP state and exchanges it with a Parse backend: it searches players by name,
 * loads opponent lists, recent battle history and the friends list, and records each battle. A
 * battle runs in order: ValidatePVPBattle hands off to GetPVPOpponentData, which fills
 * pvpOpponentData and sets currentPVPState to pvp_newHistory. CreateNewPVPHistory then saves an
 * open PVPHistory row and sets pvp_begin, and UpdatePVPHistory completes that row when the fight
 * ends. Each server call is asynchronous. Its ContinueWith callback writes into this object's
 * lists or raises flags on PVPMain_Canvas, Rematch_panel, Values and ServerData instead of
 * returning a value, so callers learn of results only by reading that state later.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Parse;
using UnityEngine;

/// <summary>
/// Its public lists and pvpOpponentData are replaced or changed inside Parse task continuations, so
/// they can change after the method that started a request has already returned.
/// </summary>
public class PVPServerData
    {
    public List<PVPHistoryData> pvpHistoryData = new List<PVPHistoryData> ();
    public List<CardData> pvpFriendsData = new List<CardData> ();
    public List<CardData> pvpNewPlayerData = new List<CardData>();
    public List<CardData> pvpStrongerPlayerData = new List<CardData>();
    public CardData pvpSearchResult = new CardData ();
    public PVPHistoryData pvpOpponentData = new PVPHistoryData();
    /// <summary>
    /// Holds one of the pvp_* codes declared below; this class moves it between pvp_inactive,
    /// pvp_newHistory and pvp_begin as the opponent fetch and history creation succeed or fail.
    /// </summary>
    public int currentPVPState = 0;
    public int pvp_inactive = 0;
    public int pvp_newHistory = 1;
    public int pvp_pause = 2;
    public int pvp_begin = 3;
    public int pvp_notQualified = 5;
    private bool isQualifiedForBattle;
    public string isQualifiedMessage;
    /// <summary>
    /// ValidatePVPBattle sets this once the opponent request has been started, not once that
    /// request has finished.
    /// </summary>
    private bool doneValidating = false;
    private bool notQualified = false;
    /// <summary>
    /// UpdatePVPHistory points this at pvpOpponentData itself, so after that call both fields refer
    /// to the same history object.
    /// </summary>
    private PVPHistoryData newHistory = new PVPHistoryData ();

    /// <summary>
    /// Pushes the chosen victim's ShieldedUntil to the server clock plus addedTime seconds; for
    /// example 3600 gives a time one hour after the current server time. The save is not awaited,
    /// and only success is logged.
    /// </summary>
    public void UpdateShield(double addedTime){
        Debug.Log ("UpdateShield");

        ParseObject shielded = ServerData.Instance.my_player.chosenVictim.victimPO;
        shielded["ShieldedUntil"] = ServerData.Instance.GetCurrentServerTime().AddSeconds(addedTime);
        shielded.SaveAsync().ContinueWith(t =>
            {
                if(sUtil.isNotParseError(t))
                {
                    Debug.Log ("Added Time");
                }
            });
    }

    public void SearchForPlayerByName (string _name)
    {
        // Searching for your own name, compared in lower case (for example "Bob" becomes "bob"),
        // is reported as not found without querying the server.
        if (_name.ToLower () == ServerData.Instance.my_player.canonName) {
            PVPMain_Canvas.noFoundPlayer = true;
            return;
        }

        try {
            bool found = false;
            string searchName = _name.ToLower ();
            // Matches on canonName against the lower-cased input, so a stored canonName only
            // matches when it is itself lower case.
            var query = (from player in ParseObject.GetQuery ("player")
                         where player.Get<string> ("canonName") == searchName
                         select player);

            // Exactly one of the two static canvas flags is raised when the query succeeds; on a
            // Parse error neither is set.
            query.FindAsync ().ContinueWith (t => {
                if (sUtil.isNotParseError(t)) {
                    IEnumerable <ParseObject> results = t.Result;

                    // found ends up reflecting the last matching record examined, and a matching
                    // record marked as an NPC sets it back to false.
                    foreach (ParseObject i in results) {

                        //if the username is the same then get the data and exit the loop
                        if (i.Get<string> ("canonName") == searchName) {

                            // A record without an isNPC key is treated as a real player.
                            bool isNPC = false;

                            if(i.ContainsKey("isNPC")){
                                isNPC = i.Get<bool>("isNPC");
                            }

                            if(!isNPC){

                                CardData target = new CardData ();
                                target.cardMetaId = i.Get<ParseObject> ("avatarCardMetaId").ObjectId;
                                target.level = i.Get<int> ("level");
                                target.playerObjectId = i.ObjectId;
                                target.name = i.Get<string> ("username");
                                target.cardDataObjectId = i.Get<ParseObject> ("avatarCardId").ObjectId;
                               
                                // The server's lastAttacked value is only a default; a matching
                                // entry in the local history below overrides it.
                                if(i.ContainsKey("lastAttacked")){
                                    target.timeStamp = i.Get<DateTime> ("lastAttacked");
                                }
                                
                                // pvpHistoryData is kept newest first, since UpdatePVPHistory
                                // inserts at index 0. Taking the first match therefore uses the
                                // most recent battle against this player, with its string
                                // timeStamp parsed back into a DateTime.
                                foreach (PVPHistoryData pvpData in pvpHistoryData) {
                                    if (pvpData.targetObjectId == i.ObjectId) {
                                        target.timeStamp = Convert.ToDateTime (pvpData.timeStamp);
                                        break;
                                    }
                                }
                               
                                pvpSearchResult = target;
                                found = true;
                            }else{
                                found = false;
                            }
                        }
                    }

                    if (!found) {
                        PVPMain_Canvas.noFoundPlayer = true;
                    } else {
                        PVPMain_Canvas.foundPlayer = true;
                    }
                }
            });
        } catch (Exception e) {
            // Only catches exceptions raised while the query is built or started; failures inside
            // the continuation are handled by the isNotParseError check.
            Debug.Log (e.ToString ());
        }
    }

    public void UpdateFriendsList (PVPMain_Canvas pvpMain_Canvas, string _targetId, string _targetName, string _targetCardMetaId, string _targetCardId)
    {
        // The friend goes into the local list at index 0, ahead of the server save, so it shows at
        // the top at once even if the save later fails.
        CardData target = new CardData ();
        target.cardMetaId = _targetCardMetaId;
        target.playerObjectId = _targetId;
        target.name = _targetName;
        target.cardDataObjectId = _targetCardId;

        pvpFriendsData.Insert (0, target);
        Rematch_panel.friendAdded = true;
        // The null test on the canvas is done before the asynchronous query and its result is
        // reused inside the callback.
        bool pvpMain_CanvasNotNull = pvpMain_Canvas != null;
        try {
            var query = from friend in ParseObject.GetQuery ("friendsLists")
                        where friend.Get<ParseObject> ("playerId") == ParseObject.CreateWithoutData ("player", ServerData.Instance.my_player.playerObjectId)
                        select friend;
    
            query.FindAsync ().ContinueWith (t => {
                if (sUtil.isNotParseError(t)) {
                    IEnumerable <ParseObject> results = t.Result;
                   
                    // Each friendsLists row owned by the player gets the new friend appended to
                    // all four parallel lists at the same position. PopulateFriendsList reads
                    // those lists by a shared index, so they must keep equal lengths.
                    foreach (ParseObject i in results) {
                        i.AddToList ("friendNames", _targetName);
                        i.AddToList ("friendIds", _targetId);
                        i.AddToList ("friendAvatarMetaIds", _targetCardMetaId);
                        i.AddToList ("friendAvatarCardIds", _targetCardId);
                        // Each row is saved separately without waiting; only success is logged.
                        i.SaveAsync ().ContinueWith (s => {
                            if(sUtil.isNotParseError(s)){
                                Debug.Log ("<color=#ffa500ff>UpdateFriendsList with saved!</color>");
                            }
                        });
                    }
                    //Update the friends list from server
                    if (pvpMain_CanvasNotNull) {
                        // Clearing friendsLoaded lets the canvas see that the friends list must be
                        // loaded again.
                        pvpMain_Canvas.friendsLoaded = false;
                    }
                } else {
                    Debug.Log (t.Exception.ToString ());
                }
            });
        } catch (Exception e) {
            Debug.Log (e.ToString ());
        }
    }

    public void ValidatePVPBattle (string _enemyId, string _enemyName, string _enemyCardId, int tourId = -1, int points = 1, CardData cardData = null)
    {
        ServerData srvr = ServerData.Instance;
        PlayerData plyr = srvr.my_player;

        // The state is reset before the opponent fetch starts, so a pvp_newHistory or pvp_begin
        // value left from an earlier battle does not carry over into this one.
        currentPVPState = pvp_inactive;

        bool isValidated = false;
        string errorStatus = string.Empty;
        List<string> currentPlayer = new List<string> ();

        //Get current player deck data
        Dictionary<string, object> body = new Dictionary<string, object> ();
        body.Add ("userId", plyr.playerObjectId);
        body.Add ("targetId", _enemyId);

        // Collects the meta id of each card in the player's deck, one entry per deck card, in the
        // dictionary's enumeration order.
        foreach (KeyValuePair<string, CardData> pair in plyr.myDeck.Cards) {
            CardData cData = pair.Value;
            currentPlayer.Add (cData.cardMetaId);
        }

        body.Add ("playerCards", currentPlayer);

        body.Add ("tourId", tourId);

        srvr.addCloudGlobalParameters (body);

        isValidated = true;

        isQualifiedMessage = string.Empty;                                    
        // tourId -1 means a battle outside any tournament; CreateNewPVPHistory and
        // UpdatePVPHistory only use tournament data when it is greater than -1. points defaults to
        // 1 and cardData may be null.
        GetPVPOpponentData (_enemyId, _enemyName, _enemyCardId, tourId, srvr, points, cardData);

        doneValidating = true;
    }

    public void GetPVPOpponentData (string _enemyId, string _enemyName, string _enemyCardId, int tourId, ServerData srvr, int point = 1, CardData cardData = null)
    {
        CardData Target = new CardData ();

        Target.playerObjectId = _enemyId;
        Target.name = _enemyName;
        Target.cardDataObjectId = _enemyCardId;

        // A fresh object replaces the previous opponent, so deck lists from an earlier battle are
        // not appended to. The bonus rewards are copied only when the caller passes the opponent's
        // CardData, such as an entry from PopulatePVPList.
        pvpOpponentData = new PVPHistoryData ();
        pvpOpponentData.points = point;
        if(cardData != null){
            pvpOpponentData.extraGold = cardData.extraGold;
            pvpOpponentData.extraSilver = cardData.extraSilver;
            pvpOpponentData.extraXP = cardData.extraXP;
        }

        Dictionary<string, object> body = new Dictionary<string, object> ();
        body.Add ("playerId", _enemyId);
        srvr.addCloudGlobalParameters (body);

        try {
            // The cloud function returns a dictionary whose "PlayerCards" entry is a list of card
            // ParseObjects and whose "Player" entry is the opponent's player object.
            ParseCloud.CallFunctionAsync<IDictionary<string, object>> ("getPVPOpponentData", body).ContinueWith (t => {

                if(sUtil.isNotParseError(t)){
                    IDictionary<string,object> result = t.Result;
               
                    Debug.Log(result.GetType());
                    Debug.Log(result["PlayerCards"].GetType());

                    IList cardList = (IList)result["PlayerCards"];
                 
                    //get the deck the User has against other players
                    foreach (ParseObject card in cardList) {
                        pvpOpponentData.enemyDeckIds.Add(card.ObjectId);

                        CardData data = new CardData();
                        data.loadFromServerObject(card);

                        pvpOpponentData.enemyDeckCardData.Add(data);
                        pvpOpponentData.enemyDeckMetaIds.Add(data.cardMetaId);
                    }
                 
                    //save the opponent card data
                    pvpOpponentData.targetObjectId = Target.playerObjectId;
                    pvpOpponentData.battleTypeId = Values.gt_pvpBattle;
                    pvpOpponentData.targetName = Target.name;
                    pvpOpponentData.tourId = tourId;

                    Debug.Log ("<color=#ffa500ff>PVP Opponent Loaded</color>");
                    ParseObject targetData = result ["Player"] as ParseObject;

                    pvpOpponentData.targetMetaId = targetData.Get<ParseObject> ("avatarCardMetaId").ObjectId;
                    pvpOpponentData.targetPlayerCardId = targetData.Get<ParseObject> ("avatarCardId").ObjectId;
                    pvpOpponentData.targetLevel = targetData.Get<int> ("level");

                    // The state moves to pvp_newHistory only after every opponent field has been
                    // filled, so a reader that sees this state finds complete data.
                    currentPVPState = pvp_newHistory;
                }else{
                    currentPVPState = pvp_inactive;
                }
            });
        } catch (Exception e) {
            // A synchronous failure while starting the call also leaves the state inactive,
            // matching the Parse-error branch.
            currentPVPState = pvp_inactive;
            Debug.Log (e.ToString ());
        }
    }

    /// <summary>
    /// Requires pvpOpponentData to have been filled by GetPVPOpponentData, meaning currentPVPState
    /// is pvp_newHistory, because every enemy field below comes from it.
    /// </summary>
    public void CreateNewPVPHistory ()
    {
        /* *PVPHISTORY NEW PARAMS* 
                
        "playerDeckIds" New playerDeck Ids
        "playerDeckMetaIds" New metaIds
        "attackerPlayerCardId" attackerPlayerCardId 
        "avatarCardId" new targetPlayerCardId
        "cardMetaId" new targetMetaID
        "enemyDeckIds" New target deck carids
        "enemyDeckMetaIds" New Target Ids
        "isNPC" new boolean
        */

        ServerData srvr = ServerData.Instance;

        //grab the user's deck
        foreach (KeyValuePair<string, CardData> pair in srvr.my_player.myDeck.Cards) {
            // The player's own deck is appended to lists on pvpOpponentData, which
            // GetPVPOpponentData created empty for this battle.
            CardData card = pair.Value;
            pvpOpponentData.playerDeckIds.Add (card.cardDataObjectId);
            pvpOpponentData.playerDeckMetaIds.Add (card.cardMetaId);
        }

        // Create the pvpHistory
        ParseObject newHistory = new ParseObject ("PVPHistory");
                
        // CreateWithoutData builds pointers to existing player and cards rows by object id without
        // fetching them.
        newHistory.Add ("userId", ParseObject.CreateWithoutData ("player", srvr.my_player.playerObjectId));
        newHistory.Add ("playerCardMetaId", ParseObject.CreateWithoutData ("cards", srvr.my_player.avatarCardMetaID));

        newHistory.Add ("userName", srvr.my_player.username);
        newHistory.Add ("playerDeckIds", pvpOpponentData.playerDeckIds);
        newHistory.Add ("playerDeckMetaIds", pvpOpponentData.playerDeckMetaIds); 
        newHistory.Add ("attackerPlayerCardId", srvr.my_player.avatarCardID);

        newHistory.Add ("enemyId", ParseObject.CreateWithoutData ("player", pvpOpponentData.targetObjectId));
        newHistory.Add ("cardMetaId", ParseObject.CreateWithoutData ("cards", pvpOpponentData.targetMetaId));
        newHistory.Add ("enemyName", pvpOpponentData.targetName);
        newHistory.Add ("enemyDeckIds", pvpOpponentData.enemyDeckIds);
        newHistory.Add ("enemyDeckMetaIds", pvpOpponentData.enemyDeckMetaIds);
        newHistory.Add ("avatarCardId", pvpOpponentData.targetPlayerCardId);

        // The row starts as an unfinished loss; UpdatePVPHistory later writes userWon, isComplete
        // and timeCompleted onto this same row.
        newHistory.Add ("userWon", false);
        newHistory.Add ("battleTypeId", (pvpOpponentData.battleTypeId));
        newHistory.Add ("isComplete", false);
        newHistory.Add ("enemyNotified", false);
        newHistory.Add ("enemyNotificationId", string.Empty);
                
        newHistory.Add ("isNPC", false);

        // Only tournament battles carry a tourId column; for -1 the key is left off entirely.
        if (pvpOpponentData.tourId > -1) {
            newHistory ["tourId"] = pvpOpponentData.tourId;
        }

        try {
            newHistory.SaveAsync ().ContinueWith (r => {
                if (sUtil.isNotParseError(r)) {
                    // The saved row's object id is kept because UpdatePVPHistory fetches the row
                    // by this id to complete it.
                    pvpOpponentData.objectId = newHistory.ObjectId;
                            
                    // pvp_begin is reached only after the row exists on the server.
                    currentPVPState = pvp_begin;
                } else {
                    Debug.Log ("<color=#ffa500ff>Unable to Create New PVPHistory</color>");
                    currentPVPState = pvp_inactive;
                }
            });
        } catch (Exception e) {
            // Only exceptions thrown while starting the save land here; unlike the callback's
            // failure branch, this path does not change currentPVPState.
            Debug.Log (e.ToString ());
        }
    }

    /// <summary>
    /// Requires the save from CreateNewPVPHistory to have succeeded, since the server row is
    /// fetched by pvpOpponentData.objectId.
    /// </summary>
    public void UpdatePVPHistory (bool _didWin)
    {
        ServerData srvr = ServerData.Instance;

        pvpOpponentData.attackerWon = _didWin;
        DateTime timeCompleted = srvr.GetCurrentServerTime();

        // The object created here is replaced at once: newHistory becomes the same reference as
        // pvpOpponentData. The edits below therefore also change pvpOpponentData, and the entry
        // added to pvpHistoryData is that same object.
        newHistory = new PVPHistoryData ();
        newHistory = pvpOpponentData;
        newHistory.timeStamp = timeCompleted.ToString ();
        newHistory.opponentLastAttacked = timeCompleted;
        // attackerMetaId is filled with the opponent's avatar meta id.
        newHistory.attackerMetaId = pvpOpponentData.targetMetaId;
        newHistory.targetName = pvpOpponentData.targetName;
        newHistory.playerIsAttacker = true;
        // Inserting at index 0 keeps the local history newest first, which SearchForPlayerByName
        // relies on.
        pvpHistoryData.Insert (0, newHistory);

        //Zero out the victim tracker if exist, only delete if the player won
        if (newHistory.attackerWon) {

            // Matches are gathered and removed after the loop, because removing from listOfNotis
            // while a foreach runs over it would throw InvalidOperationException.
            List<NotificationMeta> markForDelete = new List<NotificationMeta> ();

            foreach (NotificationMeta noti in srvr.my_player.listOfNotis) {

                //does the news feed item meet these conditions
                if (noti.type == Values.n_PVPBattle || noti.type == Values.n_stolenCard || noti.type == Values.n_BotBattle) {
                    //go through the list and get the matching item
                    if (noti.attackerID == newHistory.targetObjectId) {
                        markForDelete.Add (noti);
                        // The server-side delete is not awaited, and its callback logs whether or
                        // not it succeeded.
                        noti.notiPO.DeleteAsync ().ContinueWith (t => 
                            {
                                Debug.Log ("Removed a news feed");
                            });
                    }
                }
            }

            if (markForDelete.Count > 0) {
                foreach (NotificationMeta r in markForDelete) {
                    if (srvr.my_player.listOfNotis.Contains (r)) {
                        srvr.my_player.listOfNotis.Remove (r);
                    }
                }
            }
        }

        try {
            // For tournament battles the result and points are reported to the tournament data. A
            // beaten opponent is also added to the local blacklist of player ids.
            if (pvpOpponentData.tourId > -1) {
                srvr.tourServerData.Cloud_updateTournamentBattle (pvpOpponentData.targetObjectId, _didWin, pvpOpponentData.points);
                if (_didWin) {
                    srvr.tourServerData.tourUserMeta.blackListedPlayerIds.Add (pvpOpponentData.targetObjectId);
                }
            }

            var query = ParseObject.GetQuery ("PVPHistory");
            // The fetch depends on objectId, which CreateNewPVPHistory stores only after its save
            // succeeds.
            query.GetAsync (pvpOpponentData.objectId).ContinueWith (t => {
                if (sUtil.isNotParseError(t)) {
                    Debug.Log ("<color=#ffa500ff>Updating PVPHistory </color>");
                    ParseObject putData = t.Result;
                            
                    putData ["userWon"] = pvpOpponentData.attackerWon;
                    putData ["isComplete"] = true;
                    putData ["timeCompleted"] = timeCompleted;
                    putData ["bragMessage"] = pvpOpponentData.bragMessage;

                    // The stolen-card pointers are written only when both the card id and its meta
                    // id are set.
                    if (pvpOpponentData.stolenCard.cardDataObjectId != null &&
                        pvpOpponentData.stolenCard.cardMetaId != null) {
                        putData ["stolenCard"] = ParseObject.CreateWithoutData ("playerCards", pvpOpponentData.stolenCard.cardDataObjectId);
                        putData ["stolenCardMeta"] = ParseObject.CreateWithoutData ("cards", pvpOpponentData.stolenCard.cardMetaId);
                    }
                            
                    // The follow-up steps below run only once the completed row has saved.
                    putData.SaveAsync ().ContinueWith (r => {
                        if (sUtil.isNotParseError(r)) { 
                            //call push notification when battle is over even if the play wins or loses
                            PushBehaviors.pushPVPMsg = true;

                            ParseQuery<ParseObject> playerQuery = ParseObject.GetQuery ("player");

                            // The opponent's player row gets lastAttacked set to the completion
                            // time; this save is not awaited.
                            playerQuery.GetAsync (pvpOpponentData.targetObjectId).ContinueWith (p => {
                                ParseObject playerData = p.Result;
                                playerData ["lastAttacked"] = timeCompleted;
                                playerData.SaveAsync ();
                            });

                            // Local friend entries for the same opponent take the same completion
                            // time, so the friends list shows the attack without a reload.
                            foreach (CardData target in pvpFriendsData) {
                                if (target.playerObjectId == pvpOpponentData.targetObjectId) {
                                    target.timeStamp = timeCompleted;
                                }
                            }

                            // Both refresh flags are raised so the PVP history and the recent
                            // tournament views know to reload.
                            Values.pvp_historyRefresh = true;
                            Values.tourRecentRefresh = true;
                        }
                    });
                } else {
                    Debug.Log ("<color=#ffa500ff>Could No Create PVPHistory </color>");
                }
            });
        } catch (Exception e) {
            Debug.Log (e.ToString ());
        }
    }

    //Populate the canvas list
    public void PopulatePVPList (PVPMain_Canvas pvpMain_Canvas, bool getStronger = false)
    {
        // The canvas is put into its loading state at once. Only the standard request (getStronger
        // false) moves it to done later.
        pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_loading;

        // Only the list for the requested kind is replaced with an empty one; the other list keeps
        // its current contents.
        if (!getStronger) {
            pvpNewPlayerData = new List<CardData> ();
        } else {
            pvpStrongerPlayerData = new List<CardData> ();
        }

        ServerData srvr = ServerData.Instance;

        int count = 0;

        Debug.Log ("<color=#ffa500ff>PopulatePVPList </color>");

        // The server picks opponents from the player's id, total deck power and level; getStronger
        // selects which set it returns.
        Dictionary<string, object> body = new Dictionary<string, object> ();
        body.Add ("user_id", srvr.my_player.playerObjectId);
        body.Add ("power", srvr.my_player.totalDeckPower);
        body.Add ("level", srvr.my_player.level);
        body.Add ("getStronger", getStronger);

        srvr.addCloudGlobalParameters (body);

        CardData newCard = new CardData ();

        ParseCloud.CallFunctionAsync<IList<object>> ("loadPVPUsers", body).ContinueWith (t => {

            if (sUtil.isNotParseError(t)) {
                IList<object> result = t.Result;
                if (result == null) {
                    Debug.Log ("<color=#ffa500ff>No Results</color>");
                } else {
                    // Each row must carry cardID, level, userID and avatarID. Numbers are read
                    // through ToString and int.Parse, so a level decoded as 12 becomes "12" and
                    // then 12, whatever numeric type the server used.
                    foreach (IDictionary<string,object> result2 in result) {
                        newCard = new CardData ();
                        newCard.cardMetaId = result2 ["cardID"].ToString ();
                        string level = result2 ["level"].ToString ();
                        newCard.level = int.Parse (level);
                        newCard.playerObjectId = result2 ["userID"].ToString ();
                       
                        // username may be missing, in which case the entry's name stays at its
                        // default.
                        if(result2.ContainsKey("username")){
                            newCard.name = result2 ["username"].ToString();
                        }

                        string avatarId = result2 ["avatarID"].ToString ();
                        newCard.cardDataObjectId = avatarId;

                        if (result2.ContainsKey ("deckPower")) {
                            newCard.deckPower = int.Parse (result2 ["deckPower"].ToString ());
                        }

                        // Missing reward and difficulty keys are set to 0 explicitly rather than
                        // left at whatever CardData would start with.
                        if (result2.ContainsKey ("extraGold")) {
                            newCard.extraGold = int.Parse (result2 ["extraGold"].ToString ());
                        } else {
                            newCard.extraGold = 0;
                        }

                        if (result2.ContainsKey ("extraXP")) {
                            newCard.extraXP = int.Parse (result2 ["extraXP"].ToString ());
                        } else {
                            newCard.extraXP = 0;
                        }

                        if (result2.ContainsKey ("extraSilver")) {
                            newCard.extraSilver = int.Parse (result2 ["extraSilver"].ToString ());
                        } else {
                            newCard.extraSilver = 0;
                        }

                        if (result2.ContainsKey ("difficulty")) {
                            newCard.difficulty = int.Parse (result2 ["difficulty"].ToString ());
                        } else {
                            newCard.difficulty = 0;
                        }

                        if (!getStronger) {
                            pvpNewPlayerData.Add (newCard);
                        } else {
                            pvpStrongerPlayerData.Add (newCard);
                        }

                        count++;
                    }

                    if (!getStronger) {
                        foreach (CardData i in pvpNewPlayerData) {
                            Debug.Log (i.name + " " + i.deckPower + " " + i.extraGold + " " + i.extraXP + " " + i.extraSilver);
                        }
                    } else {
                        foreach (CardData i in pvpStrongerPlayerData) {
                            Debug.Log (i.name + " " + i.deckPower + " " + i.extraGold + " " + i.extraXP + " " + i.extraSilver);
                        }
                    }

                    // The loaded flag is raised only when the call succeeded and returned a list,
                    // even an empty one.
                    if (!getStronger) {
                        pvpMain_Canvas.pvpLoaded = true;
                    } else {
                        pvpMain_Canvas.strongerLoaded = true;
                    }
                }
            }

            // Only the standard request marks the canvas done, and it does so on success, on error
            // and on a null result.
            if (!getStronger) {
                pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_done;
            }
        });
    }

    public void PopulateRecentList (Action callback, int tournamentID = -1)
    {
        // The history is emptied at once, so readers see an empty list until the callback assigns
        // the new one.
        pvpHistoryData = new List<PVPHistoryData> ();

        ServerData srvr = ServerData.Instance;

        Debug.Log ("<color=#ffa500ff>PopulateRecentList </color>");

        Dictionary<string, object> body = new Dictionary<string, object> ();
        body.Add ("user_id", srvr.my_player.playerObjectId);
        // A tournament id of -1 is sent when the caller gives none.
        body.Add ("tournament_id", tournamentID);

        srvr.addCloudGlobalParameters (body);

        ParseCloud.CallFunctionAsync<IList<object>> ("loadRecentPVPHistory", body).ContinueWith (t => {

            if (sUtil.isNotParseError(t)) {
                IList<object> result = t.Result;

                if (result == null) {
                    Debug.Log ("<color=#ffa500ff>No Results</color>");
                } else {
                    Values.pvp_historyRefresh = false;

                    List<PVPHistoryData> recentData = new List<PVPHistoryData> ();
                    List<string> attackerIds = new List<string> ();

                    foreach (IDictionary<string,object> result2 in result) {
                        object notDeleted;

                        // Rows without a timeCompleted value are skipped; the value found is
                        // passed into loadData.
                        if (result2.TryGetValue ("timeCompleted", out notDeleted)) {
                            PVPHistoryData recent = new PVPHistoryData ();
                            recent.loadData (notDeleted, result2, srvr);
                            // UpdateOpponent fills in the opponent's current name and avatar
                            // asynchronously, so those fields can change after the callback has
                            // already run.
                            UpdateOpponent (recent);
                            // The ids collected here are each entry's target, meaning the player
                            // the user attacked.
                            attackerIds.Add (recent.targetObjectId);
                            recentData.Add (recent);
                        }
                    }
                    pvpHistoryData = recentData;

                    // Marks an entry as rematched when its attacker also appears as a target in
                    // the list. For example, if entry A was attacked by X and entry B shows the
                    // user attacking X, A gets hasRematched. The cost is the entry count times the
                    // id count.
                    for (int i = 0; i < pvpHistoryData.Count; i++) {
                        for (int k = 0; k < attackerIds.Count; k++) {
                            if (pvpHistoryData [i].attackerObjectId == attackerIds [k]) {
                                pvpHistoryData [i].hasRematched = true;
                            }
                        }
                    }
                }
            }

            // The callback runs after success, after a Parse error and after a null result alike,
            // so callers always get to continue.
            callback ();
        });
    }

    /// <summary>
    /// Used to get the updated version of the target (card metaID) if they have changed their card
    /// </summary>
    /// <param name="data">Data.</param>
    private void UpdateOpponent (PVPHistoryData data)
    {
        // Chooses the other party of the battle: the target when the user attacked, otherwise the
        // attacker. Only that side's name, meta id and card id are overwritten.
        string objectID = string.Empty;

        if (data.playerIsAttacker) {
            objectID = data.targetObjectId;
        } else {
            objectID = data.attackerObjectId;
        }
        try {
            ParseQuery<ParseObject> query = ParseObject.GetQuery ("player");
            // data is already in a list when this runs, and it is changed in place whenever the
            // fetch completes.
            query.GetAsync (objectID).ContinueWith (t => {
                if (sUtil.isNotParseError(t)) {
                    ParseObject target = t.Result;
                    if (data.playerIsAttacker) {
                        data.targetMetaId = target.Get<ParseObject> ("avatarCardMetaId").ObjectId;
                        data.targetPlayerCardId = target.Get<ParseObject> ("avatarCardId").ObjectId;
                        data.targetName = target.Get<string> ("username");
                    } else {
                        data.attackerMetaId = target.Get<ParseObject> ("avatarCardMetaId").ObjectId;
                        data.attackerPlayerCardId = target.Get<ParseObject> ("avatarCardId").ObjectId;
                        data.attackerName = target.Get<string> ("username");
                    }
                }
            });
        } catch (Exception e) {
            Debug.Log (e.ToString ());
        }
    }

    public void PopulateFriendsList (ServerData srvr,PVPMain_Canvas pvpMain_Canvas)
    {
        // The canvas may be null, for calls made outside the PVP screen; canvas state is touched
        // only when one was given.
        bool fromMainCanvas = false;

        if(pvpMain_Canvas != null){
            pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_loading;
            fromMainCanvas = true;
        }

        ServerData server = ServerData.Instance;

        // The start of the running time is kept so the callback can store how long the load took
        // on ServerData.Instance.
        float startTime = server.runningTime;

        pvpFriendsData = new List<CardData> ();
        try {
            Debug.Log ("<color=#ffa500ff>PopulateFriendsList</color>");
            var query = from friend in ParseObject.GetQuery ("friendsLists")
                        where friend.Get<ParseObject> ("playerId") == ParseObject.CreateWithoutData ("player", srvr.my_player.playerObjectId)
                        select friend;

            query.FindAsync ().ContinueWith (t => {
                if (sUtil.isNotParseError(t)) {
                    IEnumerable <ParseObject> results = t.Result;
                    pvpFriendsData.Clear ();

                    // Counts at most one element, only to learn whether the query returned any row
                    // without enumerating them all.
                    IEnumerator resultEnumerator = results.GetEnumerator ();

                    int resultCount = 0;
                    while (resultEnumerator.MoveNext ()) {
                        resultCount++;
                        if (resultCount == 1)
                            break;
                    }

                    if (resultCount >= 1) {
                        foreach (ParseObject i in results) {
                            if (i.Get<ParseObject> ("playerId").ObjectId == srvr.my_player.playerObjectId) {
                                Debug.Log ("<color=#ffa500ff>Found Friends List</color>");
                                // The four lists are parallel; friendIds sets the length, and
                                // index c must be valid in the other three.
                                IList<string> friendNameId = i.Get<IList<string>> ("friendNames");
                                IList<string> friendId = i.Get<IList<string>> ("friendIds");
                                IList<string> friendAvatarMetaId = i.Get<IList<string>> ("friendAvatarMetaIds");
                                IList<string> friendCardId = i.Get<IList<string>> ("friendAvatarCardIds");
                                
                                for (int c = 0; c < friendId.Count; c++) {
                                    // Null ids are skipped and the same index c is used for all
                                    // four lists.
                                    if (friendId [c] != null) {
                                        CardData target = new CardData ();
                                        target.cardMetaId = friendAvatarMetaId [c];
                                        target.playerObjectId = friendId [c];
                                        target.name = friendNameId [c];
                                        target.cardDataObjectId = friendCardId [c];

                                        // Each friend's current name and avatar are refreshed
                                        // asynchronously after the entry has been added.
                                        UpdateFriends (target);
                                        pvpFriendsData.Add (target);
                                    }
                                }
                                Debug.Log ("Parsing fb Ids");
                                IList<string> fbfriendIds = null;

                                if (i.ContainsKey ("fbIds")) {
                                    fbfriendIds = i.Get<IList<string>> ("fbIds");
                                }

                                if (fbfriendIds == null) {
                                    fbfriendIds = new List<string> ();
                                }

                                Debug.Log ("Sorting through fb friends");
                                // Starts from the player's full fb friend list and removes every
                                // id already stored, leaving only new ones. For example, a list
                                // {a, b, c} with stored {a} leaves {b, c}.
                                List <string> queFbList = new List<string> (srvr.my_player.fb_friendsList);

                                for (int h = 0; h < fbfriendIds.Count; h++) {
                                    queFbList.Remove (fbfriendIds [h].ToString ());

                                    CardData target = new CardData ();
                                    target.facebookId = fbfriendIds [h].ToString ();
                                    // Known fb friends are looked up without a callback, so no
                                    // notification is created for them.
                                    GetFBFriendData (target, srvr, null);
                                    pvpFriendsData.Add (target);
                                }

                                if (queFbList.Count > 0) {
                                    Debug.Log ("Sorting through new fb friends");

                                    // Each new fb friend is appended to the stored ids and looked
                                    // up with SetupNewFriendNotification, which runs only if a
                                    // matching player is found.
                                    for (int h = 0; h < queFbList.Count; h++) {
                                        fbfriendIds.Add (queFbList [h]);

                                        CardData target = new CardData ();
                                        target.facebookId = queFbList [h];
                                        GetFBFriendData (target, srvr, SetupNewFriendNotification);
                                        pvpFriendsData.Add (target);
                                    }

                                    // The extended id list is saved without waiting, and the new
                                    // ids are then sent to the cloud sync.
                                    i ["fbIds"] = fbfriendIds;
                                    i.SaveAsync();
                                    SyncFBFriends (queFbList, srvr);
                                } else {
                                    Debug.Log ("No new FB friends");
                                }

                                Debug.Log ("Parsing pending fb Ids");
                                IList<string> pendingFBFriendObjects = null;

                                if (i.ContainsKey ("pendingFbIds")) {
                                    pendingFBFriendObjects = i.Get<IList<string>> ("pendingFbIds");
                                }

                                // Pending ids not already stored are merged in the same way as new
                                // friends, each with a notification. The pending list is then
                                // emptied and both columns are saved.
                                if (pendingFBFriendObjects != null && pendingFBFriendObjects.Count > 0 ) {
                                    Debug.Log ("Sorting through pending fb friends");

                                    for (int h = 0; h < pendingFBFriendObjects.Count; h++) {
                                        if (!fbfriendIds.Contains (pendingFBFriendObjects [h])) {
                                            fbfriendIds.Add (pendingFBFriendObjects [h]);

                                            CardData target = new CardData ();
                                            target.facebookId = pendingFBFriendObjects [h];
                                            GetFBFriendData (target, srvr, SetupNewFriendNotification);
                                            pvpFriendsData.Add (target);
                                        }
                                    }
                                    pendingFBFriendObjects.Clear ();
                                    i ["fbIds"] = fbfriendIds;
                                    i ["pendingFbIds"] = pendingFBFriendObjects;
                                    i.SaveAsync ();
                                } else {
                                    Debug.Log ("No new pending FB friends");
                                }

                                // Reversing puts the most recently added entries first: pending
                                // and new fb friends, then known fb friends, then regular friends
                                // from last to first.
                                pvpFriendsData.Reverse ();

                                srvr.friendListLoaded = true;

                                //only update the gui if comming from the pvp canvas site
                                if(fromMainCanvas){
                                    pvpMain_Canvas.friendsLoaded = true;
                                    pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_done;
                                }

                                // This return leaves the callback, so friendListLoadingTime and
                                // the closing canvas update below run only when no row matched the
                                // player.
                                return;
                            }
                        }
                    } else {
                        // noFriendListFound is set only when the query returned no rows at all.
                        srvr.noFriendListFound = true;
                    }

                    server.friendListLoadingTime = (server.runningTime - startTime);

                } else {

                    // On a Parse error the loads are still marked finished, so waiting code is not
                    // left blocked.
                    if(fromMainCanvas){
                        pvpMain_Canvas.friendsLoaded = true;
                    }

                    srvr.friendListLoaded = true;
                    Debug.Log (t.Exception.ToString ());
                }

                if(fromMainCanvas){
                    pvpMain_Canvas.friendsLoaded = true;
                    pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_done;
                }
            });
        } catch (Exception e) {
            // Only synchronous failures land here; they still mark the friend list as loaded.
            Debug.Log ("ERROR IN FRIEND LIST");
            
            srvr.friendListLoaded = true;

            Debug.Log (e.ToString ());
        }
    }

    /// <summary>
    /// Used to get the updated version of the target (card metaID) if they have changed their card
    /// </summary>
    /// <param name="data">Data.</param>
    public void UpdateFriends (CardData data)
    {
        // The flag is false while the fetch runs and is set back to true whether or not the fetch
        // succeeds.
        data.doneUpdatingFriendContent = false;
        ParseQuery<ParseObject> query = ParseObject.GetQuery ("player");
        query.GetAsync (data.playerObjectId).ContinueWith (t => {
            if (sUtil.isNotParseError(t)) {
                ParseObject target = t.Result;

                data.name = target.Get<string> ("username");
                string targetPlayerAvatarCardId = target.Get<ParseObject> ("avatarCardMetaId").ObjectId;
                string targetPlayerAvatarId = target.Get<ParseObject> ("avatarCardId").ObjectId;
                // The avatar is replaced only when both ids are non-empty; otherwise the stored
                // avatar is kept.
                if (targetPlayerAvatarCardId != null && targetPlayerAvatarCardId != string.Empty && targetPlayerAvatarId != null && targetPlayerAvatarId != string.Empty) {
                    data.cardMetaId = targetPlayerAvatarCardId;
                    data.cardDataObjectId = targetPlayerAvatarId;
                }
            }
            data.doneUpdatingFriendContent = true;
        });
    }

    private void GetFBFriendData (CardData data, ServerData srvr, Action<CardData, ServerData> callback = null)
    {
        Debug.Log ("GETTING FB FRIEND DATA OF PLAYER WITH FB ID: " + data.facebookId);

        try {
            // The done flag covers the asynchronous lookup; if starting the query throws, the
            // catch below leaves it false.
            data.doneUpdatingFriendContent = false;
            var query = from friend in ParseObject.GetQuery ("player")
                        where friend.Get<string> ("facebookId") == data.facebookId
                        select friend;

            query.FindAsync ().ContinueWith (t => {
                if (sUtil.isNotParseError(t)) {
                    IEnumerable<ParseObject> result = t.Result;
                    List<ParseObject> fbFriendResults = new List<ParseObject> ();

                    //Go through the list and collect the friendsadd
                    foreach (ParseObject friend in result) {
                        Debug.Log ("WE FOUND A FRIEND! " + friend.ObjectId);
                        fbFriendResults.Add (friend);
                    }

                    // Only the first matching player is used, and the callback runs only when at
                    // least one player was found.
                    if (fbFriendResults.Count > 0) {
                        ParseObject friend = fbFriendResults [0];
                        data.playerObjectId = friend.ObjectId; 
                        data.name = friend.Get<string> ("username");
                        data.facebookName = friend.Get<string> ("facebookName"); 
                        string targetPlayerAvatarCardId = friend.Get<ParseObject> ("avatarCardMetaId").ObjectId;
                        string targetPlayerAvatarId = friend.Get<ParseObject> ("avatarCardId").ObjectId;
                        
                        //Check if the target has a card and then add card
                        if (targetPlayerAvatarCardId != null && targetPlayerAvatarCardId != string.Empty && targetPlayerAvatarId != null && targetPlayerAvatarId != string.Empty) {
                            data.cardMetaId = targetPlayerAvatarCardId;
                            data.cardDataObjectId = targetPlayerAvatarId;
                        }

                        if(callback != null){
                            callback(data, srvr);
                        }
                    }
                } else {
                    Debug.LogError ("GETTING FB FRIEND DATA FAILED: " + t.Exception.ToString ());
                }

                data.doneUpdatingFriendContent = true;
            });
        } catch (Exception e) {
            Debug.LogError ("GETTING FB FRIEND DATA FAILED: " + e.Message);
        }
    }

    /// <summary>
    /// Creates a new-friend notification that points at the friend's player id, name and avatar.
    /// The message wraps facebookName in a Unity rich-text color tag.
    /// </summary>
    private void SetupNewFriendNotification (CardData data, ServerData srvr)
    {
        Debug.Log ("SETTING UP NEW FRIEND NOTIFICATION");
        //send a notification to the new friend
        srvr.CreateNoti (srvr.my_player.playerObjectId, Values.n_newFriend, "<color=red>" + data.facebookName + "</color>, has joined Grimm. Fight them now!", 
            data.playerObjectId, data.name, false,
            data.cardDataObjectId, data.cardMetaId, string.Empty, string.Empty, 0);
    }

    public void CreateFriendsList ()
    {
        Debug.Log ("<color=#ffa500ff>CreateFriendsList</color>");
        // A zero-length array gives every list column an empty value, the shape that
        // PopulateFriendsList and UpdateFriendsList read and append to.
        string[] emptyString = new string[0];
        ParseObject newList = new ParseObject ("friendsLists");
            
        newList ["playerId"] = ParseObject.CreateWithoutData ("player", ServerData.Instance.my_player.playerObjectId);
        newList ["friendNames"] = emptyString;
        newList ["friendIds"] = emptyString;
        newList ["friendAvatarMetaIds"] = emptyString;
        newList ["friendAvatarCardIds"] = emptyString;
        newList ["fbIds"] = emptyString;
        newList ["pendingFbIds"] = emptyString;

        newList.SaveAsync ().ContinueWith (t => {
            if (sUtil.isNotParseError(t)) {
                Debug.Log ("<color=#ffa500ff>friend list created</color>");
            } else {
                Debug.Log (t.Exception.ToString ());
            }
        });
    }

    /// <summary>
    /// Sends the player's own fb id and the newly found fb ids to the cloud function; its string
    /// result is not used beyond logging success.
    /// </summary>
    private void SyncFBFriends (List<string> newFriends, ServerData srvr)
    {
        Debug.Log ("SyncFBFriends");

        Dictionary<string, object> body = new Dictionary<string, object> ();

        body.Add ("fbId", srvr.my_player.fb_id);
        body.Add ("fbIds", newFriends);

        srvr.addCloudGlobalParameters (body);

        Debug.Log ("Calling Cloud_SyncFBFriends");
        ParseCloud.CallFunctionAsync<string> ("Cloud_SyncFBFriends", body).ContinueWith (t => {
            if (sUtil.isNotParseError(t)) {
                Debug.Log ("Friends Synced");
            } else {
                Debug.LogError ("There was an error: " + t.Exception.Message + " " + t.ToString ());
            }
        });
    }
}
