/*
 * Runs one timed hidden-object round as a state machine that Update advances once per frame. It
 * waits for server data, then builds the round: which background, which items, the time limit, the
 * turn limit and the bottom item panel. It then plays an intro, runs the touch loop and settles
 * rewards at game over. The countdown, hints, out-of-time offers and scoring all read and change
 * the same fields: timerCountDown, numTurns, foundItems and state. Dialogs and tutorial coroutines
 * hand control back through callbacks that call setState. Every state change must go through
 * setState, because it resets subState and the touch input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class HiddenGame : MonoBehaviour
{
    public SpriteRenderer BG;
    public SpriteRenderer panel;
    public SpriteRenderer hint;
    public SpriteRenderer hintArea;
    /// <summary>
    /// Thumbnail slots in the bottom panel. handleInit indexes this array for each item below six,
    /// so it needs an entry for every item shown.
    /// </summary>
    public GameObject[] shownItemPosArr;

    public TextMesh timeMesh;
    public TextMesh turnsMesh;
    public TextMesh itemsMesh;
    public TextMesh gameStatus;

    public Transform modePos1;
    public Transform modePos2;
    /// <summary>
    /// Parents of timeMesh and turnsMesh. Start records where they belong before moving them to the
    /// mode positions, so the intro can slide them back to clockFinalPos and heartFinalPos.
    /// </summary>
    GameObject clockObj;
    GameObject heartObj;
    Vector3 clockFinalPos;
    Vector3 heartFinalPos;
    public BackButton backBtn;
    public RewardsPF rewardWindow;
    public ParticleSystem hintPartles;
    public GameObject introBG;
    public GameObject itemPanel;
    public TextMesh introText;
    public TextMesh modesText;
    public FadeOut removedTimeFadeOut;
    public GenericMsgScr outOfTimeDialog;
    public GenericMsgScr youNeedDialog;
    public SpriteRenderer gameEndFadeOut;
    public GenericMsgScr tutorialPanelScr;
    public GameObject tutorialBtnObj;
    public GameObject backBtnObj;
    public TextMesh BGloadText;

    /// <summary>
    /// Where the floating "-10" label starts. handleHint puts the label back here before each
    /// replay.
    /// </summary>
    Vector3 removedTimeStartPos;
    /// <summary>
    /// Original particle lifetime. A first-level hint restores it and any repeated hint halves it.
    /// </summary>
    float hintPartlesStartLifetime;
    FadeOut introFadeOut;
    ServerData srvr;
    PlayerQuestData playerQuestData;
    SubLocationMeta subLocationMeta;
    PlayerData player;
    AudioSource sound;
    public AudioClip a_clock;
    public AudioClip a_hintBtn;
    public AudioClip a_missedObj;
    public AudioClip a_revealObj;
    /// <summary>
    /// Holds the items in findItemList order. handleHint always targets the first entry that is not
    /// yet found, and the tutorial's arrow relies on that being index 0.
    /// </summary>
    private List<HOScript> HOScriptList = new List<HOScript>();
    /// <summary>
    /// Filled by handleInit with five backgrounds. selMetaIndex indexes this list, and the
    /// background is named "BG" + (selMetaIndex + 1).
    /// </summary>
    private List<HOMeta> HOMetaList = new List<HOMeta>();
    Vector3 hintAreaScale;
    HOScript activeItem;
    int selMetaIndex = 0;

    /// <summary>
    /// Seconds left in the round. totalCountDownTime keeps the starting value after server
    /// overrides, and game-over scoring compares the remaining time against it.
    /// </summary>
    float timerCountDown = 0f;
    float totalCountDownTime = 0f;
    /// <summary>
    /// Seconds a hint costs. Below showRedTime the clock flashes and the hint button dims. Below
    /// hintTimeLimit hints are refused, so between 15 and 20 seconds the button looks dimmed but
    /// still works.
    /// </summary>
    int hintTimeOffset = 10;
    int showRedTime = 20;
    int hintTimeLimit = 15;
    /// <summary>
    /// Maps an item object's name, which is its item number, to the check-mark sprite on its panel
    /// thumbnail. Dictionary.Add throws on a repeated key, so the item numbers in one round must be
    /// distinct.
    /// </summary>
    Dictionary<string, SpriteRenderer> shownItemLink = new Dictionary<string, SpriteRenderer>();
    /// <summary>
    /// Step used by the intro slide. It is set once from one frame's deltaTime and then grows by
    /// 10% every frame.
    /// </summary>
    float moveSpeed = 0;
    /// <summary>
    /// Step counter inside the current state. setState resets it, and handleMain also resets it
    /// whenever the touch classification changes.
    /// </summary>
    int subState = 0;
    const int s_serverLoad = 0;
    const int s_init = 1;
    const int s_intro = 2;
    const int s_main = 3;
    const int s_gameOver = 4;
    const int s_idle = 5;
    const int s_inAppCheck = 6;
    const int s_tutorial = 7;
    const int ts_idle = 0;
    const int ts_zooming = 1;
    const int ts_tapped = 2;
    const int ts_dragging = 3;
    /// <summary>
    /// Current value from the s_ constants. Update dispatches only serverLoad, init, intro, main,
    /// gameOver and inAppCheck, so s_idle and s_tutorial do nothing per frame and the timer stops
    /// while they are active.
    /// </summary>
    int state = 0;
    /// <summary>
    /// Turns left. A tap that hits nothing costs one turn. Reaching zero or less ends the round
    /// only when enableTurns is true.
    /// </summary>
    int numTurns = 5;
    int foundItems = 0;
    int totalItems = 0;
  
    float cameraZ;
    /// <summary>
    /// Cached copy of player.gold. The s_inAppCheck state compares it with the live value to notice
    /// that a purchase has added gold.
    /// </summary>
    int playerGold = 0;
    /// <summary>
    /// The lowest-itemValue gold pack. handleInit picks it once, and its bundleName and price
    /// replace the default values in the next two fields.
    /// </summary>
    StoreData realMoneyStoreItem;
    /// <summary>
    /// One-based item numbers, which are also the prefab names under the background's resource
    /// folder. Both ways of filling it cap it at six entries.
    /// </summary>
    List<int> findItemList = new List<int>();
    string itemPackName = "200";
    float itemPrice = 1.99f;
    Color colorHalfAlpha = new Color(1f, 1f, 1f, .5f);
    Color colorFullAlpha = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Counts down flashTimeAmt seconds between toggles of the red clock text.
    /// </summary>
    float flashTimer = 0f;
    float flashTimeAmt = .5f;
    bool showRed = false;
    /// <summary>
    /// Never reset in this class, so the clock warning clip plays at most once for this component's
    /// lifetime.
    /// </summary>
    bool playOnce;
    GameMusic gameMusic;
    public int totalWins = 0;
    /// <summary>
    /// PlayerPrefs flags where 1 means show the tutorial. The main tutorial clears its flag on its
    /// last step and the zoom tip clears its flag as soon as it is shown.
    /// </summary>
    int showHiddenObjectTutorial = 1;
    int showHiddenObjectZoomTutorial = 1;
    /// <summary>
    /// Overwritten from Values.bonusTimeGoldCost in handleInit. bonusTurnsAmount is recomputed
    /// there as 60% of the starting turns.
    /// </summary>
    int bonusTimeGoldCost = 15;
    int bonusTurnsAmount = 3;
    /// <summary>
    /// Cleared when the sub-location supplies its own item list for a quest with no rewards earned
    /// yet. Otherwise handleInit draws six random items.
    /// </summary>
    bool useRandom = true;
    bool enableTurns = true;
    /// <summary>
    /// Time spent waiting for the background image. handleIntro asks for the image again every 10
    /// seconds.
    /// </summary>
    float BGLoadTimer = 0f;
    float soundVolume = 1f;
    #region touch and zooming
    Vector3 startPoint1;
    Vector3 startPoint2;
    float startDistance = 0;
    /// <summary>
    /// cameraBG's z is always maxCameraZ + zoomAmount, with zoomAmount clamped to 0..3, so z stays
    /// between -6.17 and -3.17. handleBGBoarders also uses this value as the fully zoomed-out
    /// depth.
    /// </summary>
    float maxCameraZ = -6.17f;

    /// <summary>
    /// zoomAmtPrevious is the zoom level when the current gesture started. A pinch adds to it
    /// rather than replacing it.
    /// </summary>
    float zoomAmount;
    float zoomAmtPrevious;
    /// <summary>
    /// Layer given to spawned items and to miss markers.
    /// </summary>
    int cameraBGLayer = 9;
    int touchZDistance = 15;

    public Camera cameraBG;
    /// <summary>
    /// Camera position when the current touch state began. Drag offsets are added to this position
    /// instead of to the moving camera.
    /// </summary>
    Vector3 cameraBGPrevPosition;

    int touchState;
    int prevTouchState;
    #endregion

    /// <summary>
    /// Taps that hit nothing. The third one triggers the one-time zoom tip.
    /// </summary>
    int missedTurnCount = 0;

    string tutMsg1 = "Tutorial\n" +
        "Find the below items to win! It's game over when you run out of time or turns.";
    string tutMsgHint1 = "Let's find the first item using a hint. Tap the hint button.";
    string tutMsgHint2 = "Great! Let's tap hint again and shrink it's size. Tap hint again.";
    string tutMsgHint3 = "Nice! Here is the item. Tap it to mark it completed.";
    string tutMsgHint4 = "Great! 1 down 5 to go. Have fun!\n" +
        "NOTE: The below items are shown horizontally but the angle can differ on the screen. ";
    string tutMsgZoom = "Can't find the items? Zoom in or out to get a closer look. Use two fingers to zoom in.";
    /// <summary>
    /// Tutorial step, from t_tutorialInit up to t_tutorialHint4. handleTutorialTouch keeps running
    /// while the step is below t_tutorialHint4.
    /// </summary>
    public int tutorialState = -1;
    int t_tutorialInit = 1;
    int t_tutorialHint1 = 2;
    int t_tutorialHint2 = 3;
    int t_tutorialHint3 = 4;
    int t_tutorialHint4 = 5;
    public GenericMsgScr tutorialGenericMsgScr;
    public int t_idle = 0;
    public arrowBounce arrowTutorial;
    public List<GameObject> arrowList = new List<GameObject>();
    public AnimateComponent animationHand;
    /// <summary>
    /// Captures the scene values that later steps restore or animate: hint box scale, particle
    /// lifetime, the "-10" label position and the final positions of the clock and heart. It then
    /// swaps those icons into the intro slots and starts in s_serverLoad. BG is made transparent
    /// and its sprite is cleared, so handleIntro can tell when the loaded image has arrived.
    /// </summary>
    void Start()
    {
        debugIgnoreServer = false;
        debuging = false;
        debugReverseTouch = false;
        srvr = ServerData.Instance;
        Util.aspectPos(BG.gameObject,true,true,false);
        Util.aspectPos(panel.gameObject, true,true,false);
        Util.aspectPos(hintArea.gameObject,true,true,false);
        Util.aspectPos(introBG, true,true,false);
        Util.aspectPos(tutorialBtnObj, false, true, false);
        Util.aspectPos(tutorialPanelScr.gameObject,true,true,false);

        hintAreaScale = hintArea.transform.localScale;
        hintPartlesStartLifetime = hintPartles.startLifetime;
        hintArea.gameObject.SetActive(false);
        removedTimeStartPos = removedTimeFadeOut.transform.position;
        // The label shows the hint cost, for example "-10".
        removedTimeFadeOut.transform.GetComponent<TextMesh>().text = "-" + hintTimeOffset;
        introFadeOut = introBG.GetComponent<FadeOut>();
        introBG.SetActive(true);
        flashTimer = flashTimeAmt;
        // This parent is heartObj, which handleInit shows again only when turns are enabled.
        turnsMesh.transform.parent.gameObject.SetActive(false);

        clockObj = timeMesh.transform.parent.gameObject;
        clockFinalPos = clockObj.transform.position;
        heartObj = turnsMesh.transform.parent.gameObject;
        heartFinalPos = heartObj.transform.position;
        // The heart starts at modePos1 and the clock at modePos2. When turns are off, handleInit
        // moves the clock into modePos1 instead.
        heartObj.transform.position = modePos1.position;
        clockObj.transform.position = modePos2.position;
        setState(s_serverLoad);
        if (GameObject.Find("musicObj") != null)
        {
            gameMusic = GameObject.Find("musicObj").GetComponent<GameMusic>();
        }
        if (GameObject.Find("soundObj") != null)
        {
            sound = GameObject.Find("soundObj").GetComponent<AudioSource>();
            soundVolume = sound.volume;
        }
        // Missing keys fall back to the field defaults of 1, so a first install shows both
        // tutorials.
        showHiddenObjectTutorial = PlayerPrefs.GetInt("showHiddenObjectTutorial", showHiddenObjectTutorial);
        showHiddenObjectZoomTutorial = PlayerPrefs.GetInt("showHiddenObjectZoomTutorial", showHiddenObjectZoomTutorial);
        // handleIntro fades this alpha up from 0 by 0.1 per frame once a sprite is present.
        BG.renderer.material.color = new Color(1f,1f,1f,0f);
        BG.GetComponent<SpriteRenderer>().sprite = null;
        cameraBGPrevPosition = cameraBG.transform.position;
    }
   
    /// <summary>
    /// Calls at most one state handler per frame. s_inAppCheck stays here while an out-of-time or
    /// purchase dialog is open and only polls the player's gold.
    /// </summary>
    void Update()
    {
        if (state == s_serverLoad)
        {
            if (Values.serverInitComplete() || debugIgnoreServer)
            {
                setState(s_init);
            }
        }
        else if (state == s_init)
        {
            handleInit();
        }
        else if (state == s_intro)
        {
            handleIntro();
        }
        else if (state == s_main)
        {
            handleMain();
        }
        else if (state == s_gameOver)
        {
            handleGameOver();
        }
        else if (state == s_inAppCheck)
        {
            if (player != null)
            {
                // Gold went up while the offer was open, which is how a finished purchase is
                // noticed. The cache is refreshed, the offer is shown again with the new balance,
                // and then the state is set to s_main.
                if (playerGold < player.gold)
                {
                    playerGold = player.gold;
                    timerEnded();
                    setState(s_main);
                }
            }
        }
    }
    bool debuging = true;
    /// <summary>
    /// Builds the round in a fixed order: the background table and defaults, then server overrides
    /// for background, items, time and turns, then a random item list if none was given. It then
    /// instantiates every item, builds the panel thumbnails, places the panel and moves to s_intro.
    /// It runs once, because it ends by changing state.
    /// </summary>
    void handleInit()
    {
        // numItems is how many item prefabs each background has. missingItems lists numbers that
        // random picks skip.
        HOMeta hOMetaBg1 = new HOMeta();
        hOMetaBg1.BGName = "BG1";
        hOMetaBg1.numItems = 32;
        HOMetaList.Add(hOMetaBg1);
        hOMetaBg1 = new HOMeta();
        hOMetaBg1.BGName = "BG2";
        hOMetaBg1.numItems = 40;
        hOMetaBg1.missingItems = new int[]{3,8,9,10,11,17,18,19,20,22,28,29,34,35};
        HOMetaList.Add(hOMetaBg1);
        hOMetaBg1 = new HOMeta();
        hOMetaBg1.BGName = "BG3";
        hOMetaBg1.numItems = 42;
        hOMetaBg1.missingItems = new int[] { 26, 27, 30 };
        HOMetaList.Add(hOMetaBg1);
        hOMetaBg1 = new HOMeta();
        hOMetaBg1.BGName = "BG4";
        hOMetaBg1.numItems = 36;
        hOMetaBg1.missingItems = new int[] { 23 };
        HOMetaList.Add(hOMetaBg1);
        hOMetaBg1 = new HOMeta();
        hOMetaBg1.BGName = "BG5";
        hOMetaBg1.numItems = 17;
        hOMetaBg1.missingItems = new int[] { 10 };
        HOMetaList.Add(hOMetaBg1);
        // Defaults are 120 seconds and 5 turns. The server values below can replace them.
        timerCountDown = 120;
        numTurns = 5;
        bonusTimeGoldCost = Values.bonusTimeGoldCost;

        //If server is initiated.. load the needed files.
        if (!debugIgnoreServer)
        {
            // When debugIgnoreServer is true, or there is no current sub-location, the defaults
            // stand, and player, playerQuestData and subLocationMeta stay null.
            if (srvr.getCurSubLocation() != null)
            {
                subLocationMeta = srvr.getCurSubLocation();
                player = srvr.my_player;
                playerGold = player.gold;

                // playerQuestData stays null when the player has no record for this quest. Later
                // checks treat null the same as having no rewards yet.
                if (player.questsDict.ContainsKey(subLocationMeta.questMapObjectId))
                {
                    playerQuestData = player.questsDict[subLocationMeta.questMapObjectId];
                }

                // Requires the store to list at least one gold pack, because the list's first
                // element is read after sorting.
                if (realMoneyStoreItem == null)
                {
                    List<StoreData> lstDataGems = new List<StoreData>();
                    foreach (StoreData sD in srvr.store.storeData)
                    {
                        if (sD.type == storePackType.gold)
                        {
                            lstDataGems.Add(sD);
                        }

                    }
                    // Ascending by itemValue, so element 0 is the smallest pack. For example,
                    // values 200, 500 and 1200 select the 200 pack.
                    lstDataGems.Sort((StoreData x, StoreData y) => x.itemValue.CompareTo(y.itemValue));
                    realMoneyStoreItem = lstDataGems[0];
                    itemPackName = realMoneyStoreItem.bundleName;
                    itemPrice = realMoneyStoreItem.price;
                }

                if (subLocationMeta.hiddenObjItems != null)
                {
                    // The first entry is a one-based background number and is accepted only from 1
                    // to HOMetaList.Count. For example, 3 gives selMetaIndex 2, which is BG3. Any
                    // other value keeps BG1.
                    if (subLocationMeta.hiddenObjItems.Count > 0 && HOMetaList.Count>=subLocationMeta.hiddenObjItems[0] && subLocationMeta.hiddenObjItems[0]>0)
                    {
                        selMetaIndex = subLocationMeta.hiddenObjItems[0]-1;
                    }
                    // Entries 1 to 6 are fixed item numbers, used only while no reward has been
                    // earned. Numbers above the background's numItems are dropped. For example,
                    // [2, 5, 41, 7] on BG2, which has 40 items, gives findItemList {5, 7} and a
                    // two-item round.
                    if (subLocationMeta.hiddenObjItems.Count > 1 && (playerQuestData == null || playerQuestData.rewardsArray.Count == 0))
                    {
                        useRandom = false;
                        for (int i = 1; i < Math.Min(subLocationMeta.hiddenObjItems.Count,7); i++)
                        {
                            if (subLocationMeta.hiddenObjItems[i] <= HOMetaList[selMetaIndex].numItems)
                            {
                                findItemList.Add(subLocationMeta.hiddenObjItems[i]);
                            }
                        }
                    }
                    // Entry 0 replaces the time limit only when it is above 15 seconds. Entry 1
                    // sets the turns: a positive value is used as is, and zero turns the limit
                    // off. A negative value turns the limit off on a first play; on later plays
                    // its absolute value is used, so -4 means 4 turns.
                    if (subLocationMeta.battleDifficulty != null)
                    {
                        if (subLocationMeta.battleDifficulty.Count > 0 && subLocationMeta.battleDifficulty[0] > 15)
                        {
                            timerCountDown = subLocationMeta.battleDifficulty[0];
                        }
                        if (subLocationMeta.battleDifficulty.Count > 1)
                        {
                            if (subLocationMeta.battleDifficulty[1] <=0)
                            {
                                if (playerQuestData == null || playerQuestData.rewardsArray.Count == 0 || subLocationMeta.battleDifficulty[1] == 0)
                                {
                                    enableTurns = false;
                                }
                                else
                                {
                                    numTurns = -1 * subLocationMeta.battleDifficulty[1];
                                }
                            }
                            else
                            {
                                numTurns = subLocationMeta.battleDifficulty[1];
                            }
                        }
                    }
                }
                // Analytics start event named "S_HO_<episode>_<location>", with the count of
                // rewards already earned when it is known.
                Dictionary<string, object> dict = new Dictionary<string, object>();
                string valString = "S" + "_" + "HO" + "_" + subLocationMeta.episode + "_" + subLocationMeta.locationName;
                dict.Add("questResult", valString);
                if (playerQuestData != null && playerQuestData.rewardsArray != null)
                {
                    dict.Add("thisReward", playerQuestData.rewardsArray.Count);
                }
                Util.LogEvents(Values.al_quest, dict);
            }
        }
        
        totalCountDownTime = timerCountDown;
        // Truncated 60% of the starting turns. For example, 5 turns gives 3 bonus turns and 7
        // gives 4.
        bonusTurnsAmount = (int)(numTurns *.6f);
        heartObj.SetActive(enableTurns);
        // Without turns, the heart stays hidden and the clock takes the heart's intro slot.
        if (!enableTurns)
        {
            modesText.text = "Mode:";
            clockObj.transform.position = modePos1.position;
        }
        cameraZ = Camera.main.transform.position.z*-1;
        // Size of a server-given list. The random branch below replaces it with 6.
        totalItems = findItemList.Count;
        timeMesh.text = setClockTime(timerCountDown);
        HOMeta curHOMeta = HOMetaList[selMetaIndex];
        // Starts fetching the background image. handleIntro waits for the sprite and retries the
        // load.
        loadBackground();
        // Draws six distinct numbers. tempList starts with the background's missingItems and grows
        // with each pick, so repeats and missing items are redrawn. Every table entry leaves at
        // least six usable numbers, which the retry loop needs to end; BG5 has 16.
        if (useRandom)
        {
            List<int> tempList = new List<int>();
            totalItems = 6;
            findItemList.Clear();
            if (curHOMeta.missingItems != null)
            {
                for (int i = 0; i < curHOMeta.missingItems.Length; i++)
                {
                    tempList.Add(curHOMeta.missingItems[i]);
                }
            }

            int rndNum;
            for (int i = 0; i < Math.Min(totalItems,6); i++)
            {
                // The integer Random.Range excludes its upper bound, so this yields 1 to numItems.
                rndNum = UnityEngine.Random.Range(0, curHOMeta.numItems) + 1;
                while (tempList.Contains(rndNum))
                {
                    rndNum = UnityEngine.Random.Range(0, curHOMeta.numItems) + 1;
                }
                findItemList.Add(rndNum);
                tempList.Add(rndNum);
            }
        }
        setItemsText(foundItems);
        setTurns(numTurns);

        // Each item is loaded from "prefabs/hiddenObject/BG<n>/<number>". Removing "(Clone)"
        // leaves the bare number as the name, which shownItemLink uses as its key.
        for (int i = 0; i < findItemList.Count; i++)
        {
            Debug.Log(findItemList[i]);
            GameObject newObj = (GameObject)Instantiate(Resources.Load("prefabs/hiddenObject/BG" + (selMetaIndex + 1) + "/" + findItemList[i]));
            newObj.name = newObj.name.Replace("(Clone)", string.Empty);
            // Items start with the renderer off. Taps count only when renderer.enabled equals
            // debugReverseTouch, and finding an item flips it visible.
            newObj.renderer.enabled = debugReverseTouch;
            newObj.layer = cameraBGLayer;
            HOScript hoScript = newObj.GetComponent<HOScript>();
            hoScript.init(this);
            Util.aspectPos(newObj, true, true,true);
            HOScriptList.Add(hoScript);
           // Both ways of building the list cap it at six items, so every item gets a thumbnail
           // and a shownItemLink entry.
           if (i < 6)
           {
               GameObject newItemObj = (GameObject)Instantiate(Resources.Load("prefabs/hiddenObject/itemBG"));
               HOScript tempScript = newObj.GetComponent<HOScript>();
               newItemObj.transform.SetParent(itemPanel.transform,false);
               Util.aspectPos(newItemObj, true, true, false);
               newItemObj.transform.position = shownItemPosArr[i].transform.position;

               SpriteRenderer revealItemBG = newItemObj.transform.FindChild("itemImg").GetComponent<SpriteRenderer>();
               revealItemBG.sprite = newObj.GetComponent<SpriteRenderer>().sprite;
               Debug.Log(revealItemBG.sprite.bounds.size);
               Debug.Log(newItemObj.renderer.bounds.size);
               Debug.Log(newItemObj.GetComponent<SpriteRenderer>().sprite.bounds.size);
               // Fits the sprite inside the itemBG frame while keeping its aspect ratio, by taking
               // the smaller of the width and height ratios. For example, a 1×1 frame and a 2×0.5
               // sprite give ratios 0.5 and 2, so the scale is 0.5.
               Vector3 originalScale = revealItemBG.transform.localScale;
               float newScale = newItemObj.renderer.bounds.size.x / (revealItemBG.GetComponent<SpriteRenderer>().sprite.bounds.size.x);
               if (newScale> (newItemObj.renderer.bounds.size.y / revealItemBG.GetComponent<SpriteRenderer>().sprite.bounds.size.y))
               {
                   newScale = newItemObj.renderer.bounds.size.y / (revealItemBG.GetComponent<SpriteRenderer>().sprite.bounds.size.y);
               }
               revealItemBG.transform.localScale = new Vector3(originalScale.x*newScale, originalScale.y * newScale,1f);
               // Shows a black silhouette. Finding the item fades in the isComplete mark, not this
               // image.
               revealItemBG.color = new Color(0f, 0f, 0f, 1f);
               shownItemLink.Add(newObj.name, newItemObj.transform.FindChild("isComplete").GetComponent<SpriteRenderer>());
           }
        }
        // Starts the panel offset up and to the left of the camera. handleIntro slides it to the
        // camera's x and y at z 0, and its finish check compares with Vector3.zero, so the two
        // agree only while the main camera sits at x = 0, y = 0.
        itemPanel.transform.position = new Vector3( - 1.46f + Camera.main.transform.position.x, 3f + Camera.main.transform.position.y,0);
        Util.aspectPos(itemPanel, false, true, false);
        setState(s_intro);
    }

    /// <summary>
    /// Switches every item object on or off. Items are off while an out-of-time offer is shown and
    /// back on after a bonus is bought.
    /// </summary>
    void enableItems(bool activeState)
    {
        for (int i = 0; i < HOScriptList.Count; i++)
        {
            HOScriptList[i].gameObject.SetActive(activeState);
        }
    }
    /// <summary>
    /// Called once per main frame. It subtracts frame time and clamps at 0, then dims the hint
    /// button and flashes the clock red every 0.5 seconds below showRedTime. At 19.7 seconds, for
    /// example, the text alternates between plain and &lt;color=red&gt; rich text. Once the time is
    /// already 0 on entry, it announces time up, closes any purchase dialog and opens the offer.
    /// </summary>
    void countDown()
    {
        if (timerCountDown > 0)
        {
            timerCountDown -= Time.deltaTime;
            if (timerCountDown < 0)
            {
                timerCountDown = 0;
            }
            if (timerCountDown >= showRedTime)
            {
                hint.color = colorFullAlpha;
            }
            else
            {
                hint.color = colorHalfAlpha;
            }
            string addStr = string.Empty;
            if (timerCountDown < showRedTime)
            {
                if (!playOnce)
                {
                    AudioSource.PlayClipAtPoint(a_clock, Vector3.zero, soundVolume);
                    playOnce = true;
                }
                flashTimer -= Time.deltaTime;
                if (flashTimer < 0)
                {
                    showRed = !showRed;
                    flashTimer = flashTimeAmt;
                }
            }
            if (showRed)
            {
                addStr = "<color=red>";
            }
            addStr += setClockTime(timerCountDown);
            if (showRed)
            {
                addStr += "</color>";
            }
            timeMesh.text = addStr;
        }
        else
        {
            gameStatus.text = "Time is up!";
            youNeedDialog.close();
            timerEnded();
        }
    }
    /// <summary>
    /// Formats timerCountDown, which both callers pass, as mm:ss with the fraction dropped. For
    /// example, 125.8 becomes 125 and then "02:05". The % 3600 step drops whole hours.
    /// </summary>
    string setClockTime(float second)
    {
        int returnMin = (int)(timerCountDown % 3600) / 60;
        int returnSec = (int)(timerCountDown % 3600) % 60;
        return returnMin.ToString("00") + ":" + returnSec.ToString("00");
    }

    /// <summary>
    /// Shared end point for time up, running out of turns and declining a purchase. It disables the
    /// items, enters s_inAppCheck so Update can notice gold increases, and shows the bonus offer
    /// with its No and Yes callbacks.
    /// </summary>
    void timerEnded()
    {
        Debug.Log("timerEnded");
        enableItems(false);
        setState(s_inAppCheck);
        outOfTimeDialog.init("You have " + playerGold + Environment.NewLine +
            "Get 60 seconds and " + bonusTurnsAmount + " turns for " + bonusTimeGoldCost + "       ?",
            "No", "Yes", noReturnOnOutOfTime, yesReturnOnOutOfTime);
    }
    /// <summary>
    /// Declining the bonus ends the round as a loss or a win, depending on foundItems.
    /// </summary>
    void noReturnOnOutOfTime()
    {
        setState(s_gameOver);
    }
    /// <summary>
    /// With enough gold, this adds bonusTurnsAmount turns and 60 seconds to whatever remains,
    /// spends the gold and resumes main play. Otherwise it shows the shortfall, so 10 gold against
    /// a cost of 15 reads "You need 5", and offers the cheapest pack. Choosing No there reopens the
    /// bonus offer.
    /// </summary>
    void yesReturnOnOutOfTime()
    {
        if (playerGold >= bonusTimeGoldCost)
        {
            numTurns += bonusTurnsAmount;
            setTurns(numTurns);
            timerCountDown += 60;
            player.AddGold(-bonusTimeGoldCost);
            playerGold = player.gold;
            gameStatus.text =string.Empty;
            showRed = false;
            enableItems(true);
            setState(s_main);
        }
        else
        {
            outOfTimeDialog.close();
            youNeedDialog.init("You have " + playerGold + Environment.NewLine +
                "You need " + (bonusTimeGoldCost - playerGold) + Environment.NewLine +
                " Buy " + itemPackName + "      for $" + itemPrice + "?",
                "No", "Yes", timerEnded, yesInAppPurchase);
        }
    }
    /// <summary>
    /// Yes callback of the purchase dialog.
    /// </summary>
    void yesInAppPurchase()
    {
        initInAppPurchase();
    }
    /// <summary>
    /// Only acts when a connection is reported. A failed purchase calls yesReturnOnOutOfTime, which
    /// rechecks gold and reopens the purchase dialog. On success, nothing here resumes play;
    /// Update's gold check does. If no Unibill item matches packId, nothing starts.
    /// </summary>
    public void initInAppPurchase()
    {
        bool internetAvailable = ServerData.Instance.CheckInternetConnected(true, null);
        if (internetAvailable)
        {
            uniBillData.Instance.callBackOnFail = yesReturnOnOutOfTime;
            foreach (PurchasableItem pItem in uniBillData.Instance.unibillItems)
            {

                if (pItem.Id == realMoneyStoreItem.packId)
                {
                    Debug.Log("RealMoneyPurchase");
                    Store_Canvas.purchasedStoreData = realMoneyStoreItem;
                    Store_Canvas.BeginUnibill(pItem, realMoneyStoreItem);
                    return;
                }
            }

        }
    }
    /// <summary>
    /// Steps through subState. Step 0 resets the load timer. Step 1 waits for the background sprite
    /// and reloads it every 10 seconds; with debugIgnoreServer it moves on after the first reload.
    /// Step 2 starts the intro fade. From step 3 on, the panel and icons slide in and BG fades up,
    /// until everything reaches its target and play starts.
    /// </summary>
    void handleIntro()
    {
        Sprite bgItem = BG.GetComponent<SpriteRenderer>().sprite; ;
        if (subState == 0)
        {
            BGLoadTimer = 0;
            subState++;
        }
        else if (subState == 1)
        {
            BGLoadTimer += Time.deltaTime;
            if (bgItem != null)
            {
                subState++;
            }
            else 
            {
                if (BGLoadTimer > 10)
                {
                    BGLoadTimer = 0;
                    loadBackground();
                    if (debugIgnoreServer)
                    {
                        subState++;
                    }
                }
            }
        }
        else if (subState == 2)
        {
            introFadeOut.init(true);
            // For example, at 60 fps the step is about 0.0008 world units. After it grows by 1.1
            // per frame for 50 frames, it is about 117 times larger.
            moveSpeed = .05f * Time.deltaTime;
            subState++;
        }
        else
        {
            // Movement starts once the intro fade's timer drops below 1. The clock and heart move
            // twice as fast as the panel.
            if (introFadeOut.startTimer < 1f)
            {
                Vector3 finalPos = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0);
                itemPanel.transform.position = Vector3.MoveTowards(itemPanel.transform.position, finalPos, moveSpeed);
                clockObj.transform.position = Vector3.MoveTowards(clockObj.transform.position, clockFinalPos, moveSpeed * 2f);
                heartObj.transform.position = Vector3.MoveTowards(heartObj.transform.position, heartFinalPos, moveSpeed * 2f);
                moveSpeed *= 1.1f;
            }
            if (bgItem != null)
            {
                // Each frame adds 0.1 alpha, so BG becomes opaque after about ten frames.
                if (BG.renderer.material.color.a < 1f)
                {
                    BG.renderer.material.color = new Color(1f, 1f, 1f, BG.renderer.material.color.a + .1f);
                }
                else
                {
                    BGloadText.gameObject.SetActive(false);
                }
            }
            else
            {
                BGloadText.gameObject.SetActive(false);
            }
            if (introFadeOut.startTimer <= 0 || itemPanel.transform.position == Vector3.zero)
            {
                // The cast truncates, so only an alpha of at least 1 counts. MoveTowards lands
                // exactly on its target once the step covers the remaining distance, which lets
                // the exact position checks pass.
                if ((int)BG.renderer.material.color.a == 1 && bgItem != null)
                {
                    BGloadText.gameObject.SetActive(false);
                    introText.text = "Go!";
                    modesText.text = string.Empty;
                    if (itemPanel.transform.position == Vector3.zero && introFadeOut.startTimer <= 0 && clockObj.transform.position == clockFinalPos && heartObj.transform.position == heartFinalPos)
                    {
                        setState(s_main);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Leaves both points unchanged when fewer than two touches exist. Callers that pass zero
    /// vectors then get a distance of 0.
    /// </summary>
    void getMultiTouchPoints(ref Vector3 point1, ref Vector3 point2)
    {
        if (Input.touches.Length > 1)
        {
            point1 = Input.touches[0].position;
            point2 = Input.touches[1].position;
        }
    }
    /// <summary>
    /// Leaves the point unchanged when there is no touch.
    /// </summary>
    void getTouchPoint(ref Vector3 point1)
    {
        if (Input.touches.Length>0)
        {
            point1 = Input.touches[0].position;
        }
    }

    /// <summary>
    /// Classifies this frame's input as a two-finger zoom, a drag, a released tap or idle, and
    /// handles it. It then runs the tutorial triggers and the win and loss checks, and calls
    /// countDown last. Any change of classification resets subState and takes the camera and zoom
    /// as the new baseline, so each gesture starts from the current view.
    /// </summary>
    void handleMain()
    {
        Util.handleTouch(); 
        prevTouchState = touchState;
        if (Util.dragging2 && Util.dragging)
        {
            touchState = ts_zooming;
        }
        else if (Util.dragging)
        {
            touchState = ts_dragging;
        }
        else if (Util.tapReleased)
        {
            touchState = ts_tapped;
        }
        else
        {
            touchState = ts_idle;
        }

        // Without this rebase, a new drag or pinch would jump back to the values from the previous
        // gesture.
        if (prevTouchState != touchState)
        {
            subState = 0;
            cameraBGPrevPosition = cameraBG.transform.position;
            zoomAmtPrevious = zoomAmount;
        }

        if (touchState == ts_zooming)
        {
            Debug.Log("Touchstate zooming");
            // The first zoom frame only records the finger spacing. Later frames compare against
            // that spacing.
            if (subState == 0)
            {
                getMultiTouchPoints(ref startPoint1, ref startPoint2);
                startDistance = Vector3.Distance(startPoint1, startPoint2);
                subState++;
            }
            else if (subState == 1)
            {
                Vector3 gotPoint1 = new Vector3();
                Vector3 gotPoint2 = new Vector3();
                getMultiTouchPoints(ref gotPoint1, ref gotPoint2);
                float curDistance = Vector3.Distance(gotPoint1, gotPoint2);
                float zoomDiff = curDistance - startDistance;
                
                // Each 100 pixels of spread adds one unit. For example, fingers that go from 200
                // to 350 pixels apart add 1.5, which gives z = -6.17 + 1.5 = -4.67 before the
                // border clamp.
                zoomAmount = zoomAmtPrevious + (zoomDiff / 100);
                if (zoomAmount > 3)
                {
                    zoomAmount = 3;
                }
                else if (zoomAmount < 0)
                {
                    zoomAmount = 0;
                }
                cameraBG.transform.position = new Vector3(cameraBG.transform.position.x, cameraBG.transform.position.y, maxCameraZ+zoomAmount);
                handleBGBoarders();
            } 
        }
        else if (touchState == ts_dragging)
        {
            Debug.Log("Touchstate dragging");
            Vector3 gotPoint1 = new Vector3();
            getTouchPoint(ref gotPoint1);
            Vector3 pointA = cameraBG.transform.position; 
            // Projects the touch at cameraBG's depth and negates x and y, so the camera moves
            // against the finger and the background appears to follow it.
            gotPoint1.z = -cameraBG.transform.position.z;
            Vector3 gotPoint2 = Camera.main.ScreenToWorldPoint(gotPoint1);
            gotPoint2 = new Vector3(-gotPoint2.x, -gotPoint2.y, cameraBG.transform.position.z);
            if (subState == 0)
            {
                startPoint1 = gotPoint2;
                subState++;
            }
                // The offset from the first drag frame is added to the baseline position, not to
                // the current camera position.
                gotPoint2 -= startPoint1;
                cameraBG.transform.position = cameraBGPrevPosition + (gotPoint2);
                // gotPoint1.z was set to minus the camera's z, so this keeps the current zoom
                // depth.
                cameraBG.transform.position = Util.AssignVecZ(cameraBG.transform.position, -gotPoint1.z);
                handleBGBoarders();
        }
        else if (touchState == ts_tapped)
        {
            Debug.Log("Touchstate Tap");
            bool tappedSpecialObj = false;
            RaycastHit hit;

            // The hint and tutorial buttons are matched by name through Util's hit test before the
            // item raycast, so tapping them never costs a turn.
            if (Util.checkForHit(out hit, touchZDistance))
            {
                if (hit.transform.gameObject.name == hint.gameObject.name)
                {
                    handleHint();
                    tappedSpecialObj = true;
                }
                else if (hit.transform.gameObject.name == tutorialBtnObj.name)
                {
                    tappedSpecialObj = true;
                    // handleTutorialClose returns to s_main one second after the help panel
                    // closes.
                    tutorialPanelScr.init(null, string.Empty, handleTutorialClose);
                    setState(s_tutorial);
                }
            }
            if (!tappedSpecialObj)
            {
                Vector3 gotPoint1 = new Vector3();
                getTouchPoint(ref gotPoint1);
                Ray ray = cameraBG.ScreenPointToRay(gotPoint1);
                RaycastHit[] hits;
                // Casts through cameraBG, so taps follow the current pan and zoom.
                hits = Physics.RaycastAll(ray, touchZDistance);
                if (hits.Length > 0)
                {
                    for (int i = 0; i < hits.Length; i++)
                    {
                        activeItem = hits[i].transform.GetComponent<HOScript>();
                        // Only the first hit that is an unfound item counts. Found items have
                        // their collider off, so they usually do not appear among the hits.
                        if (activeItem != null && activeItem.found == false)
                        {
                            if (activeItem.renderer.enabled == debugReverseTouch)
                            {
                                foundItemOnTouch();
                                break;
                            }
                        }
                        else
                        {
                            if (hits[i].transform.gameObject.name == panel.gameObject.name || hits[i].transform.gameObject.name == backBtn.name)
                            {
                                Debug.Log("panel");
                            }
                        }
                    }
                }
                else
                {
                    AudioSource.PlayClipAtPoint(a_missedObj, Vector3.zero, soundVolume);
                    GameObject newObj = (GameObject)Instantiate(Resources.Load("prefabs/hiddenObject/missedTouch"));
                    gotPoint1.z = -cameraBG.transform.position.z;
                    newObj.layer = cameraBGLayer;
                    newObj.transform.position = cameraBG.ScreenToWorldPoint(gotPoint1);
                    // Decrements numTurns and then shows the new value.
                    setTurns(numTurns -= 1);
                    missedTurnCount++;
                }
            }
        }
        // The first-run tutorial opens as soon as the intro overlay has fully faded. It moves the
        // game to s_tutorial, which freezes the countdown.
        if (showHiddenObjectTutorial == 1)
        {
            if (introFadeOut.getCurrentAlpha() <= 0)
            {
                tutorialState = t_tutorialInit;
                tutorialGenericMsgScr.init(tutMsg1, string.Empty, returnFromTutorialMsg);
                setState(s_tutorial);
            }
        }
        else if (showHiddenObjectZoomTutorial == 1)
        {
            // The zoom tip appears on the third miss, is saved as shown at once, and leaves play
            // in s_main.
            if (missedTurnCount > 2)
            {
                tutorialGenericMsgScr.init(tutMsgZoom, string.Empty, returnFromZoomMsg);
                tutorialGenericMsgScr.transform.position = Util.AssignVecY(tutorialGenericMsgScr.transform.position,1f);
                showHiddenObjectZoomTutorial = 0;
                PlayerPrefs.SetInt("showHiddenObjectZoomTutorial", showHiddenObjectZoomTutorial);
                animationHand.Play();
            }
        }

        // The win check comes first, so finding the last item on the same frame the turns run out
        // still counts as a win.
        if (foundItems == totalItems)
        {
            gameStatus.text = "You Win!";
            setState(s_gameOver);
        }
        else
        {
            if (numTurns <= 0 && enableTurns)
            {
                gameStatus.text = "Out of turns.";
                timerEnded();
            }
        }
        countDown();
    }

    /// <summary>
    /// Reveals activeItem, which the caller set from a raycast. It flips the renderer visible,
    /// fades in the panel check mark, marks the item found and turns off its collider so later taps
    /// pass through. It then updates the count and hides the hint box, so the next hint scales up
    /// fresh.
    /// </summary>
    void foundItemOnTouch()
    {
        AudioSource.PlayClipAtPoint(a_revealObj, Vector3.zero, soundVolume);
        activeItem.renderer.enabled = !activeItem.renderer.enabled;
        StartCoroutine(fadeIn(shownItemLink[activeItem.gameObject.name]));
        activeItem.found = true;
        activeItem.gameObject.collider.enabled = false;
        setItemsText(foundItems += 1);
        hintArea.gameObject.SetActive(false);
    }
    /// <summary>
    /// Callback for the help panel opened from the tutorial button.
    /// </summary>
    void handleTutorialClose()
    {
        StartCoroutine(waitThenStartMainState());
    }
    /// <summary>
    /// Called when the zoom tip closes. It stops the hand animation started with the tip.
    /// </summary>
    void returnFromZoomMsg()
    {
        animationHand.Stop();
    }
    /// <summary>
    /// Dialog callback for the tutorial chain. After the intro message it shows the first hint
    /// prompt, points an arrow at the hint button and starts the tap coroutine. After the last
    /// message it returns to play. Callbacks for the middle steps do nothing, because the coroutine
    /// drives those steps.
    /// </summary>
    void returnFromTutorialMsg()
    {
        if (tutorialState == t_tutorialInit)
        {
            tutorialGenericMsgScr.init(tutMsgHint1, null, returnFromTutorialMsg);
            tutorialState = t_tutorialHint1;
            GameObject newObj = (GameObject)Instantiate(arrowTutorial.gameObject);
            newObj.transform.position = Util.CopyVecY(hint.transform.position,.5f);
            newObj.SetActive(true);
            arrowList.Add(newObj);
            StartCoroutine(handleTutorialTouch());
        }
        else if (tutorialState == t_tutorialHint4)
        {
            StartCoroutine(waitThenStartMainState());
        }
    }
    /// <summary>
    /// Waits one second, then switches to s_main through setState, which also resets touch.
    /// </summary>
    IEnumerator waitThenStartMainState()
    {
        yield return new WaitForSeconds(1);
        setState(s_main);
    }

    /// <summary>
    /// Polls taps every frame while the game sits in s_tutorial with the timer frozen. The first
    /// two hint taps call handleHint; the second draws a half-size box because hintLevel is now 1.
    /// An arrow then marks HOScriptList[0], which is the hint's target because nothing has been
    /// found yet. Finally the item must be the first ray hit.
    /// </summary>
    IEnumerator handleTutorialTouch()
    {
        while (tutorialState < t_tutorialHint4)
        {
            Util.handleTouch();
            if (Util.tapReleased)
            {
                if (tutorialState == t_tutorialHint1 || tutorialState == t_tutorialHint2)
                {
                    RaycastHit hit;
                    if (Util.checkForHit(out hit, touchZDistance))
                    {
                        if (hit.transform.gameObject.name == hint.gameObject.name)
                        {
                            handleHint();
                            if (tutorialState == t_tutorialHint1)
                            {
                                tutorialGenericMsgScr.init(tutMsgHint2, null, returnFromTutorialMsg);
                                tutorialState = t_tutorialHint2;
                            }
                            else if (tutorialState == t_tutorialHint2)
                            {
                                tutorialGenericMsgScr.init(tutMsgHint3, null, returnFromTutorialMsg);
                                tutorialGenericMsgScr.transform.position = Util.AssignVecY(tutorialGenericMsgScr.transform.position,-2.25f);
                                tutorialState = t_tutorialHint3;
                                clearTutorialArrows();
                                GameObject newObj = (GameObject)Instantiate(arrowTutorial.gameObject);
                                newObj.transform.position = Util.CopyVecY(HOScriptList[0].transform.position,.5f);
                                newObj.SetActive(true);
                                arrowList.Add(newObj);
                            }
                        }
                    }
                }
                else if (tutorialState == t_tutorialHint3)
                {
                    Vector3 btnPoint1 = new Vector3(); 
                    getTouchPoint(ref btnPoint1);
                    Ray ray = cameraBG.ScreenPointToRay(btnPoint1);
                    RaycastHit[] hits;
                    hits = Physics.RaycastAll(ray, touchZDistance);
                    if (hits.Length > 0)
                    {
                        for (int i = 0; i < hits.Length; i++)
                        {
                            activeItem = hits[i].transform.GetComponent<HOScript>();
                            if (activeItem != null)
                            {
                                if (activeItem.found == false && i==0)
                                {
                                    clearTutorialArrows();
                                    tutorialGenericMsgScr.init(tutMsgHint4, string.Empty, returnFromTutorialMsg);
                                    tutorialGenericMsgScr.transform.position = Util.AssignVecY(tutorialGenericMsgScr.transform.position, 0f);
                                    tutorialState = t_tutorialHint4;
                                    foundItemOnTouch();
                                    // The tutorial is saved as done only after the item is found.
                                    // Quitting earlier shows it again next time.
                                    showHiddenObjectTutorial = 0;
                                    PlayerPrefs.SetInt("showHiddenObjectTutorial", showHiddenObjectTutorial);
                                    break;
                                }
                            }
                        }
                    }
                
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// Destroys every tutorial arrow clone and empties the list.
    /// </summary>
    void clearTutorialArrows()
    {
        for (int i = 0; i < arrowList.Count; i++)
        {
            DestroyObject(arrowList[i]);
        }
        arrowList.Clear();
    }
    //Makes sure the BG stays within the boundries
    void handleBGBoarders()
    {
        // Pulls cameraBG back when an edge of the background enters its view. It projects the
        // background's bottom-left and top-right corners into viewport space, and a value inside
        // 0..1 means there is a gap. The correction adds z * size / (2 * 6.17), which treats the
        // view as exactly as wide as the background at the fully zoomed-out depth. For example, a
        // 10-wide background seen from 4.67 away puts the camera about 3.78 inside the left edge.
        Vector3 BGSize = BG.bounds.size;
        float panelHeight = panel.bounds.size.y;
        // The height is enlarged by the panel, and mover is the panel's share of it. For example,
        // a panel 2 high on an 8-high background gives mover 0.2.
        BGSize.y += panelHeight;
        float mover = panelHeight / (BGSize.y);
        float bgLeftX = BG.transform.position.x - (BGSize.x/2) ;
        float bgRightX = BG.transform.position.x + (BGSize.x / 2);
        // (BGSize.y - panelHeight) is the background's own height, so these two lines are its real
        // bottom and top edges.
        float bgBottonY = BG.transform.position.y - ((BGSize.y - panelHeight) / 2);
        float bgTopY = BG.transform.position.y + ((BGSize.y - panelHeight) / 2);
        Vector3 bgleftPos = Util.AssignVec(BG.transform.position, bgLeftX,bgBottonY);
        Vector3 bgRightPos = Util.AssignVec(BG.transform.position,bgRightX,bgTopY);
        Vector3 leftViewportCameraPoint = cameraBG.WorldToViewportPoint(bgleftPos);
        Vector3 rightViewportCameraPoint = cameraBG.WorldToViewportPoint(bgRightPos);
        Vector3 newCameraPosition = Vector3.zero;
        if (leftViewportCameraPoint.x > 0) // how much space is added to the left?
        {
            newCameraPosition = cameraBG.ViewportToWorldPoint(leftViewportCameraPoint);
            newCameraPosition.x += (leftViewportCameraPoint.z * BGSize.x) / (-2 * maxCameraZ);
            cameraBG.transform.position = Util.AssignVec(cameraBG.transform.position, newCameraPosition.x);
        }
        if (rightViewportCameraPoint.x < 1) // how much space is added to the right?
        {
            newCameraPosition = cameraBG.ViewportToWorldPoint(rightViewportCameraPoint);
            newCameraPosition.x -= (rightViewportCameraPoint.z * BGSize.x) / (-2 * maxCameraZ);
            cameraBG.transform.position = Util.AssignVec(cameraBG.transform.position, newCameraPosition.x);
        }
        if (rightViewportCameraPoint.y < 1) // how much space is added to the top?
        {
            newCameraPosition = cameraBG.ViewportToWorldPoint(rightViewportCameraPoint);
            newCameraPosition.y -= (rightViewportCameraPoint.z * BGSize.y) / (-2 * maxCameraZ);
            cameraBG.transform.position = Util.AssignVecY(cameraBG.transform.position, newCameraPosition.y);
        }
        // The bottom edge may rise up to mover of the view height, which is the band behind the
        // panel, before the camera is pulled down.
        if (leftViewportCameraPoint.y-mover>0) // how much space is added to the bottom?
        {
            leftViewportCameraPoint.y -= mover;
            newCameraPosition = cameraBG.ViewportToWorldPoint(leftViewportCameraPoint);
            newCameraPosition.y += (leftViewportCameraPoint.z * BGSize.y) / (-2 * maxCameraZ);
            cameraBG.transform.position = Util.AssignVecY(cameraBG.transform.position, newCameraPosition.y);
        }
    }
    /// <summary>
    /// Refused below hintTimeLimit seconds. Otherwise it costs hintTimeOffset seconds and shows the
    /// "-10" label. It targets the first unfound item and sizes the box as the base scale divided
    /// by (hintLevel + 1). It places the box at a random offset that still contains the item, then
    /// clamps the box inside the background.
    /// </summary>
    void handleHint()
    {
        Debug.Log("hint");
        if (timerCountDown < hintTimeLimit)
        {
            return;
        }
        AudioSource.PlayClipAtPoint(a_hintBtn, Vector3.zero, soundVolume);
        removedTimeFadeOut.gameObject.SetActive(true);
        removedTimeFadeOut.transform.position = removedTimeStartPos;
        removedTimeFadeOut.init(true);
        timerCountDown -= hintTimeOffset;
        HOScript curTargetItem = null;
        for (int i = 0; i < HOScriptList.Count; i++)
        {
            if (HOScriptList[i].found == false)
            {
                curTargetItem = HOScriptList[i];
                break;
            }
        }
        hintArea.transform.localScale = hintAreaScale * (1f / (curTargetItem.hintLevel + 1f));

        // Half the slack between the box and the item. For example, a 4-wide box around a 1-wide
        // item can shift ±1.5.
        float hintWidthBound = ((hintArea.bounds.size.x - curTargetItem.renderer.bounds.size.x)) / 2;
        float hintHeightBound = ((hintArea.bounds.size.y - curTargetItem.renderer.bounds.size.y)) / 2;
        float xPos = curTargetItem.transform.position.x + UnityEngine.Random.Range(-hintWidthBound, hintWidthBound);
        float yPos = curTargetItem.transform.position.y + UnityEngine.Random.Range(-hintHeightBound, hintHeightBound);
       
        //Adjust the hint box to stay in the background.
        Vector3 hintBoundMax = BG.bounds.max - (hintArea.bounds.size / 2);
        Vector3 hintBoundMin = BG.bounds.min + (hintArea.bounds.size / 2);
        
        if (xPos < hintBoundMin.x)
        {
            xPos = hintBoundMin.x;
        }
        else if (xPos > hintBoundMax.x)
        {
            xPos = hintBoundMax.x;
        }
        if (yPos < hintBoundMin.y)
        {
            yPos = hintBoundMin.y;
        }
        else if (yPos > hintBoundMax.y)
        {
            yPos = hintBoundMax.y;
        }

        hintArea.transform.position = Util.AssignVec(curTargetItem.gameObject, xPos, yPos);
        
        // A new target, or a box hidden after a find, scales up from zero to the full base size,
        // which overrides the scale set above. A repeated hint keeps the smaller box and halves
        // the particle lifetime.
        if (curTargetItem.hintLevel == 0 || !hintArea.gameObject.activeInHierarchy)
        {
            
            hintPartles.startLifetime = hintPartlesStartLifetime;
            curTargetItem.hintLevel = 1;
            StartCoroutine(scaleUp(hintArea.gameObject));  
        }
        else
        {
            hintPartles.startLifetime = hintPartlesStartLifetime/2;
        }

        // Lifetime hint count in PlayerPrefs. The achievement is reported exactly when the count
        // reaches 10.
        if (!PlayerPrefs.HasKey(Values.hintCount))
        {
            PlayerPrefs.SetInt(Values.hintCount, 1);
        }
        else
        {
            int hintCount = PlayerPrefs.GetInt((Values.hintCount));
            hintCount++;
            PlayerPrefs.SetInt(Values.hintCount, hintCount);

            if (hintCount == 10)
            {
                GameCenterUtil.ReportAchievement(Values.ach_use10HintHOAndroid, 100);
            }
        }



    }
    /// <summary>
    /// Grows the object uniformly from 0 to the stored x scale. The speed starts at 1.3 units per
    /// second and rises 5% per frame, and the last step is clamped to the target.
    /// </summary>
    IEnumerator scaleUp(GameObject gObj)
    {
        float curScaleSize = 0;
        float finalScaleSize = hintAreaScale.x;
        float speed = 1.3f;
        gObj.transform.localScale = new Vector3(curScaleSize, curScaleSize, curScaleSize);
        gObj.SetActive(true);
        while (curScaleSize < finalScaleSize)
        {
            curScaleSize += Time.deltaTime*speed;
            speed *= 1.05f;
            if (curScaleSize > finalScaleSize)
            {
                curScaleSize = finalScaleSize;
            }
            gObj.transform.localScale = new Vector3(curScaleSize, curScaleSize, 1);
            yield return null;
        }
    }
    /// <summary>
    /// Raises alpha from 0 by 0.1 every 0.05 seconds, about half a second in all. Float rounding
    /// decides whether the last step lands just below or just above 1.
    /// </summary>
    IEnumerator fadeIn(SpriteRenderer sr)
    {
        float i = 0f;
        while (i <= 1)
        {
            sr.color = new Color(1f, 1f, 1f, i);
            yield return new WaitForSeconds(.05f);
            i += .1f;
        }
    }
    /// <summary>
    /// Runs once and ends in s_idle. A win uses the remaining time for stars. For example, from 120
    /// seconds, 80 left gives 3 stars, 50 gives 2 and 20 gives 1; bonus time counts too. It also
    /// hands out the next listed reward, saves the best stars and a win, and logs "W_". A loss
    /// saves a loss, gives half the silver and XP with no gold, and logs "L_".
    /// </summary>
    void handleGameOver()
    {
        Util.handleTouch();
        string returnReward = null;
        int rewardStar = 0;
        if (player != null)
        {
            // Daily progress for playing counts for both wins and losses.
            player.CheckAndUpdateDailyQuest(Values.dq_playHO, 1);
        }
        if (foundItems == totalItems)
        {
            if (gameMusic != null)
            {
                gameMusic.StartMusic(Values.musicNames.youwin);
            }
            if (timerCountDown > totalCountDownTime * .6f)
            {
                rewardStar = 3;
            }
            else if (timerCountDown > totalCountDownTime * .3f)
            {
                rewardStar = 2;
            }
            else
            {
                rewardStar = 1;
            }
            if (player != null)
            {
                player.CheckAndUpdateDailyQuest(Values.dq_winHO, 1);
            }


            // The first recorded win writes 1 without checking achievements. Later wins report at
            // exactly 10 and at exactly 100.
            if (!PlayerPrefs.HasKey(Values.hOCount))
            {
                PlayerPrefs.SetInt(Values.hOCount, 1);
            }
            else
            {
                totalWins = (PlayerPrefs.GetInt((Values.hOCount)));
                totalWins = totalWins + 1;
                PlayerPrefs.SetInt(Values.hOCount, totalWins);

                if (totalWins == 10)
                {
                    GameCenterUtil.ReportAchievement(Values.ach_memoryAndroid, 100);

                }
                else if (totalWins == 100)
                {
                    GameCenterUtil.ReportAchievement(Values.ach_win100HOAndroid, 100);
                }
            }
            if (playerQuestData != null)
            {
                // Rewards are given in rewardsList order, using the count already earned as the
                // index. After the list runs out, the loop keeps drawing until it hits an artifact
                // at or below common rarity, so at least one must exist.
                if (playerQuestData.rewardsArray.Count < subLocationMeta.rewardsList.Count)
                {
                    returnReward = subLocationMeta.rewardsList[playerQuestData.rewardsArray.Count];
                    playerQuestData.rewardsArray.Add(returnReward);
                }
                else
                {
                    while (returnReward == null)
                    {
                        int randomArtifactIndex = UnityEngine.Random.Range(0, srvr.cardsMetaArtifactsList.Count);
                        if (srvr.cardsMetaArtifactsList[randomArtifactIndex].rarity <= Values.rarityCommon)
                        {
                            returnReward = srvr.cardsMetaArtifactsList[randomArtifactIndex].objectID;
                        }
                    }
                }
                if (rewardStar > playerQuestData.numStars)
                {
                    playerQuestData.numStars = rewardStar;
                }
                playerQuestData.numWins++;
                playerQuestData.saveOrCreateServerObject(subLocationMeta.questMapObjectId);
            }
            else
            {
                Debug.Log("playerQuestData=null. Player Quest data not saved.");
            }
            if (subLocationMeta != null)
            {
                rewardWindow.init(subLocationMeta.rewardSilver, subLocationMeta.rewardGold, subLocationMeta.rewardXP,true, returnReward,rewardStar, false);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                string valString = "W" + "_" + "HO" + "_" + subLocationMeta.episode + "_" + subLocationMeta.locationName;
                dict.Add("questResult", valString);
                Util.LogEvents(Values.al_quest, dict);
            }
        }
        else
        {
            if (gameMusic != null)
            {
                gameMusic.StartMusic(Values.musicNames.youlose);
            }
            if (playerQuestData != null)
            {
                playerQuestData.numLoses++;
                playerQuestData.saveOrCreateServerObject(subLocationMeta.questMapObjectId);
            }

            if (subLocationMeta != null)
            {
                rewardWindow.init((subLocationMeta.rewardSilver / 2), 0, (subLocationMeta.rewardXP / 2),true, returnReward);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                string valString = "L" + "_" + "HO" + "_" + subLocationMeta.episode + "_" + subLocationMeta.locationName;
                dict.Add("questResult", valString);
                Util.LogEvents(Values.al_quest, dict);
            }
        }
        // Shows the end overlay and results. The results window's callback reloads this scene
        // through restart.
        gameEndFadeOut.gameObject.SetActive(true);
        rewardWindow.setQuestResults(foundItems == totalItems, rewardStar, restart, false);
        setState(s_idle);
    }
    /// <summary>
    /// Starts a fresh round by reloading the hidden-object scene from Values.scenes.
    /// </summary>
    void restart()
    {
         Util.loadScene(Values.scenes[Values.scn_hiddenObj]);
    }
    /// <summary>
    /// The only path between states. It resets subState, runs Util's touch handler twice and then
    /// resets it, so the new state starts from Util's reset touch flags.
    /// </summary>
    void setState(int gamestate)
    {
        subState = 0;
        Util.handleTouch();
        Util.handleTouch();
        Util.resetTouch();
        state = gamestate;
    }
    /// <summary>
    /// Shows turns as "x5". Negative values display as they are.
    /// </summary>
    void setTurns(int turns)
    {
        turnsMesh.text = "x" + turns;
    }
    /// <summary>
    /// Shows progress as found over total, for example "2/6".
    /// </summary>
    void setItemsText(int found)
    {
        itemsMesh.text = found + "/" + totalItems;

    }
    /// <summary>
    /// Start sets both flags to false. debugIgnoreServer skips server waits and server overrides.
    /// debugReverseTouch shows item renderers from the start, and taps then match visible items.
    /// </summary>
    bool debugIgnoreServer = false;
    bool debugReverseTouch = false;

    /// <summary>
    /// Requests the image keyed "BG&lt;n&gt;" from Values.hiddenObjBGList into BG's renderer. It
    /// does nothing while that list is null, and handleIntro retries every 10 seconds.
    /// </summary>
    void loadBackground()
    {
        string BGName = "BG" + (selMetaIndex + 1);
        if (Values.hiddenObjBGList != null)
        {
            srvr.loadImageToObj(true, BG.GetComponent<SpriteRenderer>(),null, Values.hiddenObjBGList[BGName]);
        }
    }
    /// <summary>
    /// Marks every item as found and runs the game-over handler directly, which scores the round as
    /// a win and ends in s_idle.
    /// </summary>
    public void Cheat()
    {
        foundItems = totalItems;
        handleGameOver();
    }
}
