/*
 * Keeps an effects camera at the main camera's position and field of view, with the screen's
 * aspect ratio. Update compares the main camera's position with this object's, not with the
 * effects camera's.
 */
using UnityEngine;

namespace Source.Game.UI
{
	public class SetEffectsCameraAspectRatio : MonoBehaviour
	{
		[SerializeField]
		private Camera _effectsCam;

		private void Start()
		{
			if (_effectsCam)
			{
				SetCameraSettings();
			}
		}

		private void Update()
		{
			if (Camera.main.transform.position != base.transform.position)
			{
				SetCameraSettings();
			}
		}

		private void SetCameraSettings()
		{
			_effectsCam.aspect = (float)Screen.width / Screen.height;
			_effectsCam.transform.position = Camera.main.transform.position;
			_effectsCam.fieldOfView = Camera.main.fieldOfView;
		}
	}
}
