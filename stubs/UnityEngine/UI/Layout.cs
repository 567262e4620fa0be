// Stand-in for Unity's UI layout and scrolling (ScrollRect, LayoutElement, layout groups, ContentSizeFitter, Mask): settings only; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }

		public RectTransform content;
		public MovementType movementType = MovementType.Elastic;
		public float decelerationRate = 0.135f;
		public Vector2 normalizedPosition;

		public float verticalNormalizedPosition
		{
			get => normalizedPosition.y;
			set => normalizedPosition.y = value;
		}

		// Dragging moves nothing here.
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1;
	}

	public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
	{
		public float spacing;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : UIBehaviour { }
	public class ContentSizeFitter : UIBehaviour { }
	public class Mask : UIBehaviour { }
}
