/*
 * Holds one player's tournament record, read from a Parse object. LoadTournamentUser copies each
 * field only when its key is present, so missing keys leave the defaults in place, and it appends
 * list values to the lists already held. It also keeps the ParseObject, which SaveToServer writes
 * reward and rank back to asynchronously, so LoadTournamentUser must run first.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System;
using System.Collections.Generic;

public class TournamentUserMeta
{

    public string userObjectID;
    /// <summary>
    /// The source object is kept so that SaveToServer can update and save it.
    /// </summary>
    public ParseObject userPO;

    public int tourId;
    public string userName;
    public int totalWins;
    public int totalLosses;
    public int battleRank;
    public bool gotReward;
    public string rewardId;
    public int deckId;
    /// <summary>
    /// lb_id, maxScore and branchFactor are not filled by LoadTournamentUser.
    /// </summary>
    public string lb_id;
    public int maxScore;
    public List<string> targetIds = new List<string>();
    public List<string> attackedByIds = new List<string>();
    /// <summary>
    /// Loaded from the key "blacklistedPlayerIds", spelled with a lowercase l.
    /// </summary>
    public List<string> blackListedPlayerIds = new List<string>();
    public int branchFactor;

    public TournamentUserMeta()
    {
    }

    /// <summary>
    /// setRegister, true by default, marks the server data as registered; passing false loads the
    /// record without that side effect.
    /// </summary>
    public void LoadTournamentUser(ParseObject p, ServerData srvr, bool setRegister = true)
    {
        userObjectID = p.ObjectId;
        userPO = p;
        if (setRegister)
        {
            srvr.tourServerData.isRegisteredForTournament = true;
        }

        if (p.ContainsKey("tourId"))
        {
            tourId = p.Get<int>("tourId");
        }

        if (p.ContainsKey("userName"))
        {
            userName = p.Get<string>("userName");
        }

        if (p.ContainsKey("totalWins"))
        {
            totalWins = p.Get<int>("totalWins");
        }

        if (p.ContainsKey("totalLosses"))
        {
            totalLosses = p.Get<int>("totalLosses");
        }

        if (p.ContainsKey("battleRank"))
        {
            battleRank = p.Get<int>("battleRank");
        }

        if (p.ContainsKey("gotReward"))
        {
            gotReward = p.Get<bool>("gotReward");
        }

        if (p.ContainsKey("rewardId"))
        {
            rewardId = p.Get<string>("rewardId");
        }

        if (p.ContainsKey("deckId"))
        {
            deckId = p.Get<int>("deckId");
        }

        // Entries are appended, so loading twice into one instance duplicates them.
        if (p.ContainsKey("targetIds"))
        {
            IList<string> rList = p.Get<IList<string>>("targetIds");
            foreach (string s in rList)
            {
                targetIds.Add(s);
            }
        }

        if (p.ContainsKey("attackedByIds"))
        {
            IList<string> rList = p.Get<IList<string>>("attackedByIds");
            foreach (string s in rList)
            {
                attackedByIds.Add(s);
            }
        }

        if(p.ContainsKey("blacklistedPlayerIds"))
        {
            IList<string> rList = p.Get<IList<string>>("blacklistedPlayerIds");
            foreach (string s in rList)
            {
                blackListedPlayerIds.Add(s);
            }
        }

    }

    /// <summary>
    /// gotReward comes from the field, so set it before calling. The rewardId and rank parameters
    /// go only to the server object; the local rewardId and battleRank fields keep their values.
    /// </summary>
    public void SaveToServer(string rewardId, int rank)
    {
        userPO["gotReward"] = gotReward;
        userPO["rewardId"] = rewardId;
        userPO["battleRank"] = rank;
        // Runs once the save finishes and logs only when sUtil.isNotParseError passes; nothing
        // else reacts to the result.
        userPO.SaveAsync().ContinueWith(t =>
            {
                if (sUtil.isNotParseError(t))
                {
                    Debug.Log("SAVED TO TOURNAMENT USER");
                }
            }
        );
    }
    /// <summary>
    /// Logs the scalar fields, then each list as its count followed by its entries.
    /// </summary>
    public void WriteToDebug()
    {
        Debug.Log(userObjectID);
        Debug.Log(tourId);
        Debug.Log(userName);
        Debug.Log(totalWins);
        Debug.Log(totalLosses);
        Debug.Log(battleRank);
        Debug.Log(gotReward);
        Debug.Log(rewardId);
        Debug.Log(deckId);
        Debug.Log("TargetIDS Count:" + targetIds.Count);
        foreach(string s in targetIds)
        {
            Debug.Log(s);    
        }
        Debug.Log("AttackedBy IDS Count:" + attackedByIds.Count);
        foreach(string s in attackedByIds)
        {
            Debug.Log(s);
        }

        Debug.Log("Blacklisted IDS Count:" + blackListedPlayerIds.Count);
        foreach(string s in blackListedPlayerIds)
        {
            Debug.Log(s);
        }
    }

}
