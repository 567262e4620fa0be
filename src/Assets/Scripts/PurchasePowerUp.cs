/*
 * Sells one power-up pack for in-game gold or silver and, when the player cannot afford it, offers
 * a real-money currency pack instead. Init fills the display from a StoreData entry and chooses
 * the fallback real-money item. PurchaseButton deducts currency, adds to the player's match-3
 * power-up counts, records the granted amounts in m3Elites and m3Commons, and hands them to
 * InitPowerUpReward to build reward tiles, which ClaimButton later clears. LoadStore sets a flag
 * that Update consumes on a later frame to start the store purchase. Init must run first, since
 * the other methods read storeData and realMoneyStoreItem.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PurchasePowerUp : MonoBehaviour {

	//display
	public Sprite goldSprite;
	public Sprite silverSprite;
	public Image currencyImage;
	public Text currencyAmount;
	public Text desc;
	public PowerUpMenu powerUpMenu;
	public GameObject powerUpRewardPanel;
	public GameObject m3PowerUp_Panel;
	public GameObject memPowerUp_Panel;
	public GameObject m3ParentPanel;
	public GameObject memParentPanel;
	public GameObject powerUp;

	public Text totalGoldOwned;
	public Text totalSilverOwned;
	public Image storeCurrencyImage;
	public GameObject notEnoughMessage;
	public Button storeButton;
	public FloatingPanel floatPanel;

	//power up
	public Image powerUpImage;
	public Text messageText;
	public Text powerUpAmountText;

	//not enough message
	public Text usdAmountText;

	//rewards
	private int[] m3Elites;
	private int[] m3Commons;
	private int[] memElites;
	private int[] memCommons;

	private StoreData storeData;
	/// <summary>
	/// Currency pack offered by OpenNotEnoughMessage and LoadStore; chosen in Init.
	/// </summary>
	private StoreData realMoneyStoreItem;
	private string powerUpName;
	private bool isElite;
	private bool isMatch3;

	//real money purchase
	private PurchasableItem purchasableItem;
	/// <summary>
	/// Set by LoadStore and cleared in Update, so the store call runs from Update rather than from
	/// LoadStore itself.
	/// </summary>
	private bool startPurchase;

	/// <summary>
	/// Shows the pack's price, currency icon and name, loads the power-up sprite from Resources by
	/// name, and resolves realMoneyStoreItem for the not-enough flow.
	/// </summary>
	public void Init(StoreData storeData, string powerUpName, bool isElite){
		totalGoldOwned.text = ServerData.Instance.my_player.gold.ToString ();
		totalSilverOwned.text = ServerData.Instance.my_player.silver.ToString ();

		this.storeData = storeData;
		this.powerUpName = powerUpName;
		this.isElite = isElite;

		if(storeData.priceType == storePriceTypes.gold){
			currencyImage.sprite = goldSprite;
		}else if(storeData.priceType == storePriceTypes.silver){
			currencyImage.sprite = silverSprite;
		}

		currencyAmount.text = storeData.price.ToString ();
		desc.text = storeData.packName;

		string powerUpImgPath = "Sprites/PowerUp/" + powerUpName;
		Sprite sprite = Resources.Load<Sprite>(powerUpImgPath);
		powerUpImage.sprite = sprite; 
		string newString = ModifyText (storeData.packName, " random ");

		int amount;
		if (isElite) {
			amount = storeData.elitePowerUps;
		} else {
			amount = storeData.commonPowerUps;
		}

		// The count comes from the elite or common field depending on isElite, e.g. elitePowerUps
		// = 5 shows "x5?".
		powerUpAmountText.text = "x" + amount.ToString() + "?";

		messageText.text = "purchase ";


		// The first store entry whose packId matches Values.powerUpPurchasePackId wins.
		foreach (StoreData item in ServerData.Instance.store.storeData) {

			if(item.packId == Values.powerUpPurchasePackId){
				
				realMoneyStoreItem = item;
				break;
			}
		}

		// Otherwise the gold-type pack with the smallest itemValue is used, e.g. values 500, 100,
		// 1200 sort so 100 is picked; with no gold packs list[0] throws
		// ArgumentOutOfRangeException.
		if (realMoneyStoreItem == null) {

			List<StoreData> list = new List<StoreData> ();

			//search gold item, if not, will default to the first item
			foreach (StoreData item in ServerData.Instance.store.storeData) {

				if(item.type == storePackType.gold){
					
					list.Add(item);
				}
			}

			list.Sort (delegate(StoreData x, StoreData y) {
				return x.itemValue.CompareTo(y.itemValue);
			});

			realMoneyStoreItem = list[0];
		}
	}

	
	/// <summary>
	/// Currency is deducted only when the balance is at least the price; e.g. 100 gold against a
	/// price of 120 leaves the balance untouched and opens the not-enough message instead.
	/// </summary>
	public void PurchaseButton(){

		if(GameObject.Find("soundObj") != null){
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}

		bool connect = ServerData.Instance.CheckInternetConnected (true, EnableObject);
		if(connect){

			ServerData server = ServerData.Instance;

				bool enoughMoney = false;
				if (storeData.priceType == storePriceTypes.gold) {

					if (server.my_player.gold >= storeData.price) {

						enoughMoney = true;

						server.my_player.SubtractGold ((int)storeData.price);
						//#ANALYTICS
						Util.LogEvents (Values.al_purGoldPowerUp, null);
						Dictionary<string, object> goldParams = new Dictionary<string, object> ();
						goldParams.Add ("location", "powerUp");
						goldParams.Add ("amount", (int)storeData.price);
						Util.LogEvents (Values.al_goldSpent, goldParams);
					}

				} else if (storeData.priceType == storePriceTypes.silver) {

					if (server.my_player.silver >= storeData.price) {

						enoughMoney = true;

						server.my_player.SubtractSilver ((int)storeData.price);

						//#ANALYTICS
						Util.LogEvents (Values.al_purSilverPowerUp, null);
						Dictionary<string, object> silverParams = new Dictionary<string, object> ();
						silverParams.Add ("location", "powerUp");
						silverParams.Add ("amount", storeData.price);
						Util.LogEvents (Values.al_silverSpent, silverParams);
					}
				}

				// Finds the slot by matching the name in the elite or common match-3 list;
				// powerUpIndex stays -1 when nothing matches, and isMatch3 is only ever set to
				// true here.
				int powerUpIndex = -1;
				if (this.isElite) {

					for (int i = 0; i < Values.match3ElitePowerUp.Length; i++) {

						if (Values.match3ElitePowerUp [i] == this.powerUpName) {

							powerUpIndex = i;
							isMatch3 = true;
							break;
						}
					}
				} else { //common

					for (int i = 0; i < Values.match3CommonPowerUp.Length; i++) {

						if (Values.match3CommonPowerUp [i] == this.powerUpName) {

							powerUpIndex = i;
							isMatch3 = true;
							break;
						}
					}
				}

				if (enoughMoney) {

					floatPanel.Init (this.storeData.priceType, (int)this.storeData.price);

					// Fresh zero-filled arrays sized to the player's lists, so only the bought
					// slot is nonzero and InitPowerUpReward shows just that one tile.
					m3Commons = new int[server.my_player.m3CommonPowerUps.Count];
					m3Elites = new int[server.my_player.m3ElitePowerUps.Count];
					if (this.isElite) {
						if (this.isMatch3) {
							m3Elites[powerUpIndex] = storeData.elitePowerUps;
							server.my_player.m3ElitePowerUps [powerUpIndex] = server.my_player.m3ElitePowerUps [powerUpIndex] + storeData.elitePowerUps;
							Debug.Log ("UPDATED: " + server.my_player.m3ElitePowerUps [powerUpIndex]);
						}
					} else {
						if (this.isMatch3) {
							m3Commons[powerUpIndex] = storeData.commonPowerUps;
							server.my_player.m3CommonPowerUps [powerUpIndex] = server.my_player.m3CommonPowerUps [powerUpIndex] + storeData.commonPowerUps;
							Debug.Log ("UPDATED: " + server.my_player.m3CommonPowerUps [powerUpIndex]);
						}
					}

					// The menu counts are refreshed and reward tiles built before the player is
					// saved.
					this.powerUpMenu.UpdatePowerUpCount ();
					this.powerUpMenu.storeMessage.gameObject.SetActive (false);
					InitPowerUpReward ();
					server.my_player.savePlayer ();

				} else {
					OpenNotEnoughMessage ();
				}
			

		}else{
			//if canceled, close the store message
			powerUpMenu.storeMessage.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// For each nonzero slot, clones the powerUp template, labels it with name and amount on two
	/// lines, sets its sprite and parents it under m3PowerUp_Panel; m3ParentPanel is shown only if
	/// some slot is nonzero.
	/// </summary>
	public void InitPowerUpReward(){


		powerUpRewardPanel.SetActive (true);

		for (int i = 0; i < m3Elites.Length; i++) {


			if (m3Elites [i] > 0) {

				m3ParentPanel.SetActive (true);

				GameObject powerUpObj = (GameObject)Instantiate (powerUp);
				powerUpObj.SetActive (true);
				string name = Values.match3ElitePowerUp [i] + "\n" + m3Elites [i].ToString ();
				powerUpObj.GetComponentInChildren<Text> ().text = name;
				powerUpObj.GetComponentInChildren<Image> ().sprite = Store_Canvas.PowerUpSprite (true, i, false);
                // Passing false keeps the clone's local layout relative to the new parent instead
                // of its world position.
                powerUpObj.transform.SetParent(m3PowerUp_Panel.transform, false);
			}

		}

		for (int i = 0; i < m3Commons.Length; i++) {

			if (m3Commons [i] > 0) {

				m3ParentPanel.SetActive (true);

				GameObject powerUpObj = (GameObject)Instantiate (powerUp);
				powerUpObj.SetActive (true);
				string name = Values.match3CommonPowerUp [i] + "\n" + m3Commons [i].ToString ();
                powerUpObj.GetComponentInChildren<Text>().text = name;
                powerUpObj.GetComponentInChildren<Image>().sprite = Store_Canvas.PowerUpSprite(false, i, false);
				powerUpObj.transform.SetParent (m3PowerUp_Panel.transform, false);
			}

		}

	}

	/// <summary>
	/// Clears the reward tiles, hides this panel and the reward panel, and re-enables the match-3
	/// symbol if a match-3 board is attached.
	/// </summary>
	public void ClaimButton(){
		if(GameObject.Find("soundObj") != null){
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}

		ResetPowerUpRewardPanel ();
		gameObject.SetActive (false);
		powerUpRewardPanel.SetActive (false);

		if (powerUpMenu.match3 != null) {

			powerUpMenu.match3.EnableDisableSymbol (true);
		}

		Util.LogEvents (Values.al_inGamePowerUpPurCancel, null);
	}

	/// <summary>
	/// Only active children are destroyed, so an inactive template placed inside a panel survives
	/// repeated purchases.
	/// </summary>
	public void ResetPowerUpRewardPanel(){
        foreach(Transform child in m3PowerUp_Panel.transform){
          if(child.gameObject.activeInHierarchy)
            GameObject.Destroy(child.gameObject);
        }

        foreach(Transform child in memPowerUp_Panel.transform){
          if(child.gameObject.activeInHierarchy)
            GameObject.Destroy(child.gameObject);
        }
	}

	/// <summary>
	/// Shows the real-money pack's dollar price and a currency-specific label, and records the
	/// matching store tab in Values.currStoreTab.
	/// </summary>
	public void OpenNotEnoughMessage(){

		if (storeData != null) {
			
			notEnoughMessage.SetActive (true);
			usdAmountText.text = "$" + realMoneyStoreItem.price;

			if(storeData.priceType == storePriceTypes.gold){
				storeCurrencyImage.sprite = goldSprite;
				// GetChild(4) depends on the child order inside notEnoughMessage.
				notEnoughMessage.transform.GetChild (4).GetComponent<Text>().text = "Purchase " + realMoneyStoreItem.itemValue + " Gold Now!";
				Values.currStoreTab = (int)Values.storeItemType.gold;
			}else if(storeData.priceType == storePriceTypes.silver){
				storeCurrencyImage.sprite = silverSprite;
				notEnoughMessage.transform.GetChild (4).GetComponent<Text>().text = "Purchase " + realMoneyStoreItem.itemValue + " Silver Now!";
				Values.currStoreTab = (int)Values.storeItemType.silver;
			}

		}
	}

	/// <summary>
	/// Arms a purchase only when an item in uniBillData has the same Id as
	/// realMoneyStoreItem.packId; otherwise nothing happens.
	/// </summary>
	public void LoadStore(){

		bool connect = ServerData.Instance.CheckInternetConnected (true, null);
		if (connect) {

			foreach (PurchasableItem item in uniBillData.Instance.unibillItems) {

				if (item.Id == realMoneyStoreItem.packId) {
					
					Debug.Log ("RealMoneyPurchase");

					Store_Canvas.purchasedStoreData = realMoneyStoreItem;
					purchasableItem = item;
					startPurchase = true;
					break;
				}
			}
		}

	}

	/// <summary>
	/// Starts the purchase directly and logs the power-up pack's packId and price, then drops the
	/// item reference.
	/// </summary>
	public void BeginUnibill(){
		
		Unibiller.initiatePurchase (purchasableItem, ServerData.Instance.my_player.developerPayLoadString);
		Store_Canvas.isMakingPurchase = true;


		Dictionary<string, object> iapParams = new Dictionary<string, object> ();
		iapParams.Add ("packId", storeData.packId);
		iapParams.Add ("price", storeData.price);
		Util.LogEvents (Values.al_inAppPurchase, iapParams);


		purchasableItem = null;

	}

	/// <summary>
	/// Runs once per LoadStore call, passing the found item and realMoneyStoreItem to Store_Canvas,
	/// then hides the not-enough panel.
	/// </summary>
	void Update(){
		if (startPurchase) {

			startPurchase = false;
			Store_Canvas.BeginUnibill (this.purchasableItem, this.realMoneyStoreItem);
			this.notEnoughMessage.SetActive (false);

		}
	}

	public void CloseNotEnoughMessage()
	{
		notEnoughMessage.SetActive (false);
	}

	/// <summary>
	/// Inserts addedText after each digit followed by a space, e.g. "10 packs" with " random "
	/// gives "10  random packs"; each digit is collected once, so repeated digits do not insert
	/// twice.
	/// </summary>
	public string ModifyText(string orgText, string addedText){

		string newString = string.Empty;
		List<string> numbers = new List<string> ();

		for (int i = 0; i < orgText.Length; i++) {

			if (orgText[i] >= '0' && orgText[i] <= '9' && !numbers.Contains(orgText[i] + " ")) {
				numbers.Add(orgText[i] + " ");
			}
		}

		newString = orgText;
		foreach(string item in numbers){
			newString = newString.Replace(item, item + addedText);
		}

		return newString;
	}

	/// <summary>
	/// Acts only in the match-3 scene, re-enabling the symbol on the first Match3Mode found.
	/// </summary>
	public void EnableObject()
	{
		if (Application.loadedLevelName == Values.scenes [Values.scn_match3]) {

			Match3Mode match3Mode = FindObjectOfType (typeof(Match3Mode)) as Match3Mode;
			if (match3Mode != null) {
				match3Mode.EnableDisableSymbol (true);
			}
		}
	}
}
