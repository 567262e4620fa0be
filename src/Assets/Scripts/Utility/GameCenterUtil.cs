using UnityEngine;

// The game's achievements and leaderboards (Google Play Games on Android, Game Center on iOS), through Unity's Social API.
public static class GameCenterUtil {

	public static void Initialize()
	{
		Debug.Log("GameCenterUtil.Initialize, signed in: " + Social.localUser.authenticated);
	}

	public static void GPGSignIn()
	{
		Social.localUser.Authenticate(success => Debug.Log("GPG sign in: " + success));
	}

	public static void ReportAchievement(string achievementId, double percent)
	{
		Social.ReportProgress(achievementId, percent, success => Debug.Log("Achievement " + achievementId + " " + percent + "%: " + success));
	}

	public static void LoadAchievement()
	{
		Social.ShowAchievementsUI();
	}

	public static void ShowLeaderboard()
	{
		Social.ShowLeaderboardUI();
	}
}
