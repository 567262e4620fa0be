/*
 * Runs a guided tutorial on the card collection screen: it shows messages through genericMessage,
 * points at targets with the arrow, and turns off buttons and scrolling so only the highlighted
 * card or submenu entry responds. Flags on CardCollectionsManager choose the active track:
 * spinTut, battleTut, the static lockTut, or profileTut. NextTutorial is the OK callback of the
 * first messages and advances a track by taking the first step whose flag is still false. Each
 * Show method sets its flag, so calling them out of order skips or repeats steps. Start must run
 * first, because every step reads collManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class CardCollectionTutorial : MonoBehaviour {

	/// <summary>
	/// Temporary arrows, one per card slot of the chosen collection; index i points at card i in
	/// PlaceArrowAtCards, and ShowCardTutorial destroys them.
	/// </summary>
	private List<GameObject> arrows = new List<GameObject>();
	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public GameObject tutorialMask;
	public GameObject topBarMask;
	private CardCollectionsManager collManager;
	/// <summary>
	/// Step flags: each is set when its step is shown, and NextTutorial checks them in a fixed
	/// order for each track.
	/// </summary>
	public bool spinIntroShown;
	public bool cardShown;
	public bool spinnerShown;
	public bool battleShown;
	public bool lockTutShown;
	public bool collectWayShown;
	public GameObject grayedOutCard;
	public GameObject ownedCard;
	public Canvas topbarCanvas;
	/// <summary>
	/// Set by FindGrayedOutCard; EnableDisableAllButtons skips this image, so the target card stays
	/// tappable while the rest are locked.
	/// </summary>
	private Image grayedOutImage;
	private Image ownedCardImage;
	/// <summary>
	/// Card count of the collection holding the grayed-out card; it sets both the number of arrows
	/// and the loop bound in PlaceArrowAtCards.
	/// </summary>
	private int cardsAmount;

	private string tutorialText1 = "Welcome to the Card Collection! Here, you can get great rewards by collecting cards.";
	private string tutorialText2 = "You can collect cards by playing quests, buying card packs, stealing cards or spinning the wheel of fortune";
	private string tutorialText3 = "Let's try collecting this card with some wheel spinning. Tap on this card.";
	private string tutorialText4 = "Tap SPIN TO COLLECT to go to the wheel spinner";
	private string tutorialText5 = "Tap BATTLE FOR CARD to find a player to steal";
	private string tutorialText6 = "You have learned spinning. Now let's try to steal from another player.";
	private string tutorialText7 = "Tap this card to bring up its submenu.";
	private string tutorialText8 = "Your potion card can be stolen by another player but you can prevent that by locking it. Tap on this card.";
	private string tutorialText9 = "Tap on lock to protect your card from being stolen";
	private string tutorialText10 = "You can open your profile window by tapping on your name on the top bar";



	void Start(){
		collManager = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;

	}

	/// <summary>
	/// Starts the spin or battle track only if a grayed-out card exists; otherwise it turns the
	/// tutorial off and hides both masks. The analytics event is logged with the "Spinner Tutorial"
	/// stage in every branch.
	/// </summary>
	public void ShowBeginTutorial () {

		tutorialMask.SetActive(true);
		topBarMask.SetActive(true);
		grayedOutCard = FindGrayedOutCard();

		if(grayedOutCard!=null){

			if(collManager.spinTut){
				genericMessage.init(tutorialText1,"OK",NextTutorial);
				// An arrow is made for every slot, including inactive ones; PlaceArrowAtCards
				// hides the arrows whose card is inactive.
				for(int i=0;i<cardsAmount;i++){
					GameObject ar = Instantiate(Resources.Load<GameObject>("Prefabs/Arrow")) as GameObject;
					ar.transform.eulerAngles = new Vector3(0, 0, -90);
					arrows.Add(ar);
				}
				// Deferred so the arrows are placed after FindGrayedOutCard has moved the target
				// collection to child 0, which PlaceArrowAtCards reads.
				Invoke("PlaceArrowAtCards",0.2f);
			}
			else if(collManager.battleTut){
				genericMessage.init(tutorialText6,"OK",NextTutorial);
			}

		}
		else{
			this.enabled =false;
			collManager.isTutorialModeOn = false;
			tutorialMask.SetActive(false);
			topBarMask.SetActive(false);
		}
		Dictionary<string,System.Object> hit_params1=new Dictionary<string,System.Object>();
		hit_params1.Add("Stage", "Spinner Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, hit_params1);
	}

	public void ShowWayToCollect(){
		collectWayShown = true;
		genericMessage.init(tutorialText2,"OK",NextTutorial);
	}

	public void ShowCardTutorial(){
		cardShown = true;
		foreach(var ar in arrows){
			Destroy(ar);
		}
		// No callback is passed, so closing this message does not call NextTutorial.
		genericMessage.init(tutorialText3,null);
		arrow.gameObject.SetActive(true);
		EnableDisableButtons(false);
		EnableDisableAllButtons(false);
		EnableDisableScrolling(false);
		Invoke("DisableMask",0.2f);
		
		if(grayedOutCard!=null){
			Vector3 pos = grayedOutCard.transform.position;
			// The arrow sits one world unit left of the card, the same offset used for the lock
			// and submenu arrows.
			pos.x = pos.x-1;
			arrow.transform.position = pos;
		}
	}

	public void ShowBattleTutorial(){
		cardShown = true;
		genericMessage.init(tutorialText7,null);
		arrow.gameObject.SetActive(true);
		EnableDisableButtons(false);
		EnableDisableAllButtons(false);
		EnableDisableScrolling(false);
		Invoke("DisableMask",0.2f);
		
		if(grayedOutCard!=null){
			Vector3 pos = grayedOutCard.transform.position;
			pos.x = pos.x-1;
			arrow.transform.position = pos;
		}
		Dictionary<string,System.Object> hit_params1=new Dictionary<string,System.Object>();
		hit_params1.Add("Stage", "Card Stealing Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, hit_params1);
	}

	public void ShowTapOnSpinner(){
		spinnerShown =true;
		// grayedOutImage must already be set by FindGrayedOutCard; disabling its button keeps the
		// card from being tapped again while the submenu is open.
		grayedOutImage.GetComponent<Button>().enabled=false;
		CardCollectionSubMenu subMenu = FindObjectOfType(typeof(CardCollectionSubMenu)) as CardCollectionSubMenu;
		arrow.gameObject.SetActive(true);
		if(subMenu!= null){
			Invoke("PlaceArrowAtSpinner",0.2f);
			// Three of the four submenu buttons are disabled, leaving child 1/child 1 usable;
			// ShowTapOnBattle leaves child 1/child 2 usable instead.
			subMenu.transform.GetChild(0).gameObject.GetComponent<Button>().enabled = false;
			subMenu.transform.GetChild(1).gameObject.transform.GetChild(0).GetComponent<Button>().enabled =false;
			subMenu.transform.GetChild(1).gameObject.transform.GetChild(2).GetComponent<Button>().enabled =false;
		}
		genericMessage.init(tutorialText4,null);
		// Moves the message to a fixed world position, so it does not cover the submenu the arrow
		// points at.
		genericMessage.transform.position = new Vector3(0,-3.55f,0);
	}

	public void ShowTapOnBattle(){
		battleShown=true;
		grayedOutImage.GetComponent<Button>().enabled=false;
		CardCollectionSubMenu subMenu = FindObjectOfType(typeof(CardCollectionSubMenu)) as CardCollectionSubMenu;
		arrow.gameObject.SetActive(true);
		if(subMenu!= null){
			subMenu.transform.GetChild(0).gameObject.GetComponent<Button>().enabled = false;
			subMenu.transform.GetChild(1).gameObject.transform.GetChild(0).GetComponent<Button>().enabled =false;
			subMenu.transform.GetChild(1).gameObject.transform.GetChild(1).GetComponent<Button>().enabled =false;
			Invoke("PlaceArrowAtBattle",0.2f);
		}
		genericMessage.init(tutorialText5,null);
		genericMessage.transform.position = new Vector3(0,-3.55f,0);
	}

	/// <summary>
	/// With no opaque, unlocked card it clears the static lockTut flag and turns scrolling back on
	/// instead of running the step.
	/// </summary>
	public void ShowLockTutorial(){
		ownedCard = FindOwnedCard();
		if(ownedCard!=null){
			PlayerPrefs.SetInt("ActivateLockTutorial", 1);
			genericMessage.init(tutorialText8,null);
			EnableDisableButtons(false);
			EnableDisableAllButtons(false);
			EnableDisableScrolling(false);
			Invoke("DisableMask",0.2f);
			// This must come after EnableDisableAllButtons(false), which disabled every card
			// except grayedOutImage, including this one.
			ownedCardImage.GetComponent<Button>().enabled = true;
			Invoke("PlaceArrowAtCard",0.2f);
		}
		else
		{
			CardCollectionsManager.lockTut = false;
			collManager.scrollRect.enabled = true;
		}

		Dictionary<string,System.Object> hit_params1=new Dictionary<string,System.Object>();
		hit_params1.Add("Stage", "Lock Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, hit_params1);
	}

	public void ShowLockInCardDetailTutorial(){
		lockTutShown = true;
		StartCoroutine(PlaceArrowAtLock());
		if(topbarCanvas!=null){
			topbarCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		}
	}

	/// <summary>
	/// Ends the lock track and hands over to the profile track, then restores buttons and scrolling
	/// and disables this component.
	/// </summary>
	public void ShowLockTutorialDone(){
		CardCollectionsManager.lockTut = false;
		collManager.profileTut = true;
		EnableDisableButtons(true);
		EnableDisableAllButtons(true);
		EnableDisableScrolling(true);
		GetCard cardDetail = FindObjectOfType(typeof(GetCard)) as GetCard;
		this.enabled =false;
		if(cardDetail!=null){
			cardDetail.closeButton.interactable = true;
		}
	}

	public void ShowProfileTutorial(){
		collManager.profileTut = false;
		this.enabled = false;
	}
 
	/// <summary>
	/// Closes the current message and hides the arrow before picking the next step. If no track
	/// flag is set, nothing else happens.
	/// </summary>
	public void NextTutorial(){
		genericMessage.close();
		arrow.gameObject.SetActive(false);
		if(collManager.spinTut){
			if(collectWayShown == false){
				ShowWayToCollect();
			}
			else if(cardShown==false){
				ShowCardTutorial();
			}
			else if(spinnerShown==false){
				ShowTapOnSpinner();
			}

		}
		else if(collManager.battleTut){
			if(cardShown==false){
				ShowBattleTutorial();
			}
			else if(battleShown==false){
				ShowTapOnBattle();
			}
		}
		else if(CardCollectionsManager.lockTut){
			if(lockTutShown==false){
				ShowLockInCardDetailTutorial();
			}
			else
			{
				ShowLockTutorialDone();
			}
		}
	}

	public void DisableMask(){
		tutorialMask.SetActive(false);
	}

	public void EnableDisableButtons(bool enable){
		collManager.availableButton.enabled = enable;
		collManager.lockedButton.enabled = enable;
		collManager.claimedButton.enabled = enable;
		collManager.limitedButton.enabled = enable;
	}

	/// <summary>
	/// Scans active NORMAL collections in availablePanel for the first active card that is
	/// translucent (alpha below 1) and below legendary rarity. Example: if the first active
	/// collection's cards have alpha 1 and 0.5, the second card is picked. Its collection is moved
	/// to first sibling, and cardsAmount and grayedOutImage are recorded. It returns the card's
	/// parent, or null if no card matches.
	/// </summary>
	public GameObject FindGrayedOutCard(){
		GameObject grayedOut = null;
		for(int i=0;i<collManager.availablePanel.transform.childCount;i++){
			if(collManager.availablePanel.transform.GetChild(i).gameObject.activeInHierarchy){
				CollectionDetail detail = collManager.availablePanel.transform.GetChild(i).gameObject.GetComponent<CollectionDetail>();
				if(detail.collectionType ==CollectionType.NORMAL){
					for(int j=0;j<detail.cards.Length;j++){
						if(detail.cards[j].color.a <1 && detail.cards[j].gameObject.activeInHierarchy && detail.cards[j].GetComponent<CardInfo>().cardMeta.rarity <Values.rarityLegendary){
							detail.gameObject.transform.SetAsFirstSibling();
							grayedOut = detail.cards[j].transform.parent.gameObject;
							cardsAmount = detail.cards.Length;
							grayedOutImage = detail.cards[j];
							// This break leaves only the card loop; the check below stops the
							// collection loop.
							break;
						}
					}
				}
				if(grayedOut!=null){
					break;
				}
			}
		}
		return grayedOut;
	}

	/// <summary>
	/// Picks the first opaque, active card that is not currently locked. A lockedUntil whose year
	/// is past the threshold counts as a lock, and the lock has expired once server time minus
	/// lockedUntil is above zero. Example: a lock ending 60 seconds from now gives -60, so the card
	/// is skipped. Cards without CardInfo or cardData count as unlockable.
	/// </summary>
	public GameObject FindOwnedCard(){
		GameObject ownedCard = null;
		for(int i=0;i<collManager.availablePanel.transform.childCount;i++){
			if(collManager.availablePanel.transform.GetChild(i).gameObject.activeInHierarchy){
				CollectionDetail detail = collManager.availablePanel.transform.GetChild(i).gameObject.GetComponent<CollectionDetail>();
				if(detail.collectionType ==CollectionType.NORMAL){
					for(int j=0;j<detail.cards.Length;j++){

						CardInfo cardInfo = detail.cards[j].GetComponent<CardInfo>();
						bool isAbleUnlock = true;
						if(cardInfo !=null && cardInfo.cardData !=null){
							DateTime tempTime = ServerData.Instance.GetCurrentServerTime();
							if(cardInfo.cardData.lockedUntil.Year>2014){
								if(tempTime.Subtract(cardInfo.cardData.lockedUntil).TotalSeconds>0){
									isAbleUnlock = true;
								}
								else{
									isAbleUnlock = false;
								}
							}
							else{
								isAbleUnlock = true;
							}
						}

						if(detail.cards[j].color.a >=1 && detail.cards[j].gameObject.activeInHierarchy && isAbleUnlock){
							detail.gameObject.transform.SetAsFirstSibling();
							ownedCard= detail.cards[j].transform.parent.gameObject;
							ownedCardImage = detail.cards[j];
							break;
						}
					}
				}
				if(ownedCard!=null){
					break;
				}
			}
		}
		return ownedCard;
	}

	/// <summary>
	/// Children without a CollectionDetail are skipped; the reward card and submenu panel of each
	/// collection are toggled together with its cards.
	/// </summary>
	public void EnableDisableAllButtons(bool enable){
		foreach(Transform child in collManager.availablePanel.transform){
			var detail = child.GetComponent<CollectionDetail>();
			if(detail!=null){
				foreach(Image img in detail.cards){
					if(img != grayedOutImage){
						img.GetComponent<Button>().enabled = enable;
					}
				}
				detail.rewardCard.GetComponent<Button>().enabled = enable;
				detail.subMenuPanel.GetComponent<Button>().enabled = enable;
			}
		}
	}

	public void EnableDisableScrolling(bool enable){
		// Expects the ScrollRect to sit on the parent of availablePanel.
		collManager.availablePanel.transform.parent.gameObject.GetComponent<ScrollRect>().enabled = enable;
	}

	public void PlaceArrowAtCard(){
		arrow.gameObject.SetActive(true);
		Vector3 pos = ownedCard.transform.position;
		pos.x = pos.x-1;
		arrow.transform.position = pos;
	}

	/// <summary>
	/// Waits 0.8 seconds, raises the arrow's sorting layer, and looks for the open card detail. If
	/// the lock button is usable, it points at the button and shows the lock prompt. Otherwise it
	/// finishes the lock track at once. With no card detail, nothing more happens.
	/// </summary>
	IEnumerator PlaceArrowAtLock(){
		arrow.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.8f);
		arrow.gameObject.renderer.sortingLayerName = Util.sortingLayer7;
		GetCard cardDetail = FindObjectOfType(typeof(GetCard)) as GetCard;
		if(cardDetail!=null){
			if(cardDetail.lockButton.interactable){
				if(cardDetail.GetCanvas().renderMode == RenderMode.ScreenSpaceOverlay){
					cardDetail.GetCanvas().renderMode = RenderMode.ScreenSpaceCamera;
				}
				Vector3 pos = cardDetail.lockButton.transform.position;
				pos.x = pos.x-1;
				arrow.setPositon(pos);
				// Adds one lock to the local player's count before the player taps the lock.
				ServerData.Instance.my_player.locks = ServerData.Instance.my_player.locks+1;
				genericMessage.init(tutorialText9,null);
			}
			else{
				ShowLockTutorialDone();
			}

		}
	}

	public void PlaceArrowAtSpinner(){
		CardCollectionSubMenu subMenu = FindObjectOfType(typeof(CardCollectionSubMenu)) as CardCollectionSubMenu;
		Vector3 pos = subMenu.transform.position;
		pos.x = pos.x -1;
		// Uses setPositon, unlike the card-step methods, which set transform.position directly.
		arrow.setPositon(pos);
	}

	public void PlaceArrowAtBattle(){
		CardCollectionSubMenu subMenu = FindObjectOfType(typeof(CardCollectionSubMenu)) as CardCollectionSubMenu;
		Vector3 pos = subMenu.transform.position;
		pos.x = pos.x -1;
		// The battle target is one unit lower than the spinner target, both measured from the
		// submenu's own position.
		pos.y = pos.y -1;
		arrow.setPositon(pos);
	}

	/// <summary>
	/// Places each arrow 1.5 units above its card with z set to 0. It relies on child 0 being the
	/// collection found by FindGrayedOutCard and on arrows having cardsAmount entries.
	/// </summary>
	public void PlaceArrowAtCards(){
		var detail = collManager.availablePanel.transform.GetChild(0).GetComponent<CollectionDetail>();
		for(int i=0;i<cardsAmount;i++){
			if(detail.cards[i].gameObject.activeInHierarchy){
				Vector3 pos = detail.cards[i].transform.position;
				pos.y  = pos.y+1.5f;
				pos.z = 0;
				arrows[i].transform.position = pos;
			}
			else{
				arrows[i].gameObject.SetActive(false);
			}
		}
	
	}

	/// <summary>
	/// Turns the arrow to 90 degrees and marks it as pointing up, then places it 0.8 units below
	/// the top bar's XP text.
	/// </summary>
	public void PlaceArrowAtProfile(){
		TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		Vector3 pos = topBar.xpText.transform.position;
		pos.y = pos.y -0.8f;
		arrow.gameObject.SetActive(true);
		arrow.transform.eulerAngles = new Vector3(0, 0, 90);
		arrow.arrowPointingTo = arrowDirection.up;
		arrow.setPositon(pos);
	}
}
