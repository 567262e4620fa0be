// Stand-in for Unity's Social (Game Center / Google Play): no account here, so sign-in fails; reports and UI calls are recorded.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		// What the game reported or asked to show, e.g. "ReportProgress ach_id 100", "ShowLeaderboardUI".
		public static readonly List<string> calls = new List<string>();

		public static ILocalUser localUser { get; } = new LocalUser();

		static void Record(string call) { lock (calls) calls.Add(call); }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Record(FormattableString.Invariant($"ReportProgress {achievementID} {progress}"));
			callback(false);
		}

		public static void ShowLeaderboardUI() => Record("ShowLeaderboardUI");
		public static void ShowAchievementsUI() => Record("ShowAchievementsUI");

		class LocalUser : ILocalUser
		{
			public bool authenticated => false;
			public void Authenticate(Action<bool> callback) => callback(false);
		}
	}
}
