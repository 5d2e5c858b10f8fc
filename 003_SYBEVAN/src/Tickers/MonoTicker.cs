/*
 * Component that holds five lists of registered callbacks, one per kind, and drives them from
 * Unity's Update, FixedUpdate, LateUpdate and OnDrawGizmos. The lists are created in Awake and set
 * to null in OnDestroy, so the Add and Remove methods only work between those two calls. In
 * Update, variable tickables run first, front to back, and only when their ConditionalRate is
 * true; plain tickables run after them. The other loops run back to front. _cachedCount is scratch
 * space that every loop overwrites.
 */
using SYBEVAN.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SYBEVAN.Tickers
{
	/// <summary>
	/// Behaviour for calling <see cref="IBaseTicker"/>'s.
	/// </summary>
	public sealed class MonoTicker : SYBEVANBehaviour
	{
		// Private Vars
		// ---------------
		/// <summary>
		/// List of Registered <see cref="ITickable"/>
		/// </summary>
		private List<ITickable> _tickables;

		/// <summary>
		/// List of Registered <see cref="IFixedTickable"/>
		/// </summary>
		private List<IFixedTickable> _fixedTickables;

		/// <summary>
		/// List of Registered <see cref="ILateTickable"/>
		/// </summary>
		private List<ILateTickable> _lateTickables;

		/// <summary>
		/// List of Registered <see cref="IVariableTickable"/>
		/// </summary>
		private List<IVariableTickable> _variableTickables;

		/// <summary>
		/// List of Registered <see cref="IGizmoTicker"/>
		/// </summary>
		private List<IGizmoTicker> _gizmoTickables;

		/// <summary>
		/// Cached count variable for generating garbage less minimal for loops
		/// </summary>
		private int _cachedCount;

		/// <summary>
		/// Instantiate reference variables, ready to recieve listeners
		/// </summary>
		protected override void Awake()
		{
			// This caches the Transform through the base class before the lists are built.
			base.Awake();

			_tickables = new List<ITickable>();
			_fixedTickables = new List<IFixedTickable>();
			_lateTickables = new List<ILateTickable>();
			_variableTickables = new List<IVariableTickable>();
			_gizmoTickables = new List<IGizmoTicker>();
		}

		// Monobehaviour Update Loop
		// --------------------------

		private void Update()
		{
			// The pass length is fixed at the start of the frame, so entries added during the pass
			// wait until the next frame.
			_cachedCount = _variableTickables.Count;
			for (int i = 0; i < _cachedCount; i++)
			{
				IVariableTickable tick = _variableTickables[i];

				// ConditionalRate is checked on every frame, so each entry decides for itself when
				// VariableTick runs.
				if (tick != null && tick.ConditionalRate)
				{
					int countBefore = _variableTickables.Count;
					tick.VariableTick();

					// Entries removed during the call shrink the pass and shift the position.
					int removed = countBefore - _variableTickables.Count;
					if (removed > 0)
					{
						_cachedCount -= removed;
						int index = _variableTickables.IndexOf(tick);
						// Example: with [a, b, c], b removes itself during its call. Then removed
						// is 1, _cachedCount becomes 2, and IndexOf returns -1, so i drops to 0
						// and the loop's i++ moves on to c at index 1. If b removes a instead,
						// IndexOf finds b at 0, and c is again the next entry.
						i = index >= 0 ? index : i - 1;
					}
				}
			}

			_cachedCount = _tickables.Count;
			// Iterating from the end means an entry that removes itself does not shift the entries
			// still to be visited.
			for (int i = _cachedCount - 1; i >= 0; i--)
			{
				ITickable tick = _tickables[i];

				if (tick != null)
				{
					tick.Tick();
				}
			}
		}

		private void FixedUpdate()
		{
			_cachedCount = _fixedTickables.Count;
			for (int i = (_fixedTickables.Count - 1); i >= 0; i--)
			{
				IFixedTickable tick = _fixedTickables[i];

				if (tick != null)
				{
					tick.FixedTick();
				}
			}
		}

		private void LateUpdate()
		{
			_cachedCount = _lateTickables.Count;
			for (int i = _cachedCount - 1; i >= 0; i--)
			{
				ILateTickable tick = _lateTickables[i];

				if (tick != null)
				{
					tick.LateTick();
				}
			}
		}

		/// <summary>
		/// Unity calls OnDrawGizmos only in the editor, so gizmo tickers never run in a player
		/// build.
		/// </summary>
		private void OnDrawGizmos()
		{
			_cachedCount = _gizmoTickables.Count;
			for (int i = _cachedCount - 1; i >= 0; i--)
			{
				IGizmoTicker tick = _gizmoTickables[i];

				if (tick != null)
				{
					tick.OnDrawGizmos();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Lists are emptied before being set to null, so nothing stays registered on the
			// destroyed component.
			Clear();

			_tickables = null;
			_fixedTickables = null;
			_lateTickables = null;
			_variableTickables = null;
			_gizmoTickables = null;
		}

		// Update Loop Types
		// ------------------
		public void AddTick(ITickable tick)
		{
			_tickables.Add(tick);
		}

		/// <summary>
		/// Logs an error when the entry is already present. Calls to this method are removed unless
		/// DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private void FindDuplicates<T>(List<T> tickables, T tick) where T : IBaseTicker
		{
			if (tickables.Contains(tick))
			{
				string name = (tick as UnityEngine.Object)?.name;
				LogError("Found a duplicate {0} already in the list! Type: {1} Name: {2}", tickables.GetType(), tick.GetType(), name);
			}
		}

		public void RemoveTick(ITickable tick)
		{
			_tickables.Remove(tick);
		}

		public void AddFixedTick(IFixedTickable tick)
		{
			_fixedTickables.Add(tick);
		}

		public void RemoveFixedTick(IFixedTickable tick)
		{
			_fixedTickables.Remove(tick);
		}

		public void AddLateTick(ILateTickable tick)
		{
			_lateTickables.Add(tick);
		}

		public void RemoveLateTick(ILateTickable tick)
		{
			_lateTickables.Remove(tick);
		}

		public void AddVariableTick(IVariableTickable tick)
		{
			_variableTickables.Add(tick);
		}

		public void RemoveVariableTick(IVariableTickable tick)
		{
			_variableTickables.Remove(tick);
		}

		internal void AddGizmoTick(IGizmoTicker gizmoTicker)
		{
			_gizmoTickables.Add(gizmoTicker);
		}

		internal void RemoveGizmoTick(IGizmoTicker gizmoTicker)
		{
			_gizmoTickables.Remove(gizmoTicker);
		}

		private void RemoveAny<T>(List<T> collection, Type type) where T : IBaseTicker
		{
			if (collection != null && collection.Count > 0)
			{
				for (int i = collection.Count - 1; i >= 0; i--)
				{
					T item = collection[i];

					// The match is on the exact runtime type, so instances of derived types stay
					// registered. The loop walks backwards so removals do not skip entries.
					if (item.GetType() == type)
					{
						collection.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// Applies the same type removal to all five lists, since a single object can be registered
		/// in several of them.
		/// </summary>
		internal void RemoveAny(Type type)
		{
			RemoveAny(_tickables, type);
			RemoveAny(_variableTickables, type);
			RemoveAny(_fixedTickables, type);
			RemoveAny(_lateTickables, type);
			RemoveAny(_gizmoTickables, type);
		}

		/// <summary>
		/// Empties all five lists but keeps them allocated, so registration can start again right
		/// away.
		/// </summary>
		public void Clear()
		{
			_tickables.Clear();
			_fixedTickables.Clear();
			_lateTickables.Clear();
			_variableTickables.Clear();
			_gizmoTickables.Clear();
		}
	}
}
