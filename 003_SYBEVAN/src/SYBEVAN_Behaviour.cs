/*
 * Base MonoBehaviour that caches its Transform in Awake and reads the shared logger and ticker
 * from Container's static properties. Its log helpers fall back to UnityEngine.Debug when no
 * logger is set. SYBEVANCoroutine runs an enumerator inside a wrapper routine that steps it by
 * hand, so Stop takes effect at the next step. The generic version ends at the first yielded value
 * whose exact type is T and keeps that value.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace SYBEVAN
{
	/// <summary>
	/// Base monobehaivour class
	/// </summary>
	public abstract class SYBEVANBehaviour : MonoBehaviour
	{
		protected Transform _transform;

		/// <summary>
		/// Both property pairs read Container on every access, so they reflect whatever is assigned
		/// there at that moment.
		/// </summary>
		public static ISBMLog _logger => Container.Logger;

		public static ISBMLog Logger => Container.Logger;

		public static ITicker _ticker => Container.Ticker;

		public static ITicker Ticker => Container.Ticker;

		public Transform Transform => _transform;

		// Unity Methods
		// --------------
		protected virtual void Awake()
		{
			// Subclasses that override Awake must call base.Awake, or Transform stays null.
			_transform = GetComponent<Transform>();
		}

		protected virtual void OnDestroy()
		{
			if (_ticker != null)
			{
				_ticker.Remove(this as IBaseTicker);
			}
		}

		// Logger Methods
		// ---------------
		protected void Log(string format, params object[] args)
		{
			// When a logger is set, each helper forwards to it and returns, so output goes only to
			// that logger and never also to Debug.
			if (_logger != null)
			{
				_logger.Log(format, args);
				return;
			}
			UnityEngine.Debug.LogFormat(format, args);
		}

		protected void LogWarning(string format, params object[] args)
		{
			if (_logger != null)
			{
				_logger.LogWarning(format, args);
				return;
			}
			UnityEngine.Debug.LogWarningFormat(format, args);
		}

		protected void LogError(string format, params object[] args)
		{
			if (_logger != null)
			{
				_logger.LogError(format, args);
				return;
			}
			UnityEngine.Debug.LogErrorFormat(format, args);
		}

		protected void LogException(Exception exception)
		{
			if (_logger != null)
			{
				_logger.LogException(exception);
				return;
			}
			UnityEngine.Debug.LogException(exception);
		}

		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		protected void LogIfNull(object obj, string objName)
		{
			// Casting to UnityEngine.Object makes the comparison use Unity's overloaded equality,
			// which also treats destroyed objects as null. Calls to this method are removed unless
			// DEBUG is defined.
			if (obj == null || obj is UObject && (UObject)obj == null)
			{
				LogError(string.Format("{0} is null!", objName));
			}
		}
	
		public SYBEVANCoroutine SYBEVANStartCoroutine(IEnumerator coroutine)
		{
			return new SYBEVANCoroutine(this, coroutine);
		}

		public SYBEVANCoroutine<T> SYBEVANStartCoroutine<T>(IEnumerator coroutine)
		{
			return new SYBEVANCoroutine<T>(this, coroutine);
		}
	}

	public class SYBEVANCoroutine
	{
		protected Coroutine _coroutine;
		protected bool _isRunning;

		public Coroutine Coroutine => _coroutine;

		public bool IsRunning => _isRunning;

		public SYBEVANCoroutine(SYBEVANBehaviour behaviour, IEnumerator coroutine)
		{
			// The flag is set before StartCoroutine because Unity runs the wrapper at once up to
			// its first yield, and that step checks _isRunning.
			_isRunning = true;
			_coroutine = behaviour.StartCoroutine(InternalRoutine(coroutine));
		}

		~SYBEVANCoroutine()
		{
			_coroutine = null;
			_isRunning = false;
		}

		public void Stop()
		{
			// Stop only clears the flag; the wrapper exits when Unity next resumes it, and the
			// inner enumerator is not advanced again.
			_isRunning = false;
		}

		protected virtual IEnumerator InternalRoutine(IEnumerator coroutine)
		{
			while (_isRunning)
			{
				if (!coroutine.MoveNext())
				{
					_isRunning = false;
					_coroutine = null;

					yield break;
				}

				// Yielding the inner enumerator's Current lets Unity act on each yield instruction
				// as though the inner routine ran directly.
				yield return coroutine.Current;
			}

			_coroutine = null;
			_isRunning = false;
		}
	}

	public class SYBEVANCoroutine<T> : SYBEVANCoroutine
	{
		private T _value;

		public SYBEVANCoroutine(SYBEVANBehaviour behaviour, IEnumerator coroutine) : base(behaviour, coroutine)
		{
			
		}

		public T Value => _value;

		protected override IEnumerator InternalRoutine(IEnumerator coroutine)
		{
			while (_isRunning)
			{
				if (!coroutine.MoveNext())
				{
					_isRunning = false;
					_coroutine = null;
					yield break;

				}

				object current = coroutine.Current;

				// The match is on the exact runtime type, so subclasses of T do not count.
				// Example: with T as int and yields of null and then 5, Value becomes 5 and the
				// routine ends without handing 5 to Unity. If no match is found, Value stays
				// default(T).
				if(current != null && current.GetType() == typeof(T))
				{
					 _value = (T)current;

					_coroutine = null;
					_isRunning = false;
					yield break;
				}

				yield return coroutine.Current;
			}

			_coroutine = null;
			_isRunning = false;
		}
	}
}
