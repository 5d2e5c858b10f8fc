/*
 * Reusable modal dialog with title, description, and OK, cancel and X buttons. Show fills in the
 * texts and picks which buttons are visible from MessageBoxType. It stores one callback for OK and
 * one for cancel, and the X button also triggers the cancel callback. Each button press plays its
 * sound, closes the box, then runs the stored callback. Initialize subscribes to
 * connection-failure, game-request-failure and reload signals, which open or close the box on
 * their own. OnDestroy removes the button listeners and unsubscribes from those signals.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Overlays
{
    public sealed class MessageBox : BaseDisplayable, IMessageBox, IInitialize
    {
        #region Serialized Fields
        /// <summary>
        /// Hidden in Awake so the box starts invisible. Show activates it last and Close hides it.
        /// </summary>
        [SerializeField]
        private GameObject _root;
        [SerializeField]
        private TextMeshProUGUI _titleText;
        [SerializeField]
        private TextMeshProUGUI _descriptionText;
        [SerializeField]
        private Button _okButton;
        [SerializeField]
        private Button _cancelButton;
        [SerializeField]
        private Button _xButton;
        [SerializeField]
        private TextMeshProUGUI _okButtonText;
        [SerializeField]
        private TextMeshProUGUI _cancelButtonText;
        [SerializeField]
        private AudioEvent _okButtonPressedSfx;
        [SerializeField]
        private AudioEvent _cancelButtonPressedSfx;
        #endregion

        #region Injected Services/Signals
        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject]
        private ConnectionFailedSignal ConnectionFailedSignal { get; set; }

        [Inject]
        private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        [Inject]
        private IAudioService AudioService { get; set; }
        #endregion

        private const string DefaultConfirmText = "CONFIRM";
        private const string DefaultCancelText = "CANCEL";

        /// <summary>
        /// Replaced on every Show, and either may be null. A box shown without callbacks just
        /// closes.
        /// </summary>
        private MessageCallbackHandler _okButtonCallback;
        private MessageCallbackHandler _cancelButtonCallback;

        public MessageBoxType Type { get; set; }

        /// <summary>
        /// Logs each missing reference. Listeners are added only to the buttons that exist, while
        /// Show later uses all of them without checks.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Check references
            if (!ReferenceEquals(_root, null))
            {
                _root.SetActive(false);
            }
            else
            {
                LogError("Root reference not set! GameObject: {0}", name);
            }
            if (_titleText == null)
            {
                LogError("Title reference not set! GameObject: {0}", name);
            }
            if (_descriptionText == null)
            {
                LogError("Description reference not set! GameObject: {0}", name);
            }
            if (_okButton != null)
            {
                _okButton.onClick.AddListener(OnOkButtonPressed);
            }
            else
            {
                LogError("Ok button reference not set! GameObject: {0}", name);
            }
            if (_cancelButton != null)
            {
                _cancelButton.onClick.AddListener(OnCancelButtonPressed);
            }
            else
            {
                LogError("Cancel button reference not set! GameObject: {0}", name);
            }
            if (_xButton != null)
            {
                // The X button shares the cancel handler, so closing with X plays the cancel sound
                // and runs the cancel callback.
                _xButton.onClick.AddListener(OnCancelButtonPressed);
            }
            else
            {
                LogError("Cancel button reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Uses null-conditional calls, so a signal that was not injected is skipped instead of
        /// throwing.
        /// </summary>
        public void Initialize()
        {
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
            ApplicationReloadSignal?.Register(OnApplicationReloaded);
        }

        /// <summary>
        /// Unregisters the same handlers Initialize registered, then drops the signal references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_okButton != null)
            {
                _okButton.onClick.RemoveListener(OnOkButtonPressed);
            }
            if (_cancelButton != null)
            {
                _cancelButton.onClick.RemoveListener(OnCancelButtonPressed);
            }
            if (_xButton != null)
            {
                _xButton.onClick.RemoveListener(OnCancelButtonPressed);
            }

            // Unregister signals
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);
            ApplicationReloadSignal?.UnRegister(OnApplicationReloaded);

            ApplicationReloadSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
        }

        /// <summary>
        /// Button visibility by type: Confirm shows only OK. ConfirmCancel shows OK and cancel.
        /// ConfirmX shows OK and X. ConfirmCancelX shows all three. X shows only the X button.
        /// Confirm and cancel labels default to CONFIRM and CANCEL.
        /// </summary>
        public void Show(string title, string description, MessageBoxType type = MessageBoxType.Confirm, string confirmText = DefaultConfirmText, string cancelText = DefaultCancelText, MessageCallbackHandler okCallback = null, MessageCallbackHandler cancelCallback = null)
        {
            _titleText.text = title;
            _descriptionText.text = description;

            _okButtonText.text = confirmText;
            _cancelButtonText.text = cancelText;

            Type = type;
            _okButton.gameObject.SetActive(type != MessageBoxType.X);
            _cancelButton.gameObject.SetActive(type == MessageBoxType.ConfirmCancelX || type == MessageBoxType.ConfirmCancel);
            _xButton.gameObject.SetActive(type == MessageBoxType.ConfirmCancelX || type == MessageBoxType.ConfirmX || type == MessageBoxType.X);

            _okButtonCallback = okCallback;
            _cancelButtonCallback = cancelCallback;

            Display(true);
            _root.SetActive(true);
        }

        /// <summary>
        /// The error message takes priority. A response with data but no error gets a generic text.
        /// A null response, or one without data or error, is treated as unreachable.
        /// </summary>
        public void ShowServerError(Response response)
        {
            string description = string.Empty;
            if (response?.Error != null)
            {
                description = response.Error.Message;
            }
            else if (response != null && response.HasData)
            {
                description = "An error occurred";
            }
            else
            {
                description = "Couldn't contact the server!";
            }

            Show("Error", description, okCallback: Close);
        }

        /// <summary>
        /// Any code other than NotFound or InternalError leaves the description empty, and the box
        /// still opens titled Error.
        /// </summary>
        public void ShowServerError(int errorCode)
        {
            string description = string.Empty;
            if (errorCode == APIConstants.NotFound)
            {
                description = "Search not found.";
            }
            else if (errorCode == APIConstants.InternalError)
            {
                description = "Server error encountered!";
            }

            Show("Error", description, okCallback: Close);
        }

        public void UpdateDescription(string description)
        {
            _descriptionText.text = description;
        }

        /// <summary>
        /// new hides the base Close, so a call through a BaseDisplayable reference runs the base
        /// version, not this one.
        /// </summary>
        public new void Close()
        {
            if (_root != null)
            {
                _root.SetActive(false);
            }
            Display(false);
        }

        /// <summary>
        /// The callback runs after Close, so a callback that calls Show again is not undone by the
        /// close.
        /// </summary>
        public void Cancel()
        {
            AudioService.Play(_cancelButtonPressedSfx);

            Close();
            _cancelButtonCallback?.Invoke();
        }

        #region Events
        private void OnCancelButtonPressed()
        {
            Cancel();
        }

        /// <summary>
        /// Same order as Cancel: sound, close, then callback.
        /// </summary>
        private void OnOkButtonPressed()
        {
            AudioService.Play(_okButtonPressedSfx);

            Close();
            _okButtonCallback?.Invoke();
        }

        /// <summary>
        /// Going back to Boot, where the player logs in, dismisses any open dialog.
        /// </summary>
        private void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            if (sceneLocation == SceneLocation.Boot)
            {
                Close();
            }
        }

        /// <summary>
        /// Ignores the status and message it receives and shows a fixed text. Both callbacks are
        /// null, so any button only closes the box.
        /// </summary>
        private void OnConnectionFailed(Neon.Core.Client.ConnectionStatus connectionStatus, string message)
        {
            Show("Failed to connect", "Failed to connect to game server", okCallback: null);
        }

        /// <summary>
        /// A null message shows nothing.
        /// </summary>
        private void OnRequestingGameFailed(string errorMessage)
        {
            if (errorMessage != null)
            {
                Show("Failed to connect", errorMessage, okCallback: null);
            }
        }
        #endregion
    }
}
