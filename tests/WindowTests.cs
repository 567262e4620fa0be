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
			root["functions"]["loadPVPUsers"] = new JsonArray();
			root["classes"]["friendsLists"] = new JsonArray();
		}));
		World.Load("PVPMenu");
		World.Frames(30);
		PVPMain_Canvas pvp = World.Find<PVPMain_Canvas>();
		Assert.StartsWith("WE COULD NOT FIND ANY OPPONENTS", pvp.messageText.text);
		Assert.True(pvp.messageText.gameObject.activeInHierarchy);
		pvp.Battle_Friends_OnPress();
		World.Frames(60);
		Assert.Equal("NO FRIENDS HAVE BEEN ADDED", pvp.messageText.text);
		Assert.True(pvp.messageText.gameObject.activeInHierarchy);
	}

	[Fact]
	public void TheTournamentMenuShowsThatNoneIsRunning()
	{
		World.Start("TourMenu", World.SampleWith(root => root["classes"]["tournaments"][0]["regStartDate"]["iso"] = "2026-12-30T00:00:00.000Z"));
		World.Load("TourMenu");
		World.Frames(30);
		TournamentScene tour = World.Find<TournamentScene>();
		Assert.Equal("There is currently no active Tournament. Please check back later.", tour.messageText.text);
		Assert.True(tour.messageText.gameObject.activeInHierarchy);
	}
}
