/*
 * Switches the deck-builder screen between the player's deck and an evolution view, but only once
 * the player's level reaches the unlock value. GoToCardEvolution hides the current tab panels and
 * points both scroll rects at the evolve panels. It then builds three lists in order: all owned
 * cards, cards that have a matching partner, and cards already evolving. Each non-empty list is
 * turned into card UI. The button label doubles as the mode flag, so a second press while it reads
 * "MY DECK" reloads the deck-builder scene. A small notification panel scales in and out through
 * two coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Parse;
using ExitGames.Client.Photon;

public class CardEvolutionDisplay : MonoBehaviour
{
	/// <summary>
	/// Static so it survives a scene load; when true, Start opens the evolve view at once, then
	/// clears it so later loads show the deck again.
	/// </summary>
	public static bool backFromEvolveScreen = false;
	public static bool gotoEvolveStatus;

	public Text upperText;
	public Text midText;
	public Text noTopCardText;
	public Text noBotCardText;
	public GameObject deckPanel;
	public GameObject cardPanel;
	public GameObject evolveDeckPanel;
	public GameObject evolveCardPanel;
	public GameObject evolveInfoPanel;
	public RectTransform notiPanel;
	public Text notiText;
	public GameObject[] thingsToTurnOff;
	public RectTransform backButton;
	public RectTransform evolveButtonRect;
	public Text buttonName;

	private PlayerData player;
	private GameObject currentDeckPanel;
	private GameObject currentCardPanel;
	private List<CardData> evolvableCards;
	private List<CardData> evolvingCards;
	private List<CardData> allCards;
	private ScrollRect deckPanelScrollRect;
	private ScrollRect cardPanelScrollRect;
	private DeckBuilder deckBuilder;
	private GameSound sounds;

	private bool runOnce = true;

	private void Start()
	{
		evolvableCards = new List<CardData> ();
		player = ServerData.Instance.my_player;
		deckPanelScrollRect = deckPanel.GetComponent<ScrollRect> ();
		cardPanelScrollRect = cardPanel.GetComponent<ScrollRect> ();
		deckBuilder = GetComponent<DeckBuilder> ();

		if(backFromEvolveScreen)
		{
			// This runs after the scroll rects and deckBuilder are fetched above, which the view
			// switch needs; sounds is not yet looked up, so this automatic entry plays no button
			// sound.
			GoToCardEvolution ();
			backFromEvolveScreen = false;
		}

		if(GameObject.Find ("soundObj")!=null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}

	}

	public void GoToCardEvolution()
	{
		if (sounds)
		{
			sounds.PlayButtonSound ();
		}
	
		if(ServerData.Instance.my_player.level >= Values.levelUnlockEvolve)
		{
			currentDeckPanel = deckPanel.transform.Find (TabSelecting.currentTopPanelName).gameObject;
			currentCardPanel = cardPanel.transform.Find (TabSelecting.currentScrollPanelName).gameObject;

			upperText.text = "MY EVOLVING CARDS";
			midText.text = "EVOLVABLE CARDS";

			// The button text is the only record of which view is showing: "EVOLVE" means the deck
			// view is up, and any other label besides "MY DECK" does nothing.
			if(buttonName.text == "EVOLVE")
			{
				currentDeckPanel.SetActive (false);
				currentCardPanel.SetActive (false);

				evolveButtonRect.localPosition = backButton.localPosition;

				for(int x=0; x<thingsToTurnOff.Length; x++)
				{
					if(thingsToTurnOff[x]!= null)
					{
						thingsToTurnOff[x].SetActive (false);
					}
				}
				evolveDeckPanel.SetActive(true);
				evolveCardPanel.SetActive (true);

				deckPanelScrollRect.content = evolveDeckPanel.GetComponent<RectTransform>();
				deckPanelScrollRect.enabled = true;
				deckPanelScrollRect.gameObject.GetComponent<Mask>().enabled = true;
				cardPanelScrollRect.content = evolveCardPanel.GetComponent<RectTransform>();
				cardPanelScrollRect.enabled = true;
				cardPanelScrollRect.gameObject.GetComponent<Mask>().enabled = true;

				upperText.text = "MY EVOLVING CARDS";
				midText.text = "EVOLVABLE CARDS";

				buttonName.text = "MY DECK";

				// Order matters: FindEvolvableCards and FindEvolvingCard both read the allCards
				// field, so it must be filled first.
				allCards = FindAllCards();
				evolvableCards = FindEvolvableCards();
				evolvingCards = FindEvolvingCard();

				if(evolvableCards.Count <= 0)
				{
					noBotCardText.gameObject.SetActive (true);
				}
				else
				{
					PopulateCards(evolvableCards, evolveCardPanel.transform);
				}

				if (evolvingCards.Count <= 0)
				{
					noTopCardText.gameObject.SetActive (true);
				} 
				else
				{
					PopulateCards(evolvingCards, evolveDeckPanel.transform);
				}
			}
			else if(buttonName.text == "MY DECK")
			{
				Application.LoadLevel(Values.scenes[Values.scn_deckBuilder]);
			}

		}
		else
		{
			// Below the unlock level, a confirmation panel is parented to the deck builder's
			// canvas, and its only action destroys the panel.
			GameObject confPanel = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(deckBuilder.canvas.gameObject.transform,false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager>();
			string message = "You need to be level " + Values.levelUnlockEvolve + " to unlock Evolve";
			confManager.Init(message, delegate {confManager.DestroyPanel();},string.Empty,0,string.Empty);
		}
	}

	/// <summary>
	/// Adds myCards values and then myDeck values; a card present in both dictionaries would appear
	/// twice.
	/// </summary>
	private List<CardData> FindAllCards()
	{
		List<CardData> tmpList = new List<CardData> ();	
		foreach(KeyValuePair<string, CardData> pair in player.myCards)
		{
			CardData anotherCard = pair.Value;
			tmpList.Add(anotherCard);
		}
		foreach(KeyValuePair<string, CardData> pair in player.myDeck)
		{
			CardData anotherCard = pair.Value;
			tmpList.Add(anotherCard);
		}
		return tmpList;
	}

	/// <summary>
	/// Pair search over every i&lt;j: a card qualifies if some other card has the same stage below
	/// maxStage and neither card is evolving or on a mission. Non-ability cards pair by cardMetaId,
	/// and ability cards pair with another ability card by abilityType. Example: three stage-1
	/// copies of one meta add cards 0 and 1 at (0,1), then card 2 at (0,2); a lone copy is never
	/// added. The Contains checks keep each card once in the list.
	/// </summary>
	private List<CardData> FindEvolvableCards()
	{
		List<CardData> tmpList = new List<CardData> ();	
		for(int i=0; i<allCards.Count; i++)
		{
			for(int j=i+1; j<allCards.Count; j++)
			{
				if(allCards[i].cardMeta.type != Values.c_abilities)
				{
					if(allCards[i].cardMetaId == allCards[j].cardMetaId && 
					   allCards[i].stage == allCards[j].stage && allCards[i].stage < Values.maxStage && 
					   allCards[j].stage < Values.maxStage && allCards[i].isEvolving == false &&
					   allCards[j].isEvolving == false && allCards[i].IsOnMission() == false &&
					   allCards[j].IsOnMission() == false)
					{
						if(tmpList.Contains(allCards[i]) == false && allCards[i].isEvolving == false)
						{
							tmpList.Add(allCards[i]);
						}
						if(tmpList.Contains(allCards[j]) == false && allCards[j].isEvolving == false)
						{
							tmpList.Add(allCards[j]);
						}
					}
				}
				else if(allCards[j].cardMeta.type == Values.c_abilities && allCards[j].cardMeta.abilityType == allCards[i].cardMeta.abilityType &&
						allCards[i].stage == allCards[j].stage && allCards[i].stage < Values.maxStage && 
						allCards[j].stage < Values.maxStage && allCards[i].isEvolving == false &&
						allCards[j].isEvolving == false && allCards[i].IsOnMission() == false &&
				        allCards[j].IsOnMission() == false)
				{
					if(tmpList.Contains(allCards[i]) == false && allCards[i].isEvolving == false)
					{
						tmpList.Add(allCards[i]);
					}
					if(tmpList.Contains(allCards[j]) == false && allCards[j].isEvolving == false)
					{
						tmpList.Add(allCards[j]);
					}
					
				}
			}
		}
		return tmpList;
	}

	private List<CardData> FindEvolvingCard()
	{
		List<CardData> tmpList = new List<CardData> ();	
		for(int i=0; i < allCards.Count; i++)
		{
			if(allCards[i].isEvolving)
			{
				tmpList.Add(allCards[i]);
			}
		}
		return tmpList;
	}

	private void PopulateCards(List<CardData> cards, Transform parent)
	{
		for(int i=0; i<cards.Count; i++)
		{
			GameObject tmpCard;
			// Idle cards get the generic card prefab plus an EvolvableCardInfo; evolving cards
			// clone evolveInfoPanel, which must already carry EvolvableCardInfo because
			// GetComponent below relies on it.
			if(cards[i].isEvolving == false)
			{
				tmpCard = Instantiate(Resources.Load<GameObject>("Prefabs/DeckBuilder/cardUI")) as GameObject;
				tmpCard.AddComponent<EvolvableCardInfo>();
			}
			else
			{
				tmpCard = Instantiate(evolveInfoPanel) as GameObject;
			}

			CardMeta tmpMeta = ServerData.Instance.cardsMetaList[cards[i].cardMetaId];
			LayoutElement element = tmpCard.AddComponent<LayoutElement>();
			EvolvableCardInfo script = tmpCard.GetComponent<EvolvableCardInfo>();

			// Passing false makes the card take layout-relative placement under the parent instead
			// of keeping its world position.
			tmpCard.transform.SetParent(parent, false);
			script.InitCard(cards[i], tmpMeta);
			DeckBuilder.ConvertToCardPanelSize(element);

			if(cards[i].isEvolving)
			{
				// Each evolving card gets its own countdown coroutine, seeded with the remaining
				// time and writing into that card's hourText.
				StartCoroutine(EvolutionManager.CountDown(EvolutionManager.GetRemainingTime(cards[i], player), script.hourText, cards[i], player));
			}
		}
	}
		
	public void OpenNotification(string message)
	{
		// Makes the physical back button close this notification; CloseNotification restores the
		// default back behaviour.
		Util.AddCloseDialogToBackButton(CloseNotification);
		StopCoroutine(Close());
		StartCoroutine (Open (message));
	}

	public void CloseNotification()
	{
		StopCoroutine("Open");
		StartCoroutine (Close ());
		Util.ResetPhysicalBackButton ();
	}

	public IEnumerator Open(string message)
	{
		notiPanel.gameObject.SetActive (true);
		notiText.text = message;
		notiPanel.localScale = new Vector3 (0.5f, 0.5f, 0.5f);

		// Growth starts at 0.5 and moves 3 units per second toward 1, so it finishes in about a
		// sixth of a second.
		while(notiPanel.localScale.x < 1f)
		{
			notiPanel.localScale = Vector3.MoveTowards (notiPanel.localScale, Vector3.one, 3f * Time.deltaTime);
			yield return null;
		}
	}

	public IEnumerator Close()
	{
		// Shrinks at the same rate back to 0.5, then hides the panel once the loop ends.
		while(notiPanel.localScale.x > 0.5f)
		{
			notiPanel.localScale = Vector3.MoveTowards (notiPanel.localScale, new Vector3 (0.5f, 0.5f, 0.5f), 3f * Time.deltaTime);
			yield return null;
		}

		notiPanel.gameObject.SetActive (false);

	}

}
