// Stand-in for Unity's physics (Physics, colliders, Rigidbody2D, Collision2D): rays hit the enabled boxes of the active objects
// (a box of the collider's size times the object's scale and its parents', around its position; not turned), nearest first; the
// smallest 2D one: forces give a body velocity, bodies move each fixed step (a HostLoop frame; no gravity or drag), and two 2D
// boxes that come to meet (one of them on a body) get OnCollisionEnter2D.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			var hits = RaycastAll(ray, maxDistance);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) =>
			Along(ray, maxDistance).Select(h => h.box).OfType<Collider>().Select(c => new RaycastHit { collider = c }).ToArray();

		// The enabled boxes, 3D and 2D, of the active objects that the ray meets within that distance, nearest first.
		internal static IEnumerable<(Component box, float distance)> Along(Ray ray, float maxDistance)
		{
			var hits = new List<(Component box, float distance)>();
			foreach (var c in HostLoop.Components(false)) {
				Vector3 size;
				if (c is BoxCollider box && box.enabled)
					size = Vector3.one;
				else if (c is BoxCollider2D box2D && box2D.enabled)
					size = new Vector3(box2D.size.x, box2D.size.y, 0);
				else
					continue;
				for (var t = c.transform; t != null; t = t.parent)
					size = new Vector3(size.x * t.localScale.x, size.y * t.localScale.y, size.z * t.localScale.z);
				if (Meet(ray, c.transform.position, size) is float d && d <= maxDistance)
					hits.Add((c, d));
			}
			return hits.OrderBy(h => h.distance);
		}

		// How far along the ray it enters the box of that size around the centre; null if it misses it or starts inside it, as Unity's rays.
		static float? Meet(Ray ray, Vector3 centre, Vector3 size)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			foreach (var (o, d, c, s) in new[] { (ray.origin.x, ray.direction.x, centre.x, size.x), (ray.origin.y, ray.direction.y, centre.y, size.y),
				(ray.origin.z, ray.direction.z, centre.z, size.z) }) {
				float h = System.Math.Abs(s) / 2;
				if (d == 0) {
					if (System.Math.Abs(o - c) > h)
						return null;
					continue;
				}
				float a = (c - h - o) / d, b = (c + h - o) / d;
				near = System.Math.Max(near, System.Math.Min(a, b));
				far = System.Math.Min(far, System.Math.Max(a, b));
			}
			return near <= far && near >= 0 ? near : null;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public class Collider2D : Behaviour { }

	// A box of size (times the object's scale) around the object's position.
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);

		internal bool Meets(BoxCollider2D other)
		{
			Vector3 a = transform.position, b = other.transform.position;
			return System.Math.Abs(a.x - b.x) * 2 <= size.x * transform.localScale.x + other.size.x * other.transform.localScale.x
				&& System.Math.Abs(a.y - b.y) * 2 <= size.y * transform.localScale.y + other.size.y * other.transform.localScale.y;
		}
	}

	public class Collision2D
	{
		public Collider2D collider;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float mass = 1;
		static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

		// A force applied over one fixed step.
		public void AddForce(Vector2 force)
		{
			velocity.x += force.x / mass * Time.deltaTime;
			velocity.y += force.y / mass * Time.deltaTime;
		}

		// The fixed step, after FixedUpdate: the bodies move, then each pair of boxes that has come to meet gets OnCollisionEnter2D.
		internal static void Step()
		{
			var live = HostLoop.Components(false).ToArray();
			foreach (var body in live.OfType<Rigidbody2D>())
				body.transform.position += new Vector3(body.velocity.x, body.velocity.y, 0) * Time.deltaTime;
			var boxes = live.OfType<BoxCollider2D>().Where(b => b.enabled).ToArray();
			var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
			for (int i = 0; i < boxes.Length; i++)
				for (int j = i + 1; j < boxes.Length; j++)
					if (boxes[i].gameObject != boxes[j].gameObject && (boxes[i].GetComponent<Rigidbody2D>() || boxes[j].GetComponent<Rigidbody2D>()) && boxes[i].Meets(boxes[j]))
						now.Add((boxes[i], boxes[j]));
			var met = now.Where(pair => !touching.Contains(pair)).ToArray();
			touching = now;
			foreach (var (a, b) in met) {
				Enter(a, b);
				Enter(b, a);
			}
		}

		static void Enter(Collider2D self, Collider2D other)
		{
			foreach (var m in self.gameObject.comps.OfType<MonoBehaviour>().ToArray())
				if (m && m.enabled)
					m.Call("OnCollisionEnter2D", new Collision2D { collider = other });
		}
	}
}
