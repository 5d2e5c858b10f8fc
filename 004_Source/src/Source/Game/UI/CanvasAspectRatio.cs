/*
 * Once on Awake, also in edit mode, sets the CanvasScaler to match height on screens wider than
 * 16:9 and width otherwise.
 */
using SYBEVAN;

using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
	[ExecuteInEditMode]
	public sealed class CanvasAspectRatio : MonoBehaviour
	{
		private const float TargetAspectRatio = 16.0f / 9.0f;

		[SerializeField]
		private CanvasScaler _canvasScaler;

		void Awake()
		{
			CheckAspectRatio();
		}

		void CheckAspectRatio()
		{
			if (_canvasScaler != null)
			{
				float aspectRatio = (float)Screen.width / Screen.height;
				// Example: 2436x1125 gives about 2.17, above 1.78, so height is matched.
				if (aspectRatio > TargetAspectRatio)
				{
					_canvasScaler.matchWidthOrHeight = 1;
				}
				else
				{
					_canvasScaler.matchWidthOrHeight = 0;
				}
			}
		}
	}
}
