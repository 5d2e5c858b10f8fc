/*
 * Base for UI elements that animate scale, alpha and anchored position through three injected
 * tweens. Enter and Exit start the tweens; each Tick advances them and copies their values onto
 * the RectTransform and CanvasGroup; the fade tween's completion event sets the Visible flag.
 * Initialize must run after injection so that completion handler gets attached.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;

using Source.Core.Tweens;

namespace Source.Game.UI.Gameplay
{
	public abstract class AnimateUIElement : SYBEVAN.SYBEVANBehaviour, IInitialize, ITickable
	{
		protected ITween<Vector3> _scale;
		protected ITween<float> _fade;
		protected ITween<Vector3> _position;

		[SerializeField]
		protected CanvasGroup _canvasGroup;

		protected RectTransform _rectTransform;
		protected Vector3 _startingPosition;

		protected bool _show;

		/// <summary>
		/// Set by the injector; the private getters keep outside code from reading the tweens
		/// through these properties.
		/// </summary>
		[Inject] 
		public ITween<Vector3> ScaleTween
		{
			set => _scale = value;
			private get => _scale;
		}

		[Inject]
		public ITween<float> Fade
		{
			set => _fade = value;
			private get => _fade;
		}

		[Inject]
		public ITween<Vector3> PositionTween
		{
			set => _position = value;
			private get => _position;
		}

		public bool Visible => _show;

		protected override void Awake()
		{
			base.Awake();

			// _transform must be a RectTransform; otherwise the cast yields null and the next line
			// throws.
			_rectTransform = _transform as RectTransform;
			_startingPosition = _rectTransform.anchoredPosition;

			// Elements start with Visible false until Enter or a fade completion sets it.
			Activate(false);
		}

		public virtual void Initialize()
		{
			if (_scale == null) LogError("Scale tween not found! GameObject: {0}", name);
			// Only the fade tween gets a handler: its Complete event drives Visible through
			// OnFadeComplete.
			if (_fade != null)
			{
				_fade.Complete += OnFadeComplete;
			}
			else
			{
				LogError("Fade out not found! GameObject: {0}", name);
			}

			if (_position == null) LogError("Position tween not found! GameObject: {0}", name);
		}

		public virtual void Tick()
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			_scale.Update();
			_fade.Update();
			_position.Update();

			// Each property is written only while its tween reports Running after Update.
			if (_scale.State == TweenState.Running) _rectTransform.localScale = _scale.Value;
			if (_fade.State == TweenState.Running) _canvasGroup.alpha = _fade.Value;
			if (_position.State == TweenState.Running) _rectTransform.anchoredPosition = _position.Value;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Tweens are stopped before their references are cleared, so none is left running.
			StopTweens();
			_scale = null;
			_fade = null;
			_position = null;
		}

		protected virtual void Activate(bool show = true)
		{
			_show = show;
		}

		public void Scale(Vector3 from, Vector3 to, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
		{
			_scale.Start(from, to, type, time);
		}

		public void Alpha(float from, float to, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
		{
			_fade.Start(from, to, type, time);
		}

		public void Position(Vector3 from, Vector3 to, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
		{
			_position.Start(from, to, type, time);
		}

		public void Enter(Vector3 startScale, Vector3 endScale, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			// Alpha is forced to 1 and position reset because Exit leaves the element faded out
			// and displaced.
			_canvasGroup.alpha = 1.0f;
			Activate();
			// Restores anchoredPosition, matching Exit, which animates anchoredPosition from the same
			// _startingPosition.
			_rectTransform.anchoredPosition = _startingPosition;

			Scale(startScale, endScale, 1.0f, EasingTypes.CubicOut);
		}

		public void Exit(Vector3 position, Vector3 scale, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			// Scale restarts from Vector3.one rather than the current scale, and all three tweens
			// share one duration and easing; the fade ending at 0 then clears Visible.
			Scale(Vector3.one, scale, time, type);
			Alpha(1.0f, 0.0f, time, type);
			Position(_startingPosition, _startingPosition + position, time, type);
		}

		private void OnFadeComplete()
		{
			// Visible follows the final alpha: a fade ending at exactly 0 sets it false, and any
			// other final value sets it true.
			Activate(_fade.Value != 0);
		}

		public bool IsAnimating()
		{
			bool result = false;
			if (_position.State == TweenState.Running || _scale.State == TweenState.Running || _fade.State == TweenState.Running)
			{
				result = true;
			}

			return result;
		}

		public void StopTweens()
		{
			// Null checks let this run from OnDestroy even if injection never happened; only
			// running tweens are stopped.
			if (_scale != null && _scale.State == TweenState.Running)
			{
				_scale.Stop();
			}

			if (_fade != null && _fade.State == TweenState.Running)
			{
				_fade.Stop();
			}

			if (_position != null && _position.State == TweenState.Running)
			{
				_position.Stop();
			}
		}
	}
}
