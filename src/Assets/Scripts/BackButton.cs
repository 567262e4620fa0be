/*
 * Handles the back action. In the battle, match-3 and hidden-object scenes it first asks for
 * confirmation in a two-button GenericMsgScr dialog; in other scenes it navigates at once. The NO
 * callback restores the paused scene, and the YES callback runs backButtonLogic. The static
 * backButtonLogic picks the next scene from the loaded scene plus the shared
 * Util.backButtonLastScene and Util.parentScene. SetParentScene fills Util.parentScene at Start.
 */
using UnityEngine;

public class BackButton : MonoBehaviour
{
	GameSound sounds;
	GameObject dialogObj;

	void Start ()
	{
		// Objects not tagged UI are repositioned by Util.aspectPos; UI-tagged ones are left as
		// placed.
		if (gameObject.tag != "UI")
			Util.aspectPos (gameObject, false, true);

		SetParentScene ();

		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}

	void OnMouseUp ()
	{
		OnBackButtonPressed ();

	}

	public void OnBackButtonPressed ()
	{

		if (sounds)
			sounds.PlayButtonSound ();
		string dialogText = string.Empty;
		// Only the three gameplay scenes ask for confirmation. The button hides itself here, and
		// OnNoPressed shows it again.
		if (Application.loadedLevelName == Values.scenes [Values.scn_battle] || Application.loadedLevelName == Values.scenes [Values.scn_match3] || 
			Application.loadedLevelName == Values.scenes [Values.scn_hiddenObj]) {
			//show back button dialog;
			gameObject.SetActive (false);

			if (Application.loadedLevelName == Values.scenes [Values.scn_battle]) {
 					 
				dialogObj = Instantiate (Resources.Load ("Prefabs/Utilities/2BtnGenericMessage")) as GameObject;
				dialogObj.transform.position = new Vector3 (0, 0, -6f);
				// Card colliders are turned off so cards can't be clicked behind the dialog;
				// OnNoPressed turns them back on.
				CardObj[] cards = FindObjectsOfType (typeof(CardObj)) as CardObj[];
				foreach (CardObj card in cards) {
					card.gameObject.GetComponent<BoxCollider> ().enabled = false;
				}

				BattleMode battleMode = FindObjectOfType (typeof(BattleMode)) as BattleMode;
				// PVP battles warn that leaving counts as a loss, while other battles and both
				// puzzle modes warn that spent energy is lost.
				if (battleMode.IsPVP ()) {
						dialogText = "Are you sure you want to leave?\n (Note : It will count as a loss)";
				} else {
					dialogText = "Are you sure you want to leave?\n (Note : Energy spent will be lost)";
				}

			} else if (Application.loadedLevelName == Values.scenes [Values.scn_hiddenObj]) {
					dialogObj = Instantiate (Resources.Load ("Prefabs/Utilities/2BtnGenericMessage")) as GameObject;
					dialogObj.transform.position = new Vector3 (0, 0, 4.5f);
				
						dialogText = "Are you sure you want to leave?\n (Note : Energy spent will be lost)";
			}else{
					dialogObj = Instantiate(Resources.Load("Prefabs/Utilities/2BtnGenericMessage")) as GameObject;
					dialogObj.transform.position = new Vector3(0,0,2f);
				
						dialogText = "Are you sure you want to leave?\n (Note : Energy spent will be lost)";
						
					
				}
			if (Application.loadedLevelName == Values.scenes [Values.scn_hiddenObj]) {
				
			} else
			if (Application.loadedLevelName == Values.scenes [Values.scn_match3]) {
				// Match-3 symbols are disabled while the dialog is open, and OnNoPressed
				// re-enables them.
				Match3Mode match3 = FindObjectOfType (typeof(Match3Mode)) as Match3Mode;
				if (match3) {
					match3.EnableDisableSymbol (false);
				}
			}
			GenericMsgScr msg = dialogObj.GetComponent<GenericMsgScr> ();
						// The first button reads NO and is wired to returnOnClose, and the second
						// reads YES and is wired to returnOnClose2. CloseMessage runs the second
						// one only for an object named btn2.
						msg.init (dialogText, "NO", "YES",
				delegate() {OnNoPressed();},
				delegate() {OnYesPressed();}
		);
			// Also hands OnNoPressed to Util.AddCloseDialogToBackButton as the action that closes
			// this dialog.
			Util.AddCloseDialogToBackButton (
				delegate() { OnNoPressed (); });

		} else { //just go back to previous scene;
			backButtonLogic ();
		}
	}


	void OnNoPressed ()
	{

		Destroy (dialogObj);
		gameObject.SetActive (true);
		if (Application.loadedLevelName == Values.scenes [Values.scn_battle]) {
			CardObj[] cards = FindObjectsOfType (typeof(CardObj)) as CardObj[];
			foreach (CardObj card in cards) {
				card.gameObject.GetComponent<BoxCollider> ().enabled = true;
			}
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_hiddenObj]) {
			
		} else
		if (Application.loadedLevelName == Values.scenes [Values.scn_match3]) {
			Match3Mode match3 = FindObjectOfType (typeof(Match3Mode)) as Match3Mode;
			if (match3) {
				match3.EnableDisableSymbol (true);
			}
			
		}
		Util.ResetPhysicalBackButton ();
	}

	void OnYesPressed ()
	{

		Destroy (dialogObj);
		backButtonLogic ();
	}

	void ReturnOnButtonDown ()
	{
		if (sounds)
			sounds.PlayButtonSound ();
		backButtonLogic ();
	}

	void SetParentScene ()
	{
		// Arriving from the store leaves Util.parentScene untouched. Otherwise, entering the
		// wheel, evolve or enhance screen records the previous scene as the parent, which the
		// wheel-of-fortune branch of backButtonLogic loads.
		if (Util.backButtonLastScene != Values.scenes [Values.scn_storeScreen]) {
			if (Util.backButtonCurrentScene == Values.scenes [Values.scn_wheelOfFortune] ||
				Util.backButtonCurrentScene == Values.scenes [Values.scn_evolveScreen] ||
				Util.backButtonCurrentScene == Values.scenes [Values.scn_enhanceScreen])
			{
				Util.parentScene = Util.backButtonLastScene;
			}
		}
	}

	public static void backButtonLogic ()
	{
		// Any pending chosenVictim on the local player is cleared before leaving.
		if (ServerData.Instance.my_player.chosenVictim != null) {
			ServerData.Instance.my_player.chosenVictim = null;
		}

		// && binds tighter than ||, so this checks two pairs: match-3 reached from match-3, or
		// hidden-object reached from hidden-object. Both go to quests. This branch must come
		// before the later puzzle branch, which would otherwise load the same scene again.
		if (Application.loadedLevelName == Values.scenes [Values.scn_match3] && Util.backButtonLastScene == Values.scenes [Values.scn_match3] || 
			Application.loadedLevelName == Values.scenes [Values.scn_hiddenObj] && Util.backButtonLastScene == Values.scenes [Values.scn_hiddenObj]) {
			Util.loadScene (Values.scenes [Values.scn_quests]);
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_quests]) {
			Util.loadScene (Values.scenes [Values.scn_epiSelection]);
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_pvpMenu] ||
			Application.loadedLevelName == Values.scenes [Values.scn_epiSelection] ||
			Application.loadedLevelName == Values.scenes [Values.scn_deckBuilder] || Application.loadedLevelName == Values.scenes [Values.scn_cardCollection] ||
			Application.loadedLevelName == Values.scenes [Values.scn_tournament])
		{
			Util.loadScene (Values.scenes [Values.scn_homeScreen]);
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_evolveScreen] && Util.backButtonLastScene == Values.scenes [Values.scn_deckBuilder]) {
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			CardEvolutionDisplay.backFromEvolveScreen = true;
		} else if(Application.loadedLevelName == Values.scenes[Values.scn_enhanceScreen]){
				Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
		} else if (Application.loadedLevelName == Values.scenes[Values.scn_evolveScreen]){
			Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_wheelOfFortune]) {
			Util.loadScene (Util.parentScene);
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_hiddenObj] ||
			Application.loadedLevelName == Values.scenes [Values.scn_match3]) {
			// A puzzle scene entered from the store goes to quests instead of back to the store.
			// For example, match-3 after the store loads quests, and match-3 after quests also
			// loads quests.
			if (Util.backButtonLastScene == Values.scenes [Values.scn_storeScreen]) {
				Util.loadScene (Values.scenes [Values.scn_quests]);
			} else {
				Util.loadScene (Util.backButtonLastScene);
			}
		} else if (Application.loadedLevelName == Values.scenes [Values.scn_storeScreen] && Util.backButtonLastScene == Values.scenes [Values.scn_battle]) {
			// After a store visit that followed a battle, Values.isBattlePVP chooses between the
			// PVP menu and quests.
			if (Values.isBattlePVP)
				Util.loadScene (Values.scenes [Values.scn_pvpMenu]);
			else
				Util.loadScene (Values.scenes [Values.scn_quests]);
		} else {
			// Every other case returns to the recorded previous scene.
			Util.loadScene (Util.backButtonLastScene);
		}
	}
}
