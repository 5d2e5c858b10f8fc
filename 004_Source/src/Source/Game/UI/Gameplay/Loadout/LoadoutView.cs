/*
 * Runs the in-match loadout picker: it fills the slots of _loadoutCollection from the local
 * player's round loadouts, shows or hides the panel, and turns pointer, touch and gamepad input
 * into a chosen loadout index that it fires through RequestLoadoutSignal. Awake wires the slot
 * events, Initialize registers the gameplay signals, LateInitialize hooks touch input and loadout
 * data, and Dispose removes them. RefreshDisplay derives visibility from three flags: the gameplay
 * UI state, the in-game menu, and whether loadouts have arrived. The canvas group's blocksRaycasts
 * then acts as the open flag that gamepad and touch handling check. Selection and gamepad cursor
 * are slot indices, with -1 meaning none.
 */
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.Scenes;
using Source.Game.InputDevices;
using IInputDevice = Source.Game.InputDevices.IInputDevice;
using Source.Game.UI.InGameMenu;
using System;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Loadout
{
    public sealed class LoadoutView : SYBEVANBehaviour, IInitialize, ILateInitialize, IDisposable, ITickable, IBaseTicker
    {
        #region Inject
        [Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        [Inject] private ITouchInputService TouchInputService { get; set; }
        [Inject] private RequestLoadoutSignal RequestLoadoutSignal { get; set; }
        [Inject] private RoundChangedSignal RoundChangedSignal { get; set; }
        [Inject] private ArmajetClientLoadouts ArmajetClientLoadouts { get; set; }
        [Inject] private ISceneLoader SceneLoader { get; set; }
        [Inject] private IAudioService AudioService { get; set; }
        [Inject] private IInputDevice InputDevice { get; set; }
        [Inject] private FTUEService FTUEService { get; set; }
        [Inject] private LoadoutUsedSignal LoadoutUsedSignal { get; set; }
        [Inject] private InGameMenuToggledSignal InGameMenuToggledSignal { get; set; }
        [Inject] private GamepadInput GamepadInput { get; set; }
        #endregion

        [SerializeField] private LoadoutCollection _loadoutCollection;
        [SerializeField] private AudioEvent _loadoutSelectionAudioEvent;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Index the gamepad cursor is on; it can differ from the selected index until Accept is
        /// pressed.
        /// </summary>
        private int _lastLoadoutIDHighlighted;
        /// <summary>
        /// Index last requested through RequestLoadoutSignal, or -1 once that loadout has been
        /// used.
        /// </summary>
        private int _lastLoadoutIDSelected;
        private bool _isShown;
        private bool _isInGameMenuShown;
        /// <summary>
        /// Button states from the previous Tick, so each press acts once on its rising edge instead
        /// of every frame it is held.
        /// </summary>
        private bool _prevMoveLeft;
        private bool _prevMoveRight;
        private bool _prevAccept;
        private static readonly int VisibleParam = Animator.StringToHash("Visible");

        /// <summary>
        /// Set by the first OnLoadoutsUpdated call; until then RefreshDisplay keeps the panel
        /// hidden.
        /// </summary>
        private bool _hasReceivedLoadout;
        protected override void Awake()
        {
            base.Awake();
            var slots = _loadoutCollection.Slots;
            if (slots != null && slots.Count > 0)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    var slot = slots[i];
                    if (!ReferenceEquals(slot, null))
                    {
                        // All three slot events share one handler, so pressing the slot or either
                        // weapon button selects the whole slot.
                        slot.SlotSelected += OnSlotSelected;
                        slot.PrimarySelected += OnSlotSelected;
                        slot.SecondarySelected += OnSlotSelected;
                    }
                    else
                    {
                        LogError("Slot at Index: {0} is invalid! GameObject: {1}", i, name);
                    }
                }
            }
        }

        public void Initialize()
        {
            GameplayUIStateChangeSignal.Register(OnStateChangeSignal);
            LoadoutUsedSignal.Register(OnLoadoutUsed);
            RoundChangedSignal.Register(OnRoundStateSignal);
            InGameMenuToggledSignal.Register(OnInGameMenuToggled);
        }

        public void LateInitialize()
        {
            if (TouchInputService != null)
            {
                TouchInputService.TouchDown += OnTouchDown;
            }
            else
            {
                LogError("No input service found!");
            }

            if (RequestLoadoutSignal == null)
            {
                LogError("Request loadout signal not found!");
            }

            if (ArmajetClientLoadouts != null)
            {
                // A round loadout that is already known is applied at once; otherwise the view
                // waits for LocalPlayerLoadoutChanged.
                var loadout = ArmajetClientLoadouts.RoundLoadout;
                if (loadout != null)
                {
                    OnLoadoutsUpdated(loadout);
                }
                else
                {
                    ArmajetClientLoadouts.LocalPlayerLoadoutChanged += OnLoadoutsUpdated;
                }
            }
            else
            {
                LogError("ArmajetClientLoadouts Failed to be injected");
            }
        }


        public void Dispose()
        {
            var slots = _loadoutCollection.Slots;
            if (slots != null && slots.Count > 0)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    var slot = slots[i];
                    if (slot != null)
                    {
                        slot.SlotSelected -= OnSlotSelected;
                        slot.PrimarySelected -= OnSlotSelected;
                        slot.SecondarySelected -= OnSlotSelected;
                    }
                }
            }
            GameplayUIStateChangeSignal?.UnRegister(OnStateChangeSignal);
            if (ArmajetClientLoadouts != null)
            {
                ArmajetClientLoadouts.LocalPlayerLoadoutChanged -= OnLoadoutsUpdated;
            }
            if (TouchInputService != null)
            {
                TouchInputService.TouchDown -= OnTouchDown;
            }
            GameplayUIStateChangeSignal?.UnRegister(OnStateChangeSignal);
            LoadoutUsedSignal?.UnRegister(OnLoadoutUsed);
            RoundChangedSignal?.UnRegister(OnRoundStateSignal);
            InGameMenuToggledSignal?.UnRegister(OnInGameMenuToggled);
        }


        private void RefreshDisplay()
        {
            // During FTUE this returns before touching the animator, canvas group or slots,
            // leaving them in whatever state they already have.
            if (FTUEService.IsActive)
            {
                return;
            }

            var isShown = _isShown && !_isInGameMenuShown && _hasReceivedLoadout;

            if (isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(VisibleParam, isShown);
            }

            if (isShown)
            {
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
            else
            {
                // Hiding only stops raycasts and leaves interactable as is; blocksRaycasts being
                // false is what turns off gamepad and touch handling here.
                _canvasGroup.blocksRaycasts = false;
            }

            _loadoutCollection.ToggleAllSlots(isShown);
        }

        private void Highlight(int index)
        {
            // Highlight moves only the cursor and plays the sound; unlike Select it fires no
            // RequestLoadoutSignal.
            _lastLoadoutIDHighlighted = index;
            UpdateSelection();
            AudioService.Play(_loadoutSelectionAudioEvent);
        }

        private void Select(int index)
        {
            _lastLoadoutIDHighlighted = index;
            _lastLoadoutIDSelected = index;
            UpdateSelection();

            RequestLoadoutSignal.Fire(_lastLoadoutIDSelected);
            AudioService.Play(_loadoutSelectionAudioEvent);
        }

        private void UpdateSelection()
        {
            _loadoutCollection.SetSelected(_lastLoadoutIDSelected);

            if (GamepadInput.IsConnected)
            {
                _loadoutCollection.SetHighlighted(_lastLoadoutIDHighlighted);
            }
            else
            {
                // Without a gamepad no slot shows the cursor highlight; -1 is passed as the none
                // index.
                _loadoutCollection.SetHighlighted(-1);
            }
        }

        public void Tick()
        {
            UpdateGamepadInput();
        }

        /// <summary>
        /// Runs every tick; presses only act while the panel blocks raycasts, but the previous
        /// states are tracked either way.
        /// </summary>
        private void UpdateGamepadInput()
        {
            if (GamepadInput.IsConnected)
            {
                if (_canvasGroup.blocksRaycasts)
                {
                    int totalLoadouts = _loadoutCollection.Slots.Count;
                    if (!_prevMoveLeft && GamepadInput.MoveLeft())
                    {
                        // Moving left from index 0 with 3 slots gives -1, which wraps to 2; moving
                        // right from 2 gives 3, which wraps to 0.
                        int nextIdx = _lastLoadoutIDHighlighted - 1;
                        if (nextIdx < 0)
                        {
                            nextIdx += totalLoadouts;
                        }
                        Highlight(nextIdx);
                    }

                    if (!_prevMoveRight && GamepadInput.MoveRight())
                    {
                        int nextIdx = _lastLoadoutIDHighlighted + 1;
                        if (nextIdx > totalLoadouts - 1)
                        {
                            nextIdx -= totalLoadouts;
                        }
                        Highlight(nextIdx);
                    }

                    if (!_prevAccept && GamepadInput.Accept())
                    {
                        Select(_lastLoadoutIDHighlighted);
                    }
                }

                // Recorded even while the panel is closed, so a button held as the panel opens
                // does nothing until it is released and pressed again.
                _prevMoveLeft = GamepadInput.MoveLeft();
                _prevMoveRight = GamepadInput.MoveRight();
                _prevAccept = GamepadInput.Accept();
            }
            else
            {
                // With no gamepad the stored states reset, so the first press after connecting
                // counts.
                _prevMoveLeft = false;
                _prevMoveRight = false;
                _prevAccept = false;
            }
        }

        private void OnLoadoutsUpdated(LoadoutInfo[] loadouts)
        {

            _hasReceivedLoadout = true;
            if (loadouts != null && loadouts.Length > 0)
            {
                var slots = _loadoutCollection.Slots;
                for (int i = 0; i < slots.Count; i++)
                {
                    LoadoutSlotView slot = slots[i];
                    // Loadouts are matched to slots by position: slot i takes loadouts[i] and ID
                    // i.
                    LoadoutInfo loadout = loadouts[i];
                    slot.ConfigureGameplaySlot(i, loadout.PrimaryWeapon, loadout.SecondaryWeapon);
                }
            }

            RefreshDisplay();
        }

        private void OnSlotSelected(LoadoutSlotView slot)
        {
            // With a gamepad connected, pointer presses on slots are ignored and selection goes
            // through Accept instead.
            if (!GamepadInput.IsConnected)
            {
                Select(slot.ID);
            }
        }

        private void OnStateChangeSignal(GameplayUIState state)
        {
            _isShown = state == GameplayUIState.SelectLoadout;

            RefreshDisplay();
            // Selection styling is refreshed each time the loadout state is entered, except during
            // FTUE, in line with RefreshDisplay's early return.
            if (_isShown && false == FTUEService.IsActive)
            {
                // Always reset the selection when opening the menu
                UpdateSelection();
            }
        }

        private void OnRoundStateSignal(int obj)
        {
            for (int idx = 0; idx < _loadoutCollection.Slots.Count; idx++)
            {
				// Each round change re-enables every slot, undoing the dimming from OnLoadoutUsed.
				_loadoutCollection.Slots[idx].SetEnabled();
			}
        }

        private void OnTouchDown(InputEventData eventData)
        {
            if (_canvasGroup.blocksRaycasts && !eventData.GamepadConnected)
            {
                GameObject pointerOver = eventData.PointerOver;

                // A touch that lands on no UI object while the panel is open re-sends the last
                // selected loadout, if one is still selected.
                if (pointerOver == null && _lastLoadoutIDSelected >= 0)
                {
                    Select(_lastLoadoutIDSelected);
                }
            }
        }

        private void OnLoadoutUsed(BasePlayerController player, int loadoutIndex)
        {
            // Only the owning player's use of a loadout dims its slot; uses by other players are
            // ignored.
            if (player.IsOwner)
            {
                _loadoutCollection.Slots[loadoutIndex].SetDisabled();
                // When the used loadout was the selected one, selection drops to -1; the Highlight
                // call after this block then moves the cursor to that same index, -1 included,
                // restyles the slots and plays the selection sound.
                if (loadoutIndex == _lastLoadoutIDSelected)
                {
                    _lastLoadoutIDSelected = -1;
                }

                // Re-style buttons
                Highlight(_lastLoadoutIDSelected);
            }
        }

        private void OnInGameMenuToggled(bool isShown)
        {
            // The in-game menu hides the panel without changing _isShown, so closing the menu
            // restores the earlier visibility.
            _isInGameMenuShown = isShown;
            RefreshDisplay();
        }
    }
}
