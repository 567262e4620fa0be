// Stand-in for Unity's MonoBehaviour: life-cycle messages found by name, coroutines, Invoke and SendMessage's target.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;
		static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

		public Coroutine StartCoroutine(IEnumerator routine) => Run(routine, null, null);
		public Coroutine StartCoroutine(string methodName) => Run(Call(methodName) as IEnumerator, methodName, null);
		public void StopCoroutine(Coroutine routine) => Stop(c => c == routine);
		public void StopCoroutine(IEnumerator routine) => Stop(c => c.root == routine);
		public void StopCoroutine(string methodName) => Stop(c => c.method == methodName);
		public void StopAllCoroutines() => Stop(c => c.invoke == null);

		public void Invoke(string methodName, float time) => Run(Timer(methodName, time, -1f), null, methodName);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Run(Timer(methodName, time, repeatRate), null, methodName);
		public void CancelInvoke() => Stop(c => c.invoke != null);

		IEnumerator Timer(string methodName, float time, float repeatRate)
		{
			yield return new WaitForSeconds(time);
			while (true) {
				Call(methodName);
				if (repeatRate < 0f)
					yield break;
				yield return new WaitForSeconds(repeatRate);
			}
		}

		// Runs the first step now, as Unity does, then HostLoop resumes it; Invoke timers run on inactive objects too.
		Coroutine Run(IEnumerator routine, string method, string invoke)
		{
			if (routine == null)
				return null;
			if (invoke == null && !gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine) { method = method, invoke = invoke };
			c.Step();
			if (!c.done)
				HostLoop.Add(c);
			return c;
		}

		void Stop(Func<Coroutine, bool> which)
		{
			foreach (var c in HostLoop.Routines())
				if (ReferenceEquals(c.owner, this) && which(c))
					c.done = true;
		}

		// Awake once, on the first activation in the scene; OnEnable/OnDisable with activeInHierarchy; coroutines stop on deactivation.
		internal void Activate(bool on)
		{
			if (!on) {
				if (enabled)
					Call("OnDisable");
				StopAllCoroutines();
				return;
			}
			if (!awoken) {
				awoken = true;
				Call("Awake");
			}
			if (enabled && gameObject.activeInHierarchy)
				Call("OnEnable");
		}

		internal override void Kill()
		{
			if (gameObject.activeInHierarchy)
				Activate(false);
			if (awoken)
				Call("OnDestroy");
			Stop(c => true);
			base.Kill();
		}

		// Calls this component's method of that name (any visibility) taking these arguments, or else none;
		// an exception is printed as Unity prints it, and the caller goes on.
		internal object Call(string method, params object[] args)
		{
			var m = Method(method, args.Length);
			if (m == null && args.Length > 0)
				m = Method(method, (args = Array.Empty<object>()).Length);
			if (m == null)
				return null;
			try {
				return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e) {
				Debug.LogError(e.ToString());
				return null;
			}
		}

		MethodInfo Method(string name, int count) => methods.GetOrAdd((GetType(), name, count), key => {
			for (var t = key.Item1; t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == key.Item2 && m.GetParameters().Length == key.Item3)
						return m;
			return null;
		});
	}
}
