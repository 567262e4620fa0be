// Stand-in for the AppsFlyer SDK: nothing is sent; the calls are logged.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer {
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) {
		Debug.Log("AppsFlyer.trackRichEvent " + eventName + " " + string.Join(", ", eventValues));
	}
}
