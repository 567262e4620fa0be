/*
 * Drives one store tile: init fills its picture, title, description, price and sale state from a
 * StoreData entry, and Update keeps a sale countdown running until it expires. Pressing the tile
 * does not buy anything; OnButtonPress fills the Store_Canvas yes/no panel with this pack's name,
 * text and price and hands the StoreData to the canvas. BeginUnibill starts the store purchase,
 * sets the static Store_Canvas.isMakingPurchase flag and logs the pack id and price.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class Store_Object : MonoBehaviour {
	public StoreData storeData;
	Store_Canvas storeCanvas;
	ServerData srvr;

	public Image image;
	public Text titleText;
	public Text descText;
	public Image costTextImage;
	public Text costText;

	public Button buyButton;

	private bool isSale;

	public Text saleText;
	public GameObject saleTimer;
	public Image saleTextImage;
	public Text saleTimerText;
	public Image saleStrikethrough;
	public GameObject saleImage;

	private string timer;

	TopBar_Canvas topBar;

	public GameObject featuredPanel;
	GameSound sounds;

	bool makePurchase;

	public GameObject loadWindow;
	public Text percText;
	
	bool startPurchase;
	public Text bonusText;
	public Image bestValueImg;

	PurchasableItem purchasableItem;

	void Start()
	{
		srvr = ServerData.Instance;

		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ();
		
		if(GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}
	
	void Update () 
	{		
		if(isSale)
		{
			// CountdownGenerator returns null once saleTime has passed, which turns the sale
			// display off and ends these per-frame updates.
			timer = Util.CountdownGenerator(storeData.saleTime);

			if(timer != null)
				saleTimerText.text = timer;
			else
				ActivateSale(false);
		}
	}

	/// <summary>
	/// Switches the countdown, the sale badge and the strikethrough over the old price together
	/// with the isSale flag.
	/// </summary>
	void ActivateSale(bool isOn)
	{
		isSale = isOn;
		saleTimer.SetActive (isOn);
		saleImage.SetActive (isOn);
		saleStrikethrough.enabled = isOn;
	}

	public void init(StoreData data, Sprite costSprite, Sprite rewardSprite, Store_Canvas sc)
	{
		srvr = ServerData.Instance;

		this.gameObject.SetActive (true);
		storeCanvas = sc;
		
		storeData = data;
		
		// Gold packs prefer a bundled sprite under Resources/Sprites/Store and fall back to
		// loading imgUri; with no URI the image is left as it was. Other pack types use the
		// rewardSprite passed in.
		if (data.storeType == storePackType.gold) 
		{
			string imgPath = "Sprites/Store/"+data.imgName;
			Sprite sprite = null;
			
			sprite = Resources.Load<Sprite>(imgPath);
			
			if(sprite == null)
			{
				Uri imgUri = data.imgUri;
				if(imgUri != null)
				{
					srvr.loadImageToObj(true, null, image, imgUri);
				}
			}
			else
			{
				image.overrideSprite = sprite;
			}
			
		} 
		else 
		{
			image.overrideSprite = rewardSprite;
		}
		
		// Without a cost sprite the currency icon beside the price is hidden, and the sale icon
		// keeps its previous sprite.
		if(costSprite != null)
		{
			costTextImage.overrideSprite = costSprite;
			saleTextImage.overrideSprite = costSprite;
		}
		else
		{
			costTextImage.enabled = false;
		}

		if(storeData.isFeatured)
		{
			featuredPanel.SetActive(true);
		}

		// Reset before checking onSale, so the sale display reflects only this data.
		ActivateSale (false);

		titleText.text = data.packName;

		if(data.storeType == storePackType.gold)
		{
			descText.text = data.packDesc;
		}
		else
		{
			descText.text = data.bundleName;
		}

		if(data.onSale)
		{
			ActivateSale(true);
		}

		// On sale, costText shows the price under the strikethrough, saleText shows packDesc and
		// the title switches to saleDesc; off sale, costText is cleared and saleText shows the
		// price in black.
		if(data.priceType == storePriceTypes.realMoney)
		{
			if(isSale)
			{
				costText.text = "$" + data.price + " " + data.moneyType;
				saleText.text = data.packDesc;
				titleText.text = data.saleDesc ?? String.Empty;
				
				// For example, itemValue 150 and saleItemValue 100 give 1.5 × 10 = 15, shown as
				// "15% MORE!"; a result of 0 leaves percText untouched.
				int perc = (int)(((float)data.itemValue / (float)data.saleItemValue) * 10f);
				if(perc > 0)
					percText.text = perc + "% MORE!";
			}
			else
			{
				costText.text = String.Empty;
				saleText.color = Color.black;
				saleText.text = "$" + data.price + " " + data.moneyType;
			}
		}
		else
		{
			if(isSale)
			{
				costText.text = data.price.ToString();
				saleText.text = data.packDesc;
				titleText.text = data.saleDesc ?? String.Empty;

				int perc = (int)(((float)data.itemValue / (float)data.saleItemValue) * 10f);
				if(perc > 0)
					percText.text = perc + "% MORE!";
			}
			else
			{
				costText.text = String.Empty;
				saleText.color = Color.black;
				saleText.text = data.price.ToString();
			}
		}

		// Either field may be unassigned; a null field is skipped.
		if(bonusText != null)
		{
			if(data.bonusText != null)
			{
				bonusText.text = data.bonusText;
			}
			else
			{
				bonusText.text = string.Empty;
			}
		}

		if(bestValueImg != null)
		  bestValueImg.gameObject.SetActive (data.bestValue);
	}
	
	public void OnButtonPress()
	{
		if(sounds)
		{
			sounds.PlayButtonSound();
		}
		
		if(storeCanvas && storeCanvas.isTutorialModeOn)
		{
			storeCanvas.genericMessage.close();
		}
		
		// Without an internet connection nothing further happens after the sound and tutorial
		// steps.
		bool isValid = ServerData.Instance.CheckInternetConnected ();
		
		if(isValid)
		{	
			// Activates the parent object of the cost image to open the yes/no panel, and points
			// the back button at CloseYesNoPanel.
			storeCanvas.yesNoCostImage.gameObject.transform.parent.gameObject.SetActive(true);
			Util.AddCloseDialogToBackButton (storeCanvas.CloseYesNoPanel);
			
			storeCanvas.yesNoTitleText.text = "Purchase \n";
			storeCanvas.yesNoTitleText.text += storeData.packName + "?";
			
			if(isSale)
			{
				storeCanvas.yesNoMessageText.text = storeData.saleDesc;
			}
			else
			{
				storeCanvas.yesNoMessageText.text = storeData.packDesc;
			}

			// Real-money packs show a dollar string with no currency icon; other packs show the
			// number next to this tile's cost sprite.
			if(storeData.priceType == storePriceTypes.realMoney)
			{
				storeCanvas.yesNoDollarCostText.text = "$" + storeData.price;
				storeCanvas.yesNoDollarCostText.gameObject.SetActive(true);
				storeCanvas.yesNoCostText.gameObject.SetActive(false);
				storeCanvas.yesNoCostImage.gameObject.SetActive(false);
			}
			else
			{	
				storeCanvas.yesNoCostText.text = storeData.price.ToString();
				storeCanvas.yesNoCostText.gameObject.SetActive(true);
				storeCanvas.yesNoCostImage.gameObject.SetActive(true);
				storeCanvas.yesNoDollarCostText.gameObject.SetActive(false);
				
				storeCanvas.yesNoCostImage.overrideSprite = costTextImage.overrideSprite;
			}
			
			storeCanvas.yesNoButton.interactable = true;
			storeCanvas.yesNoButton.gameObject.SetActive(true);
			
			// Hands this StoreData to the canvas, which keeps it after the panel has been filled.
			storeCanvas.storeData = storeData;

			// In tutorial mode the No button is disabled, so it cannot be pressed.
			if(storeCanvas.isTutorialModeOn)
			{
				storeCanvas.yesNoNoButton.interactable = false;
			}
		}
	}
	
	void BeginUnibill()
	{
		Unibiller.initiatePurchase (purchasableItem, ServerData.Instance.my_player.developerPayLoadString);
		Store_Canvas.isMakingPurchase = true;

		Dictionary<string, object> eventDictionary = new Dictionary<string, object>();
		eventDictionary.Add("packId", storeData.packId);
		eventDictionary.Add("price", storeData.price);
		Util.LogEvents(Values.al_inAppPurchase, eventDictionary);

		// The item is cleared once the purchase has been started.
		purchasableItem = null;
	}
}
