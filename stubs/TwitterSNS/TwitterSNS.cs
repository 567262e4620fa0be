// Stand-in for the TwitterSNS plugin (TwitterSNS, TwitterSNSAgent and its events, TwitterUserInfo, TwitterTimelineStatus):
// there is no Twitter account here, so a post is recorded and answered as failed through TwitterSNSAgent.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TwitterUserInfo {
	public string id, screenName;
}

public class TwitterTimelineStatus {
	public string id, text;
	public DateTime dateCreated;
}

public class TwitterSNS {
	static readonly TwitterSNS instance = new TwitterSNS();
	public static TwitterSNS Instance() => instance;

	// The messages of the posts tried, in order.
	public readonly List<string> posts = new List<string>();

	public void PostImage(byte[] image, string message) {
		posts.Add(message);
		TwitterSNSAgent.FailedToPostImage("no Twitter account here");
	}
}

public static class TwitterSNSAgent {
	public static event Action OnUserLoggedIn, OnUserLoggedOut, OnScreenShotPosted, OnMessagePosted, OnImagePosted;
	public static event Action<string> OnUserFailedToLogIn, OnFailedToPostScreenShot, OnFailedToPostMessage,
		OnFailedToGetUserInfo, OnFailedToGetUserTimelineData, OnFailedToPostImage, OnUserFollowed;
	public static event Action<string, string> OnFailedToFollowUser;
	public static event Action<TwitterUserInfo> OnUserInfoArrived;
	public static event Action<List<TwitterTimelineStatus>> OnUserTimelineDataArrived;

	internal static void FailedToPostImage(string error) {
		Debug.Log("TwitterSNS: image not posted: " + error);
		OnFailedToPostImage?.Invoke(error);
	}

	// Keeps the first listener object across scenes and destroys later copies, as the plugin's singleton does.
	public static void RetainGameObject(ref bool instanceFound, GameObject gameObject, GameObject[] alsoRetain) {
		if (instanceFound) {
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		instanceFound = true;
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		if (alsoRetain != null) foreach (GameObject other in alsoRetain) UnityEngine.Object.DontDestroyOnLoad(other);
	}
}
