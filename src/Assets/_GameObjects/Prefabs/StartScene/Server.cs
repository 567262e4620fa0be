using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;

using Parse;

using TapjoyUnity;

using UTNotifications;
using Facebook.MiniJSON;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;


/// <summary>
/// Implements IChatClientListener so the ChatClient built in InitPhotonChat calls back into this
/// object. Update drives those callbacks by calling chatClient.Service each frame. The component
/// sits on the "Prefabs/Server" prefab that the Instance getter creates.
/// </summary>
public class ServerData: MonoBehaviour,IChatClientListener {

	private bool debugUserEnabled = true;

	/// <summary>
	/// Read by Start, getIsDev and GetPlayerToSteal to choose between the dev and prod prefab and
	/// the dev and prod tutorial, NPC and backup avatar ids.
	/// </summary>
	private bool isDev; //if false then it is connected to prod database
	/// <summary>
	/// Filled by GetSavedIDs from SystemInfo.deviceUniqueIdentifier and sent as unity_id to the
	/// loadUserData cloud function. Cloud_loadPlayerData also copies it onto the loaded PlayerData.
	/// </summary>
	private string unityId="";

	//Tapjoy
	public bool useAmazonIAP;
	/// <summary>
	/// initTapjoy passes this key to Tapjoy.Connect when useAmazonIAP is false.
	/// </summary>
	private string tapjoyAndroidSdkKey="YOUR_TAPJOY_ANDROID_SDK_KEY";
	private string tapjoyiOSSdkKey="YOUR_TAPJOY_IOS_SDK_KEY";
	/// <summary>
	/// initTapjoy passes this key to Tapjoy.Connect when useAmazonIAP is true; the same flag also
	/// skips Google Play Games sign-in in Start.
	/// </summary>
	private string tapjoyAndroidAmazonSdkKey="YOUR_TAPJOY_ANDROID_AMAZON_SDK_KEY";

	/// <summary>
	/// Player object id used as user_id for loadUserData. GetSavedIDs sets it from the "playerID"
	/// PlayerPrefs key, and VerifyFacebookLogin replaces it with the id of the account linked to
	/// the Facebook id.
	/// </summary>
	public string playerId="";

	//FOR LOADING
	private static bool loadOnce=false;
	/// <summary>
	/// Static, so the value survives scene loads and the object being destroyed; restartGame clears
	/// it along with the other static guards.
	/// </summary>
	private static bool loadAnotherOnce=false;
	/// <summary>
	/// Set by restartGame. Start then leaves Util.backButtonCurrentScene as restartGame set it
	/// rather than overwriting it with the loaded scene.
	/// </summary>
	private static bool justRestart=false;

	//Card Pool
	public Dictionary<string, CardMeta> cardsMetaList = new Dictionary<string, CardMeta>();
	/// <summary>
	/// Filled only with active cards whose type is neither ability nor artifact, so any unknown
	/// type also lands here. GetRandomActiveCard draws from this list and the next two.
	/// </summary>
	public List<CardMeta> cardsMetaCharsList = new List<CardMeta>();
	public List<CardMeta> cardsMetaAbilitiesList = new List<CardMeta>();
	public List<CardMeta> cardsMetaArtifactsList = new List<CardMeta>();
	/// <summary>
	/// Gets the same entries as cardsMetaCharsList, because parseCardMetadata adds to it inside the
	/// branch that has already checked isActive.
	/// </summary>
	public List<CardMeta> activeCharCardMetas = new List<CardMeta>();
    public List<CardMeta> allActiveCards = new List<CardMeta>();

    //Featured
    public List<FeaturedMeta> featuresList = new List<FeaturedMeta>();

    //Daily Quests
    public List<DailyQuestsMeta> dailyQuestList = new List<DailyQuestsMeta>();
    
    /// <summary>
    /// Built by ParseCollectionMetaData; that method marks it valid and not loading once every
    /// collection row is added.
    /// </summary>
    public CollectionMetaList all_collections = new CollectionMetaList();

	/// <summary>
	/// parseQuestMetaData sets this to 1 when any quest row has a season number below 1. It is
	/// never set back to 0 here.
	/// </summary>
	public int eventSeasonCountOffset =0;
	//Quests
	public Dictionary<int, SeasonMeta> seasonsDict = new Dictionary<int, SeasonMeta>();

	//Player Data
	public PlayerData my_player = new PlayerData ();

	public string serverTimeString = "";

	/// <summary>
	/// Backing field for Instance. restartGame sets it to null so the next Instance access builds a
	/// fresh object.
	/// </summary>
	private static ServerData instance;
	/// <summary>
	/// Each loader clears its flag before it sends a request, and the request's continuation sets
	/// it. Update reads the flags to leave the current state, so a flag that is never set keeps the
	/// chain waiting.
	/// </summary>
	public bool metaDataloaded;
	public bool questMetaDataLoaded;
	public bool cardMetaDataLoaded;
	public bool collectionMetaDataLoaded;
	public bool playerDataLoaded;
	public bool doneLoadingNotification;
	public bool doneLoadingDailyNews;
	public bool doneGettingAttackers;
	public bool doneGettingAllAttackers;
	public bool constantLoaded;
    public bool configLoaded;
    public bool featureLoaded;
	public bool allStartupDataLoaded;
	/// <summary>
	/// Seconds added by Update every frame since this object started, plus the background gap added
	/// in OnApplicationPause. It is the base of GetCurrentServerTime and of every *LoadingTime
	/// measurement.
	/// </summary>
	public float runningTime=0;
	public bool alreadyRun =false;
	/// <summary>
	/// Compared in OnApplicationPause with the whole seconds between pause and resume. A gap over
	/// this limit, or a negative gap, restarts the game unless a store purchase is in progress.
	/// </summary>
	float totalSecondsAllowedWhenPaused=120f;//I think this is in seconds..

	private bool doneDownloading;

	/// <summary>
	/// The friend-list state of Update moves on when friendListLoaded becomes true. When
	/// noFriendListFound becomes true instead, it first calls pvpServerData.CreateFriendsList.
	/// </summary>
	public bool doneGettingServerTime=false;
	public bool friendListLoaded = false;
	public bool noFriendListFound = false;
	public System.DateTime serverDateTime;

	//Server side data holders
	public TourServerData tourServerData = new TourServerData();
	public PVPServerData pvpServerData = new PVPServerData();
	public StoreServerData store = new StoreServerData();
	public List<battleMessage> battleMessages = new List<battleMessage>();

	/// <summary>
	/// Written in the finally block of CheckInternetConnected, so it always holds the result of the
	/// last connectivity probe.
	/// </summary>
	public bool internetConnected = true;
	/// <summary>
	/// Stays true until a new player is loaded. After that, the s_loadFBInvites state calls
	/// CheckAndUpdateFacebookInvite instead of LoadFacebookInvites.
	/// </summary>
	private bool canLoadFBInvites = true;
	/// <summary>
	/// Raised by the player-load continuation. Update then writes my_player.playerObjectId to the
	/// "playerID" PlayerPrefs key, which GetSavedIDs reads on the next start.
	/// </summary>
	private bool savePlayerID;
	/// <summary>
	/// Raised when no saved ids exist or the loaded player has no avatar. Update consumes it and
	/// switches to the choose-avatar scene, but only if the home screen is the loaded scene.
	/// </summary>
	private bool loadAvatarSceen;
	public facebookConnect FB_connect;
	private bool FBLoggingIn;
	public bool isUniBillOn;
	public bool canDisconnectChat;
	/// <summary>
	/// Raised after a player load. Update consumes it by re-initialising TopBar_Canvas when one is
	/// in the scene.
	/// </summary>
	private bool resetTopBar;
	private Amplitude amplitude;
	private ParseInitializeBehaviour parseObject;
	/// <summary>
	/// Cleared before getAllMetadata is called. The continuation sets it on entry and returns at
	/// once if it is already set, so a repeated continuation cannot parse the metadata twice into
	/// the same collections.
	/// </summary>
	private bool cloudMetaServerReturn;
	/// <summary>
	/// Makes GetSavedIDs start Facebook init and the profile picture load only once per object,
	/// even though the metadata state can call GetSavedIDs again after a timeout retry.
	/// </summary>
	private bool facebookLogingIn;
	/// <summary>
	/// Set when loadUserData reports result 0. Cloud_loadPlayerData then sends an empty user_id on
	/// later loads, and clears the flag once it has routed the player to the avatar scene.
	/// </summary>
	public bool isNewPlayer;
	/// <summary>
	/// Raised when VerifyFacebookLogin finds no server account with this Facebook id. Update
	/// consumes it by saving the current player, which stores the Facebook data on it.
	/// </summary>
	public bool facebookAddToUser;
	/// <summary>
	/// Raised when VerifyFacebookLogin finds an existing account. Update stores the ids in
	/// PlayerPrefs and restarts, so the load chain starts again with that account.
	/// </summary>
	private bool facebookLoadPreviousID;
	/// <summary>
	/// Facebook id and name captured by VerifyFacebookLogin before the restart. After the reload,
	/// Cloud_loadPlayerData copies them onto my_player and saves, when the id is not null or empty.
	/// </summary>
	private string restored_FB_Id;
	private string restored_FB_Name;
	public bool doneLoadingFacebookInvites;
	public bool doneGettingChatHistory;
	/// <summary>
	/// Set to false when GetPlayerToSteal sends its request, and set to true when a non-error reply
	/// arrives, found or not. my_player.chosenVictim holds the result.
	/// </summary>
	public bool foundPlayerToSteal;
	public bool dailyQuestLoaded;
	/// <summary>
	/// Raised by LoadDailyQuests when the server hands out a new set. In the daily-quest state,
	/// Update saves the player once and then clears it.
	/// </summary>
	private bool newQuestAvailable;
	public string newQuestId = string.Empty;

	//Loading times
	public float configLoadingTime;
	public float metaDataLoadingTime;
	public float playerDataLoadingTime;
	public float dailyNewsLoadingTime;
	public float constantLoadingTime;
	public float fbLoadingTime;
	public float storeLoadingTime;
	public float featuresLoadingTime;
	public float tournamentLoadingTime;
	public float friendListLoadingTime;
	public float metaDataProcessingTime;
	public float playerDataProcessingTime;
	public float dailyQuestLoadingTime;

	//SEASON2
	public Texture2D frameGold;
	public Texture2D frameSilver;
	public Texture2D frameBronze;
	public Texture2D frameArtifacts;
	public Texture2D pentagram;
	public Texture2D frameBronzeArt;
	public Texture2D framePlatinum;
	public Texture2D framePurple;
	public Texture2D frameSilverArt;
	public Texture2D frameGoldArt;
	public Texture2D framePlatinumArt;
	public Texture2D framePurpleArt;

	/// <summary>
	/// Static guard around the one-time block in Start: resource loading, Unibill, Game Center,
	/// device info and the first setState. restartGame clears it so the new object runs that block
	/// again.
	/// </summary>
	private static bool runOnce=false;

	//STATE <----- For controlling the marching of data downloading
	//DO NOT CHANGE THE ORDER OF THESE
	int state=0;
	/// <summary>
	/// Only identifiers compared by setState and Update. The loading order comes from the chain of
	/// setState calls in Update: config 7, constant 4, meta 0, player 1, friend list 8,
	/// notification 3, FB invites 10, store 6, features 9, daily quest 12, tournament 11, idle 2.
	/// The wait state 5 stops the chain until MoveStateForward is called.
	/// </summary>
	int s_loadNotification=3;
	int s_loadMeta=0;
	int s_loadPlayer=1;
	int s_idle=2;
	int s_loadConstant=4;
	int s_wait=5;
	int s_loadStore =6;
    int s_loadConfig = 7;
    int s_loadFriendList = 8;
    int s_loadFeatures = 9;
    int s_loadFBInvites = 10;
    int s_loadTournament = 11;
    int s_loadDailyQuest = 12;

    public Sprite img;

    //IMPORTANT FEATURE OF UNITY!
    //Make this variable static if you want it to persist between scenes!
    //When static it can cause it to duplicate though if you switch the class , call it again and reassign the value
    public static ServerData Instance{
		get{
			if(instance==null){

				GameObject instantiateTemp=Instantiate(Resources.Load("Prefabs/Server")) as GameObject;
				instance=instantiateTemp.GetComponent("ServerData") as ServerData;
				DontDestroyOnLoad(instance.gameObject);
			}
			return instance;
		}

	}

	/// <summary>
	/// Switches to fullscreen at the current width and height before any Start runs.
	/// </summary>
	void Awake(){
		Screen.SetResolution (Screen.width, Screen.height, true);
	}




	//For getting the metadata for the voices
	public List<string>[] voiceArray =new List<string>[8];
	public void initVoices(){
		// Replaces each list, so calling initVoices again (Start calls it on each new object) does
		// not stack duplicate entries.
		for(int i=0;i<voiceArray.Length;i++){
			voiceArray[i]=new List<string>();
		}

		//A. ADALIN
		voiceArray [0].Add("Adiline - Ding dong the witch is dead");
		voiceArray [0].Add("Adalin S1E17");
		voiceArray [0].Add("Adalin S2E12");
		voiceArray [0].Add("Adalin S4E15");
		voiceArray [0].Add("Adalin S5E2");
		voiceArray [0].Add("Adalin S5E16");

		//H. WESEN
		voiceArray [1].Add("Hank - Monsters do live inside people");
		voiceArray [1].Add("HANK S2E3");
		voiceArray [1].Add("HANK S2E11");
		voiceArray [1].Add("HANK S5E2");
		voiceArray [1].Add("HANK S5E17");

		//J. SIEGLER
		voiceArray [2].Add("Juliette- A normal life sounds really good");
		voiceArray [2].Add("Juliette S2E6");
		voiceArray [2].Add("Juliette S2E22");
		voiceArray [2].Add("Juliette S5E17");
		//M. WESEN
		voiceArray [3].Add("Monroe - Not that kind of blutbad");
		voiceArray [3].Add("Monroe S1E6");
		voiceArray [3].Add("Monroe S1E11a");
		voiceArray [3].Add("Monroe S1E11b");
		voiceArray [3].Add("Monroe S1E14");
		voiceArray [3].Add("Monroe S2E9");
		//N. BURKHARDT
		voiceArray [4].Add("Nick - Sort of a family problem");
		voiceArray [4].Add("Nick - ancestors have been handing this down");
		voiceArray [4].Add("Nick S2E16");
		voiceArray [4].Add("Nick S5E8");
		voiceArray [4].Add("Nick S5E17");
		//R.WESEN
		voiceArray [5].Add("Rosalee - Ever heard of a fuchsbau");
		voiceArray [5].Add("Rosalee S2E13");
		voiceArray [5].Add("Rosalee S3E10");

		//C. RENARD
		voiceArray [6].Add("Captain - Don't believe in monsters unless");
		voiceArray [6].Add("Captain S2E14");
		voiceArray [6].Add("Captain S2E20a");
		voiceArray [6].Add("Captain S2E20b");
		//W. VUKSANI
		voiceArray [7].Add("Wu - I got the impression that these");
		voiceArray [7].Add("Wu S2E3");
		voiceArray [7].Add("Wu S2E21");
		voiceArray [7].Add("Wu S3E15");
    }

    #region InitChat
    /// <summary>
    /// Passed to chatClient.Connect together with the fixed app version "1.0".
    /// </summary>
    string photonChatAppId = "YOUR_PHOTON_CHAT_APP_ID";
	/// <summary>
	/// Null while disconnected: OnDisconnected clears it and InitPhotonChat creates a new one.
	/// Update calls Service on it every frame, outside the try, whenever it is not null.
	/// </summary>
	public ChatClient chatClient;
	public bool chatConnected;

	/// <summary>
	/// Message histories per channel. OnGetMessages appends through AddToChatHistory with a cap of
	/// Values.chatLimit, and GetChatHistory inserts at the front. OnConnected and OnDisconnected
	/// replace all three with empty lists.
	/// </summary>
	public List<ChatClass> globalChatHistory = new List<ChatClass>();
	public List<ChatClass> season1ChatHistory = new List<ChatClass>();
    public List<ChatClass> season2ChatHistory = new List<ChatClass>();

    /// <summary>
    /// Runs only when Values.chatOn is true; LoadConfig sets it, with false as the default. The
    /// user id packs the username and avatar meta id, plus "||isMod" for NPC players, which
    /// ProcessSenders later splits. For example "ann||x1" or "ann||x1||isMod".
    /// </summary>
    public void InitPhotonChat()
	{
		if(Values.chatOn) {
			chatClient = new ChatClient(this, ConnectionProtocol.Udp);
            AuthenticationValues authValues = new AuthenticationValues();
            string photonUserId = my_player.username + "||" + my_player.avatarCardMetaID;
            if (my_player.isNPC)
            {
                photonUserId += "||isMod";
            }
            Debug.Log("Photon User ID:" + photonUserId);
            authValues.UserId = photonUserId;
            chatClient.Connect(photonChatAppId, "1.0", authValues);
        }
	}

	/// <summary>
	/// Resets the local histories and ChatManager's got-history flags so history is fetched again
	/// for the new session. Only the global channel is subscribed here, asking for Values.chatLimit
	/// past messages. Any open ChatManager has its three panels cleared so old bubbles are not
	/// shown twice.
	/// </summary>
	public void OnConnected()
	{
		Debug.Log("CHAT CONNECTED");
		this.chatConnected = true;

		this.globalChatHistory= new List<ChatClass>();
        this.season1ChatHistory = new List<ChatClass>();
        this.season2ChatHistory = new List<ChatClass>();

        ChatManager.gotGlobalChatHistory = false;
        ChatManager.gotSeason1ChatHistory = false;
        ChatManager.gotSeason2ChatHistory = false;

        this.chatClient.Subscribe(new string[] { Values.globalChannel }, Values.chatLimit);

        ChatManager chatManager = FindObjectOfType(typeof(ChatManager)) as ChatManager;
        if (chatManager)
        {
            chatManager.ClearPanel(chatManager.globalChatPanel);
            chatManager.ClearPanel(chatManager.season1ChatPanel);
            chatManager.ClearPanel(chatManager.season2ChatPanel);
        }
}

	/// <summary>
	/// Saves the text of the last message in each history under "GlobalLastMessage" and the two
	/// season keys. HasNewMessage compares against these later. Those saves must come before the
	/// histories are replaced with empty lists.
	/// </summary>
	public void OnDisconnected()
	{
		Debug.Log("CHAT DISCONNECTED");

        if (globalChatHistory.Count > 0)
        {
            PlayerPrefs.SetString("GlobalLastMessage", globalChatHistory[globalChatHistory.Count - 1].message);
        }
        if (season1ChatHistory.Count > 0)
        {
            PlayerPrefs.SetString("Season1LastMessage", season1ChatHistory[season1ChatHistory.Count - 1].message);
        }
        if (season2ChatHistory.Count > 0)
        {
            PlayerPrefs.SetString("Season2LastMessage", season2ChatHistory[season2ChatHistory.Count - 1].message);
        }

		this.chatClient = null;

    	this.chatConnected = false;

        this.my_player.chatSubscribedChannels = new List<string>();
		this.globalChatHistory = new List<ChatClass>();
        this.season1ChatHistory = new List<ChatClass>();
        this.season2ChatHistory = new List<ChatClass>();

        // canDisconnectChat is raised by Cloud_loadPlayerData when it drops the chat to change
        // identity. This reconnects once with the new player's user id, then clears the flag.
        if (canDisconnectChat)
        {
            InitPhotonChat();
            canDisconnectChat = false;
        }

        ChatManager chatManager = FindObjectOfType(typeof(ChatManager)) as ChatManager;
        if (chatManager)
        {
            // With the chat screen open, shows the reconnecting indicator and sets
            // chatDisconnected. The next batch in OnGetMessages then only fills panels that are
            // active.
            StartCoroutine(chatManager.ShowChatReconnecting());
            this.chatDisconnected = true;
            Debug.Log("DISCONNECT WHILE IN CHAT");
        }
    }

	public void OnChatStateChange(ChatState chatState)
	{
		Debug.Log("CHAT STATE:" + chatState);

    }
     
    /// <summary>
    /// True between a disconnect seen with ChatManager open and the next message handled in
    /// OnGetMessages.
    /// </summary>
    bool chatDisconnected;
    /// <summary>
    /// First stores every message in the matching channel history, which keeps HasNewMessage
    /// working even when no chat UI exists. Messages for channels other than the three known ones
    /// are dropped. Then it either builds chat bubbles in an open ChatManager, or, on the home
    /// screen without one, lights the chat button badge when HasNewMessage finds unseen text.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] message)
	{
        List<ChatClass> newChats = ProcessSenders(senders, message);

        ChatManager chatManager = FindObjectOfType(typeof(ChatManager)) as ChatManager;   
        foreach (ChatClass newChat in newChats)
        {
            if (channelName == Values.globalChannel)
            {
                AddToChatHistory(this.globalChatHistory, newChat);
            } else if (channelName == Values.season1Channel)
            {
                AddToChatHistory(this.season1ChatHistory, newChat);
            } else if (channelName == Values.season2Channel)
            {
                AddToChatHistory(this.season2ChatHistory, newChat);
            }
        }
        if (chatManager != null)
        {
            foreach (ChatClass newChat in newChats)
            {
                if (!chatDisconnected)
                {
                    if (channelName == Values.globalChannel)
                    {
                        chatManager.CreateChatObject(chatManager.globalChatPanel.transform, newChat.username, newChat.avatarObjectId, newChat.message, newChat.isModerator);
                    }
                    else if (channelName == Values.season1Channel)
                    {
                        chatManager.CreateChatObject(chatManager.season1ChatPanel.transform, newChat.username, newChat.avatarObjectId, newChat.message, newChat.isModerator);
                    }
                    else if (channelName == Values.season2Channel)
                    {
                        chatManager.CreateChatObject(chatManager.season2ChatPanel.transform, newChat.username, newChat.avatarObjectId, newChat.message, newChat.isModerator);
                    }
                }
                else
                {
                    if (channelName == Values.globalChannel && chatManager.globalChatPanel.activeInHierarchy)
                    {
                        chatManager.CreateChatObject(chatManager.globalChatPanel.transform, newChat.username, newChat.avatarObjectId, newChat.message, newChat.isModerator);
                    }
                    else if (channelName == Values.season1Channel && chatManager.season1ChatPanel.activeInHierarchy)
                    {
                        chatManager.CreateChatObject(chatManager.season1ChatPanel.transform, newChat.username, newChat.avatarObjectId, newChat.message, newChat.isModerator);
                    }
                    else if (channelName == Values.season2Channel && chatManager.season2ChatPanel.activeInHierarchy)
                    {
                        chatManager.CreateChatObject(chatManager.season2ChatPanel.transform, newChat.username, newChat.avatarObjectId, newChat.message, newChat.isModerator);
                    }
                    // Cleared after the first message of the batch, so the remaining messages of
                    // that batch take the unconditional branch above.
                    chatDisconnected = false;
                }
            }
        } else
        {
           if(Application.loadedLevelName == Values.scenes[Values.scn_homeScreen])
            {
              bool newMessage=  HasNewMessage();
                if (newMessage)
                {
                    Debug.Log("RECEIVED NEW MESSAGE");
                    ChatButton chatButton = FindObjectOfType(typeof(ChatButton)) as ChatButton;
                    if (chatButton)
                    {
                        chatButton.chatNotification.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Private messages are only logged; nothing is stored or shown.
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        // as the ChatClient is buffering the messages for you, this GUI doesn't need to do anything here
        // you also don't have to do anything here for new private channels to be created. 

        Debug.Log("SENDER: " + sender);
        Debug.Log("MESSAGE: " + message.ToString());
        Debug.Log("CHANNEL NAME: " + channelName);
    }

    /// <summary>
    /// Adds each channel name to my_player.chatSubscribedChannels unless it is already there. The
    /// results array is not checked, so a channel that failed to subscribe is still recorded.
    /// </summary>
    public void OnSubscribed(string[] channels, bool[] results)
	{
		foreach (string channelName in channels) {
			if (!this.my_player.chatSubscribedChannels.Contains (channelName)) {
				this.my_player.chatSubscribedChannels.Add (channelName);
			}
		}
	}

	public void OnUnsubscribed(string[] channels)
	{
        Debug.Log("CHANNELS COUNT: " + channels.Length.ToString());
	}

	public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
	{
		Debug.Log("ON STATUS UPDATE");
	}

	public void DebugReturn(DebugLevel debugLevel, string debug)
	{
		Debug.Log("DEBUG LEVEL: " + debugLevel);
		Debug.Log("DEBUG: " + debug);
	}
   #endregion

	/// <summary>
	/// Turns on SDK logging, initialises the shared Amplitude instance, then lets Values register
	/// its event names. Runs on every Start, outside the runOnce guard.
	/// </summary>
	void initAmplitude(){
        amplitude = Amplitude.Instance;
		amplitude.logging = true;
		amplitude.init("YOUR_AMPLITUDE_API_KEY");

        Values.InitAmplitudeEvents();
    }


 
	/// <summary>
	/// Picks the Amazon or regular Android key from useAmazonIAP. The iOS key field is not passed
	/// here.
	/// </summary>
	private void initTapjoy(){
		//For Tapjoy
		if (!useAmazonIAP) {
			Tapjoy.Connect (tapjoyAndroidSdkKey);
		} else {
			Tapjoy.Connect (tapjoyAndroidAmazonSdkKey);
		}

	}

	// Use this for initialization
	void Start () {
		// All setup below runs inside the RestAPI.GetServerURL callback. Until that callback
		// fires, no Parse prefab exists and the state stays at its initial value.
		Debug.Log ("ServerData Start called");
        RestAPI.GetServerURL((string backendService) =>
        {

            if (!isDev)
            {
                // The prefab path is "Prefabs/" + backendService + "ObjectProd" (or "ObjectDev"),
                // so backendService must name an existing prefab prefix. The tutorial, NPC and
                // backup avatar ids in Values are switched to the matching environment at the same
                // time.
                parseObject = Instantiate((UnityEngine.Object)Resources.Load<GameObject>("Prefabs/" + backendService + "ObjectProd")) as ParseInitializeBehaviour;
                Values.tutorialPlayerID = Values.parseProdTutPlayerID;
                Values.vIvesPlayerID = Values.parseProdVIvesPlayerID;
                Values.backUpAvatarID = Values.parseProdBackUpAvatarID;
            }
            else
            {
                parseObject = Instantiate((UnityEngine.Object)Resources.Load<GameObject>("Prefabs/" + backendService + "ObjectDev")) as ParseInitializeBehaviour;
                Values.tutorialPlayerID = Values.parseDevTutPlayerID;
                Values.vIvesPlayerID = Values.parseDevVIvesPlayerID;
                Values.backUpAvatarID = Values.parseDevBackUpAvatarID;
            }

            bool gpgs_on = true;

            // Game services sign-in is skipped when the disableGPGS PlayerPrefs key holds 1.
            // OnApplicationPause writes that value on resume when Social.localUser is not
            // authenticated. Amazon builds never sign in.
            if (PlayerPrefs.HasKey(Values.disableGPGS) && PlayerPrefs.GetInt(Values.disableGPGS) == 1)
            {
                gpgs_on = false;
            }

            if (gpgs_on)
            {
                if (!useAmazonIAP)
                {
                    GameCenterUtil.GPGSignIn(); //for GPG Leaderboard
                }
            }

            FB_connect = gameObject.GetComponent<facebookConnect>();
            Application.runInBackground = true; //-----> Very VERY important! This must be set if we want the server to continue loading data even if the app is in paused mode or in the background
            Application.targetFrameRate = 60; //----> SET A TARGET FRAME RATE SO IT DOESN'T RUN OUT OF CONTROL

            // These SDK initialisations and initVoices run for each new ServerData object,
            // including the one created after restartGame.
            initAmplitude();
            InitAppsflyer();
            initTapjoy();
            initVoices();

            if (!runOnce)
            {
                runOnce = true;

                // A synchronous reachability check. On failure it opens the restart dialog through
                // showStartupMessage before any Parse call is made.
                CheckInternetConnected();

                // The frames must be loaded before any card download finishes, because
                // loadImage2CardDefFromUri combines them with the art.
                frameGold = Resources.Load("Sprites/Characters/gold") as Texture2D;
                frameSilver = Resources.Load("Sprites/Characters/silver") as Texture2D;
                frameBronze = Resources.Load("Sprites/Characters/bronze") as Texture2D;
                framePlatinum = Resources.Load("Sprites/Characters/plat") as Texture2D;
                framePurple = Resources.Load("Sprites/Characters/purple") as Texture2D;
                pentagram = Resources.Load("Sprites/Abilities/pentagram") as Texture2D;

                frameBronzeArt = Resources.Load("Sprites/Characters/bronzeArt") as Texture2D;
                frameSilverArt = Resources.Load("Sprites/Characters/silverArt") as Texture2D;
                frameGoldArt = Resources.Load("Sprites/Characters/goldArt") as Texture2D;
                framePlatinumArt = Resources.Load("Sprites/Characters/platArt") as Texture2D;
                framePurpleArt = Resources.Load("Sprites/Characters/purpleArt") as Texture2D;

                //For Physical Back button
                if (!justRestart)
                {
                    Util.backButtonCurrentScene = Application.loadedLevelName;
                }

                uniBillData.Instance.InitUnibill();
                // Starts the loading chain: setState calls LoadConfig at once, and Update takes
                // over from there.
                setState(s_loadConfig);

                GameCenterUtil.Initialize();

                my_player.platform = SystemInfo.operatingSystem;
                string checkDevice = SystemInfo.deviceModel;
                // Overwrites my_player.deviceType only when it differs from the current model.
                // platform is always replaced with the full operating system string.
                if (checkDevice != my_player.deviceType)
                {
                    my_player.deviceType = checkDevice;
                }
            }
        });
	}

	void HandleConnectSuccess()
	{
		Debug.Log ("TAPJOY SUCCESSFULLY CONNECTED");
	}

	void HandleConnectFailure()
	{
		Debug.Log ("TAPJOY FAILED TO CONNECT");
	}

	public bool getIsDev(){
		return isDev;
	}
		
	/// <summary>
	/// Timeout bookkeeping shared by checkForTimeOut and setState. Only the config, meta and player
	/// states call checkForTimeOut.
	/// </summary>
	int loadAttempts = 1;
	int loadTimeOut =10;
	float loadTimer =0;
	/// <summary>
	/// Counts frame time in the current state. For example, with the 10 second limit: at 10 s
	/// loadAttempts becomes 2 and setState re-sends the request and resets the timer; the same
	/// happens at 20 s with attempt 3; at 30 s attempt 4 shows the "Server connection issue"
	/// dialog. The timer is not reset after that, so the dialog call repeats each frame, and
	/// showStartupMessage only builds a window when none exists.
	/// </summary>
	void checkForTimeOut(int state){
		loadTimer += Time.deltaTime;

		if (loadTimer > loadTimeOut) {
				loadAttempts++;
			if (loadAttempts <= 3) {
				setState (state);
			} else {
				showStartupMessage ("Server connection issue." + System.Environment.NewLine + "Please try again.");
			}
		}
	}

	/// <summary>
	/// Public hook for other components to jump to any state, for example out of s_wait after the
	/// avatar is chosen. setState runs that state's loader at once.
	/// </summary>
	public void MoveStateForward(int state){
        Debug.Log("MoveStateForward");
		setState (state);
	}

	/// <summary>
	/// Every call resets the timer and limit. loadAttempts goes back to 1 only when the state
	/// really changes, so a timeout retry of the same state keeps counting toward the three-attempt
	/// limit.
	/// </summary>
	void setState(int newState){
		loadTimer = 0;
		loadTimeOut = 10;

		if (newState != this.state) { //Reset the load attempts only if it is a new state, y cos we need to keep track for the same state for the time out
			loadAttempts = 1;
		}

		if (newState == this.s_loadMeta) {
            Debug.Log("Loading Cloud_loadAllMetadata");
			// Each branch only sends a request; the matching Update branch waits for its flag.
			// s_wait and s_idle send nothing.
			Cloud_loadAllMetadata ();
		} else if (newState == this.s_loadPlayer) {
            Debug.Log("Loading player");
			Cloud_loadPlayerData (playerId, unityId, my_player.fb_id, my_player);
		} else if (newState == this.s_loadNotification) {
            Debug.Log("Loading Notification");
			LoadDailyNews ();
		} else if (newState == this.s_loadConstant) {
            Debug.Log("Loading Constant");
            LoadConstantTable ();
		
		}else if(newState == this.s_wait){
		}else if(newState == this.s_loadStore){
            Debug.Log("Loading store");
			this.store.LoadStoreData();
        }else if(newState == this.s_loadConfig)
        {
            Debug.Log("Load Config ");
            LoadConfig();
        }else if(newState == this.s_loadFriendList){
            Debug.Log("Load FriendList ");
            LoadFriendList();
            // Checked here, once the player's cards are loaded: it opens the card-limit window
            // when the player holds more cards than inventory slots.
            CheckCardTotal();
        } else if (newState == this.s_loadFeatures)
        {
            Debug.Log("Load LoadFeatures ");
            LoadFeatures();
        } else if (newState == this.s_loadFBInvites)
        {
            // Players without a Facebook login skip straight to done. Existing players fetch their
            // sent invites, and new players (canLoadFBInvites false) claim invites addressed to
            // their Facebook id.
            if (my_player.fb_loggedIn)
            {
                if (canLoadFBInvites)
                {
                    Debug.Log("Load LoadFacebookInvites ");
                    LoadFacebookInvites();
                }
                else
                {
                    Debug.Log("Load CheckAndUpdateFacebookInvite ");
                    CheckAndUpdateFacebookInvite();
                }
            }
            else
            {
                doneLoadingFacebookInvites = true;
            }
        } else if (newState == this.s_loadTournament)
        {
            Debug.Log("Load Tournament ");
            this.tourServerData.Cloud_getCurrentTournament(this);
        } else if (newState == this.s_loadDailyQuest)
        {
            Debug.Log("Loading Daily Quests");
            LoadDailyQuests();
        }

        // Assigned after the loader call, so setState's "new state" check above compares against
        // the previous state.
        this.state = newState;
    }

	/// <summary>
	/// The state machine and flag handling run inside one try, so an exception is logged and the
	/// chat servicing and back-button handling below still run that frame. The next frame tries the
	/// same state again.
	/// </summary>
	private void Update() {
        try
        {
            if (state == this.s_loadConfig)
            {
                checkForTimeOut(this.state);

                if (configLoaded)
                {
                    setState(this.s_loadConstant);
                }
            }
            else if (state == this.s_loadMeta)
            {
                checkForTimeOut(this.state);

                // Both quest and card metadata must have arrived; collectionMetaDataLoaded is not
                // required here. With no saved player id and no saved Facebook id, GetSavedIDs
                // returns false and the chain parks in s_wait while the avatar scene is shown.
                if (this.questMetaDataLoaded && this.cardMetaDataLoaded)
                {
                    this.metaDataloaded = true;
                    if (!GetSavedIDs())
                    {
                        this.loadAvatarSceen = true;
                        setState(this.s_wait);
                    }
                    else
                    {
                        setState(this.s_loadPlayer);
                    }
                }
            }
            else if (state == this.s_loadPlayer)
            {
                checkForTimeOut(this.state);

                if (playerDataLoaded)
                {
                    // A player without an avatar skips the friend list and goes straight to
                    // notifications.
                    if (my_player.avatarCardID == string.Empty || my_player.avatarCardID == null)
                    {
                        setState(this.s_loadNotification);
                    }
                    else
                    {
                        setState(this.s_loadFriendList);
                    }
                }
                else if (newUsersNoCardError)
                {
                    PlayerPrefs.DeleteAll();
                    Cloud_loadPlayerData(string.Empty, unityId, my_player.fb_id, my_player);
                    newUsersNoCardError = false;
                }
            }
            else if (state == this.s_loadFriendList)
            {
                if (friendListLoaded == true)
                {
                    setState(this.s_loadNotification);
                }
                else if (noFriendListFound == true)
                {
                    pvpServerData.CreateFriendsList();
                    setState(this.s_loadNotification);
                }
            }
            else if (state == this.s_loadNotification)
            {
                if (this.doneLoadingDailyNews)
                {
                    this.setState(this.s_loadFBInvites);
                }
            }
            else if (this.state == this.s_loadConstant)
            {
                if (this.constantLoaded)
                {
                    this.setState(this.s_loadMeta);
                }
            }
            else if (this.state == this.s_loadFBInvites)
            {
                if (this.doneLoadingFacebookInvites)
                {
                    this.setState(this.s_loadStore);
                }
            }
            else if (state == this.s_loadStore)
            {
                if (this.store.storeLoaded)
                {
                    this.setState(this.s_loadFeatures);
                }
            }
            else if (state == this.s_loadFeatures)
            {
                if (this.featureLoaded)
                {
                    this.setState(this.s_loadDailyQuest);
                }
            } else if (state == this.s_loadDailyQuest)
            {
                if (this.dailyQuestLoaded)
                {
                    // The new quest set is saved once here, on the main loop, rather than inside
                    // the cloud continuation.
                    if (newQuestAvailable)
                    {
                        my_player.savePlayer();
                        newQuestAvailable = false;
                    }
                    setState(this.s_loadTournament);
                }
            }
            else if (state == this.s_loadTournament)
            {
                if (tourServerData.doneLoadingTournament)
                {
                    // The last step: after this, push notifications and chat start, and the state
                    // stays idle until restartGame builds a new object.
                    allStartupDataLoaded = true;

                    InitializeUTNotification();
                    InitPhotonChat();

                    setState(this.s_idle);
                }
            }
            else if (state == this.s_idle)
            {
            }

            // This and the following blocks consume one-shot flags raised by cloud continuations.
            // Each flag is cleared before it is acted on, so it runs once per raise.
            if (savePlayerID)
            {
                savePlayerID = false;
                PlayerPrefs.SetString("playerID", my_player.playerObjectId);
            }

            if (loadAvatarSceen)
            {
                loadAvatarSceen = false;

                if (Application.loadedLevelName == Values.scenes[Values.scn_homeScreen])
                {
                    Util.loadScene(Values.scenes[Values.scn_chooseAvatar]);
                }

            }

            // Raised for an existing player with an avatar. The top bar is refreshed, and the
            // choose-avatar scene, if showing, is replaced with the home screen.
            if (isPlayerLoaded)
            {
                isPlayerLoaded = false;
                if (GameObject.Find("TopBar_Canvas"))
                {
                    GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().init();
                }
                if (Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar])
                {
                    Util.loadScene(Values.scenes[Values.scn_homeScreen]);
                }
            }

            // The stored ids make the restarted object's GetSavedIDs load the account found by
            // VerifyFacebookLogin. The images cached for the old account are cleared first.
            if (facebookLoadPreviousID)
            {
                facebookLoadPreviousID = false;
                PlayerPrefs.SetString("playerID", this.playerId);
                PlayerPrefs.SetString("fbid", this.restored_FB_Id);
                PlayerPrefs.SetString("fbname", this.restored_FB_Name);
                Util.ClearAllImages();

                SettingsWindow setting = FindObjectOfType(typeof(SettingsWindow)) as SettingsWindow;
                if (setting != null)
                {
                    setting.messagePanel.SetActive(true);
                }

                restartGame();
            }

            if (facebookAddToUser)
            {
                facebookAddToUser = false;
                my_player.savePlayer();
            }

            if (resetTopBar)
            {
                resetTopBar = false;
                if (GameObject.Find("TopBar_Canvas"))
                {
                    GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().init();
                }
            }

            // Counted inside the try, so a frame that throws earlier adds nothing to runningTime.
            runningTime = runningTime + Time.deltaTime;

        }
        catch(Exception e){
			Debug.LogError(e.ToString());
		}

        if (chatClient != null)
        {
            chatClient.Service(); // make sure we keep dispatching incoming messages
        }

        // The back key falls through to Util.PhysicalBackButton unless the choose-avatar scene has
        // the avatar picker or login panel open, or a name has already been chosen.
        if (Input.GetKeyDown(KeyCode.Escape))
        { // Quit the application

            bool quitApp = true;
            if (Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar])
            {
                ChooseAvatar at = FindObjectOfType(typeof(ChooseAvatar)) as ChooseAvatar;
                if (at != null)
                {
                    if (at.avatarSelectObject.activeInHierarchy)
                    {
                        quitApp = false;
                    }
                    if (ChooseAvatar.doneSelectingName)
                    {
                        quitApp = false;
                    }
                    if (at.loginPanel.activeInHierarchy)
                    {
                        quitApp = false;
                    }
                }
            }
            if (quitApp)
            {
                Util.PhysicalBackButton();
            }
        }
    }

	/// <summary>
	/// GetCardTotal is compared against inventorySlot. Nothing happens when no TopBar_Canvas is in
	/// the scene.
	/// </summary>
	private void CheckCardTotal(){
		if(my_player.GetCardTotal() > my_player.inventorySlot){
			if(GameObject.Find("TopBar_Canvas")){
				GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().cardMaxWindow.init();
			}
		}
	}



	//SAVE THE PLAYER STATE
	//Load the ID from cache if it exists
	public bool GetSavedIDs(){ //it sets the current playerObjectID to our variable in class

        string checkDevice = SystemInfo.deviceModel;
        // The device id is refreshed on every call. A missing key gives an empty string from
        // PlayerPrefs.GetString, so playerId keeps its value. The method returns true when either
        // a player id or a Facebook id is known; a saved Facebook id also marks the player logged
        // in and starts the Facebook init and picture load once.
        unityId = SystemInfo.deviceUniqueIdentifier;

        string playerIDLoad = PlayerPrefs.GetString("playerID");
		if( playerIDLoad != string.Empty){
			playerId = playerIDLoad;
		}

		string fbId = PlayerPrefs.GetString("fbid");
		if( fbId != string.Empty && !facebookLogingIn){
			facebookLogingIn =true;
			FB_connect.gamestartInit();
			my_player.fb_id = fbId;
			my_player.fb_fullName =PlayerPrefs.GetString("fbname");
			my_player.fb_loggedIn = true;
			Debug.Log ("FACEBOOK ID:" + fbId);
			StartCoroutine(FB_connect.FBUserPictureLoad(fbId));
		}

		if(fbId == string.Empty && playerId == string.Empty){
			return false;
		}else{
			return true;
		}
	}

	/// <summary>
	/// Walks season, episode, location and sublocation using the player's stored indices. A missing
	/// season key or any out-of-range index throws, and the catch logs it and returns null, so
	/// callers must handle null.
	/// </summary>
	public SubLocationMeta getCurSubLocation(){
        try
        {
            Debug.Log(seasonsDict[my_player.seasonIdx].myEpisodes.Count);
            Debug.Log(seasonsDict[my_player.seasonIdx].myEpisodes[my_player.episodeIdx].locationsList.Count);
            return seasonsDict[my_player.seasonIdx].myEpisodes[my_player.episodeIdx].locationsList[my_player.locationIdx].subLocations[my_player.subLocationIdx];
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
	}

	#region CLOUD_DATA_LOADING
	/// <summary>
	/// Sends loadUserData and fills playerObj from the reply: the player record, avatar card,
	/// server timestamp, card instances or starter cards, quests and collections. isValid and
	/// isLoading mark the object unusable until the reply is handled, and playerDataLoaded is set
	/// last so Update only moves on once everything is filled.
	/// </summary>
	public void Cloud_loadPlayerData(string user_id, string unity_id, string facebook_id,PlayerData playerObj)
	{
		try{
            LocalNotificationUtil.CancelAllLocalNotifications();

            // Captured by the continuation; it is reused to time the processing part separately
            // from the network wait.
            float startTime = runningTime;
            m_receivedNotifications.Clear();

            playerObj.isValid = false;
			playerObj.isLoading = true;
			playerDataLoaded = false;

			// A player just created in this session is requested with an empty user_id.
			if(isNewPlayer){
				user_id=string.Empty;
			}

			Dictionary<string, object> parameters = new Dictionary<string, object>();

			parameters.Add ("user_id", user_id);
			parameters.Add ("unity_id", unity_id);
			// The Facebook fields come from my_player, not from the facebook_id argument.
			parameters.Add ("facebook_id", my_player.fb_id);
			parameters.Add ("facebook_name", my_player.fb_fullName);

            addCloudGlobalParameters(parameters);

            // On a Parse error nothing below runs and playerDataLoaded stays false, so Update's
            // timeout re-sends the request up to the attempt limit.
            ParseCloud.CallFunctionAsync<IDictionary<string, object>> ("loadUserData", parameters).ContinueWith(t=>{
				playerDataLoadingTime = runningTime - startTime;
				startTime = runningTime;
                if (sUtil.isNotParseError(t))
				{
					 IDictionary<string, object> results = t.Result;

					Util.logR ("found results!");
					string result = results["result"].ToString();

					Util.logR ("result: " + result);
					int result_int = System.Convert.ToInt32(result);

					string newPlayer = "";
					// A result of 0 marks a newly created account. Any other value is treated as
					// an existing one.
					if(result_int==0){
						newPlayer="new";
						isNewPlayer = true;
					}else{
						newPlayer="existing";
					}

					ParseObject player = (ParseObject) results["player"];

					int totalCards= System.Convert.ToInt32(results["card_count"].ToString());
					Util.logR ("card count: " + totalCards);
					string username = player.Get<string>("username");
					Util.logR ("username found: " + username);
					playerObj.loadParseObject(player);

					playerObj.loadPlayerCard(player);
					playerObj.serverTime = results["timeStamp"].ToString();

					playerObj.serverDateTime =  Util.ConvertToDateTime(playerObj.serverTime);

					// With no card instances, the starter card ids are resolved through
					// cardsMetaList, which is why metadata must be loaded before this call. An id
					// missing from the dictionary throws here.
					if (totalCards > 0) {
						Util.logR (" number of cards: loading to player: " + totalCards);

							object resultObj = results["card_instances"];
							Util.logR(resultObj.ToString());

							List<object> playerCardList = (List<object>) resultObj;

						Util.logR (" number of cards: calling load to player: " + totalCards);
							playerObj.loadCardsFromList(this,playerCardList);
					}else{
                        if (results.ContainsKey("starterCards"))
                        {
                            IEnumerable<object> starterCards = (IEnumerable<object>)results["starterCards"];

                            foreach (System.Object startCard in starterCards)
                            {
                                my_player.initPlayerCard(cardsMetaList[startCard.ToString()]);
                            }
                            Debug.Log("Default Cards Initialized");
                        }else{ //don't create new account!! --> problem: earlier release! did not have starter cards!
                            // Without a starter list, the Facebook and device links are removed
                            // from the server record, and after that save newUsersNoCardError
                            // makes Update wipe PlayerPrefs and load again. The return leaves
                            // playerDataLoaded false.
                            player["facebookId"] = null;
                            player["unityDeviceID"] = null;
                                player.SaveAsync().ContinueWith(r => {
                                    newUsersNoCardError = true;
                                });

                            return;
                        }
                    }
                    int questsCount = System.Convert.ToInt32(results["questsCount"].ToString());
                    Debug.Log("QuestCount:" + questsCount);
                    if (questsCount > 0)
                    {
                        playerObj.loadQuestsFromList(this, results["playerQuests"]);
                    
                    }

                    // collectionsCount is optional in the reply; when it is absent, collections
                    // are skipped.
                    object collectionsCountObj;
                    if (results.TryGetValue("collectionsCount", out collectionsCountObj))
                    {
                        int collectionsCount = System.Convert.ToInt32(collectionsCountObj.ToString());
                        if (collectionsCount > 0)
                        {
                            playerObj.loadCollectionsFromList(this, results["playerCollections"]);
                        }
                    }
                    else
                    {
                        Debug.Log("collectionsCount has no value");
                    }

                    playerObj.unityId = unity_id;

					playerObj.writeDebugInfo();
					playerObj.isValid = true;
					playerObj.isLoading = false;
					// These flags are consumed by Update: the top bar is rebuilt and the player id
					// is saved to PlayerPrefs.
					resetTopBar = true;
					savePlayerID = true;

					// A new account switches the invite step to claiming invites. A Facebook login
					// gives 100 gold, which reaches the server only when the player is saved
					// later.
					if(isNewPlayer){
						canLoadFBInvites =false;
						if(my_player.fb_loggedIn){
							my_player.gold += 100;
						}else{
							Debug.Log("FB NOT LOGGED IN");
						}
					}
					if(!my_player.hasAvatar()){
						ChooseAvatar.chooseAvatarReady = true;
					}
					Debug.Log("Done checking avatar");

					// New players and players without an avatar go to the avatar scene. Others
					// raise isPlayerLoaded, which returns the choose-avatar scene to the home
					// screen.
					if(!my_player.hasAvatar()||isNewPlayer){
						isNewPlayer = false;
						loadAvatarSceen = true;
					}else{
						isPlayerLoaded = true;
					}

					// Applies the Facebook id and name carried across the restart triggered by
					// VerifyFacebookLogin, then saves them to the server.
					if (restored_FB_Id != string.Empty && restored_FB_Id != null) {
						Debug.Log ("SAVING FB DATA");
						my_player.fb_id = restored_FB_Id;
						my_player.fb_fullName = restored_FB_Name;
						my_player.savePlayer ();
					}

					my_player.version = CurrentBundleVersion.version;
					Debug.Log ("DONE LOADING");


				playerDataProcessingTime = runningTime - startTime;

                    // Chat is still logged in under the previous identity. canDisconnectChat makes
                    // OnDisconnected reconnect with the new player's user id.
                    if(chatConnected)
                    {
                        this.canDisconnectChat = true;
                        this.chatClient.Disconnect();
                    }

				playerDataLoaded = true;

				}


			});
	    	    
		}catch(Exception e){
            Debug.Log("ERROR ON PLAYER LOADING");
            CheckInternetConnected();
            Debug.LogError(e.ToString());
		}
	}
    /// <summary>
    /// Raised inside a save continuation and consumed by the player-load branch of Update.
    /// </summary>
    bool newUsersNoCardError;

    /// <summary>
    /// Builds a CardMeta for each card row and records its image URL when an imageFile is attached.
    /// Every row goes into cardsMetaList, and active rows are also sorted into the ability,
    /// artifact or character lists. cardMetaDataLoaded is set at the end even when the input is
    /// empty.
    /// </summary>
    private void parseCardMetadata(IEnumerable results){
		Util.logD ("parseCardMetadata start");
		int i =0;
		foreach (ParseObject cardData in results ) {
			i++;
			CardMeta currentCardMeta =new CardMeta(); //Create Instance //but do not Instance the Sprite
			currentCardMeta.loadFieldsFromServerObject(cardData);

			if (cardData.ContainsKey ("imageFile")) {
				ParseFile imgFile = cardData.Get<ParseFile> ("imageFile");
				if (imgFile != null) {
					Uri imgUrl = imgFile.Url;
					currentCardMeta.url = imgUrl;
					currentCardMeta.hasurl = true;
				}else{
					currentCardMeta.hasurl = false;		
				}			
			} else {
				Util.logR (" does not have an imageFile!");
				currentCardMeta.hasurl = false;
			}

			// A duplicate objectID throws from Dictionary.Add and is only logged, yet the card is
			// still added to the typed lists below.
			try{
				cardsMetaList.Add(currentCardMeta.objectID,currentCardMeta);

			}catch(Exception e){
				Debug.Log(e.Message.ToString());
			}

            if (currentCardMeta.isActive)
            {
                if (currentCardMeta.type == Values.c_abilities)
                {
                    cardsMetaAbilitiesList.Add(currentCardMeta);
                }
                else if (currentCardMeta.type == Values.c_artifacts)
                {
                    cardsMetaArtifactsList.Add(currentCardMeta);
                }
                else
                {
                    cardsMetaCharsList.Add(currentCardMeta);
                    if (currentCardMeta.isActive)
                    {
                        activeCharCardMetas.Add(currentCardMeta);
                    }
                }
            }

			Util.logR("number of cards in dictionary: " + cardsMetaList.Count);


		}
		cardMetaDataLoaded = true;
		Util.logD ("parseCardMetadata complete");
		Debug.Log ("Parse Done");
	}

	/// <summary>
	/// Unlock state uses my_player.level at the time metadata arrives; in the startup chain this
	/// runs before Cloud_loadPlayerData fills the player. For example, with level 3, a collection
	/// with unlockLevel 3 is unlocked and one with 4 is not.
	/// </summary>
	private void ParseCollectionMetaData(IEnumerable results){
		Util.logD ("parseCollectionMetadata start");
		int i =0;
		int curLevel =  my_player.level;
		foreach (ParseObject colData in results ) {
			i++;

			CollectionsMeta currentCollectionsMeta =new CollectionsMeta();
			currentCollectionsMeta.LoadFieldsFromServer(colData);

			if(curLevel >= currentCollectionsMeta.unlockLevel) {
				currentCollectionsMeta.isUnlocked = true;
			}
			this.all_collections.AddCardCollection(currentCollectionsMeta);
			Util.logR("number of collections in dictionary: " + all_collections.cardCollections.Count);

		}
		this.all_collections.isLoading = false;
		this.all_collections.isValid = true;
		collectionMetaDataLoaded = true;
		Util.logD ("ParseCollectionMetaData complete");
	}

	/// <summary>
	/// saveLocally chooses the local cache path first; otherwise the image is always downloaded.
	/// </summary>
	public void loadImageToObj(bool saveLocally, SpriteRenderer sr, UnityEngine.UI.Image img, Uri uriString){
		if(saveLocally){
			StartCoroutine (LoadCachedImage (img, sr, uriString));
		}else{
			StartCoroutine (LoadURLImage (img, sr, uriString));
		}
	}

	public IEnumerator LoadCachedImage(UnityEngine.UI.Image img, SpriteRenderer sr, Uri uri){
		string fullpath = Util.GetLocalFilePath(uri);
		fullpath = "file://" + fullpath;
		Texture2D myTexture = new Texture2D (1, 1);
		WWW www = new WWW(fullpath);
		yield return www;

		if (www == null || !string.IsNullOrEmpty (www.error)) {
			StartCoroutine (LoadURLImage (img, sr, uri));

		} else if(www.texture.width <= allowedWidth || www.texture.height <= allowedHeight){
			StartCoroutine (LoadURLImage (img, sr, uri));
		}else{
			myTexture = www.texture;
				if (sr != null) {
					sr.sprite = Util.textureToSprite (myTexture);
				} else if (img != null) {
					img.sprite = Util.textureToSprite (myTexture);
				}
		}
			
}
	/// <summary>
	/// Size threshold shared by both image loaders; a side at or below it counts as a failed or
	/// placeholder image.
	/// </summary>
	int allowedWidth =50;
	int allowedHeight =50;

    /// <summary>
    /// Tries the URL up to three times. An error or an image with either side of 50 pixels or less
    /// counts as a failed try. The first good image is copied into a new texture, set on the
    /// renderer or else the UI image, and written to the local cache. After three failures nothing
    /// is assigned.
    /// </summary>
    public IEnumerator LoadURLImage(UnityEngine.UI.Image img, SpriteRenderer sr, Uri uri)
    {
        if (uri == null)
        {
            Debug.LogError("Loading Image uri=null");
            yield break;
        }

        Texture2D myTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);
        string url = uri.AbsoluteUri;
        bool isImageFine = false;

        int retryAmount = 0;

        while (!isImageFine && retryAmount < 3)
        {
            retryAmount +=1;
            WWW www = new WWW(url);
            yield return www;

            try {

                if (www == null) { Debug.Log("Download LUI Error: www is null"); } else if (!string.IsNullOrEmpty(www.error)) {
                    Debug.Log("Download LUI Error:" + www.error);
                }
                else if (www.isDone)
                {
                    if (www.texture.width <= allowedWidth || www.texture.height <= allowedHeight)
                    {
                        isImageFine = false;
                    }else{
                        isImageFine = true;
                        www.LoadImageIntoTexture(myTexture);

                        if (sr != null)
                        {
                            sr.sprite = Util.textureToSprite(myTexture);
                        }
                        else if (img != null)
                        {
                            img.sprite = Util.textureToSprite(myTexture);
                        }
                        Util.SaveToCache(url, myTexture); // local cache of always..

                    }

                }
            }
            catch(Exception e) {
                Debug.Log("Download Exception:" + e.ToString());
            }
            
        }

    }

    #region newImageLoader

    /// <summary>
    /// A frame already saved locally (imgLocals[frameType]) is read from disk: synchronously when
    /// the config flag useNewImageLoadingMethod is on, otherwise through a WWW coroutine. Anything
    /// else is downloaded and framed by loadImage2CardDefFromUri.
    /// </summary>
    public void loadTextureToCardDef(CardMeta c, bool saveLocally, SpriteRenderer sr, UnityEngine.UI.Image img, int frameType)
    {
        if (c.imgLocals[frameType])
        {
            Util.logR("Image should already be local ..:" + c.localfilepath);

            if (!Values.useNewImageLoadingMethod)
            {
                StartCoroutine(loadImage2CardDefFromLocal(c, sr, img, frameType));
            }
            else
            {
                LoadImageFromCache(c, sr, img, frameType);
            }
        }
        else
        {
            Util.logR("loading image for card: " + c.name);
            StartCoroutine(loadImage2CardDefFromUri(c, saveLocally, sr, img, frameType));
        }
    }

    /// <summary>
    /// Reads the PNG written by loadImage2CardDefFromUri synchronously on the calling frame;
    /// File.ReadAllBytes throws if the file is gone. The three progress counters are incremented
    /// for every image, and internal_loadsprite builds c.sprites[frameType] from the texture.
    /// </summary>
    public void LoadImageFromCache(CardMeta c, SpriteRenderer sr, UnityEngine.UI.Image img, int frameType)
    {
        c.myTextureCache = new Texture2D(1, 1);

        string fullpath = c.localFilePaths[frameType];

        byte[] fileData = File.ReadAllBytes(fullpath);

        Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        tex.LoadImage(fileData);

        c.isLoading = false;
        DeckBuilder.totalLoaded++;
        CardCollectionsManager.totalLoaded++;
        Values.totalImageLoaded++;

        c.myTextureCache = tex;
        //for each load to cardDef don't set the sprite to null;
        c.internal_loadsprite(frameType, c.myTextureCache);

   
       c.myTextureCache = null;

        // The three checks cover renderer only, UI image only, and both. With both null, the
        // sprite stays only on the CardMeta.
        if (sr != null && img == null)
        {
            sr.sprite = c.sprites[frameType];
        }
        if (sr == null && img != null)
        {
            img.sprite = c.sprites[frameType];
        }

        if (sr != null && img != null)
        {
            sr.sprite = c.sprites[frameType];
            img.sprite = c.sprites[frameType];
        }
        c.imgLoaded = false;

  
        
    }

    public IEnumerator loadImage2CardDefFromLocal(CardMeta c, SpriteRenderer sr, UnityEngine.UI.Image img, int frameType)
    {
        c.myTextureCache = new Texture2D(1, 1);

        string fullpath = c.localFilePaths[frameType];
        fullpath = "file://" + fullpath;

        WWW www = new WWW(fullpath);
        yield return www;

        c.isLoading = false;
        DeckBuilder.totalLoaded++;
        CardCollectionsManager.totalLoaded++;
        Values.totalImageLoaded++;

        c.myTextureCache = www.texture;
        //for each load to cardDef don't set the sprite to null;
        c.internal_loadsprite(frameType, c.myTextureCache);

         c.myTextureCache = null;

        if (sr != null && img == null)
        {
            sr.sprite = c.sprites[frameType];
        }
        if (sr == null && img != null)
        {
            img.sprite = c.sprites[frameType];
        }

        if (sr != null && img != null)
        {
            sr.sprite = c.sprites[frameType];
            img.sprite = c.sprites[frameType];
        }
        c.imgLoaded = false;
        yield return null;

    }

    public IEnumerator loadImage2CardDefFromUri(CardMeta c, bool saveLocally, SpriteRenderer sr, UnityEngine.UI.Image img, int frameType)
    {

        // Only one download per CardMeta runs at a time: later callers wait a frame at a time
        // until the first one releases the card, then download again themselves.
        while (curDownloadingCardList.Contains(c))
        {

            yield return null; //Need to lock until a more suitable fix! 
        }

        curDownloadingCardList.Add(c);

        c.myTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);
        string url = c.url.AbsoluteUri;
        bool downloadComplete = false;
        int retryAmount = 0;

        // Up to three attempts. A request that fails to build leaves www null, which yield return
        // treats as a one-frame wait before the null check logs it.
        while (!downloadComplete && retryAmount < 3)
        {
            retryAmount += 1;
            WWW www = null;
            try {
                www = new WWW(url);
            }catch(Exception e) {
                Debug.Log("Download Exception:" + e.ToString());
            }
            yield return www;

            try
            {

                if (www == null) { Debug.Log("Download Error: www is null"); }
                else if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("Download Error:" + www.error);
                }else if (www.isDone)
                {
                    downloadComplete = true;
                    www.LoadImageIntoTexture(c.myTexture);
                }
            }
            catch(Exception e) {
                Debug.Log("Download Exception:" + e.ToString()+c.objectID);
            }

        }

        // The progress counters go up whether or not the download worked, so screens that count
        // loaded images still reach their total.
        DeckBuilder.totalLoaded++;
        CardCollectionsManager.totalLoaded++;
        Values.totalImageLoaded++;

        // After three failed attempts the texture is dropped and the card is released, so a later
        // call can try again.
        if (!downloadComplete)
        {
            c.myTexture = null;
            curDownloadingCardList.Remove(c);
            yield break;
        }

        // Abilities get the pentagram overlay with frameType + 1. Artifacts get the "Art" frames,
        // and other cards the character frames. Index 0 to 4 selects bronze, silver, gold,
        // platinum, purple, and anything else uses bronze. For example, frameType 3 on a character
        // card combines with framePlatinum.
        int choice = frameType;
        if (c.type != Values.c_abilities) //type 2 is act
        {

            if (c.type == Values.c_artifacts)
            { //its a weapon

                //main images for each type
                if (choice == 0)
                { //bronze
                    c.myTexture = Util.combineTextures(c.myTexture, frameBronzeArt);
                }
                else if (choice == 1)
                { //silver
                    c.myTexture = Util.combineTextures(c.myTexture, frameSilverArt);
                }
                else if (choice == 2)
                {//gold
                    c.myTexture = Util.combineTextures(c.myTexture, frameGoldArt);
                }
                else if (choice == 3)
                {//plat
                    c.myTexture = Util.combineTextures(c.myTexture, framePlatinumArt);
                }
                else if (choice == 4)
                {//purple
                    c.myTexture = Util.combineTextures(c.myTexture, framePurpleArt);
                }
                else
                {
                    c.myTexture = Util.combineTextures(c.myTexture, frameBronzeArt);
                }
            }
            else { // characters and equip
                if (choice == 0)
                { //bronze
                    c.myTexture = Util.combineTextures(c.myTexture, frameBronze);
                }
                else if (choice == 1)
                { //silver
                    c.myTexture = Util.combineTextures(c.myTexture, frameSilver);
                }
                else if (choice == 2)
                {//gold
                    c.myTexture = Util.combineTextures(c.myTexture, frameGold);
                }
                else if (choice == 3)
                {//plat
                    c.myTexture = Util.combineTextures(c.myTexture, framePlatinum);
                }
                else if (choice == 4)
                {//purple
                    c.myTexture = Util.combineTextures(c.myTexture, framePurple);
                }
                else if (choice > 4 || choice < 0)
                {
                    c.myTexture = Util.combineTextures(c.myTexture, frameBronze);
                }
            }
        }
        else
        {

            c.myTexture = Util.AddPentagramToTexture(c.myTexture, pentagram, frameType + 1);
        }


        // The frame index is inserted before the last four characters of the URL file name, so
        // "card.png" with frame 2 becomes "card2.png" under persistentDataPath/cards. Recording
        // the path and imgLocals lets the next request read the file instead of downloading it.
        if (saveLocally && !c.imgLocals[frameType])
        { //only if it has not been saved
            string fname = Path.GetFileName(url);
            fname = fname.Insert(fname.Length - 4, frameType.ToString());

            string localpath = Application.persistentDataPath + "//cards//";
            Directory.CreateDirectory(localpath);

            string localfullpath = localpath + fname;
            byte[] bytes = c.myTexture.EncodeToPNG();
    		
			File.WriteAllBytes(localfullpath, bytes);

            c.localFilePaths[frameType] = localfullpath;
            c.imgLocals[frameType] = true;
        }

    //for each load to cardDef don't set the sprite to null;
        c.internal_loadsprite(frameType, c.myTexture);




        if (sr != null && img == null)
        {
            sr.sprite = c.sprites[frameType];
        }
        if (sr == null && img != null)
        {
            img.sprite = c.sprites[frameType];
        }

        if (sr != null && img != null)
        {
            sr.sprite = c.sprites[frameType];
            img.sprite = c.sprites[frameType];
        }

        // The full texture is released after the sprite is built, and the card is removed from the
        // download list so waiting callers can proceed.
        c.myTexture = null;
        c.imgLoaded = false;
        curDownloadingCardList.Remove(c);





    }
    #endregion


    /// <summary>
    /// Cards with a download in flight; loadImage2CardDefFromUri adds and removes entries and waits
    /// on them.
    /// </summary>
    private List<CardMeta> curDownloadingCardList = new List<CardMeta>();


    /// <summary>
    /// Appended to every cloud call. The platform is always "android", and the version has its dots
    /// removed, so "1.4.2" is sent as "142".
    /// </summary>
    public void addCloudGlobalParameters(Dictionary<string, object> myDict) {
        myDict.Add("platform", "android");
        myDict.Add("version", CurrentBundleVersion.version.Replace(".", string.Empty));
        myDict.Add("build", HomeScreenManager.buildNumber);
        myDict.Add("appid", "grimm");
    }

    /// <summary>
    /// Clears the two metadata flags and cardsMetaList, then fetches quests, locations, cards,
    /// collections and battle messages in one getAllMetadata call. If the reply is an error or
    /// processing throws, the flags stay false and the meta-state timeout calls this again.
    /// </summary>
    public void Cloud_loadAllMetadata()
    {
        Debug.Log("TRYING TO LOAD METADATA...");
        float startTime = runningTime;
        questMetaDataLoaded = false;
        Debug.Log("questMetaDataLoaded " + questMetaDataLoaded);
        cardMetaDataLoaded = false;
        Debug.Log("cardMetaDataLoaded " + cardMetaDataLoaded);
        cardsMetaList.Clear();
        Debug.Log("cardMetaList.clear()");

        Dictionary<string, object> parameters = new Dictionary<string, object>();

        addCloudGlobalParameters(parameters);

        Debug.Log("load all metadata (cloud) ...");
        cloudMetaServerReturn = false;

        try{
            Debug.Log("Trying Cloud_loadAllMetaData");
            ParseCloud.CallFunctionAsync<IDictionary<string, IList>>("getAllMetadata", parameters).ContinueWith(t =>{
                Debug.Log("TRYING....");
                if (cloudMetaServerReturn)
                {
                    return;
                }
                cloudMetaServerReturn = true;

                Debug.Log("load all metadata (cloud) ...Returned");

                metaDataLoadingTime = runningTime - startTime;
                startTime = runningTime;

                // Parsing order matters only for the flags: quests set questMetaDataLoaded and
                // cards set cardMetaDataLoaded. An exception in a later step is logged but leaves
                // the earlier flags set.
                if (sUtil.isNotParseError(t))
                {
                    try
                    {
                        IDictionary<string, IList> returnDictionary = t.Result;

                        IList subLocList = returnDictionary["sublocations"];
                        IList locList = returnDictionary["locations"];
                        IList questData = t.Result["quests"];
                        IList messageData = t.Result["battleMessages"];
                        parseQuestMetaData(locList, subLocList, questData);

                        IList cardMetadata = returnDictionary["cards"];
                        Debug.Log("Client Successfully retrieved cards: " + cardMetadata.Count);
                        parseCardMetadata(cardMetadata);

                        IList collectionMetadata = returnDictionary["collection"];
                        Debug.Log("Client Successfully retrieved collections: " + collectionMetadata.Count);
                        ParseCollectionMetaData(collectionMetadata);

                        Debug.Log("ParseCollectionMetaData done");

                        parseBattleMessages(messageData);
                        Debug.Log("load allmetadata done");
                        metaDataProcessingTime = runningTime - startTime;

                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }

                }
            });
        }catch(Exception e) {
            Debug.Log("ERROR ON META LOADING");
            CheckInternetConnected();
            Debug.LogError("Cloud_loadAllMetadata\n" +e.Message.ToString());
        }

    }

    /// <summary>
    /// Appends to battleMessages without clearing it first.
    /// </summary>
    private void parseBattleMessages(IEnumerable messages)
    {
        foreach (ParseObject battleData in messages)
        {
            battleMessage newMessage = new battleMessage();
            newMessage.type = battleData.Get<int>("type");
            newMessage.message = battleData.Get<string> ("message");
            this.battleMessages.Add(newMessage);
        }
    }

    /// <summary>
    /// Expects quest rows grouped by season and then by episode, because a new SeasonMeta or
    /// EpisodeMeta is started only when the number changes from the previous row. For each row it
    /// finds its sublocation and location by linear scans and files the row under a location in the
    /// current episode. questMetaDataLoaded is set at the end.
    /// </summary>
    private void parseQuestMetaData(IEnumerable p_locations,IEnumerable p_sub_locations, IEnumerable questData){
        SeasonMeta curSeasonData=null;
        EpisodeMeta curEpisodeData=null;
        LocationMeta curLocationData;
        int episodeCounter = 0;
        int locationCount = 0;

        seasonsDict.Clear();
        foreach (ParseObject quest in questData){
			SubLocationMeta currentSubMeta = new SubLocationMeta ();
			currentSubMeta.loadFromServerObject (quest);

            //--Create new Season and add to seasonsDict
            bool dupFound = false;

            // A season number seen earlier but not on the previous row is logged and reused from
            // seasonsDict, and rows keep going into that season.
            if (curSeasonData == null || currentSubMeta.season != curSeasonData.number) {
				curSeasonData=new SeasonMeta();
				curSeasonData.number = currentSubMeta.season;
				if (!seasonsDict.ContainsKey (curSeasonData.number)) {
                    if (curSeasonData.number < 1)
                    {
                        eventSeasonCountOffset = 1;
                    }

					seasonsDict.Add (curSeasonData.number,curSeasonData);
					dupFound = true;
				} else {
					Debug.LogError(" current Season already existis="+curSeasonData.number);
					curSeasonData = seasonsDict [curSeasonData.number];
				}				
			}

            // dupFound forces a new episode when a season has just been created, even if the
            // episode number matches the previous row. For example, rows (season 1, episode 3)
            // then (season 2, episode 3) give season 2 its own episode 3.
            if(curEpisodeData == null || currentSubMeta.episode !=curEpisodeData.number || dupFound){
                //--Create new Episode and add to the season

                curEpisodeData = new EpisodeMeta();
                curEpisodeData.number = currentSubMeta.episode;
                curSeasonData.addEpisode(curEpisodeData);
				Util.logR(" currentEpisode="+curEpisodeData.number);
				dupFound=false;
                locationCount = 0;
			}

			//find location
			//Load Sub location

			string tempObjectID;
				// bgImgName keeps the text after the last '-' of the image URL, without ".png".
				// For example, ".../x-forest.png" gives "forest".
				foreach (ParseObject subloc in p_sub_locations) {
				tempObjectID = subloc.ObjectId;
				if (tempObjectID == currentSubMeta.subLocationID) {
					currentSubMeta.subLocationName = subloc.Get<string> ("name");
					currentSubMeta.locationID= sUtil.getIdFromServerObject (subloc,"locations");
					currentSubMeta.bgImgUrl = subloc.Get<ParseFile> ("image").Url;
					currentSubMeta.bgImgName = currentSubMeta.bgImgUrl.ToString();
					currentSubMeta.bgImgName = currentSubMeta.bgImgName.Substring (currentSubMeta.bgImgName.LastIndexOf ("-")+1).Replace(".png","");
					Util.logR(" subLocationName="+ currentSubMeta.subLocationName);
					break;
				}
			}
			if(currentSubMeta.locationID == null) {
				Debug.Log("newQuest.subLocationID not found "+currentSubMeta.subLocationID);
			}
			// Locations are matched by id within the current episode only. locationIdx is the
			// order of first appearance in that episode, pages counts its sublocations, and the
			// image and position fields are rewritten from the same row each time.
			foreach (ParseObject location in p_locations) {
				tempObjectID = location.ObjectId;
				if (tempObjectID == currentSubMeta.locationID) {
				currentSubMeta.locationName= location.Get<string> ("name");
					curLocationData = null;
                    for (int k = 0; k < curEpisodeData.locationsList.Count; k++)
                    {
                        if (curEpisodeData.locationsList[k].id == currentSubMeta.locationID)
                        {
                            curLocationData = curEpisodeData.locationsList[k];
                            break;
                        }
                    }
					if (curLocationData == null) {
						curLocationData = new LocationMeta ();
                        curEpisodeData.locationsList.Add(curLocationData);
                        curLocationData.locationIdx = locationCount;
                        locationCount++;
                    }
	                curLocationData.id = currentSubMeta.locationID;
	                curLocationData.name = currentSubMeta.locationName.Replace ("Malcolm", "Sir Malcolm");
                    curLocationData.pages += 1;
	                curLocationData.subLocations.Add (currentSubMeta);

                    curLocationData.imgUrl =sUtil.getFileUriServerObject(location,"image");
					curLocationData.imgName = curLocationData.imgUrl.ToString();
						curLocationData.imgName = curLocationData.imgName.Substring (curLocationData.imgName.LastIndexOf ("-")+1).Replace(".png","");
                    curLocationData.posX = sUtil.getIntServerObject(location, "posX");
                    curLocationData.posY = sUtil.getIntServerObject(location, "posY");
				}
			}

			 episodeCounter++;
		}
		Util.logR ("Quest Data loaded");
		questMetaDataLoaded = true;
		Util.logR ("seasonDataLoaded: "+metaDataloaded);
		Util.logR (" seasons: "+seasonsDict.Count);
	}

	/// <summary>
	/// Asks retrieveSpinnerGameLayout for a layout and copies the round lists, the common and
	/// uncommon lists, and maxCards into a WheelOfFortuneMeta. my_player.wheelDataLoaded goes true
	/// only after that succeeds; errors and null results leave it unchanged.
	/// </summary>
	public void LoadWheelOfFortuneData(int rarity){
		Debug.Log("Retrieving Wheel of Fortune Data");
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add ("user_id", my_player.playerObjectId);
		parameters.Add ("rarity", rarity);
		parameters.Add ("selectedCard", my_player.wheelCardSelectedId);

		addCloudGlobalParameters(parameters);

		ParseCloud.CallFunctionAsync<IDictionary<string, object>>("retrieveSpinnerGameLayout", parameters).ContinueWith(t =>
		{

			try{
				if (sUtil.isNotParseError(t))
				{
					if (t.Result == null)
					{
						Debug.Log("<color=#ffa500ff>No Results</color>");
					}else{
						IDictionary<string, object> result = t.Result;

						WheelOfFortuneMeta meta = new WheelOfFortuneMeta ();
						meta.objectId = result ["historyId"].ToString();
						int i = 0;
						meta.positionId = System.Convert.ToString(result ["positionId"]);
						IList tempList =(IList) result ["firstRound"];
						for (i = 0; i < tempList.Count; i++) {
							meta.firstRound.Add(System.Convert.ToString(tempList[i]));
						}
						tempList.Clear();
						tempList =(IList) result ["secondRound"];
						for (i = 0; i < tempList.Count; i++) {
							meta.secondRound.Add(System.Convert.ToString(tempList[i]));
						}
						tempList.Clear();
						tempList =(IList) result ["thirdRound"];
						for (i = 0; i < tempList.Count; i++) {
							meta.thirdRound.Add(System.Convert.ToString(tempList[i]));
						}
						tempList.Clear();
						tempList =(IList) result ["common"];
						for (i = 0; i < tempList.Count; i++) {
							meta.common.Add(System.Convert.ToString(tempList[i]));
						}
						tempList.Clear();
						tempList =(IList) result ["uncommon"];
						for (i = 0; i < tempList.Count; i++) {
							meta.uncommon.Add(System.Convert.ToString(tempList[i]));
						}
						meta.maxCards = System.Convert.ToInt32 (result ["maxCards"]);

						my_player.wheelGameData = meta;
						my_player.wheelDataLoaded = true;
						Debug.Log("WheelOfFortuneMeta loaded");
					}

				}	
			}catch(Exception e){
				Debug.Log("ERROR ON SPIINER LOADING");
                Debug.Log(e.ToString());
			}

		});
	}

	/// <summary>
	/// Fetches the spinnerHistory row whose id came from the layout load, records the winning card
	/// pointer, didPlay and gold spent, and saves. It needs LoadWheelOfFortuneData to have filled
	/// wheelGameData first.
	/// </summary>
	public void SaveWheelOfFortuneData(int gold ,string winningCardId){
		Debug.Log("Saving WheelOfFortune Data");

		try{
			ParseQuery<ParseObject> query = ParseObject.GetQuery ("spinnerHistory");
			query.GetAsync (my_player.wheelGameData.objectId).ContinueWith (t => {
				ParseObject spinnerHistory = t.Result;
				spinnerHistory ["winningCardId"] = ParseObject.CreateWithoutData ("cards",winningCardId);
				spinnerHistory ["didPlay"] = true;
				spinnerHistory ["goldSpent"] = gold;
				spinnerHistory.SaveAsync ();
			});	
		}catch(Exception e){
			Debug.Log("ERROR ON SPINNER SAVE");
            Debug.Log(e.ToString());
		}
	}

	/// <summary>
	/// The list is cleared at once and filled later when the query returns, so readers see an empty
	/// list in between.
	/// </summary>
	public void LoadLeaderboards_Daily(){
		Debug.Log("Retrieving Leaderboards : Daily");
		my_player.leaderboard_DailyMeta.Clear ();

		ParseQuery<ParseObject> query = ParseObject.GetQuery ("leaderboards_Daily");
		query.FindAsync ().ContinueWith (t => {
			try{
				if (sUtil.isNotParseError(t))
				{
					IEnumerable<ParseObject> results = t.Result;

					foreach (ParseObject lbd_dail in results) {
						leaderboardMeta dailyDailyMeta = new leaderboardMeta ();
                        dailyDailyMeta.classId = lbd_dail.Get<int>("class");
                        dailyDailyMeta.playerId = lbd_dail.Get<ParseObject> ("playerId").ObjectId;
						dailyDailyMeta.playerName = lbd_dail.Get<string> ("playerName");
						dailyDailyMeta.rank = lbd_dail.Get<int> ("rank");
						dailyDailyMeta.wins = lbd_dail.Get<int> ("playerTotalWins");
						my_player.leaderboard_DailyMeta.Add (dailyDailyMeta);
					}

					Debug.Log("Retrieved Leaderboards : Daily");
				}

			}catch(Exception e){
				Debug.Log("ERROR ON LOADING LB_DAILY");
                Debug.Log(e.ToString());
			}
		});
	}
	#endregion

	#region noti
	/// <summary>
	/// Raised by Cloud_loadPlayerData for an existing player with an avatar; Update consumes it.
	/// </summary>
	public bool isPlayerLoaded;

	/// <summary>
	/// Server time from the last player load plus runningTime. For example, a server time of
	/// 12:00:00 and runningTime of 90 give 12:01:30.
	/// </summary>
	public DateTime GetCurrentServerTime(){
		return my_player.serverDateTime.AddSeconds (runningTime);
	}

	DateTime pauseTime;
	DateTime resumeTime;
	/// <summary>
	/// On pause, records the time and schedules local notifications when a player is loaded and
	/// notifications are on. On resume, it cancels them, reconnects chat when the chain is idle,
	/// and measures the gap: over totalSecondsAllowedWhenPaused, or negative, restarts after 0.3 s
	/// unless a purchase is in progress; otherwise the gap is added to runningTime and the top bar
	/// is refreshed.
	/// </summary>
	void OnApplicationPause (bool pauseStatus)
	{
		if (pauseStatus) {
			this.pauseTime = System.DateTime.Now;
           
            if (!my_player.isNotificationOff && playerDataLoaded)
            {
                Util.ScheduleAllLocalNotifications();
            }
        }
        else {
            //This will bring our app to the front in case for example we're Rate The App in a separate window.

            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }

            if(!chatConnected && this.state == this.s_idle)
            {
                InitPhotonChat();
            }

            if (playerDataLoaded)
            {
                LocalNotificationUtil.CancelAllLocalNotifications();
            }

            this.resumeTime = System.DateTime.Now;

			// A pause time that was never recorded keeps DateTime's default year, which passes
			// this check, so the gap becomes 2 seconds.
			if (pauseTime.Year <= 2014) { //hack coz we don't want this happening when game has just started

				pauseTime = resumeTime.AddSeconds (-2);
			}

			TimeSpan difference = resumeTime.Subtract (pauseTime);
			int differenceSeconds = (int)(difference.TotalSeconds);

			if (differenceSeconds > totalSecondsAllowedWhenPaused || differenceSeconds < 0) { //if the app was in the background longer than allowed
                //Check to see if we are making purchase before restarting
                if (!Store_Canvas.isMakingPurchase)
                {
                    Debug.Log("Restarting Game");
                    Invoke("restartGame", 0.3f);
                }
            } else {
				// Keeps GetCurrentServerTime in step with the time spent in the background. For
				// example, a 45 second pause adds 45 to runningTime.
				runningTime += differenceSeconds;

				TopBar_Canvas topbar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;

				if (topbar != null && my_player != null) {
					topbar.init ();
				}
			}


            Store_Canvas.isMakingPurchase = false;

			// Disables game services sign-in for later starts when the local user is not
			// authenticated.
			if (!Social.localUser.authenticated) {
				PlayerPrefs.SetInt (Values.disableGPGS, 1);
			}

		}
	}

	//CALLED BETWEEN GAME RESTARTS
	public void restartGame(){
        // Clears the static guards and the singleton, destroys this object by its clone name,
        // resets back-button tracking and loads the home screen. The next Instance access creates
        // a fresh object whose Start runs the whole loading chain again.
        Debug.Log("RESTARTING");
        instance = null;
        justRestart = true;
		runOnce = false;
		loadOnce = false;
		loadAnotherOnce = false;
		Destroy (GameObject.Find ("Server(Clone)"));
		HomeScreenManager.loaded = false;

        HomeScreenManager.showOnce = true;

        Util.backButtonLastScene = Values.scenes[Values.scn_homeScreen]; //HIS IS IMPORTANT, OR ELSE YOU'RE GONNA HAVE TO RESTART TWICE
        Util.backButtonCurrentScene = Values.scenes[Values.scn_homeScreen];
        Util.ResetPhysicalBackButton();

        Util.loadScene(Values.scenes[Values.scn_homeScreen]);
	}
	#endregion

	#region NotificationCloudData

	public void CreateNotification(
	string playerId ,
	int type ,
	string description ,
	string enemyPlayerId ,
	string enemyName ,
	string playerCardId ,
	bool playerWon ) {

        // Creates a row in "playerNotifications", the class LoadNotifications queries by
        // enemyPlayerId. The empty row is saved first and filled and saved again in the
        // continuation. playerWon is taken from pvpServerData.pvpOpponentData.attackerWon, not
        // from the parameter.
        Debug.Log("Creating new Notification");
		ParseObject player = ParseObject.CreateWithoutData ("player", playerId);
		ParseObject enemy = ParseObject.CreateWithoutData ("player", enemyPlayerId);
		ParseObject playerCard = ParseObject.CreateWithoutData ("playerCards", playerCardId);
		ParseObject stolenCard = null;
		ParseObject stolenCardMeta = null;

		// When a victim is chosen, the stolen card instance and meta are attached, and the chosen
		// card is copied into the PvP opponent data.
		if (my_player.chosenVictim != null) {
			stolenCard = ParseObject.CreateWithoutData ("playerCards", my_player.chosenVictim.chosenCard.cardDataObjectId);
			pvpServerData.pvpOpponentData.stolenCard = my_player.chosenVictim.chosenCard;
			stolenCardMeta = ParseObject.CreateWithoutData ("cards", my_player.chosenVictim.chosenCard.cardMetaId);
		}

		ParseObject newNot = new ParseObject ("playerNotifications");

        try {
            newNot.SaveAsync().ContinueWith(r =>
            {
                if (sUtil.isNotParseError(r))
                {
                    newNot["Type"] = type;
                    if (playerId != null)
                    {
                        newNot["playerId"] = player;
                    }
                    if (description != null)
                    {
                        newNot["Description"] = description;
                    }
                    if (enemyPlayerId != null)
                    {
                        newNot["enemyPlayerId"] = enemy;
                    }

                    if (enemyName != null)
                    {
                        newNot["enemyName"] = enemyName;
                    }
                    if (playerCardId != null)
                    {
                        newNot["playerCardId"] = playerCard;
                    }

                    if (stolenCard != null)
                    {
                        newNot["stolenCard"] = stolenCard;
                    }
                    if (stolenCardMeta != null)
                    {
                        newNot["stolenCardMeta"] = stolenCardMeta;
                    }

                    newNot["playerWon"] = pvpServerData.pvpOpponentData.attackerWon;

                    newNot.SaveAsync();
                }
                else
                {
                    Debug.Log("Unable to Create New playerNotification");
                }
            });
        }
        catch(Exception e) {
            Debug.Log("ERROR ON CREATING NOTI");
            Debug.Log(e.ToString());
        }

	}

	public void CreateNoti(
		string playerID ,
		int type ,
		string message ,
		string attackerID ,
		string attackerName ,
        bool playerWon = false,
        string cardDataID = null,
		string cardMetaID = null,
        string enemyAvatarMetaId = "",
        string enemyAvatarCardId = "",
        int enemyLevel = 0
    ) {
		// Writes a row to "playerNotification", the class LoadDailyNews reads. Types other than 1,
		// 2 and 20 are also added to my_player.listOfNotis at once, with the current server time,
		// so they show before the save finishes.
		Debug.Log ("CREATING NOTIFICATION");
		ParseObject player = ParseObject.CreateWithoutData ("player", playerID);
		ParseObject attacker = null;
		if(attackerID != null) {
			attacker =  ParseObject.CreateWithoutData ("player", attackerID);
		}
		ParseObject cardData =  null;
		if(cardDataID != null) {
			cardData =  ParseObject.CreateWithoutData ("playerCards", cardDataID);
		}
		ParseObject cardMeta =  null;
		if(cardMetaID != null) {
			cardMeta =  ParseObject.CreateWithoutData ("cards", cardMetaID);
		}

        ParseObject enemyAvatarMeta = null;
        // Empty avatar ids are the default and leave those pointers unset.
        if (enemyAvatarMetaId != string.Empty)
        {
            enemyAvatarMeta = ParseObject.CreateWithoutData("cards", enemyAvatarMetaId);
        }
        ParseObject enemyAvatarCard = null;
        if (enemyAvatarCardId != string.Empty)
        {
            enemyAvatarCard = ParseObject.CreateWithoutData("playerCards", enemyAvatarCardId);
        }

        NotificationMeta notiMeta = new NotificationMeta();

        if (type != 1 && type != 2 && type != 20){ //Exclude central and tournament notis
            notiMeta.createdAt = GetCurrentServerTime();
            notiMeta.playerID = playerID;
            notiMeta.type = type;
            notiMeta.message = message;
            notiMeta.attackerID = string.Empty;
            notiMeta.attackerName = attackerName;
            notiMeta.playerWon = false;
            if (!string.IsNullOrEmpty(cardDataID))
            {
                notiMeta.cardDataID = cardDataID;
            }
            else
            {
                notiMeta.cardDataID = string.Empty;
            }
            if (!string.IsNullOrEmpty(cardMetaID))
            {
                notiMeta.cardMetaID = cardMetaID;
            }
            else
            {
                notiMeta.cardMetaID = string.Empty;
            }

            if (!my_player.listOfNotis.Contains(notiMeta))
            {
                my_player.listOfNotis.Add(notiMeta);
            }
        }

		ParseObject newNoti = new ParseObject ("playerNotification");

		newNoti.SaveAsync ().ContinueWith (r => {
			if (sUtil.isNotParseError(r))
			{
				newNoti ["type"] = type;
				if (player != null){
					newNoti ["playerId"] =player;
				}
				newNoti ["message"] = message;
				if (attacker != null){
					newNoti ["enemyId"] = attacker;
				}
				if (attackerName != null) {
					newNoti ["enemyName"] = attackerName;
				}

				if (cardData != null) {
					newNoti ["cardData"] = cardData;
				}
				if (cardMeta != null) {
					newNoti ["cardMeta"] = cardMeta;
				}

                if (enemyAvatarMeta != null)
                {
                    newNoti["enemyAvatarMetaId"] = enemyAvatarMeta;
                }
                if (enemyAvatarCard != null)
                {
                    newNoti["enemyAvatarCardId"] = enemyAvatarCard;
                }
                // A level of 0 is not stored; LoadDailyNews reads a missing enemyLevel as 1.
                if (enemyLevel != 0)
                {
                    newNoti["enemyLevel"] = enemyLevel;
                }
                newNoti ["playerWon"] = playerWon;

                // Links the saved ParseObject to the local entry added above, so later changes can
                // act on the server row.
                if (type != 1 && type != 2 && type != 20)
                { //Exclude central and tournament notis

                    foreach (NotificationMeta noti in my_player.listOfNotis)
                    {
                        if (noti == notiMeta)
                        {
                            noti.notiPO = newNoti;
                            break;
                        }
                    }

                }

               newNoti.SaveAsync();
			}else{
				Debug.Log("ERROR ON CREATING NOTI 2:");
                Debug.Log("Unable to Create New playerNotification");
			}

		});

	}

	#endregion

	#region PLAYER NOTIFICATIONS
	/// <summary>
	/// Fetches the newest 20 "playerNotification" rows for this player, newest first, into a list
	/// that is replaced at once. Missing fields get defaults: type 0, empty ids and text, playerWon
	/// false, level 1. doneLoadingDailyNews is set on success and on error, so the chain never
	/// stops here.
	/// </summary>
	public void LoadDailyNews(){
		try{
			doneLoadingDailyNews = false;

			float startTime = runningTime;

			ParseObject player = ParseObject.CreateWithoutData ("player",my_player.playerObjectId);
			ParseQuery<ParseObject> query = ParseObject.GetQuery ("playerNotification").WhereEqualTo ("playerId", player).OrderByDescending ("createdAt").Limit (20);
            my_player.listOfNotis = new List<NotificationMeta>();
            query.FindAsync().ContinueWith(t =>{
                if (sUtil.isNotParseError(t))
                {
                    IEnumerable<ParseObject> result = t.Result;

                    foreach (ParseObject newNoti in result)
                    {
                        NotificationMeta newMeta = new NotificationMeta();

                        newMeta.notiPO = newNoti;

                        if (newNoti.ContainsKey("type"))
                        {
                            newMeta.type = newNoti.Get<int>("type");
                        }
                        else
                        {
                            newMeta.type = 0;
                        }
                        if (newNoti.ContainsKey("enemyId"))
                        {
                            ParseObject pointerObject = newNoti.Get<ParseObject>("enemyId");
                            newMeta.attackerID = pointerObject.ObjectId;
                        }
                        else
                        {
                            newMeta.attackerID = string.Empty;
                        }


                        if (newNoti.ContainsKey("enemyName"))
                        {
                            newMeta.attackerName = newNoti.Get<string>("enemyName");
                        }
                        else
                        {
                            newMeta.attackerName = string.Empty;
                        }

                        if (newNoti.ContainsKey("message"))
                        {
                            newMeta.message = newNoti.Get<string>("message");
                        }
                        else
                        {
                            newMeta.message = string.Empty;
                        }

                        if (newNoti.ContainsKey("playerWon"))
                        {
                            newMeta.playerWon = newNoti.Get<bool>("playerWon");
                        }
                        else
                        {
                            newMeta.playerWon = false;
                        }

                        if (newNoti.ContainsKey("cardData"))
                        {
                            ParseObject pointerObject = newNoti.Get<ParseObject>("cardData");
                            newMeta.cardDataID = pointerObject.ObjectId;
                        }
                        else
                        {
                            newMeta.cardDataID = string.Empty;
                        }
                        if (newNoti.ContainsKey("cardMeta"))
                        {
                            ParseObject pointerObject = newNoti.Get<ParseObject>("cardMeta");
                            newMeta.cardMetaID = pointerObject.ObjectId;
                        }
                        else
                        {
                            newMeta.cardMetaID = string.Empty;
                        }

                        if (newNoti.ContainsKey("enemyAvatarMetaId"))
                        {
                            ParseObject pointerObject = newNoti.Get<ParseObject>("enemyAvatarMetaId");
                            newMeta.attackerAvatarID = pointerObject.ObjectId;
                        }
                        else
                        {
                            newMeta.attackerAvatarID = string.Empty;
                        }
                        if (newNoti.ContainsKey("enemyAvatarCardId"))
                        {
                            ParseObject pointerObject = newNoti.Get<ParseObject>("enemyAvatarCardId");
                            newMeta.attackerAltAvatarID = pointerObject.ObjectId;
                        }
                        else
                        {
                            newMeta.attackerAltAvatarID = string.Empty;
                        }
                        if (newNoti.ContainsKey("enemyLevel"))
                        {
                            newMeta.attackerLevel = newNoti.Get<int>("enemyLevel");
                        }
                        else
                        {
                            newMeta.attackerLevel = 1;
                        }

                        // Falls back to the device's local time when the row has no creation time.
                        newMeta.createdAt = newNoti.CreatedAt.GetValueOrDefault(System.DateTime.Now);
                        if (!my_player.listOfNotis.Contains(newMeta))
                        {
							my_player.listOfNotis.Add(newMeta);
						}
					}

					doneLoadingDailyNews = true;

					dailyNewsLoadingTime = runningTime - startTime;
				}else{
					Debug.Log("Unable to retrieve notifications");
					doneLoadingDailyNews = true;
				}

			});
		}catch(Exception e){
            Debug.Log("ERROR ON LOADING DAILY NEWS");
            CheckInternetConnected();
            Debug.LogError(e.ToString());
		}
	}

	#endregion
	#region ATTACKER_NOTIFICATIONS
	/// <summary>
	/// Loads "playerNotifications" rows in which this player is enemyPlayerId. Each row's playerId
	/// is the other player, stored as the attacker id, and missing names or descriptions are filled
	/// with fixed text. doneLoadingNotification is set only on success.
	/// </summary>
	public void LoadNotifications(){
		doneLoadingNotification = false;
		this.my_player.listOfAttackers= new List<AttackerMeta>();

		ParseObject player = ParseObject.CreateWithoutData ("player",this.my_player.playerObjectId);
		ParseQuery<ParseObject> query = ParseObject.GetQuery ("playerNotifications").WhereEqualTo ("enemyPlayerId",player);
		try{
		query.FindAsync().ContinueWith (t => {
            if (sUtil.isNotParseError(t))
            {
			IEnumerable<ParseObject> results = t.Result;
			Debug.Log("Found Player Notifications");

			foreach (ParseObject results3 in results) {
					
				ParseObject enemyPlayer = results3.Get<ParseObject> ("playerId");
				string enemyPlayerId = enemyPlayer.ObjectId;	

				string enemyName = string.Empty;

				if(results3.ContainsKey("enemyName")) {
					enemyName = results3.Get<string> ("enemyName");
				}else{
					enemyName = "UnknownPlayer";
				}

				string enemy_avatarMetaId = string.Empty;
                if(results3.ContainsKey("enemyAvatarMetaId")) {
                	ParseObject enemyAvatarPlayer = results3.Get<ParseObject> ("enemyAvatarMetaId");
					enemy_avatarMetaId = enemyAvatarPlayer.ObjectId;
				} else {
					enemy_avatarMetaId = string.Empty;
				}

				string message = string.Empty;
				if(results3.ContainsKey("Description")) {
					message = results3.Get<string> ("Description");
                    if(message == string.Empty)
                    {
                        message = "You have been blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah";
                    }
				}else{
					message = "You have been blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah";
				}

				bool playerWon = false;
                if(results3.ContainsKey("playerWon")) {
                    playerWon = results3.Get<bool> ("playerWon");
				}else{
					playerWon = false;
				}

				string stolenCardID = string.Empty;
                if(results3.ContainsKey("stolenCard")) {
                    ParseObject card = results3.Get<ParseObject> ("stolenCard");
					stolenCardID = card.ObjectId;
				}else{
					stolenCardID = string.Empty;
				}
				string stolenCardMetaID = string.Empty;
                if(results3.ContainsKey("stolenCardMeta")) {
                    ParseObject cardMeta = results3.Get<ParseObject> ("stolenCardMeta");
					stolenCardMetaID = cardMeta.ObjectId;
				}else{
					stolenCardMetaID = string.Empty;
				}


				AttackerMeta newMeta = new AttackerMeta ();
				newMeta.desc = message;
				newMeta.objectID = enemyPlayerId;
				newMeta.notificationObject = results3;
				newMeta.isVictor = playerWon;
				newMeta.stolenCardID = stolenCardID;
				newMeta.stolenCardMetaID = stolenCardMetaID;

				//Logic here to pick out duplicates
				if(!my_player.listOfAttackers.Contains(newMeta)) {
					this.my_player.listOfAttackers.Add(newMeta);
				}
			}

			doneLoadingNotification = true;

            }else{
                Debug.Log("Unable to retrieve Player Notifications");
            }

		});
		}catch(Exception e){
			Debug.Log(e.ToString());
		}
	}

    //this function cleans up images
    public void CleanUpImages() {
		// Keeps sprites for card metas used by any card in the player's deck and sets every other
		// meta's sprites to null. Those images then have to be loaded again the next time they are
		// shown.
		Debug.Log ("Cleaning up images to free memory");
		//Get all active cards from the player's decks
		List<CardData> keepCardList = new List<CardData>(); //we should keep all cards in our deck!

		//get full list of cards in
		foreach (KeyValuePair<string, CardData> cd in my_player.myDeck.Cards) {
			CardData tempCard = cd.Value;
			if (!keepCardList.Contains (tempCard)) {
				keepCardList.Add (tempCard);
			}
		}

		foreach(KeyValuePair<string,CardMeta> c in cardsMetaList){ 
			bool doNotDiscard =false;
			CardMeta cm = c.Value;

			//Check if approved list
			for (int i=0;i<keepCardList.Count; i++) {
				if (cm.objectID == keepCardList [i].cardMetaId) {
					doNotDiscard = true;
					break;
				}
			}

			if (!doNotDiscard) {
				for(int i=0;i<cm.sprites.Length;i++){

					if (cm.sprites [i] != null){
						cm.sprites [i] = null;
					}
				}
			}
				}
			}
	#endregion

	/// <summary>
	/// Needs my_player.chosenVictim from GetPlayerToSteal. The stolen card is added locally to
	/// myCards and newCards, and the victim's card row is moved to this player, out of any deck and
	/// marked new, then saved.
	/// </summary>
	public void SwapCardData(CardData cardToSwap) {

		string newCardDataObjectId = cardToSwap.cardDataObjectId;
		cardToSwap.isNew = true;
		cardToSwap.cardInstanceRecord = my_player.chosenVictim.chosenCardPO;
		if (!my_player.myCards.Cards.ContainsKey (cardToSwap.cardDataObjectId)) {
            my_player.myCards.Cards.Add (cardToSwap.cardDataObjectId, cardToSwap);
		}
		if (!my_player.newCards.Contains (cardToSwap)) {
			my_player.newCards.Add (cardToSwap);
		}

		ParseObject playerCard = my_player.chosenVictim.chosenCardPO;
		ParseObject parsePlayer = ParseObject.CreateWithoutData ("player",my_player.playerObjectId);

		playerCard["playerId"] = parsePlayer;
		playerCard["inDeck"] = false;
		playerCard["isNew"] = true;
		playerCard.SaveAsync().ContinueWith(t=>{
			if (sUtil.isNotParseError(t))
			{
				Debug.Log("Done Swapping Card");
			}
		});
	}

	/// <summary>
	/// Rebuilds every constant table in Values from the "constants" class on each call. Rows are
	/// routed by their "constant" field, and each table is keyed by "number". constantLoaded is set
	/// on success and on error, so the chain continues either way.
	/// </summary>
	public void LoadConstantTable(){ //these are parameters that do not have a lot of data
				
			try{
			float startTime = runningTime;

					ParseQuery<ParseObject> query = ParseObject.GetQuery("constants");
					query.FindAsync().ContinueWith(t =>{

                        if (sUtil.isNotParseError(t))
					{
							Debug.Log("Inside Loading Constant");
						IEnumerable<ParseObject> results = t.Result;

						Values.cardType = new Dictionary<int, string>();
						Values.abilityDesc = new Dictionary<int, string>();
						Values.rarityType = new Dictionary<int, string>();
						Values.symbolType = new Dictionary<int, string>();
						Values.abilityType = new Dictionary<int, string>();
						Values.gameType = new Dictionary<int, string>();
						Values.collectionType = new  Dictionary<int, string>();
							Values.matchingDeckLayout = new Dictionary<int, string>();
							Values.pvpBattleType = new Dictionary<int, string>();
							Values.storeType = new Dictionary<int, string>();
							Values.platformType = new Dictionary<int, string>();
							Values.priceType = new Dictionary<int, string>();
							Values.notificationType = new Dictionary<int, string>();
							Values.levelUpIncentives = new Dictionary<int, LeveledUpIncentiveMeta> ();
                            Values.hiddenObjBGList = new Dictionary<string, Uri>();

                            Values.abilityNames = new List<string>();
							Values.abilityDescribed = new List<string>();
							// Ability names and descriptions are pre-filled with "Unknown" for
							// Values.totalAbilities slots and use 1-based numbers. For example,
							// number 1 writes index 0.
							for(int i=0;i<Values.totalAbilities;i++){
								Values.abilityNames.Add("Unknown");
								Values.abilityDescribed.Add("Unknown");
							}

                        foreach (ParseObject constant in results)
						{
							if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="cardtype" 
								&& constant.ContainsKey("number") && constant.ContainsKey("value")){
								Values.cardType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
							}
							if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="abilities" ){
								if(constant.ContainsKey("number") && constant.ContainsKey("comments")){
									Values.abilityDesc.Add(constant.Get<int>("number"),constant.Get<string>("comments"));
								}
								if(constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.abilityType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey("number") && constant.ContainsKey("label")){
									Values.abilityNames[constant.Get<int>("number")-1] = constant.Get<string>("label");
								}
								if(constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.abilityDescribed[constant.Get<int>("number")-1] = constant.Get<string>("value");
								}
							}
							if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="rarity" 
								&& constant.ContainsKey("number") && constant.ContainsKey("value")){
								Values.rarityType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
							}
							if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="symbols" 
								&& constant.ContainsKey("number") && constant.ContainsKey("value")){
								Values.symbolType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
							}
							if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="minigame" 
								&& constant.ContainsKey("number") && constant.ContainsKey("value")){
								Values.gameType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
							}
							if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="collectionType" 
								&& constant.ContainsKey("number") && constant.ContainsKey("value")){
								Values.collectionType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
							}
								if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="Matching Deck Layout" 
									&& constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.matchingDeckLayout.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="PVP Battle Type" 
									&& constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.pvpBattleType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="storeType" 
									&& constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.storeType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="platform" 
									&& constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.platformType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="priceType" 
									&& constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.priceType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey("constant") && constant.Get<string>("constant")=="NotificationType" 
									&& constant.ContainsKey("number") && constant.ContainsKey("value")){
									Values.notificationType.Add(constant.Get<int>("number"),constant.Get<string>("value"));
								}
								if(constant.ContainsKey ("constant") && constant.Get<string> ("constant") == "levelup") {
									int number = 0;
									Debug.Log ("STARTED LOADING CONSTANT");
									if (constant.ContainsKey ("number")) {
										number = constant.Get<int> ("number");
									} else {
										number = 0;
									}

									LeveledUpIncentiveMeta constantForLevelUp = new LeveledUpIncentiveMeta ();
									constantForLevelUp.LoadIncentivesMeta (constant);

									Debug.Log (" DONE LOADING CONSTANT");
									// Level-up rows with a repeated number keep the first one. A
									// row without a number is stored under 0.
									if (!Values.levelUpIncentives.ContainsKey(number)) { //check for duplicates!
										Debug.Log ("NO DUP FOUND");
										Values.levelUpIncentives.Add (number,constantForLevelUp);
									}
								}
							// The background URL comes from the "filname" file field, keyed by the
							// row's value.
							if (constant.ContainsKey ("constant") && constant.Get<string> ("constant") == "hiddenObjBG"
								&& constant.ContainsKey ("value")) {
								Values.hiddenObjBGList.Add (constant.Get<string> ("value"), constant.Get<ParseFile> ("filname").Url);
							}
                            if (constant.ContainsKey("constant") && constant.Get<string>("constant") == "questmap"
                                && constant.ContainsKey("value"))
                            {
                                Values.comingSoonImgURL = constant.Get<ParseFile>("filname").Url;
                            }
                        }

						constantLoaded = true;
						}else{
							constantLoaded = true;
						}
			            constantLoadingTime = runningTime - startTime;

					});
			}catch(Exception e){
                CheckInternetConnected();
                Debug.LogError(e.ToString());
			}	
	}

	/// <summary>
	/// Returns the first locked episode in three passes. Pass one, over episodes up to
	/// questEpisodeLockIdx1, stops at any sublocation with no quest record or no rewards. Pass two,
	/// up to questEpisodeLockIdx2, stops at one with at most one reward. Pass three, over all
	/// episodes, stops at one with at most two. Passes two and three return the larger of their
	/// lock index and the current episode. All cleared returns the episode count.
	/// </summary>
	public int getLockEpisodeIdx(int seasonIdx){
		PlayerData curPlayer = my_player;
        SeasonMeta season = seasonsDict[seasonIdx];
        PlayerQuestData playerQuestdata;

        int lockIdx = 0;
        string _sub_location_id;
        // Both lock indices are clamped to the last episode. For example, with 3 episodes and a
        // lock index of 5, the pass stops at episode 2.
        int _firstLockIdx = Mathf.Min(Values.questEpisodeLockIdx1, seasonsDict[seasonIdx].myEpisodes.Count - 1);
        int _secondLockIdx = Mathf.Min(Values.questEpisodeLockIdx2, seasonsDict[seasonIdx].myEpisodes.Count - 1);

        for (int e = 0; e <=_firstLockIdx; e++)
        {
            for (int l = 0; l < seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count; l++)
            {
                for (int j = 0; j < seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations.Count; j++)
                {
                    _sub_location_id = seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[j].questMapObjectId;
                    if (curPlayer.questsDict.ContainsKey(_sub_location_id))
                    {
                        playerQuestdata = curPlayer.questsDict[_sub_location_id];
                        if (playerQuestdata.rewardsArray.Count == 0)
                        {
                            return e;
                        }
                    } else { 
                        return e;
                    }
                }
            }
        }
        // Example: with a first lock index of 2, if every sublocation in episodes 0 to 2 has a
        // reward but one in episode 1 has only one, this pass returns 2, not 1.
        lockIdx = _firstLockIdx;
        for (int e = 0; e <= _secondLockIdx; e++)
        {
            if (e > lockIdx) lockIdx = e;
            for (int l = 0; l < seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count; l++)
            {
                for (int j = 0; j < seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations.Count; j++)
                {
                    _sub_location_id = seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[j].questMapObjectId;
                    if (curPlayer.questsDict.ContainsKey(_sub_location_id))
                    {
                        playerQuestdata = curPlayer.questsDict[_sub_location_id];
                        if (playerQuestdata.rewardsArray.Count <= 1)
                        {
                            return lockIdx;
                        }
                    }
                    else { 
                        return lockIdx;
                    }
                }
            }
        }
        lockIdx = _secondLockIdx;
        for (int e = 0; e < seasonsDict[seasonIdx].myEpisodes.Count; e++)
        {
            if (e > lockIdx)
                lockIdx = e;
            for (int l = 0; l < seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count; l++)
            {
                for (int j = 0; j < seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations.Count; j++)
                {
                    _sub_location_id = seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[j].questMapObjectId;
                    if (curPlayer.questsDict.ContainsKey(_sub_location_id))
                    {
                        playerQuestdata = curPlayer.questsDict[_sub_location_id];
                        if (playerQuestdata.rewardsArray.Count <= 2)
                        {
                            return lockIdx;
                        }
                    }
                    else { 
                        return lockIdx;
                    }
                }
            }
        }
        return seasonsDict[seasonIdx].myEpisodes.Count;
    }

    /// <summary>
    /// Only the first sublocation of each location is checked. The first location whose first
    /// sublocation has no quest record or no rewards is returned; if all are done, the location
    /// count is returned.
    /// </summary>
    public int getLockLocationIdx(int seasonIdx, int episodeIdx)
    {
        PlayerData curPlayer = my_player;
        PlayerQuestData playerQuestdata;
        List<LocationMeta> locationList = seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList;
        string subLocationId;
        for (int l = 0; l < locationList.Count; l++)
        {
            subLocationId = locationList[l].subLocations[0].questMapObjectId;
            if (curPlayer.questsDict.ContainsKey(subLocationId))
            {
                playerQuestdata = curPlayer.questsDict[subLocationId];
                if (playerQuestdata.rewardsArray.Count == 0)
                {
                    return l;
                }
            }
            else
            {
                return l;
            }
        }
        return locationList.Count;
    }

    /// <summary>
    /// Trims, then rejects empty names and any character other than letters, digits or whitespace.
    /// For example, "Ann 2" is sent to the server and "Ann_2" is rejected locally. The answer is
    /// passed through static flags on both ChooseAvatar and ProfilePanel, which those screens poll.
    /// </summary>
    public void ValidateUsername(string name){
		name = name.Trim ();   //Remove all leading and trailing white spaces

		Regex reg = new Regex("[^a-zA-Z0-9\\s]"); //Only allow charactes Alphanumeric and spaces

		if(reg.IsMatch(name) || name == string.Empty){
			ChooseAvatar.invalidName = true;
			ProfilePanel.isNameInvalid = true;
		}else{
			try{
				
				Dictionary<string, object> parameters = new Dictionary<string, object>();

				parameters.Add ("username", name);

                addCloudGlobalParameters(parameters);

                ParseCloud.CallFunctionAsync<IDictionary<string, object>>("validateUsername", parameters).ContinueWith(t => {

					if (sUtil.isNotParseError(t))
					{
						if (t.Result == null) {
							Debug.Log(t.Exception);
						} else {
							IDictionary<string, object> result = t.Result;

							// Only an isUnique of true marks the name valid; a null result only
							// logs and sets neither flag.
							if((bool)result["isUnique"] == true) {
								ChooseAvatar.validName = true;
								ProfilePanel.isNameValid = true;
							} else {
								ChooseAvatar.invalidName = true;
								ProfilePanel.isNameInvalid = true;
							}
						}
					}
				});
			}
			catch(Exception e) {
				Debug.Log(e.Message);
			}
		}
	}

    /// <summary>
    /// A missing key or a value that does not parse falls back to the default. TryParse's own
    /// output is overwritten in that case.
    /// </summary>
    private void GetConfigInt(Dictionary<string, string> config, string key, out int value, int defaultValue)
    {
        if (!config.ContainsKey(key) || !Int32.TryParse(config[key], out value))
        {
            Debug.Log(key + " NOT FOUND. USING DEFAULT VALUE: " + defaultValue);
            value = defaultValue;
        }
    }

    private void GetConfigFloat(Dictionary<string, string> config, string key, out float value, float defaultValue)
    {
        if (!config.ContainsKey(key) || !float.TryParse(config[key], out value))
        {
            Debug.Log(key + " NOT FOUND. USING DEFAULT VALUE: " + defaultValue);
            value = defaultValue;
        }
    }

    /// <summary>
    /// An empty string counts as missing here, so a blank config value also falls back to the
    /// default.
    /// </summary>
    private void GetConfigString(Dictionary<string, string> config, string key, out string value, string defaultValue)
    {
        if (!config.ContainsKey(key) || string.IsNullOrEmpty(config[key]))
        {
            Debug.Log(key + " NOT FOUND. USING DEFAULT VALUE: " + defaultValue);
            value = defaultValue;
        }
        else
        {
            value = config[key];
        }
    }

    /// <summary>
    /// bool.TryParse accepts only "true" or "false" in any letter case, so a value like "1" falls
    /// back to the default.
    /// </summary>
    private void GetConfigBool(Dictionary<string, string> config, string key, out bool value, bool defaultValue)
    {
        if (!config.ContainsKey(key) || !bool.TryParse(config[key], out value))
        {
            Debug.Log(key + " NOT FOUND. USING DEFAULT VALUE: " + defaultValue);
            value = defaultValue;
        }
    }

    /// <summary>
    /// The value is read as a JSON array, each element parsed as an int. For example, "[1,5,7]"
    /// gives 1, 5 and 7. An element that is not an integer makes Int32.Parse throw.
    /// </summary>
    private void GetConfigIntList(Dictionary<string, string> config, string key, out List<int> value, List<int> defaultValue)
    {
            if (!config.ContainsKey(key))
            {
                Debug.Log(key + " NOT FOUND. USING DEFAULT VALUE: " + Json.Serialize(defaultValue));
                value = defaultValue;
            }
            else
            {
                List<object> stuff = Json.Deserialize(config[key]) as List<object>;
                value = new List<int>();
                for (int i = 0; i < stuff.Count; i++)
                {
                    value.Add(Int32.Parse(stuff[i].ToString()));
                }
            }
    }

    /// <summary>
    /// Same JSON array form as GetConfigIntList; each element is kept as its string form.
    /// </summary>
    private void GetConfigStringList(Dictionary<string, string> config, string key, out List<string> value, List<string> defaultValue)
    {
        if (!config.ContainsKey(key))
        {
            Debug.Log(key + " NOT FOUND. USING DEFAULT VALUE: " + Json.Serialize(defaultValue));
            value = defaultValue;
        }
        else
        {
            List<object> stuff = Json.Deserialize(config[key]) as List<object>;
            value = new List<string>();
            for (int i = 0; i < stuff.Count; i++)
            {
                value.Add(stuff[i].ToString());
            }
        }
    }

    /// <summary>
    /// Reads up to 500 "Config" rows into a parameter-to-value map, then copies each setting into a
    /// static field on Values, using the default shown when the key is missing or unreadable.
    /// configLoaded is set only on success, so a failed query is retried by the config-state
    /// timeout.
    /// </summary>
    public void LoadConfig()
    {
        try
        {
            float startTime = runningTime;

			ParseQuery<ParseObject> query = ParseObject.GetQuery("Config");
			query.Limit(500).FindAsync().ContinueWith(t =>{
				if (sUtil.isNotParseError(t)){
                    IEnumerable<ParseObject> results = t.Result;
                    Dictionary<string, string> config = new Dictionary<string, string>();
                    foreach(ParseObject result in results) {
                        config.Add(result.Get<string>("parameter"), result.Get<string>("value"));
                    }

                    GetConfigInt(config, "dailyGold", out Values.dailyGold, 10);
                    GetConfigInt(config, "dailySilver", out Values.dailySilver, 100);
                    GetConfigFloat(config, "dailyRate", out Values.dailyRate, 1f);

                    GetConfigInt(config, "dailyGoldiOS", out Values.dailyGoldiOS, 10);
                    GetConfigInt(config, "dailySilveriOS", out Values.dailySilveriOS, 100);
                    GetConfigFloat(config, "dailyGoldRateiOS", out Values.dailyRateiOS, 1f);

                    GetConfigString(config, "ln_bpTitle", out Values.ln_bpTitle, "Your Blood Points Are Full");
                    GetConfigString(config, "ln_bpMessage", out Values.ln_bpMessage, "Let's create some chaos");
                    GetConfigString(config, "ln_energyTitle", out Values.ln_energyTitle, "Your Energy is full");
                    GetConfigString(config, "ln_energyMessage", out Values.ln_energyMessage, "Let's explore");
                    GetConfigFloat(config, "charEvolveRate", out Values.charEvolveRate, 0.3f);
                    GetConfigFloat(config, "abilitiesEvolveRate", out Values.abilitiesEvolveRate, 0.3f);
                    GetConfigFloat(config, "artifactEvolveRate", out Values.artifactEvolveRate, 0.5f);
                    GetConfigBool(config, "AmplitudeOn", out Values.amplitudeOn, true);
                    GetConfigBool(config, "FlurryOn", out Values.flurryOn, true);
                    GetConfigInt(config, "forceUpgradeVersionAndroid", out Values.forceUpgradeVersionAndroid, 0);
                    GetConfigInt(config, "forceUpgradeVersioniOS", out Values.forceUpgradeVersioniOS, 0);
                    GetConfigString(config, "forceUpgradeURLAndroid", out Values.forceUpgradeAndroidURL, string.Empty);
                    GetConfigString(config, "forceUpgradeURLiOS", out Values.forceUpgradeiOSURL, string.Empty);
                    GetConfigString(config, "messageOfTheDay", out Values.messageOfTheDay, string.Empty);
                    GetConfigBool(config, "showMessageOfTheDay", out Values.canShowMessage, false);
                    GetConfigInt(config, "cardStealingLowerRange", out Values.cardStealingLowerRange, 2000);
                    GetConfigInt(config, "cardStealingUpperRange", out Values.cardStealingUpperRange, 2000);
                    GetConfigFloat(config, "cardStealingRangeModifier", out Values.cardStealingRangeModifier, 2f);

                    GetConfigInt(config, "refillBPCost", out Values.bp_refillCost, 30);
                    GetConfigInt(config, "refillEnergyCost", out Values.energy_refillCost, 20);
                    GetConfigBool(config, "pushAndroid_on", out Values.pushAndroid_on, true);
                    GetConfigString(config, "notificationProfile", out Values.notificationProfile, "justscorpion");
                    GetConfigInt(config, "commonSilverRefillCost", out Values.commonSilverRefillCost, 300);
                    GetConfigInt(config, "uncomSilverRefillCost", out Values.uncomSilverRefillCost, 350);
                    GetConfigInt(config, "rareSilverRefillCost", out Values.rareSilverRefillCost, 400);
                    GetConfigInt(config, "legendSilverRefillCost", out Values.legendSilverRefillCost, 450);

                    GetConfigInt(config, "commonGoldRefillCost", out Values.commonGoldRefillCost, 100);
                    GetConfigInt(config, "uncomGoldRefillCost", out Values.uncomGoldRefillCost, 100);
                    GetConfigInt(config, "rareGoldRefillCost", out Values.rareGoldRefillCost, 100);
                    GetConfigInt(config, "legendGoldRefillCost", out Values.legendGoldRefillCost, 100);

                    GetConfigString(config, "powerUpPurchasePackId", out Values.powerUpPurchasePackId, "goldPack202_0715");
                    GetConfigString(config, "twitterImageMessage", out Values.twitterImageMessage, "Check out this cool card in Grimm #grimmcardsoffate");
                    GetConfigString(config, "twitterDownloadLink", out Values.twitterDownloadLink, string.Empty);
                    GetConfigString(config, "twitterPvPMessage", out Values.twitterPvPMessage, string.Empty);
                    GetConfigString(config, "rateMessage", out Values.rateMessage, string.Empty);
                    GetConfigInt(config, "levelToRate", out Values.rateLevel, 5);
                    GetConfigInt(config, "upperLimitRateLevel", out Values.upperLimitRateLevel, 8);
                    GetConfigBool(config, "ratingOniOS", out Values.rateAllowedIOS, true);
                    GetConfigBool(config, "ratingOnAndroid", out Values.rateAllowedAndroid, true);
                    GetConfigInt(config, "pvpRewardGold", out Values.pvpRewardGold, 4);
                    GetConfigInt(config, "pvpRewardSilver", out Values.pvpRewardSilver, 100);
                    GetConfigInt(config, "pvpLossGold", out Values.pvpLossGold, 2);
                    GetConfigInt(config, "pvpLossSilver", out Values.pvpLossSilver, 50);
                    GetConfigInt(config, "minimumCardAllowedInBattle", out Values.minimumCardAllowedInBattle, 5);
                    GetConfigInt(config, "totalFeaturedCards", out Values.totalFeaturedCards, 3);
                    GetConfigInt(config, "shieldLengthHours", out Values.shieldLengthHours, 1);
                    GetConfigBool(config, "shieldsProd_Active", out Values.shieldsProd_Active, false);
                    GetConfigInt(config, "twitterGold", out Values.twitterGold, 0);
                    GetConfigInt(config, "facebookGold", out Values.facebookGold, 0);
                    GetConfigString(config, "goldTweetMessage", out Values.goldTweetMessage, string.Empty);
                    GetConfigInt(config, "goldTweetTimer", out Values.goldTweetTimer, 0);
                    GetConfigInt(config, "season2UnlockLevel", out Values.season2UnlockLevel, 8);
                    GetConfigInt(config, "minimumCharCard", out Values.minimumCharCard, 2);
                    GetConfigBool(config, "enableFBInvite_new", out Values.enableFacebookInvite, false);
                    GetConfigBool(config, "enableMotD", out Values.enableMotD, false);
                    GetConfigInt(config, "maximumInventory", out Values.maximumInventory, 55);
                    GetConfigInt(config, "maximumAllowedInventory", out Values.maximumAllowedInventory, 80);
                    GetConfigInt(config, "additionalSlot", out Values.additionalSlot, 3);
                    GetConfigInt(config, "slotCost", out Values.slotCost, 50);
                    GetConfigInt(config, "levelUnlockEvolve", out Values.levelUnlockEvolve, 4);
                    GetConfigInt(config, "levelUnlockEnhance", out Values.levelUnlockEnhance, 2);
                    GetConfigInt(config, "levelUnlockFuse", out Values.levelUnlockFuse, 7);
                    GetConfigInt(config, "levelUpGold", out Values.levelUpGoldReward, 50);
                    GetConfigString(config, "tournamentRulesPage", out Values.tournamentRulesPage, "http://www.cardstudio.example/help/m_pd_help.html");
                    GetConfigString(config, "globalChatMessage", out Values.globalInitialMessage,"Welcome to Global chat");
                    GetConfigString(config, "season1ChatMessage", out Values.season1InitialMessage, "Welcome to Season 1 chat");
                    GetConfigString(config, "season2ChatMessage", out Values.season2InitialMessage, "Welcome to Season 2 chat");
                    GetConfigBool(config, "enableSaveChatToServer", out Values.enableSaveChatToServer, false);
                    GetConfigInt(config, "evolveCost", out Values.evolveCost, 500);
                    GetConfigFloat(config, "evolveCostModifier", out Values.evolveCostModifier, 2f);
                    GetConfigInt(config, "enhanceCost", out Values.enhanceCost, 300);
                    GetConfigInt(config, "enhanceCostDelta", out Values.enhanceCostDelta, 400);
                    GetConfigInt(config, "evolveRarityBase", out Values.evolveRarityBase, 1000);
                    GetConfigFloat(config, "evolveRarityModifier", out Values.evolveRarityModifier, 2f);
                    // chatOn decides whether InitPhotonChat does anything at the end of the chain.
                    GetConfigBool(config, "chatOn", out Values.chatOn, false);
                    GetConfigBool(config, "potionConsumable", out Values.potionConsumable, false);
                    GetConfigBool(config, "weaponConsumable", out Values.weaponConsumable, true);
                    GetConfigInt(config, "potionRefillAmount", out Values.potionRefillAmount, 3);
                    GetConfigInt(config, "weaponRefillAmount", out Values.weaponRefillAmount, 3);
                    GetConfigFloat(config, "potionGoldRefillModifier", out Values.potionGoldRefillModifier, 1f);
                    GetConfigFloat(config, "potionSilverRefillModifier", out Values.potionSilverRefillModifier, 1f);
                    GetConfigString(config, "facebookLink", out Values.facebookLink, "http://www.cardstudio.example/games.html#horror");
                    GetConfigInt(config, "bonusTimeGoldCost", out Values.bonusTimeGoldCost, 25);
                    GetConfigFloat(config, "dailyQuestWindowTimer", out Values.dailyQuestWindowTimer, 4f);
                    GetConfigBool(config, "AIForTournamentDisabled", out Values.AIForTournamentDisabled, true);

                    GetConfigStringList(config, "season1Rewards", out Values.seasonRewards, new List<string>());
                    GetConfigIntList(config, "dailyRewardCardDays", out Values.dailyRewardCardDays, new List<int>());
                    GetConfigStringList(config, "tweetImages", out Values.tweetImages, new List<string>());
                    GetConfigInt(config, "cardStealingBPCost", out Values.cardStealingBPCost, 2);
                    GetConfigInt(config, "amplitudeLevel", out Values.amplitudeLevel, 0);
                    // Chooses between the synchronous file read and the WWW coroutine in
                    // loadTextureToCardDef.
                    GetConfigBool(config, "useNewImageLoadingMethod", out Values.useNewImageLoadingMethod, false);
                    GetConfigFloat(config, "seasonResetMultiple", out Values.seasonResetMultiple, 1f);
                    GetConfigInt(config, "seasonResetCost", out Values.seasonResetCost, 100);
                    configLoaded = true;
                    configLoadingTime = runningTime - startTime;
				}
			});
		}catch(Exception e){
            CheckInternetConnected();
            Debug.LogError(e.ToString());
		}
	}

	/// <summary>
	/// Looks up the first server player with this Facebook id. If one exists, the next Update
	/// stores its id and restarts into that account. If none exists, the next Update saves the
	/// current player, which stores the Facebook link.
	/// </summary>
	public void VerifyFacebookLogin(){
		int count=0;

		ParseQuery<ParseObject> query = ParseObject.GetQuery ("player").WhereEqualTo ("facebookId", my_player.fb_id);
		query.FindAsync ().ContinueWith (t => {
			if (sUtil.isNotParseError(t))
					{
				IEnumerable<ParseObject> results =  t.Result;

				string newObjectId = string.Empty;
				foreach (ParseObject player in results) { //--> don't change to for loop as there is no indexing
					count++;
					newObjectId = player.ObjectId;
					break;
				}
				if (newObjectId != string.Empty) {
					Debug.Log ("<color=#000080ff> Found Facebook ID on Server. Downloading Player </color>");

					this.playerId = newObjectId;
					this.facebookLoadPreviousID = true;

					this.restored_FB_Id = my_player.fb_id;
					this.restored_FB_Name = my_player.fb_fullName;
				} else {
					Debug.Log ("<color=#000080ff> Did Not Find Facebook ID on Server. Creating New Player </color>");
					this.facebookAddToUser = true;
				}
			}
			});
	}

    /// <summary>
    /// The one-argument form shows the restart dialog on failure.
    /// </summary>
    public bool CheckInternetConnected()
    {
        return CheckInternetConnected(false);
    }

    public void CheckAndRetryInternetConnected()
    {
        CheckInternetConnected(true);
    }

	/// <summary>
	/// Blocks the calling thread while it opens Values.internetCheckURL. Any exception means
	/// offline: with allowRetry a retry dialog is shown, otherwise the restart dialog.
	/// internetConnected is updated and both objects are disposed in the finally block.
	/// </summary>
	public bool CheckInternetConnected(bool allowRetry, Action newAction = null)
    {
		System.Net.WebClient webClient =null;
		Stream myStream =null;
		bool myStatus=true;
		
		try{
			 webClient = new System.Net.WebClient();
			 myStream = webClient.OpenRead(Values.internetCheckURL);
			
			myStatus = true;
      
            return true;
		}catch{
			myStatus = false;
            if (allowRetry)
            {
                showRetryConnectionMessage("Internet Connection Error." + Environment.NewLine + "Please check your connection and try again.", newAction);
            }
            else {
				showStartupMessage ("Internet Connection Error." + Environment.NewLine + "Please check your connection and try again.");
			}
            return false;
		}finally{
			internetConnected = myStatus;
			if(webClient != null)	webClient.Dispose();
			if(myStream != null)	myStream.Dispose();
		}

	}

	GenericMsgScr internetErrorWindow;
	/// <summary>
	/// Shows one "Restart" dialog at a time. Its button calls restartGame, and the window destroys
	/// itself when closed.
	/// </summary>
	private void showStartupMessage(string message){
		if (internetErrorWindow == null) {
			GameObject temp = Instantiate (Resources.Load ("Prefabs/Utilities/GenericMessage")) as GameObject;
			temp.name = Values.internetErrorObjName;
			internetErrorWindow = temp.GetComponent<GenericMsgScr> ();
			internetErrorWindow.init (message, "Restart", new Action (internetConnectionDialogReturn));
			internetErrorWindow.transform.position = new Vector3 (0, 0, 0);
			internetErrorWindow.setDestroyOnClose(true);
		}
    }

    /// <summary>
    /// Inside a GetCard screen, the confirmation panel is parented to it and shows a fixed text
    /// instead of the message argument. Otherwise, one retry window is built that runs the given
    /// action, or by default checks again, which can open the next retry window. The window's depth
    /// is moved for the wheel of fortune scene.
    /// </summary>
    private void showRetryConnectionMessage(string message, Action action)
    {
        GetCard _getCard = FindObjectOfType(typeof(GetCard)) as GetCard;
        if (_getCard != null)
        {
            GameObject temp = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
            temp.transform.SetParent(_getCard.gameObject.transform, false);

            ConfirmationManager confManager = temp.GetComponent<ConfirmationManager>();

            confManager.Init("Internet Connection Error. \n Please check your connection and try again", () => { confManager.DestroyPanel(); }, string.Empty, 0, string.Empty);
        } else if (internetErrorWindow == null)
        {
            GameObject temp = Instantiate(Resources.Load("Prefabs/Utilities/GenericMessage")) as GameObject;
            temp.name = Values.internetErrorObjName;
            internetErrorWindow = temp.GetComponent<GenericMsgScr>();
            if(action == null)
            {
                internetErrorWindow.init(message, "Retry", new Action(CheckAndRetryInternetConnected));
            } else
            {
                internetErrorWindow.init(message, "Retry", action);
            }
            float zIndex = 0;
            if (Application.loadedLevelName == Values.scenes[Values.scn_wheelOfFortune])
            {
                zIndex = -8.8f;
            }
            internetErrorWindow.transform.position = new Vector3(0, 0, zIndex);
            internetErrorWindow.setDestroyOnClose(true);
        }
    }

	private void internetConnectionDialogReturn(){
		restartGame ();
	}

	/// <summary>
	/// Passes this object to pvpServerData, which reports back through friendListLoaded or
	/// noFriendListFound.
	/// </summary>
	public void LoadFriendList(){
		pvpServerData.PopulateFriendsList(this,null);
	 }

    /// <summary>
    /// Schedules local notifications unless the player turned them off, and disconnects chat.
    /// </summary>
    private void OnApplicationQuit()
    {
        Debug.Log("QUITTING");

        if (!my_player.isNotificationOff)
        {
            Util.ScheduleAllLocalNotifications();
        }

        if(chatClient != null)
        {
            chatClient.Disconnect();
        }
    }

    #region utNotifications
    /// <summary>
    /// Static, so the notification callbacks are subscribed only once across restarts. SendRegId
    /// sets it after the first registration id has been handled.
    /// </summary>
    static bool notificationInitialized;
    /// <summary>
    /// Called once the startup chain is done, so my_player is loaded before any registration id is
    /// saved onto it.
    /// </summary>
    private void InitializeUTNotification()
    {
        Manager UTNotificationManager = Manager.Instance;

        Debug.Log("notificationInitialized " + notificationInitialized);
        if (!notificationInitialized)
        {
            // Setup Notification Callbacks
            UTNotificationManager.OnSendRegistrationId += SendRegistrationId;
            UTNotificationManager.OnNotificationsReceived += OnNotificationsReceived;
        }

        // Initialize the UTNotificationManager
        UTNotificationManager.Initialize(true, 0, true);
        UTNotificationManager.SetNotificationsEnabled(true);
    }

    string regId;
    /// <summary>
    /// The id is kept on every call, but the save coroutine starts only before the first one has
    /// completed.
    /// </summary>
    void SendRegistrationId(string providerName, string registrationId)
    {
        this.regId = registrationId;
        if (!notificationInitialized) {
            StartCoroutine(SendRegId());
        }
    }

    /// <summary>
    /// Waits a second, then stores the id at index 0 and saves the player only when the list is
    /// empty or the first id changed.
    /// </summary>
    IEnumerator SendRegId()
    {
        yield return new WaitForSeconds(1);

        if (!string.IsNullOrEmpty(regId))
        {
            if (my_player.registrationIds.Count == 0)
            {
                my_player.registrationIds.Add(regId);
                my_player.savePlayer();
            }
            else if (my_player.registrationIds[0] != regId)
            {
                my_player.registrationIds[0] = regId;
                my_player.savePlayer();
            }
        }

        notificationInitialized = true;
    }
    /// <summary>
    /// Collects received push notifications. Cloud_loadPlayerData clears it on each player load.
    /// </summary>
    List<ReceivedNotification> m_receivedNotifications = new List<ReceivedNotification>();
    protected void OnNotificationsReceived(IList<ReceivedNotification> receivedNotifications)
    {
        m_receivedNotifications.AddRange(receivedNotifications);
    }

    #endregion

    /// <summary>
    /// Requests featured items for the player's paid or unpaid group. Special-store items show only
    /// while the account is younger than the item's hours. For example, hours of 48 allow 172800
    /// seconds since createdAt. Items already in featuresList are skipped. featureLoaded is set
    /// even when the request fails, so the chain keeps moving.
    /// </summary>
    private void LoadFeatures()
    {
        try
        {
            float startTime = runningTime;

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            if (my_player.paidUser)
            {
                parameters.Add("userType", Values.fvip_paidUser);
            }
            else
            {
                parameters.Add("userType", Values.fvip_unPaidUser);
            }
            parameters.Add("starterPackBought", my_player.starterPackBought);

            addCloudGlobalParameters(parameters);

            ParseCloud.CallFunctionAsync<IList<ParseObject>>("GetFeaturedCards", parameters).ContinueWith(t =>
            {

                if (sUtil.isNotParseError(t))
                {
                    IList<ParseObject> results = t.Result;

                    foreach (ParseObject result in results)
                    {
                        FeaturedMeta newFeature = new FeaturedMeta();
                        newFeature.LoadFromParseObject(result);

                        bool okayToAdd = true;
                        //compare time if it is store
                        if (newFeature.linkType == Values.f_specialStore)
                        {
                            int totalSeconds = newFeature.hours * 3600;
                            double differenceSeconds = GetCurrentServerTime().Subtract(my_player.createdAt).TotalSeconds;
                            if (differenceSeconds > totalSeconds)
                            {
                                okayToAdd = false;
                            }
                        }

                        if (okayToAdd && !featuresList.Contains(newFeature))
                        {
                            featuresList.Add(newFeature);
                        }
                    }
                }
                featureLoaded = true;
                featuresLoadingTime = runningTime - startTime;
            });
        }
        catch (Exception e)
        {
            featureLoaded = true;
            CheckInternetConnected();
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// Collects the invites this player sent into fbInvites and fbInvitesMetas, filling missing
    /// fields with empty or false values. doneLoadingFacebookInvites is set whether the query
    /// succeeds or fails.
    /// </summary>
    public void LoadFacebookInvites()
    {
        try
        {
            float startTime = runningTime;

            ParseObject inviter = ParseObject.CreateWithoutData("player", my_player.playerObjectId);
            ParseQuery<ParseObject> query = ParseObject.GetQuery("facebookInvites").WhereEqualTo("inviter", inviter);
            query.FindAsync().ContinueWith(t =>
            {
                if (sUtil.isNotParseError(t))
                {
                    IEnumerable<ParseObject> results = t.Result;

                    foreach (ParseObject inviteRecord in results)
                    {
                        FacebookInviteMeta newMeta = new FacebookInviteMeta();
                        newMeta.recordPO = inviteRecord;
                        string inviteeFbId = string.Empty;
                        if (inviteRecord.ContainsKey("inviteeFacebookID"))
                        {
                            inviteeFbId = inviteRecord.Get<string>("inviteeFacebookID");

                            my_player.fbInvites.Add(inviteeFbId);

                            newMeta.inviteeFacebookID = inviteeFbId;
                        }

                        if (inviteRecord.ContainsKey("invitee"))
                        {
                            newMeta.inviteePO = inviteRecord.Get<ParseObject>("invitee");
                            newMeta.inviteeID = newMeta.inviteePO.ObjectId;
                        }
                        else
                        {
                            newMeta.inviteePO = null;
                            newMeta.inviteeID = string.Empty;

                        }

                        if (inviteRecord.ContainsKey("inviteeName"))
                        {
                            newMeta.inviteeName = inviteRecord.Get<string>("inviteeName");

                        }
                        else
                        {
                            newMeta.inviteeName = string.Empty;
                        }

                        if (inviteRecord.ContainsKey("goldClaimed"))
                        {
                            newMeta.goldClaimed = inviteRecord.Get<bool>("goldClaimed");

                        }
                        else
                        {
                            newMeta.goldClaimed = false;
                        }

                        my_player.fbInvitesMetas.Add(newMeta);

                    }

                    fbLoadingTime = runningTime - startTime;
                }
                doneLoadingFacebookInvites = true;
            });
        }
        catch (Exception e)
        {
            CheckInternetConnected();
            Debug.LogError(e.ToString());
            doneLoadingFacebookInvites = true;
        }
    }

    /// <summary>
    /// Finds invites addressed to this Facebook id that have no invitee yet, and claims each by
    /// saving this player and name onto it. The enumerator count only checks that the result is not
    /// empty.
    /// </summary>
    public void CheckAndUpdateFacebookInvite()
    {
        try
        {
            float startTime = runningTime;

            ParseQuery<ParseObject> query = ParseObject.GetQuery("facebookInvites").WhereEqualTo("inviteeFacebookID", my_player.fb_id).WhereDoesNotExist("invitee");
            query.FindAsync().ContinueWith(t =>
            {
                if (sUtil.isNotParseError(t))
                {
                    IEnumerable<ParseObject> results = t.Result;
                    IEnumerator<ParseObject> inviteEnumerator = results.GetEnumerator();

                    int totalCount = 0;

                    while(inviteEnumerator.MoveNext())
                    {
                        totalCount++;
                    }

                    if (totalCount > 0)
                    {
                        foreach (ParseObject inviteRecord in results)
                        {
                            ParseObject newInvitee = ParseObject.CreateWithoutData("player", my_player.playerObjectId);
                            inviteRecord["invitee"] = newInvitee;
                            inviteRecord["inviteeName"] = my_player.fb_fullName;
                            inviteRecord.SaveAsync().ContinueWith(r =>
                            {
                                Debug.Log("Done saving to facebookInvites");
                            });

                        }
                    }
                }

                doneLoadingFacebookInvites = true;

                fbLoadingTime = runningTime - startTime;
            });
        }
        catch (Exception e)
        {
            CheckInternetConnected();
            Debug.LogError(e.ToString());
            doneLoadingFacebookInvites = true;
        }
    }

    private void InitAppsflyer() { 
    }

    public void OpenCustomerServiceMessage()  {
    }

    #region Chat Functionality
    /// <summary>
    /// Splits each sender id built by InitPhotonChat. "ann||x1" gives user ann, avatar x1, no
    /// moderator; "ann||x1||isMod" gives user ann, avatar x1, moderator. A sender without "||"
    /// makes IndexOf return -1 and Substring throw. senders and message must be the same length.
    /// </summary>
    private List<ChatClass> ProcessSenders(string[] senders, object[] message)
        {
            List<ChatClass> newChats = new List<ChatClass>();
            for (int i = 0; i < senders.Length; i++)
            {
                ChatClass newChat = new ChatClass();
                string username = string.Empty;
                string avatarObjectId = string.Empty;
                string message1 = string.Empty;
                bool isModerator = false;

                int index = senders[i].IndexOf("||");

                int index2 = senders[i].LastIndexOf("||");

                username = senders[i].Substring(0, index);

                if (index == index2)
                {
                    message1 = senders[i].Substring(index + 2, senders[i].Length - index - 2);
                    isModerator = false;
                }
                else
                {
                    message1 = senders[i].Substring(index + 2, index2 - index - 2);
                    string index3String = senders[i].Substring(index2 + 2, senders[i].Length - index2 - 2);
                    if (index3String == "isMod")
                    {
                        isModerator = true;
                    }
                    else
                    {
                        isModerator = false;
                    }

                    Debug.Log("AVATAR: " + message1 + " " + isModerator);
                }

                newChat.username = username;
                newChat.avatarObjectId = message1;
                newChat.message = message[i].ToString();
                newChat.isModerator = isModerator;

                newChats.Add(newChat);
            }

            return newChats;
        }

        /// <summary>
        /// A negative index appends, first removing the oldest entry when the count is already over
        /// Values.chatLimit. With a limit of 50, a full history stays at 51 entries. Any other
        /// index inserts at the front with no cap.
        /// </summary>
        private void AddToChatHistory(List<ChatClass> chatHistory, ChatClass chat, int index = -1)
    {
        if (index < 0)
        {
            if (chatHistory.Count > Values.chatLimit)
            {
                chatHistory.RemoveAt(0);
            }
            chatHistory.Add(chat);
        } else
        {
            chatHistory.Insert(0, chat);
        }
    }

        /// <summary>
        /// Sends the message with the player's id, name and avatar to the SaveChatToServer cloud
        /// function and only logs the reply.
        /// </summary>
        public void SaveChatToServer(string message, string channel)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("message", message);
        parameters.Add("playerId", my_player.playerObjectId);
        parameters.Add("username", my_player.username);
        parameters.Add("avatarMetaId", my_player.avatarCardMetaID);
        parameters.Add("channel", channel);

        addCloudGlobalParameters(parameters);

        ParseCloud.CallFunctionAsync<string>("SaveChatToServer", parameters).ContinueWith(t =>
        {
            try
            {
            if (sUtil.isNotParseError(t))
            {
                    Debug.Log(t.Result);
            }
            }
            catch(Exception e) {
                CheckInternetConnected();
                Debug.LogError(e.ToString());
            }
        });
    }

    /// <summary>
    /// Each returned message is inserted at the front of the channel history, so the history ends
    /// up in the reverse of the server's order. Missing fields get fixed fallbacks. The got-history
    /// flag for the channel is set on success, and doneGettingChatHistory is set either way.
    /// </summary>
    public void GetChatHistory(string channel, int amount)
    {
        doneGettingChatHistory = false;

        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("channel", channel);
        parameters.Add("amount", amount);

        addCloudGlobalParameters(parameters);

        ParseCloud.CallFunctionAsync<IList<ParseObject>>("GetChatHistory", parameters).ContinueWith(t =>
        {
            try
            {
                if (sUtil.isNotParseError(t))
                {
                    IList<ParseObject> results = t.Result;

                    foreach (ParseObject result in results)
                    {
                        ChatClass chat = new ChatClass();

                        if (result.ContainsKey("username"))
                        {
                            chat.username = result.Get<string>("username");
                        }
                        else
                        {
                            chat.username = "Unknown";
                        }

                        if (result.ContainsKey("chatMessage"))
                        {
                            chat.message = result.Get<string>("chatMessage");
                        } else
                        {
                            chat.message = "Message lost";
                        }

                        if(result.ContainsKey("avatarMetaId"))
                        {
                            chat.avatarObjectId = result.Get<ParseObject>("avatarMetaId").ObjectId;
                        }
                        else
                        {
                            chat.avatarObjectId = "aEsi4MwcN5"; //Global default avatar
                        }

                        if(channel == Values.globalChannel)
                         {
                            this.AddToChatHistory(globalChatHistory, chat, 0);
                        } else if (channel == Values.season1Channel)
                        {
                            this.AddToChatHistory(season1ChatHistory, chat, 0);
                        }else if (channel == Values.season2Channel)
                            {
                            this.AddToChatHistory(season2ChatHistory, chat, 0);
                        }
                    }

                    if(channel == Values.globalChannel)
                    {
                        ChatManager.gotGlobalChatHistory = true;
                    } else if (channel == Values.season1Channel)
                    {
                        ChatManager.gotSeason1ChatHistory = true;
                    } else if (channel == Values.season2Channel)
                        {
                        ChatManager.gotSeason2ChatHistory = true;
                    }
                }

                doneGettingChatHistory = true;
            }
            catch (Exception e)
            {
                CheckInternetConnected();
                Debug.LogError(e.ToString());
                doneGettingChatHistory = true;
            }
        });
    }

    /// <summary>
    /// Compares the last message of each history with the text OnDisconnected saved, checking
    /// global, then season 1, then season 2, and returns true at the first difference. An empty
    /// history counts as having no new message.
    /// </summary>
    private bool HasNewMessage()
    {
        bool newMessage = false;
        bool hasNewMessageGlobal = false;
        bool hasNewMessageSeason1 = false;
        bool hasNewMessageSeason2 = false;

        if (globalChatHistory.Count > 0)
        {
            if (PlayerPrefs.GetString("GlobalLastMessage") != globalChatHistory [globalChatHistory.Count - 1].message)
            {
                hasNewMessageGlobal = true;
            } else
            {
                hasNewMessageGlobal = false;
            }
        } else
        {
            hasNewMessageGlobal = false;
        }

        if (hasNewMessageGlobal)
        {
            return true;
        }

        if (season1ChatHistory.Count > 0)
        {
            if (PlayerPrefs.GetString("Season1LastMessage") != season1ChatHistory [season1ChatHistory.Count - 1].message)
            {
                hasNewMessageSeason1 = true;
            }
            else
            {
                hasNewMessageSeason1 = false;
            }
        } else
        {
            hasNewMessageSeason1 = false;
        }

        if (hasNewMessageSeason1)
        {
            return true;
        }

        if (season2ChatHistory.Count > 0)
        {
            if (PlayerPrefs.GetString("Season2LastMessage") != season2ChatHistory[season2ChatHistory.Count - 1].message)
            {
                hasNewMessageSeason2 = true;
            }
            else
            {
                hasNewMessageSeason2 = false;
            }
        } else
        {
            hasNewMessageSeason2 = false;
        }

        if (hasNewMessageSeason2)
        {
            return true;
        }

        return false;
    }
    #endregion
    /// <summary>
    /// Replaces pvpServerData's history with a single NPC attack on this player that the attacker
    /// won, using the dev or prod NPC ids chosen by getIsDev.
    /// </summary>
    public void FakeAttacker()
    {
        PVPHistoryData opponent = new PVPHistoryData();
        opponent.timeStamp = System.DateTime.UtcNow.ToString();
        if (Instance.getIsDev()) 
        {
            opponent.attackerObjectId = Values.parseDevVIvesPlayerID;
        }else{
            opponent.attackerObjectId = Values.parseProdVIvesPlayerID;
        }

        opponent.attackerMetaId = "Xro3oDCoCY";
        opponent.attackerName = "Blutbad";

        if (Instance.getIsDev()) 
        {
            opponent.attackerPlayerCardId = Values.parseDevVIvesAvatarID;
        }else{
            opponent.attackerPlayerCardId = Values.parseProdVIvesAvatarID;
        }

        opponent.targetObjectId = this.my_player.playerObjectId;
        opponent.targetMetaId = this.my_player.avatarCardMetaID;
        opponent.targetName = this.my_player.username;
        opponent.targetPlayerCardId = this.my_player.avatarCardID;
        opponent.bragMessage = string.Empty;

        opponent.attackerWon = true;
        opponent.playerIsAttacker = false;

        this.pvpServerData.pvpHistoryData.Clear();
        opponent.isNPC = true;
        this.pvpServerData.pvpHistoryData.Add(opponent);
    }

    /// <summary>
    /// The card's rarity is looked up in cardsMetaList, which throws if the id is unknown. When a
    /// victim is found, the stolen card and victim details fill my_player.chosenVictim and the PvP
    /// opponent data; otherwise chosenVictim becomes null. foundPlayerToSteal is set only when the
    /// reply is not a Parse error.
    /// </summary>
    public void GetPlayerToSteal(string cardMetaID, bool isTutorial)
    {
        int rarity = cardsMetaList[cardMetaID].rarity;

        this.foundPlayerToSteal = false;

        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("playerId", my_player.playerObjectId);
        parameters.Add("cardId", cardMetaID);
        parameters.Add("isTutorial", isTutorial);
        parameters.Add("isDev", isDev);

        parameters.Add("deckPower", my_player.totalDeckPower);
        parameters.Add("rarity", rarity);

        addCloudGlobalParameters(parameters);

        ParseCloud.CallFunctionAsync<Dictionary<string, object>>("getPlayerToSteal", parameters).ContinueWith(t =>
    {

            if (sUtil.isNotParseError(t))
        {

                Dictionary<string, object> result = t.Result;

                bool found = (bool)result["found"];

            if (found)
            {
                    ParseObject chosenCard = (ParseObject)result["chosenCard"];
                ParseObject chosenPlayerPO = (ParseObject)result["chosenPlayer"];
                
                CardData newCardInstance = new CardData();
                newCardInstance.attack = chosenCard.Get<int>("attack");
                newCardInstance.defense = chosenCard.Get<int>("defense");
                newCardInstance.cardDataObjectId = chosenCard.ObjectId;
                newCardInstance.cardMetaId = cardMetaID;
                newCardInstance.stage = chosenCard.Get<int>("stage");
                newCardInstance.level = chosenCard.Get<int>("level");
                newCardInstance.rarity = chosenCard.Get<int>("rarity");
                newCardInstance.name = chosenCard.Get<string>("name");
                newCardInstance.inDeck = false;
                newCardInstance.deckName = string.Empty;
                newCardInstance.isEvolving = false;
                newCardInstance.isEnhancing = false;
                newCardInstance.cardMeta = cardsMetaList[cardMetaID];
                newCardInstance.playerObjectId = my_player.playerObjectId;
                newCardInstance.isValid = true;


                ParseObject cardInstance = chosenCard;

                this.my_player.chosenVictim = new ChosenVictimInfo();

                my_player.chosenVictim.name = chosenPlayerPO.Get<string>("username");
                my_player.chosenVictim.level = chosenPlayerPO.Get<int>("level");
                my_player.chosenVictim.victimID = chosenPlayerPO.ObjectId;
                my_player.chosenVictim.victimPO = chosenPlayerPO;

                if (chosenPlayerPO.ContainsKey("avatarCardId"))
                {
                    ParseObject chosenPlayerAvatar = chosenPlayerPO.Get<ParseObject>("avatarCardId");
                    my_player.chosenVictim.avatarCardID = chosenPlayerAvatar.ObjectId;
                }
                else
                {
                    my_player.chosenVictim.avatarCardID = string.Empty;
                }

                if (chosenPlayerPO.ContainsKey("avatarCardMetaId"))
                {
                    ParseObject chosenPlayerAvatarMetaId = chosenPlayerPO.Get<ParseObject>("avatarCardMetaId");
                    my_player.chosenVictim.avatarMetaID = chosenPlayerAvatarMetaId.ObjectId;
                }
                else
                {
                    my_player.chosenVictim.avatarMetaID = string.Empty;
                }

                if (chosenPlayerPO.ContainsKey("isNPC"))
                {
                        my_player.chosenVictim.isNPC = chosenPlayerPO.Get<bool>("isNPC");
                }
                else
                {
                    my_player.chosenVictim.isNPC = false;
                }

                my_player.chosenVictim.chosenCardDataID = newCardInstance.cardDataObjectId;
                my_player.chosenVictim.chosenCardMetaID = cardMetaID;
                my_player.chosenVictim.chosenCard = newCardInstance;
                my_player.chosenVictim.chosenCardPO = cardInstance;

                this.pvpServerData.pvpOpponentData.stolenCard = newCardInstance;
                this.pvpServerData.pvpOpponentData.stolenCard.cardDataObjectId = newCardInstance.cardDataObjectId;

            }
            else
            {
                this.my_player.chosenVictim = null;
            }

                foundPlayerToSteal = true;
        }
    });
    }
	#region --------SOUNDS--------

	//Play the voices of the characters when a card is focused on!
	//It checks if it is a card type character, then it picks the voices of other cards with the same soundId!
	//Do not call this function if it is not a character card!!
	public bool playVoice(CardMeta cm, GameSound sounds){
		// The whole charSoundId is uppercased and compared with the first letter of each category,
		// so only one-letter ids can match. For example, "n" matches the category whose first
		// entry starts with "N". On the choose-avatar scene the first clip is always played;
		// elsewhere one is picked at random. It returns false when nothing matched or no GameSound
		// was given.
		int rndChosen;
		if (cm != null) {
			if (cm.charSoundId != null) {
				for (int j = 0; j < voiceArray.Length; j++) {
					if (cm.charSoundId.ToUpper () == voiceArray [j] [0].Substring (0, 1)) { //look for character (speech) catergories from charSoundId
                        if (Util.backButtonCurrentScene == Values.scenes[Values.scn_chooseAvatar])
							rndChosen = 0;
						else
							rndChosen = UnityEngine.Random.Range (0, voiceArray [j].Count);

                        if (sounds != null) {
                            sounds.Play("Audio/Voices/" + voiceArray [j] [rndChosen]);
							return true;
						}
					}
				}
			}
		}
		return false;
    }
    #endregion

    #region Text query Data

    /// <summary>
    /// Picks characters, abilities or artifacts with equal odds, since Random.Range(0, 3) returns
    /// 0, 1 or 2. A rarity of 0 keeps every card in the chosen list, including those excluded from
    /// card packs; any other rarity keeps matching cards not excluded. An empty filtered list makes
    /// the final index throw.
    /// </summary>
    public CardMeta GetRandomActiveCard(int rarity = 0)
    {
        CardMeta myCard = null;

        //Get all cards that match the type first
        List<CardMeta> filteredList = new List<CardMeta>();

        int randomIndex = 0;
        randomIndex = UnityEngine.Random.Range(0, 3);

        if(randomIndex == 0) //CHARACTERS
        {
            for (int i = 0; i < cardsMetaCharsList.Count; i++)
            {
                CardMeta temp = cardsMetaCharsList[i];
                if (rarity != 0)
                {
                    if (temp.rarity == rarity && !temp.excludeFromCardPack)
                    {
                        filteredList.Add(temp);
                    }
                } else
                {
                    filteredList.Add(temp);
                }
            }

            Debug.Log("CHAR CHOSEN");
        } else if (randomIndex == 1) //ABILITY
        {
            for (int i = 0; i < cardsMetaAbilitiesList.Count; i++)
            {
                CardMeta temp = cardsMetaAbilitiesList[i];

                if (rarity != 0)
                {
                    if (temp.rarity == rarity && !temp.excludeFromCardPack)
                    {
                        filteredList.Add(temp);
                    }
                }
                else
                {
                    filteredList.Add(temp);
                }
            }

            Debug.Log("ABILITIES CHOSEN");
        } else //ITEM
        {
            for(int i = 0; i < cardsMetaArtifactsList.Count; i++)
            {
                CardMeta temp = cardsMetaArtifactsList[i];

                if (rarity != 0)
                {
                    if (temp.rarity == rarity && !temp.excludeFromCardPack)
                    {
                        filteredList.Add(temp);
                    }
                }
                else
                {
                    filteredList.Add(temp);
                }
            }

            Debug.Log("ARTIFACTS CHOSEN");
        }

        myCard = filteredList[UnityEngine.Random.Range(0, filteredList.Count)];

        Debug.Log(myCard.name);
        return myCard;
    }

    /// <summary>
    /// Sends the seconds since the next midnight after the last reset. For example, a reset at
    /// 22:00 makes the limit 7201 s (to 00:00:01); at 23:00 the elapsed time is 3600, giving -3601,
    /// and after that midnight the value turns positive. A manual reset always sends 2. When the
    /// server returns newQuest, the player's quest lists are replaced, progress starts at 0 and
    /// Update later saves the player.
    /// </summary>
    public void LoadDailyQuests(bool manualReset = false)
    {
        try
        {
            dailyQuestLoaded = false;

            DateTime CurrenServerTime = GetCurrentServerTime();
            // A reset date that was never set is moved two days back, which makes the value sent
            // positive.
            if (my_player.dailyQuestResetDate.Year < 2016)
            {
                my_player.dailyQuestResetDate = GetCurrentServerTime().AddDays(-2);
            }
            DateTime curDate = my_player.dailyQuestResetDate;
            DateTime tomorrowDate = curDate.AddDays(1);
            DateTime midnightDate = tomorrowDate.AddHours(-tomorrowDate.Hour).AddMinutes(-tomorrowDate.Minute).AddSeconds(-tomorrowDate.Second + 1);
            TimeSpan difference = midnightDate.Subtract(curDate);
            double limitTime = difference.TotalSeconds;
            TimeSpan difference2 = GetCurrentServerTime().Subtract(curDate);
            double timeElapsed = difference2.TotalSeconds;

            double timeLeft = timeElapsed - limitTime;
            if (manualReset)
                timeLeft = 2;

            float startTime = runningTime;
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("secondsLeft", timeLeft);
            parameters.Add("playerLevel", my_player.level);
            addCloudGlobalParameters(parameters);

            ParseCloud.CallFunctionAsync<IDictionary<string, IList>>("GetDailyQuests", parameters).ContinueWith(t =>
            {
                if (sUtil.isNotParseError(t))
                {
                    IDictionary<string, IList> results = t.Result;
                    if (!manualReset && results.ContainsKey("allDailies"))
                    {
                        foreach (ParseObject result in results["allDailies"])
                        {
                            DailyQuestsMeta newQuest = new DailyQuestsMeta();
                            newQuest.LoadDailyQuest(result);
                            this.dailyQuestList.Add(newQuest);
                        }
                    }
                    if (results.ContainsKey("newQuest"))
                    {
                        my_player.dailyQuests.Clear();
                        my_player.dailyQuestProgress.Clear();
                        my_player.dailyQuestMeta.Clear();
                        my_player.dailyQuestsDone.Clear();

                        foreach (string result in results["newQuest"])
                        {
                            my_player.dailyQuests.Add(result);
                            my_player.dailyQuestProgress.Add(0);
                        }
                        my_player.dailyQuestResetDate = GetCurrentServerTime();
                        newQuestAvailable = true;
                    }

                    // Links the player's current quest ids to their definitions in dailyQuestList.
                    // Ids with no loaded definition are skipped.
                    foreach (string questId in my_player.dailyQuests)
                    {
                        foreach (DailyQuestsMeta questObj in this.dailyQuestList)
                        {
                            if (questObj.objectId == questId)
                            {
                                my_player.dailyQuestMeta.Add(questObj);
                                break;
                            }
                        }
                    }
                }

                dailyQuestLoaded = true;
                dailyQuestLoadingTime = runningTime - startTime;
            });
        } catch (Exception e)
        {
            dailyQuestLoaded = true;
            CheckInternetConnected();
            Debug.LogError(e.ToString());
        }
    }

    public bool gotDailyRewardCard = false;
    public CardMeta dailyCard;
    /// <summary>
    /// The reply is a card meta id looked up in cardsMetaList, which throws if the id is not
    /// loaded. gotDailyRewardCard is set on every path, so callers poll it and then read dailyCard.
    /// </summary>
    public void GetDailyRewardCard(int rarity, int day)
    {
        try
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("rarity", rarity);
            parameters.Add("day", day);
            parameters.Add("playerId", my_player.playerObjectId);
            addCloudGlobalParameters(parameters);

            ParseCloud.CallFunctionAsync<string>("GetDailyRewardCard", parameters).ContinueWith(t =>
            {
                if (sUtil.isNotParseError(t))
                {
                    string result = t.Result;
                    dailyCard = cardsMetaList[result];
                    Debug.Log(dailyCard.name + " " + dailyCard.rarity);
                }

                gotDailyRewardCard = true;
            });
        }
        catch (Exception e)
        {
            gotDailyRewardCard = true;
            CheckInternetConnected();
            Debug.LogError(e.ToString());
        }
    }

    public bool doneGettingNewQuest = false;
    public DailyQuestsMeta newQuestMeta;
    /// <summary>
    /// Excludes the player's finished and current quests, then lets the server choose. A non-null
    /// reply is added to the player's quests at the given index. doneGettingNewQuest is set on
    /// every path.
    /// </summary>
    public void GetNewDailyQuest(int type, int stage, int index )
    {
        List<string>notAllowedToPick = new List<string>();

        foreach (string questId in my_player.dailyQuestsDone)
        {
            notAllowedToPick.Add(questId);
        }

        foreach (string questId in my_player.dailyQuests)
        {
            notAllowedToPick.Add(questId);
        }

        try
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("questType", type);
            parameters.Add("playerLevel", my_player.level);
            parameters.Add("stage", stage);
            parameters.Add("finishedQuest", notAllowedToPick);
            addCloudGlobalParameters(parameters);

            newQuestMeta = null;
            ParseCloud.CallFunctionAsync<ParseObject>("GetNewDailyQuest", parameters).ContinueWith(t =>
            {

                if (sUtil.isNotParseError(t))
                {
                    ParseObject result = t.Result;
                    if (result != null)
                    {
                            newQuestMeta = new DailyQuestsMeta();
                            newQuestMeta.LoadDailyQuest(result);
                            my_player.AddNewQuest(newQuestMeta, index, type);
                    }
                }
                doneGettingNewQuest = true;
            });
        }
        catch (Exception e)
        {
            doneGettingNewQuest = true;
            CheckInternetConnected();
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// Local form of GetNewDailyQuest. It takes the first quest in dailyQuestList of the same type
    /// with a higher stage and only stores it in newQuestMeta. With no such quest, it picks a
    /// random stage-1 quest not finished or current and adds it to the player at the given index.
    /// An empty candidate list makes the final index throw.
    /// </summary>
    public void GetNewDailyQuest_Client(int type, int stage, int index)
    {
        List<string> notAllowedToPick = new List<string>();

        foreach (string questId in my_player.dailyQuestsDone)
        {
            notAllowedToPick.Add(questId);
        }

        foreach (string questId in my_player.dailyQuests)
        {
            notAllowedToPick.Add(questId);
        }

        bool hasNextStage = false;
        DailyQuestsMeta nextQuestMeta = null;

        for(int i = 0; i<dailyQuestList.Count; i++)
        {
            if(dailyQuestList[i].questType == type && dailyQuestList[i].stage > stage)
            {
                hasNextStage = true;
                nextQuestMeta = dailyQuestList[i];
                break;
            }
        }

        if (hasNextStage)
        {
            this.newQuestMeta = nextQuestMeta;
        } else
        {
            List<DailyQuestsMeta> questList = new List<DailyQuestsMeta>();
            for (int i = 0; i < dailyQuestList.Count; i++)
            {
                bool notAllowed = false;
                if (notAllowedToPick.Count > 0)
                {
                    for (int j = 0; j < notAllowedToPick.Count; j++)
                    {
                        if (dailyQuestList[i].objectId == notAllowedToPick[j])
                        {
                            notAllowed = true;
                            break;
                        }
                    }
                }

                if (!notAllowed)
                {
                    if (dailyQuestList[i].stage == 1)
                    {
                        questList.Add(dailyQuestList[i]);
                    }
                }
            }

            int index2 = UnityEngine.Random.Range(0, questList.Count);
            this.newQuestMeta = questList[index2];
            this.my_player.AddNewQuest(this.newQuestMeta, index, type);
        }
    }
    #endregion
}
