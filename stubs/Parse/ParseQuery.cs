// Stand-in for Parse's ParseQuery<T> and its LINQ `where`: an immutable query run over the stand-in's store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Parse {
	public class ParseQuery<T> where T : ParseObject {
		readonly string className;
		Func<T, bool> where = o => true;
		string descending;
		int limit = 100;	// the server's default

		internal ParseQuery(string className) {
			this.className = className;
		}

		ParseQuery<T> With(Action<ParseQuery<T>> change) {
			ParseQuery<T> q = (ParseQuery<T>)MemberwiseClone();
			change(q);
			return q;
		}

		internal ParseQuery<T> And(Func<T, bool> test) {
			Func<T, bool> before = where;
			return With(q => q.where = o => before(o) && test(o));
		}

		public ParseQuery<T> WhereEqualTo(string key, object value) {
			return And(o => o.TryGetValue(key, out object v) && StandInServer.Same(v, value));
		}

		public ParseQuery<T> WhereExists(string key) {
			return And(o => o.ContainsKey(key));
		}

		public ParseQuery<T> WhereDoesNotExist(string key) {
			return And(o => !o.ContainsKey(key));
		}

		public ParseQuery<T> OrderByDescending(string key) {
			return With(q => q.descending = key);
		}

		public ParseQuery<T> Limit(int count) {
			return With(q => q.limit = count);
		}

		/// <summary>
		/// Every stored row of the class is tested here in memory, in store order, whereas Parse
		/// sends the query's constraints to the server and gets back only the matching rows.
		/// </summary>
		List<T> Matches() {
			return StandInServer.Table(className).Select(r => (T)ParseObject.Of(r)).Where(where).ToList();
		}

		public Task<IEnumerable<T>> FindAsync() {
			return StandInServer.Run(() => {
				IEnumerable<T> found = Matches();
				if (descending != null)
					found = found.OrderByDescending(o => descending == "createdAt" ? o.CreatedAt : descending == "updatedAt" ? o.UpdatedAt : o.ContainsKey(descending) ? o[descending] : null, Comparer<object>.Default);
				return (IEnumerable<T>)found.Take(limit).ToList();
			});
		}

		public Task<T> GetAsync(string objectId) {
			return StandInServer.Run(() => Matches().FirstOrDefault(o => o.ObjectId == objectId) ?? throw StandInServer.NotFound());
		}
	}

	public static class ParseQueryExtensions {
		// Runs the predicate itself on each row; `==` between ParseObjects compares pointers, as the SDK's translation does.
		public static ParseQuery<T> Where<T>(this ParseQuery<T> source, Expression<Func<T, bool>> predicate) where T : ParseObject {
			Func<T, bool> test = ((Expression<Func<T, bool>>)new PointerEquality().Visit(predicate)).Compile();
			return source.And(o => {
				try {
					return test(o);
				} catch (Exception) {
					return false;	// a row without the field does not match
				}
			});
		}

		class PointerEquality : ExpressionVisitor {
			protected override Expression VisitBinary(BinaryExpression b) {
				if (b.NodeType != ExpressionType.Equal || !typeof(ParseObject).IsAssignableFrom(b.Left.Type) || !typeof(ParseObject).IsAssignableFrom(b.Right.Type))
					return base.VisitBinary(b);
				return Expression.Equal(Visit(b.Left), Visit(b.Right), false, typeof(StandInServer).GetMethod("Same", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));
			}
		}
	}
}
