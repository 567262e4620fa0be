/*
 * Handles test interface buttons in a Unity scene, working against the ServerData singleton and
 * its current player. Button handlers read player state from ServerData.Instance.my_player, step
 * through that player's cards by playerCardIndex, and draw a card's image into the sprite renderer
 * sr, either through showCardInstance or through the card metadata directly. Text from input
 * fields reaches txtPlayerName and txtPlayerID through SubmitName. Other handlers log load status,
 * save the player, call cloud loading for a fixed player ID, or write a test object to Parse.
 */
using System;
using UnityEngine;
using Parse;

using UnityEngine.UI;

/* 
 * test CS code 
 */

public class Test : MonoBehaviour {
    public Image img;
    public int cardIndex = -1;
    /// <summary>
    /// Position in the current player's card list; showNextPlayerCard advances it, and deleteCard
    /// and assignPlayerCurrentAvatarCard act on the card at this position.
    /// </summary>
    public int playerCardIndex = 0;
    public CardMeta currentCard;
    public CardData currentCardInstance;
    public GameObject newGO;




    /// <summary>
    /// Set by SubmitName from input fields and only logged by loadPlayerObject.
    /// </summary>
    string txtPlayerName;
    string txtPlayerID;

    ServerData myServerData;
    /// <summary>
    /// Renderer that card images are loaded into by showNextPlayerCard and showCardInstance.
    /// </summary>
    public SpriteRenderer sr;

    void  Start() {
        newGO = new GameObject( "CardGameObject");
        // Cached singleton reference, though the handlers below read ServerData.Instance directly.
        myServerData = ServerData.Instance;

    }
    /* STUB FUNCTIONS FOR BUTTONS IN INTERFACE 
    * functions are mapped to buttons and process clicks
    */
    public void QuiteScene() {
        Debug.Log("reverting to main menu ... ");
        Util.loadScene("MainMenu");
    }
    public void invisible() {
        // Flips the image's enabled state on each call, so two presses restore the original
        // visibility.
        this.img.enabled=!this.img.enabled;
    }
    public void loadCardsFromServer() {
    }
    public void loadStatus() {

        Debug.Log(" season data loaded (global)" + ServerData.Instance.metaDataloaded);
        Debug.Log(" quest metadata loaded " + ServerData.Instance.questMetaDataLoaded);
        Debug.Log(" card metadata loaded " + ServerData.Instance.cardMetaDataLoaded);

        Debug.Log(" seasons: " + ServerData.Instance.seasonsDict.Count);
        Debug.Log("card metadata count: " + ServerData.Instance.cardsMetaList.Count);

        ServerData.Instance.my_player.writeDebugInfo();
    }
    public void createTestObject() {
        ParseObject gameScore = new ParseObject("TestObject");
        gameScore["foo"] = "barunity";
        Debug.Log("saving foo .. bar unity");
        // The save is started without waiting, so the log line above runs before it completes.
        gameScore.SaveAsync();
    }

    public void loadQuestMetadata() {
    }
    public void loadPlayerObject() {
        Debug.Log("SUBMIT: name:" + txtPlayerName+", player_id:" + txtPlayerID);
    }

    public void AddCardToPlayer() {
    }
    public void SubmitName(InputField myInput) {
        // text input for player name and ID
        if (myInput.name == "inputPlayer") {
            txtPlayerName = myInput.text;
        } else {
            // Any input field not named inputPlayer is treated as the player ID field.
            txtPlayerID = myInput.text;
        }
    }
    public void loadImages() {
    }
   

    public void showNextCard() {
    }
    public void showPrevCard() {
    }
    public void showNextPlayerCard() {
        playerCardIndex++;
        PlayerData pd = ServerData.Instance.my_player;
        CardDataList myCards = pd.myCards;
        // The index is incremented before the bounds check so it wraps: with 3 cards, index 2
        // becomes 3 and resets to 0, showing the first card again.
        if ( playerCardIndex >= myCards.Count ) {
            playerCardIndex = 0;
        }

        CardData curCard = myCards.getCard(playerCardIndex);
        CardMeta m = curCard.cardMeta;

        Debug.Log("IMG#" + playerCardIndex+", name of current card: " + m.name);
        m.loadImageToSprite(sr, null);
        curCard.writeDebugInfo();
    }

    public void deleteCard()  {
        PlayerData pd = ServerData.Instance.my_player;
        // Stops with an error log when the current player is not valid, before any card lookup.
        if (! pd.isValid ) {
            Debug.LogError("ERROR - CURRENT PLAYER IS NOT VALID ... ");
            return;
        }

        CardData curCard = pd.myCards.getCard(playerCardIndex);  
        // A null card ends the call early, so nothing is shown or deleted.
        if (curCard ==  null ) {
            Debug.LogError("no current card to delete");
            return;
        }

        // The card is shown before it is removed, so the sprite displays the card being deleted;
        // playerCardIndex is left unchanged afterward.
        showCardInstance(curCard);
        pd.myCards.deleteCard(curCard, true);
    }
    public void assignPlayerCurrentAvatarCard() {
        PlayerData pd = ServerData.Instance.my_player;
        if (! pd.isValid ) {
            Debug.LogError("ERROR - CURRENT PLAYER IS NOT VALID ... ");
            return;
        }
        
        CardData curCard = pd.myCards.getCard(playerCardIndex);
        // Player debug info is written before and after addAvatar so the log shows the state on
        // both sides of the change.
        pd.writeDebugInfo();
        pd.addAvatar(curCard);
        showCardInstance(curCard);
        Debug.Log("assigned avatar card!-----");
        pd.writeDebugInfo();
    }
    public void showCardInstance(CardData ci) {
      
        CardMeta m = ci.cardMeta;
        m.loadImageToSprite(sr, null);
       
        
    }

    public void showPlayerAvatarCard( ) {
        PlayerData pd = ServerData.Instance.my_player;
        if (! pd.isValid ) {
            Debug.LogError("ERROR - CURRENT PLAYER IS NOT VALID ... ");
            return;
        }

        CardData curCard = pd.getAvatar();

        // A null result from getAvatar means no avatar card, and nothing is drawn.
        if (curCard == null ) {
            Debug.LogError(" player has not avatar card");
            return;
        }
        showCardInstance(curCard );
    }
    public void loadPlayerCards() {
        Debug.Log("loading cards for player ...async ...");
        PlayerData pd = ServerData.Instance.my_player;
        
       
    }
    public void loadPlayerAndCards_Cloud() {
        // uses cloud code, and preferred for real-time playerData  
        // this currently only loads the player itself
        string playerName = string.Empty;
        string playerId = string.Empty;
        playerId = "SsuKDvBBnU";

        Debug.Log("loading player data  ...cloud ...");
        PlayerData pd = ServerData.Instance.my_player;
        // Passes pd together with the fixed ID, the empty player name and an empty third argument.
        ServerData.Instance.Cloud_loadPlayerData(playerId, playerName, string.Empty, pd); 

    }
   
    public void savePlayer() {
        
        Debug.Log("saving player ...async ...");
        PlayerData pd = ServerData.Instance.my_player;
        // Each call raises level by 1 and xp by 2 before saving, so level 4 and xp 10 become 5 and
        // 12.
        pd.level = pd.level + 1;
        pd.xp = pd.xp + 2;
        int numberCards = pd.myCards.Count;
        Debug.Log("number of cards owned by this player: " + numberCards);
        pd.savePlayer();
    }

    public void assignTextureToImage(Texture2D texture , Image x) {
        // The rectangle spans the whole texture, so the sprite uses every pixel.
        Rect cardRect = new Rect(0f, 0f, texture.width, texture.height);
        Vector2 vect;
        vect = new Vector2();
        vect.Normalize();

        
        // A pivot of (0.5, 0.5) centers the sprite on its transform.
        Sprite spr = Sprite.Create(texture, cardRect, new Vector2(0.5f, 0.5f));
        Debug.Log("created sprite from texture!");
        x.sprite = spr;
    }


    // Update is called once per frame
    void Update () {
       
    }
}
