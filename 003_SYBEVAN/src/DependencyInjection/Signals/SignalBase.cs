using System.Collections.Generic;

namespace SYBEVAN.DependencyInjection.Signals
{
	/// <summary>
	/// EventHandler is the type parameter here, not System.EventHandler.
	/// </summary>
	public abstract class SignalBase<EventHandler> : System.IDisposable
	{
		/// <summary>
		/// Callback lsit of actions to invoke when the signal is fired.
		/// </summary>
		protected List<EventHandler> _listeners;

		/// <summary>
		/// Default constructor
		/// </summary>
		public SignalBase()
		{
			_listeners = new List<EventHandler>();
		}

		/// <summary>
		/// Optional dispose patter for disposing of resources safetly.
		/// </summary>
		public virtual void Dispose()
		{
			if(_listeners != null && _listeners.Count > 0)
			{
				for (int i = _listeners.Count - 1; i >= 0; i--)
				{
					EventHandler item = _listeners[i];

					if(item != null)
					{
						UnRegister(item);
					}
				}

				_listeners.Clear();
			}

			// After Dispose the list is null: Register and UnRegister do nothing and Fire calls no
			// one.
			_listeners = null;
		}

		/// <summary>
		/// Add an item to the signal callback list.
		/// </summary>
		public void Register(EventHandler eventHandler)
		{
			if (_listeners != null)
			{
				_listeners.Add(eventHandler);
			}
		}

		/// <summary>
		/// Remove item from the signal callback list.
		/// </summary>
		public void UnRegister(EventHandler eventHandler)
		{
			if (_listeners != null)
			{
				// Removes only the first equal delegate. A separately written lambda never equals
				// the one registered, so it removes nothing.
				_listeners.Remove(eventHandler);
			}
		}
	}
}
