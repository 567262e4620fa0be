using UnityEngine;

// An arrow beside the Quests map's episode title: a tap on it moves one episode back (isLeft) or on.
// It sways outwards and back; init() starts it again from its place.
public class ArrowMover : MonoBehaviour {

	public bool isLeft;
	public float distance = .2f;
	public float speed = 1f;

	private Vector3 startPos;
	private bool moveOut = true;

	void Awake () {
		startPos = transform.localPosition;
	}

	public void init () {
		transform.localPosition = startPos;
		moveOut = true;
	}

	void Update () {
		Vector3 target = moveOut ? startPos + new Vector3(isLeft ? -distance : distance, 0f, 0f) : startPos;
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
		if (transform.localPosition == target) {
			moveOut = !moveOut;
		}
	}
}
