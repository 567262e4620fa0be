/*
 * Builds the daily quest dialog. Init may show a daily reward that grows with the login streak,
 * starts a countdown to the next server midnight, and fills one DailyQuest prefab row per quest
 * meta under mainPanel. When the countdown ends, ResetDailies hides the rows and reloads quests
 * from ServerData. It waits for the load flag, then calls Init again with stillInDailyWindow true,
 * so the existing rows are reused instead of recreated. CloseButton tells the home screen to
 * recheck its daily quests and destroys the dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System;
using UnityEngine.UI;

public class DailyQuestManager : MonoBehaviour 
{
	public GameObject mainPanel;
	public Text timerText;
	public GameObject blocker;
	public GameObject dailyReward;

	HomeScreenManager homeScreen;
	/// <summary>
	/// Set only when the daily reward is shown; each quest row receives it in its Init.
	/// </summary>
	private bool hasDailyReward = false;

	/// <summary>
	/// Rows are created only by an Init call with stillInDailyWindow false; later refreshing Inits
	/// index into this same list.
	/// </summary>
	private List<DailyQuest> dailyQuestList = new List<DailyQuest>();
	//--------------------------------------------//
	// Use this for initialization
	void Start () 
	{
	}

	public void Init(List<DailyQuestsMeta> questList, List<int> progress, bool stillInDailyWindow = false)
	{
		homeScreen = (HomeScreenManager)FindObjectOfType(typeof(HomeScreenManager));

		if (homeScreen)
		{
			if (homeScreen.CanClaimDaily())
			{
				dailyReward.SetActive(true);
				
				DateTime lastClaimDate = ServerData.Instance.GetCurrentServerTime();
				DateTime lastReceivedDate = ServerData.Instance.my_player.dailyReceivedDate;
				// A received date before 2015 counts as never claimed: backdating it 172800
				// seconds (two days) makes days 2 below, which resets the streak.
				if (lastReceivedDate.Year < 2015)
					lastReceivedDate = lastClaimDate.AddSeconds(-172800);
				
				TimeSpan diffSpan = lastClaimDate.Subtract(lastReceivedDate);
				// The cast applies to TotalSeconds before the integer division, so this is whole
				// days elapsed; 100000 seconds gives 1 and keeps the streak, 172800 gives 2 and
				// resets it.
				int days = (int)diffSpan.TotalSeconds / 86400;
				int consDaysReceived = ServerData.Instance.my_player.consDailyReceived;
				if (days > 1)
					consDaysReceived = 0;

				// Each streak day adds the truncated base times rate; with a base of 100, rate 0.1
				// and a streak of 3 this is 100 + 3 * 10 = 130.
				int dailyGold = Values.dailyGold + consDaysReceived * (int)(Values.dailyGold * Values.dailyRate);
				int dailySilver = Values.dailySilver + consDaysReceived * (int)(Values.dailySilver * Values.dailyRate);
				
				//*********daily card***********
				bool hasCard = false;
				if (Values.dailyRewardCardDays.Count > 0)
				{
					// A card is granted only when the streak equals the first or second configured
					// card day.
					if (consDaysReceived == Values.dailyRewardCardDays[0] || consDaysReceived == Values.dailyRewardCardDays[1])
						hasCard = true;
				}

				dailyReward.GetComponent<DailyQuest>().InitDailyReward(dailySilver, dailyGold, hasCard);
				hasDailyReward = true;
			}
			else
			{
				dailyReward.SetActive(false);
			}
		}

		Util.AddCloseDialogToBackButton(CloseButton);

		//	get time midnight
		DateTime today = ServerData.Instance.GetCurrentServerTime();
		Debug.Log("current Date: " + today);

		DateTime nextDate = today.AddDays(1);
		Debug.Log("Next Date: " + nextDate);

		// Removing tomorrow's hours, minutes and seconds and adding one second gives 00:00:01 next
		// day; at 22:30:15 about 1h29m46s remain.
		DateTime midnight = nextDate.AddHours(-nextDate.Hour).AddMinutes(-nextDate.Minute).AddSeconds(-nextDate.Second + 1);
		Debug.Log("Midnight: " + midnight);
		
		TimeSpan diff = midnight.Subtract(today);
		double timeRemaining = diff.TotalSeconds;
		
		// On finish the countdown calls ResetDailies, which re-enters Init and starts a fresh
		// countdown.
		StartCoroutine(Util.CountDown(timeRemaining,  timerText,() => {
			ResetDailies();		
		},"<color=black>Time Left: </color>",false,null, true, true));
		
		int listSize = questList.Count;
		Debug.Log("AMOUNT :" + listSize);
		if (!stillInDailyWindow)
		{
			for (int i = 0; i < listSize; ++i)
			{
				GameObject questInstance = Instantiate(Resources.Load<GameObject>("Prefabs/DailyQuest/DailyQuest")) as GameObject;

				questInstance.transform.SetParent(mainPanel.transform, false);
				DailyQuest q = questInstance.GetComponent<DailyQuest>();
				dailyQuestList.Add(q);
			}
		}

		if (questList.Count <= 0)
		{
			for (int i = 0; i < listSize; ++i)
			{
				dailyQuestList[i].Init(0, null, false, false);
			}
		}
		else
		{
			int i = 0;
			if (listSize < questList.Count)
				listSize = questList.Count;
			
			// Rows beyond questList's length are initialised empty, without meta.
			for (; i < listSize; ++i)
			{
				if(i < questList.Count)
					dailyQuestList[i].Init(progress[i], questList[i], stillInDailyWindow, hasDailyReward);
				else
					dailyQuestList[i].Init(0, null, false, false);
			}
		}
	}

	public void CloseButton()
	{
		if (homeScreen)
			homeScreen.CheckDailyQuest();

		Util.ResetPhysicalBackButton();
		Destroy(gameObject);
	}

	public void ResetDailies()
	{
		StartCoroutine(ResetQuest());
	}

	IEnumerator ResetQuest()
	{
		int i = 0;
		while(i < dailyQuestList.Count)
		{
			dailyQuestList[i].Hide();
			++i;
		}

		ServerData.Instance.my_player.ClearDailyQuests();
		ServerData.Instance.LoadDailyQuests(true);
		
		// Polls once per frame until ServerData reports the reload finished.
		while (!ServerData.Instance.dailyQuestLoaded)
			yield return null;
		
		Init(ServerData.Instance.my_player.dailyQuestMeta, ServerData.Instance.my_player.dailyQuestProgress, true);
	}
}
