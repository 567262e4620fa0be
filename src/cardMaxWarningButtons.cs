/*
 * Plays a button sound, then forwards the click to Discard and/or SellCard. With both flags set,
 * Discard runs first.
 */
using UnityEngine;

public class cardMaxWarningButtons : MonoBehaviour {

	public cardMaxWarning warningMain;
	public bool isDiscard;
	public bool isSell;

	void OnMouseUp()
	{
		if(GameObject.Find("soundObj"))
		{
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}
		if(isDiscard)
		{
			warningMain.Discard();
		}
		if(isSell)
		{
			warningMain.SellCard();
		}
	}
}
