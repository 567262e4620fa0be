/*
 * Fills a tabbed list of brag messages from ServerData.battleMessages once player data has loaded,
 * with one tab per message type. Choosing a tab restyles every tab and rewrites the buttons with
 * that type's messages, wiring each parent battleMessageButton back to this list. Choosing a
 * message stores it as the PvP brag message and hides the dialog.
 */
using UnityEngine;

public class battleMessages : MonoBehaviour {
	private ServerData srvr;
	public TextMesh[] messageButtons;
	public TextMesh[] categoryButtons;
	public GameObject battleMessageButton;
	public GameObject popUpMessageWindow;
	private bool isLoaded = false;
	private int currentType = 0;
	private string[] currentMessages = new string[6];
	private float originalHeight;
	public bool userWon;
	public Sprite activeTabSprite;
	public Sprite inactiveTabSprite;

	void Start () {
		srvr = ServerData.Instance;
		// One text slot per message button.
		currentMessages = new string[messageButtons.Length];
		originalHeight = messageButtons[0].transform.localPosition.y;
		popUpMessageWindow.SetActive(false);
	}

	void Update () {
		// Polled each frame until ServerData reports player data loaded; isLoaded limits this to a
		// single fill.
		if(srvr.playerDataLoaded && !isLoaded){
			isLoaded = true;
			ChangeCategory(currentType);
		}
	}

	public void ChangeCategory(int index){
		// PopulateText runs only when index matches a tab. An out-of-range index marks every tab
		// inactive and keeps the old text.
		for(int i = 0; i < categoryButtons.Length ; i++){
			if(i == index){
				currentType = index;
				PopulateText();
				categoryButtons[i].color = Values.color_Blood;
				categoryButtons[i].transform.parent.GetComponent<SpriteRenderer>().sprite = activeTabSprite;
			}
			else{
				categoryButtons[i].color = Values.color_Inactive;
				categoryButtons[i].transform.parent.GetComponent<SpriteRenderer>().sprite = inactiveTabSprite;
			}
		}
	}

	public void SelectMessage(int index){
		// Line breaks become spaces and the text is quoted, so a button showing Too\nslow stores
		// "Too slow".
		string selectedMsg = "\"" + messageButtons[index].text.Replace("\n", " ").Trim() + "\"";
		string newMsg = srvr.my_player.username+ "'s battle against " + srvr.pvpServerData.pvpOpponentData.targetName + " was victorious!";
		srvr.pvpServerData.pvpOpponentData.bragMessage = selectedMsg;
		Debug.Log("SELECTMESSAGE");
		battleMessageButton.SetActive(false);
		gameObject.SetActive(false);
	}

	private void PopulateText(){
		Debug.Log("Populating Battle Message Buttons");
		int _index = 0;
		// Matching messages fill the buttons in list order. Buttons past the number of matches
		// keep their earlier text.
		foreach(battleMessage _msg in srvr.battleMessages){
			if(_msg.type == currentType){
				Debug.Log(_index);
				currentMessages[_index] = _msg.message;
				messageButtons[_index].text = currentMessages[_index];
				messageButtons[_index].GetComponentInChildren<TextMesh>().text = _msg.message;
				Transform msgText = messageButtons[_index].transform;
				int ts = messageButtons[_index].gameObject.GetComponentInChildren<TextMeshWrap>().wrapText(messageButtons[_index].text);
				// Pointing each parent button at its slot lets its click call SelectMessage with
				// that index.
				msgText.parent.GetComponent<battleMessageButton>().index = _index;
				msgText.parent.GetComponent<battleMessageButton>().bMessages = this;
				msgText.parent.GetComponent<battleMessageButton>().message = true;
				_index++;
			}
		}
	}
}
