/*
 * Shows a modal dialog that grows from half size to full size, and is set up through Init in one
 * of three ways: a prompt with an action button, a store prompt when no action is given, or a
 * message with an OK button. Init adds listeners to the action, buy, close and OK buttons. The
 * action and close buttons end in DestroyPanel, which plays a click sound if one was found at
 * Start and then destroys the whole dialog. The Facebook button stays visible only if the player
 * is logged into Facebook and facebookShareAvatar is set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class ConfirmationManager : MonoBehaviour {
	public RectTransform messagePanel;
	public Text mainMessage;
	public Button actionButton;
	public Button closeButton;
	public Button buyButton;
	public Button okButton;
	public Image currencyImg;
	public Text amountText;

	public Sprite silverSprite;
	public Sprite goldSprite;

	public GameObject facebookButton;
	public bool facebookShareAvatar;

	/// <summary>
	/// Looked up by the object name "soundObj" in Start; it stays null if that object is absent,
	/// which is why DestroyPanel checks it.
	/// </summary>
	private GameSound sounds;
		
	void Start(){
		StartCoroutine(OpenMessagePanel());

		if(!ServerData.Instance.my_player.fb_loggedIn || !facebookShareAvatar)
		{
			facebookButton.SetActive(false);
		}

		if(GameObject.Find("soundObj") != null){
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}
	
	IEnumerator OpenMessagePanel(){
		messagePanel.localScale = new Vector3(0.5f,0.5f,0.5f);
		// MoveTowards lands exactly on Vector3.one without overshooting, so the exact comparison
		// ends the loop; at 2 units per second, going from 0.5 to 1 takes about a quarter second.
		while(messagePanel.localScale.x!=1){
			messagePanel.localScale = Vector3.MoveTowards(messagePanel.localScale,Vector3.one,Time.deltaTime*2);
			yield return null;
		}
	}
	
	/// <summary>
	/// Init("Spend?", act, "gold", 50) keeps the action button. Init("Hi", null, "silver") shows
	/// the buy button with a "not enough silver" message. Init("Hi", act) with no currency or cost
	/// switches to the OK button.
	/// </summary>
	public void Init(string message, UnityAction action,  string currencyType = "", int cost = 0, string buttonName = ""){
		//back button = close button
		Util.AddCloseDialogToBackButton( () => DestroyPanel() );

		// An empty message keeps whatever text the dialog already shows.
		if(message != string.Empty){
			mainMessage.text = message;
		}

		okButton.gameObject.SetActive(false);

		buyButton.onClick.AddListener( () => 
                               {
									OpenStore();
                               });

		if(action != null){
			actionButton.onClick.AddListener(action);
			// Added after the caller's listener, so every action click also closes the dialog.
			actionButton.onClick.AddListener( () => 
			{
				DestroyPanel();
			});
			buyButton.gameObject.SetActive(false);
		}else{
			actionButton.gameObject.SetActive(false);
			buyButton.gameObject.SetActive(true);
			if(currencyType != string.Empty){
				mainMessage.text = "You don't have enough "+currencyType+". Go to Store to purchase";
			}
		}

		closeButton.onClick.AddListener( () => 
		{
			DestroyPanel();
		});

		switch(currencyType){
		// The default case shares the gold branch, so an empty or unknown currency shows the gold
		// sprite.
		case "gold": default:
			currencyImg.sprite = goldSprite;
			break;
		case "silver":
			currencyImg.sprite = silverSprite;
			break;
		}

		if(cost!=0){
			amountText.text = cost.ToString();
		}

		// With no action, currency or cost, only the close button remains.
		if(action == null && currencyType == string.Empty && cost == 0){
			actionButton.gameObject.SetActive(false);
			buyButton.gameObject.SetActive(false);
		}

		// This overrides the earlier setup. The OK button gets only the action, with no
		// DestroyPanel listener, so clicking it leaves the dialog open.
		if(action != null && currencyType == string.Empty && cost == 0){
			actionButton.gameObject.SetActive(false);
			okButton.gameObject.SetActive(true);
			okButton.onClick.AddListener(action);
			buyButton.gameObject.SetActive(false);
		}
		
		// Relabels only the OK button, even in cases where it is hidden.
		if(buttonName != string.Empty){
			okButton.GetComponentInChildren<Text>().text = buttonName;
		}
	}
	
	public void OpenStore(){
		Util.loadScene(Values.scenes[Values.scn_storeScreen]);
	}
	
	public void DestroyPanel(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		
		Destroy(gameObject);
	}

	public void OnButton_FacebookPost()
	{
		ServerData.Instance.FB_connect.Brag_NewAvatar();
	}
}
