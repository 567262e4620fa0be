// Stand-in for Unity's Object: names, Unity's null rules, Instantiate, Destroy and the scene-wide finds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		internal bool destroyed;

		public virtual string name { get => _name; set => _name = value; }

		static bool Alive(Object o) => o is not null && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static Object Instantiate(Object original) => Clone(original, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, t => { t.position = position; t.rotation = rotation; });
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);

		// Copies the whole hierarchy of a GameObject (or of a component's GameObject), inactive until its fields are set,
		// with references into the copied hierarchy pointing at the copies; other objects are copied memberwise.
		static Object Clone(Object original, Action<Transform> place)
		{
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null) {
				var o = (Object)original.MemberwiseClone();
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>();
			var root = Copy(src, null, map);
			root.name += "(Clone)";
			foreach (var (a, b) in map)
				if (a is Component)
					CopyFields(a, b, map);
			(place ?? (t => t.position = src.transform.position))(root.transform);
			root.SetActive(src.activeSelf);
			return map[original];
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name) { active = parent is not null && src.activeSelf, tag = src.tag, layer = src.layer };
			g.transform.SetParent(parent, false);
			map[src] = g;
			map[src.transform] = g.transform;
			foreach (var c in src.comps)
				if (c is not Transform)
					map[c] = g.AddComponent(c.GetType());
			foreach (Transform t in src.transform)
				Copy(t.gameObject, g.transform, map);
			return g;
		}

		// Serialized fields (and every field of the engine's own components) are copied; arrays and lists are copied too;
		// other references that the new component's own initializers set (UnityEvents, dictionaries) keep their new value.
		static void CopyFields(object a, object b, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(a.GetType(), true)) {
				var v = f.GetValue(a);
				if (v is Object o)
					v = map.TryGetValue(o, out var m) ? m : o;
				else if (v is Array || v is IList && v.GetType().IsGenericType) {
					var list = v is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(v.GetType(), v);
					for (int i = 0; i < list.Count; i++)
						if (list[i] is Object e && map.TryGetValue(e, out var n))
							list[i] = n;
					v = list;
				}
				else if (v is UnityEventBase e) {
					((UnityEventBase)f.GetValue(b)).persistent.AddRange(e.persistent.Select(p => (p.target && map.TryGetValue(p.target, out var t) ? t : p.target, p.method, p.arg)));
					continue;
				}
				else if (v is not string && !f.FieldType.IsValueType && f.GetValue(b) != null)
					continue;
				f.SetValue(b, v);
			}
		}

		// The fields Unity serializes on a component type: public or [SerializeField], not [NonSerialized] or readonly;
		// with engineOwn, also every field the engine's own types declare.
		internal static IEnumerable<FieldInfo> Fields(Type type, bool engineOwn)
		{
			for (var t = type; t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if ((f.Attributes & (FieldAttributes.NotSerialized | FieldAttributes.InitOnly)) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || engineOwn && t.Assembly == typeof(Object).Assembly))
						yield return f;
		}

		public static void Destroy(Object obj, float t = 0f) => HostLoop.Doom(obj, t);
		public static void DestroyObject(Object obj, float t = 0f) => Destroy(obj, t);
		public static void DestroyImmediate(Object obj)
		{
			if (obj)
				obj.Kill();
		}
		internal virtual void Kill() => destroyed = true;

		public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).keep = true;

		public static Object FindObjectOfType(Type type) => HostLoop.Components(false).FirstOrDefault(type.IsInstanceOfType);
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = HostLoop.Components(false).Where(type.IsInstanceOfType).ToArray();
			var typed = Array.CreateInstance(type, found.Length);
			Array.Copy(found, typed, found.Length);
			return (Object[])typed;
		}
	}
}
