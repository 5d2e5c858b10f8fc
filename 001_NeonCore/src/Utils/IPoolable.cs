namespace Neon.Core.Utils
{
    /// <summary>
    /// An object that ObjectPool can hand out and take back.
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// True while the object sits in its pool.
        /// </summary>
        bool IsPooled { get; set; }

        /// <summary>
        /// Clears the object's state when it goes back to the pool.
        /// </summary>
        void Reset();
    }
}
