// Stand-in for Unity's UnityAction (the engine is not served by any registry): a listener without arguments.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
