/*
 * Keeps the client-side tournament state and fills it from Parse cloud functions: current and past
 * tournament metadata, the player's entry, opponent lists, leaderboards and ranks. Each Cloud_
 * method builds a parameter dictionary, adds the shared global parameters through srvr, calls a
 * cloud function asynchronously, and in the continuation copies the reply into public fields, then
 * raises a done flag or runs a callback that callers wait on. Cloud_getCurrentTournament must run
 * first, because it is the only place that stores srvr and my_player, and every other request
 * reads them. Exceptions inside a continuation are logged, and the method still sets its done flag
 * or runs its callback where it has one, so waiting code is released. TournamentAwardMeta holds
 * one reward tier read from a Parse object; the tournament load sorts these tiers between the
 * current and past tournaments by set id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Parse;

/// <summary>
/// Holds one player's tournament data as plain public fields that other code reads after polling
/// the done flags; nothing here locks, so results are written from task continuations and read
/// whenever the caller checks.
/// </summary>
public class TourServerData {

    /// <summary>
    /// Replaced by null when the server reports the key activeTournament with a null value; later
    /// steps such as award sorting and Cloud_getRank then act as if there is no current tournament.
    /// </summary>
    public TournamentMeta tourMeta = new TournamentMeta();
    /// <summary>
    /// Set to null when the server sends userInfo as null; Cloud_getTourPVPList,
    /// Cloud_updateTournamentBattle and UpdateLosses check for that, but
    /// Cloud_getLeaderboardAroundPlayer reads it directly.
    /// </summary>
    public TournamentUserMeta tourUserMeta = new TournamentUserMeta();
    /// <summary>
    /// Appended to by each Cloud_getCurrentTournament call and never cleared in this class;
    /// Cloud_getRank searches it by tourId when the id is not the current tournament's.
    /// </summary>
    public List<TournamentMeta> pastTourMeta = new List<TournamentMeta>();
    public List<TournamentUserMeta> pastTourUserMeta = new List<TournamentUserMeta>();

    /// <summary>
    /// Filled by Cloud_getTourPVPList with getStronger false; the stronger list below is filled by
    /// the same method with getStronger true, so each call clears and refills only its own list.
    /// </summary>
    public List<CardData> tourPVPList = new List<CardData>();
    public List<CardData> strongerTourPVPList = new List<CardData>();

    /// <summary>
    /// Replaced with a fresh list at the start of every Cloud_getLeaderboard call, so readers see
    /// it empty until the reply arrives.
    /// </summary>
    public List<LeaderMeta> leaderboard = new List<LeaderMeta>();

    /// <summary>
    /// Both lists are rebuilt by Cloud_getLeaderboardAroundPlayer; abovePlayer is stored in the
    /// reverse of the order the server sent.
    /// </summary>
    public List<LeaderMeta> abovePlayer = new List<LeaderMeta>();
    public List<LeaderMeta> belowPlayer = new List<LeaderMeta>();

    /// <summary>
    /// Appended to by Cloud_getRanksFromIds without clearing, so repeated calls accumulate entries,
    /// possibly for the same user.
    /// </summary>
    public List<FriendsRankMeta> friendsRanks = new List<FriendsRankMeta>();


    /// <summary>
    /// Assigned only in Cloud_getCurrentTournament; every other Cloud_ method dereferences these
    /// two, so calling one first throws a NullReferenceException.
    /// </summary>
    private PlayerData my_player;
    private ServerData srvr;
    /// <summary>
    /// Set to true once the tournament load finishes, including after a parse error or an
    /// exception, so it marks completion rather than success.
    /// </summary>
    public bool doneLoadingTournament = false;
    private bool doneRegistering = false;
    private bool doneUpdatingBattle = false;

    private List<PVPHistoryData> pvpHistoryData = new List<PVPHistoryData>();

    public bool isRegisteredForTournament = false;

    public string registeredMessage = string.Empty;

    public bool battleUpdated = false;
    public string battleUpdatedMessage = string.Empty;

    public bool doneGettingLB = false;
    public bool doneFindingRank = false;
    public bool doneGettingPlayerLB = false;

    /// <summary>
    /// Stays -1 until Cloud_getRank finds a rank; if no tournament matches the id, the flag is
    /// raised and the value is left as it was.
    /// </summary>
    public int playerRank = -1;

    public TourServerData() {


    }

    /// <summary>
    /// Loads the current tournament, the player's entry in it, past tournaments with the player's
    /// past entries, and the award tiers, then sets doneLoadingTournament. An empty reply
    /// dictionary skips all parsing but still counts as done.
    /// </summary>
    public void Cloud_getCurrentTournament(ServerData srvr) {
        // Cached here so the later requests can use the same ServerData and player without
        // receiving them again.
        this.srvr = srvr;
        my_player = srvr.my_player;

        // Start time for the load duration written to srvr.tournamentLoadingTime when the
        // continuation succeeds; the exception path does not record it.
        float startTime = srvr.runningTime;
        var param = new Dictionary<string, object>(){
            {"user_id", my_player.playerObjectId}
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        Debug.Log("GETTING TOURNAMENT");
        // Every section below reads an optional key, so a reply without a key leaves the matching
        // field as it was, and only logs the absence.
        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("tmt_GetCurrentTournament", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;
                    if(dict.Count > 0){
                        ParseObject activeTournament = null;

                        // Three cases: the key is missing, so tourMeta is unchanged; the key is
                        // present but null, so tourMeta becomes null; or it holds a Parse object,
                        // which is loaded into the existing tourMeta instance.
                        if(dict.ContainsKey("activeTournament")){
                            if(dict["activeTournament"] != null){
                                activeTournament = (ParseObject) dict["activeTournament"];
                            } else {
                                tourMeta = null;
                            }
                            if(activeTournament != null){
                                tourMeta.LoadTournamentMeta(activeTournament);
                            }
                        } else {
                            Debug.Log("NO TOURNAMENT FOUND");
                        }

                    

                        ParseObject tourUserInfo = null;
                        // The same three cases as the active tournament apply to tourUserMeta; the
                        // true flag passed to LoadTournamentUser separates the current entry from
                        // the past entries loaded below with false.
                        if(dict.ContainsKey("userInfo")){
                            if(dict["userInfo"] != null){
                                tourUserInfo = (ParseObject) dict["userInfo"];
                            } else {
                                tourUserMeta = null;
                            }
                            if(tourUserInfo != null){
                                tourUserMeta.LoadTournamentUser(tourUserInfo, srvr, true);
                            }
                            Debug.Log("CHECKED TOUR USER");
                        } else {
                            Debug.Log("NO USER FOUND");
                        }
                        

                        

                        // Each element is cast to ParseObject by the foreach, so any other element
                        // type throws and ends the load through the catch with
                        // doneLoadingTournament still set.
                        if(dict.ContainsKey("pastTournaments")){
                            IList<object> l = (IList<object>) dict["pastTournaments"];
                            foreach(ParseObject po in l){
                                TournamentMeta pMeta = new TournamentMeta();
                                pMeta.LoadTournamentMeta(po);
                                pastTourMeta.Add(pMeta);
                            }
                        } else {
                            Debug.Log("NO PAST TOURNAMENT");
                        }
                        
                        if(dict.ContainsKey("pastUserInfo")){
                            IList<object> l = (IList<object>) dict["pastUserInfo"];
                            foreach(ParseObject po in l){
                                TournamentUserMeta utm = new TournamentUserMeta();
                                utm.LoadTournamentUser(po, srvr, false);
                                pastTourUserMeta.Add(utm);
                            }
                        } else {
                            Debug.Log("NO PAST USER INFO");
                        }
                        

                        

                        // Collects award tiers whose setId differs from the current tournament's
                        // awardSetId; they are moved out of the current list and handed to the
                        // past tournament with a matching set id.
                        List<TournamentAwardMeta> usedList = new List<TournamentAwardMeta>();
                        if(dict.ContainsKey("tournamentAward")){
                            IList tempList = (IList) dict["tournamentAward"];
                            // Awards are loaded only when the list is non-empty and a current
                            // tournament exists; with tourMeta null, usedList stays empty, so past
                            // tournaments receive nothing from this reply.
                            if(tempList.Count > 0 && tourMeta != null){
                                tourMeta.LoadTournamentAward(tempList);
                            }

                            if(tourMeta != null){
                                // Example: with awardSetId 5 and tiers of setId 5, 5 and 3, the
                                // tier with setId 3 goes into usedList, leaving two tiers on the
                                // current tournament.
                                foreach(TournamentAwardMeta tam in tourMeta.awardList){
                                    if(tam.setId != tourMeta.awardSetId){
                                        usedList.Add(tam);
                                    }
                                }
                                // Removal happens in a second loop because removing from awardList
                                // while the first foreach enumerates it would throw.
                                foreach(TournamentAwardMeta tam in usedList){
                                    tourMeta.awardList.Remove(tam);
                                }
                            }
                            

                            // Continuing the example, every past tournament whose awardSetId is 3
                            // gets that tier added; a tier matching no past tournament is dropped,
                            // and one matching several is shared by all of them.
                            foreach(TournamentMeta pastTour in pastTourMeta){
                                for(int i = 0; i < usedList.Count; i++){
                                    if(pastTour.awardSetId == usedList[i].setId){
                                        pastTour.awardList.Add(usedList[i]);
                                    }
                                }
                            }
                        } else {
                            Debug.Log("NO AWARD FOUND");
                        }
                        

                        Debug.Log("DONE RETRIEVING ALL TOURNAMENT RECORD");
                    }
                }
                
                doneLoadingTournament = true;

                // Elapsed time in the units of srvr.runningTime, measured from the call to the end
                // of a successful continuation.
                srvr.tournamentLoadingTime = srvr.runningTime - startTime;
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
                doneLoadingTournament = true;
            }
        });
    }

    /// <summary>
    /// Registers the player for the current tournament, sending the fee, leaderboard id, maxScore
    /// and branchFactor from tourMeta, so tourMeta must be non-null or the parameter dictionary
    /// throws before any request. The callback runs after the continuation whether the request
    /// succeeded, hit a parse error, or threw.
    /// </summary>
    public void Cloud_registerForTournament(System.Action callback) {
        var param = new Dictionary<string, object>(){
            {"user_id", my_player.playerObjectId},
            {"tournamentId", tourMeta.tourId },
            {"username", my_player.username },
            {"goldFee", tourMeta.goldFee },
            {"silverFee", tourMeta.silverFee },
            {"lb_id", tourMeta.lb_id },
            {"maxScore", tourMeta.maxScore },
            {"branchFactor", tourMeta.branchFactor }
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("tmt_RegisterForTournament", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;

                    // Each flag is updated only when its key is present, so
                    // isRegisteredForTournament and registeredMessage keep their earlier values if
                    // the reply omits them.
                    bool registered = false;
                    bool canDeduct = false;
                    string message = string.Empty;
                    if(dict.ContainsKey("registered")){
                        registered = (bool) dict["registered"];
                        isRegisteredForTournament = registered;
                    }
                    if(dict.ContainsKey("message")){
                        message = (string) dict["message"];
                        registeredMessage = message;
                    }
                    if(dict.ContainsKey("canDeductCurrency")){
                        canDeduct = (bool) dict["canDeductCurrency"];
                    }
                }
            	
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
            }

            // Called outside the try, so callers are always resumed, but they must read
            // isRegisteredForTournament to learn the outcome.
            callback();
        });
    }

    /// <summary>
    /// Fetches candidate opponents for the current tournament into tourPVPList, or into
    /// strongerTourPVPList when getStronger is true. The scene, when given, is marked loading now
    /// and marked done with its matching loaded flag once the reply is handled, even after a
    /// failure.
    /// </summary>
    public void Cloud_getTourPVPList(TournamentScene tourScene, bool getStronger=false) {

        if(!getStronger) {
            tourPVPList.Clear();
        } else {
            strongerTourPVPList.Clear();
        }

        if(tourScene != null) {
            tourScene.serverDataState = tourScene.sd_loading;
        }

        // Zero counts and an empty blacklist are sent when there is no tournament entry; these
        // values are read through ServerData.Instance's tourServerData rather than this instance's
        // fields.
        int totalWins = 0;
        int totalLosses = 0;
        List<string> blackListedPlayerIds = new List<string>();
        if(srvr.tourServerData.tourUserMeta != null) {
            totalWins = srvr.tourServerData.tourUserMeta.totalWins;
            totalLosses = srvr.tourServerData.tourUserMeta.totalLosses;
            blackListedPlayerIds = srvr.tourServerData.tourUserMeta.blackListedPlayerIds;
        }

        // Reads srvr.tourServerData.tourMeta.tourId directly, so a null current tournament throws
        // here before the request.
        var param = new Dictionary<string, object>(){
            {"playerId", my_player.playerObjectId},
            {"tournamentId", srvr.tourServerData.tourMeta.tourId},
            {"deckPower", my_player.totalDeckPower},
            {"totalWins", totalWins},
            {"totalLosses", totalLosses},
            {"blacklistedPlayerIds", blackListedPlayerIds},
            {"getStronger", getStronger}
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        ParseCloud.CallFunctionAsync<IList<object> >("tmt_GetPVPList", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    // The reply is a list of records, one per opponent, despite the variable name.
                    var dict = t.Result;
                    bool blackListEmpty = false;

                    if(dict.Count > 0){
                        Debug.Log("TOTAL FOUND: " + dict.Count);
                        // Each element is cast to a string-keyed dictionary; numeric fields go
                        // through ToString and int.Parse, so boxed int or long values both
                        // convert, while non-integer text throws and ends parsing through the
                        // catch.
                        foreach(IDictionary<string,object> d in dict) {
                            CardData card = new CardData();

                            if(d.ContainsKey("cardID")){
                                card.cardMetaId = (string) d["cardID"];
                            }
                            if(d.ContainsKey("level")){
                                card.level = int.Parse(d["level"].ToString());
                            }
                            if(d.ContainsKey("userId")){
                                card.playerObjectId = (string) d["userId"];
                            }
                            if(d.ContainsKey("username")){
                                card.name = (string) d["username"];
                            }
                            if(d.ContainsKey("avatarID")){
                                // The opponent's avatar id is stored in cardDataObjectId on the
                                // CardData.
                                card.cardDataObjectId = (string) d["avatarID"];
                            }
                            // The flag is overwritten by each record that carries it, so the last
                            // record holding the key decides; example: true, then false leaves it
                            // false.
                            if(d.ContainsKey("blacklistEmpty")){
                                blackListEmpty = (bool) d["blacklistEmpty"];
                            }
                            // Missing numeric fields are set to 0 explicitly, so a new CardData
                            // never keeps a default other than 0 for these fields.
                            if(d.ContainsKey("deckPower")){
                                card.deckPower = int.Parse(d["deckPower"].ToString());
                            } else {
                                card.deckPower = 0;
                            }
                            if(d.ContainsKey("point")){
                                card.points = int.Parse(d["point"].ToString());
                            } else {
                                card.points = 0;
                            }
                            if(d.ContainsKey("difficulty")){
                                card.difficulty = int.Parse(d["difficulty"].ToString());
                            } else {
                                card.difficulty = 0;
                            }

                            if(d.ContainsKey("extraGold")){
                                card.extraGold = int.Parse(d["extraGold"].ToString());
                            } else {
                                card.extraGold = 0;
                            }
                            if(d.ContainsKey("extraXP")){
                                card.extraXP = int.Parse(d["extraXP"].ToString());
                            } else {
                                card.extraXP = 0;
                            }
                            if(d.ContainsKey("extraSilver")){
                                card.extraSilver = int.Parse(d["extraSilver"].ToString());
                            } else {
                                card.extraSilver = 0;
                            }

                            if(!getStronger){
                                tourPVPList.Add(card);
                            } else {
                                strongerTourPVPList.Add(card);
                            }
                            
                        }

                        // Runs after all records are read; it replaces the local blacklist with a
                        // new empty list, which assumes tourUserMeta is not null.
                        if(blackListEmpty){
                            tourUserMeta.blackListedPlayerIds = new List<string>();
                        }

                        if(!getStronger) {
                            foreach(CardData card in tourPVPList) {
                                Debug.Log(card.name + " " + card.level + " " + card.deckPower + " " + card.points + " " + card.difficulty);
                            }
                        } else {
                            foreach(CardData card in strongerTourPVPList) {
                                Debug.Log(card.name + " " + card.level + " " + card.deckPower + " " + card.points + " " + card.difficulty);
                            }
                        }
                    } else {
                        Debug.Log("NO PLAYER FOUND");
                    }
                }
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
            }

            // Placed after the try/catch so the scene leaves its loading state even if parsing
            // threw; the list may then be partly filled.
            if(tourScene != null) {
                tourScene.serverDataState = tourScene.sd_done;
                if(!getStronger) {
                    tourScene.tournamentLoaded = true;
                } else {
                    tourScene.strongerLoaded = true;
                }
            }
            
        });
    }

    public void Cloud_validateBattle(string targetId, int tourId) {

    }

    /// <summary>
    /// Records a finished tournament battle: it updates the local counters at once, then sends the
    /// result and overwrites the counters with the totals the server returns. Any point value of -1
    /// or below is treated as 1. Example: point 3 sends 3 and adds 3 wins, while point 0 sends 0
    /// and adds no wins.
    /// </summary>
    public void Cloud_updateTournamentBattle(string targetId, bool playerWon, int point=1) {
        Debug.Log("Point Update: " + point);
        int pointAddition = 1;

		if(point>-1){
			pointAddition = point;
		} else {
			pointAddition = 1;
		}

        // The local change applies only on a win and when an entry exists; a loss does not change
        // the local counters here.
        if(playerWon && tourUserMeta != null) {
            tourUserMeta.totalWins = tourUserMeta.totalWins + pointAddition;
            tourUserMeta.totalLosses = tourUserMeta.totalLosses - 1; //To counter the losses the user had from the previous session
        }


        // Reads the tournament fields through ServerData.Instance rather than this instance, so
        // both must refer to the same data for the request to match the local update.
        var param = new Dictionary<string, object>(){
            {"user_id", my_player.playerObjectId},
            {"tournamentId", ServerData.Instance.tourServerData.tourMeta.tourId},
            {"isTournament", true},
            {"didWin", playerWon},
            {"targetId", targetId},
            {"canUpdateLosses", true},
            {"lb_id", ServerData.Instance.tourServerData.tourMeta.lb_id },
            {"maxScore", ServerData.Instance.tourServerData.tourMeta.maxScore },
            {"branchFactor", ServerData.Instance.tourServerData.tourMeta.branchFactor },
            {"points", pointAddition }
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("tmt_UpdateUser", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;

                    // Both fields keep their previous values when the reply omits the keys, so a
                    // stale message from an earlier battle can remain.
                    if(dict.ContainsKey("updated")){
                        battleUpdated = (bool) dict["updated"];
                    }
                    if(dict.ContainsKey("message")){
                        battleUpdatedMessage = (string) dict["message"];
                    }

                    // Server totals replace the values changed before the request; a key that is
                    // missing leaves the local value from above.
                    if(tourUserMeta != null) {
                        if(dict.ContainsKey("totalWins")){
                            tourUserMeta.totalWins = int.Parse(dict["totalWins"].ToString());
                        }
                        if(dict.ContainsKey("totalLosses")){
                            tourUserMeta.totalLosses = int.Parse(dict["totalLosses"].ToString());
                        }

                        Debug.Log("Updated Wins: " + tourUserMeta.totalWins);
                        Debug.Log("Updated Losses: " + tourUserMeta.totalLosses);
                    }
                }

                // Set on success and after a parse error alike, so it marks that the request
                // finished, not that the server accepted it.
                doneUpdatingBattle = true;
                Debug.Log(battleUpdated + " " + battleUpdatedMessage);
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
                doneUpdatingBattle = true;
            }
        });
    }

    /// <summary>
    /// Fetches up to limit leaderboard rows for the given tournament into leaderboard, then sets
    /// doneGettingLB and runs the callback. On an exception the flag is still set but the callback
    /// is not run, so callers that rely only on the callback wait forever.
    /// </summary>
    public void Cloud_getLeaderboard(int limit, int tournamentId, System.Action callback = null, int score = -1) { // Leaderboard
        leaderboard = new List<LeaderMeta>();


        var param = new Dictionary<string, object>(){
            {"user_id", my_player.playerObjectId},
            {"score", score},
            {"limit", limit},
            {"tournamentId", tournamentId}
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        ParseCloud.CallFunctionAsync<IList<IDictionary<string, object> > >("tmt_GetLeaderboard", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;

                    Debug.Log(dict.Count);
                    foreach(IDictionary<string, object> d in dict) {
                        LeaderMeta lm = new LeaderMeta();

                        if(d.ContainsKey("rank")){
                            // The server's rank is shifted by one before it is stored; example:
                            // server rank 0 is stored as 1. A row without the key keeps
                            // LeaderMeta's default rank.
                            lm.rank = int.Parse(d["rank"].ToString()) + 1;
                        }
                        if(d.ContainsKey("username")){
                            lm.username = (string) d["username"];
                        }
                        if(d.ContainsKey("totalWins")){
                            lm.totalWins = int.Parse(d["totalWins"].ToString());
                        }
                        if(d.ContainsKey("totalLosses")){
                            lm.totalLosses = int.Parse(d["totalLosses"].ToString());
                        }
                        if(d.ContainsKey("userId")){
                            lm.userId = (string) d["userId"];
                        }

                        leaderboard.Add(lm);
                    }
                }                

                doneGettingLB = true;

                if(callback != null) {
                    callback();
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError(e.ToString());
                doneGettingLB = true;
            }
            
        });
    }

    /// <summary>
    /// Finds the player's rank for a tournament and sets doneFindingRank. It first looks for the
    /// player's own row in the loaded leaderboard, and only asks the server when that fails.
    /// </summary>
    public void Cloud_getRank(int score, int tournamentId) {
        bool completed = false;
        // The search does not check tournamentId, so the shortcut is correct only when the last
        // loaded leaderboard belongs to the requested tournament.
        if(leaderboard.Count > 0) {
            foreach(LeaderMeta lm in leaderboard) {
                if(lm.userId == my_player.playerObjectId){
                    playerRank = lm.rank;
                    completed = true;
                    doneFindingRank = true;
                    break;
                }
            }
        }


        // The rank request needs the tournament's leaderboard id, maxScore and branchFactor; they
        // are taken from the current tournament when the ids match, otherwise from the first past
        // tournament with that id.
        if(!completed){

            string lb_id = string.Empty;
            int maxScore = 0;
            int branchFactor = 0;
            bool doneSearching = false;
            // Both branches search the past tournaments the same way; the outer check only
            // prevents reading fields of a null current tournament.
            if(ServerData.Instance.tourServerData.tourMeta != null) {
                if(ServerData.Instance.tourServerData.tourMeta.tourId == tournamentId){
                    lb_id = ServerData.Instance.tourServerData.tourMeta.lb_id;
                    maxScore = ServerData.Instance.tourServerData.tourMeta.maxScore;
                    branchFactor = ServerData.Instance.tourServerData.tourMeta.branchFactor;
                    doneSearching = true;
                } else {
                    foreach(TournamentMeta tm in ServerData.Instance.tourServerData.pastTourMeta) {
                        if(tm.tourId == tournamentId){
                            lb_id = tm.lb_id;
                            maxScore = tm.maxScore;
                            branchFactor = tm.branchFactor;
                            doneSearching = true;
                            break;
                        }
                    }
                }
            } else {
                foreach(TournamentMeta tm in ServerData.Instance.tourServerData.pastTourMeta) {
                    if(tm.tourId == tournamentId){
                        lb_id = tm.lb_id;
                        maxScore = tm.maxScore;
                        branchFactor = tm.branchFactor;
                        doneSearching = true;
                        break;
                    }
                }
            }

            if(doneSearching){
                // The score argument is sent as totalWins, and the reply is a single integer
                // stored as is, without the one-step shift applied to leaderboard rows.
                var param = new Dictionary<string, object>(){
                    {"user_id", my_player.playerObjectId},
                    {"tournamentId", tournamentId},
                    {"totalWins", score},
                    {"lb_id", lb_id},
                    {"maxScore", maxScore},
                    {"branchFactor", branchFactor}
                };

                //add global parameters
                srvr.addCloudGlobalParameters(param);
    
                ParseCloud.CallFunctionAsync<int>("tmt_GetRank", param).ContinueWith(t => {
                    try{

                        if(sUtil.isNotParseError(t)){
                            var val = t.Result;

                            playerRank = val;
                            Debug.Log("RANK :" + val); // Start from 1
                        }
                        doneFindingRank = true;
                    }
                    catch(System.Exception e)
                    {
                        srvr.CheckInternetConnected();
                        Debug.LogError(e.ToString());
                        doneFindingRank = true;
                    }
                    
                });
            } else {
                // When no tournament matches, the flag is raised with no request and playerRank
                // keeps its previous value, which is -1 if never set.
                doneFindingRank = true;
            }
        }
        
        
    }


    /// <summary>
    /// Looks up ranks and scores for a set of users, using leaderboard parameters supplied by the
    /// caller, and appends one FriendsRankMeta per reply row. There is no done flag or callback, so
    /// callers cannot tell from this class when the list is complete.
    /// </summary>
    public void Cloud_getRanksFromIds(List<string> playerIds, int tournamentId, string lb_id, int maxScore, int branchFactor) {
        
        var param = new Dictionary<string, object>(){
            {"userIds", playerIds},
            {"tournamentId", tournamentId},
            {"lb_id", lb_id},
            {"maxScore", maxScore},
            {"branchFactor", branchFactor}
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        ParseCloud.CallFunctionAsync<IList<IDictionary<string, object>>>("tmt_GetRankFromIds", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;

                    foreach(IDictionary<string, object> d in dict) {
                        FriendsRankMeta fr = new FriendsRankMeta();

                        if(d.ContainsKey("userId")){
                            // The id goes through ToString, unlike the string casts elsewhere, so
                            // any non-null value type is accepted.
                            fr.userId = d["userId"].ToString();
                        }
                        if(d.ContainsKey("score")){
                            fr.totalWins = int.Parse(d["score"].ToString());
                        }
                        if(d.ContainsKey("rank")){
                            // Stored exactly as the server returns it, with no shift, so it is not
                            // directly comparable to ranks in leaderboard.
                            fr.rank = int.Parse(d["rank"].ToString());
                        }

                        friendsRanks.Add(fr);
                    }

                    foreach(FriendsRankMeta fr in friendsRanks) {
                        Debug.Log(fr.userId + " " + fr.totalWins + " " + fr.rank);
                    }
                }                
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
            }
            
        });
    }

    /// <summary>
    /// Fetches leaderboard rows above and below the player for the current tournament and raises
    /// doneGettingPlayerLB. tourMeta and tourUserMeta must both be non-null, because their fields
    /// are read while building the parameters.
    /// </summary>
    public void Cloud_getLeaderboardAroundPlayer() {
        abovePlayer = new List<LeaderMeta>();
        belowPlayer = new List<LeaderMeta>();

        var param = new Dictionary<string, object>(){
            {"userId", ServerData.Instance.my_player.playerObjectId},
            {"tourId", ServerData.Instance.tourServerData.tourMeta.tourId},
            {"totalWins", ServerData.Instance.tourServerData.tourUserMeta.totalWins},
            {"totalLosses", ServerData.Instance.tourServerData.tourUserMeta.totalLosses},
            {"lb_id", ServerData.Instance.tourServerData.tourMeta.lb_id},
            {"maxScore", ServerData.Instance.tourServerData.tourMeta.maxScore},
            {"branchFactor", ServerData.Instance.tourServerData.tourMeta.branchFactor}
        };

        //add global parameters
        srvr.addCloudGlobalParameters(param);

        // The reply is expected as a dictionary of row lists; if the payload does not convert to
        // that shape the call throws and the catch still raises the flag.
        ParseCloud.CallFunctionAsync<IDictionary<string, IList<IDictionary<string, object> > > >("tmt_GetLeaderboardAroundPlayer", param).ContinueWith(t => {
            try{

                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;

                    if(dict.ContainsKey("topHalf")) {
                        Debug.Log(dict["topHalf"].Count);
                        foreach(IDictionary<string, object> d in dict["topHalf"]) {
                            LeaderMeta lm = new LeaderMeta();

                            if(d.ContainsKey("rank")){
                                lm.rank = int.Parse(d["rank"].ToString()) + 1;
                            }
                            if(d.ContainsKey("username")){
                                lm.username = (string) d["username"];
                            }
                            if(d.ContainsKey("totalWins")){
                                lm.totalWins = int.Parse(d["totalWins"].ToString());
                            }
                            if(d.ContainsKey("totalLosses")){
                                lm.totalLosses = int.Parse(d["totalLosses"].ToString());
                            }
                            if(d.ContainsKey("userId")){
                                lm.userId = (string) d["userId"];
                            }

                            abovePlayer.Add(lm);
                        }
                        // Reversed after filling; example: server order A, B, C is stored as C, B,
                        // A, while belowPlayer keeps the server order.
                        abovePlayer.Reverse();
                    }

                    if(dict.ContainsKey("bottomHalf")) {
                        Debug.Log(dict["bottomHalf"].Count);

                        foreach(IDictionary<string, object> d in dict["bottomHalf"]) {
                            LeaderMeta lm = new LeaderMeta();

                            if(d.ContainsKey("rank")){
                                // Same one-step rank shift as in Cloud_getLeaderboard, so both
                                // lists and leaderboard use one convention.
                                lm.rank = int.Parse(d["rank"].ToString()) + 1;
                            }
                            if(d.ContainsKey("username")){
                                lm.username = (string) d["username"];
                            }
                            if(d.ContainsKey("totalWins")){
                                lm.totalWins = int.Parse(d["totalWins"].ToString());
                            }
                            if(d.ContainsKey("totalLosses")){
                                lm.totalLosses = int.Parse(d["totalLosses"].ToString());
                            }
                            if(d.ContainsKey("userId")){
                                lm.userId = (string) d["userId"];
                            }

                            belowPlayer.Add(lm);
                        }
                    }
                }   

                doneGettingPlayerLB = true;
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
                doneGettingPlayerLB = true;
            }
            
        });
    }


    /// <summary>
    /// Adds one loss locally and sends the new total, not an increment, so the server receives the
    /// client's count. Does nothing when there is no tournament entry, and it does not wait for or
    /// read back a server total.
    /// </summary>
    public void UpdateLosses() {
        if(tourUserMeta != null) {
            tourUserMeta.totalLosses += 1;

            var param = new Dictionary<string, object>(){
                {"playerId", ServerData.Instance.my_player.playerObjectId},
                {"tourId", tourMeta.tourId},
                {"totalLosses", tourUserMeta.totalLosses}
            };

            //add global parameters
            srvr.addCloudGlobalParameters(param);

            // The reply is a plain string that is only logged; a failure leaves the local
            // increment in place.
            ParseCloud.CallFunctionAsync<string>("tmt_UpdateLosses", param).ContinueWith(t => {
            try{
                if(sUtil.isNotParseError(t)){
                    var dict = t.Result;

                    Debug.Log(dict);
                }

                
            }
            catch(System.Exception e)
            {
                srvr.CheckInternetConnected();
                Debug.LogError(e.ToString());
            }
        });
        }

        
    }
}

/// <summary>
/// One award tier read from a Parse object: a rank range, currency and card rewards, free text, and
/// a setId that the tournament load matches against each tournament's awardSetId to decide which
/// tournament the tier belongs to.
/// </summary>
public class TournamentAwardMeta {
    public string awardObjectID;
    /// <summary>
    /// Keeps the source Parse object next to the copied fields.
    /// </summary>
    public ParseObject awardPO;

    /// <summary>
    /// Top and bottom bounds of the rank tier as stored on the server; their order and
    /// inclusiveness are not checked here.
    /// </summary>
    public int rankTierTop;
    public int rankTierBottom;
    public int silverReward;
    public int goldReward;
    public List<string> cardIdRewards = new List<string>();
    public int setId;
    public string otherAwardText;

    public TournamentAwardMeta() {

    }

    /// <summary>
    /// Copies each field only when its key exists, so numeric fields left absent stay 0 and the
    /// card list stays empty; only otherAwardText is set explicitly to empty when absent.
    /// </summary>
    public void LoadAward(ParseObject p) {
        awardObjectID = p.ObjectId;
        awardPO = p;

        if (p.ContainsKey("rankTierTop"))
        {
            rankTierTop = p.Get<int>("rankTierTop");
        }
        if (p.ContainsKey("rankTierBottom"))
        {
            rankTierBottom = p.Get<int>("rankTierBottom");
        }
        if (p.ContainsKey("silverReward"))
        {
            silverReward = p.Get<int>("silverReward");
        }
        if (p.ContainsKey("goldReward"))
        {
            goldReward = p.Get<int>("goldReward");
        }
        if (p.ContainsKey("cardIdRewards"))
        {
            // Card ids are appended to the existing list, so loading the same instance twice
            // doubles them.
            IList<string> cardRewards = p.Get<IList<string> >("cardIdRewards");
            foreach(string card in cardRewards){
                cardIdRewards.Add(card);
            }
        }
        if (p.ContainsKey("setId"))
        {
            setId = p.Get<int>("setId");
        }
		// The server key otherAwards is stored as otherAwardText; a missing key yields an empty
		// string rather than null.
		if (p.ContainsKey("otherAwards"))
        {
            otherAwardText = p.Get<string>("otherAwards");
        } else {
			otherAwardText = string.Empty;
		}
    }
}
