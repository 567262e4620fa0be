/*
 * Drives the reward window's shared button, whose action depends on which RewardsPF button is
 * active. When next is showing, it closes the window or shows the rating dialog. When speed-up is
 * showing, it either closes an open card spread or speeds up the reward counting.
 */
using UnityEngine;

public class RewardsNextButton : MonoBehaviour
{

	public RewardsPF rewardPF;
	private GameSound sounds;

	// Use this for initialization
	void Start ()
	{
		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	void OnMouseUp ()
	{
		// The next button takes precedence, and the click does nothing if neither button is
		// active.
		if (rewardPF.nextButton.activeInHierarchy) {
			
			CloseRewardWindow ();
		} else if (rewardPF.speedUpButton.activeInHierarchy) {
			
			//speed up reward
			CardSpread cardSpread = FindObjectOfType (typeof(CardSpread)) as CardSpread;

			// An open card spread is destroyed instead of speeding up, and PrepareToDropWindow
			// follows.
			if (cardSpread) {
				
				cardSpread.DestroyWindow ();
				rewardPF.PrepareToDropWindow ();
			} else {
				
				SpeedUpReward ();
			}
		}
	}

	void CloseRewardWindow ()
	{
		bool showRatingDlg = rewardPF.CanShowRating ();
		if (showRatingDlg) {
			
			ShowRatingDialog ();
		} else {
			
			rewardPF.CloseRewardsWindow ();
		}
	}

	void SpeedUpReward ()
	{
		// Multipliers compound on each click, so two clicks make overallSpeed 4x and both counting
		// speeds 25x.
		rewardPF.overallSpeed = rewardPF.overallSpeed * 2;
		rewardPF.currencyCountSpeed = rewardPF.currencyCountSpeed * 5;
		rewardPF.goldCountSpeed = rewardPF.goldCountSpeed * 5;
	}

	void ShowRatingDialog ()
	{
		rewardPF.handleShowRatingDialog ();
	}
}
