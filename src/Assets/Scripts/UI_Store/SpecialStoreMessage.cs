/*
 * Runs a popup with three ways to get gold or energy: tweeting for gold on a cooldown, inviting
 * Facebook friends, or refilling energy with gold. Init shows the window, writes the reward
 * amounts and sets the tweet button from the time of the last tweet saved on the player.
 * TweetButton locks the buttons and starts the Twitter post coroutine, and one of the HandleTweet
 * methods then unlocks them; on success it records the time, credits the gold and restarts the
 * cooldown. Facebook invites go out at once when the player is logged in; otherwise a confirmation
 * panel offers to connect first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SpecialStoreMessage : MonoBehaviour {

	public Text tweetGoldText;
	public Text fbGoldText;
	public Text refillGoldText;
	
	public GenericMsgScr genericMessage;
	
	public Text messageText;
	public Text otherText;
	public Image img;
	
	public Button tweetButton;
	public Button refillButton;
	public Button fbButton;
	public Button closeButton;
	
	public GameObject timerPanel;
	public Text timerText;
	
	TopBar_Canvas topBar;
	GameSound sounds;

	void Start()
	{
		topBar = gameObject.GetComponentInParent<TopBar_Canvas> ();

		if(GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}

	void Update () {
		if(Input.GetKeyDown(KeyCode.Space))
		{
			Init();
		}
	}
	
	public void Init()
	{
		this.gameObject.SetActive(true);
		
		timerPanel.SetActive(false);
		
		tweetGoldText.text = "+" + Values.twitterGold.ToString();
		fbGoldText.text = "+" + Values.facebookGold.ToString();
		refillGoldText.text = Values.energy_refillCost.ToString();
		
		// Starts disabled, which also shows timerPanel; the cooldown branch below decides whether
		// it comes back on.
		EnableDisableTweetButton(false);

		if(Values.enableFacebookInvite)
		{
			EnableDisableFacebookButton(true);
		}
		else
		{
			EnableDisableFacebookButton(false);
		}
		
		if(Values.goldTweetTimer > 0)
		{
			DateTime currentServerTime = ServerData.Instance.GetCurrentServerTime();
			DateTime savedServerTime = ServerData.Instance.my_player.goldTweetedTime;

			// A saved time in 2014 or earlier enables tweeting at once, with no countdown.
			if(savedServerTime.Year <= 2014)
			{
				EnableDisableTweetButton(true);				
			}
			else
			{
				TimeSpan span = currentServerTime.Subtract(savedServerTime);
				float timeDiff = (float)span.TotalSeconds;
				// Seconds still left on the cooldown: with a 3600-second timer and 600 seconds
				// since the last tweet, the countdown starts at 3000.
				float goldTimer = Values.goldTweetTimer - timeDiff;

				ActivateTweetTimer(goldTimer);
			}
		}
		else{
			timerPanel.SetActive(false);
		}
	}
	
	public void CloseWindow()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}
		
		this.gameObject.SetActive(false);
	}

	public void RefillButton()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}

		CloseWindow ();
		
		// Gold is compared with the refill cost before anything is spent; with too little gold the
		// gold store offer opens instead.
		if(ServerData.Instance.my_player.gold >= Values.energy_refillCost)
		{
			topBar.PurchaseEnergy();
		}
		else
		{
			topBar.LoadStoreMessage(storePackType.gold, 1);
		}
	}
	
	public void TweetButton()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}

		// Random.Range with ints excludes the upper bound, so any index of tweetImages can be
		// picked; the chosen string is then the key into cardsMetaList.
		string url = Values.tweetImages[UnityEngine.Random.Range(0, Values.tweetImages.Count)];
		
		CardMeta meta = ServerData.Instance.cardsMetaList[url];
		
		string tweetMessage = Values.goldTweetMessage + " " + Values.twitterDownloadLink;
		
		topBar.InitMessage("Tweeting...", true);
		
		// The buttons stay locked until HandleTweetDone, HandleTweetFailed or
		// HandleTweetLogInFailed runs.
		EnableDisableButtons(false);
		
		StartCoroutine(TwitterUtil.PostImageFromURL(meta, tweetMessage));
	}
	
	public void HandleTweetDone()
	{
		// This saved server time is what Init later subtracts from the current server time to
		// resume the cooldown.
		ServerData.Instance.my_player.goldTweetedTime = ServerData.Instance.GetCurrentServerTime();
		
		EnableDisableButtons(true);
		
		EnableDisableTweetButton(false);
		
		string output = "Tweet posted. "+Values.twitterGold+" gold has been added to your account";
		
		topBar.InitMessage(output, false);
		
		ServerData.Instance.my_player.AddGold(Values.twitterGold);
		
		topBar.ChangeGold();
		
		// A successful tweet restarts the full cooldown.
		float goldTimer = Values.goldTweetTimer;
		
		ActivateTweetTimer(goldTimer);
	}
	
	public void HandleTweetFailed()
	{
		EnableDisableButtons(true);
		
		string output = "Tweet failed. Please try again";
		
		topBar.InitMessage(output, false);
	}
	
	public void HandleTweetLogInFailed()
	{
		EnableDisableButtons(true);
		
		string output = "Login failed. Please try again";
		
		topBar.InitMessage(output, false);
	}

	void EnableDisableButtons(bool enable)
	{
		tweetButton.interactable = enable;
		refillButton.interactable = enable;

		// With invites switched off, the Facebook button stays disabled even when enable is true.
		if(Values.enableFacebookInvite)
		{
			fbButton.interactable = enable;
		}
		else
		{
			fbButton.interactable = false;
		}

		closeButton.interactable = enable;
	}
	
	void ActivateTweetTimer(float tweetTimer)
	{
		timerPanel.SetActive(true);

		// When the countdown finishes, the tweet button turns back on, which also hides
		// timerPanel.
		StartCoroutine(Util.CountDown(tweetTimer, timerText, () => {
			EnableDisableTweetButton(true);
		}, string.Empty));
	}
	
	public void EnableDisableTweetButton(bool enable)
	{
		tweetButton.interactable = enable;
		
		// GetComponentsInChildren includes the button's own Image, so the whole button fades
		// together.
		Image[] imgs = tweetButton.gameObject.GetComponentsInChildren<Image>();
		
		float opacity = 0.0f;
		
		// timerPanel is shown exactly while the tweet button is disabled.
		if(enable)
		{
			opacity = 1f;
			
			timerPanel.SetActive(false);
		}
		else
		{
			// Disabled buttons are drawn at 75% opacity rather than hidden.
			opacity = 0.75f;
			
			timerPanel.SetActive(true);
		}
		
		
		foreach(Image img in imgs)
		{
			Debug.Log(img.sprite.name);
			img.color = new Color(1, 1, 1, opacity);
		}
	}

	public void EnableDisableFacebookButton(bool enable)
	{
		fbButton.interactable = enable;
		
		Image[] imgs = fbButton.gameObject.GetComponentsInChildren<Image>();
		
		float opacity = 0.0f;
		
		if(enable)
		{
			opacity = 1f;
		}
		else
		{
			opacity = 0.75f;
		}
		
		
		foreach(Image img in imgs)
		{
			Debug.Log(img.sprite.name);
			img.color = new Color(1, 1, 1, opacity);
		}
	}
	
	public void FBInviteFriend()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}

		// Logged-in players send the app request at once, to at most 100 recipients; others are
		// asked to connect first.
		if(ServerData.Instance.my_player.fb_loggedIn)
		{
			FB.AppRequest(
				message: "Join me in the fight against Wesen.",
				maxRecipients: 100,
				data: string.Empty,
				title: "Play Grimm: Cards Of Fate with me!",
				callback: FriendInviteCallback
				);
		}
		else
		{
			// The panel is parented to this window, and LogInFacebook destroys it once the player
			// chooses to connect.
			GameObject confPanel = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(this.gameObject.transform, false);
			
			ConfirmationManager confMngr = confPanel.GetComponent<ConfirmationManager>();
			confMngr.facebookShareAvatar = true;
			
			confMngr.Init("Would you like to connect this account with facebook?", () => 
			              {
				LogInFacebook(confPanel);
			}, string.Empty, 0, "CONNECT");
		}
	}

	void FriendInviteCallback(FBResult result)
	{
		// Success needs a non-null result whose parsed JSON holds a non-empty "to" list; each id
		// in it is saved as an invite before the message is shown.
		bool valid = true;
		
		Debug.Log("appRequestCallback");
		
		if(result != null)
		{
			var responseObject = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
			
			List<object> friendIds = new List<object>();
			
			if (responseObject != null && responseObject.ContainsKey("to"))
			{
				friendIds = (List<object>)responseObject["to"];
			}
			else
			{
				friendIds = new List<object>();
				valid = false;
			}
			
			if(friendIds.Count <= 0)
			{
				valid = false;
			}
			
			foreach (var friendId in friendIds)
			{
				ServerData.Instance.my_player.SaveToFacebookInvites(friendId.ToString());
			}
		}
		else
		{
			valid = false;
		}
		
		string output = string.Empty;
		
		if(valid)
		{
			output = "Request Sent. You will receive 100 gold if your invited friend installs the game and connects to Facebook";
		}
		else
		{
			output = "Request Failed.Try again";
		}
		
		topBar.InitMessage(output, false);
	}

	void LogInFacebook(GameObject gO)
	{
		// Starts the Facebook connection, then removes the confirmation panel and returns the back
		// button to its default behaviour.
		ServerData.Instance.FB_connect.init ();
		
		Destroy (gO);
		Util.ResetPhysicalBackButton ();
	}
}
