// Stand-in for Unity's UnityEngine.EventSystems IDeselectHandler (the engine is not served by any registry): the handler contract the UI calls.
namespace UnityEngine.EventSystems
{
	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}
}
