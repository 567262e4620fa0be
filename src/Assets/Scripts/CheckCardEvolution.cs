/*
 * Shows lock overlays on a menu button until the player reaches the evolve unlock level and, after
 * deck data loads, pulses the button between red and its own color while DeckBuilder flags a
 * finished evolution or enhancement; StopPopping clears the flags and halts it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CheckCardEvolution : MonoBehaviour {

	public static bool isDoneEvolving;
	public static bool isDoneEnhancing;
		
	public static bool isDoneLoading;

	public List<GameObject> locks;

	private Animator anim;
	private RectTransform rect;
	private UnityEngine.UI.Image buttonImage;

	private bool runOnce = true;
	private Coroutine notification;
	
	void Start()
	{
		rect = GetComponent<RectTransform>();
		anim = GetComponent<Animator>();
		buttonImage = this.gameObject.GetComponent<UnityEngine.UI.Image>();

		// Lock visibility is decided once in Start and is not rechecked here.
		if (ServerData.Instance.my_player.level < Values.levelUnlockEvolve)
		{
			foreach (GameObject obj in locks)
			{
				obj.SetActive(true);
			}
		}
		else
		{
			foreach (GameObject obj in locks)
			{
				obj.SetActive(false);
			}
		}
	}
	
	void Update()
	{
		// runOnce limits this check to the first frame after loading.
		if (DeckBuilder.isDoneLoading && runOnce) {
			runOnce = false;
			// One script serves both buttons; the GameObject name selects which flag applies.
			if (DeckBuilder.isDoneEvolving && this.gameObject.name == "Card Evolution Button")
			{
				notification = StartCoroutine(Notification());
			}
			if (DeckBuilder.isDoneEnhancing && this.gameObject.name == "Card Enhancement Button")
			{
				notification = StartCoroutine(Notification());
			}
		}
	}

	IEnumerator Notification()
	{
		Color orgCol = buttonImage.color;
		while (DeckBuilder.isDoneEvolving || DeckBuilder.isDoneEnhancing){
			// Only green ends each phase; at one unit per second, green falls from 1 to 0 in about
			// a second.
			while (buttonImage.color.g != Color.red.g)
			{
				buttonImage.color = new Color(Mathf.MoveTowards(buttonImage.color.r, 255, Time.deltaTime), Mathf.MoveTowards(buttonImage.color.g, 0, Time.deltaTime), Mathf.MoveTowards(buttonImage.color.b, 0, Time.deltaTime));
				yield return null;
			}
			while (buttonImage.color.g != orgCol.g)
			{
				buttonImage.color = new Color(Mathf.MoveTowards(buttonImage.color.r, orgCol.r, Time.deltaTime),Mathf.MoveTowards(buttonImage.color.g, orgCol.g, Time.deltaTime),Mathf.MoveTowards(buttonImage.color.b, orgCol.b, Time.deltaTime));
				yield return null;
			}
			yield return null;
		}
	}

	public void StopPopping()
	{
		DeckBuilder.isDoneEvolving = false;
		DeckBuilder.isDoneEnhancing = false;
		if (notification != null)
		{
			// Stopping mid-fade leaves the image at its current tint.
			StopCoroutine(notification);
			notification = null;
		}
	}
}
