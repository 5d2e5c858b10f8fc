/*
 * Base for the DI contexts: InstallInject runs InstallBindings before Inject, so bindings exist
 * before anything is injected. On destroy each serialized component is removed from the ticker.
 */
namespace SYBEVAN.DependencyInjection.Context
{
	using Installers;
	using System.Collections.Generic;
	using Tickers;
	using UnityEngine;

	/// <summary>
	/// Handles the installation of bindings and component injection
	/// </summary>
	public abstract class Context : SYBEVANBehaviour
	{
		[SerializeField]
		protected List<MonoInstaller> _installers;
		[SerializeField]
		protected List<MonoBehaviour> _components;

		protected abstract void InstallBindings();
		protected abstract void Inject();

		protected void InstallInject()
		{
			InstallBindings();
			Inject();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_ticker != null && _components != null && _components.Count > 0)
			{
				for (int i = 0; i < _components.Count; i++)
				{
					// Components that don't implement IBaseTicker reach Remove as null through the
					// as-cast.
					_ticker.Remove(_components[i] as IBaseTicker);
				}
			}
		}
	}
}
