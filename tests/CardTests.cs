/*
 * Drives the card scenes through their buttons, taps and drags against the sample world, then
 * checks the client's ServerData player and the server's rows. Deck, Collections, Opened and Home
 * start the world and load a scene. Opened also stores the chosen card id in PlayerPrefs between
 * World.Start and World.Load so the evolve or enhance screen opens on that card. Sample and Twins
 * edit the sample JSON before the world starts. Tap, Tab, Drag, Confirm and Ok pair each input
 * with the frames its effect needs. Tutorial tests step through their messages in order, and each
 * step's text is checked before the next input.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The card scenes: the deck builder ("MY CARDS"), the card collections, the evolve and the enhance screens.
public class CardTests
{
	static DeckBuilder Deck(string data = null)
	{
		World.Start("DeckBuilder", data);
		World.Load("DeckBuilder");
		return World.Find<DeckBuilder>();
	}

	/// <summary>
	/// Here the player is read from ServerData.Instance on every access, so it follows the data
	/// object of the scene that was loaded last.
	/// </summary>
	static PlayerData Player => ServerData.Instance.my_player;

	/// <summary>
	/// Cast&lt;Transform&gt; walks only the panel's direct children, inactive ones included, and
	/// each child is expected to carry a CardMover; First throws when no card has that id.
	/// </summary>
	static CardMover Card(Transform panel, string id) =>
		panel.Cast<Transform>().Select(t => t.GetComponent<CardMover>()).First(c => c.cardData.cardDataObjectId == id);

	// The sample world with one row edited.
	static string Sample(string className, string id, System.Action<JsonNode> edit) =>
		World.SampleWith(w => edit(w["classes"][className].AsArray().First(r => (string)r["objectId"] == id)));

	static ParseObject Row(string className, string id) => World.Row(className, id);

	// A tap on a card: it opens (or in sell mode selects) a moment later.
	static void Tap(CardMover card)
	{
		// The 10 frames cover the delay before the detail opens or the card is selected.
		World.TapUI(card);
		World.Frames(10);
	}

	// A tap on a tab: its cards wake the next frame.
	static void Tab(Button tab)
	{
		tab.onClick.Invoke();
		World.Frames(1);
	}

	// The deck builder's sell mode button.
	static void SellMode() => GameObject.Find("Sell Mode Button").GetComponent<Button>().onClick.Invoke();

	// A finger drags the card up or down and lets it go over a panel.
	static void Drag(CardMover card, Transform onto)
	{
		World.Drag(card, onto);
		World.Frames(10);
	}

	/// <summary>
	/// The detail canvas is found by name after the tap, and its text wraps each value in a red
	/// color tag.
	/// </summary>
	[Fact]
	public void TappingACardOpensItsDetail()
	{
		DeckBuilder deck = Deck();
		Tap(Card(deck.characterPanel, "pc_hank"));
		GetCard detail = GameObject.Find("CardDetailCanvas").GetComponent<GetCard>();
		Assert.Equal("Card Name: <color=red>Hank Griffin</color>", detail.cardName.text);
		Assert.Equal("Attack: <color=red>22</color>", detail.cardAttack.text);
	}

	/// <summary>
	/// Dropped in the deck, Hank moves into the deck panel and into myDeck, and the row saves
	/// inDeck with its rarity of 10. DeckPower is saved as the sum of attack plus defense over the
	/// deck's cards. Dragged back, the card returns to myCards and inDeck is cleared.
	/// </summary>
	[Fact]
	public void DraggingACardIntoTheDeckAndBackSavesIt()
	{
		DeckBuilder deck = Deck();
		CardMover hank = Card(deck.characterPanel, "pc_hank");
		Drag(hank, deck.characterDeckPanel);
		Assert.Equal(deck.characterDeckPanel, hank.transform.parent);
		Assert.True(Player.myDeck.Cards.ContainsKey("pc_hank"));
		Assert.True(Row("playerCards", "pc_hank").Get<bool>("inDeck"));
		Assert.Equal(10, Row("playerCards", "pc_hank").Get<int>("rarity"));
		Assert.Equal(Player.myDeck.Cards.Values.Sum(c => c.attack + c.defense), Row("player", "pHexHunter").Get<int>("DeckPower"));
		Drag(hank, deck.characterPanel);
		Assert.True(Player.myCards.Cards.ContainsKey("pc_hank"));
		Assert.False(Row("playerCards", "pc_hank").Get<bool>("inDeck"));
	}

	/// <summary>
	/// A card dropped on the deck's free space goes last. A card dropped on the deck card at index
	/// 2 takes index 2 and pushes that card to 3, while the avatar stays at index 0.
	/// </summary>
	[Fact]
	public void ADraggedCardGoesLastOrTakesThePlaceOfTheDeckCardItIsDroppedOn()
	{
		DeckBuilder deck = Deck();
		Transform panel = deck.characterDeckPanel, avatar = panel.GetChild(0);
		CardMover hank = Card(deck.characterPanel, "pc_hank"), twin = Card(deck.characterPanel, "pc_monroe2");
		Drag(hank, panel); // onto the deck's free space
		Assert.Equal(panel.childCount - 1, hank.transform.GetSiblingIndex());
		Transform third = panel.GetChild(2);
		Drag(twin, third);
		Assert.Equal((panel, 2, 3), (twin.transform.parent, twin.transform.GetSiblingIndex(), third.GetSiblingIndex()));
		Assert.Equal(avatar, panel.GetChild(0));
	}

	/// <summary>
	/// The payment is GetSilverValue of each card's rarity, 10 for Hank and 30 for Monroe's twin;
	/// both rows are deleted and the inventory panel, which held only these two, ends empty.
	/// </summary>
	[Fact]
	public void SellingSelectedCardsPaysTheirSilver()
	{
		DeckBuilder deck = Deck();
		int silver = Player.silver;
		SellMode();
		Tap(Card(deck.characterPanel, "pc_hank"));
		Tap(Card(deck.characterPanel, "pc_monroe2"));
		Assert.True(deck.sellButton.interactable);
		deck.sellButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal(silver + Util.GetSilverValue(10) + Util.GetSilverValue(30), Player.silver);
		Assert.Equal(Player.silver, Row("player", "pHexHunter").Get<int>("silver"));
		Assert.Null(Row("playerCards", "pc_hank"));
		Assert.Equal(0, deck.characterPanel.childCount);
	}

	/// <summary>
	/// The crossbow starts with 3 uses; the silver refill adds weaponRefillAmount and costs
	/// commonSilverRefillCost.
	/// </summary>
	[Fact]
	public void RefillingAWeaponWithSilverRestoresItsDurability()
	{
		DeckBuilder deck = Deck();
		Tab(deck.artifactsTabButton);
		Tap(Card(deck.artifactsDeckPanel, "pc_crossbow"));
		GetCard detail = GameObject.Find("CardDetailCanvas").GetComponent<GetCard>();
		int silver = Player.silver;
		detail.refillButton.onClick.Invoke();
		detail.silverRefillButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal(silver - Values.commonSilverRefillCost, Player.silver);
		Assert.Equal(3 + Values.weaponRefillAmount, Row("playerCards", "pc_crossbow").Get<int>("numConsumable"));
	}

	/// <summary>
	/// The card screens go back to the home screen, and the evolve and enhance screens go back to
	/// the deck builder; Single shows that no other level was loaded on the way.
	/// </summary>
	[Theory]
	[InlineData("DeckBuilder", "HomeScreen")]
	[InlineData("CardCollections", "HomeScreen")]
	[InlineData("EvolveScreen", "DeckBuilder")]
	[InlineData("EnhanceScreen", "DeckBuilder")]
	public void TheBackButtonGoesBack(string scene, string to)
	{
		World.Start(scene);
		World.Load(scene);
		World.Find<BackButton>().GetComponent<Button>().onClick.Invoke();
		World.Load(to);
		Assert.Equal(to, HostLoop.LoadedLevels.Single());
	}

	internal static CardCollectionsManager Collections(string data = null)
	{
		World.Start("CardCollections", data);
		World.Load("CardCollections");
		return World.Find<CardCollectionsManager>();
	}

	/// <summary>
	/// GetComponentsInChildren skips inactive objects, so a collection is found only after its
	/// tab's panel has been shown, which is why the tests press the tab button first.
	/// </summary>
	internal static CollectionDetail Shown(GameObject panel, string id) =>
		panel.GetComponentsInChildren<CollectionDetail>().First(c => c.collectionID == id);

	/// <summary>
	/// Claimed collections show a count of what is held, and a limited collection whose card is
	/// still missing keeps its claim button off.
	/// </summary>
	[Fact]
	public void TheCollectionsShowWhatThePlayerHolds()
	{
		CardCollectionsManager collections = Collections();
		collections.claimedButton.onClick.Invoke();
		Assert.Equal("3/3 COLLECTED", Shown(collections.claimedPanel, "col_arsenal").collectedText.text);
		collections.limitedButton.onClick.Invoke();
		CollectionDetail wesen = Shown(collections.limitedPanel, "col_wesen");
		Assert.Equal("Wesen of Portland", wesen.collectionName.text);
		Assert.False(wesen.claimButton.interactable); // no Blutbad yet
	}

	/// <summary>
	/// With no playerCollections rows, the arsenal is unclaimed and ready to claim. Claiming moves
	/// its entry to the claimed panel, saves a collection row and gives the player a card row for
	/// a_freeze.
	/// </summary>
	[Fact]
	public void ClaimingACompletedCollectionGivesItsReward()
	{
		CardCollectionsManager collections = Collections(World.SampleWith(w => w["classes"]["playerCollections"] = new JsonArray()));
		CollectionDetail arsenal = Shown(collections.availablePanel, "col_arsenal");
		Assert.True(arsenal.claimButton.interactable);
		int gold = Player.gold, silver = Player.silver;
		arsenal.claimButton.onClick.Invoke();
		World.Frames(30);
		Assert.Equal(collections.claimedPanel.transform, arsenal.transform.parent);
		// 500 silver, 10 gold and 30 xp, which take the player to level 7 and its bonus
		LeveledUpIncentiveMeta bonus = Values.levelUpIncentives[7];
		Assert.Equal(7, Player.level);
		Assert.Equal(gold + 10 + bonus.levelUpGold, Player.gold);
		Assert.Equal(silver + 500 + bonus.levelUpSilver, Row("player", "pHexHunter").Get<int>("silver"));
		Assert.Contains(StandInServer.Rows("playerCollections"), r => r.Get<ParseObject>("card_collectionId").ObjectId == "col_arsenal");
		Assert.Contains(StandInServer.Rows("playerCards"), r => r.Get<ParseObject>("cardsId").ObjectId == "a_freeze" && r.Get<ParseObject>("playerId").ObjectId == "pHexHunter");
	}

	// The evolve or enhance screen, opened on the card the deck builder chose.
	static T Opened<T>(string scene, string card, string data = null) where T : Object
	{
		World.Start(scene, data);
		// Set after World.Start and before World.Load, the order each Opened call keeps, so the
		// screen reads the card id as it loads.
		PlayerPrefs.SetString("CardDataID", card);
		World.Load(scene);
		return World.Find<T>();
	}

	/// <summary>
	/// Presses the confirmation dialog's action button, then waits 10 frames for its save.
	/// </summary>
	static void Confirm()
	{
		World.Find<ConfirmationManager>().actionButton.onClick.Invoke();
		World.Frames(10);
	}

	/// <summary>
	/// Tapping the only offered card picks Monroe's twin. Evolving costs evolveCost silver, moves
	/// Monroe to stage 2 with isEvolving set and deletes the twin's row before the animation is
	/// waited out.
	/// </summary>
	[Fact]
	public void EvolvingMergesTwoCardsIntoTheNextStage()
	{
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_monroe");
		World.TapUI(evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>());
		int silver = Player.silver;
		evolution.evolveButton.onClick.Invoke();
		Confirm();
		Assert.Equal(silver - Values.evolveCost, Row("player", "pHexHunter").Get<int>("silver"));
		ParseObject monroe = Row("playerCards", "pc_monroe");
		Assert.Equal(2, monroe.Get<int>("stage"));
		Assert.True(monroe.Get<bool>("isEvolving"));
		Assert.Null(Row("playerCards", "pc_monroe2"));
		Ended(evolution);
	}

	/// <summary>
	/// When the avatar evolves, Nick, taken out of the deck by the sample edit, becomes the avatar
	/// and is put back in the deck.
	/// </summary>
	[Fact]
	public void EvolvingTheAvatarPutsTheNextStrongestCardInTheDeckAsTheAvatar()
	{
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_monroe", World.SampleWith(w => { // Monroe is the avatar, Nick waits out of the deck
			w["classes"]["player"][0]["avatarCardId"]["objectId"] = "pc_monroe";
			w["classes"]["player"][0]["avatarCardMetaId"]["objectId"] = "c_monroe";
			w["classes"]["playerCards"].AsArray().First(r => (string)r["objectId"] == "pc_nick")["inDeck"] = false;
		}));
		World.TapUI(evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>());
		evolution.evolveButton.onClick.Invoke();
		Confirm();
		Assert.Equal("pc_nick", Row("player", "pHexHunter").Get<ParseObject>("avatarCardId").ObjectId);
		Assert.True(Row("playerCards", "pc_nick").Get<bool>("inDeck"));
	}

	/// <summary>
	/// An evolve date earlier than the server clock ends the evolution when the screen opens: the
	/// speed-up button hides and the row's isEvolving is cleared within 10 frames.
	/// </summary>
	[Fact]
	public void AnEvolutionDoneWhileAwayEndsAsTheScreenOpens()
	{
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_kanabo", Sample("playerCards", "pc_kanabo", c => c["evolveDate"]["iso"] = "2026-12-01T09:00:00.000Z"));
		World.Frames(10);
		Assert.False(evolution.speedUpButton.gameObject.activeSelf);
		Assert.False(Row("playerCards", "pc_kanabo").Get<bool>("isEvolving"));
	}

	/// <summary>
	/// Tapping the twin picks it without logging an error, hides it and enables EVOLVE; tapping the
	/// evolving slot returns it to the list and disables EVOLVE again.
	/// </summary>
	[Fact]
	public void ATapOnThePickedTwinPutsItBack()
	{
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_monroe");
		EvolveCardInfo twin = evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>();
		Assert.Equal("", World.Errors(() => World.TapUI(twin)));
		World.Frames(1);
		Assert.True(evolution.evolveButton.interactable && !twin.gameObject.activeSelf);
		World.TapUI(evolution.evolveCardInfo);
		World.Frames(1);
		Assert.False(evolution.evolveButton.interactable);
		Assert.True(twin.gameObject.activeInHierarchy);
	}

	// The evolve animation has ended: the layover closed, the evolved card shown.
	static void Ended(EvolutionManager evolution)
	{
		// RunUntil runs up to 60 * 30 frames, 30 seconds at 60 frames a second, until the layover
		// closes; Assert.True fails if the time runs out first.
		Assert.True(HostLoop.RunUntil(() => !evolution.layoverScreen.gameObject.activeSelf, 60 * 30));
		Assert.True(evolution.evolvingCardInfo.gameObject.activeInHierarchy);
		Assert.Null(World.Find<EvolveAnimationController>());
	}

	/// <summary>
	/// Hank and Reaper are sacrificed to Monroe, which starts at level 5.
	/// </summary>
	[Fact]
	public void EnhancingSacrificesCardsForLevels()
	{
		EnhancementManager enhancement = Opened<EnhancementManager>("EnhanceScreen", "pc_monroe");
		foreach (EnhanceCardInfo card in enhancement.enhanceCardPanel.GetComponentsInChildren<EnhanceCardInfo>())
			if (card.cardData.cardDataObjectId == "pc_hank" || card.cardData.cardDataObjectId == "pc_reaper")
				card.GetComponent<Button>().onClick.Invoke();
		int silver = Player.silver;
		enhancement.enhanceButton.onClick.Invoke();
		Confirm();
		World.Frames(60 * 20); // the burning animation
		// a level each, costing more from level 5 to 6 to 7; a tenth of Hank's 22 and Reaper's 28 attack
		Assert.Equal(silver - 2 * Values.enhanceCost - 9 * Values.enhanceCostDelta, Row("player", "pHexHunter").Get<int>("silver"));
		ParseObject monroe = Row("playerCards", "pc_monroe");
		Assert.Equal(7, monroe.Get<int>("level"));
		// Each sacrifice adds a tenth of its attack cut down to a whole number: 22 gives 2, and 28
		// also gives 2 rather than 3, so 40 becomes 44.
		Assert.Equal(40 + 2 + 2, monroe.Get<int>("attack"));
		Assert.Null(Row("playerCards", "pc_hank"));
		Assert.Null(Row("playerCards", "pc_reaper"));
		Assert.False(enhancement.layoverScreen.gameObject.activeSelf);
	}

	/// <summary>
	/// Sacrificing the one card offered to Frost Hex, the Healing Tincture, raises the potion to
	/// level 2 and deletes the tincture's row.
	/// </summary>
	[Fact]
	public void APotionIsEnhancedAndItsBurningEnds()
	{
		EnhancementManager enhancement = Opened<EnhancementManager>("EnhanceScreen", "pc_frosthex");
		Assert.True(enhancement.enhancingCardInfo.gameObject.activeInHierarchy);
		enhancement.enhanceCardPanel.GetComponentInChildren<EnhanceCardInfo>().GetComponent<Button>().onClick.Invoke(); // the Healing Tincture
		enhancement.enhanceButton.onClick.Invoke();
		Confirm();
		World.Frames(60 * 20);
		Assert.Equal(2, Row("playerCards", "pc_frosthex").Get<int>("level"));
		Assert.Null(Row("playerCards", "pc_tincture"));
		Assert.False(enhancement.layoverScreen.gameObject.activeSelf);
	}

	[Theory]
	[InlineData("pc_kanabo", "This equipment has 0 durability. Repair it!")]
	[InlineData("pc_frosthex", "This potion is empty. Refill it!")]
	public void AnEmptyWeaponOrPotionStaysOutOfTheDeck(string id, string says)
	{
		// Only pc_kanabo is edited, to 0 uses and not evolving; the potion case relies on
		// pc_frosthex, which the refill tutorial shows is already empty in the sample. Weapons are
		// on the artifacts tab and potions on the abilities tab.
		DeckBuilder deck = Deck(Sample("playerCards", "pc_kanabo", c => { c["numConsumable"] = 0; c["isEvolving"] = false; }));
		bool weapon = id == "pc_kanabo";
		Tab(weapon ? deck.artifactsTabButton : deck.abilitiesTabButton);
		Transform inventory = weapon ? deck.artifactsPanel : deck.abilitiesPanel;
		CardMover card = Card(inventory, id);
		Drag(card, weapon ? deck.artifactsDeckPanel : deck.abilitiesDeckPanel);
		// The refused card returns to its inventory panel, the notice names the reason and the row
		// stays out of the deck.
		Assert.Equal(inventory, card.transform.parent);
		Assert.Equal(says, World.Find<CardEvolutionDisplay>().notiText.text);
		Assert.False(Row("playerCards", id).Get<bool>("inDeck"));
	}

	[Fact]
	public void AFullDeckTakesNoEleventhCard()
	{
		// Six copies of Rosalee are added both to the rows and to the card_instances pointers of
		// the loadUserData reply, so the client loads them. Copies keep Rosalee's other fields,
		// and together with the deck's four characters they fill all 10 places.
		DeckBuilder deck = Deck(World.SampleWith(w => {
			JsonArray cards = w["classes"]["playerCards"].AsArray();
			for (int i = 0; i < 6; i++) { // four characters in the deck, and six more
				JsonNode copy = cards.First(r => (string)r["objectId"] == "pc_rosalee").DeepClone();
				copy["objectId"] = "pc_rosalee" + i;
				cards.Add(copy);
				w["functions"]["loadUserData"]["card_instances"].AsArray().Add(JsonNode.Parse("{\"__type\":\"Pointer\",\"className\":\"playerCards\",\"objectId\":\"pc_rosalee" + i + "\"}"));
			}
		}));
		Assert.Equal(10, deck.characterDeckPanel.childCount);
		CardMover hank = Card(deck.characterPanel, "pc_hank");
		Drag(hank, deck.characterDeckPanel);
		Assert.Equal(deck.characterPanel, hank.transform.parent);
		Assert.Equal(10, deck.characterDeckPanel.childCount);
		Assert.False(Row("playerCards", "pc_hank").Get<bool>("inDeck"));
	}

	/// <summary>
	/// Tapping the avatar in sell mode selects nothing, keeps SELL off and explains why.
	/// </summary>
	[Fact]
	public void TheAvatarCardCannotBeSold()
	{
		DeckBuilder deck = Deck();
		SellMode();
		Tap(Card(deck.characterDeckPanel, "pc_nick"));
		Assert.Empty(deck.listOfSelectedCards);
		Assert.False(deck.sellButton.interactable);
		Assert.Equal("You cannot sell your avatar card", World.Find<CardEvolutionDisplay>().notiText.text);
	}

	/// <summary>
	/// With 0 silver the silver refill opens the store message and leaves the crossbow at 3 uses.
	/// The permanent refill is paid from the 250 gold with commonGoldRefillCost and saves 1000
	/// uses.
	/// </summary>
	[Fact]
	public void WithoutSilverARefillOpensTheStoreAndGoldMakesItPermanent()
	{
		DeckBuilder deck = Deck(Sample("player", "pHexHunter", p => p["silver"] = 0));
		Tab(deck.artifactsTabButton);
		Tap(Card(deck.artifactsDeckPanel, "pc_crossbow"));
		GetCard detail = GameObject.Find("CardDetailCanvas").GetComponent<GetCard>();
		detail.refillButton.onClick.Invoke();
		detail.silverRefillButton.onClick.Invoke();
		Assert.True(World.Find<TopBar_Canvas>().storeMessage.gameObject.activeSelf);
		Assert.Equal(3, Player.myDeck.Cards["pc_crossbow"].numConsumable);
		detail.permanentRefillButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal(250 - Values.commonGoldRefillCost, Player.gold);
		Assert.Equal(1000, Row("playerCards", "pc_crossbow").Get<int>("numConsumable"));
	}

	/// <summary>
	/// Hank has no twin, so no card is offered, the status explains why and the spin button shows.
	/// </summary>
	[Fact]
	public void ACardWithoutATwinCannotEvolve()
	{
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_hank");
		Assert.Empty(evolution.evolvableCards);
		Assert.StartsWith("You don't have any card of the same type", evolution.checkStatusText.text);
		Assert.True(evolution.spinButton.gameObject.activeSelf);
	}

	/// <summary>
	/// The connection check is first pointed at a port that does not answer, so the first press
	/// only finds the game offline. Restored, the second press meets 100 silver, below the evolve
	/// cost, and opens the store message without a confirmation; stage and silver stay as they
	/// were.
	/// </summary>
	[Fact]
	public void EvolvingNeedsAConnectionAndTheSilver()
	{
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_monroe", Sample("player", "pHexHunter", p => p["silver"] = 100));
		World.TapUI(evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>());
		string online = Values.internetCheckURL;
		Values.internetCheckURL = "http://127.0.0.1:1/";
		evolution.evolveButton.onClick.Invoke();
		Assert.False(World.Server.internetConnected);
		Values.internetCheckURL = online;
		evolution.evolveButton.onClick.Invoke();
		Assert.True(evolution.topBar.storeMessage.gameObject.activeSelf);
		Assert.Null(World.Find<ConfirmationManager>());
		Assert.Equal(1, Player.myDeck.Cards["pc_monroe"].stage);
		Assert.Equal(100, Player.silver);
	}

	[Fact]
	public void EnhancingStopsAtTheStagesMaximumLevel()
	{
		// At level 9 the first chosen card is accepted and the second is refused with a message,
		// so chosenCards holds only the first.
		EnhancementManager enhancement = Opened<EnhancementManager>("EnhanceScreen", "pc_monroe", Sample("playerCards", "pc_monroe", c => c["level"] = 9)); // one short of stage 1's 10
		EnhanceCardInfo[] cards = enhancement.enhanceCardPanel.GetComponentsInChildren<EnhanceCardInfo>();
		cards[0].GetComponent<Button>().onClick.Invoke();
		cards[1].GetComponent<Button>().onClick.Invoke();
		Assert.Equal(new[] { cards[0].cardData }, enhancement.chosenCards);
		Assert.Equal("This card is already at the maximum level for its stage.", World.Find<ConfirmationManager>().mainMessage.text);
	}

	/// <summary>
	/// Looked up by name on each access, so it finds the detail canvas of the card tapped last, as
	/// long as it is active.
	/// </summary>
	static GetCard Detail => GameObject.Find("CardDetailCanvas").GetComponent<GetCard>();

	/// <summary>
	/// Locking spends one of the player's 2 locks, leaves 1 and saves a lockedUntil later than the
	/// server clock; the button then reads "locked".
	/// </summary>
	[Fact]
	public void LockingACardProtectsIt()
	{
		DeckBuilder deck = Deck();
		Tab(deck.abilitiesTabButton);
		Tap(Card(deck.abilitiesPanel, "pc_frosthex"));
		Detail.lockButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal("This card is now protected", World.Find<ConfirmationManager>().mainMessage.text);
		Assert.Equal("locked", Detail.lockButton.GetComponentInChildren<Text>().text);
		Assert.Equal(1, Row("player", "pHexHunter").Get<int>("locks"));
		Assert.True(Row("playerCards", "pc_frosthex").Get<System.DateTime>("lockedUntil") > ServerData.Instance.GetCurrentServerTime());
	}

	/// <summary>
	/// With the card's row deleted the lock cannot be saved, so the spent lock comes back: 2 on
	/// both server and client, and the card's lockedUntil is not moved past the server clock.
	/// </summary>
	[Fact]
	public void ALockTheServerFailsToSaveIsGivenBack()
	{
		DeckBuilder deck = Deck();
		Tab(deck.abilitiesTabButton);
		CardMover card = Card(deck.abilitiesPanel, "pc_frosthex");
		Row("playerCards", "pc_frosthex").DeleteAsync(); // the card's row is gone from the server
		Tap(card);
		Detail.lockButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal(2, Row("player", "pHexHunter").Get<int>("locks"));
		Assert.Equal(2, Player.locks);
		Assert.True(card.cardData.lockedUntil < ServerData.Instance.GetCurrentServerTime());
	}

	[Fact]
	public void ALockedCardShowsItsLock()
	{
		// A lock already in place reads "Locked" with a capital, unlike the "locked" shown right
		// after locking, and the button is off.
		DeckBuilder deck = Deck(Sample("playerCards", "pc_frosthex", c => c["lockedUntil"]["iso"] = "2027-01-10T10:00:00.000Z"));
		Tab(deck.abilitiesTabButton);
		Tap(Card(deck.abilitiesPanel, "pc_frosthex"));
		Assert.Equal("Locked", Detail.lockButton.GetComponentInChildren<Text>().text);
		Assert.False(Detail.lockButton.interactable);
		Assert.Equal("Type: Potion", Detail.cardType.text);
	}

	// The sample world with a second card like each of those, out of the deck, and the player's inventory slots.
	static string Twins(int slots, params string[] ids) => World.SampleWith(w => {
		JsonArray cards = w["classes"]["playerCards"].AsArray();
		foreach (string id in ids) {
			JsonNode twin = cards.First(r => (string)r["objectId"] == id).DeepClone();
			twin["objectId"] = id + "2";
			twin["inDeck"] = false;
			cards.Add(twin);
			w["functions"]["loadUserData"]["card_instances"].AsArray().Add(JsonNode.Parse("{\"__type\":\"Pointer\",\"className\":\"playerCards\",\"objectId\":\"" + id + "2\"}"));
		}
		w["classes"]["player"][0]["inventorySlot"] = slots;
	});

	[Theory]
	[InlineData("pc_frosthex")] // a potion
	[InlineData("pc_crossbow")] // a weapon
	public void EvolvingAPotionOrAWeaponMergesItsTwin(string id)
	{
		// The twin made by Twins is the one offered; evolving deletes its row and moves the
		// original to stage 2.
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", id, Twins(55, id));
		World.TapUI(evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>());
		evolution.evolveButton.onClick.Invoke();
		Confirm();
		Assert.Equal(2, Row("playerCards", id).Get<int>("stage"));
		Assert.Null(Row("playerCards", id + "2"));
		Ended(evolution);
	}

	[Fact]
	public void AnAbilityPastTheSymbolsShowsTheLastSymbol()
	{
		// An abilityType of 15 is past the known symbols, so the name ends in "(Unknown)" and the
		// last symbol sprite is used.
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_frosthex", Sample("cards", "a_freeze", c => c["abilityType"] = 15));
		Assert.EndsWith("(Unknown)", evolution.cardNameText.text);
		Assert.Equal("abRemoveCard", evolution.evolvingCardInfo.symbolImage.sprite.name);
	}

	[Fact]
	public void TheEvolutionButtonLightsWhenAnEvolutionIsDone()
	{
		Deck(Sample("playerCards", "pc_kanabo", c => c["evolveDate"]["iso"] = "2026-12-01T09:00:00.000Z"));
		Button button = GameObject.Find("Card Evolution Button").GetComponent<Button>();
		World.Frames(30);
		// A green channel below 1 is how the test sees the evolution button's highlight once an
		// evolution has finished.
		Assert.True(button.GetComponent<Image>().color.g < 1f);
		button.onClick.Invoke();
		World.Frames(30);
		// Pressing the lit button clears the static flag and shows the evolving view, whose button
		// reads MY DECK.
		Assert.False(DeckBuilder.isDoneEvolving);
		Assert.Equal("MY DECK", World.Find<CardEvolutionDisplay>().buttonName.text);
	}

	static HomeScreenManager Home(string data = null)
	{
		// Without a scene name, World.Start starts the world for the home screen, which World.Load
		// then loads.
		World.Start(data: data);
		World.Load();
		return World.Find<HomeScreenManager>();
	}

	[Fact]
	public void TheEvolvingCardsNewsOpensTheEvolutionView()
	{
		HomeScreenManager home = Home();
		// The news about the Kanabo evolution opens the deck builder in its evolution view: the
		// evolving Kanabo on top and Monroe with its twin, sorted by id, below.
		World.TapUI(home.newsFeedScrollPanel.GetComponentsInChildren<NewsFeedManager>().First(n => n.newsFeedText.text.Contains("Kanabo")));
		World.Load("DeckBuilder");
		CardEvolutionDisplay evolve = World.Find<CardEvolutionDisplay>();
		Assert.Equal("MY EVOLVING CARDS", evolve.upperText.text);
		Assert.Equal("MY DECK", evolve.buttonName.text);
		Assert.True(evolve.evolveDeckPanel.activeInHierarchy);
		Assert.Equal(new[] { "pc_kanabo" }, evolve.evolveDeckPanel.GetComponentsInChildren<EvolvableCardInfo>().Select(c => c.cardData.cardDataObjectId));
		Assert.Equal(new[] { "pc_monroe", "pc_monroe2" }, evolve.evolveCardPanel.GetComponentsInChildren<EvolvableCardInfo>().Select(c => c.cardData.cardDataObjectId).OrderBy(id => id));
	}

	[Fact]
	public void TheEnhancementViewShowsTheEnhancingAndEnhanceableCards()
	{
		// The date is given as a whole Parse Date node, type and iso, instead of editing an
		// existing iso as other tests do.
		World.Start(data: Sample("playerCards", "pc_rosalee", c => c["enhanceDate"] = JsonNode.Parse("{\"__type\":\"Date\",\"iso\":\"2026-12-10T11:30:00.000Z\"}")));
		World.Load();
		// LoadEnhance is static and is called before the deck builder loads, which then opens on
		// the enhancement view.
		HomeScreenManager.LoadEnhance();
		World.Load("DeckBuilder");
		EnhanceStatusDisplay enhance = World.Find<EnhanceStatusDisplay>();
		Assert.Equal("Enhancing Cards", enhance.myDeckText.text);
		Assert.Equal("My Deck", enhance.buttonName.text);
		Assert.True(enhance.enhancingDeckPanel.activeInHierarchy);
		EnhanceableCardInfo rosalee = enhance.enhancingDeckPanel.GetComponentsInChildren<EnhanceableCardInfo>().Single();
		Assert.Equal("pc_rosalee", rosalee.cardData.cardDataObjectId);
		Assert.True(rosalee.enhanceTextPanel.activeInHierarchy); // enhancing takes no time: its countdown is done
		Assert.Contains("pc_monroe", enhance.characterCardPanel.GetComponentsInChildren<EnhanceableCardInfo>().Select(c => c.cardData.cardDataObjectId));
	}

	/// <summary>
	/// Only active card buttons are read, each by the text under its "attack" child; the result
	/// keeps the page's order.
	/// </summary>
	static string[] Shown(cardMaxWarning_Generic window) =>
		window.cardButtons.Where(b => b.activeSelf).Select(b => b.transform.Find("attack").GetComponentInChildren<Text>().text).ToArray();

	[Fact]
	public void OverTheCardCapAPageShowsTheCardsThatAreThere()
	{
		// With 9 slots and no twins the cap is passed by one card, and the window shows the four
		// inventory cards by attack text, one of them empty.
		Home(Twins(9)); // four cards in the inventory, one too many in all
		cardMaxWarning_Generic window = World.Find<TopBar_Canvas>().cardMaxWindow;
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal(new[] { "", "14", "22", "36" }, Shown(window).OrderBy(t => t));
	}

	/// <summary>
	/// Four twins make eight inventory cards; the second page shows 3 of them, and the two pages
	/// together list each card once, 8 = 5 + 3.
	/// </summary>
	[Fact]
	public void PagingOverTheCardCapShowsTheNextCardsOnly()
	{
		Home(Twins(13, "pc_hank", "pc_frosthex", "pc_kanabo", "pc_monroe2")); // eight cards in the inventory
		cardMaxWarning_Generic window = World.Find<TopBar_Canvas>().cardMaxWindow;
		string[] first = Shown(window);
		window.rightButton.onClick.Invoke();
		string[] second = Shown(window);
		Assert.Equal(3, second.Length);
		Assert.Equal(new[] { "", "", "14", "14", "22", "22", "36", "36" }, first.Concat(second).OrderBy(t => t));
	}

	/// <summary>
	/// With Hank's defense raised to 50, the first press sorts by attack and puts Monroe's twin
	/// first. The second press sorts by health, puts Hank first and swaps the shown icon.
	/// </summary>
	[Fact]
	public void TheSortButtonSortsByAttackThenByHealth()
	{
		DeckBuilder deck = Deck(Sample("playerCards", "pc_hank", c => c["defense"] = 50));
		DeckSorting sorting = World.Find<DeckSorting>();
		Button sort = GameObject.Find("Sort Button").GetComponent<Button>();
		System.Func<string[]> order = () => deck.characterPanel.Cast<Transform>().Select(t => t.GetComponent<CardMover>().cardData.cardDataObjectId).ToArray();
		sort.onClick.Invoke();
		Assert.Equal(new[] { "pc_monroe2", "pc_hank" }, order());
		Assert.True(sorting.attackIcon.activeSelf);
		sort.onClick.Invoke();
		Assert.Equal(new[] { "pc_hank", "pc_monroe2" }, order());
		Assert.True(sorting.heartIcon.activeSelf);
	}

	// What a tutorial window says, its wrapped lines joined.
	static string Said(GenericMsgScr window) => window.mgsTextMesh.text.Replace("\n", " ");

	// A tutorial window's OK, tapped once the window has opened.
	static void Ok(GenericMsgScr window)
	{
		World.Frames(60);
		Assert.True(window.closeMsgBtn.gameObject.activeInHierarchy);
		World.Tap(window.closeMsgBtn);
		World.Frames(60);
	}

	[Fact]
	public void TheMyCardsTutorialStepsThroughADragIntoTheDeck()
	{
		// Tutorial progress 4 starts the MY CARDS tutorial; after the drag and the last OK the
		// static tutorial flag is off and progress 0 is saved.
		DeckBuilder deck = Deck(Sample("player", "pHexHunter", p => p["mainTutProgress"] = 4));
		MyCardTutorial tutorial = World.Find<MyCardTutorial>();
		Assert.Equal("The top panel shows cards in your deck which are used in battle.", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.Equal("The bottom panel shows cards in your inventory which are not used in battle", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.Equal("Let's drag a card from your inventory to your deck for battle", Said(tutorial.genericMessage_drag));
		// The first inventory card is dragged.
		Drag(deck.characterPanel.GetChild(0).GetComponent<CardMover>(), deck.characterDeckPanel); // the card that the tutorial lets be touched
		Assert.StartsWith("You have learned the basics of My Deck", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.False(DeckBuilder.isTutorialModeOn);
		Assert.Equal(0, Row("player", "pHexHunter").Get<int>("mainTutProgress"));
	}

	[Fact]
	public void TheRefillTutorialGreysOutTheRealButtonsAndRefillsTheEmptyPotion()
	{
		// With refillTutDone false the tutorial points at the empty Frost Hex and switches off the
		// evolution and enhance buttons and the detail's close button.
		DeckBuilder deck = Deck(Sample("player", "pHexHunter", p => p["refillTutDone"] = false));
		MyCardTutorial tutorial = World.Find<MyCardTutorial>();
		Assert.Equal("One of your potions is empty. Let's refill it up. Tap on this grayed out card", Said(tutorial.genericMessage));
		Assert.False(GameObject.Find("Card Evolution Button").GetComponent<Button>().enabled);
		Assert.False(World.Find<EnhanceStatusDisplay>().enhanceStatusButton.enabled);
		Tap(Card(deck.abilitiesPanel, "pc_frosthex"));
		World.Frames(60);
		Assert.Equal("Tap the REFILL button.", Said(tutorial.genericMessage));
		Assert.False(Detail.transform.Find("Card Panel/Close Button").GetComponent<Button>().interactable);
		Detail.potionRefillButton.onClick.Invoke();
		Assert.StartsWith("Awesome! We have rewarded you", Said(tutorial.genericMessage));
		Detail.silverRefillButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal("Congratulations! Your potion has been successfully refilled. Go to MY DECK to equip it.", Said(tutorial.genericMessage));
		Assert.Equal(Values.potionRefillAmount, Row("playerCards", "pc_frosthex").Get<int>("numConsumable"));
		// Silver stays at the sample's 4200 after the silver refill.
		Assert.Equal(4200, Row("player", "pHexHunter").Get<int>("silver")); // the refill's silver was given
	}

	[Fact]
	public void TheEvolutionTutorialStepsThroughAnEvolution()
	{
		// With evolveTutDone false the tutorial runs on Monroe. Picking the twin saves
		// evolveTutDone and shows silver raised by the evolve cost, and EVOLVE then needs no
		// confirmation, leaving the saved silver at 4200. The speed-up and its confirmation end
		// the evolution.
		EvolutionManager evolution = Opened<EvolutionManager>("EvolveScreen", "pc_monroe", Sample("player", "pHexHunter", p => p["evolveTutDone"] = false));
		EvolutionTutorial tutorial = World.Find<EvolutionTutorial>();
		Assert.StartsWith("Welcome to card evolution!", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.Equal("Now select this card to start the evolution.", Said(tutorial.genericMessage));
		World.TapUI(evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>());
		World.Frames(60);
		Assert.Equal("Tap the EVOLVE button.", Said(tutorial.genericMessage));
		Assert.True(Row("player", "pHexHunter").Get<bool>("evolveTutDone"));
		Assert.Equal((4200 + Values.evolveCost).ToString(), evolution.topBar.silverText.text);
		evolution.evolveButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal(2, Row("playerCards", "pc_monroe").Get<int>("stage"));
		Assert.Equal(4200, Row("player", "pHexHunter").Get<int>("silver"));
		Ended(evolution);
		Assert.StartsWith("Great Job! You have just started your first card evolution.", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.StartsWith("We have awarded you 50 gold", Said(tutorial.genericMessage));
		evolution.speedUpButton.onClick.Invoke();
		Confirm();
		Assert.Equal("Congratulations! You have completed the card evolution tutorial", Said(tutorial.genericMessage));
		Assert.False(Row("playerCards", "pc_monroe").Get<bool>("isEvolving"));
	}

	[Fact]
	public void TheEnhancementTutorialStepsThroughAnEnhancement()
	{
		// With enhanceTutDone false the tutorial runs on Monroe. Choosing Hank saves
		// enhanceTutDone, ENHANCE starts without a confirmation, and the one sacrifice takes
		// Monroe from level 5 to 6 and deletes Hank's row.
		EnhancementManager enhancement = Opened<EnhancementManager>("EnhanceScreen", "pc_monroe", Sample("player", "pHexHunter", p => p["enhanceTutDone"] = false));
		EnhancementTutorial tutorial = World.Find<EnhancementTutorial>();
		Assert.StartsWith("Welcome to card enhancement!", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.StartsWith("The Bottom panel displays all the cards that can be sacrificed.", Said(tutorial.genericMessage));
		Ok(tutorial.genericMessage);
		Assert.Equal("Tap on any of these cards at the bottom to start the enhancement.", Said(tutorial.genericMessage));
		enhancement.enhanceCardPanel.GetComponentsInChildren<EnhanceCardInfo>().First(c => c.cardData.cardDataObjectId == "pc_hank").GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		Assert.Equal("Tap the ENHANCE button to begin the sacrifice.", Said(tutorial.genericMessage));
		Assert.True(Row("player", "pHexHunter").Get<bool>("enhanceTutDone"));
		enhancement.enhanceButton.onClick.Invoke();
		World.Frames(60 * 20); // the burning animation
		Assert.StartsWith("Congratulations! You have completed the card enhancement tutorial!", Said(tutorial.genericMessage));
		Assert.Equal(6, Row("playerCards", "pc_monroe").Get<int>("level"));
		Assert.Null(Row("playerCards", "pc_hank"));
	}
}
