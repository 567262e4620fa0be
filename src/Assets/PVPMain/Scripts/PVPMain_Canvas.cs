/*
 * Drives the PVP opponent screen: it waits for server initialisation, asks the shared pvp server
 * data object to load opponents, and builds card objects for the new, stronger, recent-history or
 * friends tab the player picks. Results come back through flags that loading code sets and Update
 * polls every frame: serverDataState reaching sd_done, the static search and friends flags, and
 * currentPVPState on the pvp server data, which can start a battle or show a qualification
 * message. Tab buttons set currentWindow, and then PopulateOpponentWindow swaps the visible panel
 * and rebuilds its children. A tutorial branch blocks normal loading and walks the player through
 * a rematch against a scripted attacker. Pulling the new list down past a threshold triggers a
 * refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class PVPMain_Canvas : MonoBehaviour {
	/// <summary>
	/// The numeric values double as indices into UIButtons and scrollPanelList in ActiveButtonSwap,
	/// so the first four must keep the same order as those inspector lists.
	/// </summary>
	private enum activeWindowList
	{
		newList = 0,
		recentList = 1,
		eventList = 2,
		friendsList = 3,
		none = 4,
		strongerList = 5
	}
	/// <summary>
	/// Starts as newList, the zero value, so the first redraw after loading targets the
	/// new-opponents tab.
	/// </summary>
	private activeWindowList currentWindow;
	
	public List <GameObject> scrollPanelList;
	private RectTransform activeScrollRect;
	public Scrollbar scrollBar;
	/// <summary>
	/// Largest scrollbar handle size seen since the last baseline; the pull-to-refresh check in
	/// Update measures the current size against it.
	/// </summary>
	private float scrollBarSize;

	/// <summary>
	/// Set true only by waitForItemsToAdd, one second after the new list is built. It is cleared
	/// when a refresh fires or the stronger/default toggle is used, so a refresh cannot fire while
	/// cards are still being laid out.
	/// </summary>
	private bool canRefresh;
	public GameObject levelTextObject;

	public GameObject cardUI;
	public GameObject imageFrame;
	public GameObject PVPRecentObject;

	public ScrollRect scrollRect;
	
	ServerData srvr;

	private bool beginLoad;
	bool isNewPanelFilled;
	bool isRecentPanelFilled;

	public LoadingScript loadScreen;
	public YesNoButton yesNoButton;
	public Rematch_panel rematchPanel;
	public Image rematchCardImage;
	public Image rematchSymbolImage;
	public Rematch_panel rematchStolenCardPanel;
	public Sprite activeButtonImage;
	public Color activeButtonTextColor;
	public Color inactiveButtonTextColor;
	public Sprite inactiveButtonImage;
	public List <Button> UIButtons;
	public Text messageText;
	public Button refreshButton;
	public Text refreshText;

	//instead of holding serverdata in a var, and checking a bunch of conditions, using a state helps a lot
	public int sd_idle = 0;	//default state
	public int sd_loading = 1;	//currently loading serverdata
	public int sd_done = 2;	//done with serverdata and ready for processing
	/// <summary>
	/// Moves to sd_loading when history is requested and to sd_done when a load callback finishes.
	/// Update resets it to sd_idle before redrawing, so each finished load redraws only once.
	/// </summary>
	public int serverDataState = 0;
	public bool pvpLoaded = false;
	private PVPServerData pvpServerData;

	/// <summary>
	/// Only recentLoaded is set in this class; the other flags are read here and must be set by the
	/// loading code this component is handed to.
	/// </summary>
	public  bool strongerLoaded = false;
	public  bool recentLoaded = false;
	public  bool tournamentLoaded = false;
	public  bool friendsLoaded = false;

	/// <summary>
	/// Because canRefresh is cleared when a refresh fires, the check fails on the next frame and
	/// the else branch clears this again.
	/// </summary>
	private bool waitForScrollerToReturn;

	/// <summary>
	/// Set from outside the class; Update resets each to false before acting on it, so each request
	/// is handled once.
	/// </summary>
	public static bool createNewFriendsList = false;
	public static bool foundPlayer = false;
	public static bool noFoundPlayer = false;
	public GameObject alertMessage;

	private bool debugMode = false;

	public GenericMsgScr[] tutorial;
	public GameObject tutorialPanel;
	/// <summary>
	/// While true, Update skips the initial load and pull refresh, and the recent tab shows the
	/// scripted attacker instead of server history.
	/// </summary>
	public static bool tutorialBlock;
	public GameObject[] tutorialArrow;

	public GameObject backButton;
	public GameObject searchButton;
	public TopBar_Canvas topBar;

	private GameSound sounds;
	public GameObject loading;

	private bool makeShields = false;

	public Text showOpponentText;
	public GameObject strongerPlayerPanel;
	public GameObject defaultPlayerPanel;
	/// <summary>
	/// The button label doubles as toggle state: a label equal to showStrongerText means the
	/// default list is showing. OnShowOpponentButtonPressed and PopulateOpponentWindow compare
	/// against these exact strings.
	/// </summary>
	private string showStrongerText = "SHOW STRONGER";
	private string showWeakerText = "SHOW WEAKER";

	public GameObject friendAddPanel;
	public Text friendAddText;

	// Use this for initialization
	void Start () {
		srvr = ServerData.Instance;

		pvpServerData = srvr.pvpServerData;

		messageText.gameObject.SetActive(false);


		serverDataState = sd_idle;

		// TutorialSteps(0) sets tutorialBlock and opens the recent tab right away, so the loading
		// spinner is only shown on the normal path.
		if(srvr.my_player.tutorialMode == srvr.my_player.t_pvpAttacked)	//check for tutorial code
		{
			TutorialSteps(0);
		}
		else
		{
			tutorialBlock = false;
			loading.SetActive(true);
		}

		if(Values.music == null)	//debug switch for testing
		{
			debugMode = true;
		}

		// Both lookups are guarded so the scene still runs without the music and sound objects;
		// sounds then stays null, and every sound call checks it first.
		if (GameObject.Find ("musicObj") != null)
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.newMusic);
		if (GameObject.Find ("soundObj") != null)
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
	}
	
	// Update is called once per frame
	void Update () 
	{
	    // beginLoad makes the initial PopulatePVPList run once per screen, and only after server
	    // init has finished and no tutorial is blocking it.
	    if(!beginLoad)
	    {
	        //wait for serverInit before loading server data
	        if(Values.serverInitComplete() && !tutorialBlock)
	        {
	            beginLoad = true;
	            //NOTE: if currentPVPState is pvp_pause, then pvp list stuff already set
	            //this double checks that the initial serverdata is pulled
	            srvr.pvpServerData.PopulatePVPList(this);
	        }
	    }

	    //the actual management of serverdata
	    if (serverDataState == sd_done)
	    {
            // The state is reset before redrawing so this block runs once per finished load; the
            // empty-list messages are chosen per tab after the redraw.
            loading.SetActive(false);
			//populate starting panel with actual data
			serverDataState = sd_idle;
			PopulateOpponentWindow();
			if(currentWindow == activeWindowList.newList)
			{
				if(srvr.pvpServerData.pvpNewPlayerData.Count < 1)
				{
					messageText.gameObject.SetActive (true);
					messageText.text = "WE COULD NOT FIND ANY OPPONENTS IN YOUR POWER RANGE. " +
						"UPGRADE YOUR CARDS TO FIND NEW ENEMIES!";
				}
			}
			else if(currentWindow == activeWindowList.recentList)
			{
				if(srvr.pvpServerData.pvpHistoryData.Count < 1)
				{
					messageText.gameObject.SetActive (true);
					messageText.text = "YOU HAVE NO PVP HISTORY";
				}
			}
			else if(currentWindow == activeWindowList.friendsList)
			{
				if(srvr.pvpServerData.pvpFriendsData.Count < 1)
				{
					messageText.gameObject.SetActive (true);
					messageText.text = "NO FRIENDS HAVE BEEN ADDED";
				}
			}
	    }
		
	    // Moving to pvp_pause before calling CreateNewPVPHistory stops the next frame from
	    // starting it again.
	    if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_newHistory)
		{
			srvr.pvpServerData.currentPVPState = srvr.pvpServerData.pvp_pause;
			srvr.pvpServerData.CreateNewPVPHistory();
		}
		else if(srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_begin)
		{
			// Entering a battle costs one blood point. The countdown starts only when that spend
			// drops the count to exactly one below max: max 5 and current 5 gives 4, which starts
			// it; current 3 gives 2, which does not.
			srvr.my_player.SubtractBP(1);
			GameObject.Find("TopBar_Canvas").GetComponent <TopBar_Canvas>().ChangeBP();

			if(srvr.my_player.bloodPoints_current == srvr.my_player.bloodPoints_max-1)
			{
				GameObject.Find("TopBar_Canvas").GetComponent <TopBar_Canvas>().TriggerBPCountDown();
			}

			// Overwriting the state keeps this branch from running again on later frames before
			// the scene changes.
			srvr.pvpServerData.currentPVPState = 4;

			Input.ResetInputAxes();
			Util.loadBattleScene(true);
		}
        else if(srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_notQualified)
        {
            // The state is overwritten first so only one confirmation panel is spawned; the panel
            // shows the server-supplied message, and its callback destroys it.
            srvr.pvpServerData.currentPVPState = 4;

            GameObject confPanel = (GameObject) Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (gameObject.transform, false);
			ConfirmationManager cm = confPanel.GetComponent<ConfirmationManager>();
			string message = srvr.pvpServerData.isQualifiedMessage;
			cm.Init( message,
				delegate 
				{
					//no
					Destroy(confPanel);
				},
				"",
				0,
				"OK"
			);


        }
		
		//Refresh the pvpList when the list is pulled down
		if(scrollBarSize < scrollBar.size)
		{
			scrollBarSize = scrollBar.size;
		}

		// While the list is stretched, the handle shrinks. A refresh fires when its size falls to
		// 80% of the recorded maximum or less (recorded 0.5 fires at 0.4 or below), and only on
		// the new tab outside the tutorial.
		if (scrollBar.size <= scrollBarSize*.8
		    && !waitForScrollerToReturn
		    && canRefresh == true
		    && !tutorialBlock
		    && currentWindow == activeWindowList.newList)
		{
			Debug.Log ("scrollBar.size=" + scrollBar.size + "  scrollBarSize=" + scrollBarSize);
			Debug.Log ("Refresh News");
			//NOTE: Don't decrement prefstolen on list refreshes
			srvr.pvpServerData.PopulatePVPList(this);
			canRefresh = false;
			loading.SetActive(true);
			waitForScrollerToReturn = true;
		}
		else
		{
			waitForScrollerToReturn = false;
		}
		
		if(createNewFriendsList == true)
		{
			createNewFriendsList = false;
			Debug.Log ("<color=#ffa500ff>Could not find friend list. Creating new list</color>");
			srvr.pvpServerData.CreateFriendsList();
		}
		
		if(foundPlayer == true)
		{
			foundPlayer = false;
			StartCoroutine(LoadFoundUser());
		}
		
		if(noFoundPlayer == true)
		{
			noFoundPlayer = false;
			// Registering CloseAlertMessage lets the device back button close the alert;
			// CloseAlertMessage then restores normal back behaviour.
			Util.AddCloseDialogToBackButton(CloseAlertMessage);
			alertMessage.SetActive(true);
			alertMessage.GetComponentInChildren<Text>().text = "Unable to find a player with that name";
			
			loading.SetActive(false);
		}
	}

	//This function is separated from the backbutton in case DB repopulation is necessary to redraw UI.
	public void Battle_PVP_OnPress()
	{
		Debug.Log ("<color=#ffa500ff>NEW Selected</color>");
		if(sounds)sounds.PlayButtonSound();

		currentWindow = activeWindowList.newList;
		messageText.gameObject.SetActive(false);
		
		// Cached data is redrawn directly; canRefresh stays off until SetupNewPlayersList re-arms
		// it through waitForItemsToAdd. Otherwise drawing waits on the loader that is given this
		// component.
		if(pvpLoaded == true)
		{
			canRefresh = false;
			PopulateOpponentWindow();
		}
		else
		{
			loading.SetActive(true);
			srvr.pvpServerData.PopulatePVPList(this);
		}
	}
	
	public void Battle_Recent_OnPress()
	{
		Debug.Log ("<color=#ffa500ff>RECENT Selected</color>");
		if(sounds)sounds.PlayButtonSound();
		currentWindow = activeWindowList.recentList;
		messageText.gameObject.SetActive(false);
		if(tutorialBlock != true)
		{
			//if player has not visited pvp history, setup server data to run his query
			if(Values.pvp_historyRefresh == true || recentLoaded == false)
			{
				LoadRecentServerData();
			}
			else
			{
				//NOTE: if player has visited history tab, then history data was already loaded by PvpServerData script, so
				//		just re-populate the ui and dont make a new DB call
				messageText.gameObject.SetActive(false);
				PopulateOpponentWindow();
			}
		}
		else
		{
			// During the tutorial no server call is made; the scripted attacker fills the tab
			// instead.
			FakeAttackerInit();
		}
	}
	
	/// <summary>
	/// The callback moves the state to sd_done, and Update then hides the spinner and redraws the
	/// recent tab.
	/// </summary>
	private void LoadRecentServerData()
	{
		serverDataState = sd_loading;
		srvr.pvpServerData.PopulateRecentList(callBackRecentLoaded);
		loading.SetActive(true);
	}
	
	private void callBackRecentLoaded()
	{
		recentLoaded = true;
		serverDataState = sd_done;
	}

	public void Battle_Event_OnPress()
	{
		Debug.Log ("<color=#ffa500ff>EVENT Selected</color>");
		if(sounds)sounds.PlayButtonSound();
		
		// Only the buttons are swapped here; ShowEventList has an empty body, so the panel shows
		// just this message.
		messageText.gameObject.SetActive(true);
		messageText.text = "Daily and weekly events coming soon!";
		currentWindow = activeWindowList.eventList;
		ActiveButtonSwap();
	}
	
	public void Battle_Friends_OnPress()
	{
		Debug.Log ("<color=#ffa500ff>FRIENDS Selected</color>");
		if(sounds)sounds.PlayButtonSound();

		currentWindow = activeWindowList.friendsList;
		messageText.gameObject.SetActive(false);

		// The first visit loads from the server; later visits rebuild from the cached
		// pvpFriendsData.
		if(!friendsLoaded)
		{
			srvr.pvpServerData.PopulateFriendsList(srvr, this);
			loading.SetActive(true);
		}
		else
		{
			PopulateOpponentWindow();
		}
	}
	
	/// <summary>
	/// Button i and scroll panel i are paired by index. The active panel's GridLayoutGroup
	/// transform becomes activeScrollRect, the parent for recent and friends cards. If
	/// currentWindow matches no index, every panel is hidden and activeScrollRect keeps its old
	/// value.
	/// </summary>
	private void ActiveButtonSwap()
	{
		for(int i= 0; i < UIButtons.Count; i ++)
		{
			if(i == (int)currentWindow)
			{
				UIButtons[i].interactable = false;
				UIButtons[i].image.overrideSprite = activeButtonImage;
				UIButtons[i].GetComponentInChildren<Text>().color = Values.color_Fail;
				scrollPanelList[i].SetActive(true);
				activeScrollRect = scrollPanelList[i].GetComponentInChildren<GridLayoutGroup>().gameObject.GetComponent <RectTransform>();
			}
			else
			{
				UIButtons[i].interactable = true;
				UIButtons[i].image.overrideSprite = inactiveButtonImage;
				UIButtons[i].GetComponentInChildren<Text>().color = Values.color_Inactive;
				scrollPanelList[i].SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Refreshes top to bottom instead in of moving panel
	/// </summary>
	private void PopulateOpponentWindow()
	{
		ActiveButtonSwap();
		
		switch(currentWindow)
		{
		case activeWindowList.newList:
			// The label reads SHOW STRONGER when the default list is showing, so that list is
			// rebuilt. Otherwise the stronger panel stays unless it has no data, in which case the
			// view falls back to the default panel. The strongerList value has no case and redraws
			// nothing.
			if(showOpponentText.text == showStrongerText)
			{
				SetupNewPlayersList();
			}
			else
			{
				if(srvr.pvpServerData.pvpStrongerPlayerData.Count <= 0)
				{
					PVPShowDefaultOpponent();
				}
			}

			break;
		case activeWindowList.recentList:
			ShowRecentPlayersList();
			break;
		case activeWindowList.eventList:
			ShowEventList();
			break;
		case activeWindowList.friendsList:
			SetupFriendsList();
			break;
		}
	}

	private void SetupFriendsList()
	{
		// Stopping by name first means only one rebuild runs; an older one paused in its wait loop
		// would otherwise keep adding cards.
		StopCoroutine ("SetupFriendsListHelper");
		StartCoroutine("SetupFriendsListHelper");
	}

	private IEnumerator SetupFriendsListHelper()
	{
		PVP_cardUI [] temp;
		
		temp = activeScrollRect.GetComponentsInChildren<PVP_cardUI>();
		foreach (PVP_cardUI c in temp)
		{
			Destroy(c.gameObject);
		}

		// Player ids already carded; the first occurrence of a friend wins and later duplicates
		// are skipped.
		List<string> playersInList = new List<string>();

		GameObject newCard;
		PVP_cardUI card_ui;
		Button cardButton;
		foreach(CardData c in srvr.pvpServerData.pvpFriendsData)
		{
			//in rare cases we need to wait for the async callbacks to finish running so we can get all the user metadata
			while(!c.doneUpdatingFriendContent)
			{
				// Friends are processed in list order, so a slow friend delays every card after
				// it.
				yield return new WaitForSeconds(.1f);
			}

			//remove dups from list
			if(playersInList.Contains(c.playerObjectId))
			{
				//don't create a new object
				continue;
			}

			// Because this check comes after the duplicate check and before the Add, empty ids
			// never enter playersInList.
			if(string.IsNullOrEmpty(c.playerObjectId))
			{
				//don't add profiles with not meta data, this means this is not a grimm user, but instead a facebook user
				//that hasn't logged in and shouldnt belong in our friends system (yet).
				Debug.Log("Not adding player because his meta data is empty (probably a facebook user? " + c.facebookId + ")");
				continue;
				
			}

			playersInList.Add(c.playerObjectId);
			// Friend cards use the same prefab as new opponents; the button transition is switched
			// off and clicks go to the card's own OnClick.
			newCard = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object")) as GameObject;
			newCard.transform.SetParent (activeScrollRect.transform, false);
			card_ui = newCard.GetComponent<PVP_cardUI>();
			cardButton = newCard.GetComponentInChildren<Button>();
			cardButton.transition = Selectable.Transition.None;
			cardButton.onClick.AddListener(card_ui.OnClick);
			card_ui.AssignCardData(c, yesNoButton, rematchPanel);
		}
	}
	
	private void ShowEventList()
	{

	}

	private void ShowRecentPlayersList()
	{
		Recent_cardUI [] temp;
		List <PVPHistoryData> tempList = new List<PVPHistoryData>();
		
		temp = activeScrollRect.GetComponentsInChildren<Recent_cardUI>();
		foreach (Recent_cardUI c in temp)
		{
			Destroy(c.gameObject);
		}
		
		tempList = srvr.pvpServerData.pvpHistoryData;
		
		foreach (PVPHistoryData hd in tempList)
		{
			//Don't add the tutorial fake attacker arthur
			if(hd.targetObjectId != Values.tutorialPlayerID && hd.targetObjectId != Values.vIvesPlayerID)
			{
				GameObject obj = (GameObject) Instantiate (PVPRecentObject);
				obj.transform.SetParent (activeScrollRect.transform, false);
				bool isStolen = false;
				if(!tutorialBlock)
				{
					// isStolen becomes true when any entry shares this entry's targetObjectId, or
					// has an attackerPlayerCardId equal to this entry's attackerObjectId, and also
					// has playerIsAttacker set. Since hd is itself in the list, an entry with
					// playerIsAttacker set always marks itself.
					for(int i=0; i < tempList.Count; i++)
					{
						//check to see if attacker has been stolen
						if(hd.targetObjectId == tempList[i].targetObjectId || hd.attackerObjectId == tempList[i].attackerPlayerCardId)
						{
							if(tempList[i].playerIsAttacker == true)
							{
								isStolen = true;
							}
						}
						else
						{
							continue;
						}
					}
				}
				obj.GetComponent<Recent_cardUI>().AssignCardData (hd, rematchPanel, isStolen);
				// In the tutorial, tapping a history card also advances to step 2.
				if(tutorialBlock)
				{
					obj.GetComponentInChildren<Button>().onClick.AddListener (delegate { TutorialSteps(2); });
				}
			}
		}
		isRecentPanelFilled = true;
	}
	
	/// <summary>
	/// Unlike the other tabs, cards go into defaultPlayerPanel, which is the new tab's scroll
	/// content while the default view is showing, in the order of pvpNewPlayerData.
	/// </summary>
	private void SetupNewPlayersList()
	{
		PVP_cardUI [] temp;

		//Destroy the default player panel before populating the stronger panel
		temp = defaultPlayerPanel.GetComponentsInChildren<PVP_cardUI>();
		foreach (PVP_cardUI c in temp)
		{
			Destroy(c.gameObject);
		}

		GameObject newCard;
		PVP_cardUI card_ui;
		Button cardButton;
		for(int i = 0; i < srvr.pvpServerData.pvpNewPlayerData.Count; i++)
		{
			CardData c = srvr.pvpServerData.pvpNewPlayerData[i];
			newCard = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object")) as GameObject;
			newCard.transform.SetParent (defaultPlayerPanel.transform, false);
			card_ui = newCard.GetComponent<PVP_cardUI>();
			cardButton = newCard.GetComponentInChildren<Button>();
			cardButton.transition = Selectable.Transition.None;
			cardButton.onClick.AddListener(card_ui.OnClick);
			card_ui.AssignCardData(c, yesNoButton, rematchPanel);
		}

		if(srvr.pvpServerData.pvpNewPlayerData.Count < 1)
		{
			messageText.gameObject.SetActive (true);
			messageText.text = "WE COUlD NOT FIND ANY OPPONENTS IN YOUR POWER RANGE. " +
				"UPGRADE YOUR CARDS TO FIND NEW ENEMIES!";
		}
		else
		{
            messageText.gameObject.SetActive(false);
		}

        // Refresh is re-armed only after the new cards have had time to lay out.
        StartCoroutine(waitForItemsToAdd());
	}

    /// <summary>
    /// After a one-second wait the current handle size becomes the new baseline, so the freshly
    /// filled list is not mistaken for a pull.
    /// </summary>
    private IEnumerator waitForItemsToAdd() {

        yield return new WaitForSeconds(1f);
        scrollBarSize = scrollBar.size;
        canRefresh = true;

    }
	
	public void OnButtonSearch(Text _name)
	{
		// Empty input is ignored. The field is cleared once the request is sent, and the result
		// returns through the foundPlayer or noFoundPlayer flags that Update polls.
		if(_name.text != string.Empty)
		{
			loading.SetActive(true);
			srvr.pvpServerData.SearchForPlayerByName(_name.text);
			_name.text = string.Empty;
			
			Debug.Log ("OnButtonSearch");
		}
	}
	
	private IEnumerator LoadFoundUser()
	{
		// The delegate reads pvpSearchResult when the rematch button is tapped, not when it is
		// created.
		UnityEngine.Events.UnityAction newAction = delegate { srvr.pvpServerData.ValidatePVPBattle(srvr.pvpServerData.pvpSearchResult.playerObjectId, 
		                                                                                           srvr.pvpServerData.pvpSearchResult.name, 
											                                                       srvr.pvpServerData.pvpSearchResult.cardDataObjectId); };

		CardMeta cm = srvr.cardsMetaList[srvr.pvpServerData.pvpSearchResult.cardMetaId];
		cm.loadImageToSprite(null, rematchCardImage);

		// The half-second wait gives the card image load time to start before the spinner is
		// hidden.
		yield return new WaitForSeconds(.5f);
		loading.SetActive(false);
		
		//From their cardMetaId, find the cardMeta and grab the symbolType.
		int symbolType = srvr.cardsMetaList[srvr.pvpServerData.pvpSearchResult.cardMetaId].symbolType;
		// symbolType is treated as 1-based: symbolType 1 loads symbolNames[0], and 0 would index
		// -1 and throw.
		var loadedImage = Resources.Load<Sprite>("Sprites/Match3Symbols/i_"+Values.symbolNames[symbolType-1]);
		rematchSymbolImage.overrideSprite = loadedImage;
		rematchPanel.CreateNewMatchPanel(srvr.pvpServerData.pvpSearchResult, newAction, rematchCardImage, rematchSymbolImage);
	}

	/// <summary>
	/// Step 0 comes from Start, step 2 from a history card tap and step 1 from FakeAttackerInit;
	/// step 0 reaches step 1 itself through Battle_Recent_OnPress. Step 3 hides every arrow.
	/// </summary>
	public void TutorialSteps(int _step)
	{
		switch(_step)
		{
		case 0:
			tutorialPanel.SetActive (true);
			tutorialBlock = true;
			backButton.SetActive (false);
			tutorialArrow[0].SetActive (true);
			searchButton.SetActive (false);
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().blocker.SetActive(true);
			// The recent button is enabled so the tab can open, but FakeAttackerInit then disables
			// all tab buttons.
			UIButtons[1].interactable = true;
			Battle_Recent_OnPress();

			//NOTE: put an earlier max to bypass the notification
			if(srvr.my_player.bloodPoints_current < srvr.my_player.bloodPoints_max)
			{
				srvr.my_player.AddBP(1);
				GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeBP();
			}
			break;
		case 1:
			tutorialArrow[1].SetActive(true);
			tutorialArrow[0].SetActive(false);
			tutorial[0].gameObject.SetActive(false);
			string newMessge = "Select REMATCH to get revenge on your attacker";
			tutorial[1].init(newMessge, null);
			break;
		case 2:
			tutorialArrow[2].SetActive(true);
			tutorialArrow[1].SetActive(false);
			tutorial[1].close();
			break;
		case 3:
			foreach(GameObject thisPanel in tutorialArrow)
			{
				thisPanel.SetActive(false);
			}
			break;
		}
	}

	/// <summary>
	/// FakeAttacker is called before the redraw so PopulateOpponentWindow sees whatever it adds.
	/// Disabling every tab button keeps the player on the recent tab.
	/// </summary>
	private void FakeAttackerInit()
	{
		TutorialSteps(1);
		messageText.gameObject.SetActive(false);
		srvr.FakeAttacker();
		PopulateOpponentWindow();
		
		foreach (Button temp in UIButtons)
		{
			temp.interactable = false;
		}
	}
	
	public void CloseAlertMessage()
	{
		alertMessage.SetActive(false);
		Util.ResetPhysicalBackButton();
	}
	
	/// <summary>
	/// Shows the confirmation popup with the added player's name inserted.
	/// </summary>
	public void AddFriendWindow(string name)
	{
		friendAddPanel.SetActive(true);
		friendAddText.text = "YOU HAVE ADDED " + name + " TO YOUR FRIEND LIST";
	}
	
	public void PlayButtonSound()
	{
		if(sounds)sounds.PlayButtonSound();
	}
	
	#region Facebook
	public void OnFacebookInviteButtonTapped() 
	{
		// Invites are sent only for accounts already linked to Facebook; otherwise a popup offers
		// to link first, and its confirm button runs LogInFacebook.
		if(ServerData.Instance.my_player.fb_loggedIn)
		{
			FB.AppRequest("Join me in the fight against Wesen." , null, null,null, 100, string.Empty, "Play Grimm: Cards Of Fate with me!", FriendInviteCallback);
		}
		else
		{
			//Show confirmation message as a popup
			GameObject confPanel = (GameObject) Instantiate (Resources.Load<GameObject> ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (gameObject.transform, false);
			ConfirmationManager cm = confPanel.GetComponent<ConfirmationManager>();
			cm.facebookShareAvatar = true;
			cm.Init( "Would you like to connect this account with facebook?",
				delegate 
				{
					//yes
					LogInFacebook(confPanel);
					
				},
				"",
				0,
				"CONNECT"
				);
		}
	}

	/// <summary>
	/// Success needs a JSON dictionary whose "to" list is non-empty; each recipient id is saved as
	/// an invite. A null result, a body that does not parse to a dictionary, a missing key or an
	/// empty list all show the failure message.
	/// </summary>
	private void FriendInviteCallback(FBResult result) 
	{
		bool foundFriend = true;
		Debug.Log ("appRequestCallback");
		
		if(result != null)
		{

			Dictionary<string, object> resultDic = Json.Deserialize(result.Text) as Dictionary<string, object>;
			List<object> friends;
			if (resultDic != null && resultDic.ContainsKey ("to")) 
			{
				friends = (List<object>)resultDic ["to"];
			}
			else
			{
				friends = new List<object>();
				foundFriend = false;
			}

			if(friends.Count <= 0)
			{
				foundFriend = false;
			}

			if(foundFriend)
			{
				foreach (var user in friends) 
				{
					ServerData.Instance.my_player.SaveToFacebookInvites(user.ToString());
				}
			}
		}
		else
		{
			foundFriend = false;
		}

		string localMessage = string.Empty;
		if(foundFriend)
		{
			localMessage = "Request Sent. You will receive 100 gold if your invited friend installs the game and connects to Facebook";
		}
		else
		{
			localMessage = "Request Failed.Try again";
		}
		
		topBar.InitMessage(localMessage, false);
	}


	/// <summary>
	/// Starts the Facebook connection, removes the popup that offered it and restores the back
	/// button.
	/// </summary>
	private void LogInFacebook(GameObject gO)
	{
		ServerData.Instance.FB_connect.init();
		Destroy (gO);
		Util.ResetPhysicalBackButton();
	}

	#region Stronger Opponent Stuff
	public void PVPShowStrongerOpponent()
	{
		//get strong opponents if it is not loaded
		if (strongerLoaded) 
		{
			showOpponentText.text = showWeakerText;
			defaultPlayerPanel.SetActive (false);
			strongerPlayerPanel.SetActive (true);

			scrollPanelList[0].GetComponent<ScrollRect>().content = strongerPlayerPanel.GetComponent <RectTransform>();
			if(srvr.pvpServerData.pvpStrongerPlayerData.Count <= 0)
			{
				messageText.text = "No opponents found!";
				messageText.gameObject.SetActive(true);
			}
		}
		else 
		{
			loading.SetActive(true);
			StartCoroutine(GetStrongerOpponents ());
		}
	}

	/// <summary>
	/// The label flips at once, and the loop polls every frame until the loader sets
	/// strongerLoaded. Cards are created only on this first load; later visits reuse them.
	/// </summary>
	private IEnumerator GetStrongerOpponents()
	{
		showOpponentText.text = showWeakerText;
		srvr.pvpServerData.PopulatePVPList (this, true);

		while (!strongerLoaded) 
		{
			yield return null;
		}

		//Populate strongerpanel
		if (srvr.pvpServerData.pvpStrongerPlayerData.Count > 0)
		{
			foreach (CardData c in srvr.pvpServerData.pvpStrongerPlayerData)	
			{
				GameObject newCard = Instantiate (Resources.Load<GameObject> ("Prefabs/PVPMain/NewPlayer_Object")) as GameObject;
				newCard.transform.SetParent (strongerPlayerPanel.transform, false);
				PVP_cardUI card_ui = newCard.GetComponent<PVP_cardUI> ();
				// The card's own cardButton field is used and checked for null, unlike the other
				// builders, which search children.
				Button cardButton = card_ui.cardButton;
				if(cardButton != null)
				{
					cardButton.transition = Selectable.Transition.None;
					cardButton.onClick.AddListener (card_ui.OnClick);
				}
				card_ui.AssignCardData (c, yesNoButton, rematchPanel);
			}
		}
		else
		{
			messageText.text = "No opponents found!";
			messageText.gameObject.SetActive(true);
		}
		//Enable and Disable panels
		defaultPlayerPanel.SetActive (false);
		strongerPlayerPanel.SetActive (true);
		// With strongerList active, the pull-refresh check in Update and the redraw switch both
		// leave this panel alone.
		currentWindow = activeWindowList.strongerList;
		scrollPanelList [0].GetComponent<ScrollRect> ().content = strongerPlayerPanel.GetComponent <RectTransform> ();
		loading.SetActive (false);
	}

	/// <summary>
	/// Restores the label, panels and scroll content; the cards already in defaultPlayerPanel are
	/// reused, not rebuilt.
	/// </summary>
	public void PVPShowDefaultOpponent()
	{
		messageText.gameObject.SetActive(false);

		currentWindow = activeWindowList.newList;

		showOpponentText.text = showStrongerText;

		defaultPlayerPanel.SetActive (true);
		strongerPlayerPanel.SetActive (false);

		scrollPanelList[0].GetComponent<ScrollRect>().content = defaultPlayerPanel.GetComponent<RectTransform>();
	}

	//This could just call populate opponent window, but creates so much lag because we always need to redownload her players
	public void OnShowOpponentButtonPressed()
	{
		// Toggling disables pull refresh; only a later SetupNewPlayersList run re-enables it.
		canRefresh = false;
        //NOTE: When user toggles between strong and default opponent windows, do NOT disable the scroller
        //      because it a waste of DB calls of the list has already been downloaded

		if (showOpponentText.text == showStrongerText) 
		{
			PVPShowStrongerOpponent ();
		}
		else
		{
			PVPShowDefaultOpponent ();
		}
	}


	#endregion
    #endregion
}
