using Parse;

// A row of the facebookInvites class: a friend this player invited to the game.
public class FacebookInviteMeta {
	public ParseObject recordPO;
	public string inviteeFacebookID;
	public ParseObject inviteePO;
	public string inviteeID;
	public string inviteeName;
	public bool goldClaimed;
}
