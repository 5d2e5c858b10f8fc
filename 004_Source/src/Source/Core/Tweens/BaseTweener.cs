using System;
using UnityEngine;

namespace Source.Core.Tweens
{
	/// <summary>
	/// Runs one tween from _from to _to over _duration seconds, optionally after a delay. Update
	/// advances _currentTime by the frame's delta and each subclass eases its own fields in
	/// TweenValue; Complete fires once when the end is reached, and the state returns to Stop.
	/// </summary>
	public abstract class BaseTweener<T> : ITween<T>
	{
		protected T _value;
		protected T _from;
		protected T _to;
		protected float _duration;
		protected float _currentTime;

		private float _delay;
		private float _currentDelay;
		private EasingTypes _easingType;
		private TweenState _state = TweenState.Stop;

		public event Action Complete;

		public T Value
		{
			get { return _value; }
		}

		public TweenState State
		{
			get { return _state; }
		}

		/// <summary>
		/// Eases _value from _from to _to at _currentTime.
		/// </summary>
		protected abstract void TweenValue();

		/// <summary>
		/// The eased value between from and to at the given time.
		/// </summary>
		protected float ComputeValue(float time, float from, float to, float duration)
		{
			return _easingType.Value(time, from, to, duration);
		}

		public void Start(T from, T to, EasingTypes type, float duration)
		{
			Delay(0f, from, to, type, duration);
		}

		public void Delay(float delay, T from, T to, EasingTypes types, float duration)
		{
			_from = from;
			_to = to;
			_easingType = types;
			_duration = duration;
			_delay = delay;
			Restart();
		}

		/// <summary>
		/// Resumes a paused tween; otherwise runs the last tween again from its start.
		/// </summary>
		public void Start()
		{
			if (_state == TweenState.Pause)
			{
				_state = _currentDelay < _delay ? TweenState.Delay : TweenState.Running;
				return;
			}
			Restart();
		}

		public void Restart()
		{
			_currentTime = 0f;
			_currentDelay = 0f;
			_value = _from;
			_state = _delay > 0f ? TweenState.Delay : TweenState.Running;
		}

		public void Stop()
		{
			_state = TweenState.Stop;
		}

		public void Pause()
		{
			if (_state == TweenState.Running || _state == TweenState.Delay)
			{
				_state = TweenState.Pause;
			}
		}

		public void Update(bool ignoreTimescale = false)
		{
			float deltaTime = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;

			if (_state == TweenState.Delay)
			{
				_currentDelay += deltaTime;
				if (_currentDelay < _delay)
				{
					return;
				}
				// The time past the delay counts toward the tween.
				deltaTime = _currentDelay - _delay;
				_state = TweenState.Running;
			}

			if (_state != TweenState.Running)
			{
				return;
			}

			_currentTime += deltaTime;
			if (_currentTime >= _duration)
			{
				_currentTime = _duration;
				_value = _to;
				_state = TweenState.Stop;
				Complete?.Invoke();
				return;
			}

			TweenValue();
		}

		public void Dispose()
		{
			Complete = null;
			_state = TweenState.Stop;
		}
	}
}
