namespace Neon.Core.Snapshot
{
    /// <summary>
    /// Keeps recent world snapshots, newest last.
    /// </summary>
    public interface ISnapshotBuffer
    {
        int SnapshotCount { get; }

        void AddSnapshot(WorldSnapshot snapshot);

        /// <summary>
        /// The snapshot ticksBack places before the newest (0 is the newest), or null when the
        /// buffer does not reach back that far.
        /// </summary>
        WorldSnapshot FindRelative(int ticksBack);

        /// <summary>
        /// The newest snapshot with the given sequence, or null.
        /// </summary>
        WorldSnapshot FindBySequence(SequenceNumber sequence);
    }
}
