/*
 * Menu button for the store that refuses to open while the client is connected to a match or while
 * a game request is pending, showing a short blocking message instead. Three injected signals keep
 * the _isJoiningGame flag current: a game request sets it, and a connection failure or a failed
 * request clears it. Initialize registers the handlers, and Dispose unregisters them and then
 * drops every injected reference, so Dispose has to come after Initialize.
 */
using NorviRio.Core;
using System;
using Neon.Core.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using Source.Core.WebServices;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    public sealed class StoreNavButton : MenusNavButton, IDisposable
    {
        /// <summary>
        /// Set only by OnRequestingGame and cleared only by the two failure handlers.
        /// </summary>
        private bool _isJoiningGame;
        [Inject] private IArmajetClientService ArmajetClientService { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }
        [Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
        [Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // Each signal is null-checked, so a missing binding skips that subscription instead of
            // throwing; Dispose repeats the same checks.
            if (RequestingGameSignal  != null) RequestingGameSignal.Register(OnRequestingGame);
            if (ConnectionFailedSignal != null) ConnectionFailedSignal.Register(OnConnectionFailed);
            if (RequestingGameFailedSignal != null) RequestingGameFailedSignal.Register(OnRequestingGameFailed);
        }

        public void Dispose()
        {
            if (RequestingGameSignal  != null) RequestingGameSignal.UnRegister(OnRequestingGame);
            if (ConnectionFailedSignal != null) ConnectionFailedSignal.UnRegister(OnConnectionFailed);
            if (RequestingGameFailedSignal != null) RequestingGameFailedSignal.UnRegister(OnRequestingGameFailed);

            ArmajetClientService = null;
            BlockingMessage = null;
            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
        }
        
        /// <summary>
        /// The connected check comes first, so a connected client always gets the in-match message
        /// even if a join is also pending. The base class handles the press only when both checks
        /// pass.
        /// </summary>
        protected override void OnButtonPressed()
        {
            if (ArmajetClientService.Connected)
            {
                BlockingMessage.Display("Store not available while in-match!", 1.5f);
                return;
            }

            if (_isJoiningGame)
            {
                BlockingMessage.Display("Store not available while joining a match!", 1.5f);
                return;
            }

            base.OnButtonPressed();
        }
        
        private void OnRequestingGame()
        {
            _isJoiningGame = true;
        }

        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            _isJoiningGame = false;
        }

        private void OnRequestingGameFailed(string message)
        {
            _isJoiningGame = false;
        }
    }
}
