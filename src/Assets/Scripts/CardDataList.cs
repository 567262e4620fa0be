/*
 * Holds a player's cards keyed by cardDataObjectId, one per id, for adding, lookup, local or
 * server deletion, and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//list of card instances in a player's collection
public class CardDataList : IEnumerable{

    public Dictionary<string, CardData> Cards = new Dictionary<string, CardData>();

	public bool isLoading;
	public bool isValid;

    public CardDataList() {
    }
    
    //add a card instance to the local collection
    //does not update cards in the player's hand
    public void addCard(CardData c) {
        // A repeated id is ignored; the first instance stays.
        if (!Cards.ContainsKey(c.cardDataObjectId)) {
            Cards.Add(c.cardDataObjectId, c);
        }
    }

    public void deleteCard(CardData c, bool deleteFromServer=true) {
        
        // Lookup is by id, so a different object with the same id is still removed; a missing id
        // logs and returns early.
        CardData cardToDelete = getCardbyID(c.cardDataObjectId);
		if (cardToDelete == null) {
			Debug.LogError("CARDINSTANCECOLLECTION: attempting to delete a card that isn't there");
			return;
		} else {
			if (deleteFromServer)
				cardToDelete.deleteFromServer();
		}
		Cards.Remove(cardToDelete.cardDataObjectId);
		// newCards is searched for the passed c, not the stored cardToDelete.
		if (ServerData.Instance.my_player.newCards.Contains(c))
			ServerData.Instance.my_player.newCards.Remove(c);
    }
    
    public CardData getCardbyID(string c) {
        if (Cards.ContainsKey(c))
            return Cards[c];
        else
            return null;
    }

    public CardData getCard(int i) {
        // Copies all values into a new list each call; an index outside 0..Count-1 throws.
        return new List<CardData>(Cards.Values)[i];
    }
    
    
    public IEnumerator GetEnumerator() {
        // Yields KeyValuePair<string, CardData> entries, not bare CardData.
        return Cards.GetEnumerator();
    }

    public void Clear() {
        Cards.Clear();
    }

    public int Count { get { return Cards.Count; } }

    public void RemoveCardFromDeck(CardData c) {
        if (Cards.ContainsKey(c.cardDataObjectId)) {
            Cards.Remove(c.cardDataObjectId);
        } else {
            Debug.Log("Card is not in deck");
        }
    }
    
}
