using System;
using System.Collections.Generic;

// A row of the inAppStore class, as StoreServerData.LoadStoreData fills it.
public class StoreData {
	public string objectId;
	public storePriceTypes priceType;
	public string moneyType;
	public bool onSale;
	public float salePrice;
	public DateTime saleTime;
	public string saleDesc;
	public int saleItemValue;
	public string packDesc;
	public string packId;
	public string packName;
	public int platform;
	public float price;
	public storePackType type;			// the store tab it shows under
	public storePackType storeType;		// what it gives
	public int itemValue;
	public string bundleName;
	public List<string> cardIds = new List<string>();
	public bool isFeatured;
	public int commonPowerUps;
	public int elitePowerUps;
	public int locksInCardPack;
	public string extraCardPackId;
	public Uri imgUri;
	public string imgName;
	public string bonusText;
	public bool bestValue;
}
