// Stand-in for Unity's Resources: prefabs built from the manifest Assets/Resources/prefabs.txt, blank art for other paths,
// and the placeholders that fill a built object's empty serialized references.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, List<(string child, string[] types, string call)>> manifest;
		static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();
		static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<GameObject, object> placeholders = new System.Runtime.CompilerServices.ConditionalWeakTable<GameObject, object>();

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			lock (loaded) {
				var type = Manifest().ContainsKey(path) && systemTypeInstance.IsAssignableFrom(typeof(GameObject)) ? typeof(GameObject)
					: systemTypeInstance == typeof(Object) ? typeof(Texture2D) : systemTypeInstance;
				var key = (type, path.ToLowerInvariant());
				if (loaded.TryGetValue(key, out var o) && o)
					return o;
				if (type == typeof(GameObject))
					o = Manifest().ContainsKey(path) ? Prefab(path) : null;
				else {
					o = (Object)Activator.CreateInstance(type);
					o.name = path.Substring(path.LastIndexOf('/') + 1);
				}
				return loaded[key] = o;
			}
		}

		public static void UnloadUnusedAssets() { }

		public static T[] FindObjectsOfTypeAll<T>() where T : Object => HostLoop.Components(true).OfType<T>().ToArray();

		internal static void Clear()
		{
			lock (loaded)
				loaded.Clear();
		}

		// "path: Type, Type" puts components on the prefab's root, "path > child/name: Type" on a named child ("child/name @ x, y"
		// places it there in its parent, "@ x, y, z * width, height" there and scaled to that size); # starts a comment;
		// "-> Type.Method" or "-> Type.Method(argument)" at the end joins the control's event to a method of a component on the
		// prefab.
		static Dictionary<string, List<(string child, string[] types, string call)>> Manifest()
		{
			if (manifest != null)
				return manifest;
			var m = new Dictionary<string, List<(string, string[], string)>>(StringComparer.OrdinalIgnoreCase);
			var file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "prefabs.txt");
			foreach (var raw in File.Exists(file) ? File.ReadAllLines(file) : new string[0]) {
				var line = raw.Split('#')[0].Trim();
				if (line == "")
					continue;
				var call = line.Split("->", 2);
				var parts = call[0].Split(':', 2);
				var head = parts[0].Split('>', 2);
				var path = head[0].Trim();
				if (!m.TryGetValue(path, out var list))
					m[path] = list = new List<(string, string[], string)>();
				list.Add((head.Length > 1 ? head[1].Trim() : "", parts.Length > 1 ? parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new string[0],
					call.Length > 1 ? call[1].Trim() : null));
			}
			return manifest = m;
		}

		// A prefab is an asset: outside the scene, so no finds see it and no life-cycle message reaches it.
		static GameObject Prefab(string path)
		{
			var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { asset = true };
			var calls = new List<(Transform, string)>();
			foreach (var (child, names, call) in manifest[path]) {
				var t = root.transform;
				var at = child.Split('@'); // "child/name @ x, y": the child, then its place
				if (child != "")
					foreach (var part in at[0].Trim().Split('/'))
						t = t.Find(part) ?? NewChild(t, part).transform;
				if (at.Length > 1) {
					var place = at[1].Split('*').Select(p => p.Split(',').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
					t.localPosition = new Vector3(place[0][0], place[0][1], place[0].Length > 2 ? place[0][2] : 0);
					if (place.Length > 1)
						t.localScale = new Vector3(place[1][0], place[1][1], 1);
				}
				foreach (var name in names)
					t.gameObject.AddComponent(name);
				if (call != null)
					calls.Add((t, call));
			}
			loaded[(typeof(GameObject), path.ToLowerInvariant())] = root; // a placeholder within copies it as it is so far
			Fill(root);
			foreach (var (t, call) in calls)
				Join(t, call);
			return root;
		}

		// "Type.Method(argument)": the control's event (a Button's onClick, else a Toggle's or Slider's onValueChanged) calls that
		// method on the nearest component of that type: on the control's object or above it, else anywhere in the prefab.
		static void Join(Transform t, string call)
		{
			var g = t.gameObject;
			var open = call.IndexOf('(');
			var target = (open < 0 ? call : call.Substring(0, open)).Split('.');
			var arg = open < 0 ? null : call.Substring(open + 1, call.LastIndexOf(')') - open - 1).Trim();
			var type = FindType(target[0]);
			Component c = null;
			for (var p = t; p && !c; p = p.parent)
				c = p.GetComponent(type);
			while (t.parent)
				t = t.parent;
			c = c ?? t.gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
			var control = g.comps.Select(x => x.GetType().GetProperty(x is UI.Button ? "onClick" : "onValueChanged")?.GetValue(x)).OfType<Events.UnityEventBase>().First();
			control.persistent.Add((c, target[1], arg));
		}

		// Type names resolve in the global namespace first, then in UnityEngine, UnityEngine.UI, UnityEngine.EventSystems and Parse.
		internal static Type FindType(string name)
		{
			if (types.TryGetValue(name, out var found))
				return found;
			foreach (var ns in new[] { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.EventSystems.", "Parse." })
				foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
					if (a.GetType(ns + name) is Type t)
						return types[name] = t;
			return null;
		}

		// What a scene or prefab file would hold: each empty serialized reference of every component under g gets a placeholder.
		internal static void Fill(GameObject g)
		{
			foreach (var c in g.GetComponentsInChildren<Component>(true))
				Fill(c, 0, new[] { c.GetType() });
		}

		// A GameObject field gets a child named after the field; a component field, such a child carrying the component, itself
		// filled in turn (to a depth of 3, never for a type already on the path); an asset field, a blank asset. Arrays and lists stay empty.
		static void Fill(Component c, int depth, IEnumerable<Type> path)
		{
			foreach (var f in Object.Fields(c.GetType(), false)) {
				var type = f.FieldType;
				if (f.IsDefined(typeof(HideInInspector), false) || f.GetValue(c) != null)
					continue;
				if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
					var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					if (typeof(Object).IsAssignableFrom(element))
						f.SetValue(c, type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type));
				}
				else if (type == typeof(GameObject))
					f.SetValue(c, Child(c, f.Name));
				else if (typeof(Component).IsAssignableFrom(type)) {
					// a reference to a component of an ancestor, as the prefab's own would be
					Component up = null;
					for (var t = c.transform.parent; depth == 0 && t && !up; t = t.parent)
						up = t.GetComponent(type);
					if (up) {
						f.SetValue(c, up);
						continue;
					}
					if (depth == 3 || type.IsAbstract || path.Contains(type))
						continue;
					var g = Child(c, f.Name, type);
					// the game's own windows and helpers wait inactive until its code opens them
					if (type.IsSubclassOf(typeof(MonoBehaviour)) && type.Assembly != typeof(Object).Assembly && g.comps.Count == 1)
						g.SetActive(false);
					var p = g.GetComponent(type) ?? g.AddComponent(type);
					f.SetValue(c, p);
					Fill(p, depth + 1, path.Append(type));
				}
				else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) {
					var asset = (Object)Activator.CreateInstance(type);
					asset.name = f.Name;
					f.SetValue(c, asset);
				}
			}
		}

		// A child of c's object of that name, or a manifest child under it (not what lies in another field's placeholder), or a new
		// child: for one of the game's scripts, an inactive copy of the manifest's prefab whose root carries it, as a scene file holds one.
		static GameObject Child(Component c, string name, Type type = null)
		{
			var g = Own(c.transform).FirstOrDefault(o => o.name == name);
			if (g)
				return g;
			var prefab = type == null || type.Assembly == typeof(Object).Assembly ? null : Manifest().FirstOrDefault(m => m.Value.Any(e => e.child == "" && e.types.Contains(type.Name))).Key;
			if (prefab != null) {
				var asset = Load<GameObject>(prefab);
				asset.active = false;
				g = Object.Instantiate(asset);
				asset.active = true;
				g.name = name;
				g.transform.SetParent(c.transform, false);
			}
			placeholders.Add(g = g ?? NewChild(c.transform, name), null);
			return g;
		}

		// The children of t and, below them, the manifest's (what lies in a placeholder is that placeholder's own).
		static IEnumerable<GameObject> Own(Transform t) =>
			t.children.SelectMany(x => placeholders.TryGetValue(x.gameObject, out _) ? new[] { x.gameObject } : Own(x).Prepend(x.gameObject));

		static GameObject NewChild(Transform parent, string name)
		{
			var g = new GameObject(name);
			g.transform.SetParent(parent, false);
			return g;
		}
	}
}
