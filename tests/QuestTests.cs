using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A new player's avatar and name, the episode selection, the quest map, the hidden-object game and the scenes' back buttons.
public class QuestTests
{
	// A device that never played: loadUserData makes it a new player, with the starter cards and no avatar or name.
	static string NewPlayer(bool nameTaken) => World.SampleWith(d => {
		d["classes"]["player"].AsArray().Add(JsonNode.Parse("{\"objectId\":\"pNew\",\"createdAt\":\"2026-12-10T12:00:00.000Z\",\"username\":\"\","
			+ "\"level\":1,\"xp\":0,\"gold\":20,\"silver\":500,\"energyCurrent\":20,\"energyMax\":20,\"bloodPointsCurrent\":10,\"bloodPointsMax\":10}"));
		JsonNode load = d["functions"]["loadUserData"];
		load["result"] = 0;
		// loadUserData answers with the row added above.
		load["player"]["objectId"] = "pNew";
		foreach (string count in new[] { "card_count", "questsCount", "collectionsCount" })
			load[count] = 0;
		// The server's answer is the opposite of nameTaken.
		d["functions"]["validateUsername"]["isUnique"] = !nameTaken;
	});

	/// <summary>
	/// GameObject.Find sees only active objects, so the button must be shown.
	/// </summary>
	internal static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();

	// A message window's button, its first or "btn2", tapped once the window has opened.
	static void Answer(GenericMsgScr window, string button = "closeMsgBtn")
	{
		// Sixty frames let the window open before its button is tapped.
		World.Frames(60);
		World.Tap(window.transform.Find(button));
	}

	// The new player plays as a guest, reveals the starter cards, takes the second character as avatar and comes to the name.
	static ChooseAvatar ToNamePanel(bool nameTaken = false)
	{
		World.Start(data: NewPlayer(nameTaken), returning: false);
		Assert.True(HostLoop.RunUntil(() => World.Find<ChooseAvatar>() != null, 3000));
		ChooseAvatar avatar = World.Find<ChooseAvatar>();
		World.Frames(2);
		Click("Guest Button");
		Assert.True(HostLoop.RunUntil(() => avatar.revealText.text == "REVEAL", 3000));
		Store_Card first = avatar.cardTemplate.transform.parent.GetComponentsInChildren<Store_Card>().First();
		first.cardButton.onClick.Invoke();
		Assert.True(first.isFlipped);
		first.cardButton.onClick.Invoke(); // turned, it opens its detail
		Assert.NotNull(GameObject.Find("CardDetailCanvas"));
		// The first press turns the prompt to CHOOSE AVATAR; Next then moves to the second
		// character and Select takes it.
		Click("Reveal Button");
		Assert.Equal("CHOOSE AVATAR", avatar.revealText.text);
		Click("Reveal Button");
		Click("Next Button");
		Click("Select Button");
		return avatar;
	}

	static ParseObject Row(string className, string id) => World.Row(className, id);

	[Fact]
	public void ANewPlayerChoosesAnAvatarAndANameAndReachesHome()
	{
		ChooseAvatar avatar = ToNamePanel();
		// The spaces around the name are trimmed before it is saved, as the username check below
		// shows.
		avatar.nameInputField.text = " New Hunter ";
		Click("OK Button");
		Assert.True(HostLoop.RunUntil(() => World.Find<HomeScreenManager>() != null, 3000));
		Assert.Equal(new[] { "ChooseAvatar", "HomeScreen" }, HostLoop.LoadedLevels);
		ParseObject player = Row("player", "pNew");
		Assert.Equal("New Hunter", player.Get<string>("username"));
		Assert.Equal("c_monroe", player.Get<ParseObject>("avatarCardMetaId").ObjectId);
		Assert.NotNull(World.Server.my_player.myDeck.getCardbyID(player.Get<ParseObject>("avatarCardId").ObjectId));
		Assert.Equal("pNew", PlayerPrefs.GetString("playerID"));
	}

	[Fact]
	public void ANameMustBeLettersDigitsAndSpacesAndFree()
	{
		ChooseAvatar avatar = ToNamePanel(nameTaken: true);
		avatar.nameInputField.text = "Hex!";
		Click("OK Button");
		World.Frames(2);
		Assert.True(avatar.nameTakenObject.activeSelf);
		// A name with "!" is refused on the device, before any server call.
		Assert.DoesNotContain(StandInServer.Calls, c => c.Name == "validateUsername");
		avatar.nameInputField.text = "HexHunter";
		Click("OK Button");
		World.Frames(10);
		// A taken name shows the warning and gives the field back for another try.
		Assert.True(avatar.nameTakenObject.activeSelf && avatar.nameInputField.interactable);
		Assert.Contains(StandInServer.Calls, c => c.Name == "validateUsername" && (string)c.Parameters["username"] == "HexHunter");
		Assert.Equal("ChooseAvatar", Application.loadedLevelName);
		// Nothing was saved: the new row keeps its empty username.
		Assert.Equal("", Row("player", "pNew").Get<string>("username"));
	}

	[Fact]
	public void ChoosingAnEpisodeOpensItsQuestMap()
	{
		World.Start("EpisodeSelection");
		World.Load("EpisodeSelection");
		// Button names count from 0 and map titles from 1: "Episode 1" opens "Episode 2".
		World.Find<GenerateEpisodes>().episodes.Single(b => b.name == "Episode 1").GetComponent<Button>().onClick.Invoke();
		World.Load("Quests");
		Assert.Equal("Quests", HostLoop.LoadedLevels.Single());
		Assert.Equal("Episode 2", World.Find<Quests>().titleText.text);
	}

	// Every quest of the map won with all three rewards.
	static string SeasonDone() => World.SampleWith(SeasonDoneEdit);

	static void SeasonDoneEdit(JsonNode d)
	{
		JsonArray rows = d["classes"]["playerQuests"].AsArray();
		JsonNode load = d["functions"]["loadUserData"];
		// QuestMap rows past the existing playerQuests rows each get a row copied from the first,
		// with the quest's own id as row id and quest pointer, and loadUserData lists it. This
		// takes the existing rows to belong to the first quests, in order.
		foreach (string quest in d["classes"]["QuestMap"].AsArray().Skip(rows.Count).Select(q => (string)q["objectId"]).ToList()) {
			// DeepClone, since a JsonNode that already has a parent cannot be added to another
			// array.
			JsonNode row = rows[0].DeepClone();
			row["objectId"] = quest;
			row["questId"]["objectId"] = quest;
			rows.Add(row);
			load["playerQuests"].AsArray().Add(JsonNode.Parse("{\"__type\":\"Pointer\",\"className\":\"playerQuests\",\"objectId\":\"" + quest + "\"}"));
		}
		// Every row, old and new, takes the first row's rewards, so that row must hold all three
		// for the season to count as done.
		foreach (JsonNode row in rows)
			row["rewardsArray"] = rows[0]["rewardsArray"].DeepClone();
		// Kept equal to the number of rows, old and new.
		load["questsCount"] = rows.Count;
	}

	static GenerateEpisodes PressSeasonReset(string data = null)
	{
		World.Start("EpisodeSelection", data);
		World.Load("EpisodeSelection");
		GenerateEpisodes episodes = World.Find<GenerateEpisodes>();
		// the season reset button shows its cost
		episodes.episodes.First(b => b.GetComponentsInChildren<Text>(true)[0].text == "100").GetComponent<Button>().onClick.Invoke();
		return episodes;
	}

	[Fact]
	public void ResettingAFinishedSeasonCostsGoldAndReloadsIt()
	{
		GenerateEpisodes episodes = PressSeasonReset(SeasonDone());
		Assert.StartsWith("Are you sure", episodes.twoBtnDialog.mgsTextMesh.text);
		Answer(episodes.twoBtnDialog); // yes
		World.Frames(10);
		Assert.Contains(StandInServer.Calls, c => c.Name == "resetSeason" && (int)c.Parameters["cost"] == 100);
		// The sample's 250 gold less the cost of 100.
		Assert.Equal(150, World.Server.my_player.gold);
		Assert.Equal("Season Reset Complete.", episodes.tutorialMsgScr.mgsTextMesh.text);
		Answer(episodes.tutorialMsgScr);
		World.Frames(2);
		Assert.Equal("EpisodeSelection", HostLoop.LoadedLevels.Single());
	}

	[Fact]
	public void NoKeepsTheFinishedSeason()
	{
		GenerateEpisodes episodes = PressSeasonReset(SeasonDone());
		Answer(episodes.twoBtnDialog, "btn2"); // no
		World.Frames(60);
		Assert.False(episodes.twoBtnDialog.gameObject.activeSelf);
		Assert.DoesNotContain(StandInServer.Calls, c => c.Name == "resetSeason");
	}

	[Fact]
	public void ASeasonResetsOnlyOnceAllItsRewardsAreWon()
	{
		GenerateEpisodes episodes = PressSeasonReset();
		Assert.StartsWith("Season Reset will allow", episodes.tutorialMsgScr.mgsTextMesh.text);
		Assert.False(episodes.twoBtnDialog.gameObject.activeSelf);
		Assert.DoesNotContain(StandInServer.Calls, c => c.Name == "resetSeason");
	}

	[Fact]
	public void WithoutAnEventSeasonTheFirstSeasonHasNoLeftArrow()
	{
		World.Start("EpisodeSelection");
		World.Load("EpisodeSelection");
		GenerateEpisodes episodes = World.Find<GenerateEpisodes>();
		Assert.Equal("Season 1", episodes.seasonText.text);
		Assert.False(episodes.seasonArrowLeft.gameObject.activeSelf);
		Assert.False(episodes.seasonArrowRight.gameObject.activeSelf);
	}

	[Fact]
	public void TheSeasonsTrophiesCountTheRewardsReceived()
	{
		World.Start("EpisodeSelection");
		World.Load("EpisodeSelection");
		GenerateEpisodes episodes = World.Find<GenerateEpisodes>();
		Assert.Equal(new[] { "Episode 0", "Episode 1", "Season Reward", "Season Reward", "EpisodeButton(Clone)" }, episodes.episodes.Select(b => b.name));
		Assert.Equal(new[] { "0/3 Mid Season Rewards", "0/3 Season Rewards" }, episodes.episodes.Skip(2).Take(2).Select(b => b.transform.Find("Info").GetComponent<Text>().text));
		Assert.Equal("100", episodes.episodes[4].GetComponentInChildren<Text>().text); // the season reset's cost
		episodes.episodes[3].GetComponent<Button>().onClick.Invoke();
		Assert.EndsWith("You have received 0/3 Season Rewards", episodes.tutorialMsgScr.mgsTextMesh.text.Replace("\n", " ")); // wrapped
	}

	[Fact]
	public void ARefusedSeasonResetOffersTheGoldStore()
	{
		GenerateEpisodes episodes = PressSeasonReset(World.SampleWith(d => {
			SeasonDoneEdit(d);
			d["functions"]["resetSeason"] = JsonNode.Parse("{\"result\":\"Not enough gold\"}");
		}));
		Answer(episodes.twoBtnDialog); // yes
		World.Frames(10);
		StoreMessage prompt = World.Find<TopBar_Canvas>().storeMessage;
		Assert.True(prompt.gameObject.activeInHierarchy);
		Assert.Equal(("You need more", "STORE"), (prompt.text.text, prompt.buttonText.text));
		prompt.buttonText.GetComponentInParent<Button>().onClick.Invoke();
		World.Load("Store");
		Assert.Equal("Store", HostLoop.LoadedLevels.Last());
		Store_Canvas store = World.Find<Store_Canvas>();
		Assert.False(store.tabButtons[1].interactable); // the gold tab is open
		// Refused, so the sample's 250 gold stays.
		Assert.Equal(250, World.Server.my_player.gold);
	}

	// On the quest map (for a player with the energy given), a tap on the location's building opens its popup; taps turn it to the quest's page and play it.
	static void PlayQuest(string location, int page, int? energy = null, string data = null, int episode = 0)
	{
		World.Start("Quests", data);
		PlayerPrefs.SetInt("showHiddenObjectTutorial", 0);
		World.Load("Quests");
		// Null keeps the sample's energy.
		World.Server.my_player.energy_current = energy ?? World.Server.my_player.energy_current;
		Quests quests = World.Find<Quests>();
		for (int i = 0; i < episode; i++) // the title's right arrow to a later episode
			TapMap(quests, quests.titleArrowRight);
		Play(quests, location, page);
	}

	// Taps on the idle map: the location's building, then its popup's right arrow to the quest's page, then play.
	static void Play(Quests quests, string location, int page)
	{
		TapMap(quests, Building(location));
		PopupObj popup = Opened(quests);
		for (int i = 0; i < page; i++)
			World.Tap(popup.transform.Find("arrowRight"));
		World.Tap(popup.transform.Find("playButtonWobble"));
	}

	// The popup that a tap opened, once it has come to its place.
	static PopupObj Opened(Quests quests)
	{
		PopupObj popup = quests.activePopup;
		// Up to 600 frames for the popup to stop moving.
		Assert.True(HostLoop.RunUntil(() => !popup.moving, 600));
		return popup;
	}

	[Fact]
	public void StartingAQuestSpendsEnergyAndLoadsItsMiniGame()
	{
		PlayQuest("Exotic Spice Shop", 0);
		Assert.Equal("Match3", HostLoop.LoadedLevels.Single()); // no root class: nothing starts
		Assert.Null(World.Find<Quests>());
		Assert.Equal(18, World.Server.my_player.energy_current);
		Assert.Equal(18, Row("player", "pHexHunter").Get<int>("energyCurrent"));
		Assert.Equal(5, Row("playerQuests", "pq_1").Get<int>("numAttempts"));
	}

	[Fact]
	public void AQuestWithoutEnoughEnergyOffersARefill()
	{
		PlayQuest("Exotic Spice Shop", 0, energy: 1);
		Assert.Empty(HostLoop.LoadedLevels);
		Assert.True(World.Find<TopBar_Canvas>().specialStoreMessage.gameObject.activeSelf);
		Assert.Equal(1, World.Server.my_player.energy_current);
	}

	// Seasons 2 and 3 of one episode each (a copy of season 1's last quest) after the sample's season 1.
	static string ThreeSeasons() => World.SampleWith(ThreeSeasonsEdit);

	static void ThreeSeasonsEdit(JsonNode d)
	{
		JsonArray quests = d["classes"]["QuestMap"].AsArray();
		foreach (int season in new[] { 2, 3 }) {
			JsonNode row = quests[4].DeepClone();
			row["objectId"] = "qm_s" + season + "e1q1";
			row["season"] = season;
			row["season_label"] = "Season " + season;
			row["Episode"] = 1;
			quests.Add(row);
			// Both the row and this pointer are added; the ids qm_s2e1q1 and qm_s3e1q1 are looked
			// up by name in the season reward test.
			d["functions"]["getAllMetadata"]["quests"].AsArray().Add(JsonNode.Parse("{\"__type\":\"Pointer\",\"className\":\"QuestMap\",\"objectId\":\"qm_s" + season + "e1q1\"}"));
		}
	}

	// A tap on the quest map (its title arrows, its buildings) once the map is idle.
	static void TapMap(Quests quests, Component target)
	{
		// Each tap waits for the s_map state, since a title arrow starts a change of episode; the
		// target must also be active.
		Assert.True(HostLoop.RunUntil(() => quests.state == Quests.s_map, 600));
		Assert.True(target.gameObject.activeInHierarchy);
		World.Tap(target);
	}

	[Fact]
	public void TheSeasonArrowsReachEverySeasonAndNoFurther()
	{
		World.Start("Quests", ThreeSeasons());
		World.Load("Quests");
		Quests quests = World.Find<Quests>();
		Assert.True(HostLoop.RunUntil(() => quests.state == Quests.s_map, 600));
		Assert.False(quests.titleArrowLeft.gameObject.activeSelf); // season 1's first episode: nothing before it
		// S1E1, S1E2, S2E1, S3E1: season 1 has two episodes, seasons 2 and 3 one each.
		for (int i = 0; i < 3; i++)
			TapMap(quests, quests.titleArrowRight);
		Assert.Equal(("Season 3", "Episode 1"), (quests.seasonText.text, quests.titleText.text));
		Assert.True(HostLoop.RunUntil(() => quests.state == Quests.s_map, 600));
		Assert.False(quests.titleArrowRight.gameObject.activeSelf);
		World.Tap(quests.backBtn.transform);
		World.Load("EpisodeSelection");
		GenerateEpisodes episodes = World.Find<GenerateEpisodes>();
		Assert.Equal("Season 3", episodes.seasonText.text);
		Assert.True(episodes.seasonArrowLeft.gameObject.activeSelf);
		Assert.False(episodes.seasonArrowRight.gameObject.activeSelf);
	}

	[Fact]
	public void TheEpisodeMapsSeasonArrowShowsTheNextSeason()
	{
		World.Start("EpisodeSelection", ThreeSeasons());
		World.Load("EpisodeSelection");
		GenerateEpisodes episodes = World.Find<GenerateEpisodes>();
		Assert.Equal("Season 1", episodes.seasonText.text);
		World.Tap(episodes.seasonArrowRight);
		Assert.Equal("Season 2", episodes.seasonText.text);
		Assert.True(episodes.seasonArrowLeft.gameObject.activeSelf);
	}

	[Fact]
	public void TheVideoPopupsPlayOpensTheEpisodesVideo()
	{
		World.Start("Quests", World.SampleWith(d => {
			foreach (JsonNode quest in d["classes"]["QuestMap"].AsArray())
				quest["videoURLShowtime"] = "https://video.example/grimm";
		}));
		World.Load("Quests");
		Quests quests = World.Find<Quests>();
		TapMap(quests, quests.watchEpisodeBtn);
		World.Frames(60); // the popup comes to its place
		World.Tap(quests.videoPopupObj.transform.Find("playButton"));
		Assert.Equal(new[] { "https://video.example/grimm" }, HostLoop.OpenedURLs);
	}

	// The building of that location on the quest map.
	static BuildingObj Building(string location) => ((BuildingObj[])Object.FindObjectsOfType(typeof(BuildingObj))).Single(b => b.locationData?.name == location);

	[Fact]
	public void ThePopupsArrowTurnsToTheLocationsNextQuest()
	{
		World.Start("Quests");
		World.Load("Quests");
		Quests quests = World.Find<Quests>();
		TapMap(quests, Building("Exotic Spice Shop"));
		PopupObj popup = Opened(quests);
		Assert.Equal(("Match 3", "Rewards: 3/3"), (popup.heading.text, popup.rewards.text));
		World.Tap(popup.transform.Find("arrowRight"));
		Assert.True(popup.gameObject.activeInHierarchy);
		Assert.Equal(("Hidden Object", "Rewards: 1/3"), (popup.heading.text, popup.rewards.text));
	}

	[Fact]
	public void TheLeftTitleArrowGoesBackAndALockedSeasonNamesItsLevel()
	{
		World.Start("Quests", ThreeSeasons());
		World.Load("Quests");
		Quests quests = World.Find<Quests>();
		// Three right from Season 1 reach Season 3; one left goes back to Season 2.
		for (int i = 0; i < 3; i++)
			TapMap(quests, quests.titleArrowRight);
		TapMap(quests, quests.titleArrowLeft);
		Assert.Equal(("Season 2", "Episode 1"), (quests.seasonText.text, quests.titleText.text));
		// Season 2's quest is a copy of season 1's last, in this location; a player below level 8
		// is turned away.
		TapMap(quests, Building("Black Forest"));
		Assert.True(quests.genericMsgScr.gameObject.activeInHierarchy);
		Assert.StartsWith("Reach level 8 to unlock this season.", quests.genericMsgScr.mgsTextMesh.text.Replace("\n", " "));
	}

	[Fact]
	public void TheUnlockAnimationFadesInTheNewQuestBadge()
	{
		World.Start("Quests");
		World.Load("Quests");
		Quests quests = World.Find<Quests>();
		Assert.True(HostLoop.RunUntil(() => quests.state == Quests.s_map, 600)); // the precinct, the first unfinished location, unlocks
		Assert.Equal(1f, GameObject.Find("newQuest(Clone)").renderer.material.color.a);
	}

	// The hidden-object quest of the spice shop, played from the quest map until its items are to be found.
	static HiddenGame ToHiddenObject(string data = null)
	{
		PlayQuest("Exotic Spice Shop", 1, data: data);
		return Begun();
	}

	// The hidden-object game that a quest loads, once its items are to be found.
	static HiddenGame Begun()
	{
		World.Load("HiddenObject");
		HiddenGame game = World.Find<HiddenGame>();
		Assert.True(HostLoop.RunUntil(() => game.introText.text == "Go!", 3000));
		string clock = game.timeMesh.text;
		// Up to 600 frames for the clock text to change.
		Assert.True(HostLoop.RunUntil(() => game.timeMesh.text != clock, 600)); // the clock runs: the game has begun
		return game;
	}

	// Each item found by a tap.
	static void FindAll()
	{
		foreach (HOScript item in Object.FindObjectsOfType(typeof(HOScript)))
			World.Tap(item);
	}

	[Fact]
	public void WinningTheHiddenObjectGameGrantsItsReward()
	{
		HiddenGame game = ToHiddenObject();
		Assert.False(game.rewardWindow.gameObject.activeSelf); // till the end
		PlayerData player = World.Server.my_player;
		int silver = player.silver, gold = player.gold, cards = player.GetCardTotal();
		FindAll();
		Assert.Equal("6/6", game.itemsMesh.text);
		World.Frames(600);
		Assert.Equal("VICTORY", game.rewardWindow.resultText.text);
		Assert.Equal(3, game.rewardWindow.starObjects.Count(star => star.activeInHierarchy)); // won in no time
		Assert.Equal(3, Row("playerQuests", "pq_2").Get<int>("numStars"));
		Assert.Equal(gold + 1, player.gold);
		Assert.Equal(silver + 100, Row("player", "pHexHunter").Get<int>("silver"));
		Assert.Equal(cards + 1, player.GetCardTotal());
		Assert.Equal(2, Row("playerQuests", "pq_2").Get<int>("numWins"));
		World.Tap(game.rewardWindow.transform.Find("CardObj collider")); // the reward card's detail
		World.Frames(60);
		GameObject.Find("CardDetailCanvas").transform.Find("Card Panel/Close Button").GetComponent<Button>().onClick.Invoke();
		World.Tap(game.rewardWindow.transform.Find("button")); // next, then RATE on the rating question it asks first
		World.Find<ConfirmationManager>().actionButton.onClick.Invoke();
		World.Frames(2);
		Assert.Equal("Quests", HostLoop.LoadedLevels.Last());
	}

	[Fact]
	public void AHintCostsTenSecondsAndCirclesAnItem()
	{
		HiddenGame game = ToHiddenObject();
		// The "00:" prefix makes mm:ss parse as hh:mm:ss: "01:45" gives 105.
		System.Func<int> seconds = () => (int)System.TimeSpan.Parse("00:" + game.timeMesh.text).TotalSeconds; // the clock's mm:ss
		int before = seconds();
		World.Tap(game.hint);
		// Ten seconds taken, plus one if the clock ticks during the tap.
		Assert.InRange(before - seconds(), 10, 11);
		Assert.True(game.hintArea.gameObject.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt(Values.hintCount));
	}

	[Fact]
	public void AQuestsListedItemsAreFoundUpToTheBackgroundsLast()
	{
		// a first try at the spice shop on BG1 (32 items), listing four items, the last of them its 32nd
		HiddenGame game = ToHiddenObject(World.SampleWith(d => {
			// The first entry is the background (BG1), the rest the listed items: five entries
			// give a count of 0/4.
			d["classes"]["QuestMap"][1]["hiddenObjItems"] = new JsonArray(1, 4, 7, 12, 32);
			d["classes"]["playerQuests"][1]["rewardsArray"] = new JsonArray();
		}));
		Assert.Equal("0/4", game.itemsMesh.text);
		World.Tap(Object.FindObjectsOfType(typeof(HOScript)).Cast<HOScript>().Single(item => item.name == "32"));
		Assert.Equal("1/4", game.itemsMesh.text);
	}

	[Theory]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	[InlineData(5)]
	public void EveryBackgroundCanBePlayed(int background)
	{
		// Only the first entry, the background, changes.
		HiddenGame game = ToHiddenObject(World.SampleWith(d => d["classes"]["QuestMap"][1]["hiddenObjItems"][0] = background));
		Assert.Equal("0/6", game.itemsMesh.text);
		Assert.Equal(6, Object.FindObjectsOfType(typeof(HOScript)).Length); // the intro reached "Go!" with six items to find
	}

	// Every season done but one quest, here a hidden-object game, whose third reward is its season's last; two of that season's rounds claimed.
	// Season 1's is the spice shop's first; season 2's (for a player of its level) is in the Black Forest, past season 1's two episodes.
	[Theory]
	[InlineData(1, 2, "c_nick")]
	[InlineData(1, 1, null)] // the win brings its second reward: the third round is not reached
	[InlineData(2, 2, "c_monroe")]
	public void TheSeasonsLastRewardBringsTheSeasonRewardCard(int season, int rewards, string card)
	{
		string quest = season == 1 ? "qm_s1e1q1" : "qm_s2e1q1";
		// Rounds claimed before the play: every earlier season 3, this season 2. Season 1 gives
		// [2], season 2 gives [3, 2].
		int[] claimed = Enumerable.Repeat(3, season - 1).Append(2).ToArray();
		PlayQuest(season == 1 ? "Exotic Spice Shop" : "Black Forest", 0, episode: (season - 1) * 2, data: World.SampleWith(d => {
			ThreeSeasonsEdit(d);
			SeasonDoneEdit(d);
			JsonNode map = d["classes"]["QuestMap"].AsArray().Single(q => (string)q["objectId"] == quest);
			map["minigame"] = 2;
			// Only the background entry, as in the tests below; no items follow it.
			map["hiddenObjItems"] = new JsonArray(1);
			JsonArray won = d["classes"]["playerQuests"].AsArray().Single(q => (string)q["questId"]["objectId"] == quest)["rewardsArray"].AsArray();
			// Keeps the first rewards entries, so the win brings reward number rewards + 1: with 2
			// kept it is the third and last.
			while (won.Count > rewards)
				won.RemoveAt(won.Count - 1);
			// Season 2 asks for level 8, as the locked-season test shows; season 1 needs no level.
			d["classes"]["player"][0]["level"] = 8;
			d["classes"]["player"][0]["seasonRewardClaimed"] = new JsonArray(claimed.Select(n => (JsonNode)n).ToArray());
		}));
		HiddenGame game = Begun();
		FindAll();
		// An empty title counts as not shown, as does a missing LevelUpCard.
		bool shown = HostLoop.RunUntil(() => (World.Find<LevelUpCard>()?.titleText.text ?? "") != "", 600); // revealed
		Assert.Equal(card != null, shown);
		if (shown) { // the round's card, given to the player; once shown, a tap on the spread's backdrop closes it
			Assert.Equal(("Season " + season + "\n 3/3 Rewards Completed", card), (World.Find<LevelUpCard>().titleText.text, World.Server.my_player.newCards.Last().cardMetaId));
			Assert.False(World.TapTheSpreadsBackdrop());
			Assert.True(World.Find<RewardsPF>().nextButton.activeInHierarchy);
		}
		// After the win, earlier seasons are untouched, then [3, 0] when the card came, else [2]
		// as before. Season 2 with the card gives [3, 3, 0].
		Assert.Equal(claimed.Take(season - 1).Concat(shown ? new[] { 3, 0 } : new[] { 2 }), Row("player", "pHexHunter").Get<IList<int>>("seasonRewardClaimed"));
	}

	[Fact]
	public void AnEventSeasonsQuestHasNoSeasonRewards()
	{
		World.Start("Quests", World.SampleWith(d => {
			for (int i = 0; i < 3; i++) // the first episode becomes an event season's
				d["classes"]["QuestMap"][i]["season"] = 0;
		}));
		PlayerPrefs.SetInt("showHiddenObjectTutorial", 0);
		World.Load("Quests");
		Quests quests = World.Find<Quests>();
		TapMap(quests, quests.titleArrowLeft);
		// Season index 0 is the event season.
		Assert.Equal(0, World.Server.my_player.seasonIdx);
		Play(quests, "Exotic Spice Shop", 1);
		HiddenGame game = Begun();
		FindAll();
		World.Frames(600);
		Assert.True(game.rewardWindow.nextButton.activeInHierarchy); // the window waits for next
		Assert.Null(World.Find<LevelUpCard>());
		Assert.Equal(2, Row("playerQuests", "pq_2").Get<int>("numWins"));
		PlayerPrefs.SetInt("RatingShown", 1); // rated before: no rating question
		World.Tap(game.rewardWindow.myCardButton.transform); // MY CARDS
		World.Load("DeckBuilder");
		Assert.Equal("DeckBuilder", HostLoop.LoadedLevels.Last());
	}

	[Fact]
	public void OutOfTimeMoreTimeCostsGoldElseTheGameIsLost()
	{
		HiddenGame game = ToHiddenObject();
		PlayerData player = World.Server.my_player;
		int silver = player.silver;
		// Up to 125 seconds at 60 frames each for the clock to run out.
		Assert.True(HostLoop.RunUntil(() => game.outOfTimeDialog.gameObject.activeSelf, 60 * 125));
		Answer(game.outOfTimeDialog, "btn2"); // yes: a minute more for gold
		World.Frames(60 * 30 - 2); // half of it, with the tap's two frames
		Assert.Equal("00:30", game.timeMesh.text);
		// The sample's 250 gold less the price of the minute.
		Assert.Equal(250 - Values.bonusTimeGoldCost, Row("player", "pHexHunter").Get<int>("gold"));
		Assert.True(HostLoop.RunUntil(() => game.outOfTimeDialog.gameObject.activeSelf, 60 * 35));
		Answer(game.outOfTimeDialog); // no
		World.Frames(600);
		Assert.Equal("DEFEAT", game.rewardWindow.resultText.text);
		// A defeat still pays 50 silver.
		Assert.Equal(silver + 50, player.silver);
		Assert.Equal(1, Row("playerQuests", "pq_2").Get<int>("numLoses"));
	}

	[Fact]
	public void WithoutTheGoldForMoreTimeAnUnpaidPurchaseGrantsNothing()
	{
		HiddenGame game = ToHiddenObject(World.SampleWith(d => d["classes"]["player"][0]["gold"] = 0));
		Assert.True(HostLoop.RunUntil(() => game.outOfTimeDialog.gameObject.activeSelf, 60 * 125));
		Answer(game.outOfTimeDialog, "btn2"); // yes
		// Without the gold, yes opens this dialog instead of adding time.
		Assert.True(game.youNeedDialog.gameObject.activeSelf);
		Answer(game.youNeedDialog, "btn2"); // yes: buy gold; the store answers unpaid
		World.Frames(60);
		Assert.Equal(0, World.Server.my_player.gold);
		// Nothing was bought, so the clock stays at zero.
		Assert.Equal("00:00", game.timeMesh.text);
		Assert.True(game.youNeedDialog.gameObject.activeSelf); // asked again
	}

	[Theory]
	[InlineData("EpisodeSelection", "HomeScreen")]
	[InlineData("Quests", "EpisodeSelection")]
	[InlineData("HiddenObject", "HomeScreen")] // started here: the back history holds the home screen
	[InlineData("Debug", "MainMenu")]
	[InlineData("TestScreen", "MainMenu")]
	[InlineData("MainMenu", "EpisodeSelection")]
	public void BackAndMenuButtonsLoadTheirScene(string scene, string to)
	{
		World.Start(scene);
		World.Load(scene);
		if (scene == "EpisodeSelection")
			World.Tap(World.Find<GenerateEpisodes>().backBtn);
		if (scene == "Quests")
			World.Tap(World.Find<Quests>().backBtn.transform);
		if (scene == "HiddenObject") {
			HiddenGame game = World.Find<HiddenGame>();
			// A Func, so the dialog is looked up only after the back tap has opened it.
			System.Func<GenericMsgScr> leave = () => GameObject.Find("2BtnGenericMessage(Clone)").GetComponent<GenericMsgScr>();
			World.Tap(game.backBtn);
			Answer(leave()); // "leave?" no: the game goes on
			Assert.True(game.backBtn.gameObject.activeSelf);
			World.Tap(game.backBtn);
			Answer(leave(), "btn2"); // yes
		}
		if (scene == "Debug")
			Click("Back Button");
		if (scene == "TestScreen")
			Click("QuiteScene");
		if (scene == "MainMenu")
			Click("EpisodeSelection Button");
		World.Frames(2);
		// Single: only the target scene was loaded.
		Assert.Equal(to, HostLoop.LoadedLevels.Single());
	}
}
