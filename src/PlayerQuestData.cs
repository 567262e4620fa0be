/*
 * Holds one player's progress on a quest map and mirrors it to a Parse "playerQuests" record.
 * loadFromServerObject fills the fields from a fetched record and keeps that record, so a later
 * saveOrCreateServerObject updates it rather than creating a new one. Saving writes every field
 * back, links quest and player by pointer, and copies the server-assigned id once the asynchronous
 * save succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class PlayerQuestData
{
	public string objectId;
	public string questMapId;
	public int numWins;
	public int numLoses;
	public int numAttempts;
	public int numStars;
	public IList<string> rewardsArray;
	
	//This is our reference to the record
	public ParseObject questRecord;
	
	public PlayerQuestData()
	{
	}
	
	//Loads from a server object
	public void loadFromServerObject(ParseObject p)
	{
		questRecord = p;
		objectId = p.ObjectId;
		numWins = p.Get<int>("numWins");
		numLoses = p.Get<int>("numLoses");
		numAttempts = p.Get<int>("numAttempts");
		numStars = p.Get<int>("numStars");
		questMapId = sUtil.getParsePointerId(p,"questId");
		// A record without rewardsArray leaves the previous list, or null, in place.
		if(p.ContainsKey("rewardsArray"))
		{
			rewardsArray = p.Get<IList<string>>("rewardsArray");
		}
	}
	
	//Saves or creates server object
	public void saveOrCreateServerObject(string questMapId)
	{
		if(questRecord == null)
		{
			questRecord = new ParseObject("playerQuests");
			// A brand-new record starts its attempt count at 1, whatever numAttempts held before.
			numAttempts = 1;
		}
		questRecord["rewardsArray"] = rewardsArray;
		questRecord["numWins"] = numWins;
		questRecord["numLoses"] = numLoses;
		questRecord["numAttempts"] = numAttempts;
		questRecord["numStars"] = numStars;
		// The pointer uses the argument, which shadows the questMapId field and leaves it
		// unchanged.
		questRecord["questId"] = ParseObject.CreateWithoutData("QuestMap",questMapId);
		questRecord["playerId"] = ParseObject.CreateWithoutData("player",ServerData.Instance.my_player.playerObjectId);
		
		questRecord.SaveAsync().ContinueWith(t =>
		{
			if(sUtil.isNotParseError(t))
			{
				//We have successfully saved. Lets refresh our local copy
				objectId = questRecord.ObjectId;
			}
		});
	}
}
