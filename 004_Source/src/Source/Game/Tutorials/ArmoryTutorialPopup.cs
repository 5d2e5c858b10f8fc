/*
 * Popup that enables its canvas on Awake and destroys its whole GameObject when the quit button is
 * clicked, removing that click listener in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Source.Game.Tutorials
{
	public sealed class ArmoryTutorialPopup : SYBEVAN.SYBEVANBehaviour
	{
		[SerializeField]
		Button _quitButton;
		[SerializeField]
		Canvas _canvas;

		protected override void Awake()
		{
			base.Awake();

			_canvas.enabled = true;
			_quitButton.onClick.AddListener(OnQuitButtonPressed);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			_quitButton.onClick.RemoveListener(OnQuitButtonPressed);
		}

		void OnQuitButtonPressed()
		{
			Destroy(gameObject);
		}
	}
}
