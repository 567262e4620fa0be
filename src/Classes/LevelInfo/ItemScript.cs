using UnityEngine;
using System.Collections;

public class ItemScript : MonoBehaviour {

	public const int t_cat = 0;
	public const int t_cross = 1;
	public const int t_dog = 2;
	public const int t_eye = 3;
	public const int t_scroll = 4;
	public const int t_statue = 5;

	// normal size and highlight size
	float normalSize = 0.9f;
	float highlightSize = 1.15f;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (dropping) {
			if(transform.position != newPosition){
				// move toward target position, speeding up each frame
				transform.position = Vector3.Lerp(transform.position, newPosition, dropSpeed*Time.deltaTime );
				dropSpeed = dropSpeed +2;
			}else{
				dropping = false;
			}
		}
	}

	void OnTriggerEnter2D (Collider2D collider)
	{
	}

	public void enableEmission(){
		ParticleSystem highlightParticle = this.GetComponentInChildren<ParticleSystem>();
		highlightParticle.enableEmission = true;
	}
	
	public int i;
	public int j;
	
	public bool removeVert;
	public bool removeHoriz;
	public bool dropping;
	
	public int type;
	
	
	private Vector3 newPosition;
	private float dropSpeed;
	
	public void UpdatePositionTo (int j) {
		dropSpeed = 1;
		dropping = true;
		this.j = j;
		float newPositionY = Match3Mode.startPosVec.y-Match3Mode.cellHeight*j;
		newPosition = transform.position;
		newPosition.y = newPositionY;
		
	}

	//Makes them shake
	public IEnumerator Shake(){
		//Get the original position of the item, and an offset
		Vector3 originPos = gameObject.transform.position;
		float offSet = 0.02f; 
		Vector3 newPosUp   = new Vector3(originPos.x, originPos.y + offSet, originPos.z);
		Vector3 newPosDown = new Vector3(originPos.x, originPos.y - offSet, originPos.z);
		
		while(Match3Mode.canShake){
			float shakeSpeed = Random.Range(0.3f, 1f);
			while(gameObject != null && transform.position.y != newPosUp.y){
				transform.position = Vector3.MoveTowards(transform.position, newPosUp, shakeSpeed * Time.deltaTime);
				if(gameObject.transform != null) {
					yield return null;
				}
				else{
					break;
				}
			}

			shakeSpeed = Random.Range(0.3f, 1f);
			while(gameObject != null && transform.position.y != newPosDown.y){
				transform.position = Vector3.MoveTowards(transform.position, newPosDown, shakeSpeed * Time.deltaTime);
				if(gameObject.transform != null) {
					yield return null;
				}
				else{
					break;
				}
			}
		}
		gameObject.transform.position = originPos;
	}

	/*
	 *  This renders the item in front and enlarges it
	 */
	public void pushToFront(){
		this.renderer.sortingLayerName = Util.sortingLayer3;
		transform.localScale = Util.AssignVec(transform.localScale, highlightSize, highlightSize);
	}
	
	/*
	 *  This renders the item normally at its normal size
	 */
	public void pushToNormal(){
		this.renderer.sortingLayerName = Util.sortingLayer2;
		transform.localScale = Util.AssignVec(transform.localScale, normalSize, normalSize);
	}
		
}
