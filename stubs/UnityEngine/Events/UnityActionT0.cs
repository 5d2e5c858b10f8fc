// Stand-in for Unity's UnityAction<T0> (the engine is not served by any registry): a listener with one argument.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}
