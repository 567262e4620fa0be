// The start: does Unity's part for the game and no more. It builds a scene's root object (the
// scenes themselves are not written), runs the frames, and answers the game's connectivity check.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : "HomeScreen";
		if (!Scenes.Roots.ContainsKey(scene)) {
			Console.Error.WriteLine("Unknown scene " + scene + "; scenes: " + string.Join(", ", Scenes.Roots.Keys));
			return 2;
		}
		using (HttpListener online = AnswerConnectivityCheck()) {
			// A device that played before keeps its player id; the sample server's player is the default.
			if (!PlayerPrefs.HasKey("playerID"))
				PlayerPrefs.SetString("playerID", Environment.GetEnvironmentVariable("GRIMM_PLAYER_ID") ?? "pHexHunter");
			StartGame(scene);
			if (!HostLoop.RunUntil(() => Loaded(scene), 60 * 120)) {
				Console.Error.WriteLine("FAILED: " + scene + " did not finish loading within 120 s of game time");
				return 1;
			}
			HostLoop.RunUntil(() => false, 60);
			Report(scene);
		}
		return 0;
	}

	// Unity's part at startup: the level names, the scene loader, then the first scene.
	public static void StartGame(string scene)
	{
		HostLoop.LevelNames = Values.scenes;
		HostLoop.LevelLoader = StartScene;
		Application.loadedLevelName = scene;
		// the first scene's sound and music objects, which the game keeps across scenes and finds by name (blank clips)
		HostLoop.BuildSceneRoot("soundObj", typeof(AudioSource), typeof(GameSound));
		HostLoop.BuildSceneRoot("musicObj", go => go.GetComponent<GameMusic>().audioClips = Enum.GetNames(typeof(Values.musicNames))
			.Select(clip => Resources.Load<AudioClip>("Music/" + clip)).ToArray(), typeof(AudioSource), typeof(GameMusic));
		StartScene(scene);
	}

	// Builds the scene's root object with its helpers; Scenes.Wire sets what the scene file holds.
	public static void StartScene(string scene)
	{
		Type root;
		if (!Scenes.Roots.TryGetValue(scene, out root)) {
			Debug.Log("Host: scene " + scene + " has no root class here; nothing starts");
			return;
		}
		Debug.Log("Host: starting scene " + scene);
		Type[] helpers;
		Scenes.Helpers.TryGetValue(scene, out helpers);
		HostLoop.BuildSceneRoot(scene, go => Scenes.Wire(scene, go), new[] { root }.Concat(helpers ?? Type.EmptyTypes).ToArray());
	}

	public static bool Loaded(string scene)
	{
		ServerData server = UnityEngine.Object.FindObjectOfType(typeof(ServerData)) as ServerData;
		if (server == null || !(server.allStartupDataLoaded || !server.internetConnected))
			return false;
		HomeScreenManager home = UnityEngine.Object.FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
		return scene != "HomeScreen" || (home != null && HomeScreenManager.loaded && home.newsFeedScrollPanel.childCount > 0);
	}

	static void Report(string scene)
	{
		Console.WriteLine("Host: scene " + Application.loadedLevelName + " loaded (started as " + scene + ")");
		TopBar_Canvas top = UnityEngine.Object.FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		if (top != null)
			Console.WriteLine("Host: top bar: player " + top.playerNameText.text + ", " + top.levelText.text + ", gold " + top.goldText.text
				+ ", silver " + top.silverText.text + ", energy " + top.energyText.text + ", blood points " + top.bpText.text);
		HomeScreenManager home = UnityEngine.Object.FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
		if (home != null)
			Console.WriteLine("Host: news feed: " + home.newsFeedScrollPanel.childCount + " items");
	}

	// The game checks that it is online by opening Values.internetCheckURL: point it at a loopback address that answers.
	public static HttpListener AnswerConnectivityCheck()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		listener.BeginGetContext(Answer, listener);
		Values.internetCheckURL = "http://127.0.0.1:" + port + "/";
		return listener;
	}

	static void Answer(IAsyncResult ar)
	{
		HttpListener listener = (HttpListener)ar.AsyncState;
		try {
			HttpListenerContext context = listener.EndGetContext(ar);
			listener.BeginGetContext(Answer, listener);
			context.Response.StatusCode = 200;
			context.Response.Close(new byte[] { (byte)'o', (byte)'k' }, false);
		} catch (ObjectDisposedException) {
		} catch (HttpListenerException) {
		}
	}
}
