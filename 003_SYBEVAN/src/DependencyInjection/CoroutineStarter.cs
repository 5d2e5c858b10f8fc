/*
 * Persistent component that passes Unity's coroutine start and stop calls through ICoroutine as
 * explicit interface members, so callers need no MonoBehaviour of their own.
 */
using System.Collections;
using UnityEngine;

namespace SYBEVAN.DependencyInjection
{
	public sealed class CoroutineStarter : SYBEVANBehaviour, ICoroutine
	{
		protected override void Awake()
		{
			// Overrides Awake without calling base.Awake, so the inherited Transform stays null
			// here.
			DontDestroyOnLoad(this);
		}

		#region IDisposable
		public void Dispose()
		{
			
		}
		#endregion

		#region ICoroutine
		Coroutine ICoroutine.StartCoroutine(IEnumerator coroutine)
		{
			return StartCoroutine(coroutine);
		}

		void ICoroutine.StopCoroutine(IEnumerator routine)
		{
			StopCoroutine(routine);
		}

		void ICoroutine.StopCoroutine(Coroutine routine)
		{
			StopCoroutine(routine);
		}

		void ICoroutine.StopAllCoroutines()
		{
			StopAllCoroutines();
		}
		#endregion
		
	}
}
