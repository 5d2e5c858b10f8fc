/*
 * Drives a HUD button that shows a perk's charge, its cooldown countdown and its icon, all from
 * injected signals, events and the ticker. Initialize must run first: it caches the GameObject,
 * zeroes the fill and subscribes each handler, and Dispose removes those subscriptions and
 * releases the loaded outline. Fill updates set _fill, the animator's Enabled flag and the charge
 * percentage, and they play the ready audio when the perk is full. A perk activation starts a
 * cooldown, which Tick animates from full to empty over the perk's DurationTime. Visibility is the
 * canvas group's alpha, set by the gameplay UI state and, while FTUE is active, by the Ultimate
 * visibility flag.
 */
using NorviRio.Core;
using Source.Core.Audio;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.InputDevices;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.Tickers;
using SYBEVAN.Utility;

namespace Source.Game.UI.Gameplay.HUD
{
    // Animated Perk button element
    public sealed class PerkButtonDisplay : SYBEVANBehaviour, IInitialize, ITickable
    {
        /// <summary>
        /// Hashed once, so animator calls pass an int rather than looking up a string on each call.
        /// </summary>
        private static readonly int EnabledParam = Animator.StringToHash("Enabled");
        private static readonly int CooldownParam = Animator.StringToHash("Cooldown");
        
        [SerializeField] private Animator _animator;
        [SerializeField] private Image _fillImage;
        [SerializeField] private Image _perkIcon;
        [SerializeField] private CustomColors _customColours;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private InputDeviceSettings _inputSettings;
        [SerializeField] private bool _showButtonBindingWhenFull = false;
        [SerializeField] private TMP_Text _chargeText;
        [SerializeField] private GameObject _buttonBinding;

        /// <summary>
        /// The fill value that counts as fully charged, and also the alpha used when the button is
        /// shown.
        /// </summary>
        private const float Full = 1;

        /// <summary>
        /// Latest charge from UpdatePerkFillSignal, expected in the range 0 to 1. The charge text
        /// goes back to this value when a cooldown ends.
        /// </summary>
        private float _fill;
        /// <summary>
        /// Set only by OnPerkDataUpdated. Tick, UpdateChargeText and the non-FTUE full-fill branch
        /// read it, so perk data must arrive before any of them runs.
        /// </summary>
        private Perk _perk;
        /// <summary>
        /// Kept so that Dispose can hand the same sprite back to ReleasePerkOutline.
        /// </summary>
        private Sprite _perkSprite;
        private PerkVisualData _perkVisualData;
        private GameObject _gameObject;
        private AudioEvent _deployEffectAudio;
        private AudioEvent _deployVOAudio;
        private bool _cooldown;
        /// <summary>
        /// Seconds elapsed since the current cooldown started; it is reset only when a cooldown
        /// starts.
        /// </summary>
        private float _cooldownTimer;
        /// <summary>
        /// Holds the state from the previous GameStateChanged event, and starts as
        /// default(GameState).
        /// </summary>
        private GameState _previousState;

        [Inject]
        public UpdatePerkFillSignal UpdatePerkFillSignal { get; set; }
        
        [Inject]
        public IAudioService AudioService { get; set; }

        [Inject]
        public GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        
        [Inject]
        public GameStateChangedSignal GameStateChanged { get; set; }

        [Inject]
        public UpdatePerkDataSignal UpdatePerkDataSignal { get; set; }

        [Inject]
        public SetPerkIconSignal SetPerkIconSignal { get; set; }

        [Inject]
        public IVisualDataService VisualDataService { get; set; }

        [Inject]
        public PerkActivatedSignal PerkActivatedSignal { get; set; }

        [Inject]
        private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }
        
        [Inject]
        private FTUEService FTUEService { get; set; }
        
        /// <summary>
        /// With a canvas group, the button counts as visible only when alpha is exactly Full, so an
        /// alpha of 0.5 counts as hidden. Without a canvas group it falls back to
        /// activeInHierarchy.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (_canvasGroup != null)
                {
                    return _canvasGroup.alpha == Full;
                }

                return gameObject.activeInHierarchy;
            }
        }

        public bool IsFull => _fill >= Full;

        /// <summary>
        /// A missing reference or injection is logged rather than thrown, so setup carries on past
        /// it.
        /// </summary>
        public void Initialize()
        {
            _gameObject = gameObject;
            if (_fillImage != null)
            {
                _fillImage.fillAmount = 0f;
            }
            else
            {
                _logger.LogError("FIll image reference missing! GameObject: {0}", name);
            }

            if (_perkIcon == null)
            {
                LogError("Perk icon reference is missing! GameObject: {0}", name);
            }

            if (_animator != null)
            {
                _animator.SetBool(EnabledParam, false);
            }
            else
            {
                LogError("Animator reference is missing! GameObject: {0}", name);
            }

            if (SetPerkIconSignal != null)
            {
                SetPerkIconSignal.Register(OnSetPerkIconSignal);
            }
            else
            {
                _logger.LogError("failed to inject SetPerkIconSignal");
            }

            if (UpdatePerkFillSignal != null)
            {
                // Pushes a zero fill first so the animator starts with Enabled false. An empty
                // fill leaves the image alone, relying on the zeroing above.
                OnUpdatePerkFillSignal(0f);
                UpdatePerkFillSignal.Register(OnUpdatePerkFillSignal);
            }
            else
            {
                _logger.LogError("Failed to inject UpdatePerkFillSignal");
            }

            if (AudioService == null)
            {
                LogError("_audioService not found!");
            }

            if (GameplayUIStateChangeSignal != null)
            {
                GameplayUIStateChangeSignal.Event += OnGameplayUIStateChanged;
            }
            else
            {
                LogError("Gameplay UI state change signal not found!");
            }

            if (GameStateChanged != null)
            {
                GameStateChanged.Event += OnGameStateChanged;
            }

            if (UpdatePerkDataSignal != null)
            {
                UpdatePerkDataSignal.Event += OnPerkDataUpdated;
            }
            else
            {
                LogError("Update perk data not found!");
            }

            if (_inputSettings == null)
            {
                LogError("Input settings not referenced! GameObject: {0}", name);
            }

            if (VisualDataService == null)
            {
                LogError("_visualDataService not referenced injected!");
            }

            if (PerkActivatedSignal != null)
            {
                PerkActivatedSignal.Event += OnPerkActivated;
            }
            else
            {
                LogError("Failed to inject _perkActivatedSignal");
            }
            FTUEStepChangedSignal.Register(OnFTUEStepChanged);

            if (_canvasGroup == null)
            {
                LogError("Canvas Group is missing! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// The outline is released only if visual data was ever set. References are then nulled, so
        /// this component stops holding them.
        /// </summary>
        public void Dispose()
        {
            SetPerkIconSignal?.UnRegister(OnSetPerkIconSignal);
            UpdatePerkFillSignal?.UnRegister(OnUpdatePerkFillSignal);

            if (GameplayUIStateChangeSignal != null)
            {
                GameplayUIStateChangeSignal.Event -= OnGameplayUIStateChanged;
            }

            if (UpdatePerkDataSignal != null)
            {
                UpdatePerkDataSignal.Event -= OnPerkDataUpdated;
            }
            
            if (GameStateChanged != null)
            {
                GameStateChanged.Event -= OnGameStateChanged;
            }

            if (PerkActivatedSignal != null)
            {
                PerkActivatedSignal.Event -= OnPerkActivated;
            }
            FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);

            if (_perkVisualData != null)
            {
                VisualDataService.ReleasePerkOutline(_perkVisualData, _perkSprite);
            }

            SetPerkIconSignal = null;
            UpdatePerkFillSignal = null;
            AudioService = null;
            GameplayUIStateChangeSignal = null;
            UpdatePerkDataSignal = null;
            GameStateChanged = null;
            PerkActivatedSignal = null;
            _perkVisualData = null;
            _perkSprite = null;
            _gameObject = null;
            FTUEService = null;
        }

        private void Display(bool display)
        {
            // Only a request to show can be overridden: while FTUE is active it becomes the
            // Ultimate flag. A request to hide always stands.
            if (display && FTUEService.IsActive)
            {
                // FTUE: Check that the player is on the step where Ultimate becomes visible
                display = FTUEService.HasUIVisibilityFlag(FTUEUIVisibility.Ultimate);
            }

            if (_canvasGroup != null)
            {
                // Without a canvas group, nothing changes.
                _canvasGroup.alpha = display ? Full : 0;
            }
        }

        public void Tick()
        {
            // This ticker is for tracking the cooldown fill image
            if (_cooldown)
            {
                // The fill runs linearly from 1 to 0 across DurationTime. For example, with a
                // DurationTime of 10 and 2.5 s elapsed, Lerp(1, 0, 0.25) gives 0.75. The timer
                // advances after drawing, so the first frame shows a full fill.
                if (_cooldownTimer < _perk.DurationTime)
                {
                    float fillImageValue = Mathf.Lerp(Full, 0f, _cooldownTimer / _perk.DurationTime);
                    _fillImage.fillAmount = fillImageValue;

                    UpdateChargeText(fillImageValue, true);
                    _cooldownTimer += Time.deltaTime;
                }
                else
                {
                    // Once the elapsed time reaches DurationTime, the text goes back to the
                    // current charge and the cooldown ends. The fill image keeps its last drawn
                    // value until the next fill update.
                    UpdateChargeText(_fill, false);
                    SetCooldownActive(false);
                }
            }
        }

        private void UpdateChargeText(float fill, bool onCooldown)
        {
            // The binding shows only when the option is on and the fill is exactly 1.
            bool showButtonBinding = _showButtonBindingWhenFull && fill == Full;
            if (_buttonBinding != null)
            {
                _buttonBinding.SetActive(showButtonBinding);
            }
            
            if (_chargeText != null)
            {
                if (onCooldown)
                {
                    // Remaining seconds, rounded up and never below 1. For example, a DurationTime
                    // of 10 with 2.5 s elapsed leaves 7.5, which shows as "8s".
                    int time = Mathf.CeilToInt(Mathf.Max(1, _perk.DurationTime - _cooldownTimer));
                    _chargeText.text = LUTUtility.GetIntStringFromLUT(time) + "s";
                }
                else
                {
                    // The fill is truncated to a whole percent, so 0.999 shows "99%" and only a
                    // fill of 1 shows "100%".
                    _chargeText.text = LUTUtility.GetIntStringFromLUT((int)(fill * 100f)) + "%";
                }
            }
        }
        
        private void SetCooldownActive(bool isActive)
        {
            // Starting resets the timer, so a second activation restarts the countdown from full.
            // Stopping leaves the timer where it was.
            if (isActive)
            {            
                _animator.SetBool(CooldownParam, true);
                _cooldown = true;
                _cooldownTimer = 0f;
            }
            else
            {
                _animator.SetBool(CooldownParam, false);
                _cooldown = false;
            }
        }

        private void OnPerkActivated()
        {
            // Plays the deploy clips cached by the last icon signal; either clip is skipped if it
            // was not assigned.
            if (_deployEffectAudio != null)
            {
                AudioService.Play(_deployEffectAudio);
            }

            if (_deployVOAudio != null)
            {
                AudioService.Play(_deployVOAudio);
            }

            SetCooldownActive(true);
        }

        private void OnSetPerkIconSignal(PerkVisualData perkVisualData)
        {
            // Force the FTUE perk
            if (FTUEService.IsActive)
            {
                perkVisualData = VisualDataService.GetPerk(11);
            }

            _perkVisualData = perkVisualData;

            // Without an icon image, the deploy audio is not cached either, so an activation plays
            // no sound.
            if (_perkVisualData != null && _perkIcon != null)
            {
                // The loaded sprite is delivered to OnPerkIconLoaded.
                VisualDataService.LoadPerkOutline(_perkVisualData,
                    OnPerkIconLoaded);

                _deployEffectAudio = _perkVisualData.DeployEffectAudio;
                _deployVOAudio = _perkVisualData.DeployVOAudio;

                if (_deployEffectAudio == null)
                {
                    _logger.LogError($"No Audio event for {nameof(_deployEffectAudio)}! Please assign for Perk: {perkVisualData.name}.");
                }

                if (_deployVOAudio == null)
                {
                    _logger.LogError($"No Audio event for {nameof(_deployVOAudio)}! Please assign for Perk: {perkVisualData.name}.");
                }
            }
        }

        private void OnUpdatePerkFillSignal(float fill)
        {
            _fill = fill;

            // A fill below float.Epsilon counts as empty, and then the image and text keep their
            // previous values rather than showing 0.
            bool isEmpty = _fill < float.Epsilon;
            bool isFull = _fill >= Full;

            // The animator is touched only while this component is active and enabled.
            if (isActiveAndEnabled)
            {
                _animator.SetBool(EnabledParam, isFull);
            }

            if (!isEmpty)
            {
                _fillImage.fillAmount = _fill;
                UpdateChargeText(fill, false);
            }

            // The ready audio plays on every update that reports a full fill, so repeated full
            // reports play it again.
            if (isFull)
            {
                PerkVisualData perkVisualData = null;
                if (FTUEService.IsActive)
                {
                    perkVisualData = VisualDataService.GetPerk(11);
                }
                else
                {
                    // Outside FTUE this reads _perk.ID, so perk data must have arrived before the
                    // fill reaches 1.
                    perkVisualData = VisualDataService.GetPerk(_perk.ID);
                }

                if (perkVisualData.ReadyEffectAudio != null)
                {
                    AudioService.Play(perkVisualData.ReadyEffectAudio);
                }

                if (perkVisualData.ReadyVOAudio != null)
                {
                    AudioService.Play(perkVisualData.ReadyVOAudio);
                }
            }
        }

        private void OnGameplayUIStateChanged(GameplayUIState state)
        {
            // Reset timer for cooldown image on death
            if (_cooldown && state == GameplayUIState.Spectating)
            {
                SetCooldownActive(false);
            }

            // The button is shown only for Spawned and hidden for every other state. This step is
            // skipped entirely while the object is inactive in the hierarchy.
            if (_gameObject.activeInHierarchy)
            {
                Display(state == GameplayUIState.Spawned);
            }
        }

        private void OnGameStateChanged(GameState state)
        {
            // Tests the state being left, not the new one. When the previous state was not in
            // progress, the fill is zeroed and the cooldown is stopped.
            if (!_previousState.IsInProgress())
            {
                OnUpdatePerkFillSignal(0f);
                SetCooldownActive(false);
            }

            _previousState = state;
        }

        private void OnPerkDataUpdated(Perk data)
        {
            _perk = data;
        }

        private void OnPerkIconLoaded(Sprite asset, bool isFullyLoaded)
        {
            // Keeps the delivered sprite so Dispose can release it, and shows it on the icon.
            _perkSprite = asset;
            _perkIcon.sprite = _perkSprite;
        }

        private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            // Recomputes visibility from the Ultimate flag alone, whatever the current gameplay UI
            // state is.
            Display(FTUEService.HasUIVisibilityFlag(FTUEUIVisibility.Ultimate));
        }
    }
}
