using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// One row of the daily quest panel: a quest with its progress and reward, or the daily login reward.
public class DailyQuest : MonoBehaviour
{
	public Text nameText;
	public Text descriptionText;
	public Text progressText;
	public Text silverText;
	public Text goldText;
	public GameObject cardReward;
	public Button claimButton;

	DailyQuestsMeta quest;	// null on the daily reward row

	void Awake()
	{
		claimButton.onClick.AddListener(Claim);
	}

	public void Init(int progress, DailyQuestsMeta quest, bool stillInDailyWindow, bool hasDailyReward)
	{
		this.quest = quest;
		gameObject.SetActive(quest != null);
		if (quest == null)
			return;
		Show(quest.name, quest.description, quest.rewardSilver, quest.rewardGold, !string.IsNullOrEmpty(quest.rewardCardId));
		progressText.text = Mathf.Min(progress, quest.amountCompleted) + "/" + quest.amountCompleted;
		claimButton.interactable = progress >= quest.amountCompleted;
	}

	public void InitDailyReward(int silver, int gold, bool hasCard)
	{
		Show("Daily Reward", "Log in every day for a bigger reward", silver, gold, hasCard);
		progressText.text = "1/1";
		claimButton.interactable = true;
	}

	void Show(string title, string description, int silver, int gold, bool hasCard)
	{
		nameText.text = title;
		descriptionText.text = description;
		silverText.text = silver.ToString();
		goldText.text = gold.ToString();
		cardReward.SetActive(hasCard);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Claim()
	{
		claimButton.interactable = false;
		HomeScreenManager homeScreen = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
		if (quest == null)
		{
			// the daily reward panel claims today's reward by itself when opened from here
			DailyReward.claimedFromDailyQuest = true;
			homeScreen.OpenDailyReward();
			Hide();
			return;
		}
		homeScreen.CreateRewardWindow(quest.rewardSilver, quest.rewardGold, 0, false, quest.rewardCardId);
		StartCoroutine(NextQuest());
	}

	// the done quest makes way for the next one of its type, which this row then shows
	IEnumerator NextQuest()
	{
		ServerData server = ServerData.Instance;
		int index = server.my_player.RemoveDailyQuest(quest);
		server.doneGettingNewQuest = false;
		server.GetNewDailyQuest(quest.questType, quest.stage, index);
		while (!server.doneGettingNewQuest)
			yield return null;
		server.my_player.savePlayer();
		if (server.newQuestMeta != null)
			Init(server.my_player.dailyQuestProgress[index], server.newQuestMeta, true, false);
		else
			Hide();
	}
}
