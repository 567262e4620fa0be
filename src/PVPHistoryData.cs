/*
 * Turns one battle history entry, given as a key-value dictionary, into typed fields. loadData
 * reads the required keys by indexer and the optional ones with TryGetValue. It also uses the
 * passed ServerData to mark whether the local player was the attacker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// THE PURPOSE OF THIS CLASS IS to help load server objects and transferring them to the usable
// properties in the game.
public class PVPHistoryData
{
    public string objectId;
    public string attackerObjectId;
    public string attackerMetaId;              // Attacker Meta Id
    public string attackerName; 
    public string attackerPlayerCardId;

    public string targetObjectId;
    public string targetPlayerCardId;
    public string targetName;
    public string targetMetaId;

    public int targetLevel;

    public string enemyNotificationId;
    public int battleTypeId;
    public string timeStamp;

    public string bragMessage;

    public bool attackerWon;
    public bool playerIsAttacker = false;
    public bool isNPC;


    public bool hasRematched = false;
    public int tourId = 0;                              // Tournament id..
    public int extraGold =0;
    public int extraXP = 0;
    public int extraSilver = 0;

    public List<string> playerDeckIds = new List<string>();
    public List<string> playerDeckMetaIds = new List<string>();    // meta ids for player cards
    public List<string> enemyDeckIds = new List<string>();
    public List<string> enemyDeckMetaIds = new List<string>();     // meta ids for enemy cards
    public List<CardData> enemyDeckCardData = new List<CardData>();
    public CardData enemyCardData = new CardData();
    public List<int> rewards = new List<int>();

    public CardData stolenCard = new CardData();
    
    public DateTime opponentLastAttacked = new DateTime();
    public int points = 1;          // For point display on the search results

    /// <summary>
    /// Function to load server data to class items
    /// </summary>
    /// <param name="val"></param>
    public void loadData(object val, IDictionary<string,object> c, ServerData srvr)
    {
        // The timestamp comes from the separate val argument, not from the dictionary.
        timeStamp = val.ToString();
      
        // Required keys are read through the indexer, so a missing attackerWon, attackerId,
        // targetId, targetMetaId, attackerName, targetName, targetPlayerCardId or timeCompleted
        // stops the load with an exception. bool.Parse accepts True or False in any letter case.
        string result = c["attackerWon"].ToString();
        attackerWon = bool.Parse(result);

        attackerObjectId = c["attackerId"].ToString();

        object amo;
        if (c.TryGetValue("attackerMetaId", out amo))
        {
            attackerMetaId = amo.ToString();

        }
        
        targetObjectId = c["targetId"].ToString();
        targetMetaId = c["targetMetaId"].ToString(); 

        attackerName = c["attackerName"].ToString();
        targetName = c["targetName"].ToString();

        // Compares against the local player's object id, so the same entry reads as an attack or a
        // defence depending on who loads it.
        if (attackerObjectId == srvr.my_player.playerObjectId)
        {
            playerIsAttacker = true;
        }
        else
        {
            playerIsAttacker = false;
        }

        targetPlayerCardId = c["targetPlayerCardId"].ToString();

        object apci;
        if (c.TryGetValue("attackerPlayerCardId", out apci))
        {
            attackerPlayerCardId = apci.ToString();
        }
        
        object bmo;
        if (c.TryGetValue("bragMessage", out bmo))
        {
            bragMessage = bmo.ToString();
        }
        else
        {
            // Default text used when the entry has no brag message.
            bragMessage = "what a battle!";
        }

        object sto;
        if (c.TryGetValue("stolenCard", out sto))
        {
            // Only the stolen card's two ids are filled; the rest of stolenCard keeps its
            // defaults.
            stolenCard.cardDataObjectId = sto.ToString();
        }

        // Load stolen card meta id
        object stom;
        if (c.TryGetValue("stolenCardMeta", out stom))
        {
            stolenCard.cardMetaId = stom.ToString();
        }


        object npc;
        if (c.TryGetValue("isNPC", out npc))
        {
            isNPC = bool.Parse(npc.ToString());
        }


        string tc = c["timeCompleted"].ToString();
        // Convert.ToDateTime parses the text using the current culture.
        opponentLastAttacked = System.Convert.ToDateTime(tc);

        object to;
        if (c.TryGetValue("tourID", out to))
        {
            // Reads the value again by indexer after finding it, and a non-numeric value throws.
            tourId = int.Parse(c["tourID"].ToString());
        }

        // A tournament id of 0 becomes -1, whether it was sent as 0 or left at the field's initial
        // 0. On a reused object an absent tourID keeps the previous id.
        if (tourId == 0)
        {
            tourId = -1;
        }
 
    }

}
