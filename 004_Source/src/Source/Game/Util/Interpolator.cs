using UnityEngine;

namespace Source.Game.Util
{
    /// <summary>
    /// Smooths values that arrive once per game tick: returns the blend between the two latest
    /// frames by the time passed since the newest one, as a fraction of the tick.
    /// </summary>
    public sealed class Interpolator<T> where T : struct, IInterpolator<T>
    {
        private readonly float _timestep;
        private T _previous;
        private T _current;
        private float _appendTime;

        public Interpolator(float timestep)
        {
            _timestep = timestep;
        }

        /// <summary>
        /// Both frames take the value, so the first interpolations return it unchanged.
        /// </summary>
        public void Init(T frame)
        {
            _previous = frame;
            _current = frame;
            _appendTime = Time.time;
        }

        public void AppendFrame(T frame)
        {
            _previous = _current;
            _current = frame;
            _appendTime = Time.time;
        }

        public T Interpolate()
        {
            float t = _timestep > 0.0f ? Mathf.Clamp01((Time.time - _appendTime) / _timestep) : 1.0f;
            return _current.Lerp(ref _previous, ref _current, ref t);
        }
    }
}
