using UnityEngine;

namespace Source.Game.UI
{
	/// <summary>
	/// Keeps the effects camera on the main camera's position and field of view, at the screen
	/// aspect.
	/// </summary>
	public class SetEffectsCameraAspectRatio : MonoBehaviour
	{
		[SerializeField]
		private Camera _effectsCam;

		private void Start()
		{
			if ((bool)_effectsCam)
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
			// For example, 1920x1080 gives an aspect of 1.778.
			float aspect = (float)Screen.width / (float)Screen.height;
			_effectsCam.aspect = aspect;
			_effectsCam.transform.position = Camera.main.transform.position;
			_effectsCam.fieldOfView = Camera.main.fieldOfView;
		}
	}
}
