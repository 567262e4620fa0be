/*
 * Fills one leaderboard row's rank, name and wins labels from a leaderboardMeta. Nothing here sets
 * classImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class leaderboard_PlayerPanel : MonoBehaviour
{
    public Text rankText;
    public Text playerNameText;
    public Text winsText;
    public Image classImage;

    public void FillPlayerData(leaderboardMeta data)
    {
        rankText.text = data.rank.ToString();
        playerNameText.text = data.playerName;
        winsText.text = data.wins.ToString();
    }
}
