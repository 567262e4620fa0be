using UnityEngine;
using UnityEngine.UI;
using System;

// A yes/no question (prefab Prefabs/UI_Utilities/YesNoButton): YES runs the given action, NO closes the question.
// Not YesNoWindow, which is the store's purchase dialog for a StoreData.
public class YesNoButton : MonoBehaviour {

	public Text messageText;
	public Button YesButton;
	public Button NoButton;

	public void CreateButton(string message, Action yesAction)
	{
		messageText.text = message;
		YesButton.onClick.AddListener(() => yesAction());
		NoButton.onClick.AddListener(() => Destroy(gameObject));
	}
}
