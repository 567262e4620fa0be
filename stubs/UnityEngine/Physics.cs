// Stand-in for Unity's physics (Physics, colliders, Rigidbody2D, Collision2D): there is no physics world, so rays hit nothing.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => new RaycastHit[0];
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D { }

	public class Collision2D
	{
		public Collider2D collider;
	}

	public class Rigidbody2D : Component
	{
		// No physics world: the force moves nothing.
		public void AddForce(Vector2 force) { }
	}
}
