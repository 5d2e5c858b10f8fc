// Stand-in for Unity's AsyncOperation (the engine is not served by any registry): finishes when the frame loop completes the work it stands for.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> _completed;

		public bool isDone { get; private set; }

		public float progress { get; internal set; }

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone) value(this);
				else _completed += value;
			}
			remove => _completed -= value;
		}

		internal void Complete()
		{
			if (isDone) return;
			progress = 1f;
			isDone = true;
			Action<AsyncOperation> handler = _completed;
			_completed = null;
			handler?.Invoke(this);
		}
	}
}
