/*
 * Init takes a channel index (0 global, 1 and 2 the seasons) and shows only that channel's panel.
 * It subscribes to the channel when ServerData has a chat client that has not yet joined it, then
 * starts ShowHistory. ShowHistory fetches the history only when that channel's static flag is
 * unset, waits for ServerData to finish, and redraws the panel from ServerData's list for the
 * channel. SendChatMessage publishes to the same channel. ShowChatReconnecting reruns Init once
 * the chat is connected again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

// The chat panel (Prefabs/Chat/Chat Panel): shows the global or a season channel of ServerData's Photon chat
// and sends the player's messages through it.
public class ChatManager : MonoBehaviour {

	public GameObject globalChatPanel;
	public GameObject season1ChatPanel;
	public GameObject season2ChatPanel;
	public GameObject reconnectingObject;
	public InputField chatInputField;
	public bool doneMovingChat;

	//set by ServerData when a channel's history came from the server
	public static bool gotGlobalChatHistory;
	public static bool gotSeason1ChatHistory;
	public static bool gotSeason2ChatHistory;

	/// <summary>
	/// These are in the same order as panels and ShowHistory's two arrays, so one channelIdx picks
	/// matching entries from each; it must be 0 to 2.
	/// </summary>
	static readonly string[] channels = { Values.globalChannel, Values.season1Channel, Values.season2Channel };
	int channelIdx;
	ServerData srvr;

	/// <summary>
	/// A new array is built on each read, so later changes to the three panel fields are seen.
	/// </summary>
	GameObject[] panels { get { return new GameObject[] { globalChatPanel, season1ChatPanel, season2ChatPanel }; } }

	public void Init (int channelIdx) {
		srvr = ServerData.Instance;
		this.channelIdx = channelIdx;
		for (int i = 0; i < channels.Length; i++) {
			panels[i].SetActive(i == channelIdx);
		}
		if (srvr.chatClient != null && !srvr.my_player.chatSubscribedChannels.Contains(channels[channelIdx])) {
			srvr.chatClient.Subscribe(new string[] { channels[channelIdx] }, Values.chatLimit);
		}
		StartCoroutine(ShowHistory());
		Util.AddCloseDialogToBackButton(CloseChat);
	}

	IEnumerator ShowHistory () {
		// The flags are copied when the coroutine starts, so a flag set afterwards is not seen by
		// this run.
		bool[] gotHistory = { gotGlobalChatHistory, gotSeason1ChatHistory, gotSeason2ChatHistory };
		if (!gotHistory[channelIdx]) {
			srvr.GetChatHistory(channels[channelIdx], Values.chatLimit);
			// There is no timeout: the panel stays empty for as long as ServerData leaves this
			// flag false.
			while (!srvr.doneGettingChatHistory) {
				yield return null;
			}
		}
		List<ChatClass>[] histories = { srvr.globalChatHistory, srvr.season1ChatHistory, srvr.season2ChatHistory };
		GameObject panel = panels[channelIdx];
		// Earlier lines are removed so that a rerun of Init, as after reconnecting, does not show
		// the messages twice.
		ClearPanel(panel);
		foreach (ChatClass chat in histories[channelIdx]) {
			CreateChatObject(panel.transform, chat.username, chat.avatarObjectId, chat.message, chat.isModerator);
		}
	}

	//slides the panel in from the left
	public IEnumerator MoveChatPanel () {
		RectTransform rect = GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(-Screen.width, 0f);
		while (rect.anchoredPosition.x < 0f) {
			// At 3000 units a second, a screen 1280 wide is crossed in about 0.43 seconds.
			rect.anchoredPosition = Vector3.MoveTowards(rect.anchoredPosition, Vector3.zero, 3000f * Time.deltaTime);
			yield return null;
		}
		doneMovingChat = true;
	}

	public void CreateChatObject (Transform panel, string username, string avatarObjectId, string message, bool isModerator) {
		GameObject line = Instantiate(Resources.Load<GameObject>("Prefabs/Chat/ChatObject")) as GameObject;
		line.transform.SetParent(panel, false);
		line.transform.Find("Username").GetComponent<Text>().text = isModerator ? "<color=red>" + username + " (MOD)</color>" : username;
		line.transform.Find("Message").GetComponent<Text>().text = message;
		CardMeta avatar;
		// An avatar id that is not in the list leaves the prefab's own image.
		if (ServerData.Instance.cardsMetaList.TryGetValue(avatarObjectId, out avatar)) {
			avatar.loadImageToSprite(null, line.transform.Find("Avatar").GetComponent<Image>());
		}
	}

	public void ClearPanel (GameObject panel) {
		foreach (Transform line in panel.transform) {
			Destroy(line.gameObject);
		}
	}

	//shown from a chat disconnect until ServerData is connected again, then the channel is shown anew
	public IEnumerator ShowChatReconnecting () {
		reconnectingObject.SetActive(true);
		while (!ServerData.Instance.chatConnected) {
			yield return null;
		}
		reconnectingObject.SetActive(false);
		Init(channelIdx);
	}

	public void SendChatMessage () {
		string message = chatInputField.text.Trim();
		// Input that is only whitespace sends nothing and stays in the field.
		if (message == string.Empty || srvr.chatClient == null) {
			return;
		}
		srvr.chatClient.PublishMessage(channels[channelIdx], message);
		if (Values.enableSaveChatToServer) {
			srvr.SaveChatToServer(message, channels[channelIdx]);
		}
		chatInputField.text = string.Empty;
	}

	public void CloseChat () {
		ChatButton chatButton = FindObjectOfType(typeof(ChatButton)) as ChatButton;
		if (chatButton) {
			chatButton.GetComponent<Button>().interactable = true;
			// the episode selection's back button and season arrows, which opening the chat turned off
			if (Application.loadedLevelName == Values.scenes[Values.scn_epiSelection]) {
				if (chatButton.backButton)
					chatButton.backButton.GetComponent<BoxCollider2D>().enabled = true;
				if (chatButton.arrowLeft)
					chatButton.arrowLeft.GetComponent<BoxCollider>().enabled = true;
				if (chatButton.arrowRight)
					chatButton.arrowRight.GetComponent<BoxCollider>().enabled = true;
			}
		}
		Destroy(gameObject);
		Util.ResetPhysicalBackButton();
	}
}
