/*
 * Runs in-app purchases through Unibill, has a Parse Cloud function validate each receipt, then
 * updates the player's currency, the UI and analytics. InitUnibill subscribes the store event
 * handlers. A completed purchase is routed to AndroidValidation or AmazonValidation, depending on
 * ServerData.Instance.useAmazonIAP. Each of those pulls ids out of the receipt and calls
 * InAppValidation. The cloud reply is handled in a task continuation that only sets fields
 * (canAnimate, tryAgain, the *ValidFail flags). Update polls those fields each frame and does the
 * UI work. Every step reads the pack being bought from the static Store_Canvas.purchasedStoreData,
 * so that value must be set before a purchase starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Parse;

public class uniBillData : MonoBehaviour {

	/// <summary>
	/// Backing field for the lazily created singleton. It stays null until Instance is first read.
	/// </summary>
	private static uniBillData instance = null;

	public static uniBillData Instance
	{
		// The first read instantiates the "Prefabs/unibillObject" prefab and keeps its uniBillData
		// component. DontDestroyOnLoad keeps that object alive across scene loads, so the
		// subscribed event handlers and cached purchase state survive scene changes.
		get	{
			if( instance == null ) {
				GameObject instanceGO = Instantiate( Resources.Load( "Prefabs/unibillObject" ) ) as GameObject;
				instance = instanceGO.GetComponent<uniBillData>();
				DontDestroyOnLoad( instance.gameObject );
			}
			return instance;
		}
	}

	/// <summary>
	/// Set by InitUnibill so the Unibiller events are subscribed only once. Later calls return
	/// early, and handlers are never added a second time.
	/// </summary>
	public bool runOnce;
	//just in case this universal store window animates and destroys its object too fast, we will grab the storeData values here.
	public StoreData specialPack;
	/// <summary>
	/// Developer payload taken from the Google receipt's inner JSON. It is compared with
	/// my_player.developerPayLoadString.
	/// </summary>
	string devPayLoad;
	//receipt for the latest purchase
	string receiptString;
	string receiptSignature;
	/// <summary>
	/// Latest purchase event. ShowErrorMessage and AnimateAndSendAmplitudeEvents read its Receipt
	/// when writing purchase history.
	/// </summary>
	Unibill.PurchaseEvent pEvent;
	//purchase validation variables
	bool givePurchase;
	/// <summary>
	/// Each ValidFail flag is set by the validation path and consumed once by Update, which shows
	/// the matching store's rejection message.
	/// </summary>
	private bool appleValidFail = false;
	private bool amazonValidFail = false;
	private bool androidValidFail = false;
	/// <summary>
	/// InAppValidation caches these four references, so UpdatePlayer and
	/// AnimateAndSendAmplitudeEvents can use them after the cloud call returns.
	/// </summary>
	TopBar_Canvas topBar;
    PurchasePowerUp purchasePowerUp;
	PlayerData player;
	ServerData srvr;
	string amazonUserId = string.Empty;
	string amazonReceiptId = string.Empty;
	/// <summary>
	/// Seconds since the last validation request started, counted in Update while isValidating is
	/// true. When it reaches maxWaitTimer (10 s, about 600 frames at 60 fps), the "never returns"
	/// error is shown.
	/// </summary>
	float waitTimer = 0.0f;
	float maxWaitTimer = 10.0f;
	bool isValidating;
	/// <summary>
	/// Set by UpdatePlayer so the UI refresh and analytics run from Update, not from the task
	/// continuation.
	/// </summary>
	bool canAnimate = false;
	/// <summary>
	/// Set when the cloud call comes back as a Parse error. Update turns it into an error message.
	/// </summary>
	bool tryAgain = false;
	//list of unibill store items
	public List<PurchasableItem> unibillItems = new List<PurchasableItem>();

	/// <summary>
	/// Invoked on purchase failure or error when the current scene is not the home screen. On the
	/// home screen the YesNoWindow is closed instead.
	/// </summary>
	public System.Action callBackOnFail;

	/// <summary>
	/// Each flag is cleared before it is acted on, so every message or action happens once per set.
	/// Several flags set in the same frame are all handled in that frame, in the order written.
	/// </summary>
	void Update()
	{		
		if(givePurchase)
		{
			givePurchase = false;//a failsafe to prevent this update function from running twice simultaneously
			GiveProduct(receiptString, receiptSignature, pEvent);
		}
		if( canAnimate ) {
			canAnimate = false;
			AnimateAndSendAmplitudeEvents();
		}
		if( tryAgain ) {
			tryAgain = false;
			ShowErrorMessage( "SERVER RETURN FAULTED VALUE", "SOMETHING IS WRONG WITH IN-APP PURCHASE. PLEASE RESTART YOUR GAME" );
		}
		// The continuation clears isValidating when any reply arrives, which stops this timer. A
		// reply that comes after the timeout is still processed by the continuation.
		if( isValidating ) {
			waitTimer += Time.deltaTime;
			if( waitTimer >= maxWaitTimer ) {
				waitTimer = 0.0f;
				isValidating = false;
				ShowErrorMessage( "SERVER NEVER RETURNS", "SOMETHING IS WRONG WITH IN-APP PURCHASE. PLEASE RESTART YOUR GAME" );
			}
		}
		if( appleValidFail ) {
			appleValidFail = false;
			ShowErrorMessage( "APPLE VALIDATION REJECTED", "ITUNES WAS UNABLE TO VERIFY THIS PURCHASE" );
		}
		if( amazonValidFail ) {
			amazonValidFail = false;
			ShowErrorMessage( "AMAZON VALIDATION REJECTED", "AMAZON WAS UNABLE TO VERIFY THIS PURCHASE" );
		}
		if( androidValidFail ) {
			androidValidFail = false;
			ShowErrorMessage( "GOOGLE VALIDATION REJECTED", "GOOGLE WAS UNABLE TO VERIFY THIS PURCHASE" );
		}

	}
	/// <summary>
	/// isUniBillOn is set on every call, even repeated ones. Handler subscription and
	/// Unibiller.Initialise happen only on the first call.
	/// </summary>
	public void InitUnibill() {

		Debug.Log ("InitUnibill");
		ServerData.Instance.isUniBillOn = true;
		if (runOnce == true) {
			return;
		}
		Debug.Log("runOnce");
		runOnce = true;

			//Listen for events. Each of these returns the associated PurchaseEvent/PurchaseFailedEvent.
			Unibiller.onPurchaseCompleteEvent += (e)=>{
				if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ) {
					YesNoWindow dialogueWindow = FindObjectOfType( typeof(YesNoWindow) ) as YesNoWindow;
					if( dialogueWindow != null ) {
						dialogueWindow.DestroyObj();
					}
				}
				devPayLoad = string.Empty;
				receiptString = string.Empty;
				receiptSignature = string.Empty;
				pEvent = e;
				if( ServerData.Instance.useAmazonIAP == false ) {
					AndroidValidation(e);
				}
				else {
					AmazonValidation(e);
				}
				return;
			};

            

		//when it is safe to perform unibill API operations
		Unibiller.onBillerReady += (state) => {
				if(state != UnibillState.CRITICAL_ERROR)
				{
					Debug.Log("<color=#008000ff>BILLING SUCCESSFUL</color>");
					Debug.Log("Available items:");
					foreach(PurchasableItem item in Unibiller.AllPurchasableItems)
					{
						if(item.AvailableToPurchase)
						{
							Debug.Log (string.Join(" - ",
							                       new[] {item.localizedTitle,
								item.localizedDescription,
								item.isoCurrencySymbol,
								item.priceInLocalCurrency.ToString(),
								item.localizedPriceString}
							                       ));
						}

						unibillItems.Add (item);
					}
				} else {
				// On a critical error, the top bar shows Unibiller.Errors and a failed history
				// entry is saved with that text.
				Debug.LogError("UNIBILL CRITICAL ERROR \n" + state);
				if( GameObject.Find( "TopBar_Canvas" ) ) {
					GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage( "In app init error:" + Unibiller.Errors, false );
				}
		        ServerData.Instance.store.SavePurchaseHistory( false, "CRITICAL ERROR", Unibiller.Errors.ToString(), "CRITICAL ERROR " + Unibiller.Errors.ToString(), string.Empty ); 
			}
			};
		
		
		//use for non-consumable item
		Unibiller.onTransactionsRestored += (success) => {
				// Records the restore against whatever pack Store_Canvas.purchasedStoreData
				// currently holds. The success argument is not checked.
				ServerData.Instance.store.SavePurchaseHistory( false, Store_Canvas.purchasedStoreData.packId, Store_Canvas.purchasedStoreData.packDesc, string.Empty, "restored" );
			};

		//unibill failed to purchase.
		Unibiller.onPurchaseFailed += (e)=>{
			if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ) {
				YesNoWindow dialogueWindow = FindObjectOfType( typeof(YesNoWindow) ) as YesNoWindow;
				if( dialogueWindow != null ) {
					dialogueWindow.DestroyObj();
				}
			}
			else {
				if( callBackOnFail != null ) {
					callBackOnFail();
				}
			}

			Debug.Log( e.Reason );
			if( GameObject.Find( "TopBar_Canvas" ) ) {
				GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage( "Purchase Failed : " + e.Reason, false );
			}
			ServerData.Instance.store.SavePurchaseHistory( false, Store_Canvas.purchasedStoreData.packId, Store_Canvas.purchasedStoreData.packDesc, e.Reason.ToString(), string.Empty );
			};
		
		// Deferred and refunded purchases only show a message and save a history entry. Currency
		// is not changed.
		Unibiller.onPurchaseDeferred += (item) =>
		{
			if( GameObject.Find( "TopBar_Canvas" ) ) {
				GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage( "Purchase deferred blud: " + item.Id, false );
			}
			ServerData.Instance.store.SavePurchaseHistory( false, item.localizedTitle, item.localizedDescription, string.Empty, "deferred" );
			
		};
		
		Unibiller.onPurchaseRefunded += (item) =>
		{
			if( GameObject.Find( "TopBar_Canvas" ) ) {
				GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage( "Purchase refunded blud: " + item.Id, false );
			}
			ServerData.Instance.store.SavePurchaseHistory( false, item.localizedTitle, item.localizedDescription, string.Empty, "refunded" );
		};
		
			// Initialise starts the store connection. onBillerReady reports the outcome later.
			Unibiller.Initialise(null); //this starts initialization
		Unibiller.clearTransactions();
	}
	
	
	/// <summary>
	/// Grants the pack on the client without a cloud call. The amount is itemValue, or
	/// saleItemValue when onSale. For example, with itemValue 100, saleItemValue 150 and onSale
	/// true, the player gets 150. Gold and featured packs add gold; silver packs add silver. Each
	/// branch logs analytics, AppsFlyer and Amplitude revenue. The receiptString and
	/// receiptSignature used here are the parameters, which hide the fields of the same names.
	/// </summary>
	void GiveProduct( string receiptString, string receiptSignature, Unibill.PurchaseEvent e )
	{
		bool isValidPurchase = true;
		if( ServerData.Instance.useAmazonIAP == false ) {
			// Only Google purchases check the payload here, and an empty payload that differs from
			// the player's string is rejected. Rejection sets androidValidFail, so Update shows
			// the Google message on the next frame, and nothing is granted.
			if( devPayLoad != ServerData.Instance.my_player.developerPayLoadString ) {
				isValidPurchase = false;
				androidValidFail = true;
			}
			Debug.Log( "PAY LOAD: " + devPayLoad );
		}
		Debug.Log( "IS PURCHASE VALID: " + isValidPurchase );
		if( isValidPurchase == true ) {
			int goldValue = Store_Canvas.purchasedStoreData.itemValue;
			if( Store_Canvas.purchasedStoreData.onSale == true ) {
				goldValue = Store_Canvas.purchasedStoreData.saleItemValue;
			}
			if( Store_Canvas.purchasedStoreData.storeType == storePackType.gold ) {
				ServerData.Instance.my_player.paidUser = true;
				ServerData.Instance.my_player.purchasedGold += goldValue;
				ServerData.Instance.my_player.AddGold( goldValue );
				if( GameObject.Find( "TopBar_Canvas" ) ) {
					GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();
				}
				PurchasePowerUp purchasePowerUp = FindObjectOfType( typeof(PurchasePowerUp) ) as PurchasePowerUp;
				if( purchasePowerUp != null ) {
					purchasePowerUp.totalGoldOwned.text = ServerData.Instance.my_player.gold.ToString();
				}
				//for analytics
				Dictionary<string, object> param = new Dictionary<string, object>();
				param.Add( "packId", Store_Canvas.purchasedStoreData.packId );
				param.Add( "price", Store_Canvas.purchasedStoreData.price );
				Util.LogEvents( Values.al_inAppPurchaseCompleted, param );
				
				Dictionary<string, object> goldParam = new Dictionary<string, object>();
				goldParam.Add( "location", "store" );
				goldParam.Add( "amount", goldValue );
				Util.LogEvents( Values.al_goldEarned, goldParam );
				//appsflyer tracking now!
				string price = Store_Canvas.purchasedStoreData.price.ToString();
				Dictionary<string,string> appsFlyerParameters = new Dictionary<string,string>();
				appsFlyerParameters.Add( "af_type", "gold" );
				appsFlyerParameters.Add( "af_currency", "USD" );
				appsFlyerParameters.Add( "af_revenue", price );
				appsFlyerParameters.Add( "af_quantity", "1" );
				AppsFlyer.trackRichEvent( "af_purchase", appsFlyerParameters );
				Debug.Log("Appsflyer tracking events");
				if (Values.amplitudeLevel >= 0) {
					if( !ServerData.Instance.useAmazonIAP ) {
						Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, receiptString, receiptSignature);
					}
					else {
						Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, amazonReceiptId, amazonUserId );
					}
				}
			}
			else if( Store_Canvas.purchasedStoreData.storeType == storePackType.silver ) {
				ServerData.Instance.my_player.paidUser = true;
				ServerData.Instance.my_player.purchasedSilver += goldValue;
				ServerData.Instance.my_player.AddSilver( goldValue );
				if( GameObject.Find( "TopBar_Canvas" ) ) {
					GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeSilver();
				}
				//for analytics
				Dictionary<string, object> param = new Dictionary<string, object>();
				param.Add( "packId", Store_Canvas.purchasedStoreData.packId );
				param.Add( "price", Store_Canvas.purchasedStoreData.price );
				Util.LogEvents( Values.al_inAppPurchaseCompleted, param );
				
				Dictionary<string, object> silverParam = new Dictionary<string, object>();
				silverParam.Add( "location", "store" );
				silverParam.Add( "amount", goldValue );
				Util.LogEvents( Values.al_silverEarned, silverParam );
				string price = Store_Canvas.purchasedStoreData.price.ToString();
				//appsflyer tracking now!
				Dictionary<string,string> appsFlyerParameters = new Dictionary<string,string>();
				appsFlyerParameters.Add("af_type", "silver");
				appsFlyerParameters.Add("af_currency", "USD");
				appsFlyerParameters.Add("af_revenue", price);
				appsFlyerParameters.Add("af_quantity", "1");
				AppsFlyer.trackRichEvent("af_purchase", appsFlyerParameters);
				Debug.Log("Appsflyer tracking events");

				if (Values.amplitudeLevel >= 0) {
					if( !ServerData.Instance.useAmazonIAP ) {
						Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, receiptString, receiptSignature);
					}
					else {
						Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, amazonReceiptId, amazonUserId );
					}
				}			
			}
			else if( Store_Canvas.purchasedStoreData.storeType == storePackType.featured ) {
				ServerData.Instance.my_player.paidUser = true;
				ServerData.Instance.my_player.purchasedGold += goldValue;
				ServerData.Instance.my_player.AddGold( goldValue );
				if( GameObject.Find( "TopBar_Canvas" ) ) {
					GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();
				}
				//for analytics
				Dictionary<string, object> param = new Dictionary<string, object>();
				param.Add( "packId", Store_Canvas.purchasedStoreData.packId );
				param.Add( "price", Store_Canvas.purchasedStoreData.price );
				Util.LogEvents( Values.al_inAppPurchaseCompleted, param );
				
				Dictionary<string, object> goldParam = new Dictionary<string, object>();
				goldParam.Add( "location", "featuredCard" );
				goldParam.Add( "amount", goldValue );
				Util.LogEvents( Values.al_goldEarned, goldParam );
				
				// A featured pack opens its card rewards only on the home screen and only when
				// specialPack was set beforehand.
				if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] && specialPack != null ) {
					OpenCardPackReward();
				}
				if (Values.amplitudeLevel >= 0) {
					if( !ServerData.Instance.useAmazonIAP ) {
						Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, receiptString, receiptSignature);
					}
					else {
						Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, amazonReceiptId, amazonUserId );
					}
				}
				string price = Store_Canvas.purchasedStoreData.price.ToString();
				
				//appsflyer tracking now!
				Dictionary<string,string> appsFlyerParameters = new Dictionary<string,string>();
				appsFlyerParameters.Add( "af_type", "gold" );
				appsFlyerParameters.Add( "af_currency", "USD" );
				appsFlyerParameters.Add( "af_revenue", price );
				appsFlyerParameters.Add( "af_quantity", "1" );
				AppsFlyer.trackRichEvent( "af_purchase", appsFlyerParameters );
				Debug.Log("Appsflyer tracking events");

			}
			// History stores the sale description when the pack is on sale, matching the value
			// granted above.
			string packDesc = Store_Canvas.purchasedStoreData.packDesc;
			if( Store_Canvas.purchasedStoreData.onSale ) {
				packDesc = Store_Canvas.purchasedStoreData.saleDesc;
			}
			ServerData.Instance.store.SavePurchaseHistory( true, Store_Canvas.purchasedStoreData.packId, packDesc, string.Empty, e.Receipt );
		}
	}

	/// <summary>
	/// Picks extraCardPackId when it is not empty, otherwise the pack's objectId. If both are
	/// empty, no reward is requested. The reward request and the coroutine must be started
	/// together, because OpenCardPack waits on the flag that the request is expected to set.
	/// </summary>
	void OpenCardPackReward()
	{
		Debug.Log("Extra Card Pack Id: " + specialPack.extraCardPackId);
		string specialPackStr = string.Empty;
		if( specialPack.extraCardPackId != string.Empty ) {
			specialPackStr = specialPack.extraCardPackId;
		}
		else {
			specialPackStr = specialPack.objectId;
		}
		if( specialPackStr != string.Empty ) {
			ServerData.Instance.store.GetCardPackRewards( specialPackStr, ServerData.Instance.my_player.playerObjectId );
			StartCoroutine( OpenCardPack() );
		}
	}
	
	/// <summary>
	/// Yields each frame until store.hasCardPackRewards becomes true. It then resets that flag, so
	/// the next request waits again. The pack panel is built under the home screen's main panel.
	/// The featured card for this pack is removed. The panel is given the reward ids plus the
	/// pack's power-up and lock counts.
	/// </summary>
	private IEnumerator OpenCardPack()
	{
		while( ServerData.Instance.store.hasCardPackRewards == false ) {
			yield return null;
		}
		ServerData.Instance.store.hasCardPackRewards = false;
		
		int comPowerUpAmount = 0;
		int elitePowerUpAmount = 0;
		int lockAmount = 0;
		
		comPowerUpAmount = specialPack.commonPowerUps;
		elitePowerUpAmount = specialPack.elitePowerUps;
		lockAmount = specialPack.locksInCardPack;
		
		HomeScreenManager homeScreen = FindObjectOfType( typeof(HomeScreenManager) ) as HomeScreenManager;
		
		Util.hideLoading( homeScreen.mainPanel.gameObject.GetComponent<Canvas>() );
		
		GameObject cardPackWindow = Instantiate( Resources.Load<GameObject>( "Prefabs/Store/CardPack_Panel_new" ) ) as GameObject;
		// SetParent with false keeps the prefab's local layout instead of preserving its world
		// position.
		cardPackWindow.transform.SetParent( homeScreen.mainPanel.transform, false );
		CardPackPanel cardPackPanel = cardPackWindow.GetComponent<CardPackPanel>();
		if( homeScreen ) {
			homeScreen.RemoveFeaturedCardUsingPackId( specialPack.objectId );
		}
		cardPackPanel.Init( ServerData.Instance.store.cardPackRewardIds, comPowerUpAmount, elitePowerUpAmount, lockAmount );
		specialPack = null;
	}
	
	/// <summary>
	/// Grants a special pack without the store: it adds itemValue as gold, ignoring any sale value
	/// and leaving paidUser and purchasedGold unchanged. On the home screen it then opens the card
	/// pack rewards.
	/// </summary>
	public void TestPurchaseSpecialPack( StoreData specialCardPack )
	{
		if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ) {
			YesNoWindow dialogueWindow = FindObjectOfType( typeof(YesNoWindow) ) as YesNoWindow;
			if( dialogueWindow != null ) {
				dialogueWindow.DestroyObj();
			}
		}
		ServerData.Instance.my_player.AddGold( specialCardPack.itemValue );
		if( GameObject.Find( "TopBar_Canvas" ) ) {
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();
		}
		specialPack = specialCardPack;
		if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] && specialPack != null ) {
			OpenCardPackReward();
		}
	}

	/// <summary>
	/// Sends the purchase to the named cloud function. The function name is "AddCurrency" for
	/// Google and "validateAmazonReceipt" for Amazon. On a valid reply, callback gets the server's
	/// gold and silver totals. On an invalid reply, failedCallback runs. On a Parse error, tryAgain
	/// is set. Loading is shown here and hidden later by AnimateAndSendAmplitudeEvents or
	/// ShowErrorMessage.
	/// </summary>
	private void InAppValidation( string functionName, Unibill.PurchaseEvent e, System.Action<int, int, string, bool> callback, System.Action failedCallback )
	{
		Debug.Log("calling " + functionName);
		int type = 0;
		// inAppType is sent as the integer value of the storePackType enum.
		type = (int)Store_Canvas.purchasedStoreData.storeType;
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["playerId"] = ServerData.Instance.my_player.playerObjectId;
		dict["receipt"] = ( e.Receipt );
		dict["product"] = ( Store_Canvas.purchasedStoreData.packId );
		dict["transId"] = ( e.TransactionId );
		dict["inAppType"] = ( type );
		dict["itemValue"] = ( Store_Canvas.purchasedStoreData.itemValue );
		// The client's current balances are sent. UpdatePlayer replaces them with the totals the
		// server returns.
		dict["playerGold"] = ( ServerData.Instance.my_player.gold );
		dict["playerSilver"] = ( ServerData.Instance.my_player.silver );

		if( ServerData.Instance.useAmazonIAP ) {
			dict["amazonUserId"] = amazonUserId;
			dict["amazonReceiptId"] = amazonReceiptId;
		}
		// Further shared request fields are added by ServerData.addCloudGlobalParameters.
		ServerData.Instance.addCloudGlobalParameters( dict );

		Util.showLoading( null );

		if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ) {
            HomeScreenManager homeScreen = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
			homeScreen.mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		}

		if( GameObject.Find( "TopBar_Canvas" ) ) {
			topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
		}

		// isInMiniGame is true exactly when a PurchasePowerUp exists in the scene. It is passed to
		// the success callback.
		purchasePowerUp = FindObjectOfType( typeof(PurchasePowerUp) ) as PurchasePowerUp;
		bool isInMiniGame = false;
		if( purchasePowerUp == null ) {
			isInMiniGame = false;
		}
		else {
			isInMiniGame = true;
		}

		Debug.Log( "storeType: " + type);
		
		player = ServerData.Instance.my_player;
		srvr = ServerData.Instance;
		// Starts the timeout that Update counts against maxWaitTimer.
		isValidating = true;
		waitTimer = 0.0f;
		
		ParseCloud.CallFunctionAsync<IDictionary<string, object>>( functionName, dict ) .ContinueWith(t => {
			isValidating = false;
			if( sUtil.isNotParseError( t ) ) {
				IDictionary<string, object> result = t.Result;
				bool isValid = false;
				int playerGold = 0;
				int playerSilver = 0;
				// A missing "isValid" key leaves isValid false, so the purchase is treated as
				// rejected. Missing "gold" or "silver" keys leave that total at 0.
				if( result.ContainsKey( "isValid" ) ) {
					isValid = (bool)result["isValid"];
				}
				if( result.ContainsKey( "gold" ) ) {
					playerGold = int.Parse( result["gold"].ToString() );
				}
				if( result.ContainsKey( "silver" ) ) {
					playerSilver = int.Parse( result["silver"].ToString() );
				}
				Debug.Log( playerGold + " " + playerSilver );
				if( isValid == true ) {
					if( callback != null ) {
						callback( playerGold, playerSilver, e.Receipt, isInMiniGame );
					}
				}
				else {
					if( failedCallback != null ) {
						failedCallback();
					}
				}
			}
			else {
				tryAgain = true;
			}
		});
	}

	/// <summary>
	/// Runs inside the task continuation. It sets absolute totals instead of adding: if local gold
	/// is 400 and the server returns 500, gold becomes 500. UI work is deferred to Update through
	/// canAnimate.
	/// </summary>
	private void UpdatePlayer( int playerGold, int playerSilver, string receipt, bool inMiniGame )
	{
		storePackType type = Store_Canvas.purchasedStoreData.storeType;
		Debug.Log( playerGold + " " + playerSilver );
		player.gold = playerGold;
		player.silver = playerSilver;
		canAnimate = true;
	}

	/// <summary>
	/// Chooses the Google or Amazon rejection flag by store. Update shows the message.
	/// </summary>
	private void ShowValidationFail() 
	{
		if( ServerData.Instance.useAmazonIAP == false ) {
			androidValidFail = true;
		}
		else {
			amazonValidFail = true;
		}
	}

	/// <summary>
	/// Called from Update after a valid server reply. It hides loading, refreshes the top bar and
	/// the mini-game gold text, and logs analytics with itemValue (not the sale value). It then
	/// logs Amplitude revenue and saves a successful history entry. The AppsFlyer af_type is "gold"
	/// for every pack type here.
	/// </summary>
	private void AnimateAndSendAmplitudeEvents()
	{
		Util.hideLoading( null );
		if( topBar ) {
			topBar.ChangeGold();
			topBar.ChangeSilver();
		}
		if( purchasePowerUp != null ) {
			purchasePowerUp.totalGoldOwned.text = player.gold.ToString();
		}
		storePackType type = Store_Canvas.purchasedStoreData.storeType;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add( "packId", Store_Canvas.purchasedStoreData.packId );
		param.Add( "price", Store_Canvas.purchasedStoreData.price );
		Util.LogEvents( Values.al_inAppPurchaseCompleted, param );
		   
		Dictionary<string, object> goldParam = new Dictionary<string, object>();
		goldParam.Add( "location", "store" );
		goldParam.Add( "amount", Store_Canvas.purchasedStoreData.itemValue );
		if( type == storePackType.gold ) {
			Util.LogEvents( Values.al_goldEarned, goldParam );
		}
		else if( type == storePackType.silver ) {
			Util.LogEvents( Values.al_silverEarned, goldParam );
			
		}
		else if( type == storePackType.featured ) {
			// For a featured pack on the home screen, the loading overlay is shown again on the
			// main canvas. OpenCardPack hides it once the rewards arrive.
			if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ) {
				HomeScreenManager homeScreen = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
				Util.showLoading( homeScreen.mainPanel.gameObject.GetComponent<Canvas>() );

				if( specialPack != null ) {
					OpenCardPackReward();
				}
			}
			Util.LogEvents( Values.al_goldEarned, goldParam );
		}
		
		string price = Store_Canvas.purchasedStoreData.price.ToString();
		Dictionary<string,string> appsFlyerParameters = new Dictionary<string,string>();
		appsFlyerParameters.Add( "af_type", "gold" );
		appsFlyerParameters.Add( "af_currency", "USD" );
		appsFlyerParameters.Add( "af_revenue", price );
		appsFlyerParameters.Add( "af_quantity", "1" );
		AppsFlyer.trackRichEvent( "af_purchase", appsFlyerParameters );
		Debug.Log("Appsflyer tracking events");

		
		// Google revenue is logged with the receipt JSON and signature. Amazon revenue is logged
		// with the receipt id and user id parsed in AmazonValidation.
		if (Values.amplitudeLevel >= 0) {
			if( !ServerData.Instance.useAmazonIAP ) {
				Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, receiptString, receiptSignature);
			}
			else {
				Amplitude.Instance.logRevenue( Store_Canvas.purchasedStoreData.packId, 1, Store_Canvas.purchasedStoreData.price, amazonReceiptId, amazonUserId );
			}
		}
		string packDesc = Store_Canvas.purchasedStoreData.packDesc;
		if( Store_Canvas.purchasedStoreData.onSale ) {
			packDesc = Store_Canvas.purchasedStoreData.saleDesc;
		}
		srvr.store.SavePurchaseHistory( true, Store_Canvas.purchasedStoreData.packId, packDesc, string.Empty, pEvent.Receipt );
	}

	/// <summary>
	/// Hides loading, saves a failed history entry with the error text and the last event's
	/// receipt, and shows userMessage on the top bar. It then closes the home screen dialog or, in
	/// other scenes, runs callBackOnFail.
	/// </summary>
	public void ShowErrorMessage( string errorMessage, string userMessage ) 
	{
		Util.hideLoading( null );

        ServerData.Instance.store.SavePurchaseHistory(false, Store_Canvas.purchasedStoreData.packId, string.Empty, errorMessage, pEvent.Receipt);
		if( GameObject.Find( "TopBar_Canvas" ) ) {
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage( userMessage, false );
		}
		if( Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] ) {
			YesNoWindow dialogueWindow = FindObjectOfType( typeof(YesNoWindow) ) as YesNoWindow;
			if( dialogueWindow != null ) {
				dialogueWindow.DestroyObj();
			}
		}
		else {
			if( callBackOnFail != null ) {
				callBackOnFail();
			}
		}
	}

	/// <summary>
	/// The Unibill Google receipt is JSON with a "json" entry (the purchase data, itself JSON) and
	/// a "signature" entry. The developer payload is read from the inner purchase data. An empty
	/// payload is accepted. A non-empty one must equal the player's payload string, or the purchase
	/// fails without a server call.
	/// </summary>
	void AndroidValidation( Unibill.PurchaseEvent e )
	{
		if( !string.IsNullOrEmpty( e.PurchasedItem.receipt ) ) {
			Dictionary<string,object> _dict = Json.Deserialize(e.PurchasedItem.receipt) as Dictionary<string,object>;
			if( _dict.ContainsKey( "json" ) ) {
				receiptString = _dict["json"].ToString();
			}
			else {
				receiptString = string.Empty;
			}
			if( !string.IsNullOrEmpty( receiptString ) ) {
				Dictionary<string,object> _jsonDict = Json.Deserialize( receiptString ) as Dictionary<string,object>;
				if( _jsonDict.ContainsKey( "developerPayload" ) ) {
					devPayLoad = _jsonDict["developerPayload"].ToString();
				}
				else {
					devPayLoad = string.Empty;
				}
			}
			if( _dict.ContainsKey( "signature" ) ) {
				receiptSignature = _dict["signature"].ToString();
			}
			else {
				receiptSignature = string.Empty;
			}
		}
		bool isValidPurchase = true;
		// An empty receipt leaves devPayLoad at the empty value set by the purchase handler, so
		// such purchases still go to the server.
		if( devPayLoad == string.Empty ) {
			isValidPurchase = true;
		}
		else {
			if( devPayLoad != ServerData.Instance.my_player.developerPayLoadString ) {
				isValidPurchase = false;
			}
		}
		if( isValidPurchase ) {
			InAppValidation( "AddCurrency", e, UpdatePlayer , ShowValidationFail );
		}
		else {
			ShowValidationFail();
		}
	}
	/// <summary>
	/// Reads userId and receiptId from the Amazon receipt JSON into the fields that InAppValidation
	/// sends. A missing key sends an empty string.
	/// </summary>
	void AmazonValidation( Unibill.PurchaseEvent e )
	{
		amazonUserId = string.Empty;
		amazonReceiptId = string.Empty;
		Dictionary<string, object> _dict = Json.Deserialize( e.Receipt ) as Dictionary<string, object>;
		if( _dict.ContainsKey( "userId" ) ) {
			amazonUserId = _dict["userId"].ToString();
		}
		if( _dict.ContainsKey( "receiptId" ) ) {
			amazonReceiptId = _dict["receiptId"].ToString();
		}
		InAppValidation( "validateAmazonReceipt", e, UpdatePlayer, ShowValidationFail );
	}



}
