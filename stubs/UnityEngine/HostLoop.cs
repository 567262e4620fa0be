// Not a Unity API: Unity's player loop, which only the host and the tests call: frames, scene roots, level loads, key presses, taps,
// a finger's taps and drags on the UI as the event system sends them, the app's pause and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;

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
		static readonly Queue<Action> pointerSteps = new Queue<Action>(); // a finger on the UI: a step a frame
		static PointerEventData pointer; // the finger down on the UI, what it touched and where
		static GameObject touched, hovered;
		static Vector2 pressedAt;
		const int dragFrames = 4;
		static bool quitSent;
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

		// A finger's tap on a UI object: the event system sends OnPointerDown as it touches, at the next frame, and OnPointerUp
		// as it lifts, at the frame after, each to the first handler up the parents of what it touched (the finger enters it
		// as it touches and leaves it as it lifts).
		public static void Tap(GameObject ui)
		{
			lock (sync) {
				pointerSteps.Enqueue(() => Press(ui));
				pointerSteps.Enqueue(() => Lift(null));
			}
		}

		// A finger's drag of a UI object onto another: it touches the first, moves to the second over four frames (OnBeginDrag,
		// then OnDrag, to the dragged object's handlers; at the last, it passes from the first onto the second) and lifts there:
		// OnPointerUp, OnDrop to the drop handler there (with pointerDrag the dragged object), OnEndDrag.
		public static void Drag(GameObject ui, GameObject onto)
		{
			lock (sync) {
				pointerSteps.Enqueue(() => Press(ui));
				for (int i = 1; i <= dragFrames; i++) {
					int step = i;
					pointerSteps.Enqueue(() => Move(onto, step));
				}
				pointerSteps.Enqueue(() => Lift(onto));
			}
		}

		// The app sent to the background and brought back that many seconds later by the phone's clock, as a phone's OS does:
		// OnApplicationPause(true), then (false), to every active script.
		public static void Pause(double secondsAway = 0)
		{
			Settle();
			Broadcast("OnApplicationPause", true);
			Thread.Sleep(TimeSpan.FromSeconds(secondsAway));
			Broadcast("OnApplicationPause", false);
		}

		// A message to every active script, as Unity sends the app's.
		static void Broadcast(string message, params object[] args)
		{
			foreach (var m in Components(false).OfType<MonoBehaviour>().ToArray())
				if (Runs(m))
					m.Call(message, args);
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
					SendPointerEvents();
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
			// Application.Quit: the scripts hear it at the end of the frame, as the app quits
			if (QuitRequested && !quitSent) {
				quitSent = true;
				Broadcast("OnApplicationQuit");
			}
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

		// The event system's step of this frame, for a finger on the UI.
		static void SendPointerEvents()
		{
			Action step = null;
			lock (sync)
				if (pointerSteps.Count > 0)
					step = pointerSteps.Dequeue();
			step?.Invoke();
		}

		static void Press(GameObject ui)
		{
			touched = ui && ui.activeInHierarchy ? Touched(ui) : null;
			if (!touched)
				return;
			pressedAt = At(ui);
			pointer = new PointerEventData { position = pressedAt, pointerDrag = Handler<IDragHandler>(touched) };
			Hover(touched);
			Send<IPointerDownHandler>(Handler<IPointerDownHandler>(touched), h => h.OnPointerDown(pointer));
		}

		static void Move(GameObject onto, int step)
		{
			if (!touched)
				return;
			Vector2 to = At(onto);
			float f = (float)step / dragFrames;
			pointer.position = new Vector2(pressedAt.x + (to.x - pressedAt.x) * f, pressedAt.y + (to.y - pressedAt.y) * f);
			if (step == dragFrames)
				Hover(onto && onto.activeInHierarchy ? Touched(onto) : null);
			if (step == 1)
				Send<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
			Send<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
		}

		static void Lift(GameObject onto)
		{
			if (!touched)
				return;
			Send<IPointerUpHandler>(Handler<IPointerUpHandler>(touched), h => h.OnPointerUp(pointer));
			if (onto) {
				if (onto.activeInHierarchy && Touched(onto) is GameObject under)
					Send<IDropHandler>(Handler<IDropHandler>(under), h => h.OnDrop(pointer));
				Send<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
			}
			Hover(null);
			touched = null;
		}

		// The finger passes onto g: OnPointerExit to what it leaves and OnPointerEnter to what it enters, up their parents to
		// the first that both share, as Unity's event system sends them.
		static void Hover(GameObject g)
		{
			var left = Parents(hovered);
			var entered = Parents(g);
			foreach (var o in left.Except(entered))
				Send<IPointerExitHandler>(o, h => h.OnPointerExit(pointer));
			foreach (var o in entered.Except(left))
				Send<IPointerEnterHandler>(o, h => h.OnPointerEnter(pointer));
			hovered = g;
		}

		static List<GameObject> Parents(GameObject g)
		{
			var all = new List<GameObject>();
			for (var t = g ? g.transform : null; t; t = t.parent)
				all.Add(t.gameObject);
			return all;
		}

		// Where the camera shows a UI object.
		static Vector2 At(GameObject ui) => Camera.main.WorldToScreenPoint(ui.transform.position);

		// What a finger on g touches: g, or what lies behind it where a canvas group at or above it lets rays through.
		static GameObject Touched(GameObject g)
		{
			for (var t = g.transform; t; t = t.parent)
				if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.blocksRaycasts)
					return t.parent ? Touched(t.parent.gameObject) : null;
			return g;
		}

		// The first object from g up its parents with an enabled handler of that kind, as Unity's event system finds it.
		static GameObject Handler<T>(GameObject g)
		{
			for (var t = g ? g.transform : null; t; t = t.parent)
				if (Handlers<T>(t.gameObject).Any())
					return t.gameObject;
			return null;
		}

		static IEnumerable<T> Handlers<T>(GameObject g) => g.comps.ToArray().Where(c => c is T && (c is not Behaviour b || b.enabled)).Cast<T>();

		// Sends the event to each handler on g; an exception is printed, as Unity prints it, and the others still hear it.
		static void Send<T>(GameObject g, Action<T> call)
		{
			if (!g)
				return;
			foreach (var h in Handlers<T>(g).ToArray())
				try {
					call(h);
				}
				catch (Exception e) {
					Debug.LogError(e.ToString());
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
				pointerSteps.Clear();
				LoadedLevels.Clear();
				OpenedURLs.Clear();
			}
			Resources.Clear();
			Input.keysDown.Clear();
			Input.touching = new Touch[0];
			Input.mouse = Vector3.zero;
			mouseDown = null;
			touched = null;
			quitSent = false;
			Time.now = 0;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			pendingLevel = null;
			Application.loadedLevelName = "";
			QuitRequested = false;
		}
	}
}
