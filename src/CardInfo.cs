/*
 * A collection slot for one card, driven by InitCard: it records the card's meta and data and
 * registers its image, meta and a frame index with the collections manager. It also shows or hides
 * the new-card badge (child 0) and the lock (child 1), and sets the image alpha. Start caches the
 * manager, the detail opener and the submenu prefab and positions from the enclosing
 * CollectionDetail, and OpenCard relies on those cached fields. OpenCard branches on image alpha:
 * a faded card opens a submenu, while an opaque one clears its new state and opens the card detail
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CardInfo : MonoBehaviour
{
	public CardData cardData;
	public CardMeta cardMeta;
	public string cardMetaID;
	public string cardDataID;
	
	/// <summary>
	/// Set in Start and read by OpenCard, SetAlpha and CheckCardImage.
	/// </summary>
	Image cardImage;
	public GameObject subMenuPanel;
	GameObject subMenu;
	OpenCardDetail cardDetailCanvas;
	CollectionDetail collectionDetail;
	CardCollectionsManager cCManager;
	/// <summary>
	/// One Transform per collection row; OpenSubMenu indexes it by the parent's sibling index.
	/// </summary>
	List<Transform> subMenuPos = new List<Transform>();
	
	public void InitCardMeta (CardMeta cardMeta)
	{
		this.cardMeta = cardMeta;
		this.cardMetaID = this.cardMeta.objectID;
	}

	/// <summary>
	/// A null argument is ignored, so any earlier data and ID stay in place.
	/// </summary>
	public void InitCardData (CardData cardData)
	{
		if(cardData != null)
		{
			this.cardData = cardData;
			this.cardDataID = this.cardData.cardDataObjectId;
		}
	}
	
	bool runOnce = true;

	GameSound sounds;
	void Start ()
	{
		cardImage = GetComponent<Image> ();
		cardDetailCanvas = GameObject.Find ("Script").GetComponent<OpenCardDetail> ();
		cCManager = GameObject.Find ("Script").GetComponent<CardCollectionsManager> ();
		collectionDetail = transform.parent.GetComponentInParent<CollectionDetail> ();
		subMenu = collectionDetail.subMenu;
		subMenuPos = collectionDetail.subMenuPositions;
		
		if(GameObject.Find ("soundObj") != null)
		{
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound>();
		}
	}

	public void InitCard (CardMeta cardMeta, CardData cardData)
	{
		Image image = GetComponent<Image> ();
		cCManager = GameObject.Find ("Script").GetComponent<CardCollectionsManager> ();
		cCManager.availImages.Add(image);
		CollectionDetail detail = transform.parent.GetComponentInParent<CollectionDetail> ();

		if (cardMeta != null) {
			this.cardMeta = cardMeta;
			this.cardMetaID = cardMeta.objectID;
			
			cCManager.availCardMetas.Add (cardMeta);

			// Frame index is the stage minus one, clamped at zero: stage 3 gives 2, and stage 0 or
			// no data gives 0.
			int index = 0;
			if (cardData != null) {
				index = cardData.stage - 1;
				if(index < 0)
				{
					index = 0;
				}
			}
			
			CollectionImages coll = new CollectionImages ();
			coll.cardMeta = cardMeta;
			coll.image = image;
			coll.frameType = index;
			cCManager.availCollImages.Add (coll);

		} else {
			// Only the slot is hidden; the cardData branch below still runs.
			gameObject.SetActive(false);
		}
		
		if (cardData != null) {
			this.cardData = cardData;
			this.cardDataID = this.cardData.cardDataObjectId;

			// The new-card badge is only updated while the collection is in the AVAILABLE state.
			if(detail.collectionState == CollectionState.AVAILABLE)
			{
				if(ServerData.Instance.my_player.newCards.Contains(cardData))
				{
					gameObject.transform.GetChild(0).gameObject.SetActive(true);
				}
				else
				{
					gameObject.transform.GetChild(0).gameObject.SetActive(false);
				}
			}

			if(cardData.cardMeta.type == Values.c_abilities)
			{
				// Ability cards that cannot be stolen get the lock, and ShowLock also hides the
				// badge.
				if(cardData.IsStealable() == false)
				{
					ShowLock();
				}
			}
			
			Color col = image.color;
			col.a = 1f;
			image.color = col;

		} else {

			// A slot without data has its button blocked, and EnableCardButton makes it clickable
			// again after 0.5 s.
			gameObject.GetComponent<Button>().interactable = false;
			Invoke("EnableCardButton", 0.5f);
		}

		if (detail.collectionState == CollectionState.CLAIMED) {
			Color col = image.color;
			col.a = 1f;
			image.color = col;
		}
	}

	// Update is called once per frame
	void Update ()
	{
	}
	
	/// <summary>
	/// After one second, a card with meta but no sprite fades to 0.3 unless the collection is
	/// claimed; a claimed collection forces full opacity.
	/// </summary>
	IEnumerator CheckCardImage ()
	{
		yield return new WaitForSeconds (1f);

		if (cardMeta != null && cardImage.sprite == null && collectionDetail.collectionState != CollectionState.CLAIMED) {
			Color newCol = cardImage.color;
			newCol.a = 0.3f;
			cardImage.color = newCol;
		}

		if (collectionDetail.collectionState == CollectionState.CLAIMED) {
			Color newCol = cardImage.color;
			newCol.a = 1f;
			cardImage.color = newCol;
		}
	}

	public void OpenCard ()
	{
		if (sounds) {
			sounds.PlayCardDetailSound();
		}

		// An alpha below 0.5 marks a card that is shown faded, such as the 0.3 set in
		// CheckCardImage.
		if (cardImage.color.a < 0.5f) {
			OpenCardDetail.cardMetaObjectID = cardMetaID;
			// The data ID is cleared so later readers see only the meta ID.
			OpenCardDetail.cardDataObjectID = string.Empty;

			int index = transform.parent.transform.GetSiblingIndex ();
			OpenSubMenu (index, cardMetaID);
			if (cCManager.tutorial.enabled) {
				cCManager.tutorial.NextTutorial ();
			}
		} else {
			if (cardMetaID != string.Empty || cardDataID != string.Empty) {
				OpenCardDetail.cardMetaObjectID = cardMetaID;
				OpenCardDetail.cardDataObjectID = cardDataID;
			
				if(cardData != null)
				{
					if(cardData.isNew == true)
					{
						if(gameObject.transform.GetChild(0).gameObject.activeInHierarchy)
						{
							gameObject.transform.GetChild(0).gameObject.SetActive(false);
						}
						cardData.isNew = false;
						cardData.saveToServerObject(null);
						
						// Matching entries are gathered into a separate list first and removed
						// afterwards, so newCards is never changed while it is being looped over.
						List<CardData> newCards = ServerData.Instance.my_player.newCards;
						List<CardData> tempNewCards = new List<CardData>();
						
						if(newCards.Contains(cardData))
						{
							for(int i=0; i<newCards.Count; i++)
							{
								// Every new-card entry sharing this card's meta ID is removed, not
								// only this exact object.
								if(newCards[i].cardMetaId == cardData.cardMetaId)
								{
									tempNewCards.Add(newCards[i]);
								}
							}
						}
						
						for(int i=0; i<tempNewCards.Count; i++)
						{
							if(ServerData.Instance.my_player.newCards.Contains(tempNewCards[i]))
							{
								ServerData.Instance.my_player.newCards.Remove(tempNewCards[i]);
							}
						}
					}
					// openedCard is only updated for slots that hold card data.
					cCManager.openedCard = this;
				}
				
				cCManager.TabChanging();
				
				if (CardCollectionsManager.lockTut) {
					CardCollectionTutorial tut = FindObjectOfType (typeof(CardCollectionTutorial)) as CardCollectionTutorial;
					if (tut != null) {
						tut.NextTutorial ();
						// The Button component is switched off for 0.5 s, after which EnableButton
						// turns it back on.
						GetComponent<Button> ().enabled = false;
						Invoke ("EnableButton", 0.5f);
					}
				}
			
				cardDetailCanvas.OpenCardDetailPanel (null, this);
			}
		}
	}
	
	public void OpenLockedCard ()
	{
		if (collectionDetail.collectionState != CollectionState.CLAIMED && cardMetaID != string.Empty) {
			OpenCardDetail.cardMetaObjectID = cardMetaID;
			OpenCardDetail.cardDataObjectID = string.Empty;
			cardDetailCanvas.OpenCardDetailPanel (null, null);
		}
	}

	void OpenSubMenu (int index, string cardID)
	{
		// OnTabChange listeners run before the new submenu is created.
		if (CardCollectionsManager.OnTabChange != null) {
			CardCollectionsManager.OnTabChange.Invoke ();
		}
		
		subMenuPanel.SetActive (true);
		GameObject sub = Instantiate (subMenu) as GameObject;
		// The submenu is attached to the row at index, and afterwards only that row's CanvasGroup
		// stays visible and clickable. Each position needs a CanvasGroup.
		sub.transform.SetParent (subMenuPos [index], false);
		sub.GetComponent<CardCollectionSubMenu> ().cardMetaID = cardID;
		StartCoroutine (Open ());
		
		for (int i=0; i<subMenuPos.Count; i++) {
			CanvasGroup canvas = subMenuPos [i].gameObject.GetComponent<CanvasGroup> ();
			if (i == index) {
				canvas.alpha = 1f;
				canvas.blocksRaycasts = true;
			} else {
				canvas.alpha = 0f;
				canvas.blocksRaycasts = false;
			}
		}
	}

	IEnumerator Open ()
	{
		RectTransform subMenuPanelRect = subMenuPanel.GetComponent<RectTransform> ();
		// Y scale grows from 0.1 to 1 at 3 units per second, which takes about 0.3 s.
		subMenuPanelRect.localScale = new Vector3 (1f, 0.1f, 1f);

		while (subMenuPanelRect.localScale.y < 1f) {
			subMenuPanelRect.localScale = Vector3.MoveTowards (subMenuPanelRect.localScale, Vector3.one, Time.deltaTime * 3);
			yield return null;
		}
	}
	
	void EnableCardButton ()
	{
		GetComponent<Button> ().interactable = true;
	}
	
	void EnableButton ()
	{
		GetComponent<Button> ().enabled = true;
	}
	
	public void ShowLock ()
	{
		gameObject.transform.GetChild (0).gameObject.SetActive (false);
		gameObject.transform.GetChild (1).gameObject.SetActive (true);
	}
	
	public void SetAlpha (float value)
	{
		// RGB is reset to white along with the new alpha.
		cardImage.color = new Color (1, 1, 1, value);
	}
}
