/*
 * Drives a dialog for a new card, stolen or rewarded, that would replace an owned one. init draws
 * the new card, then picks an owned card to show as the one to go: the lowest rarity for artifacts
 * and abilities, the lowest defense for character types. When no card of that type is owned, it
 * falls back across types. SellCard pays silver by that card's rarity, deletes it and hands over
 * the new card.
 */
using UnityEngine;
using System.Collections.Generic;

public class cardMaxWarning : MonoBehaviour {

	public SpriteRenderer oldCardsprite, oldCardSymbol;
	public TextMesh oldCardAttack, oldCardHealth;
	private CardData oldCardData;
	public SpriteRenderer newCardSprite, newCardSymbol;
	public TextMesh newCardAttack, newCardDefense;
	private CardMeta newCardMeta;
	public RewardsPF rewardsPF;
	private CardData stolenCard;
	private bool isStealing = false;
	//initialize for stealing card

	public void init(CardData _stolenCard) 
	{
		// Only this overload sets isStealing, which makes SellCard swap in the stolen card instead
		// of creating a reward card.
		isStealing = true;
		gameObject.SetActive(true);
		stolenCard = _stolenCard;
		newCardMeta = stolenCard.cardMeta;
		SetupNewCard();
	}

	//initialize for reward card
	public void init(CardMeta _rewardCard)
	{
		gameObject.SetActive(true);
		newCardMeta =  _rewardCard;
		SetupNewCard();
	}

	private void SetupNewCard()
	{
		Sprite symbolSprite = new Sprite();
		
		int symbolType = newCardMeta.symbolType;
		
		// A symbolType of 0 or less means no symbol, and symbolType n loads Values.symbolNames[n -
		// 1]. Ability cards never show a symbol.
		if (symbolType - 1 < 0 || newCardMeta.type == Values.c_abilities)
		{
			newCardSymbol.color = Color.clear;
		}
		else
		{
			symbolSprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames[symbolType - 1]);
			newCardSymbol.sprite = symbolSprite;
		}
		if (newCardMeta.type != Values.c_abilities)
		{
			// A stat under 1 hides its whole badge, the TextMesh's parent, instead of showing 0.
			if(newCardMeta.attack < 1)
			{
				newCardAttack.gameObject.transform.parent.gameObject.SetActive(false);
			}else{
				newCardAttack.text = newCardMeta.attack.ToString();
			}
			if(newCardMeta.defense < 1)
			{
				newCardDefense.gameObject.transform.parent.gameObject.SetActive(false);
			}else{
				newCardDefense.text = newCardMeta.defense.ToString();
			}
		}
		else
		{
			// Ability cards reuse the attack badge as a label: its background is hidden and it
			// shows abilityNames[abilityType - 1].
			newCardAttack.gameObject.transform.parent.GetComponent<SpriteRenderer>().enabled = false;
			newCardAttack.color = Values.color_Victory;
			newCardAttack.text = Values.abilityNames[newCardMeta.abilityType - 1].ToString();
			newCardDefense.gameObject.transform.parent.gameObject.SetActive(false);
			newCardDefense.text = newCardMeta.defense.ToString();
		}
		
		newCardMeta.loadImageToSprite(newCardSprite, null);

		GetOldCard();
	}

	private void GetOldCard()
	{
		// Cleared because each Setup method seeds its pick from null and fills it only when it
		// finds a match.
		oldCardData = null;
		switch(newCardMeta.type)
		{
		case Values.c_character:
			SetupCharacters(newCardMeta.type);
			break;
		case Values.c_abilities:
			SetupAbilities();
			break;
		case Values.c_artifacts:
			SetupArtifacts();
			break;
		case Values.c_charCreature:
			SetupCharacters(newCardMeta.type);
			break;
		case Values.c_charMinions:
			SetupCharacters(newCardMeta.type);
			break;
		}
	}

	void SetupArtifacts()
	{
		// Keeps the lowest rarity, and with >= a tie goes to the last card enumerated: rarities
		// 20, 0, 0 pick the second 0.
		foreach (KeyValuePair<string, CardData> card in ServerData.Instance.my_player.myCards.Cards)
		{
			CardData curCard = card.Value;
			if(curCard.cardMeta.type == Values.c_artifacts)
			{
				if(oldCardData == null){
					oldCardData = curCard;
				}
				if(oldCardData.rarity >= curCard.rarity)
				{
					oldCardData = curCard;
				}
			}
		}

		// Falls back to minions unless the new card is a minion, whose chain has already searched
		// them and would cycle.
		if(oldCardData == null){
			if(newCardMeta.type != Values.c_charMinions) SetupCharacters(Values.c_charMinions);
		}
		else
		{
			Sprite symbolSprite = new Sprite();
			
			int symbolType = ServerData.Instance.cardsMetaList[oldCardData.cardMetaId].symbolType;
			
			if (symbolType - 1 < 0)
			{
				oldCardSymbol.color = Color.clear;
			}
			else
			{
				symbolSprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[symbolType - 1]);
				oldCardSymbol.sprite = symbolSprite;
			}
			
			if(oldCardData.attack < 1)
			{
				oldCardAttack.gameObject.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				oldCardAttack.text = oldCardData.attack.ToString();
			}
			
			if(oldCardData.defense < 1)
			{
				oldCardHealth.gameObject.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				oldCardHealth.text = oldCardData.defense.ToString();
			}
			
			oldCardData.cardMeta.loadImageToSprite(oldCardsprite, null);
		}
	}

	void SetupAbilities()
	{
		foreach (KeyValuePair<string, CardData> card in ServerData.Instance.my_player.myCards.Cards)
		{
			CardData curCard = card.Value;
			if(curCard.cardMeta.type == Values.c_abilities)
			{
				if(oldCardData == null){
					oldCardData = curCard;
				}
				if(oldCardData.rarity >= curCard.rarity)
				{
					oldCardData = curCard;
				}
			}
		}
		// The fallback chain stops before it returns to its start. For a new ability with none
		// owned, it tries Abilities, then Artifacts, then Characters(c_charMinions), which stops
		// because minions are neither the new type nor artifacts.
		if(oldCardData == null){
			if(newCardMeta.type != Values.c_artifacts) SetupArtifacts();
		}
		else
		{
			// The attack badge becomes the ability-name label, as in SetupNewCard, with no symbol
			// or health.
			oldCardSymbol.color = Color.clear;
			
			oldCardAttack.gameObject.transform.parent.GetComponent<SpriteRenderer>().enabled = false;
			oldCardAttack.color = Values.color_Victory;
			oldCardAttack.text = Values.abilityNames[oldCardData.cardMeta.abilityType - 1].ToString();
			
			oldCardHealth.gameObject.transform.parent.gameObject.SetActive(false);
			oldCardHealth.text = string.Empty;
			
			oldCardData.cardMeta.loadImageToSprite(oldCardsprite, null);
		}
	}

	/// <summary>
	/// val is the type searched, and it differs from newCardMeta.type only in the c_charMinions
	/// fallback from SetupArtifacts.
	/// </summary>
	void SetupCharacters(int val)
	{
		foreach (KeyValuePair<string, CardData> card in ServerData.Instance.my_player.myCards.Cards)
		{
			CardData curCard = card.Value;
			if(curCard.cardMeta.type == val)
			{
				if(oldCardData == null){
					oldCardData = curCard;
				}
				if(oldCardData.defense >= curCard.defense)
				{
					oldCardData = curCard;
				}
			}
		}
		if(oldCardData == null)
		{
			// Abilities come next only on the new card's own first search, or when an artifact
			// chain reached minions.
			if(val == newCardMeta.type || newCardMeta.type == Values.c_artifacts) SetupAbilities();
		}
		else
		{
			Sprite symbolSprite = new Sprite();
			
			int symbolType = ServerData.Instance.cardsMetaList[oldCardData.cardMetaId].symbolType;
			
			if (symbolType - 1 < 0)
			{
				oldCardSymbol.color = Color.clear;
			}
			else
			{
				symbolSprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[symbolType - 1]);
				oldCardSymbol.sprite = symbolSprite;
			}
			
			if(oldCardData.attack < 1)
			{
				oldCardAttack.gameObject.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				oldCardAttack.text = oldCardData.attack.ToString();
			}
			
			if(oldCardData.defense < 1)
			{
				oldCardHealth.gameObject.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				oldCardHealth.text = oldCardData.defense.ToString();
			}
			
			oldCardData.cardMeta.loadImageToSprite(oldCardsprite, null);
		}
	}

	public void SellCard()
	{
		Debug.Log("sell card");
		int amt = 0;
		// Silver depends on the replaced card's rarity: 0 pays 100, 10 pays 150, 20 pays 200 and
		// 30 pays 250. Any other value, such as 15, pays 300.
		switch(oldCardData.rarity)
		{
		case 0:			
			ServerData.Instance.my_player.AddSilver(100);
			amt = 100;
			break;
		case 10:
			ServerData.Instance.my_player.AddSilver(150);
			amt = 150;
			break;
		case 20:
			ServerData.Instance.my_player.AddSilver(200);
			amt = 200;
			break;
		case 30:
			ServerData.Instance.my_player.AddSilver(250);
			amt = 250;
			break;
		default:
			ServerData.Instance.my_player.AddSilver(300);
			amt = 300;
			break;
		}
		Dictionary<string, object> evtProperties = new Dictionary<string, object>();
		evtProperties.Add("location", "Sell Card");
		evtProperties.Add("amount", amt);
		Util.LogEvents(Values.al_silverEarned, evtProperties);
		if(GameObject.Find("TopBar_Canvas")){
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeSilver();
		}
		// The old card is deleted before the new or stolen card is handed over.
		ServerData.Instance.my_player.myCards.deleteCard(oldCardData, true);
		if(isStealing)
		{
			ServerData.Instance.SwapCardData(stolenCard);
		}else{
			rewardsPF.CreateRewardCard(newCardMeta.objectID);
			rewardsPF.SetState(4);
		}
		CloseWindow();
	}

	public void Discard()
	{
		Debug.Log("discard card");
		// Discard leaves owned cards untouched and moves the rewards flow to state 8, while
		// SellCard uses state 4.
		rewardsPF.SetState(8);
		CloseWindow();
	}

	void CloseWindow()
	{
		gameObject.SetActive(false);
	}
}
