// Kinds of card collection, by the card type of their cards (CollectionDetail.collectionType).
public static class CollectionType {
	public const int NORMAL = Values.c_abilities;	// tarot cards, the ones that can be locked
}
