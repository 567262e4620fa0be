/*
 * Drives a debug screen that lists players from the Parse "player" class, shows the loaded
 * player's cards of one card type next to every card of that type, and lets the user add or remove
 * cards, swap the avatar, rename, reload or create a player. Button handlers and Parse
 * continuations mostly just set boolean flags or change ServerData.Instance.my_player. Update
 * polls those flags each frame and does the matching rebuild, so panel work happens in the frame
 * loop rather than inside the async callbacks. PopulateButtons turns a DebugPlayerData list into
 * child buttons of a panel, and each entry's parent field points back to this loader.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class DebugPlayerLoader : MonoBehaviour {
	/// <summary>
	/// Set from the ServerData singleton in Start; the player being edited is always
	/// srvr.my_player, which OnButtonPressLoadPlayer replaces with a new object.
	/// </summary>
	private ServerData srvr;
	public GameObject playerPanel;
	public Button playerIDButton;
	public Text playerText;
	/// <summary>
	/// Set by the player-query callback and cleared by PopulateButtons once playerPanel has been
	/// rebuilt.
	/// </summary>
	bool createPlayerButtons = false;

	/// <summary>
	/// After a load, index 0 is the current player and the rest are sorted by name.
	/// </summary>
	List<DebugPlayerData> playerIDs = new List<DebugPlayerData>();

	public GameObject playersCardsPanel;
	public Text playersCardsText;
	bool createPlayerCardButtons = false;
	/// <summary>
	/// Set after a player-list load, a player reload or a card removal; Update calls Reset once
	/// my_player is valid, and GetPlayersCards clears it.
	/// </summary>
	bool resetPlayerCards = false;
	List<DebugPlayerData> playerCardIDs = new List<DebugPlayerData>();

	public GameObject cardsPanel;
	public Text cardsText;
	List<DebugPlayerData> cardsIDs = new List<DebugPlayerData>();

	/// <summary>
	/// Gates the startup block in Update. GetPlayers sets it synchronously so the query starts only
	/// once, and Refresh clears it to run the block again.
	/// </summary>
	bool playersLoaded = false;

	public Button addButton;
	public Button removeButton;
	public Button loadPlayerButton;
	public Button makeAvatarButton;
	public Button refreshButton; 
	public Button changeNameButton;
	public Button createPlayerButton;
	public Button cardTypeSortButton;

	/// <summary>
	/// Card type codes cycled by OnButtonPressCardType as 0, 1, 2, 0, so the order is Characters,
	/// Artifacts, Abilities; cardType starts at 0 (Characters).
	/// </summary>
	private int ct_Characters = 0;
	private int ct_Artifacts = 1;
	private int ct_Abilities = 2;
	private int cardType;

	public Text currentAvatarText;
	public Text deviceIDText;
	public InputField changeNameField;

	/// <summary>
	/// Stored by ActivateButton. firstSavedID is used as a cardsMetaList key when adding, as a
	/// playerCards object id when removing, and as a card id when making an avatar.
	/// </summary>
	string firstSavedID = null;
	string secondSavedID = null;
	string selectedPlayerID;
	string selectedPlayerName;
	int selectedButton;

	string newName;
	string oldName;

	bool resetName = false;
	bool removePlayers = false;
	/// <summary>
	/// Stages of the new-player sequence, each consumed and cleared by NewCharacterBuilder.
	/// </summary>
	bool newPlayer_createNewPlayer = false;
	bool newPlayer_createDefaultCards = false;
	bool newPlayer_assigneNewAvatar = false;
	bool newPlayer_reloadPlayer = false;

	bool newPlayerReady = false;
	/// <summary>
	/// Receives the result of initPlayerCard; when it reports isValid, Update calls Reset, which
	/// swaps in a fresh CardData.
	/// </summary>
	CardData newPlayerCard = new CardData();
	bool reloadCardTypes = false;
	bool newCardReady = false;
	
	string selectedPlayerDevice;

	void Start(){

		srvr = ServerData.Instance;
		// Keeps the change-name button enabled only while the field holds text.
		changeNameField.onValueChange.AddListener((string a) => {
			ActivateNameInputButtons(changeNameField.text);
		});


	}
	
	
	void Update(){
		// Runs once after startup data is ready, and again after Refresh clears playersLoaded; the
		// available-card list is only built the first time.
		if (srvr.allStartupDataLoaded && !playersLoaded) {
			createPlayerButton.interactable = true;
			refreshButton.interactable = true;
			playersCardsText.text = srvr.my_player.username;
			if (srvr.my_player.getAvatar() != null){
				AssignAvatarName(srvr.my_player.getAvatar().name);
			}

			GetPlayers ();

			if (cardsIDs.Count < 1){
				GetCards();
			}		
		}
	
		if (createPlayerButtons) {
			PopulateButtons(playerPanel, playerIDs);
		}
	
		if (createPlayerCardButtons) {
			playersCardsText.text = selectedPlayerName;
			PopulateButtons(playersCardsPanel, playerCardIDs);
		}
	
		// Each check below calls Reset at most through its own trigger, and the flag-based ones
		// clear the flag first so they fire once.
		if (newPlayerCard.isValid) {
			Reset();
		}
	
		if (resetPlayerCards && srvr.my_player.isValid) {
			Reset();
		}
	
		if (newCardReady) {
			newCardReady = false;
			Reset();
		}
	
		if (resetName) {
			resetName = false;
			ResetName(oldName, newName);
		}
	
		// NewCharacterBuilder is entered only while the player is valid; its individual steps are
		// gated by their own flags.
		if (srvr.my_player.isValid) {
			NewCharacterBuilder();
		}
	
		// After player data loads and a removal is requested, selection returns to the current
		// player and the player list is rebuilt.
		if (srvr.playerDataLoaded && removePlayers) {
			selectedPlayerID = srvr.my_player.playerObjectId;
			selectedPlayerName = playersCardsText.text;
			RemoveAllPlayers();
		}

		if (reloadCardTypes && newPlayerCard.isValid) {
			reloadCardTypes = false;
			Reset();
		}
	}

	//*********************** RESETTERS*****************

	private void RemoveAllPlayers(){
		// Cleared first so Update does not repeat this on the next frame; Destroy takes effect at
		// frame end, and the new buttons arrive later through the async GetPlayers path.
		removePlayers = false;
		foreach (Button buttons in this.playerPanel.GetComponentsInChildren<Button>()) {
			Destroy (buttons.gameObject);
		}

		GetPlayers();
	}


	/// <summary>
	/// Returns selection to the current player, disables the per-card buttons because the saved
	/// card ids are stale, rebuilds the card list and highlights the current player's button
	/// yellow, with all others white.
	/// </summary>
	private void Reset(){
		Debug.Log("Reset");

		newPlayerCard = new CardData();
		selectedPlayerID = srvr.my_player.playerObjectId;
		selectedPlayerName = srvr.my_player.username;
		addButton.interactable = false;
		removeButton.interactable = false;
		makeAvatarButton.interactable = false;
		refreshButton.interactable = true;
		cardTypeSortButton.interactable = true;

		changeNameField.text = string.Empty;
		GetPlayersCards();
		foreach (Button buttons in this.playerPanel.GetComponentsInChildren<Button>()) {
			// Relies on every button in playerPanel carrying DebugPlayerButton, as the buttons
			// instantiated from playerIDButton in PopulateButtons do.
			if (buttons.GetComponent<DebugPlayerButton>().PlayerData.id == selectedPlayerID) {
				buttons.image.color = Color.yellow;

			} else {
				buttons.image.color = Color.white;
			}
		}

	}


	//*****************AVAILABLE CARDS ******************


	private void GetCards(){
		// Picks one of srvr's meta lists by cardType and relabels the sort button; if cardType is
		// outside 0 to 2, the list stays empty and the label is unchanged.
		cardsIDs = new List<DebugPlayerData>();
		List<CardMeta> list = new List<CardMeta>();

		if (cardType == ct_Characters) {
			list = srvr.cardsMetaCharsList;
			cardTypeSortButton.GetComponentInChildren<Text>().text = "Characters";
		} else if (cardType == ct_Abilities) {
			list = srvr.cardsMetaAbilitiesList;
			cardTypeSortButton.GetComponentInChildren<Text>().text = "Abilities";
		} else if (cardType == ct_Artifacts) {
			list = srvr.cardsMetaArtifactsList;
			cardTypeSortButton.GetComponentInChildren<Text>().text = "Artifacts";
		}

		foreach (CardMeta card in list) {
			DebugPlayerData data = new DebugPlayerData();
			// The meta objectID becomes the button id, which is why OnButtonPressAddCard can index
			// cardsMetaList with it.
			data.id = card.objectID;
			data.name = card.name;
			data.parent = this;
			data.isCard = true;
			cardsIDs.Add(data);

		}

		DebugOutput("Retrieved " + cardsIDs.Count + " cards");
		PopulateButtons(cardsPanel, cardsIDs);
	}

	/// <summary>
	/// The load button is enabled only for a player other than the one already loaded; the device
	/// id is kept for the load call.
	/// </summary>
	public void SelectPlayer(string id, string name, string device){
		if(id != srvr.my_player.playerObjectId){
			loadPlayerButton.interactable = true;
		}else{
			loadPlayerButton.interactable = false;
		}
		selectedPlayerID = id;
		selectedPlayerName = name;
		selectedPlayerDevice = device;

	}

	//************** PLAYERS CARDS**********************


	public void GetPlayersCards(){
		// Cards come from whichever player is loaded in srvr.my_player; selectedPlayerID is only
		// logged.
		resetPlayerCards = false;

		DebugOutput("Getting cards for " + selectedPlayerID);

		playerCardIDs.Clear();


		List<CardData> tempCards = new List<CardData>();

		// The collection (myCards) is gathered first, then the deck; the Characters filter accepts
		// three meta types, and a card held in both dictionaries would be listed twice.
		foreach (KeyValuePair<string, CardData> card in srvr.my_player.myCards.Cards) {
			if(this.cardType == this.ct_Characters){
				if (card.Value.cardMeta.type == Values.c_character ||
				    card.Value.cardMeta.type == Values.c_charCreature || 
				    card.Value.cardMeta.type == Values.c_charMinions){
					tempCards.Add(card.Value);
				}
			}else if(this.cardType == this.ct_Abilities){
				if(card.Value.cardMeta.type == Values.c_abilities){
					tempCards.Add (card.Value);
				}
			}else if(this.cardType == this.ct_Artifacts){
				if(card.Value.cardMeta.type == Values.c_artifacts){
					tempCards.Add (card.Value);	
				}
			}
		}

		foreach (KeyValuePair<string, CardData> card in srvr.my_player.myDeck.Cards) {
			if(this.cardType == this.ct_Characters){
				if (card.Value.cardMeta.type == Values.c_character ||
				    card.Value.cardMeta.type == Values.c_charCreature || 
				    card.Value.cardMeta.type == Values.c_charMinions){
					tempCards.Add(card.Value);
				}
			}else if(this.cardType == this.ct_Abilities){
				if(card.Value.cardMeta.type == Values.c_abilities){
					tempCards.Add (card.Value);
				}
			}else if(this.cardType == this.ct_Artifacts){
				if(card.Value.cardMeta.type == Values.c_artifacts){
					tempCards.Add (card.Value);	
				}
			}
		}

		// buttonID is a running index over the combined collection and deck list.
		int count = 0;

		foreach (CardData c in tempCards) {
			DebugPlayerData data = new DebugPlayerData();
			data.id = c.cardDataObjectId;
			data.name = c.name;
			data.cardMeta = c.cardMeta;
			data.parent = this;
			data.isPlayerCard = true;
			data.buttonID = count;
			count ++;
			playerCardIDs.Add(data);
			
			
		}
		DebugOutput("Retrieved " + playerCardIDs.Count + " cards");
		PopulateButtons(playersCardsPanel, playerCardIDs);




	}

	//*************PLAYERS********************

	private void GetPlayers(){
		// The synchronous part builds the current-player entry and sets playersLoaded before the
		// query starts, so Update does not query again on every frame.
		selectedPlayerID = srvr.my_player.playerObjectId;
		selectedPlayerName = srvr.my_player.username;

		playerIDs = new List<DebugPlayerData>();
		int count = 0;
		DebugPlayerData first = new DebugPlayerData();
		first.id = srvr.my_player.playerObjectId;
		first.name = srvr.my_player.username;
		first.parent = this;
		first.isPlayer = true;
		first.buttonID = count;
		count ++;
		playersLoaded = true;




		//query to pull all players in the database
		Parse.ParseQuery<Parse.ParseObject> PlayerQuery = Parse.ParseObject.GetQuery("player");
		// Only objects that have a username, capped at 1000 results.
		PlayerQuery = PlayerQuery.WhereExists("username");
		PlayerQuery = PlayerQuery.Limit(1000);
		
		PlayerQuery.FindAsync().ContinueWith( t => {
			IEnumerable<Parse.ParseObject> playerObject = t.Result;
			
			if(sUtil.isNotParseError(t)){
				DebugOutput("Player List Retrieved");
				foreach (Parse.ParseObject pObj in playerObject){


					// Skips the current player, who is inserted separately at the top.
					if (pObj.ObjectId != selectedPlayerID && pObj.Get<string>("username") != null){

						DebugPlayerData data = new DebugPlayerData();
						data.id = pObj.ObjectId.ToString();
						data.name = pObj.Get<string>("username");
						data.parent = this;
						data.isPlayer = true;
						data.deviceId = pObj.Get<string>("unityDeviceID");
						// buttonID follows query order, not sorted order: with self as 0 and
						// results B then A, B gets 1 and A gets 2, and the final list is self,
						// A(2), B(1).
						data.buttonID = count;
						count ++;
						playerIDs.Add(data);
					}
				}
				//insert into array and sort out the new player at the top of the list
				 playerIDs.Sort((DebugPlayerData x, DebugPlayerData y) 
				                => string.Compare(x.name, y.name));
				// Inserted after the sort so the current player stays first.
				playerIDs.Insert(0, first);
				Debug.Log ("Retrieved " + playerIDs.Count + "Players");
				// Defers the button rebuild and the card-list reset to Update.
				createPlayerButtons = true;
				resetPlayerCards = true;


			}else{
				DebugOutput("UNABLE TO RETRIEVE PLAYERS");
			}

			
		});
	}

	//************* GENERAL FUNCTIONS *************
	public void DebugOutput(string text){
		// Wraps the text in a rich-text color tag for the Unity console.
		Debug.Log("<color=#808000ff>DEBUG : " + text + "</color>");
	}

	private void PopulateButtons( GameObject parent, List<DebugPlayerData> data){
		foreach (Button buttons in parent.GetComponentsInChildren<Button>()) {
			// DestroyImmediate removes the old buttons at once, so later GetComponentsInChildren
			// calls in the same frame see only the new ones.
			DestroyImmediate (buttons.gameObject);
		}

		DebugOutput("Populating Buttons for " + parent.name);
		// Clears the rebuild flag that matches this panel.
		if (parent == playerPanel) createPlayerButtons = false;
		if (parent == playersCardsPanel) createPlayerCardButtons = false;


		foreach (DebugPlayerData pid in data) {
			Button pidTemp = Instantiate (playerIDButton);
			// The "name\nid" format is what OnButtonPressChangeName and ResetName search for.
			string bttnTxt = pid.name + "\n" + pid.id;
			pidTemp.GetComponentInChildren<Text>().text = bttnTxt;
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position.
			pidTemp.transform.SetParent(parent.transform, false);
			pidTemp.GetComponent<DebugPlayerButton>().PlayerData = pid;

		}
	}



	/// <summary>
	/// Add mode enables only Add; remove mode enables Remove, and also Make Avatar when the
	/// Characters type is showing.
	/// </summary>
	public void ActivateButton(bool isAddButton, string firstId, string secondId){
		if (isAddButton) {
			addButton.interactable = true;
			removeButton.interactable = false;
			makeAvatarButton.interactable = false;
		} else {
			addButton.interactable = false;
			removeButton.interactable = true;
			if (cardType == ct_Characters) {
				makeAvatarButton.interactable = true;
			}
		}
		firstSavedID = firstId;
		secondSavedID = secondId;
	}

	public void OnButtonPressLoadPlayer(){
		DebugOutput ("Loading Player " + selectedPlayerID + " " + selectedPlayerName);

		// The season index is copied from the old PlayerData and put on the replacement object,
		// and resetPlayerCards makes Update call Reset once the new player is valid.
		int idx = srvr.my_player.seasonIdx;
		loadPlayerButton.interactable = false;
		srvr.my_player = new PlayerData ();
		srvr.Cloud_loadPlayerData(selectedPlayerID, selectedPlayerDevice, string.Empty, srvr.my_player);
		srvr.my_player.seasonIdx = idx;
		resetPlayerCards = true;
	}

	public void OnButtonPressRemoveCard(){
		removeButton.interactable = false;
		DebugOutput("Removing Card " + firstSavedID + " " + secondSavedID + " from " + selectedPlayerName);
	
		//create parse player
		Parse.ParseObject player = Parse.ParseObject.Create("player");
		// An unfetched player object with only ObjectId set, used as the pointer value in the
		// playerId constraint.
		player.ObjectId = selectedPlayerID;

		//create playerCard query. fins at playerid and objectid
		Parse.ParseQuery<Parse.ParseObject> query = Parse.ParseObject.GetQuery("playerCards");
		query = query.WhereEqualTo("playerId", player);

		// GetAsync looks up the playerCards object by id within that player's rows. Only after the
		// server delete succeeds is the card removed locally, from myCards by id, and the list
		// reset.
		query.GetAsync(firstSavedID).ContinueWith( t => {
			Parse.ParseObject tPlayerCard = t.Result;
			
			if(sUtil.isNotParseError(t)){
				 tPlayerCard.DeleteAsync().ContinueWith(d =>{
					if(sUtil.isNotParseError(d)){
						CardData card = new CardData();
						card.cardDataObjectId = firstSavedID;
						srvr.my_player.myCards.deleteCard(card, true);
						resetPlayerCards = true;
						DebugOutput("Card removed");
					}else{
						DebugOutput("UNABLE TO REMOVE CARD");
					}
				});
			}else{
				DebugOutput("UNABLE TO FIND CARD FOR REMOVAL");
			}
			
		});

	}

	public void OnButtonPressAddCard(){
		DebugOutput("Adding Card " + firstSavedID + " " + secondSavedID + "to " + selectedPlayerName);
		newPlayerCard = new CardData();
		addButton.interactable = false;
		// firstSavedID is a meta id here; initPlayerCard builds the card and Update resets the
		// view once it is valid.
		newPlayerCard = srvr.my_player.initPlayerCard(srvr.cardsMetaList[firstSavedID]);
		return;


	}

	public void OnButtonMakeAvatar(){
		CardData newCard = new CardData();
		// Looks in the collection first, then the deck; if neither has the id, an error is logged
		// and newCard stays an empty CardData.
		if(srvr.my_player.myCards.getCardbyID( firstSavedID) != null){
			newCard = srvr.my_player.myCards.getCardbyID( firstSavedID);
		}else if(srvr.my_player.myDeck.getCardbyID(firstSavedID) != null){
			newCard = srvr.my_player.myDeck.getCardbyID(firstSavedID);
		}else{
			Debug.LogError("COULD NOT FIND CARDID ON PLAYER");
		}
		
		CardMeta newAvatar = srvr.cardsMetaList[newCard.cardMetaId];
		
		makeAvatarButton.interactable = false;
		AssignAvatarName(newCard.name);
	
		if(newCard.cardDataObjectId == null){
			Debug.LogError("Card objedID does not match " + secondSavedID );
		}
		srvr.my_player.SwapAvatars(newAvatar, newCard);
	
	}

	private void AssignAvatarName(string name){
		string text = "Current Avatar \n" + name;
		currentAvatarText.text = text;
		// Only unityId is written to the device label.
		text = "DeviceID\n" +  (srvr.my_player.unityId);
		this.deviceIDText.text = srvr.my_player.unityId;
	
	}


	public void OnButtonPressRefresh(){
		// Reloads the current player with this device's identifier and its fb_id, and clearing
		// playersLoaded re-runs the startup block in Update.
		srvr.Cloud_loadPlayerData(this.srvr.my_player.playerObjectId, SystemInfo.deviceUniqueIdentifier, this.srvr.my_player.fb_id, this.srvr.my_player);
		this.playersLoaded = false;

	}

	private bool ActivateNameInputButtons(string validate){
		// Equivalent to string.IsNullOrEmpty.
		if (validate == string.Empty || validate == null) {
			changeNameButton.interactable = false;
			return false;
		} else{
			changeNameButton.interactable = true;
			return true;
		}
	}

	public void OnButtonPressBack(){
		Application.LoadLevel (Values.scn_mainMenu);
	}

	public void OnButtonPressChangeName(){
		DebugOutput("Changing Player Name");
		// The old name is kept so the player button can be found. Only the first button whose text
		// contains both the old name and the player's id is relabelled; playerIDs entries are
		// updated later by ResetName.
		oldName = srvr.my_player.username;
		newName = changeNameField.text;
		srvr.my_player.setUserName(newName);
		playersCardsText.text = newName;

		foreach (Button buttons in this.playerPanel.GetComponentsInChildren<Button>()) {
			string text = buttons.GetComponentInChildren<Text>().text;
			if (text.Contains(oldName) && text.Contains(srvr.my_player.playerObjectId)){
				text = newName + "\n" + srvr.my_player.playerObjectId;
				buttons.GetComponentInChildren<Text>().text = text;
				return;
			}
		}
		return;
	}

	/// <summary>
	/// Renames every playerIDs entry whose name equals oldName. Panel labels are matched by
	/// substring and rewritten with the current player's id.
	/// </summary>
	private void ResetName(string oldName, string newName){
		srvr.my_player.username = newName;
		foreach (DebugPlayerData item in this.playerIDs) {
			if(item.name == oldName){
				item.name = newName;
			}
		}

		foreach (Text item in playerPanel.GetComponentsInChildren<Text>()) {
			if (item.text.Contains(oldName)){
				string text = newName + "\n" + srvr.my_player.playerObjectId;
				item.text = text;
			}
		}
		playersCardsText.text = newName;
	}

	public void OnButtonPressCreatePlayer(){
	
		addButton.interactable = false;
		removeButton.interactable = false;
		changeNameButton.interactable = false;
		createPlayerButton.interactable = false;
		loadPlayerButton.interactable = false;
		// Wipes PlayerPrefs and the local card sets, then flags creation; NewCharacterBuilder acts
		// on the flag only on a frame where my_player is valid.
		PlayerPrefs.DeleteAll();
		srvr.my_player.myCards.Clear();
		srvr.my_player.myDeck.Clear();
		srvr.my_player.newCards.Clear();
		srvr.isNewPlayer = true;
		newPlayer_createNewPlayer = true;
	}

	public void OnButtonPressCardType(){
		makeAvatarButton.interactable = false;
		// Wraps after Abilities: 2 becomes 3, which resets to 0 (Characters); then both lists are
		// rebuilt.
		cardType ++;
		if(cardType>2) cardType = 0;
		GetCards();
		GetPlayersCards();
	}

	private void RemoveOldPlayerData(){
		Debug.Log("Removing Old Player");
		PlayerPrefs.DeleteAll();
		srvr.my_player.myCards.Clear();
		srvr.my_player.myDeck.Clear();
		// The catch covers only exceptions raised while starting the delete; the continuation sets
		// the create flag whatever the delete's result.
		try{
		Parse.ParseObject PlayerForDelete = Parse.ParseObject.CreateWithoutData("player", srvr.my_player.playerObjectId);
		PlayerForDelete.DeleteAsync().ContinueWith(t=>{
			Debug.Log("Player Deleted");
			this.newPlayer_createNewPlayer = true;
		});
		}catch (Exception e){
			Debug.Log(e.ToString());
		}

		

	}

	/// <summary>
	/// Runs a staged new-player sequence, one stage per flag, across frames.
	/// </summary>
	private void NewCharacterBuilder(){
		if (newPlayer_createNewPlayer) {
			newPlayer_createNewPlayer = false;
			// Marking the player invalid stops Update from calling this method until the blank-id
			// load makes the player valid again.
			srvr.my_player.isValid = false;
			srvr.Cloud_loadPlayerData(string.Empty, SystemInfo.deviceUniqueIdentifier, string.Empty, srvr.my_player);
		}

		if(newPlayer_createDefaultCards){
			newPlayer_createDefaultCards = false;
			// Applies the typed name to the new player, then arms the avatar step.
			OnButtonPressChangeName();
			
			newPlayer_assigneNewAvatar = true; //triggers here so timing wont be a problem;
			
		}
		
		if(srvr.my_player.myCards.Cards.Count>0 && newPlayer_assigneNewAvatar){
			// The loop does not stop at the first match, so every card whose name contains
			// "Sembene" is passed to addAvatar.
			foreach (KeyValuePair<string, CardData> card in srvr.my_player.myCards.Cards) {
				if(card.Value.name.Contains("Sembene")){
					newPlayer_assigneNewAvatar = false;
					srvr.my_player.addAvatar(card.Value);
					newPlayer_reloadPlayer = true;


				}
			}
		}
		
		if(newPlayer_reloadPlayer){
			newPlayer_reloadPlayer = false;
			// Reloads the new player through the normal load path, which replaces my_player and
			// triggers a card reset.
			selectedPlayerID = srvr.my_player.playerObjectId;
			
			OnButtonPressLoadPlayer();
		}
	}
}
