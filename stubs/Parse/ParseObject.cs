// Stand-in for Parse's ParseObject: a copy of a stored row (or a new one) that saves back to the stand-in's store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse {
	public class ParseObject {
		Dictionary<string, object> data = new Dictionary<string, object>();
		readonly HashSet<string> dirty = new HashSet<string>();
		bool hollow;	// a pointer read from a row: its data come from the store when first used

		public string ClassName { get; private set; }
		public string ObjectId { get; set; }
		DateTime? createdAt, updatedAt;
		public DateTime? CreatedAt { get { lock (StandInServer.Gate) { _ = Data; return createdAt; } } }
		public DateTime? UpdatedAt { get { lock (StandInServer.Gate) { _ = Data; return updatedAt; } } }

		public ParseObject(string className) {
			ClassName = className;
		}

		public static ParseObject Create(string className) {
			return new ParseObject(className);
		}

		public static ParseObject CreateWithoutData(string className, string objectId) {
			return new ParseObject(className) { ObjectId = objectId };
		}

		public static ParseQuery<ParseObject> GetQuery(string className) {
			return new ParseQuery<ParseObject>(className);
		}

		// The object a stored record stands for: a row's copy, or (for a pointer) the row filled in when first used.
		internal static ParseObject Of(Record r) {
			ParseObject o = CreateWithoutData(r.ClassName, r.ObjectId);
			if (r.Fields == null)
				o.hollow = true;
			else
				o.Take(r);
			return o;
		}

		void Take(Record r) {
			createdAt = r.CreatedAt;
			updatedAt = r.UpdatedAt;
			data = (Dictionary<string, object>)StandInServer.Live(r.Fields);
		}

		Dictionary<string, object> Data {
			get {
				lock (StandInServer.Gate) {
					if (hollow) {
						hollow = false;
						Record r = StandInServer.Find(ClassName, ObjectId);
						if (r != null)
							Take(r);
					}
					return data;
				}
			}
		}

		public object this[string key] {
			get { lock (StandInServer.Gate) return Data[key]; }
			set { lock (StandInServer.Gate) { Data[key] = value; dirty.Add(key); } }
		}

		public void Add(string key, object value) {
			this[key] = value;
		}

		public void AddToList(string key, object value) {
			lock (StandInServer.Gate) {
				List<object> list = ContainsKey(key) ? ((IEnumerable)this[key]).Cast<object>().ToList() : new List<object>();
				list.Add(value);
				this[key] = list;
			}
		}

		public bool ContainsKey(string key) {
			lock (StandInServer.Gate) return Data.ContainsKey(key);
		}

		public T Get<T>(string key) {
			return (T)StandInServer.To(this[key], typeof(T));
		}

		public bool TryGetValue<T>(string key, out T result) {
			result = default(T);
			lock (StandInServer.Gate) {
				if (!ContainsKey(key))
					return false;
				try {
					result = Get<T>(key);
					return true;
				} catch (InvalidCastException) {
					return false;
				}
			}
		}

		// Creates the row with a new objectId, or writes the changed fields into the stored row.
		public Task SaveAsync() {
			return StandInServer.Run(() => {
				Record r = StandInServer.Save(ClassName, ObjectId, dirty.ToDictionary(k => k, k => StandInServer.Plain(Data[k])));
				ObjectId = r.ObjectId;
				createdAt = r.CreatedAt;
				updatedAt = r.UpdatedAt;
				dirty.Clear();
				return true;
			});
		}

		public Task DeleteAsync() {
			return StandInServer.Run(() => StandInServer.Table(ClassName).Remove(StandInServer.Find(ClassName, ObjectId)) ? true : throw StandInServer.NotFound());
		}
	}
}
