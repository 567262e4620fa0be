/*
 * Game-wide settings and lookup tables live here as static fields on a MonoBehaviour, so any
 * script reads them as Values.x without an instance. Some fields have fixed defaults; others start
 * at null, 0 or false and must be filled by other code before use. Integer id groups (card types,
 * abilities, scenes, notifications, daily quests) sit beside arrays or dictionaries that turn an
 * id into a name. A few static helpers read the shared ServerData.Instance player.
 * IsReadyForBattle checks the deck, repairs it in one tutorial state, and shows a message prefab
 * on failure. IsAllowedToSendToAmplitude filters analytics events through arrays that
 * InitAmplitudeEvents must build first.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every member is static, so the class needs no scene instance; deriving from MonoBehaviour lets
/// the static helpers call Instantiate directly. The c_ card type constants are compile-time
/// consts, and IsReadyForBattle counts c_character, c_charCreature and c_charMinions all as
/// character cards.
/// </summary>
public class Values : MonoBehaviour {

	//card type list
	public const int 
	c_character = 1,
	c_abilities = 2,
	c_artifacts = 3,
	
	c_charCreature = 4,
	c_charMinions = 5;


	public static List<string> tweetImages = new List<string>();



	//server names
	public static string 
	parseDevAppID		 = "YOUR_PARSE_DEV_APP_ID",
	parseDevDotNetKey	 = "YOUR_PARSE_DEV_DOTNET_KEY",

	parseProdAppID = "YOUR_PARSE_PROD_APP_ID",
	parseProdDotNetKey = "YOUR_PARSE_PROD_DOTNET_KEY",

	parseDevTutPlayerID = "N7CgXVgvD3",
	parseProdTutPlayerID = "ZmPwH2H2YY",

	parseProdVIvesPlayerID = "kbqNSQakBp",
	parseDevVIvesPlayerID = "bxs7ttlGKB",

	parseDevVIvesAvatarID = "HD7x1CJIyL",
	parseProdVIvesAvatarID = "pZyHYBGyXk",

	parseDevBackUpAvatarID = "unR2cTtQCm",
	parseProdBackUpAvatarID = "DNnRmKzQbD",	


	fendetecUDID			 = "YOUR_DEVICE_UDID",


	tutorialPlayerID,
	vIvesPlayerID,
	backUpAvatarID;
	
	public static bool
	playMainTitleOnce	 = false;
	
	//variables
	public static int
	questEpisodeLockIdx1 = 9,
	questEpisodeLockIdx2 = 100,
	questWinSilver		 = 50,
	questWinGold		 = 1,
	questPVPXP			 = 6,
	questMatchingXP		 = 3,
	questMatch3XP		 = 4,
	questMaxRewards		 = 3,
	seasonUnlockLevelOffset = 3,
	seasonExpiredOffset = 0,
	totalImageLoaded	 = 0;

	//all ability names
	public static List<string> abilityNames = new List<string>();
	public static List<string> abilityDescribed = new List<string>();
	/// <summary>
	/// The array holds 15 entries, with an empty string at slot 0, so each position lines up with
	/// an a_ id below; for example a_freeze = 9 sits at "Snowflake" and a_removeCard = 14 at
	/// "abRemoveCard".
	/// </summary>
	public static string[] abilitiesSymbols = new string[] { "", "attack_plus", "heart_plus", "bloodDrop", "skullFinal", "SnowflakeAll", "crown", "bloodDropAll", 
		"heart_plusAll", "Snowflake", "fireBallAll", "switchsymbol", "fireBall", "poisonBottleSmall", "abRemoveCard"};

	/// <summary>
	/// Ability ids run from 1 to 14, and totalAbilities is 15 because it also counts the unused
	/// slot 0. Adding an ability means adding an id and a matching abilitiesSymbols entry, and
	/// raising totalAbilities.
	/// </summary>
	public static int
	a_addAttack = 1,
	a_addHealth = 2,
	a_blood_decreaseAttack = 3,
	a_death = 4,
	a_freezeAll = 5,
	a_attackBoss = 6,
	a_bloodAll_decreaseAttack = 7,
	a_healthAll = 8,
	a_freeze = 9,
	a_fireAll_decreaseHealth = 10,
	a_changeSymbol = 11,
	a_fire_decreasehealth = 12,
	a_poison = 13,
	a_removeCard = 14,

	totalAbilities = 15;

	// player upgrade variables
	public static int
	Match3MaxDifficulty	 = 22;
	public static bool
	isBattlePVP			 = false;
	public static int
	bp_pvpCost			 = 1,
	bp_refillCost		 = 10,
	energy_refillCost	 = 10,	
	currStoreTab		 = 0;

	//store tabs (Store_Canvas.tabButtons)
	public enum storeItemType{cardPacks, gold, silver};
	
	// count down
	public static int
	bpTimer				 = 15 * 60,
	energyTimer			 = 10 * 60,
	enhanceTimer		 = 0;
	
	// evolve purchace
	public static int
	evolveCost			 = 500,
	speedUpCost			 = 50,
	enhanceCost			 = 100;

	
	// evolve rates	
	public static float
	charEvolveRate		 = 0.3f,
	abilitiesEvolveRate	 = 0.5f,
	artifactEvolveRate	 = 0.5f;

	public static int
	maximumPvPRecentShown = 20;



	//main menu
	public static int
	maximumInventory	 = 55,
	additionalSlot		 = 5,
	slotCost			 = 100;

	//evolve page rarity calculations
	public static int
	rarityCommon = 10,
	rarityUncommon = 20,
	rarityRare = 30,
	rarityLegendary = 40;

	/// <summary>
	/// Only cardType, rarityType and symbolType start as empty dictionaries; the others here and in
	/// the store group stay null until assigned, so reading them earlier throws a
	/// NullReferenceException.
	/// </summary>
	public static Dictionary<int, string> 
	abilityType,
	cardType			 = new Dictionary<int, string>(),
	rarityType			 = new Dictionary<int, string>(),
	symbolType			 = new Dictionary<int, string>(),
	gameType,
	collectionType,
	abilityDesc,
	matchingDeckLayout;

	//store
	public static Dictionary<int, string> 
	storeType,
	platformType,
	priceType,
	notificationType;


	//notification variables
	public static float 
	evolveCostModifier;

	public static int 
	enhanceCostDelta;

	public static float
	refreshTimer;

	//daily rewards
	public static int 
	dailyGold,
	dailySilver;

	public static float
	dailyRate;

	//daily rewards
	public static int 
	dailyGoldiOS,
	dailySilveriOS;
	
	public static float
	dailyRateiOS;

	// card stealing variables
	// gold & silver
	// difference in range of -> -10 1850 means either -10,+10 / 1850+-185
	public static int 
	cardStealingLowerRange, 
	cardStealingUpperRange;
	
	public static float
	cardStealingRangeModifier;
	
	// bp
	public static int
	cardStealingBPCost;
	
	
	/// <summary>
	/// Starts null, unlike the two lists after it, which start empty and can be read or appended to
	/// at once.
	/// </summary>
	public static Dictionary<int, LeveledUpIncentiveMeta> levelUpIncentives;
	public static List<string> seasonRewards = new List<string>();
	public static List<int> dailyRewardCardDays = new List<int>();
	
	public static int 
	maximumAllowedInventory;

	public static int
	bonusTimeGoldCost = 15;

	/// <summary>
	/// Null until assigned elsewhere; it maps string keys to URIs.
	/// </summary>
	public static Dictionary<string, System.Uri>
	hiddenObjBGList;

	public static string
	forceUpgradeAndroidURL,
	forceUpgradeiOSURL,
	ach_bossbattle,
	ach_attack5times,
	ach_fivequest,
	messageOfTheDay;
		
	public static bool
	canShowMessage,
	amplitudeOn,
	flurryOn,
	
	pushAndroid_on;
	
	/// <summary>
	/// The refill costs and force-upgrade versions default to 0 until set. The lU_ values are fixed
	/// ids from 0 to 6; they must stay distinct because they name level-up states.
	/// </summary>
	public static int 
	amplitudeLevel,

	forceUpgradeVersioniOS,
	forceUpgradeVersionAndroid,
	
	commonSilverRefillCost,
	uncomSilverRefillCost,
	rareSilverRefillCost,
	legendSilverRefillCost,
	
	commonGoldRefillCost,
	uncomGoldRefillCost,
	rareGoldRefillCost,
	legendGoldRefillCost,

	lU_gold = 0,
	lU_newCollection = 1,
	lU_evolve = 2,
	lU_enhance = 3,

	// new season state info
	lU_newSeason = 4,
	seasonResetCost = 100,
	lU_seasonReward = 5,
	lU_seasonMiddleReward = 6;

	/// <summary>
	/// A float multiplier with a neutral default of 1.0.
	/// </summary>
	public static float
	seasonResetMultiple = 1.0f;

	
	public static string
	notificationProfile,

	powerUpPurchasePackId,

	twitterImageMessage,
	twitterDownloadLink,
	twitterPvPMessage,
	rateMessage,
	
	goldTweetMessage,
	tournamentRulesPage;
	
	/// <summary>
	/// Notification ids run from 1 to 21 without gaps. The fields listed after n_newFriend have no
	/// initializer, so they read 0 until assigned; IsReadyForBattle reads
	/// minimumCardAllowedInBattle and minimumCharCard as its thresholds.
	/// </summary>
	public static int 

	n_PVPBattle					= 1,
	n_stolenCard				= 2,
	n_evolvedCard				= 3,
	n_enhancedCard				= 4,
	n_collection				= 5,
	n_nextQuest					= 6,
	n_customerServiceMessage	= 7,
	n_userMessage				= 8,
	n_clanMessage				= 9,
	n_tournament				= 10,
	n_playerProgression			= 11,
	n_artifactsUsage			= 12,
	n_bpAndEnergyShortage		= 13,
	n_dailyReward				= 14,
	n_inventoryExceed			= 15,
	n_BotBattle					= 16,
	n_facebookReferral			= 17,
	n_seasonUnlock				= 18,
	n_lockExpired				= 19,
	n_potionUsage				= 20,
	n_newFriend					= 21,

	shieldLengthHours,

	minimumCardAllowedInBattle,
	minimumCharCard,

	totalFeaturedCards,

	twitterGold,
	facebookGold,

	goldTweetTimer,

	upperLimitRateLevel,
	rateLevel;

	public static int
	ln_evolve					= 1,
	ln_bloodpoint				= 2,
	ln_energy					= 3,
	ln_dailyReward				= 4;

	/// <summary>
	/// Each title and message pair here is fixed text, while the ln_ ids above are plain integers
	/// from 1 to 4.
	/// </summary>
	public static string
	ln_bpTitle					= "Blood points are full",
	ln_bpMessage				= "Lets create some chaos",
	ln_energyTitle				= "Energy is full",
	ln_energyMessage			= "Lets continue to explore";
	
	/// <summary>
	/// rateAllowedIOS and rateAllowedAndroid default to false like the explicitly initialized flags
	/// after them.
	/// </summary>
	public static bool
	rateAllowedIOS,
	rateAllowedAndroid,
	

	shieldsActive				= false,
	shieldsProd_Active			= false,

	enableFacebookInvite 		= false,
	enableMotD					= false,
	notificationOn				= false;

	public static bool
	pvp_historyRefresh			= false,
	tourRecentRefresh			= false;

	public static string
	globalInitialMessage,
	season1InitialMessage,
	season2InitialMessage;

	public static int
	season2UnlockLevel			= 5;

	/// <summary>
	/// Channel names are fixed strings; only the initial messages above them are left null.
	/// </summary>
	public static string
	globalChannel				= "Global",
	season1Channel				= "Season1",
	season2Channel				= "Season2";

	public static string[] 
	gameTypes					= new string[]{"Match 3", "Hidden Object", "Deck Battle"};

	public static int
	chatLimit					= 30;

	public static int
	maxStage					= 5,
	maxLevelPerStage			= 10,
	levelUpGoldReward			= 0,
	lockAmount					= 432000;

	public static int
	levelUnlockEvolve,
	levelUnlockEnhance,
	levelUnlockFuse;

	public static string
	newsColorHigh				= "#C70000ff";

	//main title music
	public enum musicNames{mainTitle, newMusic, youwin, youlose};
	/// <summary>
	/// Nine character names; the order matters to any code that indexes into the array.
	/// </summary>
	public static string[] charCardNames = new string[] { "ethan", "victor", "dorian", "malcom", "vanessa", "caliban", "lyel", "madam", "bronna"};

	//symbol name
	public static string[] symbolNames = new string[]{"onk", "spider", "snake", "allseeing", "bug", "cross", "eye", "scorp"};

	//match3 power ups
	public static string[] match3ElitePowerUp = new string[]{"Heal", "Damage", "Wildcard"};
	public static string[] match3CommonPowerUp = new string[]{"Shuffle", "Hammer", "Bomb", "Switch"};

	//memoru match powerup
	public static string[] memoryCommonPowerUp = new string[]{"Hints", "ExtraLife"};
	public static string[] memoryElitePowerUp = new string[]{"Reveal", "Match"};

	//mini game names
	public enum miniGameType{match3, memoryMatch};

	/// <summary>
	/// Both AudioSource references start null and are shared by every reader until some script
	/// assigns them.
	/// </summary>
	public static AudioSource music = null, sound = null;

	// questions
	public static int 
	gt_match3				= 1,
	gt_matching				= 2,
	gt_pveBattle			= 3,
	gt_pvpBattle			= 4;
	
	//scene names
	public static string[] scenes = new string[]{"Match3", "HiddenObject", "Battle", "Quests", "MainMenu", "EpisodeSelection", "DeckBuilder", "Debug", "PVPMenu",
													"CardCollections", "EvolveScreen", "LeaderBoards", "WheelOfFortune", "EnhanceScreen", "ChooseAvatar"
												, "TestScreen", "HomeScreen", "Store", "TourMenu"};
	/// <summary>
	/// Each scn_ value is a position in the scenes array, so the two must change together; for
	/// example scenes[scn_deckBuilder] is scenes[6], which is "DeckBuilder", the scene
	/// IsReadyForBattle sends the player to.
	/// </summary>
	public static int
		scn_match3				= 0,
		scn_hiddenObj			= 1,
		scn_battle				= 2,
		scn_quests				= 3,
		scn_mainMenu			= 4,
		scn_epiSelection		= 5,
		scn_deckBuilder			= 6,
		scn_debug				= 7,
		scn_pvpMenu				= 8,
		scn_cardCollection		= 9,
		scn_evolveScreen		= 10,
		scn_leaderboardScreen	= 11,
		scn_wheelOfFortune		= 12,
		scn_enhanceScreen		= 13,
		scn_chooseAvatar		= 14,
		scn_testScreen			= 15,
		scn_homeScreen			= 16,
		scn_storeScreen			= 17,
		scn_tournament			= 18;
	
	//colors
	public static Color
		color_Victory		= new Color(0.74f, 0.74f, 0.74f, 1f),
		color_Fail			= new Color(0.66f, 0.05f, 0.05f, 1f),
		color_Inactive		= new Color(0.42f, 0.42f, 0.42f, 1f),
		color_Blood			= new Color(0.76f, 0.17f, 0.02f, 1f);

	public static string
		internetErrorObjName		= "internetError";	

	// analytics names
	public static string
	al_match3TutReplay	= "Match3 Tutorial Replay",

	al_purGoldCardPack	= "Purchase Gold Card Pack",
	al_purSilverCardPack	= "Purchase Silver Card Pack",
	al_evolve				= "Evolve",
	al_enhance				= "Enhance",
	al_inAppPurchase			= "In App Purchase Started",
	al_inAppPurchaseCompleted			= "In App Purchase Completed",
	al_purGoldSpinner		= "Purchase Gold Spinner",
	al_speedUpEvolve		= "Speed Up Evolve",
	al_refillBlood			= "Refill Blood",
	al_refillEnergy			= "Refill Energy",
	al_cardIntoDeck			= "Move Card To Deck",
	al_battle				= "Battle",
	al_stealBattle			= "Steal Battle",
	al_collectionCompleted	= "Collection Completed",
	al_collectionRewardClaimed	= "Collection Reward Claimed",
	al_eventParticipation	= "Event Participation",
	al_purGoldPowerUp		= "Purchase Gold PowerUp",
	al_purSilverPowerUp		= "Purchase Silver PowerUp",
	al_usedPowerUp			= "Used PowerUp",
	al_avatarInitial		= "Avatar Initial",
	al_purLock				= "Purchase Lock",
	al_usedLock				= "Used Lock",
	al_powerUpUsed_Shuffle	= "Shuffle PowerUp Used",
	al_powerUpUsed_Hammer	= "Hammer PowerUp Used",
	al_powerUpUsed_Bomb		= "Bomb PowerUp Used",
	al_powerUpUsed_Switch	= "Switch PowerUp Used",
	al_powerUpUsed_Heal		= "Heal PowerUp Used",
	al_powerUpUsed_Damage	= "Damage PowerUp Used",
	al_powerUpUsed_50		= "50/50 PowerUp Used",
	al_powerUpUsed_ExtraLife = "ExtraLife PowerUp Used",
	al_powerUpUsed_Reveal	= "Reveal PowerUp Used",
	al_powerUpUsed_Match	= "Match PowerUp Used",
	al_inGamePowerUpPurCancel = "Cancel In-game PowerUp Purchase",
	al_removeCardFromDeck	= "Remove Card From Deck",
	al_sellACard			= "Sell A Card",
	al_quest				= "Quest Event",
	al_abilityCard			= "Abilties Used In Battle",
	al_refill				= "Refill",
	al_dailyRewardClaim		= "Claim Daily Reward",
	al_tutorialEvent		= "Tutorial Event",
	al_goldEarned			= "Gold Earned",
	al_goldSpent			= "Gold Spent",
	al_silverEarned			= "Silver Earned",
	al_silverSpent			= "Silver Spent",
	al_twitterEvent			= "Twitter Event",
	al_facebookShare		= "Facebook Share",
	al_battleTutorial		= "Battle Replay Tutorial",
	al_levelUp				= "Level Up",
	al_dailyQuestClaim		= "Daily Quest Claim",
	al_AIbattleOn			= "AIBattleOn",
	al_expandInventory		= "Expand Inventory";


	//achievements
	public static string 
		ach_chooseAvatar		= "grimm_chooseavatar",
		ach_chooseAvatarAndroid	= "CgkIk4yUrsoLEAIQAQ",
		ach_tutorial			= "grimm_tutorial",
		ach_tutorialAndroid		= "CgkIk4yUrsoLEAIQCQ",
		ach_match3				= "grimm_winmatch3",
		ach_match3Android		= "CgkIk4yUrsoLEAIQCg",
		ach_memory				= "grimm_winhidden",
		ach_memoryAndroid		= "CgkIk4yUrsoLEAIQCw",
		ach_bossbattleAndroid	= "CgkIvP_Fn6oTEAIQBw",
		ach_attackplayer		= "grimm_attackplayer",
		ach_attackplayerAndroid	= "CgkIk4yUrsoLEAIQDA",
		ach_powerup				= "grimm_powerup",
		ach_powerupAndroid		= "CgkIk4yUrsoLEAIQDg",
		ach_newepisode			= "grimm_newepisode",
		ach_newepisodeAndroid	= "CgkIk4yUrsoLEAIQDw",
		ach_evolve				= "grimm_evolve",
		ach_evolveAndroid		= "CgkIk4yUrsoLEAIQEA",
		ach_enhance				= "grimm_enhance",
		ach_enhanceAndroid		= "CgkIk4yUrsoLEAIQEQ",
		ach_attack5timesAndroid	= "CgkIvP_Fn6oTEAIQDA",
		ach_onecollection		= "grimm_onecollection",
		ach_onecollectionAndroid= "CgkIk4yUrsoLEAIQEw",
		ach_threecollections	= "grimm_tencollections",
		ach_threecollectionsAndroid	= "CgkIk4yUrsoLEAIQFA",
		ach_fiveQuestAndroid	= "CgkIvP_Fn6oTEAIQDw",
		ach_spinner				= "grimm_spinner",
		ach_spinnerAndroid		= "CgkIk4yUrsoLEAIQFw",
		ach_level5				= "grimm_level5",
		ach_level5Android		= "CgkIk4yUrsoLEAIQGA",
		ach_level10				= "grimm_level10",
		ach_level10Android		= "CgkIk4yUrsoLEAIQGQ",
		ach_level20				= "grimm_level20",
		ach_level20Android		= "CgkIk4yUrsoLEAIQGg",
		ach_win100Match3		= "grimm_playmatch3",
		ach_win100Match3Android	= "CgkIk4yUrsoLEAIQAw",
		ach_win100HO			= "grimm_hidden",
		ach_win100HOAndroid		= "CgkIk4yUrsoLEAIQAg",
		ach_win100CardBattle	= "grimm_playbattle",
		ach_win100CardBattleAndroid	= "CgkIk4yUrsoLEAIQBA",
		ach_win10CardBattle		= "grimm_win10battles",
		ach_win10CardBattleAndroid	= "CgkIk4yUrsoLEAIQEg",
		ach_use10HintHO			= "grimm_hints",
		ach_use10HintHOAndroid	= "CgkIk4yUrsoLEAIQBQ";

	//leaderboards
	public static string
		lboard_totalwin = "grimmLeaderboard",
		
		lboard_totalwinAndroid	= "CgkIk4yUrsoLEAIQBg";

	//Management names
	public static string
		disableGPGS = "DisableGPGS";


	public static string
		match3Count			= "Match3Count",
		mmCount				= "MemoryMatchingCount",
		hOCount				= "HiddenGameCount",
		cardBattleCount		= "CardBattleCount",
		avatarCount			= "AvatarCount",
		powerUpCount		= "PowerUpCount",
		evolveCount			= "EvolveCount",
		enhanceCount		= "EnhanceCount",
		spinnerCount		= "SpinnerCount",
		hintCount			= "HintCount";	

	//New Edition Flags
	public static int
		f_store			= 1,
		f_url			= 2,
		f_quest			= 3,
		f_collection	= 4,
		f_tournament	= 5,
		f_event			= 6,
		f_cardDetail	= 7,
		f_specialStore	= 8;

	/// <summary>
	/// In both the platform and VIP flag groups, 0 means the entry applies to either kind and 1 or
	/// 2 narrows it.
	/// </summary>
	public static int 
		fplat_both		= 0,
		fplat_android	= 1,
		fplat_iOS		= 2;

	public static int 
		fvip_both		= 0,
		fvip_paidUser	= 1,
		fvip_unPaidUser	= 2;

	/// <summary>
	/// Reports whether startup loading can be treated as finished, reading two flags on
	/// ServerData.Instance.
	/// </summary>
	public static bool serverInitComplete()
	{
		// The loop body returns on its first pass, so this acts as a single test. The result is
		// false only while data is still loading and the device is online; with no connection it
		// returns true even if startup data never loaded.
		while (!ServerData.Instance.allStartupDataLoaded && ServerData.Instance.internetConnected)
			return false;
		
		return true;
	}
	/// <summary>
	/// Decides whether the local player's deck may enter battle and returns that as a bool. Checks
	/// run in order (deck size, then character count, then avatar), and each later check runs only
	/// while ready is still true. On failure it spawns one message explaining the first problem
	/// found.
	/// </summary>
	public static bool IsReadyForBattle()
	{
		bool ready = true;
		bool deckShort = false;
		bool charShort = false;
		bool avatarShort = false;
		int charCount = 0;

		PlayerData player = ServerData.Instance.my_player;

		// minimumCardAllowedInBattle is 0 until assigned, and with 0 this check never fails.
		if (player.myDeck.Cards.Count < minimumCardAllowedInBattle)
		{
			ready = false;
			deckShort = true;

			// Only in the t_pvpAttacked tutorial state is a short deck filled automatically
			// instead of rejected.
			if(player.getTutorialState() == player.t_pvpAttacked)
			{
				// For example, a minimum of 10 with 7 cards in the deck gives cardToAdd = 3.
				int cardToAdd = minimumCardAllowedInBattle - player.myDeck.Cards.Count;
				int counter = 0;
				
				// take user own cards
				if(player.myCards.Cards.Count > 0)
				{
					// Iterates over a copied list because the loop removes entries from
					// player.myCards.Cards, and changing a dictionary while enumerating it
					// directly throws InvalidOperationException.
					foreach(KeyValuePair<string, CardData> entry in new List<KeyValuePair<string, CardData>>(player.myCards.Cards))
					{
						CardData itm = entry.Value;

						// Each card is moved from the owned cards into "Deck 1" and saved against
						// the deck, so it ends up in exactly one of the two collections.
						itm.addToDeck("Deck 1");
						player.myCards.Cards.Remove(itm.cardDataObjectId);
						player.myDeck.addCard(itm);
						itm.saveToServerObject(ServerData.Instance.my_player.myDeck);

						// If the player owns fewer cards than cardToAdd, the loop simply ends
						// after moving them all, and the check below covers the rest.
						++counter;

						// exit if we have enough cards in our deck
						if(counter == cardToAdd)
							break;
					}
				}

				// if not enough car
				if(player.myDeck.Cards.Count < minimumCardAllowedInBattle)
				{
					// The shortfall is measured against player.GetCardTotal() rather than the deck
					// count used above.
					int freeCardCount = minimumCardAllowedInBattle - player.GetCardTotal();

					// Candidates are active character card metas with rarity at or below
					// rarityUncommon (20), so common (10) and uncommon (20) qualify. Contains
					// keeps a meta from being added twice.
					List<CardMeta> rndCardMetas = new List<CardMeta>();

					// find a dummy card if user dont have enough cards in hand
					foreach(CardMeta cm in ServerData.Instance.activeCharCardMetas)
					{
						// find a common or uncommon card
						if(cm.rarity <= Values.rarityUncommon && !rndCardMetas.Contains(cm))
							rndCardMetas.Add(cm);
					}

					for(int c = 0; c < freeCardCount; c++)
					{
						// With integers, Random.Range excludes its upper bound, so the index falls
						// between 0 and Count - 1, and the same meta can be picked more than once.
						player.initPlayerCardToDeck(rndCardMetas[Random.Range(0, rndCardMetas.Count)]);
					}
				}

				// set up avatar card if there isnt already
				if(string.IsNullOrEmpty(player.avatarCardID) || player.getAvatar() == null)
				{
					Debug.Log("MY DECK COUNT:" + player.myDeck.Cards);
					
					// The first character-type card met in the deck's dictionary order becomes the
					// avatar; the player is saved once and the loop stops.
					foreach(KeyValuePair<string, CardData> entry in player.myDeck.Cards)
					{
						CardData cd = entry.Value;
						
						if(cd.cardMeta.type == Values.c_character || cd.cardMeta.type == Values.c_charMinions || cd.cardMeta.type == Values.c_charCreature)
						{
							player.avatarCardID = cd.cardDataObjectId;
							player.avatarCardMetaID = cd.cardMetaId;
							
							player.savePlayer();
							
							break;
						}
					}
				}

				// After the repair the state is forced to ready, without recounting the deck.
				ready = true;
				deckShort = false;
			}
		}

		// these next conditions dont apply if request if a tutorial battle
		// notice how this check condition is nested inside a condition
		if (player.getTutorialState() != player.t_pvpAttacked)
		{
			// Character cards are counted only when the deck-size check passed; the same three
			// card types as the avatar search count.
			if (ready)
			{
				foreach(KeyValuePair<string, CardData> entry in ServerData.Instance.my_player.myDeck.Cards)
				{
					CardData cd = entry.Value;
					
					if (cd.cardMeta.type == Values.c_character || cd.cardMeta.type == Values.c_charMinions || cd.cardMeta.type == Values.c_charCreature)
					{
						charCount++;
					}
				}
				
				Debug.Log("CHAR COUNT: " + charCount);
				
				// For example, with minimumCharCard at 3 and two character cards, the battle is
				// refused and charShort selects the message.
				if (charCount < minimumCharCard)
				{
					ready = false;
					charShort = true;
				}
			}
			
			if (ready)
			{
				// The avatar must have both a stored id and a resolvable getAvatar() result.
				if (string.IsNullOrEmpty(player.avatarCardID) || player.getAvatar() == null)
				{
					ready=false;
					avatarShort = true;
				}
			}
		}

		// Because each check sets ready to false and stops the later ones, at most one of the
		// three flags is true, so exactly one message text is chosen.
		if (!ready) {
			
			// The prefab is loaded by path from a Resources folder on every failure and placed at
			// the world origin.
			GameObject g = Instantiate (Resources.Load<GameObject>("Prefabs/Utilities/GenericMessage")) as GameObject;
			g.transform.position = Vector3.zero;
			GenericMsgScr s = g.GetComponent<GenericMsgScr> ();
			
			// The message object destroys itself when closed, so repeated calls do not leave
			// copies behind.
			s.destroyOnClose = true;

			string msg = string.Empty;

			if(deckShort)
				msg = "You must have at least " + minimumCardAllowedInBattle + " cards in your deck to battle, including Characters, Abilities and Artifacts. Please add more cards to your deck.";
			else if(charShort)
				msg = "You must have at least " + minimumCharCard + " character cards in your deck to battle. Please add more character cards to your deck";
			else if(avatarShort)
				msg = "You must have an avatar card to battle. Please make one of your cards an avatar card";

			// The message's single button loads the deck builder scene through the scenes array
			// and the scn_ index.
			s.init (msg,
				"My Cards",
				() => {Util.loadScene(Values.scenes[Values.scn_deckBuilder]);}
			);
		}
		return ready;
	}

		
	/// <summary>
	/// Returns true when the card's meta id matches the objectID of any meta in the list that
	/// HomeScreenManager.GetAllCardsInCollection gives back. The scan is linear and stops at the
	/// first match.
	/// </summary>
	public static bool IsBelongingToCollections(CardData cardData)
	{
		bool result = false;
		List<CardMeta> metas = HomeScreenManager.GetAllCardsInCollection();
		
		// An empty list skips the loop and yields false.
		if(metas.Count > 0)
		{
			foreach(CardMeta cm in metas)
			{
				if(cm.objectID == cardData.cardMetaId)
				{
					result = true;
					break;
				}
			}
		}
		
		return result;
	}

	public static void ChangeParseObject(string env)
	{
	}
	
	public static bool playerNetworkAvailable = true;

	public static int
	pvpRewardGold,
	pvpLossGold,
	pvpRewardSilver,
	pvpLossSilver;

	public static bool chatOn;

	public static bool enableSaveChatToServer;

	public static bool
		potionConsumable,
		weaponConsumable;

	public static int
		potionRefillAmount,
		weaponRefillAmount;

	public static float
	potionGoldRefillModifier,
	potionSilverRefillModifier;

	public static bool checkEpisodeAdvanceNeeded = false;

	public static bool replayTutorial;

	public static int evolveRarityBase;
	public static float evolveRarityModifier;

	public static string facebookLink;

	//address opened to check that the device is online
	public static string internetCheckURL = "http://www.google.com";

	//battle type
	public static Dictionary<int, string> pvpBattleType;

	public static bool AIForTournamentDisabled = false;

	public static System.Uri comingSoonImgURL;


	public static string[] level1Events, level2Events, level3Events;

	/// <summary>
	/// Builds the three event tiers used by IsAllowedToSendToAmplitude. It must run before that
	/// method is called with level 1 or 2, since the arrays stay null until then.
	/// </summary>
	public static void InitAmplitudeEvents()
	{
		level1Events = new string[] { al_tutorialEvent, al_quest, al_battleTutorial, al_match3TutReplay, al_avatarInitial };

		level2Events = new string[] {al_purGoldCardPack, 
												al_purSilverCardPack, 
												al_evolve, 
												al_enhance, 
												al_inAppPurchase, 
												al_inAppPurchaseCompleted,
												al_purGoldSpinner, 
												al_speedUpEvolve, 
												al_refillBlood, 
												al_refillEnergy, 
												al_battle, 
												al_stealBattle, 
												al_collectionCompleted, 
												al_collectionRewardClaimed, 
												al_eventParticipation, 
												al_purGoldPowerUp, 
												al_purSilverPowerUp, 
												al_usedPowerUp, 
												al_purLock, 
												al_usedLock, 
												al_powerUpUsed_Shuffle, 
												al_powerUpUsed_Hammer, 
												al_powerUpUsed_Bomb,
												al_powerUpUsed_Switch, 
												al_powerUpUsed_Heal, 
												al_powerUpUsed_Damage, 
												al_powerUpUsed_50, 
												al_powerUpUsed_ExtraLife, 
												al_powerUpUsed_Reveal, 
												al_powerUpUsed_Match, 
												al_inGamePowerUpPurCancel,  
												al_sellACard, 
												al_abilityCard, 
												al_refill, 
												al_dailyRewardClaim, 
												al_twitterEvent, 
												al_facebookShare,
												al_expandInventory,
												al_AIbattleOn,
												al_dailyQuestClaim,
												al_levelUp
											};
		
		// These tier-3 names are allowed only through the default branch below, which passes every
		// event name.
		level3Events = new string[] { al_silverEarned, al_goldEarned, al_silverSpent, al_goldSpent, al_cardIntoDeck, al_removeCardFromDeck };
	}

	/// <summary>
	/// Maps amplitudeLevel to an allow rule. A level of 0 or below blocks every event. Level 1
	/// allows only level1Events, so "Tutorial Event" passes and "Evolve" does not. Level 2 adds
	/// level2Events, so "Evolve" passes but "Gold Spent" does not. Level 3 or higher allows any
	/// string, including names in none of the arrays.
	/// </summary>
	public static bool IsAllowedToSendToAmplitude(string analyticEvent)
	{
		bool allowed = false;

		if (amplitudeLevel > 0)
		{
			switch (amplitudeLevel)
			{
			case 1:
				if (ContainsInArray(analyticEvent, level1Events))
					allowed = true;
				break;
			case 2:
				if (ContainsInArray(analyticEvent, level1Events) || ContainsInArray(analyticEvent, level2Events))
					allowed = true;
				break;
			// Any level above 2 lands here without consulting the arrays.
			default:
				allowed = true;
				break;
			}
		}
		else
		{
			allowed = false;
		}

		return allowed;
	}

	/// <summary>
	/// Linear search using string ==, which compares by ordinal value and is case-sensitive. A null
	/// eventName matches only a null entry, and a null array throws when the loop starts.
	/// </summary>
	public static bool ContainsInArray(string eventName, string[] arr)
	{
		bool found = false;

		foreach (string item in arr)
		{
			if (eventName == item)
			{
				found = true;
				break;
			}
		}

		return found;
	}


	// Daily Quest
	public static int

	dq_playMatch3		= 1,
	dq_playHO			= 2,
	dq_playBattle		= 3,

	dq_winMatch3		= 4,
	dq_winHO			= 5,
	dq_winBattle		= 6,

	dq_level			= 7,
	dq_evolve			= 8,
	dq_enhance			= 9,

	dq_usePotions		= 10,
	dq_useWeapons		= 11,
	dq_usePowerUps		= 12,

	dq_playPVP			= 13,
	dq_winPVP			= 14,

	dq_spinACard		= 15;


	public static float dailyQuestWindowTimer = 4f;

	public static bool useNewImageLoadingMethod = false;
}
