// What a store pack is paid with. The ordinals are the server's priceType numbers and index
// Store_Canvas.costSprites and PurchaseMessage.costImages (0 = gold, 1 = silver).
public enum storePriceTypes {gold, silver, realMoney};
