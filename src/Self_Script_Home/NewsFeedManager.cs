/*
 * Runs one entry in the home-screen news list, which shows a headline and a message and runs a
 * stored action when tapped. CreateNormalNewsFeed and the two CreateNewsFeed overloads fill the
 * texts and pick the action for a plain message, a server notification or a Facebook invite.
 * OnPointerUp runs that action only when HomeScreenManager.staticDrag says the pointer barely
 * moved. The drag handlers share that flag and HomeScreenManager.isScrolling with the rest of the
 * home screen. They route each gesture either to this entry's own ScrollRect or to the list's
 * ScrollRect two parents up. The removal methods destroy the object, delete the matching server
 * object without waiting, and drop the entry from the player's lists. They do nothing while
 * isScrolling is true.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class NewsFeedManager : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler
{
    public Button newsFeedButton;
    public Text newsFeedText;
    public Text headlineText;
    public LayoutElement newsFeedLE;
    public Scrollbar scrollBar;
    public int newsFeedType;
    public GameObject whiteLineImage;

    /// <summary>
    /// This entry's own ScrollRect. Start disables it, and it is enabled only once a drag turns out
    /// to be mostly horizontal.
    /// </summary>
    private ScrollRect scrollRect;
    /// <summary>
    /// The ScrollRect on the object two levels above, which receives mostly vertical drags so the
    /// whole list can scroll.
    /// </summary>
    private ScrollRect mainScrollRect;

    /// <summary>
    /// True for the rest of a gesture once it has been routed to the main list. OnEndDrag clears
    /// it.
    /// </summary>
    private bool mainScrollingMode = false;
    private bool runOnce = true;
    /// <summary>
    /// Lets the direction be chosen only once per gesture. OnDrag clears it and OnEndDrag sets it
    /// again.
    /// </summary>
    private bool checkDrag = true;
    private bool staticDrag = true;
    private Vector2 startPos;
    private Vector2 endPos;
    private bool canDoAction = true;

    private AttackerMeta attacker;
    private NotificationMeta notification;
    private FacebookInviteMeta fbInviteMeta;
    /// <summary>
    /// The action a tap runs. While it is null, a tap does nothing.
    /// </summary>
    private UnityAction action;
    /// <summary>
    /// Filled only for types 19 and 21 in CreateNormalNewsFeed.
    /// </summary>
    public string cardDataObjectId = string.Empty;

    private string newsFeedColor = "red";
    // Use this for initialization
    void Start()
    {
        newsFeedLE = GetComponent<LayoutElement>();
        scrollRect = GetComponent<ScrollRect>();
        // The entry must sit exactly two levels below the object that holds the main list's
        // ScrollRect.
        mainScrollRect = transform.parent.transform.parent.gameObject.GetComponent<ScrollRect>();
        scrollRect.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Unity's standard input modules send pointer-up before end-drag. This method therefore sees
    /// the current gesture's staticDrag before OnEndDrag resets it to true.
    /// </summary>
    public void OnPointerUp(PointerEventData data)
    {
        if (HomeScreenManager.staticDrag)
        {
            HomeScreenManager.isScrolling = false;
            if (action != null)
            {
                action();
                // Entries typed as Facebook referrals are removed as soon as their action has been
                // run.
                if(newsFeedType == Values.n_facebookReferral)
                {
                    GameObject.Destroy(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the own ScrollRect off until OnDrag has decided the direction.
    /// </summary>
    public void OnBeginDrag(PointerEventData data)
    {
        startPos = data.position;
        scrollRect.enabled = false;
        HomeScreenManager.isScrolling = true;
    }

    /// <summary>
    /// Classifies the gesture by distance from its start. Within 15 units it still counts as a tap.
    /// From 15 up to 30 it is neither a tap nor a scroll. From 30 units on, the direction is fixed
    /// once. For example, a move of (10, 30) is about 31.6 units with a vertical change of 30,
    /// above 25, so it goes to the main list. A move of (40, 10) is about 41.2 units with a
    /// vertical change of 10, so it scrolls this entry.
    /// </summary>
    public void OnDrag(PointerEventData data)
    {
        if (Vector2.Distance(data.position, startPos) >= 30)
        {
            if (checkDrag)
            {
                if (data.position.y - startPos.y > 25 || data.position.y - startPos.y < -25)
                {
                    mainScrollRect.OnBeginDrag(data);
                    mainScrollingMode = true;
                }
                else
                {
                    scrollRect.enabled = true;
                    scrollRect.OnBeginDrag(data);
                }
                checkDrag = false;
            }
            HomeScreenManager.staticDrag = false;
        }
        else if (Vector2.Distance(data.position, startPos) <= 15)
        {
            HomeScreenManager.isScrolling = false;
            HomeScreenManager.staticDrag = true;

        }
        else
        {
            HomeScreenManager.staticDrag = false;
        }

        // Every drag event is forwarded to the chosen ScrollRect, even before a direction is
        // fixed.
        if (mainScrollingMode)
        {
            mainScrollRect.OnDrag(data);
        }
        else
        {
            scrollRect.OnDrag(data);
        }
    }

    /// <summary>
    /// Gets the shared flags ready for the next gesture and ends the drag on whichever ScrollRect
    /// received it.
    /// </summary>
    public void OnEndDrag(PointerEventData data)
    {
        checkDrag = true;

        if (HomeScreenManager.staticDrag)
        {
            HomeScreenManager.isScrolling = false;
        }
        else
        {
            HomeScreenManager.isScrolling = true;
        }

        Debug.Log("EndDrag staticDrag :" + HomeScreenManager.staticDrag);
        if (staticDrag)
        {
            canDoAction = true;
        }
        else
        {
            canDoAction = false;
        }

        // Resets the shared flag to true, so a new gesture counts as a tap until OnDrag sees
        // movement.
        HomeScreenManager.staticDrag = true;

        if (!mainScrollingMode)
        {
            scrollRect.OnEndDrag(data);
        }


        if (mainScrollingMode)
        {
            mainScrollRect.OnEndDrag(data);
            mainScrollingMode = false;
        }
    }

    /// <summary>
    /// Sets the headline from a numeric type code; unknown codes leave it blank. Only types 19 and
    /// 21 keep the given card id. With no action, the message is shown centred, red and at size 20
    /// as a plain notice, and the stored action is left unchanged.
    /// </summary>
    public void CreateNormalNewsFeed(string message, UnityAction action = null, int newsType = 0, string cardId = "")
    {
        newsFeedType = newsType;
        switch (newsType)
        {
            case 3:
                headlineText.text = "Evolution Completed";
                break;
            case 4:
                headlineText.text = "Enhancement Completed";
                break;
            case 5:
                headlineText.text = "Collection Completed";
                break;
            case 6:
                headlineText.text = "New Quest Available";
                break;
            case 12:
                headlineText.text = "Artifacts Alert";
                break;
            case 13:
                headlineText.text = "Energy Shortage";
                break;
            case 14:
                headlineText.text = "Claim Your Daily Reward";
                break;
            case 15:
                headlineText.text = "Card Inventory Alert";
                break;
            case 17:
                headlineText.text = "Facebook Referral";
                break;
            case 18:
                headlineText.text = "New Season Unlocked";
                break;
            case 19:
                headlineText.text = "Lock Expired";
                cardDataObjectId = cardId;
                break;
            case 21:
                headlineText.text = "New Facebook Friend";
                cardDataObjectId = cardId;
                break;
            default:
                headlineText.text = string.Empty;
                break;
        }
        newsFeedText.text = message;

        if (action != null)
        {
            this.action = action;
        }
        else
        {
            newsFeedText.alignment = TextAnchor.MiddleCenter;
            newsFeedText.color = Color.red;
			newsFeedText.fontSize = 20;

        }
    }

    /// <summary>
    /// Clears Unity's input axes and calls Util.handleTouch before asking the PVP server data to
    /// validate a battle against the given enemy.
    /// </summary>
    public void Rematch(string enemyId, string enemyName, string enemyCardId)
    {
        Input.ResetInputAxes();
        Util.handleTouch();
        ServerData.Instance.pvpServerData.ValidatePVPBattle(enemyId, enemyName, enemyCardId);
    }

    /// <summary>
    /// Does nothing while the list is scrolling. Otherwise it destroys this entry, starts deleting
    /// the server record (a success is only logged), and removes the attacker from the player's
    /// list.
    /// </summary>
    public void RemoveNotification(AttackerMeta attacker)
    {
        if (!HomeScreenManager.isScrolling)
        {
            GameObject.Destroy(gameObject);

            if (attacker.notificationObject != null)
            {
                attacker.notificationObject.DeleteAsync().ContinueWith(t =>
                {
                    if (sUtil.isNotParseError(t))
                    {
                        Debug.Log("Successfully deleted this notification entry");
                    }
                });
            }

            ServerData.Instance.my_player.listOfAttackers.Remove(attacker);
        }
    }

    public void DestroyNewsFeed()
    {
        StartCoroutine(Destroy());
    }

    /// <summary>
    /// Collapses the entry before removing it by lowering minHeight by 3 each frame until it drops
    /// below zero. From 80 this takes 27 frames and ends at -1. Entries backed by a notification
    /// then go through RemoveNewsFeed, and all others are destroyed directly.
    /// </summary>
    IEnumerator Destroy()
    {
        scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
        scrollRect.decelerationRate = 10;

        while (newsFeedLE.minHeight >= 0)
        {
            newsFeedLE.minHeight -= 3;
            yield return null;
        }

        if (notification != null)
        {
            RemoveNewsFeed(notification);
        }
        else
        {
            GameObject.Destroy(gameObject);
        }

    }

    /// <summary>
    /// Stores the invite for ClaimGold and makes a tap start the gold claim. The invitee's name is
    /// wrapped in a rich-text colour tag.
    /// </summary>
    public void CreateNewsFeed(FacebookInviteMeta fbMeta)
    {
        fbInviteMeta = fbMeta;
        headlineText.text = "Facebook Referral";
        newsFeedText.text = "Your friend <color=" + Values.newsColorHigh + ">" + fbMeta.inviteeName + "</color> has joined you in Grimm. Claim your 100 gold now!";
        this.action = ClaimFacebookGold;
    }

    /// <summary>
    /// Chooses how to build the entry from the notification type. Battle, stolen-card and
    /// bot-battle types get the PVP layout and a rematch action. The other types listed here get a
    /// headline and a scene or panel action. The checks are separate ifs, and a type none of them
    /// matches leaves the texts as they were.
    /// </summary>
    public void CreateNewsFeed(NotificationMeta dailyNews)
    {
        notification = dailyNews;

        if (dailyNews.type == Values.n_PVPBattle
            || dailyNews.type == Values.n_stolenCard
            || dailyNews.type == Values.n_BotBattle)
        {
            CreatePVPFeeds(dailyNews, () => OpenRematch());
        }

        if (dailyNews.type == Values.n_evolvedCard)
        {
            CreateFeeds(dailyNews, () => HomeScreenManager.LoadEvolve());
        }

        if (dailyNews.type == Values.n_enhancedCard)
        {
            CreateFeeds(dailyNews, () => Util.loadScene(Values.scenes[Values.scn_deckBuilder]));
        }

        if (dailyNews.type == Values.n_collection)
        {
            CreateFeeds(dailyNews, () => LoadAndDestroyCollectionFeeds(dailyNews));
        }

        if (dailyNews.type == Values.n_artifactsUsage)
        {
            CreateFeeds(dailyNews, () => HomeScreenManager.LoadArtifacts());
        }

        if (dailyNews.type == Values.n_potionUsage)
        {
            CreateFeeds(dailyNews, () => HomeScreenManager.LoadAbilities());
        }

        if (dailyNews.type == Values.n_inventoryExceed)
        {
            CreateFeeds(dailyNews, () => Util.loadScene(Values.scenes[Values.scn_deckBuilder]));
        }

        if (dailyNews.type == Values.n_newFriend)
        {
            CreateNewFriendFeed(dailyNews, () => OpenFriendFightPanel());
        }
    }

    /// <summary>
    /// Unlike the other builders, this hooks the action onto the button's onClick, not onto the
    /// stored tap action.
    /// </summary>
    public void CreateNewFriendFeed(NotificationMeta notiMeta, UnityAction action)
    {
        headlineText.text = "New Facebook Friend";
        newsFeedText.text = notiMeta.message;
        newsFeedButton.onClick.AddListener(action);
    }

    public void OpenFriendFightPanel()
    {
        NotificationMeta attacker = this.notification;
        if (!HomeScreenManager.isScrolling)
        {
            GameObject panel = null;
            CardMeta altAvMeta = null;

            if (!string.IsNullOrEmpty(attacker.cardMetaID))
            {
                // The optional card meta is looked up by cardMetaID. An empty id leaves it null.
                altAvMeta = ServerData.Instance.cardsMetaList[attacker.cardMetaID];
            }
            else
            {
                altAvMeta = null;
            }

            CardData attCard = new CardData();
            attCard.playerObjectId = attacker.playerID;
            attCard.name = attacker.attackerName;
            attCard.cardMetaId = attacker.attackerAvatarID;
            bool destroy = false;

            if (!destroy)
            {
                panel = Instantiate(Resources.Load("Prefabs/PVPMain/Rematch_Panel", typeof(GameObject))) as GameObject;
                panel.transform.SetParent(GameObject.Find("Canvas").transform, false);

                Rematch_panel panelScr = panel.GetComponent<Rematch_panel>();
                panelScr.CreateNewMatchPanel(attCard, () => Rematch(attacker.attackerID, attacker.attackerName, attacker.cardMetaID), altAvMeta);
            }

            RemoveNewsFeed(attacker);
        }
    }

    /// <summary>
    /// Sets the headline for the card, equipment, potion and inventory types. Evolved-card entries
    /// also get a button listener that removes the entry, in addition to the stored action.
    /// </summary>
    public void CreateFeeds(NotificationMeta notiMeta, UnityAction action)
    {
        if (notiMeta.type == Values.n_evolvedCard)
        {
            headlineText.text = "Card Evolution";
            newsFeedButton.onClick.AddListener(() => RemoveNewsFeed(notiMeta));
        }

        if (notiMeta.type == Values.n_enhancedCard)
        {
            headlineText.text = "Enhancement Completed";
        }

        if (notiMeta.type == Values.n_collection)
        {
            headlineText.text = "Collection Alert";
        }

        if (notiMeta.type == Values.n_artifactsUsage)
        {
            headlineText.text = "Broken Equipment";
        }
        if (notiMeta.type == Values.n_inventoryExceed)
        {
            headlineText.text = "Card Inventory Alert";
        }
        if (notiMeta.type == Values.n_potionUsage)
        {
            headlineText.text = "Empty Potion";
        }

        newsFeedText.text = notiMeta.message;
        this.action = action;
    }

    /// <summary>
    /// Builds the "You were attacked" entry at a fixed height of 80. It scans from index 1 for the
    /// last double quote. If one is found, everything up to and including it becomes a bold quoted
    /// comment after the outcome sentence. For example, a message of "Nice try" followed by more
    /// text, lost to Bob, shows as: You lost to Bob. &lt;b&gt;"Nice try"&lt;/b&gt;. Without a
    /// quote, only the outcome sentence is shown.
    /// </summary>
    public void CreatePVPFeeds(NotificationMeta notiMeta, UnityAction action = null)
    {
        notification = notiMeta;
        string test = notiMeta.message;
        int length = test.Length;
        newsFeedLE.minHeight = 80;
        newsFeedLE.preferredHeight = 80;
        int space_Index = 0;
        int quote_Index = 0;

        for (int i = 1; i < test.Length; i++)
        {
            if (test[i] == '"')
            {
                quote_Index = i;
            }
        }
        if (quote_Index > 0)
        {
            string comment = test.Substring(0, quote_Index + 1).Trim().Replace("\n", " ");
            string trimMessage = test.Remove(0, Math.Min(comment.Length + 2, test.Length));

            string defender = ServerData.Instance.my_player.username;
            string attacker = notiMeta.attackerName;
            string message = string.Empty;

            if (notiMeta.playerWon)
            {
                message = "You defeated <color=" + Values.newsColorHigh + ">" + attacker + "</color>";
            }
            else
            {
                message = "You lost to <color=" + Values.newsColorHigh + ">" + attacker + "</color>";
                // A lost fight also mentions a lost card whenever cardDataID differs from the
                // empty string.
                if (notiMeta.cardDataID != string.Empty)
                {
                    message = "You lost to <color=" + Values.newsColorHigh + ">" + attacker + "</color> and lost a card";
                }
            }
            test = message + ". <b>" + comment + "</b>";
        }
        else
        {
            string defender = ServerData.Instance.my_player.username;
            string attacker = notiMeta.attackerName;
            string message = string.Empty;

            if (notiMeta.playerWon)
            {
                message = "You defeated <color=" + Values.newsColorHigh + ">" + attacker + "</color>";
            }
            else
            {
                message = "You lost to <color=" + Values.newsColorHigh + ">" + attacker + "</color>";
                if (notiMeta.cardDataID != string.Empty)
                {
                    message = "You lost to <color=" + Values.newsColorHigh + ">" + attacker + "</color> and lost a card";
                }
            }
            test = message;
        }

        headlineText.text = "You were attacked";
        newsFeedText.text = test;

        // A null action keeps any action already stored.
        if (action != null)
        {
            this.action = action;
        }
    }

    public void OpenRematch()
    {
        ShowRematchPanel();
    }

    /// <summary>
    /// Works like OpenFriendFightPanel, but looks up the card meta by attackerAvatarID and passes
    /// the whole notification to CreateRematchPanel. The rematch callback uses attackerAltAvatarID
    /// as the enemy card id.
    /// </summary>
    public void ShowRematchPanel()
    {
        NotificationMeta attacker = this.notification;
        if (!HomeScreenManager.isScrolling)
        {
            GameObject panel = null;
            CardMeta altAvMeta = null;

            if (attacker.attackerAvatarID != string.Empty)
            {
                altAvMeta = ServerData.Instance.cardsMetaList[attacker.attackerAvatarID];
            }
            else
            {
                altAvMeta = null;
            }


            CardData attCard = new CardData();
            attCard.playerObjectId = attacker.playerID;
            attCard.name = attacker.attackerName;
            attCard.cardMetaId = attacker.attackerAvatarID;
            bool destroy = false;

            if (!destroy)
            {
                panel = Instantiate(Resources.Load("Prefabs/PVPMain/Rematch_Panel", typeof(GameObject))) as GameObject;
                panel.transform.SetParent(GameObject.Find("Canvas").transform, false);

                Rematch_panel panelScr = panel.GetComponent<Rematch_panel>();
                panelScr.CreateRematchPanel(attacker, () => Rematch(attacker.attackerID, attacker.attackerName, attacker.attackerAltAvatarID), altAvMeta);
            }

            RemoveNewsFeed(attacker);
        }
    }

    /// <summary>
    /// Ignored while scrolling, so a tap that ends a scroll does not remove the entry. Otherwise it
    /// destroys this object, starts an asynchronous server delete (failures are silent), and
    /// removes the notification from the player's list if it is present.
    /// </summary>
    public void RemoveNewsFeed(NotificationMeta notiMeta)
    {
        if (!HomeScreenManager.isScrolling)
        {
            GameObject.Destroy(gameObject);

            if (notiMeta.notiPO != null)
            {
                notiMeta.notiPO.DeleteAsync().ContinueWith(t =>
                {
                    if (sUtil.isNotParseError(t))
                    {
                        Debug.Log("Successfuly remove a daily news off server");
                    }
                });
            }

            if (ServerData.Instance.my_player.listOfNotis.Contains(notiMeta))
            {
                ServerData.Instance.my_player.listOfNotis.Remove(notiMeta);
            }

        }
    }

    /// <summary>
    /// Always loads the card collection scene. The entry is removed only for collection
    /// notifications whose message starts with "New".
    /// </summary>
    public void LoadAndDestroyCollectionFeeds(NotificationMeta news)
    {
        Util.loadScene(Values.scenes[Values.scn_cardCollection]);
        if (news.type == Values.n_collection)
        {
            if (news.message.StartsWith("New"))
            {
                RemoveNewsFeed(news);
            }
        }

    }

    void ClaimFacebookGold()
    {
        StartCoroutine(ClaimGold());
    }

    /// <summary>
    /// Runs only when CheckInternetConnected reports a connection. Otherwise the entry stays and a
    /// later tap can try again. It marks the invite record as claimed, saves it, and polls a flag
    /// each frame until the save callback has run. If the save fails, it stops and nothing is
    /// awarded.
    /// </summary>
    IEnumerator ClaimGold()
    {
        bool internetConnected = ServerData.Instance.CheckInternetConnected();

        if (internetConnected)
        {
            bool isDone = false;
            bool saved = false;
            fbInviteMeta.recordPO["goldClaimed"] = true;
            fbInviteMeta.recordPO.SaveAsync().ContinueWith(t =>
            {
                saved = sUtil.isNotParseError(t);
                isDone = true;
            });

            while (!isDone)
            {
                yield return null;
            }

            if (!saved)
            {
                yield break;
            }

            fbInviteMeta.recordPO["goldClaimed"] = true;
            GameObject genericMessage = Instantiate(Resources.Load("Prefabs/Utilities/GenericMessage")) as GameObject;
            GenericMsgScr genMess = genericMessage.GetComponent<GenericMsgScr>();
            string message = "100 gold has been awarded to you for successfully recruiting a friend to join you in Grimm.";
            genMess.init(message, string.Empty, null);

            genMess.transform.position = new Vector3(0, 0, 0);
            genMess.setDestroyOnClose(true);

            // The amount actually added comes from Values.facebookGold.
            int goldReward = Values.facebookGold;

            ServerData.Instance.my_player.AddGold(goldReward);
            // The top bar is refreshed only if one is present in the scene.
            TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
            if (topBar != null)
            {
                topBar.ChangeGold();
            }

            int index = 0;

            // Finds the claimed invite in the player's list by the invitee's Facebook id, so it
            // can be removed.
            for (int i = 0;i< ServerData.Instance.my_player.fbInvitesMetas.Count;i++)
            {
                if(ServerData.Instance.my_player.fbInvitesMetas[i].inviteeFacebookID == fbInviteMeta.inviteeFacebookID)
                {
                    index = i;
                    break;
                }
            }

            ServerData.Instance.my_player.fbInvitesMetas.RemoveAt(index);

            GameObject.Destroy(gameObject);
        }
    }
}
