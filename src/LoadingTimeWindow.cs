/*
 * Shows a diagnostic window listing how long each startup step took, as read from
 * ServerData.Instance. Init activates the window, adds up twelve timing fields into a total, and
 * writes one line per field plus the total. CloseWindow only hides the object, so Init can be
 * called again to refresh the figures.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTimeWindow : MonoBehaviour
{

    public Text loadingTimeText;

    /// <summary>
    /// Sum of the twelve timing values. It is recomputed on every Init and not kept between calls.
    /// </summary>
    float totalLoadingTime;

    public void Init()
    {
        this.gameObject.SetActive(true);

        // Server and processing times for meta data and player data are both counted, so each of
        // those steps contributes two values to the total.
        totalLoadingTime = ServerData.Instance.configLoadingTime + 
            ServerData.Instance.metaDataLoadingTime + ServerData.Instance.playerDataLoadingTime 
            + ServerData.Instance.friendListLoadingTime + ServerData.Instance.dailyNewsLoadingTime 
            + ServerData.Instance.fbLoadingTime + ServerData.Instance.constantLoadingTime 
            + ServerData.Instance.storeLoadingTime + ServerData.Instance.featuresLoadingTime 
            + ServerData.Instance.tournamentLoadingTime + ServerData.Instance.metaDataProcessingTime 
            + ServerData.Instance.playerDataProcessingTime ;

        // Each value is formatted with "0.00", which rounds to two decimals; for example 1.236
        // shows as 1.24.
        loadingTimeText.text = "Config:      " + ServerData.Instance.configLoadingTime.ToString("0.00") +
            "\nMeta Data Server:   " + ServerData.Instance.metaDataLoadingTime.ToString("0.00")  +
             "\nMeta Data Process: " + ServerData.Instance.metaDataProcessingTime.ToString("0.00")  +
            "\nPlayer Data Server: " + ServerData.Instance.playerDataLoadingTime.ToString("0.00")  +
            "\nPlayer Data Process: " + ServerData.Instance.playerDataProcessingTime.ToString("0.00")  +
            "\nFriend list: " + ServerData.Instance.friendListLoadingTime.ToString("0.00") +
            "\nDaily News:  " + ServerData.Instance.dailyNewsLoadingTime.ToString("0.00") +
            "\nFacebook:    " + ServerData.Instance.fbLoadingTime.ToString("0.00") +
            "\nConstant:    " + ServerData.Instance.constantLoadingTime.ToString("0.00") +
             "\nStore:       " + ServerData.Instance.storeLoadingTime.ToString("0.00") +
            "\nFeatures:    " + ServerData.Instance.featuresLoadingTime.ToString("0.00") +
             "\nTournament:  " + ServerData.Instance.tournamentLoadingTime.ToString("0.00") +
             "\nTOTAL:       " + totalLoadingTime.ToString("0.00");
    }

    public void CloseWindow()
    {
        this.gameObject.SetActive(false);
    }
}
