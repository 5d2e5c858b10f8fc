/*
 * Abstract signals for zero to four arguments, built on SignalBase's listener list. Event add and
 * remove forward to Register and UnRegister. Each Fire invokes the listeners in registration order
 * with the same arguments. The five Fire loops differ only in their arguments, and each keeps
 * going when a listener subscribes or unsubscribes during the pass.
 */
using System;

namespace SYBEVAN.DependencyInjection.Signals
{
	public abstract class Signal : SignalBase<Action>, ISignal
	{
		public event Action Event
		{
			add { this.Register(value); }
			remove { this.UnRegister(value); }
		}

		public void Fire()
		{
			// After SignalBase.Dispose the list is null, so Fire does nothing.
			if(_listeners != null && _listeners.Count > 0)
			{
				for (int i = 0; i < _listeners.Count; i++)
				{
					Action listener = _listeners[i];

					// Register accepts null, so null entries can sit in the list and are skipped
					// here.
					listener?.Invoke();

					// If the call removed this listener or an earlier one, the next entry has slid
					// into slot i, and stepping back makes the loop visit that slot again.
					// Example: with [a, b, c], a unsubscribes during its call, leaving [b, c];
					// slot 0 now holds b, so i becomes -1 and then 0, and b still runs. Count is
					// re-read on each pass, so listeners added during a call are appended and run
					// in the same Fire.
					if (i >= _listeners.Count || _listeners[i] != listener)
						i--;
				}
			}
		}
	}

	public abstract class Signal<TParam1> : SignalBase<Action<TParam1>>, ISignal<TParam1>
	{
		public event Action<TParam1> Event
		{
			add { Register(value); }
			remove { UnRegister(value); }
		}

		/// <summary>
		/// Same pass as the parameterless Fire, with param1 given to every listener.
		/// </summary>
		public void Fire(TParam1 param1)
		{
			if (_listeners != null && _listeners.Count > 0)
			{
				for (int i = 0; i < _listeners.Count; i++)
				{
					Action<TParam1> listener = _listeners[i];

					listener?.Invoke(param1);

					if (i >= _listeners.Count || _listeners[i] != listener)
						i--;
				}
			}
		}
	}

	public abstract class Signal<TParam1, TParam2> : SignalBase<Action<TParam1, TParam2>>, ISignal<TParam1, TParam2>
	{
		public event Action<TParam1, TParam2> Event
		{
			add { Register(value); }
			remove { UnRegister(value); }
		}

		public void Fire(TParam1 param1, TParam2 param2)
		{
			if (_listeners != null && _listeners.Count > 0)
			{
				for (int i = 0; i < _listeners.Count; i++)
				{
					Action<TParam1, TParam2> listener = _listeners[i];

					listener?.Invoke(param1, param2);

					if (i >= _listeners.Count || _listeners[i] != listener)
						i--;
				}
			}
		}
	}

	public abstract class Signal<TParam1, TParam2, TParam3> : SignalBase<Action<TParam1, TParam2, TParam3>>, ISignal<TParam1, TParam2, TParam3>
	{
		public event Action<TParam1, TParam2, TParam3> Event
		{
			add { Register(value); }
			remove { UnRegister(value); }
		}

		public void Fire(TParam1 param1, TParam2 param2, TParam3 param3)
		{
			if (_listeners != null && _listeners.Count > 0)
			{
				for (int i = 0; i < _listeners.Count; i++)
				{
					Action<TParam1, TParam2, TParam3> listener = _listeners[i];

					listener?.Invoke(param1, param2, param3);

					if (i >= _listeners.Count || _listeners[i] != listener)
						i--;
				}
			}
		}
	}

	public abstract class Signal<TParam1, TParam2, TParam3, TParam4> : SignalBase<Action<TParam1, TParam2, TParam3, TParam4>>, ISignal<TParam1, TParam2, TParam3, TParam4>
	{
		public event Action<TParam1, TParam2, TParam3, TParam4> Event
		{
			add { Register(value); }
			remove { UnRegister(value); }
		}

		public void Fire(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
		{
			if (_listeners != null && _listeners.Count > 0)
			{
				for (int i = 0; i < _listeners.Count; i++)
				{
					Action<TParam1, TParam2, TParam3, TParam4> listener = _listeners[i];

					listener?.Invoke(param1, param2, param3, param4);

					if (i >= _listeners.Count || _listeners[i] != listener)
						i--;
				}
			}
		}
	}
}
