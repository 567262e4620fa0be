/*
 * Drives a Unity panel that offers the player a battle or rematch against one opponent. Each
 * public Create method calls Reset, copies the opponent's name, player id, card meta id and card
 * id into fields, and then calls init, which shows the panel, raises the top bar blocker, decides
 * whether the add-friend button shows and hooks the back button. Most Create methods then scan the
 * PVP history for the latest encounter with the opponent. If that opponent was beaten within the
 * shield window, a countdown hides the battle button until TurnOffShields runs. OnButtonYes checks
 * blood points and readiness before invoking the stored action, and a static flag polled in Update
 * shows the friend confirmation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Rematch_panel : MonoBehaviour {

    /// <summary>
    /// Cached by init from the ServerData singleton, so init must run before OnButtonYes or
    /// OnButtonAddFriend read it.
    /// </summary>
    ServerData srvr;
    TopBar_Canvas topBar;
    CardData data;
    public Image cardImage;
    public Image symbolImage;
    public Text enemyNameText;
    public Text victoryText;
    public Text resultText;
    public Text bragText;
    public Text rematchText;
    public Image stolenCardImage;
    public Image stolenCardGlow;
    public Text stolenCardText;
    public Button closeButton;
    public Button yesButton;
    public Sprite testSprite;
    public Sprite testSymbol;
    /// <summary>
    /// Stored by init and invoked once by OnButtonYes when the player can afford the battle and is
    /// ready.
    /// </summary>
    UnityEngine.Events.UnityAction action;
    public LoadingScript loadScreen;
    public GameObject addFriendButton;
    /// <summary>
    /// The four target fields are filled by every Create method before init runs, because init
    /// compares targetId against the friends list and OnButtonAddFriend sends all four.
    /// </summary>
    string targetName;
    string targetId;
    string targetCardMetaId;
    string targetCardId;
    public GameObject friendAddPanel;
    public Text friendAddText;
    /// <summary>
    /// Cleared by init and consumed by Update, which shows the friend confirmation once when it
    /// turns true.
    /// </summary>
    public static bool friendAdded= false;
    public GameObject pvpmainBlocker;
    GameSound sounds;
    public GameObject shieldObject;
    public Text shieldTimerText;
    bool isShielded= false;
    bool hasBeenAttacked  = false;
    /// <summary>
    /// Holds the time of the last encounter while a shield countdown runs; otherwise it is the
    /// default DateTime.
    /// </summary>
    DateTime timeStamp;
    PVPMain_Canvas pvpMain_Canvas;
    public AudioClip friendAddedClip;

    // Use this for initialization
    void init(UnityEngine.Events.UnityAction _action) {
        // Clearing the flag here stops a value left over from an earlier panel from showing a
        // confirmation as soon as this panel opens.
        friendAdded = false;
        srvr = ServerData.Instance;
        // Find looks the object up by name, so renaming or removing TopBar_Canvas makes
        // GetComponent fail here.
        topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas>();
        topBar.blocker.SetActive(true);
        action = _action;
        gameObject.SetActive(true);
        // The button is re-enabled first and then hidden if the current targetId matches any
        // friend, so a panel reused for another opponent does not keep the previous opponent's
        // state.
        addFriendButton.SetActive(true);
        foreach(CardData cd in srvr.pvpServerData.pvpFriendsData){
            if(cd.playerObjectId == targetId){
                addFriendButton.SetActive(false);
            }
        }

        // In the tutorial the close button is hidden and the back button is not hooked, so the
        // panel can only be left through its other buttons.
        if (PVPMain_Canvas.tutorialBlock) {
            closeButton.gameObject.SetActive(false);
        }else{
            Util.AddCloseDialogToBackButton(CloseDialog);
        }

        // When soundObj is absent, sounds keeps whatever value it had, and later methods test it
        // before playing.
        if (GameObject.Find("soundObj") != null) {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
            sounds.PlayCardDetailSound();
        }
    

        // The Create methods turn the shield back on only when the history check finds an active
        // shield.
        shieldObject.SetActive (false);

    }


    /// <summary>
    /// Creates the new match panel.
    /// </summary>
    /// <param name="_data">CardData of player encountered.</param>
    /// <param name="_action">Action to invoke if player wishes to battle</param>
    public void CreateNewMatchPanel (CardData _data, UnityEngine.Events.UnityAction _action, Image _image, Image _symbol) {
        // Reset must come first because it clears texts that the later steps fill. The target
        // fields must be set before init because init reads targetId.
        Reset ();
        data = _data;
        targetName = _data.name;
        targetId = _data.playerObjectId;
        targetCardMetaId = _data.cardMetaId;
        targetCardId = _data.cardDataObjectId;
        init (_action);

        // Uses the supplied image's sprite and falls back to testSprite when no image is given.
        if (_image != null) {
            cardImage.overrideSprite = _image.sprite;
        } else {
            cardImage.overrideSprite = testSprite;
        }
        if (_symbol != null) {
            symbolImage.overrideSprite = _symbol.overrideSprite;
        } else {
            symbolImage.overrideSprite = testSymbol;
        }

        // The symbol sprite is assigned but made fully transparent, so it takes no visible part in
        // the panel.
        symbolImage.color = Color.clear;

        bragText.color = Values.color_Victory;
        bragText.text = "DO YOU WISH TO BATTLE " + targetName + "?";

        enemyNameText.text = targetName;
        rematchText.text = string.Empty;

        timeStamp = new DateTime();

        // The default DateTime is the smallest value, so the first matching entry replaces it.
        // Because the comparison is strict, the earliest of two entries with equal times is kept.
        // Entries match when the opponent was on either side.
        DateTime timeOfLastAttack = new DateTime ();
        bool didPlayerWin = false;
        PVPHistoryData hData = null;
        foreach (PVPHistoryData histData in ServerData.Instance.pvpServerData.pvpHistoryData) {
            if (histData.targetObjectId == data.playerObjectId ||
                histData.attackerObjectId == data.playerObjectId) {
                if (timeOfLastAttack < Convert.ToDateTime (histData.timeStamp)) {
                    timeOfLastAttack = Convert.ToDateTime (histData.timeStamp);
                    hData = histData;
                }
            }
        }


        // Counts as a win only when the opponent was the defender in that latest entry and the
        // attacker won, meaning the opponent was beaten last time.
        if ( hData != null && hData.targetObjectId == data.playerObjectId && hData.attackerWon) {
            didPlayerWin = true;
        }

        DateTime currentTime = ServerData.Instance.GetCurrentServerTime();

        DateTime pastTime = timeOfLastAttack;

        // With no matching entry, pastTime stays at the minimum DateTime, so hoursPassed is
        // enormous and the shield branch is skipped.
        TimeSpan difference = currentTime.Subtract(pastTime);

        double hoursPassed = (double)difference.TotalHours;

        Debug.Log("current " + currentTime);
        Debug.Log("past " + pastTime);

        // All three conditions are needed. For example, with a window of 8 hours and a win 3 hours
        // ago, hoursPassed is 3 and the shield applies.
        if (didPlayerWin && Values.shieldsProd_Active && hoursPassed < Values.shieldLengthHours) {
            timeStamp = timeOfLastAttack;

            // Converts the window from hours to seconds and subtracts the time elapsed. For
            // example, 8 × 3600 − 10800 = 18000 seconds remain.
            float secondsRemaining = Values.shieldLengthHours*3600 - (float)difference.TotalSeconds;

            // The countdown writes into shieldTimerText and calls TurnOffShields when it ends,
            // which brings back the battle button.
            StartCoroutine (Util.CountDown (secondsRemaining , shieldTimerText, ()=>{TurnOffShields();}, string.Empty, false, null, true, true));
            yesButton.gameObject.SetActive(false);
            rematchText.gameObject.SetActive (false);
            shieldObject.SetActive (true);
            
            
        } else {
            // Without an active shield the battle button and rematch text are restored explicitly.
            TurnOffShields();
                        
            if (data.extraGold > 0) {
                rematchText.text = "Victory earns +" + data.extraGold + " gold, xp";
            }
        }

        // In the tournament scene the timer is hidden, the close button is forced on and shields
        // are cleared whatever the history check found. The reward line shows points instead of
        // gold.
        if (Application.loadedLevelName == Values.scenes[Values.scn_tournament]) {
            shieldTimerText.gameObject.SetActive(false);
            rematchText.text = "Victory earns " + data.points + " point(s)";
            closeButton.gameObject.SetActive (true);

            TurnOffShields();


        }
    }

    /// <summary>
    /// Creates the new match panel.
    /// </summary>
    /// <param name="_data">CardData of player encountered.</param>
    /// <param name="_action">Action to invoke if player wishes to battle</param>
    public void CreateNewMatchPanel (CardData _data, UnityEngine.Events.UnityAction _action, CardMeta cardMeta) {
        // Follows the same sequence as the overload above, but loads the card image from a
        // CardMeta and hides both the symbol and the add-friend button.
        Reset ();
        data = _data;
        targetName = _data.name;
        targetId = _data.playerObjectId;
        targetCardMetaId = _data.cardMetaId;
        targetCardId = _data.cardDataObjectId;
        init (_action);
        // Runs after init so that it overrides init's friend-list decision, keeping the button
        // hidden for this entry point.
        addFriendButton.SetActive (false);

        cardMeta.loadImageToSprite(null, cardImage);

        symbolImage.gameObject.SetActive (false);
        symbolImage.color = Color.clear;

        bragText.color = Values.color_Victory;
        bragText.text = "DO YOU WISH TO BATTLE " + targetName + "?";

        enemyNameText.text = targetName;
        rematchText.text = string.Empty;

        timeStamp = new DateTime();

        DateTime timeOfLastAttack = new DateTime ();
        bool didPlayerWin = false;
        PVPHistoryData hData = null;
        foreach (PVPHistoryData histData in ServerData.Instance.pvpServerData.pvpHistoryData) {
            if (histData.targetObjectId == data.playerObjectId ||
                histData.attackerObjectId == data.playerObjectId) {
                if (timeOfLastAttack < Convert.ToDateTime (histData.timeStamp)) {
                    timeOfLastAttack = Convert.ToDateTime (histData.timeStamp);
                    hData = histData;
                }
            }
        }


        if ( hData != null && hData.targetObjectId == data.playerObjectId && hData.attackerWon) {
            didPlayerWin = true;
        }

        DateTime currentTime = ServerData.Instance.GetCurrentServerTime();
        
        DateTime pastTime = timeOfLastAttack;
        
        TimeSpan difference = currentTime.Subtract(pastTime);
        
        double hoursPassed = (double)difference.TotalHours;
        
        Debug.Log("current " + currentTime);
        Debug.Log("past " + pastTime);
        
        if (didPlayerWin && Values.shieldsProd_Active && hoursPassed < Values.shieldLengthHours) {
            timeStamp = timeOfLastAttack;
            
            float secondsRemaining = Values.shieldLengthHours*3600 - (float)difference.TotalSeconds;


            StartCoroutine (Util.CountDown (secondsRemaining, shieldTimerText, ()=>{TurnOffShields();}, string.Empty, false, null, true, true));
            yesButton.gameObject.SetActive(false);
            rematchText.gameObject.SetActive(false);
            shieldObject.SetActive (true);
            
        } else {
            TurnOffShields();            
        }

        // The tournament override matches the other overload except that the rematch text keeps
        // the empty value set above.
        if (Application.loadedLevelName == Values.scenes[Values.scn_tournament]) {
            shieldTimerText.gameObject.SetActive(false);
            closeButton.gameObject.SetActive (true);
            
            TurnOffShields();
            
            
        }
    }
    /// <summary>
    /// Resets the dialog to a default state
    /// </summary>
    void Reset () {
        // Clears every text that the Create methods fill, so no leftovers from a previous opponent
        // remain visible.
        resultText.text = string.Empty;
        victoryText.text = string.Empty;
        enemyNameText.text = string.Empty;
        bragText.text = string.Empty;

        // This default wording is overwritten by each Create method.
        rematchText.text = "battle";
       rematchText.gameObject.SetActive(true);
        
        bragText.color = Color.white;

        timeStamp = new DateTime();

        isShielded = false;

        shieldObject.gameObject.SetActive (false);

        // OnButtonYes disables interaction and the shield hides the button, so both states are
        // undone here before the panel is reused.
        yesButton.gameObject.SetActive (true);
        yesButton.interactable = true;


    }

    /// <summary>
    /// Polls the static flag once per frame and resets it at once, so each true value produces a
    /// single confirmation.
    /// </summary>
    void Update() {
        //if there are new friend data
        if (friendAdded == true) {
            friendAdded = false;
            if(friendAddText != null){
                friendAddText.text = "YOU HAVE ADDED " + targetName + " TO YOUR FRIEND LIST";
            }
            if(friendAddPanel != null){
                friendAddPanel.SetActive(true);
            }
            // Re-enables both buttons after the friend request has completed.
            yesButton.interactable = true;
            closeButton.interactable = true;
        }
    }
    /// <summary>
    /// Create a new rematch panel based on last encounter with a player in the pvp servers.
    /// </summary>
    public void CreateRematchPanel (PVPHistoryData _data, UnityEngine.Events.UnityAction _action, Image _image, Image _symbol, string _stolenCardMetaId) {
        Reset ();
        // The opponent is whichever side of the history entry the player was not on.
        if (_data.playerIsAttacker) {
            targetName = _data.targetName;
            targetId = _data.targetObjectId;
            targetCardMetaId = _data.targetMetaId;
            targetCardId = _data.targetPlayerCardId;
        } else {
            targetName = _data.attackerName;
            targetId = _data.attackerObjectId;
            targetCardMetaId = _data.attackerMetaId;
            targetCardId = _data.attackerPlayerCardId;
        }
        
        init (_action);

        if (_image != null) {
            cardImage.overrideSprite = _image.sprite;
        } else {
            cardImage.overrideSprite = testSprite;
        }

        if (_symbol != null) {
            symbolImage.overrideSprite = _symbol.overrideSprite;
        } else {
            symbolImage.overrideSprite = testSymbol;
        }

        symbolImage.color = Color.clear;

        if (_data.playerIsAttacker){
            resultText.text = "You attacked";
        }else{
            resultText.text = "You were attacked by";
        }


        if (_data != null) {
            // The player's result comes from combining attackerWon with playerIsAttacker. During
            // the tutorial victoryText is left as Reset cleared it.
            if (_data.attackerWon) {

                if(!PVPMain_Canvas.tutorialBlock){
                    if (_data.playerIsAttacker) {
                        victoryText.color = Values.color_Victory;
                        victoryText.text = "You won";
                    } else {
                        victoryText.color = Values.color_Fail;			
                        victoryText.text = "You lost";
                    }
                }
                
                
                // Only the image is loaded here; which side lost the card is shown later by the
                // brag text colour.
                if (_stolenCardMetaId != string.Empty && _stolenCardMetaId != null) {
                    if (_data.playerIsAttacker) {
                        srvr.cardsMetaList[_stolenCardMetaId].loadImageToSprite(null, stolenCardImage);
                    } else {
                        srvr.cardsMetaList[_stolenCardMetaId].loadImageToSprite(null, stolenCardImage);
                    }
                }
            } else {
                if(!PVPMain_Canvas.tutorialBlock){
                    if (_data.playerIsAttacker) {
                        victoryText.color = Values.color_Fail;			
                        victoryText.text = "you lost";
                    } else {
                        victoryText.color = Values.color_Victory;
                        victoryText.text = "you won";
                    }
                }
            }
            
            
            
            
            // The brag message is trimmed and a "was stolen" line is appended when a stolen card
            // id is given. One colour tag is used when the player attacked and won, and another in
            // every other case.
            if (_data.bragMessage != null && _data.bragMessage != string.Empty) {
                string final =  string.Empty;

                if(_data.attackerWon && _data.playerIsAttacker){
                    final = _data.bragMessage.TrimEnd();

                    if(!string.IsNullOrEmpty(_stolenCardMetaId)){
                        final += "\n<color=#1BE800>" + srvr.cardsMetaList[_stolenCardMetaId].name + "</color> was stolen";
                    }
                    

                }else{
                    final = _data.bragMessage.TrimEnd();

                    if(!string.IsNullOrEmpty(_stolenCardMetaId)){
                        final += "\n<color=#E80000>" + srvr.cardsMetaList[_stolenCardMetaId].name + "</color> was stolen";
                    }


                }

                // The final TrimEnd removes any trailing whitespace left after the appended line.
                bragText.text = final.TrimEnd();
            }
            
            if (_data.playerIsAttacker) {
                enemyNameText.text = _data.targetName;
            } else {
                enemyNameText.text = _data.attackerName;
            }
            
        } else {
            victoryText.color = Values.color_Fail;			
            victoryText.text = "YOU LOST TO";
        }


        rematchText.text = "REMATCH?";

        // NPC opponents cannot be added as friends.
        if(_data.isNPC == true){ //do not add bots
            addFriendButton.SetActive(false);
        }


        // During the tutorial, each call adds a listener to every active child button that
        // advances the tutorial to step 3.
        if (PVPMain_Canvas.tutorialBlock) {
            addFriendButton.SetActive (false);
            Button[] btns = GetComponentsInChildren<Button>();
            foreach(Button b in btns){
                b.onClick.AddListener(()=>{GameObject.Find("PVPMain_Canvas").GetComponent<PVPMain_Canvas>().TutorialSteps(3);});
            }
        }


        timeStamp = new DateTime();

        DateTime timeOfLastAttack = new DateTime ();
        bool didPlayerWin = false;
        PVPHistoryData hData = null;
        // Repeats the shield check, keyed on the targetId chosen above, because here the opponent
        // can be either the attacker or the target of the entry.
        foreach (PVPHistoryData histData in ServerData.Instance.pvpServerData.pvpHistoryData) {
            if (histData.targetObjectId == targetId ||
                histData.attackerObjectId == targetId) {
                if (timeOfLastAttack < Convert.ToDateTime (histData.timeStamp)) {
                    timeOfLastAttack = Convert.ToDateTime (histData.timeStamp);
                    hData = histData;
                }
            }
        }


        if ( hData != null && hData.targetObjectId == targetId  && hData.attackerWon) {
            didPlayerWin = true;
        }

        DateTime currentTime = ServerData.Instance.GetCurrentServerTime();
        
        DateTime pastTime = timeOfLastAttack;
        
        TimeSpan difference = currentTime.Subtract(pastTime);
        
        double hoursPassed = (double)difference.TotalHours;


        Debug.Log("current " + currentTime);
        Debug.Log("past " + pastTime);
        
        if ( didPlayerWin && Values.shieldsProd_Active && hoursPassed < Values.shieldLengthHours) {
            timeStamp = timeOfLastAttack;
            
            float secondsRemaining = Values.shieldLengthHours*3600 - (float)difference.TotalSeconds;


            StartCoroutine (Util.CountDown (secondsRemaining, shieldTimerText, ()=>{TurnOffShields();}, string.Empty, false, null, true, true));
            yesButton.gameObject.SetActive(false);
            rematchText.gameObject.SetActive(false);
            shieldObject.SetActive (true);
            
        } else {
            TurnOffShields();            
        }

        if (Application.loadedLevelName == Values.scenes[Values.scn_tournament]) {
            shieldTimerText.gameObject.SetActive(false);
            closeButton.gameObject.SetActive (true);
            
            TurnOffShields();
            
            
        }
    }

    /// <summary>
    /// Reverses the shield branch of the Create methods. It serves as the countdown's end callback
    /// and as the non-shield path.
    /// </summary>
    void TurnOffShields () {
        isShielded = false;
        yesButton.gameObject.SetActive(true);
        rematchText.gameObject.SetActive (true);

        shieldObject.SetActive (false);

    }

    /// <summary>
    /// Create a new rematch panel based on last encounter with a player in the pvp servers.
    /// </summary>
    public void CreateRematchPanel (NotificationMeta attacker, UnityEngine.Events.UnityAction _action, CardMeta cardMeta) {
        // Builds the panel from a notification, taking the attacker as the opponent and the
        // alternative avatar id as the card id.
        Reset ();
        targetName = attacker.attackerName;
        targetId = attacker.attackerID;
        targetCardMetaId = attacker.attackerAvatarID;
        targetCardId = attacker.attackerAltAvatarID;
        init (_action);

        if (cardMeta != null) {
            cardMeta.loadImageToSprite (null, cardImage, 0);

            int index = 0;
            // symbolType is treated as one-based and clamped into the symbolNames range. For
            // example, 0 gives −1 and is raised to 0, and any value past the end maps to the last
            // name.
            index = (cardMeta.symbolType - 1);
            
            if(index >= Values.symbolNames.Length)
            {
                index = Values.symbolNames.Length - 1;
            }
            
            if(index < 0)
            {
                index = 0;
            }
            
            // Resources.Load builds a path from the chosen symbol name; the result stays
            // transparent like the other overloads.
            symbolImage.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[index]);
            symbolImage.color = Color.clear;
        }

        string stolenMessage = string.Empty;
        // The stolen line is built only when the notification names a card.
        if (attacker.cardMetaID != string.Empty) {
            stolenMessage = "<color=red>" + ServerData.Instance.cardsMetaList[attacker.cardMetaID].name + "</color> was stolen";
        }

        enemyNameText.text = attacker.attackerName;

        

        int startIndex = 0;
        int desiredIndex = 0;

        // The scan starts at index 1, so an opening quote at index 0 is skipped and desiredIndex
        // ends at the last quote. For example, for "Too easy!" followed by more words, the last
        // quote is at index 10 and Substring(0, 11) keeps only the quoted part.
        for(int i = 1; i < attacker.message.Length; i ++){
            if (attacker.message[i] == '\"'){
                desiredIndex = i;
            }
        }

        if (desiredIndex > 0) {
            string newMsg = attacker.message.Substring(startIndex, desiredIndex+1);
            bragText.text = newMsg.TrimEnd();
        } else {
            bragText.text = string.Empty;
        }

        // The newline and stolen line are appended even when both are empty, which leaves a
        // trailing line break.
        bragText.text = bragText.text + "\n" + stolenMessage;

        if (attacker.playerWon) {
            resultText.color = Values.color_Victory;
            victoryText.color = Values.color_Victory;
            resultText.text = "You were attacked by ";
            victoryText.text = "You won";
        } else {
            resultText.color = Values.color_Fail;
            victoryText.color = Values.color_Fail;
            resultText.text = "You were attacked by ";
            victoryText.text = "You lost";
        }

        rematchText.text = "REMATCH?";

        // Here the close button also destroys the panel. Each call adds another listener to it.
        closeButton.onClick.AddListener(() => {
            DestroyPanel ();
        });

        // Repeats init's friend check after the rest of the setup.
        foreach(CardData cd in srvr.pvpServerData.pvpFriendsData){
            if(cd.playerObjectId == targetId){
                addFriendButton.SetActive(false);
            }
        }

        // Bot battles cannot be friended.
        if (attacker.type == Values.n_BotBattle) {
            addFriendButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Create a new rematch panel based on last encounter with a player in the pvp servers.
    /// </summary>
    public void CreateRematchPanel (AttackerMeta attacker, UnityEngine.Events.UnityAction _action, CardMeta cardMeta) {
        // No alternative card id exists in AttackerMeta, so the card id is left empty.
        Reset ();
        targetName = attacker.name;
        targetId = attacker.objectID;
        targetCardMetaId = attacker.avatarCardID;
        targetCardId = string.Empty;

        init (_action);

        if (cardMeta != null) {
            cardMeta.loadImageToSprite (null, cardImage, 0);

            int index = 0;
            index = (cardMeta.symbolType - 1);
            
            if(index >= Values.symbolNames.Length)
            {
                index = Values.symbolNames.Length - 1;
            }
            
            if(index < 0)
            {
                index = 0;
            }
            
            symbolImage.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[index]);
            symbolImage.color = Color.clear;
        }
        
        string stolenMessage = string.Empty;
        if (attacker.stolenCardMetaID != string.Empty) {
            stolenMessage = "<color=red>" + ServerData.Instance.cardsMetaList[attacker.stolenCardMetaID].name + "</color> was stolen";
        }
        
        enemyNameText.text = attacker.name;
        
        
        
        int startIndex = 0;
        int desiredIndex = 0;
        
        for(int i = 1; i < attacker.desc.Length; i ++){
            if (attacker.desc[i] == '\"'){
                desiredIndex = i;
            }
        }
        
        if (desiredIndex > 0) {
            string newMsg = attacker.desc.Substring(startIndex, desiredIndex+1);
            bragText.text = newMsg.TrimEnd();
        } else {
            bragText.text = string.Empty;
        }
        
        bragText.text = bragText.text + "\n" + stolenMessage;
        
        // The result is inverted: when isVictor is false the player is shown as the winner.
        if (!attacker.isVictor) {
            resultText.color = Values.color_Victory;
            victoryText.color = Values.color_Victory;
            resultText.text = "You were attacked by ";
            victoryText.text = "You won";
        } else {
            resultText.color = Values.color_Fail;
            victoryText.color = Values.color_Fail;
            resultText.text = "You were attacked by ";
            victoryText.text = "You lost";
        }
        
        rematchText.text = "REMATCH?";
        
        closeButton.onClick.AddListener(() => {
            DestroyPanel ();
        });
        
    }
    /// <summary>
    /// Let the player decide if to start a pvp match or not 
    /// </summary>
    public void OnButtonYes () {

        if (sounds) {
            sounds.PlayButtonSound();
        }
        


        // The player needs at least bp_pvpCost blood points. Otherwise a gold purchase prompt for
        // blood points opens and the panel stays open.
        if(srvr.my_player.bloodPoints_current >= Values.bp_pvpCost){
            // When the readiness check fails, nothing happens and the panel stays as it is.
            bool _null =Values.IsReadyForBattle();
            if (_null == true) { //settings is all good
                if (pvpmainBlocker) {
                    pvpmainBlocker.SetActive (true);
                }
                // Disabling the button before invoking the action prevents a second tap from
                // starting another battle.
                yesButton.interactable = false;
                action.Invoke();

                int n = 0;
                Util.showLoading(null);
                // A running attack count is kept in PlayerPrefs. The first attack stores 1, and
                // the achievement is reported only when the count reaches exactly 20, for example
                // when 19 becomes 20.
                if(!PlayerPrefs.HasKey("TotalPVPAttack")){
                    PlayerPrefs.SetInt("TotalPVPAttack",1);
                }else{
                    n = PlayerPrefs.GetInt("TotalPVPAttack");
                    n++;
                    PlayerPrefs.SetInt("TotalPVPAttack",n);
                    if(n == 20){
                        GameCenterUtil.ReportAchievement(Values.ach_attackplayerAndroid, 100.0);
                    }
                }

                if (loadScreen) {
                    loadScreen.gameObject.SetActive (true);
                    loadScreen.LoadScreenOn();
                }
                // CloseButton hides the panel but, unlike OnButtonNo, leaves the top bar blocker
                // raised.
                CloseButton ();
            }
        } else {
            topBar.purchaseMessage.init(storePriceTypes.gold,storePackType.bp,Values.bp_refillCost,topBar.PurchaseBP);
            yesButton.interactable = true;
        }



    }
    /// <summary>
    /// Registered with the back button by init outside the tutorial. It hides the panel, releases
    /// the PVP blocker and resets the back button.
    /// </summary>
    public void CloseDialog()
    {
        OnButtonNo(false);
        if (pvpmainBlocker != null) {
            pvpmainBlocker.SetActive (false);
        }
        
        Util.ResetPhysicalBackButton ();
    }

    /// <summary>
    /// When loadStore is true, the top bar blocker stays up so that the store can open over it.
    /// </summary>
    public void OnButtonNo (bool loadStore) {
        if (sounds) {
            sounds.PlayButtonSound();
        }

        if (topBar && !loadStore) {
            topBar.blocker.SetActive(false);
        }

        if (pvpmainBlocker != null) {
            pvpmainBlocker.SetActive (false);
        }

        gameObject.SetActive(false);
    }
    
    public void CloseButton () {
        if (sounds) {
            sounds.PlayButtonSound();
        }
        gameObject.SetActive (false);
    }
    /// <summary>
    /// When dying destroy the panel
    /// </summary>
    public void DestroyPanel () {
        Destroy (this.gameObject);
    }
    /// <summary>
    /// Adds the friend data to a global list of friends
    /// </summary>
    public void OnButtonAddFriend () {
        if (sounds) {
            sounds.PlaySound(friendAddedClip);
        }
        Debug.Log ("add friend");
        // When PVPMain_Canvas is not found, pvpMain_Canvas keeps its earlier value, which is null
        // if it was never found.
        GameObject pvpmainCanvas = GameObject.Find("PVPMain_Canvas");
        if(pvpmainCanvas != null){
            pvpMain_Canvas = pvpmainCanvas.GetComponent<PVPMain_Canvas>();
        }
        // Sends all four target fields. These are filled by the last Create method called, so the
        // panel must have been created before this button is used.
        srvr.pvpServerData.UpdateFriendsList (pvpMain_Canvas, targetId, targetName, targetCardMetaId, targetCardId);
        addFriendButton.SetActive(false);
    }
    /// <summary>
    /// Resets the buttons.
    /// </summary>
    public void ResetButtons () {
        // GetComponentsInChildren without arguments skips inactive objects, so hidden buttons are
        // not re-enabled here.
        Button[] btns = gameObject.GetComponentsInChildren<Button> ();
        foreach (Button btn in btns) {
            btn.interactable = true;
        }
    }
}
