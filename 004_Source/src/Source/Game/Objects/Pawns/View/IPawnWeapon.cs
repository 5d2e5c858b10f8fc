/*
 * Declares a pawn weapon's setup and effects. ConfigureWeapon takes the Weapon data, its
 * WeaponVisualData and a team and returns a bool. LoadWeapon starts loading, and the WeaponLoaded
 * event passes the weapon back through ActorWeaponLoadedHandler. The other members control
 * visibility, tint and power-up looks, and play firing, charge and cooldown effects, most of them
 * with a local-player or friendly flag.
 */
using System;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.UI.Gameplay;
using Source.Game.VisualEffects.Player;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public interface IPawnWeapon : IDisposable
    {
        event ActorWeaponLoadedHandler WeaponLoaded;
        bool ConfigureWeapon(Weapon weapon, WeaponVisualData visualData, NorviRio.Core.GameTeam team);
        void LoadWeapon();
        /// <summary>
        /// When called with no argument, show defaults to true.
        /// </summary>
        void ShowWeapon(bool show = true);
        void DisplayMuzzleEffect(float angle, bool localPlayer);
        void DisplayLightningEffect(float angle, bool isFriendly);
        void UpdateFiringTrailEffect(bool isFiring);
        void UpdateTrailFriendly(bool isFriendly);
        void PlayFireSoundEffect(bool isLocalPlayer);
        void PlayDecaySoundEffect(bool isLocalPlayer);
        void PlayCooldownEffect(bool isLocalPlayer);
        void PlayCooldownCompleteEffect(bool isLocalPlayer);
        void PlayChargeSoundEffect(bool isLocalPlayer);
        void CancelChargeSoundEffect();
        void PlayChargeCancelSoundEffect(bool isLocalPlayer);
        void SetTint(Color color);
        /// <summary>
        /// Takes the invisibility state along with the enable flag, so an implementation can base
        /// the double-damage look on both.
        /// </summary>
        void SetDoubleDamageEffect(bool enabled, bool isInvisible);
        void SetTriggerHappyEffect(bool enabled);
        void PlayXPEffect();
        bool IsInvisible { get; set; }
        bool IsDoubleDamage { get; set; }

        void ResetColor();
        bool IsChargingWeapon();
    }

    /// <summary>
    /// Pairs a PlayerSeeker with its SYBEVANCoroutine handle so that the two can be kept and
    /// stopped together.
    /// </summary>
    public struct PlayerSeekingEffectRoutine
    {
        public PlayerSeeker PlayerSeeker;
        public SYBEVAN.SYBEVANCoroutine Routine;        
    }
}
