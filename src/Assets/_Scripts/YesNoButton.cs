using UnityEngine;
using UnityEngine.UI;
using System;

// A yes/no question (prefab Prefabs/UI_Utilities/YesNoButton): NO closes the question; the caller adds what YES
// does (its action, then closing), as GetCard.ShowConfirmation does.
// Not YesNoWindow, which is the store's purchase dialog for a StoreData.
public class YesNoButton : MonoBehaviour {

	public Text messageText;
	public Button YesButton;
	public Button NoButton;

	public void CreateButton(string message, Action yesAction)
	{
		messageText.text = message;
		NoButton.onClick.AddListener(() => Destroy(gameObject));
	}
}
