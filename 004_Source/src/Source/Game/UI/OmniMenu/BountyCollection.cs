/*
 * Drives the menu panel of bounty slots. Each serialized entry is bound to a one-based slot from
 * the view model, and its layout is chosen from the slot's state and whether server time is known.
 * Countdowns tick every frame, and presses are routed to unlock, pay-to-finish or collect requests
 * whose callbacks refresh the layouts and push the box-open screen. An award signal starts a
 * coroutine that flies a box model from a start locator into its slot. A single "bounty ready"
 * local notification is scheduled or cancelled as slots change. While the first-time-user flow
 * (FTUE) is active, entry 0 is shown in a forced state and presses on it use timed mock responses
 * instead of server calls.
 */
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.LocalNotifications;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Core.Tweens;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using Source.Game.UI.Menus.Armory;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// The ticker calls Tick every frame. Initialize and Dispose form a pair that adds and removes
    /// the award-signal and scene-loaded handlers.
    /// </summary>
    public sealed class BountyCollection : SYBEVANBehaviour, IInitialize, ITickable
    {
        public BountyCollection()
        {
        }

        /// <summary>
        /// Most injected members are write-only setters that copy into backing fields declared at
        /// the end of the class, and the rest of the class reads those fields.
        /// </summary>
        [Inject]
        private ServerTime ServerTime { set { _serverTime = value; } }

        /// <summary>
        /// Four separate float tweens are used: this one drives a 0-to-1 progress value for scale,
        /// and the three axis tweens drive X, Y and Z position so that Y can use a different
        /// easing.
        /// </summary>
        [Inject]
        private ITween<float> AnimateTween { set { _animateTween = value; } }

        [Inject]
        private ITween<float> AnimateXTween { set { _animateXTween = value; } }

        [Inject]
        private ITween<float> AnimateYTween { set { _animateYTween = value; } }

        [Inject]
        private ITween<float> AnimateZTween { set { _animateZTween = value; } }

        [Inject]
        private BountyAwardSignal BountyAwardSignal { set { _bountyAwardSignal = value; } }

        [Inject]
        private NavSelectedSignal NavSelectedSignal { set { _navSelectedSignal = value; } }

        [Inject]
        private OmniMenuStateSignal OmniMenuStateSignal { set { _omniMenuStateSignal = value; } }

        [Inject]
        private IDataService DataService { set { _dataService = value; } }

        [Inject]
        private IMessageBox MessageBox { get { return _messageBox; } set { _messageBox = value; } }

        [Inject]
        private LocalNotificationService LocalNotificationService { get; set; }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { set { _requestActiveMenuSignal = value; } }

        [Inject]
        private Pathing Pathing { set { _pathing = value; } }

        [Inject]
        private IBountyCollectionViewModel BountyCollectionViewModel { set { _bountyCollectionViewModel = value; } }

        [Inject]
        private SpinnerBlocker Blocker { set { _blocker = value; } }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private CurrencyView CurrencyView { get; set; }

        [Inject]
        private FTUEService FTUEService { get; set; }

        [Inject]
        private IAudioService AudioService { get; set; }

        [Inject]
        private ISceneLoader SceneLoader { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Subscribes to the press event of every entry. OnDestroy unsubscribes the same array,
            // so the contents of _entries must stay the same between the two calls.
            for (int i = 0; i < _entries.Length; ++i)
            {
                _entries[i].BountyEntryPressed += OnBountyEntryPressed;
            }

            // The box model stays hidden until an award animation runs. Its transform is cached
            // here, and the coroutine checks that cache before it animates.
            if (_bountyBox != null)
            {
                _bountyBox.gameObject.SetActive(false);
                _bountyBoxTransform = _bountyBox.transform;
            }
        }

        public void Initialize()
        {
            if (_bountyAwardSignal != null)
            {
                _bountyAwardSignal.Register(OnAnimateBounty);
            }

            // Dispose removes this handler, so each Initialize needs a matching Dispose.
            SceneLoader.SceneLoaded += OnSceneLoaded;

            // Brings the pending notification into line with the slot data as soon as the panel is
            // wired up.
            UpdateBountyNotification();
        }

        public void Dispose()
        {
            if (_bountyAwardSignal != null)
            {
                _bountyAwardSignal.UnRegister(OnAnimateBounty);
            }

            SceneLoader.SceneLoaded -= OnSceneLoaded;

            // Dispose clears the injected references after the handlers are removed.
            _serverTime = null;
            _bountyAwardSignal = null;
            _navSelectedSignal = null;
            _omniMenuStateSignal = null;
            _messageBox = null;
            LocalNotificationService = null;
            _requestActiveMenuSignal = null;
            _pathing = null;
            Spinner = null;
            CurrencyView = null;
            FTUEService = null;
        }

        private void OnEnable()
        {
            // Slot data is read again each time the panel is shown, so layouts reflect changes
            // made while it was hidden.
            Populate();
        }

        private void OnDisable()
        {
            // Hides the input blocker that AnimateBountyCoroutine raises, so it is not left
            // showing when the panel goes away partway through an animation.
            if (_blocker != null)
            {
                _blocker.gameObject.SetActive(false);
            }
        }

        public void Tick()
        {
            // Tick is called even while the panel is hidden, so it returns early here.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // When server-time availability changes, every layout is rebuilt, because Locked
            // versus the other layouts depends on it. Otherwise only the countdowns advance. For
            // example, if server time drops out, every full slot switches to Locked on the next
            // frame.
            bool hasServerTime = _serverTime.TryGetServerTime(out long now);

            if (_hasServerTime != hasServerTime)
            {
                _hasServerTime = hasServerTime;
                RefreshLayouts();
            }
            else if (_hasServerTime)
            {
                UpdateClocks(now);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            for (int i = 0; i < _entries.Length; ++i)
            {
                _entries[i].BountyEntryPressed -= OnBountyEntryPressed;
            }
        }

        public void OnAnimateBounty(int slotID)
        {
            // The nav signal fires even when the panel is inactive. The animation starts only when
            // the panel is active, because a coroutine cannot be started on an inactive object.
            _navSelectedSignal.Fire(OmniNav.GuidedPlay);
            if (isActiveAndEnabled)
            {
                StartCoroutine(AnimateBountyCoroutine(slotID));
            }
        }

        private void Populate()
        {
            if (_bountyCollectionViewModel != null)
            {
                for (int i = 0; i < _entries.Length; ++i)
                {
                    // Entries are zero-based and slot IDs are one-based, so entry 0 shows slot 1.
                    // The award coroutine and the FTUE code rely on this mapping.
                    int slotID = i + 1;

                    _entries[i].BountySlot = _bountyCollectionViewModel.GetBountySlot(slotID);
                }
            }

            RefreshLayouts();
        }

        private void RefreshLayouts()
        {
            // If no server time was injected, the current layouts are left untouched.
            if (_serverTime == null)
            {
                return;
            }

            _hasServerTime = _serverTime.TryGetServerTime(out long now);

            // Only one bounty may decrypt at a time. If any full slot is decrypting, the other
            // full idle slots are shown as Locked below. This check is skipped while FTUE is
            // active.
            bool hasDecryptingBounty = false;

            if (_hasServerTime && FTUEService.IsActive != true)
            {
                for (int i = 0; i < _entries.Length; ++i)
                {
                    BountySlot slot = _entries[i].BountySlot;

                    if (slot != null && slot.IsFull && slot.IsDecrypting)
                    {
                        hasDecryptingBounty = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < _entries.Length; ++i)
            {
                BountyEntry entry = _entries[i];
                BountySlot slot = _entries[i].BountySlot;

                // During FTUE, slot 0 is replaced by a local copy, so the view model's slot and
                // entry.BountySlot are not changed. The copy is forced by step: StartDecrypting
                // and EndRoundRewards give full and idle, UnlockBountyWithCurrency gives full and
                // decrypting, and any other step gives empty.
                if (i == 0 && slot != null && FTUEService?.IsActive == true)
                {
                    slot = new BountySlot
                    {
                        IsDecrypting = slot.IsDecrypting,
                        IsFull = slot.IsFull,
                        PackID = slot.PackID,
                        ReadyBy = slot.ReadyBy,
                        SlotID = slot.SlotID
                    };

                    slot.IsFull = true;

                    if (FTUEService?.CurrentStepIndex == FTUEStepIndex.StartDecryptingBountyStep ||
                        FTUEService?.CurrentStepIndex == FTUEStepIndex.EndRoundRewardsStep)
                    {
                        slot.IsDecrypting = false;
                    }
                    else
                    {
                        if (FTUEService?.CurrentStepIndex == FTUEStepIndex.UnlockBountyWithCurrencyStep)
                        {
                            slot.IsDecrypting = true;
                        }
                        else
                        {
                            slot.IsFull = false;
                        }
                    }
                }

                if (slot == null)
                {
                    continue;
                }

                if (!slot.IsFull)
                {
                    entry.SetLayout(BountyEntryLayout.Empty);
                }
                else
                {
                    // Pack values default to zero when no pack is found. While FTUE is active, a
                    // missing pack falls back to a cost of 10 per interval, 60 minutes to open and
                    // 10 minutes per interval.
                    int costPerInterval = 0;
                    int openTimeInMinutes = 0;
                    int minutesPerInterval = 0;

                    if (slot.IsFull)
                    {
                        Pack pack = _dataService.GetPack(slot.PackID);
                        if (pack != null)
                        {
                            costPerInterval = pack.CostPerInterval;
                            openTimeInMinutes = pack.OpenTimeInMinutes;
                            minutesPerInterval = pack.MinutesPerInterval; 
                        }
                        else
                        {
                            if (FTUEService?.IsActive == true)
                            {
                                costPerInterval = 10;
                                openTimeInMinutes = 60;
                                minutesPerInterval = 10;
                            }
                        }                       
                    }

                    // A full slot is shown as Locked when there is no server time. An idle slot is
                    // Locked while another slot decrypts, and AvailableToDecrypt otherwise. A
                    // decrypting slot gets its countdown applied at once, and that can move it
                    // straight to Decrypted.
                    if (!_hasServerTime)
                    {
                        entry.SetLayout(BountyEntryLayout.Locked, costPerInterval, openTimeInMinutes, minutesPerInterval);
                    }
                    else if (!slot.IsDecrypting)
                    {
                        if (hasDecryptingBounty)
                        {
                            entry.SetLayout(BountyEntryLayout.Locked, costPerInterval, openTimeInMinutes, minutesPerInterval);
                        }
                        else
                        {
                            entry.SetLayout(BountyEntryLayout.AvailableToDecrypt, costPerInterval, openTimeInMinutes, minutesPerInterval);
                        }
                    }
                    else
                    {
                        entry.SetLayout(BountyEntryLayout.Decrypting, costPerInterval, openTimeInMinutes, minutesPerInterval);
                        UpdateCountdown(entry, now);
                    }
                }
            }
        }

        private void UpdateClocks(long now)
        {
            for (int i = 0; i < _entries.Length; ++i)
            {
                // Only entries still counting down are updated. Decrypted entries stay as they are
                // until the next full relayout.
                if (_entries[i].Layout == BountyEntryLayout.Decrypting)
                {
                    UpdateCountdown(_entries[i], now);
                }
            }
        }

        private void UpdateCountdown(BountyEntry entry, long now)
        {
            BountySlot slot = entry.BountySlot;

            // ReadyBy and server time are subtracted directly and treated as seconds. For example,
            // ReadyBy 1000 and now 940 give 60, which is shown as the countdown. At now 1000 the
            // result is 0, and the entry turns Decrypted. FTUE pins the value to 3600, so an FTUE
            // entry never reaches Decrypted here.
            int timeLeftInSeconds = (int)(slot.ReadyBy - now);

            if (FTUEService?.IsActive == true)
            {
                timeLeftInSeconds = 3600;
            }

            if (timeLeftInSeconds > 0)
            {
                entry.SetCountdown(timeLeftInSeconds);
            }
            else
            {
                entry.SetLayout(BountyEntryLayout.Decrypted);
            }
        }

        private void StopSpinners()
        {
            for (int i = 0; i < _entries.Length; ++i)
            {
                // The pressed entry is not kept by reference, so the spinner is cleared on every
                // entry.
                _entries[i].SetSpinner(Spinner, false);
            }
        }

        /// <summary>
        /// The Animator parameter ID is hashed once and reused for each SetFloat call.
        /// </summary>
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        /// <summary>
        /// Timings are in seconds: a hold at the start locator, then the flight into the slot, then
        /// a pause before the menu closes.
        /// </summary>
        private const float AnimateBountyDuration = 0.9f;
        private const float AnimateBountyStartDelay = 0.8f;
        private const float AnimateBountyEndDelay = 0.5f;

        private IEnumerator AnimateBountyCoroutine(int slotID)
        {
            // Converts the one-based slot ID back to an entry index. The guard below requires that
            // index to be below the entry count and every animation reference to be set. If the
            // guard fails, the coroutine only lowers the blocker.
            int index = slotID - 1;

            if (_blocker != null)
            {
                _blocker.SetActive(true);
            }

            if (index < _entries.Length && _bountyBox != null && _bountyBoxTransform != null && _navSelectedSignal != null &&
                _omniMenuStateSignal != null && _animateTween != null && _animateStartLocator != null && _animateXTween != null &&
                _animateYTween != null)
            {
                BountyEntry entry = _entries[index];

                Vector3 startPosition = _animateStartLocator.position;
                Vector3 startScale = _bountyBoxTransform.localScale;

                // The start scale is the box's own local scale multiplied component-wise by the
                // locator's scale, and the flight lerps back to the box's original scale. For
                // example, box (1,1,1) with locator (2,2,2) starts at 2 and ends at 1.
                startScale.Scale(_animateStartLocator.localScale);

                Vector3 startLocalScale = _bountyBoxTransform.localScale;

                // The target entry shows as empty while the box is in flight, until RefreshLayouts
                // reveals the slot's real state after landing.
                entry.SetLayout(BountyEntryLayout.Empty);

                _bountyBox.gameObject.SetActive(true);

                _bountyBoxTransform.position = startPosition;
                _bountyBoxTransform.localScale = startScale;
                _bountyBoxTransform.rotation = Quaternion.Euler(-10f, 0.0f, 0.0f);

                if (entry.BountySlot != null)
                {
                    Pack pack = _dataService.GetPack(entry.BountySlot.PackID);

                    if (pack != null)
                    {
                        // The integer value of the rarity enum minus one goes to the Animator. An
                        // enum value of 1 becomes 0.
                        _bountyBox.SetFloat(RarityParam, (int)pack.Rarity - 1.0f);
                    }
                }

                float animateStart = Time.time;

                // Hold phase: for 0.8 s the box tracks the locator each frame, in case the locator
                // moves, and spins at 100 degrees per second around Y.
                while (Time.time - animateStart < AnimateBountyStartDelay)
                {
                    _bountyBoxTransform.position = _animateStartLocator.position;
                    _bountyBoxTransform.Rotate(0.0f, -100.0f * Time.deltaTime, 0.0f);

                    yield return null;
                }

                // The landing point is sampled once after the hold, so the flight heads to the
                // entry's locator as it was at that moment.
                Vector3 endPosition = entry.BountyBoxLocator.position;

                // All four tweens share one duration, so the Running state of the progress tween
                // alone ends the loop. Each tween is advanced by hand once per frame.
                _animateTween.Start(0.0f, 1.0f, EasingTypes.BackIn, AnimateBountyDuration);
                _animateXTween.Start(startPosition.x, endPosition.x, EasingTypes.BackIn, AnimateBountyDuration);
                _animateYTween.Start(startPosition.y, endPosition.y, EasingTypes.CubicOut, AnimateBountyDuration);
                _animateZTween.Start(startPosition.z, endPosition.z, EasingTypes.BackIn, AnimateBountyDuration);

                while (_animateTween.State == TweenState.Running)
                {
                    _animateTween.Update();
                    _animateXTween.Update();
                    _animateYTween.Update();
                    _animateZTween.Update();

                    _bountyBoxTransform.position = new Vector3(_animateXTween.Value, _animateYTween.Value, _animateZTween.Value);
                    // Vector3.Lerp clamps its factor, so while the BackIn curve dips below zero
                    // the box keeps its start scale.
                    _bountyBoxTransform.localScale = Vector3.Lerp(startScale, startLocalScale, _animateTween.Value);
                    _bountyBoxTransform.Rotate(0.0f, -100.0f * Time.deltaTime, 0.0f);

                    yield return null;
                }

                _bountyBox.gameObject.SetActive(false);

                RefreshLayouts();

                // If the awarded slot ends up idle (AvailableToDecrypt or Locked), the menu closes
                // after a 0.5 s pause. A slot in any other layout leaves the menu open.
                if (index < _entries.Length &&
                    (entry.Layout == BountyEntryLayout.AvailableToDecrypt || entry.Layout == BountyEntryLayout.Locked))
                {
                    float animateEnd = Time.time;

                    while (Time.time - animateEnd < AnimateBountyEndDelay)
                    {
                        yield return null;
                    }

                    _omniMenuStateSignal.Fire(OmniMenuState.CloseRequested);
                }
            }

            // The blocker is lowered on both the animated path and the path where the guard
            // failed.
            if (_blocker != null)
            {
                _blocker.gameObject.SetActive(false);
            }
        }

        private const string BountyNotificationTitle = "Bounty";
        private const string BountyNotificationDescription = "One of your bounty chests is ready to open!";
        /// <summary>
        /// The notification and scene-load loops assume three slots, whatever the length of
        /// _entries.
        /// </summary>
        private const int BountySlotCount = 3;

        private void UpdateBountyNotification()
        {
            // Cancelling first means at most one BountyReady notification is ever pending. The
            // loop stops at the first full decrypting slot, even when that slot is already done,
            // so later slots are never scheduled. For example, if slot 1 is ready in 120 s, the
            // notification is scheduled for 120 s.
            CancelBountyNotification();

            if (LocalNotificationService != null &&
                _bountyCollectionViewModel != null &&
                _serverTime.TryGetServerTime(out long now))
            {
                for (int slotID = 1; slotID <= BountySlotCount; ++slotID)
                {
                    BountySlot slot = _bountyCollectionViewModel.GetBountySlot(slotID);

                    if (slot != null && slot.IsFull && slot.IsDecrypting)
                    {
                        int timeLeftInSeconds = (int)(slot.ReadyBy - now);

                        if (timeLeftInSeconds > 0)
                        {
                            LocalNotificationService.ScheduleNotification(
                                LocalNotificationType.BountyReady,
                                BountyNotificationTitle,
                                BountyNotificationDescription,
                                timeLeftInSeconds);
                        }

                        return;
                    }
                }
            }
        }

        private void CancelBountyNotification()
        {
            if (LocalNotificationService != null)
            {
                LocalNotificationService.CancelNotification(LocalNotificationType.BountyReady);
            }
        }

        /// <summary>
        /// Called by name through Invoke 0.35 s after an FTUE unlock press, in place of a server
        /// reply. It releases the press lock and shows entry 0 as Decrypting.
        /// </summary>
        private void FTUEMockStartDecryptResponse()
        {
            StopSpinners();

            _pressedSlotID = -1;

            _entries[0].SetLayout(BountyEntryLayout.Decrypting);
        }

        public void OnBountyEntryPressed(BountyEntry entry)
        {
            // A value of -1 means no request is pending. Presses made while a request is pending
            // are ignored apart from the sound at the end.
            if (_pressedSlotID == -1)
            {
                if (FTUEService?.IsActive != true)
                {
                    entry.SetSpinner(Spinner, true);
                }

                switch (entry.Layout)
                {
                    case BountyEntryLayout.AvailableToDecrypt:

                        // The slot ID is recorded as the pending request. Under FTUE the current
                        // step is completed and the mock reply is scheduled. Otherwise the server
                        // unlock is requested, with OnStartBounty as the callback.
                        _pressedSlotID = entry.BountySlot.SlotID;

                        if (FTUEService?.IsActive == true)
                        {
                            entry.SetSpinner(Spinner, true);
                            FTUEService?.CompleteStep();

                            Invoke("FTUEMockStartDecryptResponse", 0.35f);
                        }
                        else
                        {
                            _bountyCollectionViewModel.UnlockBounty(_pressedSlotID, OnStartBounty);
                        }

                        break;
                    case BountyEntryLayout.Decrypting:

                        // Under FTUE, pressing a decrypting chest acts out an immediate open. It
                        // sets an open context for pack 1 with a single inventory update,
                        // refreshes currency, pushes the box-open screen and closes the menu,
                        // without setting _pressedSlotID.
                        if (FTUEService?.IsActive == true)
                        {
                            // FTUE Mock for opening chest i.e. its already decrypted
                            RefreshLayouts();
                            CancelBountyNotification();

                            _bountyCollectionViewModel.SetBountyOpenContext(1,
                                new[]
                                {
                                    new InventoryUpdate
                                    {
                                        Amount = 1,
                                        Path = $"weapon_types({6}).blueprints_collected"
                                    }
                                });
                            CurrencyView.Refresh(true);
                            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
                            _omniMenuStateSignal.Fire(OmniMenuState.CloseRequested);
                        }
                        else
                        {
                            // Outside FTUE, pressing a decrypting slot pays currency to finish it
                            // now. The pack ID is kept so the callback can build the open context.
                            _pressedSlotID = entry.BountySlot.SlotID;
                            _pressedPackID = entry.BountySlot.PackID;

                            _bountyCollectionViewModel.CollectBountyWithCurrency(_pressedSlotID, OnBuyBountyNow);
                        }

                        break;
                    case BountyEntryLayout.Decrypted:

                        _pressedSlotID = entry.BountySlot.SlotID;
                        _pressedPackID = entry.BountySlot.PackID;

                        _bountyCollectionViewModel.CollectBounty(_pressedSlotID, OnOpenBounty);

                        break;
                    default:

                        LogError("Unsupported bounty pressed event layout: " + entry.Layout);

                        break;
                }
            }

            // This sound plays on every press, including presses ignored while a request is
            // pending.
            AudioService.Play(_bountyDecryptAudioEvent);
        }

        /// <summary>
        /// A successful unlock starts a new countdown, so the notification is scheduled again. On
        /// either outcome the press lock is released at the end.
        /// </summary>
        private void OnStartBounty(UnlockBountyResponse response)
        {
            StopSpinners();

            if (response.Success)
            {
                RefreshLayouts();

                UpdateBountyNotification();
            }
            else if (_messageBox != null)
            {
                _messageBox.ShowServerError(response);
            }

            _pressedSlotID = -1;
        }

        private void OnBuyBountyNow(UnlockBountyResponse response)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // reply that arrives after destruction returns here before it touches the view.
            if (this == null)
            {
                return;
            }

            StopSpinners();

            if (response.Success)
            {
                RefreshLayouts();
                CancelBountyNotification();

                // The box-open screen is pushed only when the view model accepts the open context.
                if(_bountyCollectionViewModel.SetBountyOpenContext(_pressedPackID, response.InventoryUpdates))
                {
                    CurrencyView.Refresh(false);
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
                }
            }
            else if (response != null && response.Error != null && response.Error.PlatformCode == PlatformErrorCode.NotEnoughParagon)
            {
                _messageBox.Show("Paragon", "You do not have enough paragon to open this bounty.", MessageBoxType.Confirm, "CONFIRM", "CANCEL", null, null);
                AudioService.Play(_notEnoughCashAudioEvent);
            }
            else if (_messageBox != null)
            {
                _messageBox.ShowServerError(response);
            }

            _pressedSlotID = -1;

            AudioService.Play(_bountyDecryptAudioEvent);
        }

        private void OnOpenBounty(UnlockBountyResponse response)
        {
            StopSpinners();

            if (response.Success)
            {
                RefreshLayouts();
                CancelBountyNotification();
                if (_bountyCollectionViewModel.SetBountyOpenContext(_pressedPackID, response.InventoryUpdates))
                {
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
                }
            }
            else if (_messageBox != null)
            {
                _messageBox.ShowServerError(response);
            }

            _pressedSlotID = -1;
        }

        /// <summary>
        /// On entering the gameplay scene, if any decrypting slot finishes within five minutes (300
        /// s), the pending notification is cancelled. For example, 200 s left, or a slot already
        /// overdue, cancels it.
        /// </summary>
        private void OnSceneLoaded(string oldScene, string newScene)
        {
            if (newScene == SceneNames.Gameplay)
            {
                if (_serverTime != null && _serverTime.TryGetServerTime(out long now))
                {
                    for (int slotID = 1; slotID <= BountySlotCount; ++slotID)
                    {
                        BountySlot slot = _bountyCollectionViewModel.GetBountySlot(slotID);

                        if (slot != null && slot.IsFull && slot.IsDecrypting)
                        {
                            long timeLeftInSeconds = slot.ReadyBy - now;

                            if (timeLeftInSeconds < 60L * 5L)
                            {
                                CancelBountyNotification();
                                return;
                            }
                        }
                    }
                }
            }
        }

        private Source.Core.Caches.ServerTime _serverTime;

        private IDataService _dataService;
        private IMessageBox _messageBox;

        private Transform _bountyBoxTransform;
        /// <summary>
        /// Server-time availability as last seen, which Tick compares against to detect a change.
        /// </summary>
        private bool _hasServerTime;
        private ITween<float> _animateTween;
        private ITween<float> _animateXTween;
        private ITween<float> _animateYTween;
        private ITween<float> _animateZTween;
        
        private BountyAwardSignal _bountyAwardSignal;
        private NavSelectedSignal _navSelectedSignal;
        private OmniMenuStateSignal _omniMenuStateSignal;
        private RequestActiveMenuSignal _requestActiveMenuSignal;
        private Pathing _pathing;
        private IBountyCollectionViewModel _bountyCollectionViewModel;
        private SpinnerBlocker _blocker;
        /// <summary>
        /// The sentinel -1 marks that no slot request is in flight. Every response handler resets
        /// it.
        /// </summary>
        private int _pressedSlotID = -1;
        private int _pressedPackID = -1;

        /// <summary>
        /// Array order defines the slot mapping: entry i shows slot i + 1.
        /// </summary>
        [SerializeField]
        private BountyEntry[] _entries;
        [SerializeField]
        private AudioEvent _bountyDecryptAudioEvent;
        [SerializeField]
        private AudioEvent _bountyClickedAudioEvent;
        [SerializeField]
        private AudioEvent _notEnoughCashAudioEvent;
        [SerializeField]
        private Animator _bountyBox;
        /// <summary>
        /// The award animation reads this locator's world position and its local scale.
        /// </summary>
        [SerializeField]
        private Transform _animateStartLocator;
    }
}
