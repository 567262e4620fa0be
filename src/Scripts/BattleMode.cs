using UnityEngine;

// The battle scene's controller; the scene's own code is not part of this project. Only what the cards,
// the back button and the replay tutorial use of it is here.
public class BattleMode : MonoBehaviour {

	// A card's mini detail, opened by holding the card: one at a time.
	public static bool canOpenMiniDetail = true;
	public static bool isMiniDetailOn;
	public CardObj cardMiniDetailObj;

	public int gameState;
	public readonly int s_gameOver = 1;
	// Tutorial steps: up to t_idle none is running; at t_tutorialStats the player is shown a card's stats.
	public int tutorialState;
	public readonly int t_idle = 0;
	public readonly int t_tutorialStats = 1;

	public bool replayTutorial;
	public bool repositionCards;

	public bool IsPVP()
	{
		return Values.isBattlePVP;
	}

	// Opening a card's mini detail completes the stats step of the tutorial.
	public void checkTutorialStatsComplete()
	{
		if (tutorialState == t_tutorialStats) {
			tutorialState = t_idle;
		}
	}
}
