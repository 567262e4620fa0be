/*
 * Shows one card in an evolution screen. InitCard fills the stat texts, art, symbol and rarity
 * frame from CardData and CardMeta, and adds a Button whose click calls OpenDetail. Drag events
 * are passed to the enclosing ScrollRect so dragging a card scrolls its list, and isScrolling
 * makes OpenDetail ignore clicks during that drag. Update shows evolvedTextPanel whenever the hour
 * text's parent is hidden, and OpenDetail then completes the evolution and removes the card. Start
 * must have run so cardEvoDisplay is set before a drag begins.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Parse;
public class EvolvableCardInfo : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler{

	public CardData cardData; // cards stats
	public CardMeta cardMeta; // card specifications

	public Text attackText; // attack
	public Text defenseText; // health
	public Text stageText;

	Image cardImage; // card art
	Image symbolImg; // symbol

	Button cardButton; 

	public Text hourText; // number of hours left text
	public GameObject evolvedTextPanel; // the texts that says evolved


	OpenCardDetail cardDetail;
	CardEvolutionDisplay cardEvoDisplay;

	private UnityEngine.UI.ScrollRect scrollRect;
	private bool isScrolling;

	public Image glowImg; //glow frame

	// Use this for initialization
	void Start () {
		cardDetail = GameObject.Find("Script").GetComponent<OpenCardDetail>();
		cardEvoDisplay = GameObject.Find ("Script").GetComponent<CardEvolutionDisplay> ();
		
	}

	/// <summary>
	/// Runs every frame and only when hourText is assigned. A hidden hour-text parent is what marks
	/// the card as evolved.
	/// </summary>
	void Update(){
		if (hourText != null) {
			if(hourText.transform.parent.gameObject.activeInHierarchy == false){
				evolvedTextPanel.SetActive(true);
			}
			else{ evolvedTextPanel.SetActive(false); }
		}
	}

	// create the card based on database data
	public void InitCard(CardData cardData, CardMeta cardMeta){
		this.cardData = cardData;
		this.cardMeta = cardMeta;

		//Find text and image components
		attackText = transform.Find ("attack").GetComponentInChildren<Text> ();
		defenseText = transform.Find ("health").GetComponentInChildren<Text> ();

		cardImage = GetComponent<Image>();
		symbolImg = gameObject.transform.Find ("symbol").GetComponent<Image> ();
		// The Button is created at runtime, and its click listener is attached at the end of this
		// method.
		cardButton = gameObject.AddComponent ("Button") as Button;
		
		//Find Rarity Image
		Transform rarityImage = gameObject.transform.Find("Glow Panel");
		if(rarityImage) cardData.cardMeta.ChangeFrameRarity(rarityImage.gameObject.GetComponent<Image>());			
		
		//Set the text fields to database values
		if (attackText != null) { 
			attackText.text = this.cardData.attack.ToString();
			// A stat of zero hides its whole parent group, not just the number.
			if(this.cardData.attack == 0){
				attackText.transform.parent.gameObject.SetActive(false);
			}
		}				
		if (defenseText != null) { 
			defenseText.text = this.cardData.defense.ToString();
			if(this.cardData.defense == 0){
				defenseText.transform.parent.gameObject.SetActive(false);
			}
		}

		// Both stat offsets start from the attack group's original position (statPos). Attack
		// moves to x+20, y+25. Defense moves to x+30, y-200 and is stretched to 1.75 by 1.3. The
		// symbol always moves 15 left and 30 up.
		if (cardMeta.type == Values.c_artifacts) {
			RectTransform attackRect = attackText.transform.parent.gameObject.GetComponent<RectTransform>();
			RectTransform defenseRect = defenseText.transform.parent.gameObject.GetComponent<RectTransform>();
			RectTransform symbolRect = symbolImg.gameObject.GetComponent<RectTransform>();
			Vector3 statPos = attackRect.localPosition;
			Vector3 symbolPos = symbolRect.localPosition;
			if(this.cardData.attack != 0){
				Vector3 attackPos = statPos;
				attackPos.y += 25f;
				attackPos.x += 20f;
				attackRect.localPosition = attackPos;
			}
			if(this.cardData.defense != 0){
				Vector3 defensePos = statPos;
				defensePos.y -= 200f;
				defensePos.x += 30f;
				defenseRect.localPosition = defensePos;
				defenseRect.localScale = new Vector3(1.75f, 1.3f, defenseRect.localScale.z);
			}
			symbolPos.y += 30f;
			symbolPos.x -= 15f;
			symbolRect.localPosition = symbolPos;
		}

		if (cardMeta.type == Values.c_abilities) {
			attackText.transform.parent.gameObject.SetActive(false);
			defenseText.transform.parent.gameObject.SetActive(false);
		}

		// Stage is 1-based, so stage 1 loads sprite index 0.
		this.cardMeta.loadImageToSprite(null,cardImage,cardData.stage-1);

		if (cardMeta.type != Values.c_abilities) {
			int len = 0;

			//match3 symbol type(string based) change to use the 'symbolType', 'int' based for a site
			len = cardMeta.symbolType-1;
			if (len >= Values.symbolNames.Length) {
				len = Values.symbolNames.Length - 1;
			}
			if (len<0)
				len = 0;
			symbolImg.sprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames[len]);

		} else {
			// abilityType indexes abilitiesSymbols directly, with 0 as the first entry, unlike
			// symbolType above.
			symbolImg.sprite = Resources.Load<Sprite>("Sprites/Abilities/" + Values.abilitiesSymbols[cardMeta.abilityType]);
		}

		cardButton.onClick.AddListener (() => {
			
			OpenDetail();
			
		});
	}

	public void OnPointerUp (PointerEventData data)
	{ 
		
	}
		//-----------------------------------------Interface Methods
	public void OnBeginDrag (PointerEventData data)
	{
		 
		// This only warns. The drag below still goes ahead and scrolls the list.
		if (cardData != null && cardData.isEvolving == true && transform.parent.name != "Evolving Deck Panel") {
						cardEvoDisplay.OpenNotification ("you can't move an evolving card");
				}
		// The nearest ScrollRect above the parent is kept until OnEndDrag. OnDrag and OnEndDrag
		// depend on it having been set here.
		scrollRect = transform.parent.GetComponentInParent<UnityEngine.UI.ScrollRect>();
		scrollRect.OnBeginDrag(data);
		isScrolling = true; 
		
	}
	
	public void OnDrag (PointerEventData data)
	{
		scrollRect.OnDrag(data);
	
	}

	public void OnEndDrag (PointerEventData data)
	{

		scrollRect.OnEndDrag(data);
		scrollRect = null;
		// isScrolling stays true from OnBeginDrag until this line, and during that time OpenDetail
		// skips opening the evolve screen.
		isScrolling = false; 		
	}

	public void OpenDetail()
	{
		// The visible evolved label means evolution has finished. The card's status is changed for
		// the local player, and the card is removed from the list.
		if (evolvedTextPanel != null && evolvedTextPanel.activeInHierarchy == true) {
			EvolutionManager.ChangeEvolveStatus(cardData,ServerData.Instance.my_player);
			if(cardData.justEvolved == true){
				cardData.justEvolved = false;
			}
			// Destroy takes effect after this frame's update, so the notification below still
			// runs.
			Destroy (this.gameObject);
			if(cardEvoDisplay != null){									
				cardEvoDisplay.OpenNotification("Card is ready to use");
			}
		}
		
		else if(!isScrolling){
			if (GameObject.Find ("soundObj") != null) {
				GameObject.Find("soundObj").GetComponent<GameSound> ().PlayButtonSound ();
			}
			// The next scene reads the selected card's id from this PlayerPrefs key.
			PlayerPrefs.SetString ("CardDataID", cardData.cardDataObjectId);
			Util.loadScene (Values.scenes [Values.scn_evolveScreen]);
					
		}
	}

}
