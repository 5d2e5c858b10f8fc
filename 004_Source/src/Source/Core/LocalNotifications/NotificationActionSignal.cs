/*
 * Signal with one string payload: the action identifier that LocalNotificationService.OnAction
 * fires.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.LocalNotifications
{
    public class NotificationActionSignal : Signal<string> { }
}
