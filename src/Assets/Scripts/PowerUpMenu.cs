using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// The match-3 power-up menu: shows how many of each power-up the player owns. Its store message is the
// PurchasePowerUp panel; match3 is the scene's controller.
public class PowerUpMenu : MonoBehaviour {

	public Match3Mode match3;
	public PurchasePowerUp storeMessage;
	public Text[] commonCountTexts;
	public Text[] eliteCountTexts;

	public void UpdatePowerUpCount ()
	{
		PlayerData player = ServerData.Instance.my_player;
		ShowCounts(commonCountTexts, player.m3CommonPowerUps);
		ShowCounts(eliteCountTexts, player.m3ElitePowerUps);
	}

	static void ShowCounts (Text[] texts, List<int> counts)
	{
		for (int i = 0; i < texts.Length && i < counts.Count; i++) {
			texts[i].text = counts[i].ToString();
		}
	}
}
