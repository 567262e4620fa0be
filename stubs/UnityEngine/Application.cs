// Stand-in for Unity's Application: level loading through HostLoop, recorded URLs and quits, a temp data folder.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android }

	public static class Application
	{
		public static string loadedLevelName = "";
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "grimm-" + Environment.ProcessId)).FullName;
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static bool isPlaying => true;

		// The level loads at the end of the frame, as in Unity (HostLoop.RunFrame).
		public static void LoadLevel(string name) => HostLoop.pendingLevel = name;
		public static void LoadLevel(int index) => LoadLevel(HostLoop.LevelNames[index]);
		public static void OpenURL(string url)
		{
			lock (HostLoop.sync)
				HostLoop.OpenedURLs.Add(url);
		}
		public static void Quit() => HostLoop.QuitRequested = true;
	}
}
