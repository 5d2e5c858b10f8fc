/*
 * On Awake, also in edit mode, anchors a UI RectTransform to a centred, full-height band whose
 * width is the screen height times 16/9, capped at the screen width. Anchors are rewritten only
 * when a UI area is assigned and the band differs from the last one applied.
 */
using SYBEVAN;

using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
	[ExecuteInEditMode]
	public sealed class CanvasSafeArea : SYBEVANBehaviour
	{
		static readonly Rect IPhoneXSafeArea = new Rect(132, 0, 2172, 1125);
		static readonly Rect IPhoneXRSafeArea = new Rect(97, 0, 1598, 828);
		static readonly Rect IPhoneXSMaxSafeArea = new Rect(145, 0, 2398, 1242);

		private const float TargetAspectRatio = 16.0f / 9.0f;

		[SerializeField]
		private RectTransform _uiArea;
		[SerializeField]
		private bool _useIPhoneXSafeArea;
		[SerializeField]
		private bool _useAndroidSafeArea;

		private Rect _currentSafeArea;

		protected override void Awake()
		{
			base.Awake();

			CheckSafeArea();
		}

		void CheckSafeArea()
		{
			Rect safeArea = Screen.safeArea;
			float sWidth = Screen.width;
			float sHeight = Screen.height;

			if (safeArea.width > sWidth)
			{
				safeArea.width = sWidth;
			}

			if (safeArea.height > sHeight)
			{
				safeArea.height = sHeight;
			}

			// Example: 2436x1125 gives width 2000 and offset (2436−2000)/2 = 218, so anchors span
			// x 0.089 to 0.911 and y 0 to 1; at 4:3 the width caps at the screen width and the
			// offset is 0.
			float targetHeight = sHeight * TargetAspectRatio;

			if (targetHeight > sWidth)
			{
				targetHeight = sWidth;
			}

			float newWidth = (sWidth - targetHeight) * 0.5f;
			safeArea = new Rect((int)newWidth, 0, targetHeight, sHeight);

			if (_currentSafeArea != safeArea
				&& _uiArea != null)
			{
				Vector2 anchorMin = safeArea.position;
				Vector2 anchorMax = safeArea.position + safeArea.size;
				anchorMin.x /= sWidth;
				anchorMin.y /= sHeight;
				anchorMax.x /= sWidth;
				anchorMax.y /= sHeight;

				_uiArea.anchorMin = anchorMin;
				_uiArea.anchorMax = anchorMax;

				_currentSafeArea = safeArea;
			}
		}
	}
}
