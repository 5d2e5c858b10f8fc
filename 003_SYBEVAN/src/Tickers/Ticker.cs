using System;
using UnityEngine;
using UObject = UnityEngine.Object;


namespace SYBEVAN.Tickers
{
	/// <summary>
	/// Class for allowing Ticking classes that do not derive from <see cref="SYBEVANBehaviour"/> or extend <see cref="MonoBehaviour"/>.
	/// </summary>
	/// <example>
	/// The Enenmy class looks like below:
	/// <code>
	/// public sealed class Enemy : IEnemy, ITickable[, IFixedTickable, ILateTickable, IVariableTickable, IGizmoTicker]
	/// {
	/// public Enemy(ITicker ticker)
	/// {
	/// ticker.Add(this);
	/// }
	/// 	
	///  ~Enemy()
	///  {
	///  	_ticker.Remove(this);
	/// }
	/// 	
	///  	public void Tick()
	///  	{
	///  		// Update Loop logic here 
	///  	}
	/// 	
	/// 	[optional]
	///  	public void FixedTick()
	///  	{
	///  		// FixedUpdate Loop logic here 
	///  	}
	/// 	
	/// 	[optional]
	///  	public void LateTick()
	///  	{
	///  		// LateUpdate logic here 
	///  	}
	/// 	
	/// 	[optional]
	///  	public void VariableTick()
	///  	{
	///  		// Update at unknown Intervals (at some interval for preformence)
	///  	}
	/// 	
	/// 	[optional]
	///  	public void OnDrawGizmos()
	///  	{
	///  		// Gizmo's Only Drawn in the editor window
	///  	}
	/// }
	/// </code>
	/// </example>

	public sealed class Ticker : ITicker
	{
		/// <summary>
		/// Name of the GameObject that hosts the shared MonoTicker.
		/// </summary>
		private static readonly string TickerObjectName = "Ticker";

		/// <summary>
		/// Reference <see cref="MonoBehaviour"/> that holds the Registered <see cref="IBaseTicker"/>'s
		/// </summary>
		private static MonoTicker _ticker;

		/// <summary>
		/// Instantiate the GameObject and the <see cref="MonoTicker"/>
		/// </summary>
		public Ticker()
		{
			// The host is static and shared by all Ticker instances. Only the first constructor,
			// or the first one after Dispose, creates it. AddComponent runs Awake at once, so the
			// lists exist before any Add.
			if (_ticker == null)
			{
				var gameObject = new GameObject(TickerObjectName);
				_ticker = gameObject.AddComponent<MonoTicker>();

				// Keeps registrations ticking across scene loads.
				UObject.DontDestroyOnLoad(gameObject);
			}
		}

		/// <summary>
		/// Finalizer of a Ticker dropped without Dispose releases the shared host. Dispose suppresses it,
		/// so a disposed Ticker never destroys the host a later Ticker builds.
		/// </summary>
		~Ticker()
		{
			Dispose();
			_ticker = null;
		}

		/// <summary>
		/// Adds an interface that reprents a listener type, for the class to be called by the Unity Runtime.
		/// </summary>
		/// <param name="tickable">Listener class to add</param>
		public void Add(IBaseTicker tickable)
		{
			// Calls made while no host exists are ignored.
			if (_ticker != null)
			{
				// Each interface is checked on its own, so an object implementing several is
				// registered in every matching list. A null tickable matches none.
				if(tickable is ITickable)
				{
					_ticker.AddTick(tickable as ITickable);
				}

				if(tickable is IFixedTickable)
				{
					_ticker.AddFixedTick(tickable as IFixedTickable);
				}

				if(tickable is ILateTickable)
				{
					_ticker.AddLateTick(tickable as ILateTickable);
				}

				if(tickable is IVariableTickable)
				{
					_ticker.AddVariableTick(tickable as IVariableTickable);
				}

				if(tickable is IGizmoTicker)
				{
					_ticker.AddGizmoTick(tickable as IGizmoTicker);
				}
			}
		}

		/// <summary>
		/// Removes an interface from the callback list.
		/// </summary>
		/// <param name="tickable">Object to remove</param>
		public void Remove(IBaseTicker tickable)
		{
			if (_ticker != null)
			{
				if (tickable is ITickable)
				{
					_ticker.RemoveTick(tickable as ITickable);
				}

				if (tickable is IFixedTickable)
				{
					_ticker.RemoveFixedTick(tickable as IFixedTickable);
				}

				if (tickable is ILateTickable)
				{
					_ticker.RemoveLateTick(tickable as ILateTickable);
				}

				if (tickable is IVariableTickable)
				{
					_ticker.RemoveVariableTick(tickable as IVariableTickable);
				}

				if (tickable is IGizmoTicker)
				{
					_ticker.RemoveGizmoTick(tickable as IGizmoTicker);
				}
			}
		}

		/// <summary>
		/// Drops every registration of exactly this runtime type from all five lists.
		/// </summary>
		internal void RemoveAny(Type type)
		{
			_ticker.RemoveAny(type);
		}

		/// <summary>
		/// Pre v1.3.0 disposable resources used can be disposed to clear memory.
		/// </summary>
		public void Dispose()
		{
			if (_ticker != null)
			{
				_ticker.Clear();
				// Unity destroys the object at the end of the frame. The static reference is
				// cleared, so the next Ticker constructor builds a new host.
				UObject.Destroy(_ticker.gameObject);
			}

			_ticker = null;
			GC.SuppressFinalize(this);
		}

	}
}
