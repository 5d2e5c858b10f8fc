/*
 * Displays a game mode's name and sprite in a title panel that shows or hides through a
 * CanvasGroup. Awake logs an error for each serialized reference that is left unset. Set writes
 * the name and sprite only when both targets exist, and Display forwards visibility to the
 * container.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Title
{
	public sealed class GameModeTitle : SYBEVANBehaviour, IGameModeTitle, IDisplayable, IInitialize
	{
		private Sprite _gameModeSprite;

		[SerializeField] private TextMeshProUGUI _timeLeftText;
		[SerializeField] private Image _gameModeImage;
		[SerializeField] private TextMeshProUGUI _gameModeText;
		[SerializeField] private CanvasGroup _container = null;

		public bool Visible
		{
			// The panel counts as visible only when the container exists and its alpha is above
			// zero, so a panel at zero alpha reports false.
			get { return _container != null && _container.alpha > 0.0f; }
		}

		protected override void Awake()
		{
			base.Awake();

			if (_timeLeftText == null)
			{
				LogError("Time left text reference not set! GameObject: {0}", name);
			}

			if (_gameModeImage == null)
			{
				LogError("Game mode image reference not set! GameObject: {0}", name);
			}

			if (_gameModeText == null)
			{
				LogError("Game mode text reference not set! GameObject: {0}", name);
			}

			if (_gameModeImage == null)
			{
				LogError("Game mode image reference not set! GameObject: {0}", name);
			}
		}

		#region Implementation of IInitialize

		public void Initialize()
		{
		}

		#endregion

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
		
		public void Display(bool show = true)
		{
			if (_container != null)
			{
				_container.Display(show);
			}
		}
		
		public void Set(string modeName, Sprite sprite)
		{
			// ReferenceEquals compares against true null and bypasses UnityEngine.Object's
			// overloaded equality. If either reference is missing, neither the text nor the sprite
			// is written.
			if (!ReferenceEquals(_gameModeText, null) && !ReferenceEquals(_gameModeImage, null))
			{
				_gameModeText.text = modeName;
				_gameModeImage.sprite = sprite;
			}
		}
	}
}
