/*
 * Pops a bonus label in by growing its scale over a fixed 20 frames, holds it for 0.8 seconds,
 * then fades it by 0.02 alpha per frame and destroys it.
 */
using UnityEngine;

public class BonusText : MonoBehaviour {

	float timer;
	float currentAlpha;
	float xScale;
	float yScale;
	float xFinalScale = 0.6f;
	float yFinalScale = 0.85f;
	float steps = 20f;

	// Use this for initialization
	void Start () {
		timer = .8f;
		currentAlpha = 1.0f;

		if(Camera.main.aspect < Util.aspectGM){
			// On screens narrower than Util.aspectGM only the final width shrinks, by the ratio of
			// the two aspects.
			float ratio = Camera.main.aspect / Util.aspectGM;
			xFinalScale = xFinalScale * ratio;
		}
	}
	public void setFinalScale(float amt){
		// Keeps the width-to-height proportion: with 0.6 by 0.85, amt 0.3 gives a height of 0.425.
		yFinalScale = (amt / xFinalScale) * yFinalScale;
		xFinalScale = amt;
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = Util.CopyVec(gameObject, 0f, 0.01f);			
		if (xScale < xFinalScale){					
		   transform.localScale = new Vector3(xScale,yScale,1f);
		   xScale+= xFinalScale/steps;
		   yScale+= yFinalScale/steps;
		} 
		else {
			timer -= Time.deltaTime;
			if(timer < 0.0f){
				currentAlpha -= 0.02f;
				renderer.material.color = new Color(1.0f, 1.0f, 1.0f, currentAlpha);
				if(currentAlpha < 0.0f){
					Destroy(gameObject);
				}
			}
		}
	}
}
