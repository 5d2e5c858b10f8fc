/*
 * Drives the in-hand weapon model, effects and sounds for one pawn. ConfigureWeapon records a new
 * weapon and its visual data. LoadWeapon asks the visual data service for the model, material and
 * optional lightning effect. The cached handlers finish setup as each asset arrives: they attach
 * the model to a hand bone, apply stored visibility and power-up state, and raise WeaponLoaded.
 * The effect and sound methods then work from the loaded model's barrel tip, breach and transform.
 * Looping fire and charge sounds are tracked by audio id, with -1 meaning none, and Dispose stops
 * both and releases the model.
 */
using NorviRio.Core;
using UnityEngine;
using Source.Game.Data;
using Source.Game.Objects.Weapons;
using System;
using Source.Game.VisualEffects;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.Util;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.ResourceServices;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnWeapon : IPawnWeapon, ITickable
    {
        /// <summary>
        /// Raised only from the weapon-load handler, after the model has been attached to a bone,
        /// so listeners can treat the weapon as ready.
        /// </summary>
        public event ActorWeaponLoadedHandler WeaponLoaded;
        
        private Weapon                                              _weapon;
        /// <summary>
        /// Flag set recomputed by ConfigureWeapon from the shoot interval; PlayFireSoundEffect
        /// tests it for OneShot.
        /// </summary>
        private WeaponAttribute                                     _weaponAttributes;

        /// <summary>
        /// Holds int.MinValue until a non-null weapon is configured; it is used only in log
        /// messages.
        /// </summary>
        private int                                                 _id;
        /// <summary>
        /// Audio id of the running fire loop, or -1 when none plays; Tick and Dispose stop the loop
        /// through this id.
        /// </summary>
        private int                                                 _loopingEffectId = -1;
        /// <summary>
        /// Audio id of the running charge sound, or -1; it keeps PlayChargeSoundEffect from
        /// starting a second copy.
        /// </summary>
        private int                                                 _chargeId = -1;

        /// <summary>
        /// Team from the last ConfigureWeapon call that saw a change, passed to the projectile scan
        /// for the lightning effect.
        /// </summary>
        private GameTeam                                            _team;
        private IPawnBones                                           _playerBones;

        private ISBMLog                                            _logger;
        private bool                                                _isInvisible;
        private bool                                                _isDoubleDamage;

        private VisualWeapon                                        _visualWeapon;

        //services
        private IAudioService                                       _audioService;
        /// <summary>
        /// Seconds since the last PlayFireSoundEffect call, advanced by Tick only while a loop
        /// sound is playing.
        /// </summary>
        private float                                               _audioTime;
        private WeaponVisualData                                    _visualData;
        private IVisualEffectService                                _visualEffectService;
        private IDataService                                        _dataService;
        private IVisualDataService                                  _visualDataService;
        private IArmajetClientService                               _armajetClientService;
        
        /// <summary>
        /// Last requested visibility, kept so that a model which finishes loading later is shown or
        /// hidden to match.
        /// </summary>
        private bool                                                _show;
        private CustomColors                                        _customColors;
        /// <summary>
        /// Colour of the loaded weapon material; tints keep its RGB and change only its alpha.
        /// </summary>
        private Color                                               _originalColor;
        
        private LightningBolt                                       _lightningBoltEffect;
        
        //asset loaded handlers
        private AssetLoadedHandler<GameObject>                      _lightningEffectLoaded;
        private AssetLoadedHandler<VisualWeapon>                    _weaponLoaded;
        private AssetLoadedHandler<Material>                        _materialLoaded;

        public PawnWeapon(ISBMLog logger,
            IPawnBones  actorBones,
            IAudioService audioService,
            IVisualEffectService visualEffectService,
            IDataService dataService,
            IVisualDataService visualDataService,
            IArmajetClientService armajetClientService,
            CustomColors customColors)
        {
            // Null dependencies are only logged. Construction goes on, and many later methods
            // check the audio service or the model for null before using them.
            _logger = logger;
            _playerBones = actorBones;
            _id = int.MinValue;
            _audioService = audioService;
            _visualEffectService = visualEffectService;
            _dataService = dataService;
            _visualDataService = visualDataService;
            _armajetClientService = armajetClientService;
            _customColors = customColors;
            
            // The handlers are stored once, so each load request passes the same delegate instead
            // of creating a new one.
            _lightningEffectLoaded  = OnLightningEffectLoaded;
            _weaponLoaded   = OnWeaponLoaded;
            _materialLoaded = OnMaterialLoad;

            if (_audioService == null)
            {
                _logger.LogError("Audio service is not valid!");
            }

            if (_playerBones == null)
            {
                _logger.LogError("Actor bones is not valid!");
            }

            if (_visualEffectService == null)
            {
                _logger.LogError("Visual effect service is not valid!");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service is not valid!");
            }

            if (_visualDataService == null)
            {
                _logger.LogError("Visual Data service is not valid!");
            }
        }

        /// <summary>
        /// Setting this only stores the flag. It takes effect when the model or material next
        /// finishes loading, where it drives the power-up effect and the invisibility tint.
        /// </summary>
        public bool IsInvisible
        {
            get { return _isInvisible;  }
            set
            {
                _isInvisible = value;
            }
        }

        /// <summary>
        /// Stored only; it is applied to the model's power-up effect when the model finishes
        /// loading.
        /// </summary>
        public bool IsDoubleDamage
        {
            get { return _isDoubleDamage; }
            set
            {
                _isDoubleDamage = value;
            }
        }

        /// <summary>
        /// Stops the fire loop once no shot has reset the timer for two shoot intervals. For
        /// example, with ShootInterval 0.1 the loop ends about 0.2 seconds after the last
        /// PlayFireSoundEffect call.
        /// </summary>
        public void Tick()
        {
            // if there's a non-one-shot weapon playing it's loop sound...
            if (_loopingEffectId != -1 && _weapon != null)
            {
                _audioTime += Time.deltaTime;

                // turn off audio if not firing
                float limit = _weapon.ShootInterval * 2.0f;
                if (_audioTime >= limit && _audioService != null && _loopingEffectId != -1)
                {
                    _audioService.Stop(_loopingEffectId);
                    _loopingEffectId = -1;
                }
            }
        }

        /// <summary>
        /// Stops any loop and charge sounds and hands the model back to the visual data service. It
        /// then drops references, so the methods that check for null skip their work afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_loopingEffectId != -1)
            {
                _audioService.Stop(_loopingEffectId);
            }
            
            if (_chargeId != -1)
            {
                _audioService.Stop(_chargeId);
            }
            
            if (_visualData != null)
            {
                _visualDataService.ReleaseWeaponInGame(_visualData, _visualWeapon);
            }

            _loopingEffectId = -1;
            _chargeId = -1;
            _weapon = null;
            _visualEffectService = null;
            _audioService       = null;
            _dataService        = null;
            _visualData         = null;
            _lightningBoltEffect = null;
            _weaponLoaded = null;
            _materialLoaded = null;
            _visualWeapon = null;
        }
        
        /// <summary>
        /// Acts only when the weapon or the visual data reference differs from the current one, and
        /// returns whether it did; loading the new model is left to LoadWeapon.
        /// </summary>
        public bool ConfigureWeapon(Weapon weapon, WeaponVisualData visualData, GameTeam team)
        {
            bool hasChanged = false;

            if (_weapon != weapon || _visualData != visualData)
            {
                _team = team;

                if (_visualWeapon != null)
                {
                    // The old model is destroyed here, but the field is replaced only when
                    // OnWeaponLoaded receives the new one.
                    UnityEngine.Object.Destroy(_visualWeapon.gameObject);
                }

                _visualData = visualData;

                _weapon = weapon;
                hasChanged = true;

                // A null weapon leaves _id and the attribute flags at their previous values.
                if (_weapon != null)
                {
                    _id = _weapon.ID;

                    // Slow weapons count as one-shot: a ShootInterval of 1.5 sets OneShot, while
                    // 0.2 resets the flags to None.
                    if (_weapon.ShootInterval > 1.0f)
                    {
                        _weaponAttributes |= WeaponAttribute.OneShot;
                    }
                    else
                    {
                        _weaponAttributes = WeaponAttribute.None;
                    }
                }
            }

            return hasChanged;
        }

        /// <summary>
        /// Requests the assets for the configured visual data; the results arrive through the
        /// cached handlers, which attach and tint the model.
        /// </summary>
        public void LoadWeapon()
        {
            if (_visualData != null)
            {
                if (_visualData.MuzzleLightning.IsValid())
                {
                    _visualDataService.LoadWeaponInGameEffect(_visualData.MuzzleLightning, _lightningEffectLoaded);
                }
                else if (_lightningBoltEffect != null)
                {
                    // Without a valid muzzle lightning entry, any bolt left from the previous
                    // weapon is destroyed so DisplayLightningEffect stops drawing it.
                    UnityEngine.Object.Destroy(_lightningBoltEffect.gameObject);
                    _lightningBoltEffect = null;
                }
                
                _visualDataService.LoadWeaponInGame(_visualData, _weaponLoaded, _materialLoaded);
            }
            else
            {
                _logger.LogError("Unable to find in game asset! ID: {0}", _id);
            }
        }

        /// <summary>
        /// The choice is stored even when no model exists yet, and OnWeaponLoaded applies it.
        /// </summary>
        public void ShowWeapon(bool show = true)
        {
            _show = show;
            
            if (_visualWeapon != null)
            {
                _visualWeapon.Show(show);
            }
        }
        
        /// <summary>
        /// Needs a loaded model. The flash is rotated by -angle about Z at the barrel tip, while
        /// the casings use a fixed rotation at the breach.
        /// </summary>
        public void DisplayMuzzleEffect(float angle, bool localPlayer)
        {
            if (_visualData != null && _visualWeapon != null)
            {
                
                if (_visualData.MuzzleFlash != null && _visualWeapon.BarrelTip != null)
                {
                    _visualWeapon.DisplayMuzzleFlash();
                    _visualEffectService.Play(_visualData.MuzzleFlash, _visualWeapon.BarrelTip.position, Quaternion.Euler(0f, 0f, -angle), localPlayer);
                }

                if (_visualData.ShellCasings != null && _visualWeapon.Breach != null)
                {
                    _visualEffectService.Play(_visualData.ShellCasings, _visualWeapon.Breach.position, Quaternion.Euler(-90f, 180f, 0f), localPlayer);
                }
            }
        }
        
        /// <summary>
        /// Draws a bolt from the barrel tip to the first hit, or to the scan's end point. The scan
        /// covers the weapon's reach plus the bolt's rangeFade: with ExplodeTime 0.5, Force 20 and
        /// rangeFade 2, the reach is 10 and the scan covers 12, while Display still receives 10.
        /// </summary>
        public void DisplayLightningEffect(float angle, bool isFriendly)
        {
            if (_visualData == null || _lightningBoltEffect == null || _visualWeapon == null )
            {
                return;
            }

            if (_weapon == null || _armajetClientService?.GameInstance == null)
            {
                return;
            }
            
            // Start position of the lightning stroke
            Vector2 start = _visualWeapon.BarrelTip.position;
            
            // Max range of the lightning stroke
            float travelDistance = _weapon.ExplodeTime * _weapon.Force;
            // Check If the lightning stroke hits anything
            Vector2D startPosition = new Vector2D(start.x, start.y);
            // The angle is converted before scanning; the scan also fills endPosition, which is
            // used when nothing is hit.
            bool hit = _armajetClientService.GameInstance.ProjectileScan(startPosition, MathUtility.ConvertNeonToYUpAngle(angle), travelDistance + _lightningBoltEffect.rangeFade, _weapon.ProjectileSize, out Vector2D endPosition, out RayHit2D hitInfo, _team);

            // End position of the lightning stroke
            Vector2 end = hit ? new Vector2(hitInfo.Point.X, hitInfo.Point.Y) : new Vector2(endPosition.X, endPosition.Y);

            // Set the color of the lightning stroke depending on the team
            Color strokeColor = isFriendly ? _customColors.FriendlyAlias.Text : _customColors.EnemyAlias.Text;

            // The colour comes from the caller's isFriendly flag, not from _team.
            _lightningBoltEffect.Display(start, end, strokeColor, travelDistance);
        }

        public void UpdateFiringTrailEffect(bool isFiring)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.UpdateFiringTrailEffect(isFiring);
            }
        }

        public void UpdateTrailFriendly(bool isFriendly)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetTrailFriendly(isFriendly);
            }
        }

        /// <summary>
        /// Like the other clip methods, this needs both a loaded model and the audio service, and
        /// it plays the clip at the model's transform.
        /// </summary>
        public void PlayDecaySoundEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioEnd, _visualWeapon.Transform, isLocalPlayer);
            }
        }

        public void PlayCooldownEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioCooldown, _visualWeapon.Transform, isLocalPlayer);
            }
        }

        public void PlayCooldownCompleteEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioCooldownComplete, _visualWeapon.Transform, isLocalPlayer);
            }
        }

        /// <summary>
        /// While a loop is running, no new start sound plays. The timer is reset on every call, so
        /// Tick keeps the loop alive during sustained fire. One-shot weapons also play the cooldown
        /// clip with each shot.
        /// </summary>
        public void PlayFireSoundEffect(bool isLocalPlayer)
        {
            bool isLooping = (_loopingEffectId != -1);

            if (_audioService != null && _visualWeapon != null && !isLooping)
            {
                bool isOneShot = (_weaponAttributes & WeaponAttribute.OneShot) != 0;

                if (isOneShot)
                {
                    _audioService.Play(_visualData.AudioCooldown, _visualWeapon.Transform, isLocalPlayer);
                }

                _audioService.Play(_visualData.AudioStart, _visualWeapon.Transform, isLocalPlayer);

                // Not all weapons have a loop sound!
                if (_visualData.AudioLoop != null)
                {
                    // Without a loop clip the id stays -1, so every call plays the start sound
                    // again.
                    _loopingEffectId = _audioService.Play(_visualData.AudioLoop, _visualWeapon.Transform, isLocalPlayer);
                }
            }

            _audioTime = 0;
        }

        /// <summary>
        /// Only one charge sound is kept at a time through _chargeId, but the model's charge effect
        /// is replayed on every call.
        /// </summary>
        public void PlayChargeSoundEffect(bool isLocalPlayer)
        {
            if (_visualWeapon == null || _visualData == null)
            {
                return;
            }

            if (_audioService != null && _chargeId == -1)
            {
                _chargeId = _audioService.Play(_visualData.AudioCharge, _visualWeapon.Transform, isLocalPlayer);
            }
            
            _visualWeapon.PlayChargeEffect();
        }

        /// <summary>
        /// Plays the cancel clip only; the running charge sound is stopped separately by
        /// CancelChargeSoundEffect.
        /// </summary>
        public void PlayChargeCancelSoundEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioChargeCancel, _visualWeapon.Transform, isLocalPlayer);
            }
        }

        public void CancelChargeSoundEffect()
        {
            if (_visualWeapon != null && _audioService != null && _chargeId != -1)
            {
                _audioService.Stop(_chargeId);
            }

            // Reset even when nothing was stopped, so the next charge can start a fresh sound.
            _chargeId = -1;
        }
        
        /// <summary>
        /// Keeps the material's original RGB and takes only the alpha from color: an original of
        /// (1, 0.5, 0, 1) with a color alpha of 0.3 gives (1, 0.5, 0, 0.3).
        /// </summary>
        public void SetTint(Color color)
        {
            if (_visualWeapon != null)
            {
                Color tint = _originalColor;
                tint.a = color.a;
                _visualWeapon.SetTint(tint);
            }
        }

        public void SetDoubleDamageEffect(bool enabled, bool isInvisible)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetPowerUpEffect(enabled, isInvisible);
            }
        }

        public void SetTriggerHappyEffect(bool enabled)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetRapidFireEffect(enabled);
            }
        }
        
        public void PlayXPEffect()
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.PlayXPEffect();
            }
        }

        /// <summary>
        /// Restores the material colour recorded by OnMaterialLoad, alpha included.
        /// </summary>
        public void ResetColor()
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetTint(_originalColor);
            }
        }

        /// <summary>
        /// A weapon charges when its ShootCharge is above zero; this returns false when no weapon
        /// is configured.
        /// </summary>
        public bool IsChargingWeapon()
        {
            return _weapon != null && _weapon.ShootCharge > 0;
        }
        
        #region private
        /// <summary>
        /// Keeps the LightningBolt component of the loaded instance; if the instance has none, the
        /// field becomes null and DisplayLightningEffect does nothing.
        /// </summary>
        private void OnLightningEffectLoaded(GameObject instance, bool loaded)
        {
            if (instance != null)
            {
                _lightningBoltEffect = instance.GetComponent<LightningBolt>();

                if (_lightningBoltEffect == null)
                {
                    _logger.LogError($"No {typeof(LightningBolt)} found on Instance: {instance.name}");
                }
            }
            else
            {
                _logger.LogError("Unable to load Lightning effect for weapon: {0}", _visualData.ID);
            }
        }
        
        /// <summary>
        /// Applies the stored power-up and visibility state, then attaches the model: primary
        /// weapons and stance 2 go to Prop1, all others to Prop2.
        /// </summary>
        private void OnWeaponLoaded(VisualWeapon asset, bool fullyLoaded)
        {
            if (asset != null)
            {
                _visualWeapon = asset;

                if (_visualWeapon != null)
                {
                    _visualWeapon.SetPowerUpEffect(_isDoubleDamage, _isInvisible);
                    _visualWeapon.Show(_show);

                    // Both bones must be present even though only one is used; otherwise the model
                    // stays unattached and WeaponLoaded is not raised.
                    if (_playerBones != null && _playerBones.Prop1 != null && _playerBones.Prop2 != null)
                    {
                        Transform wepTransform = _visualWeapon.Transform;
                    
                        // Attach the weapon to the player
                        Transform attachPoint = (_weapon.WeaponType.IsPrimary || _weapon.WeaponType.StanceID == 2) ? _playerBones.Prop1 : _playerBones.Prop2;

                        if (wepTransform != null && attachPoint != null)
                        {
                            wepTransform.Parent(attachPoint);
                        }
                    
                        // Preloads the effects that DisplayMuzzleEffect will play.
                        if (_visualData.MuzzleFlash != null)
                        {
                            _visualEffectService.Load(_visualData.MuzzleFlash);
                        }
                    
                        if (_visualData.ShellCasings != null)
                        {
                            _visualEffectService.Load(_visualData.ShellCasings);
                        }
                    
                        _visualWeapon.UpdateFiringTrailEffect(false);
                        WeaponLoaded?.Invoke(this);
                    }
                    else
                    {
                        _logger.LogError("Unable to attach weapon to player bones! WeaponID: {0} Prop1 null: {1} Prop2 null: {2}",
                            _id, _playerBones == null || _playerBones.Prop1 == null, _playerBones == null || _playerBones.Prop2 == null);
                    }
                }
                else
                {
                    _logger.LogError("Creating an invalid weapon! ID: {0}", _id);
                }
            }
            else
            {
                _logger.LogError("Null asset retrieved for weapon ID: {0}", _id);
            }
        }

        /// <summary>
        /// Records the material colour as the base for SetTint and ResetColor, then reapplies the
        /// invisibility tint if the pawn is already invisible, taking only that tint's alpha.
        /// </summary>
        private void OnMaterialLoad(Material asset, bool fullyLoaded)
        {
            _originalColor = asset.color;

            if (_isInvisible)
            {
                SetTint(_customColors.InvisibilityTint);
            }
        }
        #endregion
    }
}
