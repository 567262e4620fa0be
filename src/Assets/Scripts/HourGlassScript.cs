/*
 * Animates a UI hourglass by turning the image half a turn at 100 degrees per second. At the end
 * of each turn it pauses while a coroutine steps through the sand sprites 0.1 s apart. The
 * coroutine then sets the next half-turn target and lets the image turn again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HourGlassScript : MonoBehaviour {

	public Sprite[] hourGlassSprites;
	RectTransform hourGlassRect;
	Vector3 currentRotation;
	Quaternion curRot; 
	Image hourGlassImg;
	int roundCount;

	bool canRotate = true;
	bool runOnce = true;

	// Use this for initialization
	void Start () {
		hourGlassRect = GetComponent<RectTransform>();
		hourGlassRect.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		hourGlassImg = GetComponent<Image>();
		// The target starts half a turn past the starting rotation, and every finished cycle adds
		// another -180 degrees to it.
		curRot = hourGlassRect.rotation * Quaternion.Euler(0,0,-180);
	}
	
	// Update is called once per frame
	void Update () {
		if(canRotate)
		{
			hourGlassRect.rotation = Quaternion.RotateTowards(hourGlassRect.rotation, curRot, 100 * Time.deltaTime);
		}
		// runOnce stops a second coroutine from starting on later frames while the rotation is
		// still at the target.
		if(hourGlassRect.rotation == curRot && runOnce)
		{
			canRotate = false;
			StartCoroutine( UpdateRotation() );
			runOnce = false;
		}
	}

	void OnEnable()
	{

	}

	IEnumerator UpdateRotation()
	{
		// Odd rounds play the frames forward and even rounds play them backward, so the sand
		// animation alternates with each flip.
		if(roundCount % 2 != 0)
		{
			for(int i = 0; i < hourGlassSprites.Length; i ++)
			{
				hourGlassImg.sprite = hourGlassSprites[i];
				yield return new WaitForSeconds(0.1f);
			}
		}
		else
		{
			for(int i = hourGlassSprites.Length - 1; i >= 0; i --)
			{
				hourGlassImg.sprite = hourGlassSprites[i];
				yield return new WaitForSeconds(0.1f);
			}
		}

		curRot *= Quaternion.Euler(0,0,-180);
		roundCount++;
		runOnce = true;
		canRotate = true;
	}

}
