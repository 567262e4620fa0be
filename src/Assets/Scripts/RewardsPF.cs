/*
 * Credits the rewards to the player and saves at once in init, so the counting that follows only
 * changes the display. Update then steps an int state machine: the window slides to the origin,
 * silver, gold and xp count up in turn, the card step passes straight through, and at the end of
 * xp the level-up spread starts or the window goes to s_end. Update does nothing in s_levelUp or
 * s_end; PrepareToDropWindow is what moves a level-up window on to s_end. setQuestResults reads
 * player, which init sets, so it has to come after init. The top bar's rewardsUp flag stays raised
 * from init until OnNextButtonPressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The reward window (Prefabs/Reward/rewardWindow): gives the player the silver, gold, xp and card it names,
// drops in and counts them up, spreads the level-up cards when the xp raises the level, then waits for next.
public class RewardsPF : MonoBehaviour {

	/// <summary>
	/// Values for state; s_cardDiscarded is handled like s_card, and only s_end shows the next
	/// button.
	/// </summary>
	public const int s_drop = 1, s_silver = 2, s_gold = 3, s_card = 4, s_xp = 5, s_levelUp = 6, s_end = 7, s_cardDiscarded = 8;

	public TextMesh silverText;
	public TextMesh goldText;
	public TextMesh xpText;
	public TextMesh resultText;
	public TextMesh tutorialText;
	public GameObject nextButton;
	public GameObject speedUpButton;
	public GameObject myCardButton;
	public GameObject replayButton;
	public GameObject popUpMessage;
	public GameObject[] starObjects;

	/// <summary>
	/// overallSpeed scales the drop and every count; the count speeds are units per second, so 250
	/// silver at 100 and overallSpeed 1 counts up in 2.5 s.
	/// </summary>
	public float overallSpeed = 1f;
	public float currencyCountSpeed = 100f;
	public float goldCountSpeed = 10f;
	public bool selectMessageShown;

	/// <summary>
	/// Starts at 0, which no Update branch matches, so nothing moves until init sets s_drop.
	/// </summary>
	int state;
	int silver, gold, xp;
	float silverShown, goldShown, xpShown;
	bool showTopBar, isTutorial;
	GameObject rewardCard;
	/// <summary>
	/// Stays null when there is no level-up and no season reward, and then Update skips the spread.
	/// </summary>
	List<int> levelUpCards;
	int levelUpGold;
	System.Action restart;
	PlayerData player;
	TopBar_Canvas topBar;

	public void init (int silver, int gold, int xp, bool showTopBar, string rewardCardId, int stars = 0, bool isTutorial = false) {
		gameObject.SetActive(true);
		player = ServerData.Instance.my_player;
		topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		if (topBar) {
			topBar.rewardsUp = true;
		}
		this.silver = silver;
		this.gold = gold;
		this.xp = xp;
		this.showTopBar = showTopBar;
		this.isTutorial = isTutorial;
		ShowStars(stars);

		player.silver += silver;
		player.gold += gold;
		// The old level is read before the xp goes in, so the incentive loop covers every level
		// gained.
		int oldLevel = player.level;
		if (player.addXPAndCheckLevelup(xp)) {
			GiveLevelUpIncentives(oldLevel);
		}
		if (!string.IsNullOrEmpty(rewardCardId)) {
			CreateRewardCard(rewardCardId);
		}
		player.savePlayer();
		SetState(s_drop);
	}

	/// <summary>
	/// Every level-up spread opens with the gold card. Each gained level adds its incentive: with
	/// oldLevel 3 and new level 5, levels 4 and 5 are both checked and their gold adds up in
	/// levelUpGold, which the gold card shows.
	/// </summary>
	void GiveLevelUpIncentives (int oldLevel) {
		levelUpCards = new List<int> { Values.lU_gold };
		if (player.CheckNewCollections()) {
			levelUpCards.Add(Values.lU_newCollection);
		}
		LeveledUpIncentiveMeta incentive = null;
		for (int level = oldLevel + 1; level <= player.level; level++) {
			// Reset on each pass, so after the loop incentive belongs to the new level alone, or
			// is null when that level has none.
			incentive = null;
			if (Values.levelUpIncentives != null) {
				Values.levelUpIncentives.TryGetValue(level, out incentive);
			}
			if (incentive != null) {
				levelUpGold += incentive.levelUpGold;
				player.gold += incentive.levelUpGold;
				player.silver += incentive.levelUpSilver;
				if (incentive.unlockEvolve) levelUpCards.Add(Values.lU_evolve);
				if (incentive.unlockEnhance) levelUpCards.Add(Values.lU_enhance);
			}
		}
		// Only the new level's incentive decides the refill; a missing incentive refills energy
		// and blood points too.
		if (incentive == null || !incentive.doNotRefill) {
			player.energy_current = player.energy_max;
			player.bloodPoints_current = player.bloodPoints_max;
		}
	}

	public void setQuestResults (bool won, int stars, System.Action restart, bool isTutorial) {
		resultText.text = won ? "VICTORY" : "DEFEAT";
		ShowStars(stars);
		this.restart = restart;
		replayButton.SetActive(!isTutorial);
		AddSeasonReward(Values.lU_seasonMiddleReward, player.seasonMiddleRewardClmd, true);
		AddSeasonReward(Values.lU_seasonReward, player.seasonRewardClaimed, false);
	}

	//the season's rewards reach its next unclaimed round: the spread shows that round's card, which claims it (LevelUpCard)
	void AddSeasonReward (int type, List<int> claimed, bool midSeason) {
		int season = player.seasonIdx;
		// The next round is one past the season's claimed entry, or 1 when the list is shorter
		// than the season: season 2 with claimed [3, 1] checks round 2.
		if (season > 0 && player.isSeasonRewardsComplete(ServerData.Instance, season, (claimed.Count >= season ? claimed[season - 1] : 0) + 1, midSeason) > 0) {
			// The list is made here when no level-up made it first, so a season reward alone still
			// gets a spread.
			levelUpCards = levelUpCards ?? new List<int>();
			levelUpCards.Add(type);
		}
	}

	/// <summary>
	/// With count 2 and three star objects, the first two show and the third hides.
	/// </summary>
	void ShowStars (int count) {
		for (int i = 0; i < starObjects.Length; i++) {
			starObjects[i].SetActive(i < count);
		}
	}

	public void CreateRewardCard (string cardMetaId) {
		// The dictionary indexer throws for an id that is not in cardsMetaList.
		CardMeta meta = ServerData.Instance.cardsMetaList[cardMetaId];
		rewardCard = Instantiate(Resources.Load<GameObject>("Prefabs/Reward/artifactCardObj")) as GameObject;
		rewardCard.transform.SetParent(transform, false);
		rewardCard.GetComponent<CardObj>().cardData = ServerData.Instance.my_player.initPlayerCard(meta);
		// The collider behind the card is handed the card, so tapping it opens that card.
		transform.Find("CardObj collider").GetComponent<RewardOpenCardDetail>().cardObj = rewardCard;
		meta.loadImageToSprite(rewardCard.GetComponent<SpriteRenderer>(), null);
	}

	public void SetState (int newState) {
		state = newState;
		// Speed-up shows in every state but s_end; next, and my-card when a card was given, show
		// only in s_end.
		speedUpButton.SetActive(state != s_end);
		nextButton.SetActive(state == s_end);
		myCardButton.SetActive(state == s_end && rewardCard != null);
	}

	void Update () {
		if (state == s_drop) {
			transform.position = Vector3.MoveTowards(transform.position, Vector3.zero, 20f * overallSpeed * Time.deltaTime);
			// MoveTowards lands exactly on its target, so this equality test ends the drop.
			if (transform.position == Vector3.zero) SetState(s_silver);
		} else if (state == s_silver) {
			if (Count(silverText, ref silverShown, silver, currencyCountSpeed)) SetState(s_gold);
		} else if (state == s_gold) {
			if (Count(goldText, ref goldShown, gold, goldCountSpeed)) SetState(s_card);
		} else if (state == s_card || state == s_cardDiscarded) {
			SetState(s_xp);
		} else if (state == s_xp && Count(xpText, ref xpShown, xp, currencyCountSpeed)) {
			if (showTopBar && topBar) {
				topBar.ChangeSilver();
				topBar.ChangeGold();
				topBar.ChangeXP();
			}
			if (levelUpCards != null) {
				StartCoroutine(ShowLevelUp());
			} else {
				PrepareToDropWindow();
			}
		}
	}

	bool Count (TextMesh text, ref float shown, int target, float speed) {
		// MoveTowards never overshoots, so shown stops on target and the test below turns true; a
		// target of 0 ends on the first frame.
		shown = Mathf.MoveTowards(shown, target, speed * overallSpeed * Time.deltaTime);
		text.text = ((int)shown).ToString();
		return shown >= target;
	}

	IEnumerator ShowLevelUp () {
		SetState(s_levelUp);
		if (topBar) {
			topBar.LevelUp();
		}
		GameObject spread = Instantiate(Resources.Load<GameObject>("Prefabs/Reward/CardSpread")) as GameObject;
		List<LevelUpCard> cards = new List<LevelUpCard>();
		for (int i = 0; i < levelUpCards.Count; i++) {
			LevelUpCard card = (Instantiate(Resources.Load<GameObject>("Prefabs/Reward/LevelUpCard")) as GameObject).GetComponent<LevelUpCard>();
			card.transform.SetParent(spread.transform, false);
			// The cards sit 3 units apart around the centre: with three cards at x = -3, 0 and 3.
			card.transform.localPosition = new Vector3((i - (levelUpCards.Count - 1) * 0.5f) * 3f, 0f, 0f);
			card.Init(levelUpCards[i], levelUpGold, new List<string> { player.newCollName });
			cards.Add(card);
		}
		yield return new WaitForSeconds(4f); //the cards reveal, then burn away
		// Cards already destroyed during the wait are skipped; this does not move the state on to
		// s_end.
		foreach (LevelUpCard card in cards) {
			if (card) {
				card.BurnInBackground();
				card.StartCoroutine(card.Burn());
			}
		}
	}

	//the level-up spread is gone: the window waits for next
	public void PrepareToDropWindow () {
		SetState(s_end);
		// In the tutorial every child collider is turned off, then only the card's own collider
		// comes back, so the card is the one thing to tap.
		if (isTutorial && rewardCard != null) {
			EnableDisableButtons(false);
			transform.Find("CardObj collider").GetComponent<BoxCollider2D>().enabled = true;
			ShowTutorial("Tap on your new card to see it");
		}
		// Too many cards for the inventory opens the top bar's card-limit window.
		if (player.GetCardTotal() > player.inventorySlot && topBar) {
			topBar.cardMaxWindow.init();
		}
	}

	void ShowTutorial (string message) {
		// A null message hides the tutorial text.
		tutorialText.gameObject.SetActive(message != null);
		tutorialText.text = message;
	}

	public void ShowOpenCardDetail () {
		ShowTutorial(null);
	}

	public void ShowTapOnMyCard () {
		ShowTutorial("Tap on MY CARDS to see all your cards");
		// Turns back on the collider that EnableDisableButtons(false) turned off.
		myCardButton.GetComponent<BoxCollider2D>().enabled = true;
	}

	public void EnableDisableButtons (bool enable) {
		foreach (BoxCollider2D button in GetComponentsInChildren<BoxCollider2D>()) {
			button.enabled = enable;
		}
	}

	public void OnReplayButtonPressed () {
		// restart is the action setQuestResults was given.
		restart();
	}

	//the player is done with the rewards
	public void OnNextButtonPressed () {
		if (topBar) {
			topBar.rewardsUp = false;
			topBar.blocker.SetActive(false);
			topBar.ChangeSilver();
			topBar.ChangeGold();
			topBar.ChangeXP();
		}
		// Unity destroys the window at the end of the frame, so callers can still run code after
		// this.
		Destroy(gameObject);
	}

	public void CloseRewardsWindow () {
		OnNextButtonPressed();
		HomeScreenManager home = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
		// A set restart marks a quest result, which goes back to the quests scene; otherwise the
		// home screen returns to normal.
		if (restart != null) {
			Util.loadScene(Values.scenes[Values.scn_quests]);
		} else if (home) {
			home.SendMessage("ReturnHomeScreenToNormal");
		}
	}

	bool isIOS { get { return Application.platform == RuntimePlatform.IPhonePlayer; } }

	public bool CanShowRating () {
		int level = ServerData.Instance.my_player.level;
		// The rating prompt shows once per device, only where the platform allows it, and only
		// between the two levels inclusive.
		return (isIOS ? Values.rateAllowedIOS : Values.rateAllowedAndroid) && !PlayerPrefs.HasKey("RatingShown")
			&& level >= Values.rateLevel && level <= Values.upperLimitRateLevel;
	}

	public void handleShowRatingDialog () {
		// The key is stored before the panel opens, so the prompt never comes back, whether the
		// player rates or not.
		PlayerPrefs.SetInt("RatingShown", 1);
		GameObject panel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
		panel.GetComponent<ConfirmationManager>().Init(Values.rateMessage, () => {
			Application.OpenURL(isIOS ? Values.forceUpgradeiOSURL : Values.forceUpgradeAndroidURL);
			CloseRewardsWindow();
		}, string.Empty, 0, "RATE");
	}
}
