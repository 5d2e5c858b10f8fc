/*
 * Reacts to the "self-online" real-time event, which the message text presents as another device
 * logging in with the same account. The constructor stores its services, logs an error for each
 * null one and registers OnRTNEventReceived with the event signal. Dispose unregisters the handler
 * and drops every reference. On the event, the handler disconnects _neonService when
 * _clientService reports a connection, then opens a message box whose confirm action fires the
 * reload signal to return to the Boot scene.
 */
using SYBEVAN.Logging;
using System;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.ThirdParty;
using Source.Core.ArmajetClientService;

namespace Source.Game.UI.Menus
{
    public sealed class SelfOnlineController : IDisposable
    {
        private SYBEVAN.Logging.ISBMLog _logger;
        private Source.Core.Connectivity.ApplicationReloadSignal _applicationReloadSignal;
        private Source.Core.ThirdParty.RTNEventReceivedSignal _rtnEventReceivedSignal;
        private Source.Core.Overlays.IMessageBox _messageBox;
        private Source.Core.NeonService.INeonService _neonService;
        private Source.Core.ArmajetClientService.IArmajetClientService _clientService;

        public SelfOnlineController(
            SYBEVAN.Logging.ISBMLog logger,
            Source.Core.Connectivity.ApplicationReloadSignal applicationReloadSignal,
            Source.Core.ThirdParty.RTNEventReceivedSignal rtnEventReceivedSignal,
            Source.Core.Overlays.IMessageBox messageBox,
            Source.Core.NeonService.INeonService neonService,
            Source.Core.ArmajetClientService.IArmajetClientService clientService)
        {
            _logger = logger;
            _applicationReloadSignal = applicationReloadSignal;
            _rtnEventReceivedSignal = rtnEventReceivedSignal;
            _messageBox = messageBox;
            _neonService = neonService;
            _clientService = clientService;

            // A null dependency is only logged, never thrown. The event handler checks each
            // service before using it.
            if (_applicationReloadSignal == null)
            {
                _logger.LogError($"{nameof(_applicationReloadSignal)} is null!");
            }


            // Registration happens only when the signal exists, and Dispose unregisters under the
            // same check.
            if (_rtnEventReceivedSignal != null)
            {
                _rtnEventReceivedSignal.Register(OnRTNEventReceived);
            }
            else
            {
                _logger.LogError($"{nameof(_rtnEventReceivedSignal)} is null!");
            }

            if (_messageBox == null)
            {
                _logger.LogError($"{nameof(_messageBox)} is null!");
            }

            if (_neonService == null)
            {
                _logger.LogError($"{nameof(_neonService)} is null!");
            }

            if (_clientService == null)
            {
                _logger.LogError($"{nameof(_clientService)} is null!");
            }
        }

        public void Dispose()
        {
            if(_rtnEventReceivedSignal != null)
            {
                _rtnEventReceivedSignal.UnRegister(OnRTNEventReceived);
            }

            _logger = null;
            _applicationReloadSignal = null;
            _rtnEventReceivedSignal = null;
            _messageBox = null;
            _neonService = null;
            _clientService = null;
        }

        private void OnRTNEventReceived(string eventType, object eventData)
        {
            // Any other event type is ignored.
            if(eventType == "self-online")
            {
                // The disconnect happens before the message box opens, so the session is dropped
                // whether or not the player confirms.
                if(_clientService != null && _clientService.Connected)
                {
                    if(_neonService != null)
                    {
                        _neonService.Disconnect();
                    }
                }
      
                if (_messageBox != null)
                {
                    // Only the confirm choice has a callback, which reloads to SceneLocation.Boot.
                    // Cancel passes null.
                    _messageBox.Show("ACCOUNT ALERT", "Another device has logged in with your account.\nYou can only be online with one device at a time.", MessageBoxType.Confirm, "RESTART", "CANCEL", () =>
                    {
                        // The field is read when the player answers, not when the box opens, so
                        // this check covers a Dispose that ran in between.
                        if(_applicationReloadSignal != null)
                        {
                            _applicationReloadSignal.Fire(SceneLocation.Boot);
                        }
                    }, null);
                }
            }
        }
    }
}
