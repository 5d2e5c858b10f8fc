/*
 * Produces an aim angle, or none, for the local pawn on each tick. The public TickAutoAim tries
 * modes in a fixed order, and the first mode that yields an angle ends the chain. Spawn aim points
 * a dead or ghosted pawn at 90 or 270 depending on which side the map centre lies. Manual aiming
 * resets the shared timers, stops the centering tween and returns no angle. After that come auto
 * aim at the nearest visible enemy, auto turn toward the movement input, and a tweened auto
 * center. The timer fields are shared state: manual aiming stamps them on every tick, which delays
 * the later modes after the player stops aiming.
 */
using System;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Game.Arenas;
using Source.Game.Cameras;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.HUD;
using UnityEngine;
using State = Source.Core.Tweens.TweenState;

namespace Source.Game.InputDevices
{
    public sealed class AutoAimEngine
    {
        #region Constants

        /// <summary>
        /// This starting value for the nearest-distance search is far above 30 squared, which is
        /// 900, so any in-range candidate beats it.
        /// </summary>
        private const float InitialMaxDistance = 10000.0f;
        private const float AutoAimMaxDistance = 30.0f;
        private const float AutoAimStartDelay = 0.05f;
        private const float AutoAimTargetSearchInterval = 0.5f;
        private const float AutoCenterIdleTime = 1.0f;
        private const float AutoAimHandicap = 0.5f; // between [0.0f, 1.0f]

        private const float AngleLeft = 270.0f;
        private const float AngleRight = 90.0f;

        private const float AutoTurnDelay = 1.0f;

        #endregion

        #region Properties

        [Inject] private ISBMLog Logger { get; set; }

        [Inject] private ITween<float> AutoCenterTween { get; set; }

        [Inject] private IArmajetClientService ArmajetClientService { get; set; }

        [Inject] private AutoAimTargetUpdatedSignal AutoAimTargetUpdated { get; set; }

        [Inject] private ICameraController CameraController { get; set; }

        [Inject] private MapContext MapContext { get; set; }

        #endregion

        #region Instance fields

        /// <summary>
        /// Starting at float.MaxValue means MaxValue plus 1 stays MaxValue, so auto center cannot
        /// trigger until manual aiming has stamped this field once.
        /// </summary>
        private float _autoCenterTime = float.MaxValue;
        /// <summary>
        /// This starts at zero, so auto aim is allowed from 0.05 s of game time. After manual
        /// aiming it resumes 0.05 s after the last aiming tick.
        /// </summary>
        private float _autoAimStartTime;
        private float _autoAimTargetSearchTime;
        private float _lastFireReleaseTime;
        private PawnFacade _lastTarget;

        #endregion

        #region Instance methods

        /// <summary>
        /// The same settings object drives every mode. When no mode produces an angle, hasAngle
        /// stays false and angle stays 0.
        /// </summary>
        public void TickAutoAim(AutoAimSettings settings, PawnFacade localPawn, bool isAimingManually, bool moveLeft,
            bool moveRight, out bool hasAngle, out float angle)
        {
            hasAngle = false;
            angle = 0.0f;

            if (localPawn == null)
            {
                return;
            }

            if (!hasAngle && settings.UseSpawnAim)
            {
                TickSpawnAim(localPawn, out hasAngle, out angle);
            }

            // This branch runs on every tick while the player aims, so all three timestamps keep
            // moving forward until aiming stops.
            if (!hasAngle && isAimingManually)
            {
                AutoAimTargetUpdated?.Fire(null);
                _lastFireReleaseTime = Time.time;
                _autoCenterTime = Time.time;
                _autoAimStartTime = Time.time;

                if (AutoCenterTween != null)
                {
                    if (AutoCenterTween.State == State.Running)
                    {
                        AutoCenterTween.Stop();
                    }
                }

                return;
            }

            if (!hasAngle && settings.UseAutoAim)
            {
                TickAutoAim(localPawn, out hasAngle, out angle);
            }

            if (!hasAngle && settings.UseAutoTurn)
            {
                TickAutoTurn(localPawn, moveLeft, moveRight, out hasAngle, out angle);
            }

            if (!hasAngle && settings.UseAutoCenter)
            {
                TickAutoCenter(localPawn, out hasAngle, out angle);
            }
        }

        private void TickSpawnAim(PawnFacade localPawn, out bool hasAngle, out float angle)
        {
            hasAngle = false;
            angle = 0.0f;

            if (!localPawn.IsAlive || localPawn.IsGhosted)
            {
                AutoAimTargetUpdated?.Fire(null);
                hasAngle = true;

                var directionVector = MapContext.MapCenter - (Vector2)localPawn.Position;
                // A positive x offset means the map centre lies to the right of the pawn.
                if (directionVector.x > 0.0f)
                {
                    angle = AngleRight;
                }
                else
                {
                    angle = AngleLeft;
                }
            }
        }

        private void TickAutoAim(PawnFacade localPawn, out bool hasAngle, out float angle)
        {
            hasAngle = false;
            angle = 0.0f;

            // For example, if manual aiming last ran at t = 10.00, auto aim resumes only once the
            // time passes 10.05.
            var canAutoAim = Time.time > _autoAimStartTime + AutoAimStartDelay;
            if (canAutoAim)
            {
                if (AutoCenterTween != null)
                {
                    if (AutoCenterTween.State == State.Running)
                    {
                        AutoCenterTween.Stop();
                    }
                }

                PawnFacade target;
                var needsTargetUpdate = Time.time >= _autoAimTargetSearchTime + AutoAimTargetSearchInterval;
                // A living cached target is reused without rechecking distance or visibility until
                // 0.5 s have passed since the last search.
                if ((_lastTarget != null) && (_lastTarget.IsAlive) && !needsTargetUpdate)
                {
                    target = _lastTarget;
                }
                else
                {
                    _autoAimTargetSearchTime = Time.time;
                    target = FindAutoAimTarget(localPawn);
                }

                if (target != null)
                {
                    hasAngle = true;
                    angle = GetTargetAngle(localPawn, target);
                }

                _lastTarget = target;
            }

            // The signal fires on every auto aim tick, carrying null during the start delay and
            // the current target, possibly null, afterwards.
            AutoAimTargetUpdated?.Fire(canAutoAim ? _lastTarget : null);
        }

        private void TickAutoTurn(PawnFacade localPawn, bool moveLeft, bool moveRight, out bool hasAngle, out float angle)
        {
            hasAngle = false;
            angle = 0.0f;

            var localPlayerAngle = localPawn.Angle;
            // The test is true only for angles in (180, 360], so 0 through 180 count as the other
            // half.
            var facingRight = localPlayerAngle > 180.0f && localPlayerAngle <= 360.0f;
            if (Time.time > _lastFireReleaseTime + AutoTurnDelay)
            {
                // Turning happens only when the pressed direction's target lies in the other half.
                // For example, MoveLeft at angle 90 gives 270, and MoveRight at 270 gives 90.
                var wantsToTurn = (moveLeft && !facingRight) || (moveRight && facingRight);
                if (wantsToTurn)
                {
                    var targetAngle = moveLeft ? AngleLeft : AngleRight;
                    if (AutoCenterTween.State == State.Running)
                    {
                        AutoCenterTween.Stop();
                    }

                    hasAngle = true;
                    angle = targetAngle;
                }
            }
        }

        private void TickAutoCenter(PawnFacade localPawn, out bool hasAngle, out float angle)
        {
            hasAngle = false;
            angle = 0.0f;

            var localPlayerAngle = localPawn.Angle;
            var facingRight = localPlayerAngle > 180.0f && localPlayerAngle <= 360.0f;

            // For example, if manual aiming last stamped this field at t = 5, centering may start
            // from t = 6.
            var canCenter = Time.time >= _autoCenterTime + AutoCenterIdleTime;
            if (canCenter)
            {
                if (AutoCenterTween.State != State.Running)
                {
                    var targetAngle = facingRight ? AngleLeft : AngleRight;

                    // A tween is started only when the pawn is not already at the target. At 300,
                    // for instance, it eases from 300 to 270 over 1.25 s.
                    if (Mathf.Abs(localPlayerAngle - targetAngle) > Mathf.Epsilon)
                    {
                        AutoCenterTween.Start(localPlayerAngle, targetAngle, EasingTypes.CircOut, 1.25f);
                    }
                }

                if (AutoCenterTween.State == State.Running)
                {
                    AutoCenterTween.Update();

                    hasAngle = true;
                    // Repeat wraps the tween value into [0, 360).
                    angle = Mathf.Repeat(AutoCenterTween.Value, 360.0f);
                }
            }
        }

        private PawnFacade FindAutoAimTarget(PawnFacade localPawn)
        {
            PawnFacade target = null;
            var minDistance = InitialMaxDistance;
            var allPawns = ArmajetClientService.PawnFacades;
            for (int i = 0; i < allPawns.Count; i++)
            {
                PawnFacade pawn = allPawns[i];
                // The filter excludes the pawn's owner, invisible, dead or ghosted pawns, and any
                // pawn on the local pawn's team.
                if ((pawn == null) || (pawn.IsOwner) || (pawn.IsInvisible) || (!pawn.IsAlive) || (pawn.IsGhosted) ||
                    (localPawn.CompareTeam(pawn)))
                {
                    continue;
                }

                var distance = (pawn.Position - localPawn.Position).sqrMagnitude;
                // Squared distances avoid a square root. For example, visible enemies at 20 and 25
                // units give 400 and 625, both under 900, and the one at 400 wins.
                if (distance < (AutoAimMaxDistance * AutoAimMaxDistance) && IsTargetVisible(localPawn, pawn))
                {
                    if (ReferenceEquals(target, null) || (distance < minDistance))
                    {
                        target = pawn;
                        minDistance = distance;
                    }
                }
            }

            return target;
        }

        private bool IsTargetVisible(PawnFacade localPawn, PawnFacade target)
        {
            var isBlockedByStaticCollider = false;
            var isOnScreen = false;
            if (target != null && target.IsAlive && !target.IsGhosted)
            {
                var targetPos = target.Position;
                var playerPos = localPawn.Position;
                var direction = new Vector2(targetPos.x - playerPos.x,
                    targetPos.y - playerPos.y);
                NorviRio.Core.Vector2D fromPoint = new NorviRio.Core.Vector2D(playerPos.x, playerPos.y);
                NorviRio.Core.Vector2D toPoint = new NorviRio.Core.Vector2D(targetPos.x, targetPos.y);

                NorviRio.Core.RayHit2D rayHit2D = default;
                // The scan runs from the player to the target with the local team passed in. Only
                // a hit on a static collider counts as blocking, and other hits do not.
                ArmajetClientService.GameInstance.ProjectileScan(fromPoint, toPoint,
                    out rayHit2D, localPawn.Team);
                isBlockedByStaticCollider = rayHit2D.HitCollider is NorviRio.Core.IStaticCollider;

                if (!isBlockedByStaticCollider)
                {
                    var targetPosition = CameraController.Camera.WorldToViewportPoint(new Vector2(toPoint.X, toPoint.Y));
                    // The bounds are strict, so a target exactly on a viewport edge counts as off
                    // screen.
                    isOnScreen = (targetPosition.x > 0.0f &&
                                  targetPosition.x < 1.0f &&
                                  targetPosition.y > 0.0f &&
                                  targetPosition.y < 1.0f);
                }
            }

            var isVisible = !isBlockedByStaticCollider && isOnScreen;
            return isVisible;
        }

        private float GetTargetAngle(PawnFacade localPawn, PawnFacade target)
        {
            if (target == null)
            {
                Logger.LogError("Target is null");
                return 0.0f;
            }

            var playerPos = localPawn.Position;
            var targetPos = target.Position;
            var targetDir = new Vector2(targetPos.x - playerPos.x, targetPos.y - playerPos.y).normalized;
            // The angle is measured from world up toward the target direction.
            var targetAngle = MathUtility.GetAngle(Vector2.up, targetDir);

            // The difference is wrapped into [-180, 180]. For example, a target at 10 with the
            // pawn at 350 gives -340, which becomes 20.
            var angleDiff = targetAngle - localPawn.Angle;
            if (angleDiff > 180.0f)
            {
                angleDiff -= 360.0f;
            }
            else if (angleDiff < -180.0f)
            {
                angleDiff += 360.0f;
            }

            // This writes back to the pawn and moves it half the remaining difference on each
            // call. For example, from 80 toward 120 it goes to 100, then 110, and so on.
            localPawn.Angle += angleDiff * AutoAimHandicap;

            // Once within 1 degree, the exact target angle is returned instead of the pawn's
            // angle, which ends the halving. The result is wrapped, so 360 becomes 0.
            var angle = Math.Abs(angleDiff) < 1.0f ? targetAngle : localPawn.Angle;
            angle = Mathf.Repeat(angle, 360.0f);
            return angle;
        }

        #endregion
    }
}
