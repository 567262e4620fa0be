using UnityEngine;

// The level-up card spread: the window of LevelUpCards shown on a level up. A tap on the backdrop
// (LevelUpBackdrop) closes it once every card has finished animating; speeding up the reward closes it at once.
public class CardSpread : MonoBehaviour {

	/// <summary>
	/// Also true when there are no LevelUpCard children at all.
	/// </summary>
	public bool canDestroy {
		get {
			foreach (LevelUpCard card in GetComponentsInChildren<LevelUpCard>()) {
				if (!card.doneAnimating) {
					return false;
				}
			}
			return true;
		}
	}

	public void DestroyWindow()
	{
		Destroy(gameObject);
	}
}
