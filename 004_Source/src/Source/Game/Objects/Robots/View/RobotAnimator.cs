/*
 * Drives a robot's Animator from the actor angle signal. The constructor subscribes to
 * ActorAngleChangedSignal, and each fired angle is written to the Animator's Angle float. Dispose
 * removes that subscription. The pause and shot notifications of IActorAnimator do nothing for
 * robots.
 */
using SYBEVAN.Logging;
using Source.Game.Objects.Pawns.View;
using System;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Handles front end visual animation for the robots.
    /// </summary>
    public class RobotAnimator : IActorAnimator, System.IDisposable
    {
        /// <summary>
        /// Hashed once, so each angle update avoids a string lookup.
        /// </summary>
        private static readonly int AngleParameter = Animator.StringToHash("Angle");

        private ISBMLog _logger;
        private Animator _animator;
        private ActorAngleChangedSignal _actorAngleChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotAnimator"/>
        /// </summary>
        /// <param name="logger">Debug logger instance.</param>
        /// <param name="animator">Animator component used to drive the animations.</param>
        public RobotAnimator(ISBMLog logger, Animator animator, ActorAngleChangedSignal actorAngleChangedSignal)
        {
            _logger = logger;
            _animator = animator;
            _actorAngleChanged = actorAngleChangedSignal;

            if (_actorAngleChanged != null)
            {
                _actorAngleChanged.Event += OnActorAngleChanged;
            }
            else
            {
                // Without the signal the Angle parameter is never updated.
                _logger.LogError("Actor angle changed signal not injected");
            }
        }

        /// <summary>
        /// Removes the handler so the signal stops calling into this instance once the robot is
        /// gone.
        /// </summary>
        public void Dispose()
        {
            if (_actorAngleChanged != null)
            {
                _actorAngleChanged.Event -= OnActorAngleChanged;
            }
        }

        /// <inheritdoc/>
        public void PauseAnimation() { }

        /// <inheritdoc/>
        public void ShotFired() { }

        /// <inheritdoc/>
        public void ToggleAnimator(bool enabled)
        {
            _animator.enabled = enabled;
        }

        /// <summary>
        /// Skips the update while the Animator component or its GameObject is inactive, for example
        /// after ToggleAnimator(false).
        /// </summary>
        private void OnActorAngleChanged(float angle)
        {
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetFloat(AngleParameter, angle);
            }
        }
    }
}
