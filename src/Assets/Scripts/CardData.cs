using System;
using UnityEngine;

//mirror of the card database object. This holds info about the card like name and level, as well as info on whether it's in your hand or not
public class CardData {

	public int level = 0;
	public int stage = 0;
	public int attack;
	public int defense;
	public bool isStealable = true;
	public int numConsumable = 0;
	public bool isValid;
	public string name;
	public int rarity;
    public int points = 1;
	public bool inDeck;
	public string deckName;
	public bool isEvolving;
	public bool isEnhancing;
	public DateTime evolveDate;
	public DateTime enhanceDate;
	public DateTime updatedAt;
	public bool justEvolved;
	public bool justEnhanced;
	public DateTime lockedUntil;
	public bool isNew = false;
	public Parse.ParseObject cardInstanceRecord;
	public DateTime missionUnlockedTime;
	public string cardDataObjectId;
	public string playerObjectId;
	public string cardMetaId;
	public string facebookId;
	public string facebookName;
	public bool doneUpdatingFriendContent;
	public int deckPower;
	public int difficulty;
	public int extraGold;
	public int extraXP;
	public int extraSilver;
	public DateTime timeStamp;

	CardMeta m_cardMeta;
	/// <summary>
	/// Resolved lazily from cardMetaId on first read and cached. cardMetaId must be set before the
	/// first read, and a later change to cardMetaId is not picked up once a value is cached.
	/// </summary>
	public CardMeta cardMeta {
		get {
			if (m_cardMeta != null)
				return m_cardMeta;

			m_cardMeta = findCardDefFromId(cardMetaId);

			return m_cardMeta;
		}
		set {
			m_cardMeta = value;
		}
	}

	void loadName() {
		name = cardMeta.name;
	}

	CardMeta findCardDefFromId(string cdId) {
		return ServerData.Instance.cardsMetaList[cdId];
	}

	//load info from the server object about this card instance
	//the card definition itself is looked up lazily from the cards meta list
    public void loadFromServerObject(Parse.ParseObject p) {

		cardInstanceRecord = p;

		if (p.ContainsKey("name"))
			name = p.Get<string>("name");

        if (p.ContainsKey("level"))
			level = p.Get<int>("level");

        if (p.ContainsKey("stage"))
			stage = p.Get<int>("stage");

		if (p.ContainsKey("attack"))
			attack = p.Get<int>("attack");

		if (p.ContainsKey("defense"))
			defense = p.Get<int>("defense");

		if (p.ContainsKey("rarity"))
			rarity = p.Get<int>("rarity");

		cardDataObjectId = p.ObjectId;

        if (p.ContainsKey("cardsId")) {
            Parse.ParseObject card = p.Get<Parse.ParseObject>("cardsId");
            cardMetaId = card.ObjectId;

        }
		Util.logR ("card instance objectid: " + cardDataObjectId);
		Util.logR ("card def object id: " + cardMetaId);
		Util.logR ("finding card def for" + cardMetaId);
       
        if (p.ContainsKey("playerId")) {
            Parse.ParseObject player = p.Get<Parse.ParseObject>("playerId");
            playerObjectId = player.ObjectId;
        }
      
		//explicit saved data
		if (p.ContainsKey("inDeck")) {
			inDeck = p.Get<bool>("inDeck");
		} else {
			inDeck = false; //default
		}

        if (p.ContainsKey("deckName")) {
			deckName = p.Get<string>("deckName");
		}
		else {
            deckName = string.Empty;
		}


        if (p.ContainsKey("isEvolving")) {
			isEvolving = p.Get<bool>("isEvolving");
        } else {
			isEvolving = false;
		}

		// Unlike enhanceDate, an absent evolveDate leaves the previous value in place.
		if (p.ContainsKey("evolveDate")) {
			evolveDate = p.Get<DateTime>("evolveDate");
		}

		if (p.ContainsKey("enhanceDate")) {
			enhanceDate = p.Get<DateTime>("enhanceDate");
		}
        else {
			enhanceDate = DateTime.MinValue;
		}
		
		if (p.ContainsKey("numConsumable")) {
			numConsumable = p.Get<int>("numConsumable");
		} else {
			numConsumable = 0;
		}

		if (p.ContainsKey("lockedUntil")) {
			lockedUntil = p.Get<DateTime>("lockedUntil");
		} else {
			lockedUntil = DateTime.MinValue;
		}
        
		if (p.ContainsKey("isNew")) {
			isNew = p.Get<bool>("isNew");
		} else {
			isNew = false;
		}

        // Objects with no server UpdatedAt fall back to the local clock.
        updatedAt = p.UpdatedAt ?? DateTime.Now;

		// DateTime.MinValue (year 1) is the "never set" value, so any year up to 1901 counts as
		// not enhancing.
		if (enhanceDate.Year <= 1901) { //this is set to a not set time at all
			isEnhancing = false;
		} else
			isEnhancing = true;

        // Marks the card as existing on the server, so saves update this row instead of creating
        // one.
        isValid = true;
    }

    //assign data to the current card instance
    //used when constructing a new "card" from a card template
	public void assignData(CardMeta meta, PlayerData player) {
		cardMetaId = meta.objectID;
		m_cardMeta = meta;
        name = meta.name;
        attack = meta.attack;
        level = 1; //makes no sense to have 0 level, so default is 1
        defense = meta.defense;
        stage = 1;
        playerObjectId = player.playerObjectId;
        rarity = meta.rarity;
        numConsumable = meta.numConsumable;
        isNew = true;
        // Not on the server yet, so the next save creates a new row and adds the card to the list
        // passed in.
        isValid = false;
        
    }

	/// <summary>
	/// Assigns data to deck overrider.
	/// Adds card straight to the deck
	/// </summary>
	public void assignDataToDeck(CardMeta meta, PlayerData player) {
		cardMetaId = meta.objectID;
		m_cardMeta = meta;
		name = meta.name;
		attack = meta.attack;
		level = 1; //makes no sense to have 0 level, so default is 1
		defense = meta.defense;
		stage = 1;
		playerObjectId = player.playerObjectId;
		rarity = meta.rarity;
		numConsumable = meta.numConsumable;
		isNew = true;
		inDeck = true;
		isValid = false;
    }
    public void deleteFromServer() {

        // With no record held, a reference row is built from cardDataObjectId alone. isValid is
        // cleared only if the delete succeeds.
        if (cardInstanceRecord == null)
			cardInstanceRecord = Parse.ParseObject.CreateWithoutData("playerCards", cardDataObjectId);
        
		cardInstanceRecord.DeleteAsync().ContinueWith(t => {
			if (sUtil.isNotParseError(t)) {
				isValid = false;
			}
		});
    }

    public void saveToServerObject(CardDataList c = null) {

        // isValid picks the row: a card already on the server is referenced by cardDataObjectId, a
        // new one gets a fresh "playerCards" row.
        if(cardInstanceRecord == null) {
			if (isValid) {
				cardInstanceRecord = Parse.ParseObject.CreateWithoutData("playerCards", cardDataObjectId);
			} else {
				cardInstanceRecord = new Parse.ParseObject("playerCards");
			}
        }

		saveFieldsToServerObject(cardInstanceRecord);
		
   		cardInstanceRecord.SaveAsync().ContinueWith(t => {
			if (sUtil.isNotParseError(t)) {
				cardDataObjectId = cardInstanceRecord.ObjectId;
				// Only the first successful save of a new card adds it to the list; isValid is
				// then true, so later saves do not add it again.
				if (!isValid) {
					if (c != null) {
						c.addCard(this);
					}
				}
				isValid = true;
			}
		});
    }
    
	//adds a card to a specific deck
	public void addToDeck(string deckname){
        inDeck = true;
        deckName = deckname;
    }

	//remove a card from a specific deck
    public void removeFromDeck() {
        inDeck=false;
        deckName = string.Empty;
    }

    //copies data into server object
    public void saveFieldsToServerObject(Parse.ParseObject p) {
        
        p["level"] = level;
        p["stage"] = stage;
        p["attack"] = attack;
        p["defense"] = defense;
        p["rarity"] = rarity;
        // Pointers are built from the stored ids, so cardMetaId and playerObjectId must be set
        // before saving.
        Parse.ParseObject card = Parse.ParseObject.CreateWithoutData("cards", cardMetaId);
        Parse.ParseObject player = Parse.ParseObject.CreateWithoutData("player", playerObjectId);
        p["playerId"] = player; 
        p["cardsId"] = card;
        p["name"] = name;
        p["inDeck"] = inDeck;
        p["deckName"] = deckName;
        p["isEvolving"] = isEvolving;
        p["evolveDate"] = evolveDate;
        p["enhanceDate"] = enhanceDate;
        p["numConsumable"] = numConsumable;
        p["lockedUntil"] = lockedUntil;
        p["isNew"] = isNew;
    }

    
    //writes debug infromation about this instance - to the console
    public void writeDebugInfo() {
        Debug.Log("card instance, name: " + name);
        Debug.Log("card instance, level: " + level);
    }

	public bool IsStealable(){
		DateTime ct = ServerData.Instance.GetCurrentServerTime ();

        bool result = true;
		// Lock years of 2014 or earlier, including the MinValue default, count as no lock.
		if (this.lockedUntil.Year > 2014) {
		
			// Stealable only once server time is strictly past lockedUntil. At exactly lockedUntil
			// it is still locked.
			if ((ct.Subtract (this.lockedUntil).TotalSeconds) > 0) {
				result = true;
			} else {
				result = false;
			}
		} else {
			result = true;
		}		
		return result;
	}

	public bool IsOnMission(){
		return false;
	}
    

}
