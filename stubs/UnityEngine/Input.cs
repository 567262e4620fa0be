// Stand-in for Unity's Input: no tilt; a key is down only when HostLoop.PressKey presses it, and a finger touches only when
// HostLoop.Tap taps a screen point: a touch that begins at one frame and ends at the next, the mouse at that point.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Filled and cleared by HostLoop.
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static Touch[] touching = new Touch[0];
		internal static Vector3 mouse;

		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static void ResetInputAxes() => keysDown.Clear();
		public static Touch[] touches => touching;
		public static int touchCount => touching.Length;
		public static Vector3 mousePosition => mouse;
		public static Vector3 acceleration => Vector3.zero;
	}

	public struct Touch
	{
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27, Space = 32 }
}
