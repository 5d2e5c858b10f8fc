namespace Neon.Core
{
    /// <summary>
    /// Delivery guarantee of a message. The numbering matches ReliableNetcode's QosType, since
    /// ServerClient casts one to the other.
    /// </summary>
    public enum QoSChannel : byte
    {
        /// <summary>Resent until acknowledged, delivered in any order.</summary>
        Reliable = 0,
        /// <summary>Resent until acknowledged, delivered in the order sent.</summary>
        ReliableOrdered = 1,
        /// <summary>Sent twice; may still be lost.</summary>
        SemiReliable = 2,
        /// <summary>Sent once; messages older than the newest received are dropped.</summary>
        SequencedOverOrdered = 3,
        /// <summary>Sent once; may be lost.</summary>
        Unreliable = 4,
    }
}
