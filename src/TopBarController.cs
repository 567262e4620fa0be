/*
 * Drives the player's top bar by filling the name, level, gold, silver, XP, blood point and energy
 * widgets from ServerData's player once that data has loaded, then keeping them animated and in
 * step with it. Update polls until playerDataLoaded and then calls init, which grants regeneration
 * earned since the last-used timestamps. init then starts the BPCountDown and EnergyCountDown
 * coroutines, which add one point whenever the player's timer runs out. The Change methods re-read
 * the player and animate the differences through AnimateButton and FillBar. FillBar raises the
 * isAnimating flag that, together with rewardsUp and reloadPlayer, gates the currency and refill
 * buttons. Refill purchases spend gold on the player, log analytics events and then refresh the
 * bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;


/**
 * < TOP_BAR_CANVAS SCRIPT CONTROLLER > 
 *
 * This script will be attached to the player_top_bar object within the player_top_bar_Canvas prefab
 * This script is used to inintialize the top_bar ui
 * This script is used to update the top_bar ui
 * 
 * details:
 *          03-22-2016: refactored to include data from ServerData.cs This part of the script handles the initialization of ui with data from the server.
 *          03-26-2016: refactored to make bloodointtimer not really depend on real datetime of the device. This was adding unneccessary complexity with regards to logic.
 *          03-26-2016: refactored to include energy bar.
 *          05-23-2016: refactored so that the methods are used by the tutorial codes.
 */


public class TopBar_Canvas : MonoBehaviour
{


    /**
   * Use this section to initialize references to be used in the script. 
   * Use Inspector to automatically initialize references so we don't have to use GameObject or transform
   * Best practice is due these instead of doing GameObject.Find. GameObject Find has a huge perf cost.
   * 
   */

    /**
     * Other Components
     */
    private ServerData srvr;
    public Image panel;

    /// <summary>
    /// FillBar sets this true on each animation step, and it is cleared when a FillBar or
    /// AnimateButton run ends; the gold, silver, BP and energy handlers ignore presses while it is
    /// true.
    /// </summary>
    bool isAnimating;

    public RectTransform backgroundRect;


    /**
     * < PLAYER INFO IN TOP BAR > 
     * a. Player_Name Variables
     */
    public Text playerNameText;


    /** 
     * < BLOOD POINTS IN TOP BAR > 
     * b. Blood Points Variables
     */
    public Slider bloodPointsSlider;
    public Text bpText;
    public Image bpPlus;

    /// <summary>
    /// Cached copies of the player's current and maximum blood points; the label, PurchaseBP's
    /// refill amount and the countdown text all read these, so ChangeBP or init must refresh them
    /// after the player changes.
    /// </summary>
    private int bpVal;
    private int bpMax;

    /// <summary>
    /// Countdown suffix such as "(02:05)" that the countdown coroutines rebuild each frame and
    /// append to the BP and energy labels; it is set to empty once the bar is full.
    /// </summary>
    private string bpCDTimerText;
    private string energyCDTimerText;

    /** 
     * < ENERGY IN TOP BAR > 
     * b. Energy Variables
     */
    public Slider energySlider;
    public Text energyText;
    public Image energyPlus;

    private int energyVal;
    private int energyMax;


    /** 
     * < LEVEL INFO IN TOP BAR > 
     * b. Level/Xp Variables
     */
    public Slider XPSlider;
    public Text xpText;

    private int XPVal;
    private int maxXP;
   /** 
    * < GOLD IN TOP BAR > 
    * b. Gold Variables
    */
    public Button addGoldButton;
    public Text goldText;

    /// <summary>
    /// Last gold total shown; ChangeGold animates from this to player.gold and then stores the new
    /// total, and both refill handlers compare costs against it rather than against player.gold.
    /// </summary>
    private int goldVal;



         /** 
    * < SILVER IN TOP BAR > 
    * b. Silver Variables
    */
    public Button addSilverButton;
    public Text silverText;

    private int silverVal;

    /** 
    * < LEVEL IN TOP BAR > 
    * b. EXP Variables
    */
    public Button addXPButton;
    public Text levelText;


    /// <summary>
    /// Level currently displayed; LevelUp counts the level label up from this value to player.level
    /// before overwriting it.
    /// </summary>
    private int level;


    /**
     * < PLAYER DATA CONTAINER OBJECT > 
     * c. PlayerData Object
     */
    private PlayerData player;


    /**
     * < BACK BUTTON PANEL (to hide/show home btn)> 
     * d. BackButton Panel
     */

    private GameObject backBtn;



    /// <summary>
    /// Overlay kept active from Start until init runs, so the bar cannot be used before player data
    /// has loaded.
    /// </summary>
    public GameObject blocker;
    public StoreMessage storeMessage;
    public PurchaseMessage purchaseMessage;

    /// <summary>
    /// While true, the store, home and refill handlers do nothing.
    /// </summary>
    public bool rewardsUp;

    /// <summary>
    /// True until init runs; Update keeps calling init while it is set, and the currency and refill
    /// buttons ignore presses until it is cleared.
    /// </summary>
    private bool reloadPlayer = true;
    bool canIncrease;
    public GameSound sounds;


    public cardMaxWarning_Generic cardMaxWindow;
    public GameObject Message_Panel;
    public Text MessagePanel_Text;
    public Button messagePanelButton;

    public SpecialStoreMessage specialStoreMessage;
    /**
   * This class will handle the logic for initializing objects
   * 
   * Methods that will be handled in this class:
   *  1. Start()
   * 
   */
    void Start()
    {
        // ServerData.Instance and its player are cached here, so Update and every handler depend
        // on Start having run first.
        srvr = ServerData.Instance;
        player = srvr.my_player;
        blocker.SetActive(true);
        storeMessage.gameObject.SetActive(false);
        purchaseMessage.gameObject.SetActive(false);
        // The sound object is optional; every sound call in this class is guarded by a check on
        // sounds.
        if (GameObject.Find("soundObj") != null) sounds = GameObject.Find("soundObj").GetComponent<GameSound>();

    }

 

    void Update()
    {
		// Polls each frame until the server reports player data loaded; init clears reloadPlayer,
		// so this fires only once.
		if (srvr.playerDataLoaded && reloadPlayer)
        {
            init();
        }

    }


    /**
     * This class will be used to handle the changing of values in the topbar
     * 
     * Methods that will be used here:
     *  ChangeGold
     *  ChangeSilver
     *  ChangeXP
     *  ChangeBP
     *  ChangeEnergy
     */

    public void AddNewValues(int gold, int silver, int xp, int bloodPoints, int energy)
    {
        // XP, blood points and energy animate only for positive deltas, filling from the current
        // ratio to (current + delta) / max; e.g. energy 3 of 10 plus 4 fills from 0.3 to 0.7. The
        // player's values are not changed here.
        if (xp > 0) StartCoroutine(FillBar(XPSlider, player.xp / player.getXpFromLevel(player.level), ((float)xp + (float)player.xp) / player.getXpFromLevel(player.level)));
        if(silver != 0)
        {
            // Gold and silver animate for any nonzero delta, passing the delta as the start value
            // and the player's total as the end value, and finish on a two-line label of "SILVER"
            // or "GOLD" over the total.
            string toSilver = "SILVER\n" + player.silver;
            StartCoroutine(AnimateButton(addSilverButton, silver, silverText, toSilver, player.silver));
        }
        if (gold != 0)
        {
            string toGold = "GOLD\n" + player.gold;
            StartCoroutine(AnimateButton(addGoldButton, gold, goldText, toGold, player.gold));
        }
        if (bloodPoints > 0) StartCoroutine(FillBar(bloodPointsSlider, (float)player.bloodPoints_current / (float)player.bloodPoints_max, (bloodPoints + (float)player.bloodPoints_current) / (float)player.bloodPoints_max));
        if (energy > 0) StartCoroutine(FillBar(energySlider, (float)player.energy_current / (float)player.energy_max, (energy + (float)player.energy_current) / (float)player.energy_max));
    }

    public void ChangeGold()
    {
        if(sounds) sounds.PlaySilverRewardSound(false);
        // goldVal still holds the previously shown total when the coroutine starts, so the count
        // runs from old to new; the field is updated only afterwards, for the next call.
        StartCoroutine(AnimateButton(addGoldButton, goldVal, goldText, player.gold.ToString(), player.gold));
        goldVal = player.gold;
    }

    public void ChangeSilver()
    {
        if (sounds) sounds.PlaySilverRewardSound(false);
        StartCoroutine(AnimateButton(addSilverButton, silverVal, silverText, player.silver.ToString(), player.silver));
        silverVal = player.silver;
    }

    public void ChangeXP()
    {
        // Relies on maxXP having been set by init or LevelUp; the bar animates from wherever the
        // slider currently sits to xp / maxXP.
        XPVal = player.xp;
        float oldValue = XPSlider.value;
        float currentValue = (float)XPVal / (float)maxXP;


        xpText.text = XPVal + "" + "/" + "" + maxXP;
        StartCoroutine(FillBar(XPSlider, oldValue, currentValue));
    }

    public void ChangeBP()
    {
        bpVal = player.bloodPoints_current;
        bpMax = player.bloodPoints_max;
        float oldValue = bloodPointsSlider.value;
        // The slider animates from its displayed value, so a call made mid-animation continues
        // from wherever the bar is.
        float currentValue = (float)bpVal / (float)bpMax;
        StartCoroutine(FillBar(bloodPointsSlider, oldValue, currentValue));
        // Below the maximum the label keeps the countdown suffix; at or above it, the countdown
        // coroutine is stopped by name and the label shows only current/max.
        if (bpVal < bpMax)
        {
            bpText.text = string.Format(bpVal + "" + "/" + "" + bpMax + " " + bpCDTimerText);
        }

        if (player.bloodPoints_current >= player.bloodPoints_max)
        {
            StopCoroutine("BPCountDown");
            bpText.text = string.Format(bpVal + "" + "/" + "" + bpMax);
        }

        if (bpVal >= bpMax)
        {
            bpPlus.enabled = false;
        }
        else
        {
            bpPlus.enabled = true;
            // Passing false only reads how long remains until the next point; it never grants
            // points or moves lastBPUsedDate.
            int remainingSeconds = remainingBPTimer(false);
            int restToGetCompleteMax = bpMax - bpVal;

            int totalTimeTillComplete = remainingSeconds + ((restToGetCompleteMax - 1) * Values.bpTimer);
        }


    }


    public void ChangeEnergy()
    {
        energyVal = player.energy_current;
        energyMax = player.energy_max;
        float oldValue = energySlider.value;
        float currentValue = (float)energyVal / (float)energyMax;
        StartCoroutine(FillBar(energySlider, oldValue, currentValue));
        // Mirrors ChangeBP: below max the countdown suffix is kept, otherwise it is dropped and
        // EnergyCountDown is stopped, which works by name because the coroutine was started by
        // name.
        if (energyVal < energyMax)
        {
            energyText.text = string.Format(energyVal + "" + "/" + "" + energyMax + " " + energyCDTimerText);
        }
        else
        {
            energyText.text = string.Format(energyVal + "" + "/" + "" + energyMax);
            StopCoroutine("EnergyCountDown");
        }

        if (energyVal >= energyMax)
        {
            energyPlus.enabled = false;
        }
        else
        {
            energyPlus.enabled = true;
            // Passing false keeps remainingEnergyTimer read-only here, so this call grants no
            // energy.
            int remainingSeconds = remainingEnergyTimer(false);
            int restToGetCompleteMax = energyMax - energyVal;

            int totalTimeTillComplete = remainingSeconds + ((restToGetCompleteMax - 1) * Values.energyTimer);
        }


    }

    public void ChangeName()
    {
        playerNameText.text = srvr.my_player.username;
    }

    public void LevelUp()
    {
        //need to update all player stats for XP
        StartCoroutine(AnimateButton(addXPButton, level, levelText, "lvl " + player.level, player.level));
        // The count animation above already captured the old level before this field is
        // overwritten; the XP bar then restarts at zero against the new level's requirement.
        level = player.level;
        XPSlider.value = 0;
        XPVal = 0;
        maxXP = (int)player.getXpFromLevel(level);
        ChangeXP();
        bpVal = player.bloodPoints_current;
        bpMax = player.bloodPoints_max;
        ChangeBP();
        energyVal = player.energy_current;
        energyMax = player.energy_max;
        ChangeEnergy();

        // goldVal and silverVal are set to the player's totals first, so ChangeGold and
        // ChangeSilver have nothing to count and only refresh the labels and play the reward
        // sound.
        goldVal = player.gold;
        ChangeGold();
        silverVal = player.silver;
        ChangeSilver();
        // player.LevelUp runs only after every widget has read the player's current values.
        player.LevelUp();
    }


    /**
     * Methods that will be used here:
     *  init()
     *  OnButtonPressAddGold()
     *  OnButtonPressAddSilver()
     *  OnButtonPressAddXP()
     *  OnButtonPressAddBP()
     *  OnButtonPressStore()
     *  OnButtonPressHome() 
     * 
     */


    public void init()
    {
        // Re-reads the player from ServerData rather than using the reference taken in Start, and
        // clears reloadPlayer so Update stops calling this method.
        player = srvr.my_player;
        reloadPlayer = false;

        blocker.SetActive(false);

        if (srvr.getIsDev())
        {
            // When ServerData reports a dev build, the name is shown with a DEV_ prefix.
            playerNameText.text = "DEV_" + player.username;
        }
        else
        {
            playerNameText.text = player.username;
        }



        string level = "lvl " + player.level;
        levelText.text = level;
        this.level = player.level;

        goldVal = player.gold;
        
        goldText.text = goldVal.ToString();
        silverVal = player.silver;
        silverText.text = silverVal.ToString();
        
        bpVal = player.bloodPoints_current;
        bpMax = player.bloodPoints_max;
        bloodPointsSlider.value = (float)bpVal / (float)player.bloodPoints_max;
        // The resting fill colour is the slider's disabledColor; FillBar switches to normalColor
        // only while it animates.
        bloodPointsSlider.fillRect.GetComponent<Image>().color = bloodPointsSlider.colors.disabledColor;
        bpText.text = string.Format(bpVal + "" + "/" + "" + bpMax + " " + bpCDTimerText);

        if (bpVal >= bpMax)
        {
            bpPlus.enabled = false;
        }
        else
        {
            bpPlus.enabled = true;
        }
        // Passing true grants the points earned since lastBPUsedDate, capped at the maximum, and
        // returns the seconds left until the next one, which seeds the countdown.
        int remainingSecondsBP = remainingBPTimer(true);
        player.bpTimer = remainingSecondsBP; // because remainingSeconds returns the remaining seconds until // in case there's a leftover

        // Stopping by name before starting keeps a single BPCountDown running, even if one was
        // started earlier.
        StopCoroutine("BPCountDown");
        StartCoroutine("BPCountDown");


        //INITIALIZE ENERGY BAR STATS

        energyVal = player.energy_current;
        energyMax = player.energy_max;
        
        energySlider.value = (float)energyVal / (float)player.energy_max;
        energySlider.fillRect.GetComponent<Image>().color = energySlider.colors.disabledColor;
        energyText.text = string.Format(energyVal + "" + "/" + "" + energyMax + " " + energyCDTimerText);

        if (energyVal >= energyMax)
        {
            energyPlus.enabled = false;
        }
        else
        {
            energyPlus.enabled = true;
        }

        // Same catch-up as for blood points; the seconds left are stored in player.energyTimer for
        // EnergyCountDown.
        int remainingSecondsEnergy = remainingEnergyTimer(true);
        player.energyTimer = remainingSecondsEnergy; // because remainingSeconds returns the remaining seconds until // in case there's a leftover

        StopCoroutine("EnergyCountDown");
        StartCoroutine("EnergyCountDown");

        // maxXP is the XP needed for the current level; both the slider ratio and the "xp/max"
        // label use it.
        maxXP = (int)player.getXpFromLevel(this.level);
        XPVal = player.xp;
        XPSlider.value = XPVal / player.getXpFromLevel(player.level);
        XPSlider.fillRect.GetComponent<Image>().color = XPSlider.colors.disabledColor;
        xpText.text = XPVal + "" + "/" + "" + maxXP;

    }


    /** 
    * ButtonHandler for adding gold
    *  
    */
    public void OnButtonPressAddGold()
    {
        if (sounds) sounds.PlayButtonSound();
        // Ignored while rewards are shown, a bar is animating or player data has not loaded; from
        // any scene but the store, it opens the store on the gold tab.
        if (!rewardsUp && !isAnimating && !reloadPlayer)
        {
            if(Application.loadedLevelName != Values.scenes[Values.scn_storeScreen])
            {
                Values.currStoreTab = (int)Values.storeItemType.gold;

                Util.loadScene(Values.scenes[Values.scn_storeScreen]);
            }
        }
        

    }

    /** 
    * ButtonHandler for adding silver
    *  
    */
    public void OnButtonPressAddSilver()
    {
       if (sounds) sounds.PlayButtonSound();
       if (!rewardsUp && !isAnimating && !reloadPlayer)
        {
            if (Application.loadedLevelName != Values.scenes[Values.scn_storeScreen])
            {
                Values.currStoreTab = (int)Values.storeItemType.silver;

                Util.loadScene(Values.scenes[Values.scn_storeScreen]);
            }
        }
    }

    /** 
    * ButtonHandler for adding xp
    *  
    */
    public void OnButtonPressAddXP()
    {
        if (sounds) sounds.PlayButtonSound();
        // This handler adds no XP: on the card collection screen it dismisses the tutorial arrow
        // and message and disables the tutorial component.
        if (Application.loadedLevelName == Values.scenes[Values.scn_cardCollection])
        {
            CardCollectionTutorial cctutorial = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
            if (cctutorial != null)
            {
                cctutorial.arrow.gameObject.SetActive(false);
                cctutorial.genericMessage.close();
                cctutorial.enabled = false;
            }
        }

        // On the home screen at level 2, if the profile arrow is showing, it hides the arrow and
        // destroys the ConfirmationManager's game object.
        if (Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] && ServerData.Instance.my_player.level == 2)
        {
            HomeScreenManager hScreenMgr = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;

            if(hScreenMgr != null && hScreenMgr.profileArrow.activeInHierarchy)
            {
                hScreenMgr.profileArrow.SetActive(false);
                ConfirmationManager confMan = FindObjectOfType(typeof(ConfirmationManager)) as ConfirmationManager;
                if(confMan != null) DestroyObject(confMan.gameObject);
            }
        }
    }

    /** 
    * ButtonHandler for adding bp
    *  
    */
    public void OnButtonPressAddBP(bool fromStore = false)
    {
        if (sounds) sounds.PlayButtonSound();
        if (!rewardsUp && !isAnimating && !reloadPlayer)
        {
            // Nothing happens when blood points are already full.
            if (srvr.my_player.bloodPoints_current >= srvr.my_player.bloodPoints_max)
            {
                return;
            }
            // Affordability is checked against the displayed goldVal. Outside the store, a
            // confirmation opens with PurchaseBP as its callback; from the store, the purchase
            // runs at once. Without enough gold, the gold store message is shown instead.
            if (goldVal >= Values.bp_refillCost)
            {
                if (!fromStore)
                {
                    purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, PurchaseBP);
                }
                else
                {
                    PurchaseBP();
                }
            }
            else
            {
                Values.currStoreTab = (int)Values.storeItemType.gold;

                storeMessage.init(storePackType.gold, 1);
            }
        }
    }

    /** 
    * ButtonHandler for adding energy
    *  
    */
    public void OnButtonPressAdEng(bool fromStore = false)
    {
        if (sounds) sounds.PlayButtonSound();
        if (!rewardsUp && !isAnimating && !reloadPlayer)
        {
            if (srvr.my_player.energy_current >= srvr.my_player.energy_max)
            {
                return;
            }
            // Same flow as OnButtonPressAddBP, except that outside the store the special store
            // message opens instead of a purchase confirmation.
            if (goldVal >= Values.energy_refillCost)
            {
                if (!fromStore)
                {
                    LoadSpecialStoreMessage();
                }
                else
                {
                    PurchaseEnergy();
                }

            }
            else
            {
                Values.currStoreTab = (int)Values.storeItemType.gold;

                storeMessage.init(storePackType.gold, 1);
            }
        }
    }

    /** 
    * ButtonHandler for going to store screen
    *  
    */
    public void OnButtonPressStore()
    {
        if (sounds)
        {
            sounds.Loop(false);
            sounds.PlayButtonSound();
        }

        // Unlike the refill handlers, this checks only rewardsUp; it opens the store on the card
        // packs tab and switches DeckBuilder's tutorial mode off.
        if (!rewardsUp)
        {
            if (Application.loadedLevelName == Values.scenes[Values.scn_storeScreen])
            {
                return;
            }
            Values.currStoreTab = (int)Values.storeItemType.cardPacks;

            Util.loadScene(Values.scenes[Values.scn_storeScreen]);

            if (DeckBuilder.isTutorialModeOn)
            {
                DeckBuilder.isTutorialModeOn = false;
            }
        }
    }

    /** 
    * ButtonHandler for going to home screen
    *  
    */
    public void OnButtonPressHome()
    {
        if (sounds)
        {
            sounds.Loop(false);
            sounds.PlayButtonSound();
        }
        if (!rewardsUp)
        {
            // Already on the home screen, so nothing is loaded.
            if (Application.loadedLevelName == Values.scenes[Values.scn_homeScreen])
            {
                return;
            }

            Util.loadScene(Values.scenes[Values.scn_homeScreen]);

        }
    }

    /*
     * purchase of blood points from topbar
     */
    public void PurchaseBP()
    {
        // Buys exactly the missing points from the cached values: e.g. bpMax 10 and bpVal 4 adds 6
        // for the fixed refill cost.
        int diff = bpMax - bpVal;

        // Stamping now as the last-used time restarts regeneration from this moment.
        player.lastBPUsedDate = ServerData.Instance.GetCurrentServerTime();

        player.AddBP(diff);
        player.SubtractGold(Values.bp_refillCost);


        //report to analytics
        Dictionary<string, object> goldSpendParam = new Dictionary<string, object>();
        // Analytics records one gold-spent event with location and amount, then a refill event.
        goldSpendParam.Add("location", "blood point refill");
        goldSpendParam.Add("amount", Values.bp_refillCost);
        Util.LogEvents(Values.al_goldSpent, goldSpendParam);
        Util.LogEvents(Values.al_refillBlood);

        // Refreshes both widgets from the player: the gold label drops straight to the new total,
        // and the BP bar fills to full, which stops its countdown.
        ChangeGold();
        ChangeBP();

    }
    /*
    * purchase of energy from topbar
    */
    public void PurchaseEnergy()
    {
        // Energy counterpart of PurchaseBP: it fills the missing energy, restarts regeneration
        // from now, charges the refill cost, logs analytics and refreshes gold and energy.
        int diff = energyMax - energyVal;

        player.lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime();


        player.AddEnergy(diff);
        player.SubtractGold(Values.energy_refillCost);

        //report to analytics
        Dictionary<string, object> goldSpendParam = new Dictionary<string, object>();
        goldSpendParam.Add("location", "energy refill");
        goldSpendParam.Add("amount", Values.energy_refillCost);
        Util.LogEvents(Values.al_goldSpent, goldSpendParam);
        Util.LogEvents(Values.al_refillEnergy);

        ChangeGold();
        ChangeEnergy();
    }

    private IEnumerator AnimateButton(Button button, int oldValue, Text text, string label, int curValue)
    {
        // The label scale grows by 0.1 per step while below 1.3, then is brought back toward 1
        // after counting.
        float size = 1;

        if (curValue > oldValue)
        {
            // Counts up in about ten steps: a count of 250 gives speed 25 and i = 0, 25, ..., 250,
            // with the last step landing on curValue. Below 10 the step is 1, so a count of 5
            // shows six values from old to old + 5.
            int count = curValue - oldValue;
            int newValue = 0;
            int speed = (int)(count * 0.1f);

            if (count < 10)
            {
                speed = 1;
            }
            int countValue = 0;
            for (int i = 0; i < count + speed; i += speed)
            {
                newValue = i;
                countValue = oldValue + newValue;
                // Clamps the shown number so that a step past the end never overshoots curValue.
                if (countValue > curValue)
                {
                    countValue = curValue;
                }

                text.text = countValue + "";
                if (size < 1.3f)
                {
                    text.transform.localScale = new Vector2(size, size);
                    size += 0.1f;
                }
                // The delay is shorter than a frame, so each step effectively waits one frame.
                yield return new WaitForSeconds(0.001f);
            }
        }
        else
        {
            // A decrease or no change skips the count and shows the new value directly.
            text.text = curValue + "";
        }

        // This shrink loop does not yield, so it completes within the same frame.
        while (size > 1)
        {
            text.transform.localScale = new Vector2(size, size);
            size -= 0.1f;
        }
        // The final text is the caller's label, which can differ from the counted number, as with
        // the "SILVER" heading.
        text.text = label;
        isAnimating = false;
    }

    private IEnumerator FillBar(Slider bar, float oldValue, float currentValue)
    {
        // Moves the slider value in 0.01 steps every 0.01 seconds while stretching its height by
        // up to 0.3, then shrinks it back; e.g. going from 0.2 to 0.5 takes about 30 steps.
        Image image = bar.fillRect.GetComponent<Image>();
        ColorBlock cb = bar.colors;
        image.color = cb.normalColor;
        Vector3 barRect = bar.transform.localScale;
        float incScale = 0;

        // The downward branch scales y as 1 + incScale, while the upward branch scales it as the
        // original y + incScale.
        if (currentValue < oldValue)
        {
            while (oldValue > currentValue)
            {
                isAnimating = true;
                oldValue = bar.value = oldValue - 0.01f;
                if (incScale < 0.3f)
                {
                    float y = 1 + incScale;
                    bar.transform.localScale = new Vector3(barRect.x, y, barRect.z);
                    incScale += 0.01f;
                }

                yield return new WaitForSeconds(0.01f);
            }
        }
        else if (currentValue > oldValue)
        {
            while (oldValue < currentValue)
            {
                isAnimating = true;
                oldValue = bar.value = oldValue + 0.01f;
                if (incScale < 0.3f)
                {
                    bar.transform.localScale = new Vector3(barRect.x, barRect.y + incScale, barRect.z);
                    incScale += 0.01f;
                }
                yield return new WaitForSeconds(0.01f);
            }
        }
        // After the value settles, the fill returns to disabledColor and the height shrinks by
        // 0.01 per step until it is no longer above the original.
        bar.fillRect.GetComponent<Image>().color = bar.colors.disabledColor;
        incScale = 0;
        while (bar.transform.localScale.y > barRect.y)
        {
            bar.transform.localScale = new Vector3(barRect.x, barRect.y - incScale, barRect.z);
            incScale += 0.01f;
            yield return new WaitForSeconds(0.01f);
        }
        isAnimating = false;

    }

    /** 
    * Method for loading store message window
    * 
    * @param storePackType _storePackType
    * @param int amountRequired
    *  
    */
    public void LoadStoreMessage(storePackType _storePackType, int amountRequired = 1)
    {
        storeMessage.init(_storePackType, amountRequired);
    }


    /** 
    * Method for BloodPoint Count Down
    * Triggers blood point timer
    *  
    */

    //triggers blood point timer
    public void TriggerBPCountDown()
    {
        // Restarts the blood point timer from now: it stamps and saves the last-used time, gives
        // the countdown a full interval and restarts BPCountDown.
        player.lastBPUsedDate =  ServerData.Instance.GetCurrentServerTime();
        player.savePlayer();
        player.bpTimer = Values.bpTimer;
        StopCoroutine("BPCountDown");
        StartCoroutine("BPCountDown");
    }

    //triggers energy bar timer
    public void TriggerEnergyCountDown()
    {
        player.lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime();
        player.savePlayer();
        player.energyTimer = Values.energyTimer;
        StopCoroutine("EnergyCountDown");
        StartCoroutine("EnergyCountDown");
    }



    /** 
    * method for blood point counter 
    *  
    */
    //blood point timer
    public IEnumerator BPCountDown()
    {
        Debug.Log("Starting BP CountDown");
        // Loops until blood points are full. player.bpTimer holds the seconds left until the next
        // point and lives on the player, which lets init seed it with the time left after catching
        // up.
        while (player.bloodPoints_current < player.bloodPoints_max)
        {
            while (player.bpTimer > 0)
            {
                // Counts down by frame time; e.g. 125.4 seconds truncates to 125, shown as
                // "(02:05)".
                player.bpTimer -= Time.deltaTime;
                int minute = ((int)player.bpTimer % 3600) / 60;
                int seconds = ((int)player.bpTimer % 3600) % 60;
                bpCDTimerText = "(" + minute.ToString("00") + ":" + seconds.ToString("00") + ")";

                bpText.text = string.Format(bpVal + "" + "/" + "" + bpMax + " " + bpCDTimerText);
                // Stops counting once the points are filled by other means, such as a purchase.
                if (player.bloodPoints_current >= player.bloodPoints_max)
                {
                    bpCDTimerText = string.Empty;

                    break;
                }
                yield return null;  
            }
            


            // Grants one point when the timer runs out and stamps the time so remainingBPTimer
            // measures from here. It then refreshes the bar, and once the bar is full that refresh
            // stops this coroutine by name.
            if (player.bloodPoints_current < player.bloodPoints_max)
            {
                player.lastBPUsedDate = ServerData.Instance.GetCurrentServerTime();
                player.AddBP(1);
                ChangeBP();
            }

            // The timer is reset only while still short of the maximum; otherwise the outer loop
            // ends.
            if (player.bloodPoints_current < player.bloodPoints_max)
            {
                player.bpTimer = Values.bpTimer;
            }
        }

        // Clears the suffix so the label shows plain current/max.
        bpCDTimerText = string.Empty;
        bpText.text = string.Format(bpVal + "" + "/" + "" + bpMax + " " + bpCDTimerText);



    }



    /** 
    * method for yellow bar energy counter
    *  
    */
    //yellow bar timer
    public IEnumerator EnergyCountDown()
    {
        Debug.Log("STARTING ENERGY COUNTDOWN");

        // Same structure as BPCountDown, driven by player.energyTimer and Values.energyTimer.
        while (player.energy_current < player.energy_max)
        {
            while (player.energyTimer > 0)
            {
                player.energyTimer -= Time.deltaTime;
                int minute = ((int)player.energyTimer % 3600) / 60;
                int seconds = ((int)player.energyTimer % 3600) % 60;
                energyCDTimerText = "(" + minute.ToString("00") + ":" + seconds.ToString("00") + ")";

                energyText.text = string.Format(energyVal + "" + "/" + "" + energyMax + " " + energyCDTimerText);
                if (player.energy_current >= player.energy_max)
                {
                    energyCDTimerText = string.Empty;
                    break;
                }
                yield return null;  
            }
            


            if (player.energy_current < player.energy_max)
            {
                player.lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime();
                player.AddEnergy(1);
                ChangeEnergy();
            }

            if (player.energy_current < player.energy_max)
            {
                player.energyTimer = Values.energyTimer;
            }

        }
        energyCDTimerText = string.Empty;
        energyText.text = string.Format(energyVal + "" + "/" + "" + energyMax + " " + energyCDTimerText);
    }

    /** 
    * Method for remaining timer for energy bar
    *  
    */
    public int remainingEnergyTimer(bool canIncreaseEnergy)
    {
        // Measures regeneration from lastEnergyUsedDate to server time, in whole intervals of
        // Values.energyTimer seconds.
        DateTime lastTime = player.lastEnergyUsedDate;

        DateTime thisMomentNow = srvr.GetCurrentServerTime();
        TimeSpan diff = thisMomentNow.Subtract(lastTime);
        int diffSeconds = (int)diff.TotalSeconds;
        // dayCount is the number of whole intervals elapsed, and remainderSeconds is the time
        // already spent in the current one.
        int dayCount = diffSeconds / Values.energyTimer;
        int remainderSeconds = diffSeconds % Values.energyTimer;

        //last bp used date - this moment - greater than energy time, then able to regenerate
        //check if the energy added will exceed energy_max
        if ((player.energy_max - player.energy_current) < dayCount)
        {
            // Caps the grant at the missing energy.
            dayCount = player.energy_max - player.energy_current;
        }

        //we can increase energy
        if (canIncreaseEnergy && dayCount > 0)
        {
            // Moving lastEnergyUsedDate to now minus the remainder keeps the partial interval
            // already elapsed instead of discarding it.
            player.lastEnergyUsedDate = thisMomentNow.AddSeconds(-remainderSeconds);
            player.AddEnergy(dayCount);
            ChangeEnergy();
        }


        //if the response of the timer.div,es not return a whole number
        if (player.energy_current < player.energy_max && remainderSeconds == 0)
        {
            // A zero remainder means the next point needs a full interval, otherwise the rest of
            // the current one; a full bar returns 2.
            return Values.energyTimer;
        }
        else if (player.energy_current < player.energy_max && remainderSeconds > 0)
        {
            //returns the remainder seconds so it'll return the remainder seconds until the next pt increase.
            return Values.energyTimer - remainderSeconds;
        }
        else if (player.energy_current >= player.energy_max)
        {
            return 2;
        }
        return 2;

    }



    /** 
    * Method for remaining blood point timer 
    *  
    */
    public int remainingBPTimer(bool canIncreaseBP)
    {
        // E.g. with a 300-second interval and 700 seconds elapsed, dayCount is 2 and
        // remainderSeconds 100; if only one point was missing, dayCount is capped to 1, and with
        // canIncreaseBP lastBPUsedDate becomes now minus 100.
        DateTime lastTime = player.lastBPUsedDate;

        DateTime thisMomentNow = srvr.GetCurrentServerTime();
        TimeSpan diff = thisMomentNow.Subtract(lastTime);
        int diffSeconds = (int)diff.TotalSeconds;
        int dayCount = diffSeconds / Values.bpTimer;
        int remainderSeconds = diffSeconds % Values.bpTimer;

        //check if the bp added will exceed bp_max
        if ((player.bloodPoints_max - player.bloodPoints_current) < dayCount)
        {
            dayCount = player.bloodPoints_max - player.bloodPoints_current;
        }

        //we can increase bp
        if (canIncreaseBP && dayCount > 0)
        {
            
            player.lastBPUsedDate = thisMomentNow.AddSeconds(-remainderSeconds);
            player.AddBP(dayCount);
            ChangeBP();
        }


        //if the response of the timer div does not return a whole number
        //remainderSeconds get rid of the already gone seconds.
        if (player.bloodPoints_current < player.bloodPoints_max && remainderSeconds == 0)
        {
            // If points are still missing, say after granting 2 of 3 in the example above, the
            // result is 300 - 100 = 200 seconds; a zero remainder gives the full interval, and a
            // full bar returns 2.
            return Values.bpTimer;
        }
        else if (player.bloodPoints_current < player.bloodPoints_max && remainderSeconds > 0)
        {
            //returns the remainder seconds so it'll return the remainder seconds until the next pt increase.
            return Values.bpTimer - remainderSeconds;

        }
        else if (player.bloodPoints_current >= player.bloodPoints_max)
        {
            return 2;
        }

        return 2;   

    }

    // initialize message. message is not hidden by default
    public void InitMessage(string message, bool hideButton = false)
    {
        // Shows the message panel; hideButton false, the default, shows its button, and true hides
        // it.
        MessagePanel_Text.text = message;
        Message_Panel.SetActive(true);
        if (!hideButton)
        {
            messagePanelButton.gameObject.SetActive(true);
        }
        else
        {
            messagePanelButton.gameObject.SetActive(false);
        }

    }
    public void LoadSpecialStoreMessage()
    {
        // Does nothing if no special store message is assigned.
        if (specialStoreMessage != null)
        {
            specialStoreMessage.Init();
        }
    }
}
