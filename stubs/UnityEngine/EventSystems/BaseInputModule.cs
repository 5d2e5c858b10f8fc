// Stand-in for Unity's BaseInputModule (the engine is not served by any registry): the input module base, holding its values.
namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour
	{
		public abstract void Process();
	}
}
