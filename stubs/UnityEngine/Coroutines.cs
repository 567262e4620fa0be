// Stand-in for Unity's coroutine types: the yield instructions, and Coroutine, which HostLoop resumes each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// Yielded, it is run as a nested coroutine that ends once keepWaiting is false.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal string method, invoke; // the name given to StartCoroutine(string), or to Invoke
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object wait;
		double until;
		int frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator root)
		{
			this.owner = owner;
			this.root = root;
			stack.Push(root);
		}

		// Null waits a frame, WaitForSeconds game time, a Coroutine its end, WaitForEndOfFrame the end of this frame;
		// a yielded IEnumerator runs nested, starting at once.
		internal bool Ready(bool endOfFrame) => !done && (wait is WaitForEndOfFrame ? endOfFrame
			: !endOfFrame && frame < Time.frameCount && (wait is WaitForSeconds ? Time.now >= until : wait is not Coroutine c || c.done));

		// Runs until the next wait or the end; an exception ends the coroutine and is printed.
		internal void Step()
		{
			while (!done) {
				var top = stack.Peek();
				try {
					if (!top.MoveNext()) {
						stack.Pop();
						done = stack.Count == 0;
						continue;
					}
				}
				catch (Exception e) {
					Debug.LogError(e.ToString());
					done = true;
					return;
				}
				if (top.Current is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				wait = top.Current;
				frame = Time.frameCount;
				if (wait is WaitForSeconds w)
					until = Time.now + w.seconds;
				return;
			}
		}
	}
}
