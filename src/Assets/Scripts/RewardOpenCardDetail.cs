/*
 * Opens the detail panel for a reward card when it is clicked. It reads the card's ids from a
 * CardObj, hands them to OpenCardDetail and, during the quest tutorial, notifies the parent
 * RewardsPF.
 */
using UnityEngine;

public class RewardOpenCardDetail : MonoBehaviour {
 
  public GameObject cardObj;

  void OnMouseUp(){

	if (cardObj == null) {
		// Lazily resolves the card from an instantiated sibling and caches it in the field for
		// later clicks.
		cardObj = gameObject.transform.parent.Find ("artifactCardObj(Clone)").gameObject;
	}

	// A card with no sprite assigned ignores the click.
	if (cardObj.GetComponent<SpriteRenderer> ().sprite != null) {

			 string cardMetaId = cardObj.GetComponent<CardObj> ().cardData.cardMetaId;
		     string cardDataObjId = cardObj.GetComponent<CardObj> ().cardData.cardDataObjectId;
		     // These static fields carry the ids, so they must be set before the panel opens.
		     OpenCardDetail.cardMetaObjectID = cardMetaId;
		     OpenCardDetail.cardDataObjectID = cardDataObjId;
		     gameObject.GetComponent<OpenCardDetail> ().OpenCardDetailPanel (null, null);

		     // While the tutorial is pending, the collider is disabled so the card opens only
		     // once.
		     if (!ServerData.Instance.my_player.questTutDone) {
			
					gameObject.GetComponent<BoxCollider2D> ().enabled = false;
					gameObject.GetComponentInParent<RewardsPF> ().ShowOpenCardDetail ();
			}
	}
  }
}
