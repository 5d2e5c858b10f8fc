/*
 * Shows one assigned directive in the directives tray and moves it between five visual states:
 * invalid, in progress, ready to claim, skip confirmation and cooling down. The owning tray calls
 * Init once and then feeds UpdateEntry with the assignment, its definition and the server time.
 * UpdateEntry picks the state and refreshes the text. It rewrites the description and reward only
 * when the directive ID changes, and the progress only when the amount changes. SetState toggles
 * the three root objects and the buttons, and does nothing if the state is unchanged. Button
 * presses either change state locally or call the tray's CollectDirective and SkipDirective,
 * passing this entry.
 */
using Source.Core.WebServices.Data;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIUtilities = Source.Core.Util.UIUtilities;

using DirectiveData = SYBEVAN.WebServices.Data.DirectiveData;

namespace Source.Game.UI.OmniMenu
{
    public sealed class DirectiveEntry : SYBEVANBehaviour
    {
        /// <summary>
        /// Holds the icon sprite set in the prefab. It is saved in Awake and used when the atlas
        /// has no sprite for a directive's asset name.
        /// </summary>
        private Sprite _fallbackDirectiveIconSprite;

        private DirectivesTray _tray;
        private State _state;
        /// <summary>
        /// Both start at -1 in Awake, so the first valid update always counts as a new directive
        /// and rewrites its text.
        /// </summary>
        private int _directiveID;
        private int _progressAmount;
        private int _rewardAmount;

        [SerializeField] private GameObject _directiveInfoRoot;
        [SerializeField] private GameObject _replaceConfirmationRoot;
        [SerializeField] private GameObject _nextDirectiveTimerRoot;

        [SerializeField] private Button _collectButton;
        [SerializeField] private SpinnerTarget _collectSpinnerTarget;

        [SerializeField] private Button _skipButton;
        [SerializeField] private Image _skipButtonImage;
        [SerializeField] private Button _skipConfirmButton;
        [SerializeField] private SpinnerTarget _skipSpinnerTarget;
        [SerializeField] private Button _skipCancelButton;

        [SerializeField] private Slider _progressSlider;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _progressText;
        [SerializeField] private TMP_Text _rewardText;
        [SerializeField] private GameObject _currencyIconObj;
        [SerializeField] private TMP_Text _nextDirectiveTimerText;
        [SerializeField] private Image _readyToCollectImage;
        [SerializeField] private GameObject _bountyDirectiveIconParentObj;
        [SerializeField] private GameObject _directiveIconParentObj;
        [SerializeField] private Image _directiveIconImage;

        [SerializeField] private Transform _collectButtonLocator;

        public Transform CollectButtonLocator => _collectButtonLocator;
        public int RewardAmount => _rewardAmount;
        public int DirectiveID => _directiveID;
        /// <summary>
        /// Set from any non-null assignment, even when the other inputs are invalid, before the
        /// invalid-data check below.
        /// </summary>
        public int Difficulty { get; private set; }

        public enum State
        {
            Invalid = -1,
            InProgress = 0,
            ReadyToClaim = 1,
            SkipConfirmation = 2,
            CoolingDown = 3
        }

        #region unity lifecycle

        /// <summary>
        /// Buttons are wired here. OnDestroy later unwires them by reference check, which works
        /// even if the Unity object has already been destroyed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _directiveID = -1;
            _progressAmount = -1;
            _state = State.Invalid;

            if(_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnCollectButtonPressed);
            }

            if(_skipButton != null)
            {
                _skipButton.onClick.AddListener(OnSkipButtonPressed);
            }

            if(_skipConfirmButton != null)
            {
                _skipConfirmButton.onClick.AddListener(OnSkipConfirmButtonPressed);
            }

            if(_skipCancelButton != null)
            {
                _skipCancelButton.onClick.AddListener(OnSkipCancelButtonPressed);
            }

            if (_directiveIconImage != null)
            {
                _fallbackDirectiveIconSprite = _directiveIconImage.sprite;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (!ReferenceEquals(_skipButton, null))
            {
                _skipButton.onClick.RemoveListener(OnSkipButtonPressed);
            }

            if (!ReferenceEquals(_collectButton, null))
            {
                _collectButton.onClick.RemoveListener(OnCollectButtonPressed);
            }

            if (!ReferenceEquals(_skipConfirmButton, null))
            {
                _skipConfirmButton.onClick.RemoveListener(OnSkipConfirmButtonPressed);
            }

            if (!ReferenceEquals(_skipCancelButton, null))
            {
                _skipCancelButton.onClick.RemoveListener(OnSkipCancelButtonPressed);
            }
        }

        #endregion

        #region public members

        /// <summary>
        /// Must be called before UpdateEntry or any button press, because both read the tray
        /// without a null check.
        /// </summary>
        public void Init(DirectivesTray ownerTray)
        {
            _tray = ownerTray;
        }

        public void UpdateEntry(
            AssignedDirectiveData assignedDirective, 
            DirectiveData directiveData,
            long serverTime
            )
        {
            // Difficulty is recorded before the validity check, so it can change even when the
            // entry then turns invalid.
            if (assignedDirective != null)
            {
                Difficulty = assignedDirective.Difficulty;
            }
            // A server time of -1 means the time is unknown; the entry is hidden rather than
            // showing a wrong countdown.
            if (assignedDirective == null || directiveData == null || serverTime == -1)
            {
                SetState(State.Invalid);
                return;
            }

            // Don't do this while we're waiting on the player to resolve the skip directive popup!
            if(_state == State.SkipConfirmation && _tray.CanSkipDirective)
            {
                return;
            }

            // An uncollected directive shows its progress; a collected one shows the wait until
            // the next directive.
            if (!assignedDirective.IsCollected)
            {
                int difficulty = assignedDirective.Difficulty;

                int targetAmount = GetTargetAmount(directiveData, difficulty);
                // Progress is capped at the target. For example, 14 done against a target of 10
                // shows "10 of 10" and a full slider.
                int progressAmount = Mathf.Min(assignedDirective.ProgressAmount, targetAmount);

                // Update UI based on directive state
                bool isComplete = assignedDirective.IsComplete;
                if (isComplete)
                {
                    progressAmount = targetAmount;
                    SetState(State.ReadyToClaim);
                }
                else
                {
                    SetState(State.InProgress);
                    // Colored on every in-progress update, because whether a skip is allowed can
                    // change while the state stays the same.
                    _skipButtonImage.color = _tray.CanSkipDirective ?
                        _tray.CustomColors.Yellow : _tray.CustomColors.Black;
                }

                // Only update text descriptions when changing directive ID
                if (assignedDirective.ID != _directiveID)
                {
                    // The target amount is put into the description, which works as a format
                    // string with the amount as its first argument.
                    _descriptionText.text = string.Format(directiveData.Description, targetAmount);

                    _rewardAmount = GetReward(directiveData, difficulty);
                    // A reward of 0 marks a bounty directive: it shows the bounty icon, has no
                    // currency icon and can't be skipped. GetReward's -1 for a bad difficulty is
                    // not 0, so it takes the currency branch.
                    if (_rewardAmount == 0)
                    {
                        _rewardText.text = "BOUNTY REWARD";
                        _currencyIconObj.SetActive(false);
                        _directiveIconParentObj.SetActive(false);
                        _bountyDirectiveIconParentObj.SetActive(true);
                        _skipButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        Sprite directiveIconSprite = _tray.DirectivesAtlas.GetSprite(directiveData.Asset);
                        if(directiveIconSprite == null)
                        {
                            // Bad Server data or missing directive Asset!
                            LogError($"{nameof(directiveIconSprite)} with name: {directiveData.Asset} could not be found in the sprite atlas! Using the fallback sprite instead.");
                            directiveIconSprite = _fallbackDirectiveIconSprite;
                        }
                        _directiveIconImage.sprite = directiveIconSprite;
                        _rewardText.text = _rewardAmount.ToString();
                        _currencyIconObj.SetActive(true);
                        _directiveIconParentObj.SetActive(true);
                        _bountyDirectiveIconParentObj.SetActive(false);
                    }

                    _directiveID = assignedDirective.ID;
                    // Resets the cached progress so that a new directive always rewrites its
                    // progress text and slider, even when the amount matches the previous
                    // directive's.
                    _progressAmount = -1;
                }

                // Update progress regardless of whether the DirectiveID has changed because the amounts can vary
                if (progressAmount != _progressAmount)
                {
                    // NOTE: This string gets fed into the translation files, do not change it without adjusting them!
                    _progressText.text = $"{progressAmount} of {targetAmount}";
                    _progressSlider.value = (float)progressAmount / (float)targetAmount;
                    _progressAmount = progressAmount;
                }
            }
            else
            {
                SetState(State.CoolingDown);
                // Seconds left until the next directive. For example, a NextDirectiveTime of 1000
                // and a server time of 940 gives 60 seconds on the timer, while 0 or less shows
                // the refreshing text.
                int timeUntilNextDirective = (int)(assignedDirective.NextDirectiveTime - serverTime);
                _nextDirectiveTimerText.text = timeUntilNextDirective > 0 ? UIUtilities.ToDisplayTime(timeUntilNextDirective) : "REFRESHING...";
            }
        }

        /// <summary>
        /// Repeated updates in the same state don't toggle the objects again. Invalid,
        /// SkipConfirmation and CoolingDown set only the three roots, not the individual buttons.
        /// </summary>
        public void SetState(State requestedState)
        {
            if(requestedState == _state)
            {
                return;
            }

            _state = requestedState;

            switch (_state)
            {
                case State.Invalid:
                    _directiveInfoRoot.SetActive(false);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(false);
                    break;

                case State.InProgress:
                    _directiveInfoRoot.SetActive(true);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(false);

                    _skipButton.gameObject.SetActive(true);
                    _collectButton.gameObject.SetActive(false);
                    _readyToCollectImage.gameObject.SetActive(false);

                    break;

                case State.ReadyToClaim:
                    _directiveInfoRoot.SetActive(true);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(false);

                    _skipButton.gameObject.SetActive(false);
                    _collectButton.gameObject.SetActive(true);
                    _readyToCollectImage.gameObject.SetActive(true);

                    break;

                case State.SkipConfirmation:
                    _directiveInfoRoot.SetActive(false);
                    _replaceConfirmationRoot.SetActive(true);
                    _nextDirectiveTimerRoot.SetActive(false);
                    break;

                case State.CoolingDown:
                    _directiveInfoRoot.SetActive(false);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(true);
                    break;

                default:
                    LogError($"{nameof(_state)} out of range! Value: {_state}");
                    break;
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Difficulties 1 to 3 map to the three reward columns; any other value logs an error and
        /// returns -1.
        /// </summary>
        private int GetReward(DirectiveData data, int difficulty)
        {
            switch (difficulty)
            {
                case 1: return data.Reward1;
                case 2: return data.Reward2;
                case 3: return data.Reward3;
                default:
                    LogError($"{nameof(GetReward)} called with invalid {nameof(difficulty)} : {difficulty}");
                    return -1;
            }
        }

        /// <summary>
        /// Uses the same difficulty mapping as GetReward, reading the amount columns; -1 on a bad
        /// difficulty.
        /// </summary>
        private int GetTargetAmount(DirectiveData data, int difficulty)
        {
            switch (difficulty)
            {
                case 1: return data.Amount1;
                case 2: return data.Amount2;
                case 3: return data.Amount3;
                default:
                    LogError($"{nameof(GetTargetAmount)} called with invalid {nameof(difficulty)} : {difficulty}");
                    return -1;
            }
        }

        /// <summary>
        /// Unlike BountyEntry.SetSpinner, there is no null check on the target here.
        /// </summary>
        public void SetCollectSpinner(Spinner spinner, bool newIsActive)
        {
            spinner.SetIsSpinning(newIsActive, _collectSpinnerTarget, true);
        }

        public void SetSkipSpinner(Spinner spinner, bool newIsActive)
        {
            spinner.SetIsSpinning(newIsActive, _skipSpinnerTarget, true);
        }
        #endregion

        #region Button Press Handlers

        /// <summary>
        /// When the tray says no skip is allowed yet, a short blocking message shows the time until
        /// the next skip and the state is left unchanged.
        /// </summary>
        private void OnSkipButtonPressed()
        {
            if(!_tray.CanSkipDirective)
            {
                string skipTimeString = UIUtilities.ToDisplayTime(_tray.TimeUntilNextSkip);
                _tray.BlockingMessage.Display($"You can only skip 1 directive every 12 hours!\nNext skip: {skipTimeString}", 1.5f);
                return;
            }

            // Entering SkipConfirmation makes UpdateEntry stop refreshing this entry for as long
            // as the tray still allows a skip.
            SetState(State.SkipConfirmation);
        }

        private void OnCollectButtonPressed()
        {
            _tray.CollectDirective(_directiveID, this);
        }

        private void OnSkipConfirmButtonPressed()
        {
            _tray.SkipDirective(_directiveID, this);
        }

        private void OnSkipCancelButtonPressed()
        {
            // The field is written directly rather than through SetState, so nothing is shown or
            // hidden here. On the next UpdateEntry, the state it requests differs from Invalid, so
            // SetState applies that state's visibility again.
            _state = State.Invalid; // Prevent updates from being ignored
        }

        #endregion
    }
}
