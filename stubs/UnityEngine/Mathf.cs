// Stand-in for Unity's Mathf and Random: the math helpers the game calls.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static int Abs(int value) => Math.Abs(value);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float MoveTowards(float current, float target, float maxDelta) =>
			Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
	}

	public static class Random
	{
		// int: min inclusive, max exclusive (min when the range is empty); float: from min to max.
		public static int Range(int min, int max) => max > min ? System.Random.Shared.Next(min, max) : min;
		public static float Range(float min, float max) => min + (float)System.Random.Shared.NextDouble() * (max - min);
	}
}
