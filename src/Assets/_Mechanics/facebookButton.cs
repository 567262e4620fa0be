/*
 * Releasing a mouse press made on this object runs the Facebook brag selected by facebookCategory
 * through ServerData.
 */
using UnityEngine;

public class facebookButton : MonoBehaviour {

	public facebookButtonCats facebookCategory;
	
    void OnMouseUp () {


		switch(facebookCategory){
		
		case facebookButtonCats.avatarPost:
			ServerData.Instance.FB_connect.Brag_NewAvatar(); break;
		case facebookButtonCats.battleVictoryPost:
			ServerData.Instance.FB_connect.Brag_BattleWon(); break;
		default:
		break;
		}

        // Runs after the switch, so the share event is logged even when the category posts
        // nothing.
        Util.LogEvents(Values.al_facebookShare, null);
        
	}
}
