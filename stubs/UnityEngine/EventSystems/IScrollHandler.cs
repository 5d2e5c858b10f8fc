// Stand-in for Unity's UnityEngine.EventSystems IScrollHandler (the engine is not served by any registry): the handler contract the UI calls.
namespace UnityEngine.EventSystems
{
	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}
}
