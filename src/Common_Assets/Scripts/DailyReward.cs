/*
 * Builds the daily-reward strip. It clears the panel, compares server time with the player's last
 * claim date, and resets the streak once two or more whole days have passed. It then creates one
 * panel per day and marks the first consDaily of them as claimed. doneLoadingDailyReward stays
 * false until the panels exist.
 */
using UnityEngine;

public class DailyReward : MonoBehaviour {
    public static bool justClaimed = false;
    public static bool claimedFromDailyQuest;
    public static bool doneLoadingDailyReward;
	public GameObject mainPanel;
	float secondsInDay = (60 * 60) * 24;


    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    //amount is number of days in row they can claim reward
    public void Init(int amount) {
        doneLoadingDailyReward = false;
        PlayerData player = ServerData.Instance.my_player;
        foreach (Transform child in mainPanel.transform) {
            GameObject.Destroy(child.gameObject);
        }
        gameObject.SetActive(true);

        System.DateTime currD = ServerData.Instance.GetCurrentServerTime();
        System.DateTime prevD = player.dailyReceivedDate;

        //first time to see daily reward
        if (prevD.Year < 2015) {
            prevD = currD.AddSeconds(-2 * secondsInDay);
            player.dailyReceivedDate = prevD;
            player.savePlayer();
        }

        System.TimeSpan duration = currD.Subtract(prevD);
        // Whole days are truncated, so 1.9 days gives 1 and keeps the streak, while 2 days gives 2
        // and resets it.
        int numOfDaysPassed = (int)duration.TotalSeconds / (int) secondsInDay;	
		int consDaily = 0;
        if (numOfDaysPassed > 1) {
            player.consDailyReceived = 0;
            player.savePlayer();
        }
        consDaily = player.consDailyReceived;

        for (int i = 0; i < amount; i++) {
            bool claimed = false;
            GameObject DailyRewardPanel = Instantiate(Resources.Load<GameObject>("Prefabs/HomeScreen/DailyRewardPanel")) as GameObject;
            DailyRewardPanel.transform.SetParent(mainPanel.transform, false);
            // With consDaily 3 and amount 7, panels 0 to 2 show claimed and panels 3 to 6 show
            // unclaimed.
            if (i < consDaily) {
                claimed = true;
            }
            DailyRewardPanel.GetComponent<DailyRewardPanel>().Init(i, claimed);
        }

        doneLoadingDailyReward = true;
    }

    public void DestroyPanel() {
        if (GameObject.Find("soundObj") != null)
            GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
        Destroy(gameObject);
    }
}
