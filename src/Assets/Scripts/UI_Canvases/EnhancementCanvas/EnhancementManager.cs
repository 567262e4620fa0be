/*
 * Runs the card enhancement screen. It waits for server data, finds the card to enhance by an ID
 * kept in PlayerPrefs, lists the other eligible cards as sacrifices, and previews the new stats,
 * level and silver cost as the player picks them. On confirmation it charges silver, raises the
 * main card's stats, deletes the sacrificed cards, flags the card as enhancing and starts a
 * countdown that gold can skip. Each frame, Update reads the card's enhancing flag and whether the
 * timer is visible to set buttons and status text. The animation coroutine waits for the static
 * doneAnimating to become true, which this class never sets itself.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class EnhancementManager : MonoBehaviour 
{
	/// <summary>
	/// Filled once by GetEnhanceableCards in InitData; one prefab is spawned under enhanceCardPanel
	/// for each entry.
	/// </summary>
	public List<CardData> enhanceableCards = new List <CardData>();
	/// <summary>
	/// Makes the enhancing-state setup in Update run only once per screen load, so it does not
	/// start a new countdown every frame.
	/// </summary>
	private bool runOnce = true;
	
	/// <summary>
	/// Cleared together with selectedCard and chosenCards when the enhance animation ends.
	/// </summary>
	public static CardData selectedCardData = null;

	/// <summary>
	/// Replaced by the server's meta dictionary in InitData; other code indexes it by cardMetaId.
	/// </summary>
	Dictionary<string,CardMeta> cardsMetaList = new Dictionary<string, CardMeta>();
	#region Private And Public Fields
	public static bool isDraggingCard 		= false;	
	public static bool doneAnimating 		= false;
	/// <summary>
	/// Chosen in Start: a missing key and an empty stored value each fall back to their own fixed
	/// ID.
	/// </summary>
	public static string cardDataID;
	/// <summary>
	/// The card being enhanced; it stays null until GetCardData finds a match in the collection or
	/// the deck.
	/// </summary>
	public CardData cardData;	
	public CardMeta cardMeta;
	public Transform enhanceCardPanel;

	private PlayerData player;
	private bool doneLoading = false;
	
	private int orgAttack;
	private int orgDefense;
	private int orgStage;
	
	public Canvas canvas;
	public Camera mainCamera;
	
	//TEXTS
	public Text cardNameText;
	public Text attackText;
	public Text levelText;
	public Text defenseText;
	public Text stageText;
	public Text rarityText;

	public Text selectCardText;	
	public Text checkStatusText;	
	
	public Text goldCostText;	
	public Text enhanceCostText;
	public Text totalSelectedCardsText;
	
	//BUTTONS
	public Button enhanceButton;
	public Button speedUpButton;
	public Button spinButton;
	
	//TIMER
	public GameObject timePanel;
	public Text hour;
	public Text timerText;
	
	public Image layoverScreen;
	
	//CARD INFOS
	public EnhanceCardInfo enhanceCardInfo;
	public EnhanceCardInfo enhancingCardInfo;
	public GameObject SelectACardText;
	public GameObject card2Panel;
	public GameObject card1Panel;
	
	public TopBar_Canvas topBar;
	public RectTransform notEnoughPanel;
	public GameObject enhanceAnimation;
	
	/// <summary>
	/// Recomputed in InitData as the maximum level for the card's stage minus its current level.
	/// </summary>
	public int chosenCardLimit = 10;
	
	public List<GameObject> chosenCardObjs = new List<GameObject>();
	/// <summary>
	/// The sacrifice cards. EnhancedAttack, EnhancedDefense, EnhancedLevel, the cost sum and the
	/// delete loop in EnhanceButton all read this list.
	/// </summary>
	public List<CardData> chosenCards = new List<CardData>();
	public List<EnhanceCardInfo> stackOfCards = new List<EnhanceCardInfo>();
	/// <summary>
	/// Stats from just before EnhanceCard changes them, captured in EnhanceButton.
	/// </summary>
	public int oldAttack = 0;
	public int oldDefense = 0;
	
	public LayoutElement card1LE, card2LE, selectCardLE;
	
	/// <summary>
	/// Reference aspect ratio for the card-size formula in Start; at this ratio cards keep the full
	/// baseHeight.
	/// </summary>
	private float baseRatio = 1.33f;
	private float baseWidth = 180;
	private float baseHeight = 220;

	/// <summary>
	/// Mirrors tutorial.enabled after InitData decides whether the tutorial runs.
	/// </summary>
	public bool  isTutorialModeOn = false;
	#endregion 

	/// <summary>
	/// Set only when a sacrifice is the player's avatar card; EnhanceButton then makes it the new
	/// avatar.
	/// </summary>
	private CardData strongestCard = null;
	private bool isAvatar = false;
	
	//TUTORIAL
	public EnhancementTutorial tutorial;
	/// <summary>
	/// Cost for the current selection: the single-level cost at first, then the sum computed in
	/// UpdateStats.
	/// </summary>
	private int enhanceCost;

	public  static GameObject selectedCard = null;

	/// <summary>
	/// Picks the card ID, sizes every card slot to the screen's aspect ratio, keeps the tutorial
	/// off until data loads, then starts InitData.
	/// </summary>
	private void Start () 
	{
		//DATA
		if(!PlayerPrefs.HasKey("CardDataID")) 
			cardDataID = "Gz0kYNGfMq";
		else{

			if(PlayerPrefs.GetString("CardDataID") != string.Empty){
				cardDataID = PlayerPrefs.GetString("CardDataID");
			}
			else{
				cardDataID = "buud2ZvvHH";
			}
		}
		
		// Assigned here, before the field declaration further down, because every card size below
		// depends on it.
		screenRatio = (float)Screen.width/ (float)Screen.height;
		
		// Each 0.1 of extra aspect ratio takes 11 units off the height. For 16:9 (about 1.778):
		// (1.778 − 1.33) / 0.1 × 11 ≈ 49.3, so height ≈ 170.7 and width ≈ 128.
		float cardHeight = (baseHeight - ((screenRatio - baseRatio)/0.1f * 11));
		float cardWidth = 0.75f * cardHeight;
		

		//card's Layout
		card1LE.minHeight = cardHeight;
		card1LE.minWidth = cardWidth;
		card1LE.preferredWidth = cardWidth;
		card1LE.preferredHeight = cardHeight;
		
		//selected card's Layout
		card2LE.minHeight = cardHeight;
		card2LE.minWidth = cardWidth;
		card2LE.preferredWidth = cardWidth;
		card2LE.preferredHeight = cardHeight;
		
		// Each sacrifice slot gets the same size as the two main panels; every slot must carry a
		// LayoutElement.
		foreach(EnhanceCardInfo slot in stackOfCards)
		{
			slot.GetComponent<LayoutElement>().minHeight = cardHeight;
			slot.GetComponent<LayoutElement>().minWidth = cardWidth;
			slot.GetComponent<LayoutElement>().preferredHeight = cardHeight;
			slot.GetComponent<LayoutElement>().preferredWidth = cardWidth;
		}
		
		selectCardLE.minHeight = cardHeight;
		selectCardLE.minWidth = cardWidth;
		selectCardLE.preferredWidth = cardWidth;
		selectCardLE.preferredHeight = cardHeight;
		
		
		speedUpButton.gameObject.SetActive(false);
		// The tutorial component stays disabled here; InitData turns it on only when the tutorial
		// is unfinished and cards are available.
		tutorial = gameObject.GetComponent<EnhancementTutorial>();
		tutorial.enabled = false;


		if(GameObject.Find("musicObj") != null)
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		StartCoroutine(InitData());

	}
	float screenRatio;
	
	private void Update()
	{		
		// Nothing runs until InitData has loaded the player. The cardData null check covers the
		// frames before GetCardData fills it.
		if(doneLoading)
		{
			// Enhance can be pressed only while at least one sacrifice is chosen.
			if(chosenCards.Count <= 0)
				enhanceButton.interactable = false;
			else
				enhanceButton.interactable = true;

	
			//while enhancing
			if (cardData != null){
				if(cardData.isEnhancing){
					// EnhanceCountDown hides the parent of the Text it updates when it finishes,
					// so an inactive hour label means the wait is over.
					if(hour.gameObject.activeInHierarchy)
					{
						speedUpButton.gameObject.SetActive(true);
						speedUpButton.interactable= true;
						checkStatusText.gameObject.SetActive(false);
					}
					//du na matapos ang enhance
					else
					{
						speedUpButton.gameObject.SetActive(false);
						speedUpButton.interactable= false;
						if(!layoverScreen.gameObject.activeInHierarchy)
						{
							checkStatusText.gameObject.SetActive(true);
							checkStatusText.text = "Your Card is successfully enhanced\n and ready to use";
						}
						else
							checkStatusText.gameObject.SetActive(false);
						
					}
					// Starts a second countdown on timerText using the remaining server-based
					// time, and locks the enhance button.
					if(runOnce)
					{
						runOnce = false;
						selectCardText.gameObject.SetActive(false);
						timerText.gameObject.transform.parent.gameObject.SetActive(true);
						StartCoroutine(EnhanceCountDown(GetRemainingTime(cardData, ServerData.Instance.my_player),timerText, cardData));
						checkStatusText.gameObject.SetActive(false);
						SelectACardText.GetComponent<Text>().text = "<color=red>SACRIFICED</color>";
						enhanceButton.interactable= false;
					}
					
				}
				//if enhance time has elapsed
				else
				{
					speedUpButton.gameObject.SetActive(false);
					speedUpButton.interactable= false;
					timerText.gameObject.transform.parent.gameObject.SetActive(false);
					selectCardText.gameObject.SetActive(false);
				}
			}
		}
		
		// Runs whether or not loading has finished.
		if(Input.GetKeyDown(KeyCode.Space))
		{
			enhanceCardInfo.GetComponent<Image>().sprite = null;
		}
	}
	#region  ********INITIALIZATIONS********************

	/// <summary>
	/// Polls once per frame until the server reports that initialization is complete, then builds
	/// the screen.
	/// </summary>
	IEnumerator InitData()
	{
		while(!Values.serverInitComplete()){
			yield return null;
		}	
		player = ServerData.Instance.my_player;
		cardsMetaList = ServerData.Instance.cardsMetaList;
		// Set before the lookups below, so Update guards on cardData itself.
		doneLoading = true;
		
		// The order matters: GetCardMeta needs cardData, and both FillInCardDetail and
		// GetEnhanceableCards need cardMeta.
		GetCardData();
		GetCardMeta();
		FillInCardDetail();
		enhanceableCards = GetEnhanceableCards();
		GenerateEnhanceableCards(enhanceableCards);

		enhanceCost = GetEnhanceCost(cardData.level);
		enhanceCostText.text = enhanceCost.ToString();
		
		// For example, if the stage's maximum level is 30 and the card is level 25, at most 5
		// cards may be sacrificed.
		chosenCardLimit = Util.GetMaxCardLevel(cardData.stage) - cardData.level;
		
		// Three screen states: already enhancing (show the timer and hide the picker), nothing to
		// sacrifice (point the player to the spin button), or normal selection.
		if (cardData.isEnhancing){
			timePanel.SetActive(true);
			StartCoroutine(EnhanceCountDown(GetRemainingTime(cardData, player), hour, cardData));
			enhanceCardPanel.gameObject.SetActive(false);
		}
		else if(enhanceableCards.Count <= 0){	
			enhanceCardPanel.gameObject.SetActive(false);
			selectCardText.text = "No Evolvable Card!";
			checkStatusText.gameObject.SetActive(true);
			checkStatusText.text = "You don't have any card to enhance. Buy more in store";
			spinButton.gameObject.SetActive(true);
		}
		else{
			enhanceCardPanel.gameObject.SetActive(true);
			selectCardText.text = "Select A Card To Evolve";
		}

		// The tutorial needs at least one sacrificeable card, so it is skipped when the list is
		// empty even if it was never finished.
		if (!ServerData.Instance.my_player.enhanceTutDone && enhanceableCards.Count > 0)
		{
			tutorial.enabled = true;
		}	
		
		// The tutorial uses camera space, presumably so tutorial objects can be layered against
		// this canvas; otherwise the canvas is an overlay.
		if(tutorial.enabled){
			isTutorialModeOn = true;
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
		}else{
			isTutorialModeOn = false;
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}
		
		canvas.sortingOrder = 0;
		
		if(tutorial.enabled)
		{
			tutorial.ShowBeginTutorial();
		}


	}
	/// <summary>
	/// Takes the first card whose object ID matches cardDataID. The deck is searched only when the
	/// collection has no match.
	/// </summary>
	void GetCardData() 
	{
		foreach (KeyValuePair<string, CardData> pair in player.myCards) 
		{
			CardData card = pair.Value;

			if (card.cardDataObjectId == cardDataID) {
				cardData = card;
				break;
			}
		}

		if (cardData == null) 
		{
			foreach (KeyValuePair<string, CardData> pair in player.myDeck) 
			{
				CardData card = pair.Value;
				
				if (card.cardDataObjectId == cardDataID) {
					cardData = card;
					break;
				}
			}
		}

	}
	/// <summary>
	/// Linear search of the meta values by objectID; cardMeta keeps its old value when nothing
	/// matches.
	/// </summary>
	void GetCardMeta() 
	{
		if (cardData != null) 
		{
			foreach (KeyValuePair<string, CardMeta> pair in cardsMetaList) 
			{
				CardMeta card = pair.Value;
				
				if (cardData.cardMetaId == card.objectID) {
					cardMeta = card;
					break;
				}
			}
		}
	}
	void FillInCardDetail()
	{
		// Stage is 1-based, so stage 1 loads image index 0.
		cardMeta.loadImageToSprite(null, enhancingCardInfo.gameObject.GetComponent<Image>(),cardData.stage-1);
		enhancingCardInfo.InitCard(cardData, cardMeta);
		
		cardNameText.text = "Card Name: <color=red>"+ cardMeta.name +"</color>";
		attackText.text = "Attack: <color=red>"+ cardData.attack +"</color>";
		levelText.text = "Level: <color=red>"+ cardData.level +"</color>";
		defenseText.text = "Health: <color=red>"+ cardData.defense +"</color>";//change defense to health
		stageText.text = "Stage: <color=red>"+ cardData.stage +"</color>";
		
		// Rarity codes 10 to 40. Any other value falls to default and shows Common.
		switch (cardMeta.rarity) 
		{
		//Common
		case 10:
		default:
			rarityText.text = "Rarity: <color=black>Common</color>";
			break;
			//Uncommon
		case 20:			
			rarityText.text = "Rarity: <color=blue>Uncommon</color>";
			break;
			//Rare
		case 30:		
			rarityText.text = "Rarity: <color=purple>Rare</color>";
			break;
			//Legendary
		case 40:
			rarityText.text = "Rarity: <color=yellow>Legendary</color>";
			break;
		}
	}
	
	/// <summary>
	/// Every type except c_abilities takes the default branch: any character, creature or minion
	/// card other than the main card qualifies if it is not evolving and not on a mission. A copy
	/// with the same meta qualifies only at maxStage. Abilities must match the type exactly and
	/// have a different meta, with only the evolving check.
	/// </summary>
	private List<CardData> GetEnhanceableCards()
	{
		List<CardData> tempCardList = new List<CardData>();
		
		//get cards of the same type
		int type = cardMeta.type;
		switch(type)
		{
		case Values.c_character:// allies
		case Values.c_artifacts:
		case Values.c_charCreature:
		case Values.c_charMinions:
		default:
			foreach (KeyValuePair<string, CardData> pair in player.myCards) {
				CardData card = pair.Value;
				
				if(
					ServerData.Instance.cardsMetaList[card.cardMetaId].type == Values.c_character ||
					ServerData.Instance.cardsMetaList[card.cardMetaId].type == Values.c_charCreature ||
					ServerData.Instance.cardsMetaList[card.cardMetaId].type == Values.c_charMinions 
					)
				{
					
					if(card.cardDataObjectId != cardDataID)
					{
						// Example: a duplicate of the main card at a stage below maxStage is left
						// out, while one at maxStage is offered.
						if(card.cardMetaId != cardData.cardMetaId 
						   ||(card.cardMetaId == cardData.cardMetaId && card.stage >= Values.maxStage))
						{
							if(!card.isEvolving && !card.IsOnMission())
							{
								tempCardList.Add(card);
							}
						}
					}
				}
			}
			
			//check all cards in deck
			foreach (KeyValuePair<string, CardData> pair in player.myDeck) {
				CardData card = pair.Value;
				
				if ( ServerData.Instance.cardsMetaList[card.cardMetaId].type == Values.c_character||
				    ServerData.Instance.cardsMetaList[card.cardMetaId].type == Values.c_charCreature ||
				    ServerData.Instance.cardsMetaList[card.cardMetaId].type == Values.c_charMinions)
				{
					if ( card.cardDataObjectId != cardDataID) {
						if(card.cardMetaId != cardData.cardMetaId ||
						   (card.cardMetaId == cardData.cardMetaId && card.stage >= Values.maxStage))
						{
							if(!card.isEvolving && !card.IsOnMission())
							{
								tempCardList.Add(card);
							}
						}

					}
				}
			}		
			break;
		case Values.c_abilities:// Items
			foreach (KeyValuePair<string, CardData> pair in player.myCards) {
				CardData card = pair.Value;
				
				if(ServerData.Instance.cardsMetaList[card.cardMetaId].type == type &&
				   card.cardDataObjectId != cardDataID && card.cardMetaId != cardData.cardMetaId  &&
				   !card.isEvolving)
					tempCardList.Add(card);
			}
			
			foreach (KeyValuePair<string, CardData> pair in player.myDeck) {
				CardData card = pair.Value;
				
				if(ServerData.Instance.cardsMetaList[card.cardMetaId].type == type && 
				   card.cardDataObjectId != cardDataID && card.cardMetaId != cardData.cardMetaId &&
				   !card.isEvolving)
					tempCardList.Add(card);
			}		
			break;
		}
		
		return tempCardList;
	}

	/// <summary>
	/// Spawns one prefab per card; SetParent with false keeps the prefab's local layout under the
	/// panel.
	/// </summary>
	void GenerateEnhanceableCards(List<CardData> cards) 
	{
		if (cards.Count > 0) 
		{
			for (int i = 0; i < cards.Count; i++) 
			{
				GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/EnhanceScreen/Enhanceable Card")) as GameObject;
				obj.transform.SetParent(enhanceCardPanel, false);
				
				obj.GetComponent<EnhanceCardInfo>().InitCard(cards[i], ServerData.Instance.cardsMetaList[cards[i].cardMetaId]);
			}
		}
		else {
			Debug.Log("You don't have any cards to enhance");
		}
	}
	#endregion 
	#region  A**************BUTTONS RELATED METHODS

	
	/// <summary>
	/// In the tutorial it skips the cost check and the dialog and enhances at once. Otherwise, with
	/// enough silver, it opens a confirmation whose message warns about sacrificing an avatar or a
	/// collection card; without enough silver it opens the silver store.
	/// </summary>
	public void ShowEnhanceConfirmation()
	{
		//cost
		int gold = enhanceCost;
		
		isAvatar = false;
		if(GameObject.Find("soundObj") != null)
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		
		if(tutorial.enabled)
		{
			EnhanceButton();
			tutorial.NextTutorial();
		}
		else if(player.silver >= gold)
		{
			GameObject yesNoObj = (GameObject) Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			yesNoObj.transform.SetParent(canvas.gameObject.transform, false);
			ConfirmationManager scr = yesNoObj.GetComponent<ConfirmationManager>();
			
			string message = "Do you want to Enhance Card 1 By Sacrificing Card 2?";
			// Any chosen card that is the avatar switches the message and records the strongest
			// card as its replacement.
			foreach(CardData card in chosenCards)
			{
				if(card.cardDataObjectId == player.avatarCardID){
					isAvatar = true;
					break;
				}
			}
			if(isAvatar){
				strongestCard = player.FindStrongestCard(null, null, chosenCards);
				if(strongestCard != null)
				{
					message = "You are trying to sacrifice an avatar card. <color=red>"+strongestCard.name+"</color> will be your new avatar.";
				}
				
			}else{
				message = "Do you want to Enhance Card 1 By Sacrificing Card 2?";
				bool belongsToCollection = false;
				// Only the first collection card found is named in the message.
				foreach(CardData card in chosenCards)
				{
					belongsToCollection = Values.IsBelongingToCollections(card);
					if(belongsToCollection){
						message = "<color=red>"+card.cardMeta.name + "</color> belongs to a collection. Do you still want to sacrifice it?";
						break;
					}
				}
			}
			
			// EnhanceButton is passed as the callback, so the enhancement runs only when the
			// player confirms.
			scr.Init(message, EnhanceButton, "silver" , gold , string.Empty);
			
		}
		else{
			Values.currStoreTab = (int)Values.storeItemType.silver;
			topBar.LoadStoreMessage(storePackType.silver, 1);//full cost = 1
		}
	}
	
	/// <summary>
	/// The gold price is read back from goldCostText, so that label must hold a plain integer or
	/// int.Parse throws.
	/// </summary>
	public void ShowSpeedUpConfirmation()  
	{
		//cost
		int gold = int.Parse(goldCostText.text);
		
		//if player has enough gold
		if(player.gold >= gold)
		{
			GameObject yesNoObj = (GameObject) Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			yesNoObj.transform.SetParent(canvas.gameObject.transform, false);
			ConfirmationManager scr = yesNoObj.GetComponent<ConfirmationManager>();
			
			scr.Init("Do you want to Finish the Enhancement of this card Now?", EnhanceNow, "gold", gold, string.Empty);
		}
		else{
			Values.currStoreTab = (int)Values.storeItemType.gold;
			topBar.LoadStoreMessage(storePackType.gold, 1);//full cost = 1
		}
	}
	
	/// <summary>
	/// Checks gold again because it runs as a dialog callback; on success it clears the enhancing
	/// flag and saves, so Update shows the finished state.
	/// </summary>
	public void EnhanceNow()
	{
		int gold = int.Parse(goldCostText.text);
		
		//if player has enough gold
		if(player.gold >= gold){
			player.gold -= gold;
			player.savePlayer();
			topBar.ChangeGold();
			StopCoroutine("EnhanceCountDown");

			ChangeEnhanceStatus(cardData, player);
			cardData.justEnhanced = true;
			timePanel.SetActive(false);
			selectCardText.gameObject.SetActive(false);
			checkStatusText.gameObject.SetActive(true);
			checkStatusText.text = "Your Card Has Been Successfully Enhanced \n and Ready To Use";
		}
	}
	
	/// <summary>
	/// Requires a connection. The animation starts first, and the silver branch then applies the
	/// enhancement while the fade is still running.
	/// </summary>
	public void EnhanceButton()
	{
		if(ServerData.Instance.CheckInternetConnected(true, null))
		{
			enhanceButton.interactable = false;
			// Captured before EnhanceCard overwrites attack and defense.
			oldAttack = cardData.attack;
			oldDefense = cardData.defense;
			StartCoroutine(PlayEnhanceAnimation());

			
			int gold = enhanceCost;
			if(player.silver >= gold)
			{
				player.silver -= gold;



				//LOGGING
				Dictionary<string, object> logDict = new Dictionary<string, object>();
				logDict.Add("location", "Enhance Cost");
				logDict.Add("amount", gold);
				Util.LogEvents(Values.al_silverSpent, logDict);


				
				// Sacrificing the avatar moves the avatar to strongestCard, or clears it when
				// there is none.
				foreach(CardData chosenCard in chosenCards)
				{
					if(chosenCard.cardDataObjectId == player.avatarCardID)
					{
						if(strongestCard != null){
							player.avatarCardID = strongestCard.cardDataObjectId;
							player.avatarCardMetaID = strongestCard.cardMetaId;
						}
						else{
							player.avatarCardID = null;
							player.avatarCardMetaID = null;
						}
						break;
					}
				}
				
				player.savePlayer();
				topBar.ChangeSilver();
				card2Panel.SetActive(false);

				// Current server time is the last server timestamp plus the seconds the client has
				// been running.
				double timerOffset = ServerData.Instance.runningTime;////
				DateTime currenttimestamp = player.serverDateTime.AddSeconds(timerOffset);//// 
				// With enhanceDate at MinValue, GetRemainingTime returns 0 for this card.
				cardData.enhanceDate = DateTime.MinValue;
				cardData.updatedAt = currenttimestamp;
				cardData.isEnhancing = true;
				
				//parents modification : these are methods for enhancement
				EnhanceCard(cardData);//CORE METHOD OF ENHANCEMENT
				
				timePanel.SetActive(true);
				
				//parents modification
				StartCoroutine(EnhanceCountDown(GetEnhanceTimer(cardData), hour, cardData));
				
				enhancingCardInfo.InitCard(cardData, cardMeta);
				
				// A new avatar that is not in a deck is moved from the collection into "Deck 1"
				// and saved there.
				if(isAvatar && strongestCard != null)
				{
					player.avatarCardID = strongestCard.cardDataObjectId;
					player.avatarCardMetaID = strongestCard.cardMetaId;
					player.savePlayer();
					if(!strongestCard.inDeck){
						strongestCard.addToDeck("Deck 1");
						player.myCards.Cards.Remove(strongestCard.cardDataObjectId);
						player.myDeck.Cards.Add(strongestCard.cardDataObjectId, strongestCard);
						strongestCard.saveToServerObject(player.myDeck);
					}
				}
				
				// Quest progress counts one step for each sacrificed card.
				player.CheckAndUpdateDailyQuest(Values.dq_enhance, chosenCards.Count);
				
				// Each sacrifice is deleted from whichever container holds it.
				foreach(CardData card in chosenCards)
				{
					if(player.myCards.Cards.ContainsKey(card.cardDataObjectId))
					{
						player.myCards.deleteCard(card, true);
					}
					else if(player.myDeck.Cards.ContainsKey(card.cardDataObjectId))
					{
						player.myDeck.deleteCard(card, true);
					}
				}
				enhanceCardPanel.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Puts the screen behind the top bar, fades the overlay in, waits for doneAnimating, restores
	/// the panels, fades out, then resets the selection state.
	/// </summary>
	IEnumerator PlayEnhanceAnimation()
	{
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.sortingOrder = -5;
		topBar.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		topBar.GetComponent<Canvas>().sortingOrder = 0;
		
		layoverScreen.gameObject.SetActive(true);
		card1Panel.SetActive(false);
		
		Color screenColor = layoverScreen.color;
		screenColor.a =  0f;
		layoverScreen.color = screenColor;
		// At 0.02 alpha per frame, going from 0 to above 0.8 takes 41 frames.
		while (layoverScreen.color.a <= 0.8f) 
		{
			screenColor.a += 0.02f;
			layoverScreen.color = screenColor;
			yield return null;
		}
		
		enhanceAnimation.SetActive(true);			
		
		while(doneAnimating == false)
		{
			yield return null;
		}
		enhanceAnimation.SetActive(false);
		
		card1Panel.gameObject.SetActive(true);
		card2Panel.SetActive(true);

		Color newColor = enhanceCardInfo.gameObject.GetComponent<Image>().color;
		newColor.a = 0.3f;
		enhanceCardInfo.gameObject.GetComponent<Image>().color = newColor;
		// Activates the child at index 2 of the sacrifice card, so its child order must keep that
		// element at that index.
		enhanceCardInfo.gameObject.transform.GetChild(2).gameObject.SetActive(true);
		enhanceCardInfo.enabled = false;
		
		foreach(EnhanceCardInfo card in stackOfCards)
		{
			card.transform.parent.gameObject.SetActive(false);
		}

	
		screenColor.a =  0.8f;
		// At 0.01 per frame, going from 0.8 to below 0 takes about 81 frames.
		while (layoverScreen.color.a >= 0f) 
		{
			screenColor.a -= 0.01f;
			layoverScreen.color = screenColor;
			yield return null;
		}
		layoverScreen.gameObject.SetActive(false);
		topBar.GetComponent<Canvas>().sortingOrder = 10;
		
		
		// Reset so the next enhancement waits for the animation again.
		doneAnimating = false;
		topBar.GetComponent<Canvas>().sortingOrder = 11;
		
		selectedCard = null;
		selectedCardData = null;
		chosenCards.Clear();
		
		if(tutorial.enabled)
		{
			tutorial.ShowTutorialDone();
		}
	}
	
	/// <summary>
	/// Applies the same formulas UpdateStats previews, so the shown numbers match the result. It
	/// saves to the deck or the collection depending on where the card is, and counts enhancements
	/// in PlayerPrefs.
	/// </summary>
	public void EnhanceCard(CardData enhancingCard)
	{
		enhancingCard.attack = EnhancedAttack(enhancingCard.attack);
		enhancingCard.defense = EnhancedDefense(enhancingCard.defense);
		enhancingCard.level = EnhancedLevel(enhancingCard.level);
		
		enhancingCard.isEnhancing = true;
		enhancingCard.isNew = false;
		if(ServerData.Instance.my_player.newCards.Contains(enhancingCard))
			ServerData.Instance.my_player.newCards.Remove(enhancingCard);
		
		if(enhancingCard.inDeck)
		{
			enhancingCard.saveToServerObject(player.myDeck);			
		}
		else
		{
			enhancingCard.saveToServerObject(player.myCards);
		}
		
		// LOGGING
		Dictionary<string, object> logDict = new Dictionary<string, object>();
		logDict.Add("mainCard", enhancingCard.cardMetaId);
		Util.LogEvents(Values.al_enhance, logDict);
		
		
		

		//INCREMENT ENHANCE COUNT
		int enhanceCounter = 0;
		// The first enhancement stores 1; the achievement is reported only when the counter
		// reaches exactly 10.
		if(!PlayerPrefs.HasKey(Values.enhanceCount))
		{
			PlayerPrefs.SetInt(Values.enhanceCount, 1);
		}
		else
		{
			enhanceCounter = PlayerPrefs.GetInt(Values.enhanceCount);
			enhanceCounter ++;
			
			PlayerPrefs.SetInt(Values.enhanceCount, enhanceCounter);

			if(enhanceCounter == 10)
			{
				GameCenterUtil.ReportAchievement(Values.ach_enhanceAndroid, 100);
			}
		}

	}
	#endregion 
	#region  B**************FUNCTIONS RELATED METHODS

	public void DestroyYesNoPanel(GameObject gO)
	{
		Destroy(gO);
	}
	
	/// <summary>
	/// Previews the result without changing cardData. The cost is summed one level at a time: a
	/// level-5 card with 3 sacrifices costs GetEnhanceCost(5) + (6) + (7), and no sacrifices cost
	/// 0.
	/// </summary>
	public void UpdateStats()
	{
		int a = cardData.attack;
		int d = cardData.defense;
		int l = cardData.level;
		
		int tempAtk = EnhancedAttack(a);
		int tempDef = EnhancedDefense(d);
		int tempLev = EnhancedLevel(l);
		
		attackText.text = "Attack: <color=red>"+ tempAtk +"</color>";
		defenseText.text = "Health: <color=red>"+ tempDef +"</color>";
		levelText.text = "Level: <color=red>"+ (tempLev) +"</color>";
		
		
		totalSelectedCardsText.text = "CARD(S) SELECTED : " + chosenCards.Count;
		
		int enhanceCostr = 0;
		for (int i = 0; i < chosenCards.Count; i++) {
			enhanceCostr += GetEnhanceCost(cardData.level+i);
		}
		
		enhanceCost = enhanceCostr;
		enhanceCostText.text = enhanceCost.ToString();
		
	}
	
	private int EnhancedAttack(int attack1)
	{
		int newAtk = 0;
		
		int cardAttackBonus = 0;
	
		foreach(CardData chosenCard in chosenCards)
		{
		
			// Integer math truncates each card's share: attacks of 95 and 40 add 9 + 4 = 13.
			cardAttackBonus += chosenCard.attack * 10 / 100;
		}
		
		
		newAtk = attack1 + cardAttackBonus;
		
		return newAtk;
	}
	
	private int EnhancedDefense(int defense1)
	{
		int newDef = 0;
		
		int cardDefenseBonus = 0;
		
		foreach(CardData chosenCard in chosenCards)
		{
		
			// Same 10% truncated bonus per sacrificed card as attack.
			cardDefenseBonus  +=  chosenCard.defense*10/100;
		}
		newDef = defense1 +cardDefenseBonus;
		
		return newDef;
	}
	
	private int EnhancedLevel(int level)
	{
		int newLvl = 0;
		// One level for each sacrificed card.
		newLvl = level + chosenCards.Count;
		return newLvl;
	}
	#endregion 
	#region  C**************TIMER METHODS
	
	/// <summary>
	/// Static so it can end an enhancement without an instance of this screen; it saves to the deck
	/// or the collection, matching where the card is.
	/// </summary>
	public static void ChangeEnhanceStatus(CardData card, PlayerData myPlayer)
	{
		card.enhanceDate = DateTime.MinValue;
		card.isEnhancing = false;
		if(card.inDeck)
			card.saveToServerObject(myPlayer.myDeck);
		else
			card.saveToServerObject(myPlayer.myCards);
	}
	
	//Method Setter on Timer 
	public static int GetRemainingTime(CardData enhancingCard, PlayerData myPlayer)
	{
		if (enhancingCard.enhanceDate != DateTime.MinValue){
			DateTime tempDate = enhancingCard.enhanceDate;			
			

			//timestamp
			double timerOffset = ServerData.Instance.runningTime;//
			DateTime currenttimestamp = myPlayer.serverDateTime.AddSeconds(timerOffset);//
			
			TimeSpan elapsedTime = currenttimestamp.Subtract(tempDate);


			int remainingTime = GetEnhanceTimer(enhancingCard) -(int) elapsedTime.TotalSeconds;
			if(remainingTime < 0) remainingTime = 0;

			return remainingTime;
		}
		return 0;
	}
	
	//Method Getter
	public static int GetEnhanceTimer(CardData card)
	{
		// The card argument is ignored; every card uses the same duration.
		return Values.enhanceTimer;
	}
	
	//CoRoutine
	public static IEnumerator EnhanceCountDown(float timer, Text timerText, CardData enhancingCard) 
	{
		while (timer > 0) {	
			timer -=  Time.deltaTime; //Time Mode
			
			if (timerText != null)
			{
				int hour = (int) timer / 3600;
				int minute = (int) ((timer % 3600) / 60);
				int seconds = (int) ((timer % 3600) % 60);
				timerText.text = hour.ToString("00")+":"+minute.ToString("00")+":"+seconds.ToString("00");
			}
			yield return null;
		}
		enhancingCard.justEnhanced = true;//TOP LEVEL CARD NOTIF HERE
		
		if(timerText != null)
		{
			timerText.gameObject.transform.parent.gameObject.SetActive(false);
		}
		Debug.Log("Done Enhancing Card");
	}
	#endregion 
	#region D************NOTIFICATION METHODS

	public void OpenNotification()
	{
		StartCoroutine(Open());
	}
	
	public void CloseNotification()
	{
		StartCoroutine(Close());
	}
	
	/// <summary>
	/// Grows the panel from half size to full at 3 units per second; the vector distance is about
	/// 0.87, so this takes about 0.29 seconds.
	/// </summary>
	public IEnumerator Open()
	{
		notEnoughPanel.gameObject.SetActive(true);
		notEnoughPanel.localScale = new Vector3(0.5f,0.5f,0.5f);
		
		while(notEnoughPanel.localScale.x < 1.0f)
		{
			notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale,Vector3.one, 3.0f*Time.deltaTime);
			yield return null;
		}
		
	}
	/// <summary>
	/// The reverse of Open; the panel is deactivated only after it reaches half size.
	/// </summary>
	public IEnumerator Close()
	{
		while(notEnoughPanel.localScale.x > 0.5f)
		{
			notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale,new Vector3(0.5f,0.5f,0.5f), 3.0f*Time.deltaTime);
			yield return null;
		}
		
		notEnoughPanel.gameObject.SetActive(false);
	}
	#endregion 
	#region  E*************TUTORIAL METHODS
	
	/// <summary>
	/// Marks the tutorial as unfinished and saves, so the next InitData turns it on if
	/// sacrificeable cards exist.
	/// </summary>
	public void ActivateEnhanceTutorial()
	{
		if(PlayerPrefs.HasKey("ActivateEnhanceTutorial")){
			PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");
		}
		ServerData.Instance.my_player.enhanceTutDone = false;
		ServerData.Instance.my_player.savePlayer();
	}

	#endregion 

	/// <summary>
	/// Linear in level: level 1 costs the base amount, and each further level adds
	/// enhanceCostDelta.
	/// </summary>
	private int GetEnhanceCost(int level)
	{
		return Values.enhanceCost + (Values.enhanceCostDelta*(level-1));
	}
	
	public void StoreButton()
	{
		Util.loadScene(Values.scenes[Values.scn_storeScreen]);
	}
}
