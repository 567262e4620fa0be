/*
 * Starts the game on the sample data, often with one field changed through SampleWith, and loads
 * the home screen. The tests then drive its news feed, daily rewards, daily quests, chat, top bar
 * refills, reward windows, profile, settings and startup loading. Each test presses buttons or
 * taps UI and runs enough frames for server answers and animations to finish. It then checks the
 * player row on the server, the PlayerData held by World.Server, the server's recorded calls and
 * the visible text. The sample player starts with 250 gold and 4200 silver, so money assertions
 * read as those amounts plus a reward or minus a cost.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The home screen's own jobs and windows, on the sample player as the host starts them.
public class HomeTests
{
	/// <summary>
	/// A null argument starts from the unchanged sample. Otherwise the given JSON text, built by
	/// SampleWith or Sample, is used for this run.
	/// </summary>
	static HomeScreenManager Home(string data = null)
	{
		World.Start(data: data);
		World.Load();
		return World.Find<HomeScreenManager>();
	}

	static PlayerData Player => World.Server.my_player;
	static TopBar_Canvas Top => World.Find<TopBar_Canvas>();
	/// <summary>
	/// Reads the sample player's row on the server side, so assertions see what was saved and not
	/// only what PlayerData holds in memory.
	/// </summary>
	static ParseObject PlayerRow() => StandInServer.Rows("player").First(p => p.ObjectId == "pHexHunter");
	static NewsFeedManager[] Feed(HomeScreenManager home) => home.newsFeedScrollPanel.GetComponentsInChildren<NewsFeedManager>();
	/// <summary>
	/// Matches on a substring of the entry text and returns null when no entry matches, which the
	/// removal tests rely on.
	/// </summary>
	static NewsFeedManager Item(HomeScreenManager home, string text) => Feed(home).FirstOrDefault(n => n.newsFeedText.text.Contains(text));
	static JsonNode Row(JsonNode root, string cls, string id) => root["classes"][cls].AsArray().First(r => (string)r["objectId"] == id);
	/// <summary>
	/// Returns the sample text with one field of one row replaced. For example, Sample("player",
	/// "pHexHunter", "gold", 5) leaves the player 5 gold.
	/// </summary>
	static string Sample(string cls, string id, string field, JsonNode value) => World.SampleWith(r => Row(r, cls, id)[field] = value);
	/// <summary>
	/// This is Parse's JSON shape for a date: a __type of Date and an ISO string.
	/// </summary>
	static JsonNode Date(string iso) => new JsonObject { ["__type"] = "Date", ["iso"] = iso };

	[Fact]
	public void TheNewsFeedShowsThePlayersNotifications()
	{
		HomeScreenManager home = Home();
		Assert.Equal("You were attacked", Item(home, "You lost to <color=#C70000ff>Blutbad</color>").headlineText.text);
		Assert.NotNull(Item(home, "Eisbiber</color> and lost a card"));
		Assert.Equal("New Facebook Friend", Item(home, "Rosa Fuchs").headlineText.text);
		// Loading the home screen also reports the tutorial achievement at 100 through Social.
		Assert.Contains("ReportProgress " + Values.ach_tutorialAndroid + " 100", Social.calls);
	}

	[Fact]
	public void AnAttackWhoseMessageEndsInTheBragShows()
	{
		// Even with extra text after the colon in its message, the entry keeps the attack headline
		// and the loss line.
		HomeScreenManager home = Home(Sample("playerNotification", "nt_1", "message", "Blutbad attacked you: \"Too slow, Grimm!\""));
		Assert.Equal("You were attacked", Item(home, "You lost to <color=#C70000ff>Blutbad</color>").headlineText.text);
	}

	[Fact]
	public void TheSameNotificationTwiceShowsOnce()
	{
		HomeScreenManager home = Home(World.SampleWith(r => {
			// The copy differs only in objectId and createdAt, so it is the same attack twice. It
			// must appear once in the player's list and once in the feed.
			JsonNode copy = Row(r, "playerNotification", "nt_1").DeepClone();
			copy["objectId"] = "nt_1b";
			copy["createdAt"] = "2026-12-10T08:00:00.000Z";
			r["classes"]["playerNotification"].AsArray().Add(copy);
		}));
		Assert.Single(Player.listOfNotis, n => n.attackerName == "Blutbad");
		Assert.Single(Feed(home), n => n.newsFeedText.text.Contains("Blutbad"));
	}

	[Fact]
	public void OpeningAnAttackShowsTheRematchAndRemovesTheNotification()
	{
		HomeScreenManager home = Home();
		// Tapping the entry opens the rematch panel and removes the notification from the feed,
		// from the player's list and from the server's rows.
		World.TapUI(Item(home, "Blutbad"));
		World.Frames(5);
		Assert.Equal("Blutbad", World.Find<Rematch_panel>().enemyNameText.text);
		Assert.False(World.Find<Rematch_panel>().friendAddPanel.activeSelf); // till a friend is added
		Assert.Null(Item(home, "Blutbad"));
		Assert.DoesNotContain(Player.listOfNotis, n => n.attackerName == "Blutbad");
		Assert.DoesNotContain(StandInServer.Rows("playerNotification"), r => r.ObjectId == "nt_1");
	}

	[Fact]
	public void TheFacebookReferralPaysItsGoldOnce()
	{
		// The PlayerPrefs are set after Reset and before Program.StartGame so the start reads
		// them. World.Start is not used here.
		World.Reset();
		PlayerPrefs.SetString("playerID", "pHexHunter");
		PlayerPrefs.SetString("fbid", "1000000000000001"); // the device signed in with Facebook before
		Program.StartGame("HomeScreen");
		World.Load();
		HomeScreenManager home = World.Find<HomeScreenManager>();
		World.TapUI(Item(home, "Claim your 100 gold"));
		World.Frames(30);
		Assert.Equal(250 + 100, Player.gold); // as the entry promises
		// Setting goldClaimed on the invite row and removing the entry from the feed keep the 100
		// gold from being paid a second time.
		Assert.True(World.Row("facebookInvites", "fi_1").Get<bool>("goldClaimed"));
		Assert.Null(Item(home, "Claim your 100 gold"));
	}

	[Fact]
	public void PullingTheNewsDownShowsAnAttackMadeSinceTheStart()
	{
		HomeScreenManager home = Home();
		// The attack row is saved to the server after the home screen has loaded, so the feed
		// built at start cannot contain it.
		ParseObject attack = new ParseObject("playerNotification");
		attack["playerId"] = ParseObject.CreateWithoutData("player", "pHexHunter");
		attack["type"] = Values.n_PVPBattle;
		attack["message"] = "Eisbiber attacked you";
		attack["enemyId"] = ParseObject.CreateWithoutData("player", "pEisbiber");
		attack["enemyName"] = "Eisbiber";
		attack["enemyAvatarMetaId"] = ParseObject.CreateWithoutData("cards", "c_rosalee");
		attack["enemyAvatarCardId"] = ParseObject.CreateWithoutData("playerCards", "pc_eis_rosalee");
		attack["playerWon"] = false;
		attack.SaveAsync();
		World.Frames(2);
		System.Func<bool> shown = () => Feed(home).Any(n => n.newsFeedText.text == "You lost to <color=#C70000ff>Eisbiber</color>");
		// Two frames later the attack is still missing, because the feed does not fetch new
		// notifications by itself before the pull.
		Assert.False(shown());
		World.Drag(Feed(home)[0], home.buttonPanels.transform); // from the top entry down to the big buttons
		World.Frames(30);
		Assert.True(shown());
		Assert.Equal(1, home.dailyNewsScroll.size);
	}

	[Fact]
	public void TheBackgroundAndQuittingScheduleTheNotificationsAndComingBackCancelsThem()
	{
		Home(Sample("player", "pHexHunter", "LastEnergyUsedAt", Date("2026-12-10T11:59:00.000Z"))); // energy fills in a while
		UTNotifications.Manager notifications = UTNotifications.Manager.Instance;
		// Only cancellations made after this count are examined, through the Skip below.
		int cancelled = notifications.cancelled.Count;
		ServerData server = World.Server;
		System.DateTime clock = server.GetCurrentServerTime();
		HostLoop.Pause(2); // two seconds away: the game goes on where it was, its clock moved on by them
		// The first operand checks that the ServerData object from before the pause still exists.
		// The second checks that its clock advanced by at least the two paused seconds.
		Assert.True(server && server.GetCurrentServerTime() >= clock.AddSeconds(2));
		Assert.Contains(Values.ln_energy, notifications.cancelled.Skip(cancelled));
		// Coming back from the background cancels the energy notification and leaves nothing
		// scheduled.
		Assert.Empty(notifications.scheduled);
		HostLoop.PressKey(KeyCode.Escape); // closes the daily quests
		World.Frames(3);
		HostLoop.PressKey(KeyCode.Escape);
		World.Frames(3);
		Assert.True(HostLoop.QuitRequested);
		// Quitting schedules the energy notification again under its full-energy title.
		Assert.Equal("Your Energy is full", notifications.scheduled[Values.ln_energy].title);
	}

	static DailyRewardPanel OpenDailyReward(HomeScreenManager home)
	{
		// Taps the daily reward entry in the feed and returns the one panel whose claim button is
		// showing, or null when none is.
		World.TapUI(Feed(home).First(n => n.newsFeedType == Values.n_dailyReward));
		World.Frames(3);
		return World.Find<DailyReward>().mainPanel.GetComponentsInChildren<DailyRewardPanel>().FirstOrDefault(d => d.claimButton.gameObject.activeSelf);
	}

	[Fact]
	public void TheThirdDayInARowGivesGoldSilverAndACard()
	{
		HomeScreenManager home = Home();
		// The count taken before the claim is the base, so the check holds however many freeze
		// cards the sample already has.
		int freezes = Player.myCards.Cards.Values.Count(c => c.cardMetaId == "a_freeze");
		DailyRewardPanel today = OpenDailyReward(home);
		// The sample's streak makes today the third day in a row, worth 30 gold, 300 silver and
		// one freeze card.
		Assert.Equal("DAY 3", today.dayText.text);
		today.claimButton.onClick.Invoke();
		World.Frames(300);
		Assert.Equal(250 + 30, PlayerRow().Get<int>("gold"));
		Assert.Equal(4200 + 300, PlayerRow().Get<int>("silver"));
		Assert.Equal(3, PlayerRow().Get<int>("consDailyReceived"));
		Assert.Equal(freezes + 1, Player.myCards.Cards.Values.Count(c => c.cardMetaId == "a_freeze"));
		Assert.DoesNotContain(Feed(home), n => n.newsFeedType == Values.n_dailyReward);
	}

	[Fact]
	public void AMissedDayStartsTheDailyRewardOverAndTodaysIsClaimedOnce()
	{
		// The last reward lies more than a day back, so the streak restarts at DAY 1. That is
		// worth 10 gold, and the top bar shows 250 + 10 = 260.
		HomeScreenManager home = Home(Sample("player", "pHexHunter", "DailyRewardReceivedAt", Date("2026-12-07T08:30:00.000Z")));
		DailyRewardPanel today = OpenDailyReward(home);
		Assert.Equal("DAY 1", today.dayText.text);
		today.claimButton.onClick.Invoke();
		World.Frames(120);
		Assert.Equal(250 + 10, PlayerRow().Get<int>("gold"));
		Assert.Equal("260", Top.goldText.text);
		// After the claim no panel shows its claim button, so today's reward cannot be claimed
		// twice.
		Assert.DoesNotContain(World.Find<DailyReward>().mainPanel.GetComponentsInChildren<DailyRewardPanel>(), d => d.claimButton.gameObject.activeSelf);
	}

	static DailyQuest[] Quests() => World.Find<DailyQuestManager>().mainPanel.GetComponentsInChildren<DailyQuest>();

	[Fact]
	public void ADoneDailyQuestGivesItsRewardAndTheNextQuestOfItsKind()
	{
		Home();
		DailyQuest[] rows = Quests();
		// Only the first of the three sample quests is done, so only its claim button is enabled.
		Assert.Equal(new[] { true, false, false }, rows.Select(q => q.claimButton.interactable));
		rows[0].claimButton.onClick.Invoke();
		World.Frames(300);
		Assert.Equal(4200 + 150, PlayerRow().Get<int>("silver"));
		// The claimed row is reused for the next quest of the same kind, with its own name and
		// progress. The new id takes the old one's place at the front of the list.
		Assert.Equal("Spice Master", rows[0].nameText.text);
		Assert.Equal("3/6", rows[0].progressText.text);
		Assert.Equal(new[] { "dq_match3b", "dq_winpvp", "dq_evolve" }, PlayerRow().Get<IList<string>>("dailyQuests"));
	}

	[Fact]
	public void WithoutANextQuestTheClaimedRowCloses()
	{
		// Without the GetNewDailyQuest function there is no next quest. The row is hidden, and the
		// claimed id is dropped, leaving two ids.
		Home(World.SampleWith(r => r["functions"].AsObject().Remove("GetNewDailyQuest")));
		DailyQuest done = Quests()[0];
		done.claimButton.onClick.Invoke();
		World.Frames(300);
		Assert.False(done.gameObject.activeSelf);
		Assert.Equal(4200 + 150, Player.silver);
		Assert.Equal(new[] { "dq_winpvp", "dq_evolve" }, Player.dailyQuests);
	}

	/// <summary>
	/// Each child of the global panel is one line with Username and Message children, read in
	/// hierarchy order. A child missing either of them throws.
	/// </summary>
	static string[] Lines(ChatManager chat) =>
		chat.globalChatPanel.transform.Cast<Transform>().Select(l => l.Find("Username").GetComponent<Text>().text + ": " + l.Find("Message").GetComponent<Text>().text).ToArray();

	[Fact]
	public void AChatMessageReachesTheChannelAndShowsAsALine()
	{
		Home().chatButton.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		ChatManager chat = World.Find<ChatManager>();
		Assert.Equal(new[] { "Hexenbiest: Anyone up for a tournament fight?", "Eisbiber: Not me, I just lost my Frost Hex." }, Lines(chat));	// the oldest first
		foreach (string message in new[] { "  ", "Anyone seen the Hexenbiest?" }) {	// a blank one is not sent
			chat.chatInputField.text = message;
			chat.transform.Find("sendButton").GetComponent<Button>().onClick.Invoke();
			World.Frames(10);
		}
		// Two sends give three lines: the two sample lines plus the one real message. The server
		// saw that message exactly once.
		Assert.Equal(3, Lines(chat).Length);
		Assert.Equal("HexHunter: Anyone seen the Hexenbiest?", Lines(chat).Last());
		Assert.Single(StandInServer.Calls, c => c.Name == "SaveChatToServer" && (string)c.Parameters["message"] == "Anyone seen the Hexenbiest?");
	}

	[Fact]
	public void TheRewardWindowGivesACardAndTheLevelUp()
	{
		HomeScreenManager home = Home();
		int cardRows = StandInServer.Rows("playerCards").Count;
		// The xp given is what lifts the player to getXpFromLevel(6), rounded up, and the row ends
		// at level 7. The window also pays 5 gold and 100 silver.
		home.CreateRewardWindow(100, 5, (int)System.Math.Ceiling(Player.getXpFromLevel(6)) - Player.xp, true, "c_hank");
		World.Frames(600);
		ParseObject row = PlayerRow();
		Assert.Equal(7, row.Get<int>("level"));
		Assert.Equal(250 + 5 + 15, row.Get<int>("gold"));	// and level 7's gold and silver
		Assert.Equal(4200 + 100 + 600, row.Get<int>("silver"));
		Assert.Equal(cardRows + 1, StandInServer.Rows("playerCards").Count);
		Assert.False(World.TapTheSpreadsBackdrop());	// over the reward's card
		Assert.True(World.Find<RewardsPF>().nextButton.activeInHierarchy);
	}

	[Fact]
	public void TheFeaturedCardsFollowTheServersPriorityAndOpenTheirCard()
	{
		HomeScreenManager home = Home();
		FeaturedCard[] cards = home.featuredCardMainPanel.GetComponentsInChildren<FeaturedCard>();
		// The featured cards are laid out in the server's priority order: store, then card detail,
		// then tournament.
		Assert.Equal(new[] { Values.f_store, Values.f_cardDetail, Values.f_tournament }, cards.Select(c => c.featuredType));
		cards[1].GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		Assert.NotNull(GameObject.Find("CardDetailCanvas"));
		// The card that the card-detail entry opens must be one of these three ids.
		Assert.Contains(World.Find<GetCard>().cardMetaObjectID, new[] { "c_nick", "c_monroe", "aEsi4MwcN5" });
	}

	[Fact]
	public void TheStoreHoldsTheActivePacksAsTheServerSellsThem()
	{
		Home();
		StoreData[] packs = World.Server.store.storeData.ToArray();
		// Each active inAppStore row becomes exactly one StoreData, and inactive rows are left
		// out.
		Assert.Equal(StandInServer.Rows("inAppStore").Count(r => r.Get<bool>("isActive")), packs.Length);
		StoreData gold = packs.Single(p => p.packId == "goldCardPack_1");
		// Comparing tuples checks all five fields at once and shows every value on a mismatch.
		Assert.Equal((storePriceTypes.gold, 40f, true, 40f, 4), (gold.priceType, gold.price, gold.onSale, gold.salePrice, gold.saleItemValue));
		StoreData starter = packs.Single(p => p.packId == "cardCombo_12102026");
		Assert.Equal((storePriceTypes.realMoney, storePackType.featured, "st_goldcp", 1), (starter.priceType, starter.storeType, starter.extraCardPackId, starter.locksInCardPack));
	}

	[Theory]
	[InlineData("Battle", "PVPMenu")]
	[InlineData("Quests", "EpisodeSelection")]
	[InlineData("My Cards", "DeckBuilder")]
	[InlineData("collectButton", "CardCollections")]
	[InlineData("Tournament Button", "TourMenu")]
	public void TheHomeButtonsLoadTheirScenes(string button, string scene)
	{
		Home();
		// GameObject.Find looks the button up by object name. The last loaded level and an object
		// of the scene's root type must both match the scene.
		GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
		World.Frames(5);
		Assert.Equal(scene, HostLoop.LoadedLevels.Last());
		Assert.NotNull(Object.FindObjectOfType(Scenes.Roots[scene]));
	}

	[Theory]
	[InlineData("addGoldButton", 1)]
	[InlineData("addSilverButton", 2)]
	public void TheTopBarsGoldAndSilverOpenTheirStoreTab(string button, int tab)
	{
		Home();
		// Gold opens tab 1 and silver opens tab 2, and the store scene is loaded right after the
		// tap.
		GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
		World.Load("Store");
		Assert.False(World.Find<Store_Canvas>().tabButtons[tab].interactable);	// the open tab
	}

	// the top bar's energy window (SpecialStoreMessage), opened by the energy's "+" once the bar has stopped moving
	static SpecialStoreMessage OpenEnergyWindow()
	{
		// Setting energy and calling ChangeEnergy moves the bar, and the 200 frames let it stop
		// before the plus is tapped.
		Player.energy_current = 5;
		Top.ChangeEnergy();
		World.Frames(200);
		Top.energyPlus.GetComponentInParent<Button>().onClick.Invoke();
		World.Frames(2);
		return Top.specialStoreMessage;
	}

	// the blood points' "+", once the bar has stopped moving
	static void TapBloodPointsPlus()
	{
		Player.bloodPoints_current = 2;
		Top.ChangeBP();
		World.Frames(200);
		Top.bpPlus.GetComponentInParent<Button>().onClick.Invoke();
	}

	[Fact]
	public void TheTopBarRefillsSpendGold()
	{
		Home();
		TapBloodPointsPlus();
		Top.purchaseMessage.buyButtonText.GetComponentInParent<Button>().onClick.Invoke();	// "spend 5 gold to refill?"
		OpenEnergyWindow().refillButton.onClick.Invoke();
		World.Frames(10);
		ParseObject row = PlayerRow();
		// Both bars end full at 10 blood points and 20 energy, and the gold falls from 250 by both
		// refill costs.
		Assert.Equal((10, 20), (row.Get<int>("bloodPointsCurrent"), row.Get<int>("energyCurrent")));
		Assert.Equal(250 - Values.bp_refillCost - Values.energy_refillCost, row.Get<int>("gold"));
	}

	[Fact]
	public void EnergyBackSinceTheLastStartKeepsTheTimeTowardTheNextPoint()
	{
		Home(World.SampleWith(r => { // 10 energy, spent 15 minutes ago: one point back and 5 minutes toward the next
			Row(r, "player", "pHexHunter")["energyCurrent"] = 10;
			Row(r, "player", "pHexHunter")["LastEnergyUsedAt"] = Date("2026-12-10T11:45:00.000Z");
		}));
		Assert.Equal(11, PlayerRow().Get<int>("energyCurrent"));
		// LastEnergyUsedAt moves forward so that the 5 spare minutes carry over. Now minus it is
		// 300 seconds, and the range up to 360 allows for the time the test itself takes.
		Assert.InRange((World.Server.GetCurrentServerTime() - PlayerRow().Get<System.DateTime>("LastEnergyUsedAt")).TotalSeconds, 300, 360);
	}

	[Fact]
	public void ARefillWithoutEnoughGoldAsksToBuyGold()
	{
		// With only 5 gold the refill is not bought. The store prompt opens, and blood points and
		// gold keep their values.
		Home(Sample("player", "pHexHunter", "gold", 5));
		TapBloodPointsPlus();
		World.Frames(10);
		Assert.True(Top.storeMessage.gameObject.activeSelf);
		Assert.Equal((2, 5), (Player.bloodPoints_current, Player.gold));
	}

	[Fact]
	public void TheGoldTweetFailsAndTheWindowSaysSo()
	{
		Home();
		SpecialStoreMessage window = OpenEnergyWindow();
		window.tweetButton.onClick.Invoke();
		World.Frames(30);
		// The posted text is the gold tweet message, a space and the download link. The tweet is
		// reported as failed, so no gold is paid and the refill stays available.
		Assert.Equal(Values.goldTweetMessage + " " + Values.twitterDownloadLink, TwitterSNS.Instance().posts.Last());
		Assert.Equal("Tweet failed. Please try again", Top.MessagePanel_Text.text);
		Assert.True(window.refillButton.interactable);
		Assert.Equal(250, Player.gold);
	}

	[Fact]
	public void FacebookSignInIsCancelled()
	{
		Home();
		// The Facebook button asks for confirmation first. After the OK, the sign-in ends with the
		// player still signed out and the dialog closed.
		OpenEnergyWindow().fbButton.onClick.Invoke();
		World.Frames(2);
		World.Find<ConfirmationManager>().okButton.onClick.Invoke();	// "connect this account with facebook?"
		World.Frames(5);
		Assert.False(Player.fb_loggedIn);
		Assert.Null(World.Find<ConfirmationManager>());
	}

	// the card detail of the sample's Kanabo, still evolving for a while
	static GetCard OpenEvolvingCard(string gold)
	{
		// The evolve date keeps the Kanabo evolving at start. Overwriting the cost text lets each
		// test choose the price that the evolve-now button charges against.
		Home(Sample("playerCards", "pc_kanabo", "evolveDate", Date("2026-12-10T11:59:00.000Z"))).OpenCard(Player.myCards.Cards["pc_kanabo"]);
		World.Frames(60);
		GetCard card = World.Find<GetCard>();
		card.goldCostText.text = gold;
		card.evolveNowButton.onClick.Invoke();
		return card;
	}

	[Fact]
	public void EvolvingNowAsksFirstAndChargesOnce()
	{
		OpenEvolvingCard("30");
		World.Find<YesNoButton>().YesButton.onClick.Invoke();
		World.Frames(5);
		// 30 of the 250 gold is charged once, leaving 220, and the card detail closes.
		Assert.Equal(220, PlayerRow().Get<int>("gold"));
		Assert.False(Player.myCards.Cards["pc_kanabo"].isEvolving);
		Assert.Null(World.Find<YesNoButton>());
		Assert.Null(GameObject.Find("CardDetailCanvas"));
	}

	[Fact]
	public void SayingNoOrLackingGoldLeavesTheCardEvolving()
	{
		GetCard card = OpenEvolvingCard("30");
		World.Find<YesNoButton>().NoButton.onClick.Invoke();
		World.Frames(5);
		Assert.Null(World.Find<YesNoButton>());
		// 300 is more than the 250 gold held, so no yes/no dialog opens and the card keeps
		// evolving.
		card.goldCostText.text = "300";
		card.evolveNowButton.onClick.Invoke();
		Assert.Null(World.Find<YesNoButton>());
		Assert.True(Player.myCards.Cards["pc_kanabo"].isEvolving);
		Assert.Equal(250, Player.gold);
	}

	[Fact]
	public void ARewardCardOverTheLimitMustBePaidForWithASoldCard()
	{
		// An inventorySlot of 11 plus the two reward cards puts the total over the limit, so the
		// card-max window asks for a card to sell.
		HomeScreenManager home = Home(Sample("player", "pHexHunter", "inventorySlot", 11));
		home.CreateRewardWindow(0, 0, 0, false, "c_hank");	// the window pages through five cards not in the deck
		home.CreateRewardWindow(0, 0, 0, false, "c_monroe");
		World.Frames(300);
		cardMaxWarning_Generic window = Top.cardMaxWindow;
		Assert.True(window.gameObject.activeSelf);
		window.cardButtons[0].GetComponent<Button>().onClick.Invoke();
		Assert.True(window.sellButton.interactable);
		window.sellButton.onClick.Invoke();
		World.Frames(5);
		// Selling the first listed card brings the total back to 11 and adds silver.
		Assert.Equal(11, Player.GetCardTotal());
		Assert.True(PlayerRow().Get<int>("silver") > 4200);
		Assert.False(window.gameObject.activeSelf);
	}

	[Fact]
	public void TheLoadingPanelShowsTheStepsInOrder()
	{
		// Uses World.Start without World.Load so the loading panel can be watched while it runs.
		// Each text change is recorded once, until the panel hides or 7200 frames pass.
		World.Start();
		LoadingText loading = World.Find<LoadingText>();
		List<string> shown = new List<string>();
		float slider = 0;
		World.Frames(1);
		HostLoop.RunUntil(() => {
			if (!loading.processText.gameObject.activeInHierarchy)
				return true;
			if (shown.LastOrDefault() != loading.processText.text)
				shown.Add(loading.processText.text);
			slider = loading.slider.value;
			return false;
		}, 60 * 120);
		// the steps in order, as far as the server got while the panel showed
		string[] steps = { "Loading Config Data...", "Loading Constants...", "Loading MetaData...", "Loading Player Data...", "Loading Daily News...",
			"Loading Facebook...", "Loading Store...", "Loading Featured Cards...", "Loading Daily Quest...", "Done Loading" };
		// shown must be a prefix of steps. A skipped or reordered step fails the test, but a panel
		// that hides early does not.
		Assert.Equal(steps.Take(shown.Count), shown);
		Assert.True(shown.Count > 0 && slider > 0);
		Assert.StartsWith("LOADING.", loading.loadingText.text);
		// World.Load completes the start that the panel was showing.
		World.Load();
	}

	static ProfilePanel OpenProfile()
	{
		Home();
		Top.addXPButton.onClick.Invoke();	// the name on the top bar
		World.Frames(2);
		ProfilePanel profile = World.Find<ProfilePanel>();
		// The edit-name section is opened before returning, so the name field and its buttons are
		// ready for the tests.
		profile.transform.Find("Edit Name Button").GetComponent<Button>().onClick.Invoke();
		return profile;
	}

	[Fact]
	public void TappingTheNameOpensTheProfileWhereTheNameIsChanged()
	{
		ProfilePanel profile = OpenProfile();
		Assert.Equal(("HexHunter", "2"), (profile.username.text, profile.lockTotal.text));
		Assert.Equal(new[] { "1", "0", "0", "2", "1", "0", "1" }, profile.match3Totals.Select(t => t.text));
		profile.nameInputField.text = "Grimm Reaper";
		profile.nameYesButton.onClick.Invoke();
		World.Frames(5);
		Assert.Equal("Grimm Reaper", PlayerRow().Get<string>("username"));
		// A valid name goes to validateUsername exactly once. It is then saved to the row and
		// shown on the top bar.
		Assert.Single(StandInServer.Calls, c => c.Name == "validateUsername");
		Assert.Equal("Grimm Reaper", Top.playerNameText.text);
		Assert.False(profile.nameObject.activeInHierarchy);
	}

	[Theory]
	[InlineData("Hex!Slayer")]
	[InlineData("   ")]
	public void AnEmptyOrForbiddenNameIsRefusedWithoutACall(string name)
	{
		ProfilePanel profile = OpenProfile();
		// An empty field disables the yes button. The forbidden and blank names are pressed anyway
		// and are rejected without a server call.
		profile.nameInputField.text = "";
		Assert.False(profile.nameYesButton.interactable);
		profile.nameInputField.text = name;
		profile.nameYesButton.onClick.Invoke();
		World.Frames(5);
		Assert.True(profile.nameTakenObject.activeInHierarchy);
		Assert.DoesNotContain(StandInServer.Calls, c => c.Name == "validateUsername");
		Assert.Equal("HexHunter", PlayerRow().Get<string>("username"));
	}

	static SettingsWindow OpenSettings(HomeScreenManager home)
	{
		home.mainPanel.Find("Settings Button").GetComponent<Button>().onClick.Invoke();
		World.Frames(2);
		return World.Find<SettingsWindow>();
	}

	[Fact]
	public void TheSettingsButtonOpensSettingsWhoseVolumeHoldsOnClose()
	{
		SettingsWindow settings = OpenSettings(Home());
		settings.soundSlider.value = 0.3f;	// the slider's drag
		settings.transform.Find("Close Button").GetComponent<Button>().onClick.Invoke();
		Assert.False(settings.gameObject.activeInHierarchy);
		// The volume lands on soundObj's AudioSource and keeps its value after the window closes.
		Assert.Equal(0.3f, GameObject.Find("soundObj").GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void TheSettingsTogglesTurnOffNotificationsAndBilling()
	{
		SettingsWindow settings = OpenSettings(Home());
		Assert.True(World.Server.isUniBillOn);	// opening the window leaves it as it was
		settings.notificationToggle.isOn = false;
		// The notification toggle is saved on the player row, while the billing toggle changes
		// only ServerData.
		settings.uniBillToggle.isOn = false;
		World.Frames(5);
		Assert.True(PlayerRow().Get<bool>("isNotificationOff"));
		Assert.False(World.Server.isUniBillOn);
	}

	[Fact]
	public void ResettingTheTutorialsStartsTheFirstOneOnTheHomeScreen()
	{
		HomeScreenManager home = Home();
		OpenSettings(home).transform.Find("Reset Tutorial Button").GetComponent<Button>().onClick.Invoke();
		World.Frames(5);
		// The reset puts the tutorial back at its main-menu state and shows the welcome message on
		// this same screen.
		Assert.Equal(Player.t_mainMenu, Player.getTutorialState());
		Assert.True(home.genericMsgScr.gameObject.activeInHierarchy);
		Assert.Contains("welcome to", home.genericMsgScr.mgsTextMesh.text);
	}

	[Fact]
	public void TheDailyRewardButtonGivesOneDayAndTheTopBarShowsItAfterNext()
	{
		// The button gives the same third-day reward as the feed entry, and the player row holds
		// it straight away.
		Home().dailyRewardButton.onClick.Invoke();
		World.Frames(600);
		ParseObject row = PlayerRow();
		Assert.Equal((3, 250 + 30, 4200 + 300), (row.Get<int>("consDailyReceived"), row.Get<int>("gold"), row.Get<int>("silver")));
		RewardsNextButton next = World.Find<RewardsNextButton>();
		World.Tap(next);
		World.Find<ConfirmationManager>().closeButton.onClick.Invoke();	// "Enjoying Grimm? Please rate us!"
		// The top bar shows the new amounts only after next is tapped twice, with the rating
		// prompt closed between the taps.
		World.Tap(next);
		World.Frames(30);
		Assert.Equal(("280", "4500"), (Top.goldText.text, Top.silverText.text));
	}

	[Fact]
	public void TwoLevelsAtOnceGiveEachLevelsRewardsAndTheBarShowsTheLevel()
	{
		HomeScreenManager home = Home();
		// Xp up to getXpFromLevel(7) lifts the player two levels at once, to level 8.
		home.CreateRewardWindow(0, 0, (int)System.Math.Ceiling(Player.getXpFromLevel(7)) - Player.xp, true, null);
		World.Frames(600);
		ParseObject row = PlayerRow();
		Assert.Equal((8, 250 + 15, 4200 + 600), (row.Get<int>("level"), row.Get<int>("gold"), row.Get<int>("silver")));	// level 7's; level 8 has none
		Assert.Equal("lvl 8", Top.levelText.text);
	}

	[Fact]
	public void AFailedMetadataAnswerIsAskedAgain()
	{
		// Removing getAllMetadata makes the first answer fail. Loading the sample again lets the
		// retry succeed, so exactly two calls are made.
		World.Start(data: World.SampleWith(r => r["functions"].AsObject().Remove("getAllMetadata")));
		Assert.True(HostLoop.RunUntil(() => StandInServer.Calls.Any(c => c.Name == "getAllMetadata"), 600));
		World.Frames(5);
		StandInServer.Load();	// the server is back
		World.Load();
		Assert.True(World.Server.allStartupDataLoaded);
		Assert.Equal(2, StandInServer.Calls.Count(c => c.Name == "getAllMetadata"));
	}

	[Fact]
	public void TheFeaturedStoreCardOpensTheStore()
	{
		// Tapping the featured store card loads the Store scene.
		Home().featuredCardMainPanel.GetComponentsInChildren<FeaturedCard>().First(c => c.featuredType == Values.f_store).GetComponent<Button>().onClick.Invoke();
		World.Frames(5);
		Assert.Equal("Store", HostLoop.LoadedLevels.Last());
	}
}
