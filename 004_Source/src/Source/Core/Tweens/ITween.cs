/*
 * Declares tweens: ITween holds state, playback control, per-call Update and a Complete event, and
 * ITween<T> adds a current Value plus Start or Delay with start and end values, easing and
 * duration.
 */
using System;

namespace Source.Core.Tweens
{
    /// <summary>
    /// Implicit values run from BackIn = 0 to SineInOut = 33; inserting a member shifts every later
    /// number, which changes any value stored as an integer.
    /// </summary>
    public enum EasingTypes : int
    {
        BackIn,
        BackOut,
        BackInOut,
        BounceIn,
        BounceOut,
        BounceInOut,
        CircIn,
        CircOut,
        CircInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        ElasticIn,
        ElasticOut,
        ElasticInOut,
        ExpoIn,
        ExpoOut,
        ExpoInOut,
        LinearNone,
        LinearIn,
        LinearOut,
        LinearInOut,
        QuadIn,
        QuadOut,
        QuadInOut,
        QuartIn,
        QuartOut,
        QuartInOut,
        QuintIn,
        QuintOut,
        QuintInOut,
        SineIn,
        SineOut,
        SineInOut,
    }

    /// <summary>
    /// Because the aliases share values, one switch can't have both a Running case and a Playing
    /// case, and ToString may print any of the alias names.
    /// </summary>
    public enum TweenState : int
    {
        Running,
        Stop,
        Pause,
        Delay,
        /// <summary>
        /// Other names callers use for the same states: Active, Processing and Playing are
        /// Running; None is Stop.
        /// </summary>
        Active = Running,
        Processing = Running,
        Playing = Running,
        None = Stop
    }

    public interface ITween : IDisposable
    {
        event Action Complete;

        TweenState State { get; }
        void Start();

        void Stop();
        void Update(bool ignoreTimescale = false);

        void Pause();

        void Restart();
    }

    public interface ITween<T> : ITween, IDisposable
    {
        T Value { get; }

        void Start(T from, T to, EasingTypes type, float duration);

        void Delay(float delay, T from, T to, EasingTypes types, float duration);
    }

}
