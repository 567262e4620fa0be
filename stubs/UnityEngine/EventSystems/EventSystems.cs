// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, the input objects, the pointer and drag handler interfaces, PointerEventData.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	// The input objects that the card detail adds by name when a scene has none: nothing to do here.
	public class EventSystem : UIBehaviour { }
	public class StandaloneInputModule : UIBehaviour { }
	public class TouchInputModule : UIBehaviour { }

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

	// What a test hands to a handler: where the pointer is, and what is being dragged.
	public class PointerEventData
	{
		public Vector2 position;
		public GameObject pointerDrag;
	}
}
