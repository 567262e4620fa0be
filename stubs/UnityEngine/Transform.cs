// Stand-in for Unity's Transform and RectTransform: the hierarchy, with positions, angles and sizes as plain values
// (a world position adds the parents' local positions; rotation and scale are not inherited).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] Transform _parent;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition, localEulerAngles, localScale = Vector3.one;

		public Vector3 position
		{
			get => _parent ? _parent.position + localPosition : localPosition;
			set => localPosition = _parent ? value - _parent.position : value;
		}
		public Vector3 eulerAngles { get => localEulerAngles; set => localEulerAngles = value; }
		public Quaternion rotation { get => Quaternion.Euler(localEulerAngles.x, localEulerAngles.y, localEulerAngles.z); set => localEulerAngles = value.eulerAngles; }

		public Transform parent { get => _parent; set => SetParent(value); }
		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			if (ReferenceEquals(parent, _parent))
				return;
			var world = position;
			bool was = gameObject.activeInHierarchy;
			_parent?.children.Remove(this);
			_parent = parent;
			parent?.children.Add(this);
			// Only the position is kept; Unity also keeps the world rotation and scale.
			if (worldPositionStays)
				position = world;
			if (was != gameObject.activeInHierarchy)
				gameObject.Notify(!was);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		// Inactive children too; "a/b" is a path.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
				if ((t = t.children.Find(c => c.name == part)) is null)
					break;
			return t;
		}
		public Transform FindChild(string name) => Find(name);

		/// <summary>
		/// A root gives 0 here; Unity gives its place among the scene's roots.
		/// </summary>
		public int GetSiblingIndex() => _parent ? _parent.children.IndexOf(this) : 0;
		public void SetSiblingIndex(int index)
		{
			// Roots stay put here; Unity reorders them among the scene's roots.
			if (!_parent)
				return;
			_parent.children.Remove(this);
			_parent.children.Insert(Math.Clamp(index, 0, _parent.children.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition, offsetMin, offsetMax, sizeDelta, pivot = new Vector2(0.5f, 0.5f);
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}
