// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Text, Image): what they show, held as plain values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;

		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public TextAnchor alignment;
		public int fontSize = 14;
		public HorizontalWrapMode horizontalOverflow;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		Sprite m_OverrideSprite;

		// Shown instead of sprite while set.
		public Sprite overrideSprite
		{
			get => m_OverrideSprite ? m_OverrideSprite : sprite;
			set => m_OverrideSprite = value;
		}
	}
}
