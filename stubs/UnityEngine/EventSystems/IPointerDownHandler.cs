// Stand-in for Unity's UnityEngine.EventSystems IPointerDownHandler (the engine is not served by any registry): the handler contract the UI calls.
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
