// What a store pack gives. The ordinals are the server's storeType numbers (constants table) and
// index Store_Canvas.rewardSprites and StoreMessage.itemSprites. As StoreData.type it names the
// store tab (Store_Canvas.tabButtons: 0 card packs, 1 gold, 2 silver, 3 extras).
public enum storePackType {cardpack, gold, silver, bp, energy, locks, powerUp, hidden, weakall, featured};
