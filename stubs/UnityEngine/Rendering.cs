// Stand-in for Unity's drawing components (Renderer, SpriteRenderer, TrailRenderer, TextMesh, Camera, Canvas,
// CanvasGroup, Light, ParticleSystem, ParticleEmitter, Animator): what they hold; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		Material m_Material;

		// Unity gives each renderer its own material on first use.
		public Material material
		{
			get => m_Material ? m_Material : (m_Material = new Material());
			set => m_Material = value;
		}

		// The local bounds (a unit cube, as the primitives are) scaled by the transforms, around the position.
		public Bounds bounds
		{
			get
			{
				Bounds b = localBounds;
				for (Transform t = transform; t != null; t = t.parent)
				{
					Vector3 s = t.localScale;
					b = new Bounds(new Vector3(b.center.x * s.x, b.center.y * s.y, b.center.z * s.z), new Vector3(b.size.x * s.x, b.size.y * s.y, b.size.z * s.z));
				}
				return new Bounds(transform.position + b.center, b.size);
			}
		}

		internal virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.one);
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override Bounds localBounds => sprite ? sprite.bounds : new Bounds();
	}

	public class TrailRenderer : Renderer { }

	public class MeshRenderer : Renderer { }

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public float offsetZ;
		public bool richText = true;
	}

	// Seen as an orthographic camera of Unity's default size (5) over the screen, looking along +z.
	public class Camera : Behaviour
	{
		const float size = 5;
		static Camera m_Main;

		public static Camera main
		{
			get
			{
				if (!m_Main)
				{
					m_Main = new GameObject("Main Camera").AddComponent<Camera>();
					m_Main.transform.position = new Vector3(0, 0, -10);
				}
				return m_Main;
			}
		}

		public float aspect => (float)Screen.width / Screen.height;

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (v.x - 0.5f) * 2 * size * aspect, p.y + (v.y - 0.5f) * 2 * size, p.z + v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 p = transform.position;
			return new Vector3((w.x - p.x) / (2 * size * aspect) + 0.5f, (w.y - p.y) / (2 * size) + 0.5f, w.z - p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 v = WorldToViewportPoint(w);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));

		public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), new Vector3(0, 0, 1));
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool blocksRaycasts = true;
	}

	public class Light : Behaviour { }

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float startLifetime = 5;
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}

	public class Animator : Behaviour { }
}
