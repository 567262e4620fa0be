/*
 * Opens a chat panel when the button is pressed. OpenChatWindow loads the panel prefab under the
 * given panel, disables this button and, on the episode selection scene, blocks navigation input.
 * After the panel's move coroutine finishes, it initializes the chat manager with a scene- and
 * season-dependent mode.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ChatButton : MonoBehaviour {

	public GameObject backButton;
	public GameObject arrowLeft;
	public GameObject arrowRight;
	public Canvas mainCanvas;
	public GameObject chatNotification;

	private GameObject chatPanel;
	private GameSound sounds;

	// Use this for initialization
	void Start () {
		// Chat stays unavailable until the quest tutorial is done.
		if (!ServerData.Instance.my_player.questTutDone)
		{
			GetComponent<Button>().interactable = false;
		}

		if (GameObject.Find("soundObj")!=null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}
	
	// Update is called once per frame
	void Update () {

	}

	public void OpenChat(GameObject mainPanel)
	{
		if(sounds)
			sounds.PlayButtonSound();

		StartCoroutine(OpenChatWindow(mainPanel));
	}

	public IEnumerator OpenChatWindow(GameObject mainPanel)
	{
		chatNotification.SetActive(false);

		GameObject chatPanelObj = Instantiate(Resources.Load<GameObject>("Prefabs/Chat/Chat Panel")) as GameObject;
		chatPanel = chatPanelObj;
		chatPanelObj.transform.SetParent(mainPanel.transform, false);
		ChatManager chatManager = chatPanelObj.GetComponent<ChatManager>();

		GetComponent<Button>().interactable = false;

		if (Application.loadedLevelName == Values.scenes[Values.scn_epiSelection])
		{
			transform.parent.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

			// Null checks allow scenes that lack these navigation objects.
			if(backButton)
				backButton.GetComponent<BoxCollider2D>().enabled = false;
			if(arrowLeft)
				arrowLeft.GetComponent<BoxCollider>().enabled = false;
			if(arrowRight)
				arrowRight.GetComponent<BoxCollider>().enabled = false;
		}

		StartCoroutine(chatManager.MoveChatPanel());
		// Polls once per frame so Init runs only after the panel has finished moving.
		while(!chatManager.doneMovingChat)
			yield return null;

		if(Application.loadedLevelName == Values.scenes[Values.scn_epiSelection])
		{
			// Season index 1 gives mode 1 and other seasons give 2; scenes other than episode
			// selection use 0.
			if (ServerData.Instance.my_player.seasonIdx == 1)
				chatManager.Init(1);
			else
				chatManager.Init(2);
		}
		else
			chatManager.Init(0);
	}
}
