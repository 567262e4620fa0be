/*
 * Defines battleMessage, a typed text read from ServerData, and the button that drives the
 * battle-message dialog. Each click plays a sound, runs the action chosen by its flags, then
 * points the physical back button at a close handler.
 */
using UnityEngine;

public class battleMessage{
	public int type;
	public string message;
}

public class battleMessageButton: MonoBehaviour {

	public battleMessages bMessages;
	public RewardsPF rewardsPF;
	public int index;
	public bool category;
	public bool button;
	public bool message;
	public bool close;
	private GameSound sounds;
	// Use this for initialization
	void Start () {
		if(GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();	
		}
	}

	void OnMouseUp()
	{
		if(sounds)
			sounds.PlayButtonSound();

		RunButton();
		// If an OKButton exists, back closes the send-message pop-up; otherwise it closes the
		// whole dialog.
		OKButton ok = FindObjectOfType(typeof(OKButton)) as OKButton;
		if(ok != null)
		{
			//trying to close the send message window
			Util.AddCloseDialogToBackButton(CloseSendMessageWindow);
		}
		else
		{
			Util.AddCloseDialogToBackButton(CloseBattleMessageWindow);
		}
	}



	// Update is called once per frame
	void Update () {
	
	}

	void RunButton()
	{
		// Flags are checked in this order, so button beats category, which beats close. With none
		// of them set, a click sends message index.
		if(button == true)
		{
			bMessages.gameObject.SetActive(true);
			if(bMessages.popUpMessageWindow.activeInHierarchy){
				bMessages.popUpMessageWindow.SetActive(false);
			}
			rewardsPF.selectMessageShown = true;
		}
		else if(category){
			bMessages.ChangeCategory(index);
		}
		else if(close){
			gameObject.transform.parent.gameObject.SetActive(false);
			Util.ResetPhysicalBackButton();
		}
		else
		{
			// The confirmation is shown before SelectMessage deactivates the battleMessages
			// object.
			bMessages.popUpMessageWindow.SetActive(true);
			bMessages.popUpMessageWindow.GetComponentInChildren<TextMesh>().text = "Message Sent";

			Util.AddCloseDialogToBackButton(CloseSendMessageWindow);

			bMessages.SelectMessage(index);

		}
	}

	public void CloseBattleMessageWindow()
	{
		bMessages.gameObject.SetActive(false);
		Util.ResetPhysicalBackButton();
	}

	public void CloseSendMessageWindow()
	{
		OKButton ok = FindObjectOfType(typeof(OKButton)) as OKButton;

		if(ok != null)
		{
			ok.CloseSendMessageWindow();
		}

		Util.ResetPhysicalBackButton();
	}
}
