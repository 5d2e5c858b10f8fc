using System;
using System.Collections.Concurrent;

namespace SYBEVAN.Dispatching
{
	/// <summary>
	/// Hands callbacks from any thread to the main loop: Dispatch queues, Update runs what was queued.
	/// </summary>
	public sealed class CallbackDispatcher
	{
		/// <summary>
		/// Callbacks waiting for the next Update, in the order they were dispatched.
		/// </summary>
		private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

		/// <summary>
		/// Queues a callback; safe to call from any thread.
		/// </summary>
		public void Dispatch(Action action)
		{
			if (action != null)
			{
				_queue.Enqueue(action);
			}
		}

		/// <summary>
		/// Runs the callbacks queued before this call, on the calling (main) thread. Callbacks they
		/// dispatch wait for the next Update; if one throws, the ones after it stay queued.
		/// </summary>
		public void Update()
		{
			int count = _queue.Count;
			for (int i = 0; i < count && _queue.TryDequeue(out Action action); i++)
			{
				action();
			}
		}
	}
}
