/*
 * Drives a popup menu for one card in the collection. Start finds the card-detail script, hides
 * the battle button unless the card's meta type equals Values.c_abilities, and picks up an
 * optional sound object. The button handlers do one of four things: pass the card to the detail
 * panel through static fields, store it as the wheel selection and load the wheel scene, close the
 * menu, or start a coroutine. That coroutine spawns a battle panel, requests a target from
 * ServerData, waits each frame until foundPlayerToSteal is set, then hands the chosen victim to
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CardCollectionSubMenu : MonoBehaviour
{
	private OpenCardDetail cardDetailCanvas;
	public string cardMetaID;
	public Button battleForCardButton;
	GameSound sounds;

	// Use this for initialization
	void Start ()
	{
		cardDetailCanvas = GameObject.Find ("Script").GetComponent<OpenCardDetail>();
		// cardMetaID must be assigned before Start runs, because it keys this meta lookup.
		if(ServerData.Instance.cardsMetaList[cardMetaID].type != Values.c_abilities){
			battleForCardButton.gameObject.SetActive(false);
		}
		if(GameObject.Find ("soundObj") != null){
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound>();
		}
	}
	

	public void ViewDetailButton(){
		// The detail panel reads these static fields, so both are set before the call; clearing
		// the data ID stops a value left by an earlier card from being reused.
		OpenCardDetail.cardMetaObjectID = cardMetaID;
		OpenCardDetail.cardDataObjectID = "";
		cardDetailCanvas.OpenCardDetailPanel(null, null);
	}

	public void SpinButton(){
		
		if(sounds!=null){
			sounds.PlayButtonSound();
		}
		ServerData.Instance.my_player.wheelCardSelectedId = this.cardMetaID;
		Util.loadScene(Values.scenes[Values.scn_wheelOfFortune]);

	}

	public void CloseButton(){
		if(sounds!=null){
			sounds.PlayButtonSound();
		}
		// The visible container is the grandparent, so it is hidden before this menu object is
		// destroyed.
		this.gameObject.transform.parent.transform.parent.gameObject.SetActive(false);
		Destroy(this.gameObject);
	}
	
	public void OpenBattleForCards(){
		if(sounds!=null){
			sounds.PlayButtonSound();
		}
		StartCoroutine(FindPlayerToSteal());

		// The coroutine runs up to its first yield inside StartCoroutine, so the battle panel
		// already exists when the tutorial step advances.
		CardCollectionTutorial cardTutorial = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
		if(cardTutorial!=null && cardTutorial.enabled){
			cardTutorial.NextTutorial();
		}
	}

	public IEnumerator FindPlayerToSteal(){
		GameObject stealPanel = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/BattleForCards Panel")) as GameObject;
		stealPanel.transform.SetParent(GameObject.Find("Canvas/Background").transform, false);

		BattleForCardsPanel bfcManager = stealPanel.GetComponent<BattleForCardsPanel>();

		CardCollectionTutorial cardTutorial = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
		if(cardTutorial!=null && cardTutorial.enabled){
			// In the tutorial the request passes true and the panel's close button is disabled, so
			// the player cannot leave that step.
			ServerData.Instance.GetPlayerToSteal(cardMetaID, true);
			bfcManager.xButton.interactable = false;
		}else{
			if(bfcManager!=null){
				Util.AddCloseDialogToBackButton(() => bfcManager.DestroyPanel());
			}
			ServerData.Instance.GetPlayerToSteal(cardMetaID, false);
		}
		// There is no timeout, so this waits as long as the flag stays false.
		while(!ServerData.Instance.foundPlayerToSteal){
			yield return null;
		}

		if(bfcManager!=null){
			bfcManager.InitBattleForCards(ServerData.Instance.my_player.chosenVictim);
		}
	}
}
