/*
 * Declares the actor signal types; each one is a distinct sealed class so the container can bind
 * and inject them apart even where payloads match, as the two float signals do.
 */
using NorviRio.Core;
using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.Objects
{
    public sealed class ActorAngleChangedSignal : Signal<float>
    {
    }
    
    public sealed class ActorInclineChangedSignal : Signal<float>
    {
    }

    public sealed class ActorSpawnedSignal : Signal<bool, bool, bool>
    {
    }

    public sealed class ActorDiedSignal : Signal<Vector2D, bool, bool>
    {
    }
    
    public sealed class ActorCurrentVelocitySignal : Signal<Vector2, bool>
    {
    }
}
