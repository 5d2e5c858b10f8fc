// Stand-in for Unity's AudioListener (the engine is not served by any registry): marks where sound is heard; nothing is heard here.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
	}
}
