/*
 * Drives the visible side of one pawn. It turns gameplay signals such as spawn, death, status
 * flags, shields, ammo, cooldown, damage, bounties and auto-aim into Animator parameters on an
 * effect animator, audio through the audio service, per-player UI widgets, and calls on the two
 * injected weapon views. The intended order is: Awake builds the flag-to-audio map, Initialize
 * registers signal handlers and loads the attachment prefab data, and the InitializePawnView,
 * InitializeLocalPlayerUI and InitializePlayerData methods then instantiate widgets from that
 * data, so Initialize has to run before them. Most visibility decisions combine the shared
 * `_visible` and `_isGhosted` flags. Tick records `_lastKnownPosition`, and the seeker coroutines
 * fly XP coins and bounty indicators toward that point. Dispose unregisters handlers, stops audio
 * and destroys the instantiated widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.ResourceServices;
using Source.Core.WebServices.Data;
using Source.Game.Cameras;
using Source.Game.Data;
using Source.Game.Graphics;
using Source.Game.InputDevices;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Settings;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.BountyIndicator;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Gameplay.Player;
using Source.Game.UI.Gameplay.XPCoin;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Overlay;
using Source.Game.VisualEffects.Player;
using Source.Core.Util;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnView : VisualAsset, IInitialize, ITickable, ILateTickable, IDisposable
    {
        const float LaserSightRaycastInterval = 0.05f;
        const float LaserSightRaycastMaxLength = 30f;
        /// <summary>
        /// Tick keeps the primary trail effect on for this many seconds after each primary shot; a
        /// shot at Time.time 10.00 keeps the trail on while Time.time is below 10.16.
        /// </summary>
        const float MinimumTrailEffectDuration = 0.16f;
        /// <summary>
        /// Kill streak threshold: a streak of 3 or more turns the streak particles on, and the
        /// lifetime extension in OnKillStreakChanged counts streaks above this value.
        /// </summary>
        const int StreakMin = 3;
        /// <summary>
        /// World-space upward offset added to the local player's chat bubble position in
        /// InitializeLocalPlayerUI.
        /// </summary>
        const float LocalPlayerChatYOffset = 0.5f;

        /// <summary>
        /// Animator parameter hashes are computed once per class, so each
        /// SetBool/SetFloat/SetTrigger on `_effectAnimator` skips string hashing; the strings must
        /// match parameter names in the effect animator's controller.
        /// </summary>
        static readonly int ShieldStrengthParam = Animator.StringToHash("ShieldStrength");
        static readonly int SuperShieldStrengthParam = Animator.StringToHash("SuperShieldStrength");
        static readonly int OnFireParam = Animator.StringToHash("OnFire");
        static readonly int InvisibleParam = Animator.StringToHash("Invisible");
        static readonly int HasShieldParam = Animator.StringToHash("HasShield");
        static readonly int HasSuperShieldParam = Animator.StringToHash("HasSuperShield");
        static readonly int DoubleDamageParam = Animator.StringToHash("DoubleDamage");
        static readonly int SuperSpeedParam = Animator.StringToHash("SuperSpeed");
        static readonly int SelfHealParam = Animator.StringToHash("SelfHeal");
        static readonly int StunnedParam = Animator.StringToHash("Stunned");
        static readonly int LocalParam = Animator.StringToHash("Local");
        static readonly int EnemyParam = Animator.StringToHash("Enemy");
        static readonly int SpawnParam = Animator.StringToHash("Spawn");
        static readonly int HitParam = Animator.StringToHash("Hit");
        static readonly int HitOtherParam = Animator.StringToHash("HitOther");
        static readonly int OverheadBountyParam = Animator.StringToHash("Bounty");
        static readonly int CollectBountyParam = Animator.StringToHash("CollectBounty");
        static readonly int ShootParam = Animator.StringToHash("Shoot");
        static readonly int HitAngleParam = Animator.StringToHash("HitAngle");
        static readonly int HitShieldParam = Animator.StringToHash("HitShield");

        static readonly int TargetedParam = Animator.StringToHash("Targeted");
        /// <summary>
        /// Resources path passed to ResourceService.GetAsset in Initialize; the loaded asset
        /// supplies every UI and shadow prefab this class instantiates.
        /// </summary>
        static readonly string PlayerAttachmentDataLocation = "Data/UI/PlayerAttachments";

        /// <summary>
        /// Injected dependencies are assigned before Initialize runs; signal properties are
        /// null-checked with ?. when registering, so a missing signal just skips its handler.
        /// </summary>
        [Inject]
        IArmajetClientService ArmajetClientService { get; set; }

        /// <summary>
        /// Two weapon view slots; `_isPrimaryEquipped` decides which one receives charge, cooldown
        /// and XP effects.
        /// </summary>
        [Inject]
        IPawnWeapon PrimaryWeapon { get; set; }

        [Inject]
        IPawnWeapon SecondaryWeapon { get; set; }

        [Inject]
        IActorAnimator ActorAnimator { get; set; }

        /// <summary>
        /// Used by UpdateTrajectory while aiming or firing, and switched off by Show(false).
        /// </summary>
        [Inject]
        LaserSight LaserSight { get; set; }

        [Inject]
        CustomColors CustomColors { get; set; }

        [Inject]
        GameSettings GameSettings { get; set; }

        [Inject]
        ICameraController CameraController { get; set; }

        [Inject]
        PawnWeaponChangedSignal PawnWeaponChangedSignal { get; set; }

        [Inject]
        ActorSpawnedSignal ActorSpawnedSignal { get; set; }

        [Inject]
        ActorDiedSignal ActorDiedSignal { get; set; }

        [Inject]
        ActorAngleChangedSignal ActorAngleChangedSignal { get; set; }

        [Inject]
        PawnFlagChangedSignal PawnFlagChangedSignal { get; set; }

        [Inject]
        PawnShieldChangedSignal PawnShieldChangedSignal { get; set; }

        [Inject]
        PawnSuperShieldChangedSignal PawnSuperShieldChangedSignal { get; set; }

        [Inject]
        PawnAmmoChangedSignal PawnAmmoChangedSignal { get; set; }

        [Inject]
        PlayerShotFiredSignal PlayerShotFiredSignal { get; set; }

        [Inject]
        WeaponChargeChangedSignal WeaponChargeChangedSignal { get; set; }

        [Inject]
        WeaponCooldownChangedSignal WeaponCooldownChangedSignal { get; set; }

        [Inject]
        PlayerHealthChangedSignal PlayerHealthChangedSignal { get; set; }

        [Inject]
        PawnKillStreakChangedSignal PawnKillStreakChangedSignal { get; set; }

        [Inject]
        PawnFuelCellsChangedSignal PawnFuelCellsChangedSignal { get; set; }

        [Inject]
        PawnDamagedSignal PawnDamagedSignal { get; set; }

        [Inject]
        BountyAvailableSignal BountyAvailableSignal { get; set; }

        [Inject]
        BountyCompletedSignal BountyCompletedSignal { get; set; }

        [Inject]
        BountyLostSignal BountyLostSignal { get; set; }

        [Inject]
        IVisualDataService VisualDataService { get; set; }

        [Inject]
        IAudioService AudioService { get; set; }

        [Inject]
        IResourceService ResourceService { get; set; }

        [Inject]
        XPCoinFactory XPCoinFactory { get; set; }

        [Inject]
        BountyIndicatorFactory BountyIndicatorFactory { get; set; }

        [Inject]
        UserSettingsData UserSettingsData { get; set; }

        [Inject]
        SpectateRequestGrantedSignal SpectateRequestGrantedSignal { get; set; }

        [Inject]
        ShowAliasSignal ShowAliasSignal { get; set; }

        [SerializeField]
        GameObject _avatar;

        /// <summary>
        /// Parent for most instantiated player widgets; HidePlayerUI and ShowPlayerUI toggle all of
        /// them at once through this transform.
        /// </summary>
        [SerializeField]
        Transform _uiContainer;

        [SerializeField]
        Ragdoll _ragdoll;

        [SerializeField]
        AE_BurstParticles _footstepEffect;

        [Header("Renderers")]
        [SerializeField]
        Animator _effectAnimator;

        /// <summary>
        /// Its base start lifetime is captured in Awake and scaled by OnKillStreakChanged as the
        /// streak grows.
        /// </summary>
        [SerializeField]
        ParticleSystem _killStreakEffect;

        [SerializeField]
        Renderer[] _batchedRenderers;

        [Header("Effects/Sounds")]
        [SerializeField]
        AudioEvent _spawnAudio;

        [SerializeField]
        AudioEvent _lowDamageAudio;

        [SerializeField]
        AudioEvent _mediumDamageAudio;

        [SerializeField]
        AudioEvent _highDamageAudio;

        [SerializeField]
        AudioEvent _hitConfirmAudio;

        [SerializeField]
        AudioEvent _xpAudio;

        [SerializeField]
        AudioEvent _bountySeekerCollectAudio;

        [SerializeField]
        AudioEvent _jetpackDeathVOAudio;

        [SerializeField]
        AudioEvent _jetpackDeathSFXAudio;

        [SerializeField]
        AudioEvent _shieldAudio;

        [SerializeField]
        AudioEvent _shieldHitAudio;

        [SerializeField]
        AudioEvent _shieldBreakAudio;

        [SerializeField]
        AudioEvent _superShieldAudio;

        [SerializeField]
        AudioEvent _bountyActiveAudio;

        [SerializeField]
        AudioEvent _bountyActiveVOAudio;

        [SerializeField]
        AudioEvent _bountyAcquiredAudio;

        [SerializeField]
        AudioEvent _bountyAcquiredVOAudio;

        [SerializeField]
        AudioEvent _bountyExpiredAudio;

        [SerializeField]
        AudioEvent _bountyExpiredVOAudio;

        [SerializeField]
        AudioEvent _bountyLostAudio;

        [SerializeField]
        AudioEvent _bountyLostVOAudio;

        /// <summary>
        /// Per-flag looping audio, indexed by flag in `_flagEffectMap`; an EffectAudioId of -1
        /// means no sound is playing for that flag.
        /// </summary>
        [SerializeField]
        PawnFlagAudio[] _flaggedEffects;

        [SerializeField]
        AnimatedPointLight _light;

        /// <summary>
        /// Supplies the color written into the renderer's property block on every LateTick.
        /// </summary>
        [Inject]
        public BatchInstanceInfo BatchInstanceInfo { get; set; }

        [Inject]
        public IPawnBones PlayerBones { get; set; }

        [Inject]
        public TouchHUDPackage TouchHUDPackage { get; set; }

        [Inject]
        public AutoAimTargetUpdatedSignal AutoAimTargetChanged { get; set; }

        [Inject]
        public InputStateContainer InputStateContainer { get; set; }

        [Inject]
        public ShowHealthBarsSignal ShowHealthBarsSignal { get; set; }

        [Inject]
        FTUEService FTUEService { get; set; }

        [Inject]
        FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

        /// <summary>
        /// Returns the zero vector until InitializePlayerData has created the shadow instance.
        /// </summary>
        public Vector2 GroundNormal => _actorShadowInstance != null ? _actorShadowInstance.Normal : default;

        #region BatchedBullet Properties
        public Renderer[] BatchedRenderers => _batchedRenderers;

        public int BatchedInstanceID
        {
            get => _instanceID;
            set => _instanceID = value;
        }
        public Rigidbody RootRigidBody => _ragdoll.RootRigidBody;

        #endregion

        /// <summary>
        /// Player ID of the current bounty target, or -1 when no bounty is active; comparing it
        /// with `_ownerID` tells whether this pawn is the target.
        /// </summary>
        int _bountyTargetID = -1;
        /// <summary>
        /// Master visibility flag set by Show and InitializePlayerData; most widgets and effects
        /// require it together with !_isGhosted.
        /// </summary>
        bool _visible;
        AliasName _aliasTextInstance;
        AmmoCircle _ammoCircle;
        FuelGauge _fuelGauge;
        SpawnIndicator _spawnIndicator;
        StuckIndicator _stuckIndicator;
        Vector3 _fuelGaugePosition;
        MoveRing _moveRing;
        HealthBarMeter _healthBarMeter;
        CellCounter _cellCounter;
        bool _isPrimaryEquipped;
        Weapon _equippedWeapon;
        /// <summary>
        /// Last aim angle received from ActorAngleChangedSignal, passed to the muzzle and lightning
        /// effects.
        /// </summary>
        float _angle;
        bool _isLocalPlayer;
        bool _isOverheated;
        bool _isFiring;
        float _scaleTimer;
        float _currentAmmoCircleScale;
        bool _isFriendlyToLocalPlayer;
        /// <summary>
        /// Set in SetTeamColor; teams are tested as bit flags with &amp;.
        /// </summary>
        GameTeam _team, _localPlayerTeam;
        bool _isLocalPlayerSpectating;
        /// <summary>
        /// Previous health, used to compute the damage delta in OnLocalHealthChanged; it starts at
        /// 0, so the first report such as 100 gives a negative delta and plays no damage audio.
        /// </summary>
        int _health;
        float _lastLasersightRaycast;
        Vector2D _laserStart;
        Vector2D _laserEnd;
        float _laserLength;
        bool _isJetpacking;
        bool _isGhosted;
        float _shootTime;
        ActorShadow _actorShadowInstance;
        bool _isInvisible;
        bool _isDoubleDamage;
        bool _isStuck;
        bool _isTriggerHappy;
        bool _isShielded;
        bool _isSuperShielded;
        AudioEvent _localPlayerDeathAudio;
        AudioEvent _deathAudio;
        GameObject _killStreakEffectGameObject;
        float _killStreakBaseLifetime;
        int _ownerID;
        int _instanceID;
        /// <summary>
        /// Built in Awake from `_flaggedEffects`, keyed by the flag's int value.
        /// </summary>
        Dictionary<int, PawnFlagAudio> _flagEffectMap;
        /// <summary>
        /// Created only in InitializeLocalPlayerUI (capacity 5), so it stays null for remote pawns;
        /// StartPlayerSeekingEffect logs an error rather than starting a routine when it is null.
        /// </summary>
        List<PlayerSeekingEffectRoutine> _playerSeekingEffectRoutines;
        /// <summary>
        /// Scratch vector reused by the seeker coroutine each frame; every frame writes it and
        /// assigns it to a transform straight away.
        /// </summary>
        Vector2 _tempVector2;
        /// <summary>
        /// Updated by Tick only while visible, so seekers launched while the pawn is hidden fly
        /// toward where it was last seen.
        /// </summary>
        Vector3 _lastKnownPosition;
        PlayerAttachements _playerAttachementsData;
        PlayerChatUI _playerChatUI;
        JetpackEffect _jetpackEffect;
        /// <summary>
        /// Created once in Awake and reused by LateTick.
        /// </summary>
        MaterialPropertyBlock _propertyBlock;
        JetTrailVisualData _jetTrailVisualData;
        bool _isTargeted;
        /// <summary>
        /// Time.time of the last primary shot, set in FireMuzzleFlash and compared in Tick against
        /// MinimumTrailEffectDuration.
        /// </summary>
        float _lastPrimaryShotTime;

        protected override void Awake()
        {
            base.Awake();

            if (_avatar == null)
            {
                LogError("Avatar reference not set! GameObject: {0}", name);
            }

            // Captures the designer-set lifetime as the base that streak scaling multiplies from.
            if (_killStreakEffect != null)
            {
                _killStreakEffectGameObject = _killStreakEffect.gameObject;
                _killStreakBaseLifetime = _killStreakEffect.main.startLifetimeMultiplier;
            }

            // The first entry for each flag wins; later duplicates are logged and ignored.
            if (_flaggedEffects != null)
            {
                _flagEffectMap = new Dictionary<int, PawnFlagAudio>();

                for (int i = 0; i < _flaggedEffects.Length; ++i)
                {
                    var pawnFlagAudio = _flaggedEffects[i];
                    var flag = pawnFlagAudio.Flag;
                    // Marks the entry as having no playing sound, which is what Dispose and
                    // TurnOffEffectAudio test before calling Stop.
                    pawnFlagAudio.EffectAudioId = -1;

                    if (!_flagEffectMap.ContainsKey((int)flag))
                    {
                        _flagEffectMap.Add((int)flag, pawnFlagAudio);
                    }
                    else
                    {
                        LogWarning("Flaged effects has a duplicate: {0}", flag);
                    }
                }
            }

            _propertyBlock = new MaterialPropertyBlock();
        }

        public void Initialize()
        {
            // Trails start off, and the WeaponLoaded handlers apply visibility and team
            // friendliness once each weapon asset finishes loading.
            if (PrimaryWeapon != null)
            {
                PrimaryWeapon.UpdateFiringTrailEffect(false);
                PrimaryWeapon.WeaponLoaded += OnPrimaryWeaponLoaded;
            }

            if (SecondaryWeapon != null)
            {
                SecondaryWeapon.UpdateFiringTrailEffect(false);
                SecondaryWeapon.WeaponLoaded += OnSecondaryWeaponLoaded;
            }

            // Each signal is registered only if it was injected; a null signal is skipped without
            // error.
            PawnWeaponChangedSignal?.Register(OnPlayerWeaponChanged);
            ActorSpawnedSignal?.Register(OnActorSpawned);
            ActorDiedSignal?.Register(OnActorDiedSignal);
            ActorAngleChangedSignal?.Register(OnPlayerAngleChanged);
            PawnFlagChangedSignal?.Register(OnPawnFlagChanged);
            PawnShieldChangedSignal?.Register(OnPlayerShieldChanged);
            PawnSuperShieldChangedSignal?.Register(OnPlayerSuperShieldChanged);
            PawnAmmoChangedSignal?.Register(OnAmmoChanged);
            PlayerShotFiredSignal?.Register(OnShotFired);
            PlayerHealthChangedSignal?.Register(OnLocalHealthChanged);
            PawnKillStreakChangedSignal?.Register(OnKillStreakChanged);
            PawnFuelCellsChangedSignal?.Register(OnFuelCellsChanged);
            PawnDamagedSignal?.Register(OnServerPlayerDamaged);
            WeaponChargeChangedSignal?.Register(OnWeaponChargeChanged);
            WeaponCooldownChangedSignal?.Register(OnWeaponCooldownChanged);
            BountyAvailableSignal?.Register(OnBountyAvailable);
            BountyCompletedSignal?.Register(OnBountyCompleted);
            BountyLostSignal?.Register(OnBountyLost);
            SpectateRequestGrantedSignal?.Register(OnSpectateRequestGranted);
            ShowAliasSignal?.Register(OnShowAliasNames);
            ShowHealthBarsSignal?.Register(OnShowHealthBars);
            FTUEStepChangedSignal?.Register(OnFTUEStepChanged);
            AutoAimTargetChanged?.Register(OnAutoAimTargetUpdated);

            if (_light == null)
            {
                LogError("Light is not valid!");
            }

            // InitializePawnView, InitializeLocalPlayerUI and InitializePlayerData dereference
            // this data, so they depend on Initialize having loaded it.
            if (ResourceService != null)
            {
                _playerAttachementsData = ResourceService.GetAsset<PlayerAttachements>(PlayerAttachmentDataLocation);
            }
        }

        public void Tick()
        {
            if (_visible)
            {
                // Viewport test with a 0.1 margin: x = 1.05 still counts as on screen, while x =
                // 1.2 does not. When off screen, the jetpack effect and shadow are hidden; when on
                // screen, only the shadow is shown again.
                Vector3 viewport = CameraController.Camera.WorldToViewportPoint(Transform.position);
                bool onScreen = viewport.x > -0.1f && viewport.x < 1.1f && viewport.y > -0.1f && viewport.y < 1.1f;

                ShowEffects(onScreen);
            }

            if (_visible && PrimaryWeapon != null)
            {
                // The trail stays on only while the primary slot is equipped and the last primary
                // shot was under MinimumTrailEffectDuration ago.
                PrimaryWeapon.UpdateFiringTrailEffect(_isPrimaryEquipped && _lastPrimaryShotTime + MinimumTrailEffectDuration > Time.time);
            }

            if (_visible)
            {
                _lastKnownPosition = Transform.position;
            }
        }

        public void LateTick()
        {
            // Reads the current block first so other per-renderer overrides survive, then
            // overwrites _Color with the batch color every frame.
            _renderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor("_Color", BatchInstanceInfo._color);
            _renderer.SetPropertyBlock(_propertyBlock);
        }

        public void Dispose()
        {
            PawnWeaponChangedSignal?.UnRegister(OnPlayerWeaponChanged);
            ActorSpawnedSignal?.UnRegister(OnActorSpawned);
            ActorDiedSignal?.UnRegister(OnActorDiedSignal);
            ActorAngleChangedSignal?.UnRegister(OnPlayerAngleChanged);
            PawnFlagChangedSignal?.UnRegister(OnPawnFlagChanged);
            PawnShieldChangedSignal?.UnRegister(OnPlayerShieldChanged);
            PawnSuperShieldChangedSignal?.UnRegister(OnPlayerSuperShieldChanged);
            PawnAmmoChangedSignal?.UnRegister(OnAmmoChanged);
            PlayerShotFiredSignal?.UnRegister(OnShotFired);
            PlayerHealthChangedSignal?.UnRegister(OnLocalHealthChanged);
            PawnKillStreakChangedSignal?.UnRegister(OnKillStreakChanged);
            PawnFuelCellsChangedSignal?.UnRegister(OnFuelCellsChanged);
            PawnDamagedSignal?.UnRegister(OnServerPlayerDamaged);
            WeaponCooldownChangedSignal?.UnRegister(OnWeaponCooldownChanged);
            BountyAvailableSignal?.UnRegister(OnBountyAvailable);
            BountyCompletedSignal?.UnRegister(OnBountyCompleted);
            BountyLostSignal?.UnRegister(OnBountyLost);
            SpectateRequestGrantedSignal?.UnRegister(OnSpectateRequestGranted);
            ShowAliasSignal?.UnRegister(OnShowAliasNames);
            FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);
            AutoAimTargetChanged?.UnRegister(OnAutoAimTargetUpdated);
            ShowHealthBarsSignal?.UnRegister(OnShowHealthBars);

            // Destroys the widgets this view instantiated; they are parented to the UI container
            // or the pawn, so they are removed explicitly here.
            if (_aliasTextInstance != null)
            {
                Destroy(_aliasTextInstance.gameObject);
            }

            if (_ammoCircle != null)
            {
                Destroy(_ammoCircle.gameObject);
            }

            if (_fuelGauge != null)
            {
                Destroy(_fuelGauge.gameObject);
            }

            if (_moveRing != null)
            {
                Destroy(_moveRing.gameObject);
            }

            if (_healthBarMeter != null)
            {
                Destroy(_healthBarMeter.gameObject);
            }

            if (_spawnIndicator != null)
            {
                Destroy(_spawnIndicator.gameObject);
            }

            if (_ragdoll != null)
            {
                _ragdoll.RagdollDespawnBegin -= OnRagdollDespawnBegin;
                _ragdoll.RagdollDespawnComplete -= OnRagdollDespawnComplete;
            }

            if (_actorShadowInstance != null)
            {
                Destroy(_actorShadowInstance.gameObject);
            }

            // Returns at once for remote pawns, which never create the routine list.
            StopPlayerSeekingEffects();

            if (PrimaryWeapon != null)
            {
                PrimaryWeapon.WeaponLoaded -= OnPrimaryWeaponLoaded;
                PrimaryWeapon = null;
            }

            if (SecondaryWeapon != null)
            {
                SecondaryWeapon.WeaponLoaded -= OnSecondaryWeaponLoaded;
                SecondaryWeapon = null;
            }

            // Stops any looping flag sound still marked with a live id, so no sound outlives the
            // pawn.
            if (_flaggedEffects != null && _flaggedEffects.Length > 0)
            {
                int length = _flaggedEffects.Length;

                for (int i = 0; i < length; ++i)
                {
                    var pawnFlagAudio = _flaggedEffects[i];

                    if (pawnFlagAudio.EffectAudioId != -1)
                    {
                        AudioService.Stop(pawnFlagAudio.EffectAudioId);
                    }
                }
            }

            // Hands back the jet trail data and its instantiated effect to the visual data service
            // that loaded them in AssignJetTrail.
            if (_jetTrailVisualData != null)
            {
                VisualDataService.ReleaseAvatarJetTrailInGame(_jetTrailVisualData, _jetpackEffect);
            }

            #region Set references to null to avoid any potential dangling pointers / memory leaks.
            PawnWeaponChangedSignal = null;
            ActorSpawnedSignal = null;
            ActorDiedSignal = null;
            ActorAngleChangedSignal = null;
            PawnFlagChangedSignal = null;
            PawnAmmoChangedSignal = null;
            PlayerShotFiredSignal = null;
            PlayerHealthChangedSignal = null;
            PawnKillStreakChangedSignal = null;
            PawnDamagedSignal = null;
            WeaponCooldownChangedSignal = null;
            BountyAvailableSignal = null;
            BountyCompletedSignal = null;
            BountyLostSignal = null;
            SpectateRequestGrantedSignal = null;
            ShowAliasSignal = null;
            FTUEService = null;
            FTUEStepChangedSignal = null;

            _aliasTextInstance = null;
            _ammoCircle = null;
            _fuelGauge = null;
            _moveRing = null;
            _healthBarMeter = null;
            _spawnIndicator = null;
            _stuckIndicator = null;
            _ragdoll = null;
            _actorShadowInstance = null;
            _jetTrailVisualData = null;
            _jetpackEffect = null;
            #endregion
        }

        public void InitializePawnView(int visualID, string ownerName, GameTeam team, GameTeam localPlayerTeam, Transform ownerTransform, int ownerID)
        {
            // Creates the floating name and a chat bubble from the attachment data;
            // InitializeLocalPlayerUI may later assign a new chat bubble instance to the same
            // field.
            _aliasTextInstance = Instantiate(_playerAttachementsData.AliasNamePrefab);
            _playerChatUI = Instantiate(_playerAttachementsData.ChatMessagePrefab, _uiContainer);

            // The name is parented to the pawn transform rather than the UI container, so
            // HidePlayerUI does not hide it.
            _aliasTextInstance.SetParent(_transform);
            _aliasTextInstance.SetName(ownerName);
            _ownerID = ownerID;
        }

        void RefreshAliasVisibility()
        {
            if (_aliasTextInstance != null && UserSettingsData != null)
            {
                // The name is hidden only for an enemy that is invisible while the local player is
                // not spectating. An invisible enemy seen by a player on a team is hidden; the
                // same enemy seen by a spectator stays labelled.
                bool hideName = !_isFriendlyToLocalPlayer && !_isLocalPlayerSpectating && _isInvisible;
                // Even when not hidden by invisibility, the name also needs the pawn visible, not
                // stuck, and the PlayerNames gameplay setting on.
                _aliasTextInstance.SetVisible(_visible && !_isStuck && !hideName && UserSettingsData.GameplaySettingsData.PlayerNames);

                if (_cellCounter != null)
                {
                    // The fuel cell counter follows the same invisibility rule as the name.
                    _cellCounter.SetInvisible(hideName);
                }
            }
        }

        public void InitializeLocalPlayerUI()
        {
            // Marks this view as the local player's. InitializePlayerData passes this flag to the
            // footstep effect, so calling this method first changes how footsteps initialize.
            _isLocalPlayer = true;

            _ammoCircle = Instantiate(_playerAttachementsData.AmmoCirclePrefab, _uiContainer);
            // Ammo circle and fuel gauge receive the tutorial service and step signal so they can
            // react to tutorial steps.
            _ammoCircle.Inject(FTUEService, FTUEStepChangedSignal);

            _fuelGauge = Instantiate(_playerAttachementsData.FuelGaugePrefab, _uiContainer);
            _fuelGauge.Inject(FTUEService, FTUEStepChangedSignal);

            _spawnIndicator = Instantiate(_playerAttachementsData.SpawnIndicatorPrefab, _uiContainer);

            _moveRing = Instantiate(_playerAttachementsData.MoveRingPrefab, _uiContainer);
            if (TouchHUDPackage != null)
            {
                _moveRing.SetJoystick(TouchHUDPackage.MoveStick);
            }

            // Outside an active tutorial, a chat bubble is created for the local player and lifted
            // by LocalPlayerChatYOffset.
            if (!FTUEService.IsActive)
            {
                _playerChatUI = Instantiate(_playerAttachementsData.ChatMessagePrefab, _uiContainer);
                _playerChatUI.SetActive(_visible && !_isGhosted);

                // Bump local player chat up (since it's on top of player)
                Vector3 originalChatPos = _playerChatUI.Transform.position;
                _playerChatUI.Transform.position = originalChatPos + Vector3.up * LocalPlayerChatYOffset;
            }

            // Widgets start in the current visibility state, which is false until
            // InitializePlayerData or Show sets `_visible`.
            _moveRing.SetActive(_visible && !_isGhosted);
            _fuelGauge.SetActive(_visible && !_isGhosted);
            _ammoCircle.SetActive(_visible && !_isGhosted);

            // Marks the animator as the local player's, then disables it; InitializePlayerData and
            // Show re-enable it according to `_visible`.
            _effectAnimator.SetBool(LocalParam, true);
            _effectAnimator.enabled = false;

            _playerSeekingEffectRoutines = new List<PlayerSeekingEffectRoutine>(5);
        }

        public void InitializePlayerData(int visualID, int ownerID)
        {
            // Death audio is taken from the avatar's visual data; SetKilledInfo picks the local or
            // regular clip.
            AvatarVisualData avatar = VisualDataService.GetAvatar(visualID);

            _localPlayerDeathAudio = avatar.LocalPlayerDeathAudio;
            _deathAudio = avatar.DeathAudio;

            // The shadow, stuck indicator, health bar and cell counter are created only when
            // missing, so repeated calls reuse the existing instances.
            if (_actorShadowInstance == null)
            {
                _actorShadowInstance = Instantiate(_playerAttachementsData.ActorShadowPrefab, _transform);
                _actorShadowInstance.Inject(ArmajetClientService);
            }

            if (_footstepEffect != null)
            {
                _footstepEffect.Initialize(AudioService, _isLocalPlayer);
            }

            if (_stuckIndicator == null)
            {
                _stuckIndicator = Instantiate(_playerAttachementsData.StuckIndicatorPrefab, _uiContainer);
            }
            _stuckIndicator.Show(false);

            _ownerID = ownerID;

            // Makes the pawn visible and enables the effect animator to match.
            _renderer.enabled = true;
            _visible = true;
            _effectAnimator.enabled = _visible;

            // Chat starts hidden until SetChatMessage or ToggleTypingEffect shows it.
            if (_playerChatUI != null)
            {
                _playerChatUI.SetActive(false);
            }

            // Ragdoll despawn first disables the effect animator and then hides the body renderer,
            // through the handlers below.
            if (_ragdoll != null)
            {
                _ragdoll.RagdollDespawnBegin += OnRagdollDespawnBegin;
                _ragdoll.RagdollDespawnComplete += OnRagdollDespawnComplete;
            }

            if (_healthBarMeter == null)
            {
                _healthBarMeter = Instantiate(_playerAttachementsData.HealthBarMeterPrefab, _uiContainer);
            }
            _healthBarMeter.Init(100);

            if (_cellCounter == null)
            {
                _cellCounter = Instantiate(_playerAttachementsData.CellCounter, _uiContainer);
            }

            RefreshHealthBarVisibility();
        }

        public void CreatePrimaryWeapon(Weapon weapon, WeaponVisualData weaponVisualData)
        {
            // The weapon is loaded only when ConfigureWeapon reports success; visibility is
            // applied later in OnPrimaryWeaponLoaded, which may run after this call returns.
            if (PrimaryWeapon.ConfigureWeapon(weapon, weaponVisualData, _team))
            {
                PrimaryWeapon.LoadWeapon();
            }
        }

        /// <summary>
        /// Applies the visibility current at load time, so a weapon that finishes loading while the
        /// pawn is hidden or ghosted stays hidden.
        /// </summary>
        void OnPrimaryWeaponLoaded(IPawnWeapon weapon)
        {
            PrimaryWeapon.ShowWeapon(_visible && !_isGhosted);
            PrimaryWeapon.UpdateTrailFriendly(_isFriendlyToLocalPlayer);
        }

        public void CreateSecondaryWeapon(Weapon weapon, WeaponVisualData weaponVisualData)
        {
            if (SecondaryWeapon.ConfigureWeapon(weapon, weaponVisualData, _team))
            {
                SecondaryWeapon.LoadWeapon();
            }
        }

        void OnSecondaryWeaponLoaded(IPawnWeapon weapon)
        {
            SecondaryWeapon.ShowWeapon(_visible && !_isGhosted);
            SecondaryWeapon.UpdateTrailFriendly(_isFriendlyToLocalPlayer);
        }

        void ChargeWeapon()
        {
            // Only the equipped slot plays the charge sound, and only while visible.
            IPawnWeapon equippedWeapon = _isPrimaryEquipped ? PrimaryWeapon : SecondaryWeapon;

            if (equippedWeapon != null && _visible)
            {
                equippedWeapon.PlayChargeSoundEffect(_isLocalPlayer);
            }
        }

        void UnChargeWeapon()
        {
            // Charge sounds are cancelled on both slots whatever is equipped. The cancel sound
            // then plays on the equipped slot if visible, and the decay sound plays without the
            // visibility check.
            if (PrimaryWeapon != null)
            {
                PrimaryWeapon.CancelChargeSoundEffect();
            }
            if (SecondaryWeapon != null)
            {
                SecondaryWeapon.CancelChargeSoundEffect();
            }

            IPawnWeapon equippedWeapon = _isPrimaryEquipped ? PrimaryWeapon : SecondaryWeapon;

            if (equippedWeapon != null && _visible)
            {
                equippedWeapon.PlayChargeCancelSoundEffect(_isLocalPlayer);
            }

            equippedWeapon.PlayDecaySoundEffect(_isLocalPlayer);
        }

        void WeaponCooldown()
        {
            IPawnWeapon equippedWeapon = _isPrimaryEquipped ? PrimaryWeapon : SecondaryWeapon;

            if (equippedWeapon != null && _visible)
            {
                equippedWeapon.PlayCooldownEffect(_isLocalPlayer);
                equippedWeapon.PlayDecaySoundEffect(_isLocalPlayer);
            }
        }

        void WeaponCooldownComplete(bool isPrimary)
        {
            var weapon = isPrimary ? PrimaryWeapon : SecondaryWeapon;
            // Only the local player hears the completion effect, and it plays on the slot whose
            // cooldown finished, which may not be the equipped one.
            if (_isLocalPlayer && weapon != null && _visible)
            {
                weapon.PlayCooldownCompleteEffect(true);
            }
        }

        public void DisableSecondary()
        {
            SecondaryWeapon.ShowWeapon(false);
        }

        internal void Show(bool show)
        {
            _visible = show;

            // The body renderer follows only the ghost state here; the body is turned off
            // elsewhere, in OnRagdollDespawnComplete and EndJetpackDeath.
            if (_renderer != null)
            {
                _renderer.enabled = !_isGhosted;
            }

            PrimaryWeapon.ShowWeapon(_visible && !_isGhosted);
            SecondaryWeapon.ShowWeapon(_visible && !_isGhosted);

            // For the local player, Show always turns the fuel gauge off, the move ring follows
            // `_visible` even when ghosted, and the ammo circle also requires not ghosted.
            if (_isLocalPlayer)
            {
                _fuelGauge.SetActive(false);
                _moveRing.SetActive(_visible);
                _ammoCircle.SetActive(_visible && !_isGhosted);
            }

            RefreshHealthBarVisibility();

            if (_playerChatUI != null)
            {
                _playerChatUI.SetActive(_visible && !_isGhosted);
            }

            // Hiding the pawn also switches off the laser sight; showing it does not switch the
            // laser on, which is left to UpdateTrajectory.
            if (!_visible && LaserSight != null)
            {
                LaserSight.ToggleLaserSight(false);
            }

            // The effect animator runs only while visible; OnActorDiedSignal re-enables it right
            // after its Show(false) call.
            _effectAnimator.enabled = _visible;
            ShowEffects(_visible);
        }

        void ShowEffects(bool visible)
        {
            // Can hide the jetpack effect but never shows it; showing is decided by UpdateFuel,
            // the Jetpacking flag handler and the death handler.
            if (!visible && _jetpackEffect != null)
            {
                _jetpackEffect.Display(false, _isLocalPlayer);
            }

            if (_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(visible);
            }
        }

        public void EndJetpackDeath(Vector3 position)
        {
            // Ends the jetpack death: hides the body, hands the final position to the ragdoll, and
            // stops both jetpack death sounds started in OnActorDiedSignal.
            _renderer.enabled = false;
            _ragdoll.EndJetpackDeath(position);

            AudioService.StopAll(_jetpackDeathVOAudio);
            AudioService.StopAll(_jetpackDeathSFXAudio);

            if (_jetpackEffect != null)
            {
                _jetpackEffect.Display(false, _isLocalPlayer);
            }
        }

        public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam)
        {
            _team = team;
            _localPlayerTeam = localPlayerTeam;
            // A local team of None is treated as spectating.
            _isLocalPlayerSpectating = localPlayerTeam == GameTeam.None;

            // Friendly when the team bits overlap, or when spectating and this pawn has the Team1
            // bit. For example, team Team1 with local None is friendly; Team2 with local None is
            // not.
            _isFriendlyToLocalPlayer = (team & localPlayerTeam) != 0 || (_isLocalPlayerSpectating && (team & GameTeam.Team1) != 0);

            if (_aliasTextInstance != null)
            {
                _aliasTextInstance.SetTeamColor(_isFriendlyToLocalPlayer, _isLocalPlayer);
            }

            if (_healthBarMeter != null)
            {
                _healthBarMeter.SetTeamColor(_isFriendlyToLocalPlayer, _isLocalPlayer, _isLocalPlayerSpectating);
            }

            if (_cellCounter != null)
            {
                _cellCounter.SetTeamColor(_isFriendlyToLocalPlayer, _isLocalPlayer);
            }

            if (_effectAnimator != null)
            {
                // The Enemy animator flag is set only for remote, non-friendly pawns.
                _effectAnimator.SetBool(EnemyParam, !_isLocalPlayer && !_isFriendlyToLocalPlayer);
            }

            // Weapon trail colors are refreshed only after a weapon has been equipped; before
            // that, the WeaponLoaded handlers apply friendliness.
            if (_equippedWeapon != null)
            {
                PrimaryWeapon.UpdateTrailFriendly(_isFriendlyToLocalPlayer);
                SecondaryWeapon.UpdateTrailFriendly(_isFriendlyToLocalPlayer);
            }

            RefreshAliasVisibility();
        }

        void SetAmmoCircleFill(float fill)
        {
            // Any fill below 1 uses the overheat color: 0.4 is drawn as overheat, and 1.0 as the
            // normal fill color.
            _ammoCircle.SetFillColor(fill < 1f ? CustomColors.AmmoCircleOverheat : CustomColors.AmmoCircleFill);
            _ammoCircle.SetAmmo(fill);
        }

        public void FireMuzzleFlash(bool isLocalPlayer, bool isPrimaryWeapon)
        {
            IPawnWeapon weapon = isPrimaryWeapon ? PrimaryWeapon : SecondaryWeapon;

            if (weapon != null)
            {
                weapon.DisplayMuzzleEffect(_angle, isLocalPlayer);
                weapon.PlayFireSoundEffect(isLocalPlayer);
                weapon.DisplayLightningEffect(_angle, _isFriendlyToLocalPlayer);
            }

            // Recording the primary shot time keeps Tick's trail effect alive for
            // MinimumTrailEffectDuration.
            if (isPrimaryWeapon)
            {
                _lastPrimaryShotTime = Time.time;
            }
        }

        public void CancelChargeEffects()
        {
            PrimaryWeapon.CancelChargeSoundEffect();
            SecondaryWeapon.CancelChargeSoundEffect();
        }

        public void UpdateTrajectory(Weapon weaponInfo, Vector2 start, bool isAiming, bool isFiring, float charge, float ammoPercent, float speed, float angle)
        {
            if (LaserSight != null)
            {
                // The laser is shown only while aiming or firing; otherwise it is switched off on
                // every call.
                if (isAiming || isFiring)
                {
                    LaserSight.ToggleLaserSight(true);
                    LaserSight.UpdateTrajectory(weaponInfo, start, charge, ammoPercent, speed, angle);
                }
                else
                {
                    LaserSight.ToggleLaserSight(false);
                }
            }
        }

        internal void UpdateFuel(float fuel)
        {
            // Hidden pawns report full fuel (1) so their gauge and jetpack test never read empty
            // while hidden.
            bool isDynamicFuelStep = FTUEService.CurrentStepIndex == FTUEStepIndex.DynamicFuelStep;
            float fuelVisual = _visible ? fuel : 1f;

            if (_jetpackEffect != null)
            {
                // && binds before ||, so the jetpack shows either for the local player during the
                // dynamic fuel step, or when not ghosted, jetpacking, visible and with fuel above
                // 0.
                _jetpackEffect.Display(_isLocalPlayer && isDynamicFuelStep || (!_isGhosted && _isJetpacking && _visible && fuelVisual > 0), _isLocalPlayer);
            }

            if (_isLocalPlayer)
            {
                // During the dynamic fuel step the gauge is left as it was instead of following
                // fuel.
                if (!isDynamicFuelStep)
                {
                    _fuelGauge.SetFuel(fuelVisual);
                }

                if (FTUEService.IsActive)
                {
                    // The first time local fuel reaches about zero (≤ 0.001) while the tutorial's
                    // base step is before the dynamic fuel step, that dynamic step is started.
                    if (fuelVisual <= 0.001f && FTUEService.BaseStepIndex < FTUEStepIndex.DynamicFuelStep)
                    {
                        FTUEService.StartDynamicStep(FTUEStepIndex.DynamicFuelStep); // Store this step we are in currently to reset the tutorial to
                    }

                    // While the dynamic fuel step is active, the local jetpack effect is forced
                    // on; OnFTUEStepChanged turns it off once the step completes.
                    if (isDynamicFuelStep)
                    {
                        _jetpackEffect.Display(true, true);
                    }
                }
            }
        }

        public void SetDirection(Vector2 input)
        {
        }

        public void PlayDodgeEffect()
        {
            if (_jetpackEffect != null)
            {
                _jetpackEffect.PlayDodgeEffect(_isLocalPlayer);
            }
        }

        public void PlayXPEffect(Vector2 victimPosition)
        {
            if (XPCoinFactory != null)
            {
                // Spawns a coin from the factory and flies it from the victim's position to this
                // pawn through the seeker coroutine.
                var xpCoin = XPCoinFactory.Spawn();
                StartPlayerSeekingEffect(victimPosition, xpCoin);
            }
            else
            {
                _logger.LogError("XPCoinFactory is null!");
            }
        }

        void PlayBountyKillEffect(Vector2 victimPosition)
        {
            if (BountyIndicatorFactory != null)
            {
                // Same flight as the XP coin, but with a bounty indicator; its arrival fires the
                // collect-bounty trigger.
                var bountyIndicator = BountyIndicatorFactory.Spawn();
                StartPlayerSeekingEffect(victimPosition, bountyIndicator);
            }
            else
            {
                _logger.LogError(nameof(BountyIndicatorFactory) + " is null!");
            }
        }

        void StartPlayerSeekingEffect(Vector2 victimPosition, PlayerSeeker playerSeeker)
        {
            // Each started routine is kept with its seeker, so StopPlayerSeekingEffects can stop
            // it and release the seeker, and the routine can remove its own entry when done.
            if (_playerSeekingEffectRoutines != null)
            {
                var routine = SYBEVANStartCoroutine(PlayerSeekingEffectRoutine(playerSeeker, victimPosition));
                _playerSeekingEffectRoutines.Add(new PlayerSeekingEffectRoutine(){ Routine = routine, PlayerSeeker = playerSeeker });
            }
            else
            {
                _logger.LogError(nameof(_playerSeekingEffectRoutines) + " is null!");
            }
        }

        public void SetHealth(int health)
        {
            if (_healthBarMeter != null)
            {
                _healthBarMeter.SetHealth(health);
            }
        }

        public void SetShields(int shield, int totalShield, int superShield, int totalSuperShield)
        {
            if (_healthBarMeter != null)
            {
                _healthBarMeter.SetShield(shield, totalShield, superShield, totalSuperShield);
            }
        }

        void SetShieldEffect(float ratio, bool suppressShieldBreak = false)
        {
            // Any ratio above 0 counts as shielded; the ratio itself drives the ShieldStrength
            // float.
            bool hasShield = ratio > 0f;
            _effectAnimator.SetBool(HasShieldParam, hasShield);
            _effectAnimator.SetFloat(ShieldStrengthParam, ratio);

            // Audio reacts only to on/off transitions. The local player gets a looping shield
            // sound while shielded, and every pawn plays the break sound on losing its shield
            // unless suppressShieldBreak is set, as the death handler does.
            if (_isShielded != hasShield)
            {
                if (_isLocalPlayer)
                {
                    if (hasShield)
                    {
                        AudioService.Play(_shieldAudio, Transform, true);
                    }
                    else
                    {
                        AudioService.StopAll(_shieldAudio);
                    }
                }

                if (!hasShield && !suppressShieldBreak)
                {
                    AudioService.Play(_shieldBreakAudio, Transform, false);
                }
            }

            _isShielded = hasShield;
        }

        void SetSuperShieldEffect(float ratio)
        {
            bool hasSuperShield = ratio > 0f;
            _effectAnimator.SetBool(HasSuperShieldParam, hasSuperShield);
            _effectAnimator.SetFloat(SuperShieldStrengthParam, ratio);

            // The super shield loop plays only for the local player, only on transitions, and only
            // when a clip is assigned.
            if (_isLocalPlayer && _isSuperShielded != hasSuperShield && _superShieldAudio != null)
            {
                if (hasSuperShield)
                {
                    AudioService.Play(_superShieldAudio, Transform, true);
                }
                else
                {
                    AudioService.StopAll(_superShieldAudio);
                }
            }

            _isSuperShielded = hasSuperShield;
        }

        void TurnOffEffectAudio(PawnFlag flag)
        {
            // Stops the flag's looping sound if one is recorded and resets its id to -1.
            if (_flagEffectMap.TryGetValue((int)flag, out var pawnFlagAudio))
            {
                if (pawnFlagAudio.EffectAudioId != -1)
                {
                    AudioService.Stop(pawnFlagAudio.EffectAudioId);
                    pawnFlagAudio.EffectAudioId = -1;
                }
            }
        }

        void SetOnFireEffect(bool active)
        {
            _effectAnimator.SetBool(OnFireParam, active);
        }

        void SetStunEffect(bool active)
        {
            // The stun visual is also gated on `_visible`, so a hidden pawn never shows it.
            _effectAnimator.SetBool(StunnedParam, active && _visible);
        }

        void SetDoubleDamageEffect(bool active, bool isInvisible)
        {
            _effectAnimator.SetBool(DoubleDamageParam, active);
            // The body animator flag and the per-weapon double-damage effects are updated
            // together.
            SetDoubleDamageWeapon(active, isInvisible);
        }

        void SetDoubleDamageWeapon(bool active, bool isInvisible)
        {
            if (PrimaryWeapon != null)
            {
                PrimaryWeapon.SetDoubleDamageEffect(active, isInvisible);
                PrimaryWeapon.IsDoubleDamage = active;
            }
            if (SecondaryWeapon != null)
            {
                SecondaryWeapon.SetDoubleDamageEffect(active, isInvisible);
                SecondaryWeapon.IsDoubleDamage = active;
            }
        }

        void SetSelfHealEffect(bool active)
        {
            _effectAnimator.SetBool(SelfHealParam, active);
        }

        void SetTriggerHappyEffect(bool active)
        {
            if (PrimaryWeapon != null)
            {
                PrimaryWeapon.SetTriggerHappyEffect(active);
            }
            if (SecondaryWeapon != null)
            {
                SecondaryWeapon.SetTriggerHappyEffect(active);
            }
        }

        void SetSuperSpeedEffect(bool active)
        {
            _effectAnimator.SetBool(SuperSpeedParam, active);
        }

        void SetInvisibilityEffect(bool active)
        {
            _effectAnimator.SetBool(InvisibleParam, active);

            if (_jetpackEffect != null)
            {
                _jetpackEffect.SetTranslucent(active);
            }

            // Both weapons are flagged invisible and tinted with the invisibility tint; turning
            // invisibility off resets their colors.
            PrimaryWeapon.IsInvisible = active;
            SecondaryWeapon.IsInvisible = active;

            if (active)
            {
                PrimaryWeapon.SetTint(CustomColors.InvisibilityTint);
                SecondaryWeapon.SetTint(CustomColors.InvisibilityTint);
            }
            else
            {
                PrimaryWeapon.ResetColor();
                SecondaryWeapon.ResetColor();
            }

            // For remote pawns, invisibility switches off active double-damage and trigger-happy
            // weapon effects and switches them back on when it ends. The local player keeps double
            // damage but passes the invisible state to it.
            if (!_isLocalPlayer)
            {
                if (_isDoubleDamage)
                {
                    SetDoubleDamageWeapon(!active, false);
                }

                if (_isTriggerHappy)
                {
                    SetTriggerHappyEffect(!active);
                }
            }
            else
            {
                SetDoubleDamageWeapon(_isDoubleDamage, active);
            }

            // Name visibility depends on `_isInvisible`, which the flag handler sets before
            // calling this method.
            RefreshAliasVisibility();
        }

        public void SetStuckEffect(bool enabled)
        {
            // Does nothing when the state is unchanged or there is no stuck indicator; in that
            // case `_isStuck` keeps its old value.
            if (_isStuck != enabled && _stuckIndicator != null)
            {
                _stuckIndicator.Show(enabled);
                _isStuck = enabled;
                RefreshAliasVisibility();

                // While stuck, the local player's ammo circle, fuel gauge and move ring are hidden
                // as well as the name.
                bool effectiveVisibility = _visible && !_isStuck;

                if (_isLocalPlayer)
                {
                    if (_ammoCircle != null)
                    {
                        _ammoCircle.SetActive(effectiveVisibility);
                    }

                    if (_fuelGauge != null)
                    {
                        _fuelGauge.SetActive(effectiveVisibility);
                    }

                    if (_moveRing != null)
                    {
                        _moveRing.SetActive(effectiveVisibility);
                    }
                }
            }
        }

        void SetCarryingBombEffect(bool active)
        {
            // Fires the collect trigger only on a false-to-true change of the Bounty bool, so
            // repeated true values do not replay it.
            if (active && !_effectAnimator.GetBool(OverheadBountyParam))
            {
                _effectAnimator.SetTrigger(CollectBountyParam);
            }

            _effectAnimator.SetBool(OverheadBountyParam, active);
        }

        void SetOverheadBountyEffect(bool active)
        {
            _effectAnimator.SetBool(OverheadBountyParam, active);
        }

        void PlayCollectBountyEffect()
        {
            _effectAnimator.SetTrigger(CollectBountyParam);
        }

        void PlaySpawnEffect()
        {
            _effectAnimator.SetTrigger(SpawnParam);
            // The spawn sound plays with the local-player flag, so only the owner hears it as
            // their own spawn.
            if (_spawnAudio != null)
            {
                AudioService.Play(_spawnAudio, _transform, _isLocalPlayer);
            }
        }

        public void SetChatMessage(string message)
        {
            if (_playerChatUI != null)
            {
                // Setting a message also shows the bubble, unless the pawn is hidden or ghosted.
                _playerChatUI.SetActive(_visible && !_isGhosted);
                _playerChatUI.SetText(message);
            }
        }

        public void ToggleTypingEffect(bool enabled)
        {
            if (_playerChatUI != null)
            {
                // The bubble stays visible only while typing is enabled and the pawn is visible
                // and not ghosted.
                _playerChatUI.SetActive(enabled && _visible && !_isGhosted);
                _playerChatUI.SetTypingEffect(enabled);
            }
        }

        void SetTargeted(bool active)
        {
            // Cached so OnAutoAimTargetUpdated can skip redundant animator writes.
            _isTargeted = active;
            _effectAnimator.SetBool(TargetedParam, active);
        }

        public void SetKilledInfo(KillInfo info)
        {
            // The ragdoll receives the kill info for its death style. Death audio plays at the
            // current position: the local player's clip for the owner, otherwise the regular clip.
            if (_ragdoll != null)
            {
                _ragdoll.TriggerDeathStyle(info);
            }

           if (AudioService != null)
            {
                if (_isLocalPlayer)
                {
                    if (_localPlayerDeathAudio != null)
                    {
                        AudioService.Play(_localPlayerDeathAudio, _transform.position, false);
                    }
                }
                else if (_deathAudio != null)
                    {
                        AudioService.Play(_deathAudio, _transform.position, false);
                    }
                }
        }

        IEnumerator PlayerSeekingEffectRoutine(PlayerSeeker playerSeeker, Vector2 origin)
        {
            if (playerSeeker == null)
            {
                yield break;
            }

            // Distance to play effect depends on how far the player is from the death
            float distance = Vector2.Distance(_lastKnownPosition, origin);
            playerSeeker.Transform.position = origin;

            // Flight time scales with distance from the player: a distance of 12.5 gives
            // InverseLerp(5, 20) = 0.5 and so 1.125 s; 5 or less gives 0.75 s, and 20 or more
            // gives 1.5 s.
            float distanceNormalizedToRange = Mathf.Clamp01(Mathf.InverseLerp(5, 20, distance));
            float timeToPlay = Mathf.Lerp(0.75f, 1.5f, distanceNormalizedToRange);

            // The seeker sits at the origin for its own DelayBeforeSeeking before it starts
            // moving.
            float startTime = Time.time + playerSeeker.DelayBeforeSeeking;
            while (Time.time < startTime)
            {
                yield return null;
            }

            float timer = 0;
            while (timer < timeToPlay)
            {
                // Progress is eased quadratically, then eased again per axis. The target is
                // re-read from `_lastKnownPosition` each frame, so the seeker follows a moving
                // player.
                float t = Mathf.Clamp01(timer / timeToPlay);
                float tWithEaseIn = EaseInQuad(t, 0, 1);
                float xDiff = _lastKnownPosition.x - origin.x;
                float yDiff = _lastKnownPosition.y - origin.y;

                // The XP coin eases in on x and out on y, while the bounty indicator does the
                // opposite, giving the two mirrored curved paths.
                if (playerSeeker.PlayerSeekerType == PlayerSeekerType.XPCoin)
                {
                    _tempVector2.x = EaseInQuad(tWithEaseIn, origin.x, xDiff);
                    _tempVector2.y = EaseOutQuad(tWithEaseIn, origin.y, yDiff);
                }
                else if (playerSeeker.PlayerSeekerType == PlayerSeekerType.BountyIndicator)
                {

                    _tempVector2.x = EaseOutQuad(tWithEaseIn, origin.x, xDiff);
                    _tempVector2.y = EaseInQuad(tWithEaseIn, origin.y, yDiff);
                }

                // Assigning a Vector2 to the position sets z to 0.
                playerSeeker.Transform.position = _tempVector2;

                timer += Time.deltaTime;
                yield return null;
            }

            // On arrival, the XP coin plays the equipped weapon's XP effect and XP sound, and the
            // bounty indicator fires the collect-bounty trigger and its sound.
            if (playerSeeker.PlayerSeekerType == PlayerSeekerType.XPCoin)
            {
                var weapon = _isPrimaryEquipped ? PrimaryWeapon : SecondaryWeapon;
                if (weapon != null)
                {
                    weapon.PlayXPEffect();
                }

                if (_xpAudio != null)
                {
                    AudioService.Play(_xpAudio, _lastKnownPosition, true);
                }
            }
            else if (playerSeeker.PlayerSeekerType == PlayerSeekerType.BountyIndicator)
            {
                PlayCollectBountyEffect();
                if (_bountySeekerCollectAudio != null)
                {
                    AudioService.Play(_bountySeekerCollectAudio, _lastKnownPosition, true);
                }
            }

            // Allow any remaining particles to finish playing
            playerSeeker.SetRenderersEnabled(false);
            timer = 0;

            // Minimum time for the XP coin trail to be shown
            while (timer < 1f)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            // Removes only its own entry before releasing the seeker; once
            // StopPlayerSeekingEffects has stopped the routine, execution never reaches here.
            for (int i = 0; i < _playerSeekingEffectRoutines.Count; ++i)
            {
                if (_playerSeekingEffectRoutines[i].PlayerSeeker == playerSeeker)
                {
                    _playerSeekingEffectRoutines.RemoveAt(i);
                    break;
                }
            }

            playerSeeker.Release();
        }

        static float EaseInQuad(float t, float b, float c) {
            // Quadratic ease-in from b by c: t = 0.5, b = 0, c = 10 gives 2.5, and t = 1 gives b +
            // c.
            return c * t * t + b;
        }

        static float EaseOutQuad(float t, float b, float c) {
            // Quadratic ease-out from b by c: t = 0.5, b = 0, c = 10 gives -10 × 0.5 × (-1.5) =
            // 7.5, and t = 1 gives b + c.
            return -c * t * (t-2) + b;
        }

        void StopPlayerSeekingEffects()
        {
            // Remote pawns never create the routine list, so there is nothing to stop for them.
            if (!_isLocalPlayer)
            {
                return;
            }

            if (_playerSeekingEffectRoutines != null)
            {
                for (int i = 0; i < _playerSeekingEffectRoutines.Count; ++i)
                {
                    var playerSeekingEffectRoutine = _playerSeekingEffectRoutines[i];

                    var routine = playerSeekingEffectRoutine.Routine;
                    // Stops every running routine and releases every seeker, then clears the list,
                    // so no seeker is left in flight.
                    if (routine != null && routine.IsRunning)
                    {
                        routine.Stop();
                    }

                    if (playerSeekingEffectRoutine.PlayerSeeker != null)
                    {
                        playerSeekingEffectRoutine.PlayerSeeker.Release();
                    }
                }

                _playerSeekingEffectRoutines.Clear();
            }
            else
            {
                _logger.LogError("PlayerSeekingEffectRoutines is null!");
            }
        }

        void Spawn()
        {
            _footstepEffect.enabled = true;
            // The ragdoll is restored before Show(true), so the pawn reappears as its normal body.
            _ragdoll.RestoreRagdoll();
            Show(true);

            if (_isLocalPlayer)
            {
                // For the local player, the spawn indicator shows the ghosted state.
                _spawnIndicator.Show(_isGhosted);
            }

            RefreshAliasVisibility();

            // The spawn effect and its sound play only for a ghosted spawn.
            if (_isGhosted)
            {
                PlaySpawnEffect();
            }

            // Restores the overhead bounty marker if this pawn is still the bounty target when it
            // respawns.
            if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(true);
            }

            if (_actorShadowInstance != null && !_isGhosted)
            {
                _actorShadowInstance.Display(true);
            }
        }

        public void SetTexture(Texture2D texture2D)
        {
            // Sets the main texture on the renderer's material. The LateTick property block
            // overrides only _Color, so it does not override this texture.
            if (_renderer != null && _renderer.material != null)
            {
                _renderer.material.SetTexture("_MainTex", texture2D);
            }
            else if (_renderer == null)
            {
                _logger.LogError("_renderer is null in PawnView.SetTexture ");
            }
            else if (_renderer.material == null)
            {
                _logger.LogError("_renderer.material is null in PawnView.SetTexture ");
            }
        }

        internal void AssignJetTrail(int jetTrailID)
        {
            // Only the first call loads a trail; later calls are ignored while data is held. The
            // asset arrives asynchronously in OnJetTrailLoaded, and until then `_jetpackEffect`
            // stays null, which many jetpack calls check for.
            if (_jetTrailVisualData == null)
            {
                _jetTrailVisualData = VisualDataService.GetJetTrail(jetTrailID);

                if (_jetTrailVisualData != null)
                {
                    VisualDataService.LoadAvatarJetTrailInGame(_jetTrailVisualData, OnJetTrailLoaded);
                }
                else
                {
                    _logger.LogError($"{jetTrailID} no jet trail data found!");
                }
            }
        }

        void RefreshHealthBarVisibility()
        {
            if (_healthBarMeter != null)
            {
                // The health bar needs the pawn visible and not ghosted, and the ShowHealthBars
                // user setting on.
                _healthBarMeter.gameObject.SetActive(_visible && !_isGhosted && UserSettingsData.GameplaySettingsData.ShowHealthBars);
            }
        }

        public void HidePlayerUI()
        {
            _uiContainer.gameObject.SetActive(false);
        }

        public void ShowPlayerUI()
        {
            _uiContainer.gameObject.SetActive(true);
        }

        void OnFTUEStepChanged(FTUEStep currentStep, bool isComplete)
        {
            // When the dynamic fuel step completes, the jetpack effect that UpdateFuel forced on
            // is switched off.
            if (isComplete && _isLocalPlayer && FTUEService.CurrentStepIndex == FTUEStepIndex.DynamicFuelStep)
            {
                _jetpackEffect.Display(false, true);
            }
        }

        void OnPlayerWeaponChanged(bool primary, Weapon weapon, WeaponVisualData weaponVisualData)
        {
            if (primary)
            {
                CreatePrimaryWeapon(weapon, weaponVisualData);
            }
            else
            {
                CreateSecondaryWeapon(weapon, weaponVisualData);
            }

            // Only the newly equipped slot is shown, gated on `_visible` but not on the ghost
            // state.
            SecondaryWeapon.ShowWeapon(!primary && _visible);
            PrimaryWeapon.ShowWeapon(primary && _visible);

            // The equipped slot and weapon are recorded after the weapon is created; charge
            // handling and trail updates read them.
            _isPrimaryEquipped = primary;
            _equippedWeapon = weapon;
        }

        void OnActorSpawned(bool isGhosted, bool isLocalPlayer, bool isInitialSpawn)
        {
            if (_ragdoll != null)
            {
                // The ragdoll is switched off before Spawn restores and shows the body.
                _ragdoll.ToggleRagdoll(false, Vector3.zero, false);
            }

            _isGhosted = isGhosted;
            _footstepEffect.enabled = !isGhosted;
            Spawn();
        }

        void OnActorDiedSignal(Vector2D pawnVelocity, bool isGibbed, bool isJetpackDeath)
        {
            _footstepEffect.enabled = false;

            // Death clears every status visual. The shield is cleared with break audio suppressed,
            // so dying plays no shield-break sound.
            _isDoubleDamage = false;
            _isFiring = false;
            _isJetpacking = false;
            SetOnFireEffect(false);
            SetDoubleDamageEffect(false, false);
            SetCarryingBombEffect(false);
            SetShieldEffect(0f, true);
            SetSuperShieldEffect(0f);
            SetInvisibilityEffect(false);
            SetOverheadBountyEffect(false);
            SetStunEffect(false);
            SetSuperSpeedEffect(false);
            SetTriggerHappyEffect(false);
            SetSelfHealEffect(false);
            SetTargeted(false);

            if (PrimaryWeapon != null)
            {
                PrimaryWeapon.UpdateFiringTrailEffect(false);
            }
            if (SecondaryWeapon != null)
            {
                SecondaryWeapon.UpdateFiringTrailEffect(false);
            }

            if (isJetpackDeath)
            {
                AudioService.Play(_jetpackDeathVOAudio, transform.position, false);
            }

            if (_isLocalPlayer && _ammoCircle != null)
            {
                _ammoCircle.SetFillColor(CustomColors.AmmoCircleFill);
            }

            if (_jetpackEffect != null)
            {
                _jetpackEffect.ClearJetPack();
            }

            if (_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(false);
            }

            // Kill streak particles are stopped, cleared and deactivated so they do not carry over
            // to the next life.
            if (_killStreakEffect != null)
            {
                _killStreakEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var emissionModule = _killStreakEffect.emission;
                emissionModule.enabled = false;
            }

            if (_killStreakEffectGameObject != null)
            {
                _killStreakEffectGameObject.SetActive(false);
            }

            Show(false);

            // Show(false) disabled the animator; it is re-enabled here and stays on until
            // OnRagdollDespawnBegin turns it off.
            _effectAnimator.enabled = true;

            if (_ragdoll != null)
            {
                // A normal death launches the ragdoll with the pawn velocity (z = 0) and the gib
                // flag. A jetpack death runs its own sequence, with the jetpack effect shown until
                // EndJetpackDeath hides it.
                if (!isJetpackDeath)
                {
                    _ragdoll.StartRagdoll(-1, new Vector3(pawnVelocity.X, pawnVelocity.Y, 0), isGibbed);
                }
                else
                {
                    _ragdoll.StartJetpackDeath();
                    if (_jetpackEffect != null)
                    {
                        _jetpackEffect.Display(true, _isLocalPlayer);
                    }
                }
            }

            if (_playerChatUI != null)
            {
                _playerChatUI.ClearChatUI();
            }

            RefreshAliasVisibility();
        }

        void OnPlayerAngleChanged(float angle)
        {
            // Angle updates are ignored entirely while the tutorial freezes input.
            if (FTUEService.HasFrozenInputs)
            {
                return;
            }

            _angle = angle;

            if (_isLocalPlayer)
            {
                // Angles up to 180 count as aiming right. The gauge x is mirrored to the side
                // opposite the aim: x = 0.6 at angle 90 becomes -0.6, and x = -0.6 at angle 270
                // becomes 0.6.
                bool onRight = angle <= 180;
                _fuelGaugePosition = _fuelGauge.Transform.localPosition;

                if ((_fuelGaugePosition.x < 0 && !onRight) || (_fuelGaugePosition.x > 0 && onRight))
                {
                    _fuelGaugePosition.x *= -1;
                }

                _fuelGauge.Transform.localPosition = _fuelGaugePosition;
            }
        }

        void OnPawnFlagChanged(PawnFlag flag, bool value)
        {
            if (flag == PawnFlag.WeaponOverheating)
            {
                _isOverheated = value;

                // While firing, overheating cancels a charging weapon's charge and recovery
                // resumes it; a non-charging weapon plays its cooldown when overheating starts.
                // The charging check uses the primary slot.
                if (_isFiring)
                {
                    if (PrimaryWeapon.IsChargingWeapon())
                    {
                        if (!value)
                        {
                            ChargeWeapon();
                        }
                        else
                        {
                            UnChargeWeapon();
                        }
                    }
                    else if (value)
                    {
                        WeaponCooldown();
                    }
                }
            }
            else if (_equippedWeapon != null && flag == PawnFlag.WeaponCharging)
            {
                // Charge sounds follow the Charging flag only when not overheated, and the flag
                // also tracks whether the pawn is firing.
                if (!_isOverheated)
                {
                    if (value)
                    {
                        ChargeWeapon();
                    }
                    else
                    {
                        UnChargeWeapon();
                    }
                }

                _isFiring = value;
            }
            else if (flag == PawnFlag.Jetpacking)
            {
                _isJetpacking = value;

                // Remote pawns show the jetpack from this flag directly; the local player's
                // jetpack is driven by UpdateFuel.
                if (!_isLocalPlayer && _jetpackEffect != null)
                {
                    _jetpackEffect.Display(_isJetpacking && _visible && !_isGhosted, false);
                }
            }
            else if (flag == PawnFlag.IsInvisible)
            {
                _isInvisible = value;
                SetInvisibilityEffect(value);
            }
            else if (flag == PawnFlag.IsDoubleDamage)
            {
                // A remote invisible pawn does not show double damage, but the state is still
                // stored so SetInvisibilityEffect can restore it later.
                if (_isLocalPlayer || !_isInvisible)
                {
                    SetDoubleDamageEffect(value, _isInvisible);
                }

                _isDoubleDamage = value;
            }
            else if (flag == PawnFlag.OnFire)
            {
                SetOnFireEffect(value);
            }
            else if (flag == PawnFlag.IsStunned)
            {
                SetStunEffect(value);
            }
            else if (flag == PawnFlag.IsSuperSpeed)
            {
                SetSuperSpeedEffect(value);
            }
            else if (flag == PawnFlag.IsSelfHeal)
            {
                SetSelfHealEffect(value);
            }
            else if (flag == PawnFlag.IsTriggerHappy)
            {
                // Same rule as double damage: the stored state lets invisibility toggle the effect
                // back on.
                if (_isLocalPlayer || !_isInvisible)
                {
                    SetTriggerHappyEffect(value);
                }

                _isTriggerHappy = value;
            }
            else if (flag == PawnFlag.IsCarryingBomb)
            {
                SetCarryingBombEffect(value);
            }

            // Remote pawns play no flag audio for super speed, trigger happy or self heal, and
            // super shield never uses flag audio here because its loop is handled in
            // SetSuperShieldEffect.
            if ((flag == PawnFlag.IsSuperSpeed || flag == PawnFlag.IsTriggerHappy || flag == PawnFlag.IsSelfHeal) && !_isLocalPlayer)
            {
                return;
            }

            if (flag == PawnFlag.IsSuperShield)
            {
                return;
            }

            // Setting a flag starts its mapped sound and stores the returned id; clearing it stops
            // that sound and resets the id.
            if (value && _flagEffectMap.TryGetValue((int)flag, out var pawnFlagAudio))
            {
                if (pawnFlagAudio.EffectAudio != null)
                {
                    pawnFlagAudio.EffectAudioId = AudioService.Play(pawnFlagAudio.EffectAudio, _transform.position, _isLocalPlayer);
                    _flagEffectMap[(int)flag] = pawnFlagAudio;
                }
            }
            else if (!value)
            {
                TurnOffEffectAudio(flag);
            }
        }

        void OnPlayerShieldChanged(float ratio)
        {
            SetShieldEffect(ratio);
        }

        void OnPlayerSuperShieldChanged(float ratio)
        {
            SetSuperShieldEffect(ratio);
        }

        void OnShotFired(PawnFacade player)
        {
            // The shot signal is shared by all pawns, so only the view whose owner fired plays the
            // shoot animation.
            if (player.PlayerID == _ownerID)
            {
                ActorAnimator.ShotFired();
                _effectAnimator.SetTrigger(ShootParam);
            }
        }

        void OnAmmoChanged(bool isPrimary, float ratio)
        {
            if (_isLocalPlayer && isPrimary)
            {
                // During a tutorial step waiting for empty ammo, the local primary ammo reaching
                // about zero (≤ 0.001) completes that step.
                if (FTUEService.IsWaitingForEmptyAmmo && ratio <= 0.001f)
                {
                    FTUEService.CompleteStep();
                }

                if (_ammoCircle != null)
                {
                    _ammoCircle.SetAmmo(ratio);
                }
            }
        }

        void OnWeaponChargeChanged(bool primary, float fill)
        {

        }

        void OnWeaponCooldownChanged(bool isPrimary, float fill)
        {
            if (isPrimary && _isLocalPlayer)
            {
                // The ammo circle color and fill follow the local primary cooldown.
                SetAmmoCircleFill(fill);
            }

            // A fill of about 1 means the cooldown has finished; WeaponCooldownComplete then
            // filters out remote pawns and hidden views.
            if (Mathf.Approximately(fill, 1f))
            {
                WeaponCooldownComplete(isPrimary);
            }
        }

        void OnLocalHealthChanged(int health)
        {
            // A positive delta is damage taken. Health going from 100 to 70 gives 30, which is
            // compared against the high, then medium, then low threshold; the first one met
            // chooses the sound, and a delta below the low threshold plays nothing.
            int delta = _health - health;

            if (_isLocalPlayer && delta > 0 && AudioService != null)
            {
                if (delta >= GameSettings.GameplaySettings.HighDamageAudioThreshhold)
                {
                    if (_highDamageAudio != null)
                    {
                        AudioService.Play(_highDamageAudio, _transform.position, false);
                    }
                }
                else if (delta >= GameSettings.GameplaySettings.MediumDamageAudioThreshhold)
                {
                    if (_mediumDamageAudio != null)
                    {
                        AudioService.Play(_mediumDamageAudio, _transform.position, false);
                    }
                }
                else if (delta >= GameSettings.GameplaySettings.LowDamageAudioThreshhold)
                {
                    if (_lowDamageAudio != null)
                    {
                        AudioService.Play(_lowDamageAudio, _transform.position, false);
                    }
                }
            }

            _health = health;
        }

        void OnKillStreakChanged(int streak)
        {
            var gameMode = ArmajetClientService?.GameInstance?.GameMode;

            // Streak particles need the pawn visible, not ghosted, and a streak of at least
            // StreakMin.
            if (_visible && !_isGhosted && streak >= StreakMin)
            {
                _killStreakEffectGameObject.SetActive(true);
                var emissionModule = _killStreakEffect.emission;
                emissionModule.enabled = true;

                if (_killStreakEffect != null && GameSettings != null)
                {
                    var main = _killStreakEffect.main;
                    float extendRatio = GameSettings.PlayerSettings.KillStreakParticleExtendRatio;
                    // Lifetime grows linearly above StreakMin: with base 2 and an extend ratio of
                    // 0.5, a streak of 5 gives 2 + 2 × 2 × 0.5 = 4.
                    main.startLifetimeMultiplier = _killStreakBaseLifetime + (streak - StreakMin) * _killStreakBaseLifetime * extendRatio;
                }

                if (_aliasTextInstance != null && gameMode is GameModeSK)
                {
                    // In that game mode the name shows the streak minus one, and the value is
                    // cleared when the streak effect stops.
                    _aliasTextInstance.SetStreak(streak - 1);
                }
            }
            else
            {
                _killStreakEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var emissionModule = _killStreakEffect.emission;
                emissionModule.enabled = false;
                _killStreakEffectGameObject.SetActive(false);

                if (_aliasTextInstance != null && gameMode is GameModeSK)
                {
                    _aliasTextInstance.ClearStreak();
                }
            }
        }

        void OnFuelCellsChanged(int cells)
        {
            if (_cellCounter != null)
            {
                _cellCounter.SetNumCells(cells);
            }
        }

        void OnServerPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, DamageInfo damageInfo)
        {
            // Reacts only to positive damage that hit this pawn directly (no hit entity) and came
            // from a different player.
            if (victim != null && instigator != null && victim != instigator && victim.PlayerID == _ownerID && damageInfo.HitEntity == null && damageInfo.Damage > 0)
            {
                // When a locally owned player hits this remote pawn, the hit direction is
                // computed: an offset of (0, 1) gives atan2 = 90°, and -90 + 90 = 0 before
                // wrapping. Hit audio plays from the last known position.
                if (!victim.IsOwner && instigator.IsOwner)
                {
                    Vector2D normalizedOffset = damageInfo.HitOffset.Normalized;
                    float hitAngle = MathUtils.WrapAngle(Mathf.Atan2(normalizedOffset.Y, normalizedOffset.X) * -Mathf.Rad2Deg + 90f);

                    _effectAnimator.SetFloat(HitAngleParam, hitAngle);
                    _effectAnimator.SetTrigger(HitParam);

                    if (_isShielded || _isSuperShielded)
                    {
                        _effectAnimator.SetTrigger(HitShieldParam);
                        AudioService.Play(_shieldHitAudio, Transform, false);
                    }

                    if (AudioService != null && _hitConfirmAudio != null)
                    {
                        AudioService.Play(_hitConfirmAudio, _lastKnownPosition, false);
                    }
                }
                else
                {
                    // Any other damage plays the generic hit trigger, with the directional shield
                    // hit only while shielded.
                    _effectAnimator.SetTrigger(HitOtherParam);

                    if (_isShielded || _isSuperShielded)
                    {
                        Vector2D normalizedOffset = damageInfo.HitOffset.Normalized;
                        float hitAngle = MathUtils.WrapAngle(Mathf.Atan2(normalizedOffset.Y, normalizedOffset.X) * -Mathf.Rad2Deg + 90f);

                        _effectAnimator.SetFloat(HitAngleParam, hitAngle);
                        _effectAnimator.SetTrigger(HitShieldParam);
                        AudioService.Play(_shieldHitAudio, Transform, false);
                    }
                }

                // Hits are registered on the health bar only when the victim is not on the local
                // player's team.
                if (_healthBarMeter != null && !victim.CompareTeam(_localPlayerTeam))
                {
                    _healthBarMeter.RegisterHit(_isInvisible);
                }
            }
        }

        void OnRagdollDespawnBegin(Ragdoll doll)
        {
            // The ragdoll despawn is staged: the animator stops first, then the body renderer is
            // hidden on completion.
            _effectAnimator.enabled = false;
        }

        void OnRagdollDespawnComplete(Ragdoll doll)
        {
            _renderer.enabled = false;
        }

        void OnBountyAvailable(PawnFacade targetPlayer, int rarity, double expirationTime, int totalDuration)
        {
            // Every pawn view records the target ID, so a later Spawn or bounty event can tell
            // whether this pawn is the target.
            _bountyTargetID = targetPlayer.PlayerID;

            if (targetPlayer.PlayerID == _ownerID && targetPlayer.IsAlive)
            {
                // Re-asserts the Invisible animator flag alongside the bounty marker when the
                // target is invisible.
                if (_isInvisible)
                {
                    _effectAnimator.SetBool(InvisibleParam, true);
                }

                SetOverheadBountyEffect(true);

                // The bounty audio pair plays only when both clips are assigned; they are played
                // with a null position argument.
                if (AudioService != null && _bountyActiveAudio != null && _bountyActiveVOAudio != null)
                {
                    AudioService.Play(_bountyActiveAudio, null);
                    AudioService.Play(_bountyActiveVOAudio, null);
                }
            }
        }

        void OnBountyCompleted(PawnFacade bountyTarget)
        {
            // On the local player's view, a completed bounty flies an indicator from the target's
            // position; on the target's own remote view, the marker is cleared and the acquired
            // sounds play.
            if (_isLocalPlayer)
            {
                if (bountyTarget != null)
                {
                    PlayBountyKillEffect(bountyTarget.Position);
                }
            }
            else if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(false);

                if (AudioService != null && _bountyAcquiredAudio != null && _bountyAcquiredVOAudio != null)
                {
                    AudioService.Play(_bountyAcquiredAudio, null);
                    AudioService.Play(_bountyAcquiredVOAudio, null);
                }
            }

            _bountyTargetID = -1;
        }

        void OnBountyLost(BountyLostStatus bountyLostStatus)
        {
            if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(false);
                AudioEvent audioEvent = null;
                AudioEvent voAudioEvent = null;

                // Each lost status maps to an audio pair; an unsupported status is logged and
                // plays nothing, though the marker is still cleared.
                switch (bountyLostStatus)
                {
                    case BountyLostStatus.BountyExpired:
                        audioEvent = _bountyExpiredAudio;
                        voAudioEvent = _bountyExpiredVOAudio;
                        break;
                    case BountyLostStatus.BountyLeft:
                        audioEvent = _bountyLostAudio;
                        voAudioEvent = _bountyLostVOAudio;
                        break;
                    default:
                        LogError($"Unsupported {nameof(BountyLostStatus)}: {bountyLostStatus}");
                        break;
                }

                if (AudioService != null && audioEvent != null && voAudioEvent != null)
                {
                    AudioService.Play(audioEvent, null);
                    AudioService.Play(voAudioEvent, null);
                }
            }

            _bountyTargetID = -1;
        }

        void OnSpectateRequestGranted()
        {
            // Granting a spectate request clears any bounty marker this pawn shows and forgets the
            // target.
            if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(false);
            }

            _bountyTargetID = -1;
        }

        void OnShowAliasNames(bool showAliasName)
        {
            RefreshAliasVisibility();
        }

        void OnShowHealthBars(bool value)
        {
            RefreshHealthBarVisibility();
        }

        void OnJetTrailLoaded(GameObject asset, bool fullyLoaded)
        {
            if (asset != null)
            {
                // The loaded trail is attached under the backpack bone, and its JetpackEffect
                // becomes the one used by every jetpack call.
                asset.transform.Parent(PlayerBones.Backpack);
                _jetpackEffect = asset.GetComponent<JetpackEffect>();
            }
        }

        void OnAutoAimTargetUpdated(PawnFacade target)
        {
            if (_effectAnimator == null)
            {
                return;
            }

            // The Targeted state changes only on transitions: it is cleared when the target
            // becomes null or another player, and set when this pawn becomes the target.
            if (_isTargeted)
            {
                if (target == null || target.PlayerID != _ownerID)
                {
                    SetTargeted(false);
                }
            }
            else if (!_isTargeted && target != null && target.PlayerID == _ownerID)
            {
                SetTargeted(true);
            }
        }
    }
}
