// Stand-in for Unity's Rect, Bounds, Ray and RaycastHit: plain values.
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Collider collider;

		/// <summary>
		/// Always the collider's transform, unlike Unity, which prefers an attached rigidbody's.
		/// </summary>
		public Transform transform => collider ? collider.transform : null;
	}
}
