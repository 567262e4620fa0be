using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// The ChooseAvatar scene: a new player logs in (Facebook or guest), reveals the starter cards,
// picks one character as avatar and a name, and goes on to HomeScreen.
public class ChooseAvatar : MonoBehaviour {

	public GameObject loginPanel;
	public GameObject avatarSelectObject;
	public GameObject namePanel;
	public GameObject nameTakenObject;
	public Store_Card cardTemplate;
	public Text revealText;
	public Image avatarImage;
	public InputField nameInputField;

	public static bool chooseAvatarReady; //set by ServerData once the new player (with starter cards) is loaded
	public static bool validName;
	public static bool invalidName;
	public static bool doneSelectingName;

	ServerData srvr;
	List<Store_Card> cards = new List<Store_Card>();
	List<CardData> avatars = new List<CardData>();
	int cardsFlipped;
	int avatarIdx;

	void Start () {
		srvr = ServerData.Instance;
		validName = invalidName = doneSelectingName = false;
		loginPanel.SetActive(!chooseAvatarReady);
		avatarSelectObject.SetActive(false);
		namePanel.SetActive(false);
	}

	void Update () {
		if (chooseAvatarReady) {
			chooseAvatarReady = false;
			ShowStarterCards();
		}
		if (invalidName) {
			invalidName = false;
			nameTakenObject.SetActive(true);
			nameInputField.interactable = true;
		}
		if (validName) {
			validName = false;
			doneSelectingName = true;
			SavePlayer();
		}
	}

	public void LoginWithFacebook () {
		srvr.FB_connect.init(); //facebookConnect moves ServerData on after the login
	}

	public void PlayAsGuest () {
		loginPanel.SetActive(false);
		srvr.MoveStateForward(1); //load the player
	}

	void ShowStarterCards () {
		loginPanel.SetActive(false);
		foreach (CardData card in srvr.my_player.newCards) {
			Store_Card sc = (Instantiate(cardTemplate.gameObject) as GameObject).GetComponent<Store_Card>();
			sc.transform.SetParent(cardTemplate.transform.parent, false);
			sc.Init(card.cardMeta, this);
			cards.Add(sc);
			if (card.cardMeta.type == Values.c_character) {
				avatars.Add(card);
			}
		}
		cardTemplate.gameObject.SetActive(false);
		revealText.text = "REVEAL";
	}

	public void RevealButton () {
		if (cardsFlipped < cards.Count) {
			foreach (Store_Card card in cards) {
				if (!card.isFlipped) {
					StartCoroutine(card.FlipCard());
					ChangeRevealButton();
				}
			}
		} else {
			avatarSelectObject.SetActive(true);
			NextAvatar(0);
		}
	}

	public void ChangeRevealButton () {
		cardsFlipped++;
		if (cardsFlipped >= cards.Count) {
			revealText.text = "CHOOSE AVATAR";
		}
	}

	public void NextAvatar (int step) {
		avatarIdx = (avatarIdx + step + avatars.Count) % avatars.Count;
		avatars[avatarIdx].cardMeta.loadImageToSprite(null, avatarImage);
	}

	public void SelectAvatar () {
		avatarSelectObject.SetActive(false);
		namePanel.SetActive(true);
	}

	public void SubmitName () {
		nameTakenObject.SetActive(false);
		nameInputField.interactable = false;
		srvr.ValidateUsername(nameInputField.text);
	}

	void SavePlayer () {
		PlayerData player = srvr.my_player;
		CardData avatar = avatars[avatarIdx];
		player.avatarCardID = avatar.cardDataObjectId;
		player.avatarCardMetaID = avatar.cardMetaId;
		avatar.addToDeck("Deck 1");
		player.myCards.RemoveCardFromDeck(avatar);
		player.myDeck.addCard(avatar);
		avatar.saveToServerObject(player.myDeck);
		player.setUserName(nameInputField.text.Trim()); //saves the player with name and avatar

		if (srvr.chatConnected) { //the chat id carries the name and avatar
			srvr.canDisconnectChat = true;
			srvr.chatClient.Disconnect();
		}
		srvr.isPlayerLoaded = true; //ServerData goes on to HomeScreen
	}
}
