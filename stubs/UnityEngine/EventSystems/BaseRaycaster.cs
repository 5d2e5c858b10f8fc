// Stand-in for Unity's BaseRaycaster (the engine is not served by any registry): enabled raycasters register with the event system.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> Active = new List<BaseRaycaster>();

		public abstract Camera eventCamera { get; }

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!Active.Contains(this))
			{
				Active.Add(this);
			}
		}

		protected override void OnDisable()
		{
			Active.Remove(this);
			base.OnDisable();
		}
	}
}
