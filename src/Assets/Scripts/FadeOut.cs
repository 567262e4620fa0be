/*
 * Fades an object and its children to transparent over durationTimer seconds after a startTimer
 * delay. It can drift the object each frame, and can destroy it once alpha drops below zero. init
 * arms the fade, and Start calls it with autoStart only if no caller already has.
 */
using UnityEngine;

public class FadeOut : MonoBehaviour
{
	public float durationTimer = 1;
	public float startTimer = 0;
	float curDuration;
	public float alpha = 1;
	float curAlpha;
	public bool rising = true;
	public float risingSpeed = 0.01f;
	public bool autoDestroy = false;
	public bool autoStart = true;
	bool start;
	bool calledOnce;

	// Use this for initialization
	void Start ()
	{
		if(!calledOnce)
			init (autoStart);
		
	}
	

	public void init (bool beginNow)
	{
		calledOnce = true;
		curDuration = durationTimer;
		curAlpha = alpha;
		start = beginNow;
	}

	public float getCurrentAlpha ()
	{
		return curAlpha;
	}

	// Update is called once per frame
	void Update ()
	{
		if (start) {
			if (startTimer < 0) {
				curDuration -= Time.deltaTime;
				// Alpha tracks the remaining time: with durationTimer 1, after 0.25 s curAlpha is
				// 0.75.
				curAlpha = curDuration / durationTimer;
				setAlpha (curAlpha);
				if (autoDestroy && curAlpha < 0) {
					Destroy (this.gameObject);
				}
			} else {
				startTimer -= Time.deltaTime;
			}
			// Drift runs whenever the fade is started, including during the startTimer delay.
			if (rising) {
				transform.position = Util.CopyVecY (transform.position, risingSpeed);
			}
		}
	}

	public void setAlpha (float alpha)
	{
		GetComponent<Renderer>().material.color = new Color (1, 1, 1, alpha);
		foreach (Transform child in transform) {
			child.GetComponent<Renderer>().material.color = new Color (1, 1, 1, alpha);
			foreach (Transform grandChild in child.transform) {
				grandChild.GetComponent<Renderer>().material.color = new Color (1, 1, 1, alpha);
			}
		}
	}
}
