/*
 * Declares two signal types: one carrying a bool pause state, and one carrying the SceneLocation
 * to reload into.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.Scenes;

namespace Source.Core.Connectivity
{
	public sealed class ApplicationPausedSignal : Signal<bool> { }
	
	public sealed class ApplicationReloadSignal : Signal<SceneLocation> { }
}
