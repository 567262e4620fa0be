/*
 * Drives the popup that restores a consumable card's uses: either a fixed amount paid in silver,
 * or a permanent refill paid in gold. Init must run first. It shows the popup, stores the card
 * data, finds the parent GetCard, sets the texts and the silver refill amount by card type, and
 * prices both options through DetermineRefillCost. Each refill method checks the player's balance,
 * charges it, logs analytics events, updates the card's count and the detail texts, saves the card
 * and closes the popup. When funds are short, it opens the store instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RefillPopUp : MonoBehaviour {

	public Text mainMessage;
	public Text silverCostText;
	public Text goldCostText;
	public Text silverUsageText;
	public Text goldUsageText;

	/// <summary>
	/// These are filled by Init and DetermineRefillCost and read by the two refill methods, so Init
	/// must be called before either refill.
	/// </summary>
	GetCard cardDetail;
	int silverCost;
	int goldCost;
	CardData cardData;
	int silverRefillAmount;
	bool isTutorial = false;

	/// <summary>
	/// Both stay at 1 for equipment, while potions use the potion modifiers. A card of any other
	/// type keeps whatever values were last set.
	/// </summary>
	private float goldModifier = 1f;
	private float silverModifier = 1f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	//refill ui
	public void Init(CardData cardData) {
		gameObject.SetActive (true);
		this.cardData = cardData;
		// The popup sits inside the card detail dialog, and that dialog's GetCard owns the texts
		// and buttons updated after a refill.
		cardDetail = gameObject.GetComponentInParent<GetCard>();
		if (cardData.cardMeta.type == Values.c_artifacts) {
			mainMessage.text = "Would you like to repair this equipment?";
			silverUsageText.text = Values.weaponRefillAmount + " Durability";
			silverRefillAmount = Values.weaponRefillAmount;
		} else if (cardData.cardMeta.type == Values.c_abilities) {
			mainMessage.text = "Would you like to refill this potion?";
			silverUsageText.text = Values.potionRefillAmount + " Usages";
			silverRefillAmount = Values.potionRefillAmount;
		}
		DetermineRefillCost ();
	}

	void DetermineRefillCost() {
		
		if (cardData.cardMeta.type == Values.c_artifacts) {
			goldModifier = 1f;
			silverModifier = 1f;
		} else if (cardData.cardMeta.type == Values.c_abilities) {
			goldModifier = Values.potionGoldRefillModifier;
			silverModifier = Values.potionSilverRefillModifier;
		}
		
		// Rarity 10, 20 and 30 select the common, uncommon and rare costs, while 40 and any other
		// value use the legend costs. The float product is truncated, so a base cost of 25 with a
		// modifier of 0.5 gives 12, not 13.
		switch (cardData.cardMeta.rarity) {
		case 10:
			silverCost = (int)((float)Values.commonSilverRefillCost * silverModifier);
			goldCost = (int)((float)Values.commonGoldRefillCost * goldModifier);
			goldCostText.text = goldCost.ToString();
			silverCostText.text = silverCost.ToString();
			break;
		case 20:
			silverCost = (int)((float)Values.uncomSilverRefillCost * silverModifier);
			goldCost = (int)((float)Values.uncomGoldRefillCost * goldModifier);
			goldCostText.text = goldCost.ToString();
			silverCostText.text = silverCost.ToString();
			break;
		case 30:
			silverCost = (int)((float)Values.rareSilverRefillCost * silverModifier);
			goldCost = (int)((float)Values.rareGoldRefillCost * goldModifier);
			goldCostText.text = goldCost.ToString();
			silverCostText.text = silverCost.ToString();
			break;
		case 40:
		default:
			silverCost = (int)((float)Values.legendSilverRefillCost * silverModifier);
			goldCost = (int)((float)Values.legendGoldRefillCost * goldModifier);
			goldCostText.text = goldCost.ToString();
			silverCostText.text = silverCost.ToString();
			break;
		}
	}
	//spend silver to refill
	public void SilverRefill() {
		if (GameObject.Find ("soundObj") != null) {
			GameObject.Find ("soundObj").GetComponent<GameSound> ().PlayButtonSound ();
		}
		PlayerData player = ServerData.Instance.my_player;
		
		TopBar_Canvas topbar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		// A balance exactly equal to the cost is enough.
		if (player.silver >= silverCost) {
			player.SubtractSilver(silverCost);
			Dictionary<string, object> silverSpentParams = new Dictionary<string, object>();
			silverSpentParams.Add("location", "Silver Refill");
			silverSpentParams.Add("amount", silverCost);
			Util.LogEvents(Values.al_silverSpent, silverSpentParams);

			if(topbar != null) topbar.ChangeSilver();
			// The refill amount is added to the existing count rather than replacing it.
			cardData.numConsumable += silverRefillAmount;

			if (cardData.cardMeta.type == Values.c_artifacts) {
				cardDetail.cardAbility.text = "Durability: <color=red>" + cardData.numConsumable + "</color>";
				cardDetail.StartCoroutine(cardDetail.HighlightEffect(cardDetail.cardAbility.transform.parent.GetComponent<Image>()));
			}
			else if (cardData.cardMeta.type == Values.c_abilities) {
				cardDetail.potionUsageText.text = "Remaining: <color=red>" + cardData.numConsumable + "</color>";
				cardDetail.StartCoroutine(cardDetail.HighlightEffect(cardDetail.potionUsageText.transform.parent.GetComponent<Image>()));
			}
 			
			cardData.saveToServerObject(null);
			cardDetail.CloseRefill();
			
			// Example: with a refill amount of 5, a card at 0 becomes 5 and matches, while a card
			// at 2 becomes 7 and skips this block.
			if (cardData.numConsumable == silverRefillAmount) {	// has already been refilled, else it's still 0
				// In the refill tutorial, justSetAvatar makes closing the detail dialog reload the
				// deck builder scene. These DeckBuilder flags record which tab matches the card's
				// type.
				if(DeckBuilder.isRefillTutorialOn) {
					OpenCardDetail.justSetAvatar = true;
					if (cardData.cardMeta.type == Values.c_artifacts) {
						DeckBuilder.goToArtifactsTab = true;
					} else if (cardData.cardMeta.type == Values.c_abilities) {
						DeckBuilder.goToAbilitiesTab = true;
					}
				} else if (Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder]) {
					// Alpha 1 undoes the dimming that makes OnDropHandler refuse the card, so the
					// card can be dropped into a deck again.
					DeckBuilder.currentOpenedCard.gameObject.GetComponent<CanvasGroup>().alpha = 1f; 
				}
			}

			if(DeckBuilder.isRefillTutorialOn)
			{
				MyCardTutorial myCardsTutorial = FindObjectOfType(typeof(MyCardTutorial)) as MyCardTutorial;
				if(myCardsTutorial != null && myCardsTutorial.enabled) myCardsTutorial.CloseTutorial();
			}
			Dictionary<string, object> refillParams = new Dictionary<string, object>();
			refillParams.Add("refillType", "silver");
			Util.LogEvents(Values.al_refill, refillParams);
		} else {
			if(topbar != null) 
			{
				// When silver is short, the store opens on its silver tab, but only if a top bar
				// exists in the scene.
				Values.currStoreTab = (int)Values.storeItemType.silver;	
				topbar.LoadStoreMessage(storePackType.silver, 1);
			}	
		}
	}
	//spend gold for permanent refill
	public void PermanentRefill() {
		if (GameObject.Find ("soundObj") != null) {
			GameObject.Find ("soundObj").GetComponent<GameSound> ().PlayButtonSound ();
		}
		PlayerData player = ServerData.Instance.my_player;
		TopBar_Canvas topbar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		if (player.gold >= goldCost) {
			player.SubtractGold(goldCost);
			Dictionary<string, object> goldSpentParams = new Dictionary<string, object>();
			goldSpentParams.Add("location", "permanent refill");
			goldSpentParams.Add("amount", goldCost);
			Util.LogEvents(Values.al_goldSpent, goldSpentParams);

			if(topbar != null) topbar.ChangeGold();
			// The old count is kept before it is overwritten, so the dimmed card is restored below
			// only if it had run out.
			int originalUsage = cardData.numConsumable;
			// A permanent refill is stored as a count of 1000 and shown as Permanent. The matching
			// refill button is hidden, so no further refill is offered.
			cardData.numConsumable = 1000;

			if (cardData.cardMeta.type == Values.c_artifacts) {
				cardDetail.cardAbility.text = "Durability: <color=red>Permanent</color>";
				cardDetail.refillButton.gameObject.SetActive(false);
				cardDetail.StartCoroutine(cardDetail.HighlightEffect(cardDetail.cardAbility.transform.parent.GetComponent<Image>()));
			}
			else if (cardData.cardMeta.type == Values.c_abilities) {
				cardDetail.potionUsageText.text = "Remaining: <color=red>Permanent</color>";
				cardDetail.potionRefillButton.gameObject.SetActive(false);
				cardDetail.StartCoroutine(cardDetail.HighlightEffect(cardDetail.potionUsageText.transform.parent.GetComponent<Image>()));
			}

			cardData.saveToServerObject(null);
			cardDetail.CloseRefill();
			// Unlike the silver path, any count at or below 0 qualifies here, and the tutorial
			// flags are not touched.
			if (originalUsage <= 0 && Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder]) {
				DeckBuilder.currentOpenedCard.gameObject.GetComponent<CanvasGroup>().alpha = 1f; 
			}

			Dictionary<string, object> refillParams = new Dictionary<string, object>();
			refillParams.Add("refillType", "gold");
			Util.LogEvents(Values.al_refill, refillParams);
		} else {
			if(topbar != null) 
			{
				Values.currStoreTab = (int)Values.storeItemType.gold;
				topbar.LoadStoreMessage(storePackType.gold, 1);
			}
		}
	}
}
