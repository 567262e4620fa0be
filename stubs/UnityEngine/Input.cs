// Stand-in for Unity's Input: no touches, no mouse, no tilt; a key is down only when HostLoop.PressKey presses it.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Filled and cleared by HostLoop.
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static void ResetInputAxes() => keysDown.Clear();
		public static Touch[] touches => new Touch[0];
		public static int touchCount => 0;
		public static Vector3 mousePosition => Vector3.zero;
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
