using UnityEngine.UI;

// A collection card image waiting for its art (CardCollectionsManager loads them a few at a time).
public class CollectionImages {
	public CardMeta cardMeta;
	public Image image;
	public int frameType;
}
