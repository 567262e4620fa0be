/*
 * Holds one quest map entry: its place in season and episode, minigame, difficulty, stamina cost,
 * opponents, rewards, video links and dates. loadFromServerObject fills everything from a Parse
 * record. For missing keys it substitutes -1, empty text, Values constants or DateTime.MinValue.
 * It sets isValid only when it reaches the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System;

public class SubLocationMeta
{
	public int season;					// SEASON INT IDX
	public int episode;					// EPISODE INT IDX
	public string season_label;
	public string episode_name;
	public int number;
	public int gameTypeID;

	public int difficulty;				// 1/2/3

	public int energy_req;              // Stamina requirement
	public int pattern;

	public string pveOpponent;
    public string subLocationID;
	public string subLocationName;

    public string locationID;
    public string locationName;

    public string questMapObjectId;                     // object id of the quest_map
	#region Rewards
    public int rewardGold;
    public int rewardSilver;
    public int rewardXP;
	#endregion
    
    public bool isValid;

    // URL for subLocation Background
    public Uri bgImgUrl;
    public string bgImgName;

	// EpisodeExtra
	public string v_amazonURL;
	public string v_googleURL;
	public string v_itunesURL;
	public string v_showtimeURL;
	public string v_videoDescription;
	public string episodeDescription;
	public bool locked;
	public int completedRewards;
	public int stars;

	public IList<int> battleDifficulty;			// Battle sequence used in game manager

    public Uri episodeImgURL;

    public string map_id;
    public IList<int> hiddenObjItems;
    public IList<int> rewardPercentList;

    public DateTime eventEndDate;
    public DateTime episodeUnlockDate;



    public int midSeasonRewardPosIdx;

    /// <summary>
    /// Opponent and reward ids are appended, so calling loadFromServerObject twice on one object
    /// keeps the first call's entries too.
    /// </summary>
    public List<string> opponentMetaIdList = new List<string>();
    public List<string> rewardsList = new List<string>();
    public int numComingSoonSlots;


	/// <summary>
	/// Loads from server object.
	/// </summary>
	/// <param name="p">P.</param>
	public void loadFromServerObject(ParseObject p)
	{
		// The record's own id is the quest map id, and p must not be null since it is read first.
		questMapObjectId = p.ObjectId;

        if (p.ContainsKey("pattern"))      // PATTERN
        {
            pattern = p.Get<int>("pattern");
        }
        else
        {
            // -1 marks a missing value for pattern, season, episode, number, minigame and
            // difficulty.
            pattern = -1;
        }

		if (p.ContainsKey("season"))      // SEASON NUMBER
		{
			season = p.Get<int>("season");
		}
		else
		{
			season = -1;
		}

		if (p.ContainsKey("season_label"))      // SEASON LABEL
		{
			season_label = p.Get<string>("season_label");
		}
		else
		{
			season_label = string.Empty;
		}

		if (p.ContainsKey("Episode"))		// EPISODE NUMBER
		{
			episode = p.Get<int>("Episode");
		}
		else
		{
			episode = -1;
		}

		if (p.ContainsKey("episode_name"))		// EPISODE NAME
		{
			episode_name = p.Get<string>("episode_name");
		}
		else
		{
			episode_name = string.Empty;
		}

		if (p.ContainsKey("Quest_No"))      // LEVEL OR SUBLOCATION NUMBER
        {
            number = p.Get<int>("Quest_No");
        }
        else
        {
            number = -1;
        }

		if (p.ContainsKey("minigame"))      // MINIGAME TYPE
		{
			gameTypeID = p.Get<int>("minigame");
		}
		else
		{
			gameTypeID = -1;
		}

		if (p.ContainsKey("xp_req"))      // ENERGY/STAMINA NEED
        {
            energy_req = p.Get<int>("xp_req");
        }
        else
        {
            // Stamina cost falls back to 1, not -1, when xp_req is absent.
            energy_req = 1;
        }

		if (p.ContainsKey("difficulty"))      // DIFFICULTY
        {
            difficulty = p.Get<int>("difficulty");
        }
        else
        {
            difficulty = -1;
        }

        subLocationID = sUtil.getIdFromServerObject(p, "sub_locations");

		int count = 0;
		// Looks up opponent1 to opponent4 (count 1 to 4) and skips any id the helper returns as
		// empty.
		for(count=1;count<5;count++){
			string opponentID = string.Empty;
			opponentID = sUtil.getIdFromServerObject (p, "opponent"+count);
			if (opponentID != string.Empty) {
				opponentMetaIdList.Add (opponentID);
			}

		}
		// The same for reward1 to reward3, since the loop stops before 4.
		for(count=1;count<4;count++){
			string rewardsID = string.Empty;
			rewardsID = sUtil.getIdFromServerObject (p, "reward"+count);
			if (rewardsID != string.Empty) {
				rewardsList.Add (rewardsID);
			}

		}

        if (p.ContainsKey("rewardGold"))      // GOLD REWARD
        {
            rewardGold = p.Get<int>("rewardGold");
        }
        else
        {
			// Missing reward amounts fall back to shared game values, and XP uses
			// Values.questPVPXP.
			rewardGold = Values.questWinGold;
        }

        if (p.ContainsKey("rewardSilver"))      // SILVER REWARD
        {
            rewardSilver = p.Get<int>("rewardSilver");
        }
        else
        {
			rewardSilver = Values.questWinSilver;
        }

        if (p.ContainsKey("rewardXP"))      // XP REWARD
        {
            rewardXP = p.Get<int>("rewardXP");
        }
        else
        {
			rewardXP = Values.questPVPXP;
        }

		// EpisodeExtra
		v_amazonURL = sUtil.getStringServerObject(p, "videoURLAmazon");
		v_googleURL = sUtil.getStringServerObject(p, "videoURLGoogle");
		v_itunesURL = sUtil.getStringServerObject(p, "videoURLItunes");
		v_showtimeURL = sUtil.getStringServerObject(p, "videoURLShowtime");
		v_videoDescription = sUtil.getStringServerObject(p, "videoURLDescription");
		map_id = sUtil.getStringServerObject(p, "map_id");
		// battleDifficulty, hiddenObjItems and rewardPercentList are only set when present, so on
		// a fresh object they stay null and callers must check before use.
		if (p.ContainsKey("battleDifficulty")) 
		{
			battleDifficulty = p.Get<IList<int>>("battleDifficulty");
		}
		episodeImgURL = sUtil.getFileUriServerObject (p, "episodeImg");
		episodeDescription = sUtil.getStringServerObject (p, "episode_descrip");

		if(p.ContainsKey("hiddenObjItems"))
		{
			hiddenObjItems = p.Get<IList<int>>("hiddenObjItems");
		}

		if(p.ContainsKey("rewardPercentage"))
		{
			rewardPercentList = p.Get<IList<int>>("rewardPercentage");
		}

        if (p.ContainsKey("eventEndDate"))
        {
            eventEndDate = p.Get<DateTime>("eventEndDate");
        }
        else
        {
            // DateTime.MinValue is the value used when no end date is given, and the unlock date
            // below uses the same value.
            eventEndDate = DateTime.MinValue;
        }


        if (p.ContainsKey("episodeUnlockDate"))
        {
            episodeUnlockDate = p.Get<DateTime>("episodeUnlockDate");
        }
        else
        {
            episodeUnlockDate = DateTime.MinValue;
        }

        // These two go through sUtil.getIntServerObject with 11 and 0 passed alongside the key.
        midSeasonRewardPosIdx = sUtil.getIntServerObject(p, "midSeasonRewardPosIdx", 11);
        numComingSoonSlots = sUtil.getIntServerObject(p, "numComingSoonSlots", 0);
        
        // Reached only when every read above succeeded, so isValid false means the load threw or
        // never ran.
        isValid = true;
    }
}
