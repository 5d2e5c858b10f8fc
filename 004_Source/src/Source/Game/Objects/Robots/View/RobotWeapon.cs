/*
 * Drives the sound and effect side of a pawn's weapon. ConfigureWeapon stores the weapon data,
 * visual data and team. LoadWeapon requests the muzzle flash and lightning assets and raises
 * WeaponLoaded. The Display and Play methods then spawn effects and sounds at the Prop1 bone. The
 * looping fire sound and the charge sound are tracked by the ids the audio service returns, with
 * -1 meaning nothing is playing. Tick stops the looping fire sound once no fire call has come for
 * two shoot intervals, and Dispose stops both tracked sounds and drops the weapon and service
 * references.
 */
using NorviRio.Core;
using Source.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Pawns.View;
using Source.Game.VisualEffects;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Game.Settings;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    public sealed class RobotWeapon : IPawnWeapon, ITickable
    {
        private Weapon                      _weapon;

        /// <summary>
        /// Set to OneShot by ConfigureWeapon for slow-firing weapons; PlayFireSoundEffect reads it
        /// to decide whether the cooldown sound plays on firing.
        /// </summary>
        private WeaponAttribute             _weaponAttributes; // denotes if this weapon has any special attributes that may get overwritten
        
        private int                         _id;

        private GameTeam                    _team;

        private readonly IPawnBones     _playerBones;

        private readonly ISBMLog        _logger;

        private IAudioService  _audioService;

        /// <summary>
        /// Seconds since the last PlayFireSoundEffect call; Tick adds frame time to it and compares
        /// it with twice the shoot interval.
        /// </summary>
        private float                       _audioTime;

        // which object to spawn for the muzzle flash
        private WeaponVisualData            _visualData;
        private IVisualEffectService _visualEffectService;
        private IDataService         _dataService;
        private readonly IArmajetClientService _armajetClientService;
        /// <summary>
        /// Stays null until OnLightningEffectLoaded receives an instance, and
        /// DisplayLightningEffect does nothing before then.
        /// </summary>
        private LightningBolt               _lightningBoltEffect;
        private readonly IVisualDataService _visualDataService;
        private readonly CustomColors _customColors;
        
        public event ActorWeaponLoadedHandler WeaponLoaded;

        public bool IsInvisible { get; set; }

        public bool IsDoubleDamage { get; set; }

        public RobotWeapon(ISBMLog logger, IPawnBones actorBones, IAudioService audioService, IVisualEffectService visualEffectService,
                            IDataService dataService, IArmajetClientService armajetClientService, IVisualDataService visualDataService, CustomColors customColors)
        {
            _logger = logger;
            _playerBones = actorBones;
            _id = int.MinValue;
            _audioService = audioService;
            _visualEffectService = visualEffectService;
            _dataService = dataService;
            _armajetClientService = armajetClientService;
            _visualDataService = visualDataService;
            _customColors = customColors;

            // Each missing dependency is only logged; construction goes on and the null reference
            // stays in place.
            if(_audioService == null)
            {
                _logger.LogError("Audio service is not valid!");
            }

            if(_playerBones == null)
            {
                _logger.LogError("Actor bones is not valid!");
            }            

            if(_visualEffectService == null)
            {
                _logger.LogError("Visual effect service is not valid!");
            }

            if(_dataService == null)
            {
                _logger.LogError("Data service is not valid!");
            }

            if(_visualDataService == null)
            {
                _logger.LogError("Visual data service isn't valid!");
            }
        }

        public void Tick()
        {
            // Works only while a looping fire sound is tracked. Example: with ShootInterval 0.1
            // the loop stops after 0.2 s unless another PlayFireSoundEffect call resets _audioTime
            // to zero first.
            if(_loopingEffectId != -1 && _weapon != null)
            {
                _audioTime += Time.deltaTime;
                float timeToTurnOffLoopingSound = _weapon.ShootInterval * 2;
                if (_audioTime >= timeToTurnOffLoopingSound && _audioService != null && _loopingEffectId != -1)
                {
                    _audioService.Stop(_loopingEffectId);
                    // Clearing the id lets the next PlayFireSoundEffect start the start and loop
                    // sounds again.
                    _loopingEffectId = -1;
                }
            }
        }


        public void Dispose()
        {
            // Both tracked sounds are stopped before their ids are reset, so nothing keeps playing
            // after disposal.
            if(_loopingEffectId != -1)
            {
                _audioService.Stop(_loopingEffectId);
            }

            if(_chargeId != -1)
            {
                _audioService.Stop(_chargeId);
            }
                
            _loopingEffectId = -1;
            _chargeId = -1;

            // With no weapon, Tick no longer counts down the looping sound.
            _weapon = null;
            _visualEffectService = null;
            _audioService   = null;
            _dataService    = null;
        }

        public bool ConfigureWeapon(Weapon weapon, WeaponVisualData visualData, GameTeam team)
        {
            bool configured = false;

            // Only a change of weapon or visual data counts. Calling again with the same pair
            // returns false and keeps the old team, even if a different team is passed.
            if(_weapon != weapon || _visualData != visualData)
            {
                _team = team;

                _visualData = visualData;

                _weapon = weapon;

                configured = true;

                if(_weapon != null)
                {
                    // Example: ShootInterval 1.5 adds OneShot, so firing also plays the cooldown
                    // sound; 0.2 resets the attributes to None. The |= keeps any other bits
                    // already set, while the else branch clears them all, and a null weapon leaves
                    // them unchanged.
                    if(_weapon.ShootInterval > 1.0f)
                    {
                        _weaponAttributes |= WeaponAttribute.OneShot;
                    }
                    else
                    {
                        _weaponAttributes = WeaponAttribute.None;
                    }
                }
            }

            return configured;
        }

        public void LoadWeapon()
        {
            // Needs configured weapon and visual data plus bones; otherwise only an error is
            // logged and WeaponLoaded is not raised.
            if(_weapon != null && _playerBones != null && _visualData != null)
            {
                if(_visualData.MuzzleFlash != null)
                {
                    _visualEffectService.Load(_visualData.MuzzleFlash);
                }

                if (_visualData.MuzzleLightning.IsValid())
                {
                    // The lightning instance arrives through OnLightningEffectLoaded, and
                    // WeaponLoaded below is raised without waiting for it.
                    _visualDataService.LoadWeaponInGameEffect(_visualData.MuzzleLightning, OnLightningEffectLoaded);
                }

                WeaponLoaded?.Invoke(this);
            }
            else
            {
                _logger.LogError("Unable to find in game asset! ID: {0}", _id);
            }
        }

        public void ShowWeapon(bool show = true)
        { }
        
        public void DisplayMuzzleEffect(float angle, bool localPlayer)
        {
            if(_visualData != null && _visualData.MuzzleFlash != null && _playerBones.Prop1 != null)
            {
                // The flash is rotated about Z by the negated firing angle.
                _visualEffectService.Play(_visualData.MuzzleFlash, _playerBones.Prop1.position, Quaternion.Euler(0.0f, 0.0f, -angle), localPlayer);
            }
        }
        
        public void DisplayLightningEffect(float angle, bool isFriendly)
        {
            if (_visualData != null && _lightningBoltEffect != null && _playerBones.Prop1 != null && _weapon != null)
            {
                if (_armajetClientService?.GameInstance != null)
                {
                    Vector2 muzzlePosition = _playerBones.Prop1.position;
                    // Bolt length is flight time times force. For example, ExplodeTime 0.5 and
                    // Force 20 give 10, and the scan reaches 10 plus the bolt's rangeFade.
                    float distance = _weapon.ExplodeTime * _weapon.Force;

                    var originPoint = new Vector2D(muzzlePosition.x, muzzlePosition.y);
                    // The angle is converted by MathUtility before the scan, which also takes the
                    // weapon's projectile size and the shooter's team.
                    bool hit = _armajetClientService.GameInstance.ProjectileScan(originPoint, MathUtility.ConvertNeonToYUpAngle(angle), distance + _lightningBoltEffect.rangeFade, _weapon.ProjectileSize, out Vector2D projectileHitLocation, out RayHit2D rayHit, _team);
                    
                    // On a hit the bolt ends at the ray's hit point; otherwise it ends at the
                    // location the scan returns in projectileHitLocation.
                    Vector2 lightningHitLocation = hit ? new Vector2(rayHit.Point.X, rayHit.Point.Y) : new Vector2(projectileHitLocation.X, projectileHitLocation.Y);
                    // Friendly bolts use the friendly alias text colour, and all others use the
                    // enemy one.
                    Color lightningColor = isFriendly ? _customColors.FriendlyAlias.Text: _customColors.EnemyAlias.Text;
                    _lightningBoltEffect.Display(muzzlePosition, lightningHitLocation, lightningColor, distance);
                }
            }
        }

        public void UpdateFiringTrailEffect(bool isFiring)
        { }

        public void UpdateTrailFriendly(bool isFriendly)
        { }

        public void PlayDecaySoundEffect(bool isLocalPlayer)
        {
            if (_playerBones.Prop1 != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioEnd, _playerBones.Prop1, isLocalPlayer);
            }
        }

        public void PlayCooldownEffect(bool isLocalPlayer)
        {
            if (_playerBones.Prop1 != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioCooldown, _playerBones.Prop1, isLocalPlayer);
            }
        }

        public void PlayCooldownCompleteEffect(bool isLocalPlayer)
        {
            if (_playerBones.Prop1 != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioCooldownComplete, _playerBones.Prop1, isLocalPlayer);
            }
        }
      
        // Plays the sound effect when the weapon is first "fired"
        public void PlayFireSoundEffect(bool isLocalPlayer)
        {
            // The start and loop sounds are skipped while a loop is already tracked, so sustained
            // fire does not stack them. _audioTime is still reset below, which keeps Tick from
            // ending the loop.
            bool isAlreadyInLoopingEffect = _loopingEffectId != -1;
            if (_audioService != null && _playerBones.Prop1 != null && !isAlreadyInLoopingEffect)
            {
                bool isSingleShotWeapon = (_weaponAttributes & WeaponAttribute.OneShot) != 0;
                if(isSingleShotWeapon)
                {
                    // OneShot weapons, whose shoot interval is above one second, also play the
                    // cooldown sound at the moment of firing.
                    _audioService.Play(_visualData.AudioCooldown, _playerBones.Prop1, isLocalPlayer);
                }

                _audioService.Play(_visualData.AudioStart, _playerBones.Prop1, isLocalPlayer);

                if (_visualData.AudioLoop != null)
                {
                    // Only the loop's id is kept; the ids of the start and cooldown sounds are not
                    // stored, so nothing here stops them.
                    _loopingEffectId = _audioService.Play(_visualData.AudioLoop, _playerBones.Prop1, isLocalPlayer);
                }
            }
            _audioTime = 0f;
        }

        public void PlayChargeSoundEffect(bool isLocalPlayer)
        {
            // The -1 check stops a second charge sound from starting while one is tracked.
            if (_playerBones.Prop1 != null && _audioService != null && _chargeId == -1)
            {
                _chargeId = _audioService.Play(_visualData.AudioCharge, _playerBones.Prop1, isLocalPlayer);
            }
        }

        public void CancelChargeSoundEffect()
        {
            if (_playerBones.Prop1 != null && _audioService != null)
            {
                if (_chargeId != -1)
                {
                    _audioService.Stop(_chargeId);
                }
            }

            // The id is cleared even when the guard above fails, so the next PlayChargeSoundEffect
            // can start a sound again.
            _chargeId = -1;
        }

        public void PlayChargeCancelSoundEffect(bool isLocalPlayer)
        {
            if(_playerBones.Prop1 != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioChargeCancel, _playerBones.Prop1, isLocalPlayer);
            }
        }

        public void SetTint(Color color)
        { }

        public void SetDoubleDamageEffect(bool enabled, bool isInvisible)
        { }

        public void SetTriggerHappyEffect(bool enabled)
        { }

        public void PlayXPEffect()
        { }

        public void ResetColor()
        { }

        /// <summary>
        /// A weapon with a positive ShootCharge counts as a charging weapon.
        /// </summary>
        public bool IsChargingWeapon()
        {
            return _weapon != null && _weapon.ShootCharge > 0;
        }

        /// <summary>
        /// Callback for LoadWeaponInGameEffect. A null instance leaves _lightningBoltEffect as it
        /// was and logs the visual data ID.
        /// </summary>
        private void OnLightningEffectLoaded(GameObject instance, bool loaded)
        {
            if (instance != null)
            {
                _lightningBoltEffect = instance.GetComponent<LightningBolt>();
            }
            else
            {
                _logger.LogError("Unable to load Lightning effect for weapon: {0}", _visualData.ID);
            }
        }

        /// <summary>
        /// -1 means no sound is tracked; other values are ids returned by _audioService.Play and
        /// passed back to Stop.
        /// </summary>
        private int _loopingEffectId = -1;
        private int _chargeId = -1;
    }
}
