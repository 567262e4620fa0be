/*
 * Drives whole scenes through World and HostLoop and checks what the player sees: the chat
 * button's badge and the window it opens, the Escape key closing the chat or leaving a scene, the
 * Debug and Test screens' card actions, and the energy window's tweet timer. Each test starts and
 * loads a scene, runs frames so the game can answer, and only then asserts on scene components, on
 * World.Row server rows or on HostLoop's recorded loads and quit flag. Open and Debug are the
 * shared entry points, and Debug also waits until both of its lists hold buttons.
 */
using System.Linq;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The chat button and window, the device's back key, the Debug and Test screens, the gold tweet's cooldown.
public class ChatDebugTests
{
	/// <summary>
	/// Starts and then loads the named scene, in that order, and returns the scene's ChatButton.
	/// </summary>
	static ChatButton Open(string scene)
	{
		World.Start(scene);
		World.Load(scene);
		return World.Find<ChatButton>();
	}

	[Fact]
	public void AnotherPlayersMessageShowsTheBadgeAndTheChatButtonOpensTheGlobalChannel()
	{
		ChatButton button = Open("HomeScreen");
		Assert.False(button.chatNotification.activeInHierarchy);
		ChatClient eisbiber = new ChatClient(World.Server, ConnectionProtocol.Udp); // another device, online in the global channel
		eisbiber.Connect("", "1.0", new AuthenticationValues { UserId = "Eisbiber||c_rosalee" });
		eisbiber.PublishMessage(Values.globalChannel, "Who is up for a fight?");
		// The message needs a few frames to arrive. The badge must show before the button is
		// pressed and be gone after it.
		World.Frames(3);
		Assert.True(button.chatNotification.activeInHierarchy);
		button.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		ChatManager chat = World.Find<ChatManager>();
		Assert.False(button.chatNotification.activeInHierarchy);
		Assert.True(chat.globalChatPanel.activeInHierarchy);
		Assert.Contains(chat.globalChatPanel.GetComponentsInChildren<Text>(), t => t.text == "Who is up for a fight?");
		eisbiber.Disconnect();
	}

	[Fact]
	public void TheEpisodeSelectionsChatButtonOpensTheSeasonChannel()
	{
		ChatButton button = Open("EpisodeSelection");
		button.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		ChatManager chat = World.Find<ChatManager>();
		Assert.True(chat.season1ChatPanel.activeInHierarchy);
		Assert.False(chat.globalChatPanel.activeInHierarchy);
		// Opening the chat from the episode screen subscribes the player to the season channel.
		// The scene's back button stays disabled while the chat is open.
		Assert.Contains(Values.season1Channel, World.Server.my_player.chatSubscribedChannels);
		Assert.False(World.Find<GenerateEpisodes>().backBtn.enabled);
		chat.transform.Find("closeButton").GetComponent<Button>().onClick.Invoke(); // closing the chat gives the scene its back button again
		World.Frames(3);
		Assert.Null(World.Find<ChatManager>());
		Assert.True(World.Find<GenerateEpisodes>().backBtn.enabled);
	}

	[Fact]
	public void TheBackKeyClosesTheChatWindow()
	{
		ChatButton button = Open("HomeScreen");
		button.GetComponent<Button>().onClick.Invoke();
		World.Frames(60);
		// Escape is taken by the open chat. It closes the window and re-enables the chat button
		// without also asking the host to quit.
		HostLoop.PressKey(KeyCode.Escape);
		World.Frames(3);
		Assert.Null(World.Find<ChatManager>());
		Assert.True(button.GetComponent<Button>().interactable);
		Assert.False(HostLoop.QuitRequested);
	}

	[Theory]
	[InlineData("CardCollections", "HomeScreen")]
	[InlineData("EpisodeSelection", "HomeScreen")]
	[InlineData("EvolveScreen", "DeckBuilder")]
	[InlineData("EnhanceScreen", "DeckBuilder")]
	public void TheBackKeyLeavesTheScene(string scene, string to)
	{
		World.Start(scene);
		World.Load(scene);
		HostLoop.PressKey(KeyCode.Escape);
		World.Frames(3);
		// LoadedLevels holding exactly one entry shows that one Escape press loads a single scene.
		Assert.Equal(new[] { to }, HostLoop.LoadedLevels);
	}

	/// <summary>
	/// Lists the player names on the DebugPlayerButtons under a panel in hierarchy order, which the
	/// ordered player assertion below relies on.
	/// </summary>
	static string[] Buttons(GameObject panel) => panel.GetComponentsInChildren<DebugPlayerButton>().Select(b => b.PlayerData.name).ToArray();

	// The Debug scene, once it lists the players and the selected player's cards.
	static DebugPlayerLoader Debug()
	{
		Open("Debug");
		DebugPlayerLoader debug = World.Find<DebugPlayerLoader>();
		// RunUntil returns false after 120 frames, so a list that never fills fails here rather
		// than in a later assertion.
		Assert.True(HostLoop.RunUntil(() => Buttons(debug.playerPanel).Length > 0 && Buttons(debug.playersCardsPanel).Length > 0, 120));
		return debug;
	}

	[Fact]
	public void TheDebugSceneListsThePlayersAndTheirCards()
	{
		for (int start = 0; start < 6; start++) { // the players' and the cards' answers come in either order
			DebugPlayerLoader debug = Debug();
			// Each round must list the five players in this same order, whichever answer came
			// first.
			Assert.Equal(new[] { "HexHunter", "Blutbad", "Eisbiber", "Fuchsbau", "Hexenbiest" }, Buttons(debug.playerPanel));
			Assert.Contains("Nick Burkhardt", Buttons(debug.playersCardsPanel));
		}
	}

	[Theory]
	[InlineData("HexHunter", true)]
	[InlineData("Hexenbiest", false)] // not Hexenbiest's card: it stays
	public void TheDebugSceneRemovesTheSelectedPlayersCard(string player, bool removed)
	{
		DebugPlayerLoader debug = Debug();
		// The chosen player decides whose card the remove button deletes, so the player is picked
		// before the card. World.Row returns null once the row is deleted.
		debug.playerPanel.GetComponentsInChildren<DebugPlayerButton>().Single(b => b.PlayerData.name == player).GetComponent<Button>().onClick.Invoke();
		debug.playersCardsPanel.GetComponentsInChildren<DebugPlayerButton>().Single(b => b.PlayerData.id == "pc_monroe").GetComponent<Button>().onClick.Invoke();
		debug.removeButton.onClick.Invoke();
		World.Frames(10);
		Assert.Equal(removed, World.Row("playerCards", "pc_monroe") == null);
	}

	[Fact]
	public void APlayerWithoutCardsOrStarterCardsLosesTheDeviceId()
	{
		World.Start(data: World.SampleWith(r => {
			// A card count of zero together with a missing starterCards entry clears both the
			// device id and the Facebook id on the sample player's row.
			r["functions"]["loadUserData"]["card_count"] = 0;
			r["functions"]["loadUserData"].AsObject().Remove("starterCards");
		}));
		World.Frames(30);
		Assert.Null(World.Row("player", "pHexHunter").Get<string>("unityDeviceID"));
		Assert.Null(World.Row("player", "pHexHunter").Get<string>("facebookId"));
	}

	[Fact]
	public void TheTestScreensCardButtonsShowDeleteAndMakeAvatarTheChosenCard()
	{
		World.Start("TestScreen");
		World.Load("TestScreen");
		Test test = World.Find<Test>();
		PlayerData player = World.Server.my_player;
		string[] cards = player.myCards.Cards.Keys.ToArray();
		// One click of showNextPlayerCard moves from the first card to the second. That makes
		// index 1 of the key order the card whose sprite, avatar and deletion are checked.
		QuestTests.Click("showNextPlayerCard");
		World.Frames(30);
		Assert.NotNull(test.sr.sprite);
		Assert.Same(player.myCards.Cards[cards[1]].cardMeta.sprites[0], test.sr.sprite);
		QuestTests.Click("assignPlayerCurrentAvatarCard");
		World.Frames(10);
		Assert.Equal(cards[1], World.Row("player", "pHexHunter").Get<Parse.ParseObject>("avatarCardId").ObjectId);
		QuestTests.Click("deleteCard");
		World.Frames(10);
		Assert.Null(World.Row("playerCards", cards[1]));
	}

	/// <summary>
	/// Finds a row of the sample JSON by objectId. First throws when nothing matches, so a bad id
	/// fails the test during setup.
	/// </summary>
	static JsonNode Row(JsonNode root, string cls, string id) => root["classes"][cls].AsArray().First(r => (string)r["objectId"] == id);

	[Fact]
	public void AGoldTweetWaitsADay()
	{
		// The tweet is dated an hour before the sample's current server time, so just under 23 of
		// the day's hours remain. After the frames below the timer reads 22:5 followed by the
		// minutes and seconds.
		World.Start(data: World.SampleWith(r => Row(r, "player", "pHexHunter")["goldTweetedTime"] = new JsonObject { ["__type"] = "Date", ["iso"] = "2026-12-10T11:00:00.000Z" }));
		World.Load();
		TopBar_Canvas top = World.Find<TopBar_Canvas>();
		World.Server.my_player.energy_current = 5;
		top.ChangeEnergy();
		World.Frames(200);
		top.energyPlus.GetComponentInParent<Button>().onClick.Invoke();
		World.Frames(2);
		Assert.StartsWith("<color=red></color>22:5", top.specialStoreMessage.timerText.text);
		// While the cooldown runs, the tweet button is disabled and the timer panel is shown.
		Assert.False(top.specialStoreMessage.tweetButton.interactable);
		Assert.True(top.specialStoreMessage.timerPanel.activeInHierarchy);
	}
}
