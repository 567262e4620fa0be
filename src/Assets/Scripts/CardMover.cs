/*
 * Handles pointer input on one card in the deck-building UI and decides, once per press, whether
 * the gesture is a tap, a scroll or a card drag. A press records the start point and also begins a
 * drag on the enclosing ScrollRect. OnDrag makes its one decision after the pointer moves 30
 * pixels: a large vertical move starts a card drag with a placeholder clone that follows the
 * pointer, and anything else is passed to the ScrollRect. OnEndDrag checks which panel the card's
 * parent now is, moves the card data between the player's deck and collection, and resets the
 * shared flags. A release starts a delayed open that OnEndDrag can suppress through
 * DeckBuilder.canOpenCard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = System.Random;

public class CardMover : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
	private Vector2 pointerOffset;
	public Transform orgParent;
	private RectTransform cardRect;
	private GameObject panelDeck;
	private GameObject canvas;
	private Vector2 topPanelPosition;
	public CardData cardData;
	public DeckBuilder cardMovedHandler;
	public GameObject evolvedText;
	private Vector2 startPos;
	private Vector2 dragPos;
	/// <summary>
	/// Shared by all cards. TriggerDraggingMode sets these, OnEndDrag passes the data to the deck
	/// methods, and OnEndDrag then clears them.
	/// </summary>
	public static GameObject currentSelectedCard;
	public static CardData currentSelectedCardData;
	/// <summary>
	/// True once OnDrag's vertical test chose a card drag over scrolling.
	/// </summary>
	private bool cardBeingDragged;
    private float yDelta;
    private float xDelta;
    private float lastX;
	private bool isInDeckPanel;
	private bool isChecking;
	private bool startDragging;
	private int cardSibling;
	private float timer;
	private Scrollbar botScrollBar;
	private Scrollbar topScrollBar;
	private RectTransform midPoint;
	private Vector2 orgPos;
	private GameObject placeHolder;
    private Color orgColor;
    private Color newColor;
    private Image cardImage;
	private ScrollRect scrollRect;
	/// <summary>
	/// Set on press so OnDrag decides between drag and scroll only once per press. It is cleared
	/// after that decision, on release and at drag end.
	/// </summary>
	private bool runOnce = false;
	/// <summary>
	/// OnDrag moves the placeholder or the ScrollRect only after this is set. The scroll path sets
	/// it at once; the card path waits for CreatePlaceHolder.
	/// </summary>
	private bool isDoneEvaluating = false;
	private bool canShowPlaceHolder = false;
	private CanvasGroup placeHolderCanvasGroup;
	private OpenCardDetail cardDetailCanvas;
	private CardEvolutionDisplay cardEvoDisplay;
	private int totalCard;
	/// <summary>
	/// Vertical pixel distance needed to start a card drag. OnBeginDrag sets it to 25, or 15 in
	/// tutorial mode.
	/// </summary>
	private int dragThreshold;
	/// <summary>
	/// True while the pointer stays within 15 pixels of the press point. OnEndDrag uses it to let
	/// an almost still drag count as a tap.
	/// </summary>
	private bool staticDrag;
	/// <summary>
	/// Set false for the avatar card and for cards on a mission, which stops OnDrag from starting a
	/// card drag.
	/// </summary>
	public bool movable = true;
	public bool selectedToSell = false;
	public GameObject checkMark;
	public GameObject inCollectionText;
	private bool isOnMission = false;
	private bool canOpenCard = true;


	/// <summary>
	/// Locks the avatar card and cards on a mission. Mission cards also get a label and are faded.
	/// Other cards get their rarity frame. An avatar card that is not on a mission is locked but
	/// keeps its frame unchanged.
	/// </summary>
	public void init(CardData cardData)
	{
		this.cardData = cardData;
		isOnMission = this.cardData.IsOnMission ();
		if (cardData.cardDataObjectId == ServerData.Instance.my_player.avatarCardID|| isOnMission) 
		{
			movable = false;
			if(isOnMission)
			{
				transform.Find ("Evolving Text Panel").gameObject.SetActive (true);
				transform.Find ("Evolving Text Panel").gameObject.GetComponentInChildren<Text> ().text = "ON MISSION";
				GreyOutCard ();
			}
		}
		else
		{
			Transform rarityFrame = gameObject.transform.Find ("Glow Panel");
			if (rarityFrame) 
			{
				cardData.cardMeta.ChangeFrameRarity (rarityFrame.gameObject.GetComponent<Image> ());
			}
		}

	}

	/// <summary>
	/// Finds and caches scene objects by name. newColor is the card's own colour with alpha 0.2 and
	/// is applied while the card is being dragged.
	/// </summary>
	private void Start ()
	{
		orgParent = transform.parent.transform;
		midPoint = GameObject.Find ("CardCount Text").GetComponent<RectTransform> ();
		panelDeck = GameObject.Find (TabSelecting.currentTopPanelName);
		cardRect = GetComponent<RectTransform> ();
		canvas = GameObject.Find ("Canvas");
		cardMovedHandler = GameObject.Find ("Script").GetComponent<DeckBuilder> ();
		cardImage = transform.GetComponent<Image> ();
		orgColor = cardImage.color;
		newColor = cardImage.color;
		newColor.a = 0.2f;
		evolvedText = gameObject.transform.Find ("Evolved Text Panel").gameObject;
		cardDetailCanvas = GameObject.Find ("Script").GetComponent<OpenCardDetail> ();
		cardEvoDisplay = GameObject.Find ("Script").GetComponent<CardEvolutionDisplay> ();
	}

	/// <summary>
	/// While any card is dragged, this records this card's sibling index as the drop slot for
	/// OnDropHandler. Index 0 is reported as 1, and -1 means no slot.
	/// </summary>
	public void OnPointerEnter(PointerEventData data)
	{
		if(DeckBuilder.isDragging)
		{
			if(transform.GetSiblingIndex() <= 0)
				OnDropHandler.siblingIndex = 1;
			else
				OnDropHandler.siblingIndex = transform.GetSiblingIndex();
		}
		else
		{
			OnDropHandler.siblingIndex = -1;
		}

	}

	public void OnPointerExit(PointerEventData data)
	{
		if (DeckBuilder.isDragging)
		{
			OnDropHandler.siblingIndex = -1;
		}

	}

	/// <summary>
	/// Also starts a drag on the ScrollRect, so the list can scroll from a press on a card. The
	/// first touch clears the card's new marker and saves it.
	/// </summary>
	public void OnPointerDown(PointerEventData data)
	{
		startPos = data.position;
		orgPos = gameObject.GetComponent<RectTransform> ().position;
		isChecking = true;
		timer = 0f;
		transform.parent.GetComponentInParent<ScrollRect> ().OnBeginDrag (data);
		runOnce = true;
		if(cardData.isNew || ServerData.Instance.my_player.newCards.Contains(cardData))
		{
			GameObject tmpText = gameObject.transform.Find ("New Text Panel").gameObject;
			if (tmpText != null) 
			{
				tmpText.SetActive (false);
			}
			cardData.isNew = false;
			cardData.saveToServerObject ();
			if(ServerData.Instance.my_player.newCards.Contains(cardData))
				ServerData.Instance.my_player.newCards.Remove(cardData);
		}
	}

	/// <summary>
	/// On an evolved or enhanced card, the first release only acknowledges the result. It clears
	/// the flags, hides the panel and shows a notification, without opening the card. In tutorial
	/// mode the card opens only at the detail step.
	/// </summary>
	public void OnPointerUp(PointerEventData data)
	{
		if(evolvedText.activeInHierarchy)
		{
			if(cardData.isEvolving) {EvolutionManager.ChangeEvolveStatus(cardData, ServerData.Instance.my_player);}
			if(cardData.isEnhancing) {EnhancementManager.ChangeEnhanceStatus(cardData, ServerData.Instance.my_player);}
			if(cardData.justEvolved == true) {cardData.justEvolved = false;}
			if(cardData.justEnhanced == true) {cardData.justEnhanced = false;}
			evolvedText.SetActive(false);
			cardEvoDisplay.OpenNotification("Card is ready to use");
		}
		else if(DeckBuilder.isTutorialModeOn)
		{
			MyCardTutorial script = GameObject.Find ("Script").GetComponent<MyCardTutorial> ();
			if(script.detailShown == true && script.openDetailShown == false)
			{
				DeckBuilder.canOpenCard = true;
				StartCoroutine (OpenCard ());
				runOnce = false;
				script.CloseTutorial ();
			}
		}
		else
		{
			StartCoroutine (OpenCard ());
			runOnce = false;
		}
	}

	/// <summary>
	/// The 0.1 second wait lets OnEndDrag, which Unity calls after pointer-up, set canOpenCard
	/// before it is read here. Resetting the flag afterwards means the next tap can open a card
	/// again.
	/// </summary>
	private IEnumerator OpenCard()
	{
		yield return new WaitForSeconds (0.1f);
		if(DeckBuilder.canOpenCard)
		{
			if(cardMovedHandler.isInSellMode)
			{
				OnSelectCardsToSell();
			}
			else
			{
				OpenDetail();
			}
		}
		DeckBuilder.canOpenCard = true;
	}
		
	/// <summary>
	/// Card ids go to OpenCardDetail through its static fields before the panel opens. The opened
	/// card is recorded only in the deck builder scene.
	/// </summary>
	private void OpenDetail()
	{
		if(cardImage.sprite.name == string.Empty )
		{
			OpenCardDetail.cardMetaObjectID = cardData.cardMetaId;
			OpenCardDetail.cardDataObjectID = cardData.cardDataObjectId;
			cardDetailCanvas.OpenCardDetailPanel(this,null);

			if (Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder])
				DeckBuilder.currentOpenedCard = this;
			if(DeckBuilder.isRefillTutorialOn)
			{
				MyCardTutorial script = GameObject.Find ("Script").GetComponent<MyCardTutorial> ();
				script.CloseTutorial ();
			}
		}
	}

	public void OnBeginDrag(PointerEventData data)
	{
		if(cardData.isNew || ServerData.Instance.my_player.newCards.Contains(cardData))
		{
			GameObject tmpText = gameObject.transform.Find ("New Text Panel").gameObject;
			if (tmpText != null) 
			{
				tmpText.SetActive (false);
			}
			cardData.isNew = false;
			cardData.saveToServerObject ();
			if(ServerData.Instance.my_player.newCards.Contains(cardData))
				ServerData.Instance.my_player.newCards.Remove(cardData);
		}

		// The smaller tutorial threshold makes the guided drag easier to trigger.
		dragThreshold = 25;
		if(DeckBuilder.isTutorialModeOn)
		{
			dragThreshold = 15;
			MyCardTutorial script = GameObject.Find ("Script").GetComponent<MyCardTutorial> ();
			if (script.draggingShown == true && script.draggingTutShown == false) 
			{
				script.genericMessage.close();
			}
		}
	}

	public void OnDrag(PointerEventData data)
	{
		// Example: a press at (100,100) moved to (105,135) is 35.4 pixels away with a vertical
		// change of 35, which is over 25, so a card drag starts. A move to (130,110) is 31.6
		// pixels away but only 10 vertically, so the ScrollRect takes over. Between 15 and 30
		// pixels nothing is decided.
		if(Vector2.Distance (data.position, startPos) >= 30f) //its a drag
		{
			if(runOnce)
			{
				
				if (data.position.y - startPos.y > dragThreshold || data.position.y - startPos.y < -dragThreshold)
				{
					if(!cardData.isEvolving && movable)
					{
						this.scrollRect = transform.parent.GetComponentInParent<ScrollRect> ();

						TriggerDraggingMode();

						startDragging = true;
					}
				}
				else if(data.position.y - startPos.y <= dragThreshold && data.position.y - startPos.y >= -dragThreshold)
				{
					this.scrollRect = transform.parent.GetComponentInParent<ScrollRect> ();
					cardBeingDragged = false;
					isDoneEvaluating = true;
					// The scroll path marks evaluation done at once and hands this gesture to the
					// ScrollRect.
					scrollRect.OnBeginDrag (data);
				}
				runOnce = false;
				staticDrag = false;
			}
		}
		else if(Vector2.Distance (data.position, startPos) <= 15f)
		{
			staticDrag = true;
		}
		else
		{
			staticDrag = false;
		}

		if (isDoneEvaluating)
		{
			if (isInDeckPanel)
			{
				if(cardBeingDragged)
				{
					if(startDragging)
					{
						cardImage.color = newColor;
						placeHolder.transform.SetParent (canvas.transform, false);
						placeHolder.transform.position = data.position;
					}
				}
				else
				{
					scrollRect.OnDrag (data);
				}
			}
			else
			{
				if(cardBeingDragged)
				{
					if(startDragging)
					{
						cardImage.color = newColor;
						placeHolder.transform.SetParent (canvas.transform, false);
						// The placeholder was created with alpha 0 so it stays hidden until the
						// drag is confirmed. It is shown here.
						placeHolderCanvasGroup.alpha = 1f;
						if(!DeckBuilder.isTutorialModeOn)
						{
							placeHolder.transform.position = data.position;
						}
						else
						{
							// In tutorial mode the screen position is converted to a world point
							// with z set to 0 before the placeholder is placed.
							Vector3 tmp = Camera.main.ScreenToWorldPoint(data.position);
							placeHolder.transform.position = new Vector3(tmp.x, tmp.y, 0);
						}
					}
				}
				else
				{
					scrollRect.OnDrag (data);
				}
			}
		}
		lastX = data.position.x;
	}

	public void OnEndDrag(PointerEventData data)
	{
		// The placeholder is destroyed and the card's colour restored whether the gesture was a
		// drag or a scroll.
		Destroy (placeHolder);
		transform.GetComponent<Image> ().color = orgColor;
		cardSibling = -1;

		// Any movement beyond 15 pixels blocks the pending OpenCard, so a release after scrolling
		// or dragging does not open the detail panel. Tutorial modes can override this.
		if (!staticDrag) 
		{
			DeckBuilder.canOpenCard = false;
		}
		else
		{
			DeckBuilder.canOpenCard = true;
		}

		if(DeckBuilder.isTutorialModeOn)
		{
			MyCardTutorial script = GameObject.Find ("Script").GetComponent<MyCardTutorial> ();
			if(script.detailShown == true)
			{
				DeckBuilder.canOpenCard = true;
			}			
		}
		else if(DeckBuilder.isRefillTutorialOn)
		{
			DeckBuilder.canOpenCard = true;
		}

		// Restores raycasts, which TriggerDraggingMode turned off so targets under the dragged
		// card would receive pointer events.
		GetComponent<CanvasGroup> ().blocksRaycasts = true;
		GameObject deckPanel = GameObject.Find(TabSelecting.currentTopPanelName);
		GameObject allCardsPanel = GameObject.Find (TabSelecting.currentScrollPanelName);
		if(cardBeingDragged)
		{
			// The parent is compared by name with the current top and scroll panels. A card whose
			// parent has not changed is left where it is.
			if((transform.parent != orgParent && transform.parent.name == deckPanel.name))
			{
				AddCardToDeck(currentSelectedCardData);
				cardMovedHandler.OnCardMoved ();
				if(DeckBuilder.isTutorialModeOn)
				{
					MyCardTutorial script = GameObject.Find ("Script").GetComponent<MyCardTutorial> ();
					script.canAnimate = false;
					script.draggingArrow.SetActive (false);
					script.cardClone.SetActive (false);
					script.DisableAllCards (true, true);
					script.CloseTutorial ();
				}
			}
			if(transform.parent != orgParent && transform.parent.name == allCardsPanel.name)
			{
				RemoveCardFromDeck (currentSelectedCardData);
				cardMovedHandler.OnCardMoved();
			}
		}
		else
		{
			if(scrollRect != null)
				scrollRect.OnEndDrag (data);
		}
		totalCard = allCardsPanel.transform.childCount;
		currentSelectedCard = null;
		currentSelectedCardData = null;
		runOnce = false;
		cardBeingDragged = false;
		startDragging = false;
		isDoneEvaluating = false;
		canShowPlaceHolder = false;
		DeckBuilder.isDragging = false;


	}

	/// <summary>
	/// Moves the card from the collection dictionary into the deck under the deck name passed as a
	/// literal. It saves the card against the deck and logs the move with the card's meta id.
	/// </summary>
	public void AddCardToDeck(CardData card)
	{
		card.addToDeck ("Deck 1");
		ServerData.Instance.my_player.myCards.Cards.Remove(card.cardDataObjectId);
		ServerData.Instance.my_player.myDeck.addCard (card);
		card.saveToServerObject (ServerData.Instance.my_player.myDeck);

		Dictionary<string, object> tmpdict = new Dictionary<string, object>();
		tmpdict.Add ("cardDataID", card.cardMetaId);
		Util.LogEvents (Values.al_cardIntoDeck, tmpdict);
	}

	/// <summary>
	/// Reverses AddCardToDeck: the card leaves the deck, goes back into the collection keyed by its
	/// object id, and is saved against the collection.
	/// </summary>
	public void RemoveCardFromDeck(CardData card)
	{
		
		card.removeFromDeck();
		ServerData.Instance.my_player.myDeck.Cards.Remove(card.cardDataObjectId);
		ServerData.Instance.my_player.myCards.Cards.Add(card.cardDataObjectId, card);
		card.saveToServerObject (ServerData.Instance.my_player.myCards);

		Dictionary<string, object> tmpdict = new Dictionary<string, object>();
		tmpdict.Add ("cardDataID", card.cardMetaId);
	}

	/// <summary>
	/// Fixes the card's layout size at 220 by 300.
	/// </summary>
	private void ConvertToTopPanelSize()
	{
		var n = GetComponent<LayoutElement>();
		n.minWidth = 220;
		n.minHeight = 300;
		n.preferredWidth = 220;
		n.preferredHeight = 300;
	}

	/// <summary>
	/// Sets the same 220 by 300 layout size as ConvertToTopPanelSize.
	/// </summary>
	private void ConvertToAllCardPanelSize()
	{
		var n = GetComponent<LayoutElement>();
		n.minWidth = 220;
		n.minHeight = 300;
		n.preferredWidth = 220;
		n.preferredHeight = 300;
	}

	/// <summary>
	/// Clones currentSelectedCard, so TriggerDraggingMode must set that first. The clone is hidden
	/// under the card's parent. StartCoroutine runs until the first yield while startDragging is
	/// still false, so the loop waits at least one frame. OnDrag sets startDragging right after
	/// TriggerDraggingMode returns.
	/// </summary>
	private IEnumerator CreatePlaceHolder()
	{
		placeHolder = (GameObject)Instantiate (currentSelectedCard);
		placeHolderCanvasGroup = placeHolder.GetComponent<CanvasGroup> ();
		placeHolderCanvasGroup.alpha = 0f;
		placeHolder.transform.SetParent (transform.parent.transform, false);
		while (!startDragging) 
		{
			yield return null;
		}
		isDoneEvaluating = true;
	}

	/// <summary>
	/// orgParent is taken again here, so OnEndDrag compares against the parent the card had when
	/// this drag began.
	/// </summary>
	private void TriggerDraggingMode()
	{
		cardBeingDragged = true;
		DeckBuilder.isDragging = true;
		gameObject.GetComponent<CanvasGroup> ().blocksRaycasts = false;
		orgParent = transform.parent;
		currentSelectedCardData = this.cardData;
		currentSelectedCard = gameObject;		
		StartCoroutine(CreatePlaceHolder());

	}
		

	/// <summary>
	/// In sell mode a tap toggles the card's selection. The avatar card and cards on a mission are
	/// refused with a notification.
	/// </summary>
	private void OnSelectCardsToSell()
	{
		if (cardData.cardDataObjectId != ServerData.Instance.my_player.avatarCardID)
		{
			if (!isOnMission)
			{
				if (!selectedToSell)
				{
					SelectToSell ();
				} 
				else
				{
					ClearCheckmark ();
				}
			} 
			else
			{
				cardEvoDisplay.OpenNotification ("You cannot sell locked cards");
			}
		} 
		else
		{
			cardEvoDisplay.OpenNotification ("You cannot sell your avatar card");
		}
	}

	/// <summary>
	/// Adds a checkmark child and registers the card in DeckBuilder's selection list, then
	/// refreshes the selected count.
	/// </summary>
	private void SelectToSell()
	{
		selectedToSell = true;
		checkMark = (GameObject)Instantiate(Resources.Load<GameObject> ("Prefabs/DeckBuilder/checkmarkImg"));
		checkMark.transform.SetParent (gameObject.transform, false);
		cardMovedHandler.listOfSelectedCards.Add (this);
		cardMovedHandler.UpdateSelectedCount ();
	}

	/// <summary>
	/// Reverses SelectToSell. Removing the card from the list still runs when no checkmark exists.
	/// </summary>
	private void ClearCheckmark()
	{
		selectedToSell = false;
		if (checkMark)
			Destroy (checkMark);

		cardMovedHandler.listOfSelectedCards.Remove (this);
		cardMovedHandler.UpdateSelectedCount ();
	}

	/// <summary>
	/// Sets alpha 0.3 on the card and on its first four children, each of which needs an Image
	/// component.
	/// </summary>
	public void GreyOutCard()
	{
		Image selfImage = this.GetComponent<Image> ();
		Color tmpColor = selfImage.color;
		tmpColor.a = 0.3f;
		selfImage.color = tmpColor;
		for(int i = 0; i < 4; i++)
		{
			Image image = transform.GetChild (i).GetComponent<Image> ();
			Color newColor = image.color;
			newColor.a = 0.3f;
			image.color = newColor;
		}

	}
}
