// Stand-in for Unity's UnityEngine.EventSystems IPointerClickHandler (the engine is not served by any registry): the handler contract the UI calls.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
