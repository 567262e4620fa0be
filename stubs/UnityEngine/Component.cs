// Stand-in for Unity's Component and Behaviour: a part of a GameObject, with its lookups and the 4.x shortcuts.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
		public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

		public Renderer renderer => GetComponent<Renderer>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Collider collider => GetComponent<Collider>();
		public Collider2D collider2D => GetComponent<Collider2D>();
		public ParticleEmitter particleEmitter => GetComponent<ParticleEmitter>();

		internal override void Kill()
		{
			gameObject.comps.Remove(this);
			base.Kill();
		}
	}

	public class Behaviour : Component
	{
		bool on = true;
		public bool enabled
		{
			get => on;
			set {
				if (on == value)
					return;
				on = value;
				if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy)
					m.Call(value ? "OnEnable" : "OnDisable");
			}
		}
	}
}
