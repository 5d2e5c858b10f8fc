// Stand-in for Unity's StandaloneInputModule (the engine is not served by any registry): the desktop input module; pointer input is not read here.
namespace UnityEngine.EventSystems
{
	public class StandaloneInputModule : BaseInputModule
	{
		public override void Process()
		{
		}
	}
}
