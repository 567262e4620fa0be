// Not a Parse API: the stand-in's in-memory server (rows per class, cloud answers) loaded from the data file, and its entry for tests.
// The data file: {"classes": {"player": [{row}, ...], ...}, "functions": {"name": answer, ...}}, pointers, dates and files as
// Parse's REST JSON writes them; its dates are written against loadUserData's timeStamp and move on load by the time from it to now,
// and a timeStamp of that moment answers the server's clock as it answers, so the server's clock is the current time. A cloud call answers what is stored under "name(parameter=value)" for one of its parameters
// (e.g. "getPVPOpponentData(playerId=pEisbiber)", "loadPVPUsers(getStronger=true)"), else what is stored under its plain name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse {
	// A stored row, or a Pointer/Object inside a value (Fields null for a Pointer).
	internal class Record {
		public string ClassName, ObjectId;
		public DateTime? CreatedAt, UpdatedAt;
		public Dictionary<string, object> Fields;
	}

	public static class StandInServer {
		internal static readonly object Gate = new object();
		// Every cloud call the game made: function name and parameters.
		public static readonly List<(string Name, IDictionary<string, object> Parameters)> Calls = new List<(string, IDictionary<string, object>)>();

		static Dictionary<string, List<Record>> classes;
		static Dictionary<string, object> functions;
		static string folder;
		static DateTime loadTime;
		static TimeSpan shift;	// now less the data's own timeStamp (loadUserData's): every date of the data moves by it as it is read
		const string stampFormat = "ddd MMM dd yyyy HH:mm:ss 'GMT+0000 (UTC)'";	// the server's timeStamp, as its JavaScript Date writes it
		static readonly object serverNow = new object();	// a timeStamp of the data's own moment: the server's clock when it answers
		static readonly string[] meta = { "__type", "className", "objectId", "createdAt", "updatedAt" };

		// (Re)loads the store from path, else GRIMM_SERVER_DATA, else the sample beside this assembly.
		public static void Load(string path = null) {
			path = path ?? Environment.GetEnvironmentVariable("GRIMM_SERVER_DATA")
				?? Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "Parse", "server-data.json");
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path))) {
				lock (Gate) {
					folder = Path.GetDirectoryName(Path.GetFullPath(path));
					loadTime = DateTime.UtcNow;
					JsonElement root = doc.RootElement;
					shift = root.GetProperty("functions").TryGetProperty("loadUserData", out JsonElement load) && load.TryGetProperty("timeStamp", out JsonElement stamp)
						&& Stamp(stamp.GetString(), out DateTime then) ? loadTime - then : TimeSpan.Zero;
					classes = root.GetProperty("classes").EnumerateObject().ToDictionary(c => c.Name, c => c.Value.EnumerateArray().Select(r => Row(c.Name, r, false)).ToList());
					functions = root.GetProperty("functions").EnumerateObject().ToDictionary(f => f.Name, f => Read(f.Value));
				}
			}
		}

		// The stored rows of a class, as copies.
		public static List<ParseObject> Rows(string className) {
			lock (Gate) return Table(className).Select(ParseObject.Of).ToList();
		}

		// The stored answer for a call: by the value of one of its parameters, else the plain one.
		internal static bool Answer(string name, IDictionary<string, object> parameters, out object answer) {
			foreach (KeyValuePair<string, object> p in parameters ?? new Dictionary<string, object>())
				if (Functions.TryGetValue(name + "(" + p.Key + "=" + (p.Value is bool b ? (b ? "true" : "false") : Convert.ToString(p.Value, CultureInfo.InvariantCulture)) + ")", out answer))
					return true;
			return Functions.TryGetValue(name, out answer);
		}

		internal static Dictionary<string, object> Functions {
			get { lock (Gate) { if (functions == null) Load(); return functions; } }
		}

		internal static List<Record> Table(string className) {
			lock (Gate) {
				if (classes == null)
					Load();
				if (!classes.TryGetValue(className, out List<Record> rows))
					classes[className] = rows = new List<Record>();
				return rows;
			}
		}

		internal static Record Find(string className, string objectId) {
			return Table(className).Find(r => r.ObjectId == objectId);
		}

		internal static Record Save(string className, string objectId, Dictionary<string, object> fields) {
			DateTime now = DateTime.UtcNow;
			Record r = objectId != null ? Find(className, objectId) ?? throw NotFound()
				: new Record { ClassName = className, ObjectId = NewId(), CreatedAt = now, Fields = new Dictionary<string, object>() };
			if (objectId == null)
				Table(className).Add(r);
			foreach (KeyValuePair<string, object> f in fields)
				r.Fields[f.Key] = f.Value;
			r.UpdatedAt = now;
			return r;
		}

		static string NewId() {
			return Guid.NewGuid().ToString("N").Substring(0, 10);
		}

		internal static ParseException NotFound() {
			return new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
		}

		// Runs a call's work off the frame, under the store's lock, from the next frame's start (the game hangs its ContinueWith
		// callbacks on the task first), counted as work in flight until its result is set and those callbacks have run.
		// One call and its callbacks at a time, as the one connection answers them, so no two callbacks run at once.
		static readonly object Turn = new object();
		internal static Task<T> Run<T>(Func<T> work) {
			TaskCompletionSource<T> done = new TaskCompletionSource<T>();
			HostLoop.BeginWork(() => Task.Run(() => {
				try {
					lock (Turn) {
						T result = default(T);
						Exception error = null;
						try {
							lock (Gate) result = work();
						} catch (Exception e) {
							error = e;
						}
						Task[] callbacks = Callbacks(done.Task);
						if (error == null)
							done.SetResult(result);
						else
							done.SetException(error);
						Task.WaitAll(callbacks, 10000);
					}
				} catch (AggregateException) {
				} finally {
					HostLoop.EndWork();
				}
			}));
			return done.Task;
		}

		// The tasks of the continuations hung on a task (ContinueWith keeps them in the task's m_continuationObject).
		static Task[] Callbacks(Task task) {
			BindingFlags inner = BindingFlags.NonPublic | BindingFlags.Instance;
			object hung = typeof(Task).GetField("m_continuationObject", inner).GetValue(task);
			IEnumerable items = hung as IList ?? new[] { hung };
			lock (items)
				return items.Cast<object>().Select(c => c?.GetType().GetField("m_task", inner)?.GetValue(c) as Task).Where(t => t != null).ToArray();
		}

		internal static bool Same(object a, object b) {
			return a is ParseObject p && b is ParseObject q ? p.ClassName == q.ClassName && p.ObjectId == q.ObjectId : Equals(a, b);
		}

		// A stored value as the game sees it: pointers and objects become ParseObjects; lists and dictionaries are copied.
		internal static object Live(object v) {
			switch (v) {
				case Record r: return ParseObject.Of(r);
				case List<object> l: return l.Select(Live).ToList();
				case Dictionary<string, object> d: return d.ToDictionary(e => e.Key, e => Live(e.Value));
				default: return v == serverNow ? DateTime.UtcNow.ToString(stampFormat, CultureInfo.InvariantCulture) : v;
			}
		}

		// A value the game set, as the store keeps it (as Parse's JSON would carry it).
		internal static object Plain(object v) {
			switch (v) {
				case ParseObject p: return new Record { ClassName = p.ClassName, ObjectId = p.ObjectId };
				case string _: case bool _: case DateTime _: return v;
				case IDictionary d:
					Dictionary<string, object> copy = new Dictionary<string, object>();
					foreach (DictionaryEntry e in d)
						copy[(string)e.Key] = Plain(e.Value);
					return copy;
				case IEnumerable l: return l.Cast<object>().Select(Plain).ToList();
				case float _: case double _: case decimal _: return Convert.ToDouble(v);
				case IConvertible _: return Convert.ToInt64(v);
				default: return v;
			}
		}

		// Converts a value to the type the game asks for, as the SDK's Get<T> does.
		internal static object To(object v, Type t) {
			if (v == null ? !t.IsValueType : t.IsInstanceOfType(v))
				return v;
			if (t.IsPrimitive && v is IConvertible && !(v is string))
				return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			Type[] args = t.IsGenericType ? t.GetGenericArguments() : null;
			if (args?.Length == 2 && v is IDictionary d && t.IsAssignableFrom(typeof(Dictionary<,>).MakeGenericType(args))) {
				IDictionary r = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
				foreach (DictionaryEntry e in d)
					r[e.Key] = To(e.Value, args[1]);
				return r;
			}
			if (args?.Length == 1 && v is IList l && t.IsAssignableFrom(typeof(List<>).MakeGenericType(args))) {
				IList r = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
				foreach (object e in l)
					r.Add(To(e, args[0]));
				return r;
			}
			throw new InvalidCastException("Cannot convert " + (v == null ? "null" : v.GetType().Name) + " to " + t.Name);
		}

		static object Read(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					if (!e.TryGetProperty("__type", out JsonElement type))
						return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
					switch (type.GetString()) {
						case "Date": return Date(e);
						case "File":
							string name = e.GetProperty("name").GetString();
							return new ParseFile(name, new Uri(Path.GetFullPath(Path.Combine(folder, name))));
						default: return Row(e.GetProperty("className").GetString(), e, type.GetString() == "Pointer");
					}
				case JsonValueKind.Array: return e.EnumerateArray().Select(Read).ToList();
				case JsonValueKind.String:
					if (!Stamp(e.GetString(), out DateTime t))
						return e.GetString();
					return t + shift == loadTime ? serverNow : (t + shift).ToString(stampFormat, CultureInfo.InvariantCulture);
				case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		static Record Row(string className, JsonElement e, bool pointer) {
			return new Record {
				ClassName = className,
				ObjectId = e.TryGetProperty("objectId", out JsonElement id) ? id.GetString() : NewId(),
				CreatedAt = e.TryGetProperty("createdAt", out JsonElement c) ? Date(c) : loadTime,
				UpdatedAt = e.TryGetProperty("updatedAt", out JsonElement u) ? Date(u) : loadTime,
				Fields = pointer ? null : e.EnumerateObject().Where(p => !meta.Contains(p.Name)).ToDictionary(p => p.Name, p => Read(p.Value))
			};
		}

		// A {"__type":"Date","iso":...} or a plain ISO string, as UTC, moved with the clock.
		static DateTime Date(JsonElement e) {
			string iso = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetProperty("iso").GetString();
			return DateTime.Parse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) + shift;
		}

		// A string in the form of the server's timeStamp ("Thu Dec 10 2026 12:00:00 GMT+0000 (UTC)").
		static bool Stamp(string s, out DateTime t) {
			return DateTime.TryParseExact(s, stampFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t);
		}
	}
}
