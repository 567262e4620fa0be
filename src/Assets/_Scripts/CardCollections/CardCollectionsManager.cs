/*
 * Runs a card-collection screen with four tabs: available, locked, claimed and limited. Update
 * waits for server init, then calls CreateCollection once. CreateCollection picks a tutorial, has
 * InitCollections sort the server's collection list into four lists, fills the available panel
 * with its first page and starts LoadImages. The other tabs are filled the first time their GoTo
 * method runs, guarded by the Loaded flags. LoadCollections adds panels a page at a time behind a
 * load-more button. LoadImages drains availCollImages in batches, waiting on the static
 * totalLoaded counter, which nothing in this class increments. Update also polls the PVP state
 * every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;

using ExitGames.Client.Photon;
using Parse;

public class CardCollectionsManager : MonoBehaviour {
    /// <summary>
    /// Reset to zero by InitCollections each time the lists are rebuilt.
    /// </summary>
    public static int totalCardsAtBeginning = 0;
    /// <summary>
    /// Set by CreateCollection when the lock tutorial is the one chosen. It makes CreateCollection
    /// show ShowLockTutorial instead of ShowBeginTutorial, and it lets the limited-count log run
    /// even in tutorial mode.
    /// </summary>
    public static bool lockTut = false;
    /// <summary>
    /// Counts finished image loads for the current LoadImages batch. LoadImages zeroes it and waits
    /// until it reaches the batch size, so something outside this class must raise it.
    /// </summary>
    public static int totalLoaded = 0;

    public delegate void TabChange();
    /// <summary>
    /// Raised by TabChanging after the tab sound, only when a handler is attached.
    /// </summary>
    public static TabChange OnTabChange = null;

    public static bool isScrolling = false;

    public GameObject availablePanel;
    public GameObject lockedPanel;
    public GameObject claimedPanel;
    public GameObject limitedPanel;

    public Button availableButton;
    public Button lockedButton;
    public Button claimedButton;
    public Button limitedButton;

    public Text availNotAvailText;
    public Text lockedNotAvailText;
    public Text claimNotAvailText;
    public Text limitedNotAvailText;

    /// <summary>
    /// InitCollections replaces these four lists with new ones on each rebuild. Load-more listeners
    /// wired earlier keep pointing at the lists they were created with.
    /// </summary>
    public List<CollectionsMeta> availableCollections = new List<CollectionsMeta>();
    public List<CollectionsMeta> lockedCollections = new List<CollectionsMeta>();
    public List<CollectionsMeta> claimedCollections = new List<CollectionsMeta>();
    public List<CollectionsMeta> limitedCollections = new List<CollectionsMeta>();

    /// <summary>
    /// After InitCollections this points at the server's cardCollections list itself, since List
    /// assignment shares the object.
    /// </summary>
    List<CollectionsMeta> totalCollections = new List<CollectionsMeta>();

    public List<CollectionDetail> availCollPanel = new List<CollectionDetail>();
    public List<Image> availImages = new List<Image>();
    
    public List<CardMeta> availCardMetas = new List<CardMeta>();
    /// <summary>
    /// Used as a queue: LoadImages always takes and removes index 0, and swaps in a fresh empty
    /// list when done.
    /// </summary>
    public List<CollectionImages> availCollImages = new List<CollectionImages>();

    /// <summary>
    /// Makes CreateCollection run on the first frame where server init is complete, and never again
    /// for this instance.
    /// </summary>
    bool runOnce = true;

    public GenericMsgScr genericMessage;
    public GameObject blocker;

    private PlayerData player;
    private ServerData server;
    public ScrollRect scrollRect;

    public CardCollectionTutorial tutorial;
    /// <summary>
    /// False while LoadImages is draining the queue and true once it finishes. LoadCollections
    /// starts a new image batch only when this is true, and LoadMore polls it.
    /// </summary>
    private bool canLoadMore = false;

    private string tutorialText = "Welcome to Card Collection! Collect the displayed cards to receive a reward.";

    public CardInfo openedCard;

    /// <summary>
    /// Number of limited collections still running or undated, as counted by
    /// SortCollectionsByTimer. It is the value shown on limitedNotiImage.
    /// </summary>
    private int totalLimitedCollections;
    public GameObject limitedNotiImage;

    // Use this for initialization
    private void Start()
    {
        // The tab buttons stay disabled until CreateCollection has data to show. Otherwise a tab
        // could open before the lists exist.
        blocker.SetActive(false);
        EnableDisableTabs(false);
        
        // Taken from the available panel's parents so CreateCollection can switch scrolling off in
        // tutorial mode.
        scrollRect = availablePanel.GetComponentInParent<ScrollRect>();

        if (GameObject.Find("musicObj") != null) {
            GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
        }

        if(GameObject.Find("soundObj") != null) {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
    }

    /// <summary>
    /// One flag per tab so each tab's first LoadCollections runs only once. Running it again would
    /// append duplicate panels after the existing children.
    /// </summary>
    private bool availLoaded = false;
    private bool lockedLoaded = false;
    private bool claimedLoaded = false;
    private bool limitedLoaded = false;

    private void Update() {
        // Polled every frame because server data arrives asynchronously. runOnce then stops
        // further rebuilds.
        if (Values.serverInitComplete() && runOnce) {
            CreateCollection();

            runOnce = false;
        }

        // The state is moved to pvp_pause before CreateNewPVPHistory is called. This keeps the
        // next frame from seeing pvp_newHistory again and creating a second history.
        if(ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_newHistory) {
            ServerData.Instance.pvpServerData.currentPVPState = ServerData.Instance.pvpServerData.pvp_pause;
            ServerData.Instance.pvpServerData.CreateNewPVPHistory();
        }
        else if(ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_begin) {
            // Moving the state off pvp_begin right away means the stealing battle is requested on
            // one frame only.
            ServerData.Instance.pvpServerData.currentPVPState = 4;
            // Clears the current input state so a press from this screen doesn't carry over into
            // the battle scene.
            UnityEngine.Input.ResetInputAxes();

            
            Util.LoadStealingBattle(ServerData.Instance.my_player.chosenVictim);
        }
    }

    //populates the panels with the proper collections and tut if needed
    private void CreateCollection() {
        server = ServerData.Instance;
        player = ServerData.Instance.my_player;

        EnableDisableTabs(true);

        tutorial = gameObject.GetComponent<CardCollectionTutorial>();
        tutorial.enabled = false;
        
        // Only the first unfinished tutorial, in the order spinner, card stealing, lock, is
        // chosen. The stealing and lock flags are marked done and saved here, so they show once.
        // The spinner flag is left unchanged by this method.
        if(!player.spinnerTutDone || !player.cardStealingTutDone || !player.lockTutDone) {
            tutorial.enabled = true;

            if(!player.spinnerTutDone) {
                spinTut = true;
            }
            else if(!player.cardStealingTutDone) {
                battleTut = true;
                player.cardStealingTutDone = true;
                player.savePlayer();
            }
            else if(!player.lockTutDone) {
                lockTut = true;
                player.lockTutDone = true;
                player.savePlayer();
            }
        }


        // isTutorialModeOn mirrors whether the tutorial component ended up enabled. Other code can
        // read it through the public field.
        if (tutorial.enabled)
        {
            scrollRect.enabled = false; //disable first before actual processing

            isTutorialModeOn = true;
        }
        else
        {
            isTutorialModeOn = false;
        }
            

        //lists and dicts get initialized here
        InitCollections();

        // Only the first five available collections get panels now; the rest wait for the
        // load-more button.
        LoadCollections(availableCollections, availablePanel, 5, CollectionState.AVAILABLE);

        if(!isTutorialModeOn || lockTut)
        {
            Debug.Log("LIMITED COLLECTIONS AFTER:" + limitedCollections.Count);
        }

        EnablePanel(availablePanel);

        // Marks the available tab as current the same way GoToAvailable does: not clickable, with
        // a red label.
        availableButton.interactable = false;
        availableButton.gameObject.GetComponentInChildren<Text>().color = Color.red;

        //we want the load immediately and not the scroller
        StartCoroutine(LoadImages(5));

        //tutorial
        if(tutorial.enabled && !lockTut) {
            tutorial.ShowBeginTutorial();
        }

        if(tutorial.enabled && lockTut) {
            tutorial.ShowLockTutorial();
        }

        // A request from the home screen to open the limited tab is honored only outside tutorial
        // mode. It is cleared either way, so it won't fire on a later visit.
        if (HomeScreenManager.goToLimited)
        {
            if (!tutorial.enabled)
            {
                GoToLimited();
            }
            HomeScreenManager.goToLimited = false;
        }

        // Set here so a later GoToAvailable call does not load the first page a second time.
        availLoaded = true;
    }

    //these gets initialized everytime some data is changed
    public void InitCollections()
    {
        availableCollections = new List<CollectionsMeta>();
        lockedCollections = new List<CollectionsMeta>();
        claimedCollections = new List<CollectionsMeta>();
        limitedCollections = new List<CollectionsMeta>();
        totalCollections = new List<CollectionsMeta>();

        //total collection
        int playerLevel = player.level;
        int playerSeason = player.highestSeasonUnlocked;

        // Season is clamped to at least 1, so a player at season 0 is compared as season 1.
        if(playerSeason < 1) {
            playerSeason = 1;
        }

        totalCardsAtBeginning = 0;

        totalCollections = ServerData.Instance.all_collections.cardCollections; //db data

        //loop = sort out locked / available collections
        for(int i = 0; i < totalCollections.Count; i++) {
            if(totalCollections[i].isLimited) { //if temp
                if (!limitedCollections.Contains(totalCollections[i]))
                {
                    limitedCollections.Add(totalCollections[i]);
                }
            }
            else if(playerLevel >= totalCollections[i].unlockLevel) {
                if(playerSeason >= totalCollections[i].unlockSeason) {
                    if(!availableCollections.Contains(totalCollections[i])) {
                        availableCollections.Add(totalCollections[i]);
                    }
                }
                else {
                    if(!lockedCollections.Contains(totalCollections[i])) {
                        lockedCollections.Add(totalCollections[i]);
                    }
                }
            }
            else {
                if(!lockedCollections.Contains(totalCollections[i])) {
                    lockedCollections.Add(totalCollections[i]);
                }
            }
        }

        //get some claimed collections from available and locked
        foreach (string key in player.collectionsDict.Keys)
        {
            string coldId = key;

            for (int i = 0; i < totalCollections.Count; i++)
            {
                if (coldId == totalCollections[i].objectID)
                {
                    if (!claimedCollections.Contains(totalCollections[i]))
                    {
                        claimedCollections.Add(totalCollections[i]);
                    }

                    if (availableCollections.Contains(totalCollections[i]))
                    {
                        availableCollections.Remove(totalCollections[i]);
                    }

                    if (limitedCollections.Contains(totalCollections[i]))
                    {
                        limitedCollections.Remove(totalCollections[i]);
                    }

                    break;
                }
            }
        }

        //sort by unlock level
        if (lockedCollections.Count > 0)
        {
            SortCollectionsByLevel(lockedCollections);
        }

        //sort by number of collected cards
        if (availableCollections.Count > 0)
        {
            SortCollectionsByClaimStatus(availableCollections);
        }

        //sort by timer
        if(limitedCollections.Count > 0)
        {
            SortCollectionsByTimer(limitedCollections);
        }
    }

    /// <summary>
    /// Ascending by unlockLevel. List.Sort is not stable, so collections with equal levels may come
    /// out in any order.
    /// </summary>
    public void SortCollectionsByLevel(List<CollectionsMeta> collections)
    {
        collections.Sort(delegate (CollectionsMeta x, CollectionsMeta y) {
            return x.unlockLevel.CompareTo(y.unlockLevel);
        });
    }

    /// <summary>
    /// Sets each collection's collectedPercentage to owned cards over non-empty card slots, with
    /// ownership found by GetCardData. For example, 3 owned of 4 gives 0.75. A collection with no
    /// non-empty slots computes 0f/0f, which is NaN. The two counters are reset after each
    /// collection.
    /// </summary>
    private void SortCollectionsByClaimStatus(List<CollectionsMeta> collections)
    {
        int numberOfCards = 0;
        int numberOfCollectedCards = 0;
        foreach (CollectionsMeta coll in collections)
        {
            foreach (string card in coll.cards)
            {
                if (card != null && card != string.Empty)
                {
                   numberOfCards++;

                    CardMeta cardMeta = ServerData.Instance.cardsMetaList[card];
                    CardData cardData = GetCardData(cardMeta);

                    if (cardData != null)
                    {
                        numberOfCollectedCards++;
                    }
                }
                
            }

            coll.collectedPercentage = (float)numberOfCollectedCards / (float)numberOfCards;
            numberOfCards = 0;
            numberOfCollectedCards = 0;
        }

        // The negated comparison sorts in descending order, so the most complete collections come
        // first.
        collections.Sort(delegate (CollectionsMeta x, CollectionsMeta y) {
            return -x.collectedPercentage.CompareTo(y.collectedPercentage);
        });
    }

    /// <summary>
    /// Splits limited collections into running, undated and recently expired groups, then rewrites
    /// limitedCollections in that order.
    /// </summary>
    private void SortCollectionsByTimer(List<CollectionsMeta> collections)
    {
        List<CollectionsMeta> timedAvailable = new List<CollectionsMeta>();
        List<CollectionsMeta> timedFinished = new List<CollectionsMeta>();
        List<CollectionsMeta> timedExpired = new List<CollectionsMeta>();

        //collections with date
        foreach (CollectionsMeta coll in collections)
        {
            if(coll.isLimited)
            {
                // Dates in or before 2014, such as a default DateTime, count as undated and go to
                // timedFinished. For a dated collection, diff is the number of seconds until
                // expiry by server time. For example, expiry two days ahead gives 172800, which is
                // above 3, so it counts as running. Expiry three days ago gives -259200, which is
                // within -604800 (seven days), so it counts as expired. Expiry ten days ago falls
                // below that and is dropped from the list.
                if(coll.expiredAt.Year > 2014)
                {
                    float diff = (float)coll.expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;

                    if (diff > 3.0f)
                    {
                        if (!timedAvailable.Contains(coll))
                        {
                            timedAvailable.Add(coll);
                        }
                    }
                    else if (diff >= (-7f * 24f * 60f * 60f))
                    {
                        if (!timedExpired.Contains(coll))
                        {
                            timedExpired.Add(coll);
                        }
                    }
                }
                else
                {
                    if (!timedFinished.Contains(coll) )
                    {
                        timedFinished.Add(coll);
                    }
                }
            }
        }
        
        //sort available
        bool isDone = false;
        // A bubble sort into ascending remaining time, soonest expiry first. After each swap pass,
        // a second pass checks every adjacent pair and repeats the loop while any pair is still
        // out of order. Server time is read anew for each comparison.
        if(timedAvailable.Count > 1) {
            while(!isDone) {
                for(int i = 0; i < timedAvailable.Count - 1; i++)
                {
                    float diff1 = (float)timedAvailable[i].expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;
                    float diff2 = (float)timedAvailable[i + 1].expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;

                    if(diff1 > diff2)
                    {
                        CollectionsMeta holder = timedAvailable[i + 1];
                        timedAvailable[i + 1] = timedAvailable[i];
                        timedAvailable[i] = holder;
                    }
                }

                isDone = true;

                for(int i = 0; i < timedAvailable.Count - 1; i++) {
                    float diff1 = (float)timedAvailable[i].expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;
                    float diff2 = (float)timedAvailable[i + 1].expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;

                    if(diff1 > diff2) {
                        isDone = false;
                    }
                }
            }
        }

        // The badge counts running and undated collections but not expired ones.
        totalLimitedCollections = timedAvailable.Count + timedFinished.Count;

        // The badge is updated only when the count is positive, so a zero count does not hide it
        // here.
        if (totalLimitedCollections > 0)
        {
            UpdateLimitedCollectionsNoti();
        }

        // In the call from InitCollections, collections and limitedCollections are the same list,
        // so both lines clear it before the three groups are appended in order.
        collections.Clear();
        limitedCollections.Clear();

        foreach(CollectionsMeta coll in timedAvailable)
        {
            if (!limitedCollections.Contains(coll))
            {
                limitedCollections.Add(coll);
            }
        }

        foreach (CollectionsMeta coll in timedFinished)
        {
            if (!limitedCollections.Contains(coll))
            {
                limitedCollections.Add(coll);
            }
        }

        foreach(CollectionsMeta coll in timedExpired)
        {
            if (!limitedCollections.Contains(coll))
            {
                limitedCollections.Add(coll);
            }
        }
    }

    /// <summary>
    /// Adds the next page of up to amount panels for collections under panel. The panel's one extra
    /// child, "Load More Panel", is why childCount - 1 gives the number of collection panels
    /// already present. For example, with 12 collections: the first call with amount 5 builds
    /// indices 0 to 4. A load-more call with amount 2 sees 6 children and builds indices 5 and 6.
    /// Later, with 12 children, it builds only index 11.
    /// </summary>
    private void LoadCollections(List<CollectionsMeta> collections, GameObject panel, int amount, CollectionState state) {
        GameObject loadMorePanel = panel.transform.Find("Load More Panel").gameObject;
        Button loadMoreButton = loadMorePanel.GetComponentInChildren<Button>();
        loadMorePanel.SetActive(false);
        int total = 0;
        int curNumOfChild = panel.transform.childCount;

        int startIndex = 0;
        int endIndex = 0;

        if (collections.Count <= amount) {
            total = collections.Count;
        }
        else {
            total = amount;
        }

        if(curNumOfChild <= 1) {
            startIndex = 0;
            endIndex = total;
        }
        else {
            // Any panel without the load-more child, or with other extra children, would throw off
            // this index math.
            int remaining = collections.Count - (curNumOfChild - 1); //-1 because 1 is for 'loadmoreHolder'
            startIndex = curNumOfChild - 1;

            if(remaining > total) {
                endIndex = startIndex + total;
            }
            else {
                endIndex = collections.Count;
            }
        }

        for (int i = startIndex; i < endIndex; i++) {
            GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/CardCollections/Collection Panel")) as GameObject;
            CollectionDetail card = obj.GetComponent<CollectionDetail>();

            obj.transform.SetParent(panel.transform, false);
            // New panels go after existing ones. The load-more panel is moved back to the end
            // below.
            obj.transform.SetAsLastSibling();
            
            card.Init(collections[i], state);
        }

        //determine load more button
        curNumOfChild = panel.transform.childCount;
        // The button stays while some collections have no panel yet. Listeners are replaced rather
        // than added, so one click loads exactly one page of two. A click re-enters this method
        // with the same list and state.
        if((curNumOfChild - 1) < collections.Count) {
            loadMorePanel.SetActive(true);
            loadMorePanel.transform.SetAsLastSibling();

            loadMoreButton.onClick.RemoveAllListeners();
            loadMoreButton.onClick.AddListener(() => {
                LoadCollections(collections, panel, 2, state);
            });
        }
        else {
            loadMorePanel.SetActive(false);
        }

        // Refreshes the "none available" texts for all four panels, because a panel may just have
        // received its first entry.
        CheckNoCollections();

        
        // New image requests start only when no LoadImages run is in progress. Otherwise the new
        // run would reset the shared totalLoaded counter mid-batch.
        if (canLoadMore) {
            StartCoroutine(LoadImages(5));
        }
        
    }

    private void LoadMoreButton() {
        if (availCollImages.Count <= 0) {
            StartCoroutine(LoadImages(5));
        }
    }

    //for loading more card images
    private IEnumerator LoadMore() {
        while(!canLoadMore) {
            yield return null;
        }
        
        StartCoroutine(LoadImages(5));
    }

    /// <summary>
    /// Switches the parent objects, not the panels, so only one tab's container is visible.
    /// </summary>
    private void EnablePanel(GameObject panel) {
        availablePanel.transform.parent.gameObject.SetActive(false);
        lockedPanel.transform.parent.gameObject.SetActive(false);
        claimedPanel.transform.parent.gameObject.SetActive(false);
        limitedPanel.transform.parent.gameObject.SetActive(false);

        panel.transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Looks for a card with this meta id, first in myCards and then in myDeck, and returns the
    /// first match. It returns null when the player owns the card in neither. Each call is a linear
    /// scan, repeated for every card slot during the claim-status sort.
    /// </summary>
    private CardData GetCardData(CardMeta cardMeta) {
        CardData curr = null;

        foreach (KeyValuePair<string, CardData> entry in ServerData.Instance.my_player.myCards)
        {
            CardData card = entry.Value;

            if (card.cardMetaId == cardMeta.objectID) 
            {
                curr = card;
                break;
            }
        }

        if(curr == null)
        {
            foreach(KeyValuePair<string, CardData> entry in ServerData.Instance.my_player.myDeck)
            {
                CardData card = entry.Value;

                if(card.cardMetaId == cardMeta.objectID)
                {
                    curr = card;
                    break;
                }
            }
        }

        return curr;
    }

    //other functions
    private void EnableDisableTabs(bool enable) {
        if(!enable) {
            availableButton.enabled = false;
            lockedButton.enabled = false;
            claimedButton.enabled = false;
            limitedButton.enabled = false;
        }
        else {
            availableButton.enabled = true;
            lockedButton.enabled = true;
            claimedButton.enabled = true;
            limitedButton.enabled = true;
        }
    }

    /// <summary>
    /// Plays the tab sound only when Start found a GameSound on soundObj.
    /// </summary>
    public void TabChanging() {
        //sound
        if (sounds) { sounds.PlayTabSound(); }

        if(OnTabChange != null) {
            OnTabChange();
        }
    }

    public void SetFontColorToRed(Text text) {
        text.color = Color.red;
    }

    public void SetFontColorToGrey(Text text) {
        text.color = Color.grey;
    }

    //test function
    public void ActivateTutorial() {
        if(PlayerPrefs.HasKey("ActivateCCTutorial")) {
            PlayerPrefs.DeleteKey("ActivateCCTutorial");
        }

        ServerData.Instance.my_player.spinnerTutDone = false;
        ServerData.Instance.my_player.cardStealingTutDone = false;
        ServerData.Instance.my_player.lockTutDone = false;

        ServerData.Instance.my_player.savePlayer();
    }

    public void ActivateStealTutorial() {
        if(PlayerPrefs.HasKey("ActivateBFCTutorial")) {
            PlayerPrefs.DeleteKey("ActivateBFCTutorial");
        }

        // Uses the player field, which only CreateCollection sets, so it needs CreateCollection to
        // have run first.
        player.cardStealingTutDone = false;
        player.savePlayer();
    }

    /// <summary>
    /// Static, so it reaches the player through ServerData rather than the instance field.
    /// </summary>
    public static void ActivateLockTutorial() {
        if(PlayerPrefs.HasKey("ActivateLockTutorial")) {
            PlayerPrefs.DeleteKey("ActivateLockTutorial");
        }

        ServerData.Instance.my_player.lockTutDone = false;
        ServerData.Instance.my_player.savePlayer();
    }

    public void PlaceCollections(GameObject obj, GameObject parent) {
        obj.transform.SetParent(parent.transform, false);
    }

    /// <summary>
    /// Returns the distinct, non-empty card ids of unlocked collections the player has not claimed.
    /// Unlike InitCollections, it compares against seasonIdx and does not set limited collections
    /// apart. A limited collection whose level and season requirements are met is included.
    /// </summary>
    public static List<string> GetAllAvailableTarotCardsInCollection()
    {   
        int playerLevel = ServerData.Instance.my_player.level;
        int playerSeason = ServerData.Instance.my_player.seasonIdx;

        if(playerSeason < 1)
        {
            playerSeason = 1;
        }

        List<CollectionsMeta> totalCollections = ServerData.Instance.all_collections.cardCollections; //db data
        List<CollectionsMeta> tempCollections = new List<CollectionsMeta>();
        List<string> cards = new List<string>();

        //loop = sort out locked / available collections
        for (int i = 0; i < totalCollections.Count; i++)
        {
            if (playerLevel >= totalCollections[i].unlockLevel)
            {
                if (playerSeason >= totalCollections[i].unlockSeason)
                {
                    tempCollections.Add(totalCollections[i]);
                }
            }
        }

        foreach (string key in ServerData.Instance.my_player.collectionsDict.Keys)
        {
            string coldId = key;

            for (int i = 0; i < totalCollections.Count; i++)
            {
                if (coldId == totalCollections[i].objectID)
                {
                    if (tempCollections.Contains(totalCollections[i]))
                    {
                        tempCollections.Remove(totalCollections[i]);
                    }

                    break;
                }
            }
        }

        foreach(CollectionsMeta collection in tempCollections)
        {
            foreach(string card in collection.cards)
            {
                if(card != null && card != string.Empty && !cards.Contains(card)) //card in layout
                {
                    cards.Add(card);
                }
            }
        }

        return cards;
    }

    public List<CollectionDetail> VisibleCollections() {
        //get visible collections
        List<CollectionDetail> coll = new List<CollectionDetail>();
        foreach(Transform obj in availablePanel.transform) {
            CollectionDetail col = obj.GetComponent<CollectionDetail>();

            if(col != null) {
                coll.Add(col);
            }
        }

        float verticalValue = availablePanel.GetComponentInParent<ScrollRect>().verticalNormalizedPosition;
        float unit = 1.0f / coll.Count;
        int startIndex = (int)((1.0f - verticalValue) / unit);

        return null;
    }

    public void CheckImages() {
        int total = 0;
        foreach(Image n in availImages) {
            if(n.gameObject.activeInHierarchy) {
                if(n.sprite.name == "backcard") {
                    total++;
                }
            }
        }
    }

    /// <summary>
    /// Requests sprites for queued images amountAtOnce at a time and waits for each batch before
    /// the next. For example, 12 queued with a batch of 5 gives batches of 5, 5 and 2. If
    /// totalLoaded never reaches a batch's size, the coroutine stays waiting and canLoadMore stays
    /// false.
    /// </summary>
    public IEnumerator LoadImages(int amountAtOnce)
    {
        int count = 0;

        totalLoaded = 0;

        canLoadMore = false;

        //collections only
        while(availCollImages.Count > 0)
        {
            CollectionImages collImg = availCollImages[0];

            int amount = 0;
            if(availCollImages.Count < amountAtOnce)
            {
                amount = availCollImages.Count;
            }
            else
            {
                amount = amountAtOnce;
            }

            for (int i = 0; i < amount; i++)
            {
                // Always index 0, because each request is followed by RemoveAt(0), which shifts
                // the next entry forward.
                availCollImages[0].cardMeta.loadImageToSprite(null, availCollImages[0].image, availCollImages[0].frameType);
                availCollImages.RemoveAt(0);
            }

            while(totalLoaded < amount)
            {
                yield return null;
            }

            // Reset so the next batch counts only its own loads.
            totalLoaded = 0;
        }

        canLoadMore = true;
        availCollImages = new List<CollectionImages>();
    }

    /// <summary>
    /// A child count above 1 means at least one collection panel besides the load-more panel.
    /// </summary>
    public void CheckNoCollections() {
        if(availablePanel.transform.childCount > 1) {
            availNotAvailText.gameObject.SetActive(false);
        }
        else {
            availNotAvailText.gameObject.SetActive(true);
        }

        if(lockedPanel.transform.childCount > 1) {
            lockedNotAvailText.gameObject.SetActive(false);
        }
        else {
            lockedNotAvailText.gameObject.SetActive(true);
        }

        if(claimedPanel.transform.childCount > 1) {
            claimNotAvailText.gameObject.SetActive(false);
        }
        else {
            claimNotAvailText.gameObject.SetActive(true);
        }

        if(limitedPanel.transform.childCount > 1) {
            limitedNotAvailText.gameObject.SetActive(false);
        }
        else {
            limitedNotAvailText.gameObject.SetActive(true);
        }
    }

    //tabs
    public void GoToLimited() {
        availablePanel.transform.parent.gameObject.SetActive(false);
        lockedPanel.transform.parent.gameObject.SetActive(false);
        claimedPanel.transform.parent.gameObject.SetActive(false);
        limitedPanel.transform.parent.gameObject.SetActive(true);

        availableButton.interactable = true;
        lockedButton.interactable = true;
        claimedButton.interactable = true;
        limitedButton.interactable = false;

        SetFontColorToRed(limitedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(availableButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(lockedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(claimedButton.gameObject.GetComponentInChildren<Text>());

        //sound
        TabChanging();

        if (!limitedLoaded)
        {
            limitedLoaded = true;
            LoadCollections(limitedCollections, limitedPanel, 5, CollectionState.AVAILABLE);
        }
    }

    /// <summary>
    /// Its first page holds three collections rather than five.
    /// </summary>
    public void GoToLocked() {
        availablePanel.transform.parent.gameObject.SetActive(false);
        lockedPanel.transform.parent.gameObject.SetActive(true);
        claimedPanel.transform.parent.gameObject.SetActive(false);
        limitedPanel.transform.parent.gameObject.SetActive(false);

        availableButton.interactable = true;
        lockedButton.interactable = false;
        claimedButton.interactable = true;
        limitedButton.interactable = true;

        SetFontColorToGrey(limitedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(availableButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToRed(lockedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(claimedButton.gameObject.GetComponentInChildren<Text>());

        //sound
        TabChanging();

        if (!lockedLoaded)
        {
            lockedLoaded = true;
            LoadCollections(lockedCollections, lockedPanel, 3, CollectionState.LOCKED);
        }
    }

    public void GoToClaim() {
        availablePanel.transform.parent.gameObject.SetActive(false);
        lockedPanel.transform.parent.gameObject.SetActive(false);
        claimedPanel.transform.parent.gameObject.SetActive(true);
        limitedPanel.transform.parent.gameObject.SetActive(false);

        availableButton.interactable = true;
        lockedButton.interactable = true;
        claimedButton.interactable = false;
        limitedButton.interactable = true;

        SetFontColorToGrey(limitedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(availableButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(lockedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToRed(claimedButton.gameObject.GetComponentInChildren<Text>());

        //sound
        TabChanging();

        if (!claimedLoaded)
        {
            claimedLoaded = true;
            LoadCollections(claimedCollections, claimedPanel, 5, CollectionState.CLAIMED);
        }
    }

    public void GoToAvailable() {
        availablePanel.transform.parent.gameObject.SetActive(true);
        lockedPanel.transform.parent.gameObject.SetActive(false);
        claimedPanel.transform.parent.gameObject.SetActive(false);
        limitedPanel.transform.parent.gameObject.SetActive(false);

        availableButton.interactable = false;
        lockedButton.interactable = true;
        claimedButton.interactable = true;
        limitedButton.interactable = true;

        SetFontColorToGrey(limitedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToRed(availableButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(lockedButton.gameObject.GetComponentInChildren<Text>());
        SetFontColorToGrey(claimedButton.gameObject.GetComponentInChildren<Text>());

        //sound
        TabChanging();

        if(!availLoaded)
        {
            availLoaded = true;
            LoadCollections(availableCollections, availablePanel, 5, CollectionState.AVAILABLE);
        }
    }

    /// <summary>
    /// Shows the count of running and undated limited collections on the badge, or hides the badge
    /// when the count is zero.
    /// </summary>
    private void UpdateLimitedCollectionsNoti()
    {
        //enable noti

        if (totalLimitedCollections > 0)
        {
            limitedNotiImage.SetActive(true);

            limitedNotiImage.GetComponentInChildren<Text>().text = totalLimitedCollections.ToString();
        }
        else
        {
            limitedNotiImage.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the flags in memory only. Unlike the Activate methods, it makes no savePlayer call.
    /// </summary>
    private void DisableCollectionsTutorial()
    {
        player.spinnerTutDone = true;
        player.cardStealingTutDone = true;
        player.lockTutDone = true;
    }

    public void EnableDisableBlocker(bool enabled)
    {
        // A Unity object's bool test also catches a blocker that has been destroyed.
        if (blocker)
        {
            blocker.SetActive(enabled);
        }
    }

    /// <summary>
    /// Set by CreateCollection each time it runs, from whether the tutorial component was enabled.
    /// </summary>
    public bool isTutorialModeOn = false;

    public bool spinTut = false;
    public bool battleTut = false;
    public bool profileTut = false;

    #region Sounds
    private GameSound sounds;
    #endregion
}
