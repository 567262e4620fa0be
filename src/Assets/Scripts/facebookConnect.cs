/*
 * Wraps the Facebook SDK for the game. It initialises the SDK, logs the player in, fetches their
 * profile and friend ids, loads profile pictures, and posts feed stories and app requests. Login
 * paths end in a Graph request built from jsonRequestField, and either ParseFriends or APICallback
 * parses the result into the shared player record on ServerData.Instance. APICallback also saves
 * the id and name to PlayerPrefs and starts the picture download. When that download finishes it
 * sets isProfilePicLoaded, and Update waits for that flag plus a live login before setting
 * isReady.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

using System.IO;
using Facebook;
using System.Collections.Generic;

public class facebookConnect : MonoBehaviour {
	public bool isFacebookOn;
	public bool isReady;
	bool isProfilePicLoaded;
	int profileRetries;
	/// <summary>
	/// One Graph query serves every profile and friend request in this class: the user's own id,
	/// names and email, plus up to 100 friends with their ids and names.
	/// </summary>
	string jsonRequestField = "/me?fields=id,name,first_name,last_name,email,friends.limit(100).fields(name,first_name,last_name,id)";

	void Awake()
	{
		// Only clears isFacebookOn when Values.music is null; otherwise the inspector value is
		// kept.
		if (Values.music == null) {
			isFacebookOn = false;
		}
		// Keeps this component alive across scene loads, so SDK callbacks bound to its methods
		// still have a live target after the scene changes.
		DontDestroyOnLoad (this);
		
		// The static flag records that the SDK was already up when this component woke.
		if (FB.IsInitialized && !isInitialized) {
			isInitialized = true;
		}
	}

	public void gamestartInit()
	{
		Debug.Log ("INITIALIZING FACEBOOK");
		// The SDK calls startInit when initialisation ends and OnHideUnity when it covers or
		// uncovers the game.
		FB.Init(startInit, OnHideUnity);
	}

	void startInit()
	{
		if (!FB.IsInitialized) {
			Debug.Log ("Facebook Not Initialized");
		}
		else {
			Debug.Log ("Facebook Initilized");
			FB.ActivateApp();
			// A session restored at start-up only refreshes the friend list through ParseFriends;
			// names, email and picture are not filled on this path.
			if(FB.IsLoggedIn)
			{
				FB.API (jsonRequestField, Facebook.HttpMethod.GET, ParseFriends);
			}
		}
	}

	void OnLogin(FBResult result = null)
	{
		if(FB.IsLoggedIn)
		{
			FB.API (jsonRequestField, Facebook.HttpMethod.GET, ParseFriends);
		}
	}

	void LoginForFriends()
	{
		if(FB.IsInitialized)
		{
			// The callback requests the profile whatever the user granted, and ParseFriends then
			// reads whatever friend data comes back.
			FB.Login ("user_friends", delegate(FBResult result) {
				FB.API (jsonRequestField, Facebook.HttpMethod.GET, ParseFriends);
			});
		}
	}

	void ParseFriends(FBResult result)
	{
		if (string.IsNullOrEmpty (result.Error)) {
			Dictionary<string, object> jsonRes = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
			string fb_id = jsonRes["id"].ToString();
			// The friend list is replaced only when the returned id equals my_player.fb_id, which
			// APICallback stores. Until then this logs a mismatch and changes nothing, and a
			// response without a friends key also leaves the list as it was.
			if(!string.IsNullOrEmpty(fb_id) && fb_id == ServerData.Instance.my_player.fb_id)
			{
				if(jsonRes.ContainsKey("friends"))
				{
					var friendsData = jsonRes["friends"] as Dictionary<string, object>;
					List<object> friendObj = friendsData["data"] as List<object>;
					// Clearing first makes the list an exact copy of this response: three friend
					// entries leave exactly three ids.
					ServerData.Instance.my_player.fb_friendsList.Clear ();
					for(int i = 0; i < friendObj.Count; i++)
					{
						Dictionary<string, object> friendObjectDict = friendObj[i] as Dictionary<string, object>;
						ServerData.Instance.my_player.fb_friendsList.Add(friendObjectDict["id"].ToString()); 
					}
				}
			}
			else
			{
				Debug.LogWarning ("Facebook Id Mismatch");
			}
		} else {
			Debug.LogWarning(result.Error);
		}
	}
	/// <summary>
	/// Initialises first if needed, and SetInit then logs in; if the SDK is already up, it goes
	/// straight to Login.
	/// </summary>
	public void init() //called externally 
	{
		if (!FB.IsInitialized) {
			FB.Init(SetInit, OnHideUnity);
		}
		else {
			Login();
		}
	}

	/// <summary>
	/// Polls every 0.1 seconds until the SDK reports it is initialised, then calls FB.Init with
	/// SetInit.
	/// </summary>
	public IEnumerator fb_init()
	{
		while (!FB.IsInitialized){
			yield return new WaitForSeconds(0.1f);
		}
		FB.Init(SetInit, OnHideUnity);
	}

	void Update()
	{
		// Fires once, after both the login and the picture coroutine have completed; isReady then
		// stays true, so later frames skip the block.
		if(FB.IsLoggedIn && isProfilePicLoaded && !isReady)
		{
			isReady = true;
			ServerData.Instance.my_player.fb_loggedIn = true;
		}
	}
	public static bool isInitialized;

	public void Login()
	{
		FB.Login ("email,public_profile,user_friends", LoginCallback);
	}
	
	void SetInit()
	{
		if (FB.IsLoggedIn)
		{
			Debug.Log("Already logged in");
			OnLoggedIn();
		}
		else {
			Login();
		}
	}
	
	void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			// A time scale of 0 freezes time-driven gameplay while an SDK dialog covers the game,
			// and 1 restores normal speed.
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}
	
	void LoginCallback(FBResult result)
	{
		if (FB.IsLoggedIn)
		{
			OnLoggedIn();
		}
	}
	
	
	void OnLoggedIn()
	{
		// The user id is saved before the profile request, so it is kept even if that request
		// fails.
		PlayerPrefs.SetString ("fbLoginId", FB.UserId);
		
		FB.API(jsonRequestField, Facebook.HttpMethod.GET, APICallback);
	}
	
	
	void APICallback (FBResult result)
	{
		try {
			Debug.Log ("APICallback");
			if (result.Error != null) {
				Debug.LogError (result.Error);
				// Let's just try again, up to three times
				if (profileRetries++ < 3) {
					FB.API (jsonRequestField, Facebook.HttpMethod.GET, APICallback);
				}
				// Returning here also skips the scene-dependent step after the try block, so a
				// failed request neither advances state nor verifies the login.
				return;
			}
			profileRetries = 0;
			
			IDictionary resultObject = (IDictionary)Facebook.MiniJSON.Json.Deserialize (result.Text);
			Debug.Log ("IDictionary profile: " + result.Text);
			
			if (resultObject.Contains ("first_name"))
				ServerData.Instance.my_player.fb_firstName = resultObject ["first_name"].ToString ();
			if (resultObject.Contains ("last_name"))
				ServerData.Instance.my_player.fb_lastName = resultObject ["last_name"].ToString ();
			
			if (resultObject.Contains ("friends")) {
				var friendsData = resultObject ["friends"] as Dictionary<string, object>;
				List<object> friendObj = friendsData ["data"] as List<object>;
				ServerData.Instance.my_player.fb_friendsList.Clear ();
				for (int i = 0; i < friendObj.Count; i++) {
					Dictionary<string, object> friendObjectDict = friendObj [i] as Dictionary<string, object>;
					ServerData.Instance.my_player.fb_friendsList.Add (friendObjectDict ["id"].ToString ());
				}
			} else {
				// With no friends data, this asks for the user_friends permission; the follow-up
				// response goes to ParseFriends, not back here.
				LoginForFriends(); //Force  friends permissions
			}
			
			if (resultObject.Contains ("email"))
				ServerData.Instance.my_player.facebookEmail = resultObject ["email"].ToString ();
			
			// If the response gave first name A and last name B, this yields "A B"; a missing
			// field keeps whatever value the player record already held.
			ServerData.Instance.my_player.fb_fullName = ServerData.Instance.my_player.fb_firstName + " " + ServerData.Instance.my_player.fb_lastName;
			
			
			ServerData.Instance.my_player.fb_id = FB.UserId;
			ServerData.Instance.my_player.fb_ProfilePictureID = "https://graph.facebook.com/" + FB.UserId + "/picture?type=large";
			
			
			PlayerPrefs.SetString ("fbid", FB.UserId);
			PlayerPrefs.SetString ("fbname", ServerData.Instance.my_player.fb_fullName);
			
			
			ServerData.Instance.my_player.fb_loggedIn = true;
			// The pending-invite check runs only while the home screen scene is loaded.
			if (Application.loadedLevelName == Values.scenes [Values.scn_homeScreen]) {
				ServerData.Instance.CheckAndUpdateFacebookInvite();
			}
			StartCoroutine( FBUserPictureLoad(FB.UserId));
			
		} catch (UnityException e) {
			Debug.Log (e.ToString());
		}

		Debug.Log ("cFacebook APICallBack");
		// On the avatar-choice scene a successful or caught pass moves the state machine one step
		// forward; on any other scene it asks ServerData to verify the login.
		if (Application.loadedLevelName == Values.scenes [Values.scn_chooseAvatar]) {
			ServerData.Instance.MoveStateForward(1);
		}
		else{

			ServerData.Instance.VerifyFacebookLogin();
		}


	}
	
	
	public IEnumerator FBUserPictureLoad(string userId)
	{
		WWW url = new WWW("https://graph.facebook.com/"+userId+"/picture?type=large");
		// The 4x4 texture is a placeholder; LoadImageIntoTexture resizes it to the downloaded
		// image.
		Texture2D textFb2 = new Texture2D(4, 4, TextureFormat.RGB24, false);
		yield return url;
		url.LoadImageIntoTexture(textFb2);
		ServerData.Instance.my_player.fb_ProfilePictureSpriteTexture2D = textFb2;
		ServerData.Instance.my_player.fb_ProfilePictureSprite = Sprite.Create(textFb2, new Rect(0, 0, textFb2.width, textFb2.height), new Vector2(0.5f, 0.5f), 100.0f);
		// The flag is set as soon as the texture step finishes; Update reads it to complete the
		// ready state.
		if( textFb2 != null){
			Debug.Log ("Working");
						isProfilePicLoaded = true;
				}
	}

	/// <summary>
	/// Public entry for UI images, which starts the helper coroutine so the caller need not.
	/// </summary>
	public void FBUserPictureLoad(string userId, Image image)
	{
		StartCoroutine(FBUserPictureLoadHelper(userId, image));
	}

	IEnumerator FBUserPictureLoadHelper(string userId, Image image)
	{
		WWW url = new WWW("https://graph.facebook.com/"+userId+"/picture?type=large");
		Texture2D textFb2 = new Texture2D(4, 4, TextureFormat.RGB24, false);
		yield return url;
		// On a download error the Image keeps its current sprite.
		if (string.IsNullOrEmpty(url.error)) {
			url.LoadImageIntoTexture(textFb2); 
			image.sprite = Sprite.Create(textFb2, new Rect(0, 0, textFb2.width, textFb2.height), new Vector2(0.5f, 0.5f), 100.0f);
		}
	}


	public void Notification_Basic()
	{
		// Opens a request dialog limited to 10 recipients with empty return data;
		// BasicAppRequestCallback only logs the outcome.
		FB.AppRequest (
			"Friend Smash is smashing! Check it out.",
			null,		// recipients
			null,       // filter
			null,       // Excluded
			10,         // max recipients
			string.Empty,         // dataState. data to be returned back
			"Play Friend Smash with me!",
			BasicAppRequestCallback
			);
	}
	
	void BasicAppRequestCallback (FBResult result)
	{
		Debug.Log ("appRequestCallback");
		if (result != null ) {
			Dictionary<string, object> data = Facebook.MiniJSON.Json.Deserialize (result.Text) as Dictionary<string, object>;
			
			object obj = 0;
			
			// "cancelled" is checked first, so a response carrying both keys is logged as
			// cancelled.
			if (data.TryGetValue ("cancelled", out obj))
			{
				Debug.Log ("Request cancelled");
			}
			else if (data.TryGetValue ("request", out obj)){
				Debug.Log ("Request sent");
			}
		}
	}
	
	
	public void OnBragClicked()
	{
		Debug.Log ("OnBragClicked");
		
		// Every text field is empty, so this dialog gets only the callback.
		FB.Feed(
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			null,
			BasicAppRequestCallback
			
			);
		
	}



	public void Brag_BattleWon()
	{
		//Login if not done with get player id
		if (FB.IsLoggedIn) {
			
			// PostBattle ignores the profile result; the request only sequences the post after a
			// valid session.
			FB.API (jsonRequestField, Facebook.HttpMethod.GET, PostBattle);
		} 
		else {
			
			FB.Init(SetInit, OnHideUnity);
			// Init runs SetInit, which may also call Login, while this call asks for
			// publish_actions with its own callback.
			FB.Login ("email,publish_actions,user_friends", BragBattleLoginCallBack);
		}
		
	}
	
	void BragBattleLoginCallBack(FBResult result)
	{
		if (FB.IsLoggedIn) {
			// The friend permission request and the post start together; the post does not wait
			// for it.
			LoginForFriends();
			PostBattle(result);
		}
	}
	
	
	void PostBattle (FBResult result)
	{
		string metaId = ServerData.Instance.pvpServerData.pvpOpponentData.targetMetaId;
		string opponentName = ServerData.Instance.pvpServerData.pvpOpponentData.targetName;
		string battleMessage = "I defeated " + opponentName + "!" + "\n" + "Join me in the battle against Wesen!";
		Debug.Log ("OnBragClicked");
		
		string bragMessage = string.Empty;
		// The opponent's brag text becomes an upper-cased caption when present, and the caption
		// stays empty otherwise.
		if (ServerData.Instance.pvpServerData.pvpOpponentData.bragMessage != null && ServerData.Instance.pvpServerData.pvpOpponentData.bragMessage != string.Empty) {
			bragMessage = ServerData.Instance.pvpServerData.pvpOpponentData.bragMessage.ToUpper ();
		}
		
		// Spaces are escaped so the card image address stays valid: "a b.png" becomes "a%20b.png".
		// The metaId from the opponent data selects the card.
		string imageStringWithUnescapedSpaces = ServerData.Instance.cardsMetaList [metaId].url.ToString ().Replace (" ", "%20");
		FB.Feed(ServerData.Instance.my_player.fb_id,
		        Values.facebookLink,
		        bragMessage,
		        "Grimm: Cards Of Fate",
		        battleMessage,
		        imageStringWithUnescapedSpaces,
		        string.Empty,
		        "Play Now!",
		        Values.facebookLink,
		        string.Empty,
		        null,
		        BasicAppRequestCallback
		);
	}
	
	
	public void Brag_NewAvatar()
	{
		//Login if not done with get player id
		if (FB.IsLoggedIn) {
			
			FB.API (jsonRequestField, Facebook.HttpMethod.GET, PostAvatar);
		} 
		else {
			FB.Init(SetInit, OnHideUnity);
			FB.Login ("email,publish_actions,user_friends", BragAvatarLoginCallBack);
		}
	}
	
	void BragAvatarLoginCallBack(FBResult result)
	{
		if (FB.IsLoggedIn) {
			LoginForFriends();
			PostAvatar(result);
		}
	}
	
	void PostAvatar (FBResult result)
	{
		
		// The avatar meta's name goes into the message and its url becomes the image, with spaces
		// escaped the same way as in PostBattle.
		string metaId = ServerData.Instance.my_player.getAvatarMeta().name;
		string imageURL = ServerData.Instance.my_player.getAvatarMeta().url.ToString();
		string message = "I have teamed up with " + metaId + " to battle the creatures infecting Portland." + "\n" + "Join me in the fight against Wesen!";

		string imageStringWithUnescapedSpaces = imageURL.Replace (" ", "%20");

		Debug.Log ("OnBragClicked");
		
		FB.Feed(ServerData.Instance.my_player.fb_id,
		        Values.facebookLink,
		        "Grimm: Cards Of Fate",
		        "Grimm: Cards Of Fate",
		        message,
		        imageStringWithUnescapedSpaces,
		        string.Empty,
		        "Play Now!",
		        Values.facebookLink,
		        string.Empty,
		        null,
		        BasicAppRequestCallback
		        );

	}
	
	public void PublishGraph(string _connection, string _value)
	{
		Dictionary<string, string> Publish_Params = new Dictionary<string, string> ();
		// Posts one parameter named after the connection: ("score", "120") sends score=120 to
		// /me/score. The response is only logged.
		Publish_Params[_connection] = _value;
		
		FB.API("/me/" + _connection, Facebook.HttpMethod.POST, delegate(FBResult r) {
			
			Debug.Log ("Result: " + r.Text);
		}, Publish_Params);
		
	}
	
	
	void AddPopupMessage(string _message)
	{
		GameObject news;
		
		// Loads the panel prefab from Resources and writes the message into its first child
		// TextMesh.
		news = Instantiate(Resources.Load("Prefabs/UI_Utilities/FacebookMessagePanel")) as GameObject;
		news.GetComponentInChildren<TextMesh>().text = _message;
	}
	
	public void FBInviteFriend ()
	{
		// Leaves recipients, limits and action text null, so the SDK dialog lets the player choose
		// friends.
		FB.AppRequest(
			"Join me in Grimm.",				// msg
			null,		// recipients --you can select which friends to get notified
			null,       // filter
			null,       // Excluded users
			null,       // max recipients
			null,         // dataState. data to be returned back
			null,   // call to action text
			new FacebookDelegate(InviteCallBack)
			);
	}
	
	public void InviteCallBack(FBResult result)
	{
		if (result != null ) {
			Debug.Log ("INVITE CALL BACK");
			Dictionary<string, object> data = Facebook.MiniJSON.Json.Deserialize (result.Text) as Dictionary<string, object>;
			object requestId = 0;
			// The "to" entry holds the chosen recipients and is only logged.
			if (data.TryGetValue ("to", out requestId))
			{
				Debug.Log ("Request sent to: " + requestId);
			}
			
		}
	}
	
	
}
