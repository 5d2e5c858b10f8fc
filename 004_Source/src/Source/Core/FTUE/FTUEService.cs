/*
 * Runs the first-time tutorial as a state machine over the FTUESteps table. Start restores a step
 * from a PlayerPrefs checkpoint and then either connects to the tutorial loopback or loads the
 * menu scene. The step is announced when the local pawn spawns or the menu scene loads. Tick
 * advances timers and tests exit triggers, and kills or outside callers call CompleteStep, which
 * runs exit effects and starts a transition that Tick ends with MoveToNextStep. MoveToNextStep
 * moves the base index up one enum value, or ends the tutorial when no entry follows. A dynamic
 * step can override the base step with its own timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorviRio.Core;
using Neon.Core.IO;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Debugging;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Projectiles;
using Source.Game.UI.Menus;
using Source.Game.UI.OtherMenus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Core.FTUE
{
    /// <summary>
    /// Initialize publishes this object through the static Instance. Tick reads
    /// Time.unscaledDeltaTime, so step timers assume one call per frame and are unaffected by
    /// Time.timeScale.
    /// </summary>
    public class FTUEService : IInitialize, IDisposable, ITickable
    {
        /// <summary>
        /// Dispose sets every injected property except LoopbackService to null, so members that use
        /// them throw after Dispose unless they check for null, as the fade-handler registration
        /// methods do.
        /// </summary>
        [Inject] private ISBMLog Logger { get; set; }

        [Inject] private FTUEOverlay FTUEOverlay { get; set; }

        [Inject] private UICutout UICutout { get; set; }

        /// <summary>
        /// Its LocalPlayerFacade is read for Distance triggers, for the spawn check in
        /// SpawnAirstrikeTargetsStep and for the FirstStep shortcut. Entering a Distance-trigger
        /// step needs a non-null local facade, since HandleStepChange reads its Position.
        /// </summary>
        [Inject] private IArmajetClientService ArmajetClientService { get; set; }

        [Inject] private INeonService NeonService { get; set; }

        /// <summary>
        /// Checked on entering EndRoundRewardsStep; if it is running it is stopped right after
        /// NeonService.Disconnect.
        /// </summary>
        [Inject] private IArmajetLoopbackService LoopbackService { get; set; }

        /// <summary>
        /// Asked to load a projectile on entering SpendAllAmmoStep, alongside the weapon and regen
        /// commands sent there.
        /// </summary>
        [Inject] private ProjectilePool ProjectilePool { get; set; }

        [Inject] private IMessageBox MessageBox { get; set; }

        [Inject] private OtherMenuSystem OtherMenuSystem { get; set; }

        [Inject] private ISceneLoader SceneLoader { get; set; }

        [Inject] private IAudioService AudioService { get; set; }

        /// <summary>
        /// Its UserData.Profile.Alias decides whether EnterAliasStep opens the alias menu and, once
        /// non-empty, lets Tick complete that step.
        /// </summary>
        [Inject] private IPlayerCache PlayerCache { get; set; }

        [Inject] private IDataService DataService { get; set; }

        [Inject] private StartScreenContext StartScreenContext { get; set; }

        /// <summary>
        /// Supplies the timestamps stored with checkpoints and compared in Start against
        /// CheckpointExpirationTimeInSeconds, so its values are treated as seconds.
        /// </summary>
        [Inject] private ServerTime ServerTime { get; set; }

        /// <summary>
        /// Faded to black in Start when resuming at a gameplay checkpoint other than FirstStep.
        /// </summary>
        [Inject] private Overlay Overlay { get; set; }

        /// <summary>
        /// Fired when a step is announced after the local pawn spawns or the Menus scene loads, not
        /// from Start itself.
        /// </summary>
        [Inject] private FTUEStartedSignal FTUEStartedSignal { get; set; }

        /// <summary>
        /// Carries the step and an isCompleted flag: true when CompleteStep begins a transition,
        /// false when a step is entered or a dynamic step ends.
        /// </summary>
        [Inject] private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

        [Inject] private FTUEEndedSignal FTUEEndedSignal { get; set; }

        /// <summary>
        /// Carries the server slash commands, such as /sv_set_timescale, that the tutorial uses to
        /// change the match; each one is a plain chat string.
        /// </summary>
        [Inject] private SendChatMessageSignal SendChatMessageSignal { get; set; }

        /// <summary>
        /// Fired with GameTeam.None from OnJoinedRoom while the tutorial is active.
        /// </summary>
        [Inject] private RequestJoinSignal RequestJoinSignal { get; set; }

        [Inject] private PawnKilledSignal PawnKilledSignal { get; set; }

        [Inject] private JoinedRoomSignal JoinedRoomSignal { get; set; }

        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }

        /// <summary>
        /// Fired here by RestartWithoutFTUE and also handled here by OnApplicationReload.
        /// </summary>
        [Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject] private LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }

        public const int PlayerAvatarID = 1;
        public const int PlayerSkinID = 73;
        public const int EnemyAvatarID = 4;
        public const int EnemySkinID = 76;
        public const int JetpackID = 1;
        public const int BountyUnlockedWeaponTypeID = 6;
        /// <summary>
        /// Passed into the FreePlayCountdownStep and DynamicFuelStep entries of FTUESteps.
        /// </summary>
        public const float FreePlayCountdownTime = 3f;
        public const float DynamicFuelStepFillUpDelay = 1f;
        public const float DynamicFuelStepFillUpTime = 2f;
        /// <summary>
        /// OnPawnKilled completes FreePlayStep when the kill counter equals this value exactly.
        /// </summary>
        public const int FreePlayRequiredKillCount = 2;
        /// <summary>
        /// Seconds into ReloadStep after which Tick clears IsFreezingAmmoRegen.
        /// </summary>
        private const float ReloadStepReloadDelay = 2f;
        /// <summary>
        /// Formatted with F1 into the regen command on SpendAllAmmoStep entry, giving
        /// "/sv_set_regen_multiplier 0 1.5 false" under a culture whose decimal separator is a dot.
        /// It is also passed into the BlueprintCompleteStep entry.
        /// </summary>
        private const float ReloadStepReloadTimeMultiplier = 1.5f;
        private const float BaseBlacktuskReloadTime = 1.6f;
        /// <summary>
        /// Passed into nine of the menu step entries.
        /// </summary>
        private const float ShowPopupDelay = 0.25f;
        /// <summary>
        /// Base unit for menu timing. Entries scale it, so EndRoundRewardsStep gets 1 × 3 = 3 and 1
        /// × 4.5 = 4.5, and Tick waits 1 × 1.2 = 1.2 s in EnterAliasStep before completing it.
        /// </summary>
        private const float MenuTransitionDelay = 1f;
        /// <summary>
        /// 259200 / 3600 = 72 hours. Start discards a checkpoint older than this, measured by
        /// server time.
        /// </summary>
        private const int CheckpointExpirationTimeInSeconds = 259200;
        /// <summary>
        /// PlayerPrefs keys. The save time is stored as a string because PlayerPrefs has no 64-bit
        /// integer setter; Start parses it back with long.TryParse.
        /// </summary>
        private const string CheckpointSaveTimeKey = "FTUECheckpointSaveTime";
        /// <summary>
        /// Holds the raw int value of the checkpoint FTUEStepIndex.
        /// </summary>
        private const string CheckpointStepKey = "FTUECheckpointStep";
        private const string PressAnywhereToContinueText = "Tap anywhere to continue!";
        /// <summary>
        /// Menu overlay targets mapped to the steps in which they are affected; read through
        /// GetRelevantStepIndices.
        /// </summary>
        private static readonly Dictionary<FTUEOverlayAffecteeStep, ReadOnlyCollection<FTUEStepIndex>> OverlayAffecteeSteps;

        /// <summary>
        /// In-game highlight targets mapped to the steps in which they are active. One target can
        /// map to several steps, as Enemy does, and one step can appear under several targets, as
        /// ReloadStep does.
        /// </summary>
        private static readonly Dictionary<FTUEActivateeStep, ReadOnlyCollection<FTUEStepIndex>> ActivateeSteps;

        /// <summary>
        /// The step table. MoveToNextStep walks it by adding one to the enum value, so base steps
        /// need consecutive enum values, and the first missing value ends the tutorial.
        /// </summary>
        private static readonly Dictionary<FTUEStepIndex, FTUEStep> FTUESteps;

        /// <summary>
        /// Steps whose entry saves a checkpoint in HandleStepChange; Start resumes from the last
        /// one saved.
        /// </summary>
        private static readonly List<FTUEStepIndex> CheckpointSteps;
        /// <summary>
        /// Static, so it is shared by every instance and outlives Dispose; RestartWithoutFTUE sets
        /// it before firing the reload.
        /// </summary>
        public static bool SkipFTUE = false;
        public static bool ForceFTUE = false;
        /// <summary>
        /// Elapsed unscaled time in the base step. It stops advancing while a dynamic step
        /// overrides, and ZeroOutStepTimer leaves it alone across the dynamic step's start and end,
        /// so the base step resumes with the time it had.
        /// </summary>
        private float _baseStepTimer;
        /// <summary>
        /// Elapsed unscaled time in the overriding dynamic step; reset each time ZeroOutStepTimer
        /// runs and when a dynamic step starts.
        /// </summary>
        private float _overridingDynamicStepTimer;
        /// <summary>
        /// Kills counted by OnPawnKilled since the last base-to-base step change; dynamic steps do
        /// not reset it.
        /// </summary>
        private int _killCount;
        /// <summary>
        /// Local pawn position captured on entering a Distance-trigger step; Tick measures the
        /// movement from here.
        /// </summary>
        private Vector3 _playerPositionAtStartOfStep;
        /// <summary>
        /// Set by CompleteStep for steps with an outgoing transition and cleared by MoveToNextStep.
        /// While it is set, Tick skips the exit trigger and tests TransitionTime instead, and
        /// CompleteStep drops repeat calls.
        /// </summary>
        private bool _isTransitioning;
        /// <summary>
        /// First table entry, in enumeration order, whose UIVisibility includes the matching stick
        /// flag. The constructor sets it once, and the Is*JoystickEnabled properties compare
        /// BaseStepIndex against it.
        /// </summary>
        private readonly FTUEStepIndex _moveJoystickEnableStep;
        private readonly FTUEStepIndex _primaryJoystickEnableStep;
        private readonly FTUEStepIndex _secondaryJoystickEnableStep;
        /// <summary>
        /// InvalidDynamicStep means no dynamic step is overriding; CurrentStepIndex and StepTimer
        /// both switch on this field.
        /// </summary>
        private FTUEStepIndex _overridingDynamicStepIndex = FTUEStepIndex.InvalidDynamicStep;
        /// <summary>
        /// Dynamic steps already started since the last Start, so each one runs at most once per
        /// run; Start clears it.
        /// </summary>
        private readonly List<FTUEStepIndex> _completedDynamicStepIndices = new List<FTUEStepIndex>();

        /// <summary>
        /// Scans FTUESteps once to find where each stick first becomes visible. The static
        /// constructor has already filled the table, because C# runs it before the first instance
        /// constructor.
        /// </summary>
        public FTUEService()
        {
            var shouldCheckMove = false;
            var shouldCheckPrimary = false;
            var shouldCheckSecondary = false;

            foreach (var step in FTUESteps)
            {
                // The should-check flag keeps the first match, so later steps that also show the
                // stick do not overwrite the field. If no entry has the flag, the field keeps
                // default(FTUEStepIndex), and the matching Is*Enabled property compares against
                // that.
                if (!shouldCheckMove && step.Value.UIVisibility.HasFlag(FTUEUIVisibility.LeftStick))
                {
                    shouldCheckMove = true;
                    _moveJoystickEnableStep = step.Key;
                }

                if (!shouldCheckPrimary && step.Value.UIVisibility.HasFlag(FTUEUIVisibility.PrimaryStick))
                {
                    shouldCheckPrimary = true;
                    _primaryJoystickEnableStep = step.Key;
                }

                if (!shouldCheckSecondary && step.Value.UIVisibility.HasFlag(FTUEUIVisibility.SecondaryStick))
                {
                    shouldCheckSecondary = true;
                    _secondaryJoystickEnableStep = step.Key;
                }
            }
        }

        /// <summary>
        /// Returns a new Vector2D on each read; the coordinates are constant.
        /// </summary>
        public static Vector2D FiringStepPosition => new Vector2D(24.52f, -18.14f);

        /// <summary>
        /// Set in Initialize and cleared in Dispose, so it is null before the first and after the
        /// second.
        /// </summary>
        public static FTUEService Instance { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Sum of every value ZeroOutStepTimer reads from StepTimer. Nothing here resets it, so it
        /// spans the whole run, transitions included.
        /// </summary>
        public float FTUETimer { get; private set; }

        /// <summary>
        /// The position in the linear step sequence; a dynamic step overrides it without changing
        /// it. Start sets it from a checkpoint, MoveToNextStep increments it, and
        /// RestartWithoutFTUE and SkipGameplayPortion jump it.
        /// </summary>
        public FTUEStepIndex BaseStepIndex { get; private set; }

        /// <summary>
        /// Set by MoveToNextStep to the step being left, which can be a dynamic step.
        /// ZeroOutStepTimer and HandleStepChange check it to tell whether a dynamic step was
        /// involved.
        /// </summary>
        public FTUEStepIndex PreviousStepIndex { get; private set; }

        /// <summary>
        /// Timer value read by the most recent ZeroOutStepTimer call.
        /// </summary>
        public float PreviousStepTime { get; private set; }

        /// <summary>
        /// Reads the timer of whichever step is current, matching the choice in CurrentStepIndex.
        /// </summary>
        public float StepTimer => _overridingDynamicStepIndex != FTUEStepIndex.InvalidDynamicStep
            ? _overridingDynamicStepTimer
            : _baseStepTimer;

        /// <summary>
        /// This property and the next two return null rather than throw when the index has no
        /// FTUESteps entry, such as one past the last base step. Callers that dereference the
        /// result need the index to be in the table.
        /// </summary>
        public FTUEStep PreviousStep
        {
            get
            {
                FTUESteps.TryGetValue(PreviousStepIndex, out FTUEStep step);
                return step;
            }
        }

        public FTUEStep CurrentStep
        {
            get
            {
                FTUESteps.TryGetValue(CurrentStepIndex, out FTUEStep step);
                return step;
            }
        }

        public FTUEStep BaseStep
        {
            get
            {
                FTUESteps.TryGetValue(BaseStepIndex, out FTUEStep step);
                return step;
            }
        }

        /// <summary>
        /// The dynamic step when one overrides, otherwise the base step. Most step checks in this
        /// class read this, while the visibility and joystick checks read the base step.
        /// </summary>
        public FTUEStepIndex CurrentStepIndex => _overridingDynamicStepIndex != FTUEStepIndex.InvalidDynamicStep
            ? _overridingDynamicStepIndex
            : BaseStepIndex;

        /// <summary>
        /// True only during SpendAllAmmoStep; a dynamic step overriding it makes this false.
        /// </summary>
        public bool IsWaitingForEmptyAmmo => IsActive && CurrentStepIndex == FTUEStepIndex.SpendAllAmmoStep;

        /// <summary>
        /// Set on entering DynamicFuelStep and cleared when that step completes; Tick calls
        /// AudioService.StopAll on every call while it is set.
        /// </summary>
        public bool HasFrozenInputs { get; private set; }

        /// <summary>
        /// Set on entering SpendAllAmmoStep and cleared by Tick once ReloadStep has run for
        /// ReloadStepReloadDelay seconds.
        /// </summary>
        public bool IsFreezingAmmoRegen { get; private set; }

        public float IntroSequenceCameraLerpTime => FTUEOverlay.IntroSequenceCameraLerpTime;

        /// <summary>
        /// Compares the enum order of the base step against the first step that shows the left
        /// stick. If that step is WalkingStep, the stick is enabled at WalkingStep and at every
        /// step with a higher enum value.
        /// </summary>
        public bool IsMoveJoystickEnabled => BaseStepIndex >= _moveJoystickEnableStep;

        public bool IsPrimaryJoystickEnabled => BaseStepIndex >= _primaryJoystickEnableStep;

        public bool IsSecondaryJoystickEnabled => BaseStepIndex >= _secondaryJoystickEnableStep;

        /// <summary>
        /// Instance is set before any handler is registered, so it is already available when a
        /// signal arrives. Each registration here has a matching removal in Dispose.
        /// </summary>
        public void Initialize()
        {
            Instance = this;

            PawnKilledSignal.Register(OnPawnKilled);
            JoinedRoomSignal.Register(OnJoinedRoom);
            GameStateChangedSignal.Register(OnGameStateChanged);
            // SceneManager.sceneLoaded is a static event, so this subscription keeps a reference
            // to the service until Dispose removes it.
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Both UICutout fade events are forwarded to FTUEOverlay; see OnFadeInBegin and
            // OnFadeComplete.
            UICutout.OnFadeInComplete += OnFadeComplete;
            UICutout.OnFadeInBegin += OnFadeInBegin;
            ApplicationReloadSignal.Register(OnApplicationReload);
            LocalPawnCreatedSignal.Register(OnLocalPawnCreated);
        }

        /// <summary>
        /// Undoes Initialize and then drops the injected references.
        /// </summary>
        public void Dispose()
        {
            Instance = null;

            PawnKilledSignal.UnRegister(OnPawnKilled);
            JoinedRoomSignal.UnRegister(OnJoinedRoom);
            GameStateChangedSignal.UnRegister(OnGameStateChanged);
            SceneManager.sceneLoaded -= OnSceneLoaded;
            UICutout.OnFadeInComplete -= OnFadeComplete;
            UICutout.OnFadeInBegin -= OnFadeInBegin;
            ApplicationReloadSignal.UnRegister(OnApplicationReload);
            LocalPawnCreatedSignal.UnRegister(OnLocalPawnCreated);

            // The local facade may still hold OnLocalPawnSpawned if it was created but never
            // spawned, because that handler removes itself only when it runs.
            var pawn = ArmajetClientService?.LocalPlayerFacade;
            if (pawn != null)
            {
                pawn.FacadeSpawned -= OnLocalPawnSpawned;
            }

            Logger = null;
            FTUEOverlay = null;
            UICutout = null;
            ArmajetClientService = null;
            NeonService = null;

            ProjectilePool = null;
            MessageBox = null;
            OtherMenuSystem = null;
            SceneLoader = null;
            AudioService = null;
            PlayerCache = null;
            DataService = null;
            StartScreenContext = null;
            ServerTime = null;
            Overlay = null;

            FTUEStartedSignal = null;
            FTUEStepChangedSignal = null;
            FTUEEndedSignal = null;
            SendChatMessageSignal = null;
            RequestJoinSignal = null;
            PawnKilledSignal = null;
            JoinedRoomSignal = null;
            GameStateChangedSignal = null;
            ApplicationReloadSignal = null;
            LocalPawnCreatedSignal = null;
        }

        public void Tick()
        {
            // Nothing runs while the current index has no table entry. This includes the time
            // after the tutorial ends, when the base index sits one past the last entry.
            var currentStep = CurrentStep;
            if (currentStep == null)
            {
                return;
            }

            // Only the timer of the current step advances, so the base timer is paused during a
            // dynamic step.
            if (currentStep.IsDynamic)
            {
                _overridingDynamicStepTimer += Time.unscaledDeltaTime;
            }
            else
            {
                _baseStepTimer += Time.unscaledDeltaTime;
            }

            // Lets ammo regenerate again 2 s into ReloadStep, lifting the freeze that
            // SpendAllAmmoStep set.
            if (CurrentStepIndex == FTUEStepIndex.ReloadStep && StepTimer > ReloadStepReloadDelay)
            {
                IsFreezingAmmoRegen = false;
            }

            // EnterAliasStep completes once an alias exists and 1.2 s have passed. This check runs
            // on every call, even during a transition; when the step has an outgoing transition,
            // CompleteStep's guard drops the repeats.
            if (CurrentStepIndex == FTUEStepIndex.EnterAliasStep &&
                !string.IsNullOrEmpty(PlayerCache.UserData.Profile.Alias) && StepTimer > MenuTransitionDelay * 1.2f)
            {
                CompleteStep();
            }

            // GetAirstrikeKillsStep ends after 5 s even without the three kills OnPawnKilled waits
            // for. The _isTransitioning test keeps it from completing again during its own
            // transition.
            if (CurrentStepIndex == FTUEStepIndex.GetAirstrikeKillsStep && !_isTransitioning && StepTimer > 5)
            {
                CompleteStep();
            }

            // While transitioning, the exit trigger is ignored. The step timer, zeroed by
            // CompleteStep, now measures the transition, and MoveToNextStep runs once it reaches
            // TransitionTime.
            if (_isTransitioning)
            {
                if (StepTimer >= currentStep.TransitionTime)
                {
                    MoveToNextStep();
                }
            }
            else
            {
                var currentStepCopy = currentStep;
                // Distance: completes once the local pawn is more than ExitTypeParameter from
                // where it stood on entry. With a parameter of 3, a distance of 3.01 completes the
                // step and exactly 3.0 does not.
                if (currentStepCopy.ExitTriggerType == FTUEExitTriggerType.Distance)
                {
                    var currentDistance =
                        Vector3.Distance(ArmajetClientService.LocalPlayerFacade.Position, _playerPositionAtStartOfStep);
                    if (currentDistance > currentStepCopy.ExitTypeParameter)
                    {
                        CompleteStep();
                    }
                }
                else if (currentStepCopy.ExitTriggerType == FTUEExitTriggerType.Timed)
                {
                    // Timed: IntroDelayStep takes its delay from FTUEOverlay.IntroSequenceDelay
                    // instead of from the table.
                    var exitTypeParameter = CurrentStepIndex == FTUEStepIndex.IntroDelayStep
                        ? FTUEOverlay.IntroSequenceDelay
                        : currentStepCopy.ExitTypeParameter;

                    if (StepTimer > exitTypeParameter)
                    {
                        // SpawnAirstrikeTargetsStep stays on past its time until the local pawn
                        // has spawned, rechecking on every call.
                        if (CurrentStepIndex == FTUEStepIndex.SpawnAirstrikeTargetsStep)
                        {
                            var localPawnSpawned = ArmajetClientService.LocalPlayerFacade != null &&
                                                   ArmajetClientService.LocalPlayerFacade.HasSpawned;
                            if (localPawnSpawned)
                            {
                                CompleteStep();
                            }
                        }
                        else
                        {
                            CompleteStep();
                        }
                    }
                }
                else if (currentStepCopy.ExitTriggerType == FTUEExitTriggerType.PressAnywhere)
                {
                    // PressAnywhere: after ExitTypeParameter seconds the call-to-action is
                    // enabled, again on each call, and a primary mouse button press in that frame
                    // completes the step. External-trigger steps have no branch here and wait for
                    // CompleteStep from elsewhere.
                    if (StepTimer > currentStepCopy.ExitTypeParameter)
                    {
                        FTUEOverlay.EnableTextBoxCallToAction();
                        if (Input.GetMouseButtonDown(0))
                        {
                            CompleteStep();
                        }
                    }
                }
            }

            // Called with FTUEOverlay.BlackTuskStopAudio on each call while inputs are frozen, so
            // it also catches audio that starts after the freeze.
            if (HasFrozenInputs)
            {
                AudioService.StopAll(FTUEOverlay.BlackTuskStopAudio);
            }
        }

        /// <summary>
        /// Resets dynamic-step state and the base timer, picks the base step, and starts scene or
        /// network loading. Announcing the step is left to OnLocalPawnSpawned or OnSceneLoaded.
        /// </summary>
        public void Start()
        {
            _overridingDynamicStepIndex = FTUEStepIndex.InvalidDynamicStep;
            _overridingDynamicStepTimer = 0f;
            _completedDynamicStepIndices.Clear();
            _baseStepTimer = 0f;
            IsActive = true;

            // A missing save time reads as "0", and an unparsable one leaves saveTime at 0.
            var saveTimeString = PlayerPrefs.GetString(CheckpointSaveTimeKey, "0");
            long.TryParse(saveTimeString, out var saveTime);
            // Expiry needs server time, so when it is unavailable the saved step is restored
            // however old it is. Saved at 1,000,000 and resumed at 1,300,000 gives 300,000 >
            // 259,200, so the tutorial restarts; resumed at 1,200,000 gives 200,000, and the
            // checkpoint is kept.
            if (ServerTime.TryGetServerTime(out var currentTime) && currentTime - saveTime > CheckpointExpirationTimeInSeconds)
            {
                // Checkpoint expired.
                BaseStepIndex = FTUEStepIndex.FirstStep;
                Logger.Log("FTUE Checkpoint Expired. Set to first step.");
            }
            else
            {
                // With no stored step GetInt returns FirstStep, so a first run starts there
                // through either branch.
                BaseStepIndex = (FTUEStepIndex)PlayerPrefs.GetInt(CheckpointStepKey, (int)FTUEStepIndex.FirstStep);
                Logger.Log($"FTUE Checkpoint {BaseStepIndex} restored.");
            }

            // The default label comes first but still catches only values not named by the other
            // cases. Gameplay checkpoints connect to the loopback, and the two menu checkpoints
            // load the Menus scene.
            switch (BaseStepIndex)
            {
                default:
                    // Resuming at a later gameplay step fades to black first; a fresh start at
                    // FirstStep does not.
                    if (BaseStepIndex != FTUEStepIndex.FirstStep)
                    {
                        Overlay.FadeToBlack();
                    }

                    NeonService.ConnectToFTUELoopback();
                    break;
                // Menu checkpoints set the start screen before loading Menus, and OnSceneLoaded
                // then announces the restored step.
                case FTUEStepIndex.FirstMenuStep:
                    StartScreenContext.Screen = ScreenId.EndRoundRewards;
                    SceneLoader.LoadScene(SceneNames.Menus);
                    break;
                case FTUEStepIndex.GoToArmoryStep:
                    StartScreenContext.Screen = ScreenId.Home;
                    SceneLoader.LoadScene(SceneNames.Menus);
                    break;
            }
        }

        /// <summary>
        /// Forces the tutorial to its message-box step, completes it, then reloads to Boot, which
        /// OnApplicationReload handles by marking the tutorial inactive. If that step's
        /// TransitionOutType is None, CompleteStep moves straight on to the next entry.
        /// </summary>
        public void RestartWithoutFTUE()
        {
            SkipFTUE = true;
            BaseStepIndex = FTUEStepIndex.TutorialEndMessageBoxStep;
            _overridingDynamicStepIndex = FTUEStepIndex.InvalidDynamicStep;
            CompleteStep();
            ApplicationReloadSignal.Fire(SceneLocation.Boot);
        }

        /// <summary>
        /// Jumps from a gameplay step to the free-play step, completes it, and then sends
        /// /sv_end_game.
        /// </summary>
        public void SkipGameplayPortion()
        {
            // Does nothing unless the tutorial is active and the base step's raw enum value is
            // below 19; the same raw threshold gates the /sv_set_ftue_step message in
            // HandleStepChange.
            if (!IsActive || (int)BaseStepIndex >= 19)
            {
                return;
            }

            BaseStepIndex = FTUEStepIndex.FreePlayStep;
            _overridingDynamicStepIndex = FTUEStepIndex.InvalidDynamicStep;
            CompleteStep();
            SendChatMessageSignal.Fire("/sv_end_game");
        }

        /// <summary>
        /// Requires CurrentStepIndex to have a table entry, since CurrentStep is dereferenced at
        /// once.
        /// </summary>
        public void CompleteStep()
        {
            // A step with no outgoing transition skips exit handling, the completed signal and
            // OnStepComplete, and advances at once without the _isTransitioning guard.
            if (CurrentStep.TransitionOutType == FTUETransitionType.None)
            {
                MoveToNextStep();
                return;
            }

            // A second call during a transition is dropped, so repeated triggers such as extra
            // kills or per-frame checks cannot skip steps.
            if (_isTransitioning)
            {
                return;
            }

            Logger.LogWarning($"Step {CurrentStepIndex} Complete!");

            // Exit effects run while CurrentStepIndex still names the finishing step;
            // GetFragGrenadeKillStep, for example, restores the regen multiplier here.
            HandleStepChange(true);
            FTUEStepChangedSignal.Fire(CurrentStep, true);

            // From here on, Tick stops testing the exit trigger and waits for TransitionTime.
            _isTransitioning = true;

            // The timer restarts at zero, so TransitionTime is measured from completion, not from
            // entry.
            ZeroOutStepTimer();
            FTUEOverlay.OnStepComplete();
        }

        /// <summary>
        /// Interrupts the base step with a dynamic step. The request is ignored while a dynamic
        /// step is already running, and for any dynamic step already started since Start. A second
        /// request for DynamicFuelStep in the same run therefore does nothing.
        /// </summary>
        public void StartDynamicStep(FTUEStepIndex dynamicStepIndex)
        {
            if (CurrentStep.IsDynamic || _completedDynamicStepIndices.Contains(dynamicStepIndex))
            {
                return;
            }

            // Recorded when it starts, so the step counts as used whether or not it finishes.
            _completedDynamicStepIndices.Add(dynamicStepIndex);

            _overridingDynamicStepTimer = 0f;
            // Only the override index changes; BaseStepIndex and _baseStepTimer stay as they were,
            // so the base step can resume.
            _overridingDynamicStepIndex = dynamicStepIndex;

            Logger.LogWarning($"FTUE StepIndex: {CurrentStepIndex}");

            HandleStepChange(false);
            FTUEStepChangedSignal.Fire(CurrentStep, false);
        }

        /// <summary>
        /// UICutout is checked for null because Dispose clears it.
        /// </summary>
        public void RegisterFadeInCompleteHandler(FadeInCompleteEvent handler)
        {
            if (UICutout != null)
            {
                UICutout.OnFadeInComplete += handler;
            }
        }

        public void UnregisterFadeInCompleteHandler(FadeInCompleteEvent handler)
        {
            if (UICutout != null)
            {
                UICutout.OnFadeInComplete -= handler;
            }
        }

        /// <summary>
        /// Reads the base step, so a dynamic step does not change the result. Enum.HasFlag tests
        /// that every bit of flag is set, so a multi-bit flag needs all its bits. The base index
        /// needs a table entry.
        /// </summary>
        public bool HasUIVisibilityFlag(FTUEUIVisibility flag)
        {
            return BaseStep.UIVisibility.HasFlag(flag);
        }

        /// <summary>
        /// This method and the four after it pass their arguments unchanged to FTUEOverlay or
        /// UICutout.
        /// </summary>
        public void SetPressThruButton(Button button)
        {
            FTUEOverlay.SetPressThruButton(button);
        }

        public void MaskCompositeObjects(List<GameObject> compositeObjects, bool cutoutEnabled)
        {
            UICutout.MaskCompositeObjects(compositeObjects, cutoutEnabled);
        }

        public void MaskGraphics(List<Image> images, bool cutoutEnabled)
        {
            UICutout.MaskGraphics(images, cutoutEnabled);
        }

        public void MaskTexts(List<TMPro.TMP_Text> texts, bool cutoutEnabled)
        {
            UICutout.MaskTexts(texts, cutoutEnabled);
        }

        public void ClearPopups()
        {
            FTUEOverlay.ClearPopups();
        }

        /// <summary>
        /// Adds the current StepTimer to FTUETimer, stores it in PreviousStepTime, and then zeroes
        /// the timers. It runs more than once per step change; later calls read a timer already at
        /// zero and add nothing to FTUETimer.
        /// </summary>
        private void ZeroOutStepTimer()
        {
            const bool isDynamic = true;

            PreviousStepTime = StepTimer;
            FTUETimer += PreviousStepTime;

            // The base timer is kept when either the current or the previous step is dynamic, and
            // a null step counts as non-dynamic because null != true. Entering DynamicFuelStep
            // from ReloadStep, CurrentStep is dynamic, so ReloadStep's elapsed time survives. When
            // DynamicFuelStep ends, PreviousStep is dynamic, so ReloadStep resumes where it
            // paused.
            if (CurrentStep?.IsDynamic != isDynamic &&
                PreviousStep?.IsDynamic != isDynamic)
            {
                _baseStepTimer = 0f;
            }

            _overridingDynamicStepTimer = 0f;
        }

        private void MoveToNextStep()
        {
            // Recorded before the index changes, so PreviousStep names the step being left during
            // the HandleStepChange below.
            PreviousStepIndex = CurrentStepIndex;

            // Ending a dynamic step clears the override, so CurrentStepIndex returns to the
            // unchanged base step. HandleStepChange then re-runs that base step's entry handling,
            // including its checkpoint save and entry commands.
            if (CurrentStep.IsDynamic)
            {
                _overridingDynamicStepIndex = FTUEStepIndex.InvalidDynamicStep;
                HandleStepChange(false);
                FTUEStepChangedSignal.Fire(CurrentStep, false);
            }
            else
            {
                // Advances by enum value and relies on consecutive values in the table.
                BaseStepIndex += 1;

                // A missing next entry ends the tutorial.
                if (FTUESteps.TryGetValue(CurrentStepIndex, out var nextStep))
                {
                    Logger.LogWarning($"FTUE StepIndex: {CurrentStepIndex}");
                    HandleStepChange(false);
                    FTUEStepChangedSignal.Fire(nextStep, false);
                }
                else
                {
                    // IsActive goes false before the ended signal, so handlers see the tutorial as
                    // finished. The base index stays one past the last entry, which makes
                    // CurrentStep null and Tick return early.
                    IsActive = false;
                    Logger.LogWarning($"FTUE Complete! CurrentStepIndex at signal fire time: {CurrentStepIndex}");
                    FTUEEndedSignal.Fire();
                }
            }

            // The transition flag is cleared last, so Tick goes back to exit-trigger checks for
            // the new step.
            ZeroOutStepTimer();
            _isTransitioning = false;
        }

        /// <summary>
        /// This overload and the next return null for a target with no entry.
        /// </summary>
        public static ReadOnlyCollection<FTUEStepIndex> GetRelevantStepIndices(FTUEOverlayAffecteeStep overlayAffecteeStep)
        {
            OverlayAffecteeSteps.TryGetValue(overlayAffecteeStep, out var stepIndices);
            return stepIndices;
        }

        public static ReadOnlyCollection<FTUEStepIndex> GetRelevantStepIndices(FTUEActivateeStep activateeStep)
        {
            ActivateeSteps.TryGetValue(activateeStep, out var stepIndices);
            return stepIndices;
        }

        /// <summary>
        /// Returns false when the lookup returns null, because a null int? never equals
        /// BountyUnlockedWeaponTypeID.
        /// </summary>
        public bool IsModOfBountyUnlockedWeapon(int weaponModID)
        {
            var mod = DataService.GetWeapon(weaponModID);
            return mod?.WeaponTypeID == BountyUnlockedWeaponTypeID;
        }

        /// <summary>
        /// Runs with isCompleted false on entering a step and true when CompleteStep begins a
        /// transition; in both cases CurrentStepIndex names the step concerned. It resets the kill
        /// counter and notifies the overlay or records the start position; on entry only, it saves
        /// or clears checkpoints and sends per-step commands.
        /// </summary>
        private void HandleStepChange(bool isCompleted)
        {
            const bool isDynamic = true;

            // Kills are reset only on base-to-base changes, so kills made while a dynamic step
            // interrupts still count for the base step.
            if (CurrentStep?.IsDynamic != isDynamic &&
                PreviousStep?.IsDynamic != isDynamic)
            {
                _killCount = 0;
            }

            // On entry the timer is zeroed here, because the announcement paths OnSceneLoaded and
            // OnLocalPawnSpawned reach this method directly.
            if (!isCompleted)
            {
                ZeroOutStepTimer();

                if (CheckpointSteps.Contains(CurrentStepIndex))
                {
                    // Saves the server time alongside the step, so Start can expire it; the step
                    // is stored as its raw int.
                    ServerTime.TryGetServerTime(out var saveTime);
                    PlayerPrefs.SetString(CheckpointSaveTimeKey, saveTime.ToString());
                    PlayerPrefs.SetInt(CheckpointStepKey, (int)CurrentStepIndex);
                    Logger.Log($"FTUE Checkpoint Saved. {CurrentStepIndex}");
                }

                // Once the raw index passes 30, the stored checkpoint is erased, so a later Start
                // resolves to FirstStep through either of its branches.
                if ((int)CurrentStepIndex > 30)
                {
                    PlayerPrefs.DeleteKey(CheckpointSaveTimeKey);
                    PlayerPrefs.DeleteKey(CheckpointStepKey);
                }

                // Steps below raw value 19 are reported to the server by number; a step whose
                // value is 5 sends "/sv_set_ftue_step 5".
                if ((int)CurrentStepIndex < 19)
                {
                    SendChatMessageSignal.Fire($"/sv_set_ftue_step {(int)CurrentStepIndex}");
                }

                switch (CurrentStepIndex)
                {
                    // FirstStep completes immediately when the local facade already exists;
                    // otherwise OnLocalPawnSpawned completes it.
                    case FTUEStepIndex.FirstStep:
                        AudioService.Play(FTUEOverlay.FTUEWelcomeVOAudio);
                        if (ArmajetClientService.LocalPlayerFacade != null)
                        {
                            CompleteStep();
                        }

                        break;
                    // Sets up the empty-ammo exercise: a weapon command, the ammo-regen freeze
                    // that Tick lifts in ReloadStep, a regen multiplier command and a projectile
                    // load.
                    case FTUEStepIndex.SpendAllAmmoStep:
                        SendChatMessageSignal.Fire("/sv_give_weapon 0 2");
                        IsFreezingAmmoRegen = true;
                        SendChatMessageSignal.Fire(
                            $"/sv_set_regen_multiplier 0 {ReloadStepReloadTimeMultiplier:F1} false");

                        ProjectilePool.LoadProjectile(2);
                        break;
                    // Sets the regen multiplier back to 1.
                    case FTUEStepIndex.GetBlacktuskKillStep:
                        SendChatMessageSignal.Fire("/sv_set_regen_multiplier 0 1 false");
                        break;
                    // The matching completion case below undoes both of these entry commands.
                    case FTUEStepIndex.GetFragGrenadeKillStep:
                        SendChatMessageSignal.Fire("/sv_disable_extforce 0 true");
                        SendChatMessageSignal.Fire("/sv_set_regen_multiplier 0 0.1 true");
                        break;
                    // Disconnects first and then stops the loopback, and does both only if it is
                    // running.
                    case FTUEStepIndex.EndRoundRewardsStep:
                        if (LoopbackService.IsRunning)
                        {
                            NeonService.Disconnect();
                            LoopbackService.Stop();
                        }

                        break;
                    case FTUEStepIndex.SpawnAirstrikeTargetsStep:
                        SendChatMessageSignal.Fire("/sv_change_perk 0 11");
                        break;
                    // The alias menu opens only when no alias is set; with one already set, Tick
                    // completes this step after 1.2 s.
                    case FTUEStepIndex.EnterAliasStep:
                        if (string.IsNullOrEmpty(PlayerCache.UserData.Profile.Alias))
                        {
                            OtherMenuSystem.Open<EnterAliasName>();
                        }

                        break;
                    // CompleteStep is passed as the message box's callback, so this step waits on
                    // the dialog.
                    case FTUEStepIndex.TutorialEndMessageBoxStep:
                        AudioService.Play(FTUEOverlay.FTUECompleteSFXAudio);
                        MessageBox.Show(
                            "Tutorial Complete!",
                            "You're ready to play! If you need more help, please visit us on Discord, Reddit, or Twitter!",
                            MessageBoxType.Confirm,
                            "OK",
                            "CANCEL",
                            CompleteStep);
                        break;
                    // Freezes local input and sends commands to zero velocity, set timescale to 0
                    // and set fuel; the completion case below restores timescale 1 and input.
                    case FTUEStepIndex.DynamicFuelStep:
                        HasFrozenInputs = true;
                        SendChatMessageSignal.Fire("/sv_set_velocity 0 0 0");
                        SendChatMessageSignal.Fire("/sv_set_timescale 0");
                        SendChatMessageSignal.Fire("/sv_set_fuel 0 100");
                        break;
                }
            }
            else
            {
                // Completion effects undo the entry effects of the same step.
                switch (CurrentStepIndex)
                {
                    case FTUEStepIndex.GetFragGrenadeKillStep:
                        SendChatMessageSignal.Fire("/sv_disable_extforce 0 false");
                        SendChatMessageSignal.Fire("/sv_set_regen_multiplier 0 1 true");
                        break;
                    case FTUEStepIndex.DynamicFuelStep:
                        HasFrozenInputs = false;
                        SendChatMessageSignal.Fire("/sv_set_timescale 1");
                        break;
                }
            }

            var currentStep = CurrentStep;
            // Captures the start position for Distance triggers. This also runs on completion,
            // where Tick does not read it, since a transitioning step skips the trigger.
            if (currentStep.ExitTriggerType == FTUEExitTriggerType.Distance)
            {
                _playerPositionAtStartOfStep = ArmajetClientService.LocalPlayerFacade.Position;
            }

            // Steps with ShowOverlay false are pushed to the overlay here; for the others, this
            // method leaves the overlay call to the UICutout fade handlers.
            if (!currentStep.ShowOverlay)
            {
                FTUEOverlay.OnStepChange(currentStep, isCompleted);
            }
        }

        /// <summary>
        /// Hooks the spawn of the locally owned pawn only while the tutorial is active; the handler
        /// removes itself after one spawn.
        /// </summary>
        private void OnLocalPawnCreated(PawnFacade pawn)
        {
            if (!IsActive || pawn == null || !pawn.IsOwner)
            {
                return;
            }

            pawn.FacadeSpawned += OnLocalPawnSpawned;
        }

        /// <summary>
        /// Announces the current step once the local pawn has spawned: first the started signal,
        /// then the step-changed signal, then entry handling.
        /// </summary>
        private void OnLocalPawnSpawned(PawnFacade pawn)
        {
            if (pawn != null)
            {
                pawn.FacadeSpawned -= OnLocalPawnSpawned;
            }

            if (FTUESteps.TryGetValue(CurrentStepIndex, out var step))
            {
                FTUEStartedSignal.Fire();
                FTUEStepChangedSignal.Fire(step, false);
                HandleStepChange(false);
            }

            // Switches on CurrentStepIndex after HandleStepChange, which may already have advanced
            // it, since FirstStep's entry completes it when the facade exists.
            switch (CurrentStepIndex)
            {
                case FTUEStepIndex.FirstStep:
                    CompleteStep();
                    break;
                // Resuming at this checkpoint repeats the weapon command that SpendAllAmmoStep's
                // entry sent earlier in the run.
                case FTUEStepIndex.SpawnAirstrikeTargetsStep:
                    SendChatMessageSignal.Fire("/sv_give_weapon 0 2");
                    break;
            }
        }

        /// <summary>
        /// Loads the gameplay scene additively when the match is in play. At the first step it
        /// loads whatever the state is, since that step waits for the local pawn.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if (!IsActive || (!state.IsGameplay() && CurrentStepIndex != FTUEStepIndex.FirstStep))
            {
                return;
            }

            SceneLoader.LoadScene(SceneNames.Gameplay, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Announces the current step when the Menus scene loads, which is how menu checkpoints
        /// restored by Start begin; other scenes are ignored.
        /// </summary>
        private void OnSceneLoaded(Scene loadedScene, LoadSceneMode loadSceneMode)
        {
            if (!IsActive)
            {
                return;
            }

            if (loadedScene.name == SceneNames.Menus)
            {
                if (FTUESteps.TryGetValue(CurrentStepIndex, out var step))
                {
                    FTUEStartedSignal.Fire();
                    FTUEStepChangedSignal.Fire(step, false);
                    HandleStepChange(false);
                }
            }
        }

        /// <summary>
        /// While the tutorial is active, every room join is answered with a join request for
        /// GameTeam.None.
        /// </summary>
        private void OnJoinedRoom(DataReader.ReaderState reader, DataReader message)
        {
            if (!IsActive)
            {
                return;
            }

            RequestJoinSignal.Fire(GameTeam.None);
        }

        /// <summary>
        /// Counts every kill reported while active, whoever the victim or killer. The equality
        /// tests make each threshold fire once; later kills in the same step pass it by.
        /// </summary>
        private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator,
            KillInfo killInfo)
        {
            if (!IsActive)
            {
                return;
            }

            _killCount++;
            // Thresholds are one kill for the Blacktusk and frag steps, FreePlayRequiredKillCount
            // (2) for free play, and three for the airstrike step, which Tick also ends after 5 s.
            if (_killCount == 1 && 
                (CurrentStepIndex == FTUEStepIndex.GetBlacktuskKillStep || CurrentStepIndex == FTUEStepIndex.GetFragGrenadeKillStep))
            {
                CompleteStep();
            }
            else if (_killCount == FreePlayRequiredKillCount && CurrentStepIndex == FTUEStepIndex.FreePlayStep)
            {
                CompleteStep();
            }
            else if (_killCount == 3 && CurrentStepIndex == FTUEStepIndex.GetAirstrikeKillsStep)
            {
                CompleteStep();
            }
        }

        /// <summary>
        /// Forwards UICutout's fade-in completion to the overlay.
        /// </summary>
        private void OnFadeComplete(FTUEStep step, bool isComplete)
        {
            FTUEOverlay.OnStepChange(step, isComplete);
        }

        /// <summary>
        /// Lets the overlay update as the fade-in starts.
        /// </summary>
        private void OnFadeInBegin(FTUEStep step, bool isComplete)
        {
            FTUEOverlay.UpdateOverlay(step, isComplete);
        }

        /// <summary>
        /// Stops the tutorial on any reload. BaseStepIndex returns to the enum's zero value, and
        /// Start has to run again, since only Start sets IsActive true.
        /// </summary>
        private void OnApplicationReload(SceneLocation sceneTarget)
        {
            IsActive = false;
            _overridingDynamicStepIndex = FTUEStepIndex.InvalidDynamicStep;
            BaseStepIndex = default(FTUEStepIndex);
        }

        /// <summary>
        /// Builds the lookup tables once per type, before the first instance is created or any
        /// static member is used.
        /// </summary>
        static FTUEService()
        {
            // Each menu overlay target here maps to exactly one step.
            OverlayAffecteeSteps = new Dictionary<FTUEOverlayAffecteeStep, ReadOnlyCollection<FTUEStepIndex>>
            {
                {
                    FTUEOverlayAffecteeStep.EndRoundRewards,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.EndRoundRewardsStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.OmniMenuStartDecrypting,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.StartDecryptingBountyStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.OmniMenuUnlockWithCurrency,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.UnlockBountyWithCurrencyStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.BountyBoxOpen,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.BountyOpenStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.BlueprintCompletion,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.BlueprintCompleteStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.GoToArmory,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.GoToArmoryStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.ArmoryMenu,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.SelectPrimaryWeaponInArmoryStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.SelectNewWeapon,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.SelectNewlyUnlockedWeaponStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.EquipNewWeapon,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.EquipNewlyUnlockedWeaponStep
                    })
                },
                {
                    FTUEOverlayAffecteeStep.GoToHome,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.GoBackToHomeScreenStep
                    })
                }
            };
            // ReloadStep appears under both AmmoCircle and PrimaryWeapon, and Enemy lists three
            // steps, so lookups return collections of different lengths.
            ActivateeSteps = new Dictionary<FTUEActivateeStep, ReadOnlyCollection<FTUEStepIndex>>
            {
                {
                    FTUEActivateeStep.HighlightPlayer,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.PilotIntroStep
                    })
                },
                {
                    FTUEActivateeStep.WalkHere,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.WalkingStep
                    })
                },
                {
                    FTUEActivateeStep.FlyHere,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.FlyingStep
                    })
                },
                {
                    FTUEActivateeStep.FuelGauge,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.DynamicFuelStep
                    })
                },
                {
                    FTUEActivateeStep.AmmoCircle,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.ReloadStep
                    })
                },
                {
                    FTUEActivateeStep.PrimaryWeapon,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.ReloadStep
                    })
                },
                {
                    FTUEActivateeStep.SecondaryWeapon,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.GetFragGrenadeKillStep
                    })
                },
                {
                    FTUEActivateeStep.Ultimate,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.TriggerAirstrikeStep
                    })
                },
                {
                    FTUEActivateeStep.Enemy,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.EnemyNameColorInfo,
                        FTUEStepIndex.GetBlacktuskKillStep,
                        FTUEStepIndex.GetFragGrenadeKillStep
                    })
                },
                {
                    FTUEActivateeStep.BountyBox,
                    new ReadOnlyCollection<FTUEStepIndex>(new[]
                    {
                        FTUEStepIndex.KillBountyStep
                    })
                }
            };
            // The instance constructor scans this table for stick visibility, and MoveToNextStep
            // walks it by enum value. Entries that end in extra arguments use a longer FTUEStep
            // constructor, and the menu entries pass multiples of MenuTransitionDelay as timings.
            FTUESteps = new Dictionary<FTUEStepIndex, FTUEStep>
            {
                {
                    FTUEStepIndex.FirstStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.Start,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.None,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.IntroDelayStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.Start,
                        null,
                        FTUEExitTriggerType.Timed,
                        0f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.None,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.IntroStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.PressAnywhere,
                        7f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.PilotIntroStep,
                    new FTUEStep(
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.PressAnywhere,
                        0f,
                        "This is your pilot",
                        "",
                        PressAnywhereToContinueText,
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.WalkingStep,
                    new FTUEStep(
                        FTUEUIVisibility.LeftStick | FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.HorizontalInput,
                        FTUEInputAvailability.Nothing,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Movement",
                        "",
                        "Use the left thumb stick to walk to the target!",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor2",
                        null)
                },
                {
                    FTUEStepIndex.FlyingStep,
                    new FTUEStep(
                        FTUEUIVisibility.Fuel | FTUEUIVisibility.LeftStick | FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.HorizontalAndVerticalInput,
                        FTUEInputAvailability.Nothing,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Flying",
                        "",
                        "Move the left thumb stick up to fly to the target!",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.SpendAllAmmoStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel | FTUEUIVisibility.PrimaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.PrimaryFiring,
                        FTUEInputAvailability.Nothing,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Weapon Firing",
                        "",
                        "Drag and hold the Primary thumb stick to fire your weapon! Keep firing until empty!",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.ReloadStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel | FTUEUIVisibility.PrimaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.PressAnywhere,
                        4.4f,
                        "Reloading",
                        "Your weapon will reload if you stop firing.",
                        PressAnywhereToContinueText,
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.EnemyNameColorInfo,
                    new FTUEStep(
                        FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel | FTUEUIVisibility.PrimaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.PressAnywhere,
                        0.0f,
                        "Enemies",
                        "Enemy player names are always red.",
                        PressAnywhereToContinueText,
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.GetBlacktuskKillStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel | FTUEUIVisibility.PrimaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.PrimaryFiring,
                        FTUEInputAvailability.Nothing,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Enemies",
                        "",
                        "Take out the enemy player!",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        2.75f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.GetFragGrenadeKillStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel | FTUEUIVisibility.SecondaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.SecondaryFiring,
                        FTUEInputAvailability.Nothing,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Secondary weapons",
                        "",
                        "Drag and hold the Secondary thumb stick to charge up your grenade. Release to throw.",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        2f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.SpawnAirstrikeTargetsStep,
                    new FTUEStep(
                        FTUEUIVisibility.PlayerResourcesAndWeapons,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.Timed,
                        3f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.None,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.TriggerAirstrikeStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ultimate | FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel |
                        FTUEUIVisibility.PrimaryStick | FTUEUIVisibility.SecondaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Ultimate,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Ultimate",
                        "",
                        "When your ultimate is charged, press the ultimate button to unleash it.",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.GetAirstrikeKillsStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ultimate | FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel |
                        FTUEUIVisibility.PrimaryStick | FTUEUIVisibility.SecondaryStick |
                        FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        2f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.SpawnFreePlayEnemiesStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ultimate | FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel |
                        FTUEUIVisibility.PrimaryStick | FTUEUIVisibility.SecondaryStick |
                        FTUEUIVisibility.RoundStateBar | FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.Timed,
                        2f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.None,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.KillBountyStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ultimate | FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel |
                        FTUEUIVisibility.PrimaryStick | FTUEUIVisibility.SecondaryStick |
                        FTUEUIVisibility.RoundStateBar | FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.PressAnywhere,
                        0f,
                        "Bounties",
                        "Kill this enemy to get a BOUNTY REWARD!",
                        PressAnywhereToContinueText,
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.FreePlayCountdownStep,
                    new FTUEStep(
                        FTUEUIVisibility.Ultimate | FTUEUIVisibility.Ammo | FTUEUIVisibility.Fuel |
                        FTUEUIVisibility.PrimaryStick | FTUEUIVisibility.SecondaryStick |
                        FTUEUIVisibility.RoundStateBar | FTUEUIVisibility.PlayerHealthBar,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.Timed,
                        FreePlayCountdownTime,
                        "",
                        "",
                        "Kill both enemies to win the game!",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        0.1f,
                        false,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.FreePlayStep,
                    new FTUEStep(
                        FTUEUIVisibility.Everything,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.FirstMenuStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.None,
                        1f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.EndRoundRewardsStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Bounties",
                        "Kill your bounty target and win the game to earn BOUNTY REWARDS.",
                        string.Empty,
                        true,
                        MenuTransitionDelay * 3f,
                        FTUETransitionType.Full,
                        MenuTransitionDelay * 4.5f,
                        true,
                        "BountyRewardTextAnchor",
                        "BountyRewardArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.StartDecryptingBountyStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Bounty Rewards",
                        "Tap to start unlocking your BOUNTY REWARD!",
                        String.Empty,
                        true,
                        MenuTransitionDelay * 4,
                        FTUETransitionType.TextBoxOnly,
                        MenuTransitionDelay,
                        false,
                        "DecryptAndOpenTextAnchor",
                        "DecryptAndOpenArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.UnlockBountyWithCurrencyStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Bounty Rewards",
                        "Use PARAGON<sprite name=\"EmojiParagon\"> to unlock this BOUNTY REWARD immediately!",
                        String.Empty,
                        true,
                        0f,
                        FTUETransitionType.Full,
                        MenuTransitionDelay,
                        true,
                        "DecryptAndOpenTextAnchor",
                        "DecryptAndOpenArrowAnchor",
                        0f,
                        ShowPopupDelay,
                        MenuTransitionDelay)
                },
                {
                    FTUEStepIndex.BountyOpenStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "You got a blueprint",
                        "Complete BLUEPRINT collections to get new weapons.",
                        String.Empty,
                        true,
                        MenuTransitionDelay * 5,
                        FTUETransitionType.Full,
                        0f,
                        false,
                        "BountyOpenTextAnchor",
                        "BountyOpenArrowAnchor",
                        0f,
                        ShowPopupDelay,
                        0f)
                },
                {
                    FTUEStepIndex.BlueprintCompleteStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "New Weapon",
                        "You got the TREMOR!",
                        String.Empty,
                        true,
                        MenuTransitionDelay * 4.5f,
                        FTUETransitionType.Full,
                        ReloadStepReloadTimeMultiplier,
                        false,
                        "BlueprintCompletionTextAnchor",
                        "BlueprintCompletionArrowAnchor",
                        0f,
                        0f)
                },
                {
                    FTUEStepIndex.GoToArmoryStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "New Weapon",
                        "Visit the ARMORY to view your new weapon.",
                        String.Empty,
                        true,
                        MenuTransitionDelay,
                        FTUETransitionType.Full,
                        1f,
                        false,
                        "GoToArmoryTextAnchor",
                        "GoToArmoryArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.SelectPrimaryWeaponInArmoryStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        "Change Weapon",
                        "Select your primary weapon to equip a new one!",
                        string.Empty,
                        true,
                        0,
                        FTUETransitionType.Full,
                        1f,
                        false,
                        "SelectPrimaryTextAnchor",
                        "SelectPrimaryArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.SelectNewlyUnlockedWeaponStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0.0f,
                        String.Empty,
                        "Select the TREMOR from the weapon list.",
                        String.Empty,
                        true,
                        MenuTransitionDelay * 1f,
                        FTUETransitionType.TextBoxOnly,
                        0,
                        false,
                        "SelectNewlyUnlockedWeaponTextAnchor",
                        "SelectNewlyUnlockedWeaponArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.EquipNewlyUnlockedWeaponStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        String.Empty,
                        "Press equip to add this weapon to your loadout!",
                        String.Empty,
                        true,
                        0,
                        FTUETransitionType.TextBoxOnly,
                        0,
                        false,
                        "EquipNewlyUnlockedWeaponTextAnchor",
                        "EquipNewlyUnlockedWeaponArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.GoBackToHomeScreenStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        String.Empty,
                        "Press to return to the main menu!",
                        String.Empty,
                        true,
                        0,
                        FTUETransitionType.TextBoxOnly,
                        0,
                        false,
                        "GoBackHomeTextAnchor",
                        "GoBackHomeArrowAnchor",
                        0f,
                        ShowPopupDelay)
                },
                {
                    FTUEStepIndex.EnterAliasStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0f,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        true,
                        0f,
                        FTUETransitionType.Full,
                        MenuTransitionDelay * 1.8f,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.TutorialEndMessageBoxStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.External,
                        0.0f,
                        "",
                        "",
                        "",
                        true,
                        0f,
                        FTUETransitionType.None,
                        MenuTransitionDelay,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.LastStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Everything,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.Timed,
                        2f,
                        "",
                        "",
                        "",
                        false,
                        0f,
                        FTUETransitionType.None,
                        MenuTransitionDelay,
                        true,
                        "TextAnchor1",
                        null)
                },
                {
                    FTUEStepIndex.DynamicFuelStep,
                    new FTUEStep(
                        FTUEUIVisibility.Nothing,
                        FTUEInputAvailability.Nothing,
                        FTUEInputAvailability.Invalid,
                        FTUECameraState.DontOverride,
                        null,
                        FTUEExitTriggerType.PressAnywhere,
                        FreePlayCountdownTime,
                        "Out of Fuel",
                        "Wait for your jet fuel to refill to fly again!",
                        PressAnywhereToContinueText,
                        false,
                        0.0f,
                        FTUETransitionType.Full,
                        1f,
                        true,
                        "TextAnchor1",
                        null,
                        0f,
                        0f,
                        0f,
                        true)
                }
            };
            // Start's switch gives FirstMenuStep and GoToArmoryStep their own resume paths into
            // the Menus scene; the other three resume through the loopback.
            CheckpointSteps = new List<FTUEStepIndex>
            {
                FTUEStepIndex.FirstStep,
                FTUEStepIndex.SpendAllAmmoStep,
                FTUEStepIndex.SpawnAirstrikeTargetsStep,
                FTUEStepIndex.FirstMenuStep,
                FTUEStepIndex.GoToArmoryStep
            };
        }
    }
}
