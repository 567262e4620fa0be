/*
 * Builds the episode selection screen for one season and lets the player switch seasons. Episode,
 * season reward, coming-soon and season reset buttons are placed in a zigzag across the top and
 * bottom panels, with line prefabs in the middle panel joining them. Start reads the tutorial and
 * event state, and Update waits for the server. While runOnce is false, Update sizes the layout
 * from the screen aspect ratio and calls GenerateButtons; after that it handles taps on the season
 * arrows. resetEpisodes tears the panels down and clears runOnce, so the next Update rebuilds them
 * for srvr.my_player.seasonIdx. Each dialog disables every button in episodes, and
 * waitThenActivateStart enables them again one second after the dialog callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class GenerateEpisodes : MonoBehaviour {
	//buttonPrefabs
	public GameObject episodeButton;
	public GameObject seasonReset;
	
	//prefabs
	public Image lineImage;
	public Image lockImage;
	public Image arrowImage;
	
	public arrowBounce arrow;
	public int season;
	
	public GameObject forwardLine;
	public GameObject backwardLine;
	
	//link to panel children
	public GameObject topPanel;
	public GameObject botPanel;
	public GameObject midPanel;
	public HorizontalLayoutGroup midPanelLayOut;
	
	/// <summary>
	/// Layout values are tuned for a 1.33 aspect ratio and scaled from it in Update: at 16:9 (r ≈
	/// 1.78), width = 230 - 4.5*6.67 ≈ 200 and spacing = -35 - 4.5*3.3 ≈ -49.9.
	/// </summary>
	private float baseRatio = 1.33f;
	private float baseWidth = 230f;
	private float baseSpacing = -35f;
	private float width;
	private float spacing;

	public RectTransform scrollPanelTrans;
	/// <summary>
	/// Lock index from srvr.getLockEpisodeIdx for the shown season; episodes above it get a lock
	/// image, and the reset dialog picks its message by comparing it with the episode count.
	/// </summary>
	private int episodeLockIdx;
	/// <summary>
	/// False means the buttons are built on the next Update after server init; resetEpisodes sets
	/// it back to false to force a rebuild.
	/// </summary>
	private bool runOnce;
	private ServerData srvr;
	public ScrollRect scrollRect;
	public GameObject topBarMask;
	public GameObject canvasMask;
	public GenericMsgScr tutorialMsgScr;
	public BoxCollider2D backBtn;
	public BoxCollider2D nextQuestBtn;
	/// <summary>
	/// Equal to tutorial2Modes.tut_onProgress turns the tutorial flow on even when questTutDone is
	/// true.
	/// </summary>
	private int tutorial2Mode;
	private bool debugMode;
	string tutorialMsg = "Something strange is going on in Portland. Tap on the first episode to find out";
	string tutorialMsg2 = "Welcome back to the quest mode. let's play another quest game. tap on the first episode";
	/// <summary>
	/// Positive only in tutorial mode, where Update keeps placing the hint arrow next to the first
	/// top-panel button.
	/// </summary>
	private float timer;
	private RaycastHit hit;
	public arrowBounce seasonArrowLeft;
	public arrowBounce seasonArrowRight;
	public Text seasonText;
	/// <summary>
	/// Seconds between accelerometer samples that set the background's target position.
	/// </summary>
	private float frequency = 0.2f;
	/// <summary>
	/// Every button made by GenerateButtons, in creation order, including reward and reset buttons;
	/// setCollidersState walks this list, so resetEpisodes clears it whenever the panels are
	/// destroyed.
	/// </summary>
	public List<GameObject> episodes = new List<GameObject>();
	public EventQuests eventQuests;
	public RectTransform backgroundImg;
	public GenericMsgScr twoBtnDialog;
	private Vector3 pos;
	private float bgTimer;
	private Vector3 newPos;

	void Start(){
		
		//initlize Server data
		srvr = ServerData.Instance;
		//initilize tutorial2Mode from playprefs, in tutorial2Mode players struggling with tutorial get sent directly to first episode
		tutorial2Mode = PlayerPrefs.GetInt ("tutorial2Mode", tutorial2Mode);
		//init hit to zero
		hit = new RaycastHit();
		//intilize and check if event button exist 
		eventQuests.init (eventQuestBtnCallback);
				
		if ((Values.music == null) && (Util.backButtonLastScene == Values.scenes[Values.scn_homeScreen]))	
			debugMode = true;

		if(GameObject.Find("musicObj") != null)
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		
		// The tutorial always runs on season 1 with chat disabled; the arrow stays hidden until
		// Update places it, and the timer value starts that tracking.
		if(isEnabledTutorial()) {
			srvr.my_player.seasonIdx = 1;
			
			ChatButton chatBtn = FindObjectOfType(typeof(ChatButton)) as ChatButton;
			if(chatBtn){
				chatBtn.GetComponent<Button>().interactable = false;
			}
			
			if(ServerData.Instance.my_player.pvpTutFirst){
				Dictionary<string,object> param = new Dictionary<string,object>();
				param.Add("Stage", "Match3 Tutorial");
				Util.LogEvents(Values.al_tutorialEvent, param);
			}
			arrow.gameObject.SetActive(false);
			timer = 0.3f;
		}
	}
	
	void Update(){
		
		// Everything below reads ServerData, so the frame is skipped until server init completes.
		if(!Values.serverInitComplete())
			return;
		if (Input.GetKeyDown(KeyCode.Space))
			Debug.Log (backgroundImg.transform.position);
		if(srvr.my_player.checkResetSeasonResults){
			srvr.my_player.checkResetSeasonResults = false;
			srvr.my_player.processResetSeasonResults();
		}
		//background image move according to the gyroscope
		bgTimer += Time.deltaTime;
		// The frame that takes a sample only sets newPos (accelerometer x and y, z fixed at 90);
		// on the frames in between, the background moves toward it at one unit per second.
		if (bgTimer >= frequency) {
			newPos = new Vector3(Input.acceleration.x, Input.acceleration.y, 90f);
			bgTimer = 0;
		}
		else {
			backgroundImg.transform.position = Vector3.MoveTowards(backgroundImg.transform.position, newPos, Time.deltaTime);
		}
		//initial tutorial behaivour control
		if(timer > 0 && topPanel.transform.childCount > 0) {
			if(pos != topPanel.transform.GetChild(0).transform.position) {
				arrow.gameObject.SetActive(true);
				pos = topPanel.transform.GetChild(0).transform.position;
				pos.y -= 0.75f;
				pos.x += 1.5f;
				arrow.setPositon(pos);
			}else{
				Debug.Log ("done");
				timer = 0;
			}
		}
		if(!runOnce){
			RectTransform t = GetComponent<RectTransform>();
					
			// Resets the panel offsets before GenerateButtons calls ScalePanel, which widens
			// offsetMax.x for the number of slots.
			t.offsetMin = new Vector2(0.5f,0);
			t.offsetMax = new Vector2(-341.5f,0);
			
			float r = (float)Screen.width/Screen.height;
			
			width = baseWidth-(r-baseRatio)/0.1f*6.67f;
			spacing =  baseSpacing-(r-baseRatio)/0.1f*3.3f;
			midPanelLayOut.spacing = spacing;
			
			episodeLockIdx = srvr.getLockEpisodeIdx(srvr.my_player.seasonIdx);
			
			// The +1 slot becomes the season reset button; GenerateButtons relies on amount - 1
			// being the real episode count.
			GenerateButtons(srvr.seasonsDict[srvr.my_player.seasonIdx].myEpisodes.Count+1);

			eventQuests.checkShowButton();
			seasonArrowInit();
			
			if(isEnabledTutorial()) {
				seasonArrowLeft.gameObject.SetActive(false);
				seasonArrowRight.gameObject.SetActive(false);
			}
				
			// Sets the starting scroll position from the screen width and the panel's pivot and
			// width.
			scrollPanelTrans.localPosition = new Vector3((Screen.width*2.5f)+scrollPanelTrans.pivot.x*scrollPanelTrans.rect.width,
			                                             scrollPanelTrans.localPosition.y,
			                                             scrollPanelTrans.localPosition.z)/2;
			
			
			runOnce = true;
		}else if(Util.handleTouch() && Util.checkForHit(out hit, 20)) {
			arrowBounce a = hit.transform.GetComponent<arrowBounce>();
			if(a != null)
			{
				if(GameObject.Find("soundObj") != null)
					GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
				
				if(a.transform.localPosition.x < 0) {
					//arrow left
					if(srvr.my_player.seasonIdx > 1-srvr.eventSeasonCountOffset+Values.seasonExpiredOffset) {
						srvr.my_player.seasonIdx--;
						resetEpisodes();
					}
				}else{
					//arrow right
					if(srvr.my_player.seasonIdx < srvr.seasonsDict.Count-srvr.eventSeasonCountOffset) {
						srvr.my_player.seasonIdx++;
						resetEpisodes();
					}
				}
			}
		}
	}

	void eventQuestBtnCallback() {
		// Setting seasonIdx to 0 makes the next rebuild show the event season.
		srvr.my_player.seasonIdx = 0; // when opening ChallengeEvent in quest, pick first index (event is always generated in the first index)
		resetEpisodes();
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, so the old children are gone before the next
	/// Update regenerates the buttons once runOnce is false.
	/// </summary>
	void resetEpisodes() {
		
		foreach (Transform child in topPanel.transform) {
			Destroy(child.gameObject);
		}
		foreach (Transform child in midPanel.transform) {
			Destroy(child.gameObject);
		}
		foreach (Transform child in botPanel.transform) {
			Destroy(child.gameObject);
		}

		eventQuests.checkShowButton();

		episodes.Clear();

		seasonArrowInit();
		
		Resources.UnloadUnusedAssets();
		GC.Collect();

		runOnce = false;
	}
	
	void seasonArrowInit() {
		// The season label comes from the first sublocation of the first location of the first
		// episode; an empty list or a missing season key throws here.
		SeasonMeta season = srvr.seasonsDict[srvr.my_player.seasonIdx];
		
		seasonText.text = season.myEpisodes[0].locationsList[0].subLocations[0].season_label;
		
		// Left arrow is shown while seasonIdx > 1 - eventSeasonCountOffset + seasonExpiredOffset;
		// right arrow while seasonIdx < seasonsDict.Count - eventSeasonCountOffset.
		if(srvr.my_player.seasonIdx > 1-srvr.eventSeasonCountOffset+Values.seasonExpiredOffset) {
			seasonArrowLeft.gameObject.SetActive(true);
		}else{
			seasonArrowLeft.gameObject.SetActive(false);	
		}
		
		if(srvr.my_player.seasonIdx < srvr.seasonsDict.Count-srvr.eventSeasonCountOffset) {
			seasonArrowRight.gameObject.SetActive(true);
		}else{
			seasonArrowRight.gameObject.SetActive(false);
		}

		seasonArrowLeft.resetPos ();
		seasonArrowRight.resetPos ();
	}
	
	bool isEnabledTutorial() {
		return (srvr.my_player.questTutDone == false || tutorial2Mode == (int)tutorial2Modes.tut_onProgress);
	}
	
	/// <summary>
	/// seasonRewardOffset 1 is the mid-season reward and 2 the end-of-season reward; the claimed
	/// count is read at seasonIdx - 1 only when the list is that long.
	/// </summary>
	public void showMessageTrophyInfo(int seasonRewardOffset) {
		string msg = "Receive special rewards when you complete episodes for this season.";
		string season_claimed = string.Empty;

		if(seasonRewardOffset == 1 && srvr.my_player.seasonMiddleRewardClmd.Count > srvr.my_player.seasonIdx-1) {
			season_claimed = Environment.NewLine + "You have received "+srvr.my_player.seasonMiddleRewardClmd[srvr.my_player.seasonIdx-1]+"/3 Mid Season Rewards";
		}else if(seasonRewardOffset == 2 && srvr.my_player.seasonRewardClaimed.Count > srvr.my_player.seasonIdx-1) {
			season_claimed = Environment.NewLine + "You have received "+srvr.my_player.seasonRewardClaimed[srvr.my_player.seasonIdx-1]+"/3 Season Rewards";
		}
		
		tutorialMsgScr.gameObject.transform.position = Vector3.zero;
		tutorialMsgScr.init(msg+season_claimed,string.Empty,waitThenActivateStart);
		setCollidersState(false);
	}
	
	public void showMessageComingSoon() {
		string msg = "This episode is coming soon."+Environment.NewLine+"Please check back later.";
		tutorialMsgScr.gameObject.transform.position = Vector3.zero;
		tutorialMsgScr.init(msg,string.Empty,waitThenActivateStart);
		setCollidersState(false);
	}
	
	/// <summary>
	/// Trace for season 2 with 5 episodes, no coming-soon slots, and a midSeasonRewardPosIdx of 3.
	/// The call passes 6, so phaseSepVal is 5, amount becomes 8 and resetIdx is 5. Slots i = 0..2
	/// are episodes 0..2, and i = 3 is the mid reward. Slots i = 4..5 are episodes 3..4, i = 6
	/// (amount - 2) is the season reward, and i = 7 gives idx 5, the reset button.
	/// </summary>
	public void GenerateButtons(int amount){

		int seasonRewardOffset = 0;
		int phaseSepVal = amount - 1;
		if(srvr.my_player.seasonIdx > 0)// season past
			amount += 2; // space for season rewards
		SeasonMeta season = srvr.seasonsDict[srvr.my_player.seasonIdx];

		// check for coming soon subloc
		int comingSoonSlots = season.myEpisodes[0].locationsList[0].subLocations[0].numComingSoonSlots;
		
		amount += comingSoonSlots;
		ScalePanel(amount);
		
		int idx = 0;
		bool isSeasonReward = false;

		// The reset slot comes after every episode and every coming-soon slot.
		int resetIdx = season.myEpisodes.Count + comingSoonSlots;
		
		for(int i = 0; i < amount; i++) {
			
			string rscPath = null;
			GameObject newButton;

			isSeasonReward = false;

			newButton = (GameObject)Instantiate (episodeButton);
			
			if(srvr.my_player.seasonIdx > 0){
				// check for season reward
				if(i == season.myEpisodes[0].locationsList[0].subLocations[0].midSeasonRewardPosIdx || i == amount-2){
					seasonRewardOffset++;// added +1 for midseason +2 for season 
					isSeasonReward = true;
					Transform info = newButton.transform.FindChild("Info");
					string text = "/3 Rewards";
					if(info != null) {
						info.gameObject.SetActive(true);
						if(seasonRewardOffset == 1 && srvr.my_player.seasonMiddleRewardClmd.Count > srvr.my_player.seasonIdx-1){
							text = srvr.my_player.seasonMiddleRewardClmd[srvr.my_player.seasonIdx-1]+"/3 Mid Season Rewards";
						}else if(seasonRewardOffset == 2 && srvr.my_player.seasonRewardClaimed.Count > srvr.my_player.seasonIdx-1){
							text = srvr.my_player.seasonRewardClaimed[srvr.my_player.seasonIdx-1]+"/3 Season Rewards";
						}else{
							text = 0+text;
						}
						info.GetComponent<Text>().text = text;
					}
				}
			}
			
			// real idx that represents the episodes
			idx = i - seasonRewardOffset;
			// check what kind of image components it should load
			Sprite loadedSprite = null;
			if(idx == resetIdx) {
				//load local rsc
				newButton = (GameObject)Instantiate (seasonReset);
				rscPath = "Sprites/EpisodeMenu/resetEpisode";
				loadedSprite = Resources.Load<UnityEngine.Sprite>(rscPath);
				
				//add season reset cost
				newButton.GetComponentInChildren<Text>().text = string.Empty+srvr.my_player.getSeasonResetCost(srvr.my_player.seasonIdx);
			}else if(isSeasonReward) {
				//load local rsc for season rewards
				newButton.name = "Season Reward";
				rscPath = "Sprites/EpisodeMenu/trophy";
				loadedSprite = Resources.Load<UnityEngine.Sprite>(rscPath);
			}else {
				newButton.name = "Episode "+idx;
				rscPath = "Sprites/EpisodeMenu/episode"+(idx+1);
				// Local episode sprites are used only in season 1; every other slot without a
				// local sprite falls back to a URL.
				if(srvr.my_player.seasonIdx == 1)
					loadedSprite = Resources.Load<UnityEngine.Sprite>(rscPath);
			}
			
			if(loadedSprite == null) {
				
				Uri imgURL = null;
				if(idx < season.myEpisodes.Count) {
					imgURL = season.myEpisodes[idx].locationsList[0].subLocations[0].episodeImgURL;
				}else if(idx >= phaseSepVal) {
					//coming soon slots get this image
					imgURL = Values.comingSoonImgURL;
				}
				
				if(imgURL != null)
					srvr.loadImageToObj(true, null, newButton.GetComponent<Image>(), imgURL);
			}else{
				newButton.GetComponent<Image>().sprite = loadedSprite;
			}
			
			EpisodeValue seasonEv = newButton.GetComponent<EpisodeValue>();
			
			// Non-episode slots keep DateTime.MinValue, so no time remains and the timer's parent
			// is hidden; the reset button's timer is left unchanged.
			DateTime endTime = DateTime.MinValue;
			
			if(idx < season.myEpisodes.Count) {
				endTime = season.myEpisodes[idx].locationsList[0].subLocations[0].episodeUnlockDate;
				seasonEv.setEpisodeTimerText(endTime);
			}else if(idx != resetIdx) {
				seasonEv.setEpisodeTimerText(DateTime.MinValue);
			}
			
			// value is declared inside the loop, so each listener captures its own copy; idx is
			// declared outside the loop and would be shared by every closure.
			int value = seasonEv.episodeValue = idx;
			if(isSeasonReward) {
				value = seasonRewardOffset;
				seasonEv.episodeValue = seasonRewardOffset;
				//add seasonreward listener where the data seasonRewardOffset element should match the idx of a seasonRewardType
				newButton.GetComponent<Button>().onClick.AddListener(() => showMessageTrophyInfo(value));
			}else if(idx == resetIdx) {
				newButton.GetComponent<Button>().onClick.AddListener(() => handleButtonSeasonReset());
			}else if(idx >= phaseSepVal) {
				newButton.GetComponent<Button>().onClick.AddListener(() => showMessageComingSoon());
			}else {
				//add event listener
				newButton.GetComponent<Button>().onClick.AddListener(() => LoadEpisode(value));
			}
			
			// Every button gets the width computed in Update, so the layout group spaces them
			// evenly.
			LayoutElement newLayOut = (LayoutElement)newButton.AddComponent("LayoutElement");
			newLayOut.minWidth = width;
			newLayOut.preferredWidth = width;
			
			newButton.transform.SetParent (transform.GetChild (0), false);

			episodes.Add ( newButton);
			
			if(!isSeasonReward){
				// && binds tighter than ||. A lock is added for any of these: a season-1 or
				// earlier episode past episodeLockIdx; any slot whose unlock date is in the
				// future; the reset slot while episodeLockIdx < resetIdx; a later-season slot past
				// the lock or below the level bar. For season 3, that level bar is
				// season2UnlockLevel + seasonUnlockLevelOffset.
				if(idx > episodeLockIdx && srvr.my_player.seasonIdx <= 1 ||
				   	Util.GetRemainingTimeInSeconds(endTime) > 0 || 
				    	( (idx == resetIdx) && (episodeLockIdx < resetIdx) ) ||
				    		( (srvr.my_player.seasonIdx > 1) &&
					    		(idx > episodeLockIdx || 
					    	srvr.my_player.level < Values.season2UnlockLevel + ((srvr.my_player.seasonIdx-2) * Values.seasonUnlockLevelOffset)
					 		) 
				    			) 
				      ) {

					GameObject lockImgGO = (GameObject)Instantiate(lockImage.gameObject);
					lockImgGO.SetActive(true);
					lockImgGO.transform.SetParent (newButton.transform, false);
				}
			}
			
			// The tutorial mask and message go with the first episode, and the back and next-quest
			// colliders stay off.
			if(isEnabledTutorial() && idx == 0) {
				// init tutorial message
				canvasMask.SetActive(true);
				topBarMask.SetActive(true);
				if(srvr.my_player.questTutDone == false) {
					tutorialMsgScr.init(tutorialMsg);
				}else{
					tutorialMsgScr.init(tutorialMsg2);
				}
				
				backBtn.enabled = false;
				nextQuestBtn.enabled = false;
			}
			
			//place it on corresponding panel
			if(i%2 == 0) {
				newButton.transform.SetParent(topPanel.transform, false);
				if(i != amount-1) {
					GameObject line = (GameObject)Instantiate (forwardLine);
					line.transform.SetParent(midPanel.transform, false);
				}
			}else{
				newButton.transform.SetParent(botPanel.transform, false);
				if(i != amount-1) {
					GameObject line = (GameObject)Instantiate (backwardLine);
					line.transform.SetParent(midPanel.transform, false);
				}
			}
		}
	}
	
	#region reset season
	void handleButtonSeasonReset() {
		twoBtnDialog.gameObject.transform.position = Vector3.zero;
		tutorialMsgScr.gameObject.transform.position = Vector3.zero;

		string msg;
		// When episodeLockIdx reaches the episode count, a yes/no dialog confirms the reset;
		// otherwise only an explanation is shown. Both paths disable the buttons.
		if(episodeLockIdx >= ServerData.Instance.seasonsDict[ServerData.Instance.my_player.seasonIdx].myEpisodes.Count) {
			msg = "Are you sure you want to reset all your progress for this season?";
			twoBtnDialog.init(msg,"Yes", "No", resetSeason, waitThenActivateStart);
		}else{
			msg = "Season Reset will allow you to replay all episodes and receive their original rewards." + Environment.NewLine + " Receive all "+ServerData.Instance.seasonsDict[ServerData.Instance.my_player.seasonIdx].myEpisodes[0].locationsList[0].subLocations[0].season_label+" rewards to unlock.";
			tutorialMsgScr.init( msg, string.Empty, waitThenActivateStart);
		}
		setCollidersState(false);
	}
	
	void resetSeason() {
		Util.showLoading();
		srvr.my_player.resetSeason(srvr.my_player.seasonIdx, onResetSeasonComplete);
	}
	
	/// <summary>
	/// Without a message the buttons are simply re-enabled. With one, success reloads the episode
	/// selection scene after the dialog, and failure re-enables the buttons.
	/// </summary>
	void onResetSeasonComplete(string response, bool success, bool showMessage) {
		Util.hideLoading();
		if(showMessage) {
			if(success) {
				tutorialMsgScr.init( response, string.Empty, resetScene);
			}else {
				tutorialMsgScr.init( response, string.Empty, waitThenActivateStart);
			}
		}else {
			waitThenActivateStart();
		}
	}
	
	void resetScene() {
		Util.loadScene(Values.scenes[Values.scn_epiSelection]);
	}
	#endregion
	
	// func used for MESSAGE DLG callback
	void waitThenActivateStart() {
		StartCoroutine(waitThenActivate());
	}
	
	/// <summary>
	/// Buttons come back one second after the dialog callback fires.
	/// </summary>
	IEnumerator waitThenActivate() {
		yield return new WaitForSeconds(1);
		setCollidersState(true);
		yield return null;
	}
	
	/// <summary>
	/// Only each Button component's enabled flag is toggled; the click listeners stay attached.
	/// </summary>
	void setCollidersState(bool enableValue) {
		for(int j = 0; j < episodes.Count; j++) {
			Button epi = episodes[j].GetComponent<Button>();
			epi.enabled = enableValue;
		}
	}
	
	void ScalePanel(int amount){
		float r = (float)Screen.width/Screen.height;
		float val = 450f-(r-baseRatio)/0.1f*44.44f;
		RectTransform t = GetComponent<RectTransform>();
		
		// Width grows by 180 per slot beyond 8: at ratio 1.33, val is 450, so 10 slots give 810
		// and 6 slots give 90.
		t.offsetMax = new Vector2((val+180f*(amount- 8)),t.offsetMax.y);
	}
	
	public void LoadEpisode(int episode){
		if(GameObject.Find("soundObj") != null)
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		// The chosen index is stored on the player before the quest scene loads.
		ServerData.Instance.my_player.episodeIdx = episode;
		Util.loadScene(Values.scenes[Values.scn_quests]);
	}
	
	public void EpisodeSelectionBackButton(){
		Util.loadScene(Values.scenes[Values.scn_mainMenu]);
	}
}
