/*
 * Runs the in-game store screen: four tabs of packs built from the server's store data, a
 * confirmation flow that charges gold, silver or real money, and the reward screens that follow a
 * purchase. Update polls flags set elsewhere (startup data loaded, server card-pack rewards ready,
 * a queued Unibill purchase, power-ups bought) and reacts once to each. A card pack goes through
 * PurchaseCardPack, waits in Update for the server, then SpendPlayerCurrency and
 * InitCardPackRewards; the Reveal/Claim button flips the cards and then ResetCardPackRewards
 * clears the screen. Static arrays and flags carry reward tallies between these calls, and
 * tutorial mode limits the store to one starter pack.
 */
using UnityEngine;
using TapjoyUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Store_Canvas : MonoBehaviour {

	public bool isTutorialModeOn;
	private ServerData srvr;
	public GameObject topBar;
	public GameObject backBttn;
	/// <summary>
	/// Index of the selected tab, 0 to 3, in the order of tabStates; it also indexes tabButtons,
	/// scrollRectPanels and hasContent, and is compared against the int value of StoreData.type.
	/// </summary>
	private int curState;
	public List<Button> tabButtons;
	public List<GameObject> scrollRectPanels;
	public List<GameObject> saleImagePanels;
	public GameObject freeGoldButton;
	public Scrollbar scrollbar;
	public GameObject cardPackObject;
	public GameObject goldSilverObject;
	public GameObject extrasPanelObject;
	public Sprite activeButtonImage;
	public Sprite inactiveButtonImage;
	/// <summary>
	/// One flag per tab, set once that tab's scroll panel holds built pack entries, so later tab
	/// switches reuse the entries instead of instantiating duplicates.
	/// </summary>
	public bool[] hasContent = new bool[4];
	private List<StoreData> cardPacks;
	private List<StoreData> goldPacks;
	private List<StoreData> silverPacks;
	private List<StoreData> extraPacks;
	private bool isReady = false;
	private bool isLoaded = false;
	private string tutorialText1 = "Welcome to the store. Let's buy your first card pack";
	private string tutorialText2 = "You have learned the basics. Now go explore the mysteries of Portland";
	private string tutorialText3 = "Let's put those cards to your deck for battle. Tap on MY DECK";
	public GameObject loadScreen;
	/// <summary>
	/// The cost sprites for the store. 0 = Gold, 1 = Silver
	/// </summary>
	public Sprite[] costSprites;
	/// <summary>
	/// The reward sprites.
	/// </summary>
	public Sprite[] rewardSprites;
	public GameObject rewardsWindow;
	public GameObject[] rewardsPanels;
	public GameObject cardPackScrollbar;
	/// <summary>
	/// Seven display slots for revealed cards; InitCardPackRewards fills one slot per reward id, in
	/// order.
	/// </summary>
	public Store_Card[] storeCards = new Store_Card[7];
	public GameObject[] match3PowerUpPanel;
	public GameObject[] match3ParentPanel;
	public GameObject[] memoryPowerUpPanel;
	public GameObject[] memoryParentPanel;
	public GameObject[] powerUpPanel;
	/// <summary>
	/// Locks granted by the current purchase; shown on the reward screen or the lock panel and
	/// zeroed by ResetCardPackRewards.
	/// </summary>
	public static int purchasedLocks;
	public GameObject cardPackLockImage;
	public Text cardPackLockText;
	public GameObject lockPanel;
	public Text lockPanelText;
	/// <summary>
	/// cardsFlipped counts calls to ChangeRevealButton and totalCards counts cards placed by
	/// InitCardPackRewards; the claim button switches to CLAIM once the first reaches the second.
	/// </summary>
	private int cardsFlipped;
	private int totalCards;
	private bool isClaimButton;
	public Text claimButtonText;
	/// <summary>
	/// Also indexes rewardsPanels and the power-up panel arrays, so every reward-screen lookup
	/// follows whichever value was set last.
	/// </summary>
	public static int rewardScreenType; //0 = cardpack, 1 = powerups
	public static bool powerUpsPurchased;
	public GameObject tutorialMask;
	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public Button myCardButton;
	public static bool isMakingPurchase = false;
	private Store_Object starterPack;
	public AudioClip silverRewardClip;
	/// <summary>
	/// Per-type counts of power-ups granted by the current purchase, indexed like the player's
	/// power-up lists; ResetCardPackRewards resizes and zeroes them.
	/// </summary>
	public static int[] m3Common = new int[0];
	public static int[] m3Elite = new int[0];
	public static int[] memCommon = new int[0];
	public static int[] memElite = new int[0];
	public static bool showPowerUps = false;
	private GameSound sounds;
	public GameObject confPanel;
	public Text yesNoMessageText;
	public Text yesNoCostText;
	public Text yesNoTitleText;
	public Text yesNoDollarCostText;
	public Image yesNoCostImage;
	public Button yesNoButton;
	public Button yesNoNoButton;
	public GameObject messageText;
	/// <summary>
	/// Set after a card-pack request is sent; Update waits for the server's rewards before charging
	/// the player and showing the cards.
	/// </summary>
	private bool makePurchase = false;
	private enum tabStates {cardPacks, gold, silver, extras};
	/// <summary>
	/// Set by RealMoneyPurchase so that Update starts the Unibill purchase on the next frame, using
	/// purchasableItem and storeData.
	/// </summary>
	private bool startPurchase;
	private float timer;
	public static StoreData purchasedStoreData = null;
	public GameObject loadWindow;
	public StoreData storeData;

	private void Start() {
		// Tutorial mode is chosen only when the player's saved tutorial state is exactly the store
		// step.
		if (ServerData.Instance.my_player.getTutorialState() == ServerData.Instance.my_player.t_store) {
			isTutorialModeOn = true;
		}
		srvr = ServerData.Instance;
		curState = Values.currStoreTab;
		// Selects the saved tab and builds it. If store data has not arrived yet,
		// LoadPurchasePacks finds no packs and leaves hasContent false, so the later SetState call
		// in Update fills the tab. sounds is still unset here, so this first selection plays no
		// tab sound.
		OnButtonPressTab(tabButtons[curState]);
		if(GameObject.Find("musicObj") != null)
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic (Values.musicNames.newMusic);
		if (GameObject.Find("soundObj") != null)
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		Values.totalImageLoaded = 0;
	}

	private void Update() {
		// The flag is cleared before the call so the purchase starts only once, even if
		// BeginUnibill takes more than one frame to return control.
		if(startPurchase) {
			startPurchase = false;
			BeginUnibill(purchasableItem, storeData);
		}
		// isReady latches on the first frame that all startup data is present, so loadWindow is
		// hidden only once here; later steps re-show it while they wait.
		if (srvr.allStartupDataLoaded && !isReady) {
			isReady = true;
			loadWindow.SetActive(false);
		}
		// hasCardPackRewards is set outside this class once the reward request returns; clearing
		// both flags here means each pack is charged and displayed exactly once.
		if (makePurchase && ServerData.Instance.store.hasCardPackRewards)
		{
			makePurchase = false;
			srvr.store.hasCardPackRewards = false;
			SpendPlayerCurrency(); //Taking payment here because at this point we know the RPC call returned sucessfully and we have our rewards.
			StartCoroutine(InitCardPackRewards());
		}
		// loadScreen mirrors loadWindow every frame, so code that toggles loadWindow needs nothing
		// extra to keep the two in step.
		loadScreen.SetActive(loadWindow.activeSelf);
		// Runs once, on the first frame that the startup data is loaded and the store list is
		// non-empty: it shows sale banners for tabs with an item on sale, clears the reward
		// screen, builds the current tab and, in tutorial mode, sets up the starter-pack
		// walkthrough.
		if (isReady && srvr.store.storeData.Count > 0 && !isLoaded) {
			isLoaded = true;
			Debug.Log("Store Data Loaded!");
			foreach (StoreData s in srvr.store.storeData) {
				if (s.onSale) {
					// The pack's type value doubles as the tab index, so each of the four tabs has
					// one sale image panel.
					saleImagePanels[(int)s.type].SetActive(true);
				}
			}
			ResetCardPackRewards();
			SetState();
			if(isTutorialModeOn){
				MoveStarterPackToTop();
				DisableTabs(false);
				tutorialMask.SetActive(true);
				genericMessage.init(tutorialText1, null);
				// Shows the pointer under the first pack entry's button; MoveStarterPackToTop has
				// just placed the starter pack first, so this is the starter pack.
				GameObject tempArrow = scrollRectPanels[0].transform.GetChild(0).transform.GetComponentInChildren<Button>().transform.GetChild(1).gameObject;
				tempArrow.SetActive(true);
				// The saved tutorial state moves on to the cards step as soon as the store
				// walkthrough begins, before any purchase is made.
				ServerData.Instance.my_player.setTutorialState(ServerData.Instance.my_player.t_myCards);
				if(ServerData.Instance.my_player.pvpTutFirst && ServerData.Instance.my_player.questTutDone) {
					ServerData.Instance.my_player.questTutDone = false;
				}
				Dictionary<string, object> properties = new Dictionary<string, object>();
				properties.Add("Stage", "Store Tutorial");
				Util.LogEvents(Values.al_tutorialEvent, properties);
			}
		}
		//For power ups short rewards screen
		if (powerUpsPurchased){
			powerUpsPurchased = false;
			isClaimButton = true;
			showPowerUps = false;
			rewardsPanels[rewardScreenType].SetActive(true);
			InitPowerUpResults();
		}
		if (Input.GetKeyDown(KeyCode.Space)) {
			foreach (PurchasableItem item in uniBillData.Instance.unibillItems){
				Debug.Log(item.name + ' ' + item.Id);
			}
		}
	}

	/// <summary>
	/// Builds one result panel for each power-up type with a count above zero, across the memory
	/// common, memory elite, match-3 common and match-3 elite tallies. The index i matches the name
	/// arrays in Values and the type given to PowerUpSprite. Example: m3Common = {0, 2, 0, 1} adds
	/// two match-3 panels, for type 1 with text "name\n2" and for type 3 with "name\n1". A parent
	/// panel is activated only when at least one of its entries is added.
	/// </summary>
	private void InitPowerUpResults(){
		int i = 0;
		foreach (int result in memCommon)
		{
			if (result > 0)
			{
				memoryParentPanel[rewardScreenType].SetActive(true);
				GameObject obj;
				obj = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
				obj.SetActive(true);
				string text = Values.memoryCommonPowerUp[i]+'\n'+result.ToString();
				obj.GetComponentInChildren<Text>().text = text;
				obj.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(false, i, true);
				obj.transform.SetParent(memoryPowerUpPanel[rewardScreenType].transform);
				obj.transform.localScale = Vector3.one;
			}
			i++;
		}
		i = 0;
		foreach (int result in memElite)
		{
			if (result > 0)
			{
				memoryParentPanel[rewardScreenType].SetActive(true);
				GameObject obj;
				obj = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
				obj.SetActive(true);
				string text = Values.memoryElitePowerUp[i]+'\n'+result.ToString();
				obj.GetComponentInChildren<Text>().text = text;
				obj.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(true, i, true);
				obj.transform.SetParent(memoryPowerUpPanel[rewardScreenType].transform);
				obj.transform.localScale = Vector3.one;
			}
			i++;
		}
		i = 0;
		foreach (int result in m3Common)
		{
			if (result > 0)
			{
				match3ParentPanel[rewardScreenType].SetActive(true);
				GameObject obj;
				obj = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
				obj.SetActive(true);
				string text = Values.match3CommonPowerUp[i]+'\n'+result.ToString();
				obj.GetComponentInChildren<Text>().text = text;
				obj.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(false, i, false);
				obj.transform.SetParent(match3PowerUpPanel[rewardScreenType].transform);
				obj.transform.localScale = Vector3.one;
			}
			i++;
		}
		i = 0;
		foreach (int result in m3Elite)
		{
			if (result > 0)
			{
				match3ParentPanel[rewardScreenType].SetActive(true);
				GameObject obj;
				obj = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
				obj.SetActive(true);
				string text = Values.match3ElitePowerUp[i]+'\n'+result.ToString();
				obj.GetComponentInChildren<Text>().text = text;
				obj.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(true, i, false);
				obj.transform.SetParent(match3PowerUpPanel[rewardScreenType].transform);
				obj.transform.localScale = Vector3.one;
			}
			i++;
		}
	}

	/// <summary>
	/// A coroutine that lays out the server's reward cards. Ids missing from cardsMetaList are left
	/// out of cardOrder; the rest are sorted by ascending rarity, so with rarities 2, 0, 1 the
	/// slots show 0, 1, 2. Each card is also added to the player's collection here. It then keeps
	/// loadWindow up until the reported image-load count reaches the reward count, and only then
	/// shows the reward panel.
	/// </summary>
	private IEnumerator InitCardPackRewards(){
		// The counter is zeroed first because the loop below waits for it to climb to rewardCount;
		// a leftover value would end the wait early.
		Values.totalImageLoaded = 0;
		int rewardCount = srvr.store.cardPackRewardIds.Count;
		List<CardMeta> cardOrder = new List<CardMeta>();
		foreach (string ced in srvr.store.cardPackRewardIds){
			Debug.Log("CARD ID: " + ced);
			if(srvr.cardsMetaList.ContainsKey(ced)){
				cardOrder.Add(srvr.cardsMetaList[ced]);
			}
		}
		cardOrder.Sort(delegate(CardMeta x, CardMeta y){return x.rarity.CompareTo(y.rarity);});
		for (int i = 0; i < rewardCount; i++) {
			storeCards[i].Init(cardOrder[i], this);
			srvr.my_player.initPlayerCard(cardOrder[i]);
			totalCards++;
		}
		loadWindow.SetActive(true);
		while (Values.totalImageLoaded < rewardCount) {
			yield return null;
		}
		loadWindow.SetActive(false);
		// Fewer than seven cards fit without scrolling, so the scrollbar shows only for seven
		// cards or more.
		if (rewardCount < 7)
		{
			cardPackScrollbar.SetActive(false);
		}
		else
		{
			cardPackScrollbar.SetActive(true);
		}
		if(showPowerUps){
			InitPowerUpResults();
		}
		rewardsPanels[rewardScreenType].SetActive(true);
		if(isTutorialModeOn){
			// During the tutorial the My Cards button stays off until ShowTapOnMyDeck turns it
			// back on after the reveal.
			myCardButton.enabled = false;
		}
		if(purchasedLocks > 0){
			cardPackLockImage.gameObject.SetActive(true);
			cardPackLockText.text = purchasedLocks.ToString();
		}
		topBar.SetActive(false);
		backBttn.SetActive(false);
	}

	/// <summary>
	/// Returns the store to its idle state. It destroys power-up result panels from the last
	/// purchase, hides the card slots, and recreates the four tally arrays zeroed at the sizes of
	/// the player's power-up lists; PurchasePowerUps indexes them with random values in that range,
	/// so this must run before any purchase. It also restores the Reveal label and the top bar.
	/// </summary>
	private void ResetCardPackRewards(){
		foreach (RectTransform t in memoryPowerUpPanel[rewardScreenType].GetComponentsInChildren<RectTransform>()) {
			// Instantiated copies get "(Clone)" appended to their names, so this matches only the
			// panels InitPowerUpResults created and leaves the template children in place.
			if(t.gameObject.name.Contains("powerUp(Clone)")){
				Destroy(t.gameObject);
			}
		}
		foreach (RectTransform t in match3PowerUpPanel[rewardScreenType].GetComponentsInChildren<RectTransform>()) {
			if(t.gameObject.name.Contains("powerUp(Clone)")){
				Destroy(t.gameObject);
			}
		}
		foreach(Store_Card sc in storeCards){
			sc.gameObject.SetActive(false);
		}
		memCommon = new int[srvr.my_player.memCommonPowerUps.Count];
		memElite = new int[srvr.my_player.memElitePowerUps.Count];
		m3Common = new int[srvr.my_player.m3CommonPowerUps.Count];
		m3Elite = new int[srvr.my_player.m3ElitePowerUps.Count];
		match3ParentPanel[rewardScreenType].SetActive(false);
		memoryParentPanel[rewardScreenType].SetActive(false);
		cardPackLockImage.gameObject.SetActive(false);
		purchasedLocks = 0;
		isClaimButton = false;
		claimButtonText.text = "REVEAL";
		rewardsPanels[rewardScreenType].SetActive(false);
		topBar.SetActive(true);
		backBttn.SetActive(true);
	}

	/// <summary>
	/// The same button does two jobs. Before the reveal, it flips every active card and turns into
	/// CLAIM. After that, it clears the reward screen and, if the player now holds more cards than
	/// inventorySlot allows, opens the card-limit window.
	/// </summary>
	public void OnButtonPressClaim(){
		if (isClaimButton) {
			ResetCardPackRewards();
			if(srvr.my_player.GetCardTotal() > srvr.my_player.inventorySlot) {
				topBar.GetComponent<TopBar_Canvas>().cardMaxWindow.init();
			}
		} else {
			foreach (Store_Card sc in storeCards) {
				if (sc.gameObject.activeSelf) {
					StartCoroutine(sc.FlipCard());
				}
				claimButtonText.text = "CLAIM";
				isClaimButton = true;
			}
			if(isTutorialModeOn){
				ShowTapOnMyDeck();
			}
		}
	}

	private void LoadStoreData(){
		srvr.store.LoadStoreData();
	}

	/// <summary>
	/// Picks the entry prefab for the current tab: card packs use cardPackObject, gold and silver
	/// share goldSilverObject, and extras use extrasPanelObject.
	/// </summary>
	private void SetState() {
		switch(curState) {
		case 0:
			LoadPurchasePacks(scrollRectPanels[curState], cardPackObject);
			break;
		case 1:
			LoadPurchasePacks(scrollRectPanels[curState], goldSilverObject);
			break;
		case 2:
			LoadPurchasePacks(scrollRectPanels[curState], goldSilverObject);
			break;
		case 3:
			LoadPurchasePacks(scrollRectPanels[curState], extrasPanelObject);
			break;
		}
	}

	/// <summary>
	/// Builds the entry list for the current tab once. It filters store data by type, then orders
	/// it: card packs put featured ones first, because the comparison is reversed, while gold and
	/// silver go by ascending itemValue (100, 500, 1000). Extras keep server order. List.Sort is
	/// not stable, so ties may come out in any order. An empty result shows messageText and leaves
	/// hasContent false, so the next call tries again.
	/// </summary>
	private void LoadPurchasePacks(GameObject scrollRect, GameObject scrollObject) {
		scrollRect.SetActive(true);
		if (!hasContent[curState]) {
			List<StoreData> packs = new List<StoreData>();
			foreach (StoreData p in srvr.store.storeData) {
				if ((int)p.type == curState) {
					packs.Add(p);
				}
			}
			if (curState == 0) {
				packs.Sort(delegate(StoreData x, StoreData y) {return y.isFeatured.CompareTo(x.isFeatured);});
			} else if (curState == 1 || curState == 2) {
				packs.Sort(delegate(StoreData x, StoreData y) {return x.itemValue.CompareTo(y.itemValue);});
			}
			foreach (StoreData s in packs) {
				GameObject tempObj = (GameObject) Instantiate(scrollObject);
				Transform tempTransform = scrollRect.GetComponentInChildren<ContentSizeFitter>().transform;
				tempObj.transform.SetParent(tempTransform, false);
				// costSprites is indexed by price type; a missing sprite passes null to the
				// entry's init rather than an unset slot.
				if (costSprites[(int)s.priceType] != null) {
					tempObj.GetComponent<Store_Object>().init(s, costSprites[(int)s.priceType], rewardSprites[(int)s.storeType], this);
				} else {
					tempObj.GetComponent<Store_Object>().init(s, null, rewardSprites[(int)s.storeType], this);
				}
				hasContent[curState] = true;
				tempObj.GetComponent<Store_Object>().loadWindow = loadWindow;
			}
			if (packs.Count < 1){
				messageText.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Deactivates every tab's panel, marks the pressed button active and non-interactable, resets
	/// the other buttons, and builds the pressed tab. If the button is not in tabButtons, curState
	/// keeps its old value and that tab is rebuilt. The scrollbar is reset to 1 each time.
	/// </summary>
	public void OnButtonPressTab(Button button) {
		if(sounds) {
			sounds.PlayTabSound();
		}
		messageText.SetActive(false);
		for (int i = 0; i < tabButtons.Count; i++) {
			scrollRectPanels[i].SetActive(false);
			freeGoldButton.SetActive(false);
			scrollbar.value = 1f;
			if (button.Equals(tabButtons[i])) {
				curState = i;
				tabButtons[curState].image.overrideSprite = activeButtonImage;
				tabButtons[curState].interactable = false;
				tabButtons[curState].GetComponentInChildren<Text>().color = Values.color_Blood;
			} else {
				tabButtons[i].image.overrideSprite = inactiveButtonImage;
				tabButtons[i].interactable = true;
				tabButtons[i].GetComponentInChildren<Text>().color = Values.color_Inactive;
			}
		}
		SetState();
	}

	/// <summary>
	/// Counts flipped cards; when every card placed by InitCardPackRewards is flipped, the button
	/// becomes CLAIM, and in tutorial mode the player is pointed to My Deck.
	/// </summary>
	public void ChangeRevealButton(){
		cardsFlipped++;
		if(cardsFlipped >= totalCards){
			isClaimButton = true;
			claimButtonText.text = "CLAIM";
			if(isTutorialModeOn){
				ShowTapOnMyDeck();
			}
		}
	}

	public void OnButtonPressMyCards(){
		Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
	}

	public void ShowLockPanel(){
		lockPanel.SetActive(true);
		lockPanelText.text = purchasedLocks.ToString();
	}

	/// <summary>
	/// Looks through the active entries of the card-pack list for the pack with a fixed id, stores
	/// it in starterPack and moves it to the first position. Every other active entry then gets a
	/// CanvasGroup at 30% opacity that stops taps, and scrolling is turned off, so only the starter
	/// pack can be bought. If no entry matches, every active entry except the first is dimmed.
	/// </summary>
	public void MoveStarterPackToTop(){
		foreach (Transform t in scrollRectPanels[0].transform.GetChild(0).transform) {
			if (t.gameObject.activeInHierarchy) {
				Store_Object starterPack = t.GetComponent<Store_Object>();
				if (starterPack.storeData.packId == "cardComboStarter_07202015") {
					this.starterPack = starterPack;
					t.SetAsFirstSibling();
					break;
				}
			}
		}
		foreach (Transform t in scrollRectPanels[0].transform.GetChild(0).transform) {
			if (t.gameObject.activeInHierarchy && t.GetSiblingIndex() != 0) {
				CanvasGroup group = t.gameObject.AddComponent("CanvasGroup") as CanvasGroup;
				group.blocksRaycasts = false;
				group.alpha = 0.3f;
			}
		}
		scrollRectPanels[0].gameObject.GetComponent<ScrollRect>().enabled = false;
	}

	/// <summary>
	/// The value goes straight to interactable, so false locks tabs 1 onward and true unlocks them;
	/// tab 0, card packs, is never changed.
	/// </summary>
	public void DisableTabs(bool disable){
		for (int i = 1; i < tabButtons.Count; i++) {
			tabButtons[i].interactable = disable;
		}
	}

	/// <summary>
	/// Ends the store walkthrough. It hides the mask and pointer, destroys every card-pack entry,
	/// and rebuilds the list from store data by clearing hasContent[0]. The new entries have no
	/// dimming CanvasGroup and are in normal sort order. It also unlocks tabs and scrolling, and
	/// records the tutorial event and Tapjoy action.
	/// </summary>
	public void ShowTutorialDone(){
		genericMessage.init(tutorialText2, "OK");
		tutorialMask.SetActive(false);
		scrollRectPanels[0].transform.GetChild(0).transform.GetComponentInChildren<Button>().transform.GetChild(1).gameObject.SetActive(false);
		foreach(Transform t in scrollRectPanels[0].transform.GetChild(0).transform) {
			Destroy(t.gameObject);
		}
		hasContent[0] = false;
		LoadPurchasePacks(scrollRectPanels[0], cardPackObject);
		DisableTabs(true);
		scrollRectPanels[0].gameObject.GetComponent<ScrollRect>().enabled = true;
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("Stage", "Main Tutorial Finished");
		Util.LogEvents(Values.al_tutorialEvent, properties);
		string achievementId = string.Empty;
		achievementId = "YOUR_TAPJOY_ACTION_ID";
		Tapjoy.ActionComplete(achievementId);
	}

	public void ActivateStoreTutorial(){
		if(PlayerPrefs.HasKey("ActivateStoreTutorial")){
			PlayerPrefs.DeleteKey("ActivateStoreTutorial");
		}
	}

	/// <summary>
	/// Maps a power-up kind to a sprite loaded from Resources on each call. For memory power-ups an
	/// unknown type falls back to the type 0 sprite; match-3 common falls back to switch. Match-3
	/// elite types 2, 3 and any other value return null.
	/// </summary>
	public static Sprite PowerUpSprite(bool isElite, int powerUpType, bool isMem){
		if(isMem){
			if(isElite){
				switch(powerUpType){
				case 0:
					return Resources.Load<Sprite>("Sprites/PowerUp/Reveal");
				case 1:
					return Resources.Load<Sprite>("Sprites/PowerUp/Match");
				default:
					return Resources.Load<Sprite>("Sprites/PowerUp/Reveal");
				}
			}
			else{
				switch(powerUpType){
				case 0:
					return Resources.Load<Sprite>("Sprites/PowerUp/Hints");
				case 1:
					return Resources.Load<Sprite>("Sprites/PowerUp/ExtraLife");
				default:
					return Resources.Load<Sprite>("Sprites/PowerUp/Hints");
				}
			}
		}
		if(isElite){
			switch(powerUpType){
			case 0:
				return Resources.Load<Sprite>("Sprites/PowerUp/heal");
			case 1:
				return Resources.Load<Sprite>("Sprites/PowerUp/damage");
			case 2:
				return null;
			case 3:
				return null;
			}
			return null;
		}
		else{
			switch(powerUpType){
			case 0:
				return Resources.Load<Sprite>("Sprites/PowerUp/shuffle");
			case 1:
				return Resources.Load<Sprite>("Sprites/PowerUp/hammer");
			case 2:
				return Resources.Load<Sprite>("Sprites/PowerUp/bomb");
			case 3:
				return Resources.Load<Sprite>("Sprites/PowerUp/switch");
			}
			return Resources.Load<Sprite>("Sprites/PowerUp/switch");
		}
	}

	public void LoadCardMaxMessage(){
		confPanel.SetActive(true);
	}

	public void OnButton_LoadMyCards(){
		Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
	}

	/// <summary>
	/// Makes the purchase of the current store item and closes the yes no panel.
	/// </summary>
	public void MakePurchase(){
		if(sounds) {
			sounds.PlayButtonSound();
		}
		bool isOnline = ServerData.Instance.CheckInternetConnected(true, null);
		if (isOnline)
		{
			int cost = storeData.itemValue;
			if(storeData.onSale){
				cost = storeData.saleItemValue;
			}
			switch (storeData.storeType) {
			case storePackType.bp:
				topBar.GetComponent<TopBar_Canvas>().OnButtonPressAddBP(true);
				break;
			case storePackType.cardpack:
				if(ValidatePlayerAmounts()){
					PurchaseCardPack();
				}
				break;
			case storePackType.energy:
				topBar.GetComponent<TopBar_Canvas>().OnButtonPressAdEng(true);
				break;
			case storePackType.gold:
				if(srvr.isUniBillOn){
					RealMoneyPurchase();
				}
				break;
			case storePackType.silver:
				if(srvr.isUniBillOn){
					RealMoneyPurchase();
				}
				break;
			case storePackType.locks:
				if(ValidatePlayerAmounts()){
					PurchaseLocks();
				}
				break;
			case storePackType.powerUp:
				if(ValidatePlayerAmounts()){
					rewardScreenType = 1;
					powerUpsPurchased = true;
					PurchasePowerUps();
					SpendPlayerCurrency();
					if(storeData.priceType == storePriceTypes.gold)
					{
						Util.LogEvents(Values.al_purGoldPowerUp, null);
					}
					else if(storeData.priceType == storePriceTypes.silver)
					{
						Util.LogEvents(Values.al_purSilverPowerUp, null);
					}
				}
				break;
			}
		}
		yesNoCostImage.gameObject.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Compares the player's balance in the pack's currency with price. On a shortfall it sets the
	/// saved tab to that currency's tab, opens the top bar's store prompt and returns false. Any
	/// other price type passes.
	/// </summary>
	private bool ValidatePlayerAmounts(){
		if (storeData.priceType == storePriceTypes.gold && srvr.my_player.gold < storeData.price) {
			Values.currStoreTab = (int)Values.storeItemType.gold;
			topBar.GetComponent<TopBar_Canvas>().LoadStoreMessage(storePackType.gold, 1);
			return false;
		}
		if (storeData.priceType == storePriceTypes.silver && srvr.my_player.silver < storeData.price) {
			Values.currStoreTab = (int)Values.storeItemType.silver;
			topBar.GetComponent<TopBar_Canvas>().LoadStoreMessage(storePackType.silver, 1);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Asks the server for the pack's cards and logs the purchase by currency. Power-ups and locks
	/// from the pack are granted and saved at once, but the gold or silver cost is taken only when
	/// Update sees the server's rewards, because of the makePurchase flag. loadWindow stays visible
	/// until InitCardPackRewards hides it.
	/// </summary>
	private void PurchaseCardPack() {
		loadWindow.SetActive(true);
		rewardScreenType = 0;
		if(isTutorialModeOn){
			genericMessage.close();
		}
		if (storeData.priceType == storePriceTypes.gold) {
			Debug.Log("STORE ID: " + storeData.objectId);
			srvr.store.GetCardPackRewards(storeData.objectId, srvr.my_player.playerObjectId);
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("packId", storeData.packId);
			properties.Add("playerLevel", srvr.my_player.level);
			properties.Add("playerEpisode", srvr.my_player.episodeIdx);
			Util.LogEvents(Values.al_purGoldCardPack, properties);
		} else if (storeData.priceType == storePriceTypes.silver) {
			Debug.Log("STORE ID: " + storeData.objectId);
			srvr.store.GetCardPackRewards(storeData.objectId, srvr.my_player.playerObjectId);
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("packId", storeData.packId);
			properties.Add("playerLevel", srvr.my_player.level);
			properties.Add("playerEpisode", srvr.my_player.episodeIdx);
			Util.LogEvents(Values.al_purSilverCardPack, properties);
		}
		PurchasePowerUps();
		if(storeData.locksInCardPack > 0) {
			srvr.my_player.AddLocks(storeData.locksInCardPack);
			purchasedLocks = storeData.locksInCardPack;
		}
		makePurchase = true;
	}

	/// <summary>
	/// Real money purchase. Finds the Unibill item for the current pack and queues its purchase.
	/// </summary>
	private void RealMoneyPurchase() {
		foreach(PurchasableItem item in uniBillData.Instance.unibillItems)
		{
			if (item.Id == storeData.packId) {
				purchasedStoreData = storeData;
				yesNoButton.gameObject.transform.parent.gameObject.SetActive(false);
				purchasableItem = item;
				startPurchase = true;
				return;
			}
		}
	}

	private PurchasableItem purchasableItem;

	/// <summary>
	/// Static, so it works only on its arguments and static state. isMakingPurchase is set after
	/// the purchase is started, for code elsewhere to read.
	/// </summary>
	public static void BeginUnibill(PurchasableItem item, StoreData storeDataInfo){
		Debug.Log("BeginUnibill");
		Unibiller.initiatePurchase(item, ServerData.Instance.my_player.developerPayLoadString);
		Debug.Log("BEGIN UNIBILL");
		isMakingPurchase = true;
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("packId", storeDataInfo.packId);
		properties.Add("price", storeDataInfo.price);
		Util.LogEvents(Values.al_inAppPurchase, properties);
		item = null;
	}

	/// <summary>
	/// Purchases the power ups.
	/// </summary>
	private void PurchasePowerUps(){
		if(storeData.commonPowerUps > 0){
			for (int i = 0; i < storeData.commonPowerUps; i++) {
				int rand = Random.Range(0, srvr.my_player.m3CommonPowerUps.Count);
				m3Common[rand] += 1;
				srvr.my_player.m3CommonPowerUps[rand] += 1;
			}
			showPowerUps = true;
		}
		if(storeData.elitePowerUps > 0){
			for (int i = 0; i < storeData.elitePowerUps; i++) {
				int rand = Random.Range(0, srvr.my_player.m3ElitePowerUps.Count);
				m3Elite[rand] += 1;
				srvr.my_player.m3ElitePowerUps[rand] += 1;
			}
			showPowerUps = true;
		}
		srvr.my_player.savePlayer();
	}

	/// <summary>
	/// The number of locks granted is the pack's itemValue, or saleItemValue when on sale; the
	/// currency charge is storeData.price, taken through SpendPlayerCurrency.
	/// </summary>
	private void PurchaseLocks() {
		int cost = storeData.itemValue;
		if (storeData.onSale){
			cost = storeData.saleItemValue;
		}
		SpendPlayerCurrency();
		Util.LogEvents(Values.al_purLock, null);
		srvr.my_player.AddLocks(cost);
		purchasedLocks = cost;
		ShowLockPanel();
	}

	/// <summary>
	/// Spends the player's gold or silver.
	/// </summary>
	private void SpendPlayerCurrency(){
		// Subtracts the whole-number price from the matching balance, logs the spend and refreshes
		// the top bar's display. The local topBar declared in the silver case is in scope for the
		// whole switch block, so the gold case assigns and reuses it; it hides the field of the
		// same name. Other price types change nothing.
		switch (storeData.priceType) {
		case storePriceTypes.silver:
			ServerData.Instance.my_player.SubtractSilver((int)storeData.price);
			TopBar_Canvas topBar;
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("location", "store");
			properties.Add("amount", (int)storeData.price);
			properties.Add("packId", storeData.packId);
			Util.LogEvents(Values.al_silverSpent, properties);
			if ((topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>()) != null) {
				topBar.ChangeSilver();
			}
			break;
		case storePriceTypes.gold:
			ServerData.Instance.my_player.SubtractGold((int)storeData.price);
			Dictionary<string, object> goldSpent = new Dictionary<string, object>();
			goldSpent.Add("location", "store");
			goldSpent.Add("amount", (int)storeData.price);
			goldSpent.Add("packId", storeData.packId);
			Util.LogEvents(Values.al_goldSpent, goldSpent);
			if ((topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>()) != null) {
				topBar.ChangeGold();
			}
			break;
		}
	}

	public void CloseYesNoPanel(){
		yesNoCostImage.gameObject.transform.parent.gameObject.SetActive(false);
		Util.ResetPhysicalBackButton();
	}

	/// <summary>
	/// Moves the tutorial message, spawns a bouncing arrow 0.7 units above My Cards, turned -90
	/// degrees to point down, and turns that button back on. The claim button is turned off, so the
	/// only way forward is to leave for the deck builder.
	/// </summary>
	private void ShowTapOnMyDeck(){
		genericMessage.init(tutorialText3, null);
		genericMessage.transform.position = new Vector3(-1.0f, -2.9f, 0f);
		genericMessage.renderer.sortingLayerName = "Default";
		genericMessage.renderer.sortingOrder = 5;
		GameObject arrowObject;
		arrowBounce ab;
		Vector3 pos = myCardButton.transform.position;
		arrowObject = Instantiate(Resources.Load<GameObject>("Prefabs/Arrow")) as GameObject;
		ab = arrowObject.AddComponent("arrowBounce") as arrowBounce;
		pos.y += 0.7f;
		arrowObject.transform.eulerAngles = new Vector3(0, 0, -90);
		arrowObject.renderer.sortingOrder = 5;
		arrowObject.transform.position = pos;
		ab.setPositon(pos);
		ab.arrowPointingTo = arrowDirection.down;
		myCardButton.enabled = true;
		claimButtonText.gameObject.transform.parent.GetComponent<Button>().enabled = false;
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("Stage", "Main Tutorial Finished");
		Util.LogEvents(Values.al_tutorialEvent, properties);
		string achievementId = string.Empty;
		achievementId = "YOUR_TAPJOY_ACTION_ID";
		Tapjoy.ActionComplete(achievementId);
	}
}
