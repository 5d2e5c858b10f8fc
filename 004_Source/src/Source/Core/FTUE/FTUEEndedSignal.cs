/*
 * A signal type with no parameters, registered by FTUEInstaller; it carries no data.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.FTUE
{
    public class FTUEEndedSignal : Signal
    {
    }
}
