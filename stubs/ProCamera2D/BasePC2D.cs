// Stand-in for the ProCamera2D camera asset (not served by any registry): the base of the camera's extensions; an extension works on the scene's camera unless given another.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public abstract class BasePC2D : MonoBehaviour
	{
		public ProCamera2D ProCamera2D;

		protected virtual void Awake()
		{
			if (ProCamera2D == null)
			{
				ProCamera2D = GetComponent<ProCamera2D>() ?? ProCamera2D.Instance;
			}
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual void OnReset()
		{
		}
	}
}
