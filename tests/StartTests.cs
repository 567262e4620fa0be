/*
 * Starts the game in the test host on the sample server data and checks its start: the top bar
 * shows the sample player's values, the news feed fills, and loadUserData is called. A
 * connectivity check that cannot connect raises the connection-error window. A server without a
 * loadUserData answer has that call made three times before the game reports a server issue.
 */
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

// The start: the home screen loads the sample player from the server, as the host runs it.
public class StartTests
{
	[Fact]
	public void HomeScreenLoadsThePlayerFromTheServer()
	{
		World.Start();
		World.Load();
		TopBar_Canvas top = World.Find<TopBar_Canvas>();
		Assert.Equal("HexHunter", top.playerNameText.text);
		Assert.Equal("250", top.goldText.text);
		Assert.Equal("4200", top.silverText.text);
		Assert.Equal("lvl 6", top.levelText.text);
		Assert.Equal("20/20", top.energyText.text.Trim());
		Assert.Equal("10/10", top.bpText.text.Trim());
		Assert.True(World.Find<HomeScreenManager>().newsFeedScrollPanel.childCount > 0);
		Assert.Contains(StandInServer.Calls, c => c.Name == "loadUserData");
	}

	[Fact]
	public void OfflineTheGameShowsTheConnectionError()
	{
		World.Start();
		Values.internetCheckURL = "http://127.0.0.1:1/";
		World.Frames(120);
		Assert.False(World.Server.internetConnected);
		GenericMsgScr message = GameObject.Find(Values.internetErrorObjName).GetComponent<GenericMsgScr>();
		// the window's text is word-wrapped to its width
		Assert.Equal("Internet Connection Error.\nPlease check your connection\nand try again.", message.mgsTextMesh.text);
	}

	[Fact]
	public void APlayerTheServerFailsToLoadIsTriedThreeTimesThenTheGameSaysSo()
	{
		// Removing loadUserData from the sample's functions leaves the server without an answer to
		// it; 45 seconds of frames at 60 per second leave room for the retries.
		World.Start(data: World.SampleWith(r => r["functions"].AsObject().Remove("loadUserData")));
		World.Frames(60 * 45);
		Assert.Equal(3, StandInServer.Calls.Count(c => c.Name == "loadUserData"));
		Assert.StartsWith("Server connection issue.", GameObject.Find(Values.internetErrorObjName).GetComponent<GenericMsgScr>().mgsTextMesh.text);
	}
}
