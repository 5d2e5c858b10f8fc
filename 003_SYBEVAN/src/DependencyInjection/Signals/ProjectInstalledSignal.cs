/*
 * Parameterless signal type whose listeners run when Fire is called.
 */
namespace SYBEVAN.DependencyInjection.Signals
{
	public sealed class ProjectInstalledSignal : Signal { }
}
