/*
 * Pulses a button by moving its scale each frame toward one of two targets, switching to the other
 * target once it reaches one.
 */
using UnityEngine;

public class btnWobble : MonoBehaviour {

	public float scaleSpeed = .0003f;
	private bool btnIsState1 = false;
	private Vector3 btnScale1;
	private Vector3 btnScale2;

	// Use this for initialization
	void Start () {
		init();
	}

	public void init()
	{
		btnScale1 = Util.CopyVec(transform.localScale, .01f);
		btnScale2 = Util.CopyVec(transform.localScale, 0 , .01f);
	}
	
	// Update is called once per frame
	void Update () {
		if(btnIsState1)
		{
			// MoveTowards moves at most scaleSpeed per frame and lands exactly on the target, so
			// the equality test can succeed.
			transform.localScale = Vector3.MoveTowards(transform.localScale, btnScale1, scaleSpeed);
			if(transform.localScale == btnScale1)
			{
				btnIsState1 = !btnIsState1;	
			}
		}
		else
		{					
			transform.localScale = Vector3.MoveTowards(transform.localScale, btnScale2, scaleSpeed);
			if(transform.localScale == btnScale2)
			{
				btnIsState1 = !btnIsState1;	
			}
		}
	}
}
