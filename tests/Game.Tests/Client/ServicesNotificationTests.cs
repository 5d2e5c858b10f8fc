/*
 * Checks that LocalNotificationsInstaller binds a working LocalNotificationService, that a
 * notification is keyed by its type while scheduled, and that a notification action reaches its
 * signal.
 */
using System;
using Game.Tests.Foundation;
using Source.Core.LocalNotifications;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class ServicesNotificationTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        private static LocalNotificationService Install(Container container)
        {
            // The installer needs its prefab field filled before InstallBindings, which binds the
            // service the container then returns.
            LocalNotificationService prefab = FrameLoop.CreatePrefab("LocalNotifications", typeof(LocalNotificationService)).GetComponent<LocalNotificationService>();
            var installer = new GameObject("Installer").AddComponent<LocalNotificationsInstaller>();
            EngineState.SetField(installer, "_localNotificationsPrefab", prefab);
            installer.InstallBindings(container);
            return container.Get<LocalNotificationService>();
        }

        [Fact]
        public void NotificationIsScheduledByTypeUntilCancelled()
        {
            LocalNotificationService service = Install(new Container());
            DateTime before = DateTime.UtcNow;

            int id = service.ScheduleNotification(LocalNotificationType.BountyReady, "Bounty", "Your bounty is ready", 3600);

            // The returned ID is the notification type's value, so one ID exists per type.
            Assert.Equal((int)LocalNotificationType.BountyReady, id);
            // The scheduled time must lie 3600 seconds after a moment between the calls before and
            // after scheduling.
            Assert.InRange(LocalNotification.Scheduled[id], before.AddSeconds(3600), DateTime.UtcNow.AddSeconds(3600));

            service.CancelNotification(LocalNotificationType.BountyReady);

            // Cancelling by type removes the entry under that same ID.
            Assert.False(LocalNotification.Scheduled.ContainsKey(id));
        }

        [Fact]
        public void NotificationActionReachesItsSignal()
        {
            var container = new Container();
            LocalNotificationService service = Install(container);
            string received = null;
            container.Get<NotificationActionSignal>().Register(identifier => received = identifier);

            // The identifier passed to OnAction reaches NotificationActionSignal unchanged.
            service.OnAction("open_bounty");

            Assert.Equal("open_bounty", received);
        }
    }
}
