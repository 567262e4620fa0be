/*
 * Lets the player pick cards to sell when they own more than their inventory slots allow. Update
 * calls init once player data is valid; init copies and sorts the cards, clears old sell entries,
 * locks the reward window and shows the first page of five. Clicking a paged card moves it into
 * the sell panel, and clicking a sell-panel entry moves it back. Each redraw through PopulateCard
 * also updates the counter and the sell button. OnButton_Sell unlocks the reward window, pays
 * silver by rarity, deletes the chosen cards and saves the player.
 */
using UnityEngine;
using System.Collections.Generic; // List
using UnityEngine.UI; // Text


public class cardMaxWarning_Generic : MonoBehaviour {


	ServerData srvr;
	PlayerData player;
	List<CardData> cards = new List<CardData>();

	// UI
	public Button sellButton;
	public Text totalCardsToSellText;

	public GameObject[] cardButtons;

	public GameObject cardSellButton;
	public GameObject playerCardsPanel;
	public GameObject sellCardsPanel;

	public Text titleText;

	// Other
	public GameObject blocker;


	int playerCardTotal = 0;

	List<CardData> cardIdsToSell = new List<CardData>();



	public Button leftButton;
	public Button rightButton;


	/// <summary>
	/// prevSet and currentSet bound the visible page as the half-open range [prevSet, currentSet)
	/// of cards, five wide.
	/// </summary>
	int currentSet = 5;
	int prevSet = 0;
	bool isLoading = false;
	OpenCardDetail openCardDetail;

	public void init () {

		this.gameObject.SetActive(true);

		srvr = ServerData.Instance;
		player = srvr.my_player;
		openCardDetail = GetComponent<OpenCardDetail>();

		// Plan
		//		retrieve list of all cards
		cards.Clear();
		currentSet = 5;
		prevSet = 0;
		playerCardTotal = 0;

		// Sort appends to cards without clearing it, so the Clear above must run first.
		Sort();



		// Sell buttons from an earlier run are destroyed so the panel matches the now empty
		// cardIdsToSell.
		cardIdsToSell.Clear(); 
		Button [] scrapBookCards = sellCardsPanel.GetComponentsInChildren<Button> ();
		foreach (Button c in scrapBookCards)
		{
			Destroy(c.gameObject);
		}

		// The reward window may exist under its scene name or as an instantiated clone; its
		// buttons and card collider are disabled while cards are being chosen.
		if (GameObject.Find ("rewardWindow")) {


			GameObject.Find("rewardWindow").GetComponent<RewardsPF>().EnableDisableButtons(false);
			GameObject.Find("rewardWindow").transform.FindChild("CardObj collider").gameObject.SetActive(false);
		}
		else if (GameObject.Find ("rewardWindow(Clone)")) {
			GameObject.Find("rewardWindow(Clone)").GetComponent<RewardsPF>().EnableDisableButtons(false);

			GameObject.Find("rewardWindow(Clone)").transform.FindChild("CardObj collider").gameObject.SetActive(false);

		}


		// The number to sell is the card total minus inventory slots, e.g. 23 cards with 20 slots
		// asks for 3.
		titleText.text = "You have exceeded the maximum number of cards you can own.\n Select " + (ServerData.Instance.my_player.GetCardTotal() - player.inventorySlot) + " card(s) to sell.";
		SetupPlayerCards ();

	}

	/// <summary>
	/// Bubble-sorts the copied cards ascending by defense, stopping early once a pass makes no
	/// swap, and records the count in playerCardTotal.
	/// </summary>
	void Sort(){


		foreach(KeyValuePair<string,CardData> cd in player.myCards.Cards)
			cards.Add(cd.Value);
		
		
		bool didSwap = true;
		CardData temp = new CardData();
		for(int i=1; i <= (cards.Count-1) && (didSwap); i++){
			didSwap = false;
			for(int j=0; j < (cards.Count-1); j++){
				if(cards[j+1].defense < cards[j].defense){
					temp = cards[j];
					cards[j]   = cards[j+1];
					cards[j+1] = temp;
					didSwap = true;
				}
			}
		}

		for(int i=1; i <= (cards.Count-1) && (didSwap); i++){
			didSwap = false;
			for(int j=0; j < (cards.Count-1); j++){
				if(cards[j+1].attack < cards[j].attack ){
					
					temp = cards[j];
					cards[j]   = cards[j+1];
					cards[j+1] = temp;
					didSwap = true;
				}
			}
		}
		playerCardTotal = cards.Count;
	}

	void Update(){

		// isLoading is never reset, so init runs only the first time player data is valid.
		if(ServerData.Instance.my_player.isValid){

			if(!isLoading){
				isLoading = true;
				init();
			}
			
		}

	}

	public void MoveSetForward(){
		ForwardCheck();

		SetupPlayerCards();
	}

	/// <summary>
	/// Example with 12 cards and none selected: the page 0–5 moves to 5–10, then to 10–15, where
	/// SetupPlayerCards shows only cards 10 and 11. The next call finds 15 &gt;= 12, sets the page
	/// to 7–12 and disables the right button.
	/// </summary>
	void ForwardCheck(){
	 
		int newCurrentSet = currentSet + 5;
		int newPrevSet = prevSet + 5;
		int playerFinalCardCount = playerCardTotal - cardIdsToSell.Count;

		if( currentSet >= playerFinalCardCount ){
			currentSet = playerFinalCardCount; // prevent overflow
			prevSet = playerFinalCardCount - 5; // keeps the 4 cards from spilling
			

			rightButton.interactable = false;
			leftButton.interactable = true;
		}
		else{
			currentSet = newCurrentSet;
			prevSet    = newPrevSet;

			rightButton.interactable = true;
			leftButton.interactable = true;
		}

	}
	public void MoveSetBackward(){
		BackwardCheck();

		foreach(GameObject obj in cardButtons)
			obj.SetActive(false);

		SetupPlayerCards();

	}

	void BackwardCheck(){
		int newCurrentSet = currentSet - 5;
		int newPrevSet    = prevSet    - 5;

		// Any step that would reach index 0 or below snaps back to the first page, e.g. from 5–10
		// to 0–5, and disables the left button.
		if( newPrevSet <= 0 ){
			currentSet = 5;
			prevSet = 0;

			leftButton.interactable = false;
			rightButton.interactable = true;


		}
		else{
			currentSet = newCurrentSet;
			prevSet    = newPrevSet;

			leftButton.interactable = true;
			rightButton.interactable = true;

		}

	}

	void SetupPlayerCards(){

		int index = 0;
		foreach(GameObject obj in cardButtons)
			obj.SetActive(false);
		// The x < cards.Count bound keeps the last page from reading past the list when it holds
		// fewer than five cards.
		for(int x=prevSet; x < currentSet && x < cards.Count; x++){ 
			PopulatePlayerPanel(cards[x], index); // load from start of prev set to end of set
			index ++;
		}
	}

	void PopulatePlayerPanel(CardData card, int index){

		GameObject newCard = cardButtons[index];
		newCard.SetActive(true);
		// The five card buttons are reused on every page, so old listeners are removed; otherwise
		// one click would add several cards.
		newCard.GetComponent<Button>().onClick.RemoveAllListeners();
		newCard.GetComponent<Button>().onClick.AddListener(() => 
		                                       { this.AddCardToSellPanel(card); }); 
		
		PopulateCard(card, newCard);




	}

	void AddCardToSellPanel(CardData card){

		GameObject newCard = (GameObject)Instantiate (cardSellButton);
		newCard.SetActive (true);
		newCard.transform.SetParent (sellCardsPanel.transform);
		newCard.transform.localScale = Vector3.one;

		cardIdsToSell.Add(card);

		PopulateCard (card, newCard);

		int cardCounter = 0;
		foreach(CardData c in cards){
			// Cards are matched by cardDataObjectId, and the break is required because removing
			// from the list inside its own foreach would throw on the next step.
			if(c.cardDataObjectId == card.cardDataObjectId){
				cards.Remove(c);

				SetupPlayerCards();

				break;
			}
			cardCounter++;
		}

		// The listener captures both the card and its own sell button, so clicking it returns
		// exactly that card and destroys that button.
		newCard.GetComponent<Button> ().onClick.AddListener (() => {

			this.AddCardToPlayerPanel(card, newCard);
		});


	}

	void AddCardToPlayerPanel(CardData card, GameObject newCard){

		// The returned card is appended at the end, so it leaves the defense order until init
		// sorts again.
		cards.Add(card);
		cardIdsToSell.Remove(card);

		Destroy(newCard);

		SetupPlayerCards();
	}


	//----------//
	// SHARED   //
	//----------//

	void PopulateCard(CardData card, GameObject newCard){

		// Portrait
		card.cardMeta.loadImageToSprite(null, newCard.GetComponent<Image>());



		// Spell vs Monster
		if(card.cardMeta.type != Values.c_abilities){

			// Attack
			newCard.transform.FindChild ("attack").GetComponent<Image>().color = Color.white;
			newCard.transform.FindChild ("attack").GetComponentInChildren<Text> ().text = card.attack.ToString ();

			if(card.attack < 1){
				newCard.transform.FindChild ("attack").GetComponent<Image>().color = Color.clear;
				newCard.transform.FindChild ("attack").GetComponentInChildren<Text> ().text = "";
			}
			
			
			// Health
			newCard.transform.FindChild ("health").GetComponent<Image>().color = Color.white;
			newCard.transform.FindChild ("health").GetComponentInChildren<Text> ().text = card.defense.ToString ();
			
			if(card.defense < 1){
				newCard.transform.FindChild ("health").GetComponent<Image>().color = Color.clear;
				newCard.transform.FindChild ("health").GetComponentInChildren<Text> ().text = "";
			}
			
			// Symbol
			int symbolTypeValue = srvr.cardsMetaList[card.cardMetaId].symbolType;

			// Match3 doesn't have a symbol defined for DEF
			if(symbolTypeValue == 0)
				symbolTypeValue = 1;
			
			
			
			
			Sprite symbolIcon = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames[symbolTypeValue-1]);
			
			newCard.transform.FindChild ("symbol").GetComponent<Image>().overrideSprite = symbolIcon;
			newCard.transform.FindChild ("symbol").GetComponent<Image>().color = Color.white;
		}
		else{

			// Spell
			
			newCard.transform.FindChild ("attack").GetComponent<Image>().color = Color.clear;
			newCard.transform.FindChild ("attack").GetComponentInChildren<Text> ().text = "";

			newCard.transform.FindChild ("health").GetComponent<Image>().color = Color.clear;
			newCard.transform.FindChild ("health").GetComponentInChildren<Text> ().text = "";

			newCard.transform.FindChild ("symbol").GetComponent<Image>().color = Color.clear;
			

			
		}

		// Update # of cards to sell
		totalCardsToSellText.text = cardIdsToSell.Count + "/" + (ServerData.Instance.my_player.GetCardTotal() - player.inventorySlot) ;


		// Enable/disable sell button
		if(cardIdsToSell.Count == (ServerData.Instance.my_player.GetCardTotal() - player.inventorySlot)){
			sellButton.interactable = true;
			leftButton.interactable = false;
			rightButton.interactable = false;
			blocker.SetActive(true);
		}
		else{
			sellButton.interactable = false;

			blocker.SetActive(false);
		}

	}

	void ShowCardDetails(string rewardId){

		// Sets the static meta id and empties the static data id before opening the detail panel.
		OpenCardDetail.cardMetaObjectID = rewardId;
		OpenCardDetail.cardDataObjectID = "";
		openCardDetail.OpenCardDetailPanel(null, null);
	}


	public void OnButton_Sell(){

		this.gameObject.SetActive(false);


		// Re enable the gift button
		if (GameObject.Find ("rewardWindow")) {
		

			GameObject.Find("rewardWindow").GetComponent<RewardsPF>().EnableDisableButtons(true);
			GameObject.Find("rewardWindow").transform.FindChild("CardObj collider").gameObject.SetActive(true);

		
		}
		else if (GameObject.Find ("rewardWindow(Clone)")) {

			GameObject.Find("rewardWindow(Clone)").GetComponent<RewardsPF>().EnableDisableButtons(true);
			GameObject.Find("rewardWindow(Clone)").transform.FindChild("CardObj collider").gameObject.SetActive(true);


		}

		// Calculate Silver
		int totalSilver = 0;

		// Rarity 0, 10, 20 and 30 pay 100, 150, 200 and 250 silver, and any other value pays 300;
		// two commons and one rare give 100+100+200 = 400.
		foreach(CardData c in cardIdsToSell){

			switch(c.rarity){
			case 0: totalSilver+= 100; break; // common
			case 10: totalSilver+= 150; break; // uncommon
			case 20: totalSilver+= 200; break; // rare
			case 30: totalSilver+= 250; break; // epic
			default: totalSilver+= 300; break;
			}
		}

		ServerData.Instance.my_player.AddSilver(totalSilver);



		Dictionary<string, object> local = new Dictionary<string, object>();
		local.Add("location", "Sell Card");
		local.Add("amount", totalSilver);
		Util.LogEvents(Values.al_silverEarned, local);

		// The top bar is refreshed only if it exists in the scene.
		if (GameObject.Find("TopBar_Canvas"))
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeSilver();



		foreach(CardData c in cardIdsToSell)
			ServerData.Instance.my_player.myCards.deleteCard(c, true);
		
	

		// Saving runs after the silver is added and the cards are deleted, so it stores both
		// changes.
		ServerData.Instance.my_player.savePlayer();

	}

}
