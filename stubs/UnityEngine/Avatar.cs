// Stand-in for Unity's Avatar (the engine is not served by any registry): an animation rig asset, holding nothing here.
namespace UnityEngine
{
	public class Avatar : Object
	{
	}
}
