/*
 * Fills one leaderboard row from a LeaderMeta, showing rank, username, wins and losses as text.
 */
using UnityEngine;
using UnityEngine.UI;


public class RankItem : MonoBehaviour
{

    public LeaderMeta leaderMeta;
    public Text rankText;
    public Text userNameText;
    public Text winsText;
    public Text losesText;

    
    void Start()
    {

       

    }

    public void init(LeaderMeta leaderMeta)
    {
        // Kept so the row's data stays reachable after init.
        this.leaderMeta = leaderMeta;

        rankText.text = ""+leaderMeta.rank;

        winsText.text = "" + leaderMeta.totalWins;
        losesText.text = ""+leaderMeta.totalLosses;
        userNameText.text = leaderMeta.username;
        // The local player's row is marked by turning on a red background Image.
        if(leaderMeta.userId == ServerData.Instance.my_player.playerObjectId)
        {
            Image img = this.gameObject.GetComponent<Image>();
            img.enabled = true;
            img.color = Color.red;
        }

    }

    void Update()
    {
        
    }





}
