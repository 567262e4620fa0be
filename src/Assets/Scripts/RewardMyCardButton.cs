/*
 * Handles a click on the reward screen's card button. On mouse release it plays the button sound
 * and notifies RewardsPF that next was pressed. It then shows the rating dialog or opens the deck
 * builder scene.
 */
using UnityEngine;

public class RewardMyCardButton : MonoBehaviour {

	private GameSound sounds;

	// Use this for initialization
	void Start ()
	{
		// The sound object is optional, so a missing one only silences clicks.
		if(GameObject.Find("soundObj") != null){
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}

	void OnMouseUp(){

		if (sounds) 
		{
			sounds.PlayButtonSound();
		}
		
		// load open the deck for the player.
		
		RewardsPF rewardScript = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;



		if (rewardScript != null)
		{
			rewardScript.OnNextButtonPressed();
		}

		if (rewardScript != null) 
		{
			bool showRatingDlg = rewardScript.CanShowRating ();
			if (showRatingDlg) 
			{				
				rewardScript.handleShowRatingDialog ();
			} 
			else 
			{
				Util.loadScene (Values.scenes[Values.scn_deckBuilder]);
			}
		} 
		else 
		{
			// Without a RewardsPF in the scene, the deck builder still loads.
			Util.loadScene (Values.scenes[Values.scn_deckBuilder]);
		}
	}
}
