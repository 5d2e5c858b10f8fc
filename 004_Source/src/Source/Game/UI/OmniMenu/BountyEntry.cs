/*
 * Drives one bounty slot tile in the menu. The owner first assigns BountySlot and calls the
 * four-argument SetLayout to store cost and timing settings. Later layout changes and SetCountdown
 * ticks reuse those settings. SetLayout picks the header text, button interactability and animator
 * flags from the layout. SetCountdown updates the instant-buy cost and the clock, but only
 * rewrites text when the values change. Presses are not handled here; they are raised through
 * BountyEntryPressed for a subscriber to act on.
 */
using Neon;
using Source.Core.FTUE;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SYBEVAN.DependencyInjection;
using SYBEVAN;
using LUTUtility = SYBEVAN.Utility.LUTUtility;
using UIUtilities = Source.Core.Util.UIUtilities;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Source.Game.UI.OmniMenu
{
    public sealed class BountyEntry : SYBEVANBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private PressedButton _button;
        [SerializeField] private SpinnerTarget _spinnerTarget;
        [SerializeField] private TMP_Text _timerText;
        [SerializeField] private TMP_Text _costText;
        [SerializeField] private Image _paragonImage;
        [SerializeField] private Transform _bountyBoxLocator;
        [SerializeField] private Color _paragonColor;
        [SerializeField] private Color _cantBuyColor = Color.red;

        private BountyEntryLayout _layout;
        private BountySlot _bountySlot;
        /// <summary>
        /// Last values written to the clock and cost text. They start at -1 so that the first real
        /// value always differs and gets written.
        /// </summary>
        private int _lastSecondsLeft = -1;
        private int _lastCost = -1;
        private int _costPerInterval;
        /// <summary>
        /// Full decrypt duration. SetInstantBuyCost clamps remaining time to it, and the Locked and
        /// AvailableToDecrypt layouts count down from it.
        /// </summary>
        private int _openTimeInMinutes;
        private int _minutesPerInterval;
        private IBountyCollectionViewModel _bountyCollectionViewModel;
        private IDataService _dataService;

        private const string OpenSlotText = "OPEN SLOT";
        private const string ReadyText = "READY";

        public event BountyEntryPressedHandler BountyEntryPressed;

        private static readonly int LockedParam = Animator.StringToHash("Locked");
        private static readonly int AvailableToDecryptParam = Animator.StringToHash("Unlockable");
        private static readonly int DecryptingParam = Animator.StringToHash("Decrypting");
        private static readonly int DecryptedParam = Animator.StringToHash("Open");
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        #region injected
        [Inject] private IBountyCollectionViewModel BountyCollectionViewModel { set => _bountyCollectionViewModel = value; }
        [Inject] private IDataService DataService { set => _dataService = value; }
        [Inject] private FTUEService FTUEService { get; set; }
        #endregion

        #region exposed properties

        public BountySlot BountySlot
        {
            get => _bountySlot;
            set => _bountySlot = value;
        }

        public BountyEntryLayout Layout => _layout;

        public Transform BountyBoxLocator => _bountyBoxLocator;

        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// Logs an error for each missing serialized reference but keeps going, because the methods
        /// below null-check most of these fields.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_timerText == null)
            {
                LogError("_timerText is null!");
            }

            if (_costText == null)
            {
                LogError("_costText is null!");
            }

            if (_animator == null)
            {
                LogError("_animator is null!");
            }
            if (_animator == null)
            {
                LogError("_animator is null!");
            }

            if (_spinnerTarget == null)
            {
                LogError("_spinner is null!");
            }

            if (_paragonImage == null)
            {
                LogError("_paragonImage is null!");
            }

            // Button press handling
            if (_button != null)
            {
                _button.onClick.AddListener(OnPressed);
            }
            else
            {
                LogError("_button is null!");
            }
        }

        /// <summary>
        /// Removes the listener added in Awake so the button no longer calls back into a destroyed
        /// entry.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_button != null)
            {
                _button.onClick.RemoveListener(OnPressed);
            }
        }
        #endregion

        #region public members

        /// <summary>
        /// Stores the cost and timing settings before applying the layout, because the Locked and
        /// AvailableToDecrypt cases read them at once to show the full-duration cost and clock.
        /// </summary>
        public void SetLayout(BountyEntryLayout layout, int costPerInterval, int openTimeInMinutes, int minutesPerInterval)
        {
            _costPerInterval = costPerInterval;
            _openTimeInMinutes = openTimeInMinutes;
            _minutesPerInterval = minutesPerInterval;
            SetLayout(layout);
        }

        /// <summary>
        /// Uses the cost and timing settings stored by the other overload; if they were never set
        /// they are zero, and GetUnlockNowCost then returns 0.
        /// </summary>
        public void SetLayout(BountyEntryLayout layout)
        {
            _layout = layout;
            
            // Header text is only set once a slot is assigned; the button and animator updates
            // below still run without one.
            if (_timerText != null && _bountySlot != null)
            {
                switch (layout)
                {
                    case BountyEntryLayout.Empty:
                        _timerText.text = OpenSlotText;
                        // Setting the caches to 0 makes a later SetCountdown(0) a no-op instead of
                        // overwriting the fixed text.
                        _lastSecondsLeft = 0;
                        _lastCost = 0;
                        break;
                    case BountyEntryLayout.Locked:
                    case BountyEntryLayout.AvailableToDecrypt:
                        // Shows the whole decrypt time. For example, a 180 minute open time gives
                        // 10800 seconds on the clock and the cost for that full span.
                        SetCountdown(_openTimeInMinutes * 60);
                        break;
                    case BountyEntryLayout.Decrypting:
                        // View Model will handle timer updates
                        break;
                    case BountyEntryLayout.Decrypted:
                        _timerText.text = ReadyText;
                        _lastSecondsLeft = 0;
                        _lastCost = 0;
                        break;
                    default:
                        LogError($"Unsupported layout type: {layout}");
                        break;
                }
            }

            if (_button != null)
            {
                // Only the Empty and Locked layouts leave the button disabled.
                _button.interactable =
                    _layout == BountyEntryLayout.AvailableToDecrypt ||
                    _layout == BountyEntryLayout.Decrypting ||
                    _layout == BountyEntryLayout.Decrypted;
            }

            // Parameters are only pushed once the animator is initialized; otherwise the layout is
            // still stored, but the animator is not updated until a later SetLayout call.
            if (_animator != null && _animator.isInitialized)
            {
                _animator.SetBool(LockedParam, _layout == BountyEntryLayout.Locked);
                _animator.SetBool(AvailableToDecryptParam, _layout == BountyEntryLayout.AvailableToDecrypt);
                _animator.SetBool(DecryptingParam, _layout == BountyEntryLayout.Decrypting);
                _animator.SetBool(DecryptedParam, _layout == BountyEntryLayout.Decrypted);

                // Pack's rarity is not populated on the client unless loaded from the server
                Pack pack = _bountySlot != null ? _dataService.GetPack(_bountySlot.PackID) : null;
                if (pack != null)
                {
                    // The enum value, minus one, is passed to the animator as a float. When no
                    // pack is found, the previous rarity value stays.
                    _animator.SetFloat(RarityParam, (int) pack.Rarity - 1);
                }
            }
        }

        /// <summary>
        /// The cost is updated before the clock; each one skips its text write when its value
        /// hasn't changed since the last call.
        /// </summary>
        public void SetCountdown(int secondsToUnlock)
        {
            SetInstantBuyCost(secondsToUnlock);
            SetHeaderClock(secondsToUnlock);
        }
        
        /// <summary>
        /// Does nothing when this entry has no spinner target, so the shared spinner is left as it
        /// was.
        /// </summary>
        public void SetSpinner(Spinner spinner, bool newIsSpinnerActive)
        {
            if (_spinnerTarget != null)
            {
                spinner.SetIsSpinning(newIsSpinnerActive, _spinnerTarget, true);
            }
        }

        /// <summary>
        /// This is overwritten by the next SetLayout call, which sets interactability from the
        /// layout again.
        /// </summary>
        public void SetButtonInteractable(bool isInteractable)
        {
            _button.interactable = isInteractable;
        }

        #endregion

        #region private members

        /// <summary>
        /// The cost is computed only when the cost text exists. FTUEService.IsActive changes only
        /// the shown digits; the color still comes from the computed cost.
        /// </summary>
        private void SetInstantBuyCost(int totalSecondsLeft)
        {
            if (_costText != null && _costText.text != null)
            {
                // Wipe out excess
                totalSecondsLeft = Mathf.Min(totalSecondsLeft, _openTimeInMinutes * 60);

                var currentCost = GetUnlockNowCost(totalSecondsLeft, _costPerInterval, _minutesPerInterval);
                if (currentCost != _lastCost)
                {
                    _lastCost = currentCost;
                    _costText.text = FTUEService.IsActive ? "60" : LUTUtility.GetIntStringFromLUT(currentCost);
                    if (_bountyCollectionViewModel != null)
                    {
                        // The cost turns to the paragon color when the player's balance covers it,
                        // and to the can't-buy color otherwise; the currency icon is tinted to
                        // match.
                        Color costColor = currentCost <= _bountyCollectionViewModel.PlayerParagon
                            ? _paragonColor
                            : _cantBuyColor;
                        _costText.color = costColor;
                        _paragonImage.color = costColor;
                    }
                }
            }
        }

        /// <summary>
        /// Skips the text write when the seconds are unchanged, so repeated ticks within the same
        /// second cost nothing.
        /// </summary>
        private void SetHeaderClock(int totalSecondsLeft)
        {
            if (_timerText != null && _lastSecondsLeft != totalSecondsLeft)
            {
                _lastSecondsLeft = totalSecondsLeft;
                _timerText.text = UIUtilities.ToDisplayTime(_lastSecondsLeft);
            }
        }

        /// <summary>
        /// Returns 0 when minutesPerInterval is 0, which also avoids dividing by zero.
        /// </summary>
        private static int GetUnlockNowCost(int secondsToUnlock, int costPerInterval, int minutesPerInterval)
        {
            if(minutesPerInterval == 0)
            {
                return 0;
            }
            
            // NOTE: We don't care about the seconds beyond the current minute.
            // From the VP: "We could also have a cost per minute, that would make it more linear."
            float totalMinutesLeftToUnlock = ((float)secondsToUnlock) / 60f;

            // Round up charge to the next minutes per interval, since you get charged for full intervals
            // Keep in mind that 1 minute counts as an interval, even if the interval value is 5
            int intervals = (int)Mathf.Ceil(totalMinutesLeftToUnlock / minutesPerInterval);

            // Worked example: 610 seconds is about 10.17 minutes. With 5 minutes per interval that
            // is 2.03 intervals, which rounds up to 3. At 4 per interval the cost is 12.
            int cost = intervals * costPerInterval;

            return cost;
        }

        #endregion

        #region Button Press Handlers
        /// <summary>
        /// Passes this entry to the subscribers, who can read its BountySlot and Layout to decide
        /// what to do. With no subscribers, a press has no effect.
        /// </summary>
        private void OnPressed()
        {
            if (BountyEntryPressed != null)
            {
                // NOTE: Actual button press calls will be handled inside the OmniMenu
                BountyEntryPressed.Invoke(this);
            }
        }
        
        #endregion

        public delegate void BountyEntryPressedHandler(BountyEntry entry);
    }
}
