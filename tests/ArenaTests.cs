/*
 * Drives the store, tournament, PvP and leaderboard scenes through their buttons against a sample
 * world served by StandInServer, then checks both the client's player data and the server's rows.
 * Tests call World.Start, sometimes with sample JSON edited through World.SampleWith, and then
 * World.Load for the scene. They press buttons with onClick.Invoke and advance time with
 * World.Frames so coroutines and server replies can finish. Results are read from
 * World.Server.my_player, from rows through World.Row or StandInServer.Rows, and from the call log
 * StandInServer.Calls. Buy and Challenge chain the clicks of a purchase or a battle, and Low
 * prepares a player short of gold, blood points and energy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The store, the tournament, the PvP menu and the leaderboards, on the sample player as the host starts them.
public class ArenaTests
{
	/// <summary>
	/// Read through World.Server on every access, so a test sees the server data object that exists
	/// after its last scene load rather than one captured earlier.
	/// </summary>
	static PlayerData Player => World.Server.my_player;

	/// <summary>
	/// The server's copy of a row; tests compare it with the client's PlayerData to show that a
	/// change was saved and not only shown.
	/// </summary>
	static ParseObject Row(string className, string id) => World.Row(className, id);

	/// <summary>
	/// True if the call log holds a call of that cloud function with any parameters; tests use it
	/// both ways, to show a call happened and that it did not.
	/// </summary>
	static bool Called(string name) => StandInServer.Calls.Any(c => c.Name == name);

	/// <summary>
	/// Start comes before Load so that the scene's startup runs against the chosen data; the first
	/// object of type T found in the loaded scene is returned.
	/// </summary>
	static T Open<T>(string scene, string data = null) where T : Object
	{
		World.Start(scene, data);
		World.Load(scene);
		return World.Find<T>();
	}

	// The sample player low on blood points and energy (spent at the server's clock), with this much gold.
	static string Low(int gold, int bp = 2) => World.SampleWith(root => {
		// The first player row of the sample is the player the tests play as (objectId pHexHunter
		// in the row checks).
		JsonNode p = root["classes"]["player"][0];
		p["gold"] = gold;
		p["bloodPointsCurrent"] = bp;
		p["energyCurrent"] = 5;
		// Both last-used stamps are set together, and the tests then expect the counts unchanged,
		// such as the 2 blood points still read after a failed purchase.
		p["LastBPUsedAt"]["iso"] = "2026-12-10T12:00:00.000Z";
		p["LastEnergyUsedAt"]["iso"] = "2026-12-10T12:00:00.000Z";
	});

	// The store, the pack's tab, its buy button, then YES.
	internal static Store_Canvas Buy(string packId, string data = null)
	{
		Store_Canvas store = Open<Store_Canvas>("Store", data);
		// The pack's type enum, cast to int, indexes both tabButtons and scrollRectPanels, so tab
		// order follows the enum; First throws if no store entry has that packId.
		int tab = (int)World.Server.store.storeData.First(s => s.packId == packId).type;
		// The tab is opened first because GetComponentsInChildren without includeInactive only
		// returns active objects, so the pack's Store_Object is found only while its panel shows.
		store.tabButtons[tab].onClick.Invoke();
		store.scrollRectPanels[tab].GetComponentsInChildren<Store_Object>().First(s => s.storeData.packId == packId).buyButton.onClick.Invoke();
		store.yesNoButton.onClick.Invoke();
		// 200 frames give the purchase, its server calls and the reward display time to finish
		// before the caller asserts.
		World.Frames(200);
		return store;
	}

	/// <summary>
	/// The sample player starts with 250 gold, 4200 silver and 2 locks; the gold pack costs 40 gold
	/// and leaves 3 locks, the silver pack costs 1500 silver and leaves 2.
	/// </summary>
	[Theory]
	[InlineData("goldCardPack_1", 210, 4200, 3)]
	[InlineData("silverCardPack_1", 250, 2700, 2)]
	public void BuyingACardPackSpendsItsPriceAndAddsItsCards(string pack, int gold, int silver, int locks)
	{
		Store_Canvas store = Buy(pack);
		// Five reward cards are shown, and the card total goes from the sample's 10 to 15.
		Assert.Equal(5, store.storeCards.Count(c => c.gameObject.activeSelf));
		Assert.Equal(15, Player.GetCardTotal());
		// Skip(17) keeps only the rows after the sample's first 17, taken here as the pack's new
		// cards; sorting by card id keeps the check independent of the order in which the server
		// made them.
		Assert.Equal(new[] { "a_freeze", "c_hank", "c_monroe", "c_reaper", "w_kanabo" }, StandInServer.Rows("playerCards").Skip(17).Select(r => r.Get<ParseObject>("cardsId").ObjectId).OrderBy(id => id));
		Assert.Equal(new[] { gold, silver, locks }, new[] { Player.gold, Player.silver, Player.locks });
		ParseObject row = Row("player", "pHexHunter");
		Assert.Equal(new[] { gold, silver }, new[] { row.Get<int>("gold"), row.Get<int>("silver") });
		// The getCardPacks call carries the store entry's objectId, not the packId the test buys
		// by.
		Assert.Contains(StandInServer.Calls, c => c.Name == "getCardPacks" && (string)c.Parameters["cardPackId"] == World.Server.store.storeData.First(s => s.packId == pack).objectId);
	}

	/// <summary>
	/// Unpaid, gold stays at 250; paid, 200 gold is credited to reach 450. A purchaseHistory row is
	/// written in both cases, with saleSuccess recording the outcome.
	/// </summary>
	[Theory]
	[InlineData(false, 250)]
	[InlineData(true, 450)]
	public void ARealMoneyPackCreditsGoldOnlyWhenPaid(bool paid, int gold)
	{
		if (paid)
			StandInStore.MarkPaid("goldPack202_0715");
		Buy("goldPack202_0715");
		Assert.Equal(gold, Player.gold);
		Assert.Equal(paid, StandInServer.Rows("purchaseHistory").Single().Get<bool>("saleSuccess"));
		Assert.Equal(paid, Called("AddCurrency"));
		if (!paid)
			Assert.Equal("Purchase Failed : USER_CANCELLED", World.Find<TopBar_Canvas>().MessagePanel_Text.text);
	}

	/// <summary>
	/// From Low(250), with 2 blood points and 5 energy, the blood point refill costs 30 gold and
	/// fills to 10 while energy stays 5; the energy refill costs 20 gold and fills to 20 while
	/// blood points stay 2.
	/// </summary>
	[Theory]
	[InlineData("bpRefill", 220, 10, 5)]
	[InlineData("energyRefill", 230, 2, 20)]
	public void ARefillFillsItsBarForGold(string pack, int gold, int bp, int energy)
	{
		Buy(pack, Low(250));
		Assert.Equal(new[] { gold, bp, energy }, new[] { Player.gold, Player.bloodPoints_current, Player.energy_current });
		Assert.Equal(gold, Row("player", "pHexHunter").Get<int>("gold"));
	}

	/// <summary>
	/// With 10 gold, both a card pack and a refill are refused: gold, blood points and the 10 cards
	/// stay as they were, and no card pack is requested from the server.
	/// </summary>
	[Theory]
	[InlineData("goldCardPack_1")]
	[InlineData("bpRefill")]
	public void WithoutEnoughGoldNothingIsBoughtAndTheStoreOffersGold(string pack)
	{
		Store_Canvas store = Buy(pack, Low(10));
		Assert.Equal(new[] { 10, 2, 10 }, new[] { Player.gold, Player.bloodPoints_current, Player.GetCardTotal() });
		Assert.False(Called("getCardPacks"));
		StoreMessage prompt = World.Find<TopBar_Canvas>().storeMessage;
		Assert.True(prompt.gameObject.activeSelf);
		prompt.buttonText.GetComponentInParent<Button>().onClick.Invoke(); // STORE: the gold tab
		Assert.False(prompt.gameObject.activeSelf);
		// Tab 1 is the gold tab the prompt's button leads to, and its tab button reads as not
		// interactable once the store is on it.
		Assert.False(store.tabButtons[1].interactable);
	}

	/// <summary>
	/// The panel shows the 3 bought, and the player's locks go from 2 to 5.
	/// </summary>
	[Fact]
	public void BoughtLocksShowTheirPanelWhichItsCloseButtonHides()
	{
		Store_Canvas store = Buy("locks3");
		Assert.Equal(("3", 5), (store.lockPanelText.text, Player.locks));
		store.lockPanel.transform.Find("Close Button").GetComponent<Button>().onClick.Invoke();
		Assert.False(store.lockPanel.activeSelf);
	}

	/// <summary>
	/// NO hides the question's parent, opens no reward window, keeps the 250 gold and sends nothing
	/// to the server.
	/// </summary>
	[Fact]
	public void NoClosesThePurchaseQuestionWithoutBuying()
	{
		Store_Canvas store = Open<Store_Canvas>("Store");
		store.tabButtons[0].onClick.Invoke();
		store.scrollRectPanels[0].GetComponentsInChildren<Store_Object>().First(s => s.storeData.packId == "goldCardPack_1").buyButton.onClick.Invoke();
		store.yesNoNoButton.onClick.Invoke();
		World.Frames(200);
		Assert.False(store.yesNoButton.transform.parent.gameObject.activeSelf);
		Assert.DoesNotContain(store.rewardsPanels, window => window.activeSelf);
		Assert.Equal(250, Player.gold);
		Assert.False(Called("getCardPacks"));
	}

	/// <summary>
	/// Each opponent card reads name, a newline, then its level; the opponent list is requested for
	/// tournament 12, the sample's current tournament.
	/// </summary>
	[Fact]
	public void TheCurrentTournamentListsItsOpponents()
	{
		TournamentScene tour = Open<TournamentScene>("TourMenu");
		World.Frames(30);
		Assert.Equal(new[] { "Hexenbiest\nLevel 9", "Fuchsbau\nLevel 2" }, tour.tourOpponentPanel.GetComponentsInChildren<PVP_cardUI>().Select(c => c.levelText.text));
		Assert.StartsWith("<color=red>Time Left:\n</color>9 days", tour.tourTitleSubHeadingInfo.text);
		Assert.Contains(StandInServer.Calls, c => c.Name == "tmt_GetPVPList" && (int)c.Parameters["tournamentId"] == 12);
	}

	/// <summary>
	/// A null userInfo in the current-tournament reply leaves the player unregistered, so the
	/// register button shows. The register reply's flag and message then decide the outcome:
	/// accepted gives 2 opponents and opens the Recent and Rank tabs, refused gives none.
	/// </summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RegisteringJoinsTheTournamentWhenTheServerAccepts(bool accepted)
	{
		string data = World.SampleWith(root => {
			root["functions"]["tmt_GetCurrentTournament"]["userInfo"] = null;
			root["functions"]["tmt_RegisterForTournament"]["registered"] = accepted;
			root["functions"]["tmt_RegisterForTournament"]["message"] = accepted ? "Registered" : "The tournament is full.";
		});
		TournamentScene tour = Open<TournamentScene>("TourMenu", data);
		Assert.Equal("Winter Hunt", tour.tournamentTitleText.text);
		Assert.True(tour.registationBtn.activeInHierarchy);
		tour.registationBtn.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		Assert.Equal(accepted, World.Server.tourServerData.isRegisteredForTournament);
		Assert.Equal(accepted ? "Registered" : "The tournament is full.", World.Find<ConfirmationManager>().mainMessage.text);
		Assert.Equal(accepted ? 2 : 0, tour.tourOpponentPanel.GetComponentsInChildren<PVP_cardUI>().Length);
		// the Recent and Rank tabs open once registered
		Assert.Equal(new[] { accepted, accepted }, new[] { tour.UIButtons[1].interactable, tour.UIButtons[2].interactable });
	}

	// the register button, the registered text and the claim button, as the tournament and the player's place in it have them
	[Theory]
	[InlineData(null, null, false, false, false)] // registered, running: the opponents instead
	[InlineData("userInfo", null, true, false, false)] // not registered
	[InlineData("startDate", "2026-12-15T00:00:00.000Z", false, true, false)] // registered, not started
	[InlineData("endDate", "2026-12-09T00:00:00.000Z", false, false, true)] // registered, over
	public void TheRegistrationPanelShowsWhatThePlayersPlaceCalls(string field, string date, bool register, bool registered, bool claim)
	{
		// A null field keeps the plain sample. With no date, that field of the current-tournament
		// reply is nulled; otherwise the tournament row's date moves, either later than the server
		// clock (not started) or earlier (over).
		string data = field == null ? null : World.SampleWith(root => {
			if (date == null)
				root["functions"]["tmt_GetCurrentTournament"][field] = null;
			else
				root["classes"]["tournaments"][0][field]["iso"] = date;
		});
		TournamentScene tour = Open<TournamentScene>("TourMenu", data);
		World.Frames(30);
		Assert.Equal(new[] { register, registered, claim }, new[] { tour.registationBtn, tour.userRegisteredText.gameObject, tour.claimRewardButton.gameObject }.Select(g => g.activeInHierarchy));
		// The registered text is checked only in the row where it should be showing.
		Assert.True(!registered || tour.userRegisteredText.text == "You are registered!");
	}

	/// <summary>
	/// Each rank row is checked as rank, name and wins joined with spaces, with the player at place
	/// 2 between the places above and below.
	/// </summary>
	[Fact]
	public void TheRankTabShowsTheLeaderboardAroundThePlayer()
	{
		TournamentScene tour = Open<TournamentScene>("TourMenu");
		tour.UIButtons[2].onClick.Invoke();
		World.Frames(60);
		Assert.Equal("YOUR RANK: 2", tour.yourRankText.text);
		Assert.Equal(new[] { "1 Hexenbiest 9", "2 HexHunter 5", "3 Eisbiber 3" }, tour.playerRankPanel.GetComponentsInChildren<RankItem>().Select(r => r.rankText.text + " " + r.userNameText.text + " " + r.winsText.text));
		Assert.True(Called("tmt_GetLeaderboardAroundPlayer"));
	}

	/// <summary>
	/// With tmt_GetLeaderboard taken out of the sample's functions, the server has no reply for it;
	/// the loading overlay must still close and the Rank button stay enabled (enabled, not
	/// interactable, is what is checked).
	/// </summary>
	[Fact]
	public void ARankTabWhoseLeaderboardFailsToLoadStopsLoading()
	{
		TournamentScene tour = Open<TournamentScene>("TourMenu", World.SampleWith(root => root["functions"].AsObject().Remove("tmt_GetLeaderboard")));
		tour.UIButtons[2].onClick.Invoke();
		World.Frames(60);
		Assert.False(tour.loading.activeSelf);
		Assert.True(tour.UIButtons[2].enabled);
	}

	/// <summary>
	/// No frames are run: the prize panels are already filled when the click returns, one gold
	/// amount per place.
	/// </summary>
	[Fact]
	public void ThePrizesTabListsTheTournamentsAwards()
	{
		TournamentScene tour = Open<TournamentScene>("TourMenu");
		tour.UIButtons[3].onClick.Invoke();
		Assert.Equal(new[] { "500", "100", "10" }, tour.prizeMainPanel.GetComponentsInChildren<PrizePanel>().Select(p => p.goldText.text));
	}

	/// <summary>
	/// An end date before the server clock makes the tournament over, so the claim button shows;
	/// GetCustomerServiceMessage replies with an empty object, and type 3 covers a player row that
	/// still points at a message.
	/// </summary>
	[Theory]
	[InlineData(0)]
	[InlineData(3)] // a message was waiting, which the server no longer has
	public void AFinishedTournamentsAwardIsClaimedOnTheHomeScreen(int customerServiceMessageType)
	{
		TournamentScene tour = Open<TournamentScene>("TourMenu", World.SampleWith(root => {
			root["classes"]["tournaments"][0]["endDate"]["iso"] = "2026-12-09T00:00:00.000Z";
			root["classes"]["player"][0]["customerServiceMessageType"] = customerServiceMessageType;
			root["functions"]["GetCustomerServiceMessage"] = new JsonObject();
		}));
		Assert.True(tour.claimRewardButton.gameObject.activeInHierarchy);
		tour.claimRewardButton.onClick.Invoke();
		// The claim leads to the home screen, where the confirmation's OK collects the award.
		World.Load();
		World.Frames(60);
		World.Find<ConfirmationManager>().okButton.onClick.Invoke();
		World.Frames(120);
		// From 250 gold and 4200 silver the award adds 100 gold and 2000 silver; the 100 gold
		// matches the second prize listed in the prize tab, the place the row's battleRank
		// records.
		Assert.Equal(new[] { 350, 6200 }, new[] { Player.gold, Player.silver });
		ParseObject user = Row("tournamentUsers", "tu_12");
		Assert.True(user.Get<bool>("gotReward"));
		Assert.Equal("a_fire", user.Get<string>("rewardId"));
		Assert.Equal(2, user.Get<int>("battleRank"));
	}

	/// <summary>
	/// Opponents come from loadPVPUsers; dragging the first card down past the top of the list
	/// sends exactly one more load.
	/// </summary>
	[Fact]
	public void ThePvPMenuListsOpponentsInRange()
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		World.Frames(30);
		Assert.Equal(new[] { "Hexenbiest\nLevel 9", "Eisbiber\nLevel 5" }, pvp.defaultPlayerPanel.GetComponentsInChildren<PVP_cardUI>().Select(c => c.levelText.text));
		Assert.True(Called("loadPVPUsers"));
		int loads = StandInServer.Calls.Count(c => c.Name == "loadPVPUsers");
		World.Drag(pvp.defaultPlayerPanel.GetComponentInChildren<PVP_cardUI>(), pvp.showOpponentText); // pulled down past its top
		World.Frames(30);
		Assert.Equal(loads + 1, StandInServer.Calls.Count(c => c.Name == "loadPVPUsers"));
	}

	/// <summary>
	/// Each battle row is checked as its name text and result text joined with a space, covering
	/// one battle the player started and one they received.
	/// </summary>
	[Fact]
	public void TheRecentTabShowsThePlayersBattles()
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		pvp.UIButtons[1].onClick.Invoke();
		World.Frames(60);
		Assert.Equal(new[] { "You attacked <color=#C12B05ff>Eisbiber</color> You Won", "You were attacked by <color=#C12B05ff>Blutbad</color> You Lost" },
			pvp.scrollPanelList[1].GetComponentsInChildren<Recent_cardUI>().Select(r => r.playerNameText.text + " " + r.victoryText.text));
	}

	// The first opponent's card, then YES on the match panel.
	static void Challenge(string scene, string data = null)
	{
		World.Start(scene, data);
		World.Load(scene);
		World.Find<PVP_cardUI>().GetComponent<Button>().onClick.Invoke();
		World.Find<Rematch_panel>().yesButton.onClick.Invoke();
		// 60 frames cover the opponent request, the blood point spend and the change to the Battle
		// level.
		World.Frames(60);
	}

	/// <summary>
	/// From the PvP menu the battle row has no tourId, which the test reads as -1; from the
	/// tournament menu it carries 12. In both, the first opponent card is Hexenbiest, whose player
	/// id is pHexenbst.
	/// </summary>
	[Theory]
	[InlineData("PVPMenu", -1)]
	[InlineData("TourMenu", 12)]
	public void ChoosingAnOpponentStartsABattleForABloodPoint(string scene, int tourId)
	{
		Challenge(scene);
		Assert.Equal("Battle", HostLoop.LoadedLevels.Last());
		Assert.Equal(Player.bloodPoints_max - 1, Player.bloodPoints_current);
		ParseObject battle = StandInServer.Rows("PVPHistory").Single();
		Assert.Equal("pHexenbst", battle.Get<ParseObject>("enemyId").ObjectId);
		Assert.Equal(tourId, battle.ContainsKey("tourId") ? battle.Get<int>("tourId") : -1);
		// the player's deck is stored as the enemy's is: player-card ids, then meta ids
		Assert.Equal(new[] { "pc_nick", "pc_monroe", "pc_rosalee", "pc_reaper", "pc_tincture", "pc_crossbow" }, battle.Get<IList<string>>("playerDeckIds"));
		// The meta ids are the card ids behind the player-card ids above, in the same order.
		Assert.Equal(new[] { "c_nick", "c_monroe", "c_rosalee", "c_reaper", "cQToYC91EU", "w_crossbow" }, battle.Get<IList<string>>("playerDeckMetaIds"));
		Assert.Equal(new[] { "pc_hex_renard", "pc_hex_blutbad", "pc_hex_fire" }, battle.Get<IList<string>>("enemyDeckIds"));
	}

	/// <summary>
	/// Closing the match panel hides it and loads no level at all, not even the home screen.
	/// </summary>
	[Theory]
	[InlineData("PVPMenu")]
	[InlineData("TourMenu")]
	public void TheMatchPanelsCloseButtonClosesItWithoutABattle(string scene)
	{
		World.Start(scene);
		World.Load(scene);
		World.Find<PVP_cardUI>().GetComponent<Button>().onClick.Invoke();
		Rematch_panel panel = World.Find<Rematch_panel>();
		panel.closeButton.onClick.Invoke();
		World.Frames(10);
		Assert.False(panel.gameObject.activeInHierarchy);
		Assert.Empty(HostLoop.LoadedLevels);
	}

	/// <summary>
	/// Tutorial progress 3 opens the home screen on the attack message; the first button there
	/// leads to the PvP menu, where tapping the recent battle lights only the third arrow and opens
	/// the rematch panel.
	/// </summary>
	[Fact]
	public void ThePvPTutorialLeadsFromTheAttackThroughTheRecentTabToTheRematch()
	{
		World.Start("HomeScreen", World.SampleWith(w => w["classes"]["player"][0]["mainTutProgress"] = 3));
		World.Load();
		Assert.StartsWith("You have been attacked.", World.Find<HomeScreenManager>().genericMsgScr.mgsTextMesh.text);
		World.Find<HomeScreenManager>().buttonPanels.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
		World.Load("PVPMenu");
		World.Frames(200);
		PVPMain_Canvas pvp = World.Find<PVPMain_Canvas>();
		Assert.StartsWith("Select REMATCH", pvp.tutorial[1].mgsTextMesh.text);
		pvp.GetComponentInChildren<Recent_cardUI>().GetComponentInChildren<Button>().onClick.Invoke();
		World.Frames(100);
		Assert.Equal(new[] { false, false, true }, pvp.tutorialArrow.Select(a => a.activeSelf));
		Assert.True(pvp.rematchPanel.gameObject.activeInHierarchy);
	}

	/// <summary>
	/// The news feed entry naming Blutbad opens a rematch with the add-friend button hidden;
	/// World.Errors returns the error log collected while its action runs, and it is expected
	/// empty.
	/// </summary>
	[Fact]
	public void RevengeOnTheBotFromTheNewsFeedStartsABattleWithoutOfferingFriendship()
	{
		World.Start();
		World.Load();
		World.TapUI(World.Find<HomeScreenManager>().newsFeedScrollPanel.GetComponentsInChildren<NewsFeedManager>().First(n => n.newsFeedText.text.Contains("Blutbad")));
		World.Frames(5);
		Rematch_panel rematch = World.Find<Rematch_panel>();
		Assert.Equal("REMATCH?", rematch.rematchText.text);
		Assert.False(rematch.addFriendButton.activeInHierarchy);
		// YES fades in the panel's loading screen, without an error in the log
		Assert.Equal("", World.Errors(() => {
			rematch.yesButton.onClick.Invoke();
			World.Frames(60);
		}));
		Assert.Equal("Battle", HostLoop.LoadedLevels.Last());
		Assert.Equal("kbqNSQakBp", StandInServer.Rows("PVPHistory").Single().Get<ParseObject>("enemyId").ObjectId);
	}

	/// <summary>
	/// Typing a name and pressing search opens the match panel on that player; the text component
	/// is checked to show the typed name.
	/// </summary>
	[Fact]
	public void ATypedNameFindsThePlayerToFight()
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		World.Frames(30);
		InputField search = pvp.transform.Find("Search Field").GetComponent<InputField>();
		search.text = "Eisbiber";
		Assert.Equal("Eisbiber", search.textComponent.text);
		pvp.searchButton.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		Assert.True(pvp.rematchPanel.gameObject.activeInHierarchy);
		Assert.Equal("Eisbiber", pvp.rematchPanel.enemyNameText.text);
	}

	/// <summary>
	/// Both an unknown name and a bot's name end with the same alert, the loading overlay closed
	/// and no match panel.
	/// </summary>
	[Theory]
	[InlineData("Grimmster")]
	[InlineData("Blutbad")] // a bot is not found by name
	public void SearchingForAPlayerWhoIsNotThereSaysSo(string name)
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		World.Frames(30);
		pvp.transform.Find("Search Field").GetComponent<InputField>().text = name;
		pvp.searchButton.GetComponent<Button>().onClick.Invoke();
		World.Frames(30);
		Assert.True(pvp.alertMessage.activeInHierarchy);
		Assert.Equal("Unable to find a player with that name", pvp.alertMessage.GetComponentInChildren<Text>().text);
		Assert.False(pvp.loading.activeInHierarchy);
		Assert.False(pvp.rematchPanel.gameObject.activeInHierarchy);
	}

	/// <summary>
	/// The first opponent shows a +2 bonus and the second shows no badge; a card whose badge is
	/// hidden is recorded as null.
	/// </summary>
	[Fact]
	public void OnlyOpponentsWithABonusShowTheBonusBadge()
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		World.Frames(30);
		Assert.Equal(new[] { "+2", null }, pvp.defaultPlayerPanel.GetComponentsInChildren<PVP_cardUI>().Select(c => c.bonusPanel.activeInHierarchy ? c.bonusText.text : null));
	}

	/// <summary>
	/// With 0 blood points, the match panel's YES loads no level and never asks for the opponent's
	/// data; the top bar offers a purchase instead.
	/// </summary>
	[Fact]
	public void WithoutBloodPointsNoBattleStarts()
	{
		Challenge("PVPMenu", Low(250, 0));
		Assert.Empty(HostLoop.LoadedLevels);
		Assert.False(Called("getPVPOpponentData"));
		Assert.True(World.Find<TopBar_Canvas>().purchaseMessage.gameObject.activeSelf);
	}

	/// <summary>
	/// Three trips between the home screen and the leaderboard must each list exactly the two
	/// players, so no visit adds rows to those of an earlier one.
	/// </summary>
	[Fact]
	public void EachVisitToTheLeaderboardListsTheDailyRanksOnce()
	{
		World.Start();
		World.Load();
		for (int visit = 0; visit < 3; visit++) {
			World.Find<HomeScreenManager>().ChangeToScene(Values.scn_leaderboardScreen);
			World.Frames(60);
			Assert.Equal(new[] { "Hexenbiest", "HexHunter" }, World.Find<leaderboards_UI>().leaderboardPanel.GetComponentsInChildren<leaderboard_PlayerPanel>().Select(p => p.playerNameText.text));
			World.Find<BackButton>().GetComponent<Button>().onClick.Invoke();
			World.Load();
		}
	}

	/// <summary>
	/// Each daily row reads rank, name and wins joined with spaces.
	/// </summary>
	[Fact]
	public void TheLeaderboardListsTheDailyRanks()
	{
		leaderboards_UI board = Open<leaderboards_UI>("LeaderBoards");
		World.Frames(30);
		Assert.Equal(new[] { "1 Hexenbiest 9", "2 HexHunter 5" }, board.leaderboardPanel.GetComponentsInChildren<leaderboard_PlayerPanel>().Select(p => p.rankText.text + " " + p.playerNameText.text + " " + p.winsText.text));
	}

	/// <summary>
	/// From each of these scenes the back button loads only HomeScreen, and within 2 frames its
	/// manager is present.
	/// </summary>
	[Theory]
	[InlineData("Store")]
	[InlineData("TourMenu")]
	[InlineData("PVPMenu")]
	[InlineData("LeaderBoards")]
	public void TheBackButtonReturnsHome(string scene)
	{
		Open<BackButton>(scene).GetComponent<Button>().onClick.Invoke();
		World.Frames(2);
		Assert.Equal(new[] { "HomeScreen" }, HostLoop.LoadedLevels);
		Assert.NotNull(World.Find<HomeScreenManager>());
	}
}
