// Stand-in for the Facebook SDK 6 for Unity (FB, FBResult, its delegates, Facebook.HttpMethod): there is no
// Facebook account here, so Init completes, Login answers cancelled and Graph calls and dialogs answer an error.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook {
	public enum HttpMethod { GET, POST }
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isGameShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult {
	public readonly string Text, Error;
	public FBResult(string text, string error) { Text = text; Error = error; }
}

public static class FB {
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn => false;
	public static string UserId => "";
	public static string AccessToken => "";

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null) {
		IsInitialized = true;
		onInitComplete?.Invoke();
	}

	public static void ActivateApp() { Debug.Log("FB.ActivateApp"); }

	public static void Login(string scope = "", FacebookDelegate callback = null) {
		Debug.Log("FB.Login(" + scope + "): cancelled, no account here");
		callback?.Invoke(new FBResult("{\"cancelled\":true}", null));
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null) { Fail("API " + query, callback); }

	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null) { Fail("AppRequest", callback); }

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
		string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties,
		FacebookDelegate callback) { Fail("Feed", callback); }

	// Answers as Facebook does a call without a session: an error, with the error as the JSON body too.
	static void Fail(string call, FacebookDelegate callback) {
		const string error = "not logged in";
		Debug.Log("FB." + call + ": " + error);
		callback?.Invoke(new FBResult("{\"error\":{\"message\":\"" + error + "\"}}", error));
	}
}
