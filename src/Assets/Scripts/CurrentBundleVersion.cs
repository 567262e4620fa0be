// The bundle version of the player settings (an editor script writes this file from them).
public static class CurrentBundleVersion {
	public static readonly string version = "1.0.0";
}
