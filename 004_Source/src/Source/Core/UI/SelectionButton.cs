/*
 * Abstract base for buttons that show a selected or deselected look. Select and Deselect swap the
 * image sprite and text colour and set the selection flag. Awake hooks the Unity Button's click to
 * OnButtonPressed and logs any missing references, and OnDestroy unhooks the click. A press raises
 * ButtonPressed and plays the audio event, but it does not change the selection itself; a listener
 * decides that.
 */
using Source.Core.Audio;
using Source.Core.Util;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Assertions;

namespace Source.Core.UI
{
	public abstract class SelectionButton : SYBEVANBehaviour
	{
		public delegate void ButtonSelectedHandler(SelectionButton button);
		public event ButtonSelectedHandler ButtonPressed;

		/// <summary>
		/// Changed only by Select and Deselect.
		/// </summary>
		private bool _selected = false;

		[SerializeField] protected Button _button;
		[SerializeField] protected Image _image;
		[SerializeField] protected Sprite _highlight;
		[SerializeField] protected Sprite _disable;
		[SerializeField] protected TextMeshProUGUI _text;
		[SerializeField] protected CustomColors _customColours;
		[SerializeField] protected AudioEvent _audioEvent;

		[Inject]
		public IAudioService AudioService { get; set; }

		public bool IsSelected => _selected;

		protected override void Awake()
		{
			base.Awake();

			if (_button != null)
			{
				_button.onClick.AddListener(OnButtonPressed);
			}
			else
			{
				LogError("Button reference not set! GameObject: {0}", name);
			}

			if (_image == null)
			{
				LogError("Button image reference not set! GameObject: {0}", name);
			}

			if (_highlight == null)
			{
				LogError("_highlight reference not set! GameObject: {0}", name);
			}

			if (_disable == null)
			{
				LogError("Disable reference not set! GameObject: {0}", name);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_button != null)
			{
				_button.onClick.RemoveListener(OnButtonPressed);
			}
		}

		/// <summary>
		/// Needs _image, _text and _customColours assigned. Subclasses that override should call
		/// base to keep IsSelected in step with the look.
		/// </summary>
		public virtual void Select()
		{
			_image.sprite = _highlight;
			_text.color = _customColours.White;

			_selected = true;
		}

		public virtual void Deselect()
		{
			_image.sprite = _disable;
			_text.color = _customColours.LightGrey;

			_selected = false;
		}

		/// <summary>
		/// Listeners run before the sound plays. The sound is skipped when no audio service was
		/// injected or no audio event is set.
		/// </summary>
		protected virtual void OnButtonPressed()
		{
			if (ButtonPressed != null)
			{
				ButtonPressed(this);
			}

			if (AudioService != null && _audioEvent != null)
			{
				AudioService.Play(_audioEvent);
			}
		}
	}
}
