// Stand-in for Unity's Debug (the log goes to the console) and UnityException.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
		public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + (message ?? "Null"));
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message ?? "Null"));
	}

	public class UnityException : Exception { }
}
