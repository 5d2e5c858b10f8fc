/*
 * Declares animator controls for pausing, reacting to a shot and enabling, and is also disposable.
 */
using System;

namespace Source.Game.Objects
{
    public interface IActorAnimator : IDisposable
    {
        void PauseAnimation();
        void ShotFired();
        void ToggleAnimator(bool enabled);
    }
}
