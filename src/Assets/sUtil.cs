/*
 * Reads typed fields from Parse objects, falling back to a default when a key is missing, reports
 * whether a Parse task failed, and tracks a refresh delay in the shared Values.refreshTimer. Each
 * field reader checks ContainsKey before calling Get, so an absent key yields the fallback instead
 * of a lookup on a missing key. startRefreshTimer sets the time that isRefreshTimerExpired
 * measures from.
 */
using UnityEngine;
using Parse;
using System.Threading.Tasks;

public static class sUtil  {

	/// <summary>
	/// Returns the ObjectId of a pointer field, or an empty string when the field is absent.
	/// </summary>
	public static string getIdFromServerObject(ParseObject p, string field) {
		string obId = string.Empty;
		if (p.ContainsKey(field)) {
			ParseObject p1 = p.Get<ParseObject>(field);
			obId = p1.ObjectId;
		}
		
		return obId;
		
	}

	public static string getStringServerObject(ParseObject p, string field) {
		
		if (p.ContainsKey(field)) {
			return p.Get<string>(field);
		}
		
		// An absent string yields null, unlike the pointer readers, which yield an empty string.
		return null;
		
	}

	public static bool getBoolServerObject(ParseObject p, string field) {
		if (p.ContainsKey(field)) {
			return p.Get<bool>(field);
		}
		
		return false;
		
	}

	public static int getIntServerObject(ParseObject p, string field) {
		return getIntServerObject(p, field, 0);
	}

	/// <summary>
	/// The caller picks the value returned when the key is absent; the two-argument overload uses
	/// 0.
	/// </summary>
	public static int getIntServerObject(ParseObject p, string field, int defaultValue) {
		if (p.ContainsKey(field)) {
			return p.Get<int>(field);
		}
		
		return defaultValue;
		
	}

	
	public static string getParsePointerId (ParseObject p, string propertyName) {
		if (p.ContainsKey(propertyName)) {
			ParseObject curObj = p.Get<ParseObject>(propertyName);
			return curObj.ObjectId;
		}
		return string.Empty;
	}

	public static System.Uri getFileUriServerObject(ParseObject p, string field) {
		if (p.ContainsKey(field)) {
			return p.Get<ParseFile>( field ).Url;
		}
		return null;
	}

	public static bool isNotParseError(Task t) {
		
		// Returns true only when the task neither faulted nor was canceled; on failure each inner
		// exception is logged, with its Parse error code when it is a ParseException.
		if (t.IsFaulted || t.IsCanceled) {
			
			Debug.Log("Error Exception: "+ t.Exception);
			
			// Guards the loop because a canceled task can carry no exception.
			if (t.Exception != null) {
				foreach (var e in t.Exception.InnerExceptions) {
					ParseException parseException = e as ParseException;
					Debug.Log("Error message: " + e.Message);
					if (parseException != null) {
						Debug.Log("Error code: " + parseException.Code);
					}
				}
			}
			return false;
		} else {
			return true;
		}
	}
	
	public static void startRefreshTimer() {
		Values.refreshTimer = Time.time + 0.05f;
	}
	
	public static bool isRefreshTimerExpired() {
		// Expiry comes 5 seconds after the stored time: started at Time.time 10, refreshTimer is
		// 10.05, and this returns true from 15.05 on.
		float dif =  Time.time - Values.refreshTimer;
		if (dif >= 5.0f) {
			return true;		
		}
		return false;
	}
}
