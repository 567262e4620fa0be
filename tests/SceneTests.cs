using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What the engine and the server do for every scene: scrollbars at rest, 2D collisions, sounds that end, cloud answers by their subject.
public class SceneTests
{
	static int Calls(string name) => StandInServer.Calls.Count(c => c.Name == name);

	/// <summary>
	/// Starts a returning device at the scene and waits until it has loaded. Returns the first live
	/// object of that type, or null if there is none.
	/// </summary>
	static T Open<T>(string scene, string data = null) where T : Object
	{
		World.Start(scene, data);
		World.Load(scene);
		return World.Find<T>();
	}

	[Fact]
	public void ThePvPMenuLoadsItsOpponentsOnceWhileTheListRests()
	{
		Open<PVPMain_Canvas>("PVPMenu");
		// Five seconds at sixty frames while the list rests. A second request for opponents would
		// raise the count above one.
		World.Frames(60 * 5);
		Assert.Equal(1, Calls("loadPVPUsers"));
	}

	// The feed held at its top: only a pull (the handle shrinking as the list stretches) reloads it.
	[Theory]
	[InlineData(0f, false)]
	[InlineData(0.3f, true)]
	public void TheNewsFeedReloadsOnlyWhenPulledDown(float pull, bool reloaded)
	{
		HomeScreenManager home = Open<HomeScreenManager>("HomeScreen");
		NewsFeedManager first = home.newsFeedScrollPanel.GetComponentInChildren<NewsFeedManager>();
		home.dailyNewsScroll.value = 1;
		home.dailyNewsScroll.size -= pull;
		World.Frames(120);
		// A reload destroys the first feed object, and Unity's overloaded == then reports it as
		// null. With no pull, it must survive.
		Assert.Equal(reloaded, first == null);
		Assert.NotEmpty(home.newsFeedScrollPanel.GetComponentsInChildren<NewsFeedManager>());
	}

	[Fact]
	public void TheTitleMusicGivesWayToTheLoopingMainMusicWhenItEnds()
	{
		Values.playMainTitleOnce = false; // a new process: the home screen starts with the title music
		World.Start();
		World.Frames(10);
		Assert.Equal(Values.musicNames.mainTitle, GameMusic.currentClip);
		// The title clip must end within these ten seconds for the switch to the looping music to
		// show.
		World.Frames(60 * 10);
		Assert.Equal(Values.musicNames.newMusic, GameMusic.currentClip);
		AudioSource music = GameObject.Find("musicObj").GetComponent<AudioSource>();
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal("newMusic", music.clip.name);
	}

	// The cloud answers by their subject: each opponent's own deck, stronger opponents, each chat channel's history, each player's data.
	[Fact]
	public void ABattleAgainstAnOpponentStoresThatOpponentsDeck()
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		// The opponent's card is picked by the first word of its level text. Single fails if that
		// name is on no card or on several.
		pvp.defaultPlayerPanel.GetComponentsInChildren<PVP_cardUI>().Single(c => c.levelText.text.StartsWith("Eisbiber")).GetComponent<Button>().onClick.Invoke();
		World.Find<Rematch_panel>().yesButton.onClick.Invoke();
		World.Frames(60);
		ParseObject battle = StandInServer.Rows("PVPHistory").Single();
		Assert.Equal("pEisbiber", battle.Get<ParseObject>("enemyId").ObjectId);
		// The arrays are compared in order, so the deck must be stored in the order the server
		// lists it.
		Assert.Equal(new[] { "pc_eis_rosalee", "pc_eis_frosthex" }, battle.Get<IList<string>>("enemyDeckIds"));
		Assert.Equal(new[] { "c_rosalee", "a_freeze" }, battle.Get<IList<string>>("enemyDeckMetaIds"));
	}

	[Fact]
	public void ShowStrongerListsTheStrongerOpponents()
	{
		PVPMain_Canvas pvp = Open<PVPMain_Canvas>("PVPMenu");
		pvp.showOpponentText.GetComponentInParent<Button>().onClick.Invoke();
		World.Frames(30);
		Assert.Equal(new[] { "Hexenbiest\nLevel 9" }, pvp.strongerPlayerPanel.GetComponentsInChildren<PVP_cardUI>().Select(c => c.levelText.text));
		// Passing true includes inactive children, so both opponents stay in the default panel
		// after the stronger list opens.
		Assert.Equal(2, pvp.defaultPlayerPanel.GetComponentsInChildren<PVP_cardUI>(true).Length);
	}

	static string[] Lines(GameObject panel) =>
		panel.transform.Cast<Transform>().Select(l => l.Find("Username").GetComponent<Text>().text + ": " + l.Find("Message").GetComponent<Text>().text).ToArray();

	// The season's chat button opens its channel (ChatButton: Init(1) in the first season); its history is that channel's, oldest first.
	[Fact]
	public void ASeasonChannelShowsItsOwnHistory()
	{
		Open<HomeScreenManager>("HomeScreen").chatButton.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		ChatManager chat = World.Find<ChatManager>();
		chat.Init(1);
		World.Frames(30);
		Assert.Equal(new[] { "Fuchsbau: Where is the key to the spice shop?", "Hexenbiest: Behind the counter, of course." }, Lines(chat.season1ChatPanel));
		// The global channel keeps its own two lines, so the season's history did not land in it.
		Assert.Equal(2, Lines(chat.globalChatPanel).Length);
	}

	[Fact]
	public void TheDebugSceneLoadsTheChosenPlayersCards()
	{
		DebugPlayerLoader debug = Open<DebugPlayerLoader>("Debug");
		System.Func<DebugPlayerButton> eisbiber = () => debug.playerPanel.GetComponentsInChildren<DebugPlayerButton>().SingleOrDefault(b => b.PlayerData.id == "pEisbiber");
		for (int i = 0; i < 5 && !eisbiber(); i++) { // the list can come up empty until Refresh
			debug.refreshButton.onClick.Invoke();
			World.Frames(30);
		}
		// If five refreshes never show the player, eisbiber() is null here and the tap throws.
		eisbiber().GetComponent<Button>().onClick.Invoke();
		debug.loadPlayerButton.onClick.Invoke();
		World.Frames(60);
		Assert.Equal("Eisbiber", World.Server.my_player.username);
		Assert.Equal(new[] { "Rosalee Calvert\npc_eis_rosalee" }, debug.playersCardsPanel.GetComponentsInChildren<DebugPlayerButton>().Select(b => b.GetComponentInChildren<Text>().text));
	}

	// The two cards of the evolve animation meet, the merged card shows and the animation ends: the layover closes on the evolving card.
	[Fact]
	public void AfterAnEvolutionTheAnimationEndsOnTheEvolvingCard()
	{
		World.Start("EvolveScreen");
		// Start deletes all prefs and the scene reads the card id while loading. So it is set
		// after Start and before Load.
		PlayerPrefs.SetString("CardDataID", "pc_monroe");
		World.Load("EvolveScreen");
		EvolutionManager evolution = World.Find<EvolutionManager>();
		World.TapUI(evolution.evolveCardPanel.GetComponentInChildren<EvolveCardInfo>());
		evolution.evolveButton.onClick.Invoke();
		World.Find<ConfirmationManager>().actionButton.onClick.Invoke();
		World.Frames(60 * 2);
		Assert.True(evolution.layoverScreen.gameObject.activeInHierarchy);
		EvolveAnimationController animation = World.Find<EvolveAnimationController>();
		Assert.True(animation.newCard.activeInHierarchy);
		World.Frames(60 * 5);
		Assert.Null(World.Find<EvolveAnimationController>());
		Assert.False(evolution.layoverScreen.gameObject.activeInHierarchy);
		Assert.True(evolution.evolvingCardInfo.gameObject.activeInHierarchy);
		Assert.Equal(2, evolution.evolvingCardInfo.cardData.stage);
	}
}
