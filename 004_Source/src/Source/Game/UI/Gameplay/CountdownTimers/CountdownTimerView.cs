/*
 * Shows short countdown words or numbers that appear large, hold, then shrink and fade, and plays
 * the matching voice and sound cues through the injected audio service. ShowCountdown resets the
 * text, restarts both tweens and makes the canvas visible; Tick advances the tweens each frame and
 * hides the canvas about one second after the last show. Callers decide when each cue happens.
 */
using Source.Core.Audio;
using Source.Core.Tweens;
using TMPro;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
	public sealed class CountdownTimerView : SYBEVANBehaviour, ITickable
	{
		/// <summary>
		/// Text starts at three times its normal size and shrinks to one and a half.
		/// </summary>
		private static readonly Vector3 StartScaleValue = Vector3.one * 3.0f;
		private static readonly Vector3 EndScaleValue = Vector3.one * 1.5f;

		private const float TweenDuration = 0.5f;
		private const float VisibleHold = 0.35f;
		/// <summary>
		/// Doubled in Tick, so the canvas hides after 1 second of unscaled time, after the 0.35
		/// second hold and 0.5 second tween have finished.
		/// </summary>
		private const float HideAfterDelay = 0.5f;

		private ITween<Vector3> _scaleTweener;
		private ITween<float> _alphaTweener;
		private Transform _timerTransform;
		/// <summary>
		/// Unscaled seconds since the last Display(true); counted in Tick only while an alpha tween
		/// is injected.
		/// </summary>
		private float _timer;
		private IAudioService _audioService;

		[SerializeField] private TextMeshProUGUI _timerText;
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private AudioEvent _voThree;
		[SerializeField] private AudioEvent _voTwo;
		[SerializeField] private AudioEvent _voOne;
		[SerializeField] private AudioEvent _voStarting;
		[SerializeField] private AudioEvent _voFight;
		[SerializeField] private AudioEvent _voOneMinuteRemaining;
		[SerializeField] private AudioEvent _voOvertime;
		[SerializeField] private AudioEvent _roundOver;
		[SerializeField] private AudioEvent _countdownTick;
		[SerializeField] private AudioEvent _countdownFightStinger;
		[SerializeField] private EasingTypes _scaleType = EasingTypes.ExpoIn;
		[SerializeField] private EasingTypes _alphaType = EasingTypes.ExpoIn;

		[Inject]
		public ITween<Vector3> ScaleTweener
		{
			get => _scaleTweener;
			set => _scaleTweener = value;
		}

		[Inject]
		public ITween<float> AlphaTweener
		{
			get => _alphaTweener;
			set => _alphaTweener = value;
		}

		[Inject]
		public IAudioService AudioService
		{
			get => _audioService;
			set => _audioService = value;
		}

		/// <summary>
		/// Missing text or canvas group references are logged here; later methods skip those parts
		/// rather than failing.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (_timerText != null)
			{
				_timerTransform = _timerText.transform;
			}
			else
			{
				LogError("timer text reference not set! GameObject: {0}", name);
			}

			if (_canvasGroup == null)
			{
				LogError("Canvas group reference not set! GameObject: {0}", name);
			}
		}

		public void Tick()
		{
			if (_scaleTweener != null)
			{
				// Scale is copied to the text transform every tick so the tween value drives the
				// on-screen size.
				_scaleTweener.Update(true);
				if (_timerTransform != null)
				{
					_timerTransform.localScale = _scaleTweener.Value;
				}
			}

			if (_alphaTweener != null)
			{
				_alphaTweener.Update(true);
				if (_timerText != null && _alphaTweener.State == TweenState.None)
				{
					_timerText.alpha = _alphaTweener.Value;
				}
				// Unscaled time keeps the hide timer running while game time is paused or slowed.
				_timer += Time.unscaledDeltaTime;
				if (_timer >= HideAfterDelay * 2)
				{
					// Display(false) does not reset the timer, so this repeats every tick until
					// the next show, each time zeroing the canvas alpha.
					Display(false);
				}
			}
		}

		public void ShowCountdown(string text)
		{
			if (_timerText != null)
			{
				_timerText.text = text;
				// Text starts hidden; it is set back to 1 below only when both tweens exist.
				_timerText.alpha = 0f;
			}

			if (_scaleTweener != null && _alphaTweener != null)
			{
				_scaleTweener.Restart();
				_alphaTweener.Restart();
				
				if (_timerTransform != null)
				{
					_timerTransform.localScale = StartScaleValue;
				}

				if (_timerText != null)
				{
					_timerText.alpha = 1;
				}
				
				// Given VisibleHold, start and end values, easing and TweenDuration: the text
				// holds at 3x for 0.35 seconds, then shrinks to 1.5x over 0.5 seconds while alpha
				// goes from 1 to 0 on the same timing.
				_scaleTweener.Delay(VisibleHold, StartScaleValue, EndScaleValue, _scaleType, TweenDuration);
				_alphaTweener.Delay(VisibleHold, 1.0f, 0.0f, _alphaType, TweenDuration);
			}
			
			Display(true);
		}

		public void Display(bool show)
		{
			if (_canvasGroup != null)
			{
				// Visibility is set through the canvas group alpha alone, leaving the GameObject
				// active.
				_canvasGroup.alpha = show ? 1 : 0;
			}

			if (show)
			{
				// Showing restarts the hide timer; hiding leaves it running.
				_timer = 0f;
			}
		}

		public void PlayThreeAudio()
		{
			_audioService.Play(_voThree);
		}

		public void PlayTwoAudio()
		{
			_audioService.Play(_voTwo);
		}

		public void PlayOneAudio()
		{
			_audioService.Play(_voOne);
		}

		public void PlayStartingAudio()
		{
			_audioService.Play(_voStarting);
		}

		public void PlayFightAudio()
		{
			// FIGHT and OVERTIME both add the shared stinger on top of their voice line.
			_audioService.Play(_voFight);
			_audioService.Play(_countdownFightStinger);
		}
		
		public void PlayOneMinuteRemainingAudio()
		{
			_audioService.Play(_voOneMinuteRemaining);
		}

		public void PlayOvertimeAudio()
		{
			_audioService.Play(_voOvertime);
			_audioService.Play(_countdownFightStinger);
		}

		public void PlayRoundOverAudio()
		{
			_audioService.Play(_roundOver);
		}

		public void PlayTickAudio()
		{
			_audioService.Play(_countdownTick);
		}
	}
}
