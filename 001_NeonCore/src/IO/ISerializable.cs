namespace Neon.Core.IO
{
    /// <summary>
    /// An entity state that can be written whole or as a delta against an earlier state.
    /// </summary>
    public interface ISerializable
    {
        void Serialize(IDataWriter writer);

        void Deserialize(DataReader reader);

        /// <summary>
        /// Writes only what differs from prev; prev must be the same state type.
        /// </summary>
        void DeltaSerialize(ISerializable prev, IDataWriter writer);

        /// <summary>
        /// Reads what DeltaSerialize wrote against the same prev.
        /// </summary>
        void DeltaDeserialize(ISerializable prev, DataReader reader);

        ISerializable Clone();
    }
}
