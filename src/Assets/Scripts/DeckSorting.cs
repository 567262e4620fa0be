/*
 * Reorders the cards in the active scroll panel by attack or health, highest first. FilterByButton
 * switches between the two sorts and swaps the visible icon, and ArrangeByType rebuilds the card
 * list from the panel's active children, sorts it, then sets each card's sibling index to match.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DeckSorting : MonoBehaviour {

	GameObject deckPanel;
	public string currentSortType;
	public List<GameObject> cards = new List<GameObject> ();

	public GameObject heartIcon;
	public GameObject attackIcon;

	/// <summary>
	/// Stays null when no soundObj exists, so the button then plays no sound.
	/// </summary>
	private GameSound sounds;

	void Awake () {
	}

	// Use this for initialization
	void Start () {
		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}

	/// <summary>
	/// Arranges the by type.
	/// </summary>
	/// <param name="sortType">Sort type.</param>
	public void ArrangeByType(string sortType){
		PopulateDeckList ();
		currentSortType = sortType;
		if (cards.Count > 0) {

			//atk or def?
			Sort (cards,sortType);
			for (int i = 0; i < cards.Count; i++) {
				// Sibling order sets layout order, so the panel shows the cards in sorted order.
				cards[i].transform.SetSiblingIndex (i);
			}
		}

	}

	public void FilterByButton(){
		if (sounds)
			sounds.PlayButtonSound ();
		// The visible icon marks the current sort; if both or neither icon is active, a press does
		// nothing.
		if (heartIcon.activeInHierarchy && !attackIcon.activeInHierarchy) {
			ArrangeByType ("attack");
			heartIcon.SetActive (false);
			attackIcon.SetActive (true);
			
		}
		else if (!heartIcon.activeInHierarchy && attackIcon.activeInHierarchy) {
			ArrangeByType ("health");
			heartIcon.SetActive (true);
			attackIcon.SetActive (false);			
		}
	}

	void PopulateDeckList(){
		cards.Clear();
		// Only active children are collected, so hidden cards keep their positions.
		deckPanel = GameObject.Find (TabSelecting.currentScrollPanelName);
		int newCardCnt = 0;
		if (deckPanel != null) {
			foreach (Transform child in deckPanel.transform) {
				if (child.gameObject.activeInHierarchy) {
					cards.Add (child.gameObject);
					newCardCnt++;		
				}
			}
		}
	}

	/// <summary>
	/// Selection sort, descending: each pass moves the highest remaining card into cardsToSort.
	/// </summary>
	void Sort (List<GameObject> cardsToSort, string sortType){
		List<GameObject> tempList = new List<GameObject> ();
		for (int i = 0; i < cardsToSort.Count; i++) {
			tempList.Add(cardsToSort[i]);
		}

		cardsToSort.Clear ();
		while (tempList.Count > 0) {
			GameObject found = tempList[0];
			GameObject attackOrHp = tempList[0].transform.Find(sortType).gameObject;;

			if(attackOrHp != null){
				//atk or def for first one
				int n;
				// A hidden stat child counts as 0.
				if(!attackOrHp.activeInHierarchy){
					n = 0;
				}
				else{
					n = int.Parse(attackOrHp.GetComponentInChildren<Text>().text);
				}

				for (int i = 0; i < tempList.Count; i++) {
					GameObject cardAttackOrHp = tempList[i].transform.Find(sortType).gameObject;
					// return card's atk or hp
					int v;
					if(!cardAttackOrHp.activeInHierarchy){
						v= 0;
					}
					else{
						v = int.Parse(cardAttackOrHp.GetComponentInChildren<Text>().text);
					}
					// Strict less-than keeps the earlier card on ties; values 3,7,7,0 come out as
					// first 7, second 7, 3, 0.
					if (n < v) {
						n = v;
						found = tempList[i];
					}
				}
				cardsToSort.Add (found);
				tempList.Remove (found);
			}
		}
	}





}
