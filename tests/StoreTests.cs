/*
 * Builds variants of the sample server data with World.SampleWith, editing its JSON classes and
 * function answers, then opens the card collections or the store through the statically imported
 * Collections, Shown and Buy helpers. Each test drives the UI by invoking button clicks and
 * running frames, then checks both the screen and the server's rows. Stealable and Tutorial give a
 * collection that lacks a card the opponent holds; BattleForCard walks from that card to the steal
 * window. MoreCollections adds cloned collections, and Says, Ok and Tap read and advance a
 * collection tutorial's message.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ArenaTests;
using static CardTests;

// The card collections (viewing, claiming, stealing a missing card) and the store, on the sample player as the host starts them.
public class StoreTests
{
	/// <summary>
	/// Read anew from World.Server on each access, so an assertion sees the player after the frames
	/// have run.
	/// </summary>
	static PlayerData Player => World.Server.my_player;

	static ParseObject Row(string className, string id) => World.Row(className, id);

	// Grimm's Arsenal, unclaimed, missing Dragon's Breath (an ability card that Hexenbiest holds), with this many blood points.
	static string Stealable(int bp = 10, bool found = true) => World.SampleWith(w => {
		// The second card_collection row (index 1) gets a_fire in its card3 slot; an empty
		// playerCollections class means no collection is claimed.
		w["classes"]["card_collection"][1]["card3"]["objectId"] = "a_fire";
		w["classes"]["playerCollections"] = new JsonArray();
		JsonNode p = w["classes"]["player"][0];
		p["bloodPointsCurrent"] = bp;
		p["LastBPUsedAt"]["iso"] = "2026-12-10T12:00:00.000Z";
		// getPlayerToSteal answers with pc_hex_fire as the card to steal; `found` set to false
		// makes it report no victim, which the no-player test relies on.
		w["functions"]["getPlayerToSteal"]["chosenCard"]["objectId"] = "pc_hex_fire";
		w["functions"]["getPlayerToSteal"]["found"] = found;
	});

	// The missing card's sub-menu, then BATTLE FOR CARD: the window that finds a victim.
	static BattleForCardsPanel BattleForCard(string data)
	{
		// The third card slot is tapped; the checks below expect the sub-menu rather than the card
		// detail canvas, which is what a missing card opens.
		CollectionDetail arsenal = Shown(Collections(data).availablePanel, "col_arsenal");
		arsenal.cards[2].GetComponent<Button>().onClick.Invoke();
		World.Frames(30);
		CardCollectionSubMenu sub = World.Find<CardCollectionSubMenu>();
		Assert.True(sub.gameObject.activeInHierarchy);
		Assert.Null(GameObject.Find("CardDetailCanvas"));
		sub.battleForCardButton.onClick.Invoke();
		World.Frames(60);
		return World.Find<BattleForCardsPanel>();
	}

	[Fact]
	public void StealingAMissingCardSpendsBloodPointsShieldsTheVictimAndStartsTheBattle()
	{
		BattleForCardsPanel steal = BattleForCard(Stealable());
		// The steal button's text is the blood-point cost, 2 here.
		Assert.Equal(new[] { "Hexenbiest", "Level 9", "2" }, new[] { steal.enemyName.text, steal.enemyLevel.text, steal.buttonText.text });
		steal.yesButton.onClick.Invoke();
		World.Frames(200);
		Assert.Equal("Battle", HostLoop.LoadedLevels.Last());
		// Stealable's default gives 10 blood points and the steal cost 2, so 10 − 2 = 8 remain.
		Assert.Equal(8, Player.bloodPoints_current);
		// The victim's shield must now run past the reference day the blood-point time was set to
		// in Stealable.
		Assert.True(Row("player", "pHexenbst").Get<System.DateTime>("ShieldedUntil") > new System.DateTime(2026, 12, 10));
		// The single battle history row names the victim pHexenbst as the enemy.
		Assert.Equal("pHexenbst", StandInServer.Rows("PVPHistory").Single().Get<ParseObject>("enemyId").ObjectId);
	}

	[Fact]
	public void WithTooFewBloodPointsTheStealOffersARefill()
	{
		// With 1 blood point, below the cost of 2, no level loads and the top bar's purchase
		// message opens instead.
		BattleForCardsPanel steal = BattleForCard(Stealable(1));
		steal.yesButton.onClick.Invoke();
		World.Frames(60);
		Assert.Empty(HostLoop.LoadedLevels);
		Assert.True(World.Find<TopBar_Canvas>().purchaseMessage.gameObject.activeSelf);
	}

	[Fact]
	public void WithoutAVictimTheStealSaysNoPlayerFound()
	{
		BattleForCardsPanel steal = BattleForCard(Stealable(found: false));
		Assert.Equal("No player found", steal.waitPanel.GetComponentInChildren<Text>().text);
		Assert.True(steal.waitPanel.activeInHierarchy);
	}

	/// <summary>
	/// Builds a reference in Parse's pointer form, the shape the sample's JSON uses to link rows.
	/// </summary>
	static JsonObject Pointer(string className, string id) => new JsonObject { ["__type"] = "Pointer", ["className"] = className, ["objectId"] = id };

	// The sample with Grimm's Arsenal unclaimed and n more collections like it ("Collection i"), the player holding the first `claimed`.
	static string MoreCollections(int n, int claimed) => World.SampleWith(w => {
		// rows becomes the whole playerCollections class and ids the list loadUserData returns, so
		// with claimed 0 the player holds no collection at all.
		JsonArray rows = new JsonArray(), ids = new JsonArray();
		for (int i = 0; i < n; i++) {
			// Each clone copies the arsenal row, card slots included, and only its id and name
			// change.
			JsonNode col = w["classes"]["card_collection"][1].DeepClone();
			col["objectId"] = "col_" + i;
			col["name"] = "Collection " + i;
			w["classes"]["card_collection"].AsArray().Add(col);
			// Listing the clone in getAllMetadata's collections makes the client know about it.
			w["functions"]["getAllMetadata"]["collection"].AsArray().Add(Pointer("card_collection", "col_" + i));
			// Only the first `claimed` clones get a playerCollections row linking pHexHunter to
			// them; MoreCollections(8, 8) claims Collection 0 to Collection 7.
			if (i < claimed) {
				rows.Add(new JsonObject { ["objectId"] = "pcol_" + i, ["playerId"] = Pointer("player", "pHexHunter"), ["card_collectionId"] = Pointer("card_collection", "col_" + i) });
				ids.Add(Pointer("playerCollections", "pcol_" + i));
			}
		}
		w["classes"]["playerCollections"] = rows;
		w["functions"]["loadUserData"]["playerCollections"] = ids;
		// The count is kept equal to the number of rows added, so the client's count and its list
		// agree.
		w["functions"]["loadUserData"]["collectionsCount"] = claimed;
	});

	/// <summary>
	/// Returns names in hierarchy order, which the load-more test compares without sorting.
	/// </summary>
	static string[] Names(GameObject panel) => panel.GetComponentsInChildren<CollectionDetail>().Select(c => c.collectionName.text).ToArray();

	[Fact]
	public void AClaimedCollectionCannotBeClaimedAgain()
	{
		// MoreCollections(0, 0) adds nothing, leaving col_arsenal as the only collection to claim.
		CardCollectionsManager collections = Collections(MoreCollections(0, 0));
		CollectionDetail arsenal = Shown(collections.availablePanel, "col_arsenal");
		arsenal.claimButton.onClick.Invoke();
		World.Frames(30);
		collections.claimedButton.onClick.Invoke();
		// Assert.Same requires the very same CollectionDetail object to move to the claimed panel,
		// not a new copy.
		Assert.Same(arsenal, Shown(collections.claimedPanel, "col_arsenal"));
		Assert.False(arsenal.claimButton.gameObject.activeInHierarchy);
	}

	[Fact]
	public void AClaimBeforeTheClaimedTabOpensShowsEachClaimedCollectionOnce()
	{
		// Collection 0 is claimed on the server and col_arsenal in the test before the claimed tab
		// opens; the names are sorted because only their set, each once, is checked.
		CardCollectionsManager collections = Collections(MoreCollections(1, 1));
		Shown(collections.availablePanel, "col_arsenal").claimButton.onClick.Invoke();
		World.Frames(30);
		collections.claimedButton.onClick.Invoke();
		Assert.Equal(new[] { "Collection 0", "Grimm's Arsenal" }, Names(collections.claimedPanel).OrderBy(n => n));
	}

	[Fact]
	public void LoadMoreAddsTwoCollections()
	{
		CardCollectionsManager collections = Collections(MoreCollections(8, 8));
		collections.claimedButton.onClick.Invoke();
		// All 8 collections are claimed, but the claimed tab first shows 5.
		Assert.Equal(5, Names(collections.claimedPanel).Length);
		collections.claimedPanel.transform.Find("Load More Panel").GetComponentInChildren<Button>().onClick.Invoke();
		// Load More adds 2, so 5 + 2 = 7, Collection 0 to Collection 6 in order; col_arsenal stays
		// unclaimed and absent.
		Assert.Equal(new[] { "Collection 0", "Collection 1", "Collection 2", "Collection 3", "Collection 4", "Collection 5", "Collection 6" }, Names(collections.claimedPanel));
	}

	[Fact]
	public void OverTheCardCapClaimingAPackOpensTheCardLimitWindow()
	{
		// inventorySlot is set to 12 so the pack's cards go over the cap on claiming.
		Store_Canvas store = Buy("goldCardPack_1", World.SampleWith(w => w["classes"]["player"][0]["inventorySlot"] = 12));
		Button claim = store.claimButtonText.GetComponentInParent<Button>();
		claim.onClick.Invoke(); // REVEAL
		claim.onClick.Invoke(); // CLAIM
		cardMaxWarning_Generic window = World.Find<TopBar_Canvas>().cardMaxWindow;
		Assert.True(window.gameObject.activeInHierarchy);
		Assert.StartsWith("You have exceeded the maximum number of cards you can own.\n Select 3 card(s) to sell.", window.titleText.text);
		// Every card button of the window must be shown.
		Assert.True(window.cardButtons.All(b => b.activeSelf));
	}

	[Fact]
	public void OnlyFeaturedPacksAndTabsWithASaleAreMarked()
	{
		Store_Canvas store = Buy("powerUps4");
		// the power-ups bought: three common and one elite, each shown with its count
		Text[] results = store.match3PowerUpPanel[1].GetComponentsInChildren<Text>();
		Assert.Equal(4, results.Sum(t => int.Parse(t.text.Split('\n')[1])));
		Assert.True(results[0].gameObject.activeInHierarchy);
		// Only the first tab's sale image is shown.
		Assert.Equal(new[] { true, false, false, false }, store.saleImagePanels.Select(p => p.activeSelf));
		store.tabButtons[0].onClick.Invoke();
		// Inactive objects are included, so a featured panel on any pack of the tab counts; only
		// goldCardPack_1 has one.
		Assert.Equal(new[] { "goldCardPack_1" }, store.GetComponentsInChildren<Store_Object>(true)
			.Where(s => s.featuredPanel.activeSelf).Select(s => s.storeData.packId).OrderBy(id => id));
	}

	[Fact]
	public void APackOnSaleAsksAndChargesItsSalePrice()
	{
		Store_Canvas store = Buy("goldCardPack_1");
		Assert.Equal(new[] { "40", "Winter sale: 20% off!" }, new[] { store.yesNoCostText.text, store.yesNoMessageText.text });
		// The sample player's 250 gold, less the sale price of 40, leaves 210 on the server row.
		Assert.Equal(210, Row("player", "pHexHunter").Get<int>("gold"));
	}

	[Fact]
	public void EveryRealMoneyPackIsOfferedAndAnswersUnpaid()
	{
		Buy("silverPack5000");
		// The store answers the real-money purchase as cancelled by the user.
		Assert.Equal("Purchase Failed : USER_CANCELLED", World.Find<TopBar_Canvas>().MessagePanel_Text.text);
		ParseObject row = StandInServer.Rows("purchaseHistory").Single();
		// The purchase is still written to purchaseHistory, with saleSuccess false.
		Assert.Equal(("silverPack5000", false), (row.Get<string>("packId"), row.Get<bool>("saleSuccess")));
		// Silver stays at the sample's 4200, since nothing was paid.
		Assert.Equal(4200, Player.silver);
	}

	[Fact]
	public void APaidCarouselCardPackGivesItsCardsPowerUpsAndLock()
	{
		// a player created yesterday, to whom the home screen's carousel offers the starter combo; none of twelve kinds of
		// power-ups yet, so that the random ones given are seldom the first kinds
		World.Start("HomeScreen", World.SampleWith(w => {
			JsonNode p = w["classes"]["player"][0];
			// createdAt is one day before the reference day, which makes the carousel offer the
			// starter combo.
			p["createdAt"] = "2026-12-09T12:00:00.000Z";
			foreach (string kind in new[] { "m3CommonPU", "m3ElitePU" })
				p[kind] = new JsonArray(Enumerable.Range(0, 12).Select(i => (JsonNode)0).ToArray());
		}));
		World.Load();
		// ToArray copies the counts before the purchase, so the increases can be compared after
		// it.
		int[] common = Player.m3CommonPowerUps.ToArray(), elite = Player.m3ElitePowerUps.ToArray();
		// Marking the combo as paid makes the store answer the purchase as successful.
		StandInStore.MarkPaid("cardCombo_12102026");
		// Chooses the carousel card whose link leads to the special store.
		Object.FindObjectsOfType(typeof(FeaturedCard)).Cast<FeaturedCard>().Single(c => c.featuredMeta.linkType == Values.f_specialStore).GetComponent<Button>().onClick.Invoke();
		World.Frames(300);
		CardPackPanel pack = World.Find<CardPackPanel>();
		Assert.Equal(5, pack.storeCards.Count(c => c.gameObject.activeSelf));
		Assert.Equal(15, Player.GetCardTotal());
		Assert.Equal(("1", 3), (pack.lockPanel.GetComponentInChildren<Text>().text, Player.locks));
		// two common and one elite power-up, each shown with its own icon
		Sprite[] icons = Enumerable.Range(0, common.Length).Where(i => Player.m3CommonPowerUps[i] > common[i]).Select(i => Store_Canvas.PowerUpSprite(false, i, false))
			.Concat(Enumerable.Range(0, elite.Length).Where(i => Player.m3ElitePowerUps[i] > elite[i]).Select(i => Store_Canvas.PowerUpSprite(true, i, false))).ToArray();
		Assert.Equal(3, Player.m3CommonPowerUps.Sum() + Player.m3ElitePowerUps.Sum() - common.Sum() - elite.Sum());
		// Where PowerUpSprite returns null, the panel keeps the sprite of the powerUpObj prefab's
		// image, so the expectation substitutes that sprite.
		Assert.Equal(icons.Select(s => s ?? pack.powerUpObj.GetComponent<Image>().sprite), pack.match3PowerUpPanel.GetComponentsInChildren<Image>().Select(i => i.overrideSprite));
	}

	[Fact]
	public void TheStoreTutorialBuysTheStarterPackFirst()
	{
		// a new player told to go to the store with the 500 gold just given
		World.Start("HomeScreen", World.SampleWith(w => {
			// Tutorial progress 5 is the step that sends the player to the store.
			w["classes"]["player"][0]["mainTutProgress"] = 5;
			w["classes"]["player"][0]["gold"] = 500;
		}));
		World.Load();
		HomeScreenManager home = World.Find<HomeScreenManager>();
		Assert.StartsWith("500 gold has been given to you", home.genericMsgScr.mgsTextMesh.text);
		home.storeButtonArrow.GetComponentInParent<Button>().onClick.Invoke();	// the store button, pointed at
		World.Load("Store");
		World.Frames(30);
		Store_Canvas store = World.Find<Store_Canvas>();
		Assert.True(store.genericMessage.gameObject.activeInHierarchy);
		Assert.StartsWith("Welcome to the store.", store.genericMessage.mgsTextMesh.text);
		// the starter pack first, pointed at; the others greyed
		Store_Object[] packs = store.scrollRectPanels[0].GetComponentsInChildren<Store_Object>();
		Assert.Equal("cardComboStarter_07202015", packs[0].storeData.packId);
		Assert.True(packs[0].buyButton.transform.Find("arrow").gameObject.activeInHierarchy);
		// Every pack after the starter pack is dimmed to alpha 0.3.
		Assert.All(packs.Skip(1), p => Assert.Equal(0.3f, p.GetComponent<CanvasGroup>().alpha));
		packs[0].buyButton.onClick.Invoke();
		store.yesNoButton.onClick.Invoke();
		World.Frames(200);
		// The starter pack costs all 500 gold given, leaving 0, and raises the card total to 15.
		Assert.Equal((0, 15), (Player.gold, Player.GetCardTotal()));
		// The server row's tutorial progress has moved on to the My Cards step.
		Assert.Equal(Player.t_myCards, Row("player", "pHexHunter").Get<int>("mainTutProgress"));
		// REVEAL turns the cards, then the tutorial points at My Cards
		store.claimButtonText.transform.parent.GetComponent<Button>().onClick.Invoke();
		// After the first click the same button reads CLAIM.
		Assert.Equal("CLAIM", store.claimButtonText.text);
		Assert.True(store.genericMessage.gameObject.activeInHierarchy);
		Assert.EndsWith("Tap on MY DECK", store.genericMessage.mgsTextMesh.text.Replace("\n", " "));
	}

	// A player at one of the collection tutorials (its flag unset), with Grimm's Arsenal holding the player's Healing Tincture
	// (a potion) and missing Dragon's Breath; the tutorial's message and its OK button.
	static CardCollectionTutorial Tutorial(string flag) => Collections(World.SampleWith(w => {
		// card1 is set to the player's potion and card3 to a_fire, so each tutorial has an owned
		// card and a missing one.
		w["classes"]["card_collection"][1]["card1"]["objectId"] = "cQToYC91EU";
		w["classes"]["card_collection"][1]["card3"]["objectId"] = "a_fire";
		w["classes"]["playerCollections"] = new JsonArray();
		// Setting the given flag to false starts that tutorial and no other.
		w["classes"]["player"][0][flag] = false;
		w["functions"]["getPlayerToSteal"]["chosenCard"]["objectId"] = "pc_hex_fire";
	})).GetComponent<CardCollectionTutorial>();

	/// <summary>
	/// Returns null while the window is hidden; newlines become spaces so wrapped text compares as
	/// one line.
	/// </summary>
	static string Says(CardCollectionTutorial tut) => tut.genericMessage.gameObject.activeInHierarchy ? tut.genericMessage.mgsTextMesh.text.Replace("\n", " ") : null;

	static void Ok(CardCollectionTutorial tut)
	{
		World.Tap(tut.genericMessage.closeMsgBtn);
		// Gives the tutorial 30 frames to show its next message.
		World.Frames(30);
	}

	// The card the tutorial points at, tapped.
	static void Tap(GameObject card)
	{
		card.GetComponentInChildren<Button>().onClick.Invoke();
		// The 90 frames let the sub-menu or card window open before the next message is read.
		World.Frames(90);
	}

	[Fact]
	public void TheSpinnerTutorialLeadsToTheWheelForTheMissingCard()
	{
		CardCollectionTutorial tut = Tutorial("spinnerTutDone");
		Assert.StartsWith("Welcome to the Card Collection!", Says(tut));
		Ok(tut);
		Assert.StartsWith("You can collect cards by playing quests", Says(tut));
		Ok(tut);
		Assert.Equal("Let's try collecting this card with some wheel spinning. Tap on this card.", Says(tut));
		Tap(tut.grayedOutCard);
		Assert.Equal("Tap SPIN TO COLLECT to go to the wheel spinner", Says(tut));
		World.Find<CardCollectionSubMenu>().transform.Find("buttons/spinButton").GetComponent<Button>().onClick.Invoke();
		World.Frames(30);
		// The spin button loads the wheel with the missing a_fire card selected.
		Assert.Equal(("WheelOfFortune", "a_fire"), (HostLoop.LoadedLevels.Last(), Player.wheelCardSelectedId));
	}

	[Fact]
	public void TheStealingTutorialFindsAVictimAndStartsTheBattle()
	{
		CardCollectionTutorial tut = Tutorial("cardStealingTutDone");
		Assert.StartsWith("You have learned spinning.", Says(tut));
		Ok(tut);
		Assert.Equal("Tap this card to bring up its submenu.", Says(tut));
		Tap(tut.grayedOutCard);
		Assert.Equal("Tap BATTLE FOR CARD to find a player to steal", Says(tut));
		World.Find<CardCollectionSubMenu>().battleForCardButton.onClick.Invoke();
		World.Frames(60);
		BattleForCardsPanel steal = World.Find<BattleForCardsPanel>();
		Assert.Equal("Hexenbiest", steal.enemyName.text);
		// During the tutorial the window hides its no button, so the steal cannot be declined.
		Assert.False(steal.noButton.gameObject.activeSelf);
		steal.yesButton.onClick.Invoke();
		World.Frames(200);
		Assert.Equal("Battle", HostLoop.LoadedLevels.Last());
		Assert.True(Row("player", "pHexHunter").Get<bool>("cardStealingTutDone"));
	}

	[Fact]
	public void TheLockTutorialLocksTheOwnedPotion()
	{
		CardCollectionTutorial tut = Tutorial("lockTutDone");
		Assert.StartsWith("Your potion card can be stolen by another player", Says(tut));
		Tap(tut.ownedCard);
		Assert.Equal("Tap on lock to protect your card from being stolen", Says(tut));
		World.Find<GetCard>().lockButton.onClick.Invoke();
		World.Frames(60);
		// Locking ends the tutorial: its component is disabled and its message closed.
		Assert.False(tut.enabled);
		Assert.Null(Says(tut));
		// The potion stays locked past the reference day, and the tutorial's flag is saved on the
		// server.
		Assert.True(Row("playerCards", "pc_tincture").Get<System.DateTime>("lockedUntil") > new System.DateTime(2026, 12, 10));
		Assert.True(Row("player", "pHexHunter").Get<bool>("lockTutDone"));
	}
}
