/*
 * Builds the card collections screen once server data is ready. A coroutine waits for the server,
 * then handles each collection whose cards and reward card all have hasurl set. For each one it
 * instantiates a panel prefab and sorts it into the available, locked or claimed list by player
 * level, season and claim records. It then fills in the panel's cards, progress text, claim button
 * and rewards, and finally shows the available tab and sets doneLoading. The other methods support
 * the UI: re-parenting panels, tab text colours, a scale-up open animation and a static tab-change
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CardCollectionsPanelManager : MonoBehaviour
{
	public delegate void TabChange();
	/// <summary>
	/// Static, so it is shared by every instance; TabChanging raises it for whatever listeners have
	/// subscribed.
	/// </summary>
	public static TabChange OnTabChange;

	public GameObject availablePanel;
	public GameObject lockedPanel;
	public GameObject claimedPanel;
	public GameObject limitedPanel;

	public GameObject collectionPanel;
	public GameObject cardCollectionPanel;

	public Button availableButton;
	public Color orgColor;

	ServerData server;
	int totalCollections;

	public GameObject cardDetailPanel;
	public GameObject stealPanel;

	ScrollRect panelScrollRect;

	/// <summary>
	/// Becomes true only after the coroutine has built every panel and set up the tabs.
	/// </summary>
	public bool doneLoading = false;

	void Start ()
	{
		// The coroutine runs up to its first yield right here, so if the server is already
		// initialised the whole build finishes before panelScrollRect is read.
		StartCoroutine (CreateCollectionsPanel ());
		panelScrollRect = availablePanel.transform.parent.GetComponent<ScrollRect> ();
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Space))
		{
		}
	}

	IEnumerator CreateCollectionsPanel ()
	{
		// Polls once per frame until Values reports the server is ready; nothing below may read
		// ServerData before that.
		while (!Values.serverInitComplete ()) {
			yield return null;
		}

		CollectionMetaList collectionMeta = ServerData.Instance.all_collections;
		PlayerData player = ServerData.Instance.my_player;
		int playerLevel = player.level;
		int playerSeason = player.seasonIdx;

		Dictionary<string, CardMeta> cardMetaInfo = ServerData.Instance.cardsMetaList;

		totalCollections = collectionMeta.Count ();
		int availableCount = 0;
		int lockedCount = 0;
		for (int i=0; i<totalCollections; i++) {

			CollectionsMeta collection = collectionMeta.cardCollections [i];

			// A card id that is missing from the metadata does not disqualify the collection; only
			// a known card with hasurl false does.
			bool goodCollection = true;
			for (int x=0; x<collection.cards.Length; x++) {
				if (collection.cards [x] != null && cardMetaInfo.ContainsKey (collection.cards [x])) {
					if (cardMetaInfo [collection.cards [x]].hasurl == false) {
						goodCollection = false;
						break;
					} 
				}
			}

			if (collection.rewardCard != null && cardMetaInfo.ContainsKey (collection.rewardCard) && cardMetaInfo [collection.rewardCard].hasurl == false) {
				goodCollection = false;
			} 

			if (goodCollection == true) {
				GameObject panel = Instantiate (collectionPanel) as GameObject;
				CollectionDetail detail = panel.GetComponent<CollectionDetail> ();
				int collectionLevel = collection.unlockLevel;
				detail.unlockLevel = collectionLevel;
				int collectionSeason = collection.unlockSeason;
				detail.unlockSeason = collectionSeason;
				// Both the level and the season must be at or below the player's, or the
				// collection is locked. Example: a player at level 5, season 2 sees a collection
				// with level 3, season 3 as locked.
				if (collectionLevel <= playerLevel) {
					if (collectionSeason <= playerSeason) {
						availableCount++;
						detail.collectionState = CollectionState.AVAILABLE;
						detail.UpdateCollectionState (detail.collectionState);
						// i indexes all collections, not just available ones, so only available
						// collections among the first four entries start visible.
						if (i <= 3) {
							detail.isVisible = true;
						} else {
							detail.isVisible = false;
						}
						PlaceCollections (panel, availablePanel);
					} else {
						lockedCount++;
						detail.collectionState = CollectionState.LOCKED;
						detail.UpdateCollectionState (detail.collectionState);
						// lockedCount counts every locked collection so far, so the first five
						// locked panels are visible and later ones are hidden.
						if (lockedCount <= 5) {
							detail.isVisible = true;
						} else {
							detail.isVisible = false;
						}
						PlaceCollections (panel, lockedPanel);
					}
				} else {
					lockedCount++;
					detail.collectionState = CollectionState.LOCKED;
					detail.UpdateCollectionState (detail.collectionState);
					detail.isVisible = false;
					if (lockedCount <= 5) {
						detail.isVisible = true;
					} else {
						detail.isVisible = false;
					}
					PlaceCollections (panel, lockedPanel);
				}

				// A claim record matching this collection overrides its state and moves the same
				// panel object into the claimed list, out of the available or locked list.
				foreach (KeyValuePair <string,PlayerCollectionData> playerCollection in player.collectionsDict) {
					string collectionID = playerCollection.Key;
					if (collectionID == collection.objectID) {
						detail.collectionState = CollectionState.CLAIMED;
						PlaceCollections (panel, claimedPanel);
					}
				}

				int count = 0;
				int totalCard = 0;
				// Slots line up with detail.cards by index; a null id disables that slot's button.
				for (int j=0; j<collection.cards.Length; j++) {
					if (collection.cards [j] != null) {
						totalCard++;
						CardMeta card = null;

						if (cardMetaInfo.ContainsKey (collection.cards [j])) {
							card = cardMetaInfo [collection.cards [j]];
							detail.cards [j].gameObject.GetComponent<CardInfo> ().InitCardMeta (card);
						}

						// Owned cards, found in either myCards or myDeck, get full opacity;
						// unowned slots keep the prefab's colour.
						Color newColor = detail.cards[j].color;
						newColor.a = 1f;
		
						foreach (KeyValuePair <string,CardData> cardData in player.myCards) {
							CardData cardDataInfo = cardData.Value;
							if (cardDataInfo.cardMetaId == collection.cards [j]) {
								detail.cards [j].color = newColor;
								detail.cards [j].gameObject.GetComponent<CardInfo> ().InitCardData (cardDataInfo);
							}
						}

						foreach (KeyValuePair <string,CardData> cardData in player.myDeck) {
							CardData cardDataInfo = cardData.Value;
							if (cardDataInfo.cardMetaId == collection.cards [j]) {
								detail.cards [j].color = newColor;
								detail.cards [j].gameObject.GetComponent<CardInfo> ().InitCardData (cardDataInfo);		
							}
						}

					} else {
						detail.cards [j].gameObject.GetComponent<Button> ().interactable = false;
					}
				}

				// Progress is the number of slot images at full alpha across all of detail.cards.
				// Example: owning 3 of 4 cards shows "3/4 Collected" and disables the claim
				// button, while 4 of 4 enables it.
				foreach (Image img in detail.cards) {
					Color c = img.color;
					if (c.a >= 1f) {
						count++;
					}
				}

				if (detail.collectionState != CollectionState.LOCKED) {
					detail.collectedText.text = count.ToString () + "/" + totalCard.ToString () + " Collected";
				} else {
					detail.collectedText.text = string.Empty;
				}

				if (count >= totalCard) {
					detail.buttonImage.sprite = detail.claimSprite;
					detail.claimButton.interactable = true;
				} else {
					detail.buttonImage.sprite = detail.notCompletedSprite;
					detail.claimButton.interactable = false;
				}

				// Claimed panels get UpdateCollectionState here, after progress and buttons are
				// set, because the state change made for a claim record does not call it.
				if (detail.collectionState == CollectionState.CLAIMED) {
					detail.UpdateCollectionState (detail.collectionState);
				}

				if (collection.rewardCard != null && cardMetaInfo.ContainsKey (collection.rewardCard)) {
					CardMeta rewardCardMeta = cardMetaInfo [collection.rewardCard];
					CardData rewardCardData = null;

					//check if the player has the card for realsies
					if (detail.collectionState != CollectionState.CLAIMED) {
						detail.rewardCard.gameObject.GetComponent<CardInfo> ().InitCardMeta (rewardCardMeta);
					}	

					// For a claimed collection, the player's copy of the reward card is looked up
					// first in myCards, then in myDeck, and attached if found.
					if (detail.collectionState == CollectionState.CLAIMED) {
						foreach (KeyValuePair <string,CardData> cardData in player.myCards) {
							CardData cardDataInfo = cardData.Value;
							if (cardDataInfo.cardMetaId == rewardCardMeta.objectID) {
								rewardCardData = cardDataInfo;
								break;
							}
						}

						if (rewardCardData == null) {
							foreach (KeyValuePair <string,CardData> cardData in player.myDeck) {
								CardData cardDataInfo = cardData.Value;
								if (cardDataInfo.cardMetaId == rewardCardMeta.objectID) {
									rewardCardData = cardDataInfo;
									break;
								}
							}
						}

						detail.rewardCard.gameObject.GetComponent<CardInfo> ().InitCardMeta (rewardCardMeta);
						if (rewardCardData != null) {
							detail.rewardCard.gameObject.GetComponent<CardInfo> ().InitCardData (rewardCardData);
						}
					}
				}
			

				detail.rewardXP = collection.rewardXP;
				detail.rewardGold = collection.rewardGold;
				detail.rewardSilver = collection.rewardSilver;
				detail.rewardGoldText.text = "+" + detail.rewardGold.ToString ();
				detail.rewardSilverText.text = "+" + detail.rewardSilver.ToString ();


				detail.collectionName.text = collection.name;
				detail.collectionID = collection.objectID;
			}
		}

		// Opens on the available tab: its button is disabled and its text turned red to mark it as
		// selected, and the other three tabs are hidden.
		availablePanel.transform.parent.gameObject.SetActive (true);
		availableButton.interactable = false;
		availableButton.gameObject.GetComponentInChildren<Text> ().color = Color.red;

		lockedPanel.transform.parent.gameObject.SetActive (false);
		claimedPanel.transform.parent.gameObject.SetActive (false);
		limitedPanel.transform.parent.gameObject.SetActive (false);

		doneLoading = true;
	}

	public void PlaceCollections (GameObject obj, GameObject parent)
	{
		// Passing false keeps the prefab's local layout under the new parent instead of preserving
		// its world position.
		obj.transform.SetParent (parent.transform, false);
	}


	public void SetFontColorToRed(Text text)
	{
		text.color = Color.red;
	}

	public void SetFontColorToGrey(Text text)
	{
		text.color = Color.grey;
	}

	public void OpenCardCollectionsPanel ()
	{
		StartCoroutine (Open ());
	}

	/// <summary>
	/// Pops the panel in: scale starts at 0.1 and MoveTowards moves it toward one by at most 5 *
	/// deltaTime per frame in vector length, which takes about a third of a second; MoveTowards
	/// does not overshoot, so x reaches exactly 1 and the loop ends.
	/// </summary>
	IEnumerator Open ()
	{
		cardCollectionPanel.SetActive (true);
		RectTransform cardCollectionPanelRect = cardCollectionPanel.GetComponent<RectTransform> ();
		cardCollectionPanelRect.localScale = new Vector3 (0.1f, 0.1f, 0.1f);

		while (cardCollectionPanelRect.localScale.x < 1f) {
			cardCollectionPanelRect.localScale = Vector3.MoveTowards (cardCollectionPanelRect.localScale, Vector3.one, 5 * Time.deltaTime);
			yield return null;
		}
	}

	public void TabChanging ()
	{
		// The null check skips the call when no listener is subscribed.
		if (OnTabChange != null) {
			OnTabChange ();
		}
	}
}
