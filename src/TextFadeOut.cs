/*
 * Shows a renderer for five seconds, then fades its alpha each frame and destroys the GameObject.
 */
using UnityEngine;

public class TextFadeOut: MonoBehaviour {
	public float timer = 5.0f;
	public float alpha = 1.0f;
	
	void Start () {
		renderer.sortingLayerName = Util.sortingLayer3;
		renderer.sortingOrder = -1;
		timer = 5.0f;
		alpha = 1.0f;
	}
	
	void Update () {
		timer -= Time.deltaTime;
		if (timer < 0) {
			// The step is per frame, not per second, so going from alpha 1 to below 0 takes about
			// 51 frames.
			alpha -= 0.02f;
			renderer.material.color = new Color(1.0f,1.0f,1.0f,alpha);
			if ( alpha < 0) {
				Destroy(gameObject);
			}
		}
	}
}
