// Stand-in for Parse's ParseException: the error a failed call's task carries.
using System;

namespace Parse {
	public class ParseException : Exception {
		/// <summary>
		/// Only two of the SDK's error codes exist in this stub; the SDK defines many more.
		/// </summary>
		public enum ErrorCode { ObjectNotFound = 101, ScriptFailed = 141 }

		public ErrorCode Code { get; private set; }

		public ParseException(ErrorCode code, string message) : base(message) {
			Code = code;
		}
	}
}
