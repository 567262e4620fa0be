/*
 * Handles a card dropped on one of three kinds of target: the active tab's deck list, the fixed
 * deck panel, or the card collection panels. The dragged card and its data come from CardMover's
 * static fields. The active deck list and scroll panel are looked up by the names TabSelecting
 * stores, so the targets follow the selected tab. A card is moved by reparenting its transform,
 * and a full deck or a dimmed card is not reparented here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnDropHandler : MonoBehaviour, IDropHandler {

	private DeckBuilder onCardMovedHandler;
	public static bool isDragging = false;
	public static int siblingIndex = 0;

	private CardEvolutionDisplay cardEvoDisplay;
	/// <summary>
	/// Resolves the DeckBuilder and CardEvolutionDisplay on the object named "Script" and the two
	/// fixed panels once, and OnDrop depends on all of them being found.
	/// </summary>
	void Start () 
	{
		onCardMovedHandler = GameObject.Find("Script").GetComponent<DeckBuilder>();
		cardEvoDisplay = GameObject.Find("Script").GetComponent<CardEvolutionDisplay>();
		deckPanel = GameObject.Find("Deck Panel");
		cardPanel = GameObject.Find("PanelAllCards");
	}

	private GameObject deckPanel;
	private GameObject cardPanel;
	public void OnDrop(PointerEventData Data) 
	{
		// These are looked up on every drop because switching tabs changes the stored names.
		GameObject deck = GameObject.Find(TabSelecting.currentTopPanelName);
		GameObject panel = GameObject.Find(TabSelecting.currentScrollPanelName);

		DeckBuilder.isDragging = true;
		if(CardMover.currentSelectedCard != null) 
		{
			// TO DECK LIST PANEL
			if(gameObject == deck) 
			{ // Deck Total Number
				int cardTotalNumber = gameObject.transform.childCount;
				if(cardTotalNumber < DeckBuilder.maximumCardAmount) 
				{
					// A card with alpha below 0.9 is refused with a notice, and RefillPopUp sets
					// alpha back to 1 after a refill. Types other than the two checked get an
					// empty message.
					if(CardMover.currentSelectedCard.GetComponent<CanvasGroup>().alpha < 0.9f)
					{
						string message = string.Empty;
						if(CardMover.currentSelectedCardData.cardMeta.type == Values.c_artifacts)
							message = "This equipment has 0 durability. Repair it!";
						else if(CardMover.currentSelectedCardData.cardMeta.type == Values.c_abilities)
							message = "This potion is empty. Refill it!";
						cardEvoDisplay.OpenNotification(message);
						return;
					}

					CardMover.currentSelectedCard.transform.SetParent(transform, false);
					// The card was appended as the last child, so moving each child from
					// siblingIndex onward to the end slides the card into slot siblingIndex.
					// Example: with A,B,C and new D and siblingIndex 1, the list goes A,C,D,B and
					// then A,D,B,C.
					if(siblingIndex != -1) 
					{ 
						for(int i = siblingIndex; i < transform.childCount - 1; i++) 
						{
							Transform t = transform.GetChild(siblingIndex);
							t.SetAsLastSibling();
						}
					}
					else 
					{
						return;
					}
				}
			}

			//TO DECK PANEL
			if(gameObject == deckPanel) 
			{ // Deck
				// The limit is checked against the active deck list, not this panel, because the
				// card is parented to the deck list.
				int cardCurTotalNumber = deck.transform.childCount;
				if(cardCurTotalNumber < DeckBuilder.maximumCardAmount) 
				{
					if(CardMover.currentSelectedCard.GetComponent<CanvasGroup>().alpha < 0.9f)
					{
						string message = string.Empty;
						if(CardMover.currentSelectedCardData.cardMeta.type == Values.c_artifacts)
							message = "This weapon has 0 durability. Repair it!";
						else if(CardMover.currentSelectedCardData.cardMeta.type == Values.c_abilities)
							message = "This potion is empty. Refill it!";
						cardEvoDisplay.OpenNotification(message);
						return;
					}

					CardMover.currentSelectedCard.transform.SetParent(deck.transform, false);
				}
			}
			
			// TO ALL CARD PANEL
			if(gameObject == panel || gameObject == cardPanel) 
			{ // Panel
				// Only a card whose original parent is not the active scroll panel is moved back,
				// and either target puts it under the active scroll panel.
				if(CardMover.currentSelectedCard.GetComponent<CardMover>().orgParent != panel.transform) 
				{
					if(gameObject == panel) 
					{
						CardMover.currentSelectedCard.transform.SetParent(transform, false);
					}
					if(gameObject == cardPanel) 
					{
						CardMover.currentSelectedCard.transform.SetParent(panel.transform, false);
					}
				}
			}
		}
	}
}
