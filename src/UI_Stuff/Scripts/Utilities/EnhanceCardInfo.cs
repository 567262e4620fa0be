/*
 * Shows one card's stats, art, symbol and status label in the enhancement screen, and moves that
 * card into and out of the EnhancementManager's chosen list. InitCard fills the view. OnCardTap,
 * for cards directly under enhanceCardPanel, calls SelectCard or UnSelectCard. These keep
 * chosenCards and chosenCardObjs in step, show the last chosen card in the manager's
 * enhanceCardInfo preview and fill up to two stack views with the second- and third-last. Each tap
 * ends with UpdateStats. Start fetches the manager, so it must run before a tap, and it sizes grid
 * cards to the screen's aspect ratio.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

//Script attached to a card after selecting a card from the card selection panel to display more information of a card
//It is also in charge of removal/selecting cards
public class EnhanceCardInfo : MonoBehaviour
{
	public CardData cardData;
	public CardMeta cardMeta;
	public Text attackText;
	public Text defenseText;
	public GameObject selectedText;
	public GameObject checkMark;
	public ScrollRect enhancePanelScrollRect;
	public Image symbolImage;

	private EnhancementManager enhanceManager;
	private Vector2 startPos;
	private bool startDragging;
	private bool isScrolling;
	private bool runOnce = true;
	private GameObject orgParent;
	private GameObject canvas;
	private LayoutElement cardLE;
	/// <summary>
	/// Reference aspect ratio and card width used by the width formula in Start.
	/// </summary>
	private float baseRatio = 1.33f;
	private float baseWidth = 140;
	private float screenRatio;
	private bool isOnMission;
	
	[HideInInspector] public bool isSelected   = false;   //deprecated.
	[HideInInspector] public bool isSelectedCard = false; //bool to specify if the card is in the selected panel
	
	void Start()
	{
		enhanceManager = GameObject.Find("Script").GetComponent<EnhancementManager>();
		enhancePanelScrollRect = enhanceManager.enhanceCardPanel.gameObject.GetComponentInParent<ScrollRect>();
		canvas = GameObject.Find("Canvas");
		cardLE = gameObject.GetComponent<LayoutElement>();

		// Cards in the selected panel keep their layout size; only grid cards are resized.
		if (!isSelectedCard){
			// Resize LayoutElement min width and height since apparently gridlayoutgroup
			// does not dynamically update the size when aspect ratio width/height increases
			screenRatio = (float)Screen.width / (float)Screen.height;
			// Width shrinks by 6.5 for each 0.1 of aspect ratio above 1.33 and grows below it.
			// Example: 16:9 gives about 1.778, so (0.448/0.1)*6.5 ≈ 29.1 and the width is about
			// 110.9.
			float newWidth = baseWidth - ( (screenRatio - baseRatio)/0.1f)*6.5f;
			float newHeight = 150f;
			cardLE.minHeight = newHeight;
			cardLE.minWidth = newWidth;
			cardLE.preferredHeight = newHeight;
			cardLE.preferredWidth = newWidth;
		}
	}

	public void InitCard(CardData cardData, CardMeta cardMeta)
	{
		this.cardData = cardData;
		this.cardMeta = cardMeta;

		// Each text is written only when assigned, and a zero stat hides that stat's badge (the
		// text's parent).
		if( attackText ) attackText.text = cardData.attack.ToString();
		if( defenseText ) defenseText.text = cardData.defense.ToString();

		if (cardData.attack == 0 && attackText) {
			attackText.transform.parent.gameObject.SetActive(false);
		}
		if (cardData.defense == 0 && defenseText) {
			defenseText.transform.parent.gameObject.SetActive(false);
		}

		int cardType = cardMeta.type;
		if (cardType == Values.c_abilities) {
			attackText.transform.parent.gameObject.SetActive(false);
			defenseText.transform.parent.gameObject.SetActive(false);
		}

		cardMeta.loadImageToSprite( null, GetComponent<Image>(), cardData.stage-1 );

		if( symbolImage && cardType!=Values.c_abilities )
		{
			int symbolType = 0;
			// symbolType from the meta is shifted down by one, then clamped into symbolNames.
			// Example: 0 becomes -1 and is raised to 0; a value past the end uses the last name.
			symbolType = (cardMeta.symbolType - 1);
			if( symbolType >= Values.symbolNames.Length ) symbolType = Values.symbolNames.Length - 1;
			if( symbolType < 0 ) symbolType = 0;
			symbolImage.sprite = Resources.Load<Sprite>( "Sprites/Match3Symbols/i_"+Values.symbolNames[symbolType] );
		}

		GetComponent<CanvasGroup>().alpha = 1;
		gameObject.transform.GetChild(2).gameObject.SetActive(false);

		// The status label is set up to three times in turn, so ON MISSION overrides IN
		// COLLECTION, which overrides IN DECK.
		if( cardData.inDeck ) SetTextInCard("IN DECK");

		bool isBelongToCollection = Values.IsBelongingToCollections(this.cardData);
		if( isBelongToCollection ) SetTextInCard("IN COLLECTION");

		isOnMission = this.cardData.IsOnMission();
		if( isOnMission ) SetTextInCard("ON MISSION");
	}

	public void OnCardTap()
	{
		// Only cards parented directly to the card panel select or unselect, and the check mark's
		// active state serves as the selected flag. Taps on any other card view only refresh the
		// stats.
		if(gameObject.transform.parent == enhanceManager.enhanceCardPanel)
		{
			// Add card to selected panel
			if(!checkMark.activeInHierarchy)
			{
				// A new pick is accepted only while the count is below chosenCardLimit. Otherwise
				// a confirmation panel opens, and its single OK action destroys it.
				if( enhanceManager.chosenCards.Count < enhanceManager.chosenCardLimit ) SelectCard();
				else
				{
					GameObject confPanel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
					confPanel.transform.SetParent( enhanceManager.canvas.gameObject.transform, false );
					ConfirmationManager c = confPanel.GetComponent<ConfirmationManager>();
					string message = "This card is already at the maximum level for its stage.";
					UnityAction action = new UnityAction(()=>{
						DestroyPanel(confPanel);
					});
					c.Init( message, action, string.Empty, 0, "OK" );
				}
			}
			else
			{	
				// Remove card from selected panel
				UnSelectCard();
			}
			
			// The tutorial advances after any tap on a grid card, whether it selected or
			// unselected.
			if(enhanceManager.isTutorialModeOn)
			{
				enhanceManager.tutorial.NextTutorial();
			}
		}

		enhanceManager.UpdateStats();
	}

	//Set the card to being highlighted (mainly by changing the color brightness)
	public void HightLightCard()
	{
		gameObject.GetComponent<Image>().color = new Color(1,1,1,0.6f);
		if( checkMark ) checkMark.SetActive(true);
	}

	//Unhighlight card (set to brightness of 1)
	public void UnHightLightCard()
	{
		gameObject.GetComponent<Image>().color = new Color(1,1,1,1);
		if( checkMark ) checkMark.SetActive(false);
	}
	//Select the card (from the card selection panel), set the placeholder to this card
	public void SelectCard()
	{
		HightLightCard();
		// Both lists grow together, and the preview shows the new card because it is now last.
		enhanceManager.chosenCardObjs.Add( gameObject );
		enhanceManager.chosenCards.Add( cardData );
		enhanceManager.SelectACardText.SetActive(false);
		enhanceManager.enhanceCardInfo.gameObject.SetActive(true);
		enhanceManager.enhanceCardInfo.InitCard(cardData, cardMeta);

		// At two chosen cards the first stack view's parent is turned on, its first child hidden
		// and its second shown. At three or more both views show the second- and third-last.
		// Example: chosen A, B, C gives preview C, stack 0 B and stack 1 A.
		if( enhanceManager.chosenCards.Count == 2 )
		{
			enhanceManager.stackOfCards[0].transform.parent.gameObject.SetActive(true);
			enhanceManager.stackOfCards[0].transform.parent.transform.GetChild(0).gameObject.SetActive(false);
			enhanceManager.stackOfCards[0].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
			enhanceManager.stackOfCards[0].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2].cardMeta );
		}
		else if( enhanceManager.chosenCards.Count > 2 )
		{
			enhanceManager.stackOfCards[0].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2].cardMeta );
			if( !enhanceManager.stackOfCards[1].gameObject.activeInHierarchy )
			{
				enhanceManager.stackOfCards[1].transform.parent.gameObject.SetActive(true);
				enhanceManager.stackOfCards[1].transform.parent.transform.GetChild(0).gameObject.SetActive(false);
				enhanceManager.stackOfCards[1].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
				enhanceManager.stackOfCards[1].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3].cardMeta );
			}
			enhanceManager.stackOfCards[1].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3].cardMeta );
		}
	}
	
	//Unselect the card (on the card selection panel) and reset the placeholder
	public void UnSelectCard()
	{
		UnHightLightCard();
		enhanceManager.chosenCardObjs.Remove( gameObject );
		enhanceManager.chosenCards.Remove( cardData );

		if( enhanceManager.chosenCards.Count == 0 )
		{
			enhanceManager.SelectACardText.SetActive(true);
			enhanceManager.enhanceCardInfo.gameObject.SetActive(false);
			// Reset displayed card
			enhanceManager.enhanceCardInfo.gameObject.GetComponent<Image>().sprite = null;
		}
		else if( cardData.cardDataObjectId == enhanceManager.enhanceCardInfo.cardData.cardDataObjectId )
		{
			enhanceManager.enhanceCardInfo.InitCard(enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1],enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].cardMeta);
		}
		
		// Stack views are rebuilt from the remaining count: two hides the second stack, fewer than
		// two hides the first, and three or more refreshes both.
		if( enhanceManager.chosenCards.Count == 2 )
		{
			enhanceManager.stackOfCards[1].transform.parent.gameObject.SetActive(false);
			enhanceManager.stackOfCards[0].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2].cardMeta );
		}
		else if( enhanceManager.chosenCards.Count < 2 )
		{
			enhanceManager.stackOfCards[0].transform.parent.gameObject.SetActive(false);
		}
		else
		{
			enhanceManager.stackOfCards[0].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2].cardMeta );
			enhanceManager.stackOfCards[1].InitCard( enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3], enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3].cardMeta );
		}
	}

	/// <summary>
	/// Called by the confirmation panel's OK action.
	/// </summary>
	public void DestroyPanel(GameObject gO){
		Destroy(gO);
	}

	/// <summary>
	/// Does nothing when selectedText is unassigned.
	/// </summary>
	private void SetTextInCard(string text)
	{
		if(selectedText)
		{
			selectedText.SetActive(true);
			selectedText.GetComponentInChildren<Text>().text = text;
		}
	}
}
