// Stand-in for Unity's Sprite, AudioClip and Material: plain assets (a blank Sprite shows a blank texture).
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; } = new Texture2D();
		public Rect rect { get; private set; }
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		float pixelsPerUnit = 100;

		public Sprite() => rect = new Rect(0, 0, texture.width, texture.height);

		// a made sprite has an empty name, as Unity's does (the deck builder tells a loaded card image by it)
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
			new Sprite { name = "", texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };

		public Rect textureRect => rect;

		// In world units, around the pivot.
		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
				return new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0), size);
			}
		}
	}

	// A blank clip: a second of silence.
	public class AudioClip : Object
	{
		public float length { get; } = 1;
	}

	public class Material : Object
	{
		public Color color = Color.white;
	}
}
