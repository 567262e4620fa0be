/*
 * Sets up the card screen in InitData once the server data is ready: one cardUI per card, deck
 * cards into the deck panels and owned cards into the inventory panels, each in one of three tabs.
 * Image loading waits: each card queues in imagesToLoad under its tab, and only the opening tab
 * loads here, the others when their Load…Images method is called. The same pass chooses the
 * tutorial and raises the static isDoneEvolving and isDoneEnhancing flags. Moving or selling cards
 * goes back through OnCardMoved, which works out the deck power again and saves the player.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

// The DeckBuilder scene ("MY CARDS"): the deck on top, the inventory below, a tab per card kind.
public class DeckBuilder : MonoBehaviour
{
	public static bool isTutorialModeOn;
	public static bool isRefillTutorialOn;
	public static bool canOpenCard = true;
	public static bool isDragging;
	public static CardMover currentOpenedCard;
	public static bool goToArtifactsTab;
	public static bool goToAbilitiesTab;
	/// <summary>
	/// isDoneLoading and the two flags below go back to false at the start of InitData and become
	/// true only once loading has finished.
	/// </summary>
	public static bool isDoneLoading;
	public static bool isDoneEvolving;
	public static bool isDoneEnhancing;
	public static int maximumCardAmount = 10;	// cards a deck tab holds
	public static int totalLoaded;				// counted up by the card image loaders

	/// <summary>
	/// In each array the index is the tab: 0 characters, 1 abilities, 2 artifacts.
	/// </summary>
	public Transform characterDeckPanel, abilitiesDeckPanel, artifactsDeckPanel;
	public Transform characterPanel, abilitiesPanel, artifactsPanel;
	public Button characterTabButton, abilitiesTabButton, artifactsTabButton;
	public Canvas canvas;

	public GameObject sellPanel;
	public Text selectedCountText;
	public Button sellButton;
	public bool isInSellMode;
	/// <summary>
	/// DeckBuilder only reads and clears this list; the selection itself comes from the card taps.
	/// </summary>
	public List<CardMover> listOfSelectedCards = new List<CardMover>();

	// cards whose image waits for their tab to open: characters, abilities, artifacts
	List<CardMover>[] imagesToLoad = { new List<CardMover>(), new List<CardMover>(), new List<CardMover>() };
	/// <summary>
	/// 0 means no emptied consumable was found; when there are several, the last one created wins.
	/// </summary>
	int brokenCardType;	// type of an emptied consumable in the inventory

	void Start()
	{
		StartCoroutine(InitData());
	}

	IEnumerator InitData()
	{
		// Reset before the wait, so code that polls these flags sees false until this scene has
		// loaded.
		isDoneLoading = isDoneEvolving = isDoneEnhancing = false;
		while (!Values.serverInitComplete())
			yield return null;

		PlayerData player = ServerData.Instance.my_player;
		Transform[] deck = { characterDeckPanel, abilitiesDeckPanel, artifactsDeckPanel };
		Transform[] inventory = { characterPanel, abilitiesPanel, artifactsPanel };
		foreach (CardData card in player.myDeck.Cards.Values)
			CreateCard(card, deck, player);
		foreach (CardData card in player.myCards.Cards.Values)
			CreateCard(card, inventory, player);

		MyCardTutorial tutorial = GetComponent<MyCardTutorial>();
		isTutorialModeOn = player.getTutorialState() == player.t_myCards;
		// The refill tutorial runs only while the main tutorial is off, has not yet been done, and
		// an emptied consumable sits in the inventory.
		isRefillTutorialOn = !isTutorialModeOn && !player.refillTutDone && brokenCardType != 0;
		tutorial.enabled = isTutorialModeOn || isRefillTutorialOn;
		canvas.renderMode = tutorial.enabled ? RenderMode.ScreenSpaceCamera : RenderMode.ScreenSpaceOverlay;

		// Only one tab's images load here; the goTo flags are one-shot and cleared right after.
		if (goToArtifactsTab)
			GoToArtifacts();
		else if (goToAbilitiesTab)
			GoToAbilities();
		else
			LoadCharactersImages();
		goToArtifactsTab = goToAbilitiesTab = false;
		isDoneLoading = true;

		if (isTutorialModeOn)
			tutorial.ShowDeckTutorial();
		else if (isRefillTutorialOn)
		{
			// Marked done and saved before it shows, so the refill tutorial runs once.
			player.refillTutDone = true;
			player.savePlayer();
			tutorial.ShowRefillBeginTutorial(brokenCardType == Values.c_artifacts);
		}
	}

	void CreateCard(CardData card, Transform[] panels, PlayerData player)
	{
		CardMeta meta = card.cardMeta;
		// Abilities go to tab 1, artifacts to tab 2, any other type to tab 0.
		int tab = meta.type == Values.c_abilities ? 1 : meta.type == Values.c_artifacts ? 2 : 0;
		GameObject obj = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/cardUI"));
		obj.transform.SetParent(panels[tab], false);
		// The avatar card always sits first in its panel.
		if (card.cardDataObjectId == player.avatarCardID)
			obj.transform.SetAsFirstSibling();
		ConvertToCardPanelSize(obj.AddComponent<LayoutElement>());

		SetStat(obj.transform.Find("attack"), card.attack, tab);
		SetStat(obj.transform.Find("health"), card.defense, tab);
		obj.transform.Find("New Text Panel").gameObject.SetActive(card.isNew || player.newCards.Contains(card));

		// A card counts as evolved once it is flagged so or its timer has run out; the flags
		// gather over every card.
		bool evolved = card.justEvolved || card.isEvolving && EvolutionManager.GetRemainingTime(card, player) <= 0;
		bool enhanced = card.justEnhanced || card.isEnhancing && EnhancementManager.GetRemainingTime(card, player) <= 0;
		isDoneEvolving |= evolved;
		isDoneEnhancing |= enhanced;
		obj.transform.Find("Evolved Text Panel").gameObject.SetActive(evolved || enhanced);
		Transform busy = obj.transform.Find("Evolving Text Panel");
		busy.Find("Text").GetComponent<Text>().text = card.isEvolving ? "EVOLVING" : "ENHANCING";
		// The busy panel shows only while a card is evolving or enhancing and not yet finished;
		// its text reads EVOLVING unless it is only enhancing.
		busy.gameObject.SetActive((card.isEvolving || card.isEnhancing) && !evolved && !enhanced);

		// Emptied consumables are dimmed in both tabs, but only inventory ones call for the refill
		// tutorial.
		if (meta.isConsumable && tab > 0 && card.numConsumable <= 0)
		{
			obj.GetComponent<CanvasGroup>().alpha = 0.5f;
			if (!card.inDeck)
				brokenCardType = meta.type;
		}

		CardMover mover = obj.AddComponent<CardMover>();
		mover.init(card);
		imagesToLoad[tab].Add(mover);
	}

	// abilities show no stats, nor does a card whose stat is 0
	void SetStat(Transform badge, int value, int tab)
	{
		badge.Find("Text").GetComponent<Text>().text = value.ToString();
		// An artifact with attack 0 hides its attack badge; ability cards hide both badges.
		badge.gameObject.SetActive(tab != 1 && value != 0);
	}

	public static void ConvertToCardPanelSize(LayoutElement element)
	{
		element.minWidth = element.preferredWidth = 220;
		element.minHeight = element.preferredHeight = 300;
	}

	public void LoadCharactersImages() { LoadImages(0); }
	public void LoadAbilitiesImages() { LoadImages(1); }
	public void LoadArtifactImages() { LoadImages(2); }

	void LoadImages(int tab)
	{
		foreach (CardMover card in imagesToLoad[tab])
			card.cardData.cardMeta.loadImageToSprite(null, card.GetComponent<Image>(), card.cardData.stage - 1);
		// Cleared so that opening the tab again loads nothing twice.
		imagesToLoad[tab].Clear();
	}

	public void RemoveAllImagesToLoad(string cardDataObjectId)
	{
		foreach (List<CardMover> cards in imagesToLoad)
			cards.RemoveAll(card => card.cardData.cardDataObjectId == cardDataObjectId);
	}

	public void GoToArtifacts() { GetComponent<TabSelecting>().ArtifactsTab(); }
	public void GoToAbilities() { GetComponent<TabSelecting>().AbilitesTab(); }

	// CardMover has moved its card between myDeck and myCards and saved it; the deck's power goes with the player
	public void OnCardMoved()
	{
		PlayerData player = ServerData.Instance.my_player;
		// Power is the sum of attack plus defense over the deck: cards at 5/3 and 2/4 give 14.
		player.totalDeckPower = 0;
		foreach (CardData card in player.myDeck.Cards.Values)
			player.totalDeckPower += card.attack + card.defense;
		player.savePlayer();
	}

	// sell button: tapping cards then selects them (CardMover) instead of opening them
	public void SellMode()
	{
		// Both entering and leaving sell mode drop the current selection and its check marks.
		isInSellMode = !isInSellMode;
		sellPanel.SetActive(isInSellMode);
		foreach (CardMover card in listOfSelectedCards)
		{
			card.selectedToSell = false;
			Destroy(card.checkMark);
		}
		listOfSelectedCards.Clear();
		UpdateSelectedCount();
	}

	public void UpdateSelectedCount()
	{
		int silver = 0;
		foreach (CardMover card in listOfSelectedCards)
			silver += Util.GetSilverValue(card.cardData.cardMeta.rarity);
		// Two cards worth 100 silver each read "2 selected: 200 silver".
		selectedCountText.text = listOfSelectedCards.Count + " selected: " + silver + " silver";
		sellButton.interactable = listOfSelectedCards.Count > 0;
	}

	public void SellSelectedCards()
	{
		PlayerData player = ServerData.Instance.my_player;
		foreach (CardMover card in listOfSelectedCards)
		{
			(card.cardData.inDeck ? player.myDeck : player.myCards).deleteCard(card.cardData, true);
			player.silver += Util.GetSilverValue(card.cardData.cardMeta.rarity);
			RemoveAllImagesToLoad(card.cardData.cardDataObjectId);
			Destroy(card.gameObject);
		}
		listOfSelectedCards.Clear();
		// Sold cards may have come from the deck, so the power is worked out again and saved.
		OnCardMoved();
		TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		if (topBar != null)
			topBar.ChangeSilver();
		// The list is already empty here; SellMode flips the mode, which leaves sell mode when it
		// was on, and resets the count.
		SellMode();
	}
}
