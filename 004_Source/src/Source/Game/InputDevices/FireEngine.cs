/*
 * Used by both the desktop and gamepad devices, it turns already-gated button flags into movement,
 * aiming, weapon choice, fire and special commands on a PlayerInputState passed by ref. It keeps
 * state between ticks: the previous primary, secondary and cancel presses, a secondary release
 * time and a jetpack latch. One instance therefore expects one call sequence per frame, with
 * TickFiring after TickWeaponSwitch, because TickFiring saves the press flags the switch logic
 * compares against.
 */
using NorviRio.Core;
using Source.Core.Util;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

namespace Source.Game.InputDevices
{
    /// <summary>
    /// Processes generic in-game actions (movement, shoot, reload, etc) with controller state.
    /// Converts controller state to PlayerInputState.
    /// </summary>
    public sealed class FireEngine
    {
        /// <summary>
        /// Seconds after secondary fire is released before the weapon reverts to primary, roughly
        /// four frames at 60 fps.
        /// </summary>
        private const float SecondarySwitchOnFireMinDuration = 0.066f;

        private bool _prevPrimaryPressed;
        private bool _prevSecondaryPressed;
        private bool _prevCancelPressed;
        private float _secondaryFireTime;
        private bool _jetpackEmpty;

        /// <summary>
        /// Reverts to primary once secondary is no longer held and more than
        /// SecondarySwitchOnFireMinDuration has passed since it was released while secondary was
        /// active. Example: released at t=10.00, still secondary at 10.05, primary at 10.07.
        /// Secondary is chosen only when it alone is held, and a dead or ghosted pawn is always
        /// forced to primary.
        /// </summary>
        public void TickWeaponSwitch(PawnFacade pawn, ref PlayerInputState state, bool primaryPressed, bool secondaryPressed)
        {
            // Track when to force-switch back to primary weapon.
            if (_prevSecondaryPressed && !secondaryPressed && state.IsSecondary)
                _secondaryFireTime = Time.time;

            bool isAlive = IsAlive(pawn);

            bool isSecondaryFirePressedLongEnough = !secondaryPressed && Time.time > _secondaryFireTime + SecondarySwitchOnFireMinDuration;

            if (!isAlive)
            {
                state.IsSecondary = false;
            }
            else if (state.IsSecondary && isSecondaryFirePressedLongEnough)
            {
                state.IsSecondary = false;
            }
            else if (!primaryPressed && secondaryPressed && !state.IsSecondary)
            {
                state.IsSecondary = true;
            }
        }

        /// <summary>
        /// Press to initiate firing.
        /// Cancel button to cease firing.
        /// </summary>
        public void TickFiring(PawnFacade pawn, ref PlayerInputState state, bool primaryPressed, bool secondaryPressed, bool dodgePressed, bool cancelFire, bool fireAllOneShotsOnPress = false)
        {
            // Release edges compare against the flags saved at the end of the previous TickFiring.
            bool hasPrimaryBeenReleased = _prevPrimaryPressed && !primaryPressed;
            bool hasSecondaryBeenReleased = _prevSecondaryPressed && !secondaryPressed;

            // Checking if a charged shoot weapon is equipped or a non-single-shot weapon to determine firing logic.
            bool fireInput = state.IsSecondary ? secondaryPressed : primaryPressed;
            bool fireReleaseInput = state.IsSecondary ? hasSecondaryBeenReleased : hasPrimaryBeenReleased;

            bool fire = false;

            // Shoot the weapon if we're alive.
            if (IsAlive(pawn))
            {
                // Handling non-single shot weapons, weapons that can be fired and held.
                Source.Core.WebServices.Data.Weapon weapon = state.IsSecondary ? pawn.SecondaryWeapon : pawn.PrimaryWeapon;

                if (weapon != null)
                {
                    // A charged weapon, or one whose Ammo is not 1, fires for as long as the
                    // button is held. A single-ammo weapon fires only on the release frame, unless
                    // cancel was held on the previous tick. Example with Ammo 1, ShootCharge 0 and
                    // the default flag: pressing gives Fire false, and releasing gives Fire true
                    // for one tick. fireAllOneShotsOnPress makes such a weapon fire while held
                    // instead.
                    bool isMultipleShots = weapon.ShootCharge > 0f || weapon.Ammo != 1 || (fireAllOneShotsOnPress && weapon.Ammo == 1);
                    fire = isMultipleShots ? fireInput : fireReleaseInput && !_prevCancelPressed;
                }
            }

            state.Fire = fire;

            // FireCancel reports the cancel flag from the previous tick, not the current one.
            state.FireCancel = _prevCancelPressed;

            _prevPrimaryPressed = primaryPressed;
            _prevSecondaryPressed = secondaryPressed;
            _prevCancelPressed = cancelFire;
        }

        public void TickAiming(PawnFacade pawn, ref PlayerInputState state, bool primaryPressed, bool secondaryPressed, bool cancelFire)
        {
            bool aiming = state.IsSecondary ? secondaryPressed : primaryPressed;

            // Aiming & Reticle
            if (pawn != null)
                pawn.IsAiming = IsAlive(pawn) && !cancelFire && aiming;
        }

        public void TickMovement(PawnFacade pawn, ref PlayerInputState state, bool leftPressed, bool upPressed, bool rightPressed, bool downPressed)
        {
            float jetpackFuel = pawn != null ? pawn.Fuel : 0f;

            // Jetpack latch: once fuel runs out while up is held, MoveUp stays off until the key
            // is released or fuel is back at 100. A missing pawn counts as empty.
            if (jetpackFuel <= Mathf.Epsilon)
            {
                _jetpackEmpty = true;
            }

            if (jetpackFuel >= 100.0f - Mathf.Epsilon)
            {
                _jetpackEmpty = false;
            }

            // Unlock the jetpack again once the key is released.
            if (!upPressed)
                _jetpackEmpty = false;

            state.MoveLeft = leftPressed;
            state.MoveUp = !_jetpackEmpty && upPressed;
            state.MoveRight = rightPressed;
            state.MoveDown = downPressed;
        }

        public void TickSpecialCommands(PawnFacade localPlayer, ref PlayerInputState state, bool dodgePressed, bool perkPressed)
        {
            // Unlike the other ticks, this check does not exclude ghosted pawns.
            bool isAlive = localPlayer != null && localPlayer.IsAlive;

            state.Dodge = isAlive && dodgePressed;
            state.UsePerk = isAlive && perkPressed;
        }

        public void TickAngle(ref PlayerInputState state, float angle)
        {
            state.Angle = MathUtility.ConvertNeonToYUpAngle(angle);
        }

        private static bool IsAlive(PawnFacade pawn)
        {
            return pawn != null && pawn.IsAlive && !pawn.IsGhosted;
        }
    }
}
