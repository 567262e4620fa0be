using System;
using Parse;

// A row of the playerNotification class: an item of the home screen's news feed. Two metas are the
// same notification when they tell the same thing (type, message, enemy, card); when they were made
// and the row they came from do not count, so the feed keeps one of each (List.Contains).
public class NotificationMeta {
	public ParseObject notiPO;
	public int type;
	public string playerID = string.Empty, message = string.Empty,
		attackerID = string.Empty, attackerName = string.Empty,
		attackerAvatarID = string.Empty, attackerAltAvatarID = string.Empty,
		cardDataID = string.Empty, cardMetaID = string.Empty;
	public int attackerLevel;
	public bool playerWon;
	public DateTime createdAt;

	public override bool Equals(object obj)
	{
		NotificationMeta n = obj as NotificationMeta;
		return n != null && n.type == type && n.message == message && n.attackerID == attackerID
			&& n.attackerName == attackerName && n.cardDataID == cardDataID && n.cardMetaID == cardMetaID;
	}

	public override int GetHashCode()
	{
		return type ^ (message ?? string.Empty).GetHashCode();
	}
}
