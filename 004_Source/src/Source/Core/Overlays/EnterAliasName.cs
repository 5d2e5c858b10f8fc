/*
 * Overlay menu that asks the player to pick a permanent alias and submits it to the server. The
 * input field reports its text only on end-edit, which stores it in _inputFieldText. The OK button
 * starts a spinner and hands that text to _inputCallback, which posts it to the edit-alias
 * endpoint. OnAliasNameChanged handles the response. On success it stores the alias in the player
 * cache, fires NameChangedSignal, shows a random confirmation, closes after two frames and
 * completes the tutorial step if one is active. On failure it shows a randomly chosen bad-word or
 * duplicate message, or the server's error, then clears the field after 1.3 seconds.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI;
using Source.Game.UI.OtherMenus;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Overlays
{
    public sealed class EnterAliasName : OtherMenu
    {
        /// <summary>
        /// Signature of _inputCallback, which receives the entered text when OK is pressed.
        /// </summary>
        public delegate void InputCallbackHandler(string input);

        #region Serialized Fields
        [SerializeField]
        private TextMeshProUGUI _titleText;

        [SerializeField]
        private TextMeshProUGUI _descriptionText;

        [SerializeField]
        private Button _okButton;

        [SerializeField]
        private TMP_InputField _inputField;

        [SerializeField]
        private SpinnerTarget _okSpinnerTarget;
        #endregion

        /// <summary>
        /// Chosen at random when the failed response's Data marks the name as a bad word.
        /// </summary>
        private static readonly string[] BadWordList = new string[]
        {
            "That looked naughty, try again.",
            "Haha! Yeah... that’s not going to work. Try again.",
            "Our profanity filters said NO, keep trying.",
            "Oh no you didn’t. Pick something less offensive.",
        };

        /// <summary>
        /// Chosen at random when Data exists but is not a bad word, and also when the response
        /// itself is null.
        /// </summary>
        private static readonly string[] DuplicateMessages = new string[]
        {
            "It seems like someone else has this same name. Choose something else.",
            "That’s a good one, too bad someone else got it first. Pick another!",
            "Name already taken. Yeah, it’s that kind of game... pick another.",
        };

        /// <summary>
        /// One entry is shown at random while the menu closes after a successful change.
        /// </summary>
        private static readonly string[] AliasChosen = new string[]
        {
            "Solid choice",
            "looking good",
        };

        private const string AliasTitle = "PICK A NAME";
        private const string DescriptionText = "And pick a good one, because you can't change it later!";

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        [Inject]
        private IClientAPIService APIService { get; set; }

        [Inject]
        private BlockingMessage Message { get; set; }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private NameChangedSignal NameChangedSignal { get; set; }

        /// <summary>
        /// Set to OnAliasInput in Awake, so OK always submits to the server.
        /// </summary>
        private InputCallbackHandler _inputCallback;
        /// <summary>
        /// Updated only by onEndEdit and emptied by ResetText, so it holds the text as of the last
        /// finished edit.
        /// </summary>
        private string _inputFieldText;
        /// <summary>
        /// Handle to the closing coroutine, kept so OnDestroy can stop it before it calls Close on
        /// a destroyed menu.
        /// </summary>
        private SYBEVANCoroutine _aliasCoroutine;
        /// <summary>
        /// Next(0, Length) excludes the upper bound. For the four bad-word entries it returns 0 to
        /// 3.
        /// </summary>
        private System.Random _random;

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();

            if (_okButton != null)
            {
                _okButton.onClick.AddListener(OnOkButtonPressed);
            }

            if (_inputField != null)
            {
                _inputField.onEndEdit.AddListener(OnInputChanged);
            }

            if (_descriptionText != null)
            {
                _descriptionText.text = DescriptionText;
            }

            if (_titleText != null)
            {
                _titleText.text = AliasTitle;
            }

            _random = new System.Random();
            _inputCallback = OnAliasInput;
        }

        /// <summary>
        /// ResetText uses _inputField without a null check, so the input field must be assigned for
        /// the menu to start.
        /// </summary>
        private void Start()
        {
            ResetText();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Only the closing coroutine is tracked here. The delayed text reset is started with
            // StartCoroutine and belongs to this MonoBehaviour.
            if (_aliasCoroutine != null && _aliasCoroutine.IsRunning)
            {
                _aliasCoroutine.Stop();
            }

            if (_okButton != null)
            {
                _okButton.onClick.RemoveListener(OnOkButtonPressed);
            }

            if (_inputField != null)
            {
                _inputField.onEndEdit.RemoveListener(OnInputChanged);
            }
        }
        #endregion

        /// <summary>
        /// Clears both the visible text and the cached copy so they stay in step, then puts focus
        /// and the caret back in the field.
        /// </summary>
        private void ResetText()
        {
            _inputField.text = string.Empty;
            _inputFieldText = string.Empty;

            _inputField.ActivateInputField();
            _inputField.MoveToStartOfLine(false, false);
        }

        /// <summary>
        /// The spinner started here is stopped at the top of OnAliasNameChanged, whatever the
        /// outcome.
        /// </summary>
        private void OnOkButtonPressed()
        {
            Spinner?.SetIsSpinning(true, _okSpinnerTarget);
            _inputCallback?.Invoke(_inputFieldText);
        }

        private void OnInputChanged(string input)
        {
            _inputFieldText = input;
        }

        /// <summary>
        /// success is never reassigned. It exists only for the FTUE comparison below.
        /// </summary>
        private void OnAliasNameChanged(UserEditAliasResponse response)
        {
            bool success = true;

            // Stop input spinner
            Spinner?.SetIsSpinning(false, _okSpinnerTarget);

            // Only this branch reads response.Data.Alias, so success depends on both a non-null
            // response and its Success flag.
            if (response != null && response.Success)
            {
                // Save the alias name
                string alias = response.Data.Alias;
                PlayerCache.UserData.Profile.Alias = alias;
                PlayerCache.UserData.Profile.NeedNewAlias = false;

                // Fire event
                NameChangedSignal.Fire(alias);

                // Close this window
                _aliasCoroutine = SYBEVANStartCoroutine(CloseAliasMessageBox());
                // IsActive is read through ?., so a missing instance gives null, and null == true
                // is false. The step completes only when the instance exists and is active.
                if (FTUEService.Instance?.IsActive == success)
                {
                    FTUEService.Instance.CompleteStep();
                }
            }
            else
            {
                // Chooses the failure text. With Data, it picks the bad-word or duplicate list.
                // Without Data, it uses the error message or empty. With a null response, it uses
                // a duplicate message and logs an error.
                string message = string.Empty;
                if (response != null)
                {
                    if (response.Data != null)
                    {
                        message = response.Data.BadWord ? BadWordList[_random.Next(0, BadWordList.Length)] : DuplicateMessages[_random.Next(0, DuplicateMessages.Length)];
                    }
                    else
                    {
                        message = response.Error != null ? response.Error.Message : string.Empty;
                    }
                }
                else
                {
                    message = DuplicateMessages[_random.Next(0, DuplicateMessages.Length)];
                    _logger.LogError("response is null");
                }

                if (!string.IsNullOrEmpty(message))
                {
                    // The replacement is case-sensitive, so only a lowercase "alias" becomes
                    // "name", and "Alias" is left as it is.
                    message = message.Replace("alias", "name");
                }

                Message?.Display(message);
                // Clears the field after the message appears, so the player can type a new name.
                StartCoroutine(ResetTextWithDelay());
            }
        }

        /// <summary>
        /// Sends the raw input with no local checks. The server decides bad-word and duplicate
        /// cases, which OnAliasNameChanged reads from the response.
        /// </summary>
        private void OnAliasInput(string aliasInputString)
        {
            EditAliasPayload payload = new EditAliasPayload()
            {
                Data = new EditData()
                {
                    Alias = aliasInputString
                },
                Auth = APIService.ClientAuthenicationPayload
            };

            APIService.Post<EditAliasPayload, UserEditAliasResponse>("/api/user/edit/alias", payload, OnAliasNameChanged);
        }

        private IEnumerator ResetTextWithDelay()
        {
            yield return new WaitForSeconds(1.3f);
            ResetText();
        }

        /// <summary>
        /// Waits two frames after showing the confirmation before closing the menu, then clears the
        /// handle so OnDestroy has nothing to stop.
        /// </summary>
        private IEnumerator CloseAliasMessageBox()
        {
            Message?.Display(AliasChosen[_random.Next(0, AliasChosen.Length)]);

            yield return null;
            yield return null;

            Close();
            _aliasCoroutine = null;
        }
    }
}
