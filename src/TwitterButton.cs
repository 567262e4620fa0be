/*
 * On click, posts the enemy boss card's sprite to Twitter with a message naming the defeated PvP
 * opponent. It does nothing when there is no card or no name.
 */
using UnityEngine;

public class TwitterButton : MonoBehaviour {
	public GameObject enemyBossCard;

	void OnMouseUp()
	{
		if(enemyBossCard != null && !string.IsNullOrEmpty(ServerData.Instance.pvpServerData.pvpOpponentData.targetName))
		{
			string msg = "I defeated " + ServerData.Instance.pvpServerData.pvpOpponentData.targetName + "\n" + Values.twitterPvPMessage + " " + Values.twitterDownloadLink;
			TwitterUtil.PostImageToTwitter(enemyBossCard.GetComponent<SpriteRenderer>().sprite, msg);
		}
	}
}
