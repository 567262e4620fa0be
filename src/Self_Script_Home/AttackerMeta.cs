using Parse;

// A row of the playerNotifications class: a player who attacked this one.
public class AttackerMeta {
	public string objectID = string.Empty, name = string.Empty, avatarCardID = string.Empty, desc = string.Empty,
		stolenCardID = string.Empty, stolenCardMetaID = string.Empty;
	public bool isVictor;
	public ParseObject notificationObject;
}
