/*
 * Holds one card collection read from a Parse record: up to five card ids, rewards, unlock level
 * and season, and an optional expiry. LoadFieldsFromServer fills the fields, and CheckUnlockStatus
 * compares the unlock level with the current player's level from ServerData.
 */
using UnityEngine;
using Parse;
using System;

public class CollectionsMeta
{
    public string name;
    public string objectID;
    /// <summary>
    /// Five slots match the card1 to card5 keys, and a null slot means no card there.
    /// </summary>
    public string[] cards = new string[5];
    public bool[] unlockStatus = new bool[5];
    public Sprite img;
    public int unlockLevel;
    public int unlockSeason;     // just an int marker for when we add season to this
    public int totalCards;
    public string rewardCard;
    public int rewardXP;
    public int rewardGold;
    public int rewardSilver;
    public bool isUnlocked;
    public float collectedPercentage;
    public bool isLimited = false;
    /// <summary>
    /// DateTime.MinValue when the record has no expiredAt.
    /// </summary>
    public DateTime expiredAt;


#region LOAD_FUNCTIONS
    private void Start()
    {
        isUnlocked = CheckUnlockStatus();
        Debug.Log(isUnlocked);
    }

    /// <summary>
    /// Unlocked when the player's level is at least unlockLevel: level 5 against unlockLevel 5 is
    /// unlocked, level 4 is not. Needs ServerData.Instance.my_player to be set.
    /// </summary>
    public bool CheckUnlockStatus()
    {
        int myLevel = ServerData.Instance.my_player.level;
        Debug.Log(myLevel + " " + unlockLevel);
        if (myLevel >= unlockLevel)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void LoadFieldsFromServer(ParseObject p)
    {
        if (p != null)
        {
            
            this.objectID = p.ObjectId;

            // A missing name leaves the previous value, unlike the numeric fields, which are reset
            // to 0.
            if (p.ContainsKey("name"))
            {
                this.name = p.Get<string>("name");
            }


            
            // Each cardN key is a pointer, and only its object id is kept in cards[N-1]; slots
            // whose key is absent keep whatever they held before.
            for (int i = 0; i < this.cards.Length; i++)
            {
                string s = "card" + (i + 1).ToString();

                if (p.ContainsKey(s))
                {
                    var idList = p.Get<ParseObject>(s);
                    this.cards[i] = idList.ObjectId;
                    if (this.cards[i] == null)
                    {
                        Debug.Log("OBJECTID AVAILABLE");
                    }
                }
            }

            // Counts filled slots rather than keys, so card1, card2 and card4 present on a fresh
            // object give totalCards 3.
            totalCards = 0;
            for (int i = 0; i < this.cards.Length; i++)
            {
                if (this.cards[i] != null)
                {
                    totalCards++;
                }
            }

            // Like name, rewardCard is only overwritten when the key exists.
            if (p.ContainsKey("reward_card"))
            {
                var idList = p.Get<ParseObject>("reward_card");
                    this.rewardCard = idList.ObjectId;
            }

            if (p.ContainsKey("reward_xp"))
            {
                rewardXP = p.Get<int>("reward_xp");
            }
            else
            {
                rewardXP = 0;
            }

            if (p.ContainsKey("reward_gold"))
            {
                rewardGold = p.Get<int>("reward_gold");
            }
            else
            {
                rewardGold = 0;
            }

            if (p.ContainsKey("reward_silver"))
            {
                rewardSilver = p.Get<int>("reward_silver");
            }
            else
            {
                rewardSilver = 0;
            }

            if (p.ContainsKey("unlock_level"))
            {
                this.unlockLevel = p.Get<int>("unlock_level");
            }
            else
            {
                unlockLevel = 0;
            }

            if (p.ContainsKey("unlock_season"))
            {
                this.unlockSeason = p.Get<int>("unlock_season");
            }
            else
            {
                unlockSeason = 0;
            }

            
            if (p.ContainsKey("isLimited"))
            {
                this.isLimited = p.Get<bool>("isLimited");
            }
            else
            {
                isLimited = false;
            }

            
            if (p.ContainsKey("expiredAt"))
            {
                expiredAt = p.Get<DateTime>("expiredAt");
            }
            else
            {
                expiredAt = DateTime.MinValue;
            }
            
        }
    }

#endregion

}
