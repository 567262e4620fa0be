/*
 * Level-up effect whose glare spins and fades in. It starts fully transparent in state 0, which
 * equals the unassigned s_invisible. SetState(s_showGlare) raises alpha by 0.7 per second,
 * reaching full in about 1.43 s, then switches to s_end, which isComplete reports.
 */
using UnityEngine;

public class LevelUp : MonoBehaviour {
	public static int s_showGlare=1, s_end=2;
	public SpriteRenderer glare;
	public TextMesh text;

	float alpha=0;
	float time = 0;
	int state = 0;
	public static int s_invisible;
	float rotateAmt;

	// Use this for initialization
	void Awake ()
	{
		setAlpha (alpha);
		rotateAmt = glare.transform.localEulerAngles.z;
	}
	
	// Update is called once per frame
	void Update (){
		if (state != s_invisible) {
			// Rotation is one degree per frame, so its speed follows the frame rate; it continues
			// in s_end.
			rotateAmt++;
			glare.transform.localEulerAngles = new Vector3 (0, 0, rotateAmt);
		}
		if (state == s_showGlare) {

			time += 0.7f * Time.deltaTime;
			setAlpha(time);
			if(time >= 1){
				setAlpha(1);
				SetState(s_end);
			}
		}
	}

	public void SetState(int s){
		state = s;
		time = 0;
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

	public bool isComplete(){
		return state == s_end;
	}
}
