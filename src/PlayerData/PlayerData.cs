/*
 * Holds one player's state for the game client and keeps it in step with a Parse "player" record.
 * loadParseObject binds the record and sets isValid, and loadPlayerCard reads the bulk of the
 * fields. The card, quest and collection loaders then fill myCards, myDeck, questsDict and
 * collectionsDict. Most mutators change a field and call savePlayer, which copies every persisted
 * field onto the record through saveFieldsToServerObject and saves it asynchronously. Recharge
 * countdowns, level thresholds and season and episode progress are derived from these fields and
 * from ServerData.Instance. Season resets and card deletion go through Parse cloud functions whose
 * results arrive on task continuations.
 */
using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using System.Collections;

/// <summary>
/// All state lives in public fields. The load methods fill them and saveFieldsToServerObject reads
/// them back. The class has no base type.
/// </summary>
public class PlayerData
{
    #region PlayerFields
    /// <summary>
    /// Parse ObjectId of the player record. loadParseObject sets it, and so does the first
    /// successful savePlayer. It is used by CreateWithoutData in saveFieldsToServerObject, by
    /// developerPayLoadString and by the resetSeason cloud call.
    /// </summary>
    public string playerObjectId;
    public string unityId;
    /// <summary>
    /// The ParseObject that saves go to. saveFieldsToServerObject overwrites its keys from the
    /// fields below before each SaveAsync, so field values only reach the server through it.
    /// </summary>
    private ParseObject playerRecord;
    public bool isLoading;
    /// <summary>
    /// Becomes true once loadParseObject binds a record or a save succeeds. loadCardsFromList does
    /// nothing useful while it is false. savePlayer only creates a brand new "player" object while
    /// it is false and no record is held.
    /// </summary>
    public bool isValid;
    public string username;
    public int level;
    public int xp;
    public string avatarCardID;
    public string avatarCardMetaID;
    public int energy_current;
    public int energy_max;
    public int bloodPoints_current;
    public int bloodPoints_max;
    public int silver;
    public int gold;
    public int totalDeckPower;
    public int locks;
    public int totalPVPWins;
    /// <summary>
    /// Built in loadPlayerCard from playerObjectId plus a fixed suffix, so it reflects whichever id
    /// is set at that moment.
    /// </summary>
    public string developerPayLoadString;
    public int purchasedSilver;
    public int purchasedGold;
    public bool paidUser;
    public string lastVersion;
    public string serverTime;
    public DateTime timeStamp;
    public DateTime serverDateTime;
    public DateTime shieldTimer;
    /// <summary>
    /// Start of the countdown in RemainingDailyRewardTime. It is DateTime.MinValue when the record
    /// has no DailyRewardReceivedAt.
    /// </summary>
    public DateTime dailyReceivedDate;
    public DateTime dailyQuestResetDate;
    public bool isVictor;
    public ChosenVictimInfo chosenVictim;
    public bool hasNewCollection;
    public bool isDirty;
    public int episodeIdx;
    public int locationIdx;
    public int subLocationIdx;
    public string suggestedQuestMapObjectId;
    public int pvpLossCount;
    public int pveLossCount;
    public int consDailyReceived;
    public bool wheelDataLoaded;
    public string wheelCardSelectedId;
    public Texture fb_ProfilePictureSpriteTexture2D;
    public Sprite fb_ProfilePictureSprite;
    public string fb_ProfilePictureID;
    public string fb_firstName;
    public string fb_lastName;
    public string fb_fullName;
    public string fb_id;
    public bool fb_loggedIn;
    public string facebookEmail;
    public int mainTutorialState;
    public bool matchingTutDone;
    public bool spinnerTutDone;
    public bool evolveTutDone;
    public bool enhanceTutDone;
    public bool refillTutDone;
    public bool cardStealingTutDone;
    public bool lockTutDone;
    public bool questTutDone;
    public string deviceType;
    public string platform;
    public string deviceMake;
    public string canonName;
    /// <summary>
    /// The point RemainingTimeOnBP measures elapsed recharge time from. SubtractBP sets it to now,
    /// or to a backdated time when a recharge is already running.
    /// </summary>
    public DateTime lastBPUsedDate;
    public DateTime lastEnergyUsedDate;
    /// <summary>
    /// Compared with Values.bpTimer in SubtractBP. It is reset to the full Values.bpTimer when
    /// points drop from max, and its difference from that value backdates lastBPUsedDate.
    /// </summary>
    public float bpTimer;
    public float energyTimer;
    public string version;
    public int debugEpisodeUnlock;
    public DateTime goldTweetedTime;
    public DateTime createdAt;
    public int customerServiceMessageType;
    public string customerServiceMessage;
    public bool isNotificationOff;
    public bool canUseChat;
    public string ab_test;
    public bool pvpTutFirst;
    public int inventorySlot;
    public int highestEpisodeUnlocked;
    public bool isNPC;
    public double secondTillMidnight;
    /// <summary>
    /// Starts true and is set back to true by loadPlayerCard when the record has no canPVP key.
    /// </summary>
    public bool canPvP=true;
    /// <summary>
    /// Cards not in the deck. loadCardsFromList routes each card by CardData.inDeck, and
    /// VerifyCardLocations restores that split if flags and lists disagree.
    /// </summary>
    public CardDataList myCards = new CardDataList();
	/// <summary>
	/// Cards flagged inDeck. getAvatar looks only in this list.
	/// </summary>
	public CardDataList myDeck = new CardDataList();
    /// <summary>
    /// Receives every card passed through loadCardsFromList, whatever its location.
    /// </summary>
    public CardDataList allCards = new CardDataList();
    /// <summary>
    /// Keyed by quest map object id. Season and episode progress treat a location as done by the
    /// size of its entry's rewardsArray.
    /// </summary>
    public Dictionary<string, PlayerQuestData> questsDict = new Dictionary<string, PlayerQuestData>();
    public Dictionary<string, PlayerCollectionData> collectionsDict = new Dictionary<string, PlayerCollectionData>();
	/// <summary>
	/// Cards from initPlayerCard or loaded with isNew set. Contains checks keep each instance in
	/// the list only once.
	/// </summary>
	public List<CardData> newCards = new List<CardData>();
	public List<AttackerMeta> listOfAttackers = new List<AttackerMeta>();
    public List<AttackerMeta> finalListOfAttackers = new List<AttackerMeta>();
    public List<NotificationMeta> listOfNotis = new List<NotificationMeta>();
    /// <summary>
    /// Name of the collection CheckNewCollections last matched. It is left unchanged when nothing
    /// matches.
    /// </summary>
    public string newCollName = string.Empty;
    public int seasonIdx = 1;
    #endregion

    #region SkillUpFields
    /// <summary>
    /// base minimal = 20 xp. e.g. Lv1 -> Lv2
    /// </summary>
    public int level2XP = 20;
    /// <summary>
    /// growth rate of the xp needed per level below level 20
    /// </summary>
    public float rateOfLevelChange = 0.5f;
    /// <summary>
    /// Growth used by getXpFromLevel from level 20 upward: each level needs 10% more than the one
    /// before it.
    /// </summary>
    public float rateOfLevelChangeAfter20 = 0.1f;
    public WheelOfFortuneMeta wheelGameData = new WheelOfFortuneMeta();
    public List<leaderboardMeta> leaderboard_DailyMeta = new List<leaderboardMeta>();
    /// <summary>
    /// commonPowerUps and elitePowerUps are filled in loadPlayerCard but are not among the keys
    /// saveFieldsToServerObject writes, unlike the m3 and mem lists.
    /// </summary>
    public List<int> commonPowerUps = new List<int>();
    public List<int> elitePowerUps = new List<int>();
    /// <summary>
    /// One count per power-up slot. The Add/Subtract power-up methods address these lists by index,
    /// and the random adders pick a slot uniformly.
    /// </summary>
    public List<int> m3CommonPowerUps = new List<int>();
    public List<int> m3ElitePowerUps = new List<int>();
    public List<int> memCommonPowerUps = new List<int>();
    public List<int> memElitePowerUps = new List<int>();
    #endregion

    /// <summary>
    /// TUTORIAL
    /// </summary>
    public int tutorialMode = -1;
    /// <summary>
    /// These are the values tutorialMode takes. A missing mainTutProgress loads as t_off, and
    /// getTutorialState falls back to t_facebookLogin while tutorialMode is still -1.
    /// </summary>
    public int t_off = 0;
    public int t_facebookLogin = 1;
    public int t_mainMenu = 2;
    public int t_pvpAttacked = 3;
    public int t_myCards = 4;
    public int t_store = 5;
    public int t_forcedTutEnd = 6;
    public List<string> fb_friendsList = new List<string>();
    public List<string> registrationIds = new List<string>();
    public List<string> fbInvites = new List<string>();
    public List<FacebookInviteMeta> fbInvitesMetas = new List<FacebookInviteMeta>();
    public List<string> chatSubscribedChannels = new List<string>();

    /// <summary>
    /// DAILY SEASON DROPS
    /// </summary>
    public List<int> seasonRewardClaimed = new List<int>();
    /// <summary>
    /// Like seasonRewardClaimed, it holds a single 0 when the record has no mid-season entry.
    /// </summary>
    public List<int> seasonMiddleRewardClmd = new List<int>();
    public List<string> dailyRewardCards = new List<string>();

    /// <summary>
    /// DAILY QUEST
    /// </summary>
    public List<string> dailyQuests = new List<string>();
    /// <summary>
    /// Object ids of finished daily quests. RemoveDailyQuest appends to it, and it is saved under
    /// dailyQuestDone.
    /// </summary>
    public List<string> dailyQuestsDone = new List<string>();
    /// <summary>
    /// dailyQuests, dailyQuestMeta and dailyQuestProgress are parallel: index i in each refers to
    /// the same quest. RemoveDailyQuest and AddNewQuest therefore change all three at one position.
    /// </summary>
    public List<DailyQuestsMeta> dailyQuestMeta = new List<DailyQuestsMeta>();
    public List<int> dailyQuestProgress = new List<int>();

    /// <summary>
    /// STARTER PACK
    /// </summary>
    public List<string> starterPackBought = new List<string>();

    #region Properties
    /// <summary>
    /// Recomputed on every read from level and ServerData.Instance, so it follows level changes
    /// without a stored copy.
    /// </summary>
    public int highestSeasonUnlocked{
        get{
            return GetHighestSeasonUnlocked();
        }
    }
    #endregion properties

    /// <summary>
    /// Builds a card from its meta, has CardData write it into myCards' server object, and records
    /// it in newCards so it is flagged as new. Returns the created card.
    /// </summary>
    public CardData initPlayerCard(CardMeta cd)
    {
        CardData c = new CardData();
        c.assignData(cd, this);
        c.saveToServerObject(myCards);
        if (!newCards.Contains(c))
            newCards.Add(c);
        return c;
    }

    /// <summary>
    /// Deck counterpart of initPlayerCard. The card is written into myDeck's server object and is
    /// not added to newCards.
    /// </summary>
    public CardData initPlayerCardToDeck(CardMeta cd)
    {
        CardData c = new CardData();
        c.assignDataToDeck(cd, this);
        c.saveToServerObject(myDeck);
        return c;
    }
    #region create
    /// <summary>
    /// Reads a full player record passed in; it does not bind that object as playerRecord.
    /// CreatedAt must hold a value, since .Value on an empty nullable throws. gold, silver, level,
    /// energy, xp and blood points are read without a presence check, while the later fields fall
    /// back to defaults when their key is missing.
    /// </summary>
    public void loadPlayerCard(ParseObject player)
    {
        // time of creation
        createdAt = player.CreatedAt.Value;
        // Cost
        gold = player.Get<int>("gold");
        silver = player.Get<int>("silver");
        level = player.Get<int>("level");
        energy_current = player.Get<int>("energyCurrent");
        energy_max = player.Get<int>("energyMax");
        xp = player.Get<int>("xp");
        bloodPoints_current = player.Get<int>("bloodPointsCurrent");
        bloodPoints_max = player.Get<int>("bloodPointsMax");

        //Default values just in case they are not available
        if (player.ContainsKey("canonName"))
            canonName =player.Get<string>("canonName");
        else
            canonName = string.Empty;

        // Without a locks key, the current value of locks is kept rather than reset.
        if (player.ContainsKey("locks"))
            locks = player.Get<int>("locks");

        #region NEW FIELDS
        if (player.ContainsKey("canPVP"))
            canPvP = player.Get<bool>("canPVP");
        else
            canPvP = true;
        // A missing shield time defaults to the local clock, DateTime.Now, not to server time.
        if (player.ContainsKey("ShieldedUntil"))
            shieldTimer = player.Get<DateTime>("ShieldedUntil");
        else
            shieldTimer = DateTime.Now;
        if (player.ContainsKey("DeckPower"))
            totalDeckPower = player.Get<int>("DeckPower");
        else
            totalDeckPower = 0;
        // Negative stored counts load as 0. The same clamp is applied to every power-up list in
        // this method.
        if (player.ContainsKey("commonPowerUps"))
        {
            IList<int> commonPowerUpsList = player.Get<IList<int>>("commonPowerUps");
            foreach (int metricsScore in commonPowerUpsList)
            {
                if (metricsScore < 0)
                    commonPowerUps.Add(0);
                else
                    commonPowerUps.Add(metricsScore);
            }
        }
        if (player.ContainsKey("elitePowerUps"))
        {
            IList<int> elitePowerUpsList = player.Get<IList<int>>("elitePowerUps");
            foreach (int metricsScore in elitePowerUpsList)
            {
                if (metricsScore < 0)
                    elitePowerUps.Add(0);
                else
                    elitePowerUps.Add(metricsScore);
            }
        }
        //Mystic 3
        m3CommonPowerUps.Clear ();
        // The Mystic 3 and Memory Match lists are cleared before filling, so a reload replaces
        // their contents.
        if (player.ContainsKey("m3CommonPU"))
        {
            IList<int> m3CommonPowerUpsList = player.Get<IList<int>>("m3CommonPU");
            foreach (int metricsScore in m3CommonPowerUpsList)
            {
                if (metricsScore < 0)
                    m3CommonPowerUps.Add(0);
                else
                    m3CommonPowerUps.Add(metricsScore);
            }
        }
        m3ElitePowerUps.Clear ();
        if (player.ContainsKey("m3ElitePU"))
        {
            IList<int> m3ElitePowerUpsList = player.Get<IList<int>>("m3ElitePU");
            foreach (int metricsScore in m3ElitePowerUpsList)
            {
                if (metricsScore < 0)
                    m3ElitePowerUps.Add(0);
                else
                    m3ElitePowerUps.Add(metricsScore);
            }
        }

        //Memory Match
        memCommonPowerUps.Clear();
        if (player.ContainsKey("memCommonPU"))
        {
            IList<int> memCommonPowerUpsList = player.Get<IList<int>>("memCommonPU");
            foreach (int metricsScore in memCommonPowerUpsList)
            {
                if (metricsScore < 0)
                    memCommonPowerUps.Add(0);
                else
                    memCommonPowerUps.Add(metricsScore);
            }
        }
        memElitePowerUps.Clear();
        if (player.ContainsKey("memElitePU"))
        {
            IList<int> memElitePowerUpsList = player.Get<IList<int>>("memElitePU");
            foreach (int metricsScore in memElitePowerUpsList)
            {
                if (metricsScore < 0)
                    memElitePowerUps.Add(0);
                else
                    memElitePowerUps.Add(metricsScore);
            }
        }
        //DailyReward
        if (player.ContainsKey("DailyRewardReceivedAt"))
            dailyReceivedDate = player.Get<DateTime>("DailyRewardReceivedAt");
        else
            dailyReceivedDate = DateTime.MinValue;
        if (player.ContainsKey ("consDailyReceived"))
            consDailyReceived = player.Get<int> ("consDailyReceived");
        else
            consDailyReceived = 0;
        //Regeneration time, and log in sync with the server
        if (player.ContainsKey("LastBPUsedAt"))
            lastBPUsedDate = player.Get<DateTime>("LastBPUsedAt");
        else
            lastBPUsedDate = DateTime.MinValue.AddYears(110);
        // As with LastBPUsedAt above, a missing value becomes 110 years after DateTime.MinValue.
        // That is a time far in the past, so the recharge arithmetic starts from a very large
        // elapsed time.
        if (player.ContainsKey("LastEnergyUsedAt"))
            lastEnergyUsedDate = player.Get<DateTime>("LastEnergyUsedAt");
        else
            lastEnergyUsedDate = DateTime.MinValue.AddYears(110);
        //Tutorial handling
        if (player.ContainsKey("mainTutProgress"))
            tutorialMode = player.Get<int>("mainTutProgress");
        else
            tutorialMode = t_off;
        // The server key cardCollectionTutDone maps to matchingTutDone, and
        // saveFieldsToServerObject writes it back under the same key.
        if (player.ContainsKey("cardCollectionTutDone"))
            matchingTutDone = player.Get<bool>("cardCollectionTutDone");
        else
            matchingTutDone = false;
        if (player.ContainsKey("spinnerTutDone"))
            spinnerTutDone = player.Get<bool>("spinnerTutDone");
        else
            spinnerTutDone = false;
        if (player.ContainsKey("evolveTutDone"))
            evolveTutDone = player.Get<bool>("evolveTutDone");
        else
            evolveTutDone = false;
        if (player.ContainsKey("enhanceTutDone"))
            enhanceTutDone = player.Get<bool>("enhanceTutDone");
        else
            enhanceTutDone = false;
        if (player.ContainsKey("refillTutDone"))
            refillTutDone = player.Get<bool>("refillTutDone");
        else
            refillTutDone = false;
        if (player.ContainsKey("cardStealingTutDone"))
            cardStealingTutDone = player.Get<bool>("cardStealingTutDone");
        else
            cardStealingTutDone = false;
        if (player.ContainsKey("lockTutDone"))
            lockTutDone = player.Get<bool>("lockTutDone");
        else
            lockTutDone = false;
        //device and platform info
        if (player.ContainsKey("deviceType"))
            deviceType = player.Get<string>("deviceType");
        else
            deviceType = string.Empty;
        if (player.ContainsKey("platform"))
            platform = player.Get<string>("platform");
        //PVP
        if (player.ContainsKey("totalPVPWins"))
            totalPVPWins = player.Get<int>("totalPVPWins");
        else
            totalPVPWins = 0;
        // Uses playerObjectId as it stands, so loadParseObject has to run first for the id to be
        // in the string. A null id leaves only the suffix.
        developerPayLoadString = playerObjectId + "mmirG";
        //DeviceTokens
        registrationIds.Clear();
        // registrationIds is cleared and then mirrors deviceTokens. It is written back under
        // deviceTokens on save.
        if (player.ContainsKey("deviceTokens"))
        {
            IList<string> registrationIds_list = player.Get<IList<string>>("deviceTokens");
            foreach (string metricsScore in registrationIds_list)
            {
                registrationIds.Add(metricsScore);
            }
        }
        if (player.ContainsKey("goldTweetedTime"))
            goldTweetedTime = player.Get<DateTime>("goldTweetedTime");
        else
            goldTweetedTime = DateTime.MinValue;

        //player notifications
        if (player.ContainsKey("customerServiceMessageType"))
            customerServiceMessageType = player.Get<int>("customerServiceMessageType");
        else
            customerServiceMessageType = 0;
        if (player.ContainsKey("customerServiceMessage"))
            customerServiceMessage = player.Get<string>("customerServiceMessage");
        else
            customerServiceMessage = string.Empty;
        if (player.ContainsKey("isNotificationOff"))
            isNotificationOff = player.Get<bool>("isNotificationOff");
        else
            isNotificationOff = false;

        //player chat banned
        if (player.ContainsKey("canUseChat"))
            canUseChat = player.Get<bool>("canUseChat");
        else
            canUseChat = true;

        //Quest Tut
        if (player.ContainsKey("questTutDone"))
            questTutDone = player.Get<bool>("questTutDone");
        else
            questTutDone = true;
        //AB Test
        if (player.ContainsKey("AB_test"))
        {
            ab_test = player.Get<string>("AB_test");
            // Only the character at position 0 of the A/B string is used. 'P' sets pvpTutFirst;
            // any other character, or a missing AB_test, leaves it false. Unlike the other
            // tutorial flags, questTutDone above defaults to true.
            char pvp_tut_first = Util.GetABTestParam(ab_test, 0);
            if (pvp_tut_first == 'P')
                pvpTutFirst = true;
            else
                pvpTutFirst = false;
        }
        else
            pvpTutFirst = false;

        //Season Reward Claimed
        seasonRewardClaimed.Clear();
        // Without the key, the list holds a single 0 rather than staying empty.
        if (player.ContainsKey("seasonRewardClaimed"))
        {
            IList<int> seasonRewardClaimedList = player.Get<IList<int>>("seasonRewardClaimed");
            foreach (int s_r_a in seasonRewardClaimedList)
            {
                seasonRewardClaimed.Add(s_r_a);
            }
        }
        else
            seasonRewardClaimed.Add(0);

        //inventory slot
        if (player.ContainsKey("inventorySlot"))
            inventorySlot = player.Get<int>("inventorySlot");
        else
            inventorySlot = Values.maximumInventory;

        //is an NPC
        if (player.ContainsKey("isNPC"))
            isNPC = player.Get<bool>("isNPC");
        else
            isNPC = false;

        //has fb email
        if (player.ContainsKey("fbEmail"))
            facebookEmail = player.Get<string>("fbEmail");

        //Season Reward Claimed
        seasonMiddleRewardClmd.Clear();
        if (player.ContainsKey("seasonMidRewardClaimed"))
        {
            IList<int> seasonRewardClaimedList = player.Get<IList<int>>("seasonMidRewardClaimed");
            foreach (int s_r_a in seasonRewardClaimedList)
            {
                seasonMiddleRewardClmd.Add(s_r_a);
            }
        }
        else
            seasonMiddleRewardClmd.Add(0);
        #region Daily Quest
        // dailyQuests, dailyQuestProgress and dailyQuestsDone are cleared and refilled from the
        // record. dailyQuestMeta is not touched by this method.
        dailyQuests.Clear();
        if (player.ContainsKey("dailyQuests"))
        {
            IList<string> dailyQuestList = player.Get<IList<string>>("dailyQuests");
            foreach (string s_r_a in dailyQuestList)
            {
                dailyQuests.Add(s_r_a);
            }
        }
        dailyQuestProgress.Clear();
        if (player.ContainsKey("dailyQuestProgress"))
        {
            IList<int> dailyQuestList = player.Get<IList<int>>("dailyQuestProgress");
            foreach (int s_r_a in dailyQuestList)
            {
                dailyQuestProgress.Add(s_r_a);
            }
        }
        dailyQuestsDone.Clear();
        if (player.ContainsKey("dailyQuestDone"))
        {
            IList<string> dailyQuestDone = player.Get<IList<string>>("dailyQuestDone");
            foreach (string d_d in dailyQuestDone)
            {
                dailyQuestsDone.Add(d_d);
            }
        }
        if (player.ContainsKey("dailyQuestResetDate"))
            dailyQuestResetDate = player.Get<DateTime>("dailyQuestResetDate");
        else
            dailyQuestResetDate = DateTime.MinValue;
        #endregion

        // Read as a list of objects and stored through ToString, so numbers or other values in the
        // array become strings.
        starterPackBought.Clear();
        if (player.ContainsKey("starterPackBought"))
        {
            List<object> starterPackBoughtList = player.Get<List<object>>("starterPackBought");
            foreach (object s_p_b in starterPackBoughtList)
            {
                starterPackBought.Add(s_p_b.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Rebuilds myCards and myDeck from a list of playerCards ParseObjects. Each list is marked
    /// loading and invalid until the whole input has been walked. The serverData argument is not
    /// read. Every element must be a ParseObject, or the foreach cast throws.
    /// </summary>
    public void loadCardsFromList(ServerData serverData, IList<object> playerCardsList)
    {
        Util.logR(" --- loadings cards from list ");
        myCards.Clear();
        myCards.isLoading = true;
        myCards.isValid = false;

        myDeck.Clear();
        myDeck.isLoading = true;
        myDeck.isValid = false;
		
		// The check runs after both lists are cleared. An invalid player therefore ends with empty
		// lists still marked loading and not valid.
		if (!isValid)
		{
			Debug.LogError (" --- LOADING CARDS WITHOUT VALID PLAYER! " + username);
			return;
		}

        int i = 0;
        foreach (ParseObject cardRecord in playerCardsList)
        {
            CardData playerCard = new CardData();
            Util.logR (" adding card # " + i);
            playerCard.loadFromServerObject(cardRecord);
            Util.logR (cardRecord);
            // inDeck decides which list gets the card, while allCards receives it either way. A
            // card with isNew set is also tracked in newCards.
            if (playerCard.inDeck)
            {
                myDeck.addCard(playerCard);
            }
            else
            {
                myCards.addCard(playerCard);
            }
            if (playerCard.isNew)
            {
                if (!newCards.Contains(playerCard))
                    newCards.Add(playerCard);
            }
            allCards.addCard(playerCard);
            i++;
        }
        // Both lists become valid only after every record has been loaded.
        myCards.isLoading = false;
        myCards.isValid = true;

        myDeck.isLoading = false;
        myDeck.isValid = true;
    }

    /// <summary>
    /// Casts the object to List&lt;object&gt; and loads each ParseObject into a PlayerQuestData.
    /// When two records share a questMapId, the first one wins and later ones are dropped without a
    /// log.
    /// </summary>
    public void loadQuestsFromList(ServerData serverData, object playerQuestsObject)
    {
        List<object> playerQuestsList = (List<object>)playerQuestsObject;
        int i = 0;
        foreach (ParseObject questRecord in playerQuestsList)
        {
            PlayerQuestData playerQuest = new PlayerQuestData();
            playerQuest.loadFromServerObject(questRecord);
            // The key comes from the loaded record, so loadFromServerObject must run before this
            // lookup.
            if (!questsDict.ContainsKey(playerQuest.questMapId))
                questsDict.Add(playerQuest.questMapId, playerQuest);
            i++;
        }
		Debug.Log ("user quests history loaded");

    }

    /// <summary>
    /// Same pattern as loadQuestsFromList, keyed by collectionId. A duplicate id keeps the first
    /// entry and logs an error.
    /// </summary>
    public void loadCollectionsFromList(ServerData serverData, object playerCollectionsObject)
    {
        List<object> playerCollectionsList = (List<object>)playerCollectionsObject;
        int i = 0;
        foreach (ParseObject collectionRecord in playerCollectionsList)
        {
            PlayerCollectionData playerCollection = new PlayerCollectionData();
            playerCollection.loadFromServerObject(collectionRecord);
            if (!collectionsDict.ContainsKey(playerCollection.collectionId))
                collectionsDict.Add(playerCollection.collectionId, playerCollection);
            else
                Debug.LogError("CollectionID already exists!");
            i++;
        }
        Debug.Log("user collections history loaded");
    }

    /// <summary>
    /// Stores both ids of the given card as the avatar and saves. The meta id is written as a
    /// pointer to "cards" and the card id as a pointer to "playerCards".
    /// </summary>
    public void addAvatar(CardData ci)
    {
        avatarCardID = ci.cardDataObjectId;
        avatarCardMetaID = ci.cardMetaId;
        savePlayer();
        saveFieldsToServerObject();
    }

    /// <summary>
    /// Checks only for null. An empty id counts as having an avatar, although
    /// saveFieldsToServerObject skips writing empty ids.
    /// </summary>
    public bool hasAvatar()
    {
        if (avatarCardID==null)
        {
            Debug.Log ("avatarCardID was not found");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks the avatar up in myDeck only, so an avatar card sitting in myCards is not found here.
    /// </summary>
    public CardData getAvatar()
    {
        if (avatarCardID!=null)
            return myDeck.getCardbyID(avatarCardID);
        else
            return null;
    }

    /// <summary>
    /// Resolves the meta through ServerData.Instance.cardsMetaList. When no meta id is stored, it
    /// returns null without touching ServerData.
    /// </summary>
    public CardMeta getAvatarMeta()
    {
        if (avatarCardMetaID!=null)
            return ServerData.Instance.cardsMetaList[avatarCardMetaID];
        else
            return null;
    }
    #endregion

    #region cloud
    /// <summary>
    /// canonName is the lower-cased form, which saveFieldsToServerObject also writes. s must not be
    /// null, because ToLower is called on it before saving.
    /// </summary>
    public void setUserName(string s)
    {
        username = s;
        canonName = s.ToLower();
        savePlayer();
    }

    //process response from server
    public void loadParseObject(ParseObject p)
    {
        // A null response leaves all state, including isValid, unchanged. Otherwise the record is
        // bound before loadFieldsFromServerObject reads from it.
        if (p != null)
        {
            playerRecord = p;
            playerObjectId = p.ObjectId;
            isValid = true;
            loadFieldsFromServerObject();
        }
    }

    /// <summary>
    /// Reads a smaller set of fields than loadPlayerCard from the bound playerRecord. Missing level
    /// and xp become 0, whereas energy and blood points keep their earlier values when absent. The
    /// purchase and debug values go through sUtil helpers.
    /// </summary>
    private void loadFieldsFromServerObject()
    {
        username = playerRecord.Get<string>("username");
        if (playerRecord.ContainsKey("level"))
            level = playerRecord.Get<int>("level");
        else
            level = 0;
        if (playerRecord.ContainsKey("xp"))
            xp = playerRecord.Get<int>("xp");
        else
            xp = 0;

        Util.logR("PLAYERDATA: loading fields from server object");
        // Avatar keys are pointers, and only their ObjectIds are kept. The meta id is read only
        // when the card id key is present, and neither field is cleared when its key is absent.
        if (playerRecord.ContainsKey("avatarCardId"))
        {
            ParseObject avatarParse = playerRecord.Get<ParseObject>("avatarCardId");
            avatarCardID = avatarParse.ObjectId;
            Util.logR("PLAYERDATA: loading fields: AVATARID: " + avatarCardID);
            if (playerRecord.ContainsKey("avatarCardMetaId"))
            {
                ParseObject avatarMetaParse = playerRecord.Get<ParseObject>("avatarCardMetaId");
                avatarCardMetaID = avatarMetaParse.ObjectId;
            }
        }
        Util.logR("PLAYERDATA: continuing loading fields from server object");
        
        // Each value is taken only when present, so values from an earlier loadPlayerCard survive
        // a record without these keys.
        if (playerRecord.ContainsKey("energyCurrent"))
            energy_current = playerRecord.Get<int>("energyCurrent");
        if (playerRecord.ContainsKey("energyMax"))
            energy_max = playerRecord.Get<int>("energyMax");
        if (playerRecord.ContainsKey("bloodPointsCurrent"))
            bloodPoints_current = playerRecord.Get<int>("bloodPointsCurrent");
        if (playerRecord.ContainsKey("bloodPointsMax"))
            bloodPoints_max = playerRecord.Get<int>("bloodPointsMax");
        // These four values come from sUtil helpers that take the record and key rather than
        // Get<T> directly.
        paidUser = sUtil.getBoolServerObject(playerRecord, "paidUser");
        purchasedSilver = sUtil.getIntServerObject(playerRecord, "purchasedSilver");
        purchasedGold = sUtil.getIntServerObject(playerRecord, "purchasedGold");
        debugEpisodeUnlock = sUtil.getIntServerObject(playerRecord, "debugEpisodeUnlock");
    }
    #endregion

    /// <summary>
    /// Copies fields onto the record and saves it asynchronously. playerObjectId and isValid are
    /// only updated once the save task reports no Parse error, so callers reading them right after
    /// this call may still see the old values.
    /// </summary>
    public void savePlayer()
    {
        // Saving is skipped entirely on the device whose identifier equals Values.fendetecUDID.
        if (SystemInfo.deviceUniqueIdentifier != Values.fendetecUDID)
        {
            // Only an unbound, never-valid player gets a new record. When isValid is true but no
            // record is held, nothing is created here and the else branch logs instead.
            if (!isValid && playerRecord == null)
            {
                playerRecord = new ParseObject("player");
            }
            if (playerRecord != null)
            {
                saveFieldsToServerObject();

                writeDebugInfo();

                // The continuation runs when the Parse task finishes. The ObjectId is read from
                // the record at that point, which is how a newly created player learns its id.
                playerRecord.SaveAsync().ContinueWith(t =>
                {
                    if (sUtil.isNotParseError(t))
                    {
                        playerObjectId = playerRecord.ObjectId;
                        isValid = true;
                    }
                });
            }
            else
            {
                Debug.LogError("PlayerServer: no valid parseObject for server call!");
            }
        }
    }

    /// <summary>
    /// Writes every persisted field as a key on playerRecord without saving. If no record is held
    /// but the player is valid, it first binds a data-less reference by playerObjectId.
    /// </summary>
    public void saveFieldsToServerObject()
    {
        // The created reference has no data, so the writes below populate it from scratch.
        if (playerRecord == null && isValid)
        {
            playerRecord = ParseObject.CreateWithoutData("player", playerObjectId);
        }
        if (playerRecord == null)
        {
            Debug.LogError("PLAYER RECORD, ATTEMPTING TO LOAD PLAYEROBJECT BUT DOESN'T EXIST");
            return;
        }

        playerRecord["facebookId"]  = fb_id;
        // facebookName is written only when a name is known, so an empty name never overwrites the
        // stored one. facebookId, by contrast, is written even when null.
        if (fb_fullName!=null && fb_fullName!=string.Empty)
            playerRecord["facebookName"] = fb_fullName;
        playerRecord["username"] = username;
        if (canonName!=null)
            playerRecord["canonName"] = canonName.ToLower();
        playerRecord["level"] = level;
        playerRecord["xp"] = xp;
        playerRecord["gold"] = gold;
        playerRecord["silver"] = silver;
        playerRecord["energyCurrent"] = energy_current;
        playerRecord["bloodPointsCurrent"] =  bloodPoints_current;
        playerRecord["canPVP"] = canPvP;
        playerRecord["DeckPower"] = totalDeckPower;
        playerRecord["locks"] = locks;
        // The avatar pointers are written only for non-empty ids. The meta pointer additionally
        // requires a card id, matching how loadFieldsFromServerObject reads them.
        if (avatarCardID != null && avatarCardID != string.Empty)
        {
            playerRecord["avatarCardId"] = ParseObject.CreateWithoutData("playerCards", avatarCardID);
            if (avatarCardMetaID != null && avatarCardMetaID != string.Empty)
            {
                playerRecord["avatarCardMetaId"] = ParseObject.CreateWithoutData("cards", avatarCardMetaID);
            }
        }
        // The list fields are assigned as list objects. Changes made to them after this call and
        // before the save completes may still be included.
        playerRecord["m3CommonPU"]=m3CommonPowerUps;
        playerRecord["m3ElitePU"]=m3ElitePowerUps;
        playerRecord["memCommonPU"] = memCommonPowerUps;
        playerRecord["memElitePU"] = memElitePowerUps;
        // lastLoggedIn is taken from serverDateTime, which this class never sets itself.
        playerRecord["lastLoggedIn"] = serverDateTime;
        playerRecord["DailyRewardReceivedAt"] = dailyReceivedDate;
        playerRecord["consDailyReceived"] = consDailyReceived;
        playerRecord["LastBPUsedAt"] = lastBPUsedDate;
        playerRecord["LastEnergyUsedAt"] = lastEnergyUsedDate;
        playerRecord["mainTutProgress"] = tutorialMode;
        playerRecord["cardCollectionTutDone"] = matchingTutDone;
        playerRecord["spinnerTutDone"] = spinnerTutDone;
        playerRecord["evolveTutDone"] = evolveTutDone;
        playerRecord["enhanceTutDone"] = enhanceTutDone;
        playerRecord["refillTutDone"] = refillTutDone;
        playerRecord["cardStealingTutDone"] = cardStealingTutDone;
        playerRecord["lockTutDone"] = lockTutDone;
        playerRecord["questTutDone"] = questTutDone;
        playerRecord["version"] = version;
        playerRecord["platform"] = platform;
        playerRecord["deviceType"] = deviceType;
        playerRecord["totalPVPWins"] = totalPVPWins;
        playerRecord["deviceTokens"] = registrationIds;
        playerRecord["paidUser"] = paidUser;
        playerRecord["purchasedSilver"] = purchasedSilver;
        playerRecord["purchasedGold"] = purchasedGold;
        playerRecord["goldTweetedTime"] = goldTweetedTime;
        playerRecord["customerServiceMessageType"] = customerServiceMessageType;
        playerRecord["isNotificationOff"] = isNotificationOff;
        // Both season values are computed here through ServerData.Instance, so every save needs
        // the season data loaded. highestEpisodes holds one entry per unlocked season.
        playerRecord["highestSeasonUnlocked"] = highestSeasonUnlocked;
        playerRecord["highestEpisodes"] = GetHighestEpisodesUnlocked();
        playerRecord["seasonRewardClaimed"] = seasonRewardClaimed;
        playerRecord["fbEmail"] = facebookEmail;
        playerRecord["seasonMidRewardClaimed"] = seasonMiddleRewardClmd;
        // The stored total is myCards plus myDeck, not allCards.
        playerRecord["totalCards"] = GetCardTotal();
        playerRecord["dailyQuests"] = dailyQuests;
        playerRecord["dailyQuestDone"]=dailyQuestsDone;
        playerRecord["dailyQuestProgress"] = dailyQuestProgress;
        playerRecord["dailyQuestResetDate"] = dailyQuestResetDate;
        playerRecord["starterPackBought"] = starterPackBought;
        playerRecord["inventorySlot"] = inventorySlot;
    }

    /// <summary>
    /// Writes the current username, avatar id, level, xp and myCards count to the log through
    /// Util.logR. savePlayer calls it before each SaveAsync.
    /// </summary>
    public void writeDebugInfo()
    {
        Util.logR("current player: " + username);
        Util.logR("current avatar card: " + avatarCardID);
        Util.logR("current player level: " + level);
        Util.logR("current player xp: " + xp);
        Util.logR("current cards: " + myCards.Count) ;
    }

    #region Quest 
    /// <summary>
    /// A known quest map gets its attempt count raised by one and is saved. An unknown one gets a
    /// fresh entry with an empty rewardsArray, which is added to questsDict before saving, so later
    /// calls take the first branch.
    /// </summary>
    public void saveOrCreatePlayerQuestDataOnStart(string questMapObjectId)
    {
        if (questsDict.ContainsKey(questMapObjectId))
        {
            questsDict[questMapObjectId].numAttempts++;
            questsDict[questMapObjectId].saveOrCreateServerObject(questMapObjectId);
        }
        else
        {
            PlayerQuestData pdq = new PlayerQuestData();

            pdq.rewardsArray = new List<string>();

            questsDict.Add(questMapObjectId, pdq);
            pdq.saveOrCreateServerObject(questMapObjectId);
        }

    }

    /// <summary>
    /// In memory only. The quest map must already be in questsDict, or the dictionary indexer
    /// throws KeyNotFoundException.
    /// </summary>
    public void rewardQuestCardToPlayer(string cardMetaId, string questMapObjectId)
    {
        questsDict[questMapObjectId].rewardsArray.Add(cardMetaId);
    }
    #endregion

    /// <summary>
    /// Only an id not yet in collectionsDict is added and saved. A repeat call logs and leaves the
    /// existing entry untouched.
    /// </summary>
    public void savePlayerCollectionData(string collectionObjectID)
    {
        PlayerCollectionData playerCollection = new PlayerCollectionData();
        if (!collectionsDict.ContainsKey(collectionObjectID))
        {
            collectionsDict.Add(collectionObjectID, playerCollection);
            playerCollection.saveOrCreateNewEntry(collectionObjectID);
        }
        else
            Debug.Log("Collection already Claimed");

    }

    /// <summary>
    /// Adds xp and raises level while the total xp reaches the threshold for the current level. xp
    /// is never reduced, so thresholds are compared against the running total. For example, at
    /// level 1 with 0 xp, adding 35 passes 20, then 30, and stops below 45, ending at level 3 and
    /// returning true.
    /// </summary>
    public bool addXPAndCheckLevelup(int newXp)
    {
        bool leveledUp = false;
        xp += newXp;
        while (xp >= getXpFromLevel(level))
        {
            level++;

            leveledUp = true;
        }
        return leveledUp;
    }

    /// <summary>
    /// Matches only a collection whose unlockLevel equals the current level exactly, taking the
    /// first one in list order. A player who skips past that level during one addXPAndCheckLevelup
    /// does not see it.
    /// </summary>
    public bool CheckNewCollections()
    {
        bool collectionUnlocked = false;
        CollectionMetaList SD_list = ServerData.Instance.all_collections;

        foreach (CollectionsMeta list in SD_list.cardCollections)
        {
            if (level == list.unlockLevel)
            {
                collectionUnlocked = true;
                newCollName = list.name;
                break;
            }
        }
        return collectionUnlocked;
    }

    /// <summary>
    /// Recursive threshold. Levels up to 1 need level2XP; each level from 2 to 19 needs 50% more
    /// than the previous one, and level 20 upward needs 10% more. For example, level 2 gives 30,
    /// level 3 gives 45 and level 4 gives 67.5. Recursion depth equals the level.
    /// </summary>
    public float getXpFromLevel(int level)
    {
        if (level <= 1)
        {
            return level2XP;
        }
        else if (level >= 20)
        {
            float prevXp = getXpFromLevel(level - 1);
            return prevXp + (prevXp * rateOfLevelChangeAfter20);
        }
        else
        {
            float prevXp = getXpFromLevel(level - 1);
            return prevXp + (prevXp * rateOfLevelChange);
        }
    }

    #region ChangeData
    /// <summary>
    /// These three setters replace the value outright and do not save.
    /// </summary>
    public void ChangeBloodPoints(int val) { bloodPoints_current = val; }
    public void ChangeXP(int val) { xp = val; }
    public void ChangeEnergy(int val) { energy_current = val; }

    /// <summary>
    /// The old avatar is removed from the deck through a new CardMover, then addAvatar records and
    /// saves the new one. The newCardMeta argument is not read.
    /// </summary>
    public void SwapAvatars(CardMeta newCardMeta, CardData newAvatarData)
    {
        CardMover cardMover = new CardMover();
        if (getAvatar() != null)
        {
            CardData oldAvatar = getAvatar();
            cardMover.RemoveCardFromDeck(oldAvatar);
        }
        //No Need to remove from owned cards
        addAvatar (newAvatarData);
    }

    /// <summary>
    /// Moves cards whose inDeck flag disagrees with their list. A card moved in the first pass has
    /// inDeck true, so the second pass leaves it in the deck.
    /// </summary>
    public void VerifyCardLocations()
    {
        // The loop iterates a copied list so that the underlying collections can be changed inside
        // it.
        foreach (KeyValuePair<string, CardData> p in new List<KeyValuePair<string, CardData>>(myCards.Cards))
        {
            if (p.Value.inDeck)
            {
                //We found a card in the wrong location, let's move it
                myDeck.addCard(p.Value);
                myCards.RemoveCardFromDeck(p.Value);
            }
        }

        foreach (KeyValuePair<string, CardData> p in new List<KeyValuePair<string, CardData>>(myDeck.Cards))
        {
            if (!p.Value.inDeck)
            {
                //We found a card in the wrong location, let's move it
                myDeck.RemoveCardFromDeck(p.Value);
                myCards.addCard(p.Value);
            }
        }
    }

    //====================== LEVEL ===========
    public void LevelUp()
    {
        // Only saves. It does not change level, which addXPAndCheckLevelup raises.
        savePlayer();
    }

    //======================= GOLD, SILVER, XP, BLOODPOINTS ===========
    #region Gold, Silver, XP, Blood, Energy

    public void AddGold(int value)
    {
        // Each currency and lock adder or subtractor applies the change with no bounds check and
        // saves at once, so every call sends its own save.
        gold += value;
        savePlayer();
    }
    public void SubtractGold(int value)
    {
        gold -= value;
        savePlayer();
    }

    public void AddSilver(int value)
    {
        silver += value;
        savePlayer();
    }
    public void SubtractSilver(int value)
    {
        silver -= value;
        savePlayer();
    }

    public void AddXP(int value)
    {
        xp += value;
        savePlayer();
    }
    public void SubtractXP(int value)
    {
        xp -= value;
        savePlayer();
    }

    public void ResetXP()
    {
        // Clears xp without saving.
        xp = 0;
    }

    /// <summary>
    /// There is no cap at bloodPoints_max here, unlike SubtractBP's floor at 0.
    /// </summary>
    public void AddBP(int value)
    {
        bloodPoints_current += value;
        savePlayer();
    }
    /// <summary>
    /// Records when recharge began before subtracting, then clamps at 0 and saves.
    /// </summary>
    public void SubtractBP(int value)
    {
        // Leaving the full state starts a fresh recharge from now with a full timer.
        if (bloodPoints_current == bloodPoints_max)
        {
            lastBPUsedDate = ServerData.Instance.GetCurrentServerTime();
            bpTimer = Values.bpTimer;
        }
        else
        {
            // Otherwise the start is moved back by the part of the timer already used. With
            // Values.bpTimer 600 and bpTimer 450, the stored time is 150 seconds before now.
            lastBPUsedDate = ServerData.Instance.GetCurrentServerTime().AddSeconds(bpTimer - Values.bpTimer);
        }

        bloodPoints_current -= value;
        if (bloodPoints_current < 0)
        {
            bloodPoints_current = 0;
        }
        savePlayer();
    }

    public void AddEnergy(int value)
    {
        energy_current += value;
        savePlayer();
    }
    /// <summary>
    /// Energy version of SubtractBP, using lastEnergyUsedDate, energyTimer and Values.energyTimer
    /// in the same way.
    /// </summary>
    public void SubtractEnergy(int value)
    {
        if (energy_current  == energy_max)
        {
            lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime();
            energyTimer = Values.energyTimer;
        }
        else
        {
            // The offset is energyTimer minus the full timer. It is zero when energyTimer still
            // holds the full value, and negative as it counts down.
            lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime().AddSeconds(energyTimer - Values.energyTimer);
        }

        energy_current -= value;
        if (energy_current < 0)
        {
            energy_current = 0;
        }
        savePlayer();
    }

    public void AddLocks(int value)
    {
        locks += value;
        savePlayer();
    }
    public void SubtractLocks(int value)
    {
        locks -= value;
        savePlayer();
    }
    /// <summary>
    /// Spends one lock through SubtractLocks, which also saves.
    /// </summary>
    public void ActivateLock() { 
            SubtractLocks(1);
    }
    #endregion

    /// <summary>
    /// Searches myCards, then myDeck, by player-card object id and returns that card's meta id.
    /// Returns string.Empty when no card matches. Each card needs a non-null cardDataObjectId,
    /// since Equals is called on it.
    /// </summary>
    public string FindPlayerCard(string _playerCardObjectId)
    {
        foreach (KeyValuePair<string, CardData> p in myCards.Cards)
        {
            if (p.Value.cardDataObjectId.Equals(_playerCardObjectId))
            {
                return p.Value.cardMetaId;
            }
        }

        foreach (KeyValuePair<string, CardData> p in myDeck.Cards)
        {
            if (p.Value.cardDataObjectId.Equals(_playerCardObjectId))
            {
                return p.Value.cardMetaId;
            }
        }
        return string.Empty;
    }

    #endregion

    #region PowerUps

    /// <summary>
    /// Each of the _total iterations adds 1 to a uniformly chosen slot of the mini-game's common
    /// list. An empty list, or a game type other than match3 and memoryMatch, changes nothing.
    /// Nothing is saved here.
    /// </summary>
    public void AddRandomPowerUps_Common(int _total, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
        {
            for (int i = 0; i < _total; i++)
            {
                int m3CommnPowerUpListCount=m3CommonPowerUps.Count;
                // Range with int arguments excludes the upper bound, so the picked index is always
                // within the list.
                if(m3CommnPowerUpListCount>0)
                    m3CommonPowerUps[UnityEngine.Random.Range (0, m3CommnPowerUpListCount)]++;
            }
        }
        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            for (int i = 0; i < _total; i++)
            {
                int memCommnPowerUpListCount = memCommonPowerUps.Count;
                if(memCommnPowerUpListCount>0)
                    memCommonPowerUps[UnityEngine.Random.Range(0, memCommnPowerUpListCount)]++;
            }
        }
    }

    /// <summary>
    /// Same as the common version, but for the elite lists.
    /// </summary>
    public void AddRandomPowerUps_Elite(int _total, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
        {
            for (int i = 0; i < _total; i++)
            {
                int m3EliteListCount=m3ElitePowerUps.Count;
                if(m3EliteListCount>0)
                    m3ElitePowerUps[UnityEngine.Random.Range(0, m3EliteListCount)]++;
            }
        }
        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            for (int i = 0; i < _total; i++)
            {
                int memEliteListCount = memElitePowerUps.Count;
                if(memEliteListCount>0)
                    memElitePowerUps[UnityEngine.Random.Range(0, memEliteListCount)]++;
            }
        }
    }

    /// <summary>
    /// The index must be within the chosen list, or the indexer throws. A game type other than the
    /// two handled ones only triggers a save.
    /// </summary>
    public void AddCommonPowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
            m3CommonPowerUps[_index] += _value;
        if (_miniGameType == Values.miniGameType.memoryMatch)
            memCommonPowerUps[_index] += _value;

        savePlayer();
    }

    /// <summary>
    /// Subtracting has no floor, so a slot can go negative in memory. loadPlayerCard clamps such
    /// values to 0 on the next load.
    /// </summary>
    public void SubtractCommonPowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
            m3CommonPowerUps[_index] -= _value;
        if (_miniGameType == Values.miniGameType.memoryMatch)
            memCommonPowerUps[_index] -= _value;

        savePlayer();
    }

    public void AddElitePowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
            m3ElitePowerUps[_index] += _value;
        if (_miniGameType == Values.miniGameType.memoryMatch)
            memElitePowerUps[_index] += _value;

        savePlayer();
    }

    public void SubtractElitePowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
            m3ElitePowerUps[_index] -= _value;
        if (_miniGameType == Values.miniGameType.memoryMatch)
            memElitePowerUps[_index] -= _value;

        savePlayer();
    }
    #endregion

    #region utils
    /// <summary>
    /// Stores the state both locally in PlayerPrefs and on the server.
    /// </summary>
    public void setTutorialState(int state)
    {
        tutorialMode = state;
        PlayerPrefs.SetInt("tutorialMode", tutorialMode);
        savePlayer();
    }

    /// <summary>
    /// -1 means not yet known. The PlayerPrefs copy, or t_facebookLogin when none exists, then
    /// fills it and is kept for later calls.
    /// </summary>
    public int getTutorialState()
    {
        if (tutorialMode == -1)
            tutorialMode = PlayerPrefs.GetInt("tutorialMode", t_facebookLogin);
        return tutorialMode;
    }

    /// <summary>
    /// Returns the card with the highest defense, breaking ties by higher attack. Candidates come
    /// from myCards and myDeck, excluding ability and artifact types, evolving cards, the two named
    /// cards and any in chosenCardData. Returns null when no candidate is left.
    /// </summary>
    public CardData FindStrongestCard(CardData excludingCardData1, CardData excludingCardData2, List<CardData> chosenCardData = null)
    {
        List<CardData> all_cards = new List<CardData>();
        foreach (KeyValuePair<string, CardData> p in myCards.Cards)
        {
            CardData cd = p.Value;
            // cardMeta must be set on every card, since its type is read for each one.
            if (cd.cardMeta.type != Values.c_abilities && cd.cardMeta.type != Values.c_artifacts && cd.isEvolving == false && !all_cards.Contains (cd))
            {
                all_cards.Add(cd);
            }
        }

        foreach (KeyValuePair<string, CardData> p in myDeck.Cards)
        {
            CardData cd = p.Value;
            if (cd.cardMeta.type != Values.c_abilities && cd.cardMeta.type != Values.c_artifacts && cd.isEvolving == false && !all_cards.Contains (cd))
            {
                all_cards.Add(cd);
            }
        }

        if (excludingCardData1 != null)
        {
            if (all_cards.Contains(excludingCardData1))
                all_cards.Remove(excludingCardData1);
        }

        if (excludingCardData2 != null)
        {
            if (all_cards.Contains(excludingCardData2))
                all_cards.Remove(excludingCardData2);
        }

        if (chosenCardData != null)
        {
            if (chosenCardData.Count > 0)
            {
                foreach (CardData cd in chosenCardData)
                {
                    if (all_cards.Contains(cd))
                        all_cards.Remove(cd);
                }
            }
        }
        // Starts from the first candidate and scans the rest in list order, with myCards entries
        // coming before myDeck entries.
        CardData strongest = all_cards.Count > 0 ? all_cards[0] : null;
        for (int i = 1; i < all_cards.Count; i++)
        {
            // A higher defense always replaces the current pick. Equal defense replaces it only
            // for a strictly higher attack, so for equal defense and attack the earlier card
            // stays. For example, 5/3 then 5/4 picks 5/4.
            if (strongest.defense <= all_cards[i].defense)
            {
                if (strongest.defense == all_cards[i].defense)
                {
                    if (strongest.attack < all_cards[i].attack)
                    {
                        strongest = all_cards[i];
                    }
                }
                else
                    strongest = all_cards[i];

            }
        }
        return strongest;
    }

    /// <summary>
    /// Counts myCards and myDeck, which are disjoint once VerifyCardLocations has run.
    /// </summary>
    public int GetCardTotal()
    {
        return myCards.Cards.Count + myDeck.Cards.Count;
    }
    /// <summary>
    /// returns time in seconds until all Blood Points are recharged
    /// and it is in absolute terms... i.e don't keep subtracting from it/ we cound from here
    /// </summary>
    public int RemainingTimeOnBP()
    {
        int BPTimer = Values.bpTimer;
        DateTime currentTime = ServerData.Instance.GetCurrentServerTime();
        TimeSpan remainingTime = currentTime.Subtract(lastBPUsedDate);
        int totalTimeLapsed = (int)remainingTime.TotalSeconds;
        int numBPRecharge = totalTimeLapsed / BPTimer;
        int timerRecharged = totalTimeLapsed % BPTimer;
        if ((bloodPoints_max - bloodPoints_current) < numBPRecharge)
            numBPRecharge = bloodPoints_max - bloodPoints_current;
        int BP_Remaining = bloodPoints_max - bloodPoints_current;

        // A zero remainder is treated as a full period still to go for the next point.
        if ((bloodPoints_current < bloodPoints_max) && timerRecharged == 0)
        {
            return BPTimer + ((BP_Remaining - 1) * BPTimer);
        }
        if ((bloodPoints_current < bloodPoints_max) && timerRecharged > 0)
        {
            return (BPTimer - timerRecharged) + ((BP_Remaining - 1) * BPTimer);
        }
        // At or above max, no recharge is pending.
        if (bloodPoints_current >= bloodPoints_max)
            return 0;
        return 0;
    }
    /// <summary>
    /// Energy counterpart of RemainingTimeOnBP, using lastEnergyUsedDate and Values.energyTimer
    /// with the same arithmetic.
    /// </summary>
    public int RemainingTimeOnEnergy()
    {
        int EnergyTimer = Values.energyTimer;
        var currentTime = ServerData.Instance.GetCurrentServerTime();
        var remainingTime = currentTime.Subtract(lastEnergyUsedDate);
        int totalTimeLapsed = (int)remainingTime.TotalSeconds;
        int numEnergyRecharge = totalTimeLapsed / EnergyTimer;
        int timerRecharged = totalTimeLapsed % EnergyTimer;
        if ((energy_max - energy_current) < numEnergyRecharge)
            numEnergyRecharge = energy_max - energy_current;
        int Energy_Remaining = energy_max - energy_current;

        if ((energy_current < energy_max) && timerRecharged == 0)
        {
            return EnergyTimer + ((Energy_Remaining - 1) * EnergyTimer);
        }
        if ((energy_current < energy_max) && timerRecharged > 0)
        {
            return (EnergyTimer - timerRecharged) + ((Energy_Remaining - 1) * EnergyTimer);
        }
        if (energy_current >= energy_max)
            return 0;
        return 0;
    }

    /// <summary>
    /// Among evolving cards in myCards only, returns the one with the smallest remaining time from
    /// EvolutionManager. Ties keep the earliest card, and it returns null when none are evolving.
    /// </summary>
    public CardData ClosestEvolvingCard()
    {
        List<CardData> all_cards = new List<CardData>();
        List<int> remainingTimes = new List<int>();
        foreach (KeyValuePair<string, CardData> p in myCards.Cards)
        {
            if (p.Value.isEvolving && !all_cards.Contains(p.Value))
            {
                all_cards.Add(p.Value);
            }
        }
        for (int i = 0; i < all_cards.Count; i++)
        {
            remainingTimes.Add(EvolutionManager.GetRemainingTime(all_cards[i], this));
        }

        if (remainingTimes.Count > 0)
        {
            int closestTime = remainingTimes[0];
            int closestCard = 0;
            // Scanning from index 0 repeats the first comparison harmlessly. The strict less-than
            // keeps the first card among equal times.
            for (int j = 0; j < remainingTimes.Count; j++)
            {
                if (remainingTimes[j] < closestTime)
                {
                    closestTime = remainingTimes[j];
                    closestCard = j;
                }
            }
            return all_cards[closestCard];
        }
        return null;
    }

    /// <summary>
    /// Seconds left in a 24-hour (86400-second) window from dailyReceivedDate. For a reward taken
    /// 3600 seconds ago it returns 82800. The result is negative once more than a day has passed.
    /// </summary>
    public int RemainingDailyRewardTime()
    {
        DateTime currentTime = ServerData.Instance.GetCurrentServerTime();
        TimeSpan remainingTime = currentTime.Subtract(dailyReceivedDate);
        int totalTimeLapsed = (int)remainingTime.TotalSeconds;
        return 86400 - totalTimeLapsed;
    }

    /// <summary>
    /// Saves a facebookInvites row linking this player to an invitee. The row is not saved if that
    /// invitee is already in fbInvites or the player has no Facebook id.
    /// </summary>
    public void SaveToFacebookInvites(string inviteeID)
    {
        ParseObject facebookObj = new ParseObject("facebookInvites");
        bool save = true;
        if(fbInvites.Contains(inviteeID))
            save = false;
        if (string.IsNullOrEmpty(fb_id))
            save = false;

        if (save)
        {
            // The inviter is stored as the playerRecord object itself, so a record must be bound
            // for the pointer to refer to this player.
            facebookObj["inviter"] = playerRecord;
            facebookObj["inviterFacebookID"] = fb_id;
            facebookObj["inviteeFacebookID"] = inviteeID;
            facebookObj["goldClaimed"] = false;

            // The invitee is added to fbInvites only when the save task finishes, so calls made
            // before then are not blocked by the check above.
            facebookObj.SaveAsync().ContinueWith(t =>
            {
                if (!fbInvites.Contains(inviteeID))
                    fbInvites.Add(inviteeID);
            });
        }
    }

    /// <summary>
    /// Returns 1 (mid-season check) or 2 (end-of-season check) when every location in the checked
    /// episodes has a quest entry with at least numRewards rewards. Otherwise it returns 0. Only
    /// the first sub-location of each location is examined. seasonIdx must be a key of seasonsDict.
    /// </summary>
    public int isSeasonRewardsComplete(ServerData srvr, int seasonIdx, int numRewards, bool checkMidSeason)
    {
        SeasonMeta seasonMeta = srvr.seasonsDict[seasonIdx];
        List<EpisodeMeta> episodeMetaList = seasonMeta.myEpisodes;
        string questMapLocationObjKey;
        List<LocationMeta> episodeLocationList;
        PlayerQuestData playerQuestData;

        // The coming-soon count is read from the season's first episode, first location and first
        // sub-location. All three must exist.
        int numComingSoonSlots = episodeMetaList[0].locationsList[0].subLocations[0].numComingSoonSlots;
        int numRewardMonsters;
        int completeResult;
        if (checkMidSeason) {
            completeResult = 1;
            numRewardMonsters = Values.questEpisodeLockIdx1 + 1;
        } else {
            //end of season
            completeResult = 2;
            // At the end of the season, the count adds coming-soon slots to the real episodes.
            // When that count is above zero, the loop reaches an index past the episode list and
            // returns 0 there.
            numRewardMonsters = episodeMetaList.Count + numComingSoonSlots;
        }

        LocationMeta locationMetaItr;
        for (int i = 0; i < numRewardMonsters; i++)
        {
            // Any index beyond the real episodes ends the check with 0.
            if (i >= episodeMetaList.Count)
                return 0;
            episodeLocationList = episodeMetaList[i].locationsList;
            for (int j = 0; j < episodeLocationList.Count; j++) {
                locationMetaItr = episodeLocationList[j];
                questMapLocationObjKey = locationMetaItr.subLocations[0].questMapObjectId;
                if (questsDict.ContainsKey(questMapLocationObjKey))
                {
                    playerQuestData = questsDict[questMapLocationObjKey];
                    if (playerQuestData.rewardsArray.Count < numRewards)
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        return completeResult;
    }
    
    /// <summary>
    /// Returns the 1-based number of the first episode that has a location with no quest entry or
    /// no rewards yet. When every location has rewards, it returns the episode count. For example,
    /// if episode 1 is done and episode 2 has an unrewarded location, it returns 2.
    /// </summary>
    public int GetHighestEpisode(ServerData srvr, int seasonIdx)
    {
        SeasonMeta seasonMeta = srvr.seasonsDict[seasonIdx];
        List<EpisodeMeta> episodeMetaList = seasonMeta.myEpisodes;
        LocationMeta locationMetaItr;
        string questMapLocationObjKey;
        List<LocationMeta> episodeLocationList;
        PlayerQuestData playerQuestData;

        for (int i = 0; i < episodeMetaList.Count; i++)
        {
            episodeLocationList = episodeMetaList[i].locationsList;
            for (int j = 0; j < episodeLocationList.Count; j++) {
                locationMetaItr = episodeLocationList[j];
                // As in isSeasonRewardsComplete, a location is judged only by its first
                // sub-location's quest map.
                questMapLocationObjKey = locationMetaItr.subLocations[0].questMapObjectId;
                if (questsDict.ContainsKey(questMapLocationObjKey))
                {
                    playerQuestData = questsDict[questMapLocationObjKey];
                    if (playerQuestData.rewardsArray.Count == 0)
                    {
                        return i + 1;
                    }
                }
                else
                {
                    //if data isnt in dictionary
                    return i + 1;
                }
            }
        }
        return episodeMetaList.Count;
    }

    /// <summary>
    /// Walks downward from the number of non-event seasons to 2 and returns the first season whose
    /// unlock level the player has reached. Otherwise it returns 1. With 5 seasons and an offset of
    /// 1, it checks 4, then 3, then 2, so season 1 needs no level.
    /// </summary>
    public int GetHighestSeasonUnlocked()
    {
        ServerData serverData = ServerData.Instance;
        int offsetCount = serverData.seasonsDict.Count - serverData.eventSeasonCountOffset;
        for (int i = offsetCount; i >= 2; i--)
		{
			int seasonUnlockLevel = Util.getSeasonLevelUnlockValue(i);
			if (level >= seasonUnlockLevel)
				return i;
		}
		return 1;
    }

    /// <summary>
    /// Builds one entry per unlocked season, seasons 1 through highestSeasonUnlocked in order.
    /// saveFieldsToServerObject stores it as highestEpisodes.
    /// </summary>
    public List<int> GetHighestEpisodesUnlocked()
    {
        List<int> episodesUnlocked = new List<int>();
        // Reading the property once keeps the loop bound fixed and avoids recomputing it each
        // iteration.
        int highestSeasonUnlocked = this.highestSeasonUnlocked;
        for (int i = 0; i < highestSeasonUnlocked; i++)
        {
            episodesUnlocked.Add(GetHighestEpisode(ServerData.Instance, i+1));
        }
        return episodesUnlocked;
    }

    /// <summary>
    /// Adds point to the progress of the first quest of the given type and does not save. If no
    /// quest has that type, nothing changes. dailyQuestProgress must be at least as long as
    /// dailyQuestMeta for the matched index.
    /// </summary>
    public void CheckAndUpdateDailyQuest(int type, int point = 1)
    {
        int index = -1;
        for (int i = 0; i < dailyQuestMeta.Count; i++)
        {
    
            if (dailyQuestMeta[i].questType == type)
            {
                Debug.Log("Found Quest Type: " + dailyQuestMeta[i].questType + " at " + i);
                index = i;
                break;
            }
        }
        if (index >= 0)
        {
            Debug.Log("Increase progress count before " + dailyQuestProgress[index]);
            dailyQuestProgress[index] = dailyQuestProgress[index] + point;
            Debug.Log("Increase progress count " + dailyQuestProgress[index]);
        }
    }

    /// <summary>
    /// Holds the progress of the quest last removed by RemoveDailyQuest, so that AddNewQuest can
    /// carry it over.
    /// </summary>
    public int previousQuestProgress = 0;
    /// <summary>
    /// Marks the quest done, removes it from all three parallel lists and returns its former index.
    /// daily.objectId must be in dailyQuests; otherwise IndexOf gives -1 and RemoveAt throws.
    /// </summary>
    public int RemoveDailyQuest(DailyQuestsMeta daily)
    {
        previousQuestProgress = 0;
        dailyQuestsDone.Add(daily.objectId);

        int index = dailyQuests.IndexOf(daily.objectId);
        dailyQuests.Remove(daily.objectId);
        dailyQuestMeta.RemoveAt(index);
        // Progress is read before its element is removed, since the removal shifts later entries
        // down.
        previousQuestProgress = dailyQuestProgress[index];
        dailyQuestProgress.RemoveAt(index);
        return index;
    }

    /// <summary>
    /// Inserts the replacement at the index RemoveDailyQuest returned, keeping the three lists
    /// aligned. Progress carries over only when the new quest has the same type, so this must
    /// follow RemoveDailyQuest.
    /// </summary>
    public void AddNewQuest(DailyQuestsMeta daily, int index, int previousQuestType)
    {
        dailyQuests.Insert(index, daily.objectId);
        dailyQuestMeta.Insert(index, daily);
        int progress = 0;
        if (daily.questType == previousQuestType)
        {
            progress = previousQuestProgress;
        }
        dailyQuestProgress.Insert(index, progress);
    }

    /// <summary>
    /// Replaces each list with a new empty one rather than clearing it, so any other holder of the
    /// old lists keeps the old contents.
    /// </summary>
    public void ClearDailyQuests()
    {
        dailyQuests = new List<string>();
        dailyQuestProgress = new List<int>();
        dailyQuestMeta = new List<DailyQuestsMeta>();
        dailyQuestsDone = new List<string>();
    }

    /// <summary>
    /// Season indexes below 1 are priced as season 1. The product of the two Values constants and
    /// the index is truncated to int, so the cost grows linearly with the season.
    /// </summary>
    public int getSeasonResetCost(int seasonIdx)
    {
        int calculatedSeasonIdx = seasonIdx;
        if (calculatedSeasonIdx < 1)
            calculatedSeasonIdx = 1;
        return (int)(Values.seasonResetCost * Values.seasonResetMultiple * calculatedSeasonIdx);
    }

    /// <summary>
    /// Sends the player id, season and computed cost to the resetSeason cloud function. The
    /// continuation only stores the outcome and the callback and raises checkResetSeasonResults.
    /// The handling, which touches Unity objects, is done in processResetSeasonResults.
    /// </summary>
    public void resetSeason(int seasonIdx, Action<string, bool, bool> onComplete)
    {
        int resetCost = getSeasonResetCost(seasonIdx);
        System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();
        parameters.Add("playerObjectId", playerObjectId);
        parameters.Add("seasonIdx", seasonIdx);
        parameters.Add("cost", resetCost);
        ServerData.Instance.addCloudGlobalParameters(parameters);
        // Both branches set the flag only after the result or error and the action are stored, so
        // a reader that sees the flag also sees them.
        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("resetSeason", parameters).ContinueWith(t =>
        {
            if(sUtil.isNotParseError(t))
            {
                resetSeasonsResults = t.Result;
                this.resetSeasonAction = onComplete;
                checkResetSeasonResults = true;
            }
            else
            {
                // A Parse error is reported to the player with this fixed message, whatever the
                // cause.
                resetSeasonError = "Network error. Please try again or contact us through the Settings screen.";
                this.resetSeasonAction = onComplete;
                checkResetSeasonResults = true;
            }
        });
    }

    /// <summary>
    /// Results, error and callback are handed from the resetSeason continuation to
    /// processResetSeasonResults through these fields.
    /// </summary>
    private IDictionary<string, object> resetSeasonsResults;
    private string resetSeasonError;
    /// <summary>
    /// Raised when a reset result or error is waiting. processResetSeasonResults does not lower it.
    /// </summary>
    public bool checkResetSeasonResults = false;
    public Action<string, bool, bool> resetSeasonAction;

    /// <summary>
    /// Delivers a stored reset outcome to the saved action. The error message is cleared after use
    /// so it is reported once. A reply with "values" updates gold, the top bar and the returned
    /// quest records. Any other reply passes its "result" text and opens the gold store.
    /// </summary>
    public void processResetSeasonResults()
    {
        // The action's flags are (success, handled). An error reports false and true.
        if (resetSeasonError != null)
        {
            string error = resetSeasonError;
            resetSeasonError = null;
            resetSeasonAction(error, false, true);
            return;
        }
        TopBar_Canvas baseCanvas = null;
        if(GameObject.Find("TopBar_Canvas"))
        {
            baseCanvas = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
        }
        // The presence of "values" marks success. A reply without it must carry "result", which is
        // passed on with both flags false.
        if(resetSeasonsResults.ContainsKey("values"))
        {
            // The server's gold total replaces the local value directly.
            int.TryParse(resetSeasonsResults["gold"].ToString(), out gold);
            if(baseCanvas != null)
            {
                baseCanvas.ChangeGold();
            }
            // Only quests already in questsDict are reloaded from the returned records. Any others
            // are ignored.
            IList playerQuestData = (IList)resetSeasonsResults["values"];
            for(int i = 0; i < playerQuestData.Count; i++)
            {
                var questRecord = playerQuestData[i] as ParseObject;
                string questId = questRecord.Get<ParseObject>("questId").ObjectId;
                Debug.Log(questId);
                if(questsDict.ContainsKey(questId))
                {
                    PlayerQuestData quest = questsDict[questId];
                    quest.loadFromServerObject(questRecord);
                }
            }
            resetSeasonAction("Season Reset Complete.", true, true);
        }
        else
        {
            resetSeasonAction(resetSeasonsResults["result"].ToString(), false, false);
            //go to buy gold store
            if(baseCanvas != null)
            {
                // The store tab is set before the message loads, so the gold section is the one
                // selected.
                Values.currStoreTab = (int)Values.storeItemType.gold;
                baseCanvas.LoadStoreMessage(storePackType.gold, 1);
            }
        }
    }

    /// <summary>
    /// Asks the DeleteCards cloud function to delete the given ids and reports the ObjectIds the
    /// server returns as deleted. The callback runs on the task continuation and may be null.
    /// </summary>
    public void DeleteCards(List<string> cardIds, Action<bool, List<string> > callback)
    {
        var parameters = new Dictionary<string, object>();
        parameters.Add("cardIds", cardIds);
        ServerData.Instance.addCloudGlobalParameters(parameters);
        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("DeleteCards", parameters).ContinueWith(t =>
            {
                List<string> deletedCardIds = new List<string>();
                if(sUtil.isNotParseError(t))
                {
                    IDictionary<string, object> result = t.Result;
                    
                    if(result.ContainsKey("result"))
                    {
                        Debug.Log(result["result"]);
                    }
                    
                    // A successful reply must contain "values" as a list of ParseObjects, or the
                    // cast or lookup throws.
                    IList deletedCards = (IList)result["values"];

                    foreach(var resCard in deletedCards)
                    {
                        deletedCardIds.Add(((ParseObject)resCard).ObjectId);
                    }

                    if(callback != null)
                        callback(true, deletedCardIds);
                }
                else
                {
                    // On failure the callback gets false and an empty list.
                    if(callback != null)
                        callback(false, deletedCardIds);
                }
            });
    }

    #endregion
}
