/*
 * A close button pinned near the top-right corner that removes the open GetCard window and, in the
 * match-3 scene before the quest tutorial is done, has the rewards panel prompt a tap on the
 * player's card.
 */
using UnityEngine;

public class BackupCloseButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}

	public void Init(){
		// Viewport corner (1,1) at depth 10 from the camera, then inset half a unit on each axis.
		Vector3 temp  = Camera.main.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 10.0f));
		temp.x = temp.x - 0.5f;
		temp.y = temp.y - 0.5f;
		
		transform.position = new Vector3(temp.x, temp.y, 0.0f);
	}
	
	void OnMouseUp(){
		Debug.Log("CLOSING");
		GetCard getCardWindow = FindObjectOfType(typeof(GetCard)) as GetCard;
		if(getCardWindow != null){
			Destroy(getCardWindow.gameObject);
			if(!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3]){
				RewardsPF rPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
				if(rPF != null){
					rPF.ShowTapOnMyCard();
				}
			}
		}
	}

}
