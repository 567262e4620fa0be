using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// TwitterSNSListener - Handles what happens after the TwitterSNS singleton performs it's respective actions.
/// </summary>
public class TwitterSNSListener : MonoBehaviour {
	
	public bool debug = true;
	
	/// <summary>
	/// The instance found.
	/// </summary>
	private static bool _instanceFound = false;
	
	// Awake is called when the script instance is being loaded.
	void Awake() {
		// Singleton - Retain one instance throughout scenes.
		TwitterSNSAgent.RetainGameObject(ref _instanceFound, gameObject, null);
		
		// Runs the singleton's constructor to set up variables for whatever platform the game is run on.
		TwitterSNS.Instance();
	}
	
	// OnEnable is called just after the object is enabled.
	void OnEnable() {
		TwitterSNSAgent.OnUserLoggedIn += OnUserLoggedIn;
		TwitterSNSAgent.OnUserFailedToLogIn += OnUserFailedToLogIn;
		
		TwitterSNSAgent.OnUserLoggedOut += OnUserLoggedOut;
		
		TwitterSNSAgent.OnScreenShotPosted += OnScreenShotPosted;
		TwitterSNSAgent.OnFailedToPostScreenShot += OnFailedToPostScreenShot;
		
		TwitterSNSAgent.OnMessagePosted += OnMessagePosted;
		TwitterSNSAgent.OnFailedToPostMessage += OnFailedToPostMessage;
		
		TwitterSNSAgent.OnUserInfoArrived += OnUserInfoArrived;
		TwitterSNSAgent.OnFailedToGetUserInfo += OnFailedToGetUserInfo;
		
		TwitterSNSAgent.OnUserTimelineDataArrived += OnUserTimelineDataArrived;
		TwitterSNSAgent.OnFailedToGetUserTimelineData += OnFailedToGetUserTimelineData;
		
		TwitterSNSAgent.OnImagePosted += OnImagePosted;
		TwitterSNSAgent.OnFailedToPostImage += OnFailedToPostImage;
		
		TwitterSNSAgent.OnUserFollowed += OnUserFollowed;
		TwitterSNSAgent.OnFailedToFollowUser += OnFailedToFollowUser;
	}
	
	// OnDisable is called just after the script is disabled.
	void OnDisable() {
		TwitterSNSAgent.OnUserLoggedIn -= OnUserLoggedIn;
		TwitterSNSAgent.OnUserFailedToLogIn -= OnUserFailedToLogIn;
		
		TwitterSNSAgent.OnUserLoggedOut -= OnUserLoggedOut;
		
		TwitterSNSAgent.OnScreenShotPosted -= OnScreenShotPosted;
		TwitterSNSAgent.OnFailedToPostScreenShot -= OnFailedToPostScreenShot;
		
		TwitterSNSAgent.OnMessagePosted -= OnMessagePosted;
		TwitterSNSAgent.OnFailedToPostMessage -= OnFailedToPostMessage;
		
		TwitterSNSAgent.OnUserInfoArrived -= OnUserInfoArrived;
		TwitterSNSAgent.OnFailedToGetUserInfo -= OnFailedToGetUserInfo;
		
		TwitterSNSAgent.OnUserTimelineDataArrived -= OnUserTimelineDataArrived;
		TwitterSNSAgent.OnFailedToGetUserTimelineData -= OnFailedToGetUserTimelineData;
		
		TwitterSNSAgent.OnImagePosted -= OnImagePosted;
		TwitterSNSAgent.OnFailedToPostImage -= OnFailedToPostImage;
		
		TwitterSNSAgent.OnUserFollowed -= OnUserFollowed;
		TwitterSNSAgent.OnFailedToFollowUser -= OnFailedToFollowUser;
	}
	
	/// <summary>
	/// Raises the user logged in event.
	/// </summary>
	private void OnUserLoggedIn() {
		if (debug) Debug.Log(GetType().ToString() + " - OnUserLoggedIn() Fired.");
	}
	
	/// <summary>
	/// Raises the user failed to log in event.
	/// </summary>
	/// <param name="err">Error present.</param>
	private void OnUserFailedToLogIn(string err) {
		if (debug) Debug.Log(GetType().ToString() + " - OnUserFailedToLogIn() Fired. Error: " + err);
		GetCard getCard = FindObjectOfType(typeof(GetCard)) as GetCard; 
		TopBar_Canvas topBarCanvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		RewardsPF rewardPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF; 
		
		if (getCard != null) {
			getCard.OpenMessageWindow("Twitter Login Failed");
		}
		else if (rewardPF != null) {
			ReturnTweetStatus("Login Failed");
		}
		else if (topBarCanvas != null && topBarCanvas.specialStoreMessage.gameObject.activeInHierarchy) {
			topBarCanvas.specialStoreMessage.HandleTweetLogInFailed();
		}
	}
	
	/// <summary>
	/// Raises the user logged out event.
	/// </summary>
	private void OnUserLoggedOut() {
		if (debug) Debug.Log(GetType().ToString() + " - OnUserLoggedOut() Fired.");
	}
	
	/// <summary>
	/// Raises the screen shot posted event.
	/// </summary>
	private void OnScreenShotPosted() {
		if (debug) Debug.Log(GetType().ToString() + " - OnScreenShotPosted() Fired.");
	}
	
	/// <summary>
	/// Raises the failed to post screen shot event.
	/// </summary>
	/// <param name="err">Error present.</param>
	private void OnFailedToPostScreenShot(string err) {
		if (debug) Debug.Log(GetType().ToString() + " - OnFailedToPostScreenShot() Fired. Error: " + err);
	}
	
	/// <summary>
	/// Raises the image posted event.
	/// </summary>
	private void OnImagePosted() {
		if (debug) Debug.Log(GetType().ToString() + " - OnImagePosted() Fired.");
		GetCard getCard = FindObjectOfType(typeof(GetCard)) as GetCard;
		TopBar_Canvas topBarCanvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		RewardsPF rewardPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
		
		if (getCard != null) {
			getCard.OpenMessageWindow("Your tweet has been posted");
		}
		else if (rewardPF != null) {
			
			ReturnTweetStatus("Tweet Posted");
		}
		else if (topBarCanvas != null && topBarCanvas.specialStoreMessage.gameObject.activeInHierarchy) {
			topBarCanvas.specialStoreMessage.HandleTweetDone();
		}
	}
	
	/// <summary>
	/// Raises the failed to post image event.
	/// </summary>
	/// <param name="err">Error present.</param>
	private void OnFailedToPostImage(string err) {
		if (debug) Debug.Log(GetType().ToString() + " - OnFailedToPostImage() Fired. Error: " + err);
		GetCard getCard = FindObjectOfType(typeof(GetCard)) as GetCard;
		TopBar_Canvas topBarCanvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		RewardsPF rewardPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
		if (getCard != null) {
			getCard.OpenMessageWindow("Failed posting your tweet");
		}
		else if (rewardPF != null) {
			ReturnTweetStatus("Tweet Failed");
		}
		else if (topBarCanvas != null && topBarCanvas.specialStoreMessage.gameObject.activeInHierarchy) {
			topBarCanvas.specialStoreMessage.HandleTweetFailed();
		}
	}
	
	/// <summary>
	/// Raises the message posted event.
	/// </summary>
	private void OnMessagePosted() {
		if (debug) Debug.Log(GetType().ToString() + " - OnMessagePosted() Fired.");
	}
	
	/// <summary>
	/// Raises the failed to post message event.
	/// </summary>
	/// <param name="err">Error present.</param>
	private void OnFailedToPostMessage(string err) {
		if (debug) Debug.Log(GetType().ToString() + " - OnFailedToPostMessage() Fired. Error: " + err);
	}
	
	/// <summary>
	/// Raises the user timeline data arrived event.
	/// </summary>
	/// <param name="statuses">Statuses.</param>
	private void OnUserTimelineDataArrived(List<TwitterTimelineStatus> statuses) {
		if (debug) {
			Debug.Log(GetType().ToString() + " - OnUserTimelineDataArrived() Fired.");
			if (statuses != null) {
				for (int i = 0; i < statuses.Count; i++) {
					Debug.Log("StatusInfo[" + i + "]: id -> " + statuses[i].id + 
					          ", dateCreated -> " + statuses[i].dateCreated.ToString() + 
					          ", text -> " + statuses[i].text);
				}
			}
		}
	}
	
	/// <summary>
	/// Raises the failed to get user timeline data event.
	/// </summary>
	/// <param name="err">Error present.</param>
	private void OnFailedToGetUserTimelineData(string err) {
		if (debug) Debug.Log(GetType().ToString() + " - OnFailedToGetUserTimelineData() Fired. Error: " + err);
	}
	
	/// <summary>
	/// Raises the user info arrived event.
	/// </summary>
	/// <param name="userInfo">User info.</param>
	private void OnUserInfoArrived(TwitterUserInfo userInfo) {
		if (debug) {
			Debug.Log (GetType ().ToString () + " - OnUserInfoArrived Fired. id -> " + userInfo.id + 
			           ", screenName -> " + userInfo.screenName);
		}
	}
	
	/// <summary>
	/// Raises the failed to get user info event.
	/// </summary>
	/// <param name="err">Error present.</param>
	private void OnFailedToGetUserInfo(string err) {
		if (debug) Debug.Log(GetType().ToString() + " - OnFailedToGetUserInfo() Fired. Error: " + err);
	}
	
	/// <summary>
	/// Raises the user followed event.
	/// </summary>
	/// <param name="userScreenName">User screen name.</param>
	private void OnUserFollowed(string userScreenName) {
		if (debug) {
			Debug.Log(GetType().ToString() + " - OnUserFollowed() Fired. userScreenName: " + userScreenName);
		}
	}
	
	/// <summary>
	/// Raises the failed to follow user event.
	/// </summary>
	/// <param name="userScreenName">User screen name.</param>
	/// <param name="err">Error present.</param>
	private void OnFailedToFollowUser(string userScreenName, string err) {
		if (debug) {
			Debug.Log(GetType().ToString() + " - OnFailedToFollowUser() Fired. userScreenName -> " + 
			          userScreenName + ", Error -> " + err);
		}
	}
	
	private void ReturnTweetStatus(string message) {
		RewardsPF rewardPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
		if (rewardPF != null) {
			if (rewardPF.popUpMessage != null) {
				rewardPF.popUpMessage.SetActive(true);
				rewardPF.popUpMessage.GetComponentInChildren<TextMesh>().text = message;
			}
		}
	}
}
