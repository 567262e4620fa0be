/*
 * Shows one day's tile in the daily login reward strip and handles claiming it. Init works out the
 * day's gold and silver and whether the day gives a card. It also picks the state to show by
 * comparing the day with the player's consecutive-day count: claimed, counting down, or out of
 * reach. Claiming checks the connection and advances that count, then either adds the currency and
 * saves or fetches a card from the server for a reward window. Static flags on DailyReward carry
 * state between panels: justClaimed picks which panel animates after a rebuild, and
 * claimedFromDailyQuest makes a panel claim itself once the strip has loaded.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DailyRewardPanel : MonoBehaviour {
    public Text dayText;
    public Text goldAmountText;
    public Text silverAmountText;
    public Button claimButton;
    public GameObject claimedImage;
    public Text timerText;
    public Text rarityText;
    public Text plusText;
    int goldRewarded;
    int silverRewarded;
    public int dayNumber;
    public Image cardImage;
    HomeScreenManager homeScreen;
    PlayerData player;
    CardMeta rewardCard;
    int cardRarity;
    bool hasCardReward;
    int rewardDay;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void Init(int day, bool claimed) {
        rewardDay = day;
        // Only the days held in the first two entries of Values.dailyRewardCardDays give a card;
        // the third and fourth entries hold the rarity for each of them.
        if (day == Values.dailyRewardCardDays[0] || day == Values.dailyRewardCardDays[1]) {

            if (day == Values.dailyRewardCardDays[0])
                cardRarity = Values.dailyRewardCardDays[2];
            else
                cardRarity = Values.dailyRewardCardDays[3];

            rarityText.text = GetRarity(cardRarity);
            hasCardReward = true;
        } else {
            cardImage.gameObject.SetActive(false);
            rarityText.gameObject.SetActive(false);
            plusText.gameObject.SetActive(false);
        }

        // player and homeScreen are set only here, so Init must run before any claim on this
        // panel.
        player = ServerData.Instance.my_player;
        homeScreen = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
        dayText.text = "DAY " + (day + 1);

        //currency is give based on the rate
        goldRewarded = Values.dailyGold + day * (int)(Values.dailyGold *  Values.dailyRate);
        silverRewarded = Values.dailySilver + day * (int)(Values.dailySilver * Values.dailyRate);
        goldAmountText.text = goldRewarded.ToString();
        silverAmountText.text = silverRewarded.ToString();

        int consDaily = player.consDailyReceived;
        if (claimed) {
            claimedImage.SetActive(true);
            // The claim has already advanced consDaily, so the day just taken is consDaily - 1;
            // clearing justClaimed keeps the stamp animation on that one panel.
            if (day == consDaily - 1 && DailyReward.justClaimed) {
                DailyReward.justClaimed = false;
                PlayClaimAnimation();
            }
            timerText.gameObject.SetActive(false);
            claimButton.gameObject.SetActive(false);
        }
        else {
            //if day is still progressing
            if (day - consDaily == 0) {
                claimedImage.SetActive(false);
                timerText.gameObject.SetActive(true);
                claimButton.gameObject.SetActive(false);
                float remainingTime = homeScreen.GetRemainingTimeOnDaily();

                StartCoroutine(Util.CountDown(remainingTime, timerText, () => {
                    EnableClaimButton();
                }, string.Empty, false, null, true, true));
            }
            //if they cant we the reward because they missed a day
            else if (day - consDaily >= 1) {
                claimedImage.SetActive(false);
                timerText.gameObject.SetActive(true);
                timerText.fontSize = 13;
                timerText.horizontalOverflow = HorizontalWrapMode.Wrap;
                timerText.color = Color.white;
                timerText.text = "Need to log in " + (day + 1) + " days in a row";
                claimButton.gameObject.SetActive(false);

            }
        }

    }
    public void EnableClaimButton() {
        claimedImage.SetActive(false);
        timerText.gameObject.SetActive(false);
        claimButton.gameObject.SetActive(true);
        claimButton.onClick.AddListener(() => {
            ClaimDailyReward();
        });
        // When the claim came from a daily quest, the panel claims itself as soon as its button
        // turns on, after waiting for the strip to finish loading.
        if (DailyReward.claimedFromDailyQuest) {
            StartCoroutine(ClaimFromDailyQuest());
        }
    }

    public void ClaimDailyReward() {
        //check internet connection to ensure that the daily reward cannot be cheated
        bool connected = ServerData.Instance.CheckInternetConnected(true, null);
        if (connected) {

            // The claim date comes from server time rather than the device clock.
            System.DateTime currD = ServerData.Instance.GetCurrentServerTime();

            //AnalyticsLogging
            System.Collections.Generic.Dictionary<string, object> dailyRewardClaim = new System.Collections.Generic.Dictionary<string, object>();
            dailyRewardClaim.Add("Consecutive Day", player.consDailyReceived);
            Util.LogEvents(Values.al_dailyRewardClaim, dailyRewardClaim);
            //end of analyticslogging


            if (player.consDailyReceived >= 6) {
                player.consDailyReceived = 0;
            } else {
                player.consDailyReceived = player.consDailyReceived + 1;
            }

            player.dailyReceivedDate = currD;
            // A card day adds no gold or silver here; both amounts go to the reward window
            // together with the card.
            if (!hasCardReward) {
                player.gold += goldRewarded;
                if (goldRewarded > 0)
                {
                    System.Collections.Generic.Dictionary<string, object> goldEarned = new System.Collections.Generic.Dictionary<string, object>();
                    goldEarned.Add("location", "daily reward");
                    goldEarned.Add("amount", goldRewarded);
                    Util.LogEvents(Values.al_goldEarned, goldEarned);
                }
                player.silver += silverRewarded;
                if (silverRewarded > 0)
                {
                    System.Collections.Generic.Dictionary<string, object> silverEarned = new System.Collections.Generic.Dictionary<string, object>();
                    silverEarned.Add("location", "Daily Reward");
                    silverEarned.Add("amount", silverRewarded);
                    Util.LogEvents(Values.al_silverEarned, silverEarned);
                }
                homeScreen.topBar.ChangeGold();
                homeScreen.topBar.ChangeSilver();
                player.savePlayer();
            } else {
                claimButton.interactable = false;
                Util.showLoading(null);
                if (homeScreen != null) {
                    homeScreen.mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
                    // The wait runs on homeScreen, so its lifetime follows that object rather than
                    // this panel.
                    homeScreen.StartCoroutine(OpenRewardWindow());
                }
            }
            DailyReward.justClaimed = true;
            homeScreen.dailyRewardNoti.SetActive(false);
            homeScreen.CheckDailyReward();
            // Rebuilds the whole strip from the updated count; the grandparent object is expected
            // to hold the DailyReward component.
            transform.parent.transform.parent.GetComponent<DailyReward>().Init(7);
        }
    }

    public void PlayClaimAnimation() {
        StartCoroutine(ClaimAnimation());
    }

    /// <summary>
    /// Starting at scale 2, MoveTowards closes a distance of about 1.73 at 5 units a second, so the
    /// stamp settles at normal size in about 0.35 s.
    /// </summary>
    IEnumerator ClaimAnimation() {
        claimedImage.transform.localScale = new Vector3(2, 2, 2);
        while (claimedImage.transform.localScale.x > 1) {
            claimedImage.transform.localScale = Vector3.MoveTowards(claimedImage.transform.localScale, Vector3.one, 5 * Time.deltaTime);
            yield return null;
        }
    }

    public void OpenCard(CardMeta cardMeta) {
        // The card is identified only by its meta ID, through static fields on OpenCardDetail; if
        // no such object exists, nothing opens.
        OpenCardDetail.cardDataObjectID = string.Empty;
        OpenCardDetail.cardMetaObjectID = cardMeta.objectID;
        OpenCardDetail openCardDetail = FindObjectOfType(typeof(OpenCardDetail)) as OpenCardDetail;
        if (openCardDetail != null) {

            openCardDetail.OpenCardDetailPanel(null, null);
        }

    }

    string GetRarity(int rarity) {
        string rarityString = string.Empty;
        // 10 and any unknown value both give COMMON; the other names carry Unity rich-text color
        // tags.
        switch (rarity) {
            case 10:
            default:
                rarityString = "COMMON";
                break;
            case 20:
                rarityString = "<color=blue>UNCOMMON</color>";
                break;
            case 30:
                rarityString = "<color=purple>RARE</color>";
                break;
            case 40:
                rarityString = "<color=yellow>LEGENDARY</color>";
                break;
        }

        return rarityString;

    }


    IEnumerator OpenRewardWindow() {
        ServerData.Instance.GetDailyRewardCard(cardRarity, rewardDay);
        float timer = 0.0f;
        // Polls the server flag each frame for up to 5 seconds of accumulated frame time, then
        // gives up.
        while (!ServerData.Instance.gotDailyRewardCard) {
            timer += Time.deltaTime;

            if (timer >= 5.0f) {
                break;
            }

            yield return null;
        }
        rewardCard = ServerData.Instance.dailyCard;
        //resets the ready for rarity card variable
        ServerData.Instance.gotDailyRewardCard = false;


        Util.hideLoading(null);
        // A timer under 5 means the loop ended because the card arrived; otherwise a random active
        // card of the same rarity is chosen locally.
        if(timer < 5.0f)
        {
            Debug.Log("Server Returned");
            rewardCard = ServerData.Instance.dailyCard;
            homeScreen.CreateRewardWindow(silverRewarded , goldRewarded , 0, false, rewardCard.objectID);
            
        }
        else
        {
            Debug.Log("Server Never Returned. Picking random card");
            rewardCard = ServerData.Instance.GetRandomActiveCard(cardRarity);
            homeScreen.CreateRewardWindow(silverRewarded, goldRewarded, 0, false, rewardCard.objectID);
        }
        // Clearing the card keeps the next claim from reading this result.
        ServerData.Instance.dailyCard = null; ;
        

    }

    IEnumerator ClaimFromDailyQuest() {
        // Waits until DailyReward reports it has finished loading before claiming, then clears the
        // quest flag so later panels don't claim again.
        while (!DailyReward.doneLoadingDailyReward) {
            yield return null;
        }
        ClaimDailyReward();
        DailyReward.claimedFromDailyQuest = false;
    }
}
