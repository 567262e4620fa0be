/// <summary>
/// Defines two values that name the kinds of post a Facebook button makes.
/// </summary>
public enum facebookButtonCats {avatarPost, battleVictoryPost};
