/*
 * Drives the tournament screen, where tab buttons switch between an opponent list, recent PVP
 * history, a leaderboard and a prize list, each shown in its own scroll panel. Start caches the
 * shared ServerData and its tournament data. Update then waits for server initialisation and runs
 * the init coroutine once, which works out whether the tournament has started or ended and settles
 * the player's rank before opening the tournament tab. Tab handlers start server requests, and
 * their callbacks only set flags or serverDataState. Update polls those flags each frame and
 * rebuilds the visible list, and it also reacts to PVP state changes by starting a battle or
 * showing a not-qualified message.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Tournament Scene - Controls the different tabs in the tournament screen
/// </summary>
public class TournamentScene : MonoBehaviour
{
    /// <summary>
    /// Tour = 0, Recent = 1 (Recent PVP List/Matchup History, will have a rematch option), Rank = 2 (Leaderboards), Prize = 3, Stronger = 4
    /// </summary>
    private enum activeWindowList { tourList = 0, recentList = 1, rankList = 2, prizeList = 3, strongerList=4 }
    /// <summary>
    /// Selects which tab PopulateOpponentWindow builds. Its integer value also indexes UIButtons
    /// and scrollPanelList, so both lists must follow the enum order.
    /// </summary>
    private activeWindowList currentWindow;

    public GameObject mainPanel;

    /// <summary>
    /// Main = 0, Recent = 1, Rank = 2
    /// </summary>
    public List<GameObject> scrollPanelList;
    /// <summary>
    /// Layout-group RectTransform inside the visible scroll panel, chosen by ActiveButtonSwap. The
    /// list builders clear old items from it and parent new ones to it, so ActiveButtonSwap has to
    /// run before them.
    /// </summary>
    private RectTransform activeScrollRect;



    public GameObject tourOpponentPanel;
    public GameObject strongerTourOpponentPanel;
    public UnityEngine.UI.Scrollbar scrollBar;

    /// <summary>
    /// Largest scrollbar handle size seen so far. Update starts a refresh once the current size
    /// falls to 80% of it.
    /// </summary>
    private float scrollBarSize;
    /// <summary>
    /// Gate for the scroll-triggered refresh. It is cleared when a refresh starts and set again
    /// only by waitForItemsToAdd.
    /// </summary>
    private bool canRefresh;


    public GameObject cardUI;
    public GameObject PVPRecentObject;

    //Data Reference
    private ServerData srvr;

    /// <summary>
    /// Keeps init from starting more than once; it is set on the first frame the server reports
    /// initialisation complete.
    /// </summary>
    bool beginLoad = false;

    //Challenge Popup Yes or No
    public YesNoButton yesNoButton;

    public Rematch_panel rematchPanel;


	//Image for active buttons
	public Sprite activeButtonImage;
	public Sprite inactiveButtonImage;
	public List<Button> UIButtons;

    public Text messageText;

    //For Tester Menu Function
    bool debugMode = false;

    /// <summary>
    /// Per-tab cache flags. A true value lets a tab redraw from data already held instead of asking
    /// the server again.
    /// </summary>
    public bool rankTopLoaded = false;
    public bool recentLoaded = false;
    public bool tournamentLoaded = false;
    public bool strongerLoaded = false;
    public bool rankFriendsLoaded = false;
    public bool prizesLoaded = false;

    //Rematch Refresh
    public static bool createNewFriendsList = false;

    //Rematch refresh for finding another player
    public static bool foundPlayer = false;

    //Rematch refresh if challenging a player returns not found
    public static bool noFoundPlayer = false;

    /// <summary>
    /// Stays null when the scene has no soundObj, so every use is guarded by a check.
    /// </summary>
    GameSound sounds;

    public GameObject loading;

    //Creating the refresh
    bool makeShields = false;
    /// <summary>
    /// Small loading state machine. A tab sets sd_loading when it requests data and the callback
    /// sets sd_done; Update then hides the overlay, returns to sd_idle and populates the window.
    /// sd_idle is never assigned, so it keeps its default of 0.
    /// </summary>
    public int sd_loading = 1;
    public int sd_done = 2;
    public int sd_idle;
    public int serverDataState;

	/// <summary>
	/// Set on the frame a scroll refresh fires, and cleared by Update on any later frame where the
	/// refresh condition does not hold.
	/// </summary>
	bool waitForScrollerToReturn;
    public GameObject friendAddPanel;
    public Text friendAddText;

    private TourServerData tourServerData;
    public GameObject tourRegisterPanel;
    public Text tournamentTitleText, tournamentDescText, tournamentStartTimeText, tournamentEndTimeText, tournamentCostText;
    /// <summary>
    /// Set by tourRegisterCallback. Update consumes it on a later frame and shows the outcome.
    /// </summary>
    private bool registationComplete = false;
    public GameObject registationBtn;

    /// <summary>
    /// Derived in init by comparing the start and end dates with server time. updateStartText and
    /// HandleTournamentOver also set them when their countdowns finish.
    /// </summary>
    private bool tournamentStarted = false, tournamentOver = false;
    public Text tourStartTimeValue, tourEndTimeValue, userRegisteredText;

    public GameObject rankScrollTitleBar;
    public Text tourTitleSubHeadingInfo;
    public RankItem rankItem;

    public Text yourRankText;

    public Button claimRewardButton;
    public GameObject prizeMainPanel;

    public GameObject rankPanel, playerRankPanel;
    public Text rankButtonText;
    public GameObject showButton;

    private string titleSubHeadingText;
    /// <summary>
    /// These labels double as state. OnShowOpponentButtonPressed and OnPress_Tournament compare the
    /// show button's text with them to tell which opponent list is on screen.
    /// </summary>
    private readonly string showStrongerText = "SHOW STRONGER", showWeakerText = "SHOW WEAKER";
    /// <summary>
    /// Also serves as a marker in yourRankText. OpenLeaderboardAroundPlayer checks for this text to
    /// decide between the player's rank view and the top 100.
    /// </summary>
    private readonly string backToLeaderboardText = "TOP 100 LEADERBOARD";

    private string yourRankString;

    /// <summary>
    /// Set when rank data is ready. Update then re-enables the rank tab button and shows or hides
    /// the rank banner.
    /// </summary>
    private bool doneUpdatingRank = false;
    private bool isRegistered = false;

    /// <summary>
    /// Prize panels are built only once, and later visits to the prize tab keep the same panels.
    /// </summary>
    private bool prizeLoaded = false;
    /// <summary>
    /// After the first fetch around the player, the stored above and below lists are redrawn
    /// without another request.
    /// </summary>
    private bool playerLBLoaded = false;
    private bool needToChangeRankText= false;

	// Use this for initialization
	void Start ()
    {
        // Cached once here; the later methods read tournament state through these two references.
        srvr = ServerData.Instance;
        tourServerData = srvr.tourServerData;

		// The loading overlay stays up until init opens the tournament tab or a tab's data
		// arrives.
		loading.SetActive (true);

        messageText.gameObject.SetActive(false);

		serverDataState = sd_idle;

        if (Values.music == null)
        {
            debugMode = true;
        }
		// Music and sound objects are optional. Without soundObj, button presses play no sound.
		if (GameObject.Find ("musicObj") != null) 
		{
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.newMusic);
		}
        
        if (GameObject.Find("soundObj") != null)
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();

        // A non-null tourUserMeta counts as registration, both here and again in init.
        if (tourServerData.tourUserMeta != null)
            isRegistered = true;
	}

    /// <summary>
    /// Runs once after server initialisation. It sets the start and end flags from server time, and
    /// for a registered player in a finished tournament it settles the final rank before opening
    /// the tournament tab.
    /// </summary>
    IEnumerator init()
    {
        ///TOURNAMENT SCENE HAS BEEN LOADED

        if (tourServerData.tourMeta != null)
        {
            // CompareTo returns zero or less when the date is at or before server time, so a
            // tournament starting exactly now counts as started.
            if (tourServerData.tourMeta.startDate.CompareTo(srvr.GetCurrentServerTime()) <= 0)
                tournamentStarted = true;

            if (tourServerData.tourMeta.endDate.CompareTo(srvr.GetCurrentServerTime()) <= 0)
            {
                tournamentOver = true;
            }
        }

        if (tourServerData.tourUserMeta != null)
            isRegistered = true;

        // Requests an approximate rank from the player's win total. For a tournament that is still
        // running, the result is not awaited here.
        if (tourServerData.tourUserMeta != null)
        {
            //we need to query the leaderboard player is in
            srvr.tourServerData.Cloud_getRank(tourServerData.tourUserMeta.totalWins, tourServerData.tourMeta.tourId);

            if (tournamentOver)
            {
                // Polls once per frame. The flag is reset afterwards so the next request can be
                // awaited the same way.
                while (tourServerData.doneFindingRank == false)
                    yield return null;

                Debug.Log("DONE GETTING APPROX RANK");
                tourServerData.doneFindingRank = false;

                //we reload the lb and check for the rank
                tourServerData.Cloud_getLeaderboard(100, tourServerData.tourMeta.tourId);

                while (tourServerData.doneGettingLB == false)
                    yield return null;

                Debug.Log("DONE GETTING LB");
                tourServerData.doneGettingLB = false;

                // Win total of the last entry in the fetched board, or 0 if the board is empty. It
                // is used to reject an approximate rank that would wrongly place the player in the
                // top 100.
                int lowestScoreInLB = 0;
                if (tourServerData.leaderboard.Count > 0)
                {
                    lowestScoreInLB = tourServerData.leaderboard[tourServerData.leaderboard.Count - 1].totalWins;
                }

                Debug.Log("Lowest Score in LB: " + lowestScoreInLB);
                Debug.Log("Approximated Rank: " + tourServerData.playerRank);

                //we check based on the approx rank and scores
                foreach (LeaderMeta leader in tourServerData.leaderboard)
                {
                    // An exact match in the fetched board overrides the approximate rank.
                    if (leader.userId == ServerData.Instance.my_player.playerObjectId)
                    {
                        tourServerData.playerRank = leader.rank;
                        break;
                    }
                }

                // Example: the approximate rank is 57 and the player has 12 wins, but the lowest
                // listed entry has 15. The player cannot be on the board, so the rank becomes 101.
                // A rank of exactly 100 is not checked.
                if (tourServerData.playerRank < 100 && tourServerData.tourUserMeta.totalWins < lowestScoreInLB)
                {
                    tourServerData.playerRank = 101;
                }
            }
        }
        
        

        Debug.Log("DONE GETTING RANK");

        // Opening the tournament tab also hides the loading overlay shown since Start.
        OnPress_Tournament();
    }

    // Update is called once per frame
    void Update ()
    {
        // Values.serverInitComplete is polled every frame until it is true.
        if (!beginLoad && Values.serverInitComplete())
        {
            beginLoad = true;
            StartCoroutine(init());
        }

        // Completion handshake for tab loads. The state returns to idle before the window is
        // built, so each load populates only once.
        if(serverDataState == sd_done)
        {
            loading.SetActive (false);
			serverDataState = sd_idle;
			PopulateOpponentWindow();

            // An empty history shows a message instead of a blank list.
            if (currentWindow == activeWindowList.recentList)
            {
                if(srvr.pvpServerData.pvpHistoryData.Count < 1)
                {
                    messageText.gameObject.SetActive(true);
                    messageText.text = "YOU HAVE NO PVP HISTORY";
                }
            }
		}

        // The PVP state is shared with pvpServerData. Each branch moves it to another value before
        // acting, so the action is not repeated on the next frame.
        if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_newHistory)
        {
            srvr.pvpServerData.currentPVPState = srvr.pvpServerData.pvp_pause;
            srvr.pvpServerData.CreateNewPVPHistory();
        }

        else if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_begin)
        {

            //updated battle energy UI
            srvr.my_player.SubtractBP(1);
            // A battle costs one blood point, deducted before the battle scene loads, and the top
            // bar is refreshed to match.
            GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeBP();

            // Starts the refill countdown when this spend takes the player from full to one below
            // max, for example from a max of 5 down to 4.
            if (srvr.my_player.bloodPoints_current == srvr.my_player.bloodPoints_max - 1)
                GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().TriggerBPCountDown();

            srvr.pvpServerData.currentPVPState = 4;

            Input.ResetInputAxes();

            Util.loadBattleScene(true);
        }

        else if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_notQualified)
        {
            srvr.pvpServerData.currentPVPState = 4;

            // The panel is parented to mainPanel, shows pvpServerData's qualification message, and
            // its OK action destroys it.
            GameObject confPanel = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
            confPanel.transform.SetParent(mainPanel.gameObject.transform, false);

            ConfirmationManager confirmManager = confPanel.GetComponent<ConfirmationManager>();

            string confirmText = srvr.pvpServerData.isQualifiedMessage;
            confirmManager.Init(confirmText, () => { DestroyObject(confPanel); }, string.Empty, 0, "OK");
        }

		//Checks if the list needs more information
		if(scrollBarSize < scrollBar.size)
		{
			// The scrollbar handle shrinks as the content grows longer, so this keeps the
			// smallest-content baseline.
			scrollBarSize = scrollBar.size;
		}
		
		//When scroll bar size decreases to 80% of its largest size the tour list refreshes
		if (scrollBar.size <= scrollBarSize * 0.8 && !waitForScrollerToReturn && canRefresh && currentWindow == activeWindowList.tourList)
		{
            // Example: with a peak size of 0.5, a refresh fires once the size drops to 0.4 or
            // below. Only the tournament tab refreshes this way, and canRefresh blocks repeats
            // until waitForItemsToAdd re-arms it.
            Debug.Log("scrollBar.size=" + scrollBar.size + "  scrollBarSize=" + scrollBarSize);
            Debug.Log("Refresh News");
            srvr.tourServerData.Cloud_getTourPVPList(this, false);
            canRefresh = false;
            loading.SetActive(true);
            waitForScrollerToReturn = true;
		}
		else
		{
			waitForScrollerToReturn = false;
		}

        // Whether registration worked is read from isRegisteredForTournament at the moment the
        // callback flag is seen.
        if(registationComplete)
        {
            registationComplete = false;
            loading.SetActive(false);
            if(tourServerData.isRegisteredForTournament == true)
            {
                handleUserRegistered();
            } else
            {
                HandleUnsuccessfulRegister();
            }
        }

        // The rank tab button was disabled by OnPress_Rank and is re-enabled here. Players with no
        // tournament entry get N/A, and the banner is hidden.
        if(doneUpdatingRank)
        {
            doneUpdatingRank = false;
            UIButtons[(int)activeWindowList.rankList].enabled = true;
            yourRankText.gameObject.transform.parent.gameObject.SetActive(true);
            if (tourServerData.tourUserMeta == null)
            {
                yourRankText.text = "YOUR RANK: N/A";
                yourRankText.gameObject.transform.parent.gameObject.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Opens the leaderboard tab. The first visit fetches the top 100 for a running tournament and
	/// lets CallbackLeaderboardTop finish; later visits redraw from cached data.
	/// </summary>
	public void OnPress_Rank()
    {
		Debug.Log ("<color=#ffa500ff>ORank Selected</color>");
		if (sounds)
		{
			sounds.PlayButtonSound ();
		}
		currentWindow = activeWindowList.rankList;
		rankScrollTitleBar.SetActive(true);

		
        messageText.gameObject.SetActive(false);

        // Disabled to block repeated presses until Update sees doneUpdatingRank.
        UIButtons[(int)activeWindowList.rankList].enabled = false;
        if (!rankTopLoaded)
        {
			
			serverDataState = sd_loading;
			loading.SetActive (true);

            //If there is a tournament open, get 100 users to show in rank
            if (!tournamentOver)
            {
                srvr.tourServerData.Cloud_getLeaderboard(100, tourServerData.tourMeta.tourId, new Action(CallbackLeaderboardTop));
            }
            else
            {
                //just get the leaderboard not the pvp player list
                if (tourServerData.tourUserMeta == null)
                {
                    // Once the tournament is over, only unregistered players fetch the board here.
                    // For registered players, init already reloaded it.
                    srvr.tourServerData.Cloud_getLeaderboard(100, tourServerData.tourMeta.tourId, new Action(CallbackLeaderboardTop));
                }

                // Marks the load done without waiting for the fetch, so Update populates from
                // whatever leaderboard is held now.
                rankTopLoaded = true;
                doneUpdatingRank = true;
                serverDataState = sd_done;
            }
        }
        else
        {
            doneUpdatingRank = true;
            messageText.gameObject.SetActive(false);
			PopulateOpponentWindow();
        }
	}

	/// <summary>
	/// Runs when the top-100 fetch completes. It records the player's exact rank if they appear on
	/// the board, then hands off to Update through the two flags.
	/// </summary>
	public void CallbackLeaderboardTop()
	{
		rankTopLoaded = true;
        
        //if you're registered in the tournament and the lb is not empty
        if (tourServerData.tourUserMeta != null)
        {
            if (tourServerData.leaderboard.Count != 0)
            {
                foreach (LeaderMeta leader in tourServerData.leaderboard)
                {
                    if (leader.userId == ServerData.Instance.my_player.playerObjectId)
                    {
                        tourServerData.playerRank = leader.rank;
                        break;
                    }
                }
            }
        }

        doneUpdatingRank = true;
		serverDataState = sd_done;
	}

    /// <summary>
    /// No fetch is needed for prizes, because the award list comes with the tournament metadata.
    /// </summary>
    public void OnPress_Prizes()
    {
        Debug.Log("<color=#ffa500ff>Prizes Selected</color>");
        if (sounds)
            sounds.PlayButtonSound();

        currentWindow = activeWindowList.prizeList;
        rankScrollTitleBar.SetActive(false);
        yourRankText.gameObject.transform.parent.gameObject.SetActive(false);

        PopulateOpponentWindow();
    }

	public void OnPress_Recent()
    {
		Debug.Log ("<color=#ffa500ff>RECENT Selected</color>");
		if (sounds)
			sounds.PlayButtonSound ();
		currentWindow = activeWindowList.recentList;
		rankScrollTitleBar.SetActive(false);

        // The countdown banner is shown for registered players but hidden once the tournament is
        // over; the second check wins.
        if (tourServerData.tourUserMeta != null)
        {
            tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(true);
        }

        if (tournamentOver)
        {
            tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(false);
        }

        yourRankText.gameObject.transform.parent.gameObject.SetActive(false);


        // History reloads when Values.tourRecentRefresh is set or nothing has loaded yet.
        // Otherwise the cached history is redrawn.
        if (Values.tourRecentRefresh || !recentLoaded)
			LoadRecentServerData ();
		else
		{
            messageText.gameObject.SetActive(false);
			PopulateOpponentWindow();
		}
	}
		
	private void LoadRecentServerData()
	{
		serverDataState = sd_loading;
        
        // History is limited to the current tournament id, and callBackRecentLoaded finishes
        // through the serverDataState handshake.
        srvr.pvpServerData.PopulateRecentList(new System.Action(callBackRecentLoaded), srvr.tourServerData.tourMeta.tourId);
        
		loading.SetActive (true);
	}

	void callBackRecentLoaded()
	{
		recentLoaded = true;	
		serverDataState = sd_done;
	}



    /// <summary>
    /// Entry tab and the point where the screen decides what to show: a no-tournament message, the
    /// live opponent list, the finished view or the registration panel. It also sets which tabs are
    /// usable in each case.
    /// </summary>
    public void OnPress_Tournament()
    {
        Debug.Log("<color=#ffa500ff>Main Selected</color>");
        if (sounds)
            sounds.PlayButtonSound();
        
        messageText.gameObject.SetActive(false);

        currentWindow = activeWindowList.tourList;
        loading.SetActive(false);
        rankScrollTitleBar.SetActive(false);
        yourRankText.gameObject.transform.parent.gameObject.SetActive(false);

        ActiveButtonSwap();

        bool noTournament = false;
        if(tourServerData.tourMeta != null)
        {
            // Positive when registration opens later than server time; until then the screen
            // treats it as no tournament. For example, a regStartDate of tomorrow gives 1, so
            // noTournament is true.
            int enoughToRegister = this.tourServerData.tourMeta.regStartDate.CompareTo(srvr.GetCurrentServerTime());
            if (enoughToRegister > 0)
                noTournament = true;
            else
            {
                noTournament = false;
            }
        }

        //check if there is a tournament already, if not show no current events screen
        if (tourServerData.tourMeta == null || noTournament || tourServerData.tourMeta.tourId == -1)
        {
            // Only the tournament tab stays usable. A tourId of -1 is handled the same as missing
            // metadata.
            messageText.gameObject.SetActive(true);
            messageText.text = "There is currently no active Tournament. Please check back later.";

            tourRegisterPanel.SetActive(false);
            showButton.SetActive(false);
            tourTitleSubHeadingInfo.gameObject.transform.parent.gameObject.SetActive(false);
            EnableOneTab((int)activeWindowList.tourList);
        }
        else if (tourServerData.isRegisteredForTournament == true && tournamentStarted && !tournamentOver)
        {
            //show opponent list
            tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(true);
            // Util.CountDown gets the seconds left, the banner text and HandleTournamentOver as
            // the action to run when the time runs out.
            float remainingTime = Util.GetRemainingTimeInSeconds(tourServerData.tourMeta.endDate);
            StartCoroutine(Util.CountDown(remainingTime, tourTitleSubHeadingInfo, () => { HandleTournamentOver(); }, "Time Left:\n", true, null, true, true));
            EnableAllTabs();

            // Opponents are fetched only while tournamentLoaded is false. Otherwise the existing
            // list stays, and if the stronger list is showing, an empty one gets its message back.
            if (!tournamentLoaded)
            {
                showOpponentsList();
            }
            else if (showButton.GetComponentInChildren<Text>().text == showWeakerText)
            {
                if (srvr.tourServerData.strongerTourPVPList.Count <= 0)
                {
                    messageText.text = "No opponents found!";
                    messageText.gameObject.SetActive(true);
                }
            }
        }
        else if (tourServerData.isRegisteredForTournament == true && tournamentOver == true)
        {
            //registered tournament is over
            tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(false);
            EnableAllTabs();
            HandleTournamentOver();
        }
        else
        {
            // Covers players who are not registered and players registered before the start. Both
            // get the registration panel with start and end countdowns.
            loading.SetActive(false);
            tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(false);
            tourRegisterPanel.SetActive(true);
            showButton.SetActive(false);

            initRegistrationData();

            if (tourServerData.isRegisteredForTournament == true && tournamentStarted == false)
            {
                showUserRegisteredButNotStated();
            }
            else
            {
                showUserNotRegistered();
            }
        }
    }

    /// <summary>
    /// Hides registration, shows the stronger/weaker toggle and requests the opponent list with
    /// this screen passed in.
    /// </summary>
    void showOpponentsList()
    {
        loading.SetActive(true);
        tourRegisterPanel.SetActive(false);
        showButton.SetActive(true);

        srvr.tourServerData.Cloud_getTourPVPList(this);
    }
    /// <summary>
    /// Registered before the start: the button is hidden, the registered text is shown, and only
    /// the tournament and prize tabs stay usable.
    /// </summary>
    void showUserRegisteredButNotStated()
    {
        registationBtn.SetActive(false);

        userRegisteredText.gameObject.SetActive(true);

        EnableOneTab((int)activeWindowList.tourList, (int)activeWindowList.prizeList);
    }

    void showUserNotRegistered()
    {
        // After the end, an unregistered player is sent to the finished view instead.
        if (!tournamentOver)
        {
            registationBtn.SetActive(true);
            userRegisteredText.gameObject.SetActive(false);

            EnableOneTab((int)activeWindowList.tourList, (int)activeWindowList.prizeList);
        }
        else
        {
            HandleTournamentOver();
        }
    }

    /// <summary>
    /// Completion action for the start countdown. It moves the end labels to x = 0, blanks the
    /// start labels and marks the tournament started, and a registered player in a running
    /// tournament goes straight to opponents.
    /// </summary>
    void updateStartText()
    {
        Vector3 endPos = tournamentEndTimeText.rectTransform.localPosition;
        endPos.x = 0;
        tournamentEndTimeText.rectTransform.localPosition = endPos;

        Vector3 endValuePos = tourEndTimeValue.rectTransform.localPosition;
        endValuePos.x = 0;
        tourEndTimeValue.rectTransform.localPosition = endValuePos;
        
        tournamentStartTimeText.text = string.Empty;
        tourStartTimeValue.text = string.Empty;
        tournamentStarted = true;
        
        if(srvr.tourServerData.isRegisteredForTournament && !tournamentOver)
        {
            showOpponentsList();
            EnableAllTabs();
        }
    }

    void updateEndText()
    {
        tournamentEndTimeText.text = "<color=#FF1212>Tournament Ended</color>";
        tourEndTimeValue.text = string.Empty;
    }

    /// <summary>
    /// Fills the registration panel from tourMeta and starts two countdown coroutines, one for the
    /// start date and one for the end date. HandleTournamentOver calls it as well.
    /// </summary>
    void initRegistrationData()
    {
        tournamentTitleText.text = tourServerData.tourMeta.title;
        tournamentDescText.text = tourServerData.tourMeta.description;
        // Concatenating with string.Empty turns the gold fee into text.
        tournamentCostText.text = string.Empty + tourServerData.tourMeta.goldFee;
        float remainingTime = Util.GetRemainingTimeInSeconds(tourServerData.tourMeta.startDate);
        StartCoroutine(Util.CountDown(remainingTime, tourStartTimeValue, () => { updateStartText(); }, string.Empty, true, null, true, true));

        float remainingEndTime = Util.GetRemainingTimeInSeconds(tourServerData.tourMeta.endDate);
        StartCoroutine(Util.CountDown(remainingEndTime, tourEndTimeValue, () => { updateEndText(); }, string.Empty, true, null, true, true));
    }

    /// <summary>
    /// Shows the overlay and sends the request. The result is handled in Update through
    /// registationComplete.
    /// </summary>
    public void OnButton_RegisterForEvent()
    {
        if (sounds)
            sounds.PlayButtonSound();
        
        loading.SetActive(true);

        tourServerData.Cloud_registerForTournament(() => { tourRegisterCallback(); });
    }

    void tourRegisterCallback()
    {
        registationComplete = true;
    }

    /// <summary>
    /// Applies a successful registration locally. It deducts the fee from cached gold, refreshes
    /// the top bar and builds a fresh tourUserMeta from the tournament, so the rest of the screen
    /// treats the player as entered without another fetch.
    /// </summary>
    void handleUserRegistered()
    {
        loading.SetActive(false);
        isRegistered = true;

        // Example: with 1000 gold and a 250 fee, 750 is shown.
        srvr.my_player.gold = srvr.my_player.gold - tourServerData.tourMeta.goldFee;
        GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();

        OpenRegisteredMessage();

        tourServerData.tourUserMeta = new TournamentUserMeta();
        tourServerData.tourUserMeta.tourId = tourServerData.tourMeta.tourId;
        tourServerData.tourUserMeta.userName = srvr.my_player.username;
        tourServerData.tourUserMeta.totalWins = 0;
        tourServerData.tourUserMeta.totalLosses = 0;
        tourServerData.tourUserMeta.targetIds = new List<string>();
        tourServerData.tourUserMeta.blackListedPlayerIds = new List<string>();
        tourServerData.tourUserMeta.battleRank = 0;

        tourServerData.tourUserMeta.gotReward = false;
        tourServerData.tourUserMeta.rewardId = string.Empty;

        tourServerData.tourUserMeta.deckId = 1;
        // The leaderboard id, max score and branch factor are copied from the tournament metadata.
        tourServerData.tourUserMeta.lb_id = tourServerData.tourMeta.lb_id;
        tourServerData.tourUserMeta.maxScore = tourServerData.tourMeta.maxScore;
        tourServerData.tourUserMeta.branchFactor = tourServerData.tourMeta.branchFactor;

        // Registering after the start opens opponents at once; registering early shows the waiting
        // view.
        if (tournamentStarted)
        {
            showOpponentsList();
            EnableAllTabs();
        }
        else
        {
            showUserRegisteredButNotStated();
        }
    }


	/// <summary>
	/// Highlights the current tab's button and shows only its scroll panel. Only buttons at full
	/// alpha are restyled, so tabs dimmed by EnableOneTab keep their look and interactable state.
	/// It also picks activeScrollRect from the panel's grid layout, falling back to its vertical
	/// layout.
	/// </summary>
	void ActiveButtonSwap()
	{
		for(int index = 0; index < UIButtons.Count; index++)
		{
			if(index == (int)currentWindow)
			{
                if (UIButtons[index].gameObject.GetComponent<Image>().color.a >= 1f)
                {
                    UIButtons[index].interactable = false;
                    UIButtons [index].image.overrideSprite = activeButtonImage;

                    UIButtons [index].GetComponentInChildren<Text> ().color = Values.color_Fail;
                }

				// scrollPanelList is indexed by the same number as UIButtons, so it needs at least
				// as many entries.
				scrollPanelList [index].SetActive (true);

                if(scrollPanelList[index].GetComponentInChildren<GridLayoutGroup>() != null)
                    activeScrollRect = scrollPanelList [index].GetComponentInChildren<GridLayoutGroup> ().gameObject.GetComponent<RectTransform>();
                else if (scrollPanelList[index].GetComponentInChildren<VerticalLayoutGroup>() != null)
                    activeScrollRect = scrollPanelList[index].GetComponentInChildren<VerticalLayoutGroup>().gameObject.GetComponent<RectTransform>();
            }
			else
			{
                if (UIButtons[index].gameObject.GetComponent<Image>().color.a >= 1f)
                {
                    UIButtons[index].interactable = true;
                    UIButtons [index].image.overrideSprite = inactiveButtonImage;

                    UIButtons [index].GetComponentInChildren<Text> ().color = Values.color_Inactive;
                }

				scrollPanelList [index].SetActive (false);
				
			}
		}
	}


	//Main Menu Scroll
	void PopulateOpponentWindow()
	{
		// The swap comes first so activeScrollRect points at the right panel before the builders
		// clear and fill it.
		ActiveButtonSwap ();

        if (currentWindow == activeWindowList.tourList)
			ShowTourList ();
        else if (currentWindow == activeWindowList.prizeList)
            ShowPrizeList();
        else if (currentWindow == activeWindowList.recentList) {
			ShowRecentPlayersList ();
		}
		else if (currentWindow == activeWindowList.rankList) 
		{
			ShowRankList ();
		}
	}

	/// <summary>
	/// For registered players, rebuilds the opponent cards. Old cards under activeScrollRect are
	/// destroyed, then one card is made per entry in tourPVPList. Destroy takes effect at the end
	/// of the frame, so old and new cards coexist until then.
	/// </summary>
	void ShowTourList()
	{
		// Show all opponents.
        if (srvr.tourServerData.isRegisteredForTournament == true)
        {
            //Refresh the card
            foreach (PVP_cardUI child in activeScrollRect.GetComponentsInChildren<PVP_cardUI>())
                Destroy(child.gameObject);

            foreach (CardData item in srvr.tourServerData.tourPVPList)
            {
                GameObject cardObject = (GameObject)Instantiate(cardUI);

                cardObject.transform.SetParent(activeScrollRect.transform, false);

                PVP_cardUI ui = cardObject.GetComponent<PVP_cardUI>();

                Button button = cardObject.GetComponentInChildren<Button>();
                if (button != null)
                {
                    // Transition None stops the button from tinting the card, and each tap calls
                    // that card's own OnClick.
                    button.transition = Selectable.Transition.None;
                    button.onClick.AddListener(ui.OnClick);
                }

                ui.AssignCardData(item, yesNoButton, rematchPanel, srvr.tourServerData.tourMeta.tourId);
            }
        }
    }

	/// <summary>
	/// Lists PVP history as cards, skipping entries against the tutorial opponent.
	/// </summary>
	void ShowRecentPlayersList()
	{
		//Refresh the card
        foreach (Recent_cardUI child in activeScrollRect.GetComponentsInChildren<Recent_cardUI>())
			Destroy(child.gameObject);

		//Populate with recent
		List<PVPHistoryData> recentList = new List<PVPHistoryData>();
		
		// Points at the shared history list, replacing the empty list created above; no copy is
		// made.
		recentList = srvr.pvpServerData.pvpHistoryData;
		
		foreach (PVPHistoryData item in recentList)
		{
            if(item.targetObjectId != Values.tutorialPlayerID)
            {
                GameObject cardObject = (GameObject)Instantiate(PVPRecentObject);
                cardObject.transform.SetParent(activeScrollRect.transform, false);
                bool isRival = false;
                // isRival becomes true when some history entry with the same target, or whose
                // attacker card id equals this entry's attacker object id, is one the player
                // attacked. The scan includes the entry itself, so any entry the player attacked
                // is marked as a rival.
                for (int index = 0; index < recentList.Count; index++)
                {
                    if (item.targetObjectId == recentList[index].targetObjectId || item.attackerObjectId == recentList[index].attackerPlayerCardId)
                    {
                        if (recentList[index].playerIsAttacker)
                            isRival = true;
                    }
                }

                //Description/Details of successful keeps will have info about users rival, successes, and failures
                cardObject.GetComponent<Recent_cardUI>().AssignCardData(item, rematchPanel, isRival, srvr.tourServerData.tourMeta.tourId);
            }
		}
    }

    /// <summary>
    /// Redraws only when the active scroll content is rankPanel. Otherwise it only sets
    /// needToChangeRankText.
    /// </summary>
    void ShowRankList()
	{
		if (activeScrollRect == rankPanel.GetComponent<RectTransform> ()) {
			
			foreach (RankItem child in activeScrollRect.GetComponentsInChildren<RankItem>())
				Destroy(child.gameObject);

            // Unregistered viewers of a finished tournament see the plain top 100. Everyone else
            // goes through OpenLeaderboardAroundPlayer, and the text set here makes it open the
            // around-player view.
            if (tournamentOver == true && tourServerData.tourUserMeta == null)
            {
                ShowLeaderboard();
            }
            else
            {
                //the current top100 it chaanges if you look around your rank
                yourRankText.text = backToLeaderboardText;
                OpenLeaderboardAroundPlayer();
            }
		}

        else
        {
            needToChangeRankText = true;
        }
	}

	/// <summary>
	/// Builds one PrizePanel per award under prizeMainPanel the first time only, with
	/// tournamentOver taken as it is at that moment.
	/// </summary>
	void ShowPrizeList()
	{
		//load only once
		if (!prizeLoaded) 
		{
            prizeLoaded = true;
			foreach(TournamentAwardMeta billboard in tourServerData.tourMeta.awardList)
			{
				//Create panel and set simillar 
				GameObject prizePanel = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Tournament/PrizePanel"));
                prizePanel.transform.SetParent(prizeMainPanel.transform, false);

				PrizePanel panelControl = prizePanel.GetComponent<PrizePanel>();
				panelControl.Init(billboard, tournamentOver);
			}
		}

	}

    /// <summary>
    /// Waits for the list items to be added before enabling the scroll refresh
    /// </summary>
    /// <returns></returns>
    IEnumerator waitForItemsToAdd()
    {
        // After one second, the baseline is reset to the current handle size and the scroll
        // refresh is re-armed.
        yield return new WaitForSeconds(1.0f);
        scrollBarSize = scrollBar.size;
        canRefresh = true;
    }

	//Popup Window to confirm user has successfully added rival
	public void AddFriendWindow(string name)
	{
		friendAddPanel.SetActive (true);
		friendAddText.text = "You have added " + name + " to your friend list";
	}




    //For buttons that should not be accessed during tour.
    public void EnableOneTab(int index, int secondIndex = -1)
    {
        //loop through all UI Buttons
        for(int i = 0; i<UIButtons.Count; i++)
        {
            var button = UIButtons[i].GetComponent<Button>(); //get the Button component from None/Active elements
            if(button != null) //prevent crashes
            {
                button.interactable = false; //make it not clickable
                // Half alpha is also the marker ActiveButtonSwap reads to leave disabled tabs
                // alone.
                button.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f); //make it more gray
            }

            // The default secondIndex of -1 matches no button, so only one tab is left. For
            // example, EnableOneTab(0, 3) leaves the tournament and prize tabs usable.
            if(i == index || i == secondIndex)
            {
                button.interactable = true; //make it clickable again
                button.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f); //make it normal color
            }
        }
    }

    public void HandleUnsuccessfulRegister()
    {
        OpenRegisteredMessage();
    }


    /// <summary>
    /// Shows tourServerData.registeredMessage in a panel with only an OK button, since the close
    /// button is hidden. It is used for both a successful and a failed registration.
    /// </summary>
    public void OpenRegisteredMessage()
    {
        GameObject confPanel = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
        confPanel.transform.SetParent(mainPanel.gameObject.transform, false);

        ConfirmationManager confirmManager = confPanel.GetComponent<ConfirmationManager>();
        confirmManager.closeButton.gameObject.SetActive(false);

        string confirmText = tourServerData.registeredMessage;
        confirmManager.Init(confirmText, () => { DestroyObject(confPanel); }, string.Empty, 0, "OK");
    }

    /// <summary>
    /// Public wrapper around Destroy, used as the OK action of confirmation panels.
    /// </summary>
    public void DestroyObject(GameObject gO)
    {
        Destroy(gO);
    }

    /// <summary>
    /// Switches to the finished view. It swaps the opponent panels for the registration panel,
    /// refreshes its countdowns and hides the register button, and entrants then see either the
    /// claim button or a claimed note. It is reached from the end countdown, OnPress_Tournament and
    /// showUserNotRegistered.
    /// </summary>
    public void HandleTournamentOver()
    {
        tournamentOver = true;
        tourTitleSubHeadingInfo.gameObject.transform.parent.gameObject.SetActive(false);

        if (tourOpponentPanel.activeInHierarchy)
        {
            tourOpponentPanel.SetActive(false);
            strongerTourOpponentPanel.SetActive(false);
            showButton.SetActive(false);

            tourRegisterPanel.SetActive(true);
        }
        
        initRegistrationData();

        if(registationBtn.activeInHierarchy)
            registationBtn.SetActive(false);

        // Unregistered players get no reward UI.
        if (tourServerData.tourUserMeta == null)
        {
            return;
        }

        if (tourServerData.tourUserMeta.gotReward == false)
        {
            claimRewardButton.gameObject.SetActive(true);
        }
        else
        {
            claimRewardButton.gameObject.SetActive(false);
            userRegisteredText.gameObject.SetActive(true);
            userRegisteredText.text = "Reward \n Claimed!";
        }
    }

    public void ClaimTournamentReward()
    {
        if (sounds)
            sounds.PlayButtonSound();
        // Only loads the home screen scene; no reward request is made in this class.
        Util.loadScene(Values.scenes[Values.scn_homeScreen]);
    }

    /// <summary>
    /// Toggles between the top-100 board and the board around the player, using yourRankText as the
    /// state. When it shows the top-100 label, the player view opens; otherwise the top-100 view
    /// comes back.
    /// </summary>
    public void OpenLeaderboardAroundPlayer()
    {
        if (sounds)
            sounds.PlayButtonSound();

        if(yourRankText.text == backToLeaderboardText)
        {
            foreach (Transform child in playerRankPanel.transform)
            {
                Destroy(child.gameObject);
            }

            // The first visit fetches from the server, and later visits rebuild from the cached
            // abovePlayer and belowPlayer lists.
            if (playerLBLoaded == false)
            {
                StartCoroutine(GetLeaderboardAroundPlayer());
            }
            else
            {
                rankPanel.SetActive(false);
                playerRankPanel.SetActive(true);

                yourRankText.text = "YOUR RANK: " + tourServerData.playerRank;
                rankButtonText.text = "TOP 100";

                PopulateRanks();
            }

            Debug.Log("SHOWING PLAYER'S RANK");
        }

        else
        {
            rankPanel.SetActive(true);
            playerRankPanel.SetActive(false);

            // Index 2 is the rank tab's scroll panel, and its content is pointed back to
            // rankPanel.
            scrollPanelList[2].GetComponent<ScrollRect>().content = rankPanel.GetComponent<RectTransform>();

            ShowLeaderboard();

            yourRankText.text = backToLeaderboardText;
            rankButtonText.text = "YOUR RANK";

            Debug.Log("SHOWING TOP 100 LEADERBOARD");
        }
    }

    /// <summary>
    /// Fetches the entries around the player, then renumbers them all from the stored playerRank,
    /// so the rows count up consecutively around the player.
    /// </summary>
    IEnumerator GetLeaderboardAroundPlayer()
    {
        int playerRank = tourServerData.playerRank;
        LeaderMeta playerRankInfo = null;

        // The rank banner button stays disabled during the fetch and is re-enabled at the end.
        yourRankText.transform.parent.GetComponent<Button>().enabled = false;

        srvr.tourServerData.Cloud_getLeaderboardAroundPlayer();
        
        loading.SetActive(true);
        
        while (srvr.tourServerData.doneGettingPlayerLB == false)
            yield return null;
        
        srvr.tourServerData.doneGettingPlayerLB = false;
        
        loading.SetActive(false);

        rankPanel.SetActive(false);
        playerRankPanel.SetActive(true);

        bool foundPlayerInLB = false;
        int playerLBIndex = 0;

        for (int i = 0; i < srvr.tourServerData.abovePlayer.Count; i++)
        {
            LeaderMeta leader = srvr.tourServerData.abovePlayer[i];
            if (leader.userId == ServerData.Instance.my_player.playerObjectId)
            {
                leader.rank = playerRank;
                playerRankInfo = leader;
                foundPlayerInLB = true;

                playerLBIndex = i;

                Debug.Log("FOUND AT:" + i);
                break;
            }
        }

        // If the player is missing from abovePlayer, an entry built from local data is inserted at
        // the front, making the player the first row.
        if (!foundPlayerInLB)
        {
            playerRankInfo = new LeaderMeta();
            playerRankInfo.rank = playerRank;
            playerRankInfo.username = ServerData.Instance.my_player.username;
            playerRankInfo.userId = ServerData.Instance.my_player.playerObjectId;
            playerRankInfo.totalWins = srvr.tourServerData.tourUserMeta.totalWins;
            playerRankInfo.totalLosses = srvr.tourServerData.tourUserMeta.totalLosses;

            srvr.tourServerData.abovePlayer.Insert(0, playerRankInfo);

            playerLBIndex = 0;
        }
        //If you are actually a top player then
        //make sure players below and above you display

        for(int i = 0; i < srvr.tourServerData.abovePlayer.Count; i++)
        {
            // Example: with a playerRank of 40 found at index 3, indices 0 to 3 get ranks 37, 38,
            // 39 and 40.
            srvr.tourServerData.abovePlayer[i].rank = playerRank - playerLBIndex + i;
        }

        // belowPlayer carries on from the last above rank, so a last above rank of 45 gives 46, 47
        // and so on. With no above entries it carries on from playerRank.
        int lastAboveRank = playerRank;
        //so that the rank is retreived correctly
        if (srvr.tourServerData.abovePlayer.Count > 0)
            lastAboveRank = srvr.tourServerData.abovePlayer[srvr.tourServerData.abovePlayer.Count - 1].rank;

        for (int i = 0; i < srvr.tourServerData.belowPlayer.Count; i++)
        {
            srvr.tourServerData.belowPlayer[i].rank = lastAboveRank + (i + 1);
        }

        PopulateRanks();

        playerLBLoaded = true;

        yourRankText.text = "YOUR RANK: " + tourServerData.playerRank;
        yourRankText.transform.parent.GetComponent<Button>().enabled = true;

    }

    /// <summary>
    /// Adds a RankItem to playerRankPanel for each above entry and then each below entry, then
    /// makes that panel the rank scroll content. Its callers clear the old children first.
    /// </summary>
    private void PopulateRanks()
    {
        foreach (LeaderMeta rank in srvr.tourServerData.abovePlayer)
        {
            RankItem cardObject = Instantiate(rankItem) as RankItem;

            // Each copy is activated explicitly before it is parented.
            cardObject.gameObject.SetActive(true);
            cardObject.gameObject.transform.SetParent(playerRankPanel.transform, false);


            cardObject.init(rank);
        }

        foreach (LeaderMeta rank in srvr.tourServerData.belowPlayer)
        {
            RankItem cardObject = Instantiate(rankItem) as RankItem;

            cardObject.gameObject.SetActive(true);
            cardObject.gameObject.transform.SetParent(playerRankPanel.transform, false);


            cardObject.init(rank);
        }

        scrollPanelList[2].GetComponent<ScrollRect>().content = playerRankPanel.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Asks before leaving the game for the rules page. OK destroys the panel and opens
    /// Values.tournamentRulesPage.
    /// </summary>
    public void OnPress_HelpButton()
    {
        if (sounds)
            sounds.PlayButtonSound();

        GameObject confPanel = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
        confPanel.transform.SetParent(mainPanel.gameObject.transform, false);

        ConfirmationManager confirmManager = confPanel.GetComponent<ConfirmationManager>();
        confirmManager.closeButton.gameObject.SetActive(true);

        string confirmText = "This will direct you to Grimm: Cards Of Fate Help Page. Do you want to proceed?";
        confirmManager.Init(confirmText, () => { OpenTournamentRules(confPanel); }, string.Empty, 0, "OK");
    }

    public void OpenTournamentRules(GameObject gO)
    {
        Destroy(gO);
        Application.OpenURL(Values.tournamentRulesPage);
    }

    /// <summary>
    /// Restores every tab to full alpha, which also lets ActiveButtonSwap restyle them again.
    /// </summary>
    public void EnableAllTabs()
    {
        for (int i = 0; i < UIButtons.Count; i++)
        {
            var button = UIButtons[i].GetComponent<Button>(); //get the Button component from None/Active elements
            if (button != null)
            {
                button.interactable = true;
                button.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Rebuilds the cached top-100 list inside activeScrollRect.
    /// </summary>
    public void ShowLeaderboard()
    {
        //Refresh the pool
        foreach (RankItem child in activeScrollRect.GetComponentsInChildren<RankItem>())
        {
            Destroy(child.gameObject);
        }

        foreach (LeaderMeta entry in srvr.tourServerData.leaderboard)
        {
            RankItem cardObject = Instantiate(rankItem) as RankItem;

            cardObject.gameObject.SetActive(true);
            cardObject.gameObject.transform.SetParent(activeScrollRect.transform, false);

            cardObject.init(entry);
        }
    }

    /// <summary>
    /// Shows the stronger list, fetching it through GetStrongerOpponents the first time.
    /// </summary>
    public void ShowStrongerOpponent()
    {
        if (strongerLoaded)
        {
            showButton.GetComponentInChildren<Text>().text = showWeakerText;
            tourOpponentPanel.SetActive(false);
            strongerTourOpponentPanel.SetActive(true);

            scrollPanelList[0].GetComponent<ScrollRect>().content = strongerTourOpponentPanel.GetComponent<RectTransform>();

            if (srvr.tourServerData.strongerTourPVPList.Count <= 0)
            {
                messageText.text = "No opponents found!";
                messageText.gameObject.SetActive(true);
            }
        }

        else
        {
            loading.SetActive(true);

            StartCoroutine(GetStrongerOpponents());
        }
    }

    /// <summary>
    /// Requests the stronger list, then waits each frame until strongerLoaded is true. That flag is
    /// public and is not set anywhere in this class.
    /// </summary>
    IEnumerator GetStrongerOpponents()
    {
        srvr.tourServerData.Cloud_getTourPVPList(this, true);

        while(strongerLoaded != true)
        {
            yield return null;
        }

        // Show all opponents.
        if (srvr.tourServerData.isRegisteredForTournament)
        {
            if(srvr.tourServerData.strongerTourPVPList.Count > 0)
            {
                foreach(PVP_cardUI child in strongerTourOpponentPanel.GetComponentsInChildren<PVP_cardUI>())
                    Destroy(child.gameObject);
                foreach (CardData item in srvr.tourServerData.strongerTourPVPList)
                {
                    // Cards here come from a Resources prefab rather than the cardUI field, and
                    // their button is taken from ui.cardButton.
                    GameObject newCard = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object")) as GameObject;

                    newCard.transform.SetParent(strongerTourOpponentPanel.transform, false);
                    PVP_cardUI ui = newCard.GetComponent<PVP_cardUI>();
                    Button button = ui.cardButton;
                    if (button != null)
                    {
                        button.transition = Selectable.Transition.None;
                        button.onClick.AddListener(ui.OnClick);
                    }

                    ui.AssignCardData(item, yesNoButton, rematchPanel, srvr.tourServerData.tourMeta.tourId);
                }

            }
            else
            {
                messageText.text = "No opponents found!";
                messageText.gameObject.SetActive(true);
            }
        }

        // The stronger panel is shown and made the scroll content even when the list is empty or
        // the player is not registered.
        showButton.GetComponentInChildren<Text>().text = showWeakerText;
        tourOpponentPanel.SetActive(false);
        strongerTourOpponentPanel.SetActive(true);
        scrollPanelList[0].GetComponent<ScrollRect>().content = strongerTourOpponentPanel.GetComponent<RectTransform>();

        loading.SetActive(false);
    }

    public void ShowDefaultOpponent()
    {
        messageText.gameObject.SetActive(false);
        showButton.GetComponentInChildren<Text>().text = showStrongerText;
        tourOpponentPanel.SetActive(true);
        strongerTourOpponentPanel.SetActive(false);

        // Index 0 is the tournament tab's scroll panel, switched back to the default opponent
        // content.
        scrollPanelList[0].GetComponent<ScrollRect>().content = tourOpponentPanel.GetComponent<RectTransform>();
    }

    public void OnShowOpponentButtonPressed()
    {
        // The show button's label decides which way the toggle goes.
        if(showButton.GetComponentInChildren<Text>().text == showStrongerText)
        {
            ShowStrongerOpponent();
        } else
        {
            ShowDefaultOpponent();
        }
    }
}
