// Stand-in for the Tapjoy SDK (TapjoyUnity.Tapjoy): ads and rewards are not to be had here; the calls are logged.
using UnityEngine;

namespace TapjoyUnity {
	public static class Tapjoy {
		public static void Connect(string sdkKey) { Debug.Log("Tapjoy.Connect"); }
		public static void ActionComplete(string actionId) { Debug.Log("Tapjoy.ActionComplete " + actionId); }
	}
}
