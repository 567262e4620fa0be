/*
 * Switches the deck-builder screen into an enhancement view, and the same button later reloads the
 * deck-builder scene. A static flag can trigger the switch once from Start. Entering the view
 * moves all cards from the character and ability deck panels into the collection panels. It then
 * hides locked, max-level and just-enhanced character cards, swaps CardMover for
 * EnhanceableCardInfo on the rest, and fills the top panel with isEnhancing cards from both the
 * player's collection and deck. TypeButton and FilterButton toggle the shown bottom panel and the
 * sort order, keyed on their own label text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnhanceStatusDisplay : MonoBehaviour {

	public GameObject enhancingDeckPanel;
	public GameObject deckPanel;
	public GameObject[] thingsToTurnOff;
	public Text myDeckText;
	public Text availableCardText;
	public Text buttonName;
	public Button typeButton;
	public Button filterButton;
	public GameObject characterCardPanel;
	public GameObject abilitiesCardPanel;
	public GameObject characterDeckPanel;
	public GameObject abilitiesDeckPanel;
	public ScrollRect botPanelScrollRect;
	public ScrollRect topPanelScrollRect;
	public Button evolveStatusButton;
	public Button enhanceStatusButton;
	public RectTransform backButton;
	public Text noTopCardText;

	private List<CardData> allCards = new List<CardData>();
	private List<CardData> enhancingCards = new List<CardData>();
	private int maxLevel = Values.maxLevelPerStage;

	/// <summary>
	/// Static so it can be set before this scene loads; Start clears it after one use.
	/// </summary>
	public static bool goToEnhanceStatus = false;

	void Start(){
		if (goToEnhanceStatus) {
			GoToEnhanceStatus();
			goToEnhanceStatus = false;
		}
	}

	public void GoToEnhanceStatus(){

		GameObject origTopPanel = deckPanel.transform.Find(TabSelecting.currentTopPanelName).gameObject;

		// The label text is the mode state: "enhance" enters the view and is replaced by "My Deck"
		// below, so the next press reloads the scene instead.
		if(buttonName.text == "enhance"){
			enhanceStatusButton.gameObject.GetComponent<RectTransform>().localPosition = backButton.localPosition;

			MoveCards(characterDeckPanel, characterCardPanel);
			MoveCards(abilitiesDeckPanel, abilitiesCardPanel);

			origTopPanel.SetActive(false);
			enhancingDeckPanel.SetActive(true);

			foreach(GameObject thing in thingsToTurnOff)
				thing.SetActive(false);

			// Remove looks in enhancing panel
			for (int i = 0; i < characterCardPanel.transform.childCount; i++) {
				// Cards are hidden with SetActive rather than removed, so child indices stay valid
				// during the loop. The alpha check and the CardMover check are independent, so a
				// locked card still goes through the CardMover step.
				Transform child = characterCardPanel.transform.GetChild(i);

				//the card has the locked overlay
				if (child.GetComponent<Image>().color.a < 1f)
					characterCardPanel.transform.GetChild(i).gameObject.SetActive(false);

				CardMover cardMoverInfo = child.GetComponent<CardMover>();

				if (cardMoverInfo != null) {
					// The level cap depends on the card's stage and is recomputed for each card.
					maxLevel = Util.GetMaxCardLevel(cardMoverInfo.cardData.stage);
					//Remove cards that has the max level
					if (cardMoverInfo.cardData.level >= maxLevel || cardMoverInfo.cardData.justEnhanced) {
						characterCardPanel.transform.GetChild(i).gameObject.SetActive(false);
					} else {
						RemoveCardMover(characterCardPanel.transform.GetChild(i).gameObject);
					}
				}
			}

			allCards = GetAllCards(ServerData.Instance.my_player);
			enhancingCards = GetEnhancingCards();
			// With no isEnhancing cards, only the placeholder text is shown in the top panel.
			if(enhancingCards.Count <= 0)
			{
				noTopCardText.gameObject.SetActive(true);
			}else
			{
				GenerateCards(enhancingCards, enhancingDeckPanel.transform);
			}

			characterCardPanel.SetActive(true);
			// The scroll rects are retargeted to the panels now shown.
			botPanelScrollRect.content = characterCardPanel.GetComponent<RectTransform>();
			topPanelScrollRect.content = enhancingDeckPanel.GetComponent<RectTransform>();
			abilitiesCardPanel.SetActive(false);
			filterButton.gameObject.transform.parent.gameObject.SetActive(true);

			buttonName.text = "My Deck";
			myDeckText.text = "Enhancing Cards";
			availableCardText.text = "Enhanceable Cards";

		} else if (buttonName.text == "My Deck"){
			Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
		}
	}

	public void TypeButton(){
		Text typeText = typeButton.GetComponentInChildren<Text>();
		// Any label other than these two leaves everything unchanged.
		if(typeText.text == "Characters")
		{
			characterCardPanel.SetActive(false);
			abilitiesCardPanel.SetActive(true);
			botPanelScrollRect.content = abilitiesCardPanel.GetComponent<RectTransform>();
			typeText.text = "Abilities";
			filterButton.interactable = false; //We don't sort abilities cards
		}
		else if(typeText.text == "Abilities")
		{
			characterCardPanel.SetActive(true);
			abilitiesCardPanel.SetActive(false);
			botPanelScrollRect.content = characterCardPanel.GetComponent<RectTransform>();
			typeText.text = "Characters";
			filterButton.interactable = true;
			TabSelecting.currentScrollPanelName = characterCardPanel.name;
		}
	}

	public void FilterButton(){
		Text filterText = filterButton.GetComponentInChildren<Text>();
		// The label names the current order, and pressing switches to the other. For example,
		// "Attack" sorts by health and sets the label to "Health".
		if(filterText.text == "Attack")
		{
			GetComponent<DeckSorting>().ArrangeByType("health");
			filterText.text = "Health";
		}
		else if(filterText.text == "Health")
		{
			GetComponent<DeckSorting>().ArrangeByType("attack");
			filterText.text = "Attack";
		}
	}

	private void MoveCards(GameObject origin, GameObject desti){
		int childCount = origin.transform.childCount;

		// Takes child 0 each time because SetParent removes it from origin and shifts the rest
		// down. The count is read beforehand since childCount shrinks each pass.
		for(int i = 0; i < childCount; i++) {
			origin.transform.GetChild(0).SetParent(desti.transform, false);
		}
	}

	private void RemoveCardMover(GameObject card) {
		CardMover cm = card.GetComponent<CardMover>(); //Get the card mover from the gameobject
		// cardData is read from the CardMover and passed to the new component before the mover is
		// destroyed.
		EnhanceableCardInfo eci = card.AddComponent("EnhanceableCardInfo") as EnhanceableCardInfo; //Added a new script for the card
		eci.Init(cm.cardData, false); //Init the card
		UnityEngine.Object.Destroy(cm); //Destroy the card mover
	}

	private List<CardData> GetAllCards(PlayerData player){
		List<CardData> allCards = new List<CardData>();

		// Collection and deck entries are concatenated into one list; the keys are discarded.
		foreach(System.Collections.Generic.KeyValuePair<string, CardData> pair in player.myCards) {
			CardData cardData = pair.Value;
			allCards.Add(cardData);
		}
		foreach(System.Collections.Generic.KeyValuePair<string, CardData> pair in player.myDeck) {
			CardData cardData = pair.Value;
			allCards.Add(cardData);
		}
		
		return allCards;
	}

	private List<CardData> GetEnhancingCards(){
		List<CardData> enhancingCards = new List<CardData>();

		// Filters the list built by GetAllCards, so that must run first.
		for(int i = 0; i < allCards.Count; i++){
			if(allCards[i].isEnhancing){
				enhancingCards.Add(allCards[i]);
			}
		}

		return enhancingCards;
	}

	// Generate all cards in the UI
	private void GenerateCards(List<CardData> cards, Transform parent)
	{
		for(int i = 0; i < cards.Count; i++)
		{
			//Generate generic card prefab
			GameObject newCard = (GameObject) Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/enhancingCardUIwithTimer"));
			newCard.transform.SetParent( parent, false );

			CardMeta currMeta = ServerData.Instance.cardsMetaList[cards[i].cardMetaId];
			
			//Apply layout setting so they don't look clunky
			LayoutElement le = (LayoutElement)newCard.AddComponent("LayoutElement");
			EnhanceableCardInfo eci = newCard.GetComponent<EnhanceableCardInfo>();
			// Init is called with true here, unlike the false used for the bottom-panel cards in
			// RemoveCardMover.
			eci.Init(cards[i], true);

			// Sizes the added LayoutElement to match the card panel.
			DeckBuilder.ConvertToCardPanelSize(le);
		}
	}
		
}
