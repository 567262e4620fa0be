using UnityEngine;

public class HitRising : MonoBehaviour {

	public FadeOut fadeout;
	TextMesh textAmount;

	// Use this for initialization
	void Start () {
	}

	public void init(string amount){
		textAmount = transform.Find ("hitText").gameObject.GetComponent<TextMesh> ();
		gameObject.SetActive (true);
		textAmount.text = amount;
		fadeout.init (true);
	}

	// Update is called once per frame
	void Update () {

		if(fadeout.getCurrentAlpha() <= 0){
			gameObject.SetActive (false);
		}
	}
}
