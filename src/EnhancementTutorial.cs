/*
 * Walks the player through card enhancement as a fixed sequence of messages. ShowBeginTutorial
 * starts it, and each OK press calls NextTutorial, which shows the first step whose flag is still
 * false. ShowChooseCard and ShowTapOnEnhance pass no callback, so their messages do not advance
 * the sequence themselves.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class EnhancementTutorial : MonoBehaviour {

	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public TopBar_Canvas topBar;
	public Button backButton;
	public GameObject tutorialMask;
	public GameObject tutorialMask2;
	public GameObject tutorialMask3;

	public bool explainShown;
	public bool chooseCardShown;
	public bool enhanceShown;
	public bool doneShown;

	private EnhancementManager enhanceManager;
	string tutorialText1 = "Welcome to card enhancement! Here you can sacrifice a low level card to make your main card stronger";
	string tutorialText2 = "The Bottom panel displays all the cards that can be sacrificed. Choose carefully.";
	string tutorialText3 = "Tap on any of these cards at the bottom to start the enhancement.";
	string tutorialText4 = "Tap the ENHANCE button to begin the sacrifice.";
	string tutorialText5 = "Congratulations! You have completed the card enhancement tutorial! Go to My Cards to equip it.";
	
	void Start () {
		enhanceManager = gameObject.GetComponent<EnhancementManager>();
	}
	
	public void ShowBeginTutorial() {
		tutorialMask.SetActive(true);
		// Cards stay untappable until ShowChooseCard re-enables them.
		EnableDisableCards(false);
		genericMessage.init(tutorialText1, "OK", NextTutorial);
		
		Dictionary<string,object> param = new Dictionary<string,object>();
		param.Add("Stage", "Enhance Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, param);
	}
	
	public void ShowExplaination() {
		explainShown = true;
		tutorialMask2.SetActive(true);
		genericMessage.init(tutorialText2, "OK", NextTutorial);
	}
	
	public void ShowChooseCard() {
		chooseCardShown = true;
		EnableDisableCards(true);
		genericMessage.init(tutorialText3);
	}
	
	public void ShowTapOnEnhance() {
		enhanceShown = true;
		tutorialMask2.SetActive(false);
		tutorialMask3.SetActive(true);
		
		// The tutorial is recorded as complete, locally and on the saved player, as soon as this
		// step is reached, before any enhancement happens.
		PlayerPrefs.SetInt("ActivateEnhanceTutorial", 1);
		ServerData.Instance.my_player.enhanceTutDone = true;
		ServerData.Instance.my_player.savePlayer();
		
		// give back the silver, for enhance attempts
		ServerData.Instance.my_player.silver += Values.enhanceCost;
		topBar.ChangeSilver();
		
		// Back stays locked until ShowTutorialDone re-enables it.
		backButton.interactable = false;
		genericMessage.init(tutorialText4);
		genericMessage.transform.position = new Vector3(genericMessage.transform.position.x,-2.77f,0);
		
		// highlight the button by enabling the arrow
		enhanceManager.enhanceCardInfo.gameObject.GetComponent<Button>().enabled = false;
		arrow.gameObject.SetActive(true);
		
		Vector3 pos = enhanceManager.enhanceButton.gameObject.transform.position;
		pos.z = 0;
		// Places the arrow one unit above the enhance button, rotated -90 degrees about z so it
		// points down at it.
		pos.y += 1;
		
		arrow.transform.eulerAngles = new Vector3(0,0,-90);
		arrow.arrowPointingTo = arrowDirection.down;
		arrow.setPositon(pos);
	}
	
	public void ShowTutorialDone() {
		doneShown = true;
		tutorialMask3.SetActive(false);

		backButton.interactable = true;
		genericMessage.init(tutorialText5, "OK");
	}
	
	public void NextTutorial() {
		
		arrow.gameObject.SetActive(false);
		genericMessage.close();
		
		// Each flag is set by its own Show method, so successive calls advance one step at a time;
		// once enhanceShown is true, this only hides the arrow and closes the message.
		if(!explainShown) {
			ShowExplaination();
		}else if(!chooseCardShown) {
			ShowChooseCard();
		}else if(!enhanceShown) {
			ShowTapOnEnhance();
		}
	}
	
	public void EnableDisableCards(bool enable) {
		// The manager is fetched here as well, so this works even if it is called before Start has
		// run.
		enhanceManager = gameObject.GetComponent<EnhancementManager>();
		foreach (Transform middlePanel in enhanceManager.enhanceCardPanel.transform) {
			middlePanel.GetComponent<Button> ().enabled = enable;
		}
	}
}
