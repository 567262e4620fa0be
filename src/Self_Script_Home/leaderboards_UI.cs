/*
 * Polls every frame until startup data is ready, requests the daily leaderboard once, then builds
 * one panel per entry as soon as entries appear.
 */
using UnityEngine;

public class leaderboards_UI : MonoBehaviour
{
    private ServerData srvr;

    public GameObject leaderboardPanel;
    public GameObject playerPanel;


    void Start()
    {
        srvr = ServerData.Instance;
    }

    /// <summary>
    /// Guards the request so it is sent only once.
    /// </summary>
    bool dataLoaded = false;
    /// <summary>
    /// Set on the first build, so entries arriving afterwards are never added.
    /// </summary>
    bool dataRetrieved = false;
    void Update()
    {
        if (srvr.allStartupDataLoaded)
        {
            if (!dataLoaded)
            {
                dataLoaded = true;
                srvr.LoadLeaderboards_Daily();
            }
        }
        if (srvr.my_player.leaderboard_DailyMeta.Count > 0)
        {
            if (!dataRetrieved)
            {
                dataRetrieved = true;
                LoadData();
            }
        }
    }

    void LoadData()
    {
        foreach (leaderboardMeta lbm in srvr.my_player.leaderboard_DailyMeta)
        {
            GameObject g = (GameObject)Instantiate(playerPanel);
            // Passing false keeps the prefab's local layout under the parent.
            g.transform.SetParent(leaderboardPanel.transform, false);
            g.GetComponent<leaderboard_PlayerPanel>().FillPlayerData(lbm);
        }
    }
}
