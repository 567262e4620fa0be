/*
 * Shows the detail panel for one card and drives the actions a player can take on it: evolve,
 * enhance, set as avatar, sell, lock against stealing, refill and share. Start reads the card IDs
 * from OpenCardDetail's static fields and fills the panel through GrabCardInfo. GrabCardInfo takes
 * the card's stats from the player's owned instance when one exists, and from the card's meta
 * record otherwise. It then turns buttons on or off in layers, where later tutorial and scene
 * checks override earlier choices. The button handlers change the shared ServerData player, save
 * it, and either close the panel through OpenCardDetail or open a confirmation panel as a child of
 * this object.
 */
using UnityEngine;
using System.Collections;
using Parse;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class GetCard : MonoBehaviour {
	/// <summary>
	/// CardLayout uses this width-to-height ratio and baseHeight as the reference point, where the
	/// card image is exactly baseHeight tall.
	/// </summary>
	float baseScreenRatio = 1.33f;
	float baseHeight = 500.0f;
	float baseScaleY = 1.4f;
	/// <summary>
	/// The card's meta record, shared through ServerData.cardsMetaList, always supplies name,
	/// rarity, type and description.
	/// </summary>
	private bool complete;
	public Image charImage;

	public string cardMetaObjectID;
	public string cardDataObjectID;
	
	/// <summary>
	/// The Parse record behind the owned card instance, or null when the player doesn't own it.
	/// UpdateLock writes the lock expiry to it and saves it.
	/// </summary>
	public ParseObject cardDataPO;

	public Text cardName;
	public Text cardAttack;
	public Text cardDefense;
	public Text cardStage;
	public Text cardLevel;
	public Text cardRarity;
	public Text cardType;
	public Text cardAbility;
	public Text cardDescription;

	public Text cardBriefDesc;

	public Image cardFamily;
	
	public Image fullCharImage;
	
	public Button fullImageButton;
	public Button evolveScreenButton;

	public Button evolveNowButton;
	public Button setAvatarButton;

	public Button enhanceScreenButton;
	public Button buyScreenButton;

	/// <summary>
	/// Set by GrabCardInfo: true when the card ID matched an instance in the player's collection or
	/// deck.
	/// </summary>
	public bool ownedByPlayer;

	public CanvasGroup buyButton;
	public CanvasGroup sellButton;

	public CanvasGroup evolveButton;

	public Text timerText;
	public Text goldCostText;
	public LayoutElement cardImageLE;

	private ScreenOrientation orgOrientation;

	/// <summary>
	/// Only set for owned cards. When true, evolve, enhance, set-avatar and sell are refused with a
	/// message.
	/// </summary>
	private bool isOnMission;

	private CardEvolutionDisplay cardEvoDisplay;

	private OpenCardDetail openCardDetail;


	public CardMeta cardMetaInfo;
	public CardData cardDataInfo;

	public Text stealStatusText;
	public Text protectedText;
	public Text locksAmount;
	public Image statImage;

	public Image artifactSymbolImage;
	public Text artifactStatText;

	public Sprite heartSprite;
	public Sprite shieldSprite;

	public Text refillGoldCostText;
	public Text refillSilverCostText;

	public Button lockButton;
	public Button refillButton;
	public Button closeButton;

	public Button silverRefillButton;
	public Button permanentRefillButton;
	public Button cancelButton;
	public Button helpButton;

	public GameObject refillPopUp;

	public GameObject[] helpPanels;

	public GameObject tutorialArrow;

	public Button twitterButton;

	public GameObject fullCharBG;

	public List<GameObject> enhanceLocks;
	public List<GameObject> evolveLocks;

	public Text potionUsageText;
	public Button potionRefillButton;

	public CardMover cardMover;
	public CardInfo cardInfo;

	/// <summary>
	/// Starts at the per-stage maximum; for owned cards GrabCardInfo replaces it with
	/// Util.GetMaxCardLevel of the instance's stage. Enhance is hidden once the card's level
	/// reaches it.
	/// </summary>
	private int maxLevel = Values.maxLevelPerStage;

	private Canvas canvas;

	private bool openHelp;

	/// <summary>
	/// Seconds left on the card's steal protection, written only by IsStealable when the lock is
	/// still in the future. It keeps its old value otherwise.
	/// </summary>
	private int lockedTimer;

	private int silverRefillCost;
	
	private int goldRefillCost;

	private GameSound sounds;

	private ServerData srvr;

	private static Action<Task> tp;

	/// <summary>
	/// OpenCardDetail's static IDs must already be set before this runs. The sound object is
	/// optional, and every sound call checks for it first.
	/// </summary>
	void Start () {
		srvr = ServerData.Instance;
		
		GameObject soundObj = GameObject.Find ("soundObj");
		if (soundObj != null) {
			sounds = soundObj.GetComponent<GameSound> ();
		}

		canvas = GetComponent<Canvas>();

		cardMetaObjectID = OpenCardDetail.cardMetaObjectID;
		cardDataObjectID = OpenCardDetail.cardDataObjectID;
		
		GrabCardInfo(cardMetaObjectID, cardDataObjectID);
		openCardDetail = FindObjectOfType(typeof(OpenCardDetail)) as OpenCardDetail;
		orgOrientation = Screen.orientation;
		
		CardLayout();
		
		// During any tutorial the panel renders through the main camera so tutorial overlays can
		// sit in front of it. Outside tutorials it is a plain screen overlay.
		if (DeckBuilder.isRefillTutorialOn ||
				DeckBuilder.isTutorialModeOn ||
				!ServerData.Instance.my_player.questTutDone ||
				CardCollectionsManager.lockTut)
		{
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = Camera.main;
			
			// The checks below run in order, and each can override the one before. An unfinished
			// quest tutorial switches back to overlay in the listed scenes. In the deck builder,
			// the refill tutorial switches to the camera again.
			if (!ServerData.Instance.my_player.questTutDone)
			{
				if (Application.loadedLevelName == Values.scenes[Values.scn_cardCollection] ||
					Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ||
					Application.loadedLevelName == Values.scenes[Values.scn_battle] ||
					Application.loadedLevelName == Values.scenes[Values.scn_wheelOfFortune] ||
					Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder] ||
					Application.loadedLevelName == Values.scenes[Values.scn_tournament])
				
				{
					canvas.renderMode = RenderMode.ScreenSpaceOverlay;
				}
				
			}
			
			if (DeckBuilder.isRefillTutorialOn && 
				!ServerData.Instance.my_player.questTutDone &&
				Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder])
			{
				canvas.renderMode = RenderMode.ScreenSpaceCamera;
			}
			
			
			// In the match-3 scene during the quest tutorial, the panel goes into the
			// BattleMessages sorting layer with order -1, so other canvases in that layer draw
			// above it.
			if (!ServerData.Instance.my_player.questTutDone &&
				Application.loadedLevelName == Values.scenes[Values.scn_match3])
			{
				canvas.sortingLayerName = "BattleMessages";
				canvas.sortingOrder = -1;
			}
		}
		else
		{
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}
	}

	/// <summary>
	/// Pressing Space runs the fade-in/fade-out highlight on the ability panel's background image.
	/// </summary>
	void Update() {
		if(Input.GetKeyDown(KeyCode.Space)) {
			StartCoroutine(HighlightEffect(cardAbility.transform.parent.GetComponent<Image>()));
		}
	}

	/// <summary>
	/// The image height shrinks by 11 units for every 0.1 that the aspect ratio exceeds 1.33, and
	/// the width is always 3/4 of the height. For example, a ratio of 1.78 gives 500 - 0.45/0.1*11
	/// = 450.5 tall and about 337.9 wide. A ratio below 1.33 makes the image taller than 500.
	/// </summary>
	void CardLayout() {
		float screenRatio = (float)Screen.width / (float)Screen.height;

		float imageHeight = baseHeight - (screenRatio - baseScreenRatio) / 0.1f * 11f;
		float imageWidth = 0.75f * imageHeight;

		float areaHeight = screenRatio * 0.102f / 0.1f * 0.75f;
		
		cardImageLE.minHeight = imageHeight;
		cardImageLE.minWidth = imageWidth;
		cardImageLE.preferredHeight = imageHeight;
		cardImageLE.preferredWidth = imageWidth;
	}

	/// <summary>
	/// An empty cardDataID means the card is shown as unowned. The player's loose collection is
	/// searched first, then the deck.
	/// </summary>
	void GrabCardInfo(string cardObjectID, string cardDataID) {
		if (Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar]) {
			tutorialArrow.SetActive(true);
		}
		srvr.cardsMetaList.TryGetValue(cardObjectID, out cardMetaInfo);

		if (cardDataID != string.Empty) {
			ServerData.Instance.my_player.myCards.Cards.TryGetValue(cardDataID, out cardDataInfo);
			if (cardDataInfo == null) {
				ServerData.Instance.my_player.myDeck.Cards.TryGetValue(cardDataID, out cardDataInfo);
			}
		}
		else {
			cardDataInfo = null;
		}

		bool voiceAvail =	srvr.playVoice(cardMetaInfo, sounds);
		if(!voiceAvail && sounds != null) {
			sounds.PlayCardDetailSound();
		}

		Debug.Log ("CARD TYPE: " + cardMetaInfo.type + " IS STEALABLE: " + cardMetaInfo.isStealable + " IS CONSUMABLE: "
		+ cardMetaInfo.isConsumable);

		// These locals hold the values shown in the stat texts. An owned instance supplies its own
		// attack, defense, stage and level. Otherwise the meta values are shown at stage 1, level
		// 1.
		int attack;
		int defense;
		int stage;
		int level;
		int rarity;
		int type;

		if (cardDataInfo != null) {
			attack = cardDataInfo.attack;
			defense = cardDataInfo.defense;
			stage = cardDataInfo.stage;
			level = cardDataInfo.level;
			rarity = cardMetaInfo.rarity;
			type = cardMetaInfo.type;

			cardDataPO = cardDataInfo.cardInstanceRecord;
			ownedByPlayer = true;
			maxLevel = Util.GetMaxCardLevel(stage);

			if (twitterButton != null) {
				twitterButton.gameObject.SetActive(true);
			}
			if (buyScreenButton != null) {
				buyScreenButton.gameObject.SetActive(false);
			}
			
			isOnMission = cardDataInfo.IsOnMission();
		}
		else {
			attack = cardMetaInfo.attack;
			defense = cardMetaInfo.defense;
			stage = 1;
			level = 1;
			rarity = cardMetaInfo.rarity;
			type = cardMetaInfo.type;

			cardDataPO = null;
			ownedByPlayer = false;
			if (twitterButton != null) {
				twitterButton.gameObject.SetActive(false);
			}
			if (buyScreenButton != null) {
				buyScreenButton.gameObject.SetActive(true);
			}
		}

		// Evolve and enhance stay visible below their unlock levels but show a message instead of
		// loading the screen. The lock icons mark that state. Listeners are only added here, and
		// GrabCardInfo runs once from Start.
		if (cardDataInfo != null) {
			evolveScreenButton.gameObject.SetActive(true);
			setAvatarButton.interactable = true;
			
			if(ServerData.Instance.my_player.level < Values.levelUnlockEvolve) {
				foreach (GameObject item in evolveLocks) {
					item.SetActive(true);
				}
				string evolveMessage = "You need to be level " + Values.levelUnlockEvolve + " to unlock Evolve";				
				evolveScreenButton.onClick.AddListener(() => OpenMessageWindow(evolveMessage));
			}
			else {
				foreach (GameObject item in evolveLocks) {
					item.SetActive(false);
				}
				
				evolveScreenButton.onClick.AddListener(() => LoadEvolveScreen());
			}
			
			if(ServerData.Instance.my_player.level < Values.levelUnlockEnhance) {
				foreach (GameObject item in enhanceLocks) {
					item.SetActive(true);
				}
				string enhanceMessage = "You need to be level " + Values.levelUnlockEnhance + " to unlock Enhance";
				enhanceScreenButton.onClick.AddListener(() => OpenMessageWindow(enhanceMessage));		
			}
			else {
				foreach (GameObject item in enhanceLocks) {
					item.SetActive(false);
				}
				
				enhanceScreenButton.onClick.AddListener(() => LoadEnhanceScreen());
			}
			
			// The current avatar can't be set again, and a card already at maxLevel can't be
			// enhanced.
			if (cardDataInfo.cardDataObjectId == ServerData.Instance.my_player.avatarCardID) {
				setAvatarButton.interactable = false;
			}
			
			if (cardDataInfo.level >= maxLevel) {
				enhanceScreenButton.interactable = false;
			}
			
			setAvatarButton.onClick.AddListener(() => SetAvatarButton());
			sellButton.gameObject.GetComponent<Button>().onClick.AddListener(() => ShowSellConfirmation());
		}
		else {
			setAvatarButton.interactable = false;
			evolveScreenButton.gameObject.SetActive(false);
			enhanceScreenButton.gameObject.SetActive(false);
		}

		string cardDesc = string.Empty;

		cardName.text = "Card Name: <color=red>" + cardMetaInfo.name + "</color>";
		cardBriefDesc.text = cardMetaInfo.quote;

		cardAttack.text = "Attack: <color=red>" + attack.ToString() + "</color>";
		cardDefense.text = "Health: <color=red>" + defense.ToString() + "</color>";
		cardStage.text = "Stage: <color=red>" + stage.ToString() + "</color>";
		cardLevel.text = "Level: <color=red>" + level.ToString() + "</color>";

		string rarityString = "";
		// Rarity codes 10, 20, 30 and 40 map to labelled colours. Any other value is shown as
		// Common.
		switch (rarity) {
		case 10:
			rarityString = "<color=black>Common</color>";
			break;
		case 20:
			rarityString = "<color=blue>Uncommon</color>";
			break;
		case 30:
			rarityString = "<color=purple>Rare</color>";
			break;
		case 40:
			rarityString = "<color=yellow>Legendary</color>";
			break;
		default:
			rarityString = "<color=black>Common</color>";
			break;
		}

		// symbolType is 1-based. The index is clamped into the symbolNames range, so symbolType 0
		// gives index -1, which becomes 0, and a value past the end uses the last name.
		if(type != Values.c_abilities) {
			int index = 0;
			index = cardMetaInfo.symbolType - 1;
			if (index >= Values.symbolNames.Length) {
				index = Values.symbolNames.Length - 1;
			}
			if(index < 0) {
				index = 0;
			}
			
			cardFamily.sprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames[index]);
		}
		else {
			cardFamily.gameObject.SetActive(false);
		}
			
		string cardTypeString = "";
		// Character, and any type not listed, is labelled "Character". Potion and equipment cards
		// also change which buttons and panels are active.
		switch (type) {
		case Values.c_character:
		default:
			cardTypeString = "Character";
			break;
		case Values.c_abilities:
			cardTypeString = "Potion";
			cardAbility.gameObject.transform.parent.gameObject.SetActive(true);
			setAvatarButton.interactable = false;
			enhanceScreenButton.gameObject.SetActive(false);

			// Only ability types 1 to totalAbilities - 1 map to a name, through
			// abilityNames[abilityIndex - 1]. Zero, negative values and totalAbilities itself show
			// "Unknown".
			int abilityIndex = cardMetaInfo.abilityType;
			string abilityString = string.Empty;
			if (abilityIndex > 0 && abilityIndex < Values.totalAbilities) {
				abilityString = Values.abilityNames[abilityIndex - 1];
			}
			else {
				abilityString = "Unknown";
			}
			
			refillButton.gameObject.SetActive (false);

			cardAbility.text = "Ability: <color=red>" + abilityString + "</color>";
			
			// Remaining uses are shown only for owned consumable potions. A count of 1000 or more
			// is displayed as Permanent and hides the refill button.
			if(cardMetaInfo.isConsumable) {
				if (cardDataInfo != null) {
					potionUsageText.gameObject.transform.parent.gameObject.SetActive(true);
					int uses = 0;
					if (cardDataInfo != null) {
						uses = cardDataInfo.numConsumable;
					}
					else {
						uses = cardMetaInfo.numConsumable;
					}
					
					if (uses < 1000) {
						potionUsageText.text = "Remaining: <color=red>" + uses + "</color>";
						potionRefillButton.gameObject.SetActive(true);
					}
					else {
						potionUsageText.text = "Remaining: <color=red> Permanent </color>";
						potionRefillButton.gameObject.SetActive(false);
					}			
				}
				else {
					potionUsageText.gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
			else {
				potionUsageText.gameObject.transform.parent.gameObject.SetActive(false);
			}
			
			if(Values.abilityDesc.ContainsKey(abilityIndex)) {
				cardDesc = "**" + Values.abilityDesc[abilityIndex] + "**";
			}
			
			// A stealable owned potion gets an active lock button wired to UpdateLock. A protected
			// one shows the time left and a disabled "Locked" button.
			if(cardDataInfo != null) {
				bool isStealable = IsStealable(cardDataInfo);
				
				if (isStealable) {
					stealStatusText.gameObject.SetActive(true);
					stealStatusText.text = "Stealable";
					
					lockButton.gameObject.SetActive(true);
					locksAmount.gameObject.SetActive(true);
					locksAmount.text = "<color=blue>You have </color>" + ServerData.Instance.my_player.locks + "<color=blue> lock(s)</color>";
					lockButton.onClick.AddListener(() => UpdateLock());
					
				}
				else {
					stealStatusText.gameObject.SetActive(true);
					protectedText.gameObject.SetActive(true);
					
					// lockedTimer was just filled by IsStealable. For example, 216000 seconds left
					// gives 2 days. Anything under one day, such as 10800 seconds, gives 0 days
					// and runs a live countdown in the text instead.
					if(lockedTimer > 0) {
						int daysLeft = lockedTimer / (24 * 60 * 60);
						
						if (daysLeft > 0) {
							stealStatusText.text = daysLeft + " days";
						}
						else {
							StartCoroutine(EvolutionManager.PureCountDown(lockedTimer, stealStatusText));
						}
					}
					
					lockButton.gameObject.SetActive(true);
					lockButton.interactable = false;
					lockButton.GetComponentInChildren<Text>().text = "Locked";
				}
				
			}
			break;
		case Values.c_artifacts:
			cardTypeString = "Equipment";
			setAvatarButton.interactable = false;
			
			// Equipment durability follows the same rule as potion uses: it is shown only when
			// owned, and 1000 or more means Permanent with no refill button.
			if (cardMetaInfo.isConsumable) {
				if (cardDataInfo != null) {
					cardAbility.gameObject.transform.parent.gameObject.SetActive(true);
					int uses = 0;
					if (cardDataInfo != null) {
						uses = cardDataInfo.numConsumable;
					}
					else {
						uses = cardMetaInfo.numConsumable;
					}
					
					if (uses < 1000) {
						cardAbility.text = "Durability: <color=red>" + uses + "</color>";
						refillButton.gameObject.SetActive(true);
					}
					else {
						cardAbility.text = "Durability: <color=red>Permanent</color>";
						refillButton.gameObject.SetActive(false);
					}
				}
				else {
					cardAbility.gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
			else {
				cardAbility.gameObject.transform.parent.gameObject.SetActive(false);
			}
			
			enhanceScreenButton.gameObject.SetActive (false);
			
			statImage.gameObject.transform.parent.gameObject.SetActive(true);
			
			// Equipment reuses the symbol sprite loaded above and hides the family icon. The stat
			// panel shows a shield for attack-only items and a heart for health-only items. If
			// both or neither stat is set, the stat image keeps its default and no extra
			// description is added.
			artifactSymbolImage.sprite = cardFamily.sprite;
			
			if(cardDataInfo != null) {
				if(cardDataInfo.attack != 0 && cardDataInfo.defense == 0) {
					statImage.sprite = shieldSprite;
					artifactStatText.text = cardDataInfo.attack.ToString();
					artifactStatText.color = Color.black;
					cardDesc = "**increases attack of any of your cards by "+ cardDataInfo.attack +"**";
				}
				else if(cardDataInfo.defense != 0 && cardDataInfo.attack == 0) {
					statImage.sprite = heartSprite;
					artifactStatText.text = cardDataInfo.defense.ToString();
					artifactStatText.color = Color.white;
					cardDesc = "**increases health of any of your cards by "+ cardDataInfo.defense +"**";
				}
			}
			else {
				if(cardMetaInfo.attack != 0 && cardMetaInfo.defense == 0) {
					statImage.sprite = shieldSprite;
					artifactStatText.text = cardMetaInfo.attack.ToString();
					artifactStatText.color = Color.black;
					cardDesc = "**increases attack of any of your cards by "+ cardMetaInfo.attack +"**";
				}
				else if(cardMetaInfo.defense != 0 && cardMetaInfo.attack == 0) {
					statImage.sprite = heartSprite;
					artifactStatText.text = cardMetaInfo.defense.ToString();
					artifactStatText.color = Color.white;
					cardDesc = "**increases health of any of your cards by "+ cardMetaInfo.defense +"**";
				}
			}
			
			cardFamily.gameObject.SetActive(false);
			break;
		case Values.c_charCreature:
			cardTypeString = "Creature";
			break;
		case Values.c_charMinions:
			cardTypeString = "Wesen";
			break;
		}

		cardType.text = "Type: " + cardTypeString;

		cardRarity.text = "Rarity: " + rarityString;

		// Any generated line, such as an ability or equipment bonus, is placed above the meta
		// description. The scroll view is then moved to its top.
		if (cardDesc == string.Empty) {
			cardDescription.text = cardMetaInfo.desc;
		}
		else {
			cardDescription.text = cardDesc + "\n" + cardMetaInfo.desc;
		}
		
		cardDescription.transform.parent.transform.parent.GetComponent<ScrollRect>().normalizedPosition = new Vector2(1, 1);

		// The image shown is the one for the instance's current stage, using a 0-based index
		// clamped at 0. Unowned cards always show stage 0.
		int tempStage = 0;
		if (cardDataInfo != null) {
			tempStage = cardDataInfo.stage-1;
		}
		else {
			tempStage = 0;
		}
		
		if (tempStage < 0)
			tempStage = 0;

		cardMetaInfo.loadImageToSprite (null, charImage, tempStage);

		// An evolving card shows a countdown to the end of its evolution, and the evolve button is
		// hidden while it runs.
		if(cardDataInfo != null) {
			if(cardDataInfo.isEvolving) {
				timerText.transform.parent.gameObject.SetActive(true);
				StartCoroutine(EvolutionManager.CountDown(EvolutionManager.GetRemainingTime(cardDataInfo, ServerData.Instance.my_player), timerText, cardDataInfo,
				                                          ServerData.Instance.my_player));
				evolveScreenButton.gameObject.SetActive(false);
			}
		}

		fullCharImage.gameObject.SetActive(false);

		// These visibility rules run after the type-specific ones and override them. Unowned cards
		// can't be refilled or sold. Max-level and max-stage cards lose enhance and evolve.
		if (ownedByPlayer) {
			buyScreenButton.gameObject.SetActive(false);
		}
		else {
			refillButton.gameObject.SetActive(false);
			sellButton.gameObject.GetComponent<Button>().interactable = false;
		}
		
		if (cardDataInfo != null && cardDataInfo.level >= maxLevel) {
			enhanceScreenButton.gameObject.SetActive(false);
		}
		
		if (cardDataInfo != null && cardDataInfo.stage >= Values.maxStage) {
			evolveScreenButton.gameObject.SetActive(false);
		}
		
		// The three tutorial blocks below each disable every action except the one the tutorial
		// teaches: none here, refill for the refill tutorial, lock for the lock tutorial. The last
		// two also disable close, so the player can't leave early.
		if (DeckBuilder.isTutorialModeOn || 
			(!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3])) {
			enhanceScreenButton.interactable = false;
			evolveScreenButton.interactable = false;
			setAvatarButton.interactable = false;
			buyScreenButton.gameObject.SetActive(false);
			twitterButton.interactable = false;
			sellButton.gameObject.GetComponent<Button>().interactable = false;
			refillButton.interactable = false;
			lockButton.interactable = false;
			fullImageButton.enabled = false;
		}

		if(DeckBuilder.isRefillTutorialOn) {
			enhanceScreenButton.interactable = false;
			evolveScreenButton.interactable = false;
			setAvatarButton.interactable = false;
			buyScreenButton.gameObject.SetActive(false);
			twitterButton.interactable = false;
			sellButton.gameObject.GetComponent<Button>().interactable = false;
			refillButton.interactable = true;
			closeButton.interactable = false;
			lockButton.interactable = false;
			fullImageButton.enabled = false;
		}

		if(CardCollectionsManager.lockTut) {
			enhanceScreenButton.interactable = false;
			evolveScreenButton.interactable = false;
			setAvatarButton.interactable = false;
			buyScreenButton.gameObject.SetActive(false);
			twitterButton.interactable = false;
			sellButton.gameObject.GetComponent<Button>().interactable = false;
			refillButton.interactable = false;
			lockButton.interactable = true;
			fullImageButton.enabled = false;
			closeButton.interactable = false;
		}
		
		// The store and avatar-choice scenes show the card for viewing only, so every action
		// button is hidden there.
		if (Application.loadedLevelName == Values.scenes[Values.scn_storeScreen] ||
			Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar]) {
			buyScreenButton.gameObject.SetActive(false);
			refillButton.gameObject.SetActive(false);
			sellButton.gameObject.SetActive(false);
			setAvatarButton.gameObject.SetActive(false);
			enhanceScreenButton.gameObject.SetActive(false);
			evolveScreenButton.gameObject.SetActive(false);
			if (Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar]) {
				helpButton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The full-size image closes itself through the listener added here, which calls
	/// CloseFullImage when the image is clicked.
	/// </summary>
	public void OpenFullImage() {
		if (sounds) {
			sounds.PlayCardDetailSound();
		}

		fullCharBG.SetActive (true);

		fullCharImage.gameObject.SetActive(true);
		Vector3 pos = fullCharImage.GetComponent<RectTransform>().anchoredPosition;
		
		fullCharImage.gameObject.GetComponent<Button>().onClick.AddListener(() => CloseFullImage());
	}

	public void CloseFullImage() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		fullCharBG.SetActive (false);

		fullCharImage.gameObject.SetActive (false);
	}

	/// <summary>
	/// The instance ID is stored under the "CardDataID" PlayerPrefs key before the evolve scene
	/// loads. A card on a mission gets a dismissable message instead.
	/// </summary>
	public void LoadEvolveScreen() {
		if (!isOnMission) {
			PlayerPrefs.SetString("CardDataID", cardDataObjectID);
			
			Util.loadScene(Values.scenes[Values.scn_evolveScreen]);			
		}
		else {
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(this.gameObject.transform, false);
			ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
			confirm.Init("This card is on a mission. You cannot evolve it right now", () => DestroyPanel(confPanel),string.Empty, 0, string.Empty);
			
		}
	}

	/// <summary>
	/// Same flow as LoadEvolveScreen, but loads the enhance scene.
	/// </summary>
	public void LoadEnhanceScreen() {
		if (!isOnMission) {
			PlayerPrefs.SetString("CardDataID", cardDataObjectID);
			
			Util.loadScene(Values.scenes[Values.scn_enhanceScreen]);			
		}
		else {
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(this.gameObject.transform, false);
			ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
			confirm.Init("This card is on a mission. You cannot enhance it right now", () => DestroyPanel(confPanel),string.Empty, 0, string.Empty);			
		}
	}

	/// <summary>
	/// The evolve-now price is read back from the gold cost label, so that text must be a plain
	/// integer or int.Parse throws. If the player lacks the gold, nothing is shown.
	/// </summary>
	public void ShowConfirmation() {
		int evolveCost = int.Parse(goldCostText.text);
		PlayerData player = ServerData.Instance.my_player;
		
		if(player.gold >= evolveCost)
		{
			GameObject yesNoPanel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/YesNoButton")) as GameObject;
			yesNoPanel.transform.SetParent(GameObject.Find("CardDetailCanvas").transform, false);
			
			YesNoButton yesNoScript = yesNoPanel.GetComponent<YesNoButton>();
			yesNoScript.CreateButton("Do you want to spend " + evolveCost + " gold to evolve this card now?", () => EvolveNowButton());
			yesNoScript.YesButton.onClick.AddListener(() => EvolveNowButton());
			yesNoScript.YesButton.onClick.AddListener(() => EvolutionManager.DestroyYesNoPanel(yesNoPanel));
		}
	}
	
	/// <summary>
	/// The gold check is repeated because this can also be called directly. On success it deducts
	/// and saves the gold, completes the evolution with a zero countdown, hides the matching card's
	/// timer in the evolve list when cardEvoDisplay is set, and closes the panel.
	/// </summary>
	public void EvolveNowButton() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		int evolveCost = int.Parse(goldCostText.text);
		PlayerData player = ServerData.Instance.my_player;
		if(player.gold >= evolveCost)
		{
			player.gold = player.gold - evolveCost;
			player.savePlayer();
			
			StartCoroutine(EvolutionManager.CountDown(0, timerText, cardDataInfo, ServerData.Instance.my_player));
			
			EvolutionManager.ChangeEvolveStatus(cardDataInfo, ServerData.Instance.my_player);
			
			cardDataInfo.justEvolved = true;
			if (cardEvoDisplay != null) {
				for(int i = 0; i < cardEvoDisplay.evolveDeckPanel.transform.childCount; i++) {
					EvolvableCardInfo evoCard = cardEvoDisplay.evolveDeckPanel.transform.GetChild(i).gameObject.GetComponent<EvolvableCardInfo>();
					if(evoCard.cardData == cardDataInfo) {
						evoCard.hourText.transform.parent.gameObject.SetActive(false);
						break;
					}
				}
			}
			
			evolveNowButton.gameObject.SetActive(false);
			evolveScreenButton.gameObject.SetActive(true);
			
			openCardDetail.CloseButton();
		}
		
	}
	
	/// <summary>
	/// The set-avatar button is disabled after any press, whether or not the card was set.
	/// </summary>
	public void SetAvatarButton() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		if (!isOnMission) {
			SetAvatar();
		}
		else {
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(this.gameObject.transform, false);
			ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
			confirm.Init("This card is on a mission. You cannot set it as avatar right now", () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
		}

		setAvatarButton.interactable = false;
	}
	
	/// <summary>
	/// Only one avatar card is kept in the deck: the previous avatar moves back to the loose
	/// collection. The new avatar is moved into "Deck 1" if it isn't in a deck, and each move is
	/// saved against its container.
	/// </summary>
	public void SetAvatar() {
		PlayerData player = ServerData.Instance.my_player;
		
		if (player.avatarCardID != null && player.myDeck.Cards.ContainsKey(player.avatarCardID)) {
			CardData previousAvatar = player.myDeck.Cards[player.avatarCardID];
			previousAvatar.removeFromDeck();
			player.myDeck.Cards.Remove(previousAvatar.cardDataObjectId);
			player.myCards.Cards.Add(previousAvatar.cardDataObjectId, previousAvatar);
			previousAvatar.saveToServerObject(player.myCards);
		}
		
		player.avatarCardID  = cardDataInfo.cardDataObjectId;
		player.avatarCardMetaID = cardDataInfo.cardMetaId;
		
		player.savePlayer();
		
		if(!cardDataInfo.inDeck) {
			cardDataInfo.addToDeck("Deck 1");
			player.myCards.Cards.Remove(cardDataInfo.cardDataObjectId);
			player.myDeck.Cards.Add(cardDataInfo.cardDataObjectId, cardDataInfo);
			cardDataInfo.saveToServerObject(player.myDeck);
		}

		// This counter runs on a press count. The first call stores 2, and later calls raise it by
		// one up to 5. Every call made once it is at 5 reports the achievement again.
		int count = 0;
		if(!PlayerPrefs.HasKey(Values.avatarCount)) {
			PlayerPrefs.SetInt(Values.avatarCount, 2);
		}
		else {
			count = PlayerPrefs.GetInt(Values.avatarCount);
			if(count == 5) {
				GameCenterUtil.ReportAchievement(Values.ach_chooseAvatarAndroid, 100);
			}
			else if (count < 5) {
				count++;
				PlayerPrefs.SetInt(Values.avatarCount, count);
			}
		}


		GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent(this.gameObject.transform, false);
		ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
		confirm.facebookShareAvatar = true;
		confirm.Init("This card has been set as your avatar card", () => DestroyPanel(confPanel),
		             string.Empty, 0, string.Empty);

		// If chat is connected, it is disconnected with canDisconnectChat set.
		if(ServerData.Instance.chatConnected) {
			ServerData.Instance.canDisconnectChat = true;
			ServerData.Instance.chatClient.Disconnect();
		}

		// Sets the static flag OpenCardDetail.justSetAvatar.
		OpenCardDetail.justSetAvatar = true;
	}
	
	/// <summary>
	/// The sale price comes from the card's rarity through Util.GetSilverValue. Avatar cards and
	/// cards on a mission get a refusal message. Cards in a collection get a stronger warning
	/// before SellACard is offered.
	/// </summary>
	public void ShowSellConfirmation() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		bool isConnected =	srvr.CheckInternetConnected(true, null);

		if (isConnected) {
			int cardCost = 0;
			
			cardCost = Util.GetSilverValue (cardDataInfo.cardMeta.rarity);
			
			GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(this.gameObject.transform, false);
			ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
			
			if(cardDataInfo.cardDataObjectId == ServerData.Instance.my_player.avatarCardID)
			{
				confirm.Init ("You cannot sell your avatar card!", () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
			}
			else {
				if (!isOnMission) {
					string confMsg = string.Empty;
					confMsg = "Are you sure you want to sell this card for " + cardCost + " silver?";

					bool isBelongingToCollection = Values.IsBelongingToCollections(cardDataInfo);

					if(isBelongingToCollection) {
						confMsg = "<color=red>" + cardDataInfo.cardMeta.name + "</color> belongs to a collection. Do you still want to sell it for " + cardCost + " silver?";
					}

					confirm.Init (confMsg, () => SellACard(cardCost), string.Empty, 0, string.Empty);
				}
				else {
					confirm.Init ("This card is on a mission. You cannot sell it right now", () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
				}
			}
		}
	}
	
	/// <summary>
	/// Connectivity is checked again because time may have passed since the confirmation appeared.
	/// The card is deleted from whichever container holds it, then silver is credited and the
	/// player saved.
	/// </summary>
	public void SellACard(int value) {
		bool isConnected =	srvr.CheckInternetConnected(true, null);

		if (isConnected) {
			PlayerData player = ServerData.Instance.my_player;
			TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;

			// This raises the canvas's sortingOrder to 5 before the sale continues.
			gameObject.GetComponent<Canvas>().sortingOrder = 5;
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("cardID", cardDataInfo.cardMetaId);
			Util.LogEvents(Values.al_sellACard, dict);
			
			if(player.myCards.Cards.ContainsKey(cardDataInfo.cardDataObjectId)) {
				player.myCards.deleteCard(cardDataInfo, true);
			}
			else if (player.myDeck.Cards.ContainsKey (cardDataInfo.cardDataObjectId)) {
				player.myDeck.deleteCard(cardDataInfo, true);
			}

			player.silver = player.silver + value;
			player.savePlayer();

			Dictionary<string, object> dict2 = new Dictionary<string, object>();
			dict2.Add("location", "Sell Card");
			dict2.Add("amount", value);
			Util.LogEvents(Values.al_silverEarned, dict2);

			if(topBar!= null)
			{
				topBar.ChangeSilver();
			}
			
			// The open scene is updated to match the sale. In the deck builder the card's
			// selection entry, pending image loads and card object are removed. In the collection
			// the card's tile is dimmed to 30% alpha.
			if(Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder]) {
				DeckBuilder db = GameObject.Find("Script").GetComponent<DeckBuilder>();
				
				if(db){
					if(cardMover != null) {
						
						foreach (CardMover cM in db.listOfSelectedCards) {
							if(cardMover.cardData.cardDataObjectId == cM.cardData.cardDataObjectId) {
								db.listOfSelectedCards.Remove(cM);
								break;
							}
						}
						db.RemoveAllImagesToLoad(cardMover.cardData.cardDataObjectId);
						Destroy(cardMover.gameObject);
					}
				}
			}
			else if (Application.loadedLevelName == Values.scenes[Values.scn_cardCollection]) {
				if(cardInfo) {
					cardInfo.SetAlpha(0.3f);
				}
			}
			openCardDetail.CloseButton();
		}
	}
	
	public void BuyButton() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		Util.loadScene(Values.scenes[Values.scn_storeScreen]);
	}

	/// <summary>
	/// References to the two card images are dropped before Resources.UnloadUnusedAssets, so their
	/// sprites can be freed.
	/// </summary>
	void OnDestroy() {
		if (sounds) {
			sounds.PlayButtonSound();
		}
		charImage = null;
		
		fullCharImage = null;

		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// With no locks left, the top bar's store opens on the locks pack. Otherwise one lock is spent
	/// and the card is protected until server time plus Values.lockAmount seconds.
	/// </summary>
	public void UpdateLock() {
		if(ServerData.Instance.my_player.locks > 0) {
			if (cardDataPO != null) {
				ServerData.Instance.my_player.SubtractLocks(1);
				locksAmount.text = "<color=black>You have </color>" + ServerData.Instance.my_player.locks + "<color=black> lock(s)</color>";

				DateTime now = ServerData.Instance.GetCurrentServerTime();
				
				DateTime lockTimer = now.AddSeconds(Values.lockAmount);
				// The previous expiry is captured first, so a failed save can restore both the
				// local instance and the Parse record.
				DateTime lockedBefore = cardDataInfo.lockedUntil;
				cardDataPO["lockedUntil"] = lockTimer;
				cardDataPO.SaveAsync().ContinueWith(t => {
					if(sUtil.isNotParseError(t)) {
						Debug.Log ("Done Locking Card");
					} else {
						// not locked on the server: the lock goes back
						ServerData.Instance.my_player.AddLocks(1);
						cardDataInfo.lockedUntil = lockedBefore;
						cardDataPO["lockedUntil"] = lockedBefore;
					}
				});
				
				stealStatusText.gameObject.SetActive(true);
				protectedText.gameObject.SetActive(true);
				
				lockButton.interactable = false;
				lockButton.GetComponentInChildren<Text>().text = "locked";
				cardDataInfo.lockedUntil = lockTimer;
				// The IsStealable call refreshes lockedTimer from the new expiry. The text shows
				// whole days minus one: for example, 302400 seconds gives 3 - 1 = 2 days.
				bool isStealable = IsStealable(cardDataInfo);
				int lockDays = lockedTimer/(24 * 60 * 60) - 1;
				stealStatusText.text = lockDays + " days";
				
				GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
				confPanel.transform.SetParent(this.gameObject.transform, false);
				ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
				confirm.Init("This card is now protected", () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
				
				Util.LogEvents(Values.al_usedLock, null);

				// Other open views are updated for the new lock: the collection tile shows its
				// lock, the lock tutorial advances, and any home-screen news item about an expired
				// lock on this card is removed.
				if(Application.loadedLevelName == Values.scenes[Values.scn_cardCollection]) {
					CardCollectionsManager cardCollectionManager = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;
					
					if(cardCollectionManager != null) {
						if(cardCollectionManager.openedCard != null) {
							cardCollectionManager.openedCard.ShowLock();
							cardCollectionManager.openedCard = null;
						}
					}
				}
				
				if(CardCollectionsManager.lockTut) {
					CardCollectionTutorial cardCollectionTut = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
					if(cardCollectionTut != null) {
						cardCollectionTut.NextTutorial();
					}
				}
				
				if(Application.loadedLevelName == Values.scenes[Values.scn_homeScreen]) {
					HomeScreenManager hsm = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
					
					if(hsm) {
						foreach (Transform child in hsm.newsFeedScrollPanel.transform) {
							NewsFeedManager news = child.GetComponent<NewsFeedManager>();
							
							if (news.newsFeedType == Values.n_lockExpired && news.cardDataObjectId == cardDataInfo.cardDataObjectId) {
								Destroy (news.gameObject);
							}
						}
					}
				}
			}
		}
		else {
			ShowTopBar();
			TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
			
			if(topBar != null) {
				Values.currStoreTab = 3;
				topBar.LoadStoreMessage(storePackType.locks, 1);
			}
		}
	}

	/// <summary>
	/// Used as the dismiss action for every confirmation panel this class opens. It also restores
	/// the physical back button's default behaviour.
	/// </summary>
	public void DestroyPanel(GameObject gO)
	{
		Destroy (gO);
		Util.ResetPhysicalBackButton();
	}

	/// <summary>
	/// A null card, or a lock date in year 1901 or earlier, counts as unlocked. A lock date in the
	/// past is stealable. A future date returns false and stores the remaining seconds in
	/// lockedTimer.
	/// </summary>
	private bool IsStealable(CardData card)
	{
		DateTime now = ServerData.Instance.GetCurrentServerTime();
		if(card != null) {
			if(card.lockedUntil.Year > 1901)
			{
				TimeSpan interval = now.Subtract(card.lockedUntil);
				if(interval.TotalSeconds > 0) {
					return true;
				}
				
				lockedTimer = (int)interval.TotalSeconds * -1;
				return false;
			}
			else
			{
				return true;
			}
		}
		else {
			return true;
		}
	}
	/// <summary>
	/// Sorting order 0 drops this canvas below higher-ordered canvases such as the top bar.
	/// HideTopBar raises it to 20.
	/// </summary>
	public void ShowTopBar() {
		canvas.sortingOrder = 0;
	}
	
	public void HideTopBar() {
		canvas.sortingOrder = 20;
	}

	/// <summary>
	/// The first three help panels follow whether their parent's first child is active. The rest
	/// follow whether their parent is active in the hierarchy. A help panel whose condition is
	/// false is left unchanged.
	/// </summary>
	public void EnableDisableTutorial(bool enable) {
		openHelp = enable;
		for (int i = 0; i < helpPanels.Length; i++) {
			if (i < 3) {
				if (helpPanels[i].transform.parent.GetChild(0).gameObject.activeInHierarchy) {
					helpPanels[i].SetActive(enable);
				}
			}
			else {
				if(helpPanels[i].transform.parent.gameObject.activeInHierarchy) {
					helpPanels[i].SetActive (enable);
				}
			}
		}
	}

	public void HelpButton() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		openHelp = !openHelp;

		EnableDisableTutorial(openHelp);
	}

	/// <summary>
	/// The refill popup is initialised with the card instance, and the back button is pointed at
	/// CloseRefill. The panel is lowered so the top bar shows. In the refill tutorial, the
	/// tutorial's own overlay is closed so the popup can be used.
	/// </summary>
	public void RefillButton() {
		if (sounds) {
			sounds.PlayButtonSound();
		}
		Util.AddCloseDialogToBackButton(CloseRefill);

		refillPopUp.GetComponent<RefillPopUp>().Init(cardDataInfo);
		ShowTopBar();
		
		if(DeckBuilder.isRefillTutorialOn) {
			MyCardTutorial myTut = FindObjectOfType(typeof(MyCardTutorial)) as MyCardTutorial;
			
			if(myTut != null && myTut.enabled) {
				myTut.CloseTutorial();
			}
		}
	}
	
	public void CloseRefill() {
		refillPopUp.SetActive(false);
		HideTopBar();
		Util.ResetPhysicalBackButton();
	}
	
	/// <summary>
	/// Fades the image in and then out. Each frame moves alpha 2*deltaTime of the remaining
	/// distance toward the target, which is about 68 frames at 60 fps to go from 0 to 0.9. It then
	/// snaps to the exact end colour.
	/// </summary>
	public IEnumerator HighlightEffect(Image img) {
		Color fadeInColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		Color fadeOutColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		img.color = fadeOutColor;
		
		while(img.color.a < 0.9f) {
			img.color = Color.Lerp(img.color, fadeInColor, 2 * Time.deltaTime);
			yield return null;
		}
		
		img.color = fadeInColor;
		
		while(img.color.a > 0.1f) {
			img.color = Color.Lerp(img.color, fadeOutColor, 2 * Time.deltaTime);
			yield return null;
		}
		
		img.color = fadeOutColor;
	}

	/// <summary>
	/// Posts the card's current image sprite with the configured message and download link, through
	/// TwitterUtil.
	/// </summary>
	public void TweetCardImage() {
		if (sounds) {
			sounds.PlayButtonSound();
		}

		string twitterMsg = Values.twitterImageMessage + " " + Values.twitterDownloadLink;
		TwitterUtil.PostImageToTwitter(charImage.sprite, twitterMsg);
	}
	/// <summary>
	/// The evolve and enhance buttons use this when the player's level is too low. It shows the
	/// text in a confirmation panel that closes through DestroyPanel.
	/// </summary>
	public void OpenMessageWindow(string message) {
		GameObject confPanel = (GameObject)Instantiate (Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent(this.gameObject.transform, false);
		ConfirmationManager confirm = confPanel.GetComponent<ConfirmationManager>();
		confirm.Init(message, () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
	}

	public Canvas GetCanvas() {
		return canvas;
	}
}
