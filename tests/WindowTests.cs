/*
 * Starts single scenes on edited sample data and checks the text and buttons of their messages and
 * message windows. The PvP and tournament menus show their empty-state messages. The
 * connection-error window's Restart reloads the home screen, a forced upgrade's UPDATE opens the
 * store link, and the evolve tutorial's OK moves it on. The Tap helper waits for a window to open
 * and checks that its button is shown before tapping it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The menus' messages and the message windows, as the scenes' placeholders and the prefab build them.
public class WindowTests
{
	[Fact]
	public void ThePvPMenuShowsItsMessagesWhenNoOneIsThere()
	{
		World.Start("PVPMenu", World.SampleWith(root => {
			// With no PvP users and no friends lists on the server, both tabs have nothing to
			// show.
			root["functions"]["loadPVPUsers"] = new JsonArray();
			root["classes"]["friendsLists"] = new JsonArray();
		}));
		World.Load("PVPMenu");
		World.Frames(30);
		PVPMain_Canvas pvp = World.Find<PVPMain_Canvas>();
		Assert.StartsWith("WE COULD NOT FIND ANY OPPONENTS", pvp.messageText.text);
		Assert.True(pvp.messageText.gameObject.activeInHierarchy);
		// The fourth menu button switches to the friends list.
		pvp.UIButtons[3].onClick.Invoke();
		// Runs up to 600 frames, stopping as soon as the friends message appears.
		HostLoop.RunUntil(() => pvp.messageText.text == "NO FRIENDS HAVE BEEN ADDED", 600);
		Assert.Equal("NO FRIENDS HAVE BEEN ADDED", pvp.messageText.text);
		Assert.True(pvp.messageText.gameObject.activeInHierarchy);
	}

	[Fact]
	public void TheTournamentMenuShowsThatNoneIsRunning()
	{
		// Registration opens after the reference day, so no tournament is active.
		World.Start("TourMenu", World.SampleWith(root => root["classes"]["tournaments"][0]["regStartDate"]["iso"] = "2026-12-30T00:00:00.000Z"));
		World.Load("TourMenu");
		World.Frames(30);
		TournamentScene tour = World.Find<TournamentScene>();
		Assert.Equal("There is currently no active Tournament. Please check back later.", tour.messageText.text);
		Assert.True(tour.messageText.gameObject.activeInHierarchy);
	}

	// A window's button, tapped once the window has opened.
	static void Tap(GenericMsgScr window)
	{
		World.Frames(60);
		Assert.True(window.closeMsgBtn.gameObject.activeInHierarchy);
		World.Tap(window.closeMsgBtn);
	}

	[Fact]
	public void RestartAfterTheConnectionErrorRestartsTheGame()
	{
		World.Start();
		Values.internetCheckURL = "http://127.0.0.1:1/";
		World.Frames(120);
		GenericMsgScr message = GameObject.Find(Values.internetErrorObjName).GetComponent<GenericMsgScr>();
		Assert.Equal("Restart", message.buttonTextMesh.text);
		Tap(message);
		// Restart loads the home screen, and it is the only level loaded.
		Assert.Equal(new[] { "HomeScreen" }, HostLoop.LoadedLevels);
	}

	[Fact]
	public void AForceUpgradeShowsItsWindowAndUpdateOpensTheStore()
	{
		// The Android forced-upgrade version in Config is set to 200, which makes the home screen
		// raise the upgrade window.
		World.Start(data: World.SampleWith(root => root["classes"]["Config"].AsArray().Single(c => (string)c["parameter"] == "forceUpgradeVersionAndroid")["value"] = "200"));
		World.Load();
		GenericMsgScr window = World.Find<HomeScreenManager>().genericMsgScr;
		Assert.True(window.gameObject.activeInHierarchy);
		Assert.Contains("\n", window.mgsTextMesh.text); // wrapped to the window's width
		Assert.Equal("UPDATE", window.buttonTextMesh.text);
		Tap(window);
		// The one URL opened is the store link.
		Assert.Equal(new[] { "https://play.example/grimm" }, HostLoop.OpenedURLs);
	}

	[Fact]
	public void TheEvolveTutorialsOkTakesItToItsNextStep()
	{
		World.Start("EvolveScreen", World.SampleWith(root => root["classes"]["player"][0]["evolveTutDone"] = false));
		World.Load("EvolveScreen");
		GenericMsgScr window = World.Find<EvolutionTutorial>().genericMessage;
		Assert.Equal("Welcome to card evolution!\nHere you can fuse two of the\nsame cards to create a\nstronger card", window.mgsTextMesh.text);
		Tap(window);
		Assert.Equal("Now select this card to start\nthe evolution.", window.mgsTextMesh.text);
		Assert.False(window.closeMsgBtn.gameObject.activeInHierarchy); // a step without a button
	}
}
