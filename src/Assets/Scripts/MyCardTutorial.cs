/*
 * Runs a guided tutorial on the deck-building screen, plus a separate card-refill tutorial. Each
 * Show method sets a step flag, places a bouncing arrow, toggles overlay masks and shows a
 * message. CloseTutorial is the OK callback for most messages. It advances whichever chain is
 * active (DeckBuilder.isTutorialModeOn or DeckBuilder.isRefillTutorialOn) to the first step whose
 * flag is still false, so those flags fix the order of steps. Card input is gated by setting
 * CanvasGroup.blocksRaycasts across the DeckBuilder panels. Tabs are gated by toggling their
 * Button components. The refill steps read the card detail canvas, found by name, and credit the
 * player the silver cost it displays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MyCardTutorial : MonoBehaviour
{
    /// <summary>
    /// Shared DeckBuilder reference. Start and several Show methods fill it with FindObjectOfType,
    /// and DisableAllCards fills it from this GameObject. ShowAvatarCardTutorial,
    /// ShowDraggingTutorial2, DisableTabs, EnableDisableTabs and DisableTutorial use it without
    /// refreshing, so one of those assignments must have run first.
    /// </summary>
    private DeckBuilder deckBuilder;
    public GenericMsgScr genericMessage;
    /// <summary>
    /// Second message box, used only by the dragging step so its text can sit at its own 2.7x
    /// scale. CloseTutorial closes both boxes.
    /// </summary>
    public GenericMsgScr genericMessage_drag;
    public arrowBounce arrow;
    /// <summary>
    /// UI arrow that AnimateArrow slides from tutorialCard1's position to tutorialCard2's; it is
    /// destroyed when that loop ends normally.
    /// </summary>
    public GameObject draggingArrow;
    public GameObject tutorialMask;
    public UnityEngine.UI.Button enhanceButton;
    public UnityEngine.UI.Button evolveButton;
    public GameObject tutorialCard1;
    public GameObject tutorialCard2;
    /// <summary>
    /// Half-transparent copy of the first inventory card, created by AnimateArrow to move alongside
    /// the dragging arrow.
    /// </summary>
    public GameObject cardClone;
    public GameObject homeButton;
    public Canvas topBarCanvas;
		
    public GameObject topBarTutorialMask;
    public GameObject topBarTutorialMask2;
    public GameObject tutorialMask3;
    public GameObject tutorialMask_btm;

    /// <summary>
    /// Step flags, each set when its step is shown. CloseTutorial reads only bottomPanelShown,
    /// draggingShown, draggingTutShown and tutDoneShown, in that order; ShowDraggingTutorial3 also
    /// checks draggingTutShown to run only once.
    /// </summary>
    public bool charShown;
    public bool abiShown;
    public bool artShown;
    public bool avatarShown;
    public bool draggingTextShown;
    public bool draggingShown;
    public bool draggingTutShown;
    public bool detailShown;
    public bool tutDoneShown;
    public bool openDetailShown;
    public bool closeButtonShown;
    /// <summary>
    /// AnimateArrow checks this only between full passes. Clearing it ends the loop after the
    /// current slide and pause, after which doneDragging becomes true and the arrow and clone are
    /// destroyed.
    /// </summary>
    public bool canAnimate = true;
    public bool doneDragging;

    /// <summary>
    /// Refill-chain flags that CloseTutorial checks in this order while
    /// DeckBuilder.isRefillTutorialOn is true.
    /// </summary>
    public bool tapOnRefillShown;
    public bool silverRefillShown;
    public bool refillDoneShown;

    public bool deckShown;
    public bool bottomPanelShown;

    private string characterTutText = "This tab displays all of your character cards";
    private string abilitiesTutText = "This tab displays all of your potion cards";
    private string artifactsTutText = "This tab displays all of your equipment cards";
    private string avatarTutText = "This is your avatar card. It is marked with a glowing frame.";
    private string cardDetailTutText = "Tap on any card to see more details about that card";
    private string cardDetailTutText2 = "Here you can see all the details, stats and description of your card";
    private string cardDraggingTutText1 = "You can add cards to your deck by dragging them up from the bottom panel";
    private string cardDraggingTutText2 = "Let's drag a card from your inventory to your deck for battle";
    private string cardDraggingTutText3 = "You have learned the basics of My Deck. Now go explore the mysteries of Portland";
    private string cardTutDoneText = "Awesome! you have completed the \"My Deck\" tutorial. Now go explore the mysteries of Portland";
    private string deckTutText = "The top panel shows cards in your deck which are used in battle.";
    private string inventoryTutText = "The bottom panel shows cards in your inventory which are not used in battle";

    /// <summary>
    /// Texts are chosen by isArtifactTut. Steps 1 and 4 use the plain text for equipment and the
    /// alt text for potions. Step 2 is the other way round: equipment shows altRefillTutText2
    /// (REPAIR) and potions refillTutText2 (REFILL). refillTutText3 is rebuilt in
    /// ShowTapOnSilverRefill with the real amount paid.
    /// </summary>
    private string refillTutText1 = "One of your equipment is broken. Lets repair it. Tap on this grayed out card";
    private string altRefillTutText1 = "One of your potions is empty. Let's refill it up. Tap on this grayed out card";
    private string refillTutText2 = "Tap the REFILL button.";
    private string altRefillTutText2 = "Tap the REPAIR button.";
    private string refillTutText3 = "Awesome! We have rewarded you 300 silver to refill your equ card for the first time. Tap this button to confirm.";
    private string refillTutText4 = "Congratulations! Your equipment has been successfully repaired. Go to MY DECK to equip it.";
    private string altRefillTutText4 = "Congratulations! Your potion has been successfully refilled. Go to MY DECK to equip it.";
    private static Dictionary<string, int> tx;
    /// <summary>
    /// Defaults to true, so refill steps treat the card as equipment unless ShowRefillBeginTutorial
    /// was called with false.
    /// </summary>
    private bool isArtifactTut = true;
    /// <summary>
    /// Handle to the running AnimateArrow coroutine, kept so StopDragging can stop that exact
    /// instance.
    /// </summary>
    private Coroutine animateArrowRoutine;
    void Awake()
    {
        // Puts the arrow at the world origin before any step positions it.
        arrow.transform.position = Vector3.zero;
    }
    // Use this for initialization
    void Start()
    {
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
    }

    /// <summary>
    /// Points the arrow up (rotated 90 degrees) at a spot 0.4 units below the character tab.
    /// Disabling the arrowBounce component keeps its own behaviour off until CloseTutorial sets
    /// enabled back to true.
    /// </summary>
    public void ShowCharacterTabTutorial()
    {
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
        charShown = true;
        topBarTutorialMask.SetActive(true);

        arrow.gameObject.SetActive(true);
        arrow.arrowPointingTo = arrowDirection.up;
        arrow.gameObject.transform.eulerAngles = new Vector3(0, 0, 90);

		Vector3 arrowPos = deckBuilder.characterTabButton.transform.position;
        arrow.transform.position = arrowPos;
        arrowPos.y -= 0.4f;
        arrow.setPositon(arrowPos);
        genericMessage.init(characterTutText, "OK", CloseTutorial);
        arrow.enabled = false;
    }
    /// <summary>
    /// Shows the top (deck) panel step with the arrow at 2x scale at a fixed position, and logs a
    /// tutorial analytics event. Closing it in tutorial mode goes to ShowBottomPanelTutorial,
    /// because bottomPanelShown is still false.
    /// </summary>
    public void ShowDeckTutorial()
    {
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
        deckShown = true;
        topBarTutorialMask.SetActive(true);
        tutorialMask.SetActive(true);
        arrow.gameObject.SetActive(true);
        // CloseTutorial resets the scale to 1, so the 2x enlargement lasts only for this step.
        arrow.gameObject.transform.localScale = new Vector3(2f, 2, 2);

		arrow.enabled = false;
		Vector3 arrowPos = deckBuilder.characterDeckPanel.parent.transform.position;
		arrowPos.y -= 2f;
		arrow.transform.position =new Vector3(0, -0.4f, 0);
       genericMessage.init(deckTutText, "OK", CloseTutorial);
        genericMessage.transform.position = new Vector3(0, -2.74f, 0);
        Dictionary<string, object> segment = new Dictionary<string, object>();
        segment.Add("Stage", "My Card Tutorial");
        Util.LogEvents(Values.al_tutorialEvent, segment);
    }
    /// <summary>
    /// Swaps the full mask for the bottom-panel mask and turns the arrow to -90 degrees. Both arrow
    /// and message use fixed coordinates rather than the panel position.
    /// </summary>
    public void ShowBottomPanelTutorial()
    {
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
        bottomPanelShown = true;
        tutorialMask.SetActive(false);
        tutorialMask_btm.SetActive(true);
        arrow.gameObject.SetActive(true);
        arrow.gameObject.transform.localScale = new Vector3(2f, 2, 2);

		arrow.transform.eulerAngles=new Vector3(0,0,-90);
		arrow.enabled = false;
		Vector3 arrowPos = deckBuilder.characterPanel.parent.transform.position;
		arrowPos.y += 2f;
		arrow.transform.position =new Vector3(0, -1.53f, 0);
        genericMessage.init(inventoryTutText, "OK", CloseTutorial);
        genericMessage.transform.position = new Vector3(0, 1.74f, 0);
    }
    /// <summary>
    /// Closes any open message before re-initialising it. EnableDisableTabs leaves only the
    /// abilities tab enabled (but not clickable) and disables enhance and evolve. z is zeroed so
    /// the arrow sits on the UI plane.
    /// </summary>
    public void ShowAbilitiesTabTutorial()
    {
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
        abiShown = true;
        genericMessage.close();

        arrow.gameObject.SetActive(true);
        arrow.arrowPointingTo = arrowDirection.up;
        arrow.gameObject.transform.eulerAngles = new Vector3(0, 0, 90);
		Vector3 arrowPos = deckBuilder.abilitiesTabButton.transform.position;
        arrowPos.y -= 0.4f;
		arrowPos.z = 0;
        arrow.setPositon(arrowPos);
        genericMessage.init(abilitiesTutText, "OK", CloseTutorial);
        arrow.enabled = false;
        EnableDisableTabs(false, "abilities");

    }
    /// <summary>
    /// Same as the abilities step but targets the artifacts tab and restricts input to it.
    /// </summary>
    public void ShowArtifactTabTutorial()
    {
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
        artShown = true;
        genericMessage.close();
        arrow.gameObject.SetActive(true);
        arrow.arrowPointingTo = arrowDirection.up;
        arrow.gameObject.transform.eulerAngles = new Vector3(0, 0, 90);
		Vector3 arrowPos = deckBuilder.artifactsTabButton.transform.position;
        arrowPos.y -= 0.4f;
		arrowPos.z = 0;
        arrow.setPositon(arrowPos);
        genericMessage.init(artifactsTutText, "OK", CloseTutorial);
        arrow.enabled = false;
        EnableDisableTabs(false, "artifact");

    }
    /// <summary>
    /// DisableAllCards(true, true) sets blocksRaycasts to true on every card in all six panels,
    /// which makes them tappable, despite the parameter name. The message has no button, so this
    /// step stays until another call closes it.
    /// </summary>
    public void ShowCardDetailTutorial()
    {
        detailShown = true;
        DisableAllCards(true, true);
        genericMessage.init(cardDetailTutText);
        tutorialMask.SetActive(true);
    }
    /// <summary>
    /// Waits half a second before showing the detail explanation, then switches the top bar canvas
    /// to camera space.
    /// </summary>
    IEnumerator ShowOpenCardDetailTutorial()
    {
        yield return new WaitForSeconds(0.5f);
        openDetailShown = true;
        genericMessage.init(cardDetailTutText2, "OK", CloseTutorial);
        topBarCanvas.renderMode = RenderMode.ScreenSpaceCamera;
    }
    public void ShowDraggingTutorial1()
    {
        draggingTextShown = true;
        genericMessage.init(cardDraggingTutText1, "OK", CloseTutorial);
    }
    /// <summary>
    /// Logs the dragging-stage event, makes only the first inventory card tappable (both = false)
    /// and starts the looping drag demonstration. Other cards keep whatever raycast state they had
    /// before.
    /// </summary>
    public void ShowDraggingTutorial2()
    {
        Dictionary<string, object> segment2 = new Dictionary<string, object>();
        segment2.Add("Stage", "My Card Dragging Tutorial");
        Util.LogEvents(Values.al_tutorialEvent, segment2);

        draggingShown = true;
        DisableAllCards(true, false);
        tutorialMask_btm.SetActive(false);
        genericMessage_drag.init(cardDraggingTutText2);
        genericMessage_drag.transform.localScale = new Vector3(2.7f, 2.7f, 2.7f);
        // Both arguments (the last inventory card and the deck panel) are passed in, but the
        // animation moves between tutorialCard1 and tutorialCard2.
        animateArrowRoutine = StartCoroutine(AnimateArrow(deckBuilder.characterPanel.GetChild(deckBuilder.characterPanel.childCount - 1).gameObject, deckBuilder.characterDeckPanel.gameObject));
    }
    public void ShowDraggingTutorial3()
    {
        // The guard makes repeated calls a no-op after the first. DisableAllCards(false, true)
        // then blocks input on every card while the closing text shows.
        if (!draggingTutShown)
        {
            draggingTutShown = true;
            DisableAllCards(false, true);
            genericMessage.init(cardDraggingTutText3, "OK", CloseTutorial);
            genericMessage.transform.position = new Vector3(0, -2f, 0);

        }
    }
    /// <summary>
    /// Points the arrow right at the first card in the deck panel, 0.5 units to its left. Unlike
    /// most steps, the message gets no close callback.
    /// </summary>
    public void ShowAvatarCardTutorial()
    {
        avatarShown = true;
        tutorialMask.SetActive(true);
        arrow.gameObject.SetActive(true);
        arrow.arrowPointingTo = arrowDirection.right;
        Vector3 arrowPos = deckBuilder.characterDeckPanel.GetChild(0).transform.position;
        arrowPos.x -= 0.5f;
        arrowPos.z = 0;
        arrow.gameObject.transform.eulerAngles = Vector3.zero;
        arrow.setPositon(arrowPos);
        genericMessage.init(avatarTutText, "OK");
        arrow.enabled = false;
    }
    /// <summary>
    /// If the detail canvas is not found, the arrow is only activated where it already was.
    /// Otherwise it is shrunk to 0.8 and placed 0.5 units below the close button, pointing up.
    /// </summary>
    public void ShowCloseButton()
    {
        closeButtonShown = true;
        arrow.gameObject.SetActive(true);
        GameObject cardDetail = GameObject.Find("CardDetailCanvas");
        if (cardDetail != null)
        {
            GetCard cardInfo = cardDetail.GetComponent<GetCard>();
            Vector3 closeButtonPos = cardInfo.closeButton.transform.position;
            closeButtonPos.y -= 0.5f;
            arrow.gameObject.SetActive(true);
            arrow.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            arrow.transform.eulerAngles = new Vector3(0, 0, 90);
            arrow.arrowPointingTo = arrowDirection.up;
            arrow.setPositon(closeButtonPos);
        }
    }
    /// <summary>
    /// Ends the main tutorial. It makes all cards tappable, re-enables the tab and enhance/evolve
    /// buttons, hides every mask, lets cards open and turns tutorial mode off. It also restores
    /// scrolling on both character panels and puts the deck canvas back in overlay mode.
    /// </summary>
    public void ShowTutorialDone()
    {
        DisableAllCards(true, true);
        DisableTabs(true);
        topBarTutorialMask.SetActive(false);
        topBarTutorialMask2.SetActive(false);
        tutorialMask3.SetActive(false);
        tutorialMask.SetActive(false);
        tutDoneShown = true;
        DeckBuilder.canOpenCard = true;
        DeckBuilder.isTutorialModeOn = false;
        deckBuilder.characterDeckPanel.transform.GetComponentInParent<UnityEngine.UI.ScrollRect>().enabled = true;
        deckBuilder.characterPanel.transform.GetComponentInParent<UnityEngine.UI.ScrollRect>().enabled = true;

        deckBuilder.canvas.renderMode = RenderMode.ScreenSpaceOverlay;

        // Only moves the saved tutorial state to t_off if it is currently t_myCards, so other
        // stored states are left alone.
        if (ServerData.Instance.my_player.getTutorialState() == ServerData.Instance.my_player.t_myCards)
        {
            DeckBuilder.isTutorialModeOn = false;
            ServerData.Instance.my_player.setTutorialState(ServerData.Instance.my_player.t_off);
        }

        Dictionary<string, object> segment2 = new Dictionary<string, object>();
        segment2.Add("Stage", "My Card Tutorial Ended");
        Util.LogEvents(Values.al_tutorialEvent, segment2);
    }
    /// <summary>
    /// Starts the refill chain on the artifacts tab (isArtifactRefillTutorial true) or the
    /// abilities tab (false). DisableTabs(false) runs after EnableDisableTabs, so all three tab
    /// buttons end up disabled, with the chosen tab also non-interactable.
    /// </summary>
    public void ShowRefillBeginTutorial(bool isArtifactRefillTutorial = true)
    {
        Debug.Log("Called");
        deckBuilder = FindObjectOfType(typeof(DeckBuilder)) as DeckBuilder;
        isArtifactTut = isArtifactRefillTutorial;
        string tutMessage = string.Empty;
        if (isArtifactRefillTutorial)
        {
           
            deckBuilder.GoToArtifacts();
            EnableDisableTabs(false, "artifact");
            tutMessage = refillTutText1;
        }
        else
        {
            deckBuilder.GoToAbilities();
            EnableDisableTabs(false, "abilities");
            tutMessage = altRefillTutText1;
        }
        // Blocks input on every card so that only the grayed-out card enabled below can be tapped.
        DisableAllCards(false, true);
        DisableTabs(false);
        topBarTutorialMask.SetActive(true);

        genericMessage.init(tutMessage);
        genericMessage.transform.position = new Vector3(0, -0.69f, 0);

        // If no grayed-out card exists, the arrow is shown wherever it last was and no card
        // receives input. FindGrayedOutCard moves the found card to the front of its panel, which
        // is why the arrow goes to the tutorialCard1 marker rather than the card itself.
        GameObject grayedOutCard = FindGrayedOutCard(isArtifactRefillTutorial);
        arrow.gameObject.SetActive(true);
        if (grayedOutCard != null)
        {
            Vector3 pos = tutorialCard1.transform.position;
            arrow.gameObject.transform.eulerAngles = new Vector3(0, 0, 180);
            arrow.arrowPointingTo = arrowDirection.left;
            arrow.setPositon(pos);

            grayedOutCard.GetComponent<CanvasGroup>().blocksRaycasts = true;

        }
        Dictionary<string, object> segment2 = new Dictionary<string, object>();
        segment2.Add("Stage", "Refill Tutorial");
        Util.LogEvents(Values.al_tutorialEvent, segment2);
    }
    /// <summary>
    /// Started as a coroutine from CloseTutorial. It waits 0.5 s, then points the arrow 1 unit
    /// right of the equipment refill button or the potion refill button, and asks the player to tap
    /// it.
    /// </summary>
    IEnumerator ShowTapOnRefill()
    {
        yield return new WaitForSeconds(0.5f);

        tapOnRefillShown = true;
        GameObject cardDetail = GameObject.Find("CardDetailCanvas");
        if (cardDetail != null)
        {
            GetCard cardInfo = cardDetail.GetComponent<GetCard>();
            Vector3 refillButtonPos;
            if (isArtifactTut)
            {
                refillButtonPos = cardInfo.refillButton.transform.position;
            }
            else
            {
                refillButtonPos = cardInfo.potionRefillButton.transform.position;
            }
            refillButtonPos.x += 1f;
            arrow.gameObject.SetActive(true);
            arrow.setPositon(refillButtonPos);
        }
        topBarCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        string tutMessage = string.Empty;
        if (isArtifactTut)
        {
            tutMessage = altRefillTutText2;
        }
        else
        {
            tutMessage = refillTutText2;
        }
        genericMessage.init(tutMessage);
        genericMessage.transform.position = new Vector3(0, -2.73f, 0);
    }
    /// <summary>
    /// Raises the detail canvas to sorting order 20 and leaves only the silver refill button
    /// usable. It then credits the player the cost shown on the card. For example, a cost text of
    /// "300" adds 300 silver, and the message reads "rewarded you 300 silver".
    /// </summary>
    public void ShowTapOnSilverRefill()
    {
        silverRefillShown = true;
        int pay = 0;
        GameObject cardDetail = GameObject.Find("CardDetailCanvas");
        if (cardDetail != null)
        {
            GetCard cardInfo = cardDetail.GetComponent<GetCard>();
            Canvas canvasComponent = cardDetail.GetComponent<Canvas>();
            canvasComponent.sortingOrder = 20;
            Vector3 silverRefillButtonPos = cardInfo.silverRefillButton.transform.position;
            silverRefillButtonPos.y += 0.75f;
            cardInfo.permanentRefillButton.interactable = false;
            cardInfo.cancelButton.interactable = false;
            // int.Parse throws if the cost text is not a plain integer, and the step then stops
            // before any silver is added. If the canvas is missing, pay stays 0 and the message
            // says 0.
            pay = int.Parse(cardInfo.refillSilverCostText.text);
            arrow.gameObject.SetActive(true);
            arrow.gameObject.transform.eulerAngles = new Vector3(0, 0, -90);
            arrow.arrowPointingTo = arrowDirection.down;
            arrow.setPositon(silverRefillButtonPos);
        }
        ServerData.Instance.my_player.silver += pay;
        // Refreshes the top bar's silver display after the balance changes.
        topBarCanvas.GetComponent<TopBar_Canvas>().ChangeSilver();
        if (isArtifactTut)
        {
            refillTutText3 = "Awesome! We have rewarded you " + pay + " silver to repair your equipment for the first time. Tap this button to confirm.";
        }
        else
        {
            refillTutText3 = "Awesome! We have rewarded you " + pay + " silver to refill your potion for the first time. Tap this button to confirm.";
        }
        genericMessage.init(refillTutText3);
        genericMessage.transform.position = new Vector3(0, -3.25f, 0);
    }
    /// <summary>
    /// Last refill step. It re-enables the detail screen's buttons, resets the silver button label
    /// to "300", turns setAvatar and fullImage off and hides the buy button. Clearing
    /// isRefillTutorialOn stops CloseTutorial from advancing this chain further.
    /// </summary>
    public void ShowRefillTutorialDone()
    {
        refillDoneShown = true;
        string tutMessage = string.Empty;
        if (isArtifactTut)
        {
            tutMessage = refillTutText4;
        }
        else
        {
            tutMessage = altRefillTutText4;
        }
        genericMessage.init(tutMessage,"OK");
        GameObject cardDetail = GameObject.Find("CardDetailCanvas");
        if (cardDetail != null)
        {
            GetCard cardInfo = cardDetail.GetComponent<GetCard>();
            cardInfo.permanentRefillButton.interactable = true;
            cardInfo.cancelButton.interactable = true;
            cardInfo.silverRefillButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "300";
            cardInfo.enhanceScreenButton.interactable = true;
            cardInfo.evolveScreenButton.interactable = true;
            cardInfo.setAvatarButton.interactable = false;
            cardInfo.buyScreenButton.gameObject.SetActive(false);
            cardInfo.sellButton.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
            cardInfo.closeButton.interactable = true;
            cardInfo.lockButton.interactable = true;
            cardInfo.fullImageButton.enabled = false;
        }
        DeckBuilder.isRefillTutorialOn = false;
    }
    public void CloseGenericMessage()
    {
		genericMessage.close ();
        tutorialMask.SetActive(false);
    }
    /// <summary>
    /// Hub for both chains. It first resets the arrow (scale 1, hidden, bounce enabled) and closes
    /// both messages and the mask, then shows the next unseen step. For example, after
    /// ShowDeckTutorial with bottomPanelShown false it calls ShowBottomPanelTutorial. Both chains
    /// are checked independently, so if both flags are on, one call advances each.
    /// </summary>
    public void CloseTutorial()
    {
		arrow.transform.localScale = new Vector3(1,1,1);
        arrow.gameObject.SetActive(false);
        arrow.enabled = true;
		genericMessage.close();
		genericMessage_drag.close();
        tutorialMask.SetActive(false);
        Debug.Log("CLOSING");
        if (DeckBuilder.isTutorialModeOn)
        {
            if (!bottomPanelShown)
                ShowBottomPanelTutorial();
            else if (!draggingShown)
                ShowDraggingTutorial2();
            else if (!draggingTutShown)
                ShowDraggingTutorial3();
            else if (!tutDoneShown)
                ShowTutorialDone();
        }
        if (DeckBuilder.isRefillTutorialOn)
        {
            // ShowTapOnRefill is a coroutine and must be started this way; calling it directly
            // would do nothing.
            if (!tapOnRefillShown)
                StartCoroutine(ShowTapOnRefill());
            else if (!silverRefillShown)
                ShowTapOnSilverRefill();
            else if (!refillDoneShown)
                ShowRefillTutorialDone();
        }
    }
    public void DisableMask()
    {
        tutorialMask.SetActive(false);
    }
    /// <summary>
    /// The disable parameter is written straight to blocksRaycasts, so true lets cards receive
    /// input and false blocks it. With both = true, every card in the six deck and inventory panels
    /// is changed; otherwise only the first inventory card is. Every card needs a CanvasGroup.
    /// </summary>
    public void DisableAllCards(bool disable, bool both)
    {
        deckBuilder = gameObject.GetComponent<DeckBuilder>();
        if (both)
        {
            foreach (Transform card in deckBuilder.characterDeckPanel.transform)
            {
                card.GetComponent<CanvasGroup>().blocksRaycasts = disable;
            }
            foreach (Transform card in deckBuilder.characterPanel.transform)
            {
                card.GetComponent<CanvasGroup>().blocksRaycasts = disable;
            }
            foreach (Transform card in deckBuilder.abilitiesDeckPanel.transform)
            {
                card.GetComponent<CanvasGroup>().blocksRaycasts = disable;
            }
            foreach (Transform card in deckBuilder.artifactsDeckPanel.transform)
            {
                card.GetComponent<CanvasGroup>().blocksRaycasts = disable;
            }
            foreach (Transform card in deckBuilder.artifactsPanel.transform)
            {
                card.GetComponent<CanvasGroup>().blocksRaycasts = disable;
            }
            foreach (Transform card in deckBuilder.abilitiesPanel.transform)
            {
                card.GetComponent<CanvasGroup>().blocksRaycasts = disable;
            }
        }
        else
        {
            deckBuilder.characterPanel.transform.GetChild(0).gameObject.GetComponent<CanvasGroup>().blocksRaycasts = disable;
        }
    }
    /// <summary>
    /// Loops a drag demonstration. A half-alpha, non-interactive 220x300 clone of the first
    /// inventory card is placed under the object named "Canvas". It moves with the dragging arrow
    /// from tutorialCard1's local position to tutorialCard2's at 250 units per second, then pauses
    /// 0.2 s and snaps back.
    /// </summary>
    IEnumerator AnimateArrow(GameObject obj1, GameObject obj2)
    {
        int totalChildren = deckBuilder.characterPanel.childCount;
        //Make a new card clone
        cardClone = Instantiate(deckBuilder.characterPanel.GetChild(0).gameObject) as GameObject;
        cardClone.transform.SetParent(GameObject.Find("Canvas").transform, false);
        //disable raycasting for the cloned card
        cardClone.GetComponent<CanvasGroup>().blocksRaycasts = false;
        cardClone.GetComponent<CanvasGroup>().alpha = 0.5f; //set the alpha to half
        cardClone.GetComponent<RectTransform>().sizeDelta = new Vector2(220f, 300f);
        //enable the drag arrow
        draggingArrow.SetActive(true);
        draggingArrow.transform.SetAsLastSibling();//show on top of everything
        RectTransform draggingArrowRect = draggingArrow.GetComponent<RectTransform>();
        RectTransform cardCloneRect = cardClone.GetComponent<RectTransform>();
        RectTransform cardToDrag = deckBuilder.characterPanel.GetChild(deckBuilder.characterPanel.childCount - 1).gameObject.GetComponent<RectTransform>();
        float pos1x = 126 + 135 * (totalChildren - 1);

        Vector3 pos1Rect = tutorialCard1.GetComponent<RectTransform>().localPosition;
        Vector3 pos2 = tutorialCard2.transform.position;
        pos2.z = 0;
        Vector3 pos2Rect = tutorialCard2.GetComponent<RectTransform>().localPosition;
        //make them the same position
        draggingArrowRect.localPosition = pos1Rect;
        cardCloneRect.localPosition = pos1Rect;
        while (canAnimate)
        {
            //animate arrow and card from current position to another position
            while (draggingArrowRect.localPosition != pos2Rect)
            {
                // MoveTowards never overshoots, so the inner loop ends exactly on pos2Rect. A
                // distance of 500 units takes 2 s at this speed.
                draggingArrowRect.localPosition = Vector3.MoveTowards(draggingArrowRect.localPosition, pos2Rect, 250 * Time.deltaTime);
                cardCloneRect.localPosition = Vector3.MoveTowards(cardCloneRect.localPosition, pos2Rect, 250 * Time.deltaTime);
                yield return null;
            }
            //wait briefly and reset to the first position
            yield return new WaitForSeconds(0.2f);
            draggingArrowRect.localPosition = pos1Rect;
            cardCloneRect.localPosition = pos1Rect;
        }
        // Only reached when canAnimate is false. If StopDragging stops the coroutine instead,
        // these lines never run, so the arrow and clone remain and doneDragging stays false.
        doneDragging = true;
        Destroy(draggingArrow);
        Destroy(cardClone);
    }
    /// <summary>
    /// Stops the stored drag animation, if any, and forgets its handle so a second call does
    /// nothing.
    /// </summary>
    public void StopDragging()
    {
        if (animateArrowRoutine != null)
        {
            StopCoroutine(animateArrowRoutine);
            animateArrowRoutine = null;
        }
    }
    /// <summary>
    /// Turns tutorial mode off, disables this component, restores overlay rendering and re-enables
    /// all tab and enhance/evolve buttons.
    /// </summary>
    public void DisableTutorial()
    {
        DeckBuilder.isTutorialModeOn = false;
        enabled = false;
        deckBuilder.canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        DisableTabs(true);
    }
    /// <summary>
    /// Like DisableAllCards, true turns the Button components on and false turns them off. Only
    /// enabled is changed, not interactable.
    /// </summary>
    public void DisableTabs(bool disable)
    {
        deckBuilder.characterTabButton.enabled = disable;
        deckBuilder.abilitiesTabButton.enabled = disable;
        deckBuilder.artifactsTabButton.enabled = disable;
        enhanceButton.enabled = disable;
        evolveButton.enabled = disable;
    }
    /// <summary>
    /// First restores all three tabs to enabled and interactable. A named tab then stays enabled
    /// but non-interactable while the other two are disabled; any unknown name is treated as
    /// "character". The enable argument only affects the enhance and evolve buttons.
    /// </summary>
    public void EnableDisableTabs(bool enable, string tabName = "")
    {
        deckBuilder.characterTabButton.enabled = true;
        deckBuilder.characterTabButton.interactable = true;
        deckBuilder.abilitiesTabButton.enabled = true;
        deckBuilder.abilitiesTabButton.interactable = true;
        deckBuilder.artifactsTabButton.enabled = true;
        deckBuilder.artifactsTabButton.interactable = true;
        if (tabName != string.Empty)
        {

            switch (tabName)
            {
                case "character":
                    deckBuilder.characterTabButton.enabled = true;
                    deckBuilder.characterTabButton.interactable = false;
                    deckBuilder.abilitiesTabButton.enabled = false;
                    deckBuilder.artifactsTabButton.enabled = false;
                    break;
                case "abilities":
                    deckBuilder.abilitiesTabButton.enabled = true;
                    deckBuilder.abilitiesTabButton.interactable = false;
                    deckBuilder.characterTabButton.enabled = false;
                    deckBuilder.artifactsTabButton.enabled = false;
                    break;
                case "artifact":
                    deckBuilder.artifactsTabButton.enabled = true;
                    deckBuilder.artifactsTabButton.interactable = false;
                    deckBuilder.characterTabButton.enabled = false;
                    deckBuilder.abilitiesTabButton.enabled = false;
                    break;
                default:
                    deckBuilder.characterTabButton.enabled = true;
                    deckBuilder.characterTabButton.interactable = false;
                    deckBuilder.abilitiesTabButton.enabled = false;
                    deckBuilder.artifactsTabButton.enabled = false;
                    break;
            }
        }
        enhanceButton.enabled = enable;
        evolveButton.enabled = enable;
    }

    void CloseMessage()
    {
        genericMessage.close();
    }

    /// <summary>
    /// Returns the first active card in the artifacts or abilities inventory whose CanvasGroup
    /// alpha is below 1, or null if there is none. That card is moved to the first sibling position
    /// so it sits at the front of the panel.
    /// </summary>
    GameObject FindGrayedOutCard(bool isArtifactRefillTutorial= true)
    {
        GameObject tutCard = null;
        Transform panel;
        if (isArtifactRefillTutorial)
        {
            panel = deckBuilder.artifactsPanel.transform;
        }
        else
        {
            panel = deckBuilder.abilitiesPanel.transform;
        }
        foreach (Transform child in panel)
        {
            if (child.gameObject.activeInHierarchy && child.gameObject.GetComponent<CanvasGroup>().alpha < 1)
            {
                child.transform.SetAsFirstSibling();
                tutCard = child.gameObject;
                break;

            }
        }
        return tutCard;
    }
}
