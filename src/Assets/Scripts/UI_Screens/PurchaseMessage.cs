/*
 * Shows a confirmation dialog for spending gold or silver on an energy or battle-point refill, and
 * runs the caller's action only when the player can afford it. init fills the text, raises the top
 * bar blocker and routes the back button to OnButtonNo. OnButtonYes either runs the action or
 * opens the top bar's store for the missing currency, then closes through OnButtonNo, which lowers
 * the blocker and restores the back button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PurchaseMessage : MonoBehaviour {
	
	public Text descText;
	public Text costText;
	public Image costImage;
	public Sprite[] costImages;
	
	storePriceTypes priceType;
	storePackType purchasingType;
	
	TopBar_Canvas topBar;

	UnityAction action;
	
	int cost;

	public Text buyButtonText;

	public void init(storePriceTypes _priceType, storePackType _purchasingType, int _cost, UnityAction _action)
	{
		Util.AddCloseDialogToBackButton (OnButtonNo);
		this.gameObject.SetActive (true);

		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ();

		if(topBar)
		{
			topBar.blocker.SetActive(true);
		}

		priceType = _priceType;
		purchasingType = _purchasingType;
		cost = _cost;
		// The enum's integer value indexes costImages, so the array order must follow
		// storePriceTypes.
		costImage.overrideSprite = costImages [(int)priceType];
		
		action = _action;

		string message = "Would you like to spend "+cost+" "+priceType+" to refill your ";

		if(purchasingType == storePackType.energy)
		{
			message += "<color=#06C32E> energy </color>?";
		}
		else if(purchasingType == storePackType.bp)
		{
			message += "<color=#C32D06> battle points </color>?";
		}

		descText.text = message;

		buyButtonText.text = cost.ToString ();
	}

	public void OnButtonYes()
	{
		if(priceType == storePriceTypes.gold && cost > ServerData.Instance.my_player.gold)
		{
			topBar.storeMessage.init (storePackType.gold, 1);
		}
		else if(priceType == storePriceTypes.silver && cost > ServerData.Instance.my_player.silver)
		{
			topBar.storeMessage.init (storePackType.silver, 1);
		}
		else
		{
			action ();
		}

		// Reached on every path, so the dialog closes even when the store offer is opened instead
		// of the action.
		OnButtonNo ();
	}
	
	public void OnButtonNo()
	{

		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ();

		if(topBar)
		{
			topBar.blocker.SetActive(false);
			if(topBar.sounds)
			{
				topBar.sounds.PlayButtonSound();
			}
		}

		Util.ResetPhysicalBackButton ();
		this.gameObject.SetActive (false);
	}

}
