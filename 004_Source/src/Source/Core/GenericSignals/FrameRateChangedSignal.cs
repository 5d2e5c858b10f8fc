/*
 * Declares a signal type that carries a single float payload, which SignalsInstaller registers in
 * the container.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.GenericSignals {
 	public sealed class FrameRateChangedSignal : Signal<float>{ }
}
