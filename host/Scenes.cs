// The scenes the host starts (the scene files themselves are not part of the scripts): each scene's root
// component, and what its scene file holds that the code reaches through another object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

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
		if (scene == "HomeScreen") {
			HomeScreenManager home = go.GetComponent<HomeScreenManager>();
			home.mainPanel.gameObject.AddComponent<Canvas>();
			home.mainPanel.name = "Canvas"; // the news feed's panels open on it by name
			HostLoop.BuildSceneRoot("TwitterSNSListener", typeof(TwitterSNSListener)); // the plugin's answers reach the windows through it
			new GameObject("Text").AddComponent<Text>().transform.SetParent(home.dailyQuestNoti.transform, false);
			// the news feed's content sits in a scroll view's viewport
			Transform viewport = new GameObject("Viewport").transform;
			viewport.SetParent(new GameObject("News Scroll View").AddComponent<ScrollRect>().transform, false);
			viewport.parent.SetParent(home.mainPanel, false);
			home.newsFeedScrollPanel.SetParent(viewport, false);
			TopBar_Canvas top = TopBar();
			home.topBarCanvas = top.GetComponent<Canvas>();
			UnityEngine.Object.DestroyImmediate(home.chatButton);
			home.chatButton = Chat(home.mainPanel, home.mainPanel.gameObject).gameObject;
			// the carousel's card pack window: its card slots (an array that its manifest lines cannot set), the power-up icon
			// that it copies beside itself, the power-up and lock panels, all hidden until a pack is opened
			CardPackPanel pack = Resources.Load<GameObject>("Prefabs/Store/CardPack_Panel_new").GetComponent<CardPackPanel>();
			pack.storeCards = pack.GetComponentsInChildren<Store_Card>(true);
			foreach (GameObject hidden in pack.storeCards.Select(c => c.gameObject).Append(pack.powerUpObj).Append(pack.match3PowerUpPanel).Append(pack.lockPanel))
				hidden.SetActive(false);
			// the loading panel's steps; the daily reward button
			Part<LoadingText>(home.loadingPanel.transform, "LoadingText");
			home.dailyRewardButton.onClick.AddListener(home.ReceiveDailyReward);
			// the profile (its power-up totals; the rename window, opened by its edit button), opened by the top bar's name and level
			ProfilePanel profile = Part<ProfilePanel>(home.mainPanel, "ProfilePanel");
			UnityEngine.Object.DestroyImmediate(profile.topBar.gameObject);
			profile.topBar = top;
			profile.match3Totals = Enumerable.Range(0, 7).Select(i => Part<Text>(profile.transform, "Match3 Total " + i)).ToArray();
			profile.memTotals = Enumerable.Range(0, 4).Select(i => Part<Text>(profile.transform, "Memory Total " + i)).ToArray();
			foreach (Component part in new Component[] { profile.nameInputField, profile.nameYesButton, profile.nameTakenObject.transform })
				part.transform.SetParent(profile.nameObject.transform, false);
			profile.nameTakenObject.SetActive(false);
			profile.nameObject.SetActive(false);
			profile.nameYesButton.onClick.AddListener(profile.OnButton_ChangeName);
			Button edit = Part<Button>(profile.transform, "Edit Name Button");
			edit.onClick.AddListener(profile.OnButton_EditName);
			edit.onClick.AddListener(() => profile.nameObject.SetActive(true));
			profile.gameObject.SetActive(false);
			top.addXPButton.onClick.AddListener(top.OnButtonPressAddXP);
			top.addXPButton.onClick.AddListener(() => profile.gameObject.SetActive(true));
			top.addXPButton.onClick.AddListener(profile.init);
			// the settings window, opened by the settings button and closed by its own; its tutorial reset button
			SettingsWindow settings = Part<SettingsWindow>(home.mainPanel, "SettingsWindow");
			UnityEngine.Object.DestroyImmediate(settings.homeScreen.gameObject);
			settings.homeScreen = home;
			Part<Button>(settings.transform, "Reset Tutorial Button").onClick.AddListener(settings.OnButton_ResetTutorial);
			Button close = Part<Button>(settings.transform, "Close Button");
			close.onClick.AddListener(settings.OnButton_Close);
			close.onClick.AddListener(() => settings.gameObject.SetActive(false));
			settings.gameObject.SetActive(false);
			Button open = Part<Button>(home.mainPanel, "Settings Button");
			open.onClick.AddListener(home.OpenSetting);
			open.onClick.AddListener(() => settings.gameObject.SetActive(true));
		}
		if (scene == "Store") {
			// a tab each: its button, a scroll view whose content fits the packs, a sale badge; a window a reward screen
			Store_Canvas store = go.GetComponent<Store_Canvas>();
			store.topBar = TopBar().gameObject;
			store.backBttn.AddComponent<BackButton>().tag = "UI"; // the device's back key finds it
			for (int i = 0; i < 4; i++) {
				store.tabButtons.Add(TabButton(go.transform, "Tab " + i));
				ScrollRect view = Part<ScrollRect>(go.transform, "Scroll View " + i);
				view.content.gameObject.AddComponent<ContentSizeFitter>();
				store.scrollRectPanels.Add(view.gameObject);
				store.saleImagePanels.Add(Part<Transform>(go.transform, "Sale " + i).gameObject);
				store.saleImagePanels[i].SetActive(false); // shown for a tab with a pack on sale
			}
			store.costSprites = new[] { new Sprite(), new Sprite(), null }; // gold, silver; real money shows no coin
			store.rewardSprites = new Sprite[10];
			Func<string, GameObject[]> windows = name => new[] { Part<Transform>(go.transform, name + " 0").gameObject, Part<Transform>(go.transform, name + " 1").gameObject };
			store.rewardsPanels = windows("Rewards");
			store.match3ParentPanel = windows("Match3 Panel");
			store.match3PowerUpPanel = windows("Match3 PowerUps");
			store.memoryParentPanel = windows("Memory Panel");
			store.memoryPowerUpPanel = windows("Memory PowerUps");
			// a power-up result: its icon and its name and count, copied from a hidden one
			store.powerUpPanel = windows("PowerUp Result");
			foreach (GameObject result in store.powerUpPanel) {
				Part<Text>(result.transform, "Text", typeof(Image));
				result.SetActive(false);
			}
			for (int i = 0; i < store.storeCards.Length; i++)
				store.storeCards[i] = Part<Store_Card>(store.rewardsPanels[0].transform, "Card " + i);
			store.cardPackObject = store.goldSilverObject = store.extrasPanelObject = Resources.Load<GameObject>("Prefabs/Store/Store_Object");
			Store_Object pack = store.cardPackObject.GetComponent<Store_Object>();
			pack.featuredPanel.SetActive(false); // shown for a featured pack
			pack.buyButton.transform.Find("arrow").gameObject.SetActive(false); // the store tutorial's arrow, shown on the starter pack
			// the purchase question, opened and closed through its cost image and its yes button
			Transform question = Part<Transform>(go.transform, "YesNo Panel");
			store.yesNoCostImage.transform.SetParent(question, false);
			store.yesNoButton.transform.SetParent(question, false);
			question.gameObject.SetActive(false);
		}
		if (scene == "PVPMenu") {
			// the canvas, whose blocker the cards find by name; a tab each: its button and a scroll view of cards
			go.name = "PVPMain_Canvas";
			Part<Transform>(go.transform, "blocker").gameObject.SetActive(false);
			PVPMain_Canvas pvp = go.GetComponent<PVPMain_Canvas>();
			pvp.topBar = TopBar();
			pvp.backButton.AddComponent<BackButton>().tag = "UI";
			pvp.showOpponentText.text = "SHOW STRONGER"; // the toggle's first label
			pvp.PVPRecentObject = Resources.Load<GameObject>("Prefabs/PVPMain/Recent_Object");
			// the rematch panel's loading screen fades its image and text
			pvp.rematchPanel.loadScreen.gameObject.AddComponent<Image>();
			Part<Text>(pvp.rematchPanel.loadScreen.transform, "Text");
			for (int i = 0; i < 4; i++) {
				pvp.UIButtons.Add(TabButton(go.transform, "Tab " + i));
				ScrollRect view = Part<ScrollRect>(go.transform, "Scroll View " + i);
				pvp.scrollPanelList.Add(view.gameObject);
				(i == 0 ? pvp.defaultPlayerPanel : view.content.gameObject).AddComponent<GridLayoutGroup>().transform.SetParent(view.transform, false);
			}
			// the stronger opponents wait hidden in the first tab
			pvp.strongerPlayerPanel.AddComponent<GridLayoutGroup>().transform.SetParent(pvp.scrollPanelList[0].transform, false);
			pvp.strongerPlayerPanel.SetActive(false);
			// the search: a field's text and its button; the alert that no one was found, with its text, hidden
			Text searchField = Part<Text>(go.transform, "Search Field");
			pvp.searchButton.AddComponent<Button>().onClick.AddListener(() => pvp.OnButtonSearch(searchField));
			Part<Text>(pvp.alertMessage.transform, "Text");
			pvp.alertMessage.SetActive(false);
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
			Part<BackButton>(go.transform, "BackButton").tag = "UI";
			tour.showButton.AddComponent<Text>().text = "SHOW STRONGER";
			tour.cardUI = Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object");
			tour.PVPRecentObject = Resources.Load<GameObject>("Prefabs/PVPMain/Recent_Object");
			// a rank row marks the player's own with its image; the rematch panel's loading screen fades an image and a text
			tour.rankItem.gameObject.AddComponent<Image>();
			tour.rematchPanel.loadScreen.gameObject.AddComponent<Image>();
			Part<Text>(tour.rematchPanel.loadScreen.transform, "Text");
			// the rank and countdown texts sit on bars that the code shows and hides; the rank bar is a button
			tour.yourRankText.transform.SetParent(Part<Button>(go.transform, "Rank Bar").transform, false);
			tour.tourTitleSubHeadingInfo.transform.SetParent(Part<Transform>(go.transform, "SubHeading Bar"), false);
			GameObject[] lists = { tour.tourOpponentPanel, null, tour.rankPanel, tour.prizeMainPanel };
			for (int i = 0; i < 4; i++) {
				tour.UIButtons.Add(TabButton(go.transform, "Tab " + i));
				ScrollRect view = Part<ScrollRect>(go.transform, "Scroll View " + i);
				tour.scrollPanelList.Add(view.gameObject);
				(lists[i] ?? view.content.gameObject).AddComponent<VerticalLayoutGroup>().transform.SetParent(view.transform, false);
			}
			// the stronger opponents and the ranks around the player wait hidden in the first and third tab
			foreach (GameObject list in new[] { tour.strongerTourOpponentPanel, tour.playerRankPanel }) {
				list.AddComponent<VerticalLayoutGroup>().transform.SetParent(tour.scrollPanelList[list == tour.playerRankPanel ? 2 : 0].transform, false);
				list.SetActive(false);
			}
			// the register button, the registered text and the claim button wait hidden on the registration panel
			foreach (GameObject part in new[] { tour.registationBtn, tour.userRegisteredText.gameObject, tour.claimRewardButton.gameObject }) {
				part.transform.SetParent(tour.tourRegisterPanel.transform, false);
				part.SetActive(false);
			}
			tour.cardUI.GetComponent<PVP_cardUI>().bonusPanel.SetActive(false);
		}
		if (scene == "LeaderBoards") {
			// the scene's list is drawn by leaderboards_UI beside the empty root class: a player panel a row
			leaderboards_UI board = go.AddComponent<leaderboards_UI>();
			board.leaderboardPanel = Part<VerticalLayoutGroup>(go.transform, "Leaderboard Panel").gameObject;
			board.playerPanel = Resources.Load<GameObject>("Prefabs/Leaderboards/PlayerPanel");
			Part<BackButton>(go.transform, "BackButton").tag = "UI";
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
			string[] kinds = { "Character", "Abilities", "Artifacts" };
			Transform[] decks = { deck.characterDeckPanel, deck.abilitiesDeckPanel, deck.artifactsDeckPanel };
			Transform[] cards = { deck.characterPanel, deck.abilitiesPanel, deck.artifactsPanel };
			GameObject[][] panels = new GameObject[3][];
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
			go.GetComponent<DeckSorting>().attackIcon.SetActive(false); // the sort button shows one icon, the heart till it sorts by attack
			// the card evolution button, found by name, lights when an evolution is done; a tap stops it and opens the evolution view
			CheckCardEvolution evolveButton = Part<CheckCardEvolution>(go.transform, "Card Evolution Button", typeof(Image), typeof(Button));
			evolve.evolveButtonRect = (RectTransform)evolveButton.transform;
			evolveButton.GetComponent<Button>().onClick.AddListener(evolveButton.StopPopping);
			evolveButton.GetComponent<Button>().onClick.AddListener(evolve.GoToCardEvolution);
			evolve.buttonName.transform.SetParent(evolveButton.transform, false);
			evolve.buttonName.text = "EVOLVE";
			// the evolution and enhancement views switch the scroll views' masks on and show panels of their own in them, hidden till then
			EnhanceStatusDisplay enhance = go.GetComponent<EnhanceStatusDisplay>();
			foreach (ScrollRect view in new[] { tabs.topScrollPanel, tabs.botScrollPanel })
				view.gameObject.AddComponent<Mask>();
			evolve.evolveDeckPanel.name = "Evolving Deck Panel";
			foreach (GameObject panel in new[] { evolve.evolveDeckPanel, evolve.evolveCardPanel, enhance.enhancingDeckPanel }) {
				panel.transform.SetParent((panel == evolve.evolveCardPanel ? evolve.cardPanel : evolve.deckPanel).transform, false);
				panel.SetActive(false);
			}
			// an evolving card is a copy of a card kept on an inactive shelf, its countdown on the card's "evolving" label
			Transform shelf = Part<Transform>(go.transform, "Shelf");
			shelf.gameObject.SetActive(false);
			(evolve.evolveInfoPanel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/cardUI"))).transform.SetParent(shelf, false);
			EvolvableCardInfo evolving = evolve.evolveInfoPanel.AddComponent<EvolvableCardInfo>();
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
			TopBar();
			Part<BackButton>(go.transform, "BackButton").tag = "UI";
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
			Part<Text>(collections.limitedNotiImage.transform, "Text");
			Part<BackButton>(go.transform, "BackButton").tag = "UI";
			// the collection panel prefab's card slots, an array that its manifest lines cannot set; a slot's card starts faded
			// (a missing card) and opens the panel's sub-menu panel, which waits hidden; the sub-menu is a prefab of its own
			CollectionDetail panel = Resources.Load<GameObject>("Prefabs/CardCollections/Collection Panel").GetComponent<CollectionDetail>();
			panel.cards = panel.cardPanel.GetComponentsInChildren<Image>(true);
			foreach (Image card in panel.cards) {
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
			if (!PlayerPrefs.HasKey("CardDataID"))
				PlayerPrefs.SetString("CardDataID", "pc_monroe");
		}
		if (scene == "EvolveScreen") {
			// the shown cards fade; the evolvable cards are copies of a card kept on an inactive shelf
			EvolutionManager evolution = go.GetComponent<EvolutionManager>();
			evolution.topBar = go.GetComponent<EvolutionTutorial>().topBar = TopBar();
			Transform shelf = Part<Transform>(go.transform, "Shelf");
			shelf.gameObject.SetActive(false);
			EvolveCardInfo template = Part<EvolveCardInfo>(shelf, "eCard");
			evolution.eCard = template.gameObject;
			foreach (EvolveCardInfo card in new[] { evolution.evolveCardInfo, evolution.evolvingCardInfo, template })
				Faded(card.gameObject, card.selectedText, card.attackText, card.defenseText);
			evolution.evolvingCardInfo.gameObject.SetActive(true);
			Timed(go.transform, evolution.timePanel, evolution.hour, evolution.timerText, evolution.SelectACardText);
			go.GetComponent<EvolutionTutorial>().backButton.gameObject.AddComponent<BackButton>().tag = "UI";
		}
		if (scene == "EnhanceScreen") {
			EnhancementManager enhancement = go.GetComponent<EnhancementManager>();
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
			go.GetComponent<EnhancementTutorial>().backButton.gameObject.AddComponent<BackButton>().tag = "UI";
		}
		if (scene == "EpisodeSelection") {
			// the episode button prefab, the season reset button's too
			GenerateEpisodes episodes = go.GetComponent<GenerateEpisodes>();
			episodes.episodeButton = episodes.seasonReset = Resources.Load<GameObject>("Prefabs/EpisodeSelection/EpisodeButton");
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
			Part<btnWobble>(quests.videoPopupObj.transform, "playButton");
			Part<SpriteRenderer>(quests.videoPopupObj.transform, "episodeImage");
			quests.episodeText.gameObject.AddComponent<TextMeshWrap>();
			quests.animLockBuildObj = null; // left empty in the scene: the code sets them (unlock animation, open popup)
			quests.activePopup = null;
			// nor does the building prefab hold its popup or the quest map: the code sets them
			BuildingObj building = Resources.Load<GameObject>("prefabs/quest/minigameObj").GetComponent<BuildingObj>();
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
			game.rewardWindow = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Reward/rewardWindow"))).GetComponent<RewardsPF>();
			game.rewardWindow.starObjects = Enumerable.Range(1, 3).Select(i => Part<SpriteRenderer>(game.rewardWindow.transform, "star" + i).gameObject).ToArray();
			game.shownItemPosArr = Enumerable.Range(0, 6).Select(i => Part<Transform>(go.transform, "Item " + i).gameObject).ToArray();
			// the background's camera, at its farthest zoom; the tapped buttons, each at its own place: hint, tutorial, back;
			// the items hide about the background, each at its own spot (a grid by their number)
			game.cameraBG.transform.position = new Vector3(0, 0, -6.17f);
			game.hint.gameObject.AddComponent<BoxCollider>().transform.localPosition = new Vector3(7f, -4f, 0);
			game.tutorialBtnObj.AddComponent<BoxCollider>().transform.localPosition = new Vector3(6f, 4f, 0);
			game.backBtn.gameObject.AddComponent<BoxCollider>().transform.localPosition = new Vector3(-6.5f, 4.2f, 0);
			game.backBtn.gameObject.SetActive(true);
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
		}
	}

	// An object of the scene under parent, carrying T and more, its references filled as the scene file's are.
	static T Part<T>(Transform parent, string name, params Type[] more) where T : Component
	{
		GameObject g = HostLoop.BuildSceneRoot(name, more.Prepend(typeof(T)).ToArray());
		g.transform.SetParent(parent, false);
		return g.GetComponent<T>();
	}

	// The top bar canvas, found by name; its refill question shows the price's coin (storePriceTypes).
	static TopBar_Canvas TopBar()
	{
		TopBar_Canvas top = HostLoop.BuildSceneRoot("TopBar_Canvas", typeof(Canvas), typeof(TopBar_Canvas)).GetComponent<TopBar_Canvas>();
		top.purchaseMessage.costImages = new Sprite[3];
		// the card limit window pages through the player's cards five at a time, and copies a card for each one picked to sell
		GameObject[] cards = Enumerable.Range(0, 6).Select(i => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/cardUI"))).ToArray();
		foreach (GameObject card in cards) {
			card.AddComponent<Button>();
			card.transform.SetParent(top.cardMaxWindow.playerCardsPanel.transform, false);
		}
		top.cardMaxWindow.cardButtons = cards.Take(5).ToArray();
		(top.cardMaxWindow.cardSellButton = cards[5]).SetActive(false);
		return top;
	}

	// The chat button, which opens the chat panel on the panel given; its unread badge waits hidden.
	static ChatButton Chat(Transform parent, GameObject mainPanel)
	{
		ChatButton chat = Part<ChatButton>(parent, "chatButton", typeof(Button));
		chat.chatNotification.SetActive(false);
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
		card.AddComponent<Image>().gameObject.AddComponent<CanvasGroup>().gameObject.AddComponent<LayoutElement>();
		label.AddComponent<Text>();
		foreach (Text text in badges) {
			Image badge = Part<Image>(card.transform, text.name + " Badge");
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
