/*
 * Runs the home screen. Start sizes the layout from the screen's aspect ratio and launches
 * OnLoading. OnLoading keeps every button disabled until ServerData reports initialization, fades
 * the first-load panel, resolves tournament awards, picks a tutorial step, then calls a fixed
 * series of Check methods. Those checks either put feed objects straight under the news scroll
 * panel or add NotificationMeta entries to player.listOfNotis, which SortAndCreateNewsFeed sorts
 * newest first and turns into feed objects. Update polls the shared PvP state each frame, starts a
 * pull-down refresh when the scrollbar handle shrinks, and advances the featured-card carousel on
 * a timer. The canvas render mode and the two blockers act as shared screen state: tutorials and
 * dialogs switch to camera mode, and several checks stay quiet while that mode or a blocker is
 * active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Parse;
using System;
using UnityEngine.EventSystems;

public class HomeScreenManager : MonoBehaviour {

	//BUILD VERSION
	public static int buildNumber = 59;

	//START MENU
	public static bool showOnce = true;
	public static bool showDailyReward = true;

	public RectTransform mainPanel;
	public RectTransform newsFeedScrollPanel;
	public RectTransform loadingPanelRect;

	public LayoutElement dailyNewsLE;

	public Image loadingPanel;
	/// <summary>
	/// Set from ServerData only after OnLoading has waited for server initialization. The Check
	/// methods and the daily-reward logic read it, so they rely on that having happened first.
	/// </summary>
	PlayerData player;

	CollectionMetaList allCollections;

	ServerData server;

	bool dataLoaded;
	/// <summary>
	/// Gate for the pull-down refresh in Update. It is cleared as soon as a refresh starts and set
	/// again only at the end of PullDownRefreshNews, so one drag starts a single reload.
	/// </summary>
	bool canRefresh = true;
	private List<CardData> allPlayerCards = new List<CardData> ();

	CardMeta cardMeta;

	public Canvas topBarCanvas;
	public TopBar_Canvas topBar;

	/// <summary>
	/// Reference values for an aspect ratio of 1.33. InitLayOut shifts heights, widths and the
	/// loading panel scale away from these in steps of 0.1 of ratio.
	/// </summary>
	float baseRatio = 1.33f;
	float baseHeight = 430f;
	float baseDailyNewsHeight = 450f;
	float baseDailyNewsWidth = 270f;
	/// <summary>
	/// Scrollbar size with the feed at rest, captured half a second after loading and again after
	/// each pull-down refresh. It stays 0 until the first capture, so the refresh check in Update
	/// cannot pass before then for a scrollbar of positive size.
	/// </summary>
	float baseScrollSize;
	float baseLoadingScale = 1.25f;

	bool tokenSent;

	public GameObject noNewsPanel;
	public GameObject loadingNewsPanel;

	public GameObject featuredCardMainPanel;
	public GameObject featuredCardDotsPanel;

	public Image featuredCardImg;

	public Text buildNumberText;

	public Text notiAmountText;
	public Text myCardNotiText;

	public Scrollbar dailyNewsScroll;

	public Text loadingText;

	/// <summary>
	/// Static flag read by the Load* navigation and refill methods. While it is true they ignore
	/// the tap, so a drag across the feed does not also open a screen.
	/// </summary>
	public static bool isScrolling;

	public GameObject buttonPanels;

	public GenericMsgScr genericMsgScr;

	public CanvasGroup tutorialGroupMain;
	public CanvasGroup tutorialGroupPvP;
	public GameObject tutorialGroupTop;
	public GameObject topBarTutorialMask2;
	public GameObject tutorialArrow;
	public GameObject tutorialArrow2;
	public GameObject tutorialArrow3;
	public GameObject storeButtonArrow;

	public Text dailyTimerText;

	public Button dailyRewardButton;

	public arrowBounce arrow;
	public arrowBounce myCardArrow;

	public Button collectButton;
	public GameObject questBubble;

	public GameObject blocker;

	string tutorialMsg = "welcome to Grimm";
	string tutorialMsgb = "Tap on the QUEST button to explore some case files in Portland";
	string tutorialMsg2 = "You have been attacked. Let's head to a battle and get revenge";
	string tutorialMsg3 = "Let's go to MY CARDS to organize your deck";
	string tutorialMsg4 = "500 gold has been given to you as a reward. Let's go to the STORE to get some new cards for your adventure.";
	string tutorialMsg5 = "One of your card has been stolen. Let's learn how to protect those precious cards. Tap on the COLLECT button";

	string forceUpgradeMessage = "Great News! A new version is available. To continue playing you will need to update it to the latest version";

	/// <summary>
	/// Cap compared with the running count in SortAndCreateNewsFeed.
	/// </summary>
	int dailyNewsLimit = 20;

	public GameObject dailyRewardNoti;
	public GameObject dailyQuestNoti;

	public Button facebookLikeButton;

	public GameObject tournamentBubble;

	public LoadingTimeWindow loadingTimeWindow;

	public GameObject profileArrow;

	UTNotifications.Manager localNoti;

	bool debugMode;

	public static bool goToEvent;
	public static bool goToLimited;
	public static bool isFeaturedCardGood;

	int previousCollAmount;
	/// <summary>
	/// Size given to the first featured card. The other cards start at width 0 and receive width
	/// from the shown card during RotateFeaturedCard.
	/// </summary>
	float featuredCardWidth;
	float featuredCardHeight;
	/// <summary>
	/// Carousel state. canRotateFeatures enables the timed rotation in Update, autoRotateTimer
	/// counts seconds since the last rotation began, and currentFeatureIndex is the sibling index
	/// of the card now shown.
	/// </summary>
	bool canRotateFeatures;
	float autoRotateTimer;
	float autoRotateFrequency = 5f;
	int currentFeatureIndex;
	bool doneRotating;
	/// <summary>
	/// Static, so it survives scene reloads. The loading panel fade runs only on the first visit to
	/// this screen in a session; later visits just destroy the panel.
	/// </summary>
	public static bool loaded;
	bool customerServiceClosed;

	GameSound sounds;
	GameMusic gameMusic;

	public GameObject chatButton;
	public GridLayoutGroup bottomPanelGrid;

	/// <summary>
	/// Codes 1, 2 and 3 select the special-award, hacked-account and regular panels in
	/// RetrieveCustomerServiceMessage. Separately, 100 in customerServiceMessageType marks a
	/// message of the day.
	/// </summary>
	int cs_specialAward = 1;
	int cs_hackedAccount = 2;
	int cs_regular = 3;
	/// <summary>
	/// Sibling index of the first featured card created by GrabFeatureCardInfo. Earlier siblings
	/// are hidden old cards, so RotateFeaturedCard never targets an index below it.
	/// </summary>
	int minFeaturedCardChildIndex;

	string newsFeedColor = "red";
	string facebookLink = "https://www.facebook.com/grimmcardsoffate";

	/// <summary>
	/// Target of the most recent quest notification. setupQuestNotification writes these values and
	/// LoadNewQuest copies them into the player when that feed entry is tapped. Only the last
	/// call's values are kept.
	/// </summary>
	int newQuestSeason;
	int newQuestEpisode;
	int newQuestLocation;
	int newQuestSubLocation;
	string newQuestMapObjectID;
	int currentDotIndex;

	/// <summary>
	/// 24 × 60 × 60. It sets the length of the daily reward window and of the countdown after a
	/// claim.
	/// </summary>
	float secondsInDay = 86400;

	/// <summary>
	/// Raised by CheckTournamentAwards once ranks and awards are gathered; OnLoading waits on it
	/// before showing tutorials.
	/// </summary>
	bool doneCheckingAward;

	/// <summary>
	/// Awards earned in finished tournaments, sorted oldest end date first. OpenRewardWindow
	/// removes each one as it is claimed.
	/// </summary>
	public List<PlayerTourAward> playerTourAwards = new List<PlayerTourAward>();

	/// <summary>
	/// Positions of button panel children 2 and 0, recorded when the quest tutorial starts.
	/// </summary>
	public static Vector3 myCardButtonPos;
	public static Vector3 battleButtonPos;

	public static bool staticDrag = true;

	/// <summary>
	/// Tap counter for OpenLoadingTimeWindow.
	/// </summary>
	int tapCount;

	void Start () {
		isFeaturedCardGood = false;

		// Order matters here. The loading panel's RectTransform must be fetched before InitLayOut
		// scales it, and InitServer must set server before OnLoading and Update read it.
		loadingPanelRect = loadingPanel.gameObject.GetComponent<RectTransform> ();
		topBar = topBarCanvas.gameObject.GetComponent<TopBar_Canvas> ();

		buildNumberText.text = "V" + CurrentBundleVersion.version + "  B" + buildNumber;

		// Overlay is the normal mode. Tutorials and reward windows switch to ScreenSpaceCamera,
		// and CanClaimDaily treats any non-overlay mode as busy.
		mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceOverlay;

		InitServer ();
		InitLayOut ();

		StartCoroutine (OnLoading ());

		// The main title track plays only the first time the home screen starts in a session,
		// tracked by the static Values.playMainTitleOnce; later visits get the other track.
		if (GameObject.Find ("musicObj") != null) {
			gameMusic = GameObject.Find ("musicObj").GetComponent<GameMusic> ();
			if (!Values.playMainTitleOnce) {
				gameMusic.StartMusic (Values.musicNames.mainTitle);
				Values.playMainTitleOnce = true;
			} else {
				gameMusic.StartMusic (Values.musicNames.newMusic);
			}
		}

		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}

	void Update()
	{
		// The empty-feed placeholder needs three things: all attackers fetched, the loading panel
		// hidden and no entries in the scroll panel. In every other case it is hidden, every
		// frame.
		if (server.doneGettingAllAttackers && !loadingNewsPanel.activeInHierarchy 
			&& newsFeedScrollPanel.gameObject.transform.childCount == 0) {
			noNewsPanel.SetActive (true);
		} else {
			noNewsPanel.SetActive (false);
		}

		// Keeps chosenVictim null while the home screen is active.
		if (ServerData.Instance.my_player.chosenVictim != null) {
			ServerData.Instance.my_player.chosenVictim = null;
		}

		// PvP state is polled every frame. A new-history request is switched to pause before
		// CreateNewPVPHistory runs, so the history is created once.
		if (server.pvpServerData.currentPVPState == server.pvpServerData.pvp_newHistory) {
			server.pvpServerData.currentPVPState = server.pvpServerData.pvp_pause;
			server.pvpServerData.CreateNewPVPHistory ();
		} else if (server.pvpServerData.currentPVPState == server.pvpServerData.pvp_begin) {
			// Starting a battle costs one blood point. Example: with max 5, spending from 5 leaves
			// 4, which equals max - 1, so the countdown is triggered; spending from 4 to 3 does
			// not trigger it here.
			server.my_player.SubtractBP (1);
			topBar.ChangeBP ();
			if (server.my_player.bloodPoints_current == server.my_player.bloodPoints_max - 1) {
				topBar.TriggerBPCountDown ();
			}
			// Setting the state to 4 takes it out of every branch here, so the battle start runs
			// once. Input axes are reset before the battle scene loads.
			server.pvpServerData.currentPVPState = 4;
			Input.ResetInputAxes ();
			Util.loadBattleScene (true);
		} else if (ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_notQualified) {
			// Same one-shot state change before showing the server's qualification message; the
			// panel is destroyed when confirmed.
			ServerData.Instance.pvpServerData.currentPVPState = 4;
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			string str = ServerData.Instance.pvpServerData.isQualifiedMessage;
			confManager.Init (str, () => {
				DestroyObject(confPanel);
			});
		}

		// Pull-down refresh fires when the scrollbar value is 0.8 or more and its handle has
		// shrunk to at most four fifths of its resting size. Example: a resting size of 0.5 gives
		// a threshold of 0.4. canRefresh stops the refresh from restarting every frame.
		if (dailyNewsScroll.value >= 0.8f && dailyNewsScroll.value <= 1 && dailyNewsScroll.size <= baseScrollSize - (baseScrollSize/5) && canRefresh) {
			Debug.Log ("Refresh News");
			StartCoroutine(PullDownRefreshNews ());
			canRefresh = false;
		}

		if (Input.GetKeyDown (KeyCode.Space)) {
			CardData x = ServerData.Instance.my_player.myDeck.getCardbyID ("nuGWl9uMy2");
			Debug.Log (x.IsOnMission ());
		}

		#region AUTO_ROTATE_FEATURED_CARD
		// RotateFeaturedCard zeroes the timer, so a rotation starts every autoRotateFrequency
		// seconds once enabled. When the current card is the last child, that card is moved to the
		// front and rotated toward the card after it with reset set. This way the carousel wraps
		// instead of stopping.
		autoRotateTimer += Time.deltaTime;
		if (autoRotateTimer >= autoRotateFrequency && canRotateFeatures) {
			if (currentFeatureIndex >= featuredCardMainPanel.transform.childCount - 1) {
				FeaturedCard card = featuredCardMainPanel.transform.GetChild (featuredCardMainPanel.transform.childCount - 1).GetComponent<FeaturedCard> ();
				card.MoveToFirstSibling ();
				StartCoroutine (RotateFeaturedCard (card.transform.GetSiblingIndex (), card.transform.GetSiblingIndex () + 1, true));
			} else {
				StartCoroutine (RotateFeaturedCard (currentFeatureIndex, currentFeatureIndex + 1));
			}
		}
		#endregion
	}

	void InitLayOut ()
	{
		// Each 0.1 of aspect ratio above 1.33 removes 11 units of height, adds 4.4 units of news
		// width and takes 0.06 off the loading scale. Example: 16:9 gives ratio 1.778, which is
		// 4.48 steps. That yields a featured height of about 380.7, a news height of about 400.7,
		// a news width of about 289.7 and a loading scale of 0.981, which is raised to 1. Ratios
		// below 1.33 make the panels taller.
		float ratio = (float)Screen.width / (float)Screen.height;

		float featuredHeight = baseHeight - (ratio - baseRatio) / 0.1f * 11f;
		float featuredWidth = 280;

		float dailyNewsHeight = baseDailyNewsHeight - (ratio - baseRatio) / 0.1f * 11f;
		float dailyNewsWidth = baseDailyNewsWidth + (ratio - baseRatio) / 0.1f * 4.4f;

		float loadingScale = baseLoadingScale - (ratio - baseRatio) / 0.1f * 0.06f;

		if (loadingScale < 1) {
			loadingScale = 1f;
		}

		loadingPanelRect.localScale = new Vector3(loadingScale, 1f, 1f);
		featuredCardWidth = featuredWidth;
		featuredCardHeight = featuredHeight;

		// Min and preferred sizes are set to the same values so the layout treats this as the news
		// panel's fixed size.
		dailyNewsLE.minWidth = dailyNewsWidth;
		dailyNewsLE.minHeight = dailyNewsHeight;
		dailyNewsLE.preferredWidth = dailyNewsWidth;
		dailyNewsLE.preferredHeight = dailyNewsHeight;
	}

	void InitServer ()
	{
		server = ServerData.Instance;
	}

	private IEnumerator OnLoading ()
	{
		// Every button under the main panel is disabled until data is ready. They are re-enabled
		// later from this same array, so buttons created during loading are not covered.
		Button[] buttons = mainPanel.gameObject.transform.GetComponentsInChildren<Button>();
		foreach (Button b in buttons) {
			b.interactable = false;
		}

		// The top bar is sorted behind the loading panel during the first load and put back to
		// order 10 after the fade.
		if (!loaded) {
			loadingPanel.gameObject.SetActive (true);
			topBarCanvas.sortingOrder = -1;
		}

		if (!server.internetConnected) {
			server.CheckInternetConnected ();
		}

		// Waits frame by frame for server initialization, rechecking connectivity on each frame
		// while offline.
		while (!Values.serverInitComplete ()) {
			if (!server.internetConnected) {
				server.CheckInternetConnected ();
			}
			yield return null;
		}
		// Resets any PvP state left from before this screen loaded, so Update does not act on an
		// old battle request.
		ServerData.Instance.pvpServerData.currentPVPState = ServerData.Instance.pvpServerData.pvp_inactive;

		// When offline both blockers go up. The top bar blocker stays up, while the local one is
		// turned off again once loading finishes.
		if (!server.internetConnected) {
			topBar.blocker.SetActive (true);
			blocker.SetActive (true);
		}

		CheckChatButton ();
		// Featured cards are built now so the carousel is ready when the panel fades.
		GrabFeatureCardInfo (Values.totalFeaturedCards);

		if (!loaded) {
			// Children are hidden so only the panel's own colour fades. Alpha drops by deltaTime
			// each frame, so from full alpha the fade takes about one second and ends once alpha
			// goes below 0.
			foreach (Transform child in loadingPanel.transform) {
				child.gameObject.SetActive (false);
			}

			Color fadeColor = loadingPanel.color;
			while (fadeColor.a >= 0) {
				fadeColor.a -= 1f * Time.deltaTime;
				loadingPanel.color = fadeColor;
				yield return null;
			}

			loadingPanel.gameObject.SetActive (false);
			topBarCanvas.sortingOrder = 10;

			foreach (Transform child in loadingPanel.transform) {
				child.gameObject.SetActive (true);
			}

			if (loadingPanel.gameObject != null) {
				Destroy (loadingPanel.gameObject);
			}

			loaded = true;
		}

		// On later visits, with loaded already true, the panel is destroyed here without a fade.
		if (loadingPanel.gameObject != null) {
			Destroy (loadingPanel.gameObject);
		}

		blocker.SetActive (false);

		// Player and collections are read only now, after initialization has finished.
		player = ServerData.Instance.my_player;
		allCollections = ServerData.Instance.all_collections;

		foreach (Button b in buttons) {
			b.interactable = true;
		}

		// Tournament awards are gathered first. CheckTournamentAwards sets doneCheckingAward and
		// then sorts its list without yielding, so the list is already sorted when this loop
		// resumes on the next frame.
		StartCoroutine(CheckTournamentAwards());
		while(!doneCheckingAward)
		{
			yield return null;
		}

		// Every tutorial branch needs a connection. The quest tutorial runs only when its PvP part
		// has not come first. The canvas goes to camera mode, only button 1 stays usable, and the
		// positions of buttons 2 and 0 are stored before an analytics event is logged.
		if (!player.questTutDone && server.internetConnected) {
			if (!player.pvpTutFirst) {
				mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
				tutorialGroupMain.gameObject.SetActive (true);
				tutorialGroupTop.gameObject.SetActive (true);
				GreyOutButtons (1);
				tutorialArrow.SetActive (true);
				genericMsgScr.init (tutorialMsgb, null);
				myCardButtonPos = buttonPanels.transform.GetChild (2).transform.position;
				battleButtonPos = buttonPanels.transform.GetChild (0).transform.position;

				Dictionary<string, object> myDict = new Dictionary<string, object>();
				myDict.Add ("Stage", "Match3 Tutorial");
				Util.LogEvents (Values.al_tutorialEvent, myDict);
			}
		} else if (player.getTutorialState () == player.t_pvpAttacked && server.internetConnected) {
			// Battle tutorial: a scripted attack entry is added to the feed and only button 0
			// stays usable.
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
			CreateTutorialFeeds ();
			tutorialGroupPvP.gameObject.SetActive (true);
			GreyOutButtons (0);
			tutorialGroupTop.gameObject.SetActive (true);
			tutorialArrow2.SetActive (true);
			genericMsgScr.init (tutorialMsg2, null);

			Dictionary<string, object> myDict = new Dictionary<string, object>();
			myDict.Add ("Stage", "Battle Tutorial");
			Util.LogEvents (Values.al_tutorialEvent, myDict);
		} else if (player.getTutorialState () == player.t_myCards && server.internetConnected) {
		} else if (player.getTutorialState() == player.t_store && server.internetConnected) {
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
			topBarTutorialMask2.SetActive (true);
			// Passing -1 disables every button in the panel, since no sibling index is -1.
			GreyOutButtons (-1);
			tutorialGroupMain.gameObject.SetActive (true);
			storeButtonArrow.SetActive (true);
			genericMsgScr.init (tutorialMsg4, null);
		}else if(server.internetConnected) {
			// Normal online state: overlay mode is restored, and the tutorial achievement is
			// reported once the quest tutorial is done.
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceOverlay;

			if(player.questTutDone)
			{
				GameCenterUtil.ReportAchievement(Values.ach_tutorialAndroid, 100f);
			}
		}


		// allPlayerCards must be filled before the checks that read it: inventory, locks,
		// collections, artifacts and the collection badge. Checks that create feed objects
		// themselves add them now, so those entries come before the sorted notifications in child
		// order. Checks that add to player.listOfNotis must run before SortAndCreateNewsFeed.
		// CheckForceUpgrade runs first, so an outdated build's camera mode and blockers suppress
		// the daily reward entry, the daily quest window and the customer-service step.
		allPlayerCards = GetAllPlayerCards ();
		dataLoaded = true;
		CheckForceUpgrade ();
		CheckTournamentButton ();
		CheckFacebookInvites ();
		CheckLocks ();
		CheckSeasonUnlock ();
		CheckDailyReward ();
		CheckDailyQuest ();
		CheckInventoryLimit ();
		CheckNextQuest (1);
		CheckEvolvedCard ();
		CheckEnhancedCard ();
		CheckCollection ();
		CheckNewCollection ();
		CheckCollectionButton ();
		CheckArtifacts ();
		CheckBloodPoint ();
		CheckEnergy ();
		SortAndCreateNewsFeed ();
		OpenDailyQuestWindowAutomatically ();

		// The profile hint appears only when the daily reward is not claimable, which also covers
		// any non-overlay mode set above.
		if (!CanClaimDaily () && player.questTutDone) {
			ShowProfileTutorial();
		}

		if (player.getTutorialState () == player.t_off && !blocker.activeInHierarchy) {

			// A message of the day with no pending service message is marked with type 100, which
			// CloseCustomerService recognizes. The loop then waits until the type returns to 0.
			// CloseCustomerService, ClaimGrandPrize, or RetrieveCustomerServiceMessage (for an
			// unknown action type) set it back. ContactUs leaves the type unchanged, so after a
			// hacked-account message this wait continues.
			if (ServerData.Instance.my_player.customerServiceMessageType > 0 || Values.enableMotD) {
				if (ServerData.Instance.my_player.customerServiceMessageType == 0 && Values.enableMotD) {
					ServerData.Instance.my_player.customerServiceMessageType = 100;
				}
				StartCoroutine (RetrieveCustomerServiceMessage ());
			}

			while (ServerData.Instance.my_player.customerServiceMessageType != 0) {
				yield return null;
			}

			// Only the oldest award is offered here; OpenRewardWindow removes it from the list
			// once it is claimed.
			if (playerTourAwards.Count > 0) {
				HandleGettingAwards (playerTourAwards[0]);
			}
		}

		// The delay lets the filled feed lay out before its scrollbar size becomes the resting
		// size used by the pull-down check.
		yield return new WaitForSeconds (0.5f);

		baseScrollSize = dailyNewsScroll.size;
	}

	public void TutorialStates ()
	{
		// Shows a tutorial step by state. In the main-menu step the welcome dialog closes into
		// returnFromDialog, which shows the quest hint and arrow.
		if (player.getTutorialState () == player.t_mainMenu) {
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
			tutorialGroupMain.gameObject.SetActive (true);
			tutorialGroupTop.gameObject.SetActive (true);
			GreyOutButtons (1);
			genericMsgScr.init (tutorialMsg, "", returnFromDialog);
		} else if (player.getTutorialState () == player.t_pvpAttacked) {
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
			CreateTutorialFeeds ();
			tutorialGroupMain.gameObject.SetActive (true);
			GreyOutButtons (0);
			tutorialGroupTop.gameObject.SetActive (true);
			tutorialArrow2.SetActive (true);
			genericMsgScr.init (tutorialMsg2, null);
		} else if (player.getTutorialState () == player.t_myCards) {
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
			tutorialGroupTop.gameObject.SetActive (true);
			tutorialGroupMain.gameObject.SetActive (true);
			tutorialArrow3.SetActive (true);
			GreyOutButtons (2);
			genericMsgScr.init (tutorialMsg3, null);
		}
	}

	void returnFromDialog ()
	{
		// Registers itself as the dialog's callback, so while the state is still t_mainMenu every
		// close shows the quest hint again.
		if (player.getTutorialState () == player.t_mainMenu) {
			GreyOutButtons (1);
			tutorialArrow.SetActive (true);
			genericMsgScr.init (tutorialMsgb, null, returnFromDialog);
		} 
	}

	public void ChangeToScene (int sceneChange)
	{
		if (sounds) {
			sounds.PlayButtonSound ();
		}

		// The store always opens on the card pack tab when entered from here; sceneChange indexes
		// Values.scenes.
		if (sceneChange == Values.scn_storeScreen) {
			Values.currStoreTab = (int)Values.storeItemType.cardPacks;
		}

		Util.loadScene (Values.scenes [sceneChange]);
	}

	public static void LoadEnhance()
	{
		// Each of these static loaders ignores the tap while isScrolling is true. Otherwise it
		// loads the deck builder scene and raises one static flag on another class.
		if (!isScrolling) { 
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			EnhanceStatusDisplay.goToEnhanceStatus = true;
		}
	}

	public static void LoadEvolve()
	{
		if (!isScrolling) {
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			CardEvolutionDisplay.backFromEvolveScreen = true;
		}
	}

	public static void LoadArtifacts()
	{
		if (!isScrolling) {
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			DeckBuilder.goToArtifactsTab = true;
		}
	}

	public static void LoadAbilities()
	{
		if (!isScrolling) { 
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			DeckBuilder.goToAbilitiesTab = true;
		}
	}

	public void LoadBloodPointRefill()
	{
		if (!isScrolling) {
			// Opens the top bar's gold purchase dialog at the refill cost, with the top bar's
			// purchase method as the confirm action.
			topBar.purchaseMessage.init (storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, topBar.PurchaseBP);
		}
	}

	public void LoadEnergyRefill()
	{
		if (!isScrolling) {
			topBar.purchaseMessage.init (storePriceTypes.gold, storePackType.energy, Values.energy_refillCost, topBar.PurchaseEnergy);
		}
	}

	public void Quit ()
	{
		Application.Quit ();
	}

	void CheckEvolvedCard()
	{
		bool hasNew = false;

		// Scans only player.myCards, not the deck. Each evolving card gets a ready or in-progress
		// message stamped with the card's update time, so it sorts by that time. Whether Contains
		// filters duplicates depends on how NotificationMeta compares for equality.
		// SortAndCreateNewsFeed removes these messages after showing them, so each run of this
		// check rebuilds them.
		foreach(KeyValuePair<string,CardData> entry in player.myCards)
		{
			CardData card = entry.Value;

			if(card.isEvolving)
			{
				// A result of 0 or less means the evolution has finished.
				int remainingSeconds = EvolutionManager.GetRemainingTime(card, player);

				if(remainingSeconds <= 0)
				{
					NotificationMeta noti = new NotificationMeta();
					noti.type = Values.n_evolvedCard;
					noti.message = "Your <color=" + Values.newsColorHigh + ">" + card.name + "</color> card has evolved. Equip it now!";
					noti.createdAt = card.updatedAt;
					noti.cardDataID = card.cardDataObjectId;
					noti.cardMetaID = card.cardMetaId;	

					if(!player.listOfNotis.Contains(noti))
					{
						player.listOfNotis.Add(noti);	
					}
				}
				else
				{
					NotificationMeta noti = new NotificationMeta();
					noti.type = Values.n_evolvedCard;
					noti.message = "Your <color=" + Values.newsColorHigh + ">" + card.name + "</color> card is being evolved. Speed up the process now!";
					noti.createdAt = card.updatedAt;
					noti.cardDataID = card.cardDataObjectId;
					noti.cardMetaID = card.cardMetaId;	

					if(!player.listOfNotis.Contains(noti))
					{
						player.listOfNotis.Add(noti);	
					}
				}
			}
		}
	}

	void CheckEnhancedCard()
	{
		bool hasNew = false;

		foreach(KeyValuePair<string,CardData> entry in player.myCards)
		{
			CardData card = entry.Value;

			// Unlike evolution, an enhancement still in progress adds no message.
			if(card.isEnhancing)
			{
				int remainingSeconds = EnhancementManager.GetRemainingTime(card, player);

				if(remainingSeconds <= 0)
				{
					NotificationMeta noti = new NotificationMeta();
					noti.type = Values.n_enhancedCard;
					noti.message = "Your <color=" + Values.newsColorHigh + ">" + card.name + "</color> card has been enhanced. Equip it now!";
					noti.createdAt = card.updatedAt;
					noti.cardDataID = card.cardDataObjectId;
					noti.cardMetaID = card.cardMetaId;	

					if(!player.listOfNotis.Contains(noti))
					{
						player.listOfNotis.Add(noti);	
					}
				}
			}
		}
	}

	void CheckCollection()
	{
		List<CollectionsMeta> availableCollections = new List<CollectionsMeta>();
		availableCollections = GetAvailableCollections ();
		previousCollAmount = availableCollections.Count;
		if (availableCollections.Count > 0) {
			// For each available collection, length counts non-null slots and haveCardsCount
			// counts slots whose meta appears in allPlayerCards, each slot once thanks to the
			// break. Example: 5 slots with 4 owned gives cardsLeft 1 and the almost-complete
			// message with 1/5 left. More than one missing removes the collection's message; none
			// missing replaces it with the complete message. A collection with no non-null slots
			// counts as complete.
			for (int i = 0; i < availableCollections.Count; i++) {//available collections is not null
				int length = 0;
				int haveCardsCount = 0;
				CollectionsMeta curColl = availableCollections [i];
				for (int x = 0; x < curColl.cards.Length; x++) {// go through each card slot in current collection
					if (curColl.cards [x] != null) {//card slot is not null
						length++;
						for (int j = 0; j < allPlayerCards.Count; j++) {//allPlayerCards is not null
							if (allPlayerCards [j].cardMetaId == curColl.cards [x]) {//if current collection card slot is equal to attay of collection ID's that a player has
								haveCardsCount++;
								break;
							}
						}
					}
				}
				int cardsLeft = length - haveCardsCount;

				if (cardsLeft > 1) {
					NotificationUtil.CheckAndRemoveCollectionNoti (curColl.name);
				}

				if (cardsLeft == 1) {
					string message = "Your Collection <color=" + Values.newsColorHigh + ">" + curColl.name + "</color> is almost complete (" + cardsLeft + "/" + length + " left)";
					NotificationUtil.CheckAndCreateCollection (curColl.name, message);
				}

				if (haveCardsCount == length) {
					string message = "Your Collection <color=" + Values.newsColorHigh + ">" + curColl.name + "</color> is complete. Go Claim the reward";
					NotificationUtil.CheckAndRemoveCollectionNoti (curColl.name);
					NotificationUtil.CheckAndCreateCollection (curColl.name, message);
				}

			}
		}
	}

	public static List<CollectionsMeta> GetAvailableCollections()
	{
		CollectionMetaList allCollections = ServerData.Instance.all_collections;
		int totalAmountOfCollections = allCollections.Count ();
		int playerLevel = ServerData.Instance.my_player.level;
		int playerHighestSeason = ServerData.Instance.my_player.highestSeasonUnlocked;
		List<CollectionsMeta> availableCollections = new List<CollectionsMeta> ();

		// Limited collections are always included. Others qualify when the player's level and
		// highest unlocked season reach the collection's unlock values and collectionsDict has no
		// entry for its objectID. Contains keeps a limited collection that also qualifies from
		// appearing twice.
		for (int i = 0; i < totalAmountOfCollections; i++) {
			CollectionsMeta currentCollection = allCollections.cardCollections [i];
			int currentCollectionUnlockLevel = currentCollection.unlockLevel;
			int currentCollectionUnlockSeason = currentCollection.unlockSeason;

			if (currentCollection.isLimited && !availableCollections.Contains (currentCollection)) {
				availableCollections.Add (currentCollection);
			}

			if (playerLevel >= currentCollectionUnlockLevel && playerHighestSeason >= currentCollectionUnlockSeason) {
				bool isCollectionInList = false;
				foreach (KeyValuePair<string, PlayerCollectionData> entry in ServerData.Instance.my_player.collectionsDict) {
					if (currentCollection.objectID == entry.Key) {
						isCollectionInList = true;
						break;
					}
				}
				if (!isCollectionInList && !availableCollections.Contains (currentCollection)) {
					availableCollections.Add (currentCollection);
				}
			}
		}

		return availableCollections;
	}

	List<CardData> GetAllPlayerCards()
	{
		// Inventory cards come first, then deck cards. A card present in both dictionaries is
		// listed twice.
		List<CardData> cards = new List<CardData> ();

		foreach (KeyValuePair<string, CardData> entry in player.myCards.Cards) {
			CardData thisCard = entry.Value;
			cards.Add (thisCard);
		}

		foreach(KeyValuePair<string,CardData> entry in player.myDeck.Cards){
			CardData thisCard = entry.Value;
			cards.Add (thisCard);
		}

		return cards;
	}

	void GrabFeatureCardInfo(int amount = 1)
	{
		// Old cards are hidden, not destroyed, so new ones are appended after them;
		// minFeaturedCardChildIndex marks where the new set begins.
		foreach (Transform child in featuredCardMainPanel.transform) {
			if (child.gameObject.activeInHierarchy) {
				child.gameObject.SetActive (false);
			}
		}

		List<CardMeta> metaList = server.cardsMetaCharsList;

		SortFeaturesByPriority ();

		// One prefab is created per requested card. Card i shows featuresList[i] after sorting by
		// priority, or null when there are fewer features than cards. Only the first card gets
		// full width; the rest start at 0 and are revealed by RotateFeaturedCard. The first card's
		// image and meta are kept for OpenFeaturedCard, TestTwitter and EnableFeatureCard.
		for (int i = 0; i < amount; i++) {
			GameObject FCGO = Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/Feature Card Image")) as GameObject;
			FCGO.transform.SetParent (featuredCardMainPanel.transform, false);

			FeaturedCard FC = FCGO.GetComponent<FeaturedCard> ();

			int rng = UnityEngine.Random.Range (0, metaList.Count);
			FeaturedMeta item = null;
			int fListCount = ServerData.Instance.featuresList.Count;
			if (i <= fListCount - 1) {
				item = ServerData.Instance.featuresList [i];
			} else {
				item = null;
			}

			if (i <= 0) 
			{
				FC.Init (item, featuredCardWidth, featuredCardHeight);
				minFeaturedCardChildIndex = FCGO.transform.GetSiblingIndex ();
				featuredCardImg = FCGO.GetComponent<Image> ();
				cardMeta = FC.cardMeta;
			} else {
				FC.Init (item, 0f, featuredCardHeight);
			}
				
		}

		// Auto-rotation is enabled by name after 5 seconds, matching autoRotateFrequency, and the
		// current index starts at the first new card.
		GenerateDots (amount);
		Invoke ("EnableAutoRotate", 5f);
		currentFeatureIndex = minFeaturedCardChildIndex;
	}

	public void EnableAutoRotate()
	{
		canRotateFeatures = true;
	}

	public void EnableDisableAutoRotate(bool enable)
	{
		canRotateFeatures = enable;
	}

	public void OpenFeaturedCard()
	{
		// Opens by meta only. The empty data ID leaves no owned copy selected, and cardMeta comes
		// from the first featured card.
		OpenCardDetail.cardDataObjectID = string.Empty;
		OpenCardDetail.cardMetaObjectID = cardMeta.objectID;
		
		gameObject.GetComponent<OpenCardDetail> ().OpenCardDetailPanel (null, null);
	}

	public void ShowRematchPanelForSeb1()
	{
		// Builds a fixed attacker record and opens the rematch panel for it; confirming loads the
		// battle scene. The avatar meta is looked up only when an avatar ID is present.
		AttackerMeta attackerMeta = new AttackerMeta ();
		attackerMeta.objectID = "NoULwqsYau";
		attackerMeta.name = "Rival1";
		attackerMeta.avatarCardID = "YgCQ4nbLlq";

		GameObject rPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/PVPMain/Rematch_Panel"));
		rPanel.transform.SetParent (GameObject.Find ("Canvas").transform, false);
		Rematch_panel rScript = rPanel.GetComponent<Rematch_panel> ();
		CardMeta attackerCMeta = null;
		if (attackerMeta.avatarCardID != string.Empty) {
			attackerCMeta = ServerData.Instance.cardsMetaList [attackerMeta.avatarCardID];
		} else {
			attackerCMeta = null;
		}
		CardData cData = new CardData ();
		cData.playerObjectId = attackerMeta.objectID;
		cData.name = attackerMeta.name;
		cData.cardMetaId = attackerMeta.avatarCardID;
		rScript.CreateRematchPanel (attackerMeta, () => {
			Util.loadScene (Values.scenes [Values.scn_battle]);
		}, attackerCMeta); 
	}

	#region NEWS_FEED

	public void RefreshDailyNews ()
	{
		// Stops any earlier load before starting a new one.
		StopCoroutine ("LoadNotifications");
		StartCoroutine (LoadNotifications ());
	}

	IEnumerator LoadNotifications ()
	{
		// Clears the feed and the player's notification list, asks ServerData to reload, and polls
		// doneLoadingDailyNews each frame. The panel is cleared again after loading so nothing
		// added meanwhile is duplicated. Only the blood point and energy checks run before the
		// sorted list is rebuilt.
		foreach (Transform child in newsFeedScrollPanel.transform) {
			Destroy (child.gameObject);
		}

		loadingText.gameObject.SetActive (true);
		ServerData.Instance.my_player.listOfNotis = new List<NotificationMeta> ();
		ServerData.Instance.LoadDailyNews ();

		// wait for all notifications to finish loading
		while (!ServerData.Instance.doneLoadingDailyNews) {
			yield return null;
		}

		foreach (Transform child in newsFeedScrollPanel.transform) {
			Destroy (child.gameObject);
		}

		loadingText.gameObject.SetActive (false);
		loadingNewsPanel.SetActive (false);

		CheckBloodPoint ();
		CheckEnergy ();
		
		SortAndCreateNewsFeed ();
	}

	IEnumerator PullDownRefreshNews ()
	{
		// An empty, borderless placeholder 50 units high is put at the top of the feed during the
		// reload. finalListOfAttackers, not listOfNotis, is reset before the reload.
		loadingText.gameObject.SetActive (true);

		// Create a feed box for the refresh screen.
		GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
		newsFeedObj.transform.SetAsFirstSibling ();
		newsFeedObj.GetComponent<Image>().enabled = false;

		LayoutElement newsFeedObjLE = newsFeedObj.GetComponent<LayoutElement>();
		newsFeedObjLE.minHeight = 50;

		NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager>();
		nfManager.whiteLineImage.SetActive (false);
		nfManager.CreateNormalNewsFeed ("");
		ServerData.Instance.my_player.finalListOfAttackers = new List<AttackerMeta>();
		ServerData.Instance.LoadDailyNews ();

		// Wait for the feed to load.
		while (!ServerData.Instance.doneLoadingDailyNews) {
			yield return null;
		}

		// The placeholder and old entries are all destroyed, then the feed is rebuilt with the
		// notification checks. The force upgrade, tournament, daily quest, collection progress and
		// collection badge checks are not repeated here.
		foreach (Transform child in newsFeedScrollPanel.transform) {
			Destroy (child.gameObject);
		}

		loadingText.gameObject.SetActive (false);

		CheckFacebookInvites ();
		CheckLocks ();
		CheckSeasonUnlock ();
		CheckDailyReward ();
		CheckInventoryLimit ();
		CheckNextQuest (1);
		CheckEvolvedCard ();
		CheckEnhancedCard ();
		CheckNewCollection ();
		CheckArtifacts ();
		CheckBloodPoint ();
		CheckEnergy ();

		SortAndCreateNewsFeed ();

		// After 0.2 seconds for layout, the resting size is captured again. Refresh is re-armed
		// once the handle is at least five sixths of it. Example: a resting size of 0.6 needs 0.5
		// or more.
		yield return new WaitForSeconds (0.2f);
		baseScrollSize = dailyNewsScroll.size;
		while (dailyNewsScroll.size < baseScrollSize - (baseScrollSize/6)) {
			yield return null;
		}
		canRefresh = true;
	}

	// NEWS FEED NOTIFICATIONS

	public void CheckArtifacts(){
		// For artifact and ability cards, a numConsumable of 0 adds a repair message for artifacts
		// or a refill message for abilities. Like the evolve messages, these are removed from the
		// list once shown.
		foreach (CardData cd in allPlayerCards) {
			CardMeta cm = cd.cardMeta;
			if (cm.type == Values.c_artifacts || cm.type == Values.c_abilities) {
				if (cd.numConsumable == 0) {
					NotificationMeta noti = new NotificationMeta ();
					if (cm.type == Values.c_artifacts) {
						noti.type = Values.n_artifactsUsage;
						noti.message = "Your <color=" + Values.newsColorHigh + ">" + cd.name + "</color> broken. Repair it now!";
					} else {
						noti.type = Values.n_potionUsage;
						noti.message = "Your <color=" + Values.newsColorHigh + ">" + cd.name + "</color> potion is empty. Refill it now!";
					}

					noti.createdAt = cd.updatedAt;
					noti.cardDataID = cd.cardDataObjectId;
					noti.cardMetaID = cd.cardMetaId;	

					if (!player.listOfNotis.Contains (noti)) {
						player.listOfNotis.Add (noti);	
					}
				}
			}
		}
	}

	public void CheckBloodPoint ()
	{
		// Zero blood points adds a refill entry straight to the feed, outside listOfNotis, so it
		// is not sorted or counted toward the limit.
		if (player.bloodPoints_current == 0) {
			GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
			NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
			nfManager.CreateNormalNewsFeed ("You ran out of <color=" + Values.newsColorHigh + ">Bloodpoints</color>. Refill Now!", () => {
				LoadBloodPointRefill ();
			}, Values.n_bpAndEnergyShortage);

		}
	}

	public void CheckEnergy ()
	{
		// Same as CheckBloodPoint, for energy.
		if (player.energy_current == 0) {
			GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
			NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
			nfManager.CreateNormalNewsFeed ("You ran out of <color=green>Energy</color>. Refill Now!", () => {
				LoadEnergyRefill ();
			}, Values.n_bpAndEnergyShortage);

		}
	}

	public static List<CardMeta> GetAllCardsInCollection()
	{
		List<CardMeta> metaCards = new List<CardMeta> ();
		List<CollectionsMeta> avaialbleCollections = new List<CollectionsMeta>();
		avaialbleCollections = GetAvailableCollections ();

		// Collects the distinct card metas across the non-null slots of every available
		// collection.
		for (int i = 0; i < avaialbleCollections.Count; i++) {
			foreach (string card in avaialbleCollections[i].cards) {
				if (card != null) {
					CardMeta metaCard = ServerData.Instance.cardsMetaList [card];
					if (metaCard != null) {
						if (!metaCards.Contains (metaCard)) {
							metaCards.Add (metaCard);
						}
					}
				}
			}
		}

		return metaCards;
	}

	void CheckCollectionButton ()
	{
		List<CardMeta> allCardsInCollection = new List<CardMeta>();
		allCardsInCollection = GetAllCardsInCollection ();


		List<CardData> duplicateCards = new List<CardData> ();

		// Outside the tutorial, player.newCards is used as stored. In any tutorial state it is
		// rebuilt from the deck alone, leaving out the card whose data ID equals the avatar card
		// ID.
		if (player.getTutorialState () != player.t_off) {
			player.newCards = new List<CardData> ();//clear out the new cards to calculate newest temp cards in deck
			foreach (KeyValuePair<string, CardData> entry in player.myDeck.Cards) {

				if (entry.Value.cardDataObjectId != player.avatarCardID && !player.newCards.Contains (entry.Value)) {
					player.newCards.Add (entry.Value);
				}
			}
		}

		// This is the same list object as player.newCards, not a copy.
		duplicateCards = player.newCards;

		// The My Cards badge shows how many new cards there are. Neither badge is hidden here when
		// its count is 0.
		if (duplicateCards.Count > 0) {
			myCardNotiText.gameObject.transform.parent.gameObject.SetActive (true);
			myCardNotiText.text = duplicateCards.Count.ToString ();
		}

		//get all unique ids of temp card list
		List<string> uniqueMetaIDs = new List<string>();
		// Only new cards with at most one owned copy in allPlayerCards count, and only if their
		// meta is in an available collection. Example: new cards A, A and B, with two A and one B
		// owned. Only B is kept, and the badge shows 1 if B belongs to a collection.
		for (int i = 0; i < duplicateCards.Count; i++) {
			int cardAmount = 0;
			cardAmount = GetAmountOfCards (duplicateCards [i].cardMetaId);
			if (cardAmount <= 1 && !uniqueMetaIDs.Contains (duplicateCards [i].cardMetaId)) {
				uniqueMetaIDs.Add (duplicateCards [i].cardMetaId);
			}
		}

		int amount = 0;
		for (int i = 0; i < uniqueMetaIDs.Count; i++) {
			for (int j = 0; j < allCardsInCollection.Count; j++) {
				if (uniqueMetaIDs [i] == allCardsInCollection [j].objectID) {
					amount++;
				}
			}
		}

		if (amount > 0) {
			notiAmountText.gameObject.transform.parent.gameObject.SetActive (true);
			notiAmountText.text = amount.ToString ();
			
		}
	}

	int GetAmountOfCards (string cardMetaID)
	{
		int amount = 0;
		foreach (CardData card in allPlayerCards) {
			if (card.cardMetaId == cardMetaID) {
				amount++;
			}
		}

		return amount;
	}

	void SortDailyNews ()
	{
		PlayerData player = ServerData.Instance.my_player;
		bool isSorted = false;
		if (player.listOfNotis.Count > 0) {
			// Bubble sort, newest createdAt first. A swapping pass is followed by a checking pass,
			// repeated until no neighbouring pair is in ascending order. Equal timestamps are
			// never swapped, so the loop ends. Example: times 1, 3, 2 become 3, 2, 1 after one
			// swapping pass.
			while (!isSorted) {
				for (int i = 0; i < player.listOfNotis.Count - 1; i++) {
					int result = player.listOfNotis [i].createdAt.CompareTo (player.listOfNotis [i + 1].createdAt);
					if (result < 0) {
						NotificationMeta placeHolder = player.listOfNotis [i + 1];
						player.listOfNotis [i + 1] = player.listOfNotis [i];
						player.listOfNotis [i] = placeHolder;
					}
				}

				isSorted = true;
				for (int i = 0; i < player.listOfNotis.Count - 1; i++) {
					int result = player.listOfNotis [i].createdAt.CompareTo (player.listOfNotis [i + 1].createdAt);
					if (result < 0) {
						isSorted = false;
					}
				}
			}
		}
	}

	void SortAndCreateNewsFeed ()
	{
		SortDailyNews ();
		int counter = 0;
		List<NotificationMeta> notisToDelete = new List<NotificationMeta>();
		foreach (NotificationMeta noti in player.listOfNotis) {
			counter++;
			bool isValid = true;
			// Battle and stolen-card notifications missing either attacker avatar ID are not
			// shown. Their server object is deleted asynchronously and the entry is queued for
			// removal from the list.
			if(noti.type == Values.n_PVPBattle || noti.type == Values.n_stolenCard || noti.type == Values.n_BotBattle){
				if (noti.attackerAvatarID == string.Empty || noti.attackerAltAvatarID == string.Empty) {//is missing attacker or attacker avatar. 
					noti.notiPO.DeleteAsync ().ContinueWith (t => {
						Debug.Log ("DELETED FEED BECAUSE SOME DATA IS NULL");
					});

					if (!notisToDelete.Contains (noti)) {
						notisToDelete.Add (noti);
					}

					isValid = false;
				}
			}

			if (isValid) {
				GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
				newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
				NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
				nfManager.CreateNewsFeed (noti);
				// Card-status messages are shown once and then removed, since their checks
				// recreate them whenever they still apply.
				if (noti.type == Values.n_artifactsUsage || noti.type == Values.n_evolvedCard
				    || noti.type == Values.n_enhancedCard || noti.type == Values.n_potionUsage) {
					if (!notisToDelete.Contains (noti)) {
						notisToDelete.Add (noti);
					}
				}

				// counter counts every visited entry, skipped ones included, and is compared with
				// dailyNewsLimit only after a feed object is created.
				if (counter == dailyNewsLimit) {
					break;
				}
			}
		}

		// Removal happens after the loop because changing a List while a foreach runs over it
		// throws.
		if (notisToDelete.Count > 0) {
			foreach (NotificationMeta noti in notisToDelete) {
				if (player.listOfNotis.Contains (noti)) {
					player.listOfNotis.Remove (noti);
				}
			}
		}
	}

	public void CreateTutorialFeeds ()
	{
		// Local scripted attack for the battle tutorial. It is only turned into a feed object and
		// never added to listOfNotis.
		NotificationMeta notis = new NotificationMeta ();
		notis.attackerName = "Blutbad";
		notis.message = "\"a glorious battle\" " + notis.attackerName + " has defeated you";
		notis.playerWon = false;
		notis.cardDataID = string.Empty;

		GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
		NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
		nfManager.CreatePVPFeeds (notis, null);
	}

	public void CreateTestFeeds ()
	{
		// Same kind of scripted attack, placed at the top of the feed, with an empty attacker
		// avatar ID.
		NotificationMeta notis = new NotificationMeta ();
		notis.attackerName = "D.Gray";
		notis.message = "\"a glorious battle\" " + notis.attackerName + " has defeated you";
		notis.playerWon = false;
		notis.cardDataID = "EC0xdXYvlC";
		notis.attackerAvatarID = string.Empty;

		GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
		newsFeedObj.transform.SetAsFirstSibling ();
		NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
		nfManager.CreatePVPFeeds (notis, null);
	}
	#endregion

	public void GreyOutButtons (int excludingButtonIndex)
	{
		Color greyColor = new Color (0.33f, 0.33f, 0.33f, 1f);

		// Only the direct child of buttonPanels whose sibling index equals the argument stays
		// interactable. Every child needs a Button component.
		foreach (Transform child in buttonPanels.transform) {
			if (child.GetSiblingIndex () != excludingButtonIndex) {
				child.GetComponent<Button> ().interactable = false;
			} else {
				child.GetComponent<Button> ().interactable = true;
			}
		}
	}

	public void SettingsButton ()
	{
		// isPlaying keeps this from changing scenes outside play mode.
		if (Application.isPlaying) {
			ChangeToScene (15);
		}
	}

	#region DAILY_REWARD
	public void CheckDailyReward ()
	{
		if (CanClaimDaily ()) {
			GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
			NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
			nfManager.CreateNormalNewsFeed ("Your <color=" + Values.newsColorHigh + ">daily reward</color> is ready. Claim it now!", () => {
				OpenDailyReward ();
			}, Values.n_dailyReward);
		} else {
			// When the reward is not claimable, the first feed entry tagged as a daily reward is
			// destroyed, so a rebuilt feed drops the claim prompt. Every child is expected to
			// carry a NewsFeedManager.
			foreach (Transform child in newsFeedScrollPanel.transform) {
				if (child.GetComponent<NewsFeedManager>().newsFeedType == Values.n_dailyReward) {
					Destroy (child.gameObject);
					break;
				}
			}
		}
	}

	public void ReceiveDailyReward ()
	{
		DateTime currentTime = ServerData.Instance.GetCurrentServerTime ();

		dailyRewardButton.interactable = false;

		// Both amounts are computed before the streak is incremented, since DailyRewardGiven reads
		// consDailyReceived. The streak then wraps to 0 after the fifth claim. Example: streak 2
		// pays three times the base amount and leaves the streak at 3.
		int gold = DailyRewardGiven("gold");
		int silver = DailyRewardGiven("silver");
		player.consDailyReceived += 1;
		if (player.consDailyReceived >= 5) {
			player.consDailyReceived = 0;
		}
		// The claim time is server time, the same clock GetRemainingTimeOnDaily and
		// DailyRewardGiven compare against.
		player.dailyReceivedDate = currentTime;

		OpenReward (gold, silver);

		dailyTimerText.gameObject.SetActive (true);
		// The button stays disabled while a 24-hour countdown runs in the timer text; then
		// EnableDailyReward turns it back on.
		StartCoroutine (Util.CountDown (secondsInDay, dailyTimerText, () => {
			EnableDailyReward ();
		}));
	}

	public int DailyRewardGiven (string currencyType)
	{
		int gold = 0;
		int silver = 0;
		DateTime currentDate = ServerData.Instance.GetCurrentServerTime ();
		DateTime lastDate = player.dailyReceivedDate;
		TimeSpan timeDifference = currentDate.Subtract (lastDate);
		double totalSeconds = timeDifference.TotalSeconds;

		// Counts whole days since the last claim: totalSeconds is truncated to int before integer
		// division. Example: 30 hours gives 108000 / 86400 = 1, so the streak survives. 50 hours
		// gives 180000 / 86400 = 2, which resets it.
		int timesPassed = (int)totalSeconds / (int)secondsInDay;

		// Give consecutive if yesterday was the last time the user claimed reward i.e. didn't skip a day
		if (timesPassed > 1) {
			player.consDailyReceived = 0;
		}

		if (player.consDailyReceived >= 5) {
			player.consDailyReceived = 0;
		}

		// The multiplier is streak + 1, from 1 to 5. Example: if dailyGold × dailyRate is 20.5 it
		// truncates to 20, so streak 4 pays 100.
		gold = ((player.consDailyReceived + 1) * (int)(Values.dailyGold * Values.dailyRate));
		silver = ((player.consDailyReceived + 1) * (int)(Values.dailySilver * Values.dailyRate));

		if (currencyType == "gold") {
			return gold;
		} else {
			return silver;
		}
	}

	public void EnableDailyReward ()
	{
		dailyRewardButton.interactable = true;
		dailyTimerText.gameObject.SetActive (false);
	}

	public float GetRemainingTimeOnDaily ()
	{
		float remainingTime = 0;
		DateTime currentTime = ServerData.Instance.GetCurrentServerTime ();
		TimeSpan totalTimeSpent = currentTime.Subtract (player.dailyReceivedDate);
		float totalSeconds = (float)totalTimeSpent.TotalSeconds;
		// Negative once the window has passed. Example: a claim 20 hours ago gives 86400 - 72000 =
		// 14400 seconds left.
		remainingTime = secondsInDay - totalSeconds;

		return remainingTime;
	}

	public void OpenReward (int gold, int silver)
	{
		// Camera mode also makes CanClaimDaily false while the window is up. The window is not
		// parented, so it is placed by a fixed scale and world position.
		mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;

		GameObject RP = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/Reward/rewardWindow"));

		RP.transform.localScale = new Vector3 (1f, 0.94f, 1f);
		RP.transform.position = new Vector3 (0f, 11f, 0f);

		RP.GetComponent<RewardsPF> ().init (silver, gold, 0, false, null);
	}

	public void OpenDailyReward ()
	{

		if (sounds) {
			sounds.PlayButtonSound ();
		}

		GameObject DR = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/DailyReward"));
		DR.transform.SetParent (mainPanel.gameObject.transform, false);
		DR.GetComponent<DailyReward> ().Init (7);
	}

	public bool CanClaimDaily ()
	{
		float remainingTime = GetRemainingTimeOnDaily ();
		bool noTutorials = false;

		// The tutorials, reward windows and upgrade prompt in this class all set a non-overlay
		// mode. In that mode claiming is hidden even when the time has passed.
		if (mainPanel.gameObject.GetComponent<Canvas> ().renderMode != RenderMode.ScreenSpaceOverlay) {
			noTutorials = true;
		}

		if (remainingTime <= 0 && !noTutorials) {
			return true;
		} else {
			return false;
		}
	}

	#endregion

	#region LOCK_TUTORIAL
	public static bool CanStartLockTutorial ()
	{
		List<string> avaialbleCollections = CardCollectionsManager.GetAllAvailableTarotCardsInCollection ();
		PlayerData player = ServerData.Instance.my_player;
		bool canDoTutorial = false;

		// Looks for an ability card, first in inventory and then in the deck, whose meta ID is
		// among the available tarot collection cards. The result is true when any such card is
		// stealable. The inner break stops at the first matching ID for each card, and the deck is
		// skipped once inventory has a stealable one.
		foreach (KeyValuePair<string, CardData> entry in player.myCards.Cards) {
			if (entry.Value.cardMeta.type == Values.c_abilities) {
				for (int i = 0; i < avaialbleCollections.Count; i++) {
					if (entry.Value.cardMetaId == avaialbleCollections [i]) {
						bool isStealable = entry.Value.IsStealable ();

						if (isStealable) {
							canDoTutorial = true;
						} else {
							Debug.Log ("CARD FOUND: CARD IS PROTECTED");
						}
						break;
					}
				}
			}
		}

		if (!canDoTutorial) {
			foreach (KeyValuePair<string, CardData> entry in player.myDeck.Cards) {
				if (entry.Value.cardMeta.type == Values.c_abilities) {
					for (int i = 0; i < avaialbleCollections.Count; i++) {
						if (entry.Value.cardMetaId == avaialbleCollections [i]) {
							bool isStealable = entry.Value.IsStealable ();

							if (isStealable) {
								canDoTutorial = true;
							} else {
								Debug.Log ("CARD FOUND: CARD IS PROTECTED");
							}
							break;
						}
					}
				}
			}
		}

		return canDoTutorial;
	}

	public void StartLockTutorial ()
	{
		// The dialog is moved low on screen and the arrow sits 1.5 units right of the collect
		// button. Only button 3 stays usable, and the static lockTut flag is raised on
		// CardCollectionsManager.
		mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
		genericMsgScr.init (tutorialMsg5, null);
		genericMsgScr.transform.position = new Vector3 (0, -3.19f, 0);
		arrow.gameObject.SetActive (true);


		Vector3 position = collectButton.transform.position;
		position.x += 1.5f;
		arrow.setPositon (position);

		GreyOutButtons (3);
		tutorialGroupTop.SetActive (true);
		tutorialGroupMain.gameObject.SetActive (true);

		CardCollectionsManager.lockTut = true;
	}
	#endregion

	public void CheckInventoryLimit ()
	{
		int currentCardAmount = allPlayerCards.Count;
		// Warns when the card count is within 10 of the slot limit. Example: 100 slots warns from
		// 90 cards; with fewer than 10 slots it always warns.
		int maxCardAmount = player.inventorySlot - 10;

		if (currentCardAmount >= maxCardAmount) {
			GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
			NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
			nfManager.CreateNormalNewsFeed ("Your inventory is at <color=" + Values.newsColorHigh + ">" + currentCardAmount + "/" + player.inventorySlot + "</color> cards. Sacrifice or sell some of them", () => {
				Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			}, Values.n_inventoryExceed);
		}
	}

	public void CheckNewCollection ()
	{
		// One-shot: the flag is cleared after the entry is created, so the message is not repeated
		// on the next check.
		if (player.hasNewCollection) {
			Debug.Log ("NEW COLLECTION ACQUIRED");

			string message = "New Collection <color=" + Values.newsColorHigh + ">" + player.newCollName + "</color> is available. Check it out";
			NotificationUtil.CheckAndCreateCollection (player.newCollName, message);

			player.hasNewCollection = false;
		} else {
			Debug.Log ("NO NEW COLLECTION");
		}
	}

	public void CheckNextQuest (int seasonIdx)
	{
		SeasonMeta curSeason = server.seasonsDict [seasonIdx];
		PlayerQuestData curQuestData;
		string curQuestMapObjID;
		// Episode lock indices are clamped to the last episode so shorter seasons are not overrun.
		// If the first lock already covers every episode, the later ranges are empty.
		int last_ep_1_idx = Math.Min(Values.questEpisodeLockIdx1,server.seasonsDict[seasonIdx].myEpisodes.Count - 1);
		int last_ep_2_idx = Math.Min(Values.questEpisodeLockIdx2,server.seasonsDict[seasonIdx].myEpisodes.Count - 1);

		// Search phase for episodes up to the first lock. The first sublocation, in episode,
		// location, sublocation order, with no player quest data or with data but no rewards gets
		// the notification and ends the check.
		for (int i = 0; i <= last_ep_1_idx; i++) {
				for (int x = 0; x < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList.Count; x++) {//for each episode, find the first location meta
					for (int j = 0; j < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations.Count; j++) {//for each location, find the frist sub location
						curQuestMapObjID = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations [j].questMapObjectId;
						if (player.questsDict.ContainsKey (curQuestMapObjID)) {
							curQuestData = player.questsDict [curQuestMapObjID];//grab the current quest player data								
							if (curQuestData.rewardsArray.Count == 0) {//no silver reward, no gold, no card
								setupQuestNotification (seasonIdx, i, x, j, curQuestMapObjID);
								return;
							}
						} else {
							setupQuestNotification (seasonIdx, i, x, j, curQuestMapObjID);
							return;
						}

					}
				}
		}

		//incomplete
		for (int i = 0; i <= last_ep_1_idx; i++) {//for episode 1
			// Gate: every sublocation here now has at least one reward, so any with fewer than two
			// ends the check without a notification. The next range stays hidden until these are
			// cleared.
			for (int x = 0; x < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList.Count; x++) {//for each episode, find the first location meta
				for (int j = 0; j < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations.Count; j++) {//for each location, find the frist sub location
					curQuestMapObjID = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations [j].questMapObjectId;
					if (player.questsDict.ContainsKey (curQuestMapObjID)) {
						curQuestData = player.questsDict [curQuestMapObjID];//grab the current quest player data					
						if (curQuestData.rewardsArray.Count < 2) {//no gold, or no card
							return;
						}
					}
				}
			}
		}

		// Same search for the episodes after the first lock, up to the second.
		for (int i = last_ep_1_idx + 1; i <= last_ep_2_idx; i++) {//for episode 2

			for (int x = 0; x < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList.Count; x++) {//for each episode, find the first location meta
				for (int j = 0; j < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations.Count; j++) {//for each location, find the frist sub location
					curQuestMapObjID = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations [j].questMapObjectId;
					if (player.questsDict.ContainsKey (curQuestMapObjID)) {
						curQuestData = player.questsDict [curQuestMapObjID];//grab the current quest player data								
						if (curQuestData.rewardsArray.Count == 0) {//no silver reward, no gold, no card
							setupQuestNotification (seasonIdx, i, x, j, curQuestMapObjID);
							return;
						}
					} else {
						setupQuestNotification (seasonIdx, i, x, j, curQuestMapObjID);
						return;
					}

				}
			}
		}

		//incomplete
		for (int i = 0; i <= last_ep_2_idx; i++) {//for episodes up to episode 2
			// Second gate: every sublocation up to the second lock needs three rewards before the
			// remaining episodes are searched.
			for (int x = 0; x < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList.Count; x++) {//for each episode, find the first location meta
				for (int j = 0; j < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations.Count; j++) {//for each location, find the frist sub location
					curQuestMapObjID = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations [j].questMapObjectId;
					if (player.questsDict.ContainsKey (curQuestMapObjID)) {
						curQuestData = player.questsDict [curQuestMapObjID];//grab the current quest player data					
						if (curQuestData.rewardsArray.Count < 3) {//not all rewards collected
							return;
						}
					}
				}
			}
		}

		// The remaining episodes have no further gate.
		for (int i = last_ep_2_idx + 1; i < server.seasonsDict [seasonIdx].myEpisodes.Count; i++) {//for the remaining episodes
			for (int x = 0; x < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList.Count; x++) {//for each episode, find the first location meta
				for (int j = 0; j < server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations.Count; j++) {//for each location, find the frist sub location
					curQuestMapObjID = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList[x].subLocations [j].questMapObjectId;
					if (player.questsDict.ContainsKey (curQuestMapObjID)) {
						curQuestData = player.questsDict [curQuestMapObjID];//grab the current quest player data								
						if (curQuestData.rewardsArray.Count == 0) {//no silver reward, no gold, no card
							setupQuestNotification (seasonIdx, i, x, j, curQuestMapObjID);
							return;
						}
					} else {
						setupQuestNotification (seasonIdx, i, x, j, curQuestMapObjID);
						return;
					}

				}
			}
		}


		// With nothing found, the check moves to the next season by recursion from index 1, where
		// its callers start, and the last eventSeasonCountOffset entries are excluded. Example: 5
		// seasons with an offset of 1 checks seasons 1 to 4.
		if (seasonIdx < server.seasonsDict.Count - server.eventSeasonCountOffset) {
			CheckNextQuest (seasonIdx + 1);
		} 
	}

	private void setupQuestNotification (int seasonIdx, int i, int x, int y, string questMapObjectID)
	{
		string locationName = string.Empty;

		// y is the sublocation index. The indices are stored for LoadNewQuest, which the entry's
		// tap handler calls, and the quest bubble is shown.
		locationName = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList [x].subLocations [y].locationName;
		newQuestSeason = seasonIdx;
		newQuestEpisode = i;
		newQuestLocation = x;
		newQuestSubLocation = y;
		newQuestMapObjectID = questMapObjectID;

		GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
		NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
		nfManager.CreateNormalNewsFeed ("New  quest <color=" + Values.newsColorHigh + ">" + locationName + "</color> has been unlocked. Play now!", () => {
			LoadNewQuest();
		}, Values.n_nextQuest);

		questBubble.SetActive (true);
	}

	void LoadNewQuest ()
	{
		// Hands the stored target to the player data before the quests scene loads.
		player.seasonIdx = newQuestSeason;
		player.episodeIdx = newQuestEpisode;
		player.locationIdx = newQuestLocation;
		player.subLocationIdx = newQuestSubLocation;
		player.suggestedQuestMapObjectId = newQuestMapObjectID;

		Util.loadScene (Values.scenes [Values.scn_quests]);
	}

	public static void ActivateOtherTutorials (bool enable)
	{
		// Enabling deletes the five tutorial keys; disabling writes each one as 1.
		if (enable) {
			if (PlayerPrefs.HasKey ("ActivateCCTutorial")) {
				PlayerPrefs.DeleteKey ("ActivateCCTutorial");
			}

			if (PlayerPrefs.HasKey ("ActivateBFCTutorial")) {
				PlayerPrefs.DeleteKey ("ActivateBFCTutorial");
			}

			if (PlayerPrefs.HasKey ("ActivateLockTutorial")) {
				PlayerPrefs.DeleteKey ("ActivateLockTutorial");
			}

			if (PlayerPrefs.HasKey ("ActivateEvolveTutorial")) {
				PlayerPrefs.DeleteKey ("ActivateEvolveTutorial");
			}

			if (PlayerPrefs.HasKey ("ActivateEnhanceTutorial")) {
				PlayerPrefs.DeleteKey ("ActivateEnhanceTutorial");
			}
		} else {
			PlayerPrefs.SetInt ("ActivateCCTutorial", 1);
			PlayerPrefs.SetInt ("ActivateBFCTutorial", 1);
			PlayerPrefs.SetInt ("ActivateLockTutorial", 1);
			PlayerPrefs.SetInt ("ActivateEvolveTutorial", 1);
			PlayerPrefs.SetInt ("ActivateEnhanceTutorial", 1);
		}
	}

	public void CheckForceUpgrade ()
	{
		int localVersionAndroid = 0;
		int localCurVersion = 0;

		localVersionAndroid = Values.forceUpgradeVersionAndroid;
			
		string curVersion = CurrentBundleVersion.version;
		// Dots are stripped and the digits are read as one number. Example: version 1.2.3 becomes
		// 123 and is compared with Values.forceUpgradeVersionAndroid. Any character other than
		// digits and dots makes int.Parse throw.
		string curVersionNoDots = curVersion.Replace (".", string.Empty);
		localCurVersion = int.Parse (curVersionNoDots);

		// An outdated build gets both blockers, camera mode and a centred dialog. Its button opens
		// the upgrade URL and then quits.
		if (localCurVersion < localVersionAndroid) {
			mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
			topBar.blocker.SetActive (true);
			blocker.SetActive (true);

			genericMsgScr.init (forceUpgradeMessage, "UPDATE", OpenURL);
			genericMsgScr.transform.position = Vector3.zero;
		}
	}

	void OpenURL ()
	{
		Application.OpenURL (Values.forceUpgradeAndroidURL);
		Application.Quit ();
	}

	public void LeaderboardButton ()
	{
		if (sounds) {
			sounds.PlayButtonSound ();
		}

		// Without an authenticated local user the button starts sign-in instead of showing the
		// leaderboard.
		if (Social.localUser.authenticated) {
			GameCenterUtil.ShowLeaderboard ();
		} else {
			GameCenterUtil.GPGSignIn ();
		}
	}

	public void AchievementButton ()
	{
		if (sounds) {
			sounds.PlayButtonSound ();
		}

		if (Social.localUser.authenticated) {
			GameCenterUtil.LoadAchievement ();
		} else {
			GameCenterUtil.GPGSignIn ();
		}
	}

	void ReturnHomeScreenToNormal ()
	{
		mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceOverlay;
		blocker.SetActive (false);
		// The featured card's button is re-enabled by name half a second later.
		Invoke ("EnableFeatureCard", 0.5f);
	}

	void EnableFeatureCard ()
	{
		featuredCardImg.GetComponent<Button> ().enabled = true;
	}

	public void TestTwitter ()
	{
		// EncodeToPNG needs the sprite's texture to be readable. The first featured card's image
		// is posted with a fixed message.
		byte[] picBytes = featuredCardImg.sprite.texture.EncodeToPNG ();
		TwitterSNS.Instance ().PostImage(picBytes, Values.twitterImageMessage);
	}

	public void OpenLikeOnFacebook ()
	{
		Application.OpenURL (facebookLink);
	}

	public void CheckFacebookButton ()
	{
		// The like button is shown only to players not logged in to Facebook.
		if (player.fb_loggedIn) {
			facebookLikeButton.gameObject.SetActive (false);
		} else {
			facebookLikeButton.gameObject.SetActive (true);
		}
	}

	public IEnumerator RotateFeaturedCard (int curIndex, int newIndex, bool reset = false)
	{
		// The timer is zeroed before the first yield, so Update does not start a second rotation
		// in the same frame. If newIndex falls outside the new cards nothing moves, and the next
		// attempt comes after another full period.
		autoRotateTimer = 0f;
		canRotateFeatures = true;
		doneRotating = false;

		if (newIndex < featuredCardMainPanel.transform.childCount && newIndex >= minFeaturedCardChildIndex) {
			bool rotateLeft = false;

			if (curIndex - newIndex < 0) {
				rotateLeft = true;
			} else if (curIndex - newIndex > 0) {
				rotateLeft = false;
			}

			// Width moves from the current card to the next at 20 units per frame, with the
			// incoming card's first child tinted red until it finishes. Example: a width of 280
			// takes 14 frames. A width that is not a multiple of 20 leaves card1 slightly below 0.
			LayoutElement card1 = featuredCardMainPanel.transform.GetChild (curIndex).GetComponent<LayoutElement> ();
			LayoutElement card2 = featuredCardMainPanel.transform.GetChild (newIndex).GetComponent<LayoutElement> ();
			card2.transform.GetChild (0).GetComponent<Image> ().color = Color.red;

			while (card1.minWidth > 0) {
				card1.minWidth -= 20f;
				card2.minWidth += 20f;
				yield return null;
			}

			card2.transform.GetChild (0).GetComponent<Image> ().color = Color.white;

			// On wrap-around the outgoing card goes to the end if it was first, otherwise to the
			// front, so the sibling order keeps cycling.
			if (reset) {
				if (curIndex == 0) {
					card1.GetComponent<FeaturedCard> ().MoveToLastSibling ();
				} else {
					card1.GetComponent<FeaturedCard> ().MoveToFirstSibling ();
				}
			}

			// The dots and currentFeatureIndex follow the incoming card's new sibling index.
			SetAlphaForDots (card2.transform.GetSiblingIndex ());
			doneRotating = true;
			currentFeatureIndex = card2.transform.GetSiblingIndex ();
		} 
	}

	public void GenerateDots (int amount)
	{
		// Creates one dot per featured card and highlights the first.
		for (int i = 0; i < amount; i++) 
		{
			GameObject dot = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/FeaturedCard Dots"));
			dot.transform.SetParent (featuredCardDotsPanel.transform, false);
		}
		SetAlphaForDots (0);
	}

	public void SetAlphaForDots (int index)
	{
		// The chosen dot is opaque and the others half transparent. An index matching no dot
		// leaves all of them dimmed.
		foreach (Transform child in featuredCardDotsPanel.transform) {
			if (child.transform.GetSiblingIndex () == index) {
				child.gameObject.GetComponent<Image> ().color = new Color (1f, 1f, 1f, 1f);
			} else {
				child.gameObject.GetComponent<Image> ().color = new Color (1f, 1f, 1f, 0.5f);
			}
		}

		currentDotIndex = index;
	}

	void RotateDots (bool left)
	{
		// Steps the highlight one place without wrapping.
		if (left) {
			currentDotIndex += 1;
		} else {
			currentDotIndex -= 1;
		}

		SetAlphaForDots (currentDotIndex);
	}

	void SortFeaturesByPriority ()
	{
		// Sorts the shared ServerData list in place, lowest priority value first. List.Sort is not
		// stable, so equal priorities may change order.
		ServerData.Instance.featuresList.Sort (delegate(FeaturedMeta x , FeaturedMeta y) {
			return x.priority.CompareTo (y.priority);
		});
	}

	void JumpFeatures (int curIndex, int newIndex, bool resetFeatures)
	{
		int count = featuredCardMainPanel.transform.childCount;
		int index = count - 1;
		// Starts the same rotation the timer uses.
		StartCoroutine (RotateFeaturedCard (curIndex, newIndex, resetFeatures));
	}

	public int GetMinFeaturedCardChildIndex ()
	{
		return minFeaturedCardChildIndex;
	}
	public void CheckFacebookInvites ()
	{
		foreach (FacebookInviteMeta fbInvite in ServerData.Instance.my_player.fbInvitesMetas) {
			// An invite produces an entry only when its gold is unclaimed and it has both an
			// invitee ID and a stored invitee object.
			if (!fbInvite.goldClaimed && fbInvite.inviteeID != string.Empty && fbInvite.inviteePO != null) {
				Debug.Log (fbInvite.inviteeFacebookID);
				Debug.Log (fbInvite.recordPO.ObjectId);
				GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
				newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
				NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
				nfManager.CreateNewsFeed (fbInvite);
			}
		}
	}

	void CheckSeasonUnlock ()
	{
		// Checks PlayerPrefs keys from "Season 2" up to the last non-event season. GetInt returns
		// 0 for a missing key, so only stored values of 1 or more produce an entry. The label
		// comes from the first sublocation of the first episode of the season named by the stored
		// value.
		for (int i = 2; i <= server.seasonsDict.Count - server.eventSeasonCountOffset; i++) {
			string key = "Season " + i;
			int season = PlayerPrefs.GetInt (key);
			// season and key are declared inside the loop body, so each callback captures its own
			// pair.
			if (season >= 1) {
				GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
				newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
				NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
				nfManager.CreateNormalNewsFeed ("<color=" + newsFeedColor + ">" + ServerData.Instance.seasonsDict[season].myEpisodes[0].locationsList[0].subLocations[0].season_label + "</color> has been unlocked. Explore now!", () => {
					LoadEpisodeSelection (season, key);
				}, Values.n_seasonUnlock);
			} 
		}
	}

	public void LoadEpisodeSelection (int seasonNum, string str)
	{
		ServerData.Instance.my_player.seasonIdx = seasonNum;
		// Deleting the key stops the unlock message from appearing again.
		PlayerPrefs.DeleteKey (str);
		Util.loadScene (Values.scenes [Values.scn_epiSelection]);
	}

	public IEnumerator RetrieveCustomerServiceMessage ()
	{
		Dictionary<string, object> myDict = new Dictionary<string, object>();
		myDict ["userId"] =  ServerData.Instance.my_player.playerObjectId;	
		myDict ["messageType"] = ServerData.Instance.my_player.customerServiceMessageType;
		myDict ["message"] = ServerData.Instance.my_player.customerServiceMessage;
		myDict ["isMessageOfTheDay"] = Values.enableMotD;
		myDict ["messageOfTheDay"] = Values.messageOfTheDay;

		// The request carries the player ID, the pending message type and text, and the
		// message-of-the-day settings, plus the shared cloud parameters.
		server.addCloudGlobalParameters (myDict);

		bool doneGettingMessage = false;
		string message = "";
		string buttonText = "";
		int actionType = 0;
		bool disableGame = false;

		// The continuation writes to locals that this coroutine polls each frame. A result that
		// fails the parse-error check still sets doneGettingMessage and leaves actionType at 0, so
		// the final branch resets the message type.
		ParseCloud.CallFunctionAsync<IDictionary<string,object>> ("GetCustomerServiceMessage", myDict).ContinueWith (t => {
			try {
				if (sUtil.isNotParseError(t)) {
					IDictionary<string,object> output = t.Result;

					if (output.ContainsKey("message")) {
						message = output["message"].ToString ();
					}

					if (output.ContainsKey("buttonText")) {
						buttonText = output["buttonText"].ToString ();
					}

					if (output.ContainsKey("actionType")) {
						actionType = int.Parse(output["actionType"].ToString ());
					}

					if (output.ContainsKey("disableGame")) {
						disableGame = bool.Parse(output["disableGame"].ToString ());
					}
				}

				doneGettingMessage = true;
			} catch (Exception e) {
				UnityEngine.Debug.LogError (e.Message);
			}
		});

		while(!doneGettingMessage)
		{
			yield return null;
		}

		/*
		ActionTypes
		 * 1 == special award
		 * 2 == hacked account
		 * 3 == regular message
		*/

		if (actionType == cs_specialAward) {
			// Each known action type blocks the screen and shows a panel without a close button,
			// leaving its single action button as the only way out.
			blocker.SetActive (true);
			topBar.blocker.SetActive (true);
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			confManager.closeButton.gameObject.SetActive (false);
			confManager.Init (message, ()=>{
				ClaimGrandPrize(confPanel);
			},"", 0,buttonText);
		} else if (actionType == cs_hackedAccount) {
			blocker.SetActive (true);
			topBar.blocker.SetActive (true);
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			confManager.closeButton.gameObject.SetActive (false);
			confManager.Init (message, ()=>{
				ContactUs();
			},"", 0,buttonText);
		} else if (actionType == cs_regular) {
			blocker.SetActive (true);
			topBar.blocker.SetActive (true);
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			confManager.closeButton.gameObject.SetActive (false);
			confManager.Init (message, ()=>{
				CloseCustomerService(confPanel);
			},"", 0,buttonText);
		} else {
			// Unknown or failed responses clear the message type, which lets OnLoading's wait
			// finish.
			ServerData.Instance.my_player.customerServiceMessageType = 0;
		}

	}

	public void CloseCustomerService (GameObject g0)
	{
		// The blockers come down by name half a second later.
		Invoke ("RemoveBlocker", 0.5f);
		Destroy (g0);

		// Type 100 marks a message of the day: it is turned off for the session and the player is
		// not saved. Any other type is cleared and the player is saved, so the cleared type is
		// stored.
		if (ServerData.Instance.my_player.customerServiceMessageType != 0) {
			bool needToSave = true;
			if (ServerData.Instance.my_player.customerServiceMessageType == 100) {
				Values.enableMotD = false;
				needToSave = false;
			}
			ServerData.Instance.my_player.customerServiceMessageType = 0;
			if (needToSave) {
				ServerData.Instance.my_player.savePlayer ();
			}
		}
	}

	public void ContactUs ()
	{
		SendSupportEmail ();
	}

	public void ClaimGrandPrize (GameObject gO)
	{
		Invoke ("RemoveBlocker", 0.5f);
		string msg = ". Please provide your physical mailing address so we can send the prize out.";
		string subject = "Claim Penny Dreadful Tournament Grand Prize";
		// Opens a prefilled support email for the prize, then clears the message type and saves
		// before removing the panel.
		SendSupportEmail (subject, msg);
		ServerData.Instance.my_player.customerServiceMessageType = 0;
		ServerData.Instance.my_player.savePlayer ();
		Destroy (gO);
	}

	public void RemoveBlocker ()
	{
		blocker.SetActive (false);
		topBar.blocker.SetActive (false);
	}

	public void SendSupportEmail (string subjectText = null, string message = null)
	{
		string email = "support@cardgame.example";
		string subject = string.Empty;
		if (subjectText == null) {
			// EscapeURL turns spaces into '+', which a mailto link would keep literally, so they
			// are rewritten as %20. Example: "a b" becomes "a%20b".
			subject = WWW.EscapeURL ("Grimm: Cards of Fate Support - " + ServerData.Instance.my_player.playerObjectId).Replace ("+", "%20");
		} else {
			subject = WWW.EscapeURL (subjectText + " - " + ServerData.Instance.my_player.playerObjectId).Replace ("+", "%20");
		}
		string custMsg = string.Empty;

		if (message == null) {
			custMsg = "\nThank you for taking the time to write to us. <u>Please enter your message below</u>";
		} else {
			custMsg = message;
		}

		// The body starts with the username, device name, model, OS, device identifier and build.
		// The custom or default message is appended after that.
		string body = "UserName: " + ServerData.Instance.my_player.username;
		body += "\nD_Name: " + SystemInfo.deviceName + ", D_Model: " + SystemInfo.deviceModel + ", OS: " + SystemInfo.operatingSystem + ", UID: " + SystemInfo.deviceUniqueIdentifier + ", Build: " + CurrentBundleVersion.version + " " + buildNumber;
		body += custMsg;

		string escapedBody = WWW.EscapeURL (body).Replace ("+", "%20");
		Application.OpenURL ("mailto:" + email + "?subject=" + subject + "&body=" + escapedBody);
	}

	public IEnumerator CheckTournamentAwards ()
	{
		// process past tournaments user meta in memory
		List<TournamentMeta> allTours = new List<TournamentMeta> ();
		List<TournamentUserMeta> allToursUser = new List<TournamentUserMeta> ();

		// Works on copies so the server lists stay unchanged when the current tournament is added
		// below.
		foreach (TournamentMeta pastTour in server.tourServerData.pastTourMeta) {
			allTours.Add (pastTour);
		}

		foreach (TournamentUserMeta pastTourUser in server.tourServerData.pastTourUserMeta) {
			allToursUser.Add (pastTourUser);
		}

		// check the current tournament and add it to the list if end date already passed
		if (server.tourServerData.isRegisteredForTournament) {
			DateTime currentTime = server.GetCurrentServerTime ();
			DateTime tourEndDate = server.tourServerData.tourMeta.endDate;

			// if end date passed
			if (currentTime.CompareTo (tourEndDate) > 0) {
				allTours.Add (server.tourServerData.tourMeta);
				allToursUser.Add (server.tourServerData.tourUserMeta);
			}
		}

		// get all ranks first
		if (allToursUser.Count > 0) {
			foreach (TournamentUserMeta tourUser in allToursUser) {
				if (!tourUser.gotReward) {
					server.tourServerData.Cloud_getRank (tourUser.totalWins, tourUser.tourId);

					while (!server.tourServerData.doneFindingRank) {
						yield return null;
					}
					server.tourServerData.doneFindingRank = false; 

					// Attach rank to server meta
					int rank = server.tourServerData.playerRank;

					// If rank is less than 150, overwrite it with the player user meta value. Needed to check for those in the top 100 because if grand prize,
					// then they need the exact rank not an approx rank. Only do this step for those who rank behind 150 because this wait is extreme. Only do this for 
					// those whom actually need to be overwriten, which is 100-149 since we load their exact rank, so don't waste data calling this for those 
					// who are ranked lower than 150.
					if (rank < 150) {
						server.tourServerData.Cloud_getLeaderboard (100, tourUser.tourId); // get top 100 players

						while (!server.tourServerData.doneGettingLB) {
							yield return null;
						}
						server.tourServerData.doneGettingLB = false;

						// For ranks under 150, the top 100 leaderboard replaces the approximate
						// rank with the exact one when the player is listed. A rank under 100 with
						// fewer wins than the last listed entry becomes 101. Example: an
						// approximate rank of 120 with the player listed at 95 becomes 95; if the
						// player is not listed, 120 stays.
						int lowestScoreInLB = 0;
						if (server.tourServerData.leaderboard.Count > 0) {
							lowestScoreInLB = server.tourServerData.leaderboard [server.tourServerData.leaderboard.Count - 1].totalWins;
						}

						Debug.Log ("Lowest Score in LB: " + lowestScoreInLB);
						Debug.Log ("Approximated Rank: " + server.tourServerData.playerRank);
						Debug.Log ("Total Wins:" + server.tourServerData.tourUserMeta.totalWins);
						Debug.Log ("Total Wins:" + tourUser.totalWins);	

						foreach (LeaderMeta leader in server.tourServerData.leaderboard) {
							if (leader.userId == ServerData.Instance.my_player.playerObjectId) {
								server.tourServerData.playerRank = leader.rank;
								break;
							}
						}

						// Somehow the total wins might be higher than the last tour in leaderboard. If so, then player will still be 101
						if (server.tourServerData.playerRank < 100 &&
						   tourUser.totalWins < lowestScoreInLB) {
							server.tourServerData.playerRank = 101;
						}

						rank = server.tourServerData.playerRank;
						// The leaderboard is emptied so the next tournament starts from nothing.
						server.tourServerData.leaderboard = new List<LeaderMeta> ();
					}

					TournamentMeta curTour = null;
					foreach (TournamentMeta testT in allTours) {//find the corresponding tournament meta of the past user meta
						if (testT.tourId == tourUser.tourId) {
							curTour = testT;
							break;
						}
					}

					// Tiers span rankTierTop to rankTierBottom inclusive, and a bottom of 0 or
					// less means no lower bound. Only the first matching tier counts, and only its
					// first card reward is kept. Example: with tiers 1–1, 2–10 and 11–0, rank 5
					// gets the second tier and rank 500 the third.
					foreach (TournamentAwardMeta award in curTour.awardList) {
						int lowerLimit = award.rankTierTop;
						int upperLimit = award.rankTierBottom;

						if (upperLimit > 0) {
							if (rank >= lowerLimit && rank <= upperLimit) {
								PlayerTourAward playerAward = new PlayerTourAward ();
								playerAward.tourId = tourUser.tourId;
								playerAward.endDate = curTour.endDate;
								playerAward.rank = rank;
								playerAward.goldAward = award.goldReward;
								playerAward.silverAward = award.silverReward;
								if (award.cardIdRewards.Count > 0) {
									playerAward.awardedCardId = award.cardIdRewards [0];
								}
								playerTourAwards.Add (playerAward);
								break;
							}
						} else {
							if (rank >= lowerLimit) {
								PlayerTourAward playerAward = new PlayerTourAward ();
								playerAward.tourId = tourUser.tourId;
								playerAward.endDate = curTour.endDate;
								playerAward.rank = rank;
								playerAward.goldAward = award.goldReward;
								playerAward.silverAward = award.silverReward;
								if (award.cardIdRewards.Count > 0) {
									playerAward.awardedCardId = award.cardIdRewards [0];
								}
								playerTourAwards.Add (playerAward);
								break;
							}
						}
					}
					server.tourServerData.playerRank = -1; // reset for next check
				}
			}
		}
		doneCheckingAward = true;

		// Sorted oldest end date first, so OnLoading offers the oldest award.
		if (playerTourAwards.Count > 1) {
			playerTourAwards.Sort (delegate(PlayerTourAward x , PlayerTourAward y) {
				return x.endDate.CompareTo (y.endDate);
			});
		}

		foreach (PlayerTourAward item in playerTourAwards) {
			Debug.Log ("TOURNAMENT " + item.tourId + ": RANK " + item.rank + " " + item.goldAward + " "+item.silverAward + " " + item.awardedCardId);
			Debug.Log("END DATE: " + item.endDate);
		}
	}

	public void HandleGettingAwards (PlayerTourAward playerAward)
	{
		blocker.SetActive (true);
		topBar.blocker.SetActive (true);

		GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
		ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
		confManager.closeButton.gameObject.SetActive (false);
		// The panel has no close button; its Claim action opens the reward window for this award.
		string msg = "Congratulations! You have achieved rank " + playerAward.rank + " in the last tournament. Claim your reward now!";
		string buttonText = "Claim";
		confManager.Init (msg, () => {
			OpenRewardWindow (playerAward,confPanel);
		},"", 0,buttonText);

	}

	public void OpenRewardWindow (PlayerTourAward playerAward, GameObject gO = null)
	{
		if(gO != null){
			Destroy(gO);
		}

		CreateRewardWindow (playerAward.silverAward, playerAward.goldAward, 0, false, playerAward.awardedCardId);

		// The award is marked on the matching user meta and saved with its card and rank. That is
		// the current tournament's meta when the IDs match, otherwise the first past meta with
		// that ID. The award is then dropped from the list.
		if (server.tourServerData.tourUserMeta != null) {
			if (server.tourServerData.tourUserMeta.tourId == playerAward.tourId) {
				server.tourServerData.tourUserMeta.gotReward = true;
				server.tourServerData.tourUserMeta.SaveToServer (playerAward.awardedCardId, playerAward.rank);
			} else {
				foreach (TournamentUserMeta accessMeta in server.tourServerData.pastTourUserMeta) {
					if (accessMeta.tourId == playerAward.tourId) {
						accessMeta.gotReward = true;
						accessMeta.SaveToServer (playerAward.awardedCardId, playerAward.rank);
						break;
					}
				}
			}
		} else {
			foreach (TournamentUserMeta accessMeta in server.tourServerData.pastTourUserMeta) {
				if (accessMeta.tourId == playerAward.tourId) {
					accessMeta.gotReward = true;
					accessMeta.SaveToServer (playerAward.awardedCardId, playerAward.rank);
					break;
				}
			}
		}

		playerTourAwards.Remove (playerAward);
	}

	public void CreateRewardWindow (int silver, int gold, int xp, bool showTopBar, string rewardCardId)
	{
		// Raises both blockers and switches to camera mode before showing the unparented reward
		// window at 0.9 scale.
		blocker.SetActive (true);
		topBar.blocker.SetActive (true);
		mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;

		GameObject RP = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/Reward/rewardWindow"));

		RP.transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);

		RP.GetComponent<RewardsPF> ().init (silver, gold, xp, showTopBar, rewardCardId);
	}

	public void CheckTournamentButton ()
	{
		// The bubble appears when server time is between the start and end dates, both inclusive;
		// it is never hidden here.
		if (server.tourServerData.tourMeta != null
		   && server.tourServerData.tourMeta.startDate.CompareTo (server.GetCurrentServerTime ()) <= 0
		   && server.tourServerData.tourMeta.endDate.CompareTo (server.GetCurrentServerTime ()) >= 0) {//tour is going on

			tournamentBubble.SetActive (true);
		}
	}

	private IEnumerator AddRandomPlayerToTournament (int amount)
	{
		// Sequential helper: each cloud call must complete before the next starts, until amount
		// calls have run.
		bool doneAddingOne = false;
		int counter = 0;
		while (counter < amount) {
			doneAddingOne = false;

			Dictionary<string, object> myDict = new Dictionary<string, object> ();
			myDict ["userId"] = ServerData.Instance.my_player.playerObjectId;
			myDict ["tourId"] = 3;
			myDict ["lb_id"] = "leaderboard3";
			myDict ["maxScore"] = 1000;
			myDict ["branchFactor"] = 3;

			ParseCloud.CallFunctionAsync<IDictionary<string,object>> ("Test_AddRandomPlayersToTournament", myDict).ContinueWith (t => {
				try {
					if (sUtil.isNotParseError(t)) {
						IDictionary<string,object> output = t.Result;

						Debug.Log (output);
					}

					doneAddingOne = true;
				} catch (Exception e) {
					UnityEngine.Debug.LogError (e.ToString ());

				}
			});

			while (!doneAddingOne) {
				yield return null;
			}

			counter++;

		}
	}

	public void OpenLoadingTimeWindow ()
	{
		// Every 20th tap opens the window and restarts the count.
		tapCount++;
		if (tapCount >= 20) {
			tapCount = 0;
			loadingTimeWindow.Init ();
		}
	}

	public void OpenChatWindow ()
	{
		GameObject obj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/Chat/Chat Panel"));
		obj.transform.SetParent (mainPanel.transform, false);
		ChatManager chatManager = obj.GetComponent<ChatManager> ();
		chatManager.Init (0);
		// The panel's slide coroutine runs on this component, so it stops if this object is
		// destroyed or disabled.
		StartCoroutine (chatManager.MoveChatPanel ());
	}

	public void ShowProfileTutorial ()
	{
		// Shown only at level exactly 2, and once per device, since the key is written as soon as
		// the panel opens.
		if ((ServerData.Instance.my_player.level == 2) && !PlayerPrefs.HasKey ("ProfileTut")) {
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			string str = "You can open your profile window by tapping on your name on the top bar";
			confManager.Init (str, () => {
				RemoveProfileTut (confPanel);
			});
			confManager.closeButton.gameObject.SetActive (false);
			if(profileArrow != null){
				profileArrow.SetActive(true);
			}
			PlayerPrefs.SetInt ("ProfileTut", 1);
		}
	}

	public void RemoveProfileTut (GameObject obj)
	{
		Destroy (obj);
		if(profileArrow != null){
			profileArrow.SetActive(false);
		}
	}

	void PlaceArrowAtProfile ()
	{
		TopBar_Canvas topBarC = FindObjectOfType (typeof(TopBar_Canvas)) as TopBar_Canvas;
		// The arrow sits 0.8 units below the top bar's XP text, rotated 90 degrees to point up.
		Vector3 pos = topBarC.xpText.transform.position;
		pos.y -= 0.8f;
		arrow.gameObject.SetActive (true);
		arrow.transform.eulerAngles = new Vector3 (0f, 0f, 90f);
		arrow.arrowPointingTo = arrowDirection.up;
		arrow.setPositon (pos);
	}

	void CheckChatButton ()
	{
		if (Values.chatOn) {
			chatButton.SetActive (true);
		} else {
			chatButton.SetActive (false);
		}

	}

	public void OpenSetting ()
	{
		if (sounds) {
			sounds.PlayButtonSound ();
		}

	}

	public void CheckLocks ()
	{
		foreach (CardData cd in allPlayerCards) {
			if (cd.cardMeta.type == Values.c_abilities) {
				// Ability cards whose lock date passes the year check and whose lock ended less
				// than Values.lockAmount seconds ago get a re-lock entry. Example: with lockAmount
				// 3600, a lock that ended 600 seconds ago gives -600 and shows. One that ended
				// 7200 seconds ago does not.
				if (cd.lockedUntil.Year > 2015) {
					TimeSpan difference = cd.lockedUntil.Subtract (ServerData.Instance.GetCurrentServerTime ());
					int totalSeconds = (int)difference.TotalSeconds;
					if (totalSeconds < 0 && totalSeconds > -Values.lockAmount) {
						// Copied to a loop-body local so each callback opens its own card.
						CardData currentCardData = cd;
						GameObject newsFeedObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/NewsFeed"));
						newsFeedObj.transform.SetParent (newsFeedScrollPanel.gameObject.transform, false);
						NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager> ();
						nfManager.CreateNormalNewsFeed ("<color=" + Values.newsColorHigh + ">" + currentCardData.name + "</color>'s lock is expired. Re-lock it now!", () => {
							OpenCard (currentCardData);
						}, Values.n_lockExpired, currentCardData.cardDataObjectId);
					}
				}
			}
		}
	}

	public void OpenCard (CardData cardData)
	{
		// The IDs go into OpenCardDetail's statics before the panel opens. Nothing happens if no
		// OpenCardDetail is in the scene.
		OpenCardDetail.cardDataObjectID = cardData.cardDataObjectId;
		OpenCardDetail.cardMetaObjectID = cardData.cardMeta.objectID;
		OpenCardDetail odc = (OpenCardDetail)FindObjectOfType (typeof(OpenCardDetail));
		if (odc != null) {
			odc.OpenCardDetailPanel ();
		}
	}

	public void OpenDailyQuest ()
	{
		GameObject obj = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/DailyQuest/DailyQuestPanel"));
		obj.transform.SetParent (mainPanel.transform, false);
		DailyQuestManager dqManager = obj.GetComponent<DailyQuestManager> ();
		dqManager.Init(player.dailyQuestMeta, player.dailyQuestProgress);
	}

	public void OpenDailyQuestWindowAutomatically ()
	{
		// Runs only outside tutorials, with no blocker up, after the quest tutorial. The first
		// call opens the window and stores the server time; later calls reopen it once
		// dailyQuestWindowTimer hours have passed. Example: a timer of 4 needs 14400 seconds.
		if (player.getTutorialState () == player.t_off && !blocker.activeInHierarchy && player.questTutDone)
		{
			if(!PlayerPrefs.HasKey ("TimeSaved")){
				OpenDailyQuest ();
				PlayerPrefs.SetString ("TimeSaved", ServerData.Instance.GetCurrentServerTime().ToString());
			} else {
				DateTime lastTime = DateTime.Parse(PlayerPrefs.GetString ("TimeSaved"));
				TimeSpan difference = ServerData.Instance.GetCurrentServerTime().Subtract (lastTime);
				double totalSeconds = difference.TotalSeconds;
				if( totalSeconds >= Values.dailyQuestWindowTimer * 3600f){
					OpenDailyQuest ();
					PlayerPrefs.SetString ("TimeSaved", ServerData.Instance.GetCurrentServerTime().ToString());
				}
			}
		}
	}

	public void CheckDailyQuest ()
	{
		int amount = 0;
		// Counts quests whose progress has reached their target, indexing dailyQuestProgress in
		// step with dailyQuestMeta. One more is added if the daily reward can be claimed.
		for (int i = 0; i < player.dailyQuestMeta.Count; i++) {
			if (player.dailyQuestProgress [i] >= player.dailyQuestMeta [i].amountCompleted) {
				amount++;
			}
		}

		if (CanClaimDaily ()) {
			amount++;
		}
			
		if (amount > 0) {
			dailyQuestNoti.SetActive (true);
			dailyQuestNoti.GetComponentInChildren<Text> ().text = amount.ToString ();
		} else {
			dailyQuestNoti.SetActive (false);
		}
	}

	public void RemoveFeaturedCardUsingPackId(string packId)
	{
		Debug.Log ("PACK ID: " + packId);

		// Features matching the pack and limited to one per user are recorded as bought, removed
		// from featuresList and reset; others are left alone.
		List<FeaturedCard> curFeatures = new List<FeaturedCard> ();

		foreach (Transform child in featuredCardMainPanel.transform) {
			FeaturedCard FC = child.GetComponent<FeaturedCard> ();
			curFeatures.Add (FC);
		}

		string show = string.Empty;
		foreach (FeaturedCard FC in curFeatures) {
			if (FC.featuredPackId == packId && FC.featuredMeta.limitOnePerUser) {
				ServerData.Instance.my_player.starterPackBought.Add (packId);
				ServerData.Instance.featuresList.Remove (FC.featuredMeta);
				FC.ResetFeaturedCard ();
			}
		}
	}
}
