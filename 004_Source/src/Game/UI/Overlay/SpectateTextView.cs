/*
 * Shows or hides a spectate overlay in response to gameplay signals. Initialize subscribes to the
 * UI-state and join-granted signals, and hides the whole object at once while FTUEService.IsActive
 * is true. Dispose unsubscribes and drops the injected references. The object is visible only in
 * the Pending and Spectating states, and a granted join hides only the serialized child object.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.UI.Overlay
{
    public sealed class SpectateTextView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// This is the child object hidden on a granted join. Nothing in this class turns it back
        /// on, even when a later state change shows the parent.
        /// </summary>
        [SerializeField]
        GameObject _spectateTextObject;

        [Inject]
        GameplayUIStateChangeSignal StateChangeSignal { get; set; }

        [Inject]
        JoinRequestGrantedSignal JoinRequestGranted { get; set; }

        [Inject]
        FTUEService FTUEService { get; set; }

        public void Initialize()
        {
            StateChangeSignal?.Register(OnStateChangeSignal);
            JoinRequestGranted?.Register(JoinRequestGrantedHandler);

            if (FTUEService?.IsActive == true)
            {
                gameObject.SetActive(false);
            }
        }

        public void Dispose()
        {
            StateChangeSignal?.UnRegister(OnStateChangeSignal);
            JoinRequestGranted?.UnRegister(JoinRequestGrantedHandler);
            StateChangeSignal = null;
            JoinRequestGranted = null;
            FTUEService = null;
        }

        private void OnStateChangeSignal(GameplayUIState state)
        {
            if (FTUEService?.IsActive == true)
            {
                return;
            }

            // Unity's overloaded null check also skips an object already destroyed when a signal
            // arrives.
            if (gameObject != null)
            {
                gameObject.SetActive(state == GameplayUIState.Pending || state == GameplayUIState.Spectating);
            }
        }

        private void JoinRequestGrantedHandler(int localPlayerID)
        {
            if (_spectateTextObject != null)
            {
                _spectateTextObject.SetActive(false);
            }
        }
    }
}
