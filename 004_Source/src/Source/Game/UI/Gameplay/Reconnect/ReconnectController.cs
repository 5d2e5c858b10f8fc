/*
 * Ties connection signals to the reconnect dialog. The constructor registers a handler on each of
 * three signals: the dialog fades in while reconnecting, fades out once reconnected, and has its
 * GameObject deactivated on disconnect. Dispose unregisters the handlers and drops all references;
 * each handler checks the dialog for null, so after that they do nothing.
 */
using Neon.Core.Client;
using Source.Core.NeonService;
using SYBEVAN.Logging;
using System;

namespace Source.Game.UI.Gameplay.Reconnect
{
    public sealed class ReconnectController : IDisposable
    {
        private ReconnectDialog _popUp;
        private ReconnectingSignal _reconnectingSignal;
        private ReconnectedSignal _reconnectedSignal;
        private DisconnectedSignal _disconnectedSignal;

        private ISBMLog _logger;

        public ReconnectController(
            ISBMLog logger,
            ReconnectDialog popUp,
            ReconnectingSignal reconnectingSignal, 
            ReconnectedSignal reconnectedSignal,
            DisconnectedSignal disconnectedSignal)
        {
            _logger = logger;
            _popUp = popUp;
            _reconnectingSignal = reconnectingSignal;
            _reconnectedSignal = reconnectedSignal;
            _disconnectedSignal = disconnectedSignal;

            // A missing dialog is logged but not fatal, since every handler checks it for null.
            if (_popUp == null)
            {
                _logger.LogError("_popUp is null!");
            }

            // Each signal is checked on its own, so one missing signal is logged while the others
            // still register.
            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.Register(OnReconnecting);
            }
            else
            {
                _logger.LogError("_reconnectingSignal is null!");
            }

            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.Register(OnReconnected);
            }
            else
            {
                _logger.LogError("_reconnectedSignal is null!");
            }

            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.Register(OnDisconnected);
            }
            else
            {
                _logger.LogError("_disconnectedSignal is null!");
            }
        }

        public void Dispose()
        {
            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.UnRegister(OnReconnecting);
            }
            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.UnRegister(OnReconnected);
            }
            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.UnRegister(OnDisconnected);
            }
            // Clearing the references after unregistering lets a second Dispose call pass through
            // harmlessly, because every unregister is null-guarded.
            _popUp = null;
            _reconnectingSignal = null;
            _reconnectedSignal = null;
            _disconnectedSignal = null;
        }

        private void OnReconnecting()
        {
            if (_popUp != null)
            {
                _popUp.Display(true);
            }
        }

        private void OnReconnected()
        {
            if (_popUp != null)
            {
                _popUp.Display(false);
            }
        }

        /// <summary>
        /// Unlike OnReconnected, this hides the dialog at once by deactivating its GameObject
        /// instead of fading it. Status and message are not used.
        /// </summary>
        private void OnDisconnected(ConnectionStatus status, string message)
        {
            if (_popUp != null)
            {
                _popUp.gameObject.SetActive(false);
            }
        }
    }
}
