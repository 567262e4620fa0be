// A hidden object scene: its background, how many items it has and the item numbers it lacks.
public class HOMeta {
	public string BGName;
	public int numItems;
	/// <summary>
	/// Item numbers never picked at random for this scene; null means none.
	/// </summary>
	public int[] missingItems;
}
