// Stand-in for Unity's MonoBehaviour (the engine is not served by any registry): the frame loop calls its Awake/OnEnable/Start/Update/LateUpdate/FixedUpdate/OnDisable/OnDestroy by name, and it runs coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// Lifecycle state, kept by the frame loop.
		internal bool _awakeCalled;
		internal bool _enableCalled;
		internal bool _startCalled;
		internal bool _startQueued;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message) => Debug.Log(message);

		// Coroutines
		// ----------
		public Coroutine StartCoroutine(IEnumerator routine) => FrameLoop.StartCoroutine(this, routine, null);

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = MessageCache.InvokeEnumerator(this, methodName, value);
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return FrameLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) => FrameLoop.StopCoroutine(this, routine);

		public void StopCoroutine(IEnumerator routine) => FrameLoop.StopCoroutine(this, routine);

		public void StopCoroutine(string methodName) => FrameLoop.StopCoroutine(this, methodName);

		public void StopAllCoroutines() => FrameLoop.StopAllCoroutines(this);

		// Invoke
		// ------
		public void Invoke(string methodName, float time) => FrameLoop.ScheduleInvoke(this, methodName, time, -1f);

		public void InvokeRepeating(string methodName, float time, float repeatRate) => FrameLoop.ScheduleInvoke(this, methodName, time, repeatRate);

		public void CancelInvoke() => FrameLoop.CancelInvoke(this, null);

		public void CancelInvoke(string methodName) => FrameLoop.CancelInvoke(this, methodName);

		public bool IsInvoking() => FrameLoop.IsInvoking(this, null);

		public bool IsInvoking(string methodName) => FrameLoop.IsInvoking(this, methodName);
	}
}
