/*
 * Visual half of a sentry robot: plays spawn, fire, hit and explosion effects, owns an alias label
 * and a health bar created in Initialize, and works out team coloring. After loading,
 * NeonRobotFacade calls Configure, SetTeamColor, CreateWeapon, PlaySpawnSound and SetInitialHealth
 * in turn. Snapshot changes then arrive as SetHealth, FireWeapon and Explode. The visibility of
 * the label and the health bar combines the _visible flag, which spawning sets and exploding
 * clears, with the user settings. Tick keeps the projectile trail on for a short burst after each
 * shot.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Gameplay.Player;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Overlay;
using Source.Game.VisualEffects;
using Source.Game.Weapons.Trails;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Robot visual representation.
    /// </summary>
    public class RobotView : VisualAsset, IInitialize, SYBEVAN.Tickers.ITickable
    {
        /// <summary>
        /// FireWeapon sets _trailBurstTimer to this value, and Tick counts it down.
        /// </summary>
        private const float MinimumTrailEffectDuration = 0.16f; // Allows modules to trail till successor modules spawn, at a safe 10tps framerate.

        /// <summary>
        /// Animator parameter hashes, computed once for the triggers and bools set below.
        /// </summary>
        private static readonly int ResetParam = Animator.StringToHash("reset");
        private static readonly int SpawnParam = Animator.StringToHash("Spawn");
        private static readonly int ExplodeParam = Animator.StringToHash("Explode");
        private static readonly int EnemyParam = Animator.StringToHash("Enemy");
        private static readonly int HitParam = Animator.StringToHash("Hit");
        private static readonly int HitOtherParam = Animator.StringToHash("HitOther");

        /// <summary>
        /// Resource path of the asset holding the alias label and health bar prefabs used in
        /// Initialize.
        /// </summary>
        private static readonly string PlayerAttachmentDataLocation = "Data/UI/PlayerAttachments";

        [Inject]
        public IPawnWeapon Weapon
        {
            get
            {
                return _weapon;
            }
            set
            {
                _weapon = value;
            }
        }
        [Inject]
        public IVisualEffectService VisualEffectService
        {
            get
            {
                return _visualEffectService;
            }
            set
            {
                _visualEffectService = value;
            }
        }
        [Inject]
        public IAudioService AudioService
        {
            get
            {
                return _audioService;
            }
            set
            {
                _audioService = value;
            }
        }
        [Inject]
        public Animator Animator
        {
            get
            {
                return _animator;
            }
            set
            {
                _animator = value;
            }
        }
        [Inject]
        public IVisualDataService VisualDataService
        {
            get
            {
                return _visualDataService;
            }
            set
            {
                _visualDataService = value;
            }
        }
        [Inject]
        private ShowAliasSignal ShowAliasSignal { get; set; }
        [Inject]
        private IResourceService ResourceService { get; set; }
        [Inject]
        public Source.Game.UI.Gameplay.HUD.ShowHealthBarsSignal ShowHealthBarsSignal { get; set; }
        [Inject]
        public Source.Core.Util.CustomColors CustomColors
        {
            get
            {
                return _customColours;
            }
            set
            {
                _customColours = value;
            }
        }
        [SerializeField]
        private BaseProjectileTrail _projectileTrail;
        /// <summary>
        /// Write-only: the visibility refresh methods read the backing field directly.
        /// </summary>
        [Inject]
        private UserSettingsData UserSettingsData
        {
            set
            {
                _userSettingsData = value;
            }
        }
        private IPawnWeapon _weapon;
        private RobotVisualData _visuals;
        private uint _spawnID;
        private IVisualEffectService _visualEffectService;
        private IAudioService _audioService;
        /// <summary>
        /// Handle of the playing spawn sound, or -1 when none has been started.
        /// </summary>
        private int _createSoundID;
        private Animator _animator;
        /// <summary>
        /// Seconds left in the current trail burst; while this is positive the trail is on.
        /// </summary>
        private float _trailBurstTimer;
        private IVisualDataService _visualDataService;
        private AliasName _aliasTextInstance;
        /// <summary>
        /// True when the robot's team shares a flag with the local player's team; passed to the
        /// lightning effect.
        /// </summary>
        private bool _isFriendlyToLocalPlayer;
        private Source.Core.Util.CustomColors _customColours;
        /// <summary>
        /// Set by PlaySpawnSound and cleared by Explode; it gates the trail, the alias label and
        /// the health bar.
        /// </summary>
        private bool _visible;
        private Source.Core.ArmajetClientService.PawnDamagedSignal _pawnDamagedSignal;
        private UserSettingsData _userSettingsData;
        private bool _ownedByLocalPlayer = false;
        private NorviRio.Core.GameTeam _team;
        private HealthBarMeter _healthBarMeter;
        [Inject]
        public Source.Core.ArmajetClientService.PawnDamagedSignal PawnDamagedSignal
        {
            private get
            {
                return _pawnDamagedSignal;
            }
            set
            {
                _pawnDamagedSignal = value;
            }
        }

        /// <summary>
        /// Starting _createSoundID at -1 makes StopSpawnSound do nothing before a spawn sound
        /// plays. The label and bar are created here, so Configure and SetInitialHealth must run
        /// after this.
        /// </summary>
        public void Initialize()
        {
            _createSoundID = -1;
            if (_animator == null)
            {
                _logger.LogError("_animator not injected!");
            }
            if (_pawnDamagedSignal != null)
            {
                _pawnDamagedSignal.Register(OnPlayerDamaged);
            }
            else
            {
                base.LogError("_playerDamagedSignal not injected!");
            }
            if (ShowAliasSignal != null)
            {
                ShowAliasSignal.Event += OnShowAliasNames;
            }
            if (ResourceService != null)
            {
                PlayerAttachements attachments = ResourceService.GetAsset<PlayerAttachements>(PlayerAttachmentDataLocation);
                // The label is parented afterwards, while the health bar is parented to this
                // transform as it is instantiated.
                _aliasTextInstance = Instantiate<AliasName>(attachments.AliasNamePrefab);
                _aliasTextInstance.SetParent(_transform);

                _healthBarMeter = Instantiate<HealthBarMeter>(attachments.HealthBarMeterPrefab, _transform);

            }
            else
            {
                _logger.LogError("Resource service is not valid!");
            }
            if (ShowHealthBarsSignal != null)
            {
                ShowHealthBarsSignal.Register(OnShowHealthBars);
            }
            // Both refreshes hide the new attachments at first, because _visible is still false;
            // that also short-circuits before the settings data is read.
            RefreshHealthBarVisibility();
            RefreshAliasVisibility();
        }
        /// <summary>
        /// Destroys the label and health bar, which live on their own GameObjects, and drops
        /// injected references and signal handlers.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Weapon = null;
            VisualEffectService = null;
            AudioService = null;
            Animator = null;
            if (_aliasTextInstance != null)
            {
                Destroy(_aliasTextInstance.gameObject);
            }
            if (_pawnDamagedSignal != null)
            {
                _pawnDamagedSignal.Event -= OnPlayerDamaged;
            }
            if (ShowAliasSignal != null)
            {
                ShowAliasSignal.Event -= OnShowAliasNames;
            }
            if (_healthBarMeter != null)
            {
                Destroy(_healthBarMeter.gameObject);
            }
            if (ShowHealthBarsSignal != null)
            {
                ShowHealthBarsSignal.UnRegister(OnShowHealthBars);
            }
            _aliasTextInstance = null;
            _userSettingsData = null;
            ShowAliasSignal = null;
        }
        /// <summary>
        /// Requires the alias label from Initialize; re-parents it and sets the owner's name.
        /// </summary>
        public void Configure(RobotVisualData visualData, uint spawnID, string ownerName)
        {
            _visuals = visualData;
            _spawnID = spawnID;
            Transform aliasTransform = _aliasTextInstance.transform;
            aliasTransform.SetParent(_transform);
            _aliasTextInstance.SetName(ownerName);
            RefreshAliasVisibility();
        }
        /// <summary>
        /// Weapon visuals load only when ConfigureWeapon reports success. _team is passed in, so
        /// SetTeamColor must run first, as the facade does.
        /// </summary>
        public void CreateWeapon(Weapon weapon, WeaponVisualData visualData)
        {
            if (Weapon != null)
            {
                if (Weapon.ConfigureWeapon(weapon, visualData, _team))
                {
                    Weapon.LoadWeapon();
                }
            }
        }
        /// <summary>
        /// Restarting the burst on every shot keeps the trail on across close shots. Two shots 0.1
        /// s apart keep it on until 0.26 s.
        /// </summary>
        public void FireWeapon(float angle)
        {
            Weapon.PlayFireSoundEffect(false);
            Weapon.DisplayMuzzleEffect(angle, false);
            Weapon.DisplayLightningEffect(angle, _isFriendlyToLocalPlayer);
            _trailBurstTimer = MinimumTrailEffectDuration;
        }
        /// <summary>
        /// Marks the robot visible so the alias label can show. The health bar is refreshed by
        /// SetInitialHealth, which the facade calls right after this.
        /// </summary>
        public void PlaySpawnSound(bool isEnemy)
        {
            if (_visuals.CreateAudioEvent != null)
            {
                _createSoundID = _audioService.Play(_visuals.CreateAudioEvent, this._transform, false);
            }
            //Light, Sound and VFX
            if (_animator != null)
            {
                _animator.SetTrigger(ResetParam);
                _animator.SetBool(EnemyParam, isEnemy);
                _animator.SetTrigger(SpawnParam);
            }
            this._visible = true;
            RefreshAliasVisibility();
        }

        /// <summary>
        /// Requires the health bar created in Initialize.
        /// </summary>
        public void SetInitialHealth(int health)
        {
            _healthBarMeter.Init(health);
            RefreshHealthBarVisibility();
        }
        public void SetHealth(int health)
        {
            if(_healthBarMeter != null)
            {
                _healthBarMeter.SetHealth(health);
            }
        }

        /// <summary>
        /// Does nothing when no spawn sound has been started.
        /// </summary>
        public void StopSpawnSound()
        {
            if(_createSoundID != -1)
            {
                _audioService.Stop(_createSoundID);
            }
        }
        /// <summary>
        /// The despawn sound is given the current world position, whereas the spawn sound was given
        /// the transform.
        /// </summary>
        public void PlayDespawnSound()
        {
            StopSpawnSound();
            if (_visuals.DespawnAudioEvent != null)
            {
                _audioService.Play(_visuals.DespawnAudioEvent, _transform.position, false);
            }
        }

        /// <summary>
        /// The animator's object is detached so it outlives this view, which the facade destroys
        /// right after calling this, and it is removed 4 seconds later. The explosion effect and
        /// trail reset run only when an animator exists.
        /// </summary>
        public void Explode()
        {
            this._visible = false;
            if (_animator != null)
            {
                _animator.SetTrigger(ExplodeParam);
                _animator.transform.SetParent(null);
                Destroy(_animator.gameObject, 4f);
                this._visualEffectService.Play(this._visuals.ExplosionEffect, this._transform.position, this._ownedByLocalPlayer, false);
                this._trailBurstTimer = 0f;
            }

            if (_projectileTrail != null)
            {
                _projectileTrail.SetTrailState(false);
            }
        }

        /// <summary>
        /// Teams are combined as flags: the robot is friendly when its team shares a flag with the
        /// local team. With no local team, only Team1 robots count as friendly. A Team1 robot seen
        /// by a Team2 player gives no overlap, so it is hostile.
        /// </summary>
        public void SetTeamColor(NorviRio.Core.GameTeam team, NorviRio.Core.GameTeam localPlayerTeam, bool ownedByLocalPlayer)
        {
            this._team = team;
            this._ownedByLocalPlayer = ownedByLocalPlayer;
            bool accessAllTeams = localPlayerTeam == NorviRio.Core.GameTeam.None;
            this._isFriendlyToLocalPlayer = ((team & localPlayerTeam) != (byte)0) || (accessAllTeams && ((team & NorviRio.Core.GameTeam.Team1) != (byte)0));
            if (_aliasTextInstance != null)
            {
                this._aliasTextInstance.SetTeamColor(this._isFriendlyToLocalPlayer, ownedByLocalPlayer);
            }
            else
            {
                _logger.Log("Failed to set Robot View Alias Text Color because reference was null.");
            }
            if (_healthBarMeter != null)
            {
                _healthBarMeter.SetTeamColor(_isFriendlyToLocalPlayer, false, localPlayerTeam == NorviRio.Core.GameTeam.None);
            }
            RefreshAliasVisibility();
        }

        /// <summary>
        /// Does nothing until user settings have been injected.
        /// </summary>
        private void RefreshAliasVisibility()
        {
            if (_aliasTextInstance != null && _userSettingsData != null)
            {
                _aliasTextInstance.SetVisible(_visible && _userSettingsData.GameplaySettingsData.PlayerNames);
            }
        }

        /// <summary>
        /// The trail is switched only while visible; Explode turns it off, and it stays off
        /// afterwards. A burst of 0.16 s lasts about ten frames at 60 fps.
        /// </summary>
        public void Tick()
        {
            if (_projectileTrail != null && _visible)
            {
                bool enableTrail = _trailBurstTimer > 0f;
                _projectileTrail.SetTrailState(enableTrail);
            }

            if (_trailBurstTimer > 0f)
            {
                _trailBurstTimer -= Time.deltaTime;
            }
        }
        /// <summary>
        /// Shows the bar only when visible and the ShowHealthBars setting is on; while not visible
        /// the settings are not read.
        /// </summary>
        private void RefreshHealthBarVisibility()
        {
            if (_healthBarMeter != null)
            {
                _healthBarMeter.gameObject.SetActive(_visible && _userSettingsData.GameplaySettingsData.ShowHealthBars);
            }
        }
        /// <summary>
        /// Reacts only to positive damage on this robot, matched by spawn ID, that one player deals
        /// to a different player. Hit plays when the instigator IsOwner and the victim is not;
        /// every other case plays HitOther.
        /// </summary>
        private void OnPlayerDamaged(NorviRio.Core.BasePlayerController victim, NorviRio.Core.BasePlayerController instigator, Source.Core.ArmajetClientService.DamageInfo damageInfo)
        {
            if(victim != null && instigator != null && victim != instigator)
            {
                if(damageInfo.HitEntity != null && damageInfo.HitEntity.SpawnID == _spawnID && damageInfo.Damage > 0)
                {
                    if (!victim.IsOwner && instigator.IsOwner)
                    {
                        _animator.SetTrigger(HitParam);
                    }
                    else
                    {
                        _animator.SetTrigger(HitOtherParam);
                    }
                }
            }
        }
        /// <summary>
        /// The signal value is ignored; visibility is recomputed from the settings.
        /// </summary>
        private void OnShowAliasNames(bool showAliasName)
        {
            RefreshAliasVisibility();
        }
        private void OnShowHealthBars(bool value)
        {
            RefreshHealthBarVisibility();
        }

    }
}
