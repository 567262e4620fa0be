/*
 * Clicking the backdrop closes the card spread window when it allows it, and tells the rewards
 * panel, if present, to prepare to drop its window.
 */
using UnityEngine;

public class LevelUpBackdrop : MonoBehaviour {

	void OnMouseDown(){
		CardSpread cs = FindObjectOfType(typeof(CardSpread)) as CardSpread;
		if(cs.canDestroy){
			cs.DestroyWindow();
			RewardsPF rPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
			if(rPF){
				rPF.PrepareToDropWindow();
			}
		}
	}
}
