/*
 * Keeps the client's copy of the in-app store and exchanges store data with the Parse backend.
 * LoadStoreData queries active inAppStore rows and rebuilds storeData from them, then sets
 * storeLoaded. GetCardPackRewards calls the getCardPacks cloud function, refills cardPackRewardIds
 * and then raises hasCardPackRewards. SavePurchaseHistory writes one purchaseHistory row per call.
 * Both loaders return before the server answers, so callers poll the flags rather than reading the
 * lists right after the call. Player details come from the shared ServerData singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System;


public class StoreServerData  {

	/// <summary>
	/// Refilled by each successful LoadStoreData, which clears it first and then adds items one by
	/// one.
	/// </summary>
	public List<StoreData> storeData = new List<StoreData>();
	/// <summary>
	/// Reset to false when a reward request starts and set to true only after cardPackRewardIds has
	/// been refilled from a successful reply.
	/// </summary>
	public bool hasCardPackRewards = false;
	public List<string > cardPackRewardIds = new List<string>();
	/// <summary>
	/// Becomes true after a successful load and is not reset in this class, so it does not show
	/// whether a later reload has finished.
	/// </summary>
	public bool storeLoaded = false;
	public float storeLoadingTime = 0f;

	public StoreServerData() {

	}
	// Sends the data for a store item attempt as a record in the purchaseHistory table.
	
	public void SavePurchaseHistory(bool _success, string _packId, string _packDesc, string _errorMesg, string _receipt) {

		// my_player must already be loaded, since its fields are read right below.
		PlayerData curPlayer = ServerData.Instance.my_player;
		
		ParseObject purchaseHistory = ParseObject.Create("purchaseHistory");
		purchaseHistory["saleSuccess"] = _success;
		purchaseHistory["playerLevel"] = curPlayer.level;
		purchaseHistory["packId"] = _packId;
		purchaseHistory["packDesc"] = _packDesc;
		// Stored as a pointer to the player row, built from its id alone without a fetch.
		purchaseHistory["playerId"] = ParseObject.CreateWithoutData("player", curPlayer.playerObjectId);
		purchaseHistory["playerName"] = curPlayer.username;
		purchaseHistory["facebookId"] = curPlayer.fb_id;
		purchaseHistory["totalPlayerCards"] = curPlayer.GetCardTotal();
		purchaseHistory["errorMsg"] = _errorMesg;
		purchaseHistory["receipt"] = _receipt;

		// The save is started but neither awaited nor checked, so the caller never learns whether
		// it succeeded.
		purchaseHistory.SaveAsync();

	}

	public void GetCardPackRewards(string cardPackId, string playerId) {

		// Cleared up front so a caller polling the flag cannot take the previous request's rewards
		// for this one's.
		this.hasCardPackRewards = false;
		
		Dictionary<string, object> callParams = new  Dictionary<string, object>();
		callParams.Add("playerId", playerId);
		callParams.Add("cardPackId", cardPackId);
		// The singleton adds its common parameters to the same dictionary before it is sent.
		ServerData.Instance.addCloudGlobalParameters(callParams);
		ParseCloud.CallFunctionAsync<IList<string>>("getCardPacks", callParams).ContinueWith(t =>
		{
			try {
				if  (sUtil.isNotParseError( t )) {
					
					// The old ids are dropped only on success, so a failed call keeps the previous
					// list while the flag stays false.
					this.cardPackRewardIds.Clear();
					foreach (string cardId in t.Result) {
						this.cardPackRewardIds.Add(cardId);
					}
					
					hasCardPackRewards = true;
				} 
				
			} catch (Exception e) {
				// Errors in the callback are logged rather than rethrown, which leaves
				// hasCardPackRewards false.
				Debug.LogError( e.ToString() );
			}	
			return;
			
		}
		              );	
	}
	
	// Use this to load store data and save that data into a List of StoreData to be easily used when setting up items for sale.
	public void LoadStoreData() {
		try {
			
			var server = ServerData.Instance;

				// Taken before the query so the callback can record the round-trip time in
				// runningTime's units.
				float startTime = server.runningTime;
				
				var query = ParseObject.GetQuery("inAppStore")
					.WhereEqualTo("isActive", true);
				query.FindAsync().ContinueWith(t => {
					try {
						
						if (sUtil.isNotParseError( t )) {
							
							
							IEnumerable<ParseObject> results = t.Result;
							// Cleared only after a successful reply, so a failed load keeps the
							// previous items.
							storeData.Clear();
							
							foreach (var s in results) {
								// Repeats the query's filter, so only rows where isActive is
								// present and true become items.
								if ((s.ContainsKey("isActive")) && (s.Get<bool>("isActive"))) {
										StoreData curData = new StoreData();
										curData.objectId = s.ObjectId;
										
										if (s.ContainsKey("priceType")) {
											// The server stores an int that is cast straight to
											// the enum, so its numbers must match storePriceTypes.
											curData.priceType = (storePriceTypes)s.Get<int>("priceType");
										} else {
											break;	
										}
										
										string moneyTypeString = string.Empty;
										
										if (s.TryGetValue<string>("moneyType", out moneyTypeString)) {
											curData.moneyType = moneyTypeString;
										} else {
											curData.moneyType = string.Empty;	
										}
									
										curData.onSale = s.Get<bool>("onSale");
									
										// Sale fields are read only while the item is on sale and
										// otherwise keep StoreData's defaults.
										if (curData.onSale) {
											if (s.ContainsKey("salePrice")) {
												curData.salePrice = s.Get<float>("salePrice");
											}
											
											if (s.ContainsKey("saleTime")) {
												curData.saleTime = s.Get<DateTime>("saleTime");
											}
											
											if (s.ContainsKey("salePackDesc")) {
												curData.saleDesc = s.Get<string>("salePackDesc");
											}
											
											if (s.ContainsKey("saleItemValue")) {
												curData.saleItemValue = s.Get<int>("saleItemValue");
											}
										}
									
										if (s.ContainsKey("packDesc")) {
											curData.packDesc = s.Get<string>("packDesc");
										} else {
											break;	
										}
										
										if (s.ContainsKey("packId")) {
											curData.packId = s.Get<string>("packId");
										} else {
											break;	
										}
										
										if (s.ContainsKey("packName")) {
											curData.packName = s.Get<string>("packName");
										} else {
											break;	
										}
										
										if (s.ContainsKey("platform")) {
											curData.platform = s.Get<int>("platform");
										}
										
										if (s.ContainsKey("price")) {
											curData.price = s.Get<float>("price");
										} else {
											break;	
										}
										
										if (s.ContainsKey("type")) {
											curData.type = (storePackType)s.Get<int>("type");
										} else {
											break;	
										}
										
										if (s.ContainsKey("storeType")) {
											curData.storeType = (storePackType)s.Get<int>("storeType");
										} else {
											break;	
										}

										int itemValueTmp = 0;
										
										// A missing itemValue counts as zero.
										if (s.TryGetValue<int>("itemValue", out itemValueTmp)) {
											curData.itemValue = itemValueTmp;
										} else {
											curData.itemValue = 0;	
										}
									
										if (s.ContainsKey("packBundleName")) {
											curData.bundleName = s.Get<string>("packBundleName");
										}
										
										object outCards;
										if (s.TryGetValue("cardIds", out outCards )) {
											// The ids arrive as a list of objects, and each entry
											// is stored in its string form.
											IEnumerable<object> cardIds = (IEnumerable<object>)outCards;
											foreach (var card in cardIds) {
												curData.cardIds.Add(card.ToString());
											}
											
										}
										
										bool featuredTmp = false;
										if (s.TryGetValue("isFeatured", out featuredTmp)) {
											curData.isFeatured = featuredTmp;
										} else {
											curData.isFeatured = false;
										}
									
									    if (s.ContainsKey("commonPowerUps")) {
											curData.commonPowerUps = s.Get<int>("commonPowerUps");
										}
									    if (s.ContainsKey("elitePowerUps")) {
											curData.elitePowerUps = s.Get<int>("elitePowerUps");
										}
									
									    if (s.ContainsKey("locksInCardPack")) {
											curData.locksInCardPack = s.Get<int>("locksInCardPack");
										}
									
										if (s.ContainsKey("extraCardPackId")) {
											// extraCardPackId points at another row; only that
											// row's object id is kept, or an empty string when it
											// is absent.
											curData.extraCardPackId = s.Get<ParseObject>("extraCardPackId").ObjectId;
										} else {
											curData.extraCardPackId = string.Empty;	
										}
										
										// see if the pack has an image associated with it
										if (s.ContainsKey("packImage")) {
											curData.imgUri = s.Get<ParseFile>("packImage").Url;
											curData.imgName = curData.imgUri.ToString();
											// The name is the text after the last hyphen with
											// ".png" removed, so ".../ab12-starter.png" gives
											// "starter"; with no hyphen, LastIndexOf returns -1
											// and the whole URL is kept.
											curData.imgName = curData.imgName.Substring( curData.imgName.LastIndexOf("-")+1 ).Replace(".png", string.Empty);
										}
									
										curData.bonusText = sUtil.getStringServerObject(s, "bonusText");
										curData.bestValue = sUtil.getBoolServerObject(s, "bestValue");
									
										storeData.Add(curData);
										
									}

								} 
								
								// Reached only when no row threw. The elapsed time is written to
								// the ServerData singleton.
								storeLoaded = true;
								server.storeLoadingTime = server.runningTime-startTime;
							}

					} catch (Exception e) {
							Debug.LogError( e.ToString() );
						}	
						
						return;
						
					}
				);
		} catch (Exception e) {
				// Only errors raised while building or starting the query reach this handler; it
				// runs the singleton's connection check before logging.
				ServerData.Instance.CheckInternetConnected();
				Debug.LogError( e.ToString() );
		}	
	}
}
