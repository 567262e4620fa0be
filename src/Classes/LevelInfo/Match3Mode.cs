using UnityEngine;

// The match-3 scene's controller; the scene's own code is not part of this project. Only what the cards,
// the symbols, the power-up menu and the back button use of it is here.
public class Match3Mode : MonoBehaviour {

	// The board's layout (set by the board): the top row's place and a row's height.
	public static Vector3 startPosVec;
	public static float cellHeight = 1f;
	// While set, the symbols shake (ItemScript.Shake).
	public static bool canShake;

	public CardObj userCard;
	public TextMesh enemyNumText;
	public bool checkGameState;
	// The parent of the board's symbols.
	public GameObject symbols;

	// Hides the symbols while a dialog is over the board, and shows them again.
	public void EnableDisableSymbol(bool enable)
	{
		symbols.SetActive(enable);
	}
}
