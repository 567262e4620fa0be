/*
 * Opens a single card detail dialog from a prefab and tears it down again. OpenCardDetailPanel
 * instantiates the canvas, hands the CardMover and CardInfo to its GetCard component and makes
 * sure an EventSystem exists. It then starts OpenCard, which grows the panel from a tenth of its
 * size and only after that wires the close button. CloseButton, reached from that button or the
 * back button, destroys the canvas and any EventSystem created here. It also clears the static
 * card IDs and runs follow-ups that depend on the loaded scene and the tutorial flags.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class OpenCardDetail : MonoBehaviour {

	public GameObject cardDetailPanel;
	GameObject cardPanel;
	GameObject eventSystem;
	public static string cardDataObjectID;
	public static string cardMetaObjectID = null;

	GetCard cardDetail;
	Button fullImageButton;
	private static OpenCardDetail instance;
	public static bool justSetAvatar = false;

	private GameSound sounds;

	// Use this for initialization
	void Start () {
		if (GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}

	public void OpenCardDetailPanel(CardMover cardMover = null, CardInfo cardInfo = null) {
		// The canvas is renamed CardDetailCanvas below, so this check stops a second dialog from
		// opening while one exists.
		if (GameObject.Find("CardDetailCanvas") != null) return;
		
		GameObject cardDetailCanvas = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/Card Details Canvas"));
		cardDetail = cardDetailCanvas.GetComponent<GetCard>();
		cardDetail.cardMover = cardMover;
		cardDetail.cardInfo = cardInfo;

		if(GameObject.Find("EventSystem") == null) 
		{
			// Only an EventSystem created here is kept in the field, so CloseButton destroys that
			// one and not one the scene already had.
			eventSystem = new GameObject();
			eventSystem.name = "EventSystem";
			eventSystem.AddComponent("EventSystem");
			eventSystem.AddComponent("StandaloneInputModule");
			eventSystem.AddComponent("TouchInputModule");
		}

		cardDetailCanvas.name = "CardDetailCanvas";
		cardPanel = cardDetailCanvas.transform.GetChild(0).gameObject;
		StartCoroutine(OpenCard());

		Util.AddCloseDialogToBackButton(()=>{
			CloseButton();
		});
	}

	IEnumerator OpenCard() {
		RectTransform cardPanelRect = cardPanel.GetComponent<RectTransform> ();
		cardPanelRect.localScale = new Vector3(0.1f, 0.1f, 0.1f);

		// Speed is always 3.5. MoveTowards moves the whole vector, and the distance from 0.1 to 1
		// on three axes is about 1.56, so the growth takes roughly 0.45 seconds.
		while (cardPanelRect.localScale.x < 1f) {
			float speed = 0.5f;
			speed += 3f;
			cardPanelRect.localScale = Vector3.MoveTowards (cardPanelRect.localScale, Vector3.one, Time.deltaTime * speed);
			yield return null;
		}
		AddCloseButton ();
	}

	public void AddCloseButton() {
		// This needs a child named "Close Button" under the panel, and it is only wired once the
		// opening animation has finished.
		Button cardDetailCloseButton = cardPanel.transform.Find ("Close Button").gameObject.GetComponent<Button> ();
		cardDetailCloseButton.onClick.AddListener (delegate {
			CloseButton();
		});
	}

	public void CloseButton() {
		if(sounds) { sounds.PlayButtonSound(); }
		
		Destroy(GameObject.Find("CardDetailCanvas").gameObject);
		if(eventSystem != null) { Destroy(eventSystem); }

		cardDataObjectID = string.Empty;
		cardMetaObjectID = string.Empty;
		// The image references are dropped before UnloadUnusedAssets so that the card art can be
		// freed.
		cardDetail.charImage = null;
		cardDetail.fullCharImage = null;

		Resources.UnloadUnusedAssets();
		cardDetail = null;

		// RefillPopUp also sets this flag during the refill tutorial. Here the flag is cleared and
		// the deck builder scene is reloaded.
		if (justSetAvatar == true) {
			justSetAvatar = false;
			Util.loadScene (Values.scenes[Values.scn_deckBuilder]);
		}

		if(DeckBuilder.isTutorialModeOn)
		{
			MyCardTutorial myCardsTutorial = FindObjectOfType(typeof(MyCardTutorial)) as MyCardTutorial;
			if(myCardsTutorial != null) myCardsTutorial.ShowTutorialDone();
		}
		if(ServerData.Instance.my_player.questTutDone == false && Application.loadedLevelName == Values.scenes[Values.scn_match3])
		{
			RewardsPF popupFeature = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
			if(popupFeature != null) { popupFeature.ShowTapOnMyCard(); }
		}

		if(Application.loadedLevelName == Values.scenes[Values.scn_cardCollection])
		{
			CardCollectionsManager ccm = FindObjectOfType (typeof(CardCollectionsManager)) as CardCollectionsManager;
			if(ccm != null && ccm.profileTut == true)
			{
				CardCollectionTutorial cct = ccm.gameObject.GetComponent<CardCollectionTutorial>();
				cct.ShowProfileTutorial();
			}
		}
		if(Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder]) DeckBuilder.currentOpenedCard = null;
		if(Application.loadedLevelName == Values.scenes[Values.scn_storeScreen])
		{
			Store_Canvas storeUI = FindObjectOfType(typeof(Store_Canvas)) as Store_Canvas;
			if(storeUI != null && storeUI.isTutorialModeOn && storeUI.genericMessage.gameObject.activeInHierarchy) 
				storeUI.genericMessage.mgsTextMesh.offsetZ = 0f;
		}
		Util.ResetPhysicalBackButton();
	}
}
