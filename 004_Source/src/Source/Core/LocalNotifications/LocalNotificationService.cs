/*
 * Unity component that schedules and cancels device-local notifications and passes notification
 * action identifiers on to the rest of the game. Every notification it schedules uses the same
 * appearance and behaviour settings from the serialized fields below. The LocalNotificationType
 * value, cast to int, serves as the notification id, so scheduling and cancelling by type refer to
 * the same id. OnAction fires the injected NotificationActionSignal with the identifier. After
 * Dispose clears that signal, actions are dropped.
 */
using JetBrains.Annotations;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using System;
using UnityEngine;

namespace Source.Core.LocalNotifications
{
    public sealed class LocalNotificationService : SYBEVANBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// Shared by every scheduled notification and passed unchanged to
        /// LocalNotification.SendNotification, like the sound, vibrate, lights, icon, sound path
        /// and channel fields below.
        /// </summary>
        [SerializeField]
        private Color32 BackgroundColor = new Color32(0xff, 0x44, 0x44, 0xff);

        [SerializeField]
        private bool HasSound = true;

        [SerializeField]
        private bool HasVibrate = true;

        [SerializeField]
        private bool HasLights = true;

        [SerializeField]
        private string IconPath = "app_icon";

        [SerializeField]
        private string SoundPath = string.Empty;

        [SerializeField]
        private string Channel = "default";

        private NotificationActionSignal _notificationActionSignal;

        /// <summary>
        /// The injected setter stores its value in _notificationActionSignal. That field is the
        /// signal that OnAction fires.
        /// </summary>
        [Inject]
        public NotificationActionSignal ApplicationResumedSignal
        {
            set => _notificationActionSignal = value;
        }

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();
        }
        #endregion

        #region IInitialize
        /// <summary>
        /// Injection must run before this check, so a missing binding shows up here as a logged
        /// error rather than an exception.
        /// </summary>
        public void Initialize()
        {
            if (_notificationActionSignal is null)
            {
                LogError("_notificationActionSignal is null!");
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Once the field is null, OnAction quietly ignores any later action.
        /// </summary>
        public void Dispose()
        {
            _notificationActionSignal = null;
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns whatever SendNotification returns. The delay is converted to a TimeSpan, so
        /// secondsFromNow = 90 becomes 1 minute 30 seconds.
        /// </summary>
        public int ScheduleNotification(LocalNotificationType type, string title, string message, int secondsFromNow)
        {
            Log($"Scheduled Notification [{type}]: {title}: {message} ({secondsFromNow} seconds from now)");

            TimeSpan timeSpan = TimeSpan.FromSeconds(secondsFromNow);
            return LocalNotification.SendNotification((int) type, timeSpan, title, message, BackgroundColor, HasSound, HasVibrate, HasLights, IconPath, SoundPath, Channel);
        }

        public void CancelNotification(LocalNotificationType type)
        {
            Log($"Cancelled Notification [{type}]");

            // Uses the same int cast as ScheduleNotification, so it targets the notification
            // scheduled under this type.
            LocalNotification.CancelNotification((int) type);
        }

        /// <summary>
        /// UsedImplicitly tells JetBrains analysis that this method is reached without a visible
        /// call site. Nothing happens if the signal is null.
        /// </summary>
        [UsedImplicitly]
        public void OnAction(string identifier)
        {
            if (_notificationActionSignal != null)
            {
                Log($"Action Triggered: {identifier}");

                _notificationActionSignal.Fire(identifier);
            }
        }
        #endregion
    }
}
