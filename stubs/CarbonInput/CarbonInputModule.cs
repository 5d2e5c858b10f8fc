// Stand-in for the CarbonInput gamepad library (not served by any registry): the UI input module for gamepads; holds its axis inversion, UI navigation is not driven here.
using UnityEngine.EventSystems;

namespace CarbonInput
{
	public class CarbonInputModule : BaseInputModule
	{
		public bool InvertHorizontal;
		public bool InvertVertical;

		public override void Process()
		{
		}
	}
}
