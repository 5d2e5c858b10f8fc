/*
 * Flashes a full-screen image with a colour that fades to clear when gameplay signals arrive.
 * Initialize subscribes the handlers to kill, perk-input, pickup and projectile signals and hooks
 * the tween's Complete event. Each handler picks a colour from _customColours and a duration, then
 * calls Flash. Flash shows the image and starts the colour tween. Tick then copies the tween value
 * onto the image each frame until Complete hides it again. OnDestroy undoes every subscription in
 * the same pattern.
 */
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Tweens;
using Source.Core.Util;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;

namespace Source.Game.UI.Gameplay.ScreenFlash
{
    public sealed class ScreenFlash : SYBEVANBehaviour, IInitialize, ITickable
    {
        [Inject]
        private PawnKilledSignal PawnKilledSignal { get; set; }

        [Inject]
        private ITween<Color> Tween { get; set; }

        [Inject]
        private GameplayInputSignal GameplayInputSignal { get; set; }

        [Inject]
        private PickupDespawnedSignal PickupDespawnedSignal { get; set; }

        [Inject]
        private PredictedProjectileSpawnedSignal PredictedProjectileSpawnedSignal { get; set; }

        [SerializeField]
        private Image _flashImage;

        [SerializeField]
        private CustomColors _customColours;

        /// <summary>
        /// Easing used for every flash, so one setting shapes every fade-out.
        /// </summary>
        [SerializeField]
        private EasingTypes _easeType = EasingTypes.SineOut;

        /// <summary>
        /// The inspector limits this to 0–1. It is the tween duration used for kills, perk
        /// activation and pickups.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float _regularDuration = 0.5f;

        /// <summary>
        /// Used only when the local player dies, so a death flash lasts longer than a regular one
        /// with the default values.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float _intenseDuration = 1.0f;

        /// <summary>
        /// Starts the image hidden and fully transparent so nothing covers the screen before the
        /// first flash. Missing references are only logged and startup continues.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_flashImage != null)
            {
                _flashImage.enabled = false;
                _flashImage.color = Color.clear;
            }
            else
            {
                LogError("Flash image reference not set! GameObject; {0}", name);
            }

            if (_customColours == null)
            {
                LogError("Custom colours not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Registers event handlers and the tween completion callback.
        /// </summary>
        public void Initialize()
        {
            // Register and initialize parameters to flash.
            PawnKilledSignal?.Register(OnPlayerKilled);
            GameplayInputSignal?.Register(OnGameplayInput);
            PickupDespawnedSignal?.Register(OnPickupDespawned);
            PredictedProjectileSpawnedSignal?.Register(OnPredictedProjectileSpawnedSignal);

            if (Tween != null)
            {
                Tween.Complete += OnColorTweened;
            }
        }

        /// <summary>Runs tween</summary>
        public void Tick()
        {
            // The tween is advanced only while running, so an idle flash costs nothing per frame.
            // The image colour follows the tween value until OnColorTweened disables it.
            if (Tween.State == TweenState.Running)
            {
                Tween.Update(false);
                _flashImage.color = Tween.Value;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister and clear all parameters to flash.
            PawnKilledSignal?.UnRegister(OnPlayerKilled);
            GameplayInputSignal?.UnRegister(OnGameplayInput);
            PickupDespawnedSignal?.UnRegister(OnPickupDespawned);
            PredictedProjectileSpawnedSignal?.UnRegister(OnPredictedProjectileSpawnedSignal);

            if (Tween != null)
            {
                // The handler is detached before Stop, so OnColorTweened does not touch this
                // object during teardown.
                Tween.Complete -= OnColorTweened;
                Tween.Stop();
            }
        }
        
        /// <summary>
        /// Each call enables the image and starts a tween from color to Color.clear over duration
        /// using _easeType. Tick applies the intermediate values, and the Complete callback hides
        /// the image at the end.
        /// </summary>
        private void Flash(Color color, float duration)
        {
            _flashImage.enabled = true;
            Tween.Start(color, Color.clear, _easeType, duration);
        }

        /// <summary>
        /// The instigator branch is checked first. If the local player kills itself, instigator and
        /// victim are both owners, so it gets the Killed colour rather than Died. A kill where
        /// neither side is the local player flashes nothing.
        /// </summary>
        private void OnPlayerKilled(
            BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
            // Local player has killed another player. Flash regular duration.
            if (instigator != null && instigator.IsOwner && victim != null)
            {
                Flash(_customColours.Killed, _regularDuration);
            }
            // Local player has been killed by someone. Flash intense duration.
            else if (victim != null && victim.IsOwner)
            {
                Flash(_customColours.Died, _intenseDuration);
            }
        }

        /// <summary>
        /// Only ActivatePerk produces a flash. Every other input value falls through without
        /// effect.
        /// </summary>
        private void OnGameplayInput(GameplayInputType inputType)
        {
            switch (inputType)
            {
                case GameplayInputType.ActivatePerk:
                    Flash(_customColours.ActivatePerk, _regularDuration);
                    break;
                default: // If unknown input, do nothing.
                    break;
            }
        }

        private void OnPredictedProjectileSpawnedSignal(ProjectileEntity projectile)
        {
            // The duration here is fixed and ignores the inspector values. Ammo of exactly 1 gives
            // a 0.5 flash, and any other count, such as 30, gives 0.05.
            bool singlePlayer = projectile.WeaponInfo.Ammo == 1;
            float duration = singlePlayer ? 0.5f : 0.05f;
            Flash(_customColours.Muzzle, duration);
        }

        private void OnPickupDespawned(PickupDespawnInfo info)
        {
            // Only pickups by the local player flash. Item types other than the four checked below
            // produce nothing.
            if (info._isLocalPlayer)
            {
                if (info._spawnItemType == SpawnItemType.Shields)
                {
                    Flash(_customColours.PickedUpShield, _regularDuration);
                }
                else if (info._spawnItemType == SpawnItemType.DoubleDamage)
                {
                    Flash(_customColours.PickedUpDoubleDamage, _regularDuration);
                }
                else if (info._spawnItemType == SpawnItemType.Invisibility)
                {
                    Flash(_customColours.PickedUpInvisibility, _regularDuration);
                }
                else if (info._spawnItemType == SpawnItemType.Health)
                {
                    Flash(_customColours.PickedUpHealth, _regularDuration);
                }
            }
        }

        /// <summary>
        /// Disables flash image after the tween is complete.
        /// </summary>
        private void OnColorTweened()
        {
            // Hiding the image once the fade ends keeps the transparent image disabled until the
            // next Flash re-enables it.
            _flashImage.enabled = false;
        }
    }
}
