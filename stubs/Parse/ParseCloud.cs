// Stand-in for Parse's ParseCloud: a cloud function answers with the data file's stored answer (chosen by a parameter's value where one is stored for it).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse {
	public static class ParseCloud {
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters) {
			Dictionary<string, object> asked = parameters == null ? null : new Dictionary<string, object>(parameters);
			lock (StandInServer.Gate)
				StandInServer.Calls.Add((name, asked));
			return StandInServer.Run(() => StandInServer.Answer(name, asked, out object answer)
				? (T)StandInServer.To(StandInServer.Live(answer), typeof(T))
				: throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\""));
		}
	}
}
