/*
 * Extends the Slider so its value animates between 0 and a stored target over a stored duration,
 * driven by a coroutine. Populate stores the target and duration and can start an upward tween at
 * once, and OnEnable repeats that tween whenever the object becomes active. Only one tween runs at
 * a time, and disabling the object stops it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
	public class TweeningSlider : Slider
	{
		private float _tweeningValue;
		private float _to;
		private float _time;
		private bool _tweenUpOnEnable;
		private Coroutine _coroutine;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (_tweenUpOnEnable && isActiveAndEnabled)
			{
				// Each time the object is enabled, the tween restarts from 0.
				TweenSlider(true);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (_coroutine != null)
			{
				// The handle is cleared so that TweenSlider can start a new tween later.
				StopCoroutine(_coroutine);
				_coroutine = null;
			}
		}

		public void Populate(float to, float time, bool tweenUpOnEnable)
		{
			_to = to;
			_time = time;
			_tweenUpOnEnable = tweenUpOnEnable;
			if (_tweenUpOnEnable)
			{
				// If the object is inactive this does nothing, and OnEnable starts the tween
				// instead.
				TweenSlider(true);
			}
		}

		public void TweenSlider(bool up)
		{
			// A call made while a tween is running is ignored and does not restart or reverse it.
			if (isActiveAndEnabled && _coroutine == null)
			{
				_coroutine = StartCoroutine(TweenSliderInternal(up));
			}
		}

		private IEnumerator TweenSliderInternal(bool up)
		{
			var timer = 0.0f;
			// If _time is 0 or less, the loop never runs and the value stays as it was.
			while (timer < _time)
			{
				timer += Time.deltaTime;
				var t = Mathf.Clamp01(timer / _time);
				if (!up)
				{
					t = 1.0f - t;
				}

				// For example, with _to at 10 and _time at 2, after 0.5 seconds an upward tween
				// gives 2.5 and a downward tween gives 7.5.
				value = _to * t;
				
				yield return null;
			}

			_coroutine = null;
		}
	}
}
