// Not a Unity API: Unity's player loop, which only the host and the tests call: frames, scene roots, level loads, key presses, taps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class HostLoop
	{
		// Guards the registries below: the game's task callbacks on pool threads use GameObject.Find and the like.
		internal static readonly object sync = new object();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static readonly Queue<Vector2> taps = new Queue<Vector2>();
		static GameObject mouseDown;
		static readonly List<Action> starts = new List<Action>();
		static int work;
		internal static string pendingLevel;

		public static Action<string> LevelLoader;
		public static string[] LevelNames = new string[0];
		public static readonly List<string> LoadedLevels = new List<string>(), OpenedURLs = new List<string>();
		public static bool QuitRequested;

		public static void BeginWork() => Interlocked.Increment(ref work);
		// Work that starts between frames, once the game has hung its callbacks on it; in flight until it calls EndWork.
		public static void BeginWork(Action start)
		{
			BeginWork();
			lock (sync)
				starts.Add(start);
		}
		public static void EndWork() => Interlocked.Decrement(ref work);
		public static void PressKey(KeyCode key)
		{
			lock (sync)
				pressed.Add(key);
		}

		// A scene file's persistent call: the control's event calls that method of target, and a copy of the control keeps it.
		public static void Join(Events.UnityEventBase control, Object target, string method) => control.persistent.Add((target, method, null));

		// A finger's tap at that screen point: its touch begins at the next frame, the mouse there, and ends at the frame after.
		public static void Tap(Vector2 screenPoint)
		{
			lock (sync)
				taps.Enqueue(screenPoint);
		}

		internal static void Register(GameObject g) { lock (sync) objects.Add(g); }
		internal static void Unregister(GameObject g) { lock (sync) objects.Remove(g); }
		internal static GameObject[] Objects() { lock (sync) return objects.ToArray(); }
		internal static void Add(Coroutine c) { lock (sync) routines.Add(c); }
		internal static Coroutine[] Routines() { lock (sync) return routines.ToArray(); }
		internal static void Doom(Object obj, float t) { lock (sync) doomed.Add((obj, Time.now + t)); }

		// The components of the scene's active objects, or of all its objects.
		internal static IEnumerable<Component> Components(bool inactiveToo) =>
			Objects().Where(g => inactiveToo ? g.InScene : g.activeInHierarchy).SelectMany(g => g.comps.ToArray());

		public static void RunFrame()
		{
			// Game time must not run ahead of work in flight (the Parse stand-in's tasks and their callbacks, downloads).
			Settle();
			lock (sync) {
				Input.keysDown.UnionWith(pressed);
				pressed.Clear();
				// a tap's touch begins, ends at the next frame, then lifts; the next tap begins after it
				if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
					Input.touching = new[] { new Touch { phase = TouchPhase.Ended, position = Input.touches[0].position } };
				else if (taps.Count > 0) {
					Input.mouse = taps.Dequeue();
					Input.touching = new[] { new Touch { phase = TouchPhase.Began, position = Input.mouse } };
				}
				else
					Input.touching = new Touch[0];
			}
			Time.frameCount++;
			Time.now += Time.deltaTime;
			var live = Components(false).OfType<MonoBehaviour>().ToArray();
			foreach (var m in live)
				if (Runs(m) && !m.started) {
					m.started = true;
					if (m.Call("Start") is IEnumerator routine)
						m.StartCoroutine(routine);
				}
			foreach (var message in new[] { "FixedUpdate", "Update" }) {
				if (message == "Update") {
					Rigidbody2D.Step(); // the 2D physics step, between FixedUpdate and Update as in Unity
					SendMouseEvents();
				}
				foreach (var m in live)
					if (Runs(m) && m.started)
						m.Call(message);
			}
			Resume(false);
			foreach (var m in live)
				if (Runs(m) && m.started)
					m.Call("LateUpdate");
			Resume(true);
			Object[] due;
			lock (sync) {
				due = doomed.Where(d => d.at <= Time.now).Select(d => d.obj).ToArray();
				doomed.RemoveAll(d => d.at <= Time.now);
			}
			foreach (var o in due)
				Object.DestroyImmediate(o);
			if (Interlocked.Exchange(ref pendingLevel, null) is string level)
				Load(level);
			Input.keysDown.Clear();
		}

		// Starts the work begun since the last frame, then waits until no work is in flight.
		static void Settle()
		{
			var clock = Stopwatch.StartNew();
			while (true) {
				Action[] begun;
				lock (sync) {
					begun = starts.ToArray();
					starts.Clear();
				}
				foreach (var start in begun)
					start();
				if ((Volatile.Read(ref work) == 0 && ThreadPool.PendingWorkItemCount == 0) || clock.ElapsedMilliseconds >= 10000)
					return;
				Thread.Sleep(1);
			}
		}

		// Unity's mouse messages for a touch: OnMouseDown, as it begins, to the nearest box under the mouse; OnMouseUp, as it ends, to that object.
		static void SendMouseEvents()
		{
			if (Input.touchCount == 0)
				return;
			if (Input.touches[0].phase == TouchPhase.Began) {
				mouseDown = Physics.Along(Camera.main.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity).Select(h => h.box.gameObject).FirstOrDefault();
				if (mouseDown)
					mouseDown.SendMessage("OnMouseDown");
			}
			else if (mouseDown) {
				if (mouseDown.activeInHierarchy)
					mouseDown.SendMessage("OnMouseUp");
				mouseDown = null;
			}
		}

		static bool Runs(MonoBehaviour m) => m && m.enabled && m.gameObject.activeInHierarchy;

		static void Resume(bool endOfFrame)
		{
			foreach (var c in Routines())
				if (c.Ready(endOfFrame))
					c.Step();
			lock (sync)
				routines.RemoveAll(c => c.done);
		}

		// Destroys the scene's objects but those kept by DontDestroyOnLoad, tells those OnLevelWasLoaded, then starts the new level.
		static void Load(string level)
		{
			foreach (var g in Objects())
				if (g && !g.transform.parent && !g.keep && g.InScene)
					g.Kill();
			Application.loadedLevelName = level;
			LoadedLevels.Add(level);
			foreach (var m in Components(false).OfType<MonoBehaviour>().ToArray())
				m.Call("OnLevelWasLoaded", Array.IndexOf(LevelNames, level));
			LevelLoader?.Invoke(level);
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
				RunFrame();
			return done();
		}

		// What a scene file would do: an object carrying these components, its empty references filled with placeholders, then activated.
		public static GameObject BuildSceneRoot(string name, params Type[] components) => BuildSceneRoot(name, null, components);

		// The same, with the references that the scene file sets (wire) filled in before the object wakes.
		public static GameObject BuildSceneRoot(string name, Action<GameObject> wire, params Type[] components)
		{
			var g = new GameObject(name);
			g.SetActive(false);
			foreach (var type in components)
				g.AddComponent(type);
			Resources.Fill(g);
			wire?.Invoke(g);
			g.SetActive(true);
			return g;
		}

		// Destroys every object (running only OnDisable and OnDestroy) and clears time, timers, the level, the keys and the taps.
		public static void Reset()
		{
			Settle(); // a new process has no work in flight from the last
			foreach (var g in Objects())
				if (g && !g.transform.parent)
					g.Kill();
			lock (sync) {
				objects.Clear();
				routines.Clear();
				doomed.Clear();
				pressed.Clear();
				taps.Clear();
				LoadedLevels.Clear();
				OpenedURLs.Clear();
			}
			Resources.Clear();
			Input.keysDown.Clear();
			Input.touching = new Touch[0];
			Input.mouse = Vector3.zero;
			mouseDown = null;
			Time.now = 0;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			pendingLevel = null;
			Application.loadedLevelName = "";
			QuitRequested = false;
		}
	}
}
