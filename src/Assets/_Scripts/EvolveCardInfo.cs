/*
 * Drives one card tile on the evolution screen. InitCard shows its stats, symbol and deck or
 * collection label. Pointer handlers split gestures: a mainly vertical drag lifts the card onto
 * the canvas for a drop target, other drags are forwarded to the panel's ScrollRect, and a tap
 * moves the card into the manager's evolveCardInfo display. Tiles coordinate through
 * EvolutionManager's static selection fields and isDraggingCard, and through
 * EvolveOnDropHandler.dropped. Most actions end with evoManager.UpdateStats(). isSelectedCard
 * marks the display instance, which skips sizing and dragging.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EvolveCardInfo : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler {

	public CardData cardData;
	public CardMeta cardMeta;
	public Text attackText;
	public Text defenseText;
	public GameObject selectedText;
	public GameObject checkMark;
	public ScrollRect evolvePanelScrollRect;
	public Sprite heartIcon;
	public Sprite attackIcon;
	public Image artifactStatImg;
	public Image artifactSymbolImg;
	public Text artifactStatText;
	public Image symbolImage;
	
	EvolutionManager evoManager;
	
	Vector2 startPos;
	/// <summary>
	/// startDragging means this gesture lifted the card; isScrolling means it was forwarded to the
	/// ScrollRect.
	/// </summary>
	bool startDragging = false;
	bool isScrolling = false;
	GameObject orgParent;
	GameObject canvas;
	LayoutElement cardLE;
	float screenRatio = 0f;
	Vector3 orgAttackIconPos;
	public bool isSelected;
	public bool isSelectedCard = false;

	/// <summary>
	/// Makes OnDrag choose between drag and scroll only once per press.
	/// </summary>
	bool runOnce = true;
	float baseRatio = 1.33f;
	float baseWidth = 140f;
	
	// Use this for initialization
	void Start ()
	{
		evoManager = GameObject.Find("Script").GetComponent<EvolutionManager>();
		evolvePanelScrollRect = evoManager.evolveCardPanel.gameObject.GetComponentInParent<ScrollRect>();
		canvas = GameObject.Find("Canvas");
		cardLE = gameObject.GetComponent<LayoutElement>();

		if(!isSelectedCard)
		{
			screenRatio = (float)Screen.width / (float)Screen.height;
			// Width drops by 6.5 for every 0.1 of aspect ratio above 1.33. At 1920x1080 the ratio
			// is 1.778, which gives 140 - 4.48 * 6.5 ≈ 110.9. At 4:3 the width stays about 140.
			float width = baseWidth - ((screenRatio - baseRatio) / 0.1f * 6.5f);
			float height = 150f;
			cardLE.minHeight = height;
			cardLE.minWidth = width;
			cardLE.preferredHeight = height;
			cardLE.preferredWidth = width;
		}
	}

    public void InitCard(CardData cardData, CardMeta cardMeta)
	{
		this.cardData = cardData;
		this.cardMeta = cardMeta;

		attackText.text = cardData.attack.ToString();
		defenseText.text = cardData.defense.ToString();
		// The badges are re-enabled first, so re-initialising a tile with non-zero stats shows
		// them again.
		attackText.transform.parent.gameObject.SetActive(true);
		defenseText.transform.parent.gameObject.SetActive(true);

		if(cardData.attack == 0)
		{
			attackText.transform.parent.gameObject.SetActive(false);
		}

		if(cardData.defense == 0)
		{
			defenseText.transform.parent.gameObject.SetActive(false);
		}

		if(cardMeta.type == Values.c_artifacts)
		{
			artifactStatImg.gameObject.transform.parent.gameObject.SetActive(true);
			// The stat image and text are set only when exactly one of attack and defense is
			// non-zero. If both or neither are non-zero, they keep their previous content.
			if(this.cardData.attack !=0 && this.cardData.defense == 0)
			{
				artifactStatImg.sprite = attackIcon;
				artifactStatText.text = this.cardData.attack.ToString();
				artifactStatText.color = Color.black;
			}
			else if(this.cardData.defense !=0 && this.cardData.attack == 0)
			{
				artifactStatImg.sprite = heartIcon;
				artifactStatText.text = this.cardData.defense.ToString();
				artifactStatText.color = Color.white;
			}
			ShowSymbolImage(artifactSymbolImg, cardMeta.symbolType);
		}
		else if(cardMeta.type == Values.c_abilities)
		{
			ShowAbilityTypeImage(symbolImage, cardMeta.abilityType);
		}
		else
		{
			ShowSymbolImage(symbolImage, cardMeta.symbolType);
		}

		// This overrides the zero checks above: abilities and artifacts never show the normal
		// badges.
		if (cardMeta.type == Values.c_abilities || cardMeta.type == Values.c_artifacts)
		{
			attackText.transform.parent.gameObject.SetActive(false);
			defenseText.transform.parent.gameObject.SetActive(false);
		}
	
		gameObject.GetComponent<CanvasGroup>().alpha = 1f;
		if(selectedText != null)
		{
			selectedText.gameObject.SetActive(false);
		}

		
		if(cardData.inDeck)
		{
			SetTextToCard("IN DECK");
		}

		// If a card is both in a deck and in a collection, the collection label wins because it is
		// written last.
		bool isCollect = Values.IsBelongingToCollections(this.cardData);
		if(isCollect)
		{
			SetTextToCard("IN COLLECTION");
		}

	}

	public void OnPointerDown(PointerEventData data)
	{
		if(!isSelectedCard)
		{
			startPos = data.position;
			orgParent = gameObject.transform.parent.gameObject;
			evolvePanelScrollRect.OnBeginDrag(data);
			// A new press lets OnDrag choose again.
			runOnce = true;
		}
	}

	public void OnPointerUp(PointerEventData data)
	{
		// Unity's input module sends pointer-up before end-drag, so isScrolling is still true
		// after a scroll, and the release is not treated as a tap.
		if(!isScrolling)
		{
			OnCardTap();
		}
	}

	public void OnBeginDrag(PointerEventData data)
	{
		if(evoManager.isTutorialModeOn)
		{
			evoManager.canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}
	}

    public void OnDrag(PointerEventData data)
	{
		if(!isSelectedCard)
		{
			// The choice is made once the pointer has moved 30 pixels. A move of (25, 20) has a
			// distance of about 32 with dy 20, so the card is lifted. A move of (30, 5) stays a
			// scroll.
			if(Vector2.Distance(data.position, startPos) >= 30f && runOnce)
			{
				if(data.position.y - startPos.y > 15f || data.position.y - startPos.y < -15f)
				{
					if(!isSelectedCard)
					{
						// Turning off raycasts lets drop targets under the card receive the
						// pointer.
						gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
						EvolutionManager.isDraggingCard = true;
						startDragging = true;
					}
				}
				if(data.position.y - startPos.y >= -15f && data.position.y - startPos.y <= 15f)
				{
					if(!isSelectedCard)
					{
						evolvePanelScrollRect.OnBeginDrag(data);
					}
				}
				runOnce = false;
			}
			// Until the threshold is reached, startDragging is false, so early movement scrolls
			// the panel.
			if(startDragging)
			{
				// Reparenting to the canvas lets the card move freely over other panels; it then
				// follows the pointer's screen position.
				gameObject.transform.SetParent(canvas.transform, false);
				gameObject.transform.position = data.position;
			}
			else
			{
				isScrolling = true;
				evolvePanelScrollRect.OnDrag(data);
			}
		}
	}
	
	public void OnEndDrag(PointerEventData data)
	{
		if(!isSelectedCard)
		{
			startDragging = false;
			gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;

			isScrolling = false;
			EvolutionManager.isDraggingCard = false;
			evolvePanelScrollRect.OnEndDrag(data);

			// A card dragged out of card2Panel goes back there hidden, and the select prompt
			// returns.
			if(orgParent.name == evoManager.card2Panel.name)
			{
				gameObject.transform.SetParent(orgParent.transform, false);
				gameObject.SetActive(false);
				evoManager.SelectACardText.gameObject.SetActive(true);
			}
			
			else if(gameObject.transform.parent.name == canvas.name)
			{
				for (int i= 0; i < evoManager.evolveCardPanel.gameObject.transform.childCount; i++)
				{
					if(!evoManager.evolveCardPanel.gameObject.transform.GetChild(i).gameObject.activeInHierarchy)
					{
						evoManager.evolveCardPanel.gameObject.transform.GetChild(i).gameObject.SetActive(true);
					}
				}

				gameObject.transform.SetParent(evoManager.evolveCardPanel.gameObject.transform, false);
				if(EvolveOnDropHandler.dropped)
				{
					gameObject.SetActive(false);
				}
			}
			// The flag is cleared so the next drag starts fresh.
			EvolveOnDropHandler.dropped = false;
			evoManager.UpdateStats();
		}
	}

	public void OnCardTap()
	{
		
		if(gameObject.transform.parent == evoManager.evolveCardPanel)
		{
			if(evoManager.isTutorialModeOn)
			{
				EvolutionTutorial evoTut = evoManager.gameObject.GetComponent<EvolutionTutorial>();
				evoTut.NextTutorial();
			}
			evoManager.SelectACardText.SetActive(false);
			evoManager.evolveCardInfo.gameObject.SetActive(true);
			evoManager.evolveCardInfo.InitCard(cardData, cardMeta);
            // The display shows the card at stage - 1, as the evolve animation does for the
            // evolved card.
            cardMeta.loadImageToSprite(null, evoManager.evolveCardInfo.gameObject.GetComponent<Image>(), cardData.stage-1);
			RectTransform rectTransform = evoManager.evolveCardInfo.attackText.transform.parent.gameObject.GetComponent<RectTransform>();
			Vector3 tmpPos = rectTransform.localPosition;
			EvolutionManager.selectedCard = evoManager.evolveCardInfo.gameObject;
			EvolutionManager.selectedCardData = cardData;

			// Restoring every hidden tile and then hiding this one means only the tapped card is
			// missing from the list.
			for (int i= 0; i < evoManager.evolveCardPanel.gameObject.transform.childCount; i++)
			{
				if(!evoManager.evolveCardPanel.gameObject.transform.GetChild(i).gameObject.activeInHierarchy)
				{
					evoManager.evolveCardPanel.gameObject.transform.GetChild(i).gameObject.SetActive(true);
				}
			}
			gameObject.SetActive(false);
		}
		// Tapping the display inside card2Panel clears the selection, blanks its sprite and
		// restores every list tile.
		if(gameObject.transform.parent.name == evoManager.card2Panel.name)
		{
			evoManager.SelectACardText.SetActive(true);
			evoManager.evolveCardInfo.gameObject.SetActive(false);

			EvolutionManager.selectedCard = null;
			EvolutionManager.selectedCardData = null;
			evoManager.evolveCardInfo.gameObject.GetComponent<Image>().sprite = null;
			RectTransform rectTransform = evoManager.evolveCardInfo.attackText.transform.parent.gameObject.GetComponent<RectTransform>();
			Vector3 tmpPos = rectTransform.localPosition;
			tmpPos.y-=18;
			tmpPos.x-=15;

			for (int i= 0; i < evoManager.evolveCardPanel.gameObject.transform.childCount; i++)
			{
				if(!evoManager.evolveCardPanel.gameObject.transform.GetChild(i).gameObject.activeInHierarchy)
				{
					evoManager.evolveCardPanel.gameObject.transform.GetChild(i).gameObject.SetActive(true);
				}
			}
		}
		evoManager.UpdateStats();
	}

	public void SelectEvolvableCard()
	{
		// Select 1st card if 1st card is null
		if(EvolutionManager.selectedFirstCard == null)
		{
			EvolutionManager.selectedFirstCard = gameObject;
			EvolutionManager.selectedFirstCardData = this.cardData;
			isSelected = true;
			HighlightCard();
		}
			// if 1st card is not null and 2nd card is not null
		else if(EvolutionManager.selectedSecondCard != null)
		{
			EvolutionManager.selectedSecondCard.GetComponent<EvolveCardInfo>().isSelected = false;
			EvolutionManager.selectedSecondCard = null;
			EvolutionManager.selectedSecondCardData = null;
			EvolutionManager.selectedSecondCardData = cardData;
			EvolutionManager.selectedSecondCard = gameObject;
			isSelected = true;
			HighlightCard();
		}
		// if 1st card is not null and 2nd card is null
		else
		{
			EvolutionManager.selectedSecondCardData = cardData;
			EvolutionManager.selectedSecondCard = gameObject;
			isSelected = true;
			HighlightCard();
		}
		evoManager.UpdateStats();
	}

	public void DeSelectCard()
	{
		if(isSelected)
		{
			isSelected = false;
			// Only the slot that points to this object is cleared. If no sibling remains selected,
			// HighlightCard dims every tile.
			if(EvolutionManager.selectedFirstCard == gameObject)
			{
				EvolutionManager.selectedFirstCard = null;
				EvolutionManager.selectedFirstCardData = null;
			}
			if(EvolutionManager.selectedSecondCard == gameObject)
			{
				EvolutionManager.selectedSecondCard = null;
				EvolutionManager.selectedSecondCardData = null;
			}
			HighlightCard();
		}
		evoManager.UpdateStats();
	}

	void HighlightCard()
	{
		// Requires every sibling to carry an EvolveCardInfo and to have at least four children.
		// Children 2 and 3 are shown only on selected tiles.
		for (int i= 0; i < transform.parent.childCount; i++)
		{
			GameObject go =  transform.parent.GetChild(i).gameObject;
			EvolveCardInfo eci = transform.parent.GetChild(i).gameObject.GetComponent<EvolveCardInfo>();
			if(!eci.isSelected)
			{
				go.GetComponent<CanvasGroup>().alpha = 0.5f;
				go.transform.GetChild(2).gameObject.SetActive(false);
				go.transform.GetChild(3).gameObject.SetActive(false);
			}
			else
			{
				go.GetComponent<CanvasGroup>().alpha = 1f;
				go.transform.GetChild(2).gameObject.SetActive(true);
				go.transform.GetChild(3).gameObject.SetActive(true);

			}
		}
	}


	void SetTextToCard(string text)
	{
		// Tiles without selectedText show no label.
		if(selectedText!= null)
		{
			selectedText.SetActive(true);
			selectedText.GetComponentInChildren<Text>().text = text;
		}
	}

    void ShowSymbolImage(Image img, int symbolType)
    {
        if (img != null)
        {
            img.gameObject.SetActive(true);
            int i = 0;

            // symbolType is 1-based and clamped to the table. Type 0 maps to the first entry, and
            // anything past the end maps to the last entry.
            i = symbolType - 1;
            if (i >= Values.symbolNames.Length)
            {
                i = Values.symbolNames.Length - 1;
            }
            if (i < 0)
            {
                i = 0;
            }

            img.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[i]);
        }
		
	}

    void ShowAbilityTypeImage(Image img, int abilitiesType)
    {
        if (img != null)
        {
            img.gameObject.SetActive(true);
            // abilitiesType is 0-based, and any out-of-range value, negative ones included, falls
            // back to the last entry.
            if (abilitiesType < 0 || abilitiesType >= Values.abilitiesSymbols.Length )
            {
                abilitiesType = Values.abilitiesSymbols.Length - 1;
            }
            img.sprite = Resources.Load<Sprite>("Sprites/Abilities/" + Values.abilitiesSymbols[abilitiesType]);
        }
    }
		
}
