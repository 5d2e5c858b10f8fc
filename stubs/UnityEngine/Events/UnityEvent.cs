// Stand-in for Unity's UnityEvent (the engine is not served by any registry): keeps its listeners and invokes them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			_listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			_listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction listener in _listeners.ToArray())
			{
				listener?.Invoke();
			}
		}
	}
}
