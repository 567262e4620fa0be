/*
 * Fades a TextMesh out, then destroys it. Fade must be started as a coroutine. It drops alpha by
 * 0.01 per frame, taking 100 frames from 1, and runs only once.
 */
using UnityEngine;
using System.Collections;

public class BonusTextFade : MonoBehaviour
{

	public TextMesh bonusText;
	Color fadeColor;
	bool runOnce;
	
	void Start() {
		init ();
	}

	public void init ()
	{
		bonusText = gameObject.GetComponent<TextMesh> ();
		fadeColor = bonusText.color;
		runOnce = true;
	}

	public IEnumerator Fade ()
	{
		if (runOnce) {
			runOnce = false;
			while (fadeColor.a > 0) {
				fadeColor.a = fadeColor.a - 0.01f;
				bonusText.color = fadeColor;
				yield return null;
			}
			Destroy (gameObject);
		}

	}

}
