/*
 * Shows the local player's profile and lets them change their username. Update waits until the
 * server's player record is valid and then calls init once to fill in the name, lock count, cards
 * out of inventory slots, power-up totals and the Facebook picture. OnButton_ChangeName sends the
 * typed name off for validation and locks the field. The answer comes back through the static
 * isNameValid or isNameInvalid flags, which Update checks and clears each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfilePanel : MonoBehaviour {

	ServerData srvr;

	public Text[] match3Totals;
	public Text[] memTotals;
	public Text lockTotal;
	public Text cardTotal;
	public Text username;
	bool isReady;
	public GameObject nameObject;
	public InputField nameInputField;
	public Button nameYesButton;
	public GameObject nameTakenObject;
	/// <summary>
	/// Only cleared in this class; when Update sees it true it applies the typed name, hides the
	/// name dialogs and refreshes the top bar.
	/// </summary>
	public static bool isNameValid;
	public static bool isNameInvalid;
	
	GameSound sounds;

	public TopBar_Canvas topBar;

	public Image facebookImage;

	/// <summary>
	/// Lets Update copy the profile sprite into facebookImage once, after a picture that was still
	/// loading during init arrives.
	/// </summary>
	bool runOnce;
	
	public void init()
	{
		runOnce = true;
		isNameValid = false;
		isNameInvalid = false;
		srvr = ServerData.Instance;

		if(GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
		username.text = srvr.my_player.username;
		lockTotal.text = srvr.my_player.locks.ToString();
		cardTotal.text = srvr.my_player.GetCardTotal() + "/" + srvr.my_player.inventorySlot;
		
		// The confirm button stays off while the field is empty or holds the current name, so
		// retyping the existing name cannot be submitted.
		nameInputField.onValueChange.AddListener((string a) => {
			
			if(nameInputField.text == srvr.my_player.username || nameInputField.text == string.Empty)
			{
				nameYesButton.interactable = false;
			}
			else
			{
				nameYesButton.interactable = true;
			}

		});
		
		// One running index fills match3Totals with elite counts first and then common counts.
		// With 3 elite and 4 common values, slots 0 to 2 get elite and 3 to 6 get common, so the
		// array needs a slot for every value.
		int count = 0;
		

		foreach(int i in srvr.my_player.m3ElitePowerUps)
		{
			match3Totals[count].text = i.ToString();
			count++;
		}
		
		foreach(int i in srvr.my_player.m3CommonPowerUps)
		{
			match3Totals[count].text = i.ToString();
			count++;
		}
		
		count = 0;
		
		foreach(int i in srvr.my_player.memElitePowerUps)
		{
			memTotals[count].text = i.ToString();
			count++;
		}
		
		foreach(int i in srvr.my_player.memCommonPowerUps)
		{
			memTotals[count].text = i.ToString();
			count++;
		}

		if(srvr.my_player.fb_loggedIn)
		{
			facebookImage.gameObject.SetActive(true);

			if(srvr.my_player.fb_ProfilePictureSprite != null)
			{
				facebookImage.sprite = srvr.my_player.fb_ProfilePictureSprite;
			}
			else
			{
				// The sprite this loads is picked up later by the runOnce check in Update.
				StartCoroutine(ServerData.Instance.FB_connect.FBUserPictureLoad(ServerData.Instance.my_player.fb_id));
			}
		}
		else
		{
			facebookImage.gameObject.SetActive(false);
		}
	}
	
	void Update () {
		
		if(srvr == null)
		{
			srvr = ServerData.Instance;
		}
		
		// isReady is never reset, so init runs at most once for this component.
		if(srvr.my_player.isValid && !isReady)
		{
			isReady = true;
			init();
		}
		
		if(isNameValid)
		{
			isNameValid = false;
			srvr.my_player.setUserName(nameInputField.text);
			nameInputField.interactable = true;
			nameTakenObject.SetActive(false);
			nameObject.SetActive(false);
			username.text = srvr.my_player.username;
			topBar.ChangeName();
			// After a rename, an open chat connection is dropped, with canDisconnectChat set
			// before the call.
			if(ServerData.Instance.chatConnected)
			{
				ServerData.Instance.canDisconnectChat = true;
				ServerData.Instance.chatClient.Disconnect();
			}
		}
		
		if(isNameInvalid)
		{
			isNameInvalid = false;
			nameTakenObject.SetActive(true);
			nameInputField.interactable = true;
		}

		if(srvr.my_player.fb_ProfilePictureSprite != null && runOnce)
		{
			facebookImage.sprite = srvr.my_player.fb_ProfilePictureSprite;
			runOnce = false;
		}
	}
	
	public void OnButton_EditName()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}

		nameInputField.text = srvr.my_player.username;
	}

	public void OnButton_ChangeName()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}

		// The field stays locked until Update sees one of the result flags and unlocks it.
		srvr.ValidateUsername(nameInputField.text);
		nameInputField.interactable = false;
		nameTakenObject.SetActive(false);
	}
	
	void OnDisable()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}
	}
}
