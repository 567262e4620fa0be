using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class EvolutionManager : MonoBehaviour 
{
	/// <summary>
	/// Selection state is static, so every instance and any other class share it. Update enables
	/// the evolve button only while selectedCard is non-null, and EvolveButton clears both
	/// selectedCard and selectedCardData after the merge.
	/// </summary>
	public static GameObject selectedFirstCard;
	public static CardData selectedFirstCardData = null;
	public static CardData selectedSecondCardData;
	public static GameObject selectedSecondCard;
	public static GameObject selectedCard;
	public static CardData selectedCardData;
	public static bool isDraggingCard = false;

	/// <summary>
	/// These are the cards that can be merged into cardData, filled by GetEvolvableCards in
	/// InitData. Its count decides whether the picker panel or the spin prompt appears, and whether
	/// the tutorial may start.
	/// </summary>
	public List<CardData> evolvableCards = new List<CardData>();
	/// <summary>
	/// This is the object ID of the card being evolved, read from PlayerPrefs in Start. GetCardData
	/// matches it against myCards, then myDeck. GetEvolvableCards uses it so the card is never
	/// offered as its own merge partner.
	/// </summary>
	public static string cardDataID;
	public CardData cardData;
	public CardMeta cardMeta;

	public GameObject eCard;
	public Transform evolveCardPanel;
	public Canvas canvas;
	public Camera mainCamera;

	public Image cardImage;
	public Text cardNameText;
	public Text attackText;
	public Text levelText;
	public Text defenseText;
	public Text stageText;
	public Text rarityText;
	public Text remainingText;
	public Text selectCardText;
	public Text checkStatusText;
	public Text goldCostText;
	
	public Button evolveButton;
	public Button speedUpButton;
	public Button spinButton;

	public GameObject timePanel;
	/// <summary>
	/// This is the Text handed to CountDown, the timer that actually ends the evolution. timerText
	/// is only driven by PureCountDown for display.
	/// </summary>
	public Text hour;
	public Text timerText;

	public Image layoverScreen;
	/// <summary>
	/// This is the slot holding the second card. EvolveButton reads its cardData as pickedCard, and
	/// PlayEvolveAnimation dims it and disables the component afterwards.
	/// </summary>
	public EvolveCardInfo evolveCardInfo;
	/// <summary>
	/// This shows the card being evolved. It is hidden during the animation and re-initialised
	/// after EvolveCard has changed the stats.
	/// </summary>
	public EvolveCardInfo evolvingCardInfo;
	
	public GameObject SelectACardText;
	public GameObject card2Panel;
	public GameObject card1Panel;
	public TopBar_Canvas topBar;

	public RectTransform notEnoughPanel;

	/// <summary>
	/// It lets Update start PureCountDown and set the MERGED label once, on the first frame it sees
	/// an evolving card. It is never reset, so this happens once per scene.
	/// </summary>
	private bool runOnce = true;
	private PlayerData player;
	/// <summary>
	/// Update does nothing until InitData has set player and cardData.
	/// </summary>
	private bool doneLoading = false;
	/// <summary>
	/// These stats are captured in EvolveButton before EvolveCard overwrites them, so the animation
	/// can show the values from before the merge.
	/// </summary>
	private int orgAttack = 0;
	private int orgDefense = 0;
	private int orgStage = 0;
	private float screenRatio;
	private Dictionary<string, CardMeta> cardsMetaList = new Dictionary<string, CardMeta>();
	private float baseRatio = 1.33f;
	private float baseWidth = 180.0f;
	private float baseHeight = 220.0f;
	public LayoutElement card1LE;
	public LayoutElement card2LE;
	public LayoutElement selectCardLE;

	public bool isTutorialModeOn = false;
	private EvolutionTutorial tutorial;
	/// <summary>
	/// ShowEvolveConfirmation fills this when an avatar card is involved. EvolveButton reuses it to
	/// choose the new avatar.
	/// </summary>
	private CardData strongestCard;
	/// <summary>
	/// This handle lets EvolveNow stop the timer before it finishes the evolution itself.
	/// </summary>
	private Coroutine countDown;
	private CardData pickedCard;

	public Text evolveCostText;
	/// <summary>
	/// The silver price, computed from the card's stage in InitData.
	/// </summary>
	private int evolveCost;

	private void Start()
	{
		// A non-empty stored ID is used. An empty stored value and a missing key each fall back to
		// a different fixed ID.
		if(PlayerPrefs.HasKey("CardDataID")){
			if(PlayerPrefs.GetString("CardDataID") != string.Empty){
				cardDataID = PlayerPrefs.GetString("CardDataID");
			}else{
				cardDataID = "buud2ZvvHH";
			}
		}else{
			cardDataID = "Gz0kYNGfMq";
		}

		screenRatio = (float)Screen.width / (float)Screen.height;

		// Each 0.1 of aspect ratio above 1.33 shrinks the card height by 11 units. For example, at
		// 1920x1080 the ratio is about 1.778, so height ≈ 220 − 49.3 = 170.7 and width = 0.75 ×
		// 170.7 ≈ 128. A ratio below 1.33 makes cards taller than 220.
		float height = baseHeight - (screenRatio - baseRatio) / 0.1f * 11;
		float width = 0.75f * height;
		
		// The same size goes to both card slots and the select-card placeholder so the three line
		// up.
		card1LE.minHeight = height;
		card1LE.minWidth = width;
		card1LE.preferredWidth = width;
		card1LE.preferredHeight = height;
		
		card2LE.minHeight = height;
		card2LE.minWidth = width;
		card2LE.preferredWidth = width;
		card2LE.preferredHeight = height;
		
		selectCardLE.minHeight = height;
		selectCardLE.minWidth = width;
		selectCardLE.preferredWidth = width;
		selectCardLE.preferredHeight = height;
		
		speedUpButton.gameObject.SetActive(false);

		// The tutorial component starts disabled. InitData enables it only when the player hasn't
		// finished it and has at least one card to merge.
		tutorial = gameObject.GetComponent<EvolutionTutorial>();
		tutorial.enabled = false;
		if(GameObject.Find("musicObj") != null)
		{
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		}

		StartCoroutine(InitData());
	}

	void Update()
	{
		if(doneLoading)
		{
			if(selectedCard == null){
				evolveButton.interactable = false;
			}
			else{
				evolveButton.interactable = true;
			}

			if(cardData != null)
			{
				if(cardData.isEvolving)
				{
					speedUpButton.gameObject.SetActive(true);
					speedUpButton.interactable = true;

					if(runOnce){
						runOnce = false;
						timerText.gameObject.transform.parent.gameObject.SetActive(true);
						// PureCountDown only refreshes timerText. The evolution itself is ended by
						// the CountDown started in InitData or EvolveButton. This branch covers a
						// card already evolving on load as well as one EvolveButton has just
						// started.
						StartCoroutine(PureCountDown(GetRemainingTime(cardData, ServerData.Instance.my_player), timerText));
						

						checkStatusText.gameObject.SetActive(false);
						SelectACardText.GetComponent<Text>().text = "<color=red>MERGED</color>";
					}
				}else{
					speedUpButton.gameObject.SetActive(false);
					speedUpButton.interactable = false;
					timerText.gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
		}
	}
	
	private IEnumerator InitData()
	{
		// It polls once per frame until server data is ready.
		while (!Values.serverInitComplete())
		{
			yield return null;
		}
		player = ServerData.Instance.my_player;
		cardsMetaList = ServerData.Instance.cardsMetaList;

		// Nothing below yields, so Update first sees doneLoading in a later frame, after all these
		// steps have run.
		doneLoading = true;

		// Order matters: GetCardMeta reads cardData, and FillInCardDetail and GetEvolvableCards
		// read both cardData and cardMeta.
		GetCardData();
		GetCardMeta();
		FillInCardDetail();

		evolvableCards = GetEvolvableCards();
		GenerateEvolvableCards(evolvableCards);

		// An evolution already in progress resumes from the saved evolveDate through
		// GetRemainingTime, so time spent outside the scene counts. The picker stays hidden while
		// the card evolves.
		if(cardData.isEvolving)
			{
			timePanel.SetActive(true);
			countDown = StartCoroutine(CountDown(GetRemainingTime(cardData, ServerData.Instance.my_player), hour, cardData, player));
			evolveCardPanel.gameObject.SetActive(false);
		}else{
			if(evolvableCards.Count < 1)
			{
				evolveCardPanel.gameObject.SetActive(false);

				checkStatusText.gameObject.SetActive(true);
				checkStatusText.text = "You don't have any card of the same type or same stage. Spin for a chance to get an evolvable card";
				spinButton.gameObject.SetActive(true);
			}else{
				evolveCardPanel.gameObject.SetActive(true);
			}
		}

		SetSpeedUpCost(cardData.stage);
		evolveCost = GetEvolveCost(cardData.stage);
		evolveCostText.text = evolveCost.ToString();

		// GenerateEvolvableCards has already switched the tutorial off when there are no
		// candidates, so this enables it only with at least one candidate.
		if(!player.evolveTutDone && evolvableCards.Count > 0)
		{
			tutorial.enabled = true;
		}
		// Tutorial mode renders the canvas through a camera; otherwise it uses overlay mode.
		if(tutorial.enabled){
			isTutorialModeOn = true;
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
		}else{
			isTutorialModeOn = false;
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}

		if(isTutorialModeOn)
		{
			if(!cardData.isEvolving)
			{
				tutorial.ShowBeginningTutorial();
			}else{
				tutorial.ShowSpeedUpTutorial();
			}
		}

	}

	private void GetCardData()
	{
		// The first match in myCards wins. myDeck is searched only if myCards has none, and
		// cardData stays null when neither holds cardDataID.
		foreach ( KeyValuePair<string,CardData> entry in player.myCards )
		{
			CardData cardData_ = entry.Value;
			if(cardData_.cardDataObjectId == cardDataID)
			{
				cardData = cardData_;
				break;
			}
		}

		if(cardData == null)
		{
			foreach ( KeyValuePair<string,CardData> entry in player.myDeck )
			{
				CardData cardData_ = entry.Value;
				if(cardData_.cardDataObjectId == cardDataID)
				{
					cardData = cardData_;
					break;
				}
			}
		}
	}
	
	private void GetCardMeta()
	{
		if(cardData != null){
			cardMeta = cardData.cardMeta;
		}


	}

	private void FillInCardDetail()
	{
		// Sprites are indexed by stage minus one, so stage 1 uses the first sprite.
		int spriteIndex = 0;
		if(cardData != null){
			spriteIndex = cardData.stage - 1;
		}

		cardMeta.loadImageToSprite(null, evolvingCardInfo.gameObject.GetComponent<Image>(), spriteIndex);
		evolvingCardInfo.InitCard(cardData, cardMeta);

		cardNameText.text = "Card Name: <color=red>" + cardMeta.name + "</color>";
		if(cardMeta.type == Values.c_abilities)
		{
			string _abilityName = "";
			// abilityType is 1-based. Values 1 to totalAbilities − 1 map to
			// abilityNames[abilityType − 1], while 0 or anything at or above totalAbilities shows
			// "Unknown".
			if(cardMeta.abilityType > 0 && cardMeta.abilityType < Values.totalAbilities)
			{
				_abilityName = Values.abilityNames[cardMeta.abilityType - 1];
			}else{
				_abilityName = "Unknown";
			}
			cardNameText.text += "\n(" + _abilityName + ")";
		}
		attackText.text = "Attack: <color=red>" + cardData.attack + "</color>";
		levelText.text = "Level: <color=red>" + cardData.level + "</color>";
		defenseText.text = "Health: <color=red>" + cardData.defense + "</color>";
		stageText.text = "Stage: <color=red>" + cardData.stage + "</color>";

		// Any rarity that matches none of the four constants falls back to the Common label.
		if(cardMeta.rarity == Values.rarityCommon)
		{
			rarityText.text = "Rarity: <color=black>Common</color>";
		}else if(cardMeta.rarity == Values.rarityUncommon)
		{
			rarityText.text = "Rarity: <color=blue>Uncommon</color>";
		}else if(cardMeta.rarity == Values.rarityRare)
		{
			rarityText.text = "Rarity: <color=purple>Rare</color>";
		}else if(cardMeta.rarity == Values.rarityLegendary)
		{
			rarityText.text = "Rarity: <color=yellow>Legendary</color>";
		}else{
			rarityText.text = "Rarity:<color=black>Common</color>";
		}
		
		// Only consumable artifacts and abilities show a count. A value of 1000 or more shows as
		// Permanent, and CalculateNewNumConsumables treats 1000 as unlimited.
		if(cardMeta.isConsumable)
		{
			if(cardMeta.type == Values.c_artifacts || cardMeta.type == Values.c_abilities)
			{
				remainingText.gameObject.SetActive(true);

				if(cardData.numConsumable < 1000)
				{
					remainingText.text = "Remaining: <color=red>" + cardData.numConsumable + "</color>";
				}else{
					remainingText.text = "Remaining: <color=red>Permanent</color>";
				}

				
			}
		}
	}

	private List<CardData> GetEvolvableCards()
	{
		// Candidates come from myCards first, then myDeck. Each must share the main card's stage,
		// not be evolving, not be on a mission and not be the main card itself.
		List<CardData> _listOfCards = new List<CardData>();
		
		foreach ( KeyValuePair<string,CardData> entry in player.myCards )
		{
			CardData _cardData = entry.Value;
			//normal card
			if(cardMeta.type != Values.c_abilities)
			{
				if(_cardData.cardMetaId == cardMeta.objectID && _cardData.stage == cardData.stage 
				   && _cardData.isEvolving == false && _cardData.cardDataObjectId != cardDataID
				   && !_cardData.IsOnMission())
				{
					_listOfCards.Add(_cardData);
				}
			}
			//ability card
			else if(_cardData.cardMeta.type == Values.c_abilities)
			{
				if(_cardData.cardMeta.abilityType == cardMeta.abilityType && _cardData.stage == cardData.stage && _cardData.isEvolving == false && _cardData.cardDataObjectId != cardDataID && !_cardData.IsOnMission())
				{
					_listOfCards.Add(_cardData);
				}
			}
		}
		
		foreach ( KeyValuePair<string,CardData> entry in player.myDeck )
		{
			CardData _cardData = entry.Value;
			//normal card
			if(cardMeta.type != Values.c_abilities)
			{
				if(_cardData.cardMetaId == cardMeta.objectID && _cardData.stage == cardData.stage && _cardData.isEvolving == false && _cardData.cardDataObjectId != cardDataID && !_cardData.IsOnMission()){
					_listOfCards.Add(_cardData);
				}
			}
			//ability card
			else if(_cardData.cardMeta.type == Values.c_abilities)
			{
				if(_cardData.cardMeta.abilityType == cardMeta.abilityType && _cardData.stage == cardData.stage && _cardData.isEvolving == false && _cardData.cardDataObjectId != cardDataID && !_cardData.IsOnMission()){
					_listOfCards.Add(_cardData);
				}
			}
		}


		return _listOfCards;
	}
	
	private void GenerateEvolvableCards(List<CardData> listOfCards)
	{
		if(listOfCards.Count > 0){
			for (int i=0; i<listOfCards.Count; i++) { 

				// It creates one prefab instance per candidate. Parenting with worldPositionStays
				// false lets the panel's layout place it.
				GameObject card = Instantiate(eCard) as GameObject;
				card.transform.SetParent(evolveCardPanel,false);
				
				Image img = card.GetComponent<Image>();
				// The meta is looked up by cardMetaId in the server's meta list rather than read
				// from the card object.
				CardMeta _cardMeta = cardsMetaList[listOfCards[i].cardMetaId];
				EvolveCardInfo evolveCardInfo = card.GetComponent<EvolveCardInfo>();
				evolveCardInfo.InitCard(listOfCards[i], _cardMeta);
				_cardMeta.loadImageToSprite(null, img, listOfCards[i].stage - 1);
			}
		}else{
			// With no candidates the tutorial is switched off, so InitData will not start it.
			if(tutorial.enabled)
			{
				tutorial.enabled = false;
				isTutorialModeOn = false;
			}
			Debug.Log("You don't have any card to evolve");
		}
	}

	public void EvolveButton()
	{
		// Nothing changes if the connectivity check fails.
		bool isReady = ServerData.Instance.CheckInternetConnected(true);
		if(isReady)
		{
			// The pre-merge stats are saved before EvolveCard overwrites them. The animation
			// coroutine reads them, together with pickedCard, once its fade-in completes, by which
			// time the merge below has run.
			orgAttack = cardData.attack;
			orgDefense = cardData.defense;
			orgStage = cardData.stage;
			
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			pickedCard = evolveCardInfo.cardData;
			StartCoroutine(PlayEvolveAnimation());
			
			card2Panel.SetActive(false);
			
			//system variables
			cardData.isEvolving = true;

			// The start time is the fetched server time plus seconds elapsed since the fetch.
			// GetRemainingTime later measures elapsed time from this evolveDate using the same
			// clock.
			float _runningTime = ServerData.Instance.runningTime;
			DateTime _dt = player.serverDateTime.AddSeconds((double)_runningTime);

			cardData.evolveDate = _dt;

			cardData.updatedAt = _dt;

			// An evolving card is moved out of the deck into myCards, and ChangeEvolveStatus later
			// saves it to myCards.
			if(cardData.inDeck == true)
			{
				cardData.inDeck = false;
				player.myDeck.Cards.Remove(cardData.cardDataObjectId);
				player.myCards.Cards.Add(cardData.cardDataObjectId, cardData);
			}
			
			timePanel.SetActive(true);
			
			//gold
			int evolveCost = this.evolveCost;
			// The balance is checked by ShowEvolveConfirmation before the confirmation panel is
			// offered.
			player.silver = player.silver - evolveCost;
			Dictionary<string, System.Object> _events = new Dictionary<string, System.Object>();
			_events.Add("location", "Evolve Cost");
			_events.Add("amount", evolveCost);
			Util.LogEvents(Values.al_silverSpent, _events);
			
			//Change avatar card
			bool _wasAvatar = cardData.cardDataObjectId == player.avatarCardID || selectedCardData.cardDataObjectId == player.avatarCardID;
			if(_wasAvatar)
			{
				if(strongestCard != null)
				{
					player.avatarCardID = strongestCard.cardDataObjectId;
					player.avatarCardMetaID = strongestCard.cardMetaId;
				}else{
					if(isTutorialModeOn)
					{
						strongestCard = player.FindStrongestCard(cardData, selectedCardData, null);
						if(strongestCard != null)
						{
							player.avatarCardID = strongestCard.cardDataObjectId;
							player.avatarCardMetaID = strongestCard.cardMetaId;
						}else{
							player.avatarCardID = null;
							player.avatarCardMetaID = null;
						}
					}else{
						player.avatarCardID = null;
						player.avatarCardMetaID = null;
					}
					
				}
			}
			// The player is saved with the new silver and avatar before the card stats change.
			player.savePlayer();
			topBar.ChangeSilver();

			
			// EvolveCard raises the stage by one, so the speed-up cost and timer below use the new
			// stage.
			EvolveCard(cardData, selectedCardData, player, null, null, null, false);

			evolvingCardInfo.InitCard(cardData, cardMeta);

			SetSpeedUpCost(cardData.stage);

			// The full duration from GetTimer is used, since evolveDate was just set to the
			// current time.
			countDown = StartCoroutine(CountDown(GetTimer(cardData), hour, cardData, player));

			// After the merge the new avatar is set again and saved. If it isn't in a deck, it is
			// added to "Deck 1" and moved between the player's collections to match.
			if(_wasAvatar)
			{
				if(strongestCard != null)
				{
					player.avatarCardID = strongestCard.cardDataObjectId;
					player.avatarCardMetaID = strongestCard.cardMetaId;
					
					player.savePlayer();

					if(!strongestCard.inDeck)
					{
						strongestCard.addToDeck("Deck 1");
						player.myCards.Cards.Remove(strongestCard.cardDataObjectId);
						player.myDeck.Cards.Add(strongestCard.cardDataObjectId, strongestCard);
						strongestCard.saveToServerObject(player.myDeck);
					}
				}
			}

		// The sacrificed card is deleted from whichever collection holds it. Clearing the
		// selection disables the evolve button on the next Update.
		if(selectedCard != null){
				if(selectedCardData != null){
					if(player.myCards.Cards.ContainsKey(selectedCardData.cardDataObjectId))
					{
						player.myCards.deleteCard(selectedCardData, true);
					}else if(player.myDeck.Cards.ContainsKey(selectedCardData.cardDataObjectId))
					{
						player.myDeck.deleteCard(selectedCardData, true);
					}
				}
			}
			selectedCard = null;
			selectedCardData = null;
			evolveCardPanel.gameObject.SetActive(false);
			speedUpButton.gameObject.SetActive(true);
			speedUpButton.interactable = true;
		}
	}

	public IEnumerator PlayEvolveAnimation()
	{
		// The overlay fades in from alpha 0 in steps of 0.02 per frame until it passes 0.80, about
		// 40 frames.
		layoverScreen.gameObject.SetActive(true);
		Color screenColor = layoverScreen.color;
		screenColor.a = 0.0f;
		layoverScreen.color = screenColor;
		while(layoverScreen.color.a <= 0.80f)
		{
			screenColor.a += 0.02f;
			layoverScreen.color = screenColor;
			yield return null;
		}

		evolvingCardInfo.gameObject.SetActive(false);

		// The separate animation camera prefab plays while the card view is hidden.
		GameObject evolveAnimObj = Instantiate(Resources.Load<GameObject>("Prefabs/EvolveScreen/EvolveAnimationCamera"), new Vector3(0f, 0f, -9.88f), Quaternion.identity) as GameObject;
		EvolveAnimationController evolveAnim = evolveAnimObj.GetComponent<EvolveAnimationController>();
		
		// The controller gets the already-merged card plus the saved original stats, so it can
		// show before and after.
		evolveAnim.InitCard(cardData, pickedCard, cardMeta, orgAttack, orgDefense, orgStage);

		while(!evolveAnim.doneAnimation){
			yield return null;
		}

		evolvingCardInfo.gameObject.SetActive(true);

		//Change the evolve card to EvolvingState
		cardData.cardMeta.loadImageToSprite(null, evolvingCardInfo.GetComponent<Image>(), cardData.stage - 1);

		card2Panel.gameObject.SetActive(true);
		// The second card stays visible but is dimmed to 30% alpha, with its third child shown and
		// its EvolveCardInfo disabled.
		Color newColor = evolveCardInfo.gameObject.GetComponent<Image>().color;
		newColor.a = 0.3f;
		evolveCardInfo.gameObject.GetComponent<Image>().color = newColor;
		evolveCardInfo.gameObject.transform.GetChild(2).gameObject.SetActive(true);
		evolveCardInfo.enabled = false;

		// The fade-out steps 0.01 per frame from 0.80, roughly twice as long as the fade-in.
		screenColor.a = 0.80f;
		while(layoverScreen.color.a >= 0)
		{
			screenColor.a -= 0.01f;
			layoverScreen.color = screenColor;
			yield return null;
		}

		layoverScreen.gameObject.SetActive(false);

		if(isTutorialModeOn)
		{
			tutorial.ShowSpeedUpTutorial();
		}
	}

	public void ShowEvolveConfirmation()
	{
		if(GameObject.Find("soundObj") != null)
		{
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}

		bool isReady = ServerData.Instance.CheckInternetConnected(true);

		if(isReady)
		{

			int evolveCost = this.evolveCost;

			// In tutorial mode the merge runs at once, with no silver check or confirmation panel,
			// and the tutorial advances.
			if(isTutorialModeOn)
			{
				//execute
				EvolveButton();
				tutorial.NextTutorial();
			}else{
				if(player.silver >= evolveCost)
				{
					GameObject confirmationPanelObj = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
					confirmationPanelObj.transform.SetParent(canvas.gameObject.transform, false);
					
					ConfirmationManager confScript = confirmationPanelObj.GetComponent<ConfirmationManager>();
					string _description = "Do you want to evolve this card?";
					// The strongestCard found here is stored for EvolveButton. If none is found,
					// the default question text stays.
					if(cardData.cardDataObjectId == player.avatarCardID || selectedCardData.cardDataObjectId == player.avatarCardID)
					{
						strongestCard = player.FindStrongestCard(cardData, selectedCardData, null);
						if(strongestCard != null)
						{
							_description = "You are trying to evolve an avatar card. <color=red>" + strongestCard.name +"</color> will be your new avatar.";
						}
					}else if(cardData.cardDataObjectId != player.avatarCardID && selectedCardData.cardDataObjectId != player.avatarCardID){
						_description = "Do you want to evolve this card?";

						// Sacrificing an ability card that belongs to a collection adds an extra
						// warning.
						if(selectedCardData.cardMeta.type == Values.c_abilities)
						{
							bool _isBelongingToCollections = Values.IsBelongingToCollections(selectedCardData);
							if(_isBelongingToCollections)
							{
								_description = "<color=red>" + selectedCardData.cardMeta.name + "</color>" + " belongs to a collection. " + "Do you still want to sacrifice it?";
							}
						}
					}
					
					// The panel calls EvolveButton only if the player confirms. The currency and
					// cost are passed for display.
					confScript.Init(_description, delegate(){
						EvolveButton();
					}, "silver", evolveCost);
					
				}else{
					// Without enough silver, the store opens on the silver tab.
					Values.currStoreTab = (int)Values.storeItemType.silver;
					topBar.LoadStoreMessage(storePackType.silver, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Updates the stats when in evolve mode.
	/// </summary>
	public void UpdateStats()
	{
		// This is only a preview: the merged values come from the same formulas EvolveCard uses
		// but are written only to the labels, and cardData is untouched. With no selection, the
		// labels revert to the current values.
		int _attack = cardData.attack;
		int _defense = cardData.defense;
		int _stage = cardData.stage;
		int _numConsumable = cardData.numConsumable;
		
		if(selectedCard != null)
		{
			int _newAttack = CalculateNewAttack(cardData, selectedCardData);
			int _newDefense = CalculateNewDefense(cardData, selectedCardData);
			int _newStage =  CalculateNewStage(_stage);
			int _newNumConsumable = 0;
			
					// The consumable count is computed for any card but shown only while the
					// Remaining label is active.
					_newNumConsumable = CalculateNewNumConsumables(cardData.numConsumable, selectedCardData.numConsumable);
			
			attackText.text =  "Attack: <color=red>" + _newAttack + "</color>";
			defenseText.text = "Health: <color=red>" + _newDefense + "</color>";
			stageText.text = "Stage: <color=red>" + _newStage + "</color>";
			
			if(remainingText.gameObject.activeInHierarchy)
			{
				if(_newNumConsumable < 1000)
				{
					remainingText.text = "Remaining: <color=red>" + _newNumConsumable + "</color>";
				}else{
					remainingText.text = "Remaining: <color=red>Permanent</color>";
				}
			}
		}
		
		if(selectedCard == null)
		{
			attackText.text =  "Attack: <color=red>" + _attack + "</color>";
			defenseText.text = "Health: <color=red>" + _defense + "</color>";
			stageText.text = "Stage: <color=red>" + _stage + "</color>";
			
			if(remainingText.gameObject.activeInHierarchy)
			{
				if(_numConsumable < 1000)
				{
					remainingText.text = "Remaining: <color=red>" + _numConsumable + "</color>";
				}else{
					remainingText.text = "Remaining: <color=red>Permanent</color>";
				}
			}
		}
	}
	
	/// <summary>
	/// Changes the evolve status of a card.
	/// </summary>
	/// <param name="evolvingCard">Evolving card.</param>
	/// <param name="playerData">Player data.</param>
	public static void ChangeEvolveStatus(CardData evolvingCard, PlayerData playerData)
	{
		// It ends an evolution and saves the card to myCards, where EvolveButton moved it.
		evolvingCard.isEvolving = false;
		evolvingCard.saveToServerObject(playerData.myCards);
	}
	
	/// <summary>
	/// Evolves a card by merging with another.
	/// </summary>
	/// <param name="evolvingCard">Evolving card.</param>
	/// <param name="card2">Card to merge with.</param>
	/// <param name="playerData">Player data.</param>
	/// <param name="attack">Attack stat.</param>
	/// <param name="defense">Defense stat.</param>
	/// <param name="stage">Stage stat.</param>
	public static void EvolveCard(CardData evolvingCard, CardData card2, PlayerData playerData, Text attack, Text defense, Text stage, bool isUpdatingCardUI)
	{
		// Stats are overwritten in place. Attack and defense combine the values from before this
		// call, and the stage increases by one.
		evolvingCard.attack = CalculateNewAttack(evolvingCard, card2);
		evolvingCard.defense = CalculateNewDefense(evolvingCard, card2);
		evolvingCard.stage = CalculateNewStage(evolvingCard.stage);

		evolvingCard.isNew = false;
		// An evolved card no longer counts as new.
		if(ServerData.Instance.my_player.newCards.Contains(evolvingCard))
		{
			ServerData.Instance.my_player.newCards.Remove(evolvingCard);
		}

	
		if(evolvingCard.cardMeta.isConsumable)
		{
			if(evolvingCard.cardMeta.type == Values.c_artifacts || evolvingCard.cardMeta.type == Values.c_abilities)
			{
				evolvingCard.numConsumable = CalculateNewNumConsumables(evolvingCard.numConsumable, card2.numConsumable);
			}
		}

		// The card is saved to the collection that matches its inDeck flag.
		if(evolvingCard.inDeck)
		{
			evolvingCard.saveToServerObject(playerData.myDeck);
		}else{
			evolvingCard.saveToServerObject(playerData.myCards);
		}

		// The Text targets are optional. With isUpdatingCardUI the bare number is written;
		// otherwise the labelled format of this screen is used. EvolveButton passes nulls.
		if(attack != null)
		{
			if(isUpdatingCardUI){
				attack.text = evolvingCard.attack.ToString();
			}else{
				attack.text =  "Attack: <color=red>" + evolvingCard.attack + "</color>";
			}
		}
		
		if(defense != null)
		{
			if(isUpdatingCardUI){
				defense.text = evolvingCard.defense.ToString();
			}else{
				defense.text = "Health: <color=red>" + evolvingCard.defense + "</color>";
			}
		}
		
		if(stage != null)
		{
			if(isUpdatingCardUI){
				stage.text = evolvingCard.stage.ToString();
			}else{
				stage.text = "Stage: <color=red>" + evolvingCard.stage + "</color>";
			}
		}
		
		//analytics
		Dictionary<string, System.Object> _events = new Dictionary<string, System.Object>();
		_events.Add("mainCard", evolvingCard.cardMetaId);
		_events.Add("secondCard", card2.cardMetaId);
		Util.LogEvents(Values.al_evolve, _events);
		ServerData.Instance.my_player.CheckAndUpdateDailyQuest(Values.dq_evolve);
		
		// A running count is kept in PlayerPrefs. The first evolve stores 1 and later ones
		// increment it. The achievement is reported only on the call that makes the count exactly
		// 5.
		int evolveCount = 0;
		if(!PlayerPrefs.HasKey(Values.evolveCount))
		{
			PlayerPrefs.SetInt(Values.evolveCount, 1);
		}else{
			evolveCount = PlayerPrefs.GetInt(Values.evolveCount);
			evolveCount++;
			PlayerPrefs.SetInt(Values.evolveCount, evolveCount);
			
			if(evolveCount == 5)
			{
				GameCenterUtil.ReportAchievement(Values.ach_evolveAndroid, 100.0);
			}
		}
	}
	
	
	/// <summary>
	/// Calculates the new attack value of a card to be evolved.
	/// </summary>
	/// <returns>The new attack value.</returns>
	/// <param name="mainCard">Main card.</param>
	/// <param name="mergedCard">Merged card.</param>
	public static int CalculateNewAttack(CardData mainCard, CardData mergedCard)
	{
		// The result is the main attack plus the merged attack scaled by a rate chosen by the main
		// card's type: abilities, artifacts, or otherwise characters. The scaled part is truncated
		// before adding, so a product of 22.9 adds 22.
		int _totalAttack = 0;
		
		if(mainCard.cardMeta.type == Values.c_abilities)
		{
			_totalAttack = mainCard.attack + (int)((float)mergedCard.attack * Values.abilitiesEvolveRate);
			
		}else if(mainCard.cardMeta.type == Values.c_artifacts){
			_totalAttack = mainCard.attack + (int)((float)mergedCard.attack * Values.artifactEvolveRate);
		}else
		{
			_totalAttack = mainCard.attack + (int)((float)mergedCard.attack * Values.charEvolveRate);
		}

		return _totalAttack;
	}
	
	/// <summary>
	/// Calculates the new defense value of a card to be evovled.
	/// </summary>
	/// <returns>The new defense value.</returns>
	/// <param name="mainCard">Main card.</param>
	/// <param name="mergedCard">Merged card.</param>
	public static int CalculateNewDefense(CardData mainCard, CardData mergedCard)
	{
		// Defense uses the same type-based rates and truncation as CalculateNewAttack.
		int _totalDefense = 0;
		
		if(mainCard.cardMeta.type == Values.c_abilities)
		{
			_totalDefense = mainCard.defense + (int)((float)mergedCard.defense * Values.abilitiesEvolveRate);
			
		}else if(mainCard.cardMeta.type == Values.c_artifacts){
			_totalDefense = mainCard.defense + (int)((float)mergedCard.defense * Values.artifactEvolveRate);
		}else{
			_totalDefense = mainCard.defense + (int)((float)mergedCard.defense * Values.charEvolveRate);
		}

		
		return _totalDefense;
	}
	
	/// <summary>
	/// Calculates the new stage of a card to be evovled.
	/// </summary>
	/// <returns>The new stage.</returns>
	/// <param name="amount">Stage.</param>
	public static int CalculateNewStage(int amount)
	{
		int total = 0;
		
		total = amount + 1;
		
		return total;
	}
	
	/// <summary>
	/// Calculates the new number of consumables of a card to be evolved.
	/// </summary>
	/// <returns>The new num consumables.</returns>
	/// <param name="amount1">Amount1.</param>
	/// <param name="amount2">Amount2.</param>
	public static int CalculateNewNumConsumables(int amount1, int amount2)
	{
		// A value of 1000 marks an unlimited count: if either side is 1000 the result stays 1000.
		// Otherwise the counts add, so 3 and 4 give 7.
		int total = 0;
		
		if(amount1 == 1000 || amount2 == 1000)
		{
			total = 1000;
		}else{
			total = amount1 + amount2;
		}
		
		return total;
	}
	
	/// <summary>
	/// Evolve instantly using gold.
	/// </summary>
	public void EvolveNow()
	{
		bool isReady = ServerData.Instance.CheckInternetConnected(true);
		if(isReady)
		{
			// The price is read back from the label SetSpeedUpCost wrote, so the displayed and
			// charged amounts match.
			int goldCost = int.Parse(goldCostText.text);
			if(player.gold >= goldCost)
			{
				player.gold = player.gold - goldCost;
				Dictionary<string, System.Object> _events = new Dictionary<string, System.Object>();
				_events.Add("location", "Evolve Speed Up");
				_events.Add("amount", goldCost);
				Util.LogEvents(Values.al_goldSpent, _events);

				player.savePlayer();
				topBar.ChangeGold();
				
				// Stopping the countdown keeps it from ending the evolution a second time;
				// ChangeEvolveStatus is called directly instead.
				StopCoroutine(countDown);
				
				ChangeEvolveStatus(cardData, player);
				cardData.justEvolved = true;
				
				timePanel.SetActive(false);

				checkStatusText.gameObject.SetActive(true);
				checkStatusText.text = "Your card has been successfully evolved \n and ready to use";
				
				//notification
				LocalNotificationUtil.CancelLocalNotification(Values.ln_evolve);
				Util.LogEvents(Values.al_speedUpEvolve, null);
				
				if(isTutorialModeOn){
					tutorial.ShowTutorialDone();
				}
			}
		}
	}
	
	public static void DestroyYesNoPanel(GameObject gO)
	{
		Destroy(gO);
	}
	
	public void ShowEvolveNowConfirmation()
	{
		// This uses the same label-based gold price as EvolveNow.
		int goldCost = int.Parse(goldCostText.text);
		
		if(GameObject.Find("soundObj") != null)
		{
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}
		
		if(player.gold >= goldCost)
		{
			GameObject confirmationPanelObj = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confirmationPanelObj.transform.SetParent(canvas.gameObject.transform, false);
			
			ConfirmationManager confScript = confirmationPanelObj.GetComponent<ConfirmationManager>();
			confScript.Init("Do you want to finish the evolution of this card now?", delegate(){
				EvolveNow();
			}, "gold", goldCost);
			
			// In tutorial mode the close button is hidden, so the player must confirm.
			if(isTutorialModeOn)
			{
				tutorial.NextTutorial();
				confScript.closeButton.gameObject.SetActive(false);
			}
		}else{
			// Without enough gold, the store opens on the gold tab.
			Values.currStoreTab = (int)Values.storeItemType.gold;

			topBar.LoadStoreMessage(storePackType.gold, 1);
		}
	}

	/// <summary>
	/// Function for the evolve timer
	/// </summary>
	/// <returns>The down.</returns>
	/// <param name="timer">Timer.</param>
	/// <param name="timerText">Timer text.</param>
	/// <param name="evolvingCard">Evolving card.</param>
	/// <param name="playerData">Player data.</param>
	public static IEnumerator CountDown(float timer, Text timerText, CardData evolvingCard, PlayerData playerData)
	{
		// The timer decreases by frame time, so it advances only while the coroutine runs; the
		// starting value comes from GetRemainingTime or GetTimer. The label shows truncated
		// seconds as HH:MM:SS, so 3725.4 becomes 01:02:05.
		while (timer > 0){
			timer -= Time.deltaTime;

			if(timerText != null)
			{
				int hour = (int)timer / 3600;
				int minute = ((int)timer % 3600) / 60;
				int seconds = ((int)timer % 3600) % 60;
				
				timerText.text = hour.ToString("00")+":"+minute.ToString("00")+":"+seconds.ToString("00");
			}
		 
			yield return null;
		 }


		// When time runs out, it hides the label's parent panel, ends the evolution and cancels
		// the notification. If the coroutine is stopped, none of this runs.
		if(timerText != null)
		{
			timerText.gameObject.transform.parent.gameObject.SetActive(false);
		}

		ChangeEvolveStatus(evolvingCard, playerData);
		LocalNotificationUtil.CancelLocalNotification(Values.ln_evolve);
		Debug.Log("Done Evolving Card");
	}

	/// <summary>
	/// Pures the count down for speed update.
	/// </summary>
	/// <returns>The count down.</returns>
	/// <param name="timer">Timer.</param>
	/// <param name="timerText">Timer text.</param>
	public static IEnumerator PureCountDown(float timer, Text timerText)
	{
		// The display matches CountDown, but there is no cleanup or status change when the time
		// ends.
		while (timer > 0){
			timer -= Time.deltaTime;

			if(timerText != null)
			{
				int hour = (int)timer / 3600;
				int minute = ((int)timer % 3600) / 60;
				int seconds = ((int)timer % 3600) % 60;
				
				timerText.text = hour.ToString("00")+":"+minute.ToString("00")+":"+seconds.ToString("00");
			}
			
			yield return null;
		}

	}

	/// <summary>
	/// Gets the timer.
	/// </summary>
	/// <returns>The timer.</returns>
	/// <param name="evolvingCard">Evolving card.</param>
	public static int GetTimer(CardData evolvingCard)
	{
		int _timer;
		
		// The base duration in seconds depends on the stage: stages 1 and 2 use evolveRarityBase,
		// stage 3 is 14400 (4 hours), stage 4 is 28800, and stage 5 and above is 57600.
		switch(evolvingCard.stage)
		{
		case 1:
			_timer = Values.evolveRarityBase;
			break;
		case 2:
			_timer = Values.evolveRarityBase;
			break;
		case 3:
			_timer = 14400;
			break;
		case 4:
			_timer = 28800;
			break;
		case 5:
			_timer = 28800 * 2;
			break;
		default:
			_timer = 28800 * 2;
			break;
		}

		// Rare cards scale once by evolveRarityModifier and legendary cards by its square, each
		// truncated. Other rarities keep the base value.
		if(evolvingCard.cardMeta.rarity == Values.rarityRare)
		{
			_timer = (int)((float)_timer * Values.evolveRarityModifier);
		}else if(evolvingCard.cardMeta.rarity == Values.rarityLegendary)
		{
			_timer = (int)((float)_timer * Values.evolveRarityModifier * Values.evolveRarityModifier);
		}

		return _timer;
	}

	/// <summary>
	/// Gets the remaining time for evolve.
	/// </summary>
	/// <returns>The remaining time.</returns>
	/// <param name="evolvingCard">Evolving card.</param>
	public static int GetRemainingTime(CardData evolvingCard, PlayerData myPlayer)
	{
		int timeLeft = 0;
		int evolveSpeedTimer = 0;
		float runningTime = 0;
		
		// Remaining time is the full duration minus the seconds since evolveDate, clamped at 0.
		// For example, a stage 3 common card with 3600 s elapsed has 14400 − 3600 = 10800 s left.
		evolveSpeedTimer = GetTimer(evolvingCard);

		runningTime = ServerData.Instance.runningTime;
		DateTime currentDate;
		currentDate = myPlayer.serverDateTime.AddSeconds((double)runningTime);

		DateTime evolveDate = evolvingCard.evolveDate;

		TimeSpan _ts = currentDate.Subtract(evolveDate);
		
		timeLeft = evolveSpeedTimer - (int)_ts.TotalSeconds;
		if(timeLeft < 0)
		{
			timeLeft = 0;
		}
		
		return timeLeft;
	}
	
	private int ConvertToSecond(int hour, int minute, int second)
	{
		int total = 0;
		
		// For example, 1 hour, 2 minutes and 5 seconds give 3725.
		total = (3600 * hour) + (60 * minute) + second;
		
		return total;
	}
	
	public void SpinButton()
	{
		if(GameObject.Find("soundObj") != null)
		{
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}

		// The card's meta ID is stored on the player before the wheel scene loads.
		player.wheelCardSelectedId = cardMeta.objectID;
		Util.loadScene(Values.scenes[Values.scn_wheelOfFortune]);
	}

	public void OpenNotification()
	{
		StartCoroutine(Open());
	}
	
	public void CloseNotification()
	{
		StartCoroutine(Close());
	}
	
	public IEnumerator Open(){
		notEnoughPanel.gameObject.SetActive(true);
		// The panel grows from half size to full. MoveTowards moves up to 3 units of vector length
		// per second, and the gap is about 0.87, so it takes about 0.29 s.
		notEnoughPanel.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		
		while(notEnoughPanel.localScale.x < 1){
			notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale, Vector3.one, 3f * Time.deltaTime);
			yield return null;
		}
	}
	
	public IEnumerator Close(){
		// The panel shrinks back at the same speed and is deactivated only once it reaches half
		// size.
		while(notEnoughPanel.localScale.x > .5f){
			notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale, new Vector3(.5f, .5f, .5f), 3f * Time.deltaTime);
			yield return null;
		}
		notEnoughPanel.gameObject.SetActive(false);
	}

	public void ActivateTutorial()
	{
		// Resetting evolveTutDone and saving lets InitData enable the tutorial on the next load if
		// a candidate exists.
		if(PlayerPrefs.HasKey("ActivateEvolveTutorial"))
		{
			PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
		}
		
		player.evolveTutDone = false;
		player.savePlayer();
	}

	/// <summary>
	/// Gets the evolve cost.
	/// </summary>
	/// <returns>The evolve cost.</returns>
	private int GetEvolveCost(int stage)
	{
		// The cost is evolveCost × evolveCostModifier^(stage − 1), truncated. Stage 1 costs
		// exactly the base, and each further stage multiplies by the modifier.
		return (int)((float)Values.evolveCost * Mathf.Pow(Values.evolveCostModifier, (float)(stage - 1)));
	}

	/// <summary>
	/// Sets the speed up cost.
	/// </summary>
	/// <param name="stage">Stage.</param>
	private void SetSpeedUpCost(int stage)
	{
		// The gold price by stage is 50 for stages 1 and 2, 100 for 3, 200 for 4, and 400 for 5 or
		// anything else. EvolveNow and ShowEvolveNowConfirmation parse this label.
		switch(stage)
		{
			case 1:
			goldCostText.text = "50";
			break;
			
			case 2:
			goldCostText.text = "50";
			break;
			
			case 3:
			goldCostText.text = "100";
			break;
			
			case 4:
			goldCostText.text = "200";
			break;
			
			case 5:
			goldCostText.text = "400";
			break;
			default:
			goldCostText.text = "400";
			break;
		}
	}
}
