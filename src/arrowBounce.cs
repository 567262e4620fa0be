/*
 * Bounces a GameObject back and forth along one local axis, in the direction chosen by
 * arrowPointingTo. Start or setPositon records the anchor. Each frame, Update runs one of four
 * movers, which flip the shared moveBack flag at the anchor and at anchor ± distance and step by
 * delay.
 */
using UnityEngine;

public class arrowBounce : MonoBehaviour {

	public float distance = .2f;
	/// <summary>
	/// Distance moved per frame, not a time. With distance 0.2 and delay 0.01, each half of the
	/// bounce takes about 20 frames.
	/// </summary>
	public float delay = .01f;
	public arrowDirection arrowPointingTo;
	private float startX, startY;
	private bool moveBack = false;
	private Vector3 startPos = Vector3.zero;

	// Use this for initialization
	void Start () {
		startPos = transform.localPosition;
		// Only the anchor for the axis in use is recorded here, while setPositon records both.
		if(arrowPointingTo == arrowDirection.left || arrowPointingTo == arrowDirection.right)
		{
			startX = gameObject.transform.localPosition.x;
		}
		else{	
			startY = gameObject.transform.localPosition.y;
		}
	}

	public void setPositon(Vector3 pos)
	{
		startPos = pos;
		transform.localPosition = pos;
		startX = transform.localPosition.x;
		startY = transform.localPosition.y;
	}

	public void resetPos()
	{
		// Vector3.zero is treated as unset, so an arrow that started exactly at the local origin
		// is left where it is.
		if(startPos != Vector3.zero)
		{
			transform.localPosition = startPos;
		}
	}

	void Update () 
	{
		// Any other arrowDirection value leaves the arrow still.
		switch(arrowPointingTo)
		{
		case arrowDirection.down:
		Down();
			break;
		case arrowDirection.left:
		Left();
			break;
		case arrowDirection.right:
		Right();
			break;
		case arrowDirection.up:
		Up();
			break;
		}
	}

	/// <summary>
	/// Oscillates between startX - distance and startX: reaching startX turns it back, and reaching
	/// startX - distance turns it forward again.
	/// </summary>
	void Right()
	{
		if(gameObject.transform.localPosition.x >= startX) 
		{
			moveBack = true;
		}
		if(gameObject.transform.localPosition.x <= startX - distance)
		{
			moveBack = false;
		}
		if(moveBack)
		{
			// Assigning a Vector2 to localPosition sets local z to 0.
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x - delay, gameObject.transform.localPosition.y);
		}
		else{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x + delay, gameObject.transform.localPosition.y);
		}
	}

	/// <summary>
	/// Oscillates between startX and startX + distance, the mirror image of Right.
	/// </summary>
	void Left()
	{
		if(gameObject.transform.localPosition.x <= startX)
		{
			moveBack = false;
		}
		if(gameObject.transform.localPosition.x >= startX + distance)
		{
			moveBack = true;
		}
		if(moveBack)
		{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x - delay, gameObject.transform.localPosition.y);
		}
		else{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x + delay, gameObject.transform.localPosition.y);
		}
	}

	/// <summary>
	/// Same pattern as Right on the y axis, between startY - distance and startY.
	/// </summary>
	void Up()
	{
		if(gameObject.transform.localPosition.y >= startY) 
		{
			moveBack = true;
		}
		if(gameObject.transform.localPosition.y <= startY - distance)
		{
			moveBack = false;
		}
		if(moveBack)
		{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y - delay);
		}
		else{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + delay);
		}
	}
	
	/// <summary>
	/// Same pattern as Left on the y axis, between startY and startY + distance.
	/// </summary>
	void Down()
	{
		if(gameObject.transform.localPosition.y <= startY)
		{
			moveBack = false;
		}
		if(gameObject.transform.localPosition.y >= startY + distance)
		{
			moveBack = true;
		}
		if(moveBack)
		{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y - delay);
		}
		else{
			gameObject.transform.localPosition = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + delay);
		}
	}
}
