/*
 * Registers the notification service, created from the serialized prefab and marked NonLazy. It
 * also binds NotificationActionSignal to itself, which supplies the service's injected signal.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.LocalNotifications
{
    public sealed class LocalNotificationsInstaller : MonoInstaller
    {
        /// <summary>
        /// The prefab instantiated for the LocalNotificationService binding.
        /// </summary>
        [SerializeField]
        private LocalNotificationService _localNotificationsPrefab;

        #region MonoInstaller
        public override void InstallBindings(IContainer container)
        {
            // Services
            container.Bind<LocalNotificationService>().AsPrefab(_localNotificationsPrefab).NonLazy();

            // Signals
            container.BindSelf<NotificationActionSignal>();
        }
        #endregion
    }
}
