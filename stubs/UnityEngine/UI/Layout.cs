// Stand-in for Unity's UI layout and scrolling (ScrollRect, LayoutElement, layout groups, ContentSizeFitter, Mask): settings only; nothing is
// laid out, but for the stretch of an elastic scroll view that a finger pulls past its top.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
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

		public Scrollbar verticalScrollbar { get; set; }
		Vector2 dragStart;
		bool dragging;
		float sizeBefore;

		// The content fits the view, so a drag moves nothing; one that pulls down past the top stretches an elastic view: its
		// vertical scrollbar at the top, its size shrinking with the pull (to nothing at a pull of the screen's height), back when
		// the finger lifts. A disabled scroll view takes no drag.
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!enabled || !gameObject.activeInHierarchy)
				return;
			if (!dragging && verticalScrollbar)
				sizeBefore = verticalScrollbar.size;
			dragStart = eventData.position;
			dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!dragging || movementType != MovementType.Elastic || !verticalScrollbar)
				return;
			verticalScrollbar.value = 1;
			verticalScrollbar.size = sizeBefore * System.Math.Clamp(1 - (dragStart.y - eventData.position.y) / Screen.height, 0, 1);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (dragging && verticalScrollbar)
				verticalScrollbar.size = sizeBefore;
			dragging = false;
		}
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
