/// <summary>
/// load the card info that is being enhanced
/// </summary>
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One card entry in a scrolling list of cards that can be enhanced. Init binds the card data, adds
/// a click handler and, if the card is enhancing, starts a countdown on the timer panel. Drag
/// events are passed to the enclosing ScrollRect, and isScrolling stops a click from loading a
/// scene during a drag. Once the timer panel goes inactive, Update shows the enhance text panel,
/// and the next click calls ChangeEnhanceStatus and removes the entry instead of opening the
/// enhance screen.
/// </summary>
public class EnhanceableCardInfo : MonoBehaviour,IDragHandler,IBeginDragHandler,IEndDragHandler
{
	public CardData cardData;
	public string cardDataID;
	public Text attackText;
	public Text defenseText;
	public Text enhancedText;
	public Image symbolImg;
	public GameObject timerPanel;
	public GameObject enhanceTextPanel;
	private CardEvolutionDisplay cardEvoDisplay;
	private ScrollRect scrollRect;
	private bool isScrolling;
	private Button cardButton;

	private bool runOnce = true;
	public CardMeta cardMeta = null;

	void Start()
	{
		// A scene object named "Script" with a CardEvolutionDisplay must exist, since both the
		// drag notice and LoadEnhanceScene use cardEvoDisplay.
		cardEvoDisplay = GameObject.Find("Script").GetComponent<CardEvolutionDisplay>();
	}

	// Update is called once per frame
	void Update ()
	{
		// Nothing here hides enhanceTextPanel again, so once it is shown it stays shown.
		if(timerPanel != null && !timerPanel.activeInHierarchy) {
			enhanceTextPanel.SetActive(true);
		}
	}
	
	/// <summary>
	/// Init the specified carddata
	/// </summary>
	/// <param name="cardData">Carddata.</param>
	/// <param name="needCardDetail">Whether to show the card's stats and image.</param>
	public void Init(CardData cardData,bool needCardDetail)
	{

		this.cardData = cardData;
		cardDataID = cardData.cardDataObjectId;
		// Each call to Init adds another Button with its own listener, so Init is meant to run
		// once per entry.
		this.cardButton = this.gameObject.AddComponent("Button") as Button;

		this.cardButton.onClick.AddListener(
			() => { this.LoadEnhanceScene(); }
		);

		if(cardData.isEnhancing)
		{
			int remainTime = EnhancementManager.GetRemainingTime(cardData,ServerData.Instance.my_player); 
			
			if(timerPanel != null)
			{
				StartCoroutine(EnhancementManager.EnhanceCountDown(remainTime,timerPanel.GetComponentInChildren<Text>(),this.cardData));
			}
			
		}
		if (needCardDetail) {
			CardMeta cardmeta = ServerData.Instance.cardsMetaList [cardData.cardMetaId];
			attackText.text = cardData.attack.ToString ();
			defenseText.text = cardData.defense.ToString ();
			// stage counts from 1, so a stage-1 card loads sprite index 0.
			cardmeta.loadImageToSprite (null, this.gameObject.GetComponent<Image> (), cardData.stage - 1);
			// Ability cards have no attack or defense, so their stat rows and symbol are hidden.
			if (cardmeta.type == Values.c_abilities) {
				attackText.gameObject.transform.parent.gameObject.SetActive (false);
				defenseText.gameObject.transform.parent.gameObject.SetActive (false);
				symbolImg.gameObject.SetActive (false);
			}
		}
	}

	public void OnBeginDrag(PointerEventData data) 
	{
		if(cardData!=null && cardData.isEnhancing)
		{
			// This only warns the player, and the list still scrolls.
			cardEvoDisplay.OpenNotification("you can't move an enhancing card");
		}
		// The search starts at the parent, so a ScrollRect on this object is skipped.
		scrollRect = this.transform.parent.GetComponentInParent(typeof(ScrollRect)) as ScrollRect;
		scrollRect.OnBeginDrag(data);
		isScrolling = true;
	}

	public void OnDrag(PointerEventData data)
	{
		scrollRect.OnDrag(data);
	}

	public void OnEndDrag(PointerEventData data)
	{
		scrollRect.OnEndDrag(data);
		isScrolling = false;
	}

	/// <summary>
	/// Loads the enhance scene.
	/// </summary>
	public void LoadEnhanceScene()
	{
		// Destroy takes effect at the end of the frame, so the panel is still active below and the
		// second branch is skipped.
		if (enhanceTextPanel != null && enhanceTextPanel.activeInHierarchy) {
			EnhancementManager.ChangeEnhanceStatus(cardData,ServerData.Instance.my_player);
			if(cardData.justEnhanced == true)
			{
				cardData.justEnhanced = false;
			}
			Destroy(gameObject);
			cardEvoDisplay.OpenNotification("card is ready to use");
		}
		if (enhanceTextPanel == null || !enhanceTextPanel.activeInHierarchy) 
		{
			if(!isScrolling)
			{
				// The card's id is stored under the PlayerPrefs key "CardDataID" before the
				// enhance screen loads.
				PlayerPrefs.SetString("CardDataID",cardData.cardDataObjectId);
				Util.loadScene(Values.scenes[Values.scn_enhanceScreen]);
			}
		}
	}
}
