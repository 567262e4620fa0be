/*
 * Fills one card-collection entry in a scrollable list from collection metadata and the player's
 * owned cards, and reacts to tab changes and expiry. Start records the sub-menu slots, finds the
 * shared managers and sets card spacing from the screen ratio. Init then sets the name, the lock
 * text, each card slot, the reward, the claim button and the collected count. For limited
 * collections, Init hands expiry to a TimerScript on collectedText, whose countdown calls
 * HandleExpiredCollections back when time runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Parse;
using System.Linq;

public class CollectionDetail : MonoBehaviour
{

    #region Collection References
    public Sprite claimSprite, notCompletedSprite;
    public CollectionState collectionState;
    public CardMeta cardMeta;
    public CardData cardData;
    public string collectionID = "";
    public Text collectionName;
    public Image[] cards;
    public Text[] cardCountText;
    public Image rewardCard;
    public Text rewardGoldText, rewardSilverText;
    public Image buttonImage;
    public Button claimButton;
    /// <summary>
    /// Flags tracked alongside the collection's display state.
    /// </summary>
    bool runOnce = true;
    bool runCheck = true;


    public int unlockLevel;
    public int unlockSeason;
    public int rewardXP;
    public int rewardGold;
    public int rewardSilver;
    public CollectionsMeta collMeta;
    public GameObject subMenuPanel, subMenu, lockPanel;
    public List<Transform> subMenuPositions = new List<Transform>();
    public Text levelReqText, collectedText;
    public bool isVisible;

    public int collectionType;
    OpenCardDetail cardDetailCanvas;
    CardCollectionsPanelManager cardCollectionManager;

    ScrollRect parentScrollRect;
    /// <summary>
    /// Position data for this entry within the parent list.
    /// </summary>
    public int childrenCount;
    public int collIndex;
    public float posPerColl;
    public float collPos;

    /// <summary>
    /// Reference values for a 4:3 screen, used by Start to scale the spacing between cards.
    /// </summary>
    float baseScreenRatio = 1.33f, baseWidth = 88, baseSpacing = 15;
    float screenRatio;
    public HorizontalLayoutGroup cardPanel;


    #endregion

    void Start()
    {
        // Only sub-menu children active at Start become slots, so CloseSubMenu clears just these.
        for (int x = 0; x < subMenuPanel.transform.childCount; x++)
        {
            if (subMenuPanel.transform.GetChild(x).gameObject.activeSelf)
            {
                subMenuPositions.Add(subMenuPanel.transform.GetChild(x).transform);
            }
        }

        cardCollectionManager = GameObject.Find("Script").GetComponent<CardCollectionsPanelManager>();
        cardDetailCanvas = GameObject.Find("Script").GetComponent<OpenCardDetail>();

        parentScrollRect = transform.parent.transform.GetComponentInParent<ScrollRect>();

        screenRatio = (float)Screen.width / (float)Screen.height;
        // Spacing grows by 1.8 for each 0.1 of aspect ratio above 4:3, for example 16:9 (about
        // 1.78) gives 15 + 4.5 × 1.8 = 23.1, while 4:3 keeps 15.
        float spacing = baseSpacing + ((screenRatio - baseScreenRatio) / 0.1f) * 1.8f;
        cardPanel.spacing = spacing;

    }
    /// <summary>
    /// Init the CollectionDetail with values from MetaData
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="state"></param>
    /// 

    public void Init(CollectionsMeta collection, CollectionState state)
    {
        collMeta = collection;

        int cardsCount = 0, collectedCount = 0;
        gameObject.name = collection.name;
        collectionName.text = collection.name;

        collectionID = collection.objectID;
        collectionState = state;
        rewardXP = collection.rewardXP; rewardGold = collection.rewardGold; rewardSilver = collection.rewardSilver;

        // A locked entry hides the collected count and shows the unlock requirement over a lock
        // panel.
        if (state == CollectionState.LOCKED)
        {
            collectedText.gameObject.SetActive(false);
            // The season is named only when the player's season index is below the unlock season.
            if (ServerData.Instance.my_player.seasonIdx >= collection.unlockSeason)
            {
                levelReqText.text = "Requires level " + "<color=red>" + collection.unlockLevel + "</color> to unlock this collection";
            }
            else
            {
                levelReqText.text = "Requires level " + "<color=red>" + collection.unlockLevel + "</color> and season " + "<color=red>" + collection.unlockSeason + "</color> to unlock this collection";
            }
            lockPanel.SetActive(true);
        }
        else
        {
            collectedText.gameObject.SetActive(true);
            lockPanel.SetActive(false);
        }


        // Card slots are filled by index in step with collection.cards, so cards must hold at
        // least as many images, and null entries get an empty slot.
        for (int i = 0; i < collection.cards.Length; i++)
        {
            if (collection.cards[i] != null)
            {
                cardsCount++;
                // Shared static tally of cards across all entries, also raised once for a reward
                // card.
                CardCollectionsManager.totalCardsAtBeginning++;

                CardMeta currentCardMeta = ServerData.Instance.cardsMetaList[collection.cards[i]];
                // Overwritten by each card, so the type of the last non-null card is kept.
                collectionType = currentCardMeta.type;
                CardData currentCardData = GetCardData(currentCardMeta);

                if (currentCardData != null)
                {
                    collectedCount++;
                }


                cards[i].gameObject.GetComponent<CardInfo>().InitCard(currentCardMeta, currentCardData);


            }
            else
            {
                cards[i].gameObject.GetComponent<CardInfo>().InitCard(null, null);
            }
        }
        // Share of cards the player owns, for example 3 of 4 gives 0.75.
        collection.collectedPercentage = (float)collectedCount / (float)cardsCount;
        if (collection.rewardCard != null)
        {
            CardMeta rewardCardMeta = ServerData.Instance.cardsMetaList[collection.rewardCard];
            CardData rewardCardData = GetCardData(rewardCardMeta);
            rewardCard.gameObject.GetComponent<CardInfo>().InitCard(rewardCardMeta, null);
            CardCollectionsManager.totalCardsAtBeginning++;

            // Below a full set the reward card is drawn at half alpha.
            if (collection.collectedPercentage < 1)
            {
                rewardCard.color = new Color(1, 1, 1, 0.5f);
            }
            rewardGoldText.text = "+" + rewardGold;
            rewardSilverText.text = "+" + rewardSilver;

        }
        else
        {
            rewardCard.gameObject.GetComponent<CardInfo>().InitCard(null, null);
        }
        // Claiming is possible only when AVAILABLE and every non-null card is owned.
        if (state == CollectionState.AVAILABLE)
        {
            if (collectedCount >= cardsCount)
            {

                buttonImage.sprite = claimSprite;
                claimButton.interactable = true;
            }
            else
            {
                buttonImage.sprite = notCompletedSprite;
                claimButton.interactable = false;

            }
        }

        if (state != CollectionState.LOCKED)
        {
            if (state == CollectionState.CLAIMED)
            {
                // A claimed collection always shows a full count, whatever the player holds now.
                collectedText.text = cardsCount.ToString() + "/" + cardsCount.ToString() + " COLLECTED";

            }
            else
            {
                collectedText.text = collectedCount.ToString() + "/" + cardsCount.ToString() + " COLLECTED";

            }


            // Only limited collections with an expiry year after 2014 start a countdown.
            if (collection.isLimited && collection.expiredAt.Year > 2014)
            {
                System.TimeSpan differenceInTimeSpan = collection.expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime());
                float differenceInTime = (float)differenceInTimeSpan.TotalSeconds;
                ActivateTimer(collection);
                //Start Countdown
            }
        }

        if (collection.isLimited && claimButton.interactable)
        {
            // Limited collections that can be claimed move to the top of the list.
            transform.SetAsFirstSibling();
        }
        if (state == CollectionState.CLAIMED)
        {
            claimButton.gameObject.SetActive(false);
        }



    }


    void OnEnable()
    {
        // Removing a newly built delegate in OnDisable still works, because C# delegate equality
        // compares target and method.
        CardCollectionsManager.OnTabChange += new CardCollectionsManager.TabChange(CloseSubMenu);

        // Only the first three siblings are flagged as visible when enabled.
        if (transform.GetSiblingIndex() <= 2)
        {
            isVisible = true;
        }
    }

    void OnDisable()
    {
        CardCollectionsManager.OnTabChange -= new CardCollectionsManager.TabChange(CloseSubMenu);
    }

    void Update()
    {
    }

    /// <summary>
    /// Closes the opened open card detail. If any.
    /// </summary>
    public void CloseSubMenu()
    {
        if (subMenuPanel != null)
        {
            if (subMenuPanel.activeInHierarchy)
            {
                // Each slot holds at most one opened detail, its first child, which is destroyed
                // before the panel hides.
                for (int i = 0; i < subMenuPositions.Count; i++)
                {
                    if (subMenuPositions[i].childCount > 0)
                    {
                        Destroy(subMenuPositions[i].GetChild(0).gameObject);
                    }
                }
                subMenuPanel.SetActive(false);

            }
        }


    }

    /// <summary>
    /// Called if we click on the locked collection. Opens up the card detail panel.
    /// </summary>
    public void OpenLockedCard()
    {

        cardDetailCanvas.OpenCardDetailPanel(null, null);
    }


    /// <summary>
    /// Updates the state of the collection.
    /// </summary>
    /// <param name="state"></param>
    public void UpdateCollectionState(CollectionState state)
    {
        // Only the lock panel and button visibility change, and the lock text uses the unlockLevel
        // and unlockSeason fields rather than collMeta.
        switch (state)
        {
            case CollectionState.AVAILABLE:
                lockPanel.SetActive(false);



                break;
            case CollectionState.LOCKED:
                lockPanel.gameObject.SetActive(true);
                buttonImage.gameObject.SetActive(true);
                levelReqText.text = "Required level " + "<color=red>" + unlockLevel + "</color> and season " + "<color=red>" + unlockSeason + "</color> to unlock this collection";

                break;
            case CollectionState.CLAIMED:
                buttonImage.gameObject.SetActive(false);
                break;
        }

    }

    /// <summary>
    /// Returns the player's first card whose cardMetaId matches, searching myCards before myDeck,
    /// or null if neither holds it.
    /// </summary>
    CardData GetCardData(CardMeta cardMeta)
    {
        CardData myCardData = null;
        foreach (KeyValuePair<string, CardData> entry in ServerData.Instance.my_player.myCards)
        {
            CardData cardData = entry.Value;

            if (cardData.cardMetaId == cardMeta.objectID)
            {
                myCardData = cardData;
                break;
            }
        }
        if (myCardData == null)
        {
            foreach (KeyValuePair<string, CardData> entry in ServerData.Instance.my_player.myDeck)
            {
                CardData cardData = entry.Value;

                if (cardData.cardMetaId == cardMeta.objectID)
                {
                    myCardData = cardData;
                    break;
                }
            }
        }



        return myCardData;
    }

    /// <summary>
    /// Runs when the countdown ends, and a non-interactable claim button means the reward cannot be
    /// claimed, so the entry is locked as expired; otherwise the player is prompted to claim.
    /// </summary>
    public void HandleExpiredCollections()
    {
        if (!claimButton.interactable)
        {
            collectedText.gameObject.SetActive(false);
            levelReqText.text = "<color=red>EXPIRED</color>";
            lockPanel.SetActive(true);
            
        }
        else
        {
            collectedText.text = "<color=red>Expired. Claim you reward now!</color>";
        }

    }

    public void ActivateTimer(CollectionsMeta collection)
    {
        // The countdown writes its text into collectedText, replacing the collected count while it
        // runs.
        collectedText.GetComponent<TimerScript>().InitTimer(collection,this);
    }

}
