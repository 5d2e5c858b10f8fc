// Stand-in for Unity's UnityEngine.EventSystems IEndDragHandler (the engine is not served by any registry): the handler contract the UI calls.
namespace UnityEngine.EventSystems
{
	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
