/*
 * Moves a card sideways toward the horizontal center once two seconds have passed; on contact it
 * destroys itself and what it hit, and sets EvolveAnimationController.collided.
 */
using UnityEngine;

public class AnimatingCard : MonoBehaviour {
	public float timer;
	
	private int directionIndicator;
	private Rigidbody2D rigid;
	private BoxCollider2D collider;
	private SpriteRenderer sprite;
	private EvolveAnimationController evolveAnimController;

	// Use this for initialization
	void Start () {
		timer = 0f;
		rigid = GetComponent<Rigidbody2D>();
		collider = GetComponent<BoxCollider2D>();
		evolveAnimController = GetComponentInParent<EvolveAnimationController>();
		
		// A card starting exactly at x = 0 keeps directionIndicator at 0, so it is never pushed.
		if(transform.position.x > 0) {
			directionIndicator = -1;
		}
		if(transform.position.x < 0) {
			directionIndicator = 1;
		}
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
	}
	
	void FixedUpdate () {
		if(timer >= 2f) {
			rigid.AddForce(Vector2.right*directionIndicator*100);
		}
	}
	
	void OnCollisionEnter2D(Collision2D collision) {
		Destroy(gameObject);
		Destroy(collision.collider.gameObject);
		EvolveAnimationController.collided = true;
	}
}
