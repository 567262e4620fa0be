// The scenes the host starts (the scene files themselves are not part of the scripts): each scene's root
// component, and what its scene file holds that the code reaches through another object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Roots and Wire are keyed by the same scene names. Renaming a scene means changing both the
/// dictionary key and Wire's matching string test. A scene with no block in Wire gets only the
/// shared prefab edits at its top.
/// </summary>
public static class Scenes
{
	// Scene name (Values.scenes) to the component on that scene's root. Match3, Battle and
	// WheelOfFortune have no root class in these scripts: loading them is recorded and nothing starts.
	public static readonly Dictionary<string, Type> Roots = new Dictionary<string, Type> {
		{ "HomeScreen", typeof(HomeScreenManager) }, { "ChooseAvatar", typeof(ChooseAvatar) },
		{ "DeckBuilder", typeof(DeckBuilder) }, { "CardCollections", typeof(CardCollectionsManager) },
		{ "EvolveScreen", typeof(EvolutionManager) }, { "EnhanceScreen", typeof(EnhancementManager) },
		{ "Store", typeof(Store_Canvas) }, { "TourMenu", typeof(TournamentScene) },
		{ "PVPMenu", typeof(PVPMain_Canvas) }, { "LeaderBoards", typeof(leaderboards_Main) },
		{ "EpisodeSelection", typeof(GenerateEpisodes) }, { "Quests", typeof(Quests) },
		{ "HiddenObject", typeof(HiddenGame) }, { "Debug", typeof(DebugPlayerLoader) },
		{ "TestScreen", typeof(Test) }, { "MainMenu", typeof(MainMenu) },
	};

	// The other components on a scene's root, where the code reaches them through it.
	public static readonly Dictionary<string, Type[]> Helpers = new Dictionary<string, Type[]> {
		{ "DeckBuilder", new[] { typeof(TabSelecting), typeof(OpenCardDetail), typeof(CardEvolutionDisplay), typeof(MyCardTutorial), typeof(EnhanceStatusDisplay), typeof(DeckSorting) } },
		{ "CardCollections", new[] { typeof(CardCollectionTutorial), typeof(OpenCardDetail) } },
		{ "EvolveScreen", new[] { typeof(EvolutionTutorial) } }, { "EnhanceScreen", new[] { typeof(EnhancementTutorial) } },
		{ "HomeScreen", new[] { typeof(OpenCardDetail) } },
	};

	// What the scene file holds that the code reaches through another object, set before the scene wakes.
	public static void Wire(string scene, GameObject go)
	{
		// the card detail, which many scenes open: its refill window and its full image wait hidden; evolving now costs
		// the speed-up's gold (the price that the evolution tutorial gives for it); its close button is the card panel's
		GetCard detail = Resources.Load<GameObject>("Prefabs/DeckBuilder/Card Details Canvas").GetComponent<GetCard>();
		// Resources.Load hands back the prefab asset itself, not a copy. The edits below therefore
		// reach every copy instantiated from it afterwards, while copies made before Wire keep the
		// prefab as it was.
		foreach (GameObject hidden in new[] { detail.refillPopUp, detail.fullCharImage.gameObject, detail.fullCharBG })
			hidden.SetActive(false);
		detail.goldCostText.text = Values.speedUpCost.ToString();
		// Find takes a path below the card detail. If either name is missing it returns null and
		// GetComponent throws, which stops the rest of Wire for every scene.
		detail.closeButton = detail.transform.Find("Card Panel/Close Button").GetComponent<Button>();
		// its refill window's silver price sits on the window's silver button, and the card detail reads it too
		RefillPopUp refill = detail.refillPopUp.GetComponent<RefillPopUp>();
		// Passing false keeps the text's local layout, so it lands on the button as laid out
		// rather than at its old world position.
		refill.silverCostText.transform.SetParent(detail.silverRefillButton.transform, false);
		detail.refillSilverCostText = refill.silverCostText;
		// the match panel, which the news feed and the PvP and tournament menus open: its friend-added note waits hidden
		Resources.Load<GameObject>("Prefabs/PVPMain/Rematch_Panel").GetComponent<Rematch_panel>().friendAddPanel.SetActive(false);
		// an opponent's card in those menus is itself the button that picks the opponent
		PVP_cardUI opponent = Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object").GetComponent<PVP_cardUI>();
		opponent.cardButton = opponent.GetComponent<Button>();
		// Each block below runs only for its own scene, after the prefab edits above, which run
		// for every scene.
		if (scene == "HomeScreen") {
			HomeScreenManager home = go.GetComponent<HomeScreenManager>();
			home.mainPanel.gameObject.AddComponent<Canvas>();
			home.mainPanel.name = "Canvas"; // the news feed's panels open on it by name
			HostLoop.BuildSceneRoot("TwitterSNSListener", typeof(TwitterSNSListener)); // the plugin's answers reach the windows through it
			new GameObject("Text").AddComponent<Text>().transform.SetParent(home.dailyQuestNoti.transform, false);
			// the news feed's content sits in a scroll view (its entries pass their drags to it), above the four big buttons; its
			// vertical scrollbar is the one that the pull-down refresh reads
			ScrollRect news = new GameObject("News Scroll View").AddComponent<ScrollRect>();
			news.transform.SetParent(home.mainPanel, false);
			news.transform.localPosition = new Vector3(0, 2, 0);
			home.newsFeedScrollPanel.SetParent(news.transform, false);
			news.content = home.newsFeedScrollPanel;
			news.verticalScrollbar = home.dailyNewsScroll;
			// Each TopBar call adds its listeners again to what BuildSceneRoot returns. A scene
			// therefore calls it once and shares the result.
			TopBar_Canvas top = TopBar();
			home.topBarCanvas = top.GetComponent<Canvas>();
			// DestroyImmediate removes the old chat button now rather than at the end of the
			// frame. Nothing looking it up later in this frame meets it beside the one Chat
			// builds.
			UnityEngine.Object.DestroyImmediate(home.chatButton);
			home.chatButton = Chat(home.mainPanel, home.mainPanel.gameObject).gameObject;
			// the carousel's card pack window: its card slots (an array that its manifest lines cannot set), the power-up icon
			// that it copies beside itself, the power-up and lock panels, all hidden until a pack is opened
			CardPackPanel pack = Resources.Load<GameObject>("Prefabs/Store/CardPack_Panel_new").GetComponent<CardPackPanel>();
			// Passing true includes the inactive slots. The array follows hierarchy order, so
			// storeCards[i] is the i-th Store_Card under the panel.
			pack.storeCards = pack.GetComponentsInChildren<Store_Card>(true);
			foreach (GameObject hidden in pack.storeCards.Select(c => c.gameObject).Append(pack.powerUpObj).Append(pack.match3PowerUpPanel).Append(pack.lockPanel))
				hidden.SetActive(false);
			// the loading panel's steps; the daily reward button
			Part<LoadingText>(home.loadingPanel.transform, "LoadingText");
			home.dailyRewardButton.onClick.AddListener(home.ReceiveDailyReward);
			// the profile (its power-up totals; the rename window, opened by its edit button), opened by the top bar's name and level
			ProfilePanel profile = Part<ProfilePanel>(home.mainPanel, "ProfilePanel");
			// The profile's own top bar is removed at once, and its reference is pointed at the
			// scene's shared top bar.
			UnityEngine.Object.DestroyImmediate(profile.topBar.gameObject);
			profile.topBar = top;
			// Seven and four texts, named from 0: "Match3 Total 0" to "Match3 Total 6" and "Memory
			// Total 0" to "Memory Total 3".
			profile.match3Totals = Enumerable.Range(0, 7).Select(i => Part<Text>(profile.transform, "Match3 Total " + i)).ToArray();
			profile.memTotals = Enumerable.Range(0, 4).Select(i => Part<Text>(profile.transform, "Memory Total " + i)).ToArray();
			foreach (Component part in new Component[] { profile.nameInputField, profile.nameYesButton, profile.nameTakenObject.transform })
				part.transform.SetParent(profile.nameObject.transform, false);
			profile.nameTakenObject.SetActive(false);
			profile.nameObject.SetActive(false);
			profile.nameYesButton.onClick.AddListener(profile.OnButton_ChangeName);
			Button edit = Part<Button>(profile.transform, "Edit Name Button");
			edit.onClick.AddListener(profile.OnButton_EditName);
			// Listeners run in the order added, so OnButton_EditName runs before the rename window
			// is shown.
			edit.onClick.AddListener(() => profile.nameObject.SetActive(true));
			profile.gameObject.SetActive(false);
			top.addXPButton.onClick.AddListener(top.OnButtonPressAddXP);
			// The profile is shown before init runs, since listeners fire in the order added.
			top.addXPButton.onClick.AddListener(() => profile.gameObject.SetActive(true));
			top.addXPButton.onClick.AddListener(profile.init);
			// the settings window, opened by the settings button and closed by its own; its tutorial reset button
			SettingsWindow settings = Part<SettingsWindow>(home.mainPanel, "SettingsWindow");
			// The window's homeScreen placeholder is removed at once, and the reference is pointed
			// at the scene's real HomeScreenManager.
			UnityEngine.Object.DestroyImmediate(settings.homeScreen.gameObject);
			settings.homeScreen = home;
			Part<Button>(settings.transform, "Reset Tutorial Button").onClick.AddListener(settings.OnButton_ResetTutorial);
			Button close = Part<Button>(settings.transform, "Close Button");
			close.onClick.AddListener(settings.OnButton_Close);
			// OnButton_Close runs before the window is hidden.
			close.onClick.AddListener(() => settings.gameObject.SetActive(false));
			settings.gameObject.SetActive(false);
			Button open = Part<Button>(home.mainPanel, "Settings Button");
			open.onClick.AddListener(home.OpenSetting);
			open.onClick.AddListener(() => settings.gameObject.SetActive(true));
			// the settings' links; the volume sliders and the toggles (the billing toggle flips the server's flag, so the
			// window's start, which sets the toggle to that flag, is no tap)
			settings.facebookButton.onClick.AddListener(settings.OnButton_Facebook);
			Part<Button>(settings.transform, "Support Button").onClick.AddListener(settings.OnButton_Support);
			Part<Button>(settings.transform, "Help Button").onClick.AddListener(settings.OnButton_Help);
			Part<Button>(settings.transform, "Showtime Button").onClick.AddListener(settings.OnButton_Showtime);
			settings.soundSlider.onValueChanged.AddListener(v => settings.OnSlider_AdjustSound());
			settings.musicSlider.onValueChanged.AddListener(v => settings.OnSlider_AdjustMusic());
			// Setting isOn from code also raises onValueChanged, so only a value that differs from
			// ServerData's flag counts as a tap. With the flag on, a new value of true calls
			// nothing and a new value of false calls OnToggle_uniBill.
			settings.uniBillToggle.onValueChanged.AddListener(on => { if (on != ServerData.Instance.isUniBillOn) settings.OnToggle_uniBill(); });
			settings.notificationToggle.onValueChanged.AddListener(on => settings.OnToggle_Notification());
			// the profile's close button
			Part<Button>(profile.transform, "Close Button").onClick.AddListener(() => profile.gameObject.SetActive(false));
			// the four big buttons (the tutorials grey out all but one by its index): Battle, Quests, My Cards, Collect
			home.buttonPanels.transform.SetParent(home.mainPanel, false);
			home.buttonPanels.transform.localPosition = new Vector3(0, -3, 0);
			// The two arrays pair by index: Battle goes to the PvP menu, Quests to episode
			// selection, My Cards to the deck builder and Collect to the card collections. Their
			// order is the index that the tutorials grey out by.
			int[] sceneOf = { Values.scn_pvpMenu, Values.scn_epiSelection, Values.scn_deckBuilder, Values.scn_cardCollection };
			Button[] big = { Part<Button>(home.buttonPanels.transform, "Battle"), Part<Button>(home.buttonPanels.transform, "Quests"), Part<Button>(home.buttonPanels.transform, "My Cards"), home.collectButton };
			for (int i = 0; i < 4; i++) {
				// The scene number is copied into n inside the loop body. The loop's i is one
				// variable shared by every pass, so a listener reading sceneOf[i] would see i as 4
				// when tapped and index past the end of the array.
				int n = sceneOf[i];
				big[i].transform.SetParent(home.buttonPanels.transform, false);
				big[i].onClick.AddListener(() => home.ChangeToScene(n));
			}
			// the store button (its tutorial arrow), the tournament button (its bubble while one is on), the daily quest button (its count)
			Button store = Part<Button>(home.mainPanel, "Store Button");
			home.storeButtonArrow.transform.SetParent(store.transform, false);
			store.onClick.AddListener(() => home.ChangeToScene(Values.scn_storeScreen));
			Button tournament = Part<Button>(home.mainPanel, "Tournament Button");
			home.tournamentBubble.transform.SetParent(tournament.transform, false);
			tournament.onClick.AddListener(() => home.ChangeToScene(Values.scn_tournament));
			Button quests = Part<Button>(home.mainPanel, "Daily Quest Button");
			home.dailyQuestNoti.transform.SetParent(quests.transform, false);
			quests.onClick.AddListener(home.OpenDailyQuest);
			home.facebookLikeButton.onClick.AddListener(home.OpenLikeOnFacebook);
			Part<Button>(home.mainPanel, "Leaderboard Button").onClick.AddListener(home.LeaderboardButton);
			Part<Button>(home.mainPanel, "Achievements Button").onClick.AddListener(home.AchievementButton);
			// the build number, tapped 20 times, opens the loading times window, which its button closes
			home.buildNumberText.gameObject.AddComponent<Button>().onClick.AddListener(home.OpenLoadingTimeWindow);
			Part<Button>(home.loadingTimeWindow.transform, "Close Button").onClick.AddListener(home.loadingTimeWindow.CloseWindow);
			// what is only ever shown waits hidden: the tutorials' groups, masks and arrows, the bubbles
			foreach (GameObject hidden in new[] { home.tutorialGroupMain.gameObject, home.tutorialGroupPvP.gameObject, home.tutorialGroupTop, home.topBarTutorialMask2,
				home.tutorialArrow, home.tutorialArrow2, home.tutorialArrow3, home.storeButtonArrow, home.tournamentBubble, home.questBubble, home.profileArrow })
				hidden.SetActive(false);
		}
		if (scene == "Store") {
			// a tab each: its button, a scroll view whose content fits the packs, a sale badge; a window a reward screen
			Store_Canvas store = go.GetComponent<Store_Canvas>();
			// The root is renamed after GetComponent has found the store on it.
			go.name = "Canvas"; // the "you need more" prompt finds the store by it
			store.topBar = TopBar().gameObject;
			Back(store.backBttn);
			for (int i = 0; i < 4; i++) {
				Button tab = TabButton(go.transform, "Tab " + i);
				tab.onClick.AddListener(() => store.OnButtonPressTab(tab));
				store.tabButtons.Add(tab);
				ScrollRect view = Part<ScrollRect>(go.transform, "Scroll View " + i);
				view.content.gameObject.AddComponent<ContentSizeFitter>();
				store.scrollRectPanels.Add(view.gameObject);
				store.saleImagePanels.Add(Part<Transform>(go.transform, "Sale " + i).gameObject);
				// saleImagePanels[i] is the panel just added only while the list starts empty. The
				// same holds for tabButtons and scrollRectPanels, whose index must equal the tab
				// number.
				store.saleImagePanels[i].SetActive(false); // shown for a tab with a pack on sale
			}
			store.costSprites = new[] { new Sprite(), new Sprite(), null }; // gold, silver; real money shows no coin
			store.rewardSprites = new Sprite[10];
			// windows(name) gives name + " 0" and name + " 1", for example "Rewards 0" and
			// "Rewards 1". Index 0 is the pack's window and index 1 the power-ups' window.
			Func<string, GameObject[]> windows = name => new[] { Part<Transform>(go.transform, name + " 0").gameObject, Part<Transform>(go.transform, name + " 1").gameObject };
			store.rewardsPanels = windows("Rewards");
			foreach (GameObject rewards in store.rewardsPanels)
				rewards.SetActive(false); // opened by a purchase
			store.match3ParentPanel = windows("Match3 Panel");
			store.match3PowerUpPanel = windows("Match3 PowerUps");
			store.memoryParentPanel = windows("Memory Panel");
			store.memoryPowerUpPanel = windows("Memory PowerUps");
			// a power-up result: its icon and its name and count, copied from a hidden one
			store.powerUpPanel = windows("PowerUp Result");
			foreach (GameObject result in store.powerUpPanel) {
				// The result's text object carries an Image beside its Text.
				Part<Text>(result.transform, "Text", typeof(Image));
				result.SetActive(false);
			}
			// a pack's cards, each a button that flips it, then opens its detail; the reveal/claim button with its label and MY DECK
			// on the pack's window, a claim button on the power-ups' window
			for (int i = 0; i < store.storeCards.Length; i++) {
				// The chained assignment writes each built card back into storeCards. The array's
				// length decides how many cards are built, and an empty array builds none.
				Store_Card card = store.storeCards[i] = Part<Store_Card>(store.rewardsPanels[0].transform, "Card " + i, typeof(OpenCardDetail));
				card.cardButton.onClick.AddListener(card.OnButtonPressed);
			}
			Button claim = Part<Button>(store.rewardsPanels[0].transform, "Claim Button");
			store.claimButtonText.transform.SetParent(claim.transform, false);
			claim.onClick.AddListener(store.OnButtonPressClaim);
			Part<Button>(store.rewardsPanels[1].transform, "Claim Button").onClick.AddListener(store.OnButtonPressClaim);
			store.myCardButton.transform.SetParent(store.rewardsPanels[0].transform, false);
			store.myCardButton.onClick.AddListener(store.OnButtonPressMyCards);
			// the bought locks' panel (its close button hides it) and the card limit message (its button opens My Cards) wait hidden
			store.lockPanelText.transform.SetParent(store.lockPanel.transform, false);
			Part<Button>(store.lockPanel.transform, "Close Button").onClick.AddListener(() => store.lockPanel.SetActive(false));
			store.lockPanel.SetActive(false);
			Part<Button>(store.confPanel.transform, "OK Button").onClick.AddListener(store.OnButton_LoadMyCards);
			store.confPanel.SetActive(false);
			store.cardPackObject = store.goldSilverObject = store.extrasPanelObject = Resources.Load<GameObject>("Prefabs/Store/Store_Object");
			// All three store fields point to one prefab, so this edit reaches the packs, the gold
			// and silver items and the extras alike.
			Store_Object pack = store.cardPackObject.GetComponent<Store_Object>();
			pack.featuredPanel.SetActive(false); // shown for a featured pack
			// Find returns null if the buy button has no child named "arrow", and the line then
			// throws.
			pack.buyButton.transform.Find("arrow").gameObject.SetActive(false); // the store tutorial's arrow, shown on the starter pack
			// the purchase question, opened and closed through its cost image and its yes button; YES buys, NO closes it
			Transform question = Part<Transform>(go.transform, "YesNo Panel");
			store.yesNoCostImage.transform.SetParent(question, false);
			store.yesNoButton.transform.SetParent(question, false);
			store.yesNoNoButton.transform.SetParent(question, false);
			store.yesNoButton.onClick.AddListener(store.MakePurchase);
			store.yesNoNoButton.onClick.AddListener(store.CloseYesNoPanel);
			question.gameObject.SetActive(false);
		}
		if (scene == "PVPMenu") {
			// the canvas, whose blocker the cards find by name; a tab each: its button and a scroll view of cards
			go.name = "PVPMain_Canvas";
			Part<Transform>(go.transform, "blocker").gameObject.SetActive(false);
			PVPMain_Canvas pvp = go.GetComponent<PVPMain_Canvas>();
			pvp.topBar = TopBar();
			Back(pvp.backButton);
			pvp.showOpponentText.text = "SHOW STRONGER"; // the toggle's first label
			pvp.PVPRecentObject = Resources.Load<GameObject>("Prefabs/PVPMain/Recent_Object");
			// the rematch panel's loading screen fades its image and text
			pvp.rematchPanel.loadScreen.gameObject.AddComponent<Image>();
			Part<Text>(pvp.rematchPanel.loadScreen.transform, "Text");
			UnityEngine.Events.UnityAction[] tabs = { pvp.Battle_PVP_OnPress, pvp.Battle_Recent_OnPress, pvp.Battle_Event_OnPress, pvp.Battle_Friends_OnPress };
			for (int i = 0; i < 4; i++) {
				pvp.UIButtons.Add(TabButton(go.transform, "Tab " + i));
				// UIButtons[i] is the button just added only if the list starts empty; the
				// tournament loop below relies on the same.
				pvp.UIButtons[i].onClick.AddListener(tabs[i]);
				ScrollRect view = Part<ScrollRect>(go.transform, "Scroll View " + i);
				view.verticalScrollbar = i == 0 ? pvp.scrollBar : null; // the opponents' list is pulled down to refresh it
				pvp.scrollPanelList.Add(view.gameObject);
				(i == 0 ? pvp.defaultPlayerPanel : view.content.gameObject).AddComponent<GridLayoutGroup>().transform.SetParent(view.transform, false);
			}
			// the stronger opponents wait hidden in the first tab; the button holding the toggle's label switches to them and back
			pvp.strongerPlayerPanel.AddComponent<GridLayoutGroup>().transform.SetParent(pvp.scrollPanelList[0].transform, false);
			pvp.strongerPlayerPanel.SetActive(false);
			Button stronger = Part<Button>(go.transform, "Show Stronger Button");
			stronger.transform.localPosition = new Vector3(0, -4, 0); // below the list
			pvp.showOpponentText.transform.SetParent(stronger.transform, false);
			stronger.onClick.AddListener(pvp.OnShowOpponentButtonPressed);
			// the search: an input field, its text showing what is typed, and its button, which hands that text on; the alert that
			// no one was found, with its text, hidden
			InputField searchField = Part<InputField>(go.transform, "Search Field");
			searchField.textComponent = Part<Text>(searchField.transform, "Text");
			// The listener hands over the Text component, not a string, so what it reads is
			// whatever was typed when the button is tapped.
			pvp.searchButton.AddComponent<Button>().onClick.AddListener(() => pvp.OnButtonSearch(searchField.textComponent));
			Part<Text>(pvp.alertMessage.transform, "Text");
			Part<Button>(pvp.alertMessage.transform, "OK Button").onClick.AddListener(pvp.CloseAlertMessage);
			pvp.alertMessage.SetActive(false);
			// the Facebook invite; the friend-added panels (the menu's, with its text, and the match panel's) and the tutorial's
			// panel and three arrows wait hidden
			Part<Button>(go.transform, "Facebook Invite Button").onClick.AddListener(pvp.OnFacebookInviteButtonTapped);
			pvp.friendAddText.transform.SetParent(pvp.friendAddPanel.transform, false);
			pvp.friendAddPanel.SetActive(false);
			pvp.rematchPanel.friendAddPanel.SetActive(false);
			pvp.tutorialPanel.SetActive(false);
			pvp.tutorialArrow = Enumerable.Range(0, 3).Select(i => Part<Transform>(go.transform, "Tutorial Arrow " + i).gameObject).ToArray();
			foreach (GameObject arrow in pvp.tutorialArrow)
				arrow.SetActive(false);
			// the tutorial's two message windows in its panel: the first shows with the panel, the second waits for the code
			pvp.tutorial = Enumerable.Range(0, 2).Select(i => ((GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Utilities/GenericMessage"))).GetComponent<GenericMsgScr>()).ToArray();
			foreach (GenericMsgScr message in pvp.tutorial)
				message.transform.SetParent(pvp.tutorialPanel.transform, false);
			// Only the second window is hidden, so the first shows whenever the panel does.
			pvp.tutorial[1].gameObject.SetActive(false);
			// an opponent's card shows its bonus badge only when it has a bonus
			Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object").GetComponent<PVP_cardUI>().bonusPanel.SetActive(false);
		}
		if (scene == "TourMenu") {
			// the "Scripts" object; the canvas with its blocker, found by name; a tab each as in the PvP menu
			go.name = "Scripts";
			TournamentScene tour = go.GetComponent<TournamentScene>();
			tour.mainPanel.name = "Tournament_Canvas";
			Part<Transform>(tour.mainPanel.transform, "blocker").gameObject.SetActive(false);
			TopBar();
			Back(Part<Transform>(go.transform, "BackButton").gameObject);
			tour.showButton.AddComponent<Text>().text = "SHOW STRONGER";
			tour.showButton.AddComponent<Button>().onClick.AddListener(tour.OnShowOpponentButtonPressed);
			tour.cardUI = Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object");
			tour.PVPRecentObject = Resources.Load<GameObject>("Prefabs/PVPMain/Recent_Object");
			// a rank row marks the player's own with its image; the rematch panel's loading screen fades an image and a text
			tour.rankItem.gameObject.AddComponent<Image>();
			tour.rematchPanel.loadScreen.gameObject.AddComponent<Image>();
			Part<Text>(tour.rematchPanel.loadScreen.transform, "Text");
			// the rank and countdown texts sit on bars that the code shows and hides; the rank bar is a button, between the top 100
			// and the ranks around the player
			Button rankBar = Part<Button>(go.transform, "Rank Bar");
			tour.yourRankText.transform.SetParent(rankBar.transform, false);
			rankBar.onClick.AddListener(tour.OpenLeaderboardAroundPlayer);
			tour.tourTitleSubHeadingInfo.transform.SetParent(Part<Transform>(go.transform, "SubHeading Bar"), false);
			// The Recent tab has no panel field, so its null makes the loop fall back to the
			// view's content. ?? tests for the plain C# null only.
			GameObject[] lists = { tour.tourOpponentPanel, null, tour.rankPanel, tour.prizeMainPanel };
			UnityEngine.Events.UnityAction[] tabs = { tour.OnPress_Tournament, tour.OnPress_Recent, tour.OnPress_Rank, tour.OnPress_Prizes };
			for (int i = 0; i < 4; i++) {
				tour.UIButtons.Add(TabButton(go.transform, "Tab " + i));
				tour.UIButtons[i].onClick.AddListener(tabs[i]);
				ScrollRect view = Part<ScrollRect>(go.transform, "Scroll View " + i);
				tour.scrollPanelList.Add(view.gameObject);
				(lists[i] ?? view.content.gameObject).AddComponent<VerticalLayoutGroup>().transform.SetParent(view.transform, false);
			}
			// the stronger opponents and the ranks around the player wait hidden in the first and third tab
			foreach (GameObject list in new[] { tour.strongerTourOpponentPanel, tour.playerRankPanel }) {
				// The rank panel goes into the Rank tab's view, index 2, and the stronger
				// opponents go into the first.
				list.AddComponent<VerticalLayoutGroup>().transform.SetParent(tour.scrollPanelList[list == tour.playerRankPanel ? 2 : 0].transform, false);
				list.SetActive(false);
			}
			// the register button, the registered text and the claim button wait hidden on the registration panel
			tour.userRegisteredText.text = "You are registered!";
			foreach (GameObject part in new[] { tour.registationBtn, tour.userRegisteredText.gameObject, tour.claimRewardButton.gameObject }) {
				part.transform.SetParent(tour.tourRegisterPanel.transform, false);
				part.SetActive(false);
			}
			tour.registationBtn.AddComponent<Button>().onClick.AddListener(tour.OnButton_RegisterForEvent);
			tour.claimRewardButton.onClick.AddListener(tour.ClaimTournamentReward);
			// the help button; the friend-added panels (the menu's, with its text, and the match panel's) wait hidden
			Part<Button>(go.transform, "Help Button").onClick.AddListener(tour.OnPress_HelpButton);
			tour.friendAddText.transform.SetParent(tour.friendAddPanel.transform, false);
			tour.friendAddPanel.SetActive(false);
			tour.rematchPanel.friendAddPanel.SetActive(false);
			tour.cardUI.GetComponent<PVP_cardUI>().bonusPanel.SetActive(false);
		}
		if (scene == "LeaderBoards") {
			// the scene's list is drawn by leaderboards_UI beside the empty root class: a player panel a row
			leaderboards_UI board = go.AddComponent<leaderboards_UI>();
			board.leaderboardPanel = Part<VerticalLayoutGroup>(go.transform, "Leaderboard Panel").gameObject;
			board.playerPanel = Resources.Load<GameObject>("Prefabs/Leaderboards/PlayerPanel");
			Back(Part<Transform>(go.transform, "BackButton").gameObject);
		}
		if (scene == "DeckBuilder") {
			// the scene's "Script" object; the deck panels sit in the upper scroll view, the inventory in the lower, a tab each
			go.name = "Script";
			DeckBuilder deck = go.GetComponent<DeckBuilder>();
			TabSelecting tabs = go.GetComponent<TabSelecting>();
			CardEvolutionDisplay evolve = go.GetComponent<CardEvolutionDisplay>();
			deck.canvas.name = "Canvas";
			new GameObject("CardCount Text");
			(evolve.deckPanel = tabs.topScrollPanel.gameObject).name = "Deck Panel";
			(evolve.cardPanel = tabs.botScrollPanel.gameObject).name = "PanelAllCards";
			tabs.topScrollPanel.transform.localPosition = new Vector3(0, 2, 0);
			tabs.botScrollPanel.transform.localPosition = new Vector3(0, -2, 0);
			string[] kinds = { "Character", "Abilities", "Artifacts" };
			Transform[] decks = { deck.characterDeckPanel, deck.abilitiesDeckPanel, deck.artifactsDeckPanel };
			Transform[] cards = { deck.characterPanel, deck.abilitiesPanel, deck.artifactsPanel };
			GameObject[][] panels = new GameObject[3][];
			// kinds, decks and cards pair by index: 0 is characters, 1 abilities and 2 artifacts.
			// The character tab takes panels[0].
			for (int i = 0; i < 3; i++) {
				decks[i].name = kinds[i] + " PanelDeck";
				decks[i].SetParent(evolve.deckPanel.transform, false);
				cards[i].name = kinds[i] + " Scroll Panel";
				cards[i].SetParent(evolve.cardPanel.transform, false);
				panels[i] = new[] { decks[i].gameObject, cards[i].gameObject };
				foreach (GameObject panel in panels[i])
					panel.AddComponent<OnDropHandler>(); // where a dragged card lands
			}
			tabs.characterPanels = panels[0];
			tabs.abilitiesPanels = panels[1];
			tabs.artifactsPanels = panels[2];
			// only the character tab shows at first; a tab button each
			foreach (GameObject panel in panels[1].Concat(panels[2]))
				panel.SetActive(false);
			deck.characterTabButton.onClick.AddListener(tabs.CharacterTab);
			deck.abilitiesTabButton.onClick.AddListener(tabs.AbilitesTab);
			deck.artifactsTabButton.onClick.AddListener(tabs.ArtifactsTab);
			// the sell mode button; the sell panel, hidden till then, with its count and its sell button
			Part<Button>(go.transform, "Sell Mode Button").onClick.AddListener(deck.SellMode);
			deck.selectedCountText.transform.SetParent(deck.sellPanel.transform, false);
			deck.sellButton.transform.SetParent(deck.sellPanel.transform, false);
			deck.sellButton.onClick.AddListener(deck.SellSelectedCards);
			deck.sellPanel.SetActive(false);
			// the sort button shows one icon, the heart till it sorts by attack
			DeckSorting sorting = go.GetComponent<DeckSorting>();
			Button sort = Part<Button>(go.transform, "Sort Button");
			sorting.heartIcon.transform.SetParent(sort.transform, false);
			sorting.attackIcon.transform.SetParent(sort.transform, false);
			sorting.attackIcon.SetActive(false);
			sort.onClick.AddListener(sorting.FilterByButton);
			// the card evolution button, found by name, lights when an evolution is done; a tap stops it and opens the evolution view
			CheckCardEvolution evolveButton = Part<CheckCardEvolution>(go.transform, "Card Evolution Button", typeof(Image), typeof(Button));
			evolve.evolveButtonRect = (RectTransform)evolveButton.transform;
			evolveButton.GetComponent<Button>().onClick.AddListener(evolveButton.StopPopping);
			evolveButton.GetComponent<Button>().onClick.AddListener(evolve.GoToCardEvolution);
			evolve.buttonName.transform.SetParent(evolveButton.transform, false);
			evolve.buttonName.text = "EVOLVE";
			// the my cards tutorial greys out the real evolution and enhancement buttons, which the enhancement view names too
			MyCardTutorial tutorial = go.GetComponent<MyCardTutorial>();
			EnhanceStatusDisplay enhance = go.GetComponent<EnhanceStatusDisplay>();
			// Each placeholder is destroyed at once. Afterwards the tutorial and the enhancement
			// view share the single evolution button built above.
			foreach (Button placeholder in new[] { tutorial.evolveButton, tutorial.enhanceButton, enhance.evolveStatusButton })
				UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
			tutorial.evolveButton = enhance.evolveStatusButton = evolveButton.GetComponent<Button>();
			tutorial.enhanceButton = enhance.enhanceStatusButton;
			// the notification window, hidden till a card move is refused, with its text and its OK
			evolve.notiText.transform.SetParent(evolve.notiPanel, false);
			Part<Button>(evolve.notiPanel, "OK Button").onClick.AddListener(evolve.CloseNotification);
			evolve.notiPanel.gameObject.SetActive(false);
			// the evolution and enhancement views switch the scroll views' masks on and show panels of their own in them, hidden till then
			foreach (ScrollRect view in new[] { tabs.topScrollPanel, tabs.botScrollPanel })
				view.gameObject.AddComponent<Mask>();
			evolve.evolveDeckPanel.name = "Evolving Deck Panel";
			foreach (GameObject panel in new[] { evolve.evolveDeckPanel, evolve.evolveCardPanel, enhance.enhancingDeckPanel }) {
				// The evolving card panel goes into the inventory view; the evolving deck and the
				// enhancing deck go into the deck view.
				panel.transform.SetParent((panel == evolve.evolveCardPanel ? evolve.cardPanel : evolve.deckPanel).transform, false);
				panel.SetActive(false);
			}
			// an evolving card is a copy of a card kept on an inactive shelf, its countdown on the card's "evolving" label
			Transform shelf = Part<Transform>(go.transform, "Shelf");
			shelf.gameObject.SetActive(false);
			(evolve.evolveInfoPanel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/cardUI"))).transform.SetParent(shelf, false);
			EvolvableCardInfo evolving = evolve.evolveInfoPanel.AddComponent<EvolvableCardInfo>();
			// Both paths are looked up under the copy. A missing one returns null and the line
			// throws.
			evolving.hourText = evolve.evolveInfoPanel.transform.Find("Evolving Text Panel/Text").GetComponent<Text>();
			evolving.evolvedTextPanel = evolve.evolveInfoPanel.transform.Find("Evolved Text Panel").gameObject;
			// the enhancement view gathers the deck's characters and abilities into the inventory's panels
			enhance.deckPanel = evolve.deckPanel;
			enhance.characterDeckPanel = deck.characterDeckPanel.gameObject;
			enhance.abilitiesDeckPanel = deck.abilitiesDeckPanel.gameObject;
			enhance.characterCardPanel = deck.characterPanel.gameObject;
			enhance.abilitiesCardPanel = deck.abilitiesPanel.gameObject;
			enhance.topPanelScrollRect = tabs.topScrollPanel;
			enhance.botPanelScrollRect = tabs.botScrollPanel;
			(enhance.buttonName = Part<Text>(enhance.enhanceStatusButton.transform, "Text")).text = "enhance";
			enhance.enhanceStatusButton.onClick.AddListener(enhance.GoToEnhanceStatus);
			// the enhancement view's type and sort buttons, on a panel that it shows
			Transform sorts = Part<Transform>(go.transform, "Enhance Sort Panel");
			foreach (Button button in new[] { enhance.typeButton, enhance.filterButton })
				button.transform.SetParent(sorts, false);
			Part<Text>(enhance.typeButton.transform, "Text").text = "Characters";
			Part<Text>(enhance.filterButton.transform, "Text").text = "Attack";
			enhance.typeButton.onClick.AddListener(enhance.TypeButton);
			enhance.filterButton.onClick.AddListener(enhance.FilterButton);
			sorts.gameObject.SetActive(false);
			// This is the scene's only TopBar call; the tutorial keeps its Canvas.
			go.GetComponent<MyCardTutorial>().topBarCanvas = TopBar().GetComponent<Canvas>(); // the refill tutorial shows its silver gift on it
			// the back button, at whose place the evolution and enhancement views put their buttons
			Back(evolve.backButton.gameObject);
			enhance.backButton = evolve.backButton;
		}
		if (scene == "CardCollections") {
			// the scene's "Script" object; each tab's list sits in its own scroll view above a "Load More" row
			go.name = "Script";
			CardCollectionsManager collections = go.GetComponent<CardCollectionsManager>();
			GameObject[] lists = { collections.availablePanel, collections.lockedPanel, collections.claimedPanel, collections.limitedPanel };
			Button[] tabs = { collections.availableButton, collections.lockedButton, collections.claimedButton, collections.limitedButton };
			for (int i = 0; i < 4; i++) {
				lists[i].transform.SetParent(Part<ScrollRect>(go.transform, lists[i].name + " Scroll View").transform, false);
				Part<Button>(lists[i].transform, "Load More Panel");
				Part<Text>(tabs[i].transform, "Text");
			}
			collections.availableButton.onClick.AddListener(collections.GoToAvailable);
			collections.lockedButton.onClick.AddListener(collections.GoToLocked);
			collections.claimedButton.onClick.AddListener(collections.GoToClaim);
			collections.limitedButton.onClick.AddListener(collections.GoToLimited);
			Part<Text>(collections.limitedNotiImage.transform, "Text");
			Back(Part<Transform>(go.transform, "BackButton").gameObject);
			// the collection panel prefab's card slots, an array that its manifest lines cannot set; a slot's card starts faded
			// (a missing card) and opens the panel's sub-menu panel, which waits hidden; the sub-menu is a prefab of its own
			CollectionDetail panel = Resources.Load<GameObject>("Prefabs/CardCollections/Collection Panel").GetComponent<CollectionDetail>();
			// The result holds inactive slots and also cardPanel's own Image, if it has one. Every
			// entry must carry a CardInfo and children named "new" and "lock", or the loop below
			// throws.
			panel.cards = panel.cardPanel.GetComponentsInChildren<Image>(true);
			foreach (Image card in panel.cards) {
				// White at 0.3 alpha draws the slot at 30 percent opacity, the faded look of a
				// missing card.
				card.color = new Color(1f, 1f, 1f, 0.3f);
				card.GetComponent<CardInfo>().subMenuPanel = panel.subMenuPanel;
				card.transform.Find("new").gameObject.SetActive(false);
				card.transform.Find("lock").gameObject.SetActive(false);
			}
			panel.subMenuPanel.SetActive(false);
			panel.subMenu = Resources.Load<GameObject>("Prefabs/CardCollections/Card SubMenu");
			panel.buttonImage = panel.claimButton.GetComponent<Image>(); // the claim button's own image, hidden once claimed
			// the top bar; the canvas whose background holds the battle-for-cards window; the tutorial's arrow is a sprite
			TopBar();
			go.GetComponent<CardCollectionTutorial>().arrow.gameObject.AddComponent<SpriteRenderer>();
			Part<Transform>(Part<Canvas>(go.transform, "Canvas").transform, "Background");
		}
		if (scene == "EvolveScreen" || scene == "EnhanceScreen") {
			// the "Script" object; the card that the deck builder chose (a device keeps it), the sample player's Monroe at first
			go.name = "Script";
			// The key is set only when missing, so a card chosen earlier in the deck builder is
			// kept.
			if (!PlayerPrefs.HasKey("CardDataID"))
				PlayerPrefs.SetString("CardDataID", "pc_monroe");
		}
		if (scene == "EvolveScreen") {
			// the shown cards fade; the evolvable cards are copies of a card kept on an inactive shelf
			EvolutionManager evolution = go.GetComponent<EvolutionManager>();
			// The chained assignment gives the manager and its tutorial the same top bar.
			evolution.topBar = go.GetComponent<EvolutionTutorial>().topBar = TopBar();
			Transform shelf = Part<Transform>(go.transform, "Shelf");
			shelf.gameObject.SetActive(false);
			EvolveCardInfo template = Part<EvolveCardInfo>(shelf, "eCard");
			evolution.eCard = template.gameObject;
			// the evolvable cards sit in a scroll view, which their drags move; the picked card in the second card's panel
			evolution.evolveCardPanel.SetParent(Part<ScrollRect>(go.transform, "Scroll View").transform, false);
			evolution.evolveCardInfo.transform.SetParent(evolution.card2Panel.transform, false);
			foreach (EvolveCardInfo card in new[] { evolution.evolveCardInfo, evolution.evolvingCardInfo, template })
				Faded(card.gameObject, card.selectedText, card.attackText, card.defenseText);
			evolution.evolvingCardInfo.gameObject.SetActive(true);
			Timed(go.transform, evolution.timePanel, evolution.hour, evolution.timerText, evolution.SelectACardText);
			// EVOLVE, speed up; the spin button and the "not enough" window, only ever shown
			evolution.evolveButton.onClick.AddListener(evolution.ShowEvolveConfirmation);
			evolution.speedUpButton.onClick.AddListener(evolution.ShowEvolveNowConfirmation);
			evolution.spinButton.onClick.AddListener(evolution.SpinButton);
			evolution.spinButton.gameObject.SetActive(false);
			evolution.notEnoughPanel.gameObject.SetActive(false);
			Back(go.GetComponent<EvolutionTutorial>().backButton.gameObject);
		}
		if (scene == "EnhanceScreen") {
			EnhancementManager enhancement = go.GetComponent<EnhancementManager>();
			// As in the evolve screen, the manager and its tutorial share one top bar.
			enhancement.topBar = go.GetComponent<EnhancementTutorial>().topBar = TopBar();
			// an enhanceable card waits unticked
			Resources.Load<GameObject>("Prefabs/EnhanceScreen/Enhanceable Card").GetComponent<EnhanceCardInfo>().checkMark.SetActive(false);
			// the other sacrificed cards stack behind the chosen one: two slots, each an empty frame, then a card
			for (int i = 0; i < 2; i++) {
				Transform slot = Part<Transform>(go.transform, "Stack " + i);
				slot.gameObject.SetActive(false);
				Part<Transform>(slot, "Frame");
				enhancement.stackOfCards.Add(Part<EnhanceCardInfo>(slot, "Card"));
			}
			// Append yields a new sequence and leaves the list unchanged. The order is the two
			// stack cards, then the chosen card, then the enhancing card.
			foreach (EnhanceCardInfo card in enhancement.stackOfCards.Append(enhancement.enhanceCardInfo).Append(enhancement.enhancingCardInfo))
				Faded(card.gameObject, card.selectedText, card.attackText, card.defenseText);
			// the burning of the sacrificed cards, with the two cards that stack under the one burnt first
			EnhanceAnimationController burning = Part<EnhanceAnimationController>(go.transform, "Enhance Animation");
			burning.gameObject.SetActive(false);
			for (int i = 0; i < 2; i++)
				burning.stackOfCards.Add(Part<SpriteRenderer>(burning.transform, "Stacked " + i).gameObject);
			// the cards' attack and health sit on badges of their own, which a potion's or a weapon's burning hides
			foreach (TextMesh text in new[] { burning.feederAttackText, burning.feederDefenseText, burning.mainAttackText, burning.mainDefenseText })
				text.transform.SetParent(Part<Transform>(burning.transform, text.name + " Badge"), false);
			enhancement.enhanceAnimation = burning.gameObject;
			enhancement.enhancingCardInfo.gameObject.SetActive(true);
			Timed(go.transform, enhancement.timePanel, enhancement.hour, enhancement.timerText, enhancement.SelectACardText);
			// ENHANCE, speed up; the store button (no card to sacrifice) and the "not enough" window, only ever shown
			enhancement.enhanceButton.onClick.AddListener(enhancement.ShowEnhanceConfirmation);
			enhancement.speedUpButton.onClick.AddListener(enhancement.ShowSpeedUpConfirmation);
			enhancement.spinButton.onClick.AddListener(enhancement.StoreButton);
			enhancement.spinButton.gameObject.SetActive(false);
			enhancement.notEnoughPanel.gameObject.SetActive(false);
			Back(go.GetComponent<EnhancementTutorial>().backButton.gameObject);
		}
		if (scene == "EpisodeSelection") {
			// the episode button prefab, the season reset button's too
			GenerateEpisodes episodes = go.GetComponent<GenerateEpisodes>();
			episodes.episodeButton = episodes.seasonReset = Resources.Load<GameObject>("Prefabs/EpisodeSelection/EpisodeButton");
			// The placeholder is destroyed inside TwoButtons, so the field must take the returned
			// window.
			episodes.twoBtnDialog = TwoButtons(episodes.twoBtnDialog); // the season reset's question
			episodes.backBtn.gameObject.AddComponent<BackButton>();
			// the tapped buttons, each at its own place: back, next mission (a box of its own), event quests; the season arrows above
			episodes.backBtn.transform.localPosition = new Vector3(-6.5f, 4.2f, 0);
			episodes.nextQuestBtn.gameObject.AddComponent<NextMission>().transform.localPosition = new Vector3(5.5f, -4.2f, 0);
			episodes.eventQuests.gameObject.AddComponent<BoxCollider2D>().transform.localPosition = new Vector3(-5.5f, -4.2f, 0);
			episodes.seasonArrowLeft.transform.localPosition = new Vector3(-3f, 4.2f, 0);
			episodes.seasonArrowRight.transform.localPosition = new Vector3(3f, 4.2f, 0);
			// the chat button sits on its own canvas; opening the chat stops the back button and the season arrows (colliders)
			Transform canvas = Part<Canvas>(go.transform, "Canvas").transform;
			ChatButton chat = Chat(canvas, canvas.gameObject);
			chat.backButton = episodes.backBtn.gameObject;
			(chat.arrowLeft = episodes.seasonArrowLeft.gameObject).AddComponent<BoxCollider>();
			(chat.arrowRight = episodes.seasonArrowRight.gameObject).AddComponent<BoxCollider>();
			TopBar(); // a refused season reset opens its store prompt
		}
		if (scene == "Quests") {
			// the "Scripts" object and the top bar, found by name; the video popup's parts; the back button; a building spot a location
			go.name = "Scripts";
			Quests quests = go.GetComponent<Quests>();
			TopBar();
			// A tag must be defined in the project's tag list, or assigning it throws. So
			// "playBtn" and the popup tags set below must exist there.
			Part<btnWobble>(quests.videoPopupObj.transform, "playButton", typeof(BoxCollider)).tag = "playBtn"; // the tag by which the popup knows it
			Part<SpriteRenderer>(quests.videoPopupObj.transform, "episodeImage");
			quests.episodeText.gameObject.AddComponent<TextMeshWrap>();
			quests.animLockBuildObj = null; // left empty in the scene: the code sets them (unlock animation, open popup)
			quests.activePopup = null;
			// nor does the building prefab hold its popup or the quest map: the code sets them
			BuildingObj building = Resources.Load<GameObject>("prefabs/quest/minigameObj").GetComponent<BuildingObj>();
			// Both are destroyed at once. The prefab's references to them then compare equal to
			// null in Unity, which leaves them for the code to set.
			UnityEngine.Object.DestroyImmediate(building.popUp.gameObject);
			UnityEngine.Object.DestroyImmediate(building.quests.gameObject);
			quests.backBtn.AddComponent<BackButton>();
			quests.titleArrowLeft.gameObject.AddComponent<BoxCollider>(); // the title arrows are tapped; the left one moves back
			quests.titleArrowLeft.isLeft = true;
			quests.titleArrowRight.gameObject.AddComponent<BoxCollider>();
			quests.bldArr_pos = Enumerable.Range(0, 3).Select(i => Part<BuildingObj>(go.transform, "Building " + i)).ToArray();
			// the tapped parts, each at its own place: the title arrows, the building spots, back, next mission, watch episode
			quests.titleArrowLeft.transform.localPosition = new Vector3(-2.5f, 4.2f, 0);
			quests.titleArrowRight.transform.localPosition = new Vector3(2.5f, 4.2f, 0);
			for (int i = 0; i < 3; i++)
				quests.bldArr_pos[i].transform.localPosition = new Vector3(-4f + 4f * i, -1.5f, 0);
			quests.backBtn.AddComponent<BoxCollider2D>().transform.localPosition = new Vector3(-6.5f, 4.2f, 0);
			quests.nextQuestBtn.gameObject.AddComponent<BoxCollider2D>().transform.localPosition = new Vector3(5.5f, -4.2f, 0);
			quests.watchEpisodeBtn.gameObject.AddComponent<BoxCollider>().transform.localPosition = new Vector3(-5.5f, -4.2f, 0);
			// the popup's play button and page arrows, told apart by their tags
			Transform popup = Resources.Load<GameObject>("Prefabs/Quests/popupBG").transform;
			// The play button takes the tag "playBtn", and each arrow takes a tag equal to its own
			// name. Each part is then placed.
			foreach (var (part, x, y) in new[] { ("playButtonWobble", 0f, -1.5f), ("arrowLeft", -2.5f, 0f), ("arrowRight", 2.5f, 0f) }) {
				popup.Find(part).tag = part == "playButtonWobble" ? "playBtn" : part;
				popup.Find(part).localPosition = new Vector3(x, y, 0);
			}
		}
		if (scene == "HiddenObject") {
			// the clock and heart that hold the time and turns; the fading meshes; the windows (the reward window's
			// card parts are found by name; its three stars); six spots for the items to find
			HiddenGame game = go.GetComponent<HiddenGame>();
			game.timeMesh.transform.SetParent(Part<Transform>(go.transform, "clock"), false);
			game.turnsMesh.transform.SetParent(Part<Transform>(go.transform, "heart"), false);
			game.removedTimeFadeOut.gameObject.AddComponent<TextMesh>();
			game.removedTimeFadeOut.gameObject.AddComponent<Renderer>();
			game.introBG.AddComponent<SpriteRenderer>();
			game.introBG.AddComponent<FadeOut>();
			// The stars are named from 1, star1 to star3, and sit at indexes 0 to 2.
			game.rewardWindow.starObjects = Enumerable.Range(1, 3).Select(i => Part<SpriteRenderer>(game.rewardWindow.transform, "star" + i).gameObject).ToArray();
			// Six item spots, "Item 0" to "Item 5".
			game.shownItemPosArr = Enumerable.Range(0, 6).Select(i => Part<Transform>(go.transform, "Item " + i).gameObject).ToArray();
			// the background's camera, at its farthest zoom; the tapped buttons, each at its own place: hint, tutorial, back;
			// the items hide about the background, each at its own spot (a grid by their number)
			game.cameraBG.transform.position = new Vector3(0, 0, -6.17f);
			game.hint.gameObject.AddComponent<BoxCollider>().transform.localPosition = new Vector3(7f, -4f, 0);
			game.tutorialBtnObj.AddComponent<BoxCollider>().transform.localPosition = new Vector3(6f, 4f, 0);
			game.backBtn.gameObject.AddComponent<BoxCollider>().transform.localPosition = new Vector3(-6.5f, 4.2f, 0);
			game.backBtn.gameObject.SetActive(true);
			// the out-of-time offer and the gold offer ask with two buttons
			game.outOfTimeDialog = TwoButtons(game.outOfTimeDialog);
			game.youNeedDialog = TwoButtons(game.youNeedDialog);
			// Each background, BG1 to BG5, may hold items named 1 to 42. A missing one loads as
			// null and the pattern skips it. The items lie on a grid of seven columns, 1.5 apart,
			// with rows 1.2 apart, and the row is found by integer division. Item 1 sits at (-4.5,
			// 3), item 7 at (4.5, 3), item 8 at (-4.5, 1.8) and item 42 at (4.5, -3). The position
			// is set on the loaded prefab, so every copy made from it afterwards starts there.
			for (int bg = 1; bg <= 5; bg++)
				for (int n = 1; n <= 42; n++)
					if (Resources.Load<GameObject>("prefabs/hiddenObject/BG" + bg + "/" + n) is GameObject item)
						item.transform.position = new Vector3(-4.5f + (n - 1) % 7 * 1.5f, 3f - (n - 1) / 7 * 1.2f, 0);
		}
		if (scene == "Debug") {
			// the player button prefab, a labelled button; the card type button's label
			DebugPlayerLoader debug = go.GetComponent<DebugPlayerLoader>();
			debug.playerIDButton = Resources.Load<GameObject>("Prefabs/Debug/PlayerIDButton").GetComponent<Button>();
			Part<Text>(debug.cardTypeSortButton.transform, "Text");
			// the tools' buttons: load the chosen player, add or remove the chosen card, make it the avatar, refresh, rename,
			// make a new player, page through the card types; the back button to the main menu
			debug.loadPlayerButton.onClick.AddListener(debug.OnButtonPressLoadPlayer);
			debug.addButton.onClick.AddListener(debug.OnButtonPressAddCard);
			debug.removeButton.onClick.AddListener(debug.OnButtonPressRemoveCard);
			debug.makeAvatarButton.onClick.AddListener(debug.OnButtonMakeAvatar);
			debug.refreshButton.onClick.AddListener(debug.OnButtonPressRefresh);
			debug.changeNameButton.onClick.AddListener(debug.OnButtonPressChangeName);
			debug.createPlayerButton.onClick.AddListener(debug.OnButtonPressCreatePlayer);
			debug.cardTypeSortButton.onClick.AddListener(debug.OnButtonPressCardType);
			Part<Button>(go.transform, "Back Button").onClick.AddListener(debug.OnButtonPressBack);
		}
		if (scene == "TestScreen") {
			// a button for each of the test functions, named after it; the player name and id fields, each with its submit button
			Test test = go.GetComponent<Test>();
			UnityEngine.Events.UnityAction[] calls = { test.QuiteScene, test.invisible, test.loadCardsFromServer, test.loadStatus, test.createTestObject,
				test.loadQuestMetadata, test.loadPlayerObject, test.AddCardToPlayer, test.loadImages, test.showNextCard, test.showPrevCard,
				test.showNextPlayerCard, test.deleteCard, test.assignPlayerCurrentAvatarCard, test.showPlayerAvatarCard, test.loadPlayerCards,
				test.loadPlayerAndCards_Cloud, test.savePlayer };
			foreach (UnityEngine.Events.UnityAction call in calls)
				Part<Button>(go.transform, call.Method.Name).onClick.AddListener(call);
			foreach (string name in new[] { "inputPlayer", "inputPlayerID" }) {
				InputField field = Part<InputField>(go.transform, name);
				// field is declared inside the loop body, so each submit button keeps its own
				// field.
				Part<Button>(field.transform, "SubmitName").onClick.AddListener(() => test.SubmitName(field));
			}
		}
		if (scene == "MainMenu") {
			// the menu's buttons, which it enables once the server is up: a scene each, quit, and the options button that
			// unfolds the sub-panel (folded at first) with its tutorial reset
			MainMenu menu = go.GetComponent<MainMenu>();
			foreach (int level in new[] { Values.scn_homeScreen, Values.scn_epiSelection, Values.scn_debug, Values.scn_testScreen })
				Part<Button>(menu.mainPanel, Values.scenes[level] + " Button").onClick.AddListener(() => menu.ChangeToScene(level));
			Part<Button>(menu.mainPanel, "Quit Button").onClick.AddListener(menu.Quit);
			Part<Button>(menu.mainPanel, "Options Button").onClick.AddListener(menu.OpenSubPanel);
			Part<Button>(menu.subPanel, "Restart Tutorial Button").onClick.AddListener(menu.RestartTutorial);
			menu.subPanel.gameObject.SetActive(false);
		}
		if (scene == "ChooseAvatar") {
			// the login panel's Facebook and guest buttons; the reveal button, under its label; the avatar choice (the avatar,
			// previous, next, select) and the name panel (the field, the "taken" note, hidden till a name is refused, and OK)
			ChooseAvatar avatar = go.GetComponent<ChooseAvatar>();
			Part<Button>(avatar.loginPanel.transform, "Facebook Button").onClick.AddListener(avatar.LoginWithFacebook);
			Part<Button>(avatar.loginPanel.transform, "Guest Button").onClick.AddListener(avatar.PlayAsGuest);
			Button reveal = Part<Button>(go.transform, "Reveal Button");
			avatar.revealText.transform.SetParent(reveal.transform, false);
			reveal.onClick.AddListener(avatar.RevealButton);
			avatar.avatarImage.transform.SetParent(avatar.avatarSelectObject.transform, false);
			Part<Button>(avatar.avatarSelectObject.transform, "Previous Button").onClick.AddListener(() => avatar.NextAvatar(-1));
			Part<Button>(avatar.avatarSelectObject.transform, "Next Button").onClick.AddListener(() => avatar.NextAvatar(1));
			Part<Button>(avatar.avatarSelectObject.transform, "Select Button").onClick.AddListener(avatar.SelectAvatar);
			foreach (Component part in new Component[] { avatar.nameInputField, avatar.nameTakenObject.transform })
				part.transform.SetParent(avatar.namePanel.transform, false);
			avatar.nameTakenObject.SetActive(false);
			Part<Button>(avatar.namePanel.transform, "OK Button").onClick.AddListener(avatar.SubmitName);
			HostLoop.Join(avatar.cardTemplate.cardButton.onClick, avatar.cardTemplate, "OnButtonPressed"); // each starter card turns on a tap
			avatar.cardTemplate.gameObject.AddComponent<OpenCardDetail>(); // then opens its detail
		}
	}

	// An object of the scene under parent, carrying T and more, its references filled as the scene file's are.
	static T Part<T>(Transform parent, string name, params Type[] more) where T : Component
	{
		// T is put ahead of the extra types, so the object built carries it and GetComponent<T>
		// returns it.
		GameObject g = HostLoop.BuildSceneRoot(name, more.Prepend(typeof(T)).ToArray());
		// Passing false keeps the local position, rotation and scale. Any localPosition set later
		// is relative to parent.
		g.transform.SetParent(parent, false);
		return g.GetComponent<T>();
	}

	// An on-screen back button of the UI (the tag by which its script knows it), which goes back when tapped.
	static void Back(GameObject button)
	{
		BackButton back = button.AddComponent<BackButton>();
		// Component.tag sets the tag of the button's GameObject. "UI" must be one of the project's
		// tags, or the assignment throws.
		back.tag = "UI";
		(button.GetComponent<Button>() ? button.GetComponent<Button>() : button.AddComponent<Button>()).onClick.AddListener(back.OnBackButtonPressed);
	}

	// A two-button message window in place of the one-button one that the scene's reference first holds: a copy of the two-button prefab, hidden.
	static GenericMsgScr TwoButtons(GenericMsgScr placeholder)
	{
		GameObject window = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Utilities/2BtnGenericMessage"));
		// The copy takes the placeholder's name and parent, so anything looking it up by name
		// under that parent finds it. The parent is read before the placeholder is destroyed.
		window.name = placeholder.name;
		window.transform.SetParent(placeholder.transform.parent, false);
		window.SetActive(false);
		UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
		return window.GetComponent<GenericMsgScr>();
	}

	// The top bar canvas, found by name; its refill question shows the price's coin (storePriceTypes).
	static TopBar_Canvas TopBar()
	{
		TopBar_Canvas top = HostLoop.BuildSceneRoot("TopBar_Canvas", typeof(Canvas), typeof(TopBar_Canvas)).GetComponent<TopBar_Canvas>();
		// Three coin slots, one per price type, all null when built.
		top.purchaseMessage.costImages = new Sprite[3];
		// the card limit window pages through the player's cards five at a time, and copies a card for each one picked to sell
		GameObject[] cards = Enumerable.Range(0, 6).Select(i => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/cardUI"))).ToArray();
		foreach (GameObject card in cards) {
			card.AddComponent<Button>();
			card.transform.SetParent(top.cardMaxWindow.playerCardsPanel.transform, false);
		}
		top.cardMaxWindow.cardButtons = cards.Take(5).ToArray();
		(top.cardMaxWindow.cardSellButton = cards[5]).SetActive(false);
		// its arrows page back and forth, its sell button sells the cards picked
		top.cardMaxWindow.leftButton.onClick.AddListener(top.cardMaxWindow.MoveSetBackward);
		top.cardMaxWindow.rightButton.onClick.AddListener(top.cardMaxWindow.MoveSetForward);
		top.cardMaxWindow.sellButton.onClick.AddListener(top.cardMaxWindow.OnButton_Sell);
		// gold and silver open their store tab; the blood points' and energy's "+" (the plus signs on them) ask to refill
		top.addGoldButton.onClick.AddListener(top.OnButtonPressAddGold);
		top.addSilverButton.onClick.AddListener(top.OnButtonPressAddSilver);
		Button bp = Part<Button>(top.transform, "Add BP Button");
		top.bpPlus.transform.SetParent(bp.transform, false);
		bp.onClick.AddListener(() => top.OnButtonPressAddBP(false));
		Button energy = Part<Button>(top.transform, "Add Energy Button");
		top.energyPlus.transform.SetParent(energy.transform, false);
		energy.onClick.AddListener(() => top.OnButtonPressAdEng(false));
		Part<Button>(top.transform, "Store Button").onClick.AddListener(top.OnButtonPressStore);
		Part<Button>(top.transform, "Home Button").onClick.AddListener(top.OnButtonPressHome);
		// the message panel, hidden, with its text and its OK button, which hides it
		top.MessagePanel_Text.transform.SetParent(top.Message_Panel.transform, false);
		top.messagePanelButton.transform.SetParent(top.Message_Panel.transform, false);
		top.messagePanelButton.onClick.AddListener(() => top.Message_Panel.SetActive(false));
		top.Message_Panel.SetActive(false);
		// the "you need more" prompt: its store button (with its label) and its close button
		Button toStore = Part<Button>(top.storeMessage.transform, "Store Button");
		top.storeMessage.buttonText.transform.SetParent(toStore.transform, false);
		toStore.onClick.AddListener(top.storeMessage.OnButtonPressStore);
		Part<Button>(top.storeMessage.transform, "Close Button").onClick.AddListener(top.storeMessage.OnButtonPressClose);
		// the refill question: its buy button (with the price) and its close button
		Button buy = Part<Button>(top.purchaseMessage.transform, "Buy Button");
		top.purchaseMessage.buyButtonText.transform.SetParent(buy.transform, false);
		buy.onClick.AddListener(top.purchaseMessage.OnButtonYes);
		Part<Button>(top.purchaseMessage.transform, "Close Button").onClick.AddListener(top.purchaseMessage.OnButtonNo);
		// the energy window: tweet or invite for gold, refill, close
		SpecialStoreMessage special = top.specialStoreMessage;
		special.tweetButton.onClick.AddListener(special.TweetButton);
		special.refillButton.onClick.AddListener(special.RefillButton);
		special.fbButton.onClick.AddListener(special.FBInviteFriend);
		special.closeButton.onClick.AddListener(special.CloseWindow);
		return top;
	}

	// The chat button, which opens the chat panel on the panel given; its unread badge waits hidden.
	static ChatButton Chat(Transform parent, GameObject mainPanel)
	{
		ChatButton chat = Part<ChatButton>(parent, "chatButton", typeof(Button));
		chat.chatNotification.SetActive(false);
		// The lambda keeps the panel given, so each scene's chat opens on its own panel.
		chat.GetComponent<Button>().onClick.AddListener(() => chat.OpenChat(mainPanel));
		return chat;
	}

	// A tab: a button whose image and label the code recolours.
	static Button TabButton(Transform parent, string name)
	{
		Button tab = Part<Button>(parent, name, typeof(Image));
		Part<Text>(tab.transform, "Text");
		return tab;
	}

	// A card of the evolve and enhance screens: an image that fades in a layout, a label ("IN DECK") that it shows,
	// its attack and health texts each on a badge of its own, which the code hides for potions and weapons.
	static void Faded(GameObject card, GameObject label, params Text[] badges)
	{
		// Each AddComponent returns the component, so .gameObject chains the next one onto the
		// same card.
		card.AddComponent<Image>().gameObject.AddComponent<CanvasGroup>().gameObject.AddComponent<LayoutElement>();
		label.AddComponent<Text>();
		foreach (Text text in badges) {
			Image badge = Part<Image>(card.transform, text.name + " Badge");
			// The badge takes the text's sibling index before the text moves into it. That way the
			// badge keeps the text's place in drawing and layout order; reading the index after
			// SetParent would give the text's place inside the badge instead.
			badge.transform.SetSiblingIndex(text.transform.GetSiblingIndex());
			text.transform.SetParent(badge.transform, false);
		}
	}

	// The evolve and enhance timers: the code hides a timer's panel, the countdown's or the speed-up's own; a card's
	// slot says "SELECT A CARD" until one is chosen, then what became of it.
	static void Timed(Transform root, GameObject timePanel, Text hour, Text timerText, GameObject slotLabel)
	{
		slotLabel.AddComponent<Text>();
		hour.transform.SetParent(timePanel.transform, false);
		timerText.transform.SetParent(Part<Transform>(root, "Speed Up Timer"), false);
	}
}
