/*
 * Shows or hides an alert marker depending on whether the alert service holds any alert of the
 * configured types. It keeps the marker current by listening to alert additions and removals while
 * enabled. Subscribing waits for Initialize, since the injected service may be absent when Unity
 * first calls OnEnable.
 */
using Source.Core.Caches;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public class AutoRefreshingAlertUI : SYBEVANBehaviour, IInitialize
    {
        [SerializeField]
        private GameObject _alertLayout;
        [SerializeField]
        private AlertType[] _alertTypes;
        protected bool _isInitialized = false;

        [Inject]
        protected AlertService AlertService { get; set; }

        /// <summary>
        /// If the object was already enabled, OnEnable ran before injection and did nothing, so it
        /// is replayed here to refresh and subscribe.
        /// </summary>
        public virtual void Initialize()
        {
            _isInitialized = true;

            if (isActiveAndEnabled)
            {
                OnEnable();
            }
        }

        protected virtual void OnEnable()
        {
            if (_isInitialized == true)
            {
                RefreshAlert();

                AlertService.AlertAdded += OnAlertAddedOrRemoved;
                AlertService.AlertRemoved += OnAlertAddedOrRemoved;
            }
        }

        /// <summary>
        /// Unsubscribes on every disable so events stop reaching a disabled view; the null check
        /// covers a disable before injection.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (AlertService != null)
            {
                AlertService.AlertAdded -= OnAlertAddedOrRemoved;
                AlertService.AlertRemoved -= OnAlertAddedOrRemoved;
            }
        }

        protected void RefreshAlert()
        {
            if (_alertLayout == null)
            {
                return;
            }

            _alertLayout.SetActive(HasAnyAlerts());
        }

        /// <summary>
        /// True as soon as one configured type has an alert; an empty type list gives false.
        /// </summary>
        protected virtual bool HasAnyAlerts()
        {
            bool hasAlert = false;
            for (int typeIndex = 0; typeIndex < _alertTypes.Length; typeIndex++)
            {
                hasAlert = AlertService.HasAnyAlertsOfType(_alertTypes[typeIndex]);
                if (hasAlert) break;
            }
            return hasAlert;
        }

        private bool HasMatchingAlert(AlertType type)
        {
            bool hasMatch = false;
            // Only refresh if we match an alert, otherwise cache isn't relevant to this UI
            for (int typeIndex = 0; typeIndex < _alertTypes.Length; typeIndex++)
            {
                if (_alertTypes[typeIndex] == type)
                {
                    hasMatch = true;
                    break;
                }
            }
            return hasMatch;
        }

        /// <summary>
        /// Events for types not in the configured list leave the marker as it is.
        /// </summary>
        private void OnAlertAddedOrRemoved(AlertType type, int id)
        {
            if(HasMatchingAlert(type) == true)
            {
                RefreshAlert();
            }
        }
    }
}
