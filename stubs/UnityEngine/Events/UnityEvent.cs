// Stand-in for Unity's UnityEngine.Events: UnityAction and UnityEvent, whose Invoke calls the listeners in the order they were added:
// first the persistent ones that a prefab file names (a method of a component, with its argument if any), then those added in code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();
		// What the prefab file holds: a target component, its method's name and the argument; copied with the prefab.
		internal readonly List<(Object target, string method, string arg)> persistent = new List<(Object, string, string)>();

		public void RemoveAllListeners() => listeners.Clear();

		// A persistent call: the method of that name with no parameter, or with one that the argument (or the event's value) fills.
		protected void InvokePersistent(object value)
		{
			foreach (var (target, method, arg) in persistent.ToArray()) {
				if (!target)
					continue;
				var m = target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
					.Where(x => x.Name == method && x.GetParameters().Length <= (arg != null || value != null ? 1 : 0)).OrderByDescending(x => x.GetParameters().Length).First();
				var type = m.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
				m.Invoke(target, type == null ? null : new[] { arg == null ? value : Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture) });
			}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => listeners.Add(call);

		// Over a copy, so that a listener may add or remove listeners.
		public void Invoke()
		{
			InvokePersistent(null);
			foreach (UnityAction call in listeners.ToArray()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);

		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0);
			foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
		}
	}
}
