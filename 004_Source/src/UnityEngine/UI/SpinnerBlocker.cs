/*
 * Manages a waiting overlay with a button, a warning text and a background image. SetActive(true,
 * text) shows it with a warning string, and SetActive(false) hides it and clears the message flag.
 * Scene loads and scene changes also hide it. When the button is pressed while the flag is set and
 * the text is not empty, the behaviour depends on the active scene. Outside the Menus scene the
 * overlay hides. In Menus the text and background appear, the text alpha fades from 1 to 0 over
 * _warningDuration through the injected tween, and Tick hides both afterwards.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.Scenes;
using Source.Core.Tweens;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEngine.UI
{
	public class SpinnerBlocker : SYBEVANBehaviour, IInitialize, ITickable
	{
		private const string DefaultWarning = "Please Wait...";

		[SerializeField] private PressedButton _button;
		[SerializeField] private TMP_Text _text;
		[SerializeField] private Image _backgroundImage;
		/// <summary>
		/// Seconds the warning stays visible after a press; it is also the fade length, so the text
		/// reaches alpha 0 as it is hidden.
		/// </summary>
		[SerializeField] private float _warningDuration = 1.0f;

		private ITween<float> _warningTween;
		private float _warningFadeStart;
		private float _warningEnd;
		/// <summary>
		/// Showing the overlay does not set this flag, but every hide clears it, including scene
		/// events. A caller must set it again after each hide for a press to show the warning.
		/// </summary>
		private bool _showSpinnerBlockerMessage;
		
        public bool ShowSpinnerBlockerMessage
        {
			get
            {
				return _showSpinnerBlockerMessage;
            }
			set
            {
				_showSpinnerBlockerMessage = value;
            }
        }

		[Inject]
		public ITween<float> WarningTween
		{
			set
			{
				_warningTween = value;
			}
		}

		[Inject]
		private ISceneLoader SceneLoader{ get; set; }

		protected override void Awake()
		{
			base.Awake();

			if ( _button != null )
			{
				_button.onClick.AddListener( OnPressed );
			}
			else
			{
				LogError( "_button is null!" );
			}

			if ( _text == null )
			{
				LogError( "_text is null!" );
			}
		}

		public void Initialize()
		{
			if ( _warningTween == null )
			{
				LogError( "_warningTween is null!" );
			}

			if ( SceneLoader != null )
			{
				SceneLoader.SceneLoaded += OnSceneLoaded;
				SceneLoader.SceneChanged += OnSceneChanged;
			}
		}

		private void OnEnable()
		{
			Transform.SetAsLastSibling();
		}

		private void OnDisable()
		{
			if ( _warningTween != null && _warningTween.State == TweenState.Running )
			{
				_warningTween.Stop();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if ( _button != null )
			{
				_button.onClick.RemoveListener( OnPressed );
			}

			if ( SceneLoader != null )
			{
				SceneLoader.SceneLoaded -= OnSceneLoaded;
				SceneLoader.SceneChanged -= OnSceneChanged;
			}

			_warningTween = null;
		}

		/// <summary>
		/// Example: a press at Time.time 20 with a duration of 1 gives _warningEnd 21. Until then,
		/// the text alpha follows the tween from 1 to 0, and the first Tick after 21 deactivates
		/// the text and background.
		/// </summary>
		public void Tick()
		{
			if ( _text.gameObject.activeSelf )
			{
				if ( Time.time > _warningEnd )
				{
					_text.gameObject.SetActive( false );
					_backgroundImage.gameObject.SetActive( false );
				}
				else if ( _warningTween.State == TweenState.Running )
				{
					_warningTween.Update( false );
					Color color = _text.color;
					_text.color = new Color( color.r, color.g, color.b, _warningTween.Value );
				}
			}
		}

		public void SetWarning( string text )
		{
			_text.text = text;
		}

		private void OnPressed()
		{
			if( _showSpinnerBlockerMessage && !string.IsNullOrEmpty( _text.text ) )
			{
				// Pressing anywhere but the Menus scene dismisses the overlay instead of showing
				// the warning.
				if (SceneManager.GetActiveScene().name != SceneNames.Menus)
				{
					SetActive(false);
				}
				else
				{
					_warningEnd = Time.time + _warningDuration;
					_text.gameObject.SetActive( true );
					_backgroundImage.gameObject.SetActive( true );
					_warningTween.Start( 1.0f, 0.0f, EasingTypes.CubicIn, _warningDuration );
                }
			}
		}

		/// <summary>
		/// Showing replaces the warning text, using "Please Wait..." when none is given. Hiding
		/// leaves the text as it is but turns off the message flag.
		/// </summary>
		public void SetActive( bool newIsActive, string warningText = DefaultWarning)
		{
			if ( newIsActive )
			{
				SetWarning( warningText );
			}
			else
			{
				_showSpinnerBlockerMessage = false;
			}

			gameObject.SetActive( newIsActive );
		}

		/// <summary>
		/// SceneLoaded and SceneChanged both hide the overlay, so it does not stay up across
		/// scenes.
		/// </summary>
		private void OnSceneLoaded( string oldScene, string newScene )
		{
			SetActive( false );
		}

		private void OnSceneChanged(string oldScene, string newScene)
		{
			SetActive(false);
		}
	}
}
