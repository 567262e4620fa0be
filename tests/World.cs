using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, on a fresh engine and the server data given (the sample when none is given).
public static class World
{
	/// <summary>
	/// Made once per test run and kept. Every Reset points internetCheckURL back at it.
	/// </summary>
	static System.Net.HttpListener online;
	static string onlineURL;

	// The sample world with an edit (e.g. another cloud answer), written to a temporary file for the Parse stand-in.
	public static string SampleWith(System.Action<JsonNode> edit)
	{
		JsonNode root = JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Parse", "server-data.json")));
		edit(root);
		// A fresh directory for each call, so edits from different tests never share a file.
		string dir = Directory.CreateTempSubdirectory("grimm-test").FullName;
		Directory.CreateSymbolicLink(Path.Combine(dir, "files"), Path.Combine(System.AppContext.BaseDirectory, "Parse", "files"));
		string path = Path.Combine(dir, "server-data.json");
		File.WriteAllText(path, root.ToJsonString());
		return path;
	}

	// A device that played before as the sample player, online, at the scene given.
	public static void Start(string scene = "HomeScreen", string data = null, bool returning = true)
	{
		Reset(data);
		// With the saved player id, the game loads the sample player instead of starting a new
		// one.
		if (returning)
			PlayerPrefs.SetString("playerID", "pHexHunter");
		Program.StartGame(scene);
	}

	public static void Reset(string data = null)
	{
		HostLoop.Reset();
		// All prefs go here, so a test that needs a pref sets it after Start.
		PlayerPrefs.DeleteAll();
		StandInServer.Load(data);
		// Cleared after the data loads, so call counts start at zero for each test.
		StandInServer.Calls.Clear();
		// a new process: what ServerData.restartGame resets, and the home screen's first-run flags
		foreach (string flag in new[] { "runOnce", "loadOnce", "loadAnotherOnce", "justRestart" })
			typeof(ServerData).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Util.backButtonLastScene = Util.backButtonCurrentScene = Values.scenes[Values.scn_homeScreen];
		Util.ResetPhysicalBackButton(); // the back key has no window to close
		HomeScreenManager.loaded = false;
		HomeScreenManager.showOnce = true;
		HomeScreenManager.isScrolling = false; // a drag on the news leaves it set
		DeckBuilder.canOpenCard = true; // a drag leaves it false until the next tap
		DeckBuilder.goToAbilitiesTab = DeckBuilder.goToArtifactsTab = OpenCardDetail.justSetAvatar = false; // the refill tutorial's way back
		Util.resetTouch(); // no finger down
		Util.btn1Pressed = false;
		// the Twitter listener keeps the first of its kind: the new home screen's is that first one
		typeof(TwitterSNSListener).GetField("_instanceFound", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// a new process has no billing listeners: each uniBillData.InitUnibill adds its own
		foreach (FieldInfo f in typeof(Unibiller).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			if (typeof(System.Delegate).IsAssignableFrom(f.FieldType))
				f.SetValue(null, null);
		if (online == null) {
			online = Program.AnswerConnectivityCheck();
			onlineURL = Values.internetCheckURL;
		}
		// Restores the address that a test pointed elsewhere.
		Values.internetCheckURL = onlineURL;
	}

	// Runs frames until the scene has loaded its startup data (and the home screen its feed); fails the test otherwise.
	public static void Load(string scene = "HomeScreen")
	{
		// 7200 frames, two minutes at sixty a second. A failure names the scene.
		Assert.True(HostLoop.RunUntil(() => Program.Loaded(scene), 60 * 120), scene + " did not load");
		// Thirty more frames, so the scene's first frames after loading have run.
		HostLoop.RunUntil(() => false, 30);
	}

	/// <summary>
	/// The condition is never met, so all n frames run.
	/// </summary>
	public static void Frames(int n) => HostLoop.RunUntil(() => false, n);

	// A finger's tap on the object, where the camera shows it, and the frames until the finger is lifted.
	public static void Tap(Component target)
	{
		// The object's world position is turned into the screen point the finger touches.
		HostLoop.Tap(Camera.main.WorldToScreenPoint(target.transform.position));
		Frames(2);
	}

	// A finger's tap on a UI object, as the event system sends it, and the frames until the finger is lifted.
	public static void TapUI(Component target)
	{
		HostLoop.Tap(target.gameObject);
		Frames(2);
	}

	// A finger's drag of a UI object onto another, and the frames until the finger is lifted.
	public static void Drag(Component target, Component onto)
	{
		HostLoop.Drag(target.gameObject, onto.gameObject);
		Frames(6);
	}

	// Once the level-up spread's cards are done, a finger's tap on its backdrop; the spread that it was.
	public static CardSpread TapTheSpreadsBackdrop()
	{
		CardSpread spread = Find<CardSpread>();
		// The tap counts only once the spread allows itself to be destroyed. Fails after 600
		// frames.
		Assert.True(HostLoop.RunUntil(() => spread.canDestroy, 600));
		Tap(spread.transform.Find("backdrop"));
		Frames(1);
		return spread;
	}

	// What the game prints as errors while it does that.
	public static string Errors(System.Action play)
	{
		System.IO.TextWriter log = System.Console.Error;
		System.IO.StringWriter errors = new System.IO.StringWriter();
		System.Console.SetError(errors);
		try {
			play();
		} finally {
			// Standard error is restored even if play throws, so later tests print as usual.
			System.Console.SetError(log);
		}
		return errors.ToString();
	}

	/// <summary>
	/// The first live object of that type, or null.
	/// </summary>
	public static T Find<T>() where T : Object => Object.FindObjectOfType(typeof(T)) as T;

	public static ServerData Server => Find<ServerData>();

	// The stored row of that class and id, as the game last saved it (null once deleted).
	public static ParseObject Row(string className, string id) => StandInServer.Rows(className).SingleOrDefault(r => r.ObjectId == id);
}
