/*
 * Signal with a single string payload; all behavior comes from Signal<string>.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ThirdParty
{
    public sealed class PushNotificationOpenedEvent : Signal<string>
    {
        public PushNotificationOpenedEvent()
        {
        }
    }
}
