// Stand-in for the Amplitude analytics SDK: nothing is sent; with logging on, the calls are logged.
using System.Collections.Generic;
using UnityEngine;

public class Amplitude {
	public static Amplitude Instance { get; } = new Amplitude();
	public bool logging;

	public void init(string apiKey) { Log("init"); }
	public void logEvent(string eventType, IDictionary<string, object> properties = null) {
		Log("logEvent " + eventType + (properties == null ? "" : " " + string.Join(", ", properties)));
	}
	public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature) {
		Log("logRevenue " + productId + " x" + quantity + " " + price);
	}

	void Log(string call) { if (logging) Debug.Log("Amplitude." + call); }
}
