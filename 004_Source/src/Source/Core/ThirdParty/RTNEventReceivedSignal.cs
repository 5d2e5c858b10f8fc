/*
 * Signal carrying a string and an object; all behavior comes from Signal<string, object>.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ThirdParty
{
    public sealed class RTNEventReceivedSignal : Signal<string, object>
    {
        public RTNEventReceivedSignal()
        {
        }
    }
}
