/*
 * Drives one slide of the home screen's featured carousel. Init sizes the slide and reads its
 * FeaturedMeta. It then either wires the Button to a destination (store pack, card detail,
 * tournament, collection, URL, quest or new-account special store) or falls back to a random
 * active character card. The link-type helpers load the banner image and attach one click
 * listener, and some slides also start a countdown whose callback rewrites the timer text. Drag
 * handlers share the canOpen flag with the click handlers, and OnEndDrag asks HomeScreenManager to
 * rotate, moving this slide to the other end of the panel when it sits at an edge.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FeaturedCard : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler {

    public CardMeta cardMeta;
    public Text timerText;
    public Text timeLeftText;
    /// <summary>
    /// Holds the link type chosen in Init, or 0 when the slide fell back to a random card;
    /// ResetFeaturedCard restores 0.
    /// </summary>
    public int featuredType;
    /// <summary>
    /// Copied from featuredMeta.packId only by InitSpecialStore and cleared by ResetFeaturedCard.
    /// </summary>
    public string featuredPackId;

    private Image image;
    private Vector2 startPos;
    private bool swipeLeft;
    /// <summary>
    /// Cleared by OnBeginDrag and OnDrag and set again at the end of OnEndDrag; the open and
    /// navigate handlers check it so a swipe is not taken as a tap.
    /// </summary>
    private bool canOpen = true;
    /// <summary>
    /// Sibling position under the carousel panel, taken in Init and rewritten for all slides by
    /// UpdateIndex; OnEndDrag uses it to pick the rotation target.
    /// </summary>
    private int childIndex;
    /// <summary>
    /// Assigned by Init only when the platform check passes, so it can stay non-null even when Init
    /// then falls back to a random card.
    /// </summary>
    public FeaturedMeta featuredMeta;
    /// <summary>
    /// Set by ShowSpecialStoreConfirmation before it calls BuyButton, which reads it without a null
    /// check.
    /// </summary>
    private StoreData specialPack;
    private PurchasableItem purchasableItem;
    private HomeScreenManager homeScreen;
	// Use this for initialization
	void Start () {
        image = gameObject.GetComponent<Image>();
	}

    public void Init(FeaturedMeta featuredMeta, float width, float height)
    {
        // Init must run after the slide is placed under its parent, since the sibling index is
        // captured here.
        childIndex = gameObject.transform.GetSiblingIndex();
        gameObject.name = "Feature " + childIndex;
        
        // Min and preferred sizes are both set so the layout group gives the slide exactly width
        // by height.
        LayoutElement layoutElement = gameObject.GetComponent<LayoutElement>();
        layoutElement.minWidth = width;
        layoutElement.minHeight = height;
        layoutElement.preferredWidth = width;
        layoutElement.preferredHeight = height;
        
        // check featured platform
        bool isPlatformCorrect = true;
        
        if (featuredMeta != null)
        {
            // A feature whose platform equals Values.fplat_iOS is dropped, and the slide takes the
            // random-card fallback below.
            if (featuredMeta.platform == Values.fplat_iOS)
            {
                isPlatformCorrect = false;
            }
        }
        
        if (!isPlatformCorrect)
        {
            featuredMeta = null;
        }
        else
        {
            this.featuredMeta = featuredMeta;
        }

        // need specific cards
        if (featuredMeta != null && featuredMeta.linkType == Values.f_cardDetail)
        {
            // A card-detail feature with no specificCards also falls back, so InitSpecificCards
            // always receives a non-empty list.
            if (featuredMeta.specificCards.Count <= 0)
            {
                featuredMeta = null;
            }
        }
        
        // in case that the **Featured** comes back null, set it to a card spread.
        if (featuredMeta == null)
        {
            // Draws until an active card is found, so cardsMetaCharsList must hold at least one
            // active entry; a cardMeta that is already active is kept rather than redrawn.
            while (cardMeta == null || !cardMeta.isActive)
                cardMeta = ServerData.Instance.cardsMetaCharsList[Random.Range(0, ServerData.Instance.cardsMetaCharsList.Count)];

            cardMeta.loadImageToSprite(null, gameObject.GetComponent<Image>());
            gameObject.GetComponent<Button>().onClick.AddListener(() => OpenFeaturedCard(cardMeta));
            
            featuredType = 0;
        }
        
        else
        {
            featuredType = featuredMeta.linkType;
            
            // store
            if (featuredMeta.linkType == Values.f_store)
                InitFeatureStore();
            
            // specific cards
            else if (featuredMeta.linkType == Values.f_cardDetail)
                InitSpecificCards();
            
            // tournament
            else if (featuredMeta.linkType == Values.f_tournament)
                InitFeatureTournament();
            
            // collection
            else if (featuredMeta.linkType == Values.f_collection)
                InitFeatureCollection();
            
            // URL
            else if (featuredMeta.linkType == Values.f_url)
                InitFeatureURL();
            
            // quest
            else if (featuredMeta.linkType == Values.f_quest)
                InitEventQuests();
            
            // special store for new accounts
            else if (featuredMeta.linkType == Values.f_specialStore)
                InitSpecialStore();

            else if (featuredMeta.hasURL)
                ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
            
            // otherwise set random card.
            else
            {
                // Unknown link type with no image URL gets the same random-card draw, but no click
                // listener is attached.
                while (cardMeta == null || !cardMeta.isActive)
                    cardMeta = ServerData.Instance.cardsMetaCharsList[Random.Range(0, ServerData.Instance.cardsMetaCharsList.Count)];
                
                cardMeta.loadImageToSprite(null, gameObject.GetComponent<Image>());
            }
            
            // init timer
            if (featuredMeta.availableUntil.Year > 2014)
            {
                // secondLeft is the gap between availableUntil and server time; for example, a
                // deadline 2 hours ahead gives 7200 seconds, and ChangeTimerText is handed to the
                // countdown as its callback.
                var secondLeft = featuredMeta.availableUntil.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;
                timerText.gameObject.SetActive(true);
                timeLeftText.gameObject.SetActive(true);
                StartCoroutine(Util.CountDown(secondLeft, timerText, ChangeTimerText));
            }
        }
    }

    public void OpenFeaturedCard(CardMeta cardMeta)
    {
        if (canOpen)
        {
            // The card is passed through static fields on OpenCardDetail, and the first
            // OpenCardDetail found opens its panel with null arguments; nothing opens if none
            // exists.
            OpenCardDetail.cardDataObjectID = "";
            OpenCardDetail.cardMetaObjectID = cardMeta.objectID;
            
            OpenCardDetail oc = FindObjectOfType(typeof(OpenCardDetail)) as OpenCardDetail;
            if (oc != null)
                oc.OpenCardDetailPanel(null, null);
        }

    }
    
    public void OnPointerDown(PointerEventData data)
    {   
        // Recorded so OnEndDrag can compare the horizontal release position against it.
        startPos = data.position;
    }
    
    public void OnPointerUp(PointerEventData data)
    {
    }
    
    public void OnBeginDrag(PointerEventData data)
    {
        canOpen = false;
    }
    
    public void OnDrag(PointerEventData data)
    {
        canOpen = false;
    }
    
    public void OnEndDrag(PointerEventData data)
    {
        // A negative diff means the pointer moved left, which advances to childIndex+1; zero or
        // positive goes to childIndex-1.
        var diff = data.position.x - startPos.x;

        HomeScreenManager homeScreenManager = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;

        if (diff < 0)
            swipeLeft = true;
        else
            swipeLeft = false;

        if (swipeLeft)
        {
            // Wrap-around example: with 4 slides, a left swipe on index 3 moves this slide to
            // sibling 0, UpdateIndex sets childIndex to 0, and the rotation runs from 0 to 1 with
            // the wrap flag true.
            if (childIndex == homeScreenManager.featuredCardMainPanel.transform.childCount-1)
            {
                MoveToFirstSibling();
                StartCoroutine(homeScreenManager.RotateFeaturedCard(childIndex, childIndex+1, true));
            }
            else StartCoroutine(homeScreenManager.RotateFeaturedCard(childIndex, childIndex+1, false));
        }
        else
        {
            // Mirror case: at the lowest index from GetMinFeaturedCardChildIndex the slide moves
            // to the end, so with 4 slides childIndex becomes 3 and the rotation runs from 3 to 2.
            if (childIndex == homeScreenManager.GetMinFeaturedCardChildIndex())
            {
                MoveToLastSibling();
                StartCoroutine(homeScreenManager.RotateFeaturedCard(childIndex, childIndex - 1, true));
            }
            else StartCoroutine(homeScreenManager.RotateFeaturedCard(childIndex, childIndex - 1, false));
        }
        canOpen = true;
    }

    public IEnumerator LoadFeaturedImage(Image image)
    {
        if (featuredMeta != null) {
            // LoadImageIntoTexture replaces the 4x4 size with the downloaded image's size; the
            // sprite then covers the whole texture with a centred pivot at 100 pixels per unit.
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
            string url = featuredMeta.url.AbsoluteUri;
            Debug.Log(url);
            WWW www = new WWW(url);
            yield return www;
            if(www != null) {
                www.LoadImageIntoTexture(texture);
                Rect r = new Rect(0,0,texture.width, texture.height);
                Sprite mysprite = Sprite.Create(texture , r, new Vector2(0.5f, 0.5f), 100);
                image.sprite = mysprite;
            }
        }
    }
    
    public void OpenOtherScenes(string scene)
    {
        if (canOpen)
        {
            PlayButtonSound();
            Util.loadScene(scene);
        }
    }
    
    public void GoToQuestEvents()
    {
        if (canOpen)
        {
            // Proceeds only when season 0 exists, and selects it on the player before the episode
            // selection scene loads.
            if (ServerData.Instance.seasonsDict.ContainsKey(0))
            {
                PlayButtonSound();
                ServerData.Instance.my_player.seasonIdx = 0;
                OpenOtherScenes(Values.scenes[Values.scn_epiSelection]);
            }
        }
    }
    
    public void GoToTournament()
    {
        if (canOpen)
        {
            PlayButtonSound();
            OpenOtherScenes(Values.scenes[Values.scn_tournament]);
        }
    }
    
    public void GoToLimitedCollection()
    {
        if (canOpen)
        {
            PlayButtonSound();
            // The flag is static, so it is still set after the scene change.
            HomeScreenManager.goToLimited = true;
            OpenOtherScenes(Values.scenes[Values.scn_cardCollection]);
        }
    }

    public void OpenURL()
    {
        if (canOpen)
        {
            PlayButtonSound();
            
            // Nothing opens when stringUrl is null or empty, but the button sound still plays.
            if (!string.IsNullOrEmpty(featuredMeta.stringUrl))
                Application.OpenURL(featuredMeta.stringUrl);
        }
    }

    #region InitFeaturedType

    public void InitFeatureStore()
    {
        if (featuredMeta.hasURL)
            ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
        
        // An empty packId sends the tap to the store scene; any other value, including null, goes
        // to the pack purchase path.
        if (featuredMeta.packId == string.Empty)
            gameObject.GetComponent<Button>().onClick.AddListener(() => OpenOtherScenes(Values.scenes[Values.scn_storeScreen]));
        else
            gameObject.GetComponent<Button>().onClick.AddListener(() => ShowSpecialStoreConfirmation());
    }

    public void InitSpecificCards()
    {
        if (featuredMeta.specificCards.Count > 0)
        {   
            // Picks one random entry and uses it as the key into cardsMetaList; if the lookup
            // yields null, neither image nor listener is set.
            var rand = featuredMeta.specificCards[Random.Range(0, featuredMeta.specificCards.Count)];
            
            var featuredCard = ServerData.Instance.cardsMetaList[rand];
            
            if (featuredCard != null)
            {
                featuredCard.loadImageToSprite(null, gameObject.GetComponent<Image>());
                gameObject.GetComponent<Button>().onClick.AddListener(() => OpenFeaturedCard(featuredCard));
            }
        }
    }
    
    public void InitFeatureTournament()
    {
        if (featuredMeta.hasURL)
            ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
        
        gameObject.GetComponent<Button>().onClick.AddListener(() => GoToTournament());
    }
    
    public void InitFeatureCollection()
    {
        if (featuredMeta.hasURL)
            ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
        
        gameObject.GetComponent<Button>().onClick.AddListener(() => GoToLimitedCollection());
    }
    
    public void InitFeatureURL()
    {
        if (featuredMeta.hasURL)
            ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
        
        gameObject.GetComponent<Button>().onClick.AddListener(() => OpenURL());
    }
    
    public void InitEventQuests()
    {
        if (featuredMeta.hasURL)
            ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
        
        gameObject.GetComponent<Button>().onClick.AddListener(() => GoToQuestEvents());
    }

    void ChangeTimerText()
    {
        timeLeftText.gameObject.SetActive(false);
        timerText.text = "EXPIRED";
        
        // Only quest and store slides lose their click listeners on expiry; other link types,
        // including the special store, stay clickable.
        if (featuredMeta.linkType == Values.f_quest || featuredMeta.linkType == Values.f_store)
        {
            gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
    
    #endregion
    
    public void MoveToFirstSibling()
    {
        transform.SetAsFirstSibling();
        UpdateIndex();
    }
    
    public void MoveToLastSibling()
    {
        transform.SetAsLastSibling();
        UpdateIndex();
    }
    
    /// <summary>
    /// Refreshes childIndex on every slide after a reorder; each child of the panel is expected to
    /// carry a FeaturedCard.
    /// </summary>
    private void UpdateIndex()
    {
        HomeScreenManager homeScreenManager = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
        foreach (Transform feature in homeScreenManager.featuredCardMainPanel.transform)
        {
            FeaturedCard fc = feature.gameObject.GetComponent<FeaturedCard>();
            fc.childIndex = feature.GetSiblingIndex();
        }
        homeScreenManager.SetAlphaForDots(-1);
    }
    
    public void PlayButtonSound()
    {
        // The sound is skipped when no object named soundObj exists.
        if (GameObject.Find("soundObj") != null)
            GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
    }
    
    #region Affiliation

    public void InitSpecialStore()
    {
        if (featuredMeta.hasURL)
            ServerData.Instance.loadImageToObj(true, null, gameObject.GetComponent<Image>(), featuredMeta.url);
            
        var currentTime = ServerData.Instance.GetCurrentServerTime();
        var timeDiff = currentTime.Subtract(ServerData.Instance.my_player.createdAt).TotalSeconds;
        // The offer runs from account creation: with hours = 48 and an account 10 hours old,
        // 172800 - 36000 = 136800 seconds remain.
        var timeLeft = (featuredMeta.hours * 3600) - timeDiff;
        
        timerText.gameObject.SetActive(true);
        timeLeftText.gameObject.SetActive(true);
        StartCoroutine(Util.CountDown(timeLeft, timerText, ChangeTimerText));
        
        featuredPackId = featuredMeta.packId;
        gameObject.GetComponent<Button>().onClick.AddListener(() => ShowSpecialStoreConfirmation());
    }
    
    #region Affiliation end quest stores
    private void ShowSpecialStoreConfirmation()
    {
        if(canOpen)
        {
            specialPack = null;
            // Linear search of store entries by objectId; when no entry matches
            // featuredMeta.packId, the tap does nothing.
            foreach (StoreData sc in ServerData.Instance.store.storeData)
            {
                if (sc.objectId == featuredMeta.packId)
                {
                    specialPack = sc;
                    break;
                }
            }
            if (specialPack != null)
            {
                int i = 0;
                i = UnityEngine.Random.Range(0, 10);
                
                homeScreen = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
                // Carousel auto-rotation is turned off before the purchase begins.
                homeScreen.EnableDisableAutoRotate(false);
                
                BuyButton();
            }
        }
    }
    
    public void BuyButton()
    {
        // Real players buy through the Unibill item whose Id equals the entry's packId (not its
        // objectId), and nothing happens if none matches; NPC players take the test purchase path.
        if (!ServerData.Instance.my_player.isNPC)
        {
            foreach (PurchasableItem item in uniBillData.Instance.unibillItems)
            {
                if (item.Id == specialPack.packId)
                {
                    Store_Canvas.purchasedStoreData = specialPack;
                    purchasableItem = item;
                    
                    Store_Canvas.BeginUnibill(purchasableItem, specialPack);
                    uniBillData.Instance.specialPack = specialPack;
                    break;
                }
            }
        }
        else
        {
            uniBillData.Instance.TestPurchaseSpecialPack(specialPack);
        }
    }

    public void ResetFeaturedCard()
    {
        timeLeftText.gameObject.SetActive(false);
        timerText.gameObject.SetActive(false);
        
        // Listeners are removed first so the fallback card ends up with exactly one click handler.
        gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        
        featuredType = 0;
        featuredPackId = string.Empty;
        
        // Same draw as Init: requires an active entry and keeps a cardMeta that is already active.
        while (cardMeta == null || !cardMeta.isActive)
            cardMeta = ServerData.Instance.cardsMetaCharsList[Random.Range(0, ServerData.Instance.cardsMetaCharsList.Count)];
        
        cardMeta.loadImageToSprite(null, gameObject.GetComponent<Image>());
        gameObject.GetComponent<Button>().onClick.AddListener(() => OpenFeaturedCard(cardMeta));
    }
    #endregion
    #endregion
}
