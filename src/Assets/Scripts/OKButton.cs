/*
 * On mouse release, hides the parent window and calls Util.ResetPhysicalBackButton.
 */
using UnityEngine;

public class OKButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	void OnMouseUp ()
	{
		CloseSendMessageWindow();
	}

	public void CloseSendMessageWindow ()
	{
		gameObject.transform.parent.gameObject.SetActive (false);
		Util.ResetPhysicalBackButton ();

	}
}
