// Stand-in for Unity's Coroutine (the engine is not served by any registry): one running routine, stepped by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly string _methodName;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();

		internal bool _done;

		/// <summary>Which phase of the frame may resume it, and when it is ready.</summary>
		internal CoroutinePhase _phase;
		internal Func<bool> _ready;
		internal int _waitFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			_owner = owner;
			_routine = routine;
			_methodName = methodName;
			_stack.Push(routine);
		}

		/// <summary>Runs the routine until its next yield, then records what it waits for.</summary>
		internal void Step()
		{
			// A nested routine that ends in the call that yielded it resumes its parent no earlier than the next frame.
			bool pushed = false;
			while (!_done)
			{
				IEnumerator top = _stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					_done = true;
					return;
				}

				if (_done)
				{
					return;
				}

				if (!moved)
				{
					_stack.Pop();
					if (_stack.Count == 0)
					{
						_done = true;
						return;
					}
					if (pushed)
					{
						SetWait(null);
						return;
					}
					continue;
				}

				object yielded = top.Current;
				if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
				{
					_stack.Push(nested);
					pushed = true;
					continue;
				}

				SetWait(yielded);
				return;
			}
		}

		private void SetWait(object yielded)
		{
			_waitFrame = Time.frameCount;
			switch (yielded)
			{
				case WaitForSeconds seconds:
				{
					float resumeAt = Time.time + seconds._seconds;
					_phase = CoroutinePhase.Update;
					_ready = () => Time.time >= resumeAt;
					break;
				}
				case WaitForEndOfFrame _:
					_phase = CoroutinePhase.EndOfFrame;
					_ready = () => true;
					break;
				case WaitForFixedUpdate _:
					_phase = CoroutinePhase.FixedUpdate;
					_ready = () => true;
					break;
				case Coroutine other:
					_phase = CoroutinePhase.Update;
					_ready = () => other._done;
					break;
				case AsyncOperation operation:
					_phase = CoroutinePhase.Update;
					_ready = () => operation.isDone;
					break;
				case CustomYieldInstruction custom:
					_phase = CoroutinePhase.Update;
					_ready = () => !custom.keepWaiting;
					break;
				default:
					_phase = CoroutinePhase.Update;
					_ready = null;
					break;
			}
		}

		/// <summary>Ready in this phase: a plain yield waits at least one frame.</summary>
		internal bool IsReady(CoroutinePhase phase)
		{
			if (_done || _phase != phase) return false;
			if (phase == CoroutinePhase.Update && _waitFrame >= Time.frameCount) return false;
			return _ready == null || _ready();
		}
	}
}
