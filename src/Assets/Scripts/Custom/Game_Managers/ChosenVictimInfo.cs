using Parse;

// The PVP opponent chosen to steal a card from, and the card chosen.
public class ChosenVictimInfo {
	public string victimID;
	public ParseObject victimPO;
	public string name;
	public int level;
	public string avatarCardID;
	public string avatarMetaID;
	public bool isNPC;
	public string chosenCardDataID;
	public string chosenCardMetaID;
	public CardData chosenCard;
	public ParseObject chosenCardPO;
}
