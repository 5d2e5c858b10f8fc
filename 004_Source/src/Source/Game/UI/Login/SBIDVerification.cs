/*
 * Drives a two-step account screen built on OtherMenu. Awake hooks up the buttons and the e-mail
 * entry, Initialize picks log in or registration from the injected context and opens the e-mail
 * step, and Dispose unhooks them and drops the injected services. Sending a code validates and
 * stores the address and calls AccountService; a successful reply switches to the code step, and
 * verifying sends the stored address, the code and the remember-me choice. Input errors and server
 * failures are reported through BlockingMessage.
 */
using Source.Core.Account;
using Source.Core.Connectivity;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Game.UI.OtherMenus;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
    /// <summary>
    /// The MIDATOR ID step: the player enters an e-mail address, the server mails a code for a log
    /// in or a registration, and the code entered here verifies it. A verified log in reloads the
    /// game into that account; a registration reloads only when the context asks for it.
    /// </summary>
    public sealed class SBIDVerification : OtherMenu
    {
        private const string LogInTitle = "LOG IN";
        private const string RegisterTitle = "REGISTER";
        /// <summary>
        /// Input and verification messages go through ShowMessage, which logs them as warnings when
        /// no BlockingMessage was injected.
        /// </summary>
        private const string InvalidEmailMessage = "Please enter a valid e-mail address.";
        private const string EmptyCodeMessage = "Please enter the code we sent you.";
        private const string CodeExpiredMessage = "That code has expired, we sent you a new one.";
        private const string CodeInvalidMessage = "That code is not right, try again.";

        /// <summary>
        /// Injected services are kept in fields behind write-only setters so that Dispose can clear
        /// them; every use checks them for null.
        /// </summary>
        private AccountService _accountService = null;
        private SBIDContext _context = null;
        private ApplicationReloadSignal _applicationReloadSignal = null;
        private BlockingMessage _blockingMessage = null;

        [Inject]
        private AccountService AccountService { set => _accountService = value; }
        [Inject]
        private SBIDContext Context { set => _context = value; }
        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { set => _applicationReloadSignal = value; }
        [Inject]
        private BlockingMessage BlockingMessage { set => _blockingMessage = value; }

        [SerializeField]
        private TMP_Text _titleText = null;

        [SerializeField]
        private GameObject _emailPanel = null;

        [SerializeField]
        private EmailEntry _emailEntry = null;

        [SerializeField]
        private PressedButton _sendCodeButton = null;

        [SerializeField]
        private PressedButton _newsletterButton = null;

        [SerializeField]
        private GameObject _newsletterCheck = null;

        [SerializeField]
        private GameObject _codePanel = null;

        [SerializeField]
        private TMP_InputField _codeField = null;

        [SerializeField]
        private PressedButton _rememberMeButton = null;

        [SerializeField]
        private GameObject _rememberMeCheck = null;

        [SerializeField]
        private PressedButton _verifyButton = null;

        [SerializeField]
        private PressedButton _xButton = null;

        /// <summary>
        /// The address the code was sent to; the verification is made for it.
        /// </summary>
        private string _email;

        /// <summary>
        /// Null until the first send with a valid address; a later invalid attempt leaves the
        /// previous address in place.
        /// </summary>
        public string Email => _email;

        protected override void Awake()
        {
            base.Awake();

            // Listeners are added here once and removed in Dispose; UnityEvent keeps duplicates,
            // so adding them elsewhere too would run each handler twice per click.
            _sendCodeButton?.onClick.AddListener(OnSendCodePressed);
            _newsletterButton?.onClick.AddListener(OnNewsletterPressed);
            _rememberMeButton?.onClick.AddListener(OnRememberMePressed);
            _verifyButton?.onClick.AddListener(OnVerifyPressed);
            _xButton?.onClick.AddListener(OnXPressed);

            if (_emailEntry != null)
            {
                _emailEntry.EntryChanged += OnEmailChanged;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // A missing context counts as a log in, the same rule the send and verify handlers
            // apply.
            bool logIn = _context == null || _context.LogIn;

            if (_titleText != null)
            {
                _titleText.text = logIn ? LogInTitle : RegisterTitle;
            }

            // The newsletter choice belongs to a registration only.
            if (_newsletterButton != null)
            {
                _newsletterButton.gameObject.SetActive(!logIn);
            }

            if (_emailEntry != null && _context != null && !string.IsNullOrEmpty(_context.MidatorID))
            {
                _emailEntry.Text = _context.MidatorID;
            }

            // Every initialization returns to the e-mail step, even when a code was sent on an
            // earlier opening.
            ShowCodeStep(false);
        }

        public override void Dispose()
        {
            base.Dispose();

            _sendCodeButton?.onClick.RemoveListener(OnSendCodePressed);
            _newsletterButton?.onClick.RemoveListener(OnNewsletterPressed);
            _rememberMeButton?.onClick.RemoveListener(OnRememberMePressed);
            _verifyButton?.onClick.RemoveListener(OnVerifyPressed);
            _xButton?.onClick.RemoveListener(OnXPressed);

            if (_emailEntry != null)
            {
                _emailEntry.EntryChanged -= OnEmailChanged;
            }

            // Once these are null, a late reply still updates the panels, but messages fall back
            // to logged warnings and no reload can fire.
            _accountService = null;
            _context = null;
            _applicationReloadSignal = null;
            _blockingMessage = null;
        }

        /// <summary>
        /// One '@' with a name before it and a dotted domain after it.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            email = email.Trim();
            int at = email.IndexOf('@');
            if (at <= 0 || at != email.LastIndexOf('@') || email.IndexOf(' ') >= 0)
            {
                return false;
            }

            string domain = email.Substring(at + 1);
            int dot = domain.LastIndexOf('.');
            // The domain's last dot must have text on both sides: "b.cd" has it at 1, below 3, and
            // passes; ".cd" and "b." fail, while "b.c.d" passes on its last dot.
            return dot > 0 && dot < domain.Length - 1;
        }

        private void ShowCodeStep(bool showCode)
        {
            if (_emailPanel != null)
            {
                _emailPanel.SetActive(!showCode);
            }

            if (_codePanel != null)
            {
                _codePanel.SetActive(showCode);
            }
        }

        private void ShowMessage(string message)
        {
            if (_blockingMessage != null)
            {
                _blockingMessage.Display(message);
            }
            else
            {
                LogWarning(message);
            }
        }

        /// <summary>
        /// A choice is stored as the active state of its check object; a missing check object reads
        /// as unchecked and Toggle ignores it.
        /// </summary>
        private static bool IsChecked(GameObject check)
        {
            return check != null && check.activeSelf;
        }

        private static void Toggle(GameObject check)
        {
            if (check != null)
            {
                check.SetActive(!check.activeSelf);
            }
        }

        #region Event Handlers

        private void OnEmailChanged(EmailEntry entry)
        {
            // Runs on each edit, so the entry's check mark follows the same rule the send handler
            // enforces.
            entry.IsChecked = IsValidEmail(entry.Text);
        }

        private void OnNewsletterPressed()
        {
            Toggle(_newsletterCheck);
        }

        private void OnRememberMePressed()
        {
            Toggle(_rememberMeCheck);
        }

        private void OnSendCodePressed()
        {
            string email = _emailEntry != null ? _emailEntry.Text : null;

            if (!IsValidEmail(email))
            {
                ShowMessage(InvalidEmailMessage);
                return;
            }

            if (_accountService == null)
            {
                return;
            }

            // The trimmed address is stored before the request, and the verify step later sends
            // this same value.
            _email = email.Trim();

            // Only a registration passes the newsletter choice, matching Initialize hiding that
            // button for a log in.
            if (_context == null || _context.LogIn)
            {
                _accountService.LogIn(_email, OnCodeSent);
            }
            else
            {
                _accountService.Register(_email, IsChecked(_newsletterCheck), OnCodeSent);
            }
        }

        private void OnCodeSent(Response response)
        {
            // A failed send keeps the e-mail step open; the server error is shown only when
            // BlockingMessage was injected.
            if (response.Success)
            {
                ShowCodeStep(true);
            }
            else if (_blockingMessage != null)
            {
                _blockingMessage.DisplayServerError(response);
            }
        }

        private void OnVerifyPressed()
        {
            string code = _codeField != null ? _codeField.text : null;

            if (string.IsNullOrWhiteSpace(code))
            {
                ShowMessage(EmptyCodeMessage);
                return;
            }

            _accountService?.Verify(_email, code.Trim(), IsChecked(_rememberMeCheck), OnVerified);
        }

        private void OnVerified(AccountVerifyResponse response)
        {
            // An expired or an invalid code leaves the code step open for another try; only when
            // neither flag is set does the screen close.
            if (response.Data.CodeExpired)
            {
                ShowMessage(CodeExpiredMessage);
                return;
            }

            if (response.Data.CodeInvalid)
            {
                ShowMessage(CodeInvalidMessage);
                return;
            }

            // The reload decision and the signal are read before Close, so they hold even if
            // closing runs Dispose and clears these fields; a registration without
            // ForceRestartWhenRegistered just closes.
            bool reload = _context == null || _context.LogIn || _context.ForceRestartWhenRegistered;
            ApplicationReloadSignal reloadSignal = _applicationReloadSignal;

            Close();

            if (reload)
            {
                reloadSignal?.Fire(SceneLocation.Boot);
            }
        }

        private void OnXPressed()
        {
            Close();
        }

        #endregion
    }
}
