// Stand-in for Unity's Time: game time that HostLoop advances by a fixed 1/60 s a frame, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double now;
		public static float timeScale = 1f;
		public static float deltaTime => timeScale / 60f;
		public static float time => (float)now;
		public static int frameCount { get; internal set; }
	}
}
