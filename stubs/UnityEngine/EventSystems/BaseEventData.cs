// Stand-in for Unity's BaseEventData (the engine is not served by any registry): holds the event's values.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		protected readonly EventSystem _eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			_eventSystem = eventSystem;
		}
	}
}
