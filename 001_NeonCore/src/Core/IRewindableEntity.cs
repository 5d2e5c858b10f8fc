namespace Neon.Core
{
    /// <summary>
    /// An entity that keeps a history of its state, so the server can rewind it for lag
    /// compensation.
    /// </summary>
    public interface IRewindableEntity
    {
        /// <summary>
        /// Set by the engine when a rewind disabled the entity, so Restore enables it again.
        /// </summary>
        bool WasDisabled { get; set; }

        /// <summary>
        /// Moves the entity to its state at the given time; false when its history does not reach
        /// that time.
        /// </summary>
        bool Rewind(double toTime);

        /// <summary>
        /// Returns the entity to the state it had before Rewind.
        /// </summary>
        void Restore();
    }
}
