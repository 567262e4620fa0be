using UnityEngine;

// A hidden object of the hidden-object game (HiddenGame): found once tapped; hintLevel counts the hints that
// narrowed in on it.
public class HOScript : MonoBehaviour {

	public bool found;
	/// <summary>
	/// 0 until a hint first targets this item; HiddenGame then sets it to 1, never higher.
	/// </summary>
	public int hintLevel;

	public void init(HiddenGame game)
	{
		found = false;
		hintLevel = 0;
	}
}
