/*
 * Runs a fixed, step-by-step guided walkthrough of card evolution on top of the EvolutionManager
 * on the same object, using a shared message box, a bouncing arrow and a top-bar mask. Four bool
 * flags record which steps have run, and NextTutorial reads them to pick the next step. Steps
 * advance either from the message box's OK callback or from outside calls such as the card drop
 * handler. Two steps add silver or gold to the player so the guided actions can be paid for.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EvolutionTutorial : MonoBehaviour
{
    public GenericMsgScr genericMessage;
    public arrowBounce arrow;
    public GameObject topBarTutorialMask;
    public TopBar_Canvas topBar;
    public Button backButton;
    /// <summary>
    /// Progress flags that NextTutorial reads to choose the next step. Nothing in this class clears
    /// them, so each step runs at most once per instance.
    /// </summary>
    public bool selectCardShown;
    public bool evolveShown;
    public bool speedupShown;
    public bool greatjobShown;

    EvolutionManager evoManager;

    string tutorialText1 = "Welcome to card evolution! Here you can fuse two of the same cards to create a stronger card";
    string tutorialText2 = "Now select this card to start the evolution.";
    string tutorialText3 = "Tap the EVOLVE button.";
    string tutorialText4 = "Great Job! You have just started your first card evolution. Let's try to speed up the process.";
    string tutorialText5 = "We have awarded you 50 gold for evolving the first time. Tap on Speed Up button.";
    string tutorialText6 = "Congratulations! You have completed the card evolution tutorial";

    void Start()
    {
        evoManager = gameObject.GetComponent<EvolutionManager>();
    }
 
    public void ShowBeginningTutorial()
    {
        topBarTutorialMask.SetActive(true);
        EnableDisableCards(false);
        // The OK button calls NextTutorial. Since no flag is set yet, that leads to the
        // card-selection step.
        genericMessage.init(tutorialText1, "OK", NextTutorial);
        var dict = new Dictionary<string, object>();
        dict.Add("Stage", "Evolve Tutorial");
        Util.LogEvents(Values.al_tutorialEvent, dict);
    }

    public void ShowSelectingACard()
    {   selectCardShown = true;
        // This message has no button, so the step waits for a card drop. The drop handler then
        // calls NextTutorial, which leads to ShowEvolveTutorial.
        genericMessage.init(tutorialText2);
        genericMessage.gameObject.transform.position = new Vector3(genericMessage.transform.position.x, 1f, genericMessage.transform.position.z);
        EnableDisableCards(true);
        arrow.gameObject.SetActive(true);
        // A negative x scale mirrors the arrow so it points left. It is then placed one unit to
        // the right of the first card in the panel.
        arrow.gameObject.transform.localScale = new Vector3(-1f, 1f, 1f);
        arrow.arrowPointingTo = arrowDirection.left;
        var newPos = evoManager.evolveCardPanel.transform.GetChild(0).transform.position;
        newPos.x = newPos.x + 1f;
        arrow.transform.position = newPos;
    }

    public void ShowEvolveTutorial()
    {   evolveShown = true;
        // Marks the tutorial as done and saves the player, then adds the evolve cost in silver and
        // refreshes the top bar.
        PlayerPrefs.SetInt("ActivateEvolveTutorial", 1);
        ServerData.Instance.my_player.evolveTutDone = true;
        ServerData.Instance.my_player.savePlayer();
        ServerData.Instance.my_player.silver += Values.evolveCost;
        topBar.ChangeSilver();
        backButton.interactable = false;
        genericMessage.init(tutorialText3);
        genericMessage.gameObject.transform.position = new Vector3(genericMessage.transform.position.x, -3.2f, genericMessage.transform.position.z);
        // Stops the card info panel from catching taps while the player is pointed at the evolve
        // button.
        evoManager.evolveCardInfo.gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
        arrow.gameObject.SetActive(true);
        arrow.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        // Rotating by -90 degrees turns the arrow to point down. It is placed one unit above the
        // button, with z set to 0.
        arrow.gameObject.transform.eulerAngles = new Vector3(0f, 0f, -90f);
        arrow.arrowPointingTo = arrowDirection.down;
        var newPos = evoManager.evolveButton.transform.position;
        newPos.y = newPos.y + 1f;
        newPos.z = 0f;
        arrow.setPositon(newPos);
    }

    public void ShowSpeedUpTutorial()
    {
        // NextTutorial only shows the speed-up step once this flag is set. The OK button then
        // calls NextTutorial.
        greatjobShown = true;
        backButton.interactable = true;
        genericMessage.init(tutorialText4, "OK", NextTutorial);
        genericMessage.gameObject.transform.position = new Vector3(genericMessage.transform.position.x, 1f, genericMessage.transform.position.z);
    }

    public void ShowTapOnSpeedUp()
    {   speedupShown = true;
        genericMessage.init(tutorialText5);
        // Adds gold equal to the speed-up cost, and the top bar shows the new amount at once.
        ServerData.Instance.my_player.gold += Values.speedUpCost;
        topBar.ChangeGold();
        backButton.interactable = false;
        arrow.gameObject.SetActive(true);
        arrow.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        arrow.gameObject.transform.eulerAngles = new Vector3(0f, 0f, -90f);
        arrow.arrowPointingTo = arrowDirection.down;
        var newPos = evoManager.speedUpButton.transform.position;
        newPos.y = newPos.y + 1f;
        newPos.z = 0f;
        arrow.setPositon(newPos);
    }

    public void ShowTutorialDone()
    {
        backButton.interactable = true;
        genericMessage.init(tutorialText6, "OK");
        // Leaving tutorial mode stops the drop handler from advancing the tutorial. It also
        // removes the top-bar mask shown at the start.
        evoManager.isTutorialModeOn = false;
        topBarTutorialMask.SetActive(false);
    }
    
    public void NextTutorial()
    {
        // If no branch matches, only the hide and close happen. For example, after the evolve step
        // but before ShowSpeedUpTutorial runs, nothing new is shown.
        arrow.gameObject.SetActive(false);
        genericMessage.close();
        if (!selectCardShown)
        {
            ShowSelectingACard();
        }
        else if (!evolveShown)
        {
            ShowEvolveTutorial();
        }
        else if (greatjobShown && !speedupShown)
        {
            ShowTapOnSpeedUp();
        }
    }

    public void EnableDisableCards(bool enable)
    {
        // Looked up again here, so the method works even if it runs before Start has set the
        // field.
        evoManager = gameObject.GetComponent<EvolutionManager>();
        foreach (Transform i in evoManager.evolveCardPanel.transform)
        {
            // Toggling blocksRaycasts makes each card ignore or accept taps and drags without
            // hiding it.
            i.GetComponent<CanvasGroup>().blocksRaycasts = enable;
        }
    }
}
