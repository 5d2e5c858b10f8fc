// Stand-in for Unity's UnityEngine.EventSystems IEventSystemHandler (the engine is not served by any registry): the handler contract the UI calls.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{

	}
}
