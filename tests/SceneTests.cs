using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

// What the engine and the server do for every scene: scrollbars at rest, 2D collisions, sounds that end, cloud answers by their subject.
public class SceneTests
{
	static int Calls(string name) => StandInServer.Calls.Count(c => c.Name == name);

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
		World.Frames(60 * 10);
		Assert.Equal(Values.musicNames.newMusic, GameMusic.currentClip);
		AudioSource music = GameObject.Find("musicObj").GetComponent<AudioSource>();
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal("newMusic", music.clip.name);
	}
}
