/*
 * Lets the player type a room code and join a custom game through the Neon service. A click checks
 * only the code's length before asking the service to connect. Three injected signals then drive
 * the join button: it is disabled while a game is being requested and re-enabled when the
 * connection or the request fails. A request failure is also passed on through
 * JoinCustomGameFailedSignal. Initialize registers the signal handlers, and OnDestroy unregisters
 * them before clearing every injected reference.
 */
using Neon.Core.Client;
using Source.Core.NeonService;
using Source.Core.WebServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.CustomGames
{
    public sealed class JoinCustomGameController : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Codes are checked only by character count. For example, "AB12" (4 characters) is
        /// rejected locally with ClientValidationErrorText, while any 5-character text is sent to
        /// the service.
        /// </summary>
        private const int ValidRoomCodeLength = 5;
        private const string ClientValidationErrorText = "This game key is not valid";
        #region Dependency Injections

        [Inject]
        private INeonService NeonService { get; set; }
        [Inject]
        private RequestingGameSignal RequestingGameSignal { get; set; }
        [Inject]
        private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject]
        private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
        [Inject]
        private UnityEngine.UI.BlockingMessage Message { get; set; }
        [Inject]
        private JoinCustomGameFailedSignal JoinedCustomGameFailedSignal { get; set; }
        #endregion
        [SerializeField]
        private TMP_InputField _codeEntry = null;
        [SerializeField]
        private Button _joinGameButton = null;

        protected sealed override void Awake()
        {
            base.Awake();
            // The same method group is removed in OnDestroy, so the button never keeps a handler
            // on a destroyed controller.
            if (_joinGameButton != null) { _joinGameButton.onClick.AddListener(OnJoinGameClicked); }
        }
        public void Initialize()
        {
            // Each registration is null-conditional, so a signal that was not injected just leaves
            // its handler unregistered; OnDestroy guards UnRegister the same way.
            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
        }
        private void OnEnable()
        {
            // The field is cleared on every enable, so a code typed earlier does not survive
            // reopening the menu.
            _codeEntry.text = string.Empty;
            // Focus is requested from a coroutine that waits for the end of the frame, not
            // directly inside OnEnable.
            StartCoroutine(DelayedOnEnable());
        }
        private System.Collections.IEnumerator DelayedOnEnable()
        {
            yield return new WaitForEndOfFrame();
            _codeEntry.ActivateInputField();
        }
        protected sealed override void OnDestroy()
        {
            base.OnDestroy();
            if (_joinGameButton != null) { _joinGameButton.onClick.RemoveListener(OnJoinGameClicked); }
            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            // References are cleared only after unregistering, because UnRegister needs the signal
            // instances.
            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
            NeonService = null;
            JoinedCustomGameFailedSignal = null;
            Message = null;
        }
        private void OnJoinGameClicked()
        {
            if (_codeEntry.text.Length != ValidRoomCodeLength)
            {
                // Too short or too long: the message is shown and no connection is attempted, so
                // the button's interactable state is unchanged.
                Message.Display(ClientValidationErrorText, 1.5f);
                return;
            }
            // The button is not disabled here. That happens only when RequestingGameSignal fires.
            NeonService.ConnectWithRoomCode(_codeEntry.text, null);
        }
        private void OnRequestingGame()
        {
            // Disables the button while a request is pending, which blocks a second join from a
            // repeated click.
            if (_joinGameButton != null) { _joinGameButton.interactable = false; }
        }
        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            // Re-enables the button so the player can try another code.
            if (_joinGameButton != null) { _joinGameButton.interactable = true; }
        }
        private void OnRequestingGameFailed(string message)
        {
            if (_joinGameButton != null) { _joinGameButton.interactable = true; }
            // Other listeners learn of the failure through this signal. It is skipped if the
            // signal was never injected or has been cleared by OnDestroy.
            JoinedCustomGameFailedSignal?.Fire();
        }
    }

    /// <summary>
    /// Parameterless signal fired by JoinCustomGameController when requesting a game fails.
    /// </summary>
    public sealed class JoinCustomGameFailedSignal : Signal { }
}
